using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.StoragePlans
{
    /// <summary>
    /// Interaction logic for PlansCompareView.xaml
    /// </summary>
    public partial class PlansCompareView : UserControl
    {
        /// <summary>
        /// Has no code-behind logic; the view contains only an empty grid.
        /// </summary>
        public PlansCompareView()
        {
            InitializeComponent();
        }
    }
}
