using System.Windows;

namespace Welletec.Cloud.UI.Views;

/// <summary>
/// Interaction logic for FirstDeleteDialogArchiveView.xaml
/// </summary>
public partial class FirstDeleteDialogArchiveView : Window
{
    public FirstDeleteDialogArchiveView()
    {
        InitializeComponent();
    }
}
