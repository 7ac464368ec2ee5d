using System;
using System.Threading;
using System.Threading.Tasks;
using Splat;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Calls an action with a fixed state on a timer: first after the due time, then every period. Calls never
    /// overlap; a tick that comes while the action still runs is skipped.
    /// </summary>
    public class MessageNotifier<T> : IDisposable, IEnableLogger
    {
        private readonly TimeSpan _dueTime;
        private readonly TimeSpan _period;
        private readonly Func<T, Task> _action;
        private readonly T _state;
        private readonly Timer _timer;
        private readonly object _lock = new object();
        private readonly SemaphoreSlim _running = new SemaphoreSlim(1, 1);
        private bool _started;
        private bool _disposed;

        public MessageNotifier(TimeSpan dueTime, TimeSpan period, Func<T, Task> action, T state)
        {
            _dueTime = dueTime;
            _period = period;
            _action = action;
            _state = state;
            _timer = new Timer(_ => _ = OnTickAsync(), null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Starts the timer; does nothing while it is already started (including during a RestartAfter delay).
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                if (_disposed || _started)
                    return;
                _started = true;
                _timer.Change(_dueTime, _period);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_disposed)
                    return;
                _started = false;
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Delays the next call by the given time, then goes on with the usual period.
        /// </summary>
        public void RestartAfter(TimeSpan delay)
        {
            lock (_lock)
            {
                if (_disposed)
                    return;
                _started = true;
                _timer.Change(delay, _period);
            }
        }

        /// <summary>
        /// Calls the action with the given state outside the schedule and returns when it is done; waits for a
        /// scheduled call that is running.
        /// </summary>
        public void ExecuteNow(T state)
        {
            _running.Wait();
            try
            {
                _action(state).GetAwaiter().GetResult();
            }
            finally
            {
                _running.Release();
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed)
                    return;
                _disposed = true;
                _started = false;
                _timer.Dispose();
            }
        }

        private async Task OnTickAsync()
        {
            if (!_running.Wait(0))
                return;
            try
            {
                await _action(_state).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Exception occurred in a timed action.");
            }
            finally
            {
                _running.Release();
            }
        }
    }
}
