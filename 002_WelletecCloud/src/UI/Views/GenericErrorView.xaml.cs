/*
 * A user control whose code-behind does nothing beyond loading its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace Welletec.Cloud.UI.Views
{
    public partial class GenericErrorView : UserControl
    {
        public GenericErrorView()
        {
            this.InitializeComponent();
        }
    }
}
