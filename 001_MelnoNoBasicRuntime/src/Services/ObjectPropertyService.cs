/*
 * Answers pick queries on a rendered city model: a screen position is hit-tested through the
 * model's collision test, the hit becomes a string id and model url, and that pair is looked up in
 * two per-url databases to build a property list and a bounding box. The basic and semantic
 * databases for a url are requested lazily on the first lookup through the semantic manager. They
 * arrive through completion callbacks or the manager's FileReady event, and both paths fill the
 * same dictionaries under a lock on the instance and raise DataFetched once a url settles. A
 * pending-request count and failure flags per url keep a url from being requested again while its
 * fetch runs or after it failed. Permissions read at construction decide whether the semantic
 * database is requested and whether ID and address entries appear in results.
 */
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
using log4net;
using Shared.CCF3;
using Shared.Classes;
using Shared.Semantic;
using Shared.XML.CompactCityFeature;

namespace MelnoNo.BasicRuntime.Services
{
    /// <summary>
    /// Built with ModelPermission.None for the base service; the ID, ADDRESS and OBJECT permissions
    /// are checked separately in the constructor.
    /// </summary>
    public sealed class ObjectPropertyService : FeaturedService
    {
        /// <summary>
        /// Both parameter sets hit buildings and static, dynamic and vector overlays but not all
        /// overlay kinds at once. They differ only in the second argument, terrain, which the
        /// property lookup leaves off and GetObject turns on.
        /// </summary>
        private static readonly CollisionParam GetObjectPropertiesParam = new CollisionParam(true, false, false, true, true, true, null);
        private static readonly CollisionParam GetObjectParam = new CollisionParam(true, true, false, true, true, true, null);

        private SemanticManager _semanticManager;
        private CollisionManager _collisionManager;

        /// <summary>
        /// Databases per url, filled both by the fetch callbacks and by FileReady.
        /// </summary>
        private readonly Dictionary<ModelUrl, BasicDatabase> _dicBasic;
        private readonly Dictionary<ModelUrl, SemanticDatabase> _dicSemantic;
        /// <summary>
        /// Failure flags per url, ORed together from DatabaseType values as requests fail or are
        /// skipped.
        /// </summary>
        private readonly Dictionary<ModelUrl, DatabaseType> _dicFetchFailed;
        /// <summary>
        /// The url's semantic column with the ID function, passed as $0 in the property query.
        /// </summary>
        private readonly Dictionary<ModelUrl, SemanticMetadata> _smdObjectId;
        /// <summary>
        /// Outstanding requests per url; 0 or no entry means nothing is pending.
        /// </summary>
        private readonly Dictionary<ModelUrl, int> _iPendingFetches;

        /// <summary>
        /// Read once in the constructor and never updated afterwards.
        /// </summary>
        private readonly bool _bIdAllowed;
        private readonly bool _bAddressAllowed;
        private readonly bool _bObjectAllowed;

        /// <summary>
        /// Raised inside the instance lock with the url and the database types now held for it,
        /// whether or not either part failed.
        /// </summary>
        public event EventHandler<EventArgs<Pair<ModelUrl, DatabaseType>>> DataFetched;

        public ModelUrl CurrentUrl { get { return _semanticManager.CurrentUrl; } }

        public bool IsDataAvailable(ModelUrl url)
        {
            // True only when both databases are held, so a url whose semantic part failed or was
            // never requested stays unavailable even with its basic data.
            return _dicBasic.ContainsKey(url) && _dicSemantic.ContainsKey(url);
        }

        public bool HasFetchFailed(ModelUrl url)
        {
            // A url with no record leaves failType at default(DatabaseType); any stored flag
            // counts as failed, including Semantic set when that database is not requested.
            DatabaseType failType;
            _dicFetchFailed.TryGetValue(url, out failType);
            return failType != DatabaseType.None;
        }

