/*
 * A window whose code-behind only loads its XAML markup and adds no logic.
 */
using System.Windows;

using Welletec.Cloud.Data;
using Welletec.Cloud.UI.Common;

namespace Welletec.Cloud.UI.Views
{
    public partial class RegisterView : Window
    {
        public RegisterView()
        {
            this.InitializeComponent();
        }
    }
}
