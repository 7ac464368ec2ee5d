using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for NoNetworkView.xaml
    /// </summary>
    public partial class NoNetworkView : System.Windows.Controls.UserControl, IViewFor<NoNetworkViewModel>
    {
        public NoNetworkView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(NoNetworkViewModel), typeof(NoNetworkView));
        public NoNetworkViewModel ViewModel
        {
            get => (NoNetworkViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (NoNetworkViewModel)value;
        }
    }
}
