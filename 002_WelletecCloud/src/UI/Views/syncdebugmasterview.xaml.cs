/*
 * A debug window that keeps its centre fixed when resized, and implements ICanHide by switching
 * between Hidden and Visible.
 */
using System.Windows;

using Welletec.Cloud.UI.Common;

namespace Welletec.Cloud.UI.Views;

/// <summary>
/// Interaction logic for SyncDebugMasterView.xaml
/// </summary>
public partial class SyncDebugMasterView : Window, ICanHide
{
    public SyncDebugMasterView()
    {
        InitializeComponent();
    }
        
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        if (sizeInfo.HeightChanged)
        {
            // Top moves by half the height change, e.g. 600 to 400 shifts it down 100.
            Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2;
        }

        if (sizeInfo.WidthChanged)
        {
            Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2;
        }
    }
        
    public bool SetHidden(bool hidden)
    {
        var oldVisibility = Visibility;
        Visibility = hidden ? Visibility.Hidden : Visibility.Visible;
        // True only when the window was already in the requested state.
        return oldVisibility == Visibility;
    }
}
