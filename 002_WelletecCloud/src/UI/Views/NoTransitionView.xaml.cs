/*
 * On load, forwards to the view model's OnLoaded when the data context is a NoTransitionViewModel;
 * otherwise the event does nothing.
 */
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views
{
    public partial class NoTransitionView : UserControl
    {
        public NoTransitionView()
        {
            this.InitializeComponent();
        }

        private void NoTransitionView_Loaded(object sender, System.Windows.RoutedEventArgs e) => (DataContext as ViewModels.NoTransitionViewModel)?.OnLoaded();
    }
}
