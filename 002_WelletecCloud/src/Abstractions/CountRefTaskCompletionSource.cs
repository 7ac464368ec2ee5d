using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// A completion source shared by several waiters, counting how many hold it.
    /// </summary>
    public class CountRefTaskCompletionSource<T> : TaskCompletionSource<T>
    {
        private int _refCount;

        public CountRefTaskCompletionSource(TaskCreationOptions creationOptions)
            : base(creationOptions)
        {
        }

        /// <summary>
        /// Adds a holder; returns the new count.
        /// </summary>
        public int AddRef()
        {
            return Interlocked.Increment(ref _refCount);
        }

        /// <summary>
        /// Removes a holder; returns the remaining count (0 when the last holder let go).
        /// </summary>
        public int Release()
        {
            return Interlocked.Decrement(ref _refCount);
        }
    }
}
