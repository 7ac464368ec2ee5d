using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for BacktrackNotificationView.xaml
    /// </summary>
    public partial class BacktrackNotificationView : System.Windows.Controls.UserControl, IViewFor<BacktrackNotificationViewModel>
    {
        public BacktrackNotificationView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(BacktrackNotificationViewModel), typeof(BacktrackNotificationView));
        public BacktrackNotificationViewModel ViewModel
        {
            get => (BacktrackNotificationViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (BacktrackNotificationViewModel)value;
        }
    }
}
