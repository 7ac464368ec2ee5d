using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for FiosUserChangedPlanView.xaml
    /// </summary>
    public partial class FiosUserChangedPlanView : System.Windows.Controls.UserControl, IViewFor<FiosUserChangedPlanViewModel>
    {
        public FiosUserChangedPlanView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(FiosUserChangedPlanViewModel), typeof(FiosUserChangedPlanView));
        public FiosUserChangedPlanViewModel ViewModel
        {
            get => (FiosUserChangedPlanViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (FiosUserChangedPlanViewModel)value;
        }
    }
}
