/*
 * Keeps a semantic database and a basic database for each model URL, both obtained from the city
 * model's semantic manager, and answers point-of-interest searches against them. FetchData asks
 * for the semantic database; OnDatabaseSemanticFetched stores it, collects its PoiName metadata,
 * raises DataFetched and then asks for the basic database, while SemanticManagerOnFileReady stores
 * databases that the manager announces on its own. GetAllPoIs queries synchronously and
 * BeginSearch asynchronously, allowing one pending query per handler, and both pass their rows
 * through PrepareResults, which fills missing locations from the basic database. Searches throw
 * until a semantic database with PoiName metadata is stored for the URL. Per-URL flag maps stop
 * duplicate fetches, and lock(this) guards most of the shared state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Shared;
using Shared.Classes;
using Shared.Semantic;
using Shared.CCF3;
using Shared.XML.CompactCityFeature;
using SlimMath;

namespace MelnoNo.BasicRuntime.Services
{
    /// <summary>
    /// Built on FeaturedService with ModelPermission.Poi; all caches below are keyed by ModelUrl,
    /// so several models can be served at once.
    /// </summary>
    public sealed class PoiService : FeaturedService
    {
        #region Fields

        private MelnoNo.BasicRuntime.Semantic.SemanticManager _semanticManager;
        /// <summary>
        /// A stored semantic database is what DatabaseFetched reports; the first one stored for a
        /// URL is kept by SemanticManagerOnFileReady.
        /// </summary>
        private readonly Dictionary <Shared.CCF3.ModelUrl, Semantic.Databases.SemanticDatabase> _dicSemantic;
        private readonly Dictionary <Shared.CCF3.ModelUrl, Semantic.Databases.BasicDatabase> _dicBasic;
        /// <summary>
        /// Set to true when the basic database fails to load; FetchFailed reads only this map, so
        /// such a failure also blocks later FetchData and FetchBasicDBData calls for that URL.
        /// </summary>
        private readonly Dictionary <Shared.CCF3.ModelUrl, bool> _bBasicFetchFailed;
        private readonly Dictionary <Shared.CCF3.ModelUrl, bool> _bSemanticFetchFailed;
        private readonly Dictionary <Shared.CCF3.ModelUrl, bool> _bDataFetchedCalled;
        /// <summary>
        /// An entry exists only when the semantic database had at least one PoiName metadata
        /// column; DataAvailable and CheckPrequisites both require it.
        /// </summary>
        private readonly Dictionary <Shared.CCF3.ModelUrl, List <MelnoNo.BasicRuntime.Semantic.SemanticMetadata>> _dicSmdPoiNames;
        /// <summary>
        /// This map and the next one form a two-way link between each handler and its pending async
        /// query id, so a handler has at most one query at a time; both are updated together and
        /// nulled by Dispose.
        /// </summary>
        private IDictionary <EventHandler <Shared.Classes.EventArgs <IList <PoiSearchResult>>>, int> _dicQueriesByHandlers;
        private IDictionary <int, EventHandler <Shared.Classes.EventArgs <IList <PoiSearchResult>>>> _dicHandlersByQueries;
        /// <summary>
        /// True while a GetDatabase request for the URL is in flight; the fetch methods check it so
        /// that the same database is not requested twice.
        /// </summary>
        private readonly Dictionary <Shared.CCF3.ModelUrl, bool> _bFetchingSemanticDB;
        private readonly Dictionary <Shared.CCF3.ModelUrl, bool> _bFetchingBasicDB;

        /// <summary>
        /// Filled by the internal AddPoiOverlay; exposed through LoadedOverlays.
        /// </summary>
        private readonly List <MelnoNo.BasicRuntime.Overlays.Overlay> _listLoadedOverlays;
        
        #endregion

        #region PoiSearchResult

        /// <summary>
        /// Reads a query row's values by their SemanticFunction into typed properties, and keeps
        /// the row's location as ReferencePoint.
        /// </summary>
        public class PoiSearchResult : MelnoNo.BasicRuntime.Semantic.Databases.QueryResult
        {
            public Shared.Classes.Location ReferencePoint
            {
                get;
                private set;
            }

            /// <summary>
            /// Settable from outside so PrepareResults can attach the bounding box found in the
            /// basic database.
            /// </summary>
            public MelnoNo.BasicRuntime.Geometry.BoundingBox3D IdBox
            {
                get;

                set;
            }

            public string Name
            {
                get;
                private set;
            }

            public string Description
            {
                get;
                private set;
            }

            public string Category
            {
                get;
                private set;
            }

            public Shared.Classes.Location Target
            {
                get;
                private set;
            }

            internal PoiSearchResult(MelnoNo.BasicRuntime.Semantic.Databases.QueryResult result)
                : base(result)
            {
                // Null or empty values are skipped, leaving the matching property null; if two
                // values share a function, the later one wins.
                foreach (Pair <MelnoNo.BasicRuntime.Semantic.SemanticMetadata, object> pair in result.Values)
                {
                    string value = pair.value2 != null
                        ? pair.value2.ToString()
                        : null;
                    if (string.IsNullOrEmpty(value))
                    {
                        continue;
                    }
                    switch (pair.value1.Function)
                    {
                        case SemanticFunction.Id:
                            Id = value;
                            break;
                        case SemanticFunction.PoiName:
                            Name = value;
                            break;
                        case SemanticFunction.PoiDescription:
                            Description = value;
                            break;
                        case SemanticFunction.PoiCategory:
                            Category = value;
                            break;
                        case SemanticFunction.PoiTarget:
                            // The target is parsed from the value's string form through the
                            // GeoVector3 string constructor.
                            Target = new Shared.Classes.Location(new GeoVector3(value));
                            break;
                    }
                }
                // Taken from the row at construction time, so a Location that PrepareResults sets
                // later does not change ReferencePoint.
                ReferencePoint = result.Location;
            }
        };

        #endregion

        #region Events

        /// <summary>
        /// This event informs about the result of a data fetch initiated by <see cref="FetchData"/>
        /// </summary>
        public event EventHandler <Shared.Classes.EventArgs <Shared.Classes.Triple <bool, Shared.CCF3.ModelUrl, Exception>>> 
            DataFetched;

        /// <summary>
        /// Raised by the internal AddPoiOverlay after the overlay has been added to the list.
        /// </summary>
        public event EventHandler <Shared.Classes.EventArgs<MelnoNo.BasicRuntime.Overlays.Overlay>> PoiOverlayLoaded = null;
        #endregion

        #region Service Implementation

        public IList <MelnoNo.BasicRuntime.Overlays.Overlay> LoadedOverlays
        {
            get
            {
                // AsReadOnly wraps the live list, so overlays added later show up through a
                // wrapper returned earlier, but callers cannot add to it.
                return _listLoadedOverlays.AsReadOnly();
            }
        }

        public bool DataAvailable(Shared.CCF3.ModelUrl url)
        {
            // The same condition CheckPrequisites enforces, so a true result means GetAllPoIs and
            // BeginSearch will not throw DataException for this URL.
            return _dicSemantic.ContainsKey(url) && _dicSmdPoiNames.ContainsKey(url);
        }

        public bool DatabaseFetched(Shared.CCF3.ModelUrl url)
        {
            return _dicSemantic.ContainsKey(url);
        }

        /// <summary>
        /// Reports only a failed basic database load; a URL never fetched gives false because
        /// TryGetValue leaves the default.
        /// </summary>
        public bool FetchFailed(Shared.CCF3.ModelUrl url)
        {
            bool f = false;

            _bBasicFetchFailed.TryGetValue(url, out f);

            return f;
        }

        public Shared.CCF3.ModelUrl CurrentUrl
        {
            get
            {
                return _semanticManager.CurrentUrl;
            }
        }

        internal PoiService(MelnoNo.BasicRuntime.CCF.CityModel model)
            : base(ModelPermission.Poi, model)
        {
            _semanticManager = model.SemanticManager;
            _dicSemantic = new Dictionary <Shared.CCF3.ModelUrl, Semantic.Databases.SemanticDatabase>();
            _dicBasic = new Dictionary <Shared.CCF3.ModelUrl, Semantic.Databases.BasicDatabase>();
            _bBasicFetchFailed = new Dictionary <Shared.CCF3.ModelUrl, bool>();
            _bSemanticFetchFailed = new Dictionary <Shared.CCF3.ModelUrl, bool>();
            _bDataFetchedCalled = new Dictionary <Shared.CCF3.ModelUrl, bool>();
            _bFetchingSemanticDB = new Dictionary <Shared.CCF3.ModelUrl, bool>();
            _bFetchingBasicDB = new Dictionary <Shared.CCF3.ModelUrl, bool>();
            _dicSmdPoiNames = new Dictionary <Shared.CCF3.ModelUrl, List <Semantic.SemanticMetadata>>();
            // Databases can also arrive through this event rather than through the callbacks of
            // FetchData and FetchBasicDBData.
            _semanticManager.FileReady +=
                SemanticManagerOnFileReady;

            _dicHandlersByQueries = new Dictionary <int, EventHandler <Shared.Classes.EventArgs <IList <PoiSearchResult>>>>();
            _dicQueriesByHandlers = new Dictionary <EventHandler <Shared.Classes.EventArgs <IList <PoiSearchResult>>>, int>();
            _listLoadedOverlays = new List <MelnoNo.BasicRuntime.Overlays.Overlay>();
        }

        /// <summary>
        /// Stores a database the manager announces, unless one of that type is already held for its
        /// URL, then may raise DataFetched. Here success is reported as true even when no PoiName
        /// metadata was found, unlike OnDatabaseSemanticFetched.
        /// </summary>
        void SemanticManagerOnFileReady(object sender, Shared.Classes.EventArgs <MelnoNo.BasicRuntime.Semantic.Databases.Database> eventArgs)
        {
            Shared.CCF3.ModelUrl modelUrl = eventArgs.Value.Url;
            lock (this)
            {
                if (!_dicBasic.ContainsKey(modelUrl) &&
                    (eventArgs.Value is Semantic.Databases.BasicDatabase))
                {
                    _dicBasic.Add(modelUrl, (Semantic.Databases.BasicDatabase) eventArgs.Value);
                    _bFetchingBasicDB[modelUrl] = false;
                }

                if (!_dicSemantic.ContainsKey(modelUrl) &&
                    (eventArgs.Value is Semantic.Databases.SemanticDatabase))
                {
                    _dicSemantic.Add(modelUrl, (Semantic.Databases.SemanticDatabase) eventArgs.Value);
                    // Collects the PoiName columns without duplicates; if there are none, no entry
                    // is made, and DataAvailable stays false.
                    foreach (Semantic.SemanticMetadata metadata in _dicSemantic[modelUrl].Metadata)
                    {
                        if (metadata.Function == SemanticFunction.PoiName)
                        {
                            if (!_dicSmdPoiNames.ContainsKey(modelUrl))
                            {
                                _dicSmdPoiNames.Add(modelUrl, new List <Semantic.SemanticMetadata>());
                            }
                            if (!_dicSmdPoiNames[modelUrl].Contains(metadata))
                            {
                                _dicSmdPoiNames[modelUrl].Add(metadata);
                            }
                        }
                    }
                    _bFetchingSemanticDB[modelUrl] = false;
                }


                
            }
            // These flags are read after the lock has been released.
            bool dataFetchedCalled;
            _bDataFetchedCalled.TryGetValue(modelUrl, out dataFetchedCalled);

            bool bBasicFetching;
            _bFetchingBasicDB.TryGetValue(modelUrl, out bBasicFetching);


            // DataFetched is held back while a basic database request is still in flight; a basic
            // database that has just been stored set its flag to false above, so the event is then
            // raised.
            if ((DataFetched != null) && !dataFetchedCalled && !bBasicFetching)
            {    
                DataFetched(this, new Shared.Classes.EventArgs <Triple <bool, Shared.CCF3.ModelUrl, Exception>>(
                                      new Triple <bool, Shared.CCF3.ModelUrl, Exception>(true, modelUrl, null)));
            }
        }
        #endregion

        protected internal override void Dispose()
        {
            base.Dispose();
            // The handler maps are nulled, so BeginSearch after Dispose would throw on them, and a
            // late query result is dropped.
            lock (this)
            {                

                if (_dicQueriesByHandlers != null)
                {
                    _dicQueriesByHandlers.Clear();
                    _dicQueriesByHandlers = null;
                }

                if (_dicHandlersByQueries != null)
                {
                    _dicHandlersByQueries.Clear();
                    _dicHandlersByQueries = null;
                }

                // Only the database and metadata caches are cleared; the fetch-state flags and the
                // overlay list are kept.
                _dicSmdPoiNames.Clear();
                _dicSemantic.Clear();
                _dicBasic.Clear();
                if (_semanticManager != null)
                {
                    _semanticManager.FileReady -=
                        SemanticManagerOnFileReady;
                }
                _semanticManager = null;
            }
        }

        #region Methods

        /// <summary>
        /// Turns collision off on the overlay's prototype before storing it, then notifies
        /// PoiOverlayLoaded subscribers; no lock is taken here.
        /// </summary>
        internal void AddPoiOverlay(Overlays.Overlay ov)
        {
            

            ov.Prototype.Collisionable = false;
            _listLoadedOverlays.Add(ov);
            

            if (PoiOverlayLoaded != null)
            {
                PoiOverlayLoaded(this, new Shared.Classes.EventArgs<Overlays.Overlay>(ov));
            }
        }

        public void AddPoiOverlay(string poiName, string poiCategory)
        {
        }


        /// <summary>
        /// Throws DataException until a semantic database with PoiName metadata is stored for the
        /// URL.
        /// </summary>
        void CheckPrequisites(Shared.CCF3.ModelUrl url)
        {
            if (!_dicSemantic.ContainsKey(url) || !_dicSmdPoiNames.ContainsKey(url))
            {
                throw new DataException(Properties.Resources.strDataNotFetched);
            }
        }

        /// <summary>
        /// Runs one wildcard query per PoiName column and merges the rows; results stays null until
        /// some query returns a non-null list.
        /// </summary>
        public IList <PoiSearchResult> GetAllPoIs(Shared.CCF3.ModelUrl url)
        {
            try
            {
                CheckPrequisites(url);
                // The pattern matches every name in the column passed as $0; each query below
                // passes a single column.
                string strQuery = "$0 like \"*\"";
                List <MelnoNo.BasicRuntime.Semantic.Databases.QueryResult> results = null;
                if (_dicSmdPoiNames.ContainsKey(url))
                {
                    foreach (MelnoNo.BasicRuntime.Semantic.SemanticMetadata metadata in _dicSmdPoiNames[url])

                    {
                        IList <MelnoNo.BasicRuntime.Semantic.Databases.QueryResult> tempRes =
                    _dicSemantic[url].PerformQuery(strQuery, new List <MelnoNo.BasicRuntime.Semantic.SemanticMetadata>(){
                    metadata}, 0);
                        if(tempRes != null)
                        {
                            if (results == null)
                            {
                                results = new List <MelnoNo.BasicRuntime.Semantic.Databases.QueryResult>();
                            }
                            results.AddRange(tempRes);
                        }
                    }
                }
                return PrepareResults(url, results);
            }
            catch (Exception e)
            {
                // Logs the exception and rethrows it with the original stack trace.
                log4net.LogManager.GetLogger(this.GetType()).Warn("(rethrow)", e);
                throw;
            }
        }

        /// <summary>
        /// Starts an asynchronous prefix search on the PoiName columns and returns the query id;
        /// the handler receives the prepared results through OnAsyncQueryResult.
        /// </summary>
        public int BeginSearch(Shared.CCF3.ModelUrl url, string strName, EventHandler <Shared.Classes.EventArgs <IList <PoiSearchResult>>> evHandler)
        {
            CheckPrequisites(url);
            lock (this)
            {
                // Quotes are stripped so the name cannot end the pattern early: "Ca\"fe" gives $0
                // like "Cafe*", and null gives $0 like "*", which matches all names.
                string strQuery = "$0 like \"" + (strName ?? string.Empty).Replace("\"", string.Empty) + "*\"";

                // A handler with a pending query loses it here, so the earlier result is dropped
                // when it arrives because its id is no longer mapped.
                if (_dicQueriesByHandlers.ContainsKey(evHandler))
                {
                    int iPreviousQuery = _dicQueriesByHandlers[evHandler];
                    _dicQueriesByHandlers.Remove(evHandler);
                    _dicHandlersByQueries.Remove(iPreviousQuery);
                }

                // Unlike GetAllPoIs, every PoiName column is passed in one query.
                int iQuery = _dicSemantic[url].BeginQuery(strQuery, _dicSmdPoiNames[url],
                    OnAsyncQueryResult, 
                    0);
                _dicQueriesByHandlers.Add(evHandler, iQuery);
                _dicHandlersByQueries.Add(iQuery, evHandler);
                return iQuery;
            }
        }

        /// <summary>
        /// Delivers an async result to the handler linked to its query id; the URL comes from the
        /// database that sent it. Ids that were superseded, already delivered or sent after Dispose
        /// are ignored.
        /// </summary>
        private void OnAsyncQueryResult(object sender, Shared.Classes.EventArgs <Pair <int, IList <Semantic.Databases.QueryResult>>> args)
        {

            Shared.CCF3.ModelUrl modelUrl = ((Semantic.Databases.Database) sender).Url;
            lock (this)
            {
                int iQuery = args.Value.value1;
                IList <Semantic.Databases.QueryResult> results = args.Value.value2;

                if ((_dicHandlersByQueries != null) && _dicHandlersByQueries.ContainsKey(iQuery))
                {
                    EventHandler <Shared.Classes.EventArgs <IList <PoiSearchResult>>> ev =
                        _dicHandlersByQueries[iQuery];
                    // Both links are removed before the handler runs, so the handler can call
                    // BeginSearch again without meeting its old entry.
                    _dicHandlersByQueries.Remove(iQuery);
                    _dicQueriesByHandlers.Remove(ev);
                    ev(this, new Shared.Classes.EventArgs <IList <PoiSearchResult>>(PrepareResults(modelUrl, results)));
                }
            }
        }

        /// <summary>
        /// Wraps each row as a PoiSearchResult and, for rows with an Id but no Location, takes the
        /// bounding box and location from the basic database.
        /// </summary>
        IList <PoiSearchResult> PrepareResults(Shared.CCF3.ModelUrl url, IList <Semantic.Databases.QueryResult> listResults)
        {
            IList <PoiSearchResult> results = new List <PoiSearchResult>();
            foreach (Semantic.Databases.QueryResult result in listResults)
            {
                var poiResult = new PoiSearchResult(result);
                if (!string.IsNullOrEmpty(poiResult.Id) &&
                    (poiResult.Location == null))
                {
                    bool bBasicFetchFailed;
                    _bBasicFetchFailed.TryGetValue(url, out bBasicFetchFailed);
                    // The basic database is requested on first need; because the request is
                    // asynchronous, it is usually still missing afterwards, and the row is left
                    // out of the results.
                    if (!_dicBasic.ContainsKey(url) && !bBasicFetchFailed)
                    {
                        FetchBasicDBData(url);
                        if (!_dicBasic.ContainsKey(url))
                        {
                            continue;
                        }
                    }

                    Semantic.Databases.BasicDatabase db;
                    // When the basic fetch has failed, such rows are also left out; rows without
                    // an Id, or that already have a location, are kept unchanged.
                    if (!_dicBasic.TryGetValue(url, out db))
                    {
                        continue;
                    }

                    // If the basic database has no entry for the Id, the row is kept without a box
                    // or location.
                    Semantic.Databases.QueryResult basicResult = db.GetDataForId(poiResult.Id);
                    if (basicResult != null)
                    {
                        poiResult.IdBox = basicResult.BoundingBox;

                        if (poiResult.Location == null)
                        {
                            // The location is the box centre raised on Y by half the height plus
                            // 8: a centre at (10, 20, 30) with height 12 gives (10, 34, 30).
                            poiResult.Location = new Shared.Classes.Location(basicResult.BoundingBox.Center.Model +
                                                                             new Vector3(0,
                                                                                 basicResult.BoundingBox.Height / 2.0f +
                                                                                 8.0f, 0));
                        }
                    }
                }
                results.Add(poiResult);
            }

            return results;
        }

        #endregion

        #region Data Loading

        /// <summary>
        /// This method fetches the semantic database of a model and fires an event once that is complete
        /// </summary>
        /// <param name="url">The URL of the model, that is to be fetched</param>
        public void FetchData(Shared.CCF3.ModelUrl url)
        {
            // Nothing is requested if the basic database has failed, a semantic fetch is in flight
            // or a semantic database is already stored; the result comes back in
            // OnDatabaseSemanticFetched.
            lock (this)
            {
                bool bFetching;
                _bFetchingSemanticDB.TryGetValue(url, out bFetching);
                if (!FetchFailed(url) && !bFetching && !_dicSemantic.ContainsKey(url))
                {
                    _bFetchingSemanticDB[url] = true;
                    _semanticManager.GetDatabase("semantic.ccq", url,
                        Semantic.Databases.DatabaseType.Semantic,
                        OnDatabaseSemanticFetched);
                }
            }
        }

        void FetchBasicDBData(Shared.CCF3.ModelUrl url)
        {
            // Called from PrepareResults and OnDatabaseSemanticFetched while they hold this lock;
            // C# locks are re-entrant, so this does not deadlock. The same three guards apply as
            // in FetchData.
            lock (this)
            {
                bool bFetching;
                _bFetchingBasicDB.TryGetValue(url, out bFetching);
                if (!FetchFailed(url) && !bFetching && !_dicBasic.ContainsKey(url))
                {
                    _bFetchingBasicDB[url] = true;
                    _semanticManager.GetDatabase("basic.ccq", url,
                        Semantic.Databases.DatabaseType.Basic, OnDatabaseBasicFetched);
                }
            }
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Receives (database, exception, url). An exception or a missing database marks the
        /// semantic fetch as failed; a database that is present is stored and its PoiName columns
        /// collected.
        /// </summary>
        void OnDatabaseSemanticFetched(object sender, Shared.Classes.EventArgs
            <Triple <Semantic.Databases.Database, Exception, Shared.CCF3.ModelUrl>> e)
        {
            Shared.CCF3.ModelUrl modelUrl = e.Value.value3;
            lock (this)
            {
                // The in-flight flag is cleared first, so a failed fetch can be requested again by
                // FetchData.
                _bFetchingSemanticDB.Remove(modelUrl);
                if ((e.Value.value2 != null) || (e.Value.value1 == null))
                {
                    _dicSemantic.Remove(modelUrl);
                    _bSemanticFetchFailed[modelUrl] = true;
                }

                bool bFetchBasic = false;

                if (e.Value.value1 != null)
                {
                    _bSemanticFetchFailed.Remove(modelUrl);
                    _dicSemantic.Add(modelUrl, (Semantic.Databases.SemanticDatabase) e.Value.value1);
                    foreach (Semantic.SemanticMetadata metadata in _dicSemantic[modelUrl].Metadata)
                    {
                        if (metadata.Function == SemanticFunction.PoiName)
                        {
                            if (!_dicSmdPoiNames.ContainsKey(modelUrl))
                            {
                                _dicSmdPoiNames.Add(modelUrl, new List <Semantic.SemanticMetadata>());
                            }
                            if (!_dicSmdPoiNames[modelUrl].Contains(metadata))
                            {
                                _dicSmdPoiNames[modelUrl].Add(metadata);
                            }

                            bFetchBasic = true;
                        }
                    }
                }
                // Success is reported only with no exception, a stored database and at least one
                // PoiName column; the handlers run inside this lock.
                if (DataFetched != null)
                {
                    DataFetched(this, new Shared.Classes.EventArgs <Triple <bool, Shared.CCF3.ModelUrl, Exception>>(
                                          new Triple <bool, Shared.CCF3.ModelUrl, Exception>(
                                              e.Value.value2 == null && _dicSemantic.ContainsKey(modelUrl) &&
                                              _dicSmdPoiNames.ContainsKey(modelUrl), modelUrl, e.Value.value2)));
                }

                // The basic database is requested only once a PoiName column has been seen, after
                // DataFetched subscribers have run.
                if (bFetchBasic)
                {
                    FetchBasicDBData(modelUrl);
                }
            }
        }

        /// <summary>
        /// Stores the basic database, replacing any earlier one, or records a failure that
        /// FetchFailed then reports; the in-flight flag is cleared in both cases.
        /// </summary>
        void OnDatabaseBasicFetched(object sender, Shared.Classes.EventArgs
            <Triple <Semantic.Databases.Database, Exception, Shared.CCF3.ModelUrl>> e)
        {
            Shared.CCF3.ModelUrl modelUrl = e.Value.value3;
            lock (this)
            {
                var bdb = (Semantic.Databases.BasicDatabase) e.Value.value1;
                if ((bdb != null) && (e.Value.value2 == null))
                {
                    _dicBasic[modelUrl] = bdb;
                    _bBasicFetchFailed.Remove(modelUrl);
                }
                else
                {
                    _bBasicFetchFailed[modelUrl] = true;
                }
                _bFetchingBasicDB.Remove(modelUrl);
            }
        }

        #endregion
    }
}
