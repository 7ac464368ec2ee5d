using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for MandatoryUpdateAvailableView.xaml
    /// </summary>
    public partial class MandatoryUpdateAvailableView : System.Windows.Controls.UserControl, IViewFor<MandatoryUpdateAvailableViewModel>
    {
        public MandatoryUpdateAvailableView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(MandatoryUpdateAvailableViewModel), typeof(MandatoryUpdateAvailableView));
        public MandatoryUpdateAvailableViewModel ViewModel
        {
            get => (MandatoryUpdateAvailableViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (MandatoryUpdateAvailableViewModel)value;
        }
    }
}
