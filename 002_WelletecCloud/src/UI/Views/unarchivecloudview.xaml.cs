using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views;

/// <summary>
/// Interaction logic for UnArchiveCloudView.xaml
/// </summary>
public partial class UnArchiveCloudView : UserControl
{
    public UnArchiveCloudView()
    {
        // Layout and behaviour are defined in the XAML.
        InitializeComponent();
    }
}
