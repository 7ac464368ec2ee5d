using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for WelcomeBannerView.xaml
    /// </summary>
    public partial class WelcomeBannerView : System.Windows.Controls.UserControl, IViewFor<WelcomeBannerViewModel>
    {
        public WelcomeBannerView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(WelcomeBannerViewModel), typeof(WelcomeBannerView));
        public WelcomeBannerViewModel ViewModel
        {
            get => (WelcomeBannerViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (WelcomeBannerViewModel)value;
        }
    }
}
