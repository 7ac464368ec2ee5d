/*
 * Shows the license text and sets the Xceed text box to read it as plain text, not formatted
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace Welletec.Cloud.UI.Views;

/// <summary>
/// Interaction logic for EulaView.xaml
/// </summary>
public partial class EulaView : Window
{
    public EulaView()
    {
        InitializeComponent();
        License.TextFormatter = new PlainTextFormatter();
    }
}
