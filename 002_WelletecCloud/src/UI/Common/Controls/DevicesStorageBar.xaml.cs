/*
 * Draws a horizontal storage bar split into one coloured segment per device, followed by a segment
 * for the space still required. Every dependency property change goes through the static Refresh
 * callback into SetTheStorageBarValues, which switches on the changed property's name. The two
 * label properties copy their text into the label blocks, and ReqStorageBackground recolours the
 * remainder bar. Only a new DeviceStorageList rebuilds the segment widths. The width, total and
 * unlimited values are read at that moment, so they must be set before the list for the layout to
 * use them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;
using Welletec.Cloud.UI.ViewModels;

namespace Welletec.Cloud.UI.Common.Controls;

/// <summary>
///     Interaction logic for DevicesStorageBar.xaml
/// </summary>
public partial class DevicesStorageBar
{
    /// <summary>
    /// Every property here uses Refresh as its change callback, which WPF invokes only when the
    /// stored value actually changes. Adding items to the same list instance therefore does not
    /// redraw; a new list must be assigned.
    /// </summary>
    public static readonly DependencyProperty DeviceStorageListProperty = DependencyProperty.Register("DeviceStorageList", typeof (List<StorageBarModel>), typeof (DevicesStorageBar), new PropertyMetadata(new List<StorageBarModel>(), Refresh));
    public static readonly DependencyProperty TotalStorageProperty = DependencyProperty.Register("TotalStorage", typeof (double), typeof (DevicesStorageBar), new PropertyMetadata(0.0, Refresh));
    public static readonly DependencyProperty UsedStorageProperty = DependencyProperty.Register("UsedStorage", typeof (double), typeof (DevicesStorageBar), new PropertyMetadata(0.0, Refresh));
    public static readonly DependencyProperty ReqStorageBackgroundProperty = DependencyProperty.Register("ReqStorageBackground", typeof (SolidColorBrush), typeof (DevicesStorageBar), new PropertyMetadata(new SolidColorBrush(Colors.Gray), Refresh));
    public static readonly DependencyProperty IsUnlimitedStorageProperty = DependencyProperty.Register("IsUnlimitedStorage", typeof (bool), typeof (DevicesStorageBar), new PropertyMetadata(false, Refresh));
    public static readonly DependencyProperty ColorPartitionTypeProperty = DependencyProperty.Register("ColorPartitionType", typeof (ColorPartitionMode), typeof (DevicesStorageBar), new PropertyMetadata(ColorPartitionMode.Single, Refresh));
    public static readonly DependencyProperty StorageBarWidthProperty = DependencyProperty.Register("StorageBarWidth", typeof (double), typeof (DevicesStorageBar), new PropertyMetadata(0.0, Refresh));
    public static readonly DependencyProperty LeftLabelTextProperty = DependencyProperty.Register("LeftLabelText", typeof (string), typeof (DevicesStorageBar), new PropertyMetadata(string.Empty, Refresh));
    public static readonly DependencyProperty RightLabelTextProperty = DependencyProperty.Register("RightLabelText", typeof (string), typeof (DevicesStorageBar), new PropertyMetadata(string.Empty, Refresh));

    public DevicesStorageBar()
    {
        InitializeComponent();

        // Seeds RequiredStorage from whatever TotalStorage holds during construction. The
        // device-list branch of SetTheStorageBarValues later overwrites it with the computed
        // remainder.
        RequiredStorage = TotalStorage;
    }

    public List<StorageBarModel> DeviceStorageList
    {
        get => (List<StorageBarModel>) GetValue(DeviceStorageListProperty);
        set => SetValue(DeviceStorageListProperty, value);
    }

    public double TotalStorage
    {
        get => (double) GetValue(TotalStorageProperty);
        set => SetValue(TotalStorageProperty, value);
    }

    public double UsedStorage
    {
        get => (double) GetValue(UsedStorageProperty);
        set => SetValue(UsedStorageProperty, value);
    }

    public SolidColorBrush ReqStorageBackground
    {
        get => (SolidColorBrush) GetValue(ReqStorageBackgroundProperty);
        set => SetValue(ReqStorageBackgroundProperty, value);
    }

    public bool IsUnlimitedStorage
    {
        get => (bool) GetValue(IsUnlimitedStorageProperty);
        set => SetValue(IsUnlimitedStorageProperty, value);
    }

    public ColorPartitionMode ColorPartitionType
    {
        get => (ColorPartitionMode) GetValue(ColorPartitionTypeProperty);
        set => SetValue(ColorPartitionTypeProperty, value);
    }

    public string LeftLabelText
    {
        get => (string) GetValue(LeftLabelTextProperty);
        set => SetValue(LeftLabelTextProperty, value);
    }

    public string RightLabelText
    {
        get => (string) GetValue(RightLabelTextProperty);
        set => SetValue(RightLabelTextProperty, value);
    }

    /// <summary>
    /// Plain CLR property, not a dependency property, so assigning it raises no change callback and
    /// does not resize RequiredStorageBar by itself.
    /// </summary>
    public double RequiredStorage { get; set; }

    /// <summary>
    /// Holds the per-segment widths and colours bound as ItemsSource of DeviceStorageBar. It is
    /// rebuilt as a fresh list on every device-list refresh.
    /// </summary>
    public List<StorageBarModel> DeviceStorageBarWidthList
    {
        get;
        set;
    }

    public double StorageBarWidth { get => (double) GetValue(StorageBarWidthProperty);
        set => SetValue(StorageBarWidthProperty, value);
    }

    /// <summary>
    /// Shared change callback for all registered properties. It forwards the changed property's
    /// name to the instance so that one switch decides what to redraw.
    /// </summary>
    private static void Refresh(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is DevicesStorageBar control) control.SetTheStorageBarValues(e.Property.Name);
    }

    private void SetTheStorageBarValues(string propertyName)
    {
        // Property names not listed here, such as TotalStorage, UsedStorage, IsUnlimitedStorage,
        // ColorPartitionType and StorageBarWidth, fall through without any redraw.
        switch (propertyName)
        {
            case nameof(LeftLabelText):
                LeftLabel.Text = LeftLabelText;
                return;
            case nameof(RightLabelText):
                RightLabel.Text = RightLabelText;
                return;
            case nameof(DeviceStorageList):
                // A null or empty list leaves the previous segments, remainder bar and ItemsSource
                // untouched.
                if (DeviceStorageList != null && DeviceStorageList.Count > 0)
                {
                    DeviceStorageBarWidthList = new List<StorageBarModel>();
                    // In unlimited mode the devices themselves define the scale, so their sum
                    // fills the whole bar; otherwise the bar is scaled against TotalStorage.
                    double total = IsUnlimitedStorage ? DeviceStorageList.Sum(s => s.Storage) : TotalStorage;
                    const int spaceBetweenStorageBars = 2;
                    // Reserves three pixels per device: the two-pixel gap plus the one pixel added
                    // back to every segment below. For StorageBarWidth 300 and three devices,
                    // barWidth is 300 - (2*3 + 3) = 291.
                    var barWidth = StorageBarWidth - (spaceBetweenStorageBars * DeviceStorageList.Count + DeviceStorageList.Count);
                    // A zero total would make the division below yield NaN or infinity, so instead
                    // one full-width segment is drawn in the first device's colour.
                    if (total == 0)
                    {
                        DeviceStorageBarWidthList.Add(new StorageBarModel
                        {
                            BarWidth = StorageBarWidth,
                            StorageColor = DeviceStorageList.First().StorageColor
                        });
                    }
                    else
                    {
                        // Each segment takes its share of barWidth plus one pixel. For a total of
                        // 100 and devices of 10, 20 and 30, the widths are 30.1, 59.2 and 88.3.
                        foreach (var item in DeviceStorageList)
                            DeviceStorageBarWidthList.Add(new StorageBarModel
                            {
                                BarWidth = item.Storage / total * barWidth + 1,
                                StorageColor = item.StorageColor
                            });
                    }

                    // Remaining space is the scale total minus what the devices hold, clamped at
                    // zero. With the numbers above it is 100 - 60 = 40. In unlimited mode it comes
                    // out as 0, because total is that same sum.
                    RequiredStorage = total - DeviceStorageList.Sum(d => d.Storage);
                    if (RequiredStorage < 0) RequiredStorage = 0;
                    // Unlimited mode collapses the remainder bar to zero width. Otherwise
                    // StorageBarHelper.CalculateWidth sizes it from RequiredStorage against the
                    // full StorageBarWidth and TotalStorage.
                    RequiredStorageBar.Width = IsUnlimitedStorage ? 0 : StorageBarHelper.CalculateWidth(RequiredStorage, StorageBarWidth, TotalStorage);

                    DeviceStorageBar.ItemsSource = DeviceStorageBarWidthList;
                }

                break;
            case nameof(ReqStorageBackground):
                // Recolours the remainder bar directly without recalculating any width.
                RequiredStorageBar.Fill = ReqStorageBackground;
                break;
        }
    }
}
