/*
 * Code-behind that only loads the view's XAML-defined content.
 */
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views;

public partial class ContinueToDalradexView : UserControl
{
    public ContinueToDalradexView()
    {
        InitializeComponent();
    }
}
