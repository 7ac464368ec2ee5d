/*
 * A window whose code-behind only loads its XAML markup and adds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Cloud.Data;
using Welletec.Cloud.UI.Common;

namespace Welletec.Cloud.UI.Views
{
    public partial class QuitView : Window
    {
        public QuitView()
        {
            this.InitializeComponent();
        }
    }
}
