/*
 * Shows the daily threshold toolbar content for a DailyThresholdViewModel held in a dependency
 * property that ReactiveUI accesses through IViewFor. While the view is active, every value
 * assigned to ViewModel is mirrored into DataContext so XAML bindings target it. The subscription
 * is disposed on deactivation.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.UI.ViewModels.Toolbar;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for DailyThresholdView.xaml
    /// </summary>
    public partial class DailyThresholdView : UserControl, IViewFor<DailyThresholdViewModel>
    {
        public DailyThresholdView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });

        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(DailyThresholdViewModel), typeof(DailyThresholdView));
        public DailyThresholdViewModel ViewModel
        {
            get => (DailyThresholdViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A non-null object of any other type throws InvalidCastException; null is stored as
            // is.
            set => ViewModel = (DailyThresholdViewModel)value;
        }
    }
}
