#define _FIX_RETHROW_THREAD_ABORT_EXCEPTION

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using MelnoNo.BasicRuntime.CCF;
using log4net;
using Shared.Classes;
using Shared.ProxyClient.XML;
using Shared.XML.CompactCityFeature;

namespace MelnoNo.BasicRuntime.Services
{
    /// <summary>
    /// Provides various services connected to OSM, Nominatim and
    /// Address Information.
    /// </summary>
    public sealed class OsmAddressInfoService : FeaturedService
    {
        /// <summary>
        /// Implements thread safe search functionality for OpenStreetMap addresses.
        /// </summary>
        internal class AddressSearchOsm : AddressSearch
        {
            internal const string BaseURL = "https://nominatim.openstreetmap.org";
            internal const string FunctionURL = "search?q=";
            internal const string OtherParams = "&format=xml&polygon=0&addressdetails=0";

            internal const string InfoFunctionURL = "reverse?q=";
            internal const string InfoOtherParams = "format=xml&zoom=18&addressdetails=1";
            internal const string InfoLatLon = "&lat={0}&lon={1}";
            
            public AddressSearchOsm(double dLon, double dLat) : base(dLon, dLat)
            {  
            }

            /// <summary>
            /// Generates the address info request url.
            /// </summary>
            /// <param name="decLat"></param>
            /// <param name="decLon"></param>
            /// <returns></returns>
            protected override string GenerateInfoRequestUrl(decimal decLat, decimal decLon)
            {
                StringBuilder b = new StringBuilder();
                b.Append(CityViewer.XML.Settings.ViewerSettings.GetDefaultInstance().AddressSearchUrl ?? BaseURL).Append("/");
                b.Append(InfoFunctionURL);
                b.Append(InfoOtherParams);
                b.Append(string.Format(InfoLatLon, 
                    decLat.ToString(CultureInfo.InvariantCulture), decLon.ToString(CultureInfo.InvariantCulture)));
                return b.ToString();
            }

