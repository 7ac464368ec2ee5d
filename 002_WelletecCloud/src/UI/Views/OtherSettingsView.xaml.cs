using System.Windows.Controls;



namespace Welletec.Cloud.UI.Views
{
    /// <summary>
    /// Interaction logic for OtherSettingsView.xaml
    /// </summary>
    public partial class OtherSettingsView : UserControl
    {
        public OtherSettingsView()
        {
            // Builds the visual tree declared in OtherSettingsView.xaml; no other setup is done
            // here.
            InitializeComponent();
        }
    }
}
