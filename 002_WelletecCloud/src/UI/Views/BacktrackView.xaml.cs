using System.Windows;
using Welletec.Cloud.UI.Common;

namespace Welletec.Cloud.UI.Views;

/// <summary>
/// Interaction logic for BacktrackView.xaml
/// </summary>
public partial class BacktrackView : Window, ICanHide
{
    public BacktrackView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Returns true when the visibility did not change, i.e. the window was already in the
    /// requested state.
    /// </summary>
    public bool SetHidden(bool hidden)
    {
        var wasHidden = Visibility;
        Visibility = hidden ? Visibility.Hidden : Visibility.Visible;
        return wasHidden == Visibility;
    }

    private void OnMinimize(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    /// <summary>
    /// This is to make sure we are maintaining the window at center even it reduces or increases
    /// the size of window.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        // Shifting by half the size change keeps the window's centre fixed; e.g. shrinking height
        // by 100 moves Top down by 50.
        if (sizeInfo.HeightChanged)
            Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2;

        if (sizeInfo.WidthChanged)
            Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2;
    }
}
