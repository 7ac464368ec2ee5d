using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for MonthlyUploadLimitBreachedView.xaml
    /// </summary>
    public partial class MonthlyUploadLimitBreachedView : System.Windows.Controls.UserControl, IViewFor<MonthlyUploadLimitBreachedViewModel>
    {
        public MonthlyUploadLimitBreachedView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(MonthlyUploadLimitBreachedViewModel), typeof(MonthlyUploadLimitBreachedView));
        public MonthlyUploadLimitBreachedViewModel ViewModel
        {
            get => (MonthlyUploadLimitBreachedViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (MonthlyUploadLimitBreachedViewModel)value;
        }
    }
}
