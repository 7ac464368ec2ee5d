using System.Windows.Controls;



namespace Welletec.Cloud.UI.Views
{
    /// <summary>
    /// Interaction logic for MyAccountView.xaml
    /// </summary>
    public partial class MyAccountView : UserControl
    {
        public MyAccountView()
        {
            // Builds the visual tree declared in MyAccountView.xaml; no other setup is done here.
            InitializeComponent();
        }
    }
}
