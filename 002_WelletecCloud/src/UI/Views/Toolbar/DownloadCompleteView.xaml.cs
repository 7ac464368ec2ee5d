using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for DownloadCompleteView.xaml
    /// </summary>
    public partial class DownloadCompleteView : System.Windows.Controls.UserControl, IViewFor<DownloadCompleteViewModel>
    {
        public DownloadCompleteView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(DownloadCompleteViewModel), typeof(DownloadCompleteView));
        public DownloadCompleteViewModel ViewModel
        {
            get => (DownloadCompleteViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (DownloadCompleteViewModel)value;
        }
    }
}
