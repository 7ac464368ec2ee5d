/*
 * Code-behind for the backtrack-failed view; it does nothing beyond loading its XAML markup in the
 * constructor.
 */
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views
{
    /// <summary>
    /// Interaction logic for BacktrackFailedView.xaml
    /// </summary>
    public partial class BacktrackFailedView : UserControl
    {
        public BacktrackFailedView()
        {
            InitializeComponent();
        }        
    }
}
