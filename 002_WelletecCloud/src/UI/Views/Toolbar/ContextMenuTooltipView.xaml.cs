/*
 * Hosts the context-menu tooltip markup; the code only loads the XAML component tree.
 */
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for ContextMenuTooltipView.xaml
    /// </summary>
    public partial class ContextMenuTooltipView : UserControl
    {
        public ContextMenuTooltipView()
        {
            InitializeComponent();
        }
    }
}
