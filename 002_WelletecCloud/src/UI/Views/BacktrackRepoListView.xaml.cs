using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views;

/// <summary>
///     Interaction logic for BacktrackRepoListView.xaml
/// </summary>
public partial class BacktrackRepoListView : UserControl
{
    /// <summary>
    /// Loads the markup from BacktrackRepoListView.xaml; the class adds nothing beyond it.
    /// </summary>
    public BacktrackRepoListView()
    {
        InitializeComponent();
    }
}
