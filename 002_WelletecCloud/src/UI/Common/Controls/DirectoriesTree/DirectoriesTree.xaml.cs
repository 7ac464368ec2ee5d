/*
 * Shows a small tree built from three dependency properties. PcName and UserName set the headers
 * of two items named in the XAML, and Directories fills UserNameItem with one child per string.
 * Each change callback writes straight into those items, so the view changes only when a property
 * is assigned.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Welletec.Cloud.UI.Common.Controls.DirectoriesTree;

/// <summary>
/// Interaction logic for DirectoriesTree.xaml
/// </summary>
public partial class DirectoriesTree : UserControl
{
    #region Dependency Properties
    public static readonly DependencyProperty PcNameProperty =
        DependencyProperty.Register(
            nameof(PcName),
            typeof(string),
            typeof(DirectoriesTree),
            new PropertyMetadata(default(string), PcNameChanged));

    public string PcName
    {
        get => (string)GetValue(PcNameProperty);
        set => SetValue(PcNameProperty, value);
    }

    public static readonly DependencyProperty UserNameProperty =
        DependencyProperty.Register(
            nameof(UserName),
            typeof(string),
            typeof(DirectoriesTree),
            new PropertyMetadata(default(string), UserNameChanged));

    public string UserName
    {
        get => (string)GetValue(UserNameProperty);
        set => SetValue(UserNameProperty, value);
    }

    /// <summary>
    /// The callback fires only when a different list is assigned. Adding to or removing from the
    /// current list in place leaves the tree stale.
    /// </summary>
    public static readonly DependencyProperty DirectoriesProperty =
        DependencyProperty.Register(
            nameof(Directories),
            typeof(List<string>),
            typeof(DirectoriesTree),
            new PropertyMetadata(default(List<string>), DirectoriesChanged));

    public List<string> Directories
    {
        get => (List<string>)GetValue(DirectoriesProperty);
        set => SetValue(DirectoriesProperty, value);
    }
    #endregion Dependency Properties

    public DirectoriesTree()
    {
        InitializeComponent();
    }

    #region Property changed methods

    private static void PcNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((DirectoriesTree)d).PcNameItem.Header = e.NewValue;
    }

    private static void UserNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((DirectoriesTree)d).UserNameItem.Header = e.NewValue;
    }

    private static void DirectoriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        DirectoriesTree tree = (DirectoriesTree)d;
        // Old children are removed first, so each assignment rebuilds the list rather than adding
        // to it.
        tree.UserNameItem.Items.Clear();
        // A null list leaves the node empty, and duplicate strings give duplicate items in list
        // order.
        foreach (var directory in tree.Directories ?? new List<string>())
        {
            TreeViewItem item = new() { Header = directory };
            tree.UserNameItem.Items.Add(item);
        }
    }

    #endregion Property changed methods
}
