/*
 * Keeps the app's tray notifications in a SysTrayToastNotifications collection, exposes six
 * derived slots as observable properties, and persists two lists, dismissed and current, as JSON
 * in UserSettings. Every change goes through the collection first, and then OnNotificationsChange
 * copies the slots. With notify set it does so on a background task through setters that raise
 * PropertyChanged; otherwise it writes the backing fields without any event. Show changes memory
 * only, ShowAndSave also saves the current list when the item is new, and both Remove overloads
 * save both lists after a removal. Dismiss saves the dismissed list unless limited to the current
 * session, and Load clears the collection and replays both lists from settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.CrossCutting;
using Splat;

namespace Welletec.Cloud.UI.Models
{
    public class SysTrayNotifications : ReactiveObject, IEnableLogger, ISysTrayNotifications
    {
        /// <summary>
        /// _lockSettings guards serializing into and reading from the two settings strings; _lock
        /// keeps the six-slot refreshes from interleaving.
        /// </summary>
        private readonly object _lockSettings = new object();
        private readonly object _lock = new object();

        private readonly UserSettings _settings;
        private readonly SysTrayToastNotifications _notifications = new SysTrayToastNotifications();

        /// <summary>
        /// Assigned only from OnNotificationsChange; the other five properties follow the same
        /// pattern.
        /// </summary>
        public SysTrayToastNotification HighPriorityNotification { get => _highPriorityNotification;
            private set { _highPriorityNotification = value; this.RaisePropertyChanged();} }

        private SysTrayToastNotification _highPriorityNotification = SysTrayToastNotification.None;

        public SysTrayToastNotification ActiveMessageNotification { get => _activeMessageNotification;
            private set { _activeMessageNotification = value; this.RaisePropertyChanged();} }

        private SysTrayToastNotification _activeMessageNotification = SysTrayToastNotification.None;

        public SysTrayToastNotification ActiveToastNotification { get => _activeToastNotification;
            private set { _activeToastNotification = value; this.RaisePropertyChanged();} }

        private SysTrayToastNotification _activeToastNotification = SysTrayToastNotification.None;

        public SysTrayToastNotification TopActiveNotification { get => _topActiveNotification;
            private set { _topActiveNotification = value; this.RaisePropertyChanged();} }

        private SysTrayToastNotification _topActiveNotification = SysTrayToastNotification.None;

        public SysTrayToastNotification BottomActiveNotification { get => _bottomActiveNotification;
            private set { _bottomActiveNotification = value; this.RaisePropertyChanged();} }

        private SysTrayToastNotification _bottomActiveNotification = SysTrayToastNotification.None;

        public SysTrayToastNotification FullViewNotification { get => _fullViewNotification;
            private set { _fullViewNotification = value; this.RaisePropertyChanged();} }

        private SysTrayToastNotification _fullViewNotification = SysTrayToastNotification.None;

        public SysTrayNotifications(UserSettings settings)
        {
            // Reset runs before _settings is set, which works because it touches only the
            // collection and the slots.
            Reset();
            _settings = settings;
        }

        public bool HasActiveMessage(SysTrayToastNotification messageNotification)
        {
            // True only for a message notification that is neither None nor dismissed and equals
            // the argument under the type's == operator.
            return _notifications.Any(x => !x.IsNone && !x.IsDismissed && x.IsMessageNotification && x == messageNotification);
        }

        public bool Any(Func<SysTrayToastNotification, bool> match) => _notifications.Any(match);

        public void Reset()
        {
            // Settings are not rewritten, so the saved lists remain until the next save.
            _notifications.Clean();
            // Let them know there is nothing!
            OnNotificationsChange(true);
        }

        /// <summary>
        /// Checks the full-view, bottom and top slots in that order. A slot is removed when it
        /// allows removal on close, otherwise dismissed when it allows that, and every dismissal
        /// here is persisted.
        /// </summary>
        public void OnToolbarClose()
        {
            if (FullViewNotification.CanDismissOnClose)
            {
                Dismiss(FullViewNotification, forCurrentSession: false, notify: true);
            }

            if (BottomActiveNotification.CanRemoveOnClose)
            {
                this.Log().Debug($"OnToolbarClose Remove {BottomActiveNotification}");
                Remove(notify: true, BottomActiveNotification);
            }
            else if (BottomActiveNotification.CanDismissOnClose)
            {
                this.Log().Debug($"OnToolbarClose  Dismiss {BottomActiveNotification}");
                Dismiss(BottomActiveNotification, forCurrentSession: false, notify: true);
            }

            if (TopActiveNotification.CanRemoveOnClose)
            {
                this.Log().Debug($"OnToolbarClose Remove {TopActiveNotification}");
                Remove(notify: true, TopActiveNotification);
            }
            else if (TopActiveNotification.CanDismissOnClose)
            {
                this.Log().Debug($"OnToolbarClose Dismiss {TopActiveNotification}");
                Dismiss(TopActiveNotification, forCurrentSession: false, notify: true);
            }
        }

        /// <summary>
        /// Removes the active message from memory only; the saved current list is left as is, so a
        /// later Load brings it back unless another save rewrote that list first.
        /// </summary>
        public void DismissMessage() => RemoveAndDoNotSave(_notifications.ActiveMessageNotification);

        public bool Show(SysTrayToastNotification notification)
        {
            // Add reports whether the item was new; a duplicate still refreshes the slots, but
            // silently.
            var isNew = _notifications.Add(notification);

            OnNotificationsChange(isNew);
            return isNew;
        }

        public bool ShowAndSave(SysTrayToastNotification notification)
        {
            var isNew = _notifications.Add(notification);

            // Only a new item rewrites the saved current list; the dismissed list is untouched.
            if (isNew)
            {
                SaveCurrentNotification();
            }

            OnNotificationsChange(isNew);
            return isNew;
        }

        public bool Remove(params SysTrayToastNotification[] notifications)
        {
            return Remove(notify: true, notifications);
        }

        bool Remove(bool notify, params SysTrayToastNotification [] notifications)
        {
            // Both saved lists are rewritten only when at least one item was removed.
            var removed = RemoveAndDoNotSave(notify, notifications);

            if (removed)
            {
                SaveDismissed();
                SaveCurrentNotification();
            }

            return removed;
        }

        public bool Remove(Predicate<SysTrayToastNotification> match)
        {
            var removed = _notifications.Remove(match);

            // Refreshes silently when nothing matched, and with events when something did.
            OnNotificationsChange(removed);

            if (removed)
            {
                SaveDismissed();
                SaveCurrentNotification();
            }

            return removed;
        }

        public bool Dismiss(SysTrayToastNotification notification) => Dismiss(notification, forCurrentSession: false);

        public bool Dismiss(SysTrayToastNotification notification, bool forCurrentSession) =>
            Dismiss(notification, forCurrentSession, notify: true);

        /// <summary>
        /// Events fire only when the collection accepted the dismissal and notify is set. Unless
        /// forCurrentSession is set, the dismissed list is saved even when the dismissal returned
        /// false.
        /// </summary>
        bool Dismiss(SysTrayToastNotification notification, bool forCurrentSession, bool notify)
        {
            this.Log().Debug($"Notification {notification} dismissed.");

            var result = _notifications.Dismiss(notification);

            OnNotificationsChange(result && notify);

            if (forCurrentSession)
            {
                return result;
            }

            SaveDismissed();

            return result;
        }

        public void Load()
        {
            // capture for details of exceptions
            var isNullDetails = new List<KeyValuePair<string, bool>>();
            // Load holds the same lock as the save methods, so no save writes the settings while
            // they are being read.
            lock (_lockSettings)
            {
                try
                {
                    // isNullDetails records which values were null at each step, so a failure log
                    // shows how far loading got.
                    isNullDetails.Add(new KeyValuePair<string, bool>(nameof(_notifications), _notifications == null));
                    isNullDetails.Add(new KeyValuePair<string, bool>(nameof(_settings), _settings == null));

                    // Clears before reading; empty dismissed settings mean nothing was dismissed,
                    // and current notifications are still loaded in that case.
                    _notifications.Clean();
                    var dismissedNotifications = JsonConvertEx.DeserializeObject(_settings.DismissedToastNotifications,
                        new List<SysTrayToastNotification>(), new EnumerationJsonConverter<SysTrayToastNotification>());
                    isNullDetails.Add(new KeyValuePair<string, bool>(nameof(dismissedNotifications), dismissedNotifications == null));
                    isNullDetails.Add(new KeyValuePair<string, bool>("_settings.CurrentToastNotifications", _settings.CurrentToastNotifications == null));

                    var currentNotifications =
                        JsonConvertEx.DeserializeObject(_settings.CurrentToastNotifications,
                            new List<SysTrayToastNotification>(), new EnumerationJsonConverter<SysTrayToastNotification>());
                    isNullDetails.Add(new KeyValuePair<string, bool>(nameof(currentNotifications), currentNotifications == null));


                    // Dismissals from settings are applied before the current notifications are
                    // added back.
                    if (dismissedNotifications != null)
                    {
                        foreach (var n in dismissedNotifications)
                        {
                            this.Log().Info(Constants.IncludeFromCloudErrorMetricsEvent, $"Loaded from settings...ToastNotification {n} dismissed.");
                            _notifications.Dismiss(n);
                        }
                    }

                    if (currentNotifications != null)
                    {
                        foreach (var n in currentNotifications)
                        {
                            this.Log().Info(Constants.IncludeFromCloudErrorMetricsEvent, $"Loaded from settings...ToastNotification {n} added.");
                            _notifications.Add(n);
                        }
                    }

                    //notify
                    OnNotificationsChange(true);
                }
                catch (Exception ex)
                {
                    // With nothing null so far, this yields text such as "_notifications is null
                    // False,_settings is null False".
                    var listOfNullValues = string.Join(",", isNullDetails.Select(x => $"{x.Key} is null {x.Value}").ToArray());
                    this.Log().Info(ex, Constants.IncludeFromCloudErrorMetricsEvent + "Failed to load SystrayNotification." + listOfNullValues);

                    // The exception still reaches the caller after it is logged.
                    throw ex ;
                }
            }
        }

        void SaveDismissed()
        {
            lock (_lockSettings)
            {
                // Uses the same enumeration converter as Load, so the saved text can be read back
                // there.
                _settings.DismissedToastNotifications =
                    JsonConvertEx.SerializeObject(_notifications.DismissNotifications, new EnumerationJsonConverter<SysTrayToastNotification>());
            }
        }

        void SaveCurrentNotification()
        {
            lock (_lockSettings)
            {
                _settings.CurrentToastNotifications =
                    JsonConvertEx.SerializeObject(_notifications.CurrentNotifications,
                        new EnumerationJsonConverter<SysTrayToastNotification>());
            }
        }

        bool RemoveAndDoNotSave(params SysTrayToastNotification[] notifications) => RemoveAndDoNotSave(true, notifications);

        /// <summary>
        /// A null array returns false without refreshing, and None entries are skipped. Example:
        /// with X present, passing None and X removes X and returns true, and events are raised
        /// when notify is set.
        /// </summary>
        bool RemoveAndDoNotSave(bool notify, params SysTrayToastNotification [] notifications)
        {
            if (notifications == null)
            {
                return false;
            }

            var removed = false;
            foreach (var n in notifications)
            {
                if (n.IsNone)
                {
                    continue;
                }

                if(_notifications.Remove(n))
                {
                    removed = true;
                }
            }

            OnNotificationsChange(removed && notify);
            return removed;
        }

        /// <summary>
        /// With notify false the backing fields are written directly under _lock, so no
        /// PropertyChanged is raised.
        /// </summary>
        void OnNotificationsChange(bool notify)
        {
            if (notify == false)
            {
                lock (_lock)
                {
                    _highPriorityNotification = _notifications.HighPriorityNotification;
                    _topActiveNotification = _notifications.TopActiveNotification;
                    _bottomActiveNotification = _notifications.BottomActiveNotification;
                    _fullViewNotification = _notifications.FullViewNotification;
                    _activeMessageNotification = _notifications.ActiveMessageNotification;
                    _activeToastNotification = _notifications.ActiveToastNotification;
                }
                return;
            }

            // The task is not awaited, so properties read right after a notifying call can still
            // hold earlier values, and the change events are raised on a thread-pool thread.
            Task.Run(() =>
            {
                lock (_lock)
                {
                    HighPriorityNotification = _notifications.HighPriorityNotification;
                    TopActiveNotification = _notifications.TopActiveNotification;
                    BottomActiveNotification = _notifications.BottomActiveNotification;
                    FullViewNotification = _notifications.FullViewNotification;
                    ActiveMessageNotification = _notifications.ActiveMessageNotification;
                    ActiveToastNotification = _notifications.ActiveToastNotification;
                }
            });
        }
    }
}
