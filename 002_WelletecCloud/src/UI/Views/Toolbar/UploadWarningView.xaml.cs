using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for UploadWarningView.xaml
    /// </summary>
    public partial class UploadWarningView : System.Windows.Controls.UserControl, IViewFor<UploadWarningViewModel>
    {
        public UploadWarningView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(UploadWarningViewModel), typeof(UploadWarningView));
        public UploadWarningViewModel ViewModel
        {
            get => (UploadWarningViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (UploadWarningViewModel)value;
        }
    }
}
