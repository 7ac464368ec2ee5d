using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for EmptyFileListView.xaml
    /// </summary>
    public partial class EmptyFileListView : System.Windows.Controls.UserControl, IViewFor<EmptyFileListViewModel>
    {
        public EmptyFileListView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(EmptyFileListViewModel), typeof(EmptyFileListView));
        public EmptyFileListViewModel ViewModel
        {
            get => (EmptyFileListViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (EmptyFileListViewModel)value;
        }
    }
}
