using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for ContentView.xaml
    /// </summary>
    public partial class ContentView : System.Windows.Controls.UserControl, IViewFor<ContentViewModel>
    {
        public ContentView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(ContentViewModel), typeof(ContentView));
        public ContentViewModel ViewModel
        {
            get => (ContentViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ContentViewModel)value;
        }
    }
}
