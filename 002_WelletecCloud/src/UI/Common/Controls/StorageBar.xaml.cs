/*
 * Draws a used-space bar and an optional required-space bar inside StorageBarContainer, choosing
 * what to show from BarState. Property changes and render-size changes both call the parameterless
 * Refresh, which first hides the used bar and then dispatches to one state method. Only
 * GetUsedSpaceBar makes the used bar visible again. Widths come from the container's ActualWidth,
 * which is zero before layout, so the calculating and status states stop early until
 * OnRenderSizeChanged triggers another pass.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;

namespace Welletec.Cloud.UI.Common.Controls;

public partial class StorageBar
{
    public static readonly DependencyProperty TotalStorageProperty = DependencyProperty.Register("TotalStorage",
        typeof(double), typeof(StorageBar), new PropertyMetadata(0.0, Refresh));

    public static readonly DependencyProperty RequiredStorageProperty = DependencyProperty.Register("RequiredStorage",
        typeof(double), typeof(StorageBar), new PropertyMetadata(0.0, Refresh));

    public static readonly DependencyProperty UsedStorageProperty = DependencyProperty.Register("UsedStorage",
        typeof(double), typeof(StorageBar), new PropertyMetadata(0.0, Refresh));

    public static readonly DependencyProperty LeftLabelTextProperty = DependencyProperty.Register("LeftLabelText",
        typeof(string), typeof(StorageBar), new PropertyMetadata(string.Empty, Refresh));

    public static readonly DependencyProperty BarStateProperty = DependencyProperty.Register("BarState", typeof(StorageBarState),
        typeof(StorageBar), new PropertyMetadata(StorageBarState.None, Refresh));

    public static readonly DependencyProperty IsRestoreViewProperty = DependencyProperty.Register("IsRestoreView",
        typeof(bool), typeof(StorageBar), new PropertyMetadata(false, Refresh));

    public StorageBar()
    {
        InitializeComponent();
    }

    public double TotalStorage
    {
        get => (double)GetValue(TotalStorageProperty);
        set => SetValue(TotalStorageProperty, value);
    }

    public string LeftLabelText
    {
        get => (string)GetValue(LeftLabelTextProperty);
        set => SetValue(LeftLabelTextProperty, value);
    }

    public double RequiredStorage
    {
        get => (double)GetValue(RequiredStorageProperty);
        set => SetValue(RequiredStorageProperty, value);
    }

    public double UsedStorage
    {
        get => (double)GetValue(UsedStorageProperty);
        set => SetValue(UsedStorageProperty, value);
    }

    public StorageBarState BarState
    {
        get => (StorageBarState)GetValue(BarStateProperty);
        set => SetValue(BarStateProperty, value);
    }

    public bool IsRestoreView
    {
        get => (bool)GetValue(IsRestoreViewProperty);
        set => SetValue(IsRestoreViewProperty, value);
    }

    /// <summary>
    /// Redraws whenever the control is resized, because every bar width depends on
    /// StorageBarContainer.ActualWidth.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);

        Refresh();
    }

    private static void Refresh(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is StorageBar control) control.Refresh();
    }

    /// <summary>
    /// Hiding first makes the used bar default to hidden. It reappears only if the chosen state
    /// calls GetUsedSpaceBar with UsedStorage above zero.
    /// </summary>
    private void Refresh()
    {
        UsedStorageBar.Visibility = Visibility.Hidden;

        // A null or None state stops here, leaving the used bar hidden and LeftLabel unchanged.
        if (BarState is null || BarState.Equals(StorageBarState.None)) return;

        // IsCalculating is checked before the Error and Unlimited comparisons, so a calculating
        // state wins over them. Anything not matched falls through to StorageStatusState.
        if (BarState.IsCalculating)
            CalculatingState();
        else if (BarState.Equals(StorageBarState.Error))
            ErrorState();
        else if (BarState.Equals(StorageBarState.Unlimited))
            UnlimitedState();
        else
            StorageStatusState();

        // Set after the state method, so it still runs when that method returned early for lack of
        // width.
        LeftLabel.Text = LeftLabelText;
    }

    /// <summary>
    /// While calculating, only the used portion is drawn, and only for a non-unlimited state once
    /// the container has a width. The right label is left as it was.
    /// </summary>
    private void CalculatingState()
    {
        if (!BarState.IsUnlimitedState)
        {
            var actualwidth = StorageBarContainer.ActualWidth;

            if (actualwidth == 0) return;

            GetUsedSpaceBar(actualwidth, TotalStorage);
        }
    }

    private void UnlimitedState()
    {
        // No bar is drawn for unlimited storage; only the right-hand text is set from the used
        // amount.
        RightLabel.Text = StorageBarHelper.GetUnlimitedText(UsedStorage);
    }

    private void ErrorState()
    {
        // Nothing is drawn or labelled in the error state unless some storage is used.
        if (UsedStorage > 0)
        {
            // Unlike the other states, this does not wait for a non-zero container width before
            // sizing the used bar.
            GetUsedSpaceBar(StorageBarContainer.ActualWidth, TotalStorage);

            if (BarState.IsOverrage)
                RightLabel.Text = StorageBarHelper.GetRightLabelText(UsedStorage, TotalStorage, false);
            else
            {
                // The over-plan text waits for layout. Returning here also skips the yellow fill
                // below until a later refresh.
                if (StorageBarContainer.ActualWidth == 0)
                    return;
                RightLabel.Text = StorageBarHelper.GetOverPlanLimitText(UsedStorage);
            }

            // A detached FrameworkElement has no resources of its own, so FindResource resolves
            // the key from application-level resources and throws if it is absent.
            var frameworkLimit = new FrameworkElement();
            RequiredStorageBar.Fill = frameworkLimit.FindResource("Yellow") as System.Windows.Media.SolidColorBrush;
        }
    }

    private void StorageStatusState()
    {
        var actualwidth = StorageBarContainer.ActualWidth;


        // Without layout there is nothing to size, so both bars and the right label wait for
        // OnRenderSizeChanged.
        if (actualwidth == 0) return;

        GetUsedSpaceBar(actualwidth, TotalStorage);

        // The required bar is sized and coloured blue only when RequiredStorage is non-zero;
        // otherwise its width and fill stay as previously set.
        if (RequiredStorage != 0 && actualwidth > 0)
        {
            RequiredStorageBar.Width = StorageBarHelper.CalculateWidth(RequiredStorage, actualwidth, TotalStorage);
            var framework = new FrameworkElement();
            RequiredStorageBar.Fill = framework.FindResource("StorageBarBlue") as System.Windows.Media.SolidColorBrush;
        }

        // An all-zero bar keeps whatever right label it already had.
        if (UsedStorage == 0 && RequiredStorage == 0 && TotalStorage == 0) return;

        RightLabel.Text = StorageBarHelper.GetRightLabelText(UsedStorage, TotalStorage, true);
    }

    /// <summary>
    /// Sizes the used bar against the given width and total through StorageBarHelper.CalculateWidth
    /// and shows it. With zero usage the bar stays hidden, as Refresh left it.
    /// </summary>
    private void GetUsedSpaceBar(double actualwidth, double total)
    {
        if (UsedStorage > 0)
        {
            UsedStorageBar.Width = StorageBarHelper.CalculateWidth(UsedStorage, actualwidth, total);
            UsedStorageBar.Visibility = Visibility.Visible;
        }
    }
}
