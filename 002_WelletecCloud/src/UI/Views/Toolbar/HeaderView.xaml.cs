/*
 * Code-behind for a WPF header control. It exposes a HeaderViewModel as a dependency property and
 * mirrors it into DataContext while the view is activated. When a button is clicked, it records a
 * metrics event and then opens a context menu beside that button.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.ViewModels.Toolbar;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    public partial class HeaderView : UserControl, IViewFor<HeaderViewModel>, IEnableMetricsEventManager
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register (nameof (ViewModel), typeof (HeaderViewModel), typeof (HeaderView));

        public HeaderView()
        {
            InitializeComponent();
            // The subscription is tied to activation, so it is disposed on deactivation and
            // created again on the next activation.
            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposables);
            });
        }

        public HeaderViewModel ViewModel
        {
            get => (HeaderViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (HeaderViewModel)value;
        }

        private void OnSubMenuClick (object sender, RoutedEventArgs e)
        {
            try
            {
                // Recording and opening share one try block, so if recording the metrics event
                // throws, the menu is not opened.
                this.CreateSingleEventInfo(MetricsEvent.CloudToolbar,
                                                       (MetricsEventProperties.SELECTION, Constants.CONTEXT_MENU_OPEN));

                // If sender is not a Button, the cast yields null and PlacementTarget is cleared.
                contextMenu.PlacementTarget = sender as Button;
                contextMenu.IsOpen = true;
            }
            catch (Exception) { }
        }

	}
}
