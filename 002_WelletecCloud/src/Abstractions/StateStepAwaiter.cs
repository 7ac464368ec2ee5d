using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Lets a state wait for a step that another part of the program (usually a view) completes.
    /// Each completion ends the current wait and starts a new one for the next step.
    /// </summary>
    public class StateStepAwaiter<T>
    {
        private readonly object _lock = new object();
        private TaskCompletionSource<T> _completion = NewCompletion();

        /// <summary>
        /// Completes when the step is completed; cancelled when the token is (the step itself
        /// stays open for other waiters).
        /// </summary>
        public Task<T> GetStepAwaiter(CancellationToken cancellationToken)
        {
            lock (_lock)
            {
                return _completion.Task.WaitAsync(cancellationToken);
            }
        }

        public void SetStepComplete(T result)
        {
            lock (_lock)
            {
                _completion.TrySetResult(result);
                _completion = NewCompletion();
            }
        }

        private static TaskCompletionSource<T> NewCompletion()
        {
            return new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }
}
