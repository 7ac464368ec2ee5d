using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for NonVDriveStorageView.xaml
    /// </summary>
    public partial class NonVDriveStorageView : System.Windows.Controls.UserControl, IViewFor<NonVDriveStorageViewModel>
    {
        public NonVDriveStorageView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(NonVDriveStorageViewModel), typeof(NonVDriveStorageView));
        public NonVDriveStorageViewModel ViewModel
        {
            get => (NonVDriveStorageViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (NonVDriveStorageViewModel)value;
        }
    }
}
