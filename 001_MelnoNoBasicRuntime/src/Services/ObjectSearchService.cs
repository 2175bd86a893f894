using System;
using System.Collections.Generic;
using System.Data;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Properties;
using MelnoNo.BasicRuntime.Semantic;
using MelnoNo.BasicRuntime.Semantic.Databases;
using Shared.CCF3;
using Shared.Classes;
using Shared.Semantic;
using Shared.XML.CompactCityFeature;

namespace MelnoNo.BasicRuntime.Services
{
    /// <summary>
    /// Service for searching objects inside model.
    /// </summary>
    public sealed class ObjectSearchService : FeaturedService
    {
        // main db handler
        private SemanticManager _semanticManager;

        // local fields
        private readonly Dictionary<ModelUrl, SemanticDatabase> _dicSemantic;
        private readonly Dictionary<ModelUrl, BasicDatabase> _dicBasic;
        private readonly Dictionary<ModelUrl, int> _iPendingFetches;
        private IDictionary<int, EventHandler<EventArgs<Pair<int, IList<QueryResult>>>>> _dicPendingHandlers;
        private readonly Dictionary<ModelUrl, bool> _dicFetchFailed;

        /// <summary>
        /// If a database requested by DataFetch is downloaded, this event is executed.
        /// </summary>
        public event EventHandler<EventArgs<Pair<ModelUrl, Exception>>> DataFetched;

        /// <summary>
        /// Indicates whether data for a specific url is available or not.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public bool DataAvailable(ModelUrl url)
        {
            return _dicBasic.ContainsKey(url) || _dicSemantic.ContainsKey(url);
        }

        /// <summary>
        /// Indicates whether the fetching of data failed (no semantic database, no permission, download failed).
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public bool FetchFailed(ModelUrl url)
        {
            return _dicFetchFailed.ContainsKey(url);
        }

        /// <summary>
        /// The currently selected url.
        /// </summary>
        public ModelUrl CurrentUrl { get { return _semanticManager.CurrentUrl; } }

        /// <summary>
        /// Returns the read-only metadata for a certain url if available, else null.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public IList<SemanticMetadata> Metadata(ModelUrl url)
        {
            var listMetadata = new List<SemanticMetadata>();
            if (_dicSemantic != null && _dicSemantic.ContainsKey(url))
            {
                listMetadata.AddRange(_dicSemantic[url].Metadata);
            }
            if (_dicBasic != null && _dicBasic.ContainsKey(url))
            {
                listMetadata.AddRange(_dicBasic[url].Metadata);
            }
            listMetadata.Sort();

            SemanticMetadata sdType = null;
            SemanticMetadata sdIdBasic = null;

            foreach (SemanticMetadata m in listMetadata)
            {
                // The first UNIQUEID after sorting is moved to the front so the id column comes
                // first.
                if (m.Function == SemanticFunction.UNIQUEID && sdType == null)
                {
                    sdType = m;
                }

                // The last basic UNIQUEID is dropped when another one was chosen, so the id column
                // does not appear twice.
                if (m.DatabaseType == DatabaseType.Basic && m.Function == SemanticFunction.UNIQUEID)
                {
                    sdIdBasic = m;
                }
            }
            if (sdType != null)
            {
                if (sdIdBasic != null)
                {
                    listMetadata.Remove(sdIdBasic);
                }
                listMetadata.Remove(sdType);
                listMetadata.Insert(0, sdType);
            }
            else if (sdIdBasic != null)
            {
                listMetadata.Remove(sdIdBasic);
                listMetadata.Insert(0, sdIdBasic);
            }
            return listMetadata.AsReadOnly();
        }

        internal ObjectSearchService(CityModel model) : base(ModelPermission.WMS, model)
        {
            _semanticManager = model.SemanticManager;
            _semanticManager.FileReady += SemanticManagerOnFileReady;

            _dicSemantic = new Dictionary<ModelUrl, SemanticDatabase>();
            _dicBasic = new Dictionary<ModelUrl, BasicDatabase>();
            _dicPendingHandlers = new Dictionary<int, EventHandler<EventArgs<Pair<int, IList<QueryResult>>>>>();
            _iPendingFetches = new Dictionary<ModelUrl, int>();
            _dicFetchFailed = new Dictionary<ModelUrl, bool>();
        }

