using System.Windows.Controls;



namespace Welletec.Cloud.UI.Views;

/// <summary>
/// Interaction logic for SyncDebugView.xaml
/// </summary>
public partial class SyncDebugView : UserControl
{
        
    public SyncDebugView()
    {
        // Layout and behaviour are defined in the XAML.
        InitializeComponent();            
    }     
}
