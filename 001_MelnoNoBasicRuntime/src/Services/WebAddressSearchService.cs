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
    /// Provides searching the web for addresses.
    /// </summary>
    public sealed class WebAddressSearchService : FeaturedService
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

            public AddressSearchOsm()
            {
            }

            protected override string GenerateRequestUrl(string strAddress)
            {
                StringBuilder b = new StringBuilder();
                b.Append(CityViewer.XML.Settings.ViewerSettings.GetDefaultInstance().AddressSearchUrl ?? BaseURL).Append("/");
                b.Append(FunctionURL);

                string strName = strAddress.Replace(' ', '+');
                b.Append(strName);
                b.Append(OtherParams);

                return b.ToString();
            }

            /// <summary>
            /// Interprets the results of the website request.
            /// </summary>
            protected override void GetResults(Stream inStream)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(inStream);
                XmlNode root = doc["searchresults"];
                foreach (XmlNode n in root.ChildNodes)
                {
                    if (n.Name == "place")
                    {
                        string strName = n.Attributes["display_name"].Value;
                        string strLat = n.Attributes["lat"].Value;
                        string strLon = n.Attributes["lon"].Value;
                        double dLat = double.Parse(strLat, CultureInfo.InvariantCulture);
                        double dLon = double.Parse(strLon, CultureInfo.InvariantCulture);
                        AddToResultList(strName, dLat, dLon);
                    }
                }
            }
        }

        /// <summary>
        /// Implements search functionality for provided addresses.
        /// </summary>
        public abstract class AddressSearch
        {
            // according to OSM policy, the name must be given
            public const string UserAgent = "CityViewer (contact@viewer.example)";

            [ThreadStatic]
            private static List<SearchResult> _listResult;

            protected abstract string GenerateRequestUrl(string strAddress);
            protected abstract void GetResults(Stream inStream);

            /// <summary>
            /// Protected constructor for derived classes.
            /// </summary>
            protected AddressSearch()             
            {
            }

            internal void GetResults(string strAddress, EventHandler<SearchResultArgs> evResultReady)
            {
                Thread search =
                    new Thread(GetResults);
                search.Name =
                    "DoAddressSearchRequest (" + Thread.CurrentThread.ManagedThreadId + ")";
                search.Start(new object[] { strAddress, evResultReady });
            }

            private void GetResults(object o)
            {
                string strAddress = (string)((object[])o)[0];
                EventHandler<SearchResultArgs> evResultReady =
                    (EventHandler<SearchResultArgs>)((object[])o)[1];
                string strUrl = GenerateRequestUrl(strAddress);
                try
                {
                    HttpWebRequest request = ProxySettings.GetInstance().GetWebRequest(strUrl);
                    request.UserAgent = UserAgent;
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            _listResult = new List<SearchResult>();
                            GetResults(stream);
                        }
                    }
                }
                catch(Exception e) // maybe just timeouts, maybe other bad error
                {
                    LogManager.GetLogger(GetType()).Warn("GetResult failed");
                    if (evResultReady != null)
                    {
                        evResultReady(this, new SearchResultArgs(_listResult, e));
                    }
                    return;
                }
#if _FIX_RETHROW_THREAD_ABORT_EXCEPTION
                // raise the event on success
                if (evResultReady != null)
                {
                    evResultReady(this, new SearchResultArgs(_listResult, null));
                }
#endif
            }

            protected void AddToResultList(string strName, double dLat, double dLon)
            {
                _listResult.Add(new SearchResult(Convert.ToDouble(dLat), Convert.ToDouble(dLon), strName));
            }
        }

        /// <summary>
        /// An event for async results.
        /// </summary>
        public event EventHandler<SearchResultArgs> AddressResultReady;

        /// <summary>
        /// The basic search object.
        /// </summary>
        private AddressSearchOsm _searchOsm;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="model"></param>
        internal WebAddressSearchService(CityModel model)
            : base(ModelPermission.AddressSearch, model)
        {
            _searchOsm = new AddressSearchOsm();           
        }

        internal override protected void Dispose()
        {
            base.Dispose();
            _searchOsm = null;
        }

        /// <summary>
        /// The search arguments for sending and receiving results from
        /// an address provider.
        /// </summary>
        public class SearchResultArgs : EventArgs
        {
            public IList<SearchResult> Results { get; private set; }
            public Exception Exception { get; private set; }

            internal SearchResultArgs(IList<SearchResult> listResults, Exception exError)
            {
                Results = listResults;
                Exception = exError;
            }
        }

        /// <summary>
        /// One search result. Basically just a triple with a
        /// fancy ToString and internal constructor.
        /// </summary>
        public class SearchResult : Triple<double, double, string>
        {
            internal SearchResult()
            {                
            }

            internal SearchResult(double dLat, double dLon, string strText)
                : base(dLat, dLon, strText)
            {               
            }

            public override string ToString()
            {
                return value3;
            }
        }

        /// <summary>
        /// Starts multithreaded call on the web.
        /// </summary>
        /// <param name="strAddress"></param>
        /// <param name="provider">If null, OSM is used.</param>
        /// <exception cref="PermissionDeniedException">If service is not permitted by user.</exception>
        public void StartSearch(string strAddress, AddressSearch provider = null)
        {
            if (provider == null)
            {
                _searchOsm.GetResults(strAddress, AddressResultReady);
                return;
            }
            provider.GetResults(strAddress, AddressResultReady);
        }
    }
}