            /// <summary>
            /// Interprets some dubious address information result format.
            /// </summary>
            protected override void GetInfoResults(Stream inStream, out List<Pair<string>> infos)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                infos = new List<Pair<string>>();
                try
                {
                    doc.Load(inStream);
                    XmlNode root = doc["reversegeocode"];
                    foreach (XmlNode n in root.ChildNodes)
                    {
                        if (n.Name == "addressparts")
                        {
                            foreach (XmlNode nInner in n.ChildNodes)
                            {
                                infos.Add(new Pair<string>(nInner.Name, nInner.InnerText));
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    LogManager.GetLogger(GetType()).Warn("GetInfoResults failed", e);
                }
            }
        }

        /// <summary>
        /// Implements address information service for OpenStreetMap data.
        /// </summary>
        internal abstract class AddressSearch
        {
            // according to OSM policy, the name must be given
            public const string UserAgent = "CityViewer (contact@viewer.example)";

            private Thread _threadInfoRequest;
            protected abstract string GenerateInfoRequestUrl(decimal decLat, decimal decLon);
            protected abstract void GetInfoResults(Stream inStream, out List<Pair<string>> infos);

            public event EventHandler<EventArgs<string>> CityChanged;
            public string City { get; protected set; }

            internal AddressSearch(double dLon, double dLat)
            {
                GetAddressInfo(dLon, dLat, EvAddressReady, false);
            }

            private void EvAddressReady(object sender, AddressInfoArgs addressInfoArgs)
            {
            }

            /// <summary>
            /// Gets the website provided info about address information
            /// for a given lat/lon.
            /// </summary>
            /// <param name="dLon"></param>
            /// <param name="dLat"></param>
            internal void GetAddressInfo(double dLon, double dLat,
                EventHandler<AddressInfoArgs> evAddressReady, bool bForceNewRequest)
            {
                Thread t = _threadInfoRequest;
                if (t != null)    // otherwise addresses requested too fast
                {
                    // means there is already another results leftover.
                    if (bForceNewRequest)
                    {
                        t.Join();
                    }
                    else
                    {
                        return;
                    }
                }

                _threadInfoRequest =
                    new Thread(GetAddressInfoResults);
                _threadInfoRequest.IsBackground = true;
                _threadInfoRequest.Name =
                    "DoAddressInfoRequest (" + Thread.CurrentThread.ManagedThreadId + ")";
                _threadInfoRequest.Start(new object[] { dLon, dLat, evAddressReady });
            }

            /// <summary>
            /// Interprets the result XML and sets the city.
            /// </summary>
            /// <param name="o"></param>
            private void GetAddressInfoResults(object o)
            {
                double dLon = (double)((object[])o)[0];
                double dLat = (double)((object[])o)[1];
                EventHandler<AddressInfoArgs> evAddressReady = (EventHandler<AddressInfoArgs>)((object[])o)[2];;
                List<Pair<string>> infoList = null;
                Pair<float> latLon = null;
                Exception threadException = null;
                try
                {
                    latLon = new Pair<float>((float)dLat, (float)dLon);
                    if (float.IsInfinity(latLon.value1) || float.IsInfinity(latLon.value2)
                        || float.IsNaN(latLon.value1) || float.IsNaN(latLon.value2))
                    {
                        threadException = new Exception();
                        return;
                    }
                    string strUrl = GenerateInfoRequestUrl(Convert.ToDecimal(dLat), Convert.ToDecimal(dLon));
                    HttpWebRequest request = ProxySettings.GetInstance().GetWebRequest(strUrl);
                    request.UserAgent = UserAgent;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    Stream stream = response.GetResponseStream();
                    GetInfoResults(stream, out infoList);
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    foreach (Pair<string> info in infoList)
                    {
                        if (!string.IsNullOrEmpty(info.value1)
                            && !string.IsNullOrEmpty(info.value2))
                        {
                            dic.Add(info.value1.ToLower(), info.value2);
                        }
                    }
                    string strCity = null;
                    if (dic.ContainsKey("village"))
                    {
                        strCity = dic["village"];
                    }
                    else if (dic.ContainsKey("town"))
                    {
                        strCity = dic["town"];
                    }
                    else if (dic.ContainsKey("city"))
                    {
                        strCity = dic["city"];
                    }
                    else if (dic.ContainsKey("county"))
                    {
                        strCity = dic["county"];
                    }
                    if (!string.IsNullOrEmpty(strCity))
                    {
                        bool bInvoke = (City == null) || (City.ToLower() != strCity.ToLower());
                        City = strCity;
                        if (bInvoke && CityChanged != null)
                        {
                            CityChanged(this, new EventArgs<string>(City));
                        }
                    }
                    response.Close();
                    if (stream != null)
                    {
                        stream.Close();
                    }
                    return;  // otherwise exception 
                }
                catch (WebException e) // maybe just timeouts, maybe other bad error
                {
                    threadException = e;
                    return;
                }
                catch (Exception e)
                {
                    LogManager.GetLogger(GetType()).Warn("GetAddressInfoResults failed", e);
                    threadException = e;
                    return;
                }
                finally     // needed to unveil any actual exception inside the thread
                {
#if _FIX_RETHROW_THREAD_ABORT_EXCEPTION
                    _threadInfoRequest = null;
#endif
                    AddressInfoArgs args = new AddressInfoArgs(infoList,
                        latLon, threadException);
                    if (evAddressReady != null)
                    {
                        evAddressReady(this, args);
                    }
                }
            }
        }

        /// <summary>
        /// An event for async results.
        /// </summary>
        public event EventHandler<AddressInfoArgs> AddressInfoReady;

        /// <summary>
        /// Raised when the city of a retrieved address differs from the previous one.
        /// </summary>
        public event EventHandler<EventArgs<string>> CityChanged
        {
            add { _search.CityChanged += value; }
            remove { _search.CityChanged -= value; }
        }

        public string City { get { return _search.City; } }

        /// <summary>
        /// The basic search object.
        /// </summary>
        private AddressSearchOsm _search;

        internal OsmAddressInfoService(CityModel model, double dLon, double dLat)
            : base(ModelPermission.OSM, model)
        {
            _search = new AddressSearchOsm(dLon, dLat);
        }

        protected internal override void Dispose()
        {
            base.Dispose();
            _search = null;
        }

        /// <summary>
        /// Gets the website provided info about address information
        /// for a given lat/lon.
        /// </summary>
        /// <param name="dLon"></param>
        /// <param name="dLat"></param>
        /// <exception cref="PermissionDeniedException">If service is not permitted by user.</exception>
        public void GetAddressInfo(double dLon, double dLat)
        {
            _search.GetAddressInfo(dLon, dLat, AddressInfoReady, false);
        }

        /// <summary>
        /// Gets the website provided info about address information
        /// for a given lat/lon.
        /// </summary>
        /// <param name="dLon"></param>
        /// <param name="dLat"></param>
        /// <param name="bForceNewRequest"></param>
        /// <exception cref="PermissionDeniedException">If service is not permitted by user.</exception>
        public void GetAddressInfo(double dLon, double dLat, bool bForceNewRequest)
        {
            _search.GetAddressInfo(dLon, dLat, AddressInfoReady, bForceNewRequest);
        }

        /// <summary>
        /// Arguments for address info results.
        /// </summary>
        public class AddressInfoArgs : EventArgs
        {
            public IList<Pair<string>> Info { get; private set; }

            public Pair<float> LatLon { get; private set; }

            public Exception Exception { get; private set; }

            public AddressInfoArgs(IList<Pair<string>> infos, Pair<float> latLon, Exception exception)
            {
                Info = infos;
                LatLon = latLon;
                Exception = exception;
            }
        }
    }
}
