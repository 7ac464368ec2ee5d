using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for PauseNotificationView.xaml
    /// </summary>
    public partial class PauseNotificationView : System.Windows.Controls.UserControl, IViewFor<PauseNotificationViewModel>
    {
        public PauseNotificationView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(PauseNotificationViewModel), typeof(PauseNotificationView));
        public PauseNotificationViewModel ViewModel
        {
            get => (PauseNotificationViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (PauseNotificationViewModel)value;
        }
    }
}
