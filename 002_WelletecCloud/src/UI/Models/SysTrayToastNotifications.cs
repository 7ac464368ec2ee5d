/*
 * Tracks the system tray's notifications in a list guarded by a reader-writer lock and works out
 * which one to show in each slot. Queued notifications wait in a second list, and the next one
 * moves into the current list when the shown one is dismissed. Each mutating method changes the
 * lists under the write lock, releases it, and then calls UpdateNotification. UpdateNotification
 * sorts the non-dismissed items by priority and picks the first match for each slot. Dismissing a
 * non-queued item replaces it with a dismissed copy, which only DismissNotifications returns.
 */
using Welletec.Cloud.Abstractions;
using Welletec.CrossCutting;

using System.Reactive;
using System.Reactive.Concurrency;
using System.Security.Principal;

namespace Welletec.Cloud.UI.Models;

public class SysTrayToastNotifications : ReactiveObject, IEnableLogger
{
    public List<SysTrayToastNotification> DismissNotifications
    {
        get
        {
            try
            {
                _rwLock.EnterReadLock();
                // Returns a new sorted list, so callers may keep it after the read lock is
                // released.
                return _currentNotifications.Where(item => item.IsDismissed).OrderBy(item => item.Priority).ToList();
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }
    }

    public List<SysTrayToastNotification> CurrentNotifications
    {
        get
        {
            try
            {
                _rwLock.EnterReadLock();
                return _currentNotifications.Where(item => !item.IsDismissed && item == SysTrayToastNotification.UnArchiveError).OrderBy(item => item.Priority).ToList();
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }
    }

    public bool Any(Func<SysTrayToastNotification, bool> predicate)
    {
        try
        {
            _rwLock.EnterReadLock();
            // The predicate runs while the read lock is held, so it must not call back into this
            // object's mutating methods.
            return _currentNotifications.Any(predicate);
        }
        finally
        {
            _rwLock.ExitReadLock();
        }
    }

    private readonly ReaderWriterLockSlim _rwLock = new ReaderWriterLockSlim();
    private readonly List<SysTrayToastNotification> _currentNotifications = new List<SysTrayToastNotification>();
    private readonly List<SysTrayToastNotification> _queuedNotifications = new List<SysTrayToastNotification>();
    public SysTrayToastNotification HighPriorityNotification { get; private set; } = SysTrayToastNotification.None;
    public SysTrayToastNotification ActiveMessageNotification { get; private set; } = SysTrayToastNotification.None;
    public SysTrayToastNotification ActiveToastNotification { get; private set; } = SysTrayToastNotification.None;
    public SysTrayToastNotification TopActiveNotification { get; private set; } = SysTrayToastNotification.None;
    public SysTrayToastNotification BottomActiveNotification { get; private set; } = SysTrayToastNotification.None;

    public SysTrayToastNotification FullViewNotification { get; private set; } = SysTrayToastNotification.None;

    /// <summary>
    /// Queued notifications go through a waiting list so at most one queued notification is current
    /// at a time. Returns true when the item was newly added (for a queued item: when one became
    /// current).
    /// </summary>
    public bool Add(SysTrayToastNotification toastNotification)
    {
        var found = false;
        try
        {
            _rwLock.EnterWriteLock();
            if (toastNotification.IsQueued)
            {
                _queuedNotifications.Add(toastNotification);
                // If a queued item is already current, the new one stays waiting and the method
                // returns false.
                found = !MoveQueuedToCurrentNotifications();
            }
            else
            {
                // Containment uses the notification type's equality, so an equal notification
                // already present is not added a second time.
                found = _currentNotifications.Contains(toastNotification);
                if (!found)
                    _currentNotifications.Add(toastNotification);
                this.Log().Debug($"Add {toastNotification}  found :{found}");
            }
        }
        finally
        {
            _rwLock.ExitWriteLock();
        }

        // UpdateNotification takes the read lock itself, so it runs after the write lock is
        // released. The lock's default policy does not allow entering a read lock while holding
        // the write lock.
        UpdateNotification();
        return !found;
    }

    public bool Remove(SysTrayToastNotification toastNotification)
    {
        var found = false;
        using (var _ = _rwLock.AsUpgradableReaderLock())
        {
            // The check runs under an upgradable read lock, so the write lock is only taken when
            // there is something to remove.
            found = _currentNotifications.Contains(toastNotification);
            if (found)
            {
                _.UpgradeToWrite();
                _currentNotifications.Remove(toastNotification);
            }

            this.Log().Debug($"Remove {toastNotification}  found :{found}");
        }

        UpdateNotification();
        return found;
    }

    public bool Remove(Predicate<SysTrayToastNotification> match)
    {
        var matches = 0;
        try
        {
            _rwLock.EnterWriteLock();
            // Removes every matching notification, not just the first. Queued items removed this
            // way do not pull the next queued item in.
            matches = _currentNotifications.RemoveAll(match);
        }
        finally
        {
            _rwLock.ExitWriteLock();
        }

        UpdateNotification();
        return matches > 0;
    }

    public bool Dismiss(SysTrayToastNotification toastNotification)
    {
        var found = false;
        try
        {
            _rwLock.EnterWriteLock();
            found = _currentNotifications.Remove(toastNotification);
            this.Log().Debug($"Dismiss {toastNotification}  found :{found}");
            // A dismissed queued item is dropped outright and frees the current place for the next
            // waiting one. Other items are kept as a dismissed copy so DismissNotifications can
            // still list them. The copy is added even when the item was not in the list.
            if (toastNotification.IsQueued)
            {
                MoveQueuedToCurrentNotifications();
            }
            else
            {
                var dismissedNotification = SysTrayToastNotification.Dismiss(toastNotification);
                _currentNotifications.Add(dismissedNotification);
            }
        }
        finally
        {
            _rwLock.ExitWriteLock();
        }

        UpdateNotification();
        return found;
    }

    public void Clean()
    {
        try
        {
            _rwLock.EnterWriteLock();
            // Only the current list is cleared. Notifications still waiting in the queue remain,
            // and a later Add or Dismiss of a queued item promotes them.
            _currentNotifications.Clear();
        }
        finally
        {
            _rwLock.ExitWriteLock();
        }

        UpdateNotification();
    }


    private bool MoveQueuedToCurrentNotifications()
    {
        // Moves nothing and returns false when the queue is empty or a queued item is already
        // current.
        if (_queuedNotifications.Any() && !_currentNotifications.Any(a => a.IsQueued))
        {
            var item = _queuedNotifications.First();
            _queuedNotifications.Remove(item);
            _currentNotifications.Add(item);
            return true;
        }

        return false;
    }

    private void UpdateNotification()
    {
        try
        {
            _rwLock.EnterReadLock();
            // Example: items with priority 2 at Top and 1 at Bottom give HighPriorityNotification
            // the Bottom one, since lower Priority values sort first. A slot with no match falls
            // back to None.
            var items = _currentNotifications.Where(item => !item.IsDismissed).OrderBy(item => item.Priority).ToList();
            TopActiveNotification = items.FirstOrDefault(item => item.Position == ViewPosition.Top) ?? SysTrayToastNotification.None;
            BottomActiveNotification = items.FirstOrDefault(item => item.Position == ViewPosition.Bottom) ?? SysTrayToastNotification.None;
            FullViewNotification = items.FirstOrDefault(item => item.Position == ViewPosition.Full) ?? SysTrayToastNotification.None;
            ActiveToastNotification = items.FirstOrDefault(item => !item.IsMessageNotification) ?? SysTrayToastNotification.None;
            ActiveMessageNotification = items.FirstOrDefault(item => item.IsMessageNotification) ?? SysTrayToastNotification.None;
            HighPriorityNotification = items.FirstOrDefault() ?? SysTrayToastNotification.None;
        }
        finally
        {
            _rwLock.ExitReadLock();
        }
    }
}
