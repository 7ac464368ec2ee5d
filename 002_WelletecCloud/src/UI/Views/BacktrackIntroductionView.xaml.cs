using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views;

/// <summary>
/// Interaction logic for BacktrackIntroductionView.xaml
/// </summary>
public partial class BacktrackIntroductionView : UserControl
{
    /// <summary>
    /// Builds the visual tree declared in BacktrackIntroductionView.xaml; the view holds no logic
    /// of its own.
    /// </summary>
    public BacktrackIntroductionView()
    {
        InitializeComponent();
    }
}
