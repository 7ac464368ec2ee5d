/*
 * Declares an attached property that lets any UIElement carry a solid brush for a storage bar
 * colour, with static get and set accessors. The default is null.
 */
using System.Windows;
using System.Windows.Media;

namespace Welletec.Cloud.UI.Common.Controls;

public class DeviceListboxItemExtensions : DependencyObject
{
    public static void SetStorageBarColor(UIElement element, SolidColorBrush value)
    {
        element.SetValue(StorageBarColorProperty, value);
    }

    public static SolidColorBrush GetStorageBarColor(UIElement element)
    {
        return (SolidColorBrush)element.GetValue(StorageBarColorProperty);
    }

    /// <summary>
    /// The explicit null default means elements without a set value return null from
    /// GetStorageBarColor.
    /// </summary>
    public static readonly DependencyProperty StorageBarColorProperty =
    DependencyProperty.RegisterAttached("StorageBarColor", typeof(SolidColorBrush), typeof(DeviceListboxItemExtensions), new PropertyMetadata(null));
}
