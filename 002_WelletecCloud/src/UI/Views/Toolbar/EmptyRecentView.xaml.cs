using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for EmptyRecentView.xaml
    /// </summary>
    public partial class EmptyRecentView : System.Windows.Controls.UserControl, IViewFor<EmptyRecentViewModel>
    {
        public EmptyRecentView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(EmptyRecentViewModel), typeof(EmptyRecentView));
        public EmptyRecentViewModel ViewModel
        {
            get => (EmptyRecentViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (EmptyRecentViewModel)value;
        }
    }
}
