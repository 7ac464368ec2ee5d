using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace Welletec.Cloud.UI.Views
{
    /// <summary>
    /// Interaction logic for UserManagementView.xaml
    /// </summary>
    public partial class UserManagementView : UserControl
    {
        public UserManagementView()
        {
            InitializeComponent();

            PopupUserOptions.CustomPopupPlacementCallback = PlacePopup;
            // A scroll would leave the open popup floating away from its button, so any scroll
            // closes it.
            UsermgmtScrollViewer.ScrollChanged += UsermgmtScrollViewer_ScrollChanged;
        }

        private void UsermgmtScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (PopupUserOptions.IsOpen)
            {
                PopupUserOptions.IsOpen = false;
            }
        }

        // Put a popup placement callback into this
        // view in order to determine the offset of
        // the popup and the button.
        public CustomPopupPlacement[] PlacePopup(Size popupSize,
            Size targetSize, Point offset)
        {
            // Define an area below the button, extending to the left.
            CustomPopupPlacement placement1 =
                new CustomPopupPlacement(new Point(
                        -(popupSize.Width - (targetSize.Width / 2)
                        ),
                    targetSize.Height), PopupPrimaryAxis.Vertical);

            // Define an area below the button, extending to the right.
            CustomPopupPlacement placement2 =
                new CustomPopupPlacement(new Point(
                        targetSize.Width/2,
                    targetSize.Height), PopupPrimaryAxis.Vertical);

            // Define an area above the button, extending to the right.
            CustomPopupPlacement placement3 =
                new CustomPopupPlacement(new Point(targetSize.Width / 2,
                    -popupSize.Height), PopupPrimaryAxis.Horizontal);

            // Define an area above the button, extending to the left.
            CustomPopupPlacement placement4 =
                new CustomPopupPlacement(new Point(
                        -(popupSize.Width - (targetSize.Width / 2) 
                            ),
                    -popupSize.Height), PopupPrimaryAxis.Horizontal);



            // WPF tries these in order and uses the first that fits on screen: below-right,
            // below-left, above-right, above-left. Example: popup 200 wide, button 40 wide gives x
            // offsets 20 and -180, so the popup edge meets the button's middle.
            CustomPopupPlacement[] ttplaces =
                    new CustomPopupPlacement[] {placement2,
                    placement1, placement3, placement4};
            return ttplaces;
        }

        // Event handler to open the popup.
        private void OpenPopup(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            PopupUserOptions.PlacementTarget = button;
            // The popup is not inside the clicked row, so it takes that row's user as its
            // DataContext explicitly.
            PopupUserOptions.DataContext = button.DataContext;
            PopupUserOptions.IsOpen = true;
        }

        // Event handler for the Close button in the popup
        // control.
        // Closes the popup.
        private void ClosePopup(object sender, RoutedEventArgs e)
        {
            PopupUserOptions.PlacementTarget = sender as Button;
            PopupUserOptions.IsOpen = false;

        }


    }
}
