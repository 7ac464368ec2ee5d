/*
 * Code-behind for the add-device view; its constructor only loads the XAML markup.
 */
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views
{
    /// <summary>
    /// Interaction logic for AddDeviceView.xaml
    /// </summary>
    public partial class AddDeviceView : UserControl
    {
        #region Constructor
        public AddDeviceView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
