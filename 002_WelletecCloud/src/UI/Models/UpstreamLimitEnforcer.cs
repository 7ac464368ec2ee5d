/*
 * Counts uploaded bytes per day and per month in the user settings and compares them with the
 * limits from IUpstreamSyncLimits. It reacts through tray notifications, sync pausing and metrics
 * events. Limits apply only after onboarding is complete and at least eight whole days have passed
 * since setup, and initial-sync uploads are never counted. Init and UploadedBytes follow the same
 * order: monthly notifications, then a limits Update, then daily notifications. Reset zeroes the
 * counters when the local date changes and resumes sync paused by a daily breach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.CrossCutting;
using Splat;

namespace Welletec.Cloud.UI.Models;

public class UpstreamLimitEnforcer : IUpstreamLimitEnforcer, IEnableLogger, IEnableMetricsEventManager
{
    private readonly AppDataContext _appDataContext;
    private readonly IUpstreamSyncLimits _upstreamSyncLimits;
    private readonly SyncDataContext _syncDataContext;
    private IClientMetadataProvider ClientMetadataProvider => _syncDataContext.ClientMetadata;

    /// <summary>
    /// Guards only the two counter increments in UploadedBytes; the notification checks that follow
    /// run without it.
    /// </summary>
    private readonly object _syncUploadedBytes = new object();

    public UpstreamLimitEnforcer(AppDataContext appDataContext,
        IUpstreamSyncLimits upstreamSyncLimits, SyncDataContext syncDataContext)
    {
        _appDataContext = appDataContext;
        _upstreamSyncLimits = upstreamSyncLimits;
        _syncDataContext = syncDataContext;
    }

    public bool IsUploadAllowed => AllowUploads();

    /// <summary>
    /// Equality counts as a breach: with a 100-byte limit, 100 bytes uploaded today is breached.
    /// </summary>
    public bool HasDailyUploadLimitBreached => _appDataContext.UserSettings.UploadedBytesToday >= _upstreamSyncLimits.DailyUploadLimit;

    /// <summary>
    /// Paths of all queued client uploads, as shown in the daily-breach log line; the list is empty
    /// when no metadata provider is set.
    /// </summary>
    public List<string> PendingFiles =>
        ClientMetadataProvider != null
            ? ClientMetadataProvider.GetAllChanges(ChangeType.ClientUpload).Select(f => f.GetChangePath()).ToList()
            : new List<string>();

    /// <summary>
    /// The test is strictly greater, so at exactly the monthly limit this is false, although
    /// SetMonthlyLimitNotifications already treats that count as breached.
    /// </summary>
    public bool HasMonthlyUploadLimitBreached => _appDataContext.UserSettings.UploadedBytesMonth >
                                                 _upstreamSyncLimits.MonthlyUploadLimit;

    public void Init()
    {
        Reset(); // Make sure that new counter is set if day/month changed

        // Until enforcement starts, Init only performs the date reset and shows no notifications.
        if (!EnforceUploadLimits()) { return; }

        SetMonthlyLimitNotifications();
        _upstreamSyncLimits.Update(); // after status is updated, update sync limits
        SetDailyLimitNotifications();
    }
    public void Reset()
    {
        var lastResetDate = _appDataContext.UserSettings.UpstreamLimitDate;
        // Compares local calendar dates, so the first call on a new day resets. If the last reset
        // was 3 March and today is 4 March, only the daily count is cleared; from 31 January to 1
        // February, both counts are cleared.
        if (lastResetDate.Date != DateTime.Now.Date)
        {
            this.Log().Info($"Resetting Upstream limits for Daily Uploads {DateTime.Now}");
            _appDataContext.UserSettings.UpstreamLimitDate = DateTime.Now;
            // The monthly counter is reset on the first reset in a new month.
            if (lastResetDate.FirstDayOfMonth().Date != DateTime.Now.FirstDayOfMonth().Date)
            {
                this.Log().Info($"Resetting Upstream limits for Monthly Uploads {DateTime.Now}");
                _appDataContext.UserSettings.UploadedBytesMonth = 0;
                _appDataContext.ClientStatus.SysTrayNotifications.Remove(
                    SysTrayToastNotification.MonthlyUploadLimitWarning,
                    SysTrayToastNotification.MonthlyUploadLimitBreached);
            }
            // Removing the daily notifications and resuming sync undoes what a daily breach in
            // SetDailyLimitNotifications did.
            _appDataContext.UserSettings.UploadedBytesToday = 0;
            _appDataContext.ClientStatus.SysTrayNotifications.Remove(
                SysTrayToastNotification.DailyUploadLimitWarning,
                SysTrayToastNotification.DailyUploadLimitBreached);

            ClientMetadataProvider.ResumeSync();
        }
    }

    public void UploadedBytes(long bytes)
    {
        // Initial-sync uploads count toward neither limit and produce no notifications or metrics.
        if (_appDataContext.UserSettings.IsInitialSync)
        {
            return;
        }
        lock (_syncUploadedBytes)
        {
            _appDataContext.UserSettings.UploadedBytesToday += bytes;
            _appDataContext.UserSettings.UploadedBytesMonth += bytes;
        }

        if (!EnforceUploadLimits()) { return; }

        // Monthly checks run first and stay quiet when today's limit is already breached; each
        // notification they return becomes one metrics event.
        var notification = SetMonthlyLimitNotifications();
        SetMetrics(notification, bytes);

        _upstreamSyncLimits.Update(); // after update sync upstream limits

        notification = SetDailyLimitNotifications();
        SetMetrics(notification, bytes);
    }

    /// <summary>
    /// Uploads are allowed when limits are not yet enforced, during initial sync, or while today's
    /// remaining allowance is above zero.
    /// </summary>
    public bool AllowUploads() => !EnforceUploadLimits()
                                  || _appDataContext.UserSettings.IsInitialSync
                                  || _upstreamSyncLimits.CanUploadTodayUpTo > 0;

    public bool EnforceUploadLimits()
    {
        if (_appDataContext.UserSettings.OnBoardingStatus != OnBoardingStatus.Complete)
        {
            return false;
        }
        // TimeSpan.Days truncates, so 7 days and 23 hours after setup still gives 7 and limits
        // stay off; enforcement starts at a full 8 days.
        return DateTime.UtcNow.Subtract(_appDataContext.UserSettings.OnBoardingSetupDate).Days >= 8;
    }

    public bool CanUploadAdditionalBytes(long bytes)
    {
        // Equality passes: with 500 bytes left today, a 500-byte file is allowed and a 501-byte
        // file is not.
        return (_upstreamSyncLimits.CanUploadTodayUpTo >= bytes);
    }

    public void SetDailyLimitBreach(Change change)
    {
        this.Log().Info($"Setting Daily Upstream limit BREACH. Limit {_upstreamSyncLimits.DailyUploadLimit}. " +
                        $"File{change.ClientUpload.FileSize} UploadedBytesToday {_appDataContext.UserSettings.UploadedBytesToday}");
        // The rejected file's size is added to both counters as if it had been uploaded, and the
        // same notification path runs, including the sync pause once today's count reaches the
        // limit. During initial sync, nothing is added.
        UploadedBytes(change.ClientUpload.FileSize);
    }

    private SysTrayToastNotification SetDailyLimitNotifications()
    {
        var notification = SysTrayToastNotification.None;
        // The warning band runs from the warning limit up to, but not including, the limit; at the
        // limit, the breach branch below sets the result instead.
        if (_appDataContext.UserSettings.UploadedBytesToday >= _upstreamSyncLimits.DailyUploadWarningLimit &&
            _appDataContext.UserSettings.UploadedBytesToday < _upstreamSyncLimits.DailyUploadLimit)
        {
            notification = SysTrayToastNotification.Create(SysTrayToastNotification.DailyUploadLimitWarning);
            notification.AddProperty("IsAfterMonthlyLimitApplied", HasMonthlyUploadLimitBreached);

            if (_appDataContext.ClientStatus.SysTrayNotifications.Show(notification))
            {
                this.Log().Info(
                    $"Setting Upstream limit WARNING for Daily Uploads. Limit {_upstreamSyncLimits.DailyUploadWarningLimit}");
            }
        }

        if (HasDailyUploadLimitBreached)
        {
            // A daily breach clears the daily warning and both monthly notifications, so only the
            // daily-breach toast remains; sync is paused on every call while the breach holds.
            _appDataContext.ClientStatus.SysTrayNotifications.Remove(
                SysTrayToastNotification.DailyUploadLimitWarning,
                SysTrayToastNotification.MonthlyUploadLimitWarning,
                SysTrayToastNotification.MonthlyUploadLimitBreached);

            notification = SysTrayToastNotification.Create(SysTrayToastNotification.DailyUploadLimitBreached);
            notification.AddProperty("IsAfterMonthlyLimitApplied", HasMonthlyUploadLimitBreached);

            if (_appDataContext.ClientStatus.SysTrayNotifications.Show(notification))
            {
                this.Log().Info($"Setting Upstream limit BREACH for Daily Uploads. Limit {_upstreamSyncLimits.DailyUploadLimit}." +
                                $" Pending files {string.Join("; ", PendingFiles)}");
            }
            ClientMetadataProvider.PauseSync();
        }
        // Returns None below the warning limit; otherwise it returns the warning or breach
        // notification created last.
        return notification;
    }

    private SysTrayToastNotification SetMonthlyLimitNotifications()
    {
        var notification = SysTrayToastNotification.None;
        if (_appDataContext.UserSettings.UploadedBytesMonth >= _upstreamSyncLimits.MonthlyUploadWarningLimit &&
            _appDataContext.UserSettings.UploadedBytesMonth < _upstreamSyncLimits.MonthlyUploadLimit)
        {
            // A daily breach takes precedence: the monthly warning is withdrawn and None is
            // returned, so no monthly metric is recorded.
            if (HasDailyUploadLimitBreached)
            {
                _appDataContext.ClientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.MonthlyUploadLimitWarning);
                return notification;
            }

            notification = SysTrayToastNotification.MonthlyUploadLimitWarning;

            if (_appDataContext.ClientStatus.SysTrayNotifications.Show(SysTrayToastNotification.MonthlyUploadLimitWarning))
            {
                this.Log().Info($"Setting Upstream limit WARNING for Monthly Uploads. Limit {_upstreamSyncLimits.MonthlyUploadWarningLimit}");
            }
        }

        // At or above the monthly limit the warning is withdrawn, and the breach toast is shown
        // only while today's limit is not breached; this branch does not pause sync.
        if (_appDataContext.UserSettings.UploadedBytesMonth >= _upstreamSyncLimits.MonthlyUploadLimit)
        {
            _appDataContext.ClientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.MonthlyUploadLimitWarning);

            if (HasDailyUploadLimitBreached)
            {
                _appDataContext.ClientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.MonthlyUploadLimitBreached);
                return notification;
            }
            notification = SysTrayToastNotification.MonthlyUploadLimitBreached;

            if (_appDataContext.ClientStatus.SysTrayNotifications.Show(SysTrayToastNotification.MonthlyUploadLimitBreached))
            {
                this.Log().Info($"Setting Upstream limit BREACH for Monthly Uploads. Limit {_upstreamSyncLimits.MonthlyUploadLimit}");
            }
        }
        // Returns None, MonthlyUploadLimitWarning or MonthlyUploadLimitBreached.
        return notification;
    }

    /// <summary>
    /// Turns a returned notification into one metrics event: daily events carry today's count,
    /// monthly events carry this month's count, and both carry the triggering file size. None
    /// records nothing.
    /// </summary>
    private void SetMetrics(SysTrayToastNotification notification, long bytes)
    {
        if (notification == SysTrayToastNotification.DailyUploadLimitWarning)
        {
            this.CreateSingleEventInfo(MetricsEvent.DailyUploadLimitAlert, MetricsEventOperationResult.Warning,
                (MetricsEventProperties.DAILY_WARNING_LIMIT, _upstreamSyncLimits.DailyUploadWarningLimit),
                (MetricsEventProperties.UPLOADED_BYTES, _appDataContext.UserSettings.UploadedBytesToday),
                (MetricsEventProperties.FILE_SIZE, bytes));
            return;
        }

        if (notification == SysTrayToastNotification.DailyUploadLimitBreached)
        {
            this.CreateSingleEventInfo(MetricsEvent.DailyUploadLimitAlert, MetricsEventOperationResult.Breach,
                (MetricsEventProperties.DAILY_LIMIT, _upstreamSyncLimits.DailyUploadLimit),
                (MetricsEventProperties.UPLOADED_BYTES, _appDataContext.UserSettings.UploadedBytesToday),
                (MetricsEventProperties.FILE_SIZE, bytes));
            return;
        }

        if (notification == SysTrayToastNotification.MonthlyUploadLimitWarning)
        {
            this.CreateSingleEventInfo(MetricsEvent.MonthlyUploadLimitAlert, MetricsEventOperationResult.Warning,
                (MetricsEventProperties.MONTHLY_WARNING_LIMIT, _upstreamSyncLimits.MonthlyUploadWarningLimit),
                (MetricsEventProperties.UPLOADED_BYTES, _appDataContext.UserSettings.UploadedBytesMonth),
                (MetricsEventProperties.FILE_SIZE, bytes));
            return;
        }

        if (notification == SysTrayToastNotification.MonthlyUploadLimitBreached)
        {
            this.CreateSingleEventInfo(MetricsEvent.MonthlyUploadLimitAlert, MetricsEventOperationResult.Breach,
                (MetricsEventProperties.MONTHLY_LIMIT, _upstreamSyncLimits.MonthlyUploadLimit),
                (MetricsEventProperties.UPLOADED_BYTES, _appDataContext.UserSettings.UploadedBytesMonth),
                (MetricsEventProperties.FILE_SIZE, bytes));
        }
    }
}
