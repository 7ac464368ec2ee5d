using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for ShareableStorageView.xaml
    /// </summary>
    public partial class ShareableStorageView : System.Windows.Controls.UserControl, IViewFor<ShareableStorageViewModel>
    {
        public ShareableStorageView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(ShareableStorageViewModel), typeof(ShareableStorageView));
        public ShareableStorageViewModel ViewModel
        {
            get => (ShareableStorageViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ShareableStorageViewModel)value;
        }
    }
}
