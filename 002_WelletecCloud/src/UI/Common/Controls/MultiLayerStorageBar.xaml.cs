/*
 * Draws a storage bar whose device segments are plain numbers, turning them into pixel widths
 * keyed by position and appending a remainder bar for space still required. Every dependency
 * property change reaches SetTheStorageBarValues through the static Refresh callback. Labels and
 * the remainder colour are copied straight across. A change to the device list, total, bar width,
 * unlimited flag or full flag rebuilds the whole layout from the current values, so those inputs
 * can be set in any order once a non-empty list is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;
using Welletec.Cloud.UI.ViewModels;

namespace Welletec.Cloud.UI.Common.Controls;

/// <summary>
/// Interaction logic for MultiLayerStorageBar.xaml
/// </summary>
public partial class MultiLayerStorageBar
{
    /// <summary>
    /// Like every property here, it calls Refresh only when the stored value changes. Editing the
    /// existing list in place therefore does not redraw; assign a new list instance.
    /// </summary>
    public static readonly DependencyProperty DeviceStorageListProperty = DependencyProperty.Register("DeviceStorageList", typeof(List<double>), typeof(MultiLayerStorageBar), new PropertyMetadata(new List<double>(), Refresh));
    public static readonly DependencyProperty TotalStorageProperty = DependencyProperty.Register("TotalStorage", typeof(double), typeof(MultiLayerStorageBar), new PropertyMetadata(0.0, Refresh));
    public static readonly DependencyProperty UsedStorageProperty = DependencyProperty.Register("UsedStorage", typeof(double), typeof(MultiLayerStorageBar), new PropertyMetadata(0.0, Refresh));
    public static readonly DependencyProperty LeftLabelTextProperty = DependencyProperty.Register("LeftLabelText", typeof(string), typeof(MultiLayerStorageBar), new PropertyMetadata(string.Empty, Refresh));
    public static readonly DependencyProperty RightLabelTextProperty = DependencyProperty.Register("RightLabelText", typeof(string), typeof(MultiLayerStorageBar), new PropertyMetadata(string.Empty, Refresh));
    public static readonly DependencyProperty ReqStorageBackgroundProperty = DependencyProperty.Register("ReqStorageBackground", typeof(SolidColorBrush), typeof(MultiLayerStorageBar), new PropertyMetadata(new SolidColorBrush(Colors.Gray), Refresh));
    public static readonly DependencyProperty IsUnlimitedStorageProperty = DependencyProperty.Register("IsUnlimitedStorage", typeof(bool), typeof(MultiLayerStorageBar), new PropertyMetadata(false, Refresh));
    public static readonly DependencyProperty ColorPartitionTypeProperty = DependencyProperty.Register("ColorPartitionType", typeof(ColorPartitionMode), typeof(MultiLayerStorageBar), new PropertyMetadata(ColorPartitionMode.Single, Refresh));
    public static readonly DependencyProperty IsStorageFullProperty = DependencyProperty.Register("IsStorageFull", typeof(bool), typeof(MultiLayerStorageBar), new PropertyMetadata(false, Refresh));
    public static readonly DependencyProperty StorageBarWidthProperty = DependencyProperty.Register("StorageBarWidth", typeof(double), typeof(MultiLayerStorageBar), new PropertyMetadata(0.0, Refresh));

    public MultiLayerStorageBar()
    {
        InitializeComponent();

        // Seeds RequiredStorage from TotalStorage at construction; each rebuild in
        // SetTheStorageBarValues replaces it with the computed remainder.
        RequiredStorage = TotalStorage;
    }

    public List<double> DeviceStorageList
    {
        get => (List<double>)GetValue(DeviceStorageListProperty);
        set => SetValue(DeviceStorageListProperty, value);
    }
    public double TotalStorage
    {
        get => (double)GetValue(TotalStorageProperty);
        set => SetValue(TotalStorageProperty, value);
    }
    public double UsedStorage
    {
        get => (double)GetValue(UsedStorageProperty);
        set => SetValue(UsedStorageProperty, value);
    }
    public string LeftLabelText
    {
        get => (string)GetValue(LeftLabelTextProperty);
        set => SetValue(LeftLabelTextProperty, value);
    }
    public string RightLabelText
    {
        get => (string)GetValue(RightLabelTextProperty);
        set => SetValue(RightLabelTextProperty, value);
    }
    public SolidColorBrush ReqStorageBackground
    {
        get => (SolidColorBrush)GetValue(ReqStorageBackgroundProperty);
        set => SetValue(ReqStorageBackgroundProperty, value);
    }
    public bool IsUnlimitedStorage
    {
        get => (bool)GetValue(IsUnlimitedStorageProperty);
        set => SetValue(IsUnlimitedStorageProperty, value);
    }
    public bool IsStorageFull
    {
        get => (bool)GetValue(IsStorageFullProperty);
        set => SetValue(IsStorageFullProperty, value);
    }
    public ColorPartitionMode ColorPartitionType
    {
        get => (ColorPartitionMode)GetValue(ColorPartitionTypeProperty);
        set => SetValue(ColorPartitionTypeProperty, value);
    }
    /// <summary>
    /// Plain CLR property recomputed during each rebuild. Setting it from outside has no effect on
    /// the drawn bar, and the next rebuild overwrites it.
    /// </summary>
    public double RequiredStorage { get; set; }
    /// <summary>
    /// Maps each device's position in DeviceStorageList (0, 1, 2, ...) to its segment width.
    /// Because it is bound as ItemsSource, the items control receives key/value pairs rather than
    /// bare numbers.
    /// </summary>
    public Dictionary<int, double> DeviceStorageBarWidthList
    {
        get;
        set;
    }
    public double StorageBarWidth { get => (double)GetValue(StorageBarWidthProperty);
        set => SetValue(StorageBarWidthProperty, value);
    }

    /// <summary>
    /// Shared change callback that passes the changed property's name to the instance switch.
    /// </summary>
    private static void Refresh(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MultiLayerStorageBar control) control.SetTheStorageBarValues(e.Property.Name);
    }

    private void SetTheStorageBarValues(string propertyName)
    {
        switch (propertyName)
        {
            case nameof(LeftLabelText):
                LeftLabel.Text = LeftLabelText;
                return;
            case nameof(RightLabelText):
                RightLabel.Text = RightLabelText;
                return;
            // These five properties all affect segment or remainder widths, so each one reruns the
            // same rebuild. UsedStorage and ColorPartitionType changes fall through without any
            // redraw.
            case nameof(TotalStorage):
            case nameof(StorageBarWidth):
            case nameof(IsUnlimitedStorage):
            case nameof(IsStorageFull):
            case nameof(DeviceStorageList):
                // With a null or empty list nothing is rebuilt, so the earlier widths stay on
                // screen.
                if (DeviceStorageList != null && DeviceStorageList.Count > 0)
                {
                    DeviceStorageBarWidthList = new Dictionary<int, double>();
                    // In unlimited mode the device values themselves set the scale; otherwise they
                    // are measured against TotalStorage.
                    double total = IsUnlimitedStorage ? DeviceStorageList.Sum(s => s) : TotalStorage;

                    // A zero total would divide to NaN or infinity, so a single full-width entry
                    // under key 0 is used instead.
                    if (total == 0)
                        DeviceStorageBarWidthList.Add(0, StorageBarWidth);
                    else
                    {
                        int i = 0;
                        const int spaceBetweenStorageBars = 2;
                        // Subtracts three pixels per device: a two-pixel gap plus the one pixel
                        // restored to each segment. With StorageBarWidth 200 and two devices,
                        // barWidth is 200 - 6 = 194.
                        var barWidth = StorageBarWidth - (spaceBetweenStorageBars * DeviceStorageList.Count + DeviceStorageList.Count);
                        foreach (var item in DeviceStorageList)
                        {
                            // Share of barWidth plus one pixel. For total 50 and values 25 and 10,
                            // the widths are 25/50*194+1 = 98 and 10/50*194+1 = 39.8.
                            double width = (item / total * barWidth) + 1;
                            DeviceStorageBarWidthList.Add(i,width);
                            i++;
                        }
                    }
                    // Unlike the segment scale, the remainder is always measured against
                    // TotalStorage, even in unlimited mode, and clamped at zero. With TotalStorage
                    // 50 and values 25 and 10 it is 15.
                    RequiredStorage = TotalStorage - DeviceStorageList.Sum(d => d);
                    if (RequiredStorage < 0) RequiredStorage = 0;
                    // The remainder bar collapses to zero width when storage is unlimited or
                    // flagged full. Otherwise StorageBarHelper.CalculateWidth scales
                    // RequiredStorage within StorageBarWidth against TotalStorage.
                    RequiredStorageBar.Width = IsUnlimitedStorage || IsStorageFull ? 0 : StorageBarHelper.CalculateWidth(RequiredStorage, StorageBarWidth, TotalStorage);

                    // A new dictionary instance is assigned on each rebuild, so the items control
                    // always receives a fresh source.
                    DeviceStorageBar.ItemsSource = DeviceStorageBarWidthList;
                }
                break;
            case nameof(ReqStorageBackground):
                RequiredStorageBar.Fill = ReqStorageBackground;
                break;
        }
    }
}
