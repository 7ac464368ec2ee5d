/*
 * Code-behind for the continue-current-plan view, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views
{
    /// <summary>
    /// Interaction logic for ContinueCurrentPlanView.xaml
    /// </summary>
    public partial class ContinueCurrentPlanView : UserControl
    {
        public ContinueCurrentPlanView()
        {
            InitializeComponent();
        }
    }
}
