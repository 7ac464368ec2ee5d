using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for InitialBackupView.xaml
    /// </summary>
    public partial class InitialBackupView : System.Windows.Controls.UserControl, IViewFor<InitialBackupViewModel>
    {
        public InitialBackupView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(InitialBackupViewModel), typeof(InitialBackupView));
        public InitialBackupViewModel ViewModel
        {
            get => (InitialBackupViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (InitialBackupViewModel)value;
        }
    }
}
