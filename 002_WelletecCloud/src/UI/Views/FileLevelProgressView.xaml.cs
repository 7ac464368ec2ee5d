/*
 * Keeps the syncing file visible by scrolling it into view when it becomes selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.UI.Views;

/// <summary>
/// Interaction logic for FileLevelProgressView.xaml
/// </summary>
public partial class FileLevelProgressView : UserControl
{
    public FileLevelProgressView()
    {
        InitializeComponent();
    }

    private void myListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var lb = sender as ListBox;
        // A null selection skips the check; any other selected item is cast to DisplayProgress.
        if (lb?.SelectedItem != null && ((DisplayProgress)lb.SelectedItem).FileStatus == FileListStatus.Syncing)
        {
            // Deferred and preceded by UpdateLayout, so the scroll uses the list's layout after
            // the selection change.
            lb.Dispatcher.InvokeAsync(new Action(() =>
            {
                lb.UpdateLayout();
                lb.ScrollIntoView(lb.SelectedItem);
            }));
        }
    }
}
