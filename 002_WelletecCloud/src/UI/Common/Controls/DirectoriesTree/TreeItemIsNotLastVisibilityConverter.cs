/*
 * Maps a TreeViewItem to Visible only when it has a parent TreeViewItem and is not its last child.
 * Last children are Collapsed, and so are parentless items, whose check yields null.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Welletec.Cloud.UI.Common.Controls.DirectoriesTree;

public class TreeItemIsNotLastVisibilityConverter : IValueConverter
{
    readonly LastTreeItem _lastTreeItem = new();

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return _lastTreeItem.IsItLastTreeItem(value) == false
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
