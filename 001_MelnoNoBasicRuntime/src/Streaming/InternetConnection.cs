/*
 * Asks WinINet's InternetGetConnectedState whether the machine reports an internet connection and
 * returns that answer; both arguments are passed as zero.
 */
using System;
using System.Runtime.InteropServices;

namespace MelnoNo.BasicRuntime.Streaming
{
    class InternetConnection
    {
        [DllImport("WININET", CharSet = CharSet.Auto)]
        static extern bool InternetGetConnectedState(Int32 lpdwFlags, Int32 dwReserved);

        /// <summary>
        /// Überprüft, ob eine Internetverbindung verfügbar ist.
        /// </summary>
        internal static bool CheckInternetConnection()
        {
            return InternetGetConnectedState(0, 0);
        }
    }
}
