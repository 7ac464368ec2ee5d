using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for RestoreNotificationView.xaml
    /// </summary>
    public partial class RestoreNotificationView : System.Windows.Controls.UserControl, IViewFor<RestoreNotificationViewModel>
    {
        public RestoreNotificationView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(RestoreNotificationViewModel), typeof(RestoreNotificationView));
        public RestoreNotificationViewModel ViewModel
        {
            get => (RestoreNotificationViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (RestoreNotificationViewModel)value;
        }
    }
}
