using System;
using System.Threading;

namespace Welletec.Cloud.Abstractions
{
    public static class LockExtensions
    {
        /// <summary>
        /// Enters the upgradeable read lock; disposing the result leaves it.
        /// </summary>
        public static UpgradeableReadLock AsUpgradableReaderLock(this ReaderWriterLockSlim rwLock)
        {
            rwLock.EnterUpgradeableReadLock();
            return new UpgradeableReadLock(rwLock);
        }

        /// <summary>
        /// A held upgradeable read lock that can be upgraded to the write lock; disposing it leaves both.
        /// </summary>
        public sealed class UpgradeableReadLock : IDisposable
        {
            private readonly ReaderWriterLockSlim _rwLock;
            private bool _writing;

            public UpgradeableReadLock(ReaderWriterLockSlim rwLock)
            {
                _rwLock = rwLock;
            }

            public void UpgradeToWrite()
            {
                if (_writing)
                {
                    return;
                }
                _rwLock.EnterWriteLock();
                _writing = true;
            }

            public void Dispose()
            {
                if (_writing)
                {
                    _rwLock.ExitWriteLock();
                    _writing = false;
                }
                _rwLock.ExitUpgradeableReadLock();
            }
        }
    }
}
