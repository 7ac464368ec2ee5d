using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for SyncingImageView.xaml
    /// </summary>
    public partial class SyncingImageView : System.Windows.Controls.UserControl, IViewFor<SyncingImageViewModel>
    {
        public SyncingImageView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(SyncingImageViewModel), typeof(SyncingImageView));
        public SyncingImageViewModel ViewModel
        {
            get => (SyncingImageViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (SyncingImageViewModel)value;
        }
    }
}
