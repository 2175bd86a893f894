using System;
using System.Threading;

namespace MelnoNo.BasicRuntime.Utils
{
    /// <summary>
    /// An auto-reset event for worker threads: SignalWork marks work as pending and wakes one
    /// waiter only when one is waiting; WaitForWork returns at once while work is pending and
    /// consumes the signal. After Dispose every wait returns at once, so waiting threads can end.
    /// </summary>
    public class EconomicResetEvent : IDisposable
    {
        private readonly object _lock = new object();
        private bool _bWorkPending;
        private int _iWaiting;
        private bool _bDisposed;

        public EconomicResetEvent(bool bInitialState)
        {
            _bWorkPending = bInitialState;
        }

        /// <summary>Signals the event; a null event is ignored.</summary>
        public static void SignalWork(EconomicResetEvent evt)
        {
            if (evt != null)
                evt.Set();
        }

        public void Set()
        {
            lock (_lock)
            {
                _bWorkPending = true;
                if (_iWaiting > 0)
                    Monitor.Pulse(_lock);
            }
        }

        public void WaitForWork()
        {
            lock (_lock)
            {
                _iWaiting++;
                try
                {
                    while (!_bWorkPending && !_bDisposed)
                        Monitor.Wait(_lock);
                    _bWorkPending = false;
                }
                finally
                {
                    _iWaiting--;
                }
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _bDisposed = true;
                Monitor.PulseAll(_lock);
            }
        }
    }
}
