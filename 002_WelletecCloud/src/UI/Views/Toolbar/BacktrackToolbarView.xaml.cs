using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for BacktrackToolbarView.xaml
    /// </summary>
    public partial class BacktrackToolbarView : System.Windows.Controls.UserControl, IViewFor<BacktrackToolbarViewModel>
    {
        public BacktrackToolbarView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(BacktrackToolbarViewModel), typeof(BacktrackToolbarView));
        public BacktrackToolbarViewModel ViewModel
        {
            get => (BacktrackToolbarViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (BacktrackToolbarViewModel)value;
        }
    }
}
