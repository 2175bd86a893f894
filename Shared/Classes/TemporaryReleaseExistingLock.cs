using System;
using System.Threading;

namespace Shared.Classes
{
    /// <summary>
    /// Releases a lock that the current thread holds (lock statement) for the duration of a
    /// using block and takes it again at its end.
    /// </summary>
    public sealed class TemporaryReleaseExistingLock : IDisposable
    {
        private object _lockObject;

        public TemporaryReleaseExistingLock(object lockObject)
        {
            Monitor.Exit(lockObject);
            _lockObject = lockObject;
        }

        public void Dispose()
        {
            if (_lockObject != null)
            {
                Monitor.Enter(_lockObject);
                _lockObject = null;
            }
        }
    }
}
