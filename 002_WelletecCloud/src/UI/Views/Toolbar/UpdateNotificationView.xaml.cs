using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for UpdateNotificationView.xaml
    /// </summary>
    public partial class UpdateNotificationView : System.Windows.Controls.UserControl, IViewFor<UpdateNotificationViewModel>
    {
        public UpdateNotificationView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(UpdateNotificationViewModel), typeof(UpdateNotificationView));
        public UpdateNotificationViewModel ViewModel
        {
            get => (UpdateNotificationViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (UpdateNotificationViewModel)value;
        }
    }
}
