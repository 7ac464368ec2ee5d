/*
 * Code-behind for the backtrack-complete view; it does nothing beyond loading its XAML markup in
 * the constructor.
 */
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views
{
    /// <summary>
    /// Interaction logic for BacktrackCompleteView.xaml
    /// </summary>
    public partial class BacktrackCompleteView : UserControl
    {

        public BacktrackCompleteView()
        {
            InitializeComponent();            
        }
    }
}
