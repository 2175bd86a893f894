using System;
using System.Threading;
using log4net;

namespace MelnoNo.BasicRuntime
{
    /// <summary>
    /// Runs work on a pool thread; an exception is logged instead of ending the process.
    /// </summary>
    public static class DoStuffInThreadPool
    {
        public static void Work(Action work)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    LogManager.GetLogger(typeof(DoStuffInThreadPool)).Warn(null, e);
                }
            });
        }
    }
}
