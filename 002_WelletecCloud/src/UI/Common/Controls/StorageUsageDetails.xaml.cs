/*
 * Hosts its XAML content and adds one bool dependency property, ShowMyDeviceStorage, which
 * defaults to false and has no change callback, so nothing in this class reacts when it is set.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Common.Controls;

public partial class StorageUsageDetails : UserControl
{
    public static readonly DependencyProperty ShowMyDeviceStorageProperty =
            DependencyProperty.Register(nameof(ShowMyDeviceStorage), typeof(bool), typeof(StorageUsageDetails), new PropertyMetadata(false));

    public bool ShowMyDeviceStorage
    {
        get => (bool)GetValue(ShowMyDeviceStorageProperty);

        set
        {
            SetValue(ShowMyDeviceStorageProperty, value);
        }
    }

    public StorageUsageDetails()
    {
        InitializeComponent();
    }
}
