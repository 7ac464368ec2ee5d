using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for RecentFileListView.xaml
    /// </summary>
    public partial class RecentFileListView : System.Windows.Controls.UserControl, IViewFor<RecentFileListViewModel>
    {
        public RecentFileListView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(RecentFileListViewModel), typeof(RecentFileListView));
        public RecentFileListViewModel ViewModel
        {
            get => (RecentFileListViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (RecentFileListViewModel)value;
        }
    }
}
