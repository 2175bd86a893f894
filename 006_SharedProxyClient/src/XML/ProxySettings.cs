/*
 * Holds the user's proxy configuration, loads and saves it as XML, and builds HttpWebRequest
 * objects that go through the chosen proxy. GetInstance or GetInstanceEx lazily creates one shared
 * instance from the file named by SettingsFilename. GetInstanceEx also sends a test request and,
 * if that fails, shows a proxy dialog and reads the file again. GetWebRequest resolves a proxy for
 * each target host and port, from the browser hook, the WinHTTP IE settings with PAC evaluation,
 * or the custom host fields; it caches the proxy until Dirty is set and also writes it to
 * WebRequest.DefaultWebProxy. GetTestWebRequest builds the same kind of proxy from explicit values
 * without caching and sets Dirty, so the next GetWebRequest rebuilds its cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.Win32;

using Shared.Assembly;
using Shared.ProxyClient.Forms;
using Shared.UI.Forms;

using Yaowi.Common.Serialization;

namespace Shared.ProxyClient.XML
{
    [Serializable]
    public class ProxySettings
    {
        /// <summary>
        /// None sends requests without a proxy, SystemDefault asks the browser hook or the current
        /// user's WinHTTP IE settings, and Custom uses PacUrl or Host and Port.
        /// </summary>
        public enum ProxySettingsType
        {
            None,
            SystemDefault,
            Custom
        }

        /// <summary>
        /// Chooses the proxy credentials: None clears them, WindowsCredentials uses
        /// CredentialCache.DefaultNetworkCredentials, and Custom builds a NetworkCredential from
        /// User and Password.
        /// </summary>
        public enum ProxyAuthenticationType
        {
            None,
            WindowsCredentials,
            Custom
        }

        /// <summary>
        /// Excluded from the XML file. When true, the next GetWebRequest empties the per-host proxy
        /// cache. The constructor and GetTestWebRequest set it to true and GetWebRequest clears it
        /// after building a proxy; the property setters never set it, so callers that change
        /// settings must set it themselves.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool Dirty { get; set; }

        /// <summary>
        /// Backing field; null means the default path has not been built yet, so assigning null
        /// brings the default back on the next read.
        /// </summary>
        static string _SettingsFilename = null;
        /// <summary>
        /// Setting a new name discards the shared instance, so the next GetInstance or
        /// GetInstanceEx reads settings from the new file instead of returning the old object.
        /// </summary>
        public static string SettingsFilename
        { 
            get
            {
                if (_SettingsFilename == null)
                {
                    _SettingsFilename = Paths.UserSettingsPath + "ProxySettings.xml";
                }
                return _SettingsFilename;
            }
            set
            {
                _SettingsFilename = value;
                _instance = null;
            }
        }

        public ProxyAuthenticationType AuthenticationType { get; set; }
        public ProxySettingsType SettingsType { get; set; }

        /// <summary>
        /// Read only in Custom mode, and only when PacUrl is not empty; otherwise Host and Port are
        /// used.
        /// </summary>
        public bool UsePac { get; set; }
        public string PacUrl { get; set; }

        public string Host { get; set; }
        /// <summary>
        /// Appended to Host as ":Port" only when greater than zero, so zero leaves the proxy URI
        /// without an explicit port.
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// Written to the settings file by Save together with the other serialized properties and
        /// used for Custom authentication.
        /// </summary>
        public string Password { get; set; }
        public int Timeout { get; set; }
        public string User { get; set; }

        public bool BypassLocal { get; set; }
        public bool DontSegment { get; set; }

        /// <summary>
        /// Copied into WebProxy.BypassList in Custom mode; WebProxy treats each entry as a regular
        /// expression matched against the destination.
        /// </summary>
        public List<string> ExcludeList { get; set; }

        /// <summary>
        /// Destination used by the parameterless GetTestWebRequest and named in the error box that
        /// GetInstanceEx shows.
        /// </summary>
        public string TestUrl { get; set; }

        /// <summary>
        /// Optional hook shared by all instances. Only GetWebRequest consults it, first, in
        /// SystemDefault mode, and it accepts only a "host:port" answer.
        /// </summary>
        public static IBrowserProxy BrowserProxy { get; set; }

        /// <summary>
        /// WinHTTP IE proxy configuration read the first time it is needed and then reused for the
        /// life of the instance, never refreshed.
        /// </summary>
        private ProxyInfo _proxyInfo = null;
        /// <summary>
        /// Per-destination proxy cache keyed by "host:port" of the target URL; a stored null
        /// records that the destination goes direct.
        /// </summary>
        private readonly IDictionary<string, IWebProxy> _dicProxies;

        #region static
/// <summary>
/// Scans the subkeys under the local machine's NDP key that start with "v", parses each "Full"
/// subkey's Version value as major.middle.minor, and returns true once any entry has major &gt;=
/// iMinMajor and either middle &gt; iMinMiddle or minor &gt;= iMinMinor. For example, version
/// 4.8.03761 checked against (4, 5, 0) gives 4 &gt;= 4 and 8 &gt; 5, so true. Once set, the result
/// stays true for later entries. Any registry failure returns false.
/// </summary>
private static bool IsMinimumNETVersionInstalled(int iMinMajor, int iMinMiddle, int iMinMinor)
{
    // Opens the registry key for the .NET Framework entry.
    bool bResult = false;
    try
    {
        // An empty machine name makes OpenRemoteBaseKey open the local machine's hive.
        using (RegistryKey ndpKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "").OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
        {
            foreach (string versionKeyName in ndpKey.GetSubKeyNames())
            {
                if (versionKeyName.StartsWith("v"))
                {
                    RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
                    string name = (string)versionKey.GetValue("Version", "");
                    string sp = versionKey.GetValue("SP", "").ToString();
                    string install = versionKey.GetValue("Install", "").ToString();
                    // Versions whose Version value sits directly on the "v" key are skipped; only
                    // versions that keep it in subkeys are examined further.
                    if (name != "")
                        continue;
                    foreach (string subKeyName in versionKey.GetSubKeyNames())
                    {
                        RegistryKey subKey = versionKey.OpenSubKey(subKeyName);
                        name = (string)subKey.GetValue("Version", "");
                        // The SP value is read only when the subkey has a Version, but Install is
                        // read in every case; a subkey without Install is ignored.
                        if (name != "")
                            sp = subKey.GetValue("SP", "").ToString();
                        install = subKey.GetValue("Install", "").ToString();
                        if (install == "")
                        {
                            //no install info, ignore
                        }
                        else if (!String.IsNullOrEmpty(name))
                        {
                            try
                            {
                                if (subKeyName.ToLower() == "full" || String.IsNullOrEmpty(subKeyName))
                                {
                                    // Needs at least three dotted parts, so a value such as "4.8"
                                    // is ignored. A non-numeric part makes Convert.ToInt32 throw,
                                    // and the inner catch then moves on to the next subkey.
                                    string[] parts = name.Split('.');
                                    if (parts.Length >= 3)
                                    {
                                        int major = Convert.ToInt32(parts[0]);
                                        int middle = Convert.ToInt32(parts[1]);
                                        int minor = Convert.ToInt32(parts[2]);
                                        if (major >= iMinMajor)
                                        {
                                            if (middle > iMinMiddle)
                                            {
                                                bResult = true;
                                            }
                                            else
                                            {
                                                if (minor >= iMinMinor)
                                                {
                                                    bResult = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                // Failures break into an attached debugger and are otherwise
                                // swallowed, so a bad entry only leaves the result unchanged.
                                if (Debugger.IsAttached)
                                {
                                    Debugger.Break();
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    catch (Exception exception)
    {
        if (Debugger.IsAttached)
        {
            Debugger.Break();
        }
    }
    return bResult;
}

        /// <summary>
        /// Adds TLS 1.1 and TLS 1.2 to the process-wide ServicePointManager.SecurityProtocol,
        /// keeping the flags already set, when either one is missing and the registry check finds
        /// .NET 4.5 or later. The change applies to every connection the process opens afterward.
        /// If setting the value throws, the catch puts back the value read at entry.
        /// </summary>
        private static void SetHigherSecurityProtocol()
        {
            SecurityProtocolType origianl = ServicePointManager.SecurityProtocol;
            try
            {
                if(!origianl.HasFlag(SecurityProtocolType.Tls11) || !origianl.HasFlag(SecurityProtocolType.Tls12))
                {
                    if (IsMinimumNETVersionInstalled(4, 5, 0))
                    {
                        ServicePointManager.SecurityProtocol = (origianl | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12);
                    }
                }
            }
            catch
            {
                ServicePointManager.SecurityProtocol = origianl;
            }

                      
        }

        /// <summary>
        /// Shared instance used by both factory methods and cleared by the SettingsFilename setter.
        /// </summary>
        private static ProxySettings _instance = null;
        /// <summary>
        /// Reads the settings file on first use. Any failure, such as a missing file or malformed
        /// XML, falls back to the constructor defaults, which are not written to disk. Later calls
        /// return the same object without reading the file again.
        /// </summary>
        public static ProxySettings GetInstance()
        {
            if (_instance == null)
            {
                try
                {
                    using (XmlDeserializer xmlDeserializer = new XmlDeserializer())
                    {
                        _instance = (ProxySettings)xmlDeserializer.Deserialize(SettingsFilename);
                    }
                }
                catch
                {
                    _instance = new ProxySettings();
                }

                // Runs whether the file loaded or not, because the deserialized object does not
                // pass through this class's own calls to SetHigherSecurityProtocol.
                SetHigherSecurityProtocol();
            }

            return _instance;
        }

        /// <summary>
        /// Tries three sources in turn, moving on only when the test request throws: first the
        /// constructor defaults, then the saved file, then the file read again after the modal
        /// ProxyForm closes. Each source is checked by calling GetResponse on GetTestWebRequest,
        /// and if every stage fails the result is a fresh default instance.
        /// </summary>
        public static ProxySettings GetInstanceEx()
        {
            if (_instance == null)
            {
                try
                {
                    _instance = new ProxySettings();
                    // GetResponse throws WebException both on connection failures and on error
                    // status codes, so any of these sends control to the next stage.
                    _instance.GetTestWebRequest().GetResponse();///test webrequest.
                }
                catch 
                {
                    // Clears the untested default instance so that the file stage below runs.
                    _instance = null;
                }

                if (_instance == null)
                {
                    try
                    {
                        using (XmlDeserializer xmlDeserializer = new XmlDeserializer())
                        {
                            _instance = (ProxySettings)xmlDeserializer.Deserialize(SettingsFilename);
                        }
                        _instance.GetTestWebRequest().GetResponse();///test webrequest.
                    }
                    catch 
                    {
                        // Stays None if creating or showing the form throws, which leads to the
                        // default-instance branch below.
                        DialogResult dialogResult = DialogResult.None;
                        try
                        {
                            ProxyForm proxyForm = new ProxyForm();
                            dialogResult = proxyForm.ShowDialog();

                            using (XmlDeserializer xmlDeserializer = new XmlDeserializer())
                            {
                                _instance = (ProxySettings)xmlDeserializer.Deserialize(SettingsFilename);
                            }
                            _instance.GetTestWebRequest().GetResponse();///test webrequest.
                        }
                        catch (Exception ex)
                        {
                            // _instance is null here when deserialization itself failed, so the
                            // error box appears only when the file was read but its test request
                            // failed; it shows TestUrl and the exception message.
                            if (_instance != null)
                            {
                                TemplateMessageBox.ShowDialog(null, "Connection test " + _instance.TestUrl + " failed", ex.Message, SystemIcons.Error, MessageBoxButtons.OK, null, null, true);
                            }
                            _instance = null;
                            // Recurses only when the dialog returns OK. The proxy dialog has no OK
                            // button and closes with Cancel, so after the error box (shown when the
                            // settings file could be read) the defaults are used.
                            if (dialogResult == DialogResult.OK)
                            {
                                _instance = GetInstanceEx();
                            }
                            else
                            {
                                // This fallback instance is not tested again; its constructor has
                                // already applied the cache policy and TLS defaults.
                                _instance = new ProxySettings();
                            }
                        }
                    }
                }

                // Runs once for each new shared instance; after a nested GetInstanceEx call the
                // flags are already present, so this call changes nothing.
                SetHigherSecurityProtocol();
            }

            return _instance;
        }

        /// <summary>
        /// Immutable snapshot of the current user's WinHTTP IE proxy configuration; each string is
        /// null when WinHTTP returned no pointer for it.
        /// </summary>
        internal class ProxyInfo
        {
            public string Proxy { get; private set; }
            public string AutoConfigUrl { get; private set; }
            public string ProxyBypass { get; private set; }
            public bool AutoDetect { get; private set; }

            internal ProxyInfo(Boolean bAutoDetect, string strAutoConfigUrl, string strProxy, string strProxyBypass)
            {
                AutoDetect = bAutoDetect;
                AutoConfigUrl = strAutoConfigUrl;
                Proxy = strProxy;
                ProxyBypass = strProxyBypass;
            }
        }

        /// <summary>
        /// Calls WinHttpGetIEProxyConfigForCurrentUser and copies the three returned Unicode
        /// strings into managed strings; Marshal.PtrToStringUni yields null for a zero pointer. The
        /// native buffers belong to the caller and are released with GlobalFree. If the call fails,
        /// an empty ProxyInfo is returned, which sends SystemDefault callers to the system-proxy
        /// branch because AutoConfigUrl is empty.
        /// </summary>
        internal static ProxyInfo GetProxyDetails()
        {
            Win32Api.WINHTTP_CURRENT_USER_IE_PROXY_CONFIG proxyConfig = new Win32Api.WINHTTP_CURRENT_USER_IE_PROXY_CONFIG();
            if (Win32Api.WinHttpGetIEProxyConfigForCurrentUser(ref proxyConfig))
            {
                bool bAutoDetect = proxyConfig.fAutoDetect;
                string strAutoConfigUrl = Marshal.PtrToStringUni(proxyConfig.lpszAutoConfigUrl);
                string strProxy = Marshal.PtrToStringUni(proxyConfig.lpszProxy);
                string strProxyBypass = Marshal.PtrToStringUni(proxyConfig.lpszProxyBypass);
                // The strings were copied above before this point, because after GlobalFree the
                // native memory can no longer be read.
                if (proxyConfig.lpszAutoConfigUrl != IntPtr.Zero)
                {
                    Win32Api.GlobalFree(proxyConfig.lpszAutoConfigUrl);
                    proxyConfig.lpszAutoConfigUrl = IntPtr.Zero;
                }
                if (proxyConfig.lpszProxy != IntPtr.Zero)
                {
                    Win32Api.GlobalFree(proxyConfig.lpszProxy);
                    proxyConfig.lpszProxy = IntPtr.Zero;
                }
                if (proxyConfig.lpszProxyBypass != IntPtr.Zero)
                {
                    Win32Api.GlobalFree(proxyConfig.lpszProxyBypass);
                    proxyConfig.lpszProxyBypass = IntPtr.Zero;
                }
                return new ProxyInfo(bAutoDetect, strAutoConfigUrl, strProxy, strProxyBypass);
            }
            else
            {
                return new ProxyInfo(false, null, null, null);
            }
        }

        /// <summary>
        /// Opens a WinHTTP session, evaluates the PAC script at strPacUri for strDestinationUrl,
        /// and returns the proxy string WinHTTP reports. It returns null when the session cannot be
        /// opened or the evaluation fails.
        /// </summary>
        public static string GetProxyForUrlUsingPac(string strDestinationUrl, string strPacUri)
        {
            bool bProcessed = false;
            Win32Api.WINHTTP_AUTOPROXY_OPTIONS autoProxyOptions = new Win32Api.WINHTTP_AUTOPROXY_OPTIONS();
            Win32Api.WINHTTP_PROXY_INFO proxyInfo = new Win32Api.WINHTTP_PROXY_INFO();
            IntPtr hSession = Win32Api.WinHttpOpen("User",
                                                    0,
                                                    IntPtr.Zero,
                                                    IntPtr.Zero,
                                                    0);
            if (hSession != IntPtr.Zero)
            {
                // Each phase is limited to 5000 ms, so an unreachable PAC server cannot block the
                // caller for long.
                Win32Api.WinHttpSetTimeouts(hSession,
                                            5000,//iResolveTimeout
                                            5000,//iConnectTimeout
                                            5000,//iSendTimeout
                                            5000);//iReceiveTimeout
                // Only the CONFIG_URL flag is set, so WinHTTP uses the script at lpszAutoConfigUrl
                // and does not run DHCP or DNS discovery itself.
                autoProxyOptions.dwFlags = (int)Win32Api.AutoProxyFlags.WINHTTP_AUTOPROXY_CONFIG_URL;
                autoProxyOptions.dwAutoDetectFlags = (int)Win32Api.AutoDetectType.WINHTTP_AUTO_DETECT_TYPE_DHCP | (int)Win32Api.AutoDetectType.WINHTTP_AUTO_DETECT_TYPE_DNS_A;
                autoProxyOptions.lpszAutoConfigUrl = strPacUri;
                bProcessed = Win32Api.WinHttpGetProxyForUrl(hSession, strDestinationUrl, ref autoProxyOptions, ref proxyInfo);
                // The session handle is closed on both success and failure before the result is
                // checked.
                Win32Api.WinHttpCloseHandle(hSession);
            }
            if (!bProcessed)
            {
                return null;
            }
            return proxyInfo.lpszProxy;
        }
        #endregion static

        /// <summary>
        /// Sets the defaults used when no file could be read: SystemDefault proxy, Windows
        /// credentials, an empty exclude list and Dirty true. Each construction also sets the
        /// process-wide WebRequest.DefaultCachePolicy and may raise the TLS protocols, including
        /// the throwaway instances created by GetInstanceEx.
        /// </summary>
        public ProxySettings()
        {
            //Set up defaults
            this.AuthenticationType = ProxyAuthenticationType.WindowsCredentials;
            this.SettingsType = ProxySettingsType.SystemDefault;

            //You shouldn't need to change the following settings much, if at all.
            this.DontSegment = false;
            // Never null by default, so Custom mode can call ExcludeList.ToArray without a check.
            this.ExcludeList = new List<string>();
            _dicProxies = new Dictionary<string, IWebProxy>();

            //Set WebRequest defaults
            WebRequest.DefaultCachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

            // Default destination for the connection test.
            this.TestUrl = "https://www.testhost.example";
            this.Dirty = true;
            SetHigherSecurityProtocol();
        }

        /// <summary>
        /// Saves to the current SettingsFilename, the same file that GetInstance and GetInstanceEx
        /// read.
        /// </summary>
        public void Save()
        {
            Save(SettingsFilename);
        }

        /// <summary>
        /// A null or blank name returns without writing. Serialization or permission errors are
        /// swallowed and only break into an attached debugger, so the caller cannot tell that the
        /// save failed.
        /// </summary>
        public void Save(String strFilename)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(strFilename))
                {
                    return;
                }
                using (XmlSerializer serializer = new XmlSerializer())
                {
                    // Keeps members marked XmlIgnore, such as Dirty, out of the file.
                    serializer.SerializationIgnoredAttributeType = typeof(System.Xml.Serialization.XmlIgnoreAttribute);
                    serializer.Serialize(this, strFilename);
                }
                // Runs after the using block, so the file is closed before its access rights
                // change; the file holds the proxy password, so only its user may read it.
                Paths.SetOwnerFilePermissions(strFilename);
            }
            catch (Exception exception)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }
        }

        /// <summary>
        /// Returns a request for strUrl that goes through the proxy matching the current settings.
        /// In None mode it clears the global default proxy and returns a plain request. Otherwise
        /// it works under a lock on this instance: it reuses a cached proxy for the destination
        /// host and port or builds one, applies credentials, stores it in the cache and in
        /// WebRequest.DefaultWebProxy, and configures the request. Any exception leads to a chain
        /// of fallbacks that ends with a plain request.
        /// </summary>
        public HttpWebRequest GetWebRequest(String strUrl)
        {
            HttpWebRequest webRequest = null;

            if (SettingsType == ProxySettingsType.None)
            {
                WebRequest.DefaultWebProxy = null;
                webRequest = (HttpWebRequest)WebRequest.Create(strUrl);

                return webRequest;
            }

            IWebProxy proxy = null;
            Uri uri;
            string strKeyString;
            lock (this)
            {
                try
                {
                    // Stale entries would keep old settings in use, so a Dirty flag clears the
                    // whole cache before the lookup.
                    if (Dirty)
                    {
                        _dicProxies.Clear();
                    }

                    uri = new Uri(strUrl);
                    strKeyString = uri.Host + ":" + uri.Port.ToString();
                    if (_dicProxies.TryGetValue(strKeyString, out proxy))
                    {
                        webRequest = (HttpWebRequest)WebRequest.Create(strUrl);
                        webRequest.Proxy = proxy;
                        // PreAuthenticate sends credentials with later requests to the same
                        // location without waiting for a challenge; the cached path configures the
                        // request exactly as the new-proxy path below does.
                        webRequest.PreAuthenticate = true;
                        webRequest.UseDefaultCredentials = (this.AuthenticationType == ProxyAuthenticationType.WindowsCredentials);
                        return webRequest;
                    }

                    bool bSystemProxySetup = false;
                    switch (SettingsType)
                    {
                        case ProxySettingsType.SystemDefault:
                            if (BrowserProxy != null)
                            {
                                String browserProxy = BrowserProxy.GetProxyForURLFromBrowser(strUrl);
                                if (!String.IsNullOrEmpty(browserProxy))
                                {
                                    string[] arrBrowserProxy = browserProxy.Split(':');
                                    int iPort;
                                    if ((arrBrowserProxy.Length == 2) && (int.TryParse(arrBrowserProxy[1], out iPort)))
                                    {
                                        proxy = new WebProxy(arrBrowserProxy[0], iPort);
                                    }
                                }
                            }
                            if (proxy == null)
                            {
                                if (_proxyInfo == null)
                                {
                                    _proxyInfo = GetProxyDetails();
                                }
                                // A configured auto-config URL is evaluated for this destination;
                                // the result, which may be null, becomes a WebProxy, and its
                                // credentials are set by the switch after the mode switch.
                                if (!String.IsNullOrEmpty(_proxyInfo.AutoConfigUrl))
                                {
                                    proxy = new WebProxy(GetProxyForUrlUsingPac(strUrl, _proxyInfo.AutoConfigUrl));
                                }
                                else
                                {
                                    // The system proxy gets its credentials here, and
                                    // bSystemProxySetup makes the code skip the later switch,
                                    // which casts to WebProxy, and skip the global default
                                    // assignment.
                                    proxy = WebRequest.GetSystemWebProxy();
                                    switch (this.AuthenticationType)
                                    {
                                        case ProxyAuthenticationType.None:
                                            proxy.Credentials = null;
                                            break;
                                        case ProxyAuthenticationType.WindowsCredentials:
                                            proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                                            break;
                                        case ProxyAuthenticationType.Custom:
                                            proxy.Credentials = new NetworkCredential(User, Password);
                                            break;
                                    }
                                    bSystemProxySetup = true;
                                }
                            }
                            break;
                        case ProxySettingsType.Custom:
                            {
                                // PAC takes priority over Host: with UsePac set and PacUrl not
                                // empty, the PAC result is used even when Host is filled.
                                proxy = new WebProxy();
                                string strHostNameAndPort = null;
                                if (this.UsePac
                                    && !(String.IsNullOrEmpty(this.PacUrl)))
                                {
                                    strHostNameAndPort = GetProxyForUrlUsingPac(strUrl, this.PacUrl);
                                }
                                else if (!(String.IsNullOrEmpty(this.Host)))
                                {
                                    strHostNameAndPort = this.Host;
                                    if (this.Port > 0)
                                    {
                                        strHostNameAndPort = strHostNameAndPort + ":" + this.Port.ToString();
                                    }
                                }

                                if (!(String.IsNullOrEmpty(strHostNameAndPort)))
                                {
                                    if (!(strHostNameAndPort.StartsWith("http://")))
                                    {
                                        strHostNameAndPort = strHostNameAndPort.Insert(0, "http://");
                                    }
                                    ((WebProxy)proxy).Address = new Uri(strHostNameAndPort);
                                    ((WebProxy)proxy).BypassProxyOnLocal = this.BypassLocal;
                                    ((WebProxy)proxy).BypassList = ExcludeList.ToArray();
                                }
                                else
                                {
                                    // With no PAC result and no Host, the proxy is null, so
                                    // requests for this destination go direct.
                                    proxy = null;
                                }
                                break;
                            }
                    }
                    // Proxies built in this method, and any proxy from the browser hook or PAC
                    // evaluation, get their credentials here, and the proxy also becomes the
                    // process-wide default for later WebRequest.Create calls.
                    if (!bSystemProxySetup)
                    {
                        switch (this.AuthenticationType)
                        {
                            case ProxyAuthenticationType.None:
                                if (proxy != null)
                                {
                                    ((WebProxy)proxy).UseDefaultCredentials = false;
                                    proxy.Credentials = null;
                                }
                                break;
                            case ProxyAuthenticationType.WindowsCredentials:
                                if (proxy != null)
                                {
                                    ((WebProxy)proxy).UseDefaultCredentials = true;
                                    proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                                }
                                break;
                            case ProxyAuthenticationType.Custom:
                                if (proxy != null)
                                {
                                    ((WebProxy)proxy).UseDefaultCredentials = false;
                                    ((WebProxy)proxy).Credentials = new NetworkCredential(User, Password);
                                }
                                break;
                        }
                        WebRequest.DefaultWebProxy = proxy;
                    }
                    Dirty = false;
                    // Stores null results as well, so a destination that goes direct is not
                    // resolved again until Dirty is set.
                    _dicProxies[strKeyString] = proxy;

                    webRequest = (HttpWebRequest)WebRequest.Create(strUrl);
                    webRequest.Proxy = proxy;
                    webRequest.PreAuthenticate = true;
                    webRequest.UseDefaultCredentials = (this.AuthenticationType == ProxyAuthenticationType.WindowsCredentials);
                    return webRequest;
                }
                catch (Exception exception)
                {
                    // Reached on any failure, such as an invalid URL, a cast or a Uri built from a
                    // bad PAC result. The cache and Dirty are left as they were, and the code
                    // tries the system proxy, then the current default proxy, then a plain
                    // request; an exception from the last Create reaches the caller.
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }

                    try
                    {
                        webRequest = (HttpWebRequest)WebRequest.Create(strUrl);
                        webRequest.Proxy = WebRequest.GetSystemWebProxy();
                        webRequest.PreAuthenticate = true;
                        webRequest.UseDefaultCredentials = true;
                    }
                    catch (Exception ex)
                    {
                        if (Debugger.IsAttached)
                        {
                            Debugger.Break();
                        }

                        try
                        {
                            webRequest = (HttpWebRequest)WebRequest.Create(strUrl);
                            webRequest.Proxy = WebRequest.DefaultWebProxy;
                            webRequest.PreAuthenticate = true;
                            webRequest.UseDefaultCredentials = true;
                        }
                        catch (Exception exception1)
                        {
                            if (Debugger.IsAttached)
                            {
                                Debugger.Break();
                            }

                            webRequest = (HttpWebRequest)WebRequest.Create(strUrl);
                        }
                    }
                }
            }
            // Reached only through the catch path, because every successful branch above has
            // already returned.
            return webRequest;
        }

        /// <summary>
        /// Tests the instance's own stored values against TestUrl.
        /// </summary>
        public HttpWebRequest GetTestWebRequest()
        {
            return GetTestWebRequest(this.TestUrl,
                                        this.SettingsType, 
                                        this.AuthenticationType, 
                                        this.User, 
                                        this.Password,
                                        this.UsePac,
                                        this.PacUrl,
                                        this.BypassLocal,
                                        this.ExcludeList,
                                        this.Host,
                                        this.Port);
        }

        /// <summary>
        /// Builds a proxy from the given values rather than from the instance's properties, so
        /// settings can be tried before they are stored. The browser hook and the per-host cache
        /// are not used. The proxy is installed only as WebRequest.DefaultWebProxy, which the
        /// request created at the end picks up as its default proxy. A null listExcludes falls back
        /// to the instance's ExcludeList.
        /// </summary>
        public HttpWebRequest GetTestWebRequest(string strUrl,
                                                    ProxySettingsType settingsType,
                                                    ProxyAuthenticationType authenticationType,
                                                    string strUser,
                                                    string strPassword,
                                                    bool bUsePac,
                                                    string strPacUrl,
                                                    bool bBypassLocal,
                                                    List<string> listExcludes,
                                                    string strHost,
                                                    int iPort)
        {
            // Clearing the global default makes the plain request below, and any later default
            // request, go direct.
            if (settingsType == ProxySettingsType.None)
            {
                WebRequest.DefaultWebProxy = null;
                return (HttpWebRequest)WebRequest.Create(strUrl);
            }

            lock (this)
            {
                WebProxy proxy = null;
                bool bSystemProxySetup = false;
                switch (settingsType)
                {
                    case ProxySettingsType.SystemDefault:
                        // Shares the cached WinHTTP snapshot with GetWebRequest, so it is read at
                        // most once per instance.
                        if (_proxyInfo == null)
                        {
                            _proxyInfo = GetProxyDetails();
                        }
                        if (!String.IsNullOrEmpty(_proxyInfo.AutoConfigUrl))
                        {
                            proxy = new WebProxy(GetProxyForUrlUsingPac(strUrl, _proxyInfo.AutoConfigUrl));
                        }
                        else
                        {
                            // Unlike GetWebRequest, this installs the system proxy as the global
                            // default directly and sets credentials on it, instead of giving the
                            // proxy to the request.
                            WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                            switch (authenticationType)
                            {
                                case ProxyAuthenticationType.None:
                                    WebRequest.DefaultWebProxy.Credentials = null;
                                    break;
                                case ProxyAuthenticationType.WindowsCredentials:
                                    WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                                    break;
                                case ProxyAuthenticationType.Custom:
                                    WebRequest.DefaultWebProxy.Credentials = new NetworkCredential(strUser, strPassword);
                                    break;
                            }
                            bSystemProxySetup = true;
                        }
                        break;
                    case ProxySettingsType.Custom:
                        {
                            proxy = new WebProxy();
                            string strHostNameAndPort = null;
                            if (bUsePac
                                && !(String.IsNullOrEmpty(strPacUrl)))
                            {
                                strHostNameAndPort = GetProxyForUrlUsingPac(strUrl, strPacUrl);
                            }
                            else if (!(String.IsNullOrEmpty(strHost)))
                            {
                                strHostNameAndPort = strHost;
                                if (iPort > 0)
                                {
                                    strHostNameAndPort = strHostNameAndPort + ":" + iPort.ToString();
                                }
                            }
                            if (!(String.IsNullOrEmpty(strHostNameAndPort)))
                            {
                                if (!(strHostNameAndPort.StartsWith("http://")))
                                {
                                    strHostNameAndPort = strHostNameAndPort.Insert(0, "http://");
                                }
                                proxy.Address = new Uri(strHostNameAndPort);
                                proxy.BypassProxyOnLocal = bBypassLocal;
                                proxy.BypassList = (listExcludes ?? ExcludeList).ToArray();
                            }
                            else
                            {
                                proxy = null;
                            }
                            break;
                        }
                }
                if (!(bSystemProxySetup))
                {
                    switch (authenticationType)
                    {
                        case ProxyAuthenticationType.None:
                            if (proxy != null)
                            {
                                proxy.UseDefaultCredentials = false;
                                proxy.Credentials = null;
                            }
                            break;
                        case ProxyAuthenticationType.WindowsCredentials:
                            // Only UseDefaultCredentials is set here, and no explicit Credentials
                            // object is assigned as GetWebRequest does.
                            if (proxy != null)
                            {
                                proxy.UseDefaultCredentials = true;
                            }
                            break;
                        case ProxyAuthenticationType.Custom:
                            if (proxy != null)
                            {
                                proxy.UseDefaultCredentials = false;
                                proxy.Credentials = new NetworkCredential(strUser, strPassword);
                            }
                            break;
                    }
                    // A null proxy here makes every later default request go direct until
                    // something else sets the global default again.
                    WebRequest.DefaultWebProxy = proxy;
                }
                // The global default proxy has changed, so this makes the next GetWebRequest empty
                // its cache and rebuild from the stored settings.
                Dirty = true;
                // Unlike GetWebRequest, the returned request keeps its own default PreAuthenticate
                // and UseDefaultCredentials settings; only the global proxy has been set.
                return (HttpWebRequest)WebRequest.Create(strUrl);
            }
        }
    }
}
