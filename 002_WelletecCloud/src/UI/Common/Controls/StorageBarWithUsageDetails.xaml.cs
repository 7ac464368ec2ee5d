/*
 * Draws a horizontal storage bar from a StorageViewModel, with a used segment, a required segment
 * and two text labels. Every dependency property change and every render size change leads to the
 * instance Refresh. Refresh copies the model's state and sizes into the SB* properties and then
 * picks one drawing routine by bar state. Segment widths come from StorageBarHelper.CalculateWidth
 * against the container's ActualWidth, so nothing is sized until the control has a real width.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;
using Welletec.Cloud.UI.ViewModels;

namespace Welletec.Cloud.UI.Common.Controls;

public partial class StorageBarWithUsageDetails : UserControl
{
    /// <summary>
    /// Defaults to a fresh StorageViewModel so Refresh can read its members before any binding
    /// supplies a model.
    /// </summary>
    public static readonly DependencyProperty StorageModelProperty =
        DependencyProperty.Register(nameof(StorageModel), typeof(StorageViewModel), typeof(StorageBarWithUsageDetails), new PropertyMetadata(new StorageViewModel(), Refresh));

    public double SBTotalStorage
    {
        get => (double)GetValue(SBTotalStorageProperty);

        set
        {
            SetValue(SBTotalStorageProperty, value);
        }
    }

    public static readonly DependencyProperty SBTotalStorageProperty =
        DependencyProperty.Register(nameof(SBTotalStorage), typeof(double), typeof(StorageBarWithUsageDetails), new PropertyMetadata(0.0, Refresh));

    public StorageViewModel StorageModel
    {
        get => (StorageViewModel)GetValue(StorageModelProperty);

        set
        {
            SetValue(StorageModelProperty, value);
        }
    }

    public bool HasUnlimitedStorage => StorageModel.HasUnlimitedStorage;

    public string SBLeftLabelText
    {
        get => (string)GetValue(SBLeftLabelTextProperty);

        set
        {
            SetValue(SBLeftLabelTextProperty, value);
        }
    }

    public static readonly DependencyProperty SBLeftLabelTextProperty =
        DependencyProperty.Register(nameof(SBLeftLabelText), typeof(string), typeof(StorageBarWithUsageDetails), new PropertyMetadata(string.Empty, Refresh));

    public double SBRequiredStorage
    {
        get => (double)GetValue(SBRequiredStorageProperty);

        set
        {
            SetValue(SBRequiredStorageProperty, value);
        }
    }

    public static readonly DependencyProperty SBRequiredStorageProperty =
        DependencyProperty.Register(nameof(SBRequiredStorage), typeof(double), typeof(StorageBarWithUsageDetails), new PropertyMetadata(0.0, Refresh));

    public double SBUsedStorage
    {
        get => (double)GetValue(SBUsedStorageProperty);

        set
        {
            SetValue(SBUsedStorageProperty, value);
        }
    }

    public static readonly DependencyProperty SBUsedStorageProperty =
        DependencyProperty.Register(nameof(SBUsedStorage), typeof(double), typeof(StorageBarWithUsageDetails), new PropertyMetadata(0.0, Refresh));

    public double SBFreeSpace
    {
        get => (double)GetValue(SBFreeSpaceProperty);

        set
        {
            SetValue(SBFreeSpaceProperty, value);
        }
    }

    public static readonly DependencyProperty SBFreeSpaceProperty =
        DependencyProperty.Register(nameof(SBFreeSpace), typeof(double), typeof(StorageBarWithUsageDetails), new PropertyMetadata(0.0, Refresh));

    public StorageBarState SBBarState
    {
        get => (StorageBarState)GetValue(SBBarStateProperty);

        set
        {
            SetValue(SBBarStateProperty, value);
        }
    }

    public static readonly DependencyProperty SBBarStateProperty =
        DependencyProperty.Register(nameof(SBBarState), typeof(StorageBarState), typeof(StorageBarWithUsageDetails), new PropertyMetadata(StorageBarState.None, Refresh));

    /// <summary>
    /// Captures the bar fill defined in XAML right after InitializeComponent, so UnlimitedState and
    /// StorageStatusState can restore it after ErrorState has swapped in the error brush.
    /// </summary>
    private System.Windows.Media.Brush _defaultStorageBarFill;

    public StorageBarWithUsageDetails()
    {
        InitializeComponent();
        _defaultStorageBarFill = CloudStorageBar.Fill;
    }

    /// <summary>
    /// Bar widths depend on ActualWidth, which is zero before layout, so redrawing here fills in
    /// the segments once the control is sized and keeps them in step with later resizes.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        Refresh();
    }

    private static void Refresh(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is StorageBarWithUsageDetails obj)
        {
            obj.Refresh();
        }
    }

    /// <summary>
    /// Hides the used segment first, and only GetUsedSpaceBar makes it visible again, so a routine
    /// that draws nothing leaves it hidden. The SB* values are always overwritten from
    /// StorageModel, so a value set directly on one of them lasts only until the next refresh.
    /// </summary>
    private void Refresh()
    {
        UsedStorageBar.Visibility = Visibility.Hidden;
        SBBarState = StorageModel.BarState;
        SBRequiredStorage = StorageModel.RequiredStorage;
        SBUsedStorage = StorageModel.UsedStorage;
        SBFreeSpace = StorageModel.FreeSpace;
        SBTotalStorage = StorageModel.TotalStorage;
        // A null or None state stops here, before either label is touched; the left label is
        // refreshed only after one of the state routines has run.
        if (SBBarState == null || SBBarState.Equals(StorageBarState.None))
        {
            return;
        }
        if (SBBarState.IsCalculating)
        {
            CalculatingState();
        }
        else if (SBBarState.Equals(StorageBarState.Error))
        {
            ErrorState();
        }
        else if (SBBarState.Equals(StorageBarState.Unlimited))
        {
            UnlimitedState();
        }
        else
        {
            StorageStatusState();
        }
        LeftLabel.Text = SBLeftLabelText;
    }

    /// <summary>
    /// While calculating, draws only the used segment, and only when the state is not also
    /// unlimited or error; the right label and the fill keep whatever they showed before.
    /// </summary>
    private void CalculatingState()
    {
        if (!SBBarState.IsUnlimitedState && !SBBarState.IsErrorState)
        {
            var actualWidth = StorageBarContainer.ActualWidth;
            if (actualWidth == 0.0)
            {
                return;
            }
            GetUsedSpaceBar(actualWidth, SBTotalStorage);
        }
    }

    private void UnlimitedState()
    {
        CloudStorageBar.Fill = _defaultStorageBarFill;
        // Shows used plus required, or required alone when nothing is used yet: used 0 and
        // required 2 pass 2, used 5 and required 2 pass 7.
        RightLabel.Text = StorageBarHelper.GetUnlimitedText(SBUsedStorage == 0.0 ? SBRequiredStorage : SBUsedStorage + SBRequiredStorage);
    }

    /// <summary>
    /// Does nothing unless some storage is used. An overage state writes used against total without
    /// decimals and draws no bar. Otherwise, once laid out, it draws the used segment, reports used
    /// plus required as over the plan and switches the fill to the StorageErrorBrash resource.
    /// </summary>
    private void ErrorState()
    {
        if (SBUsedStorage > 0.0)
        {
            if (SBBarState.IsOverrage)
            {
                RightLabel.Text = StorageBarHelper.GetRightLabelText(SBUsedStorage, SBTotalStorage, isdecimalused: false);
                return;
            }
            if (StorageBarContainer.ActualWidth == 0.0)
            {
                return;
            }
            GetUsedSpaceBar(StorageBarContainer.ActualWidth, SBTotalStorage);
            RightLabel.Text = StorageBarHelper.GetOverPlanLimitText(SBUsedStorage + SBRequiredStorage);
            CloudStorageBar.Fill = new FrameworkElement().FindResource("StorageErrorBrash") as System.Windows.Media.SolidColorBrush;
        }
    }

    private void StorageStatusState()
    {
        CloudStorageBar.Fill = _defaultStorageBarFill;
        var actualWidth = StorageBarContainer.ActualWidth;
        if (actualWidth == 0.0)
        {
            return;
        }
        GetUsedSpaceBar(actualWidth, SBTotalStorage);
        // The required segment is resized only when there is a required amount, so a zero required
        // value leaves its previous width.
        if (SBRequiredStorage != 0.0 && actualWidth > 0.0)
        {
            RequiredStorageBar.Width = StorageBarHelper.CalculateWidth(SBRequiredStorage, actualWidth, SBTotalStorage);
        }

        if (SBUsedStorage != 0.0 || SBRequiredStorage != 0.0 || SBTotalStorage != 0.0)
        {
            // The amount follows the same rule as UnlimitedState: used 3, required 2 and total 10
            // give 5 of 10 with decimals, while used 0 gives just the required 2. When all three
            // values are zero the label keeps its old text.
            RightLabel.Text = StorageBarHelper.GetRightLabelText((SBUsedStorage > 0.0) ? (SBUsedStorage + SBRequiredStorage) : SBRequiredStorage, SBTotalStorage, true);
        }
    }

    /// <summary>
    /// Sizes the used segment against total and makes it visible, but only for positive usage;
    /// otherwise the segment stays hidden, as Refresh left it.
    /// </summary>
    private void GetUsedSpaceBar(double actualwidth, double total)
    {
        if (SBUsedStorage > 0.0)
        {
            UsedStorageBar.Width = StorageBarHelper.CalculateWidth(SBUsedStorage, actualwidth, total);
            UsedStorageBar.Visibility = Visibility.Visible;
        }
    }
}
