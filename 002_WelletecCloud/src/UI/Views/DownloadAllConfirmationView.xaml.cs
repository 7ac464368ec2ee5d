/*
 * Code-behind that only loads this user control's XAML markup and adds no logic.
 */
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views
{
    public partial class DownloadAllConfirmationView : UserControl
    {
        public DownloadAllConfirmationView()
        {
            this.InitializeComponent();
        }
    }
}
