using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for ToolTipOverlay.xaml
    /// </summary>
    public partial class ToolTipOverlay : UserControl
    {
        /// <summary>
        /// Markup only; no code-behind logic.
        /// </summary>
        public ToolTipOverlay()
        {
            InitializeComponent();
        }
    }
}
