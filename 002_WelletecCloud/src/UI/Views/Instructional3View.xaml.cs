/*
 * Code-behind that only loads this user control's XAML markup and adds no logic.
 */
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views
{
    public partial class Instructional3View : UserControl
    {
        public Instructional3View()
        {
            this.InitializeComponent();
        }
    }
}
