using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;

namespace MelnoNo.WebViewer.Utils
{
    /// <summary>
    /// Helfen, Prozesse einzigartig zu machen.
    /// </summary>
    [ComVisible(false)]
    public static class AppLocker
    {
        /// <summary>
        /// The standalone name is the default until SetApplicationToLock chooses another.
        /// </summary>
        static AppLocker()
        {
            MutexName = "CityViewerMutex";
        }

        /// <summary>
        /// Sets application to lock.
        /// </summary>
        /// <param name="bIsInBrowserMode">if set to <c>true</c> [is in browser mode].</param>
        /// <param name="bIsRunningInInternetExplorer">if set to <c>true</c> [is running in internet explorer].</param>
        public static void SetApplicationToLock(bool bIsInBrowserMode, bool bIsRunningInInternetExplorer)
        {
            if (bIsInBrowserMode)
            {
                // Each browser host gets its own name, so browser-hosted and standalone instances
                // never block each other.
                MutexName = bIsRunningInInternetExplorer ? "WebViewer_IEMutex" : "WebViewer_FFMutex";
            }
            else
            {
                MutexName = "CityViewerMutex";
            }
        }

        /// <summary>
        /// Gets the name of the mutex.
        /// </summary>
        /// <value>
        /// The name of the mutex.
        /// </value>
        public static string MutexName { get; private set; }

        /// <summary>
        /// Tries the get single instance lock.
        /// </summary>
        /// <returns></returns>
        [SecurityPermissionAttribute(SecurityAction.Assert, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static bool TryGetSingleInstanceLock()
        {
            bool isNewlyCreatedAndNotOwned;

            // Any handle from an earlier call is dropped first, so repeated calls keep only one.
            ReleaseSingleInstanceLock();

            Mutex = new Mutex(true, MutexName, out isNewlyCreatedAndNotOwned);

            // If createdNew is false, another process already holds the name. Initial ownership is
            // then ignored, and the handle stays in Mutex unowned until it is released.
            if (!isNewlyCreatedAndNotOwned)
            {
                return false;
            }
            // Just to make be sure, ... old code didnt use release itself...
            GC.KeepAlive(Mutex);
            // The mutex stays held through the static field until ReleaseSingleInstanceLock runs.
            return true;
        }

        /// <summary>
        /// Tots the check if we are a single instance.
        /// </summary>
        /// <returns></returns>
        [SecurityPermissionAttribute(SecurityAction.Assert, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static bool IsSingleInstance()
        {
            // This is a probe only. The mutex is released and closed before returning, so no lock
            // is kept.
            bool isSingleInstance;

            ReleaseSingleInstanceLock();

            Mutex = new Mutex(true, MutexName, out isSingleInstance);
            // An owned mutex outlives its closed handle where the runtime keeps the owner's
            // reference (Mono), so it is released first.
            if (isSingleInstance)
                Mutex.ReleaseMutex();
            Mutex.Close();
            Mutex = null;
            return isSingleInstance;
        }


        /// <summary>
        /// Releases the single instance lock. 
        /// Does NOT allow running another asnother app - just allows another to become the only one, ...
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Assert, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static void ReleaseSingleInstanceLock()
        {
            if (Mutex != null)
            {
                try { Mutex.ReleaseMutex(); }
                catch (ApplicationException) { } // not owned by this thread (another instance holds it)
                Mutex.Close();
                Mutex = null;
            }
        }

        /// <summary>
        /// Mutex ownership is per thread, so ReleaseMutex must run on the thread that acquired it.
        /// From any other thread it throws, and the exception is swallowed below.
        /// </summary>
        private static Mutex Mutex;
    }
}
