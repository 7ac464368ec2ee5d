using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for NonShareableStorageView.xaml
    /// </summary>
    public partial class NonShareableStorageView : System.Windows.Controls.UserControl, IViewFor<NonShareableStorageViewModel>
    {
        public NonShareableStorageView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(NonShareableStorageViewModel), typeof(NonShareableStorageView));
        public NonShareableStorageViewModel ViewModel
        {
            get => (NonShareableStorageViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (NonShareableStorageViewModel)value;
        }
    }
}
