/*
 * Provides a renewable one-shot signal that completes with a SyncTriggers value. Waiters await
 * Task, and another thread completes it with TrySetResult. Renew swaps in a fresh completion
 * source for the next wait, but a Task read before Renew stays bound to the old source.
 */
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.SharedModel;

public class SyncWaitCompletionSource
{
    private readonly object _lock = new object();

    /// <summary>
    /// RunContinuationsAsynchronously keeps awaiting code from running inline inside TrySetResult
    /// while _lock is held.
    /// </summary>
    private TaskCompletionSource<SyncTriggers> _taskCompletionSource =
        new(TaskCreationOptions.RunContinuationsAsynchronously);

    private SyncTriggers _defaultResult = SyncTriggers.SyncStepTimerCompleted;

    public SyncTriggers DefaultResult => _defaultResult;

    public void SetDefaultResult(SyncTriggers defaultResult)
    {
        _defaultResult = defaultResult;
    }

    public void Renew()
    {
        lock (_lock)
        {
            // Waiters still holding the previous Task are not completed by any later TrySetResult.
            // If that Task was never completed, it stays pending.
            _taskCompletionSource = new TaskCompletionSource<SyncTriggers>(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }

    public bool TrySetResult(SyncTriggers result)
    {
        lock (_lock)
        {
            bool res = false;
            if (!_taskCompletionSource.Task.IsCompleted)
            {
                res = _taskCompletionSource.TrySetResult(result);
            }

            return res;
        }
    }

    public bool TrySetResult()
    {
        return TrySetResult(_defaultResult);
    }

    public Task<SyncTriggers> Task
    {
        get
        {
            lock (_lock)
            {
                return _taskCompletionSource.Task;
            }
        }
    }
}
