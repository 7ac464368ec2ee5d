/*
 * Lines up the file-icon tooltip's caret and overlay with the toolbar's select-files button once
 * the control loads. The hosting window's owner is cast to ToolbarView, and its Header is searched
 * for buttons. The matching button's position, in owner coordinates, sets both left margins. If
 * any step inside the try throws, both elements are centered with fixed margins instead.
 */
using Welletec.Cloud.UI.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for FileIconTooltipView.xaml
    /// </summary>
    public partial class FileIconTooltipView : UserControl
    {
        private VisualChildrenHelper visualChildrenHelper = new VisualChildrenHelper();
        public FileIconTooltipView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var mainWindow = ((Window)this.Parent).Owner;

            try
            {
                var header = ((ToolbarView)mainWindow).Header;
                foreach (Button button in visualChildrenHelper.FindVisualChildren<Button>(header))
                {
                    if (button.Name == "BtnSelectFiles")
                    {
                        // Example: a button at X 300 gives a caret left margin of 262 and an
                        // overlay left margin of 220. A later button with the same name would
                        // overwrite these.
                        Point relativeLocation = button.TranslatePoint(new Point(0, 0), mainWindow);
                        this.Caret.Margin = new Thickness(relativeLocation.X - 38, 1, 0, -7);
                        this.OverlayRectangle.Margin = new Thickness(relativeLocation.X - 80, 1, 0, 0);
                    }
                }
            }
            catch (Exception)
            {
                this.Caret.HorizontalAlignment = HorizontalAlignment.Center;
                this.Caret.Margin = new Thickness(0, 5, 0, -8);
                this.OverlayRectangle.HorizontalAlignment = HorizontalAlignment.Center;
                this.OverlayRectangle.Margin = new Thickness(0, 1, 0, 0);
            }
        }
    }
}
