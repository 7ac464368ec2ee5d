using System;
using System.Threading;

namespace Welletec.Cloud.Abstractions
{
    public static class LockExtensions
    {
        /// <summary>
        /// Enters the upgradeable read lock; disposing the result leaves it.
        /// </summary>
        public static IDisposable AsUpgradableReaderLock(this ReaderWriterLockSlim rwLock)
        {
            rwLock.EnterUpgradeableReadLock();
            return new UpgradeableReadLock(rwLock);
        }

        private sealed class UpgradeableReadLock : IDisposable
        {
            private readonly ReaderWriterLockSlim _rwLock;

            public UpgradeableReadLock(ReaderWriterLockSlim rwLock)
            {
                _rwLock = rwLock;
            }

            public void Dispose()
            {
                _rwLock.ExitUpgradeableReadLock();
            }
        }
    }
}
