/*
 * Code-behind for the startup view that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using NLog;

namespace Welletec.Cloud.UI.Views
{
    /// <summary>
    /// Interaction logic for StartupView.xaml
    /// </summary>
    public partial class StartUpView : UserControl
    {
        public StartUpView()
        {
            InitializeComponent();
        }
    }
}
