/*
 * Settings view that hides and shows itself through ICanHide.
 */
using Welletec.Cloud.UI.Common;



namespace Welletec.Cloud.UI.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : ICanHide
    {
        public SettingsView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Returns true only if Visibility already had the requested value, so false means this
        /// call changed it.
        /// </summary>
        public bool SetHidden(bool hidden)
        {
            var backup = Visibility;
            Visibility = hidden ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            return backup == Visibility;

        }
    }
}
