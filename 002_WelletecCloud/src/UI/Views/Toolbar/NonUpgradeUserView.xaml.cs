using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for NonUpgradeUserView.xaml
    /// </summary>
    public partial class NonUpgradeUserView : System.Windows.Controls.UserControl, IViewFor<NonUpgradeUserViewModel>
    {
        public NonUpgradeUserView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(NonUpgradeUserViewModel), typeof(NonUpgradeUserView));
        public NonUpgradeUserViewModel ViewModel
        {
            get => (NonUpgradeUserViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (NonUpgradeUserViewModel)value;
        }
    }
}