        internal override protected void Dispose()
        {
            base.Dispose();
            if (_dicPendingHandlers != null)
            {
                _dicPendingHandlers.Clear();
                // Null tells OnAsyncSearchResult to drop query results that arrive after disposal.
                _dicPendingHandlers = null;
            }
            _dicBasic.Clear();
            _dicSemantic.Clear();
            _iPendingFetches.Clear();
            _dicFetchFailed.Clear();
            if (_semanticManager != null)
            {
                // Unsubscribing keeps the manager from calling into this service after its
                // dictionaries are cleared.
                _semanticManager.FileReady -= SemanticManagerOnFileReady;
            }
            _semanticManager = null;
        }

        /// <summary>
        /// Fetches data for a url if there is no local data, yet and DataFetched is called
        /// when data becomes available.
        /// </summary>
        /// <param name="url"></param>
        /// <exception cref="PermissionDeniedException">If service is not permitted by user.</exception>
        public void FetchData(ModelUrl url)
        {
            bool bFetch = false;
            lock (this)
            {
                int iPending;
                // A url with no entry leaves iPending at 0, the same as a finished fetch.
                _iPendingFetches.TryGetValue(url, out iPending);
                // Only the semantic database is checked here; a url whose fetch already finished
                // either has it or is marked failed, so neither case refetches.
                if (!_dicSemantic.ContainsKey(url)
                    && !FetchFailed(url)
                    && (iPending == 0))
                {
                    // hopefully only needed once per data url
                    _iPendingFetches[url] = 2;
                    bFetch = true;
                }
            }
            if (bFetch)
            {
                _semanticManager.GetDatabase("semantic.ccq", url,
                    DatabaseType.Semantic, OnSemanticDatabaseFetched);
                _semanticManager.GetDatabase("basic.ccq", url,
                    DatabaseType.Basic, OnBasicDatabaseFetched);
            }
        }

        private void OnBasicDatabaseFetched(object sender, EventArgs<Triple<Database, Exception, ModelUrl>> e)
        {
            OnDatabaseFetched(DatabaseType.Basic, e, true);
        }

        private void OnSemanticDatabaseFetched(object sender, EventArgs<Triple<Database, Exception, ModelUrl>> e)
        {
            OnDatabaseFetched(DatabaseType.Semantic, e, true);
        }

        void SemanticManagerOnFileReady(object sender, EventArgs<Database> e)
        {
            OnDatabaseFetched(e.Value.Type,
                new EventArgs<Triple<Database, Exception, ModelUrl>>(
                    new Triple<Database, Exception, ModelUrl>(e.Value, null, e.Value.Url)), true);
        }

        /// <summary>
        /// Sets the fetch status.  bCallDataFetched only determines whether it is passed to outside or not.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="e"></param>
        private void OnDatabaseFetched(DatabaseType type, EventArgs<Triple<Database, Exception, ModelUrl>> e, bool bCallDataFetched)
        {
            ModelUrl url = e.Value.value3;
            bool bCallOutside = bCallDataFetched;
            lock (this)
            {
                int iPending;
                // A callback for a url with no entry, or one already counted down to 0, keeps
                // iPending at 0 and runs the completion block below again.
                if (_iPendingFetches.TryGetValue(url, out iPending))
                {
                    if (iPending > 0)
                    {
                        _iPendingFetches[url] = --iPending;
                    }
                    else
                    {
                        // Late arrivals after completion only reach the outside when the database
                        // is new for this url (see the |= below).
                        bCallDataFetched = false;
                    }
                }

                if (e.Value.value1 != null)
                {
                    switch (type)
                    {
                        case DatabaseType.Basic:
                            if (bCallOutside)
                            {
                                bCallDataFetched |= !_dicBasic.ContainsKey(url);
                            }
                            _dicBasic[url] = (BasicDatabase)e.Value.value1;
                            break;
                        case DatabaseType.Semantic:
                            if (bCallOutside)
                            {
                                bCallDataFetched |= !_dicSemantic.ContainsKey(url);
                            }
                            _dicSemantic[url] = (SemanticDatabase)e.Value.value1;
                            break;
                    }
                }
                Exception dataException = e.Value.value2;

                // Only the callback that brings the count to 0 raises DataFetched, so the
                // exception passed on is that callback's own, not the first one seen.
                if (iPending == 0)
                {
                    // no more pending operations
                    if (!_dicSemantic.ContainsKey(url) || !_dicBasic.ContainsKey(url))
                    {
                        _dicFetchFailed[url] = true;
                    }
                    // DataFetched handlers run while the lock on this is held; calls back into
                    // this service from other threads wait until they return.
                    if (bCallDataFetched && DataFetched != null)
                    {
                        DataFetched(this, new EventArgs<Pair<ModelUrl, Exception>>(
                            new Pair<ModelUrl, Exception>(url, dataException)));
                    }
                }
            }
        }

