/*
 * Checks a remote update service for a newer build of the calling product and, when a response
 * arrives, shows an update dialog over a host control. The static constructor creates an empty
 * request and loads settings; Initialize then fills in the product id, version and build, the
 * parent control and the display modes, reloads settings for that product, and starts a check if
 * automatic updates are on. CheckUpdates starts a worker thread once the configured interval has
 * passed; that thread posts the serialized request, reads and deserializes the reply, reports it
 * to a listener, and saves the settings. Stored settings are reused only on a machine whose
 * current hardware addresses include one saved with them; otherwise fresh defaults and a new
 * identifier hashed from those addresses are made.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Shared.ProxyClient.XML;
using Shared.UpdateClient.Forms;
using Shared.UpdateClient.XML;
using Shared.UpdateClient.XML.CompactUpdateReques;
using Shared.UpdateClient.XML.CompactUpdateRespons;

namespace Shared.UpdateClient.Client
{
    public static class UpdateClient
    {
        public const string UpdateBaseUrl = "http://www.updates.example/Services/UpdateService.ashx?action=update";

        #region Internal Members

        /// <summary>
        /// Loaded by ReadSettings for the current product id and saved again after every request
        /// attempt and by SaveSettings.
        /// </summary>
        private static UpdateSettings _Settings;
        /// <summary>
        /// One request object shared by every check; Initialize fills its product fields and each
        /// send copies the current identifier into it before serializing.
        /// </summary>
        internal static readonly CompactUpdateRequest UpdateMessage;

        #endregion

        #region Private Members

        /// <summary>
        /// Used both to marshal the default listener onto the UI thread and as the owner of the
        /// update form; with no parent control, the default listener shows nothing.
        /// </summary>
        private static Control _ctrlParent;
        private static bool _bWebViewerMode;
        private static bool _bMultiArchitectureMode;
        private static bool _bManualSetupRequired;
        private class UpdateListener : IUpdateListener
        {
            #region IUpdateListener Members
            public void OnUpdateRequestFailed(Exception e)
            {
            }

            /// <summary>
            /// Runs on the worker thread; a null response means no update data or an error, and is
            /// ignored.
            /// </summary>
            public void OnUpdateRequestSucceeded(CompactUpdateResponse response)
            {
                if (response != null && _ctrlParent != null)
                {
                    if (_ctrlParent.InvokeRequired)
                    {
                        // BeginInvoke posts the call to the thread that owns the parent control
                        // and returns at once, so the worker goes on to save settings without
                        // waiting for the form.
                        _ctrlParent.BeginInvoke(new OpenFormDelegate(OpenUpdateForm), response);
                    }
                    else
                    {
                        OpenUpdateForm(response);
                    }
                }
            }
            #endregion
            
            private delegate void OpenFormDelegate(CompactUpdateResponse response);

            private void OpenUpdateForm(CompactUpdateResponse response)
            {
                var dlg = new UpdateForm(false, response, UpdateMessage.ProductId, _bWebViewerMode, _bMultiArchitectureMode, _bManualSetupRequired);
                // Web viewer mode opens the form modeless; otherwise it is modal to the parent
                // control.
                if (_bWebViewerMode)
                {
                    dlg.Show(_ctrlParent);
                }
                else
                {
                    dlg.ShowDialog(_ctrlParent);
                }
            }
        }
        #endregion

        #region Public Properties

        public static UpdateSettings Settings
        {
            get { return _Settings; }
        }

        public static string ProductId
        {
            get { return UpdateMessage.ProductId; }
        }

        public static string ProductVersion
        {
            get { return UpdateMessage.ProductVersion; }
        }

        public static int ProductBuild
        {
            get { return UpdateMessage.ProductBuild; }
        }
        #endregion
        static UpdateClient()
        {
            UpdateMessage = new CompactUpdateRequest();
            InitSettings(true);
        }

        /// <summary>
        /// Keeps loaded settings when ReadSettings finds a known address; otherwise writes defaults
        /// and a new identifier into the instance it loaded.
        /// </summary>
        private static void InitSettings(bool bAutomaticUpdate)
        {
            if (!ReadSettings())
            {
                _Settings.AutomaticUpdate = bAutomaticUpdate;
                _Settings.UpdateInterval = 1;

                var macs = new StringBuilder();
                foreach (var mac in GetMacAddressList())
                {
                    macs.Append(mac);
                }
                // With no readable addresses, a random number seeded from the truncated tick count
                // of the time of day stands in, so the identifier differs between such runs.
                if (macs.Length == 0)
                {
                    macs.Append(new Random((int)DateTime.Now.TimeOfDay.Ticks).Next());
                }

                byte[] totalBytes = new ASCIIEncoding().GetBytes(macs.ToString());
                byte[] md5Bytes = new MD5CryptoServiceProvider().ComputeHash(totalBytes);

                // BitConverter.ToString renders the 16 hash bytes as hyphen-separated hex pairs,
                // giving a 47-character string.
                _Settings.Uuid = BitConverter.ToString(md5Bytes);
            }
            // Resets the flag on every call, which is why Initialize assigns it only after calling
            // this method.
            _bMultiArchitectureMode = false;
        }

        public static void Initialize(string strProductId, string strVersion, int iBuild, Control ctrlParent, bool bForceNoCheck, bool bWebViewerMode, bool bAutomaticUpdateDefaultValue = true, bool bMultiArchitectureMode = false, bool bManualSetupRequired = false, IUpdateListener listener = null)
        {
            // Convert.ToInt16 throws OverflowException for builds outside -32768 to 32767, for
            // example 40000.
            UpdateMessage.ProductBuild = Convert.ToInt16(iBuild);
            UpdateMessage.ProductId = strProductId;
            UpdateMessage.ProductVersion = strVersion;
            _ctrlParent = ctrlParent;
            _bWebViewerMode = bWebViewerMode;
            _bManualSetupRequired = bManualSetupRequired;
            // Settings are read again here because the static constructor loaded them before the
            // product id was set.
            InitSettings(bAutomaticUpdateDefaultValue);
            _bMultiArchitectureMode = bMultiArchitectureMode;
            if (_Settings.AutomaticUpdate && !bForceNoCheck)
            {
                CheckUpdates(false, listener ?? new UpdateListener());
            }
        }

        private static List<string> GetMacAddressList()
        {
            var addresses = new List<string>();
            try
            {
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface networkInterface in networkInterfaces)
                {
                    PhysicalAddress address = networkInterface.GetPhysicalAddress();
                    if (address.GetAddressBytes().Length != 0)
                    {
                        addresses.Add(address.ToString());
                    }
                }
            }
            catch (Exception)
            {
                // Lookup failures are swallowed outside a debugger, and whatever addresses were
                // gathered before the failure are returned.
                if (Debugger.IsAttached) Debugger.Break();
            }
            // Sorting fixes the concatenation order in InitSettings, so the same adapters always
            // hash to the same identifier.
            addresses.Sort();
            return addresses;
        }

        private static bool ReadSettings()
        {
            // Assigns _Settings even when returning false, so callers always have an instance to
            // fill in.
            _Settings = UpdateSettings.GetInstance(ProductId);
            List<string> addresses = GetMacAddressList();
            foreach (string savedMac in _Settings.MacAddresses)
            {
                if (addresses.Contains(savedMac))
                {
                    return true;
                }
            }
            return false;
        }

        public static void SaveSettings()
        {
            // Storing the current address list lets the next ReadSettings on this machine match
            // and keep these settings.
            _Settings.MacAddresses = GetMacAddressList();
            _Settings.Save();
        }
        /// <summary>
        /// Check whether it's time to send a request to the server or not
        /// </summary>
        public static void CheckUpdates(bool bForceCheck, IUpdateListener listener)
        {
            // UpdateInterval is in days; with an interval of 1 and the last update yesterday at
            // 10:00, a check runs from 10:00 today onward but not at 09:59.
            if (bForceCheck || DateTime.Now.AddDays(-1 * _Settings.UpdateInterval) >= _Settings.LastUpdate)
            {
                // The thread name records the caller's managed thread id; the listener is passed
                // as the start argument.
                var newThread = new Thread(SendRequestFunction) {Name = "SendRequestFunction (" + Thread.CurrentThread.ManagedThreadId + ")"};
                newThread.Start(listener);
            }
        }
        public static void CheckUpdates(bool bForceCheck)
        {
            CheckUpdates(bForceCheck, new UpdateListener());
        }
        /// <summary>
        /// Check whether a new update is available in the server of not
        /// </summary>
        private static void SendRequestFunction(object objParam)
        {
            var listener = (IUpdateListener)objParam;
            CompactUpdateResponse response = null;
            try
            {
                WebRequest request = ProxySettings.GetInstance().GetWebRequest(UpdateBaseUrl);
                var request2 = (HttpWebRequest)request;
                // Each timeout is 4000 ms, limiting how long the worker waits for the connection,
                // the response and each read.
                request2.Timeout = 4000;
                request2.ReadWriteTimeout = 4000;
                request2.SendChunked = false;
                request2.ProtocolVersion = HttpVersion.Version10;
                
                request.Method = "POST";
                request.ContentType = "text/xml";
                
                Stream reqStr = request.GetRequestStream();
                var serializer = new CompactUpdateRequestSerializer();
                UpdateMessage.UUID = _Settings.Uuid;
                serializer.Serialize(reqStr, UpdateMessage);
                reqStr.Close();
                // Set after the request body is sent and before the reply is read, so an attempt
                // whose reply fails still resets the interval; the finally block persists it.
                _Settings.LastUpdate = DateTime.Now;
                WebResponse webResponse = request.GetResponse();
                // OK, NoContent and BadRequest all go on to read the body; any other status
                // reaches the listener as a failure.
                if (((HttpWebResponse)webResponse).StatusCode != HttpStatusCode.OK && ((HttpWebResponse)webResponse).StatusCode != HttpStatusCode.NoContent && ((HttpWebResponse)webResponse).StatusCode != HttpStatusCode.BadRequest)
                {
                    listener.OnUpdateRequestFailed(new WebException("Error. (HttpStatusCode = " + ((HttpWebResponse)webResponse).StatusCode + ")"));
                }
                else
                {
                    try
                    {
                        using (Stream stream = webResponse.GetResponseStream())
                        {
                            if (stream != null)
                            {
                                using (var inStream = new MemoryStream())
                                {
                                    // Buffering the whole body lets its length be tested, so an
                                    // empty reply yields a null response instead of a
                                    // deserialization attempt.
                                    CopyStream(stream, inStream);
                                    inStream.Position = 0;
                                    if (inStream.Length > 0)
                                    {
                                        // response was not empty
                                        var responseSerializer = new CompactUpdateResponseSerializer();
                                        response = (CompactUpdateResponse)responseSerializer.Deserialize(inStream);

                                        listener.OnUpdateRequestSucceeded(response);
                                    }
                                    else
                                    {
                                        listener.OnUpdateRequestSucceeded(null);
                                    }
                                }
                            }
                            else
                            {
                                listener.OnUpdateRequestSucceeded(null);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex.GetType() + " in UpdateClient:");
                        Console.Error.WriteLine(ex.Message);
                        Console.Error.WriteLine(ex.StackTrace);
                        listener.OnUpdateRequestSucceeded(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.GetType() + " in UpdateClient:");
                Console.Error.WriteLine(ex.Message);
                listener.OnUpdateRequestSucceeded(null);
            }
            finally
            {
                // Saves even after an exception; if the failure came before LastUpdate was set,
                // the stored time is unchanged.
                _Settings.Save();
            }
        }
        /// <summary>
        /// Copies in 4096-byte chunks until Read returns zero or less, leaving both streams open.
        /// </summary>
        private static void CopyStream(Stream src, Stream dest)
        {
            var buf = new byte[4096];
            while (true)
            {
                int read = src.Read(buf, 0, buf.Length);
                if (read <= 0)
                {
                    break;
                }
                dest.Write(buf, 0, read);
            }
        }
    }
}
