/*
 * Maps a TreeViewItem to Visible when it is the last child of a parent TreeViewItem and to
 * Collapsed otherwise, including items with no parent item. It works one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Welletec.Cloud.UI.Common.Controls.DirectoriesTree;

public class TreeItemIsLastVisibilityConverter : IValueConverter
{
    readonly LastTreeItem _lastTreeItem = new();

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return _lastTreeItem.IsItLastTreeItem(value) == true
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
