/*
 * Maps a file's sync state to one of three recent-file templates assigned in XAML, with the synced
 * template as the fallback for everything not matched.
 */
using Welletec.Cloud.Abstractions;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Commons.TemplateSelectors
{
    public class RecentFileMessageSelector: DataTemplateSelector
    {
        public DataTemplate RecentSyncedTemplate { get; set; }
        public DataTemplate RecentSyncingTemplate { get; set; }
        public DataTemplate RecentPausedTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null) return null;
            // Items that are not SyncStates skip the switch and get the synced template instead of
            // throwing on a cast.
            if (item is SyncStates)
            {
                SyncStates state = (SyncStates)item;
                switch (state)
                {
                    case SyncStates.Synced:
                        return RecentSyncedTemplate;
                    case SyncStates.Paused:
                        return RecentPausedTemplate;                   
                    // The ready, queued and re-sync states all share the syncing template.
                    case SyncStates.ReadyToSync:
                    case SyncStates.QueuedForSync:
                    case SyncStates.ReSync:
                        return RecentSyncingTemplate;
                }
            }            
            // SyncStates values not listed above, and non-SyncStates items, both end up with the
            // synced template.
            return RecentSyncedTemplate;
        }
    }
}
