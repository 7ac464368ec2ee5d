/*
 * Code-behind that only loads this user control's XAML markup.
 */
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views
{
    public partial class RestoreFromView : UserControl
    {
        public RestoreFromView()
        {
            this.InitializeComponent();
        }
    }
}
