/*
 * Shows storage usage as a ring of arcs plus a caption for the used amount. Each registered
 * property change calls SetTheStorageBarValues with that property's name. The method resets
 * _listofArcs and then updates only the part tied to that name: the caption, one of two arc
 * ItemsControls, or the derived ArcThickness. Arcs are built by StoargeGraphHelper from the
 * current TotalStorage and IsUnlimitedStorage, so those two must be set before the list they apply
 * to, because changing them later rebuilds nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;
using Welletec.Cloud.UI.ViewModels;

namespace Welletec.Cloud.UI.Common.Controls;

public partial class StorageGraph : UserControl
{
    /// <summary>
    /// Holds the arcs from the most recent list conversion; every property change replaces it with
    /// an empty list before the switch runs.
    /// </summary>
    private List<Arc> _listofArcs;

    public static readonly DependencyProperty IsUnlimitedStorageProperty = DependencyProperty.Register(nameof(IsUnlimitedStorage), typeof(bool), typeof(StorageGraph), new PropertyMetadata(false, Refresh));

    public StorageGraph()
    {
        InitializeComponent();
    }

    public double ArcSize
    {
        get
        {
            return (double)GetValue(ArcSizeProperty);
        }
        set
        {
            SetValue(ArcSizeProperty, value);
        }
    }

    public static readonly DependencyProperty ArcSizeProperty = DependencyProperty.Register(nameof(ArcSize), typeof(double), typeof(StorageGraph), new PropertyMetadata(0.0, Refresh));

    public double ArcThickness
    {
        get
        {
            return (double)GetValue(ArcThicknessProperty);
        }
        set
        {
            SetValue(ArcThicknessProperty, value);
        }
    }

    /// <summary>
    /// Registered without a change callback, so the assignment made when ArcSize changes does not
    /// re-enter SetTheStorageBarValues.
    /// </summary>
    public static readonly DependencyProperty ArcThicknessProperty = DependencyProperty.Register(nameof(ArcThickness), typeof(double), typeof(StorageGraph), new PropertyMetadata(0.0));

    public double TotalStorage
    {
        get => (double)GetValue(TotalStorageProperty);

        set
        {
            SetValue(TotalStorageProperty, value);
        }
    }

    public static readonly DependencyProperty TotalStorageProperty =
        DependencyProperty.Register(nameof(TotalStorage), typeof(double), typeof(StorageGraph), new PropertyMetadata(0.0, Refresh));

    public bool IsUnlimitedStorage
    {
        get => (bool)GetValue(IsUnlimitedStorageProperty);

        set
        {
            SetValue(IsUnlimitedStorageProperty, value);
        }
    }

    public bool IsStorageFull
    {
        get => (bool)GetValue(IsStorageFullProperty);

        set
        {
            SetValue(IsStorageFullProperty, value);
        }
    }

    public static readonly DependencyProperty IsStorageFullProperty =
        DependencyProperty.Register(nameof(IsStorageFull), typeof(bool), typeof(StorageGraph), new PropertyMetadata(false, Refresh));

    public ColorPartitionMode ColorPartitionType
    {
        get => (ColorPartitionMode)GetValue(ColorPartitionTypeProperty);

        set
        {
            SetValue(ColorPartitionTypeProperty, value);
        }
    }

    public static readonly DependencyProperty ColorPartitionTypeProperty =
        DependencyProperty.Register(nameof(ColorPartitionType), typeof(ColorPartitionMode), typeof(StorageGraph), new PropertyMetadata(ColorPartitionMode.Single, Refresh));

    public string UsedStorage
    {
        get => (string)GetValue(UsedStorageProperty);

        set
        {
            SetValue(UsedStorageProperty, value);
        }
    }

    public static readonly DependencyProperty UsedStorageProperty =
        DependencyProperty.Register(nameof(UsedStorage), typeof(string), typeof(StorageGraph), new PropertyMetadata(string.Empty, Refresh));

    public List<double> MemberStorageList
    {
        get => (List<double>)GetValue(MemberStorageListProperty);

        set
        {
            SetValue(MemberStorageListProperty, value);
        }
    }

    public static readonly DependencyProperty MemberStorageListProperty =
        DependencyProperty.Register(nameof(MemberStorageList), typeof(List<double>), typeof(StorageGraph), new PropertyMetadata(new List<double>(), Refresh));

    public List<StorageBarModel> AccountDeviceStorageList
    {
        get => (List<StorageBarModel>)GetValue(AccountDeviceStorageListProperty);

        set
        {
           SetValue(AccountDeviceStorageListProperty, value);
        }
    }

    public static readonly DependencyProperty AccountDeviceStorageListProperty =
        DependencyProperty.Register(nameof(AccountDeviceStorageList), typeof(List<StorageBarModel>), typeof(StorageGraph), new PropertyMetadata(new List<StorageBarModel>(), Refresh));

    /// <summary>
    /// Passes on the name of the changed property; properties with no case in the switch, such as
    /// TotalStorage, IsUnlimitedStorage or IsStorageFull, only reset _listofArcs.
    /// </summary>
    private static void Refresh(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is StorageGraph obj && e.Property != null)
        {
            obj.SetTheStorageBarValues(e.Property.Name);
        }
    }

    private void SetTheStorageBarValues(string propertyName)
    {
        _listofArcs = new List<Arc>();
        switch (propertyName)
        {
            case "UsedStorage":
                if (UsedStorage != null)
                {
                    // With a slash, keeps the text before the last one, so "3 GB / 10 GB" becomes
                    // "3 GB "; without one, removes "used", so "3 GB used" becomes "3 GB ".
                    // Surrounding spaces are kept.
                    txtTotalUsed.Text = ((UsedStorage.IndexOf("/") != -1) ? UsedStorage.Substring(0, UsedStorage.LastIndexOf('/')) : UsedStorage.Replace("used", ""));
                }
                break;
            case "MemberStorageList":
                // A null or empty list leaves the arcs already shown in place.
                if (MemberStorageList != null && MemberStorageList.Count > 0)
                {
                    _listofArcs = StoargeGraphHelper.ConvertStorageValuesToStorageArcs(TotalStorage, MemberStorageList, IsUnlimitedStorage);
                    MembersArcControl.ItemsSource = FinalListWithOffset(_listofArcs);
                }
                break;
            case "AccountDeviceStorageList":
                if (AccountDeviceStorageList != null && AccountDeviceStorageList.Count > 0)
                {
                    // Same conversion as for members, but it feeds the account device arcs control
                    // and leaves the member arcs untouched.
                    _listofArcs = StoargeGraphHelper.ConvertStorageValuesToStorageArcs(TotalStorage, AccountDeviceStorageList, IsUnlimitedStorage);
                    AccountDeviceArcControl.ItemsSource = FinalListWithOffset(_listofArcs);
                }
                break;
            case "ArcSize":
                // Thickness grows linearly with arc size: ArcSize 40 gives 0.1 * 40 + 0.5 = 4.5.
                ArcThickness = 0.1 * ArcSize + 0.5;
                break;
        }
    }

    /// <summary>
    /// With two or more arcs, lowers each arc's EndAngle by StoargeGraphHelper.OffSet; a single arc
    /// keeps its full end angle. It reads and returns _listofArcs, which both callers have just
    /// assigned and also pass in.
    /// </summary>
    private List<Arc> FinalListWithOffset(List<Arc> listofArcs)
    {
        if (_listofArcs.Count > 1)
        {
            _listofArcs.ToList().ForEach(delegate (Arc x)
            {
                x.EndAngle -= StoargeGraphHelper.OffSet;
            });
        }
        return _listofArcs;
    }
}