        private void CheckPrequisites(ModelUrl url)
        {
            if (!_dicBasic.ContainsKey(url) && !_dicSemantic.ContainsKey(url))
            {
                // Thrown only when neither database is loaded; a search can still find the wrong
                // type missing and return -1 or use the other one.
                throw new DataException(Resources.strDataNotFetched);
            }
        }

        /// <summary>
        /// Delegate for async search returns.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnAsyncSearchResult(object sender, EventArgs<Pair<int, IList<QueryResult>>> args)
        {
            // The sender must be the Database that ran the query, because its Url selects the
            // basic database for bounding boxes.
            Database db = (Database)sender;
            lock (this)
            {
                if (_dicPendingHandlers != null && _dicPendingHandlers.ContainsKey(args.Value.value1))
                {
                    EventHandler<EventArgs<Pair<int, IList<QueryResult>>>> evCall
                        = _dicPendingHandlers[args.Value.value1];
                    // Removed before the call so each query id reaches its handler at most once.
                    _dicPendingHandlers.Remove(args.Value.value1);

                    // Results are filled in place, so the handler sees ids and bounding boxes from
                    // the basic database.
                    GetBoundingBoxedResults(args.Value.value2, db.Url);
                    evCall(this, new EventArgs<Pair<int, IList<QueryResult>>>(
                        new Pair<int, IList<QueryResult>>(args.Value.value1, args.Value.value2)));
                }
            }
        }

        /// <summary>
        /// Performs a search on the database.
        /// 
        /// <para><remarks>
        /// Metadata passed with the list of arguments must be present in the database and
        /// must also be the same as the one retrieved from the list of objects fetched from the
        /// same database (pretty obvious). Otherwise, the search fails. (it may silently ignore
        /// metadata but produce incorrect queries).
        /// 
        /// The operator can be any normal string operator such as l_c, g_e, f_alnum.
        /// It should be the same as provided with a UserInterface.
        /// <h1>Example:</h1>
        /// <blockquote><pre>
        ///    string strFilter = "(area l_c 20 or area g_e 60)";
        ///    IList&lt;SemanticMetadata&gt; list = GetMetadata();
        ///    SemanticMetadata area = list[0]; 
        ///    List&lt;SemanticMetadata&gt; listSearchParams = new List&lt;SemanticMetadata&gt;();
        ///    theApp.CityModel.SearchForObjects(strFilter, listSearchParams);
        /// </pre></blockquote>
        /// </remarks></para>
        /// 
        /// </summary>
        /// <param name="strFilter"></param>
        /// <param name="url"></param>
        /// <param name="listArgs"></param>
        /// <param name="iLimit">Limits the number of results.</param>
        /// <returns>An id of the asynchronous query. Can be used to cancel it.</returns>
        /// <exception cref="PermissionDeniedException">If service is not permitted by user.</exception>
        public int BeginSearch(string strFilter, ModelUrl url, IList<SemanticMetadata> listArgs,
            EventHandler<EventArgs<Pair<int, IList<QueryResult>>>> evHandler, int iLimit = 0)
        {
            CheckPrequisites(url);
            lock (this)
            {
                bool bBasic = false, bSemantic = false;
                // All arguments must come from one database type; an empty list throws.
                foreach (SemanticMetadata m in listArgs)
                {
                    bBasic |= m.DatabaseType == DatabaseType.Basic;
                    bSemantic |= m.DatabaseType == DatabaseType.Semantic;
                }
                if (!bBasic && !bSemantic)
                {
                    throw new InvalidOperationException("Invalid query.");
                }
                if (bBasic && bSemantic)
                {
                    // you can't combine
                    throw new InvalidOperationException(
                        "Invalid query. Can not comine database search of type <basic> and <semantic>");
                }
                Database db = null;

                if (bBasic)
                {
                    _dicBasic.TryGetValue(url, out BasicDatabase tmpdb);
                    db = tmpdb;
                }
                if (bSemantic)
                {
                    _dicSemantic.TryGetValue(url, out SemanticDatabase tmpdb);
                    db = tmpdb;
                }

                // -1 means the database for the argument type is not loaded and no handler was
                // registered.
                int iId = -1;
                if (db != null)
                {
                    // The handler is added while the lock is still held, so a result coming back
                    // on another thread finds it in the dictionary. A result delivered on this
                    // thread before Add returns is not found and is dropped. Add throws if the id
                    // is already pending.
                    iId = db.BeginQuery(strFilter, listArgs, OnAsyncSearchResult, iLimit);
                    _dicPendingHandlers.Add(iId, evHandler);
                }
                return iId;
            }
        }

