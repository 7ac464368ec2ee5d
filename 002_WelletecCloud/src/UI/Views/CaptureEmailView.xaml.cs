using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views;

/// <summary>
/// Interaction logic for CaptureEmailView.xaml
/// </summary>
public partial class CaptureEmailView : UserControl
{
    public CaptureEmailView()
    {
        InitializeComponent();
    }
}
