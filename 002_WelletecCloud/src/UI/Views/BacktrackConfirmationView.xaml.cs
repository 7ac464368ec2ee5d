/*
 * Code-behind for the backtrack confirmation view; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views
{
    /// <summary>
    /// Interaction logic for BacktrackConfirmationView.xaml
    /// </summary>
    public partial class BacktrackConfirmationView : UserControl
    {
        public BacktrackConfirmationView()
        {
            InitializeComponent();
        }
    }
}
