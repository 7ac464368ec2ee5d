using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for StorageTabErrorNotificationView.xaml
    /// </summary>
    public partial class StorageTabErrorNotificationView : System.Windows.Controls.UserControl, IViewFor<StorageTabErrorNotificationViewModel>
    {
        public StorageTabErrorNotificationView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(StorageTabErrorNotificationViewModel), typeof(StorageTabErrorNotificationView));
        public StorageTabErrorNotificationViewModel ViewModel
        {
            get => (StorageTabErrorNotificationViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (StorageTabErrorNotificationViewModel)value;
        }
    }
}
