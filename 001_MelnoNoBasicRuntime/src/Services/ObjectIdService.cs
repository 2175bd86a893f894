using System;
using System.Collections.Generic;
using System.Globalization;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Collision;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Semantic;
using MelnoNo.BasicRuntime.Semantic.Databases;
using Shared.CCF3;
using Shared.Classes;
using Shared.XML.CompactCityFeature;

namespace MelnoNo.BasicRuntime.Services
{
    /// <summary>
    /// Performs various operations on object ids.
    /// </summary>
    public sealed class ObjectIdService : FeaturedService
    {
        #region Event

        /// <summary>
        /// Data has been fetched for some url.
        /// </summary>
        public event EventHandler<EventArgs<bool>> DataFetched;

        #endregion
        #region Variables

        private SemanticManager _semanticManager;
        private CollisionManager _collisionManager;
        #endregion

        #region Constructor

        internal ObjectIdService(CityModel model)
            : base(ModelPermission.Search, model)
        {
            _semanticManager = model.SemanticManager;
            // Databases can also arrive through FileReady without a FetchData call, so both paths
            // must fill the same cache; Dispose detaches this handler again.
            _semanticManager.FileReady += SemanticManagerOnFileReady;
            _collisionManager = model.BlockManager.CollisionManager;

            // These three maps hold per-url state: loaded database, fetch in progress, fetch
            // failed. They are read and written under lock(this).
            _dbBasic = new Dictionary<ModelUrl, BasicDatabase>();
            _bFetching = new Dictionary<ModelUrl, bool>();
            _bFetchFailed = new Dictionary<ModelUrl, bool>();
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the current city model URL.
        /// </summary>
        public ModelUrl CurrentUrl
        {
            get
            {
                return _semanticManager.CurrentUrl;
            }
        }

        /// <summary>
        /// True if data has been fetched successfully at least once, False otherwise.
        /// </summary>
        public bool IsAnyDataAvailable
        {
            get
            {
                // True as soon as any url has a cached database, even if it is not the current
                // url.
                lock (this)
                    return _dbBasic.Count > 0;
            }
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Disposes the service.
        /// </summary>
        protected internal override void Dispose()
        {
            base.Dispose();

            // Dispose may run when the manager has already been cleared, hence the null check
            // before unsubscribing.
            if (_semanticManager != null)
                _semanticManager.FileReady -= SemanticManagerOnFileReady;
            _semanticManager = null;
            _collisionManager = null;

            _dbBasic.Clear();
            _bFetching.Clear();
            _bFetchFailed.Clear();
        }
		#endregion

        #region Methods
        
        /// <summary>
        /// Checks if the object info database has been loaded for the specified url.
        /// </summary>
        /// <param name="url">The url to check.</param>
        /// <returns></returns>
        public bool DataAvailable(ModelUrl url)
        {
            lock (this)
                return _dbBasic.ContainsKey(url);
        }

        /// <summary>
        /// Attempts to start fetching object info if the database has not been loaded yet and if it is not already being loaded and has not already failed.
        /// </summary>
        /// <param name="url">The url to verify.</param>
        public void FetchData(ModelUrl url)
        {
            lock (this)
            {
                var b1 = false;
                _bFetching.TryGetValue(url, out b1);
                var b2 = false;
                _bFetchFailed.TryGetValue(url, out b2);

                // A url is fetched at most once until it fails or succeeds; after a failure it is
                // never retried, because _bFetchFailed is only cleared by a later success or by
                // Dispose.
                if (DataAvailable(url) || b1 || b2)
                    return;
                // Marked before the request starts, so a second caller arriving during the call
                // returns early.
                _bFetching[url] = true;

                _semanticManager.GetDatabase("basic.ccq", url, DatabaseType.Basic,
                    OnDatabaseFetched);
            }
        }

        private void OnDatabaseFetched(object sender,
            EventArgs<Triple<Database, Exception, ModelUrl>> e)
        {
            var url = e.Value.value3;

            // An exception means failure whatever the database value is; the failed mark blocks
            // further FetchData calls for this url.
            if (e.Value.value2 != null)
            {
                lock (this)
                {
                    _bFetching.Remove(url);
                    _bFetchFailed[url] = true;
                }
                // The event is raised outside the lock so handlers can call back into this service
                // without holding it.
                if (DataFetched != null)
                    DataFetched(this, new EventArgs<bool>(false));
            }
            else if (e.Value.value1 is BasicDatabase && e.Value.value2 == null)
            {
                lock (this)
                {
                    _bFetching.Remove(url);
                    // The first database stored for a url is kept; later deliveries for the same
                    // url do not replace it.
                    if (!_dbBasic.ContainsKey(url) && e.Value.value1 != null)
                        _dbBasic[url] = e.Value.value1 as BasicDatabase;
                    _bFetchFailed.Remove(url);
                }
                if (DataFetched != null)
                    DataFetched(this, new EventArgs<bool>(true));
            }
        }

        private void SemanticManagerOnFileReady(object sender, EventArgs<Database> e)
        {
            // Only basic databases are cached; other database types raised by the manager are
            // ignored.
            if (!(e.Value is BasicDatabase))
                return;
            var bFetched = false;
            lock (this)
            {
                var url = e.Value.Url;
                _bFetching.Remove(url);
                if (!_dbBasic.ContainsKey(url) && e.Value != null)
                {
                    _dbBasic[url] = (e.Value as BasicDatabase);
                    bFetched = true;
                }
                _bFetchFailed.Remove(url);
            }
            // The event fires only when a new database was added, so a duplicate delivery raises
            // nothing.
            if (bFetched && DataFetched != null)
                DataFetched(this, new EventArgs<bool>(true));
        }

        /// <summary>
        /// Fetches the object id that is colliding, if any.
        /// </summary>
        /// <param name="iX">The X coordinate.</param>
        /// <param name="iY">The Y coordinate.</param>
        public IObjectId GetObjectId(int iX, int iY)
        {
            float fDistance;
            string strId;
            return GetObjectId(iX, iY, out fDistance, out strId);
        }

        /// <summary>
        /// Fetches the object id that is colliding, if any.
        /// </summary>
        /// <param name="iX">The X coordinate.</param>
        /// <param name="iY">The Y coordinate.</param>
        /// <param name="fDistance">The distance to the model</param>
        /// <param name="strId">The id of the object.</param>
        /// <returns></returns>
        public IObjectId GetObjectId(int iX, int iY, out float fDistance, out string strId)
        {
            
            strId = null;
            IObjectId oId = null;

            try
            {            
                // Any exception during the hit test or id lookup results in a null id and a
                // distance of float.MaxValue, which is the "nothing hit" result.
                var oTemp = Model.TestCollision(iX, iY, GetObjectIdParam, out fDistance);
                if (oTemp != null)
                {
                    switch (oTemp.Type)
                    {
                            case ObjectIdType.BuildingTriangle:

                            var pair = Model.GetSemanticGroupId(oTemp);
                            // Hits whose group id starts with "tin_part" (case-insensitive) are
                            // skipped, so terrain parts return a null id and a null strId.
                            if (pair.value1.StartsWith("tin_part", true, CultureInfo.InvariantCulture))
                                break;

                            strId = pair.value1;
                            oId = Model.GetBuildingIdentifier(pair);
                            break;

                            case ObjectIdType.Overlay:

                            var overlay = oTemp as Overlay;
                            oId = overlay;
                            strId = overlay.Name;
                            break;
                    }
                }
            }
            catch (Exception)
            {
                fDistance = float.MaxValue;
            }

            return oId;
        }
        
        /// <summary>
        /// Attempts to get the bounding box of an object. Returns null if no bounding box is known.
        /// </summary>
        /// <param name="oId">The id to use.</param>
        /// <returns></returns>
        public BoundingBox3D TryGetBoundingbox(IObjectId oId)
        {
            // A clone is returned so callers cannot change the overlay's own box; building boxes
            // come from the collision manager instead.
            if (oId is Overlay)
                return (BoundingBox3D)((Overlay) oId).BoundingBox.Clone();

            BoundingBox3D b = null;
            // Triangle ids are turned into their building id so that the building-level box lookup
            // applies.
            if (oId is SegmentTriangleId)
                oId = new BuildingId((SegmentTriangleId) oId);

            if (oId is BuildingId)
                _collisionManager.GetBuildingBox(oId as BuildingId, out b);
            
            return b;
        }

        /// <summary>
        /// Fetches the object id that is colliding, if any.
        /// </summary>
        /// <param name="iX">The X coordinate.</param>
        /// <param name="iY">The Y coordinate.</param>
        /// <param name="fDistance">The distance to the model.</param>
        /// <param name="strId">The ID of the object.</param>
        /// <param name="bbObject">The bounding box of the found building, if any and if a building is found.</param>
        /// <returns></returns>
        public IObjectId GetObjectId(int iX, int iY, out string strId, out float fDistance, out BoundingBox3D bbObject)
        {
            strId = null;
            IObjectId oId = null;
            bbObject = null;

            try
            {
                var oTemp = Model.TestCollision(iX, iY, GetObjectIdParam, out fDistance);
                if (oTemp != null)
                {
                    switch (oTemp.Type)
                    {
                        case ObjectIdType.BuildingTriangle:

                            var pair = Model.GetSemanticGroupId(oTemp);
                            if (pair.value1.StartsWith("tin_part", true, CultureInfo.InvariantCulture))
                                break;

                            strId = pair.value1;
                            oId = Model.GetBuildingIdentifier(pair);

                            BasicDatabase database;
                            bool bFound;
                            lock (this)
                                bFound = _dbBasic.TryGetValue(oTemp.Url, out database);
                            // The database box is preferred when it is loaded; until then the
                            // collision manager's box is used.
                            if (bFound)
                            {
                                // The database is queried outside the lock; only the lookup in
                                // the map above takes it.
                                var qResult = database.GetDataForId(strId);
                                bbObject = qResult.BoundingBox;
                            }
                            else
                            {
                                _collisionManager.GetBuildingBox(oId as BuildingId, out bbObject);
                            }

                            // If no database is cached, a background fetch is started so a later
                            // pick can use the database box.
                            if (database == null)
                            {
                                lock (this)
                                {
                                    if (!_bFetchFailed.ContainsKey(oTemp.Url) &&
                                        !_bFetching.ContainsKey(oTemp.Url))
                                    {
                                        FetchData(oTemp.Url);
                                    }
                                }
                            }

                            break;

                        case ObjectIdType.Overlay:

                            var overlay = oTemp as Overlay;
                            oId = overlay;
                            strId = overlay.Name;
                            // The overlay's own box is handed out here without cloning, unlike in
                            // TryGetBoundingbox.
                            bbObject = overlay.BoundingBox;
                            break;
                    }
                }
            }
            catch (Exception)
            {
                fDistance = float.MaxValue;
            }

            return oId;
        }
        #endregion

        #region Static data

        /// <summary>
        /// One shared, read-only parameter set is used for every pick made by this service.
        /// </summary>
        private static readonly CollisionParam GetObjectIdParam =
            new CollisionParam(true, false, false, true, true, true, null);

        #endregion

        #region Not locked data

        private readonly Dictionary<ModelUrl, BasicDatabase> _dbBasic;
        private readonly Dictionary<ModelUrl, bool> _bFetching;
        private readonly Dictionary<ModelUrl, bool> _bFetchFailed;

        #endregion
    }
}
