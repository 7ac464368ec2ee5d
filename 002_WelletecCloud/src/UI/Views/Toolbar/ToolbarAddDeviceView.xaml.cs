using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for ToolbarAddDeviceView.xaml
    /// </summary>
    public partial class ToolbarAddDeviceView : System.Windows.Controls.UserControl, IViewFor<ToolbarAddDeviceViewModel>
    {
        public ToolbarAddDeviceView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(ToolbarAddDeviceViewModel), typeof(ToolbarAddDeviceView));
        public ToolbarAddDeviceViewModel ViewModel
        {
            get => (ToolbarAddDeviceViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ToolbarAddDeviceViewModel)value;
        }
    }
}