        internal ObjectPropertyService(CityModel model) : base(ModelPermission.None, model)
        {
            _semanticManager = model.SemanticManager;
            // Subscribed before any fetch so that databases the semantic manager delivers outside
            // FetchData are still stored.
            _semanticManager.FileReady += SemanticManagerOnFileReady;
            _collisionManager = model.BlockManager.CollisionManager;

            _dicBasic = new Dictionary<ModelUrl, BasicDatabase>();
            _dicSemantic = new Dictionary<ModelUrl, SemanticDatabase>();
            _smdObjectId = new Dictionary<ModelUrl, SemanticMetadata>();
            _dicFetchFailed = new Dictionary<ModelUrl, DatabaseType>();
            _iPendingFetches = new Dictionary<ModelUrl, int>();

            _bIdAllowed = model.ServiceManager.Permissions.Contains(ModelPermission.ID);
            _bAddressAllowed = model.ServiceManager.Permissions.Contains(ModelPermission.ADDRESS);
            _bObjectAllowed = model.ServiceManager.Permissions.Contains(ModelPermission.OBJECT);

        }

        /// <summary>
        /// Drops the database caches, the manager references and the last-lookup cache; the failure
        /// and pending records are left as they are.
        /// </summary>
        protected internal override void Dispose()
        {
            base.Dispose();
            _smdObjectId.Clear();
            _dicBasic.Clear();
            _dicSemantic.Clear();
            _semanticManager = null;
            _collisionManager = null;
            _pairLastId = null;
            _boxLastBoundingBox = null;
            _listLastProperties = null;
        }

        /// <summary>
        /// Starts a fetch only when the url has neither both databases, nor a recorded failure, nor
        /// outstanding requests. It does not wait, so the calling lookup sees only what is already
        /// stored, unless the manager calls back synchronously.
        /// </summary>
        private void CheckPrequisites(ModelUrl url)
        {
            if (IsDataAvailable(url)) return;
            if (HasFetchFailed(url)) return;

            int iPending;
            _iPendingFetches.TryGetValue(url, out iPending);
            if (iPending != 0) return;

            FetchData(url);
        }

        /// <summary>
        /// Returns the overlay's name or, for buildings and segment triangles, value1 of the
        /// model's semantic group id; other id types and unresolved buildings give null.
        /// </summary>
        public string GetObjectIdString(IObjectId oId)
        {
            if (oId == null) return null;
            if (oId.Type == ObjectIdType.Overlay)
                return ((Overlay)oId).Name;
            var buildingIdentifier = oId as BuildingId; // We probably need a better structure here... 
            if (buildingIdentifier == null && oId is SegmentTriangleId)
                buildingIdentifier = new BuildingId((SegmentTriangleId)oId);
            if (buildingIdentifier != null)
            {
                var gId = Model.GetSemanticGroupId(buildingIdentifier);
                if (gId != null)
                    return gId.value1;
            }
            return null;
        }

        /// <summary>
        /// Like the coordinate-based GetObjectProperties but with terrain collision on, no database
        /// fetch and no property list; the hit is returned as is, without substituting the building
        /// identifier.
        /// </summary>
        public IObjectId GetObject(int iX, int iY, out BoundingBox3D bbObject)
        {
            bbObject = null;
            float height;
            IObjectId oId = null;

            // try to find the objecttype and high-detail-id
            var param = GetObjectParam;
            // Building and terrain hits are switched off when the model does not render houses or
            // terrain, so hidden geometry cannot be picked. A new parameter object is built
            // because the static defaults are shared.
            if (!Model.RenderHouses || !Model.RenderTerrain)
            {
                param = new CollisionParam(param.ColideWithBuildings && Model.RenderHouses,
                                           param.ColideWithTerrain && Model.RenderTerrain,
                                           param.ColideWithAllOverlayKinds, param.ColideWithStaticOverlays,
                                           param.ColideWithDynamicOverlays, param.ColideWithVectorOverlays,
                                           param.ColideWithPointCloudDistance);
            }
            oId = Model.TestCollision(iX, iY, param, out height);
            if (oId != null)
            {
                if (oId.Type == ObjectIdType.Building)
                {
                    // get the bounding box
                    var gId = Model.GetSemanticGroupId(oId);
                    if (gId != null)
                        bbObject = GetBoundingBox(gId.value1, gId.value3);  
                }
                else if (oId.Type == ObjectIdType.Overlay)
                {
                    var overlay = (Overlay)oId;
                    // Static overlays are looked up by name and url like buildings.
                    if (overlay.Kind == Overlay.OverlayKind.Static)
                        bbObject = GetBoundingBox(overlay.Name, overlay.Url);

                    // if bounding box is still not available (e.g. for dynamic overlays), take the last bounding box from the overlay
                    if (bbObject == null)
                        bbObject = overlay.BoundingBox;
                }
            }
            return oId;
        }

