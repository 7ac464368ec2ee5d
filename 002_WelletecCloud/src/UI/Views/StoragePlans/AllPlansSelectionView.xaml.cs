/*
 * Code-behind for the storage plan selection view, loading only its XAML layout.
 */
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.StoragePlans
{
    /// <summary>
    /// Interaction logic for AllPlansSelectionView.xaml
    /// </summary>
    public partial class AllPlansSelectionView : UserControl
    {
        public AllPlansSelectionView()
        {
            InitializeComponent();
        }
    }
}
