using System.Threading;

namespace Shared.Classes
{
    /// <summary>
    /// Lets one thread wait until a given number of other threads have reported ready.
    /// </summary>
    public class WaitForThreads
    {
        private readonly object _lock = new object();
        private int _iOutstanding;

        public WaitForThreads(int threadCount)
        {
            _iOutstanding = threadCount;
        }

        /// <summary>Called by each thread once it is ready.</summary>
        public void ThreadReady()
        {
            lock (_lock)
            {
                if (_iOutstanding > 0)
                    _iOutstanding--;
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>Blocks until every thread has reported ready.</summary>
        public void Wait()
        {
            lock (_lock)
            {
                while (_iOutstanding > 0)
                    Monitor.Wait(_lock);
            }
        }
    }
}