        public bool OperandNeedsQuotes(SemanticMetadata m)
        {
            // TEXT columns take quoted operands in a filter string; all other cast types are
            // unquoted.
            if (Database.GetCastType(m) == "TEXT")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Performs a search on the database.
        /// 
        /// <para><remarks>
        /// Metadata passed with the list of arguments must be present in the database and
        /// must also be the same as the one retrieved from the list of objects fetched from the
        /// same database (pretty obvious). Otherwise, the search fails. (it may silently ignore
        /// metadata but produce incorrect queries).
        /// 
        /// The operator can be any normal string operator such as l_c, g_e, f_alnum.
        /// It should be the same as provided with a UserInterface.
        /// <h1>Example:</h1>
        /// <blockquote><pre>
        ///    string strFilter = "(area l_c 20 or area g_e 60)";
        ///    IList&lt;SemanticMetadata&gt; list = GetMetadata();
        ///    SemanticMetadata area = list[0]; 
        ///    List&lt;SemanticMetadata&gt; listSearchParams = new List&lt;SemanticMetadata&gt;();
        ///    theApp.CityModel.SearchForObjects(strFilter, listSearchParams);
        /// </pre></blockquote>
        /// </remarks></para>
        /// 
        /// </summary>
        /// <param name="strFilter"></param>
        /// <param name="url"></param>
        /// <param name="listArgs"></param>
        /// <param name="iLimit">Limits the number of results.</param>
        /// <returns></returns>
        /// <exception cref="PermissionDeniedException">If service is not permitted by user.</exception>
        public IList<QueryResult> Search(string strFilter, ModelUrl url, IList<SemanticMetadata> listArgs,
            int iLimit = 0)
        {
            CheckPrequisites(url);
            Database db;
            bool bBasic = false;
            foreach (SemanticMetadata m in listArgs)
            {
                bBasic |= m.DatabaseType == DatabaseType.Basic;
            }
            // Basic is used when no semantic database exists, or when any argument is basic and
            // the basic database exists; otherwise semantic. CheckPrequisites ensures at least one
            // is present, so db is never null here.
            if (!_dicSemantic.ContainsKey(url) || (bBasic && _dicBasic.ContainsKey(url)))
            {
                _dicBasic.TryGetValue(url, out BasicDatabase tmpdb);
                db = tmpdb;
            }
            else
            {
                _dicSemantic.TryGetValue(url, out SemanticDatabase tmpdb);
                db = tmpdb;
            }
            // Runs synchronously and without the lock, unlike BeginSearch.
            IList<QueryResult> listResults = db.PerformQuery(strFilter, listArgs, iLimit);
            GetBoundingBoxedResults(listResults, url);
            return listResults;
        }

        // A presumably dirty hack to get bounding boxes for semantic results.  
        // This is needed to zoom to either the total area of the results or 
        // to the first result in the list that has a valid bounding box.
        private void GetBoundingBoxedResults(IList<QueryResult> listObjectResults, ModelUrl url)
        {
            if (listObjectResults != null
            && _dicBasic != null)
            {
                // traverse the results and get ids
                foreach (QueryResult qr in listObjectResults)
                {
                    string strId = null;
                    foreach (Pair<SemanticMetadata, object> values in qr.Values)
                    {
                        // If several UNIQUEID values are present the last one wins, and only
                        // string values are used.
                        if (values.value1.Function == SemanticFunction.UNIQUEID)
                        {
                            strId = values.value2 as string;
                        }
                    }
                    if (!string.IsNullOrEmpty(strId))
                    {
                        // Without a basic database for this url the results keep their own Id and
                        // BoundingBox.
                        if (_dicBasic.TryGetValue(url, out BasicDatabase db))
                        {
                            QueryResult r = db.GetDataForId(strId);
                            if (r != null)
                            {
                                // Only a matching basic record overwrites Id and BoundingBox;
                                // results with no match are left unchanged.
                                qr.Id = r.Id;
                                qr.BoundingBox = r.BoundingBox;
                            }
                        }
                    }
                }
            }
        }
    }
}
