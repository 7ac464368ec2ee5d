using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views;

/// <summary>
/// Interaction logic for UnArchiveErrorView.xaml
/// </summary>
public partial class UnArchiveErrorView : UserControl
{
    public UnArchiveErrorView()
    {
        // Layout and behaviour are defined in the XAML.
        InitializeComponent();
    }
}
