using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for UserInGracePeriodView.xaml
    /// </summary>
    public partial class UserInGracePeriodView : System.Windows.Controls.UserControl, IViewFor<UserInGracePeriodViewModel>
    {
        public UserInGracePeriodView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(UserInGracePeriodViewModel), typeof(UserInGracePeriodView));
        public UserInGracePeriodViewModel ViewModel
        {
            get => (UserInGracePeriodViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (UserInGracePeriodViewModel)value;
        }
    }
}
