using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views
{
    /// <summary>
    /// Interaction logic for OverrageView.xaml
    /// </summary>
    public partial class OverrageView : UserControl
    {
        /// <summary>
        /// Has no code-behind logic; the view contains only an empty grid.
        /// </summary>
        public OverrageView()
        {
            InitializeComponent();
        }
    }
}
