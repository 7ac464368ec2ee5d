using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views
{
    /// <summary>
    /// Interaction logic for MessageBoxView.xaml
    /// </summary>
    public partial class MessageBoxView : UserControl
    {
        /// <summary>
        /// Builds the visual tree declared in MessageBoxView.xaml; nothing more runs here.
        /// </summary>
        public MessageBoxView()
        {
            InitializeComponent();
        }
    }
}
