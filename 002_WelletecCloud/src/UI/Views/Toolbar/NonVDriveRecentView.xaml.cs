using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for NonVDriveRecentView.xaml
    /// </summary>
    public partial class NonVDriveRecentView : System.Windows.Controls.UserControl, IViewFor<NonVDriveRecentViewModel>
    {
        public NonVDriveRecentView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(NonVDriveRecentViewModel), typeof(NonVDriveRecentView));
        public NonVDriveRecentViewModel ViewModel
        {
            get => (NonVDriveRecentViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (NonVDriveRecentViewModel)value;
        }
    }
}
