using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Splat;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Queue of messages handled one at a time by an action. Processing starts the due time after the first
    /// Add and checks the queue again every period until it is empty. Stop may be called from inside the action.
    /// </summary>
    public class MessageQueue<T> : IEnableLogger
    {
        private readonly TimeSpan _dueTime;
        private readonly TimeSpan _period;
        private readonly Func<T, Task> _onNext;
        private readonly ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();
        private readonly Timer _timer;
        private readonly object _lock = new object();
        private int _processing;
        private bool _started;

        public MessageQueue(TimeSpan dueTime, TimeSpan period, Func<T, Task> onNext)
        {
            _dueTime = dueTime;
            _period = period;
            _onNext = onNext;
            _timer = new Timer(_ => _ = ProcessAsync(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Add(T message)
        {
            _queue.Enqueue(message);
            lock (_lock)
            {
                if (_started)
                    return;
                _started = true;
                _timer.Change(_dueTime, _period);
            }
        }

        /// <summary>
        /// Drops the queued messages and stops processing until the next Add.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                _started = false;
                _queue.Clear();
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private async Task ProcessAsync()
        {
            if (Interlocked.CompareExchange(ref _processing, 1, 0) != 0)
                return;
            try
            {
                while (_queue.TryDequeue(out var message))
                {
                    try
                    {
                        await _onNext(message).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        this.Log().Error(ex, "Exception occurred while processing a queued message.");
                    }
                }

                lock (_lock)
                {
                    if (_queue.IsEmpty)
                    {
                        _started = false;
                        _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                }
            }
            finally
            {
                Interlocked.Exchange(ref _processing, 0);
            }
        }
    }
}
