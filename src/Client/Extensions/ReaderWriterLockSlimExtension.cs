/*
 * Wraps ReaderWriterLockSlim's enter/exit pairs as IDisposable scopes: each method throws
 * ArgumentNullException for a null lock, enters the requested mode at once, and returns a
 * DisposableAction holding the matching exit method. Used as using (rwLock.Read()) { ... }, the
 * lock is released when the block ends, even if it throws. The lock is held from the call until
 * disposal, on the calling thread.
 */
using System;
using System.Threading;

namespace Ralvitra.Client.Extensions
{
    public static class ReaderWriterLockSlimExtension
    {
        public static IDisposable Read(this ReaderWriterLockSlim rwLock)
        {
            if (rwLock == null)
                throw new ArgumentNullException("rwLock");

            rwLock.EnterReadLock();

            return new DisposableAction(rwLock.ExitReadLock);
        }

        public static IDisposable Write(this ReaderWriterLockSlim rwLock)
        {
            if (rwLock == null)
                throw new ArgumentNullException("rwLock");

            rwLock.EnterWriteLock();

            return new DisposableAction(rwLock.ExitWriteLock);
        }

        /// <summary>
        /// Disposing exits upgradeable mode; a write lock taken inside must be disposed first,
        /// since ReaderWriterLockSlim requires the write lock to be released before the upgradeable
        /// one.
        /// </summary>
        public static IDisposable UpgradeableRead(this ReaderWriterLockSlim rwLock)
        {
            if (rwLock == null)
                throw new ArgumentNullException("rwLock");

            rwLock.EnterUpgradeableReadLock();

            return new DisposableAction(rwLock.ExitUpgradeableReadLock);
        }

        /// <summary>
        /// Struct returned as IDisposable, so it is boxed; a default instance has a null action and
        /// its Dispose does nothing.
        /// </summary>
        private struct DisposableAction : IDisposable
        {
            private readonly Action _releaseAction;

            public DisposableAction(Action releaseAction)
            {
                this._releaseAction = releaseAction;
            }

            public void Dispose()
            {
                if (this._releaseAction != null)
                    this._releaseAction();
            }
        }
    }
}
