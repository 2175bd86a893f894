/*
 * P/Invoke declarations for reading the current user's proxy settings and for resolving the proxy
 * of one URL through WinHTTP. A caller reads the user configuration, opens a WinHTTP session, may
 * set its timeouts, asks that session for the proxy of a URL with auto-proxy options, and then
 * closes the handle. kernel32's GlobalFree releases the strings that WinHTTP allocated.
 */
using System;
using System.Runtime.InteropServices;

namespace Shared.ProxyClient
{
    /// <summary>
    /// WinHTTP and kernel32 calls that read the system's proxy configuration and run PAC scripts.
    /// Where winhttp.dll does not exist the calls throw DllNotFoundException.
    /// </summary>
    internal static class Win32Api
    {
        /// <summary>
        /// Bit flags combined with | into WINHTTP_AUTOPROXY_OPTIONS.dwFlags. AUTO_DETECT goes with
        /// an AutoDetectType value in dwAutoDetectFlags, and CONFIG_URL goes with
        /// lpszAutoConfigUrl.
        /// </summary>
        public enum AutoProxyFlags
        {
            WINHTTP_AUTOPROXY_AUTO_DETECT = 0x00000001,
            WINHTTP_AUTOPROXY_CONFIG_URL = 0x00000002,
            WINHTTP_AUTOPROXY_RUN_INPROCESS = 0x00010000,
            WINHTTP_AUTOPROXY_RUN_OUTPROCESS_ONLY = 0x00020000
        }

        public enum AutoDetectType
        {
            WINHTTP_AUTO_DETECT_TYPE_DHCP = 0x00000001,
            WINHTTP_AUTO_DETECT_TYPE_DNS_A = 0x00000002
        }

        /// <summary>
        /// Sequential layout and the 4-byte Bool marshalling keep the fields in the order and sizes
        /// of the native struct. The three pointers are Unicode strings that WinHTTP allocates and
        /// the caller releases with GlobalFree; any of them can be zero when that setting is
        /// absent.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WINHTTP_CURRENT_USER_IE_PROXY_CONFIG
        {
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAutoDetect;
            public IntPtr lpszAutoConfigUrl;
            public IntPtr lpszProxy;
            public IntPtr lpszProxyBypass;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WINHTTP_AUTOPROXY_OPTIONS
        {
            public int dwFlags;
            public int dwAutoDetectFlags;
            public string lpszAutoConfigUrl;
            /// <summary>
            /// Both reserved fields must stay zero.
            /// </summary>
            public IntPtr lpvReserved;
            public int dwReserved;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAutoLogonIfChallenged;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WINHTTP_PROXY_INFO
        {
            public int dwAccessType;
            public string lpszProxy;
            public string lpszProxyBypass;
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report the cause when a call returns false
        /// or a zero handle.
        /// </summary>
        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool WinHttpGetIEProxyConfigForCurrentUser(ref WINHTTP_CURRENT_USER_IE_PROXY_CONFIG pProxyConfig);

        /// <summary>
        /// Returns zero on failure. The session handle it yields is the one that WinHttpSetTimeouts
        /// and WinHttpGetProxyForUrl take, and it must be released with WinHttpCloseHandle.
        /// </summary>
        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr WinHttpOpen(string pwszUserAgent, int dwAccessType, IntPtr pwszProxyName, IntPtr pwszProxyBypass, int dwFlags);

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool WinHttpSetTimeouts(IntPtr hInternet, int nResolveTimeout, int nConnectTimeout, int nSendTimeout, int nReceiveTimeout);

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool WinHttpGetProxyForUrl(IntPtr hSession, string lpcwszUrl, ref WINHTTP_AUTOPROXY_OPTIONS pAutoProxyOptions, ref WINHTTP_PROXY_INFO pProxyInfo);

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool WinHttpCloseHandle(IntPtr hInternet);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GlobalFree(IntPtr hMem);
    }
}
