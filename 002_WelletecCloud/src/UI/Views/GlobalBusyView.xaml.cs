/*
 * A user control whose code-behind does nothing beyond loading its XAML markup; any animation
 * logic is not in this class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Caliburn.Micro;

namespace Welletec.Cloud.UI.Views
{
    public partial class GlobalBusyView : UserControl
    {
        public GlobalBusyView()
        {
            this.InitializeComponent();
        }
    }
}
