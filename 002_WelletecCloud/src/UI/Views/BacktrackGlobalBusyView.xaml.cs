/*
 * Code-behind for the backtrack busy view; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views
{
    /// <summary>
    /// Interaction logic for BacktrackGlobalBusyView.xaml
    /// </summary>
    public partial class BacktrackGlobalBusyView : UserControl
    {
        public BacktrackGlobalBusyView()
        {
            InitializeComponent();
        }
    }
}
