using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for DownloadFailedView.xaml
    /// </summary>
    public partial class DownloadFailedView : System.Windows.Controls.UserControl, IViewFor<DownloadFailedViewModel>
    {
        public DownloadFailedView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(DownloadFailedViewModel), typeof(DownloadFailedView));
        public DownloadFailedViewModel ViewModel
        {
            get => (DownloadFailedViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (DownloadFailedViewModel)value;
        }
    }
}
