using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for DownloadCancelView.xaml
    /// </summary>
    public partial class DownloadCancelView : System.Windows.Controls.UserControl, IViewFor<DownloadCancelViewModel>
    {
        public DownloadCancelView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(DownloadCancelViewModel), typeof(DownloadCancelView));
        public DownloadCancelViewModel ViewModel
        {
            get => (DownloadCancelViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (DownloadCancelViewModel)value;
        }
    }
}
