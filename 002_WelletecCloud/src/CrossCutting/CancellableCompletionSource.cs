using System.Threading;
using System.Threading.Tasks;

namespace Welletec.CrossCutting
{
    /// <summary>
    /// Lets one waiter stop waiting on a shared completion source through its own token, without
    /// completing the shared source: <see cref="Task"/> ends with the shared result, or is cancelled
    /// when the token fires first.
    /// </summary>
    public class CancellableCompletionSource<T>
    {
        private readonly TaskCompletionSource<T> _completionSource = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        public CancellableCompletionSource(TaskCompletionSource<T> source, CancellationToken cancellationToken)
        {
            if (cancellationToken.CanBeCanceled)
            {
                var registration = cancellationToken.Register(() => _completionSource.TrySetCanceled(cancellationToken));
                _completionSource.Task.ContinueWith(_ => registration.Dispose(), TaskScheduler.Default);
            }

            source.Task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    _completionSource.TrySetException(t.Exception.InnerExceptions);
                }
                else if (t.IsCanceled)
                {
                    _completionSource.TrySetCanceled();
                }
                else
                {
                    _completionSource.TrySetResult(t.Result);
                }
            }, TaskScheduler.Default);
        }

        public Task<T> Task => _completionSource.Task;
    }
}
