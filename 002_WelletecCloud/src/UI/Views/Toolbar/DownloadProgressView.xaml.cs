using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for DownloadProgressView.xaml
    /// </summary>
    public partial class DownloadProgressView : System.Windows.Controls.UserControl, IViewFor<DownloadProgressViewModel>
    {
        public DownloadProgressView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(DownloadProgressViewModel), typeof(DownloadProgressView));
        public DownloadProgressViewModel ViewModel
        {
            get => (DownloadProgressViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (DownloadProgressViewModel)value;
        }
    }
}
