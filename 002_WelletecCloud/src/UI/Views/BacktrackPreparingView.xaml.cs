using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views;

/// <summary>
/// Interaction logic for BacktrackPreparingView.xaml
/// </summary>
public partial class BacktrackPreparingView : UserControl
{
    /// <summary>
    /// Only loads the markup from BacktrackPreparingView.xaml; any behaviour comes from bindings
    /// there.
    /// </summary>
    public BacktrackPreparingView()
    {
        InitializeComponent();
    }
}
