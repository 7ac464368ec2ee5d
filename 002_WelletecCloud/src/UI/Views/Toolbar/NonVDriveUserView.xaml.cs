using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for NonVDriveUserView.xaml
    /// </summary>
    public partial class NonVDriveUserView : System.Windows.Controls.UserControl, IViewFor<NonVDriveUserViewModel>
    {
        public NonVDriveUserView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(NonVDriveUserViewModel), typeof(NonVDriveUserView));
        public NonVDriveUserViewModel ViewModel
        {
            get => (NonVDriveUserViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (NonVDriveUserViewModel)value;
        }
    }
}
