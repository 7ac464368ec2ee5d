/*
 * Blocks uploads for a retry-after period. UpdateDelay clears IsUploadAllowed, starts a background
 * delay that sets it again when the period ends, and records a metrics event. At most one delay
 * runs at a time, tracked in _delayTask under a lock, and Cleanup reopens uploads at once.
 */
using System;
using System.Threading.Tasks;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Splat;

namespace Welletec.Cloud.UI.Models;

public class UploadDelayer : ReactiveObject, IUploadDelayer, IEnableMetricsEventManager, IEnableLogger
{
    private readonly AppDataContext _appDataContext;
    private readonly object _lockUploadAllowed = new();

    private bool _isUploadAllowed;

    private Task _delayTask;

    public UploadDelayer(AppDataContext appDataContext)
    {
        IsUploadAllowed = true;
        _appDataContext = appDataContext;
    }

    public void UpdateDelay(TimeSpan retryAfter)
    {
        // This check runs without the lock and is repeated inside it, so two concurrent calls
        // cannot both start a delay. A call made while a delay runs is ignored: a 120 s
        // retry-after that arrives during a 30 s delay does not extend it.
        if (_delayTask != null)
        {
            return;
        }
        lock (_lockUploadAllowed)
        {
            if (_delayTask != null)
            {
                return;
            }
            IsUploadAllowed = false;
            this.Log().Debug($"UploadDelayer : IsUploadAllowed {IsUploadAllowed} Retry After {retryAfter}");
            try
            {
                _delayTask = Task.Factory.StartNew(async () =>
                {
                    await Task.Delay(retryAfter, _appDataContext.LogInCancellationToken).ConfigureAwait(false);
                    // If the login token is cancelled, Task.Delay throws before this block, so the
                    // flag and the task stay as set until Cleanup runs.
                    lock (_lockUploadAllowed)
                    {
                        IsUploadAllowed = true;
                        this.Log().Debug($"UploadDelayer : After delay... IsUploadAllowed {IsUploadAllowed}");
                        _delayTask = null;
                    }
                }, _appDataContext.LogInCancellationToken);
                // Records the period in seconds; for example, a 1.5-minute retry-after is sent as
                // 90.
                this.CreateSingleEventInfo(MetricsEvent.ServiceUnavailable, (MetricsEventProperties.RETRY_AFTER, retryAfter.TotalSeconds));
            }
            catch (Exception e)
            {
                this.Log().Error("error while executing upload delayer with exception " + e.Message);
                Cleanup();
            }
        }
    }

    public void Cleanup()
    {
        IsUploadAllowed = true;
        _delayTask = null;
    }

    public bool IsUploadAllowed
    {
        get => _isUploadAllowed;
        set => this.RaiseAndSetIfChanged(ref _isUploadAllowed, value);
    }
}
