/*
 * A window whose code-behind only loads its XAML markup and adds no logic.
 */
using System.Windows;

namespace Welletec.Cloud.UI.Views
{
    public partial class FirstDeleteDialogTrashView : Window
    {
        public FirstDeleteDialogTrashView()
        {
            InitializeComponent();
        }
    }
}
