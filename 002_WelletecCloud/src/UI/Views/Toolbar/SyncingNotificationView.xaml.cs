using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for SyncingNotificationView.xaml
    /// </summary>
    public partial class SyncingNotificationView : System.Windows.Controls.UserControl, IViewFor<SyncingNotificationViewModel>
    {
        public SyncingNotificationView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(SyncingNotificationViewModel), typeof(SyncingNotificationView));
        public SyncingNotificationViewModel ViewModel
        {
            get => (SyncingNotificationViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (SyncingNotificationViewModel)value;
        }
    }
}
