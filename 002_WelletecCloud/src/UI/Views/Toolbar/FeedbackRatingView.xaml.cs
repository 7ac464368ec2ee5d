using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for FeedbackRatingView.xaml
    /// </summary>
    public partial class FeedbackRatingView : System.Windows.Controls.UserControl, IViewFor<FeedbackRatingViewModel>
    {
        public FeedbackRatingView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(FeedbackRatingViewModel), typeof(FeedbackRatingView));
        public FeedbackRatingViewModel ViewModel
        {
            get => (FeedbackRatingViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (FeedbackRatingViewModel)value;
        }
    }
}