        /// <summary>
        /// returns the list of all properties of an object or overlay at the position (iX, iY)
        /// </summary>
        /// <param name="iX">mouse position in x</param>
        /// <param name="iY">mouse position in y</param>
        /// <param name="bbObject">bounding box of the object the mouse is pointing to if available, else null
        /// overlays return their own bounding box.</param>
        /// <param name="oId">mouse pick-information -> store this variable to identify mouse object</param>
        public IList<Pair<SemanticMetadata, object>> GetObjectProperties(int iX, int iY, out BoundingBox3D bbObject, out IObjectId oId)
        {
            IList<Pair<SemanticMetadata, object>> listProperties = null;
            bbObject = null;
            oId = null;
            // Any exception in picking or lookup is logged as a warning and yields null
            // properties; oId and bbObject keep whatever was set before the failure.
            try
            {
                // try to find the objecttype and high-detail-id
                var param = GetObjectPropertiesParam;
                if (!Model.RenderHouses || !Model.RenderTerrain)
                {
                    param = new CollisionParam(param.ColideWithBuildings && Model.RenderHouses,
                                               param.ColideWithTerrain && Model.RenderTerrain,
                                               param.ColideWithAllOverlayKinds, param.ColideWithStaticOverlays,
                                               param.ColideWithDynamicOverlays, param.ColideWithVectorOverlays,
                                               param.ColideWithPointCloudDistance);
                }
                float height;
                oId = Model.TestCollision(iX, iY, param, out height);
                if (oId != null)
                {
                    if (oId.Type == ObjectIdType.Building || oId.Type == ObjectIdType.BuildingTriangle)
                    {
                        // Requests the hit's databases if needed; properties may be missing on
                        // this call and complete on a later one after DataFetched has fired.
                        CheckPrequisites(oId.Url);
                        var gId = Model.GetSemanticGroupId(oId);
                        // Outside CCF3 models, group ids starting with tin_part in any letter case
                        // mark terrain triangles, which return no properties and a null oId. A
                        // building hit without a semantic group id throws here and ends in the
                        // catch below.
                        if (!Model.IsCcf3 && gId.value1.StartsWith("tin_part", true, CultureInfo.InvariantCulture))
                        {
                            // we are part of the terrain triangles
                            if (!Model.IsCcf3)
                                oId = null;
                        }
                        else
                        {
                            listProperties = GetObjectProperties(oId, out bbObject);
                            // The building identifier replaces the raw hit only after the
                            // properties were read with the original id.
                            var buildingIdentifier = _collisionManager.GetBuildingIdentifier(oId);
                            if (buildingIdentifier != null)
                                oId = buildingIdentifier; // We better give other components the buildingId, not strId or segmentTriangleId.
                        }
                    }
                    else if (oId.Type == ObjectIdType.Overlay)
                    {
                        CheckPrequisites(oId.Url);
                        listProperties = GetObjectProperties(oId, out bbObject);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn("GetObjectProperties failed", ex);
            }
            return listProperties;
        }

        /// <summary>
        /// Prefers the box stored in the basic database. If that database is not loaded or has no
        /// entry for the id, the id is resolved to a building identifier through
        /// BuildingStringOnVariant with 0 as second value, and the collision manager supplies that
        /// building's box.
        /// </summary>
        public BoundingBox3D GetBoundingBox(string strId, ModelUrl url)
        {
            BoundingBox3D bb = null;
            BasicDatabase db;
            if (_dicBasic.TryGetValue(url, out db))
            {
                var res = db.GetDataForId(strId);
                if (res != null)
                    bb = res.BoundingBox;
            }

            if (bb == null)
            {
                // This workaround goes over the building's segment id; it probably would be better to get the strId/url pair (bb)
                // to that results from the bounding box for a building identifier.
                var gId = new BuildingStringOnVariant(strId, 0, url);
                var buildingIdentifier = Model.GetBuildingIdentifier(gId);
                if (buildingIdentifier != null)
                    _collisionManager.GetBuildingBox(buildingIdentifier, out bb);
            }

            return bb;
        }

        public BoundingBox3D GetBoundingBox(IObjectId oId)
        {
            // Overlays answer with their own box and ids that are not BuildingId give null.
            // Otherwise the basic database box for the building's Id is tried first, then the
            // collision manager's building box.
            if (oId is Overlay)
                return ((Overlay)oId).BoundingBox;

            var buildingIdentifier = oId as BuildingId; // We probably need a better structure here... 
            if (buildingIdentifier == null)
                return null;

            BoundingBox3D bb = null;

            // First, try to retrieve the bounding box from the basic database.
            BasicDatabase db;
            if (_dicBasic.TryGetValue(oId.Url, out db) &&
                buildingIdentifier.Id != null)
            {
                var res = db.GetDataForId(buildingIdentifier.Id);
                if (res != null)
                    bb = res.BoundingBox;
            }

            // If that failed, try to retrieve the bounding box for at least the building id
            // that is identified by this buildingIdentifier. 
            if (bb == null)
            {
                if (buildingIdentifier == null && oId is SegmentTriangleId)
                {
                    var groupId = Model.GetSemanticGroupId(oId);
                    buildingIdentifier = Model.GetBuildingIdentifier(groupId);
                }
                if (buildingIdentifier != null)
                    _collisionManager.GetBuildingBox(buildingIdentifier, out bb);
            }

            return bb;
        }

        /// <summary>
        /// Resolves the id to a string id and url, delegates to the string overload, then fills a
        /// missing box from the overlay itself or the collision manager. A null oId throws at the
        /// switch.
        /// </summary>
        public IList<Pair<SemanticMetadata, object>> GetObjectProperties(IObjectId oId, out BoundingBox3D bbObject)
        {
            string strId = null;
            ModelUrl url = null;
            // Types other than Building, BuildingTriangle and Overlay leave strId null. The string overload
            // then returns null properties, and only the collision fallback below can supply a
            // box.
            switch (oId.Type)
            {
                case ObjectIdType.Building:
                case ObjectIdType.BuildingTriangle: 
                    // A building without a semantic group id throws here.
                    var gId = Model.GetSemanticGroupId(oId);
                    strId = gId.value1;
                    url = gId.value3;
                    break;
                case ObjectIdType.Overlay:
                    var overlay = (Overlay) oId;
                    // This value is overwritten by the string overload, which sets bbObject to
                    // null before anything else. The overlay's own box is taken again below when
                    // the database lookup returns none.
                    bbObject = overlay.BoundingBox;
                    if (overlay.Kind == Overlay.OverlayKind.Static)
                    {
                        strId = overlay.Name;
                        url = overlay.Url;
                    }
                    break;
            }

            var props = GetObjectProperties(strId, url, out bbObject);
            if (bbObject == null && oId.Type == ObjectIdType.Overlay)
                bbObject = ((Overlay)oId).BoundingBox;
            if (bbObject == null)
            {
                // Again, we have to do it the ugly way, because we don't have a uint-based SemanticTriangleId anymore.
                // In the future, it doesn't make any sense to check for type...
                var buildingIdentifier = oId as BuildingId; // We probably need a better structure here... 
                // Segment triangles reach their building through the semantic group id.
                if (buildingIdentifier == null && oId is SegmentTriangleId)
                {
                    var groupId = Model.GetSemanticGroupId(oId);
                    buildingIdentifier = Model.GetBuildingIdentifier(groupId);
                }
                if (buildingIdentifier != null)
                    _collisionManager.GetBuildingBox(buildingIdentifier, out bbObject);
            }
            return props;
        }

        /// <summary>
        /// Last result of the string overload: the id and url pair, its box and its property list.
        /// </summary>
        private Pair<string, ModelUrl> _pairLastId;
        private BoundingBox3D _boxLastBoundingBox;
        private IList<Pair<SemanticMetadata, object>> _listLastProperties;
        
        /// <summary>
        /// Merges one semantic database row with the basic database entry for the same id. The
        /// order is permitted ID entries from the basic database first, then semantic values, then
        /// the other basic values. An empty result becomes null.
        /// </summary>
        public IList<Pair<SemanticMetadata, object>> GetObjectProperties(string strId, ModelUrl url, out BoundingBox3D bbObject)
        {
            bbObject = null;
            if (string.IsNullOrEmpty(strId) || url == null)
                return null;

            var pair = new Pair<string, ModelUrl>(strId, url);
            // Compared with Pair's == operator; on a match the stored box and list are returned
            // without touching the databases.
            if (pair == _pairLastId)
            {
                bbObject = _boxLastBoundingBox;
                return _listLastProperties;
            }

            // May start a fetch for the url; data not yet stored adds nothing to this result.
            CheckPrequisites(url);

            IList<Pair<SemanticMetadata, object>> objectInfo = new List<Pair<SemanticMetadata, object>>();

            SemanticDatabase sdb;
            SemanticMetadata smd;
            if (_dicSemantic.TryGetValue(url, out sdb) && _smdObjectId.TryGetValue(url, out smd))
            {
                // Matches the url's ID column, given as parameter $0, against the id; for id B12
                // the query is $0 = "B12".
                var query = "$0 = \"" + strId + "\"";
                var list = sdb.PerformQuery(query, new List<SemanticMetadata>() { smd }, 0);
                // Only an exact single-row match is used; no rows or several rows leave the
                // semantic part empty.
                if (list != null &&
                    list.Count == 1)
                {
                    // clone the semantic metadata objects if there is only one
                    // semantic information with the same name
                    var dicColumnToSD = new Dictionary<string, List<Pair<SemanticMetadata, object>>>();
                    foreach (var pair2 in list[0].Values)
                    {
                        var startIndex = pair2.value1.ColumnName.Split('@');
                        if (startIndex.Length > 1)
                        {
                            var start = pair2.value1.ColumnName.LastIndexOf('@');
                            var columnEnd = pair2.value1.ColumnName.Substring(0, start);
                            if (!dicColumnToSD.ContainsKey(columnEnd))
                                dicColumnToSD.Add(columnEnd, new List<Pair<SemanticMetadata, object>>(new[] { pair2 }));
                            else
                                dicColumnToSD[columnEnd].Add(pair2);
                        }
                    }
                    foreach (var keyValuePair in dicColumnToSD)
                    {
                        if (keyValuePair.Value.Count == 1)
                            keyValuePair.Value[0].value1 = keyValuePair.Value[0].value1.Clone(keyValuePair.Key);
                    }
                    foreach (var pair1 in list[0].Values)
                    {
                        // ID values are left out of the semantic part; house number, street name,
                        // address and house index appear only with the ADDRESS permission.
                        if (pair1.value1.Function != SemanticFunction.ID &&
                        ((pair1.value1.Function != SemanticFunction.HouseNumber &&
                        pair1.value1.Function != SemanticFunction.StreetName &&
                        pair1.value1.Function != SemanticFunction.Address &&
                        pair1.value1.Function != SemanticFunction.HouseIndex) || _bAddressAllowed))
                            objectInfo.Add(pair1);
                    }
                }
            }
        
            BasicDatabase bdb;
            if (_dicBasic.TryGetValue(url, out bdb))
            {
                var res = bdb.GetDataForId(strId);
                if (res != null)
                {
                    if (bbObject == null)
                        bbObject = res.BoundingBox;

                    foreach (var kvp in res.Values)
                    {
                        // Each ID entry is inserted at index 0, so with the ID permission several
                        // ID entries come first in reverse order: A then B yields B, A, then the
                        // rest. Without the permission they are dropped.
                        if (kvp.value1.Function == SemanticFunction.ID)
                        {
                            if (_bIdAllowed)
                                objectInfo.Insert(0, kvp);
                        }
                        else
                        {
                            objectInfo.Add(kvp);
                        }
                    }

                }
            }
            // The cache key moves only when both databases are present, while box and list are
            // stored on every call.
            if (IsDataAvailable(url))
                _pairLastId = pair;
            _boxLastBoundingBox = bbObject;
            if (objectInfo != null && objectInfo.Count == 0)
                objectInfo = null;
            _listLastProperties = objectInfo;
            return objectInfo;
        }

        public void FetchData(ModelUrl url)
        {
            // Counts one request for basic.ccq plus one for semantic.ccq when the OBJECT or
            // ADDRESS permission is held; with neither, the count is 1 and Semantic is recorded as
            // failed at once. The count is stored before the requests, so a callback that runs
            // synchronously and re-enters the lock finds it to decrement.
            lock (this)
            {
                // Returns while any failure is recorded; FileReady removes the record only once
                // both databases are held.
                if (HasFetchFailed(url))
                    return;
                if (IsDataAvailable(url))
                    return;

                int iCount;
                _iPendingFetches.TryGetValue(url, out iCount);
                // A non-zero count means requests are outstanding, so repeated calls do not
                // duplicate them.
                if (iCount == 0)
                {
                    iCount++;
                    if (_bObjectAllowed || _bAddressAllowed)
                        iCount++;
                    _iPendingFetches[url] = iCount;

                    _semanticManager.GetDatabase("basic.ccq", url, DatabaseType.Basic, OnBasicDatabaseFetched);
                    if (_bObjectAllowed || _bAddressAllowed)
                        _semanticManager.GetDatabase("semantic.ccq", url, DatabaseType.Semantic, OnSemanticDatabaseFetched);
                    else
                        _dicFetchFailed[url] = DatabaseType.Semantic;
                }
            }
        }

        /// <summary>
        /// Each callback passes its own database type so the shared handler knows which request
        /// finished.
        /// </summary>
        private void OnSemanticDatabaseFetched(object sender, EventArgs<Triple<Database, Exception, ModelUrl>> e)
        {
            OnDatabaseFetched(e, DatabaseType.Semantic);
        }
        private void OnBasicDatabaseFetched(object sender, EventArgs<Triple<Database, Exception, ModelUrl>> e)
        {
            OnDatabaseFetched(e, DatabaseType.Basic);
        }

        // Registered in constructor bug when using triple file in composite cache, the semantic
        // may eventually arrive later than the loading of model. Thus, make sure the data in the
        // ObjectPropertyService is updated with it. This may also happen when toggling 2D/3D mode
        // or when the model is reloaded.
        private void SemanticManagerOnFileReady(object sender, EventArgs<Database> eventArgs)
        {
            // Stores the delivered database and treats the url as complete once the other database
            // is also held, which clears its failure record, or once the other is recorded as
            // failed. Database types other than Basic and Semantic are ignored.
            lock (this)
            {
                bool bComplete = false;
                ModelUrl url = eventArgs.Value.Url;
                var databaseType = eventArgs.Value.Type;
                switch (databaseType)
                {
                    case DatabaseType.Basic:
                        _dicBasic[url] = (BasicDatabase)eventArgs.Value;
                        if (_dicSemantic.ContainsKey(url) == true)
                        {
                            _dicFetchFailed.Remove(url);
                            bComplete = true;
                        }
                        else
                        {
                            DatabaseType failType;
                            if ((_dicFetchFailed.TryGetValue(url, out failType)
                                 && ((failType & DatabaseType.Semantic) != 0)) == true)
                            {
                               bComplete = true;
                            }
                        }
                        break;
                    case DatabaseType.Semantic:
                        _dicSemantic[url] = (SemanticDatabase)eventArgs.Value;
                        if (_dicBasic.ContainsKey(url) == true)
                        {
                            _dicFetchFailed.Remove(url);
                            bComplete = true;
                        }
                        else
                        {
                            DatabaseType failType;
                            if ((_dicFetchFailed.TryGetValue(url, out failType)
                                 && ((failType & DatabaseType.Basic) != 0)) == true)
                            {
                                bComplete = true;
                            }
                        }
                        // Keeps the first column with the ID function as this url's query
                        // parameter; a semantic database without one is stored but yields no
                        // semantic properties.
                        foreach (var metadata in eventArgs.Value.Metadata)
                        {
                            if (metadata.Function == SemanticFunction.ID)
                            {
                                _smdObjectId[url] = metadata;
                                break;
                            }
                        }
                        break;
                }

                if (bComplete == true)
                {
                    // The count is removed rather than decremented, so a callback still
                    // outstanding for this url finds no entry, reads 0 and raises DataFetched
                    // again.
                    _iPendingFetches.Remove(url);

                    DatabaseType type = DatabaseType.None;
                    if (_dicBasic.ContainsKey(url) == true)
                    {
                        type |= DatabaseType.Basic;
                    }
                    if (_dicSemantic.ContainsKey(url) == true)
                    {
                        type |= DatabaseType.Semantic;
                    }
                    if (DataFetched != null)
                    {
                        DataFetched.Invoke(
                            this,
                            new EventArgs<Pair<ModelUrl, DatabaseType>>(new Pair<ModelUrl, DatabaseType>(url, type)));
                    }
                }
            }
        }

        /// <summary>
        /// Decrements the url's pending count, ORs this type into the failure flags when an
        /// exception is reported, and stores any returned database even alongside an exception.
        /// With count 2, the basic callback leaves 1 and raises nothing; the semantic one leaves 0
        /// and raises DataFetched with the types held. A url with no pending entry also counts as
        /// 0.
        /// </summary>
        private void OnDatabaseFetched(EventArgs<Triple<Database, Exception, ModelUrl>> e, DatabaseType type)
        {
            lock (this)
            {
                Exception exFailure = e.Value.value2;
                Database db = e.Value.value1;
                ModelUrl url = e.Value.value3;

                int iCount;
                if (_iPendingFetches.TryGetValue(url, out iCount))
                    _iPendingFetches[url] = --iCount;

                if (exFailure != null)
                {
                    DatabaseType failType;
                    _dicFetchFailed.TryGetValue(e.Value.value3, out failType);
                    // Flags accumulate, so a url whose two requests both failed records Basic |
                    // Semantic.
                    failType = failType | type;
                    _dicFetchFailed[e.Value.value3] = failType;
                }

                if (db != null)
                {
                    switch (type)
                    {
                        case DatabaseType.Basic:
                            _dicBasic[url] = (BasicDatabase)db;
                            break;
                        case DatabaseType.Semantic:
                            _dicSemantic[url] = (SemanticDatabase)db;
                            foreach (var metadata in db.Metadata)
                            {
                                if (metadata.Function == SemanticFunction.ID)
                                {
                                    // Keyed by the database's own Url rather than the url from the
                                    // callback arguments.
                                    _smdObjectId[db.Url] = metadata;
                                    break;
                                }
                            }
                            break;
                    }
                }

                if (iCount == 0)
                {
                    DatabaseType availableType = DatabaseType.None;
                    if (_dicBasic.ContainsKey(url) == true)
                    {
                        availableType |= DatabaseType.Basic;
                    }
                    if (_dicSemantic.ContainsKey(url) == true)
                    {
                        availableType |= DatabaseType.Semantic;
                    }
                    if (DataFetched != null)
                    {
                        DataFetched.Invoke(
                            this,
                            new EventArgs<Pair<ModelUrl, DatabaseType>>(new Pair<ModelUrl, DatabaseType>(url, availableType)));
                    }
                }

            }
        }

    }
}
