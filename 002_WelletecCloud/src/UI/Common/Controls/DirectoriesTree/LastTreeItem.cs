/*
 * Reports whether a tree item is the last child of its parent item, or null when its logical
 * parent is not a TreeViewItem, such as for a root item.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Common.Controls.DirectoriesTree;

internal class LastTreeItem
{
    public bool? IsItLastTreeItem(object value)
    {
        TreeViewItem treeViewItem = (TreeViewItem)value;
        TreeViewItem? parentTreeViewItem = treeViewItem.Parent as TreeViewItem;

        return parentTreeViewItem is not null
            ? parentTreeViewItem.Items[^1] as TreeViewItem == treeViewItem
            : null;
    }
}
