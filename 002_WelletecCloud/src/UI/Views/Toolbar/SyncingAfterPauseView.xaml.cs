using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for SyncingAfterPauseView.xaml
    /// </summary>
    public partial class SyncingAfterPauseView : System.Windows.Controls.UserControl, IViewFor<SyncingAfterPauseViewModel>
    {
        public SyncingAfterPauseView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(SyncingAfterPauseViewModel), typeof(SyncingAfterPauseView));
        public SyncingAfterPauseViewModel ViewModel
        {
            get => (SyncingAfterPauseViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (SyncingAfterPauseViewModel)value;
        }
    }
}
