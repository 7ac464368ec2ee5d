namespace Welletec.Cloud.UI.Views;

using System.Windows.Controls;
using Welletec.Cloud.UI.ViewModels;
using Splat;

/// <summary>
/// Interaction logic for CustomizeBackupView.xaml
/// </summary>
public partial class CustomizeBackupView : UserControl, IEnableLogger
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CustomizeBackupView"/> class.
    /// </summary>
    public CustomizeBackupView()
    {
        InitializeComponent();
    }
}
