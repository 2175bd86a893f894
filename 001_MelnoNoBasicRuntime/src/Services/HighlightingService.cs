/*
 * Creates and tracks visual highlights in a 3D city scene: tinted boxes, overlay copies, building
 * geometry, walls, ground markers and manipulation axes. The service hands out one
 * HighlightingContext per caller-chosen key. Each context builds overlays through the overlay
 * factory, wraps them in Highlight subclasses, keeps them in a list and raises HighlightCreated
 * for each new one. Every highlight gets the context's OnObjectDisposed callback, and every
 * context gets the service's OnContextDisposed, so disposing a child removes it from its owner.
 * Disposal runs top-down, and flags on both levels stop these callbacks from editing a collection
 * while it is being enumerated.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using MelnoNo.BasicRuntime.Billboards;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Collision;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Lines;
using MelnoNo.BasicRuntime.Loader;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Utils.Xna;
using log4net;
using Microsoft.Xna.Framework;
using Shared.Classes;
using SlimMath;
using EventArgs = System.EventArgs;
using Vector3 = SlimMath.Vector3;
using ModelPermission = Shared.XML.CompactCityFeature.ModelPermission;

namespace MelnoNo.BasicRuntime.Services
{
    /// <summary> 
    ///     Highlighting Services
    /// </summary> 
    public sealed class HighlightingService : FeaturedService
    {
        /// <summary>
        /// Collision filter shared by both ground-position ray casts: the one at creation and the
        /// one repeated on every move of the followed overlay. Sharing it means both casts use the
        /// same filter.
        /// </summary>
        private static readonly CollisionParam CollideAll = new CollisionParam(true, true, false, true, true, true);
        /// <summary>
        /// Contexts are keyed by a caller object using that object's own equality, so two equal
        /// keys share one context.
        /// </summary>
        private IDictionary<object, HighlightingContext> _dicContexts;
        private ModelLoader _modelLoader;
        private OverlayManager _overlayManager;
        private LineManager _lineManager;
        private CollisionManager _collisionManager;
        private BillboardManager _billboardManager;
        /// <summary>
        /// Set only while Dispose enumerates the contexts, so OnContextDisposed does not remove
        /// entries from the dictionary being iterated.
        /// </summary>
        private bool _bDisposing;

        /// <summary>
        /// Captures the model's managers once, and every context created later receives these same
        /// references.
        /// </summary>
        internal HighlightingService(CityModel model)
            : base(ModelPermission.None, model)
        {
            _overlayManager = model.OverlayManager;
            _collisionManager = model.BlockManager.CollisionManager;
            _modelLoader = model.BlockManager.ModelLoader;
            _billboardManager = model.BillboardManager;
            _lineManager = model.LineManager;
            _dicContexts = new Dictionary<object, HighlightingContext>();
        }

        /// <summary>
        /// Called by a context right after a highlight has been added to its list, so handlers
        /// already find the highlight when they enumerate that context. Subscribers run
        /// synchronously on the calling thread.
        /// </summary>
        internal void RaiseEventHighlightCreated(Pair<HighlightingContext, Highlight> args)
        {
            if (HighlightCreated != null)
                HighlightCreated(this, new Shared.Classes.EventArgs<Pair<HighlightingContext, Highlight>>(args));
        }

        /// <summary>Starts a bulk creation phase. Overlays created during a bulk phase
        /// are first inserted into a grid structure, this must be disabled when creating
        /// a large number of overlays, as the insertion into the grid is extremely slow.</summary>
        public void BeginBulkHighlight()
        {
            // Both bulk calls do nothing when the model supplies no overlay manager.
            if (_overlayManager != null)
                _overlayManager.BeginBulkGridInsert();
        }

        /// <summary>Finishes a bulk creation phase.</summary>
        public void EndBulkHighlight()
        {
            if (_overlayManager != null)
                _overlayManager.EndBulkGridInsert();
        }

        /// <summary>Fires each time a new highlight has been created.</summary>
        public event EventHandler<Shared.Classes.EventArgs<Pair<HighlightingContext, Highlight>>> HighlightCreated;

        /// <summary>
        /// Returns the stored context for the key, or creates and stores a new one. A null key
        /// makes the dictionary throw ArgumentNullException. A disposed context is removed from the
        /// dictionary, so the same key then yields a fresh, empty context.
        /// </summary>
        public HighlightingContext GetContext(object objKey)
        {
            if (_dicContexts.ContainsKey(objKey))
                return _dicContexts[objKey];
            // OnContextDisposed is passed as the context's disposal callback, which is what ties
            // the context's lifetime back to this dictionary.
            var context = new HighlightingContext(this, _modelLoader, _overlayManager, _lineManager, _collisionManager, _billboardManager, OnContextDisposed);
            _dicContexts.Add(objKey, context);
            return context;
        }

        /// <summary>
        /// The context does not store its own key, so the key is found by a linear scan that
        /// compares contexts by reference identity.
        /// </summary>
        private void OnContextDisposed(object sender, EventArgs e)
        {
            // Skipped while the service itself disposes all contexts. Removing an entry here would
            // change the dictionary under the foreach in Dispose, which throws
            // InvalidOperationException.
            if (_bDisposing) return;
            var ctx = (HighlightingContext)sender;
            object objKey = null;
            foreach (var kvp in _dicContexts)
            {
                if (ReferenceEquals(kvp.Value, ctx))
                {
                    objKey = kvp.Key;
                    break;
                }
            }
            // A null key means the context was already removed or never stored, and then nothing
            // is done.
            if (objKey != null)
                _dicContexts.Remove(objKey);
        }

        /// <summary>
        /// Base disposal runs first. Then the flag is raised so each context's disposal callback
        /// returns early, the contexts are disposed, and only afterwards is the dictionary cleared
        /// in one step.
        /// </summary>
        protected internal override void Dispose()
        {
            base.Dispose();
            _bDisposing = true;
            if (_dicContexts != null)
            {
                foreach (var context in _dicContexts.Values)
                {
                    context.Dispose();
                }
                _dicContexts.Clear();
                _dicContexts = null;
            }
            // The managers are only released as references. They belong to the model and are not
            // disposed here.
            _overlayManager = null;
            _collisionManager = null;
            _billboardManager = null;
            _lineManager = null;
            _modelLoader = null;
            _bDisposing = false;
        }

        /// <summary> 
        /// Help class to bundle all highlighted elements per context
        /// </summary> 
        public class HighlightingContext : IEnumerable<Highlight>, IDisposable
        {
            private HighlightingService _highlightingService;
            private ModelLoader _modelLoader;
            /// <summary>
            /// _overlayFactory and _overlayRenderer are the same OverlayManager seen through two
            /// interfaces: one creates overlays, the other registers them for rendering.
            /// </summary>
            private IOverlayFactory _overlayFactory;
            private LineManager _lineManager;
            private IOverlayRenderManager _overlayRenderer;
            private CollisionManager _collisionManager;
            private BillboardManager _billboardManager;
            /// <summary>
            /// Highlights owned by this context, in creation order. Entries are removed when a
            /// highlight disposes itself, except during Clear or Dispose.
            /// </summary>
            private IList<Highlight> _listObjects;
            /// <summary>
            /// Billboards are tracked separately: they are disposed with the context, but they are
            /// not enumerated and raise no HighlightCreated event.
            /// </summary>
            private IList<Billboard> _listBillboards;
            private EventHandler _ehDisposed;
            /// <summary>
            /// True while Clear or Dispose iterates _listObjects, so OnObjectDisposed leaves the
            /// list untouched during that loop.
            /// </summary>
            private bool _bDisposing;

            internal HighlightingContext(HighlightingService highlightingService, ModelLoader modelLoader,
                    OverlayManager overlayManager, LineManager lineManager, CollisionManager collisionManager,
                    BillboardManager billboardManager, EventHandler ehDisposed)
            {
                _highlightingService = highlightingService;
                _modelLoader = modelLoader;
                _lineManager = lineManager;
                _overlayFactory = overlayManager;
                _overlayRenderer = overlayManager;
                _collisionManager = collisionManager;
                _ehDisposed = ehDisposed;
                _billboardManager = billboardManager;
                _listObjects = new List<Highlight>();
                _listBillboards = new List<Billboard>();
            }

            /// <summary>
            /// Every Add method that creates a highlight ends here, so each new highlight is both
            /// owned by the list and announced through the service event.
            /// </summary>
            private void AddToList(Highlight ho)
            {
                _listObjects.Add(ho);
                _highlightingService.RaiseEventHighlightCreated(new Pair<HighlightingContext, Highlight>(this, ho));
            }

            /// <summary>
            /// The billboard comes from the billboard manager for this texture and stream. The
            /// context keeps it only so that Clear can dispose it.
            /// </summary>
            public Billboard AddBillboard(string strTexture, Stream streamImage)
            {
                var bb = _billboardManager.GetBillboard(strTexture, streamImage);
                _listBillboards.Add(bb);
                return bb;
            }

            /// <summary>
            /// Disposes the billboard only when this context was tracking it. A billboard this
            /// context does not track is left alone, and the call does nothing.
            /// </summary>
            public void RemoveBillboard(Billboard bb)
            {
                if (_listBillboards.Remove(bb))
                    bb.Dispose();
            }

            /// <summary>
            /// The same bounding box serves as both the highlight's parent and its Geometry. The
            /// System.Drawing color is converted to an XNA color, and the box is centered on the
            /// bounding box.
            /// </summary>
            public Box AddBox(BoundingBox3D bbObject, Color color)
            {
                var ov = _overlayFactory.CreateBox(bbObject, ConverterXna.DrawingColorToXnaColor(color),
                        BoxGeometryCenterPosition.Center, Overlay.OverlayKind.Stock);
                var box = new Box(bbObject, ov, bbObject, OnObjectDisposed);
                AddToList(box);
                return box;
            }

            /// <summary>
            /// Same as AddBox, but built with the bordered-box factory method.
            /// </summary>
            public Box AddBorderedBox(BoundingBox3D bbObject, Color color)
            {
                var ov = _overlayFactory.CreateBorderedBox(bbObject, ConverterXna.DrawingColorToXnaColor(color),
                        BoxGeometryCenterPosition.Center, Overlay.OverlayKind.Stock);
                var box = new Box(bbObject, ov, bbObject, OnObjectDisposed);
                AddToList(box);
                return box;
            }

            /// <summary>
            /// Builds a manipulation gizmo for an overlay. Three boxes are made from the
            /// prototype's identity bounding box, anchored at their lower front left corner, and
            /// serve as scaling axes. Three axis lines of length 1 at the overlay position serve as
            /// rotation axes. CoordinateAxes sets their final sizes from the overlay's dimensions.
            /// </summary>
            public CoordinateAxes AddCoordinateAxes(Overlay bbObject, bool bWithBox, Color boxColor,
                    Color axis_X_color, Color axis_Y_color, Color axis_Z_color,
                    Color axis2_X_color, Color axis2_Y_color, Color axis2_Z_color)
            {
                var bbObjectIdentity = bbObject.Prototype.GetBoundingBoxIdentity();
                Overlay ovAxisX = null;

                ovAxisX = _overlayFactory.CreateBox(bbObjectIdentity, ConverterXna.DrawingColorToXnaColor(axis_X_color), BoxGeometryCenterPosition.LowerFrontLeft, Overlay.OverlayKind.Stock);
                // The X box's part-0 material is made fully opaque (alpha 1), and the box is
                // flagged IgnoreBalancePoint and AlwaysOnTop. The Y and Z boxes repeat these steps
                // with their own colors.
                var materialAxisX = ovAxisX.GetPartMaterial(0);
                materialAxisX.Alpha = 1;
                ovAxisX.SetPartMaterial(0, materialAxisX);
                ovAxisX.IgnoreBalancePoint = true;
                ovAxisX.AlwaysOnTop = true;

                Overlay ovAxisY = null;
                ovAxisY = _overlayFactory.CreateBox(bbObjectIdentity, ConverterXna.DrawingColorToXnaColor(axis_Y_color), BoxGeometryCenterPosition.LowerFrontLeft, Overlay.OverlayKind.Stock);
                var materialAxisY = ovAxisY.GetPartMaterial(0);
                materialAxisY.Alpha = 1;
                ovAxisY.SetPartMaterial(0, materialAxisY);
                ovAxisY.IgnoreBalancePoint = true;
                ovAxisY.AlwaysOnTop = true;

                Overlay ovAxisZ = null;
                ovAxisZ = _overlayFactory.CreateBox(bbObjectIdentity, ConverterXna.DrawingColorToXnaColor(axis_Z_color), BoxGeometryCenterPosition.LowerFrontLeft, Overlay.OverlayKind.Stock);
                var materialAxisZ = ovAxisZ.GetPartMaterial(0);
                materialAxisZ.Alpha = 1;
                ovAxisZ.SetPartMaterial(0, materialAxisZ);
                ovAxisZ.IgnoreBalancePoint = true;
                ovAxisZ.AlwaysOnTop = true;

                Overlay lineAxisX = null, lineAxisY = null, lineAxisZ = null;
                lineAxisX = _overlayFactory.CreateCoordinateAxisLine(bbObject.Position, CoordinateSystemAxis.X, 1f, ConverterXna.DrawingColorToXnaColor(axis2_X_color));
                lineAxisY = _overlayFactory.CreateCoordinateAxisLine(bbObject.Position, CoordinateSystemAxis.Y, 1f, ConverterXna.DrawingColorToXnaColor(axis2_Y_color));
                lineAxisZ = _overlayFactory.CreateCoordinateAxisLine(bbObject.Position, CoordinateSystemAxis.Z, 1f, ConverterXna.DrawingColorToXnaColor(axis2_Z_color));
                // Only the AlwaysOnTop flag is set on the lines. Their colors come from the second
                // set of color arguments.
                lineAxisX.AlwaysOnTop = lineAxisY.AlwaysOnTop = lineAxisZ.AlwaysOnTop = true;

                // The boxes become the scaling axes and the lines the rotation axes, matching the
                // ShowScaleLines and ShowRotateLines switches in CoordinateAxes.
                var cs = new CoordinateAxes(bbObject, ovAxisX, ovAxisY, ovAxisZ, lineAxisX, lineAxisY, lineAxisZ, OnObjectDisposed);
                AddToList(cs);
                return cs;
            }

            /// <summary>
            /// Places a sphere on the ground below the overlay and joins the two with a line of
            /// width 0.1. GroundPositionHighlight keeps both in step afterwards.
            /// </summary>
            public GroundPositionHighlight AddGroundPositionHighlight(Overlay ov, float fSphereradius, Color color)
            {
                Overlay ovGroundPosition = _overlayFactory.CreateSphere(fSphereradius, ConverterXna.DrawingColorToXnaColor(color), Overlay.OverlayKind.Stock);
                // The ray starts at the overlay's geographic X and Y, at the Z of the model
                // bounding box's LeftUpperFront corner.
                var loc = new Location(new GeoVector3(ov.Position.Geo.X, ov.Position.Geo.Y, _modelLoader.Model.BoundingBox.LeftUpperFront.Geo.Z));
                float fDistance;
                bool bVisible = ov.Visible;
                // The overlay is hidden for the duration of the cast, and its previous visibility
                // is restored right after it.
                ov.Visible = false;
                // The ray points down along the negative up axis, which is -Y or -Z depending on
                // Location.UpAxis. fDistance receives the distance to the hit.
                var id = _modelLoader.Model.Collision(loc, Location.UpAxis == CoordinateSystemAxis.Y ? new Vector3(0, -1, 0) : new Vector3(0, 0, -1), CollideAll, out fDistance);
                ov.Visible = bVisible;
                Line line;
                if (id != null)
                {
                    // Ground Z is the start Z minus the hit distance. For example, a start at Z
                    // 120 with a hit after 95.5 units puts the sphere at Z 24.5.
                    ovGroundPosition.Position = new Location(loc.Geo.X, loc.Geo.Y, loc.Geo.Z - Convert.ToDecimal(fDistance));
                    line = _lineManager.CreateLine(new List<Vector3> { ovGroundPosition.Position.Model, ov.Position.Model }, ConverterXna.DrawingColorToXnaColor(color), 0.1f);
                    line.Visible = true;
                }
                else
                {
                    // Without a hit, the sphere and line are still created, at the overlay's own
                    // position but hidden. A later successful cast in GroundPositionHighlight can
                    // then move and show them.
                    ovGroundPosition.Position = ov.Position;
                    ovGroundPosition.Visible = false;
                    line = _lineManager.CreateLine(new List<Vector3> { ovGroundPosition.Position.Model, ov.Position.Model }, ConverterXna.DrawingColorToXnaColor(color), 0.1f);
                    line.Visible = false;
                }
                // The sphere is registered with the renderer here, while the line was created
                // through the line manager.
                _overlayRenderer.Add(ovGroundPosition);
                var gph = new GroundPositionHighlight(ov, _modelLoader.Model, ovGroundPosition, line, ov.BoundingBox, OnObjectDisposed);
                AddToList(gph);
                return gph;
            }

            /// <summary>
            /// The list of locations becomes the highlight's parent, and the wall keeps no
            /// Geometry.
            /// </summary>
            public Wall AddWall(IList<Location> listLocations, float fHeightOffset)
            {
                var ov = _overlayFactory.CreateWall(listLocations, fHeightOffset);
                var wall = new Wall(listLocations, ov, OnObjectDisposed);
                AddToList(wall);
                return wall;
            }

            /// <summary>
            /// Box fallback is allowed exactly when a bounding box exists to fall back to.
            /// </summary>
            public ComplexGeometry AddBuilding(BoundingBox3D bbObject, string buildingPkid, Color color)
            {
                return AddBuilding(bbObject, buildingPkid, color, bbObject != null);
            }

            /// <summary>
            /// Resolves a building key string to a collision identifier by trying the enabled
            /// variants and the streaming URLs, then delegates to the identifier-based overload. An
            /// empty or null string skips the search entirely.
            /// </summary>
            public ComplexGeometry AddBuilding(BoundingBox3D bbObject, string buildingPkid, Color color, bool bAllowBoxFallback)
            {
                try
                {
                    BuildingId bid = null;
                    BuildingStringOnVariant bsov = null;
                    if (!string.IsNullOrEmpty(buildingPkid))
                    {
                        // The whole search holds the lock on LoadedBuildings, so other code
                        // locking that same object waits until all lookups are done.
                        lock (_modelLoader.LoadedBuildings)
                        {
                            // The outer loop stops at the first variant that yields an identifier,
                            // and disabled variants are skipped. The inner break only leaves the
                            // URL loop.
                            for (var i = 0; bid == null && i < _modelLoader.Model.EnabledVariants.Length; i++)
                            {
                                if (_modelLoader.Model.EnabledVariants[i])
                                {
                                    foreach (var mu in _modelLoader.Model.StreamingManager.URLs)
                                    {
                                        // bsov always holds the last key tried, so after a failed
                                        // search it names the last enabled variant and the last
                                        // URL.
                                        bsov = new BuildingStringOnVariant(buildingPkid, i, mu);
                                        ModelLoader.BuildingOnSegmentInfo info;
                                        if (_modelLoader.LoadedBuildings.TryGetValue(bsov, out info))
                                        {
                                            bid = _collisionManager.GetBuildingIdentifier(info);
                                            if (bid != null)
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // When no identifier was found, the key is rebuilt with variant 0 but the same
                    // building string and URL. That key is passed on, and ComplexGeometry uses it
                    // to subscribe to load events if it starts as a box.
                    if (bsov != null && bid == null)
                        bsov = new BuildingStringOnVariant(bsov.value1, 0, bsov.value3);
                    // The building string itself becomes the highlight's parent.
                    return AddBuilding(bbObject, bid, bsov, color, bAllowBoxFallback, buildingPkid);
                }
                catch (Exception ex)
                {
                    // The failure is logged as a warning and rethrown with its original stack.
                    LogManager.GetLogger(GetType()).Warn("(rethrow) AddBuilding failed", ex);
                    throw;
                }
            }

            /// <summary>
            /// Building overlays use a default alpha of 0.25.
            /// </summary>
            internal Overlay GetBuildingOverlay(BuildingId bid, Color color, bool bAllowBoxFallback, out bool bOverlayIsTooComplex)
            {
                return GetBuildingOverlay(bid, color, 0.25f, bAllowBoxFallback, out bOverlayIsTooComplex);
            }

            /// <summary>
            /// Returns null with the flag false when the collision manager has no buffer for the
            /// building. Returns null with the flag true when box fallback is allowed but the index
            /// count exceeds short.MaxValue (32767).
            /// </summary>
            internal Overlay GetBuildingOverlay(BuildingId bid, Color color, float fAlpha, bool bAllowBoxFallback, out bool bOverlayIsTooComplex)
            {
                Overlay ov = null;
                bOverlayIsTooComplex = false;

                ushort[] massIndices;
                int[] springIndices;
                Microsoft.Xna.Framework.Vector3[] buffer;
                // Requests the building's collision geometry with short.MaxValue as the limit. The
                // result comes as a 16-bit and a 32-bit index array plus a vertex buffer.
                _collisionManager.GetBuildingBuffer(bid, short.MaxValue, out massIndices, out springIndices, out buffer);
                if (buffer != null)
                {
                    // The 16-bit array is counted when present, otherwise the 32-bit one. Without
                    // fallback the overlay is built at any size. With fallback, 40000 indices for
                    // example leave ov null and set the flag, so the caller draws a box instead.
                    if (!bAllowBoxFallback || (massIndices != null ? massIndices.Length : springIndices.Length) <= short.MaxValue)
                    {
                        var strName = bid.Id + " (Variant" + bid.ParentId.Variant + ")";
                        ov = _overlayFactory.CreateComplex(strName, new Pair<ushort[], int[]>(massIndices, springIndices), buffer, ConverterXna.DrawingColorToXnaColor(color), fAlpha);
                    }
                    else
                    {
                        bOverlayIsTooComplex = true;
                    }
                }
                return ov;
            }

            /// <summary>
            /// Overlay copies use a default alpha of 0.25.
            /// </summary>
            public OverlayHighlight AddOverlay(Overlay ov, Color color)
            {
                return AddOverlay(ov, color, 0.25f);
            }

            /// <summary>
            /// Copies the overlay under its name with a "_highlight" suffix, paints every part with
            /// one flat material and disables its textures. The copy is then registered for
            /// rendering, and OverlayHighlight keeps it following the original.
            /// </summary>
            public OverlayHighlight AddOverlay(Overlay ov, Color color, float fAlpha)
            {
                Overlay ovHighlight = _overlayFactory.CreateOverlayCopy(ov.Name + "_highlight", ov, Overlay.OverlayKind.Stock);
                var cPartCount = ovHighlight.PartCount;
                var material = new OverlayMaterial(color, fAlpha);
                for (var i = 0; i < cPartCount; i++)
                    ovHighlight.SetPartMaterial(i, material);
                ovHighlight.CustomDisableTextures = true;
                _overlayRenderer.Add(ovHighlight);
                // The original overlay serves both as parent and as the followed overlay. Its
                // bounding box at this moment is stored as Geometry.
                var oh = new OverlayHighlight(ov, ov, ovHighlight, ov.BoundingBox, OnObjectDisposed);
                AddToList(oh);
                return oh;
            }

            /// <summary>
            /// The identifier-based overloads pass no building key, so a box built here never
            /// reloads the real geometry. The id itself becomes the parent.
            /// </summary>
            public ComplexGeometry AddBuilding(BoundingBox3D bbObject, IObjectId oId, Color color)
            {
                return AddBuilding(bbObject, oId, null, color, true, oId);
            }

            public ComplexGeometry AddBuilding(BoundingBox3D bbObject, IObjectId oId, Color color, bool bAllowBoxFallback)
            {
                return AddBuilding(bbObject, oId, null, color, bAllowBoxFallback, oId);
            }

            /// <summary>
            /// Core of all AddBuilding calls: get an identifier, try the real collision geometry,
            /// fall back to a bordered box, and return null if neither can be built. Only a
            /// non-null result is added to the list and announced.
            /// </summary>
            internal ComplexGeometry AddBuilding(BoundingBox3D bbObject, IObjectId oId, BuildingStringOnVariant bsov, Color color, bool bAllowBoxFallback, Object parent)
            {
                var bOverlayTooComplex = false;
                Overlay ov = null;
                // An identifier that is already a BuildingId is used directly. Anything else is
                // converted by the collision manager, and a null result skips the geometry
                // attempt.
                var bid = oId as BuildingId;
                if (bid == null)
                    bid = _collisionManager.GetBuildingIdentifier(oId);
                var bCollisionIsAvailable = false;
                if (bid != null)
                    ov = GetBuildingOverlay(bid, color, bAllowBoxFallback && bbObject != null, out bCollisionIsAvailable);
                // The bordered box is used when there was no identifier, no buffer, or too many
                // indices.
                if (ov == null && bbObject != null)
                {
                    ov = _overlayFactory.CreateBorderedBox(bbObject, ConverterXna.DrawingColorToXnaColor(color), BoxGeometryCenterPosition.Center, Overlay.OverlayKind.Stock);
                    bOverlayTooComplex = true;
                }
                ComplexGeometry g = null;
                if (ov != null)
                {
                    // The reload flag is set only when a box stands in and GetBuildingOverlay did
                    // not report too many indices. In that case the box exists because no
                    // identifier or no collision buffer was available yet, whereas an oversized
                    // building keeps its box.
                    g = new ComplexGeometry(parent, this, _modelLoader, _collisionManager, color, bsov, bOverlayTooComplex && !bCollisionIsAvailable, ov, bbObject, OnObjectDisposed);
                    AddToList(g);
                }
                return g;
            }

            /// <summary>
            /// Drops a disposed highlight from the list, except while Clear or Dispose enumerates
            /// it or after the list has been released.
            /// </summary>
            private void OnObjectDisposed(object sender, EventArgs args)
            {
                if (_listObjects != null && !_bDisposing)
                    _listObjects.Remove((Highlight)sender);
            }

            /// <summary>
            /// Disposes every highlight and billboard but keeps the context usable for new ones.
            /// The flag suppresses OnObjectDisposed so the foreach does not see the list change,
            /// and the list is emptied afterwards in one step.
            /// </summary>
            public void Clear()
            {
                if (_listObjects != null)
                {
                    _bDisposing = true;
                    foreach (var ho in _listObjects)
                    {
                        ho.Dispose();
                    }
                    _bDisposing = false;
                    _listObjects.Clear();
                }
                if (_listBillboards != null)
                {
                    foreach (var bb in _listBillboards)
                    {
                        bb.Dispose();
                    }
                    _listBillboards.Clear();
                }
            }

            #region IDisposable Members

            /// <summary>
            /// Clears everything and releases all references, and only then notifies the service,
            /// which removes this context from its dictionary. After this the context can no longer
            /// create or enumerate highlights.
            /// </summary>
            public void Dispose()
            {
                _bDisposing = true;
                Clear();
                _lineManager = null;
                _billboardManager = null;
                _overlayRenderer = null;
                _listObjects = null;
                _listBillboards = null;
                _overlayFactory = null;
                _collisionManager = null;
                _bDisposing = false;
                if (_ehDisposed != null)
                    _ehDisposed(this, EventArgs.Empty);
                _ehDisposed = null;
                _modelLoader = null;
                _highlightingService = null;
            }

            #endregion

            #region IEnumerable<Highlight> Members

            /// <summary>
            /// Enumerates the live list. Disposing a highlight inside such a loop removes it from
            /// the list and makes the enumerator throw.
            /// </summary>
            public IEnumerator<Highlight> GetEnumerator()
            {
                return _listObjects.GetEnumerator();
            }

            #endregion

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion
        }

        #region HIGHLIGHT CLASSES

        #region Base class
        /// <summary>
        /// Class for every higlight type
        /// </summary>
        public abstract class Highlight : IDisposable
        {
            /// <summary> 
            /// Since parents of highlight objects can again be highlights, e.g.
            /// for AddComplex, we support hierarchical (tree-like) review selection
            /// using the Prototype links. 
            /// </summary> 
            public Object HighlightedParent;
            /// <summary>
            /// The overlay that shows this highlight. Visible and Color act on it, and base Dispose
            /// disposes it.
            /// </summary>
            protected MelnoNo.BasicRuntime.Overlays.Overlay _overlay;
            /// <summary>
            /// Owner callback, normally the context's OnObjectDisposed. It is called once from
            /// Dispose and then cleared.
            /// </summary>
            private EventHandler _ehDisposed;

            public bool Visible
            {
                // A highlight without an overlay, for example after Dispose, reports itself
                // invisible and ignores writes.
                get { return _overlay != null && _overlay.Visible; }
                set
                {
                    if (_overlay != null)
                        _overlay.Visible = value;
                }
            }

            /// <summary> 
            /// Returns or sets the color of the highlight as System.Drawing.Color; If no highlight is available black
            /// will be reported. 
            /// </summary> 
            public Color Color
            {
                get
                {
                    // Reads only part 0's ambient color, so other parts may carry a different
                    // color.
                    return _overlay != null ? _overlay.GetPartMaterial(0).AmbientColor : Color.Black;
                }

                set
                {
                    if (_overlay != null)
                    {
                        // Only part 0 is recolored, using the same value for ambient, diffuse and
                        // specular. The material is read, changed and written back.
                        var material = _overlay.GetPartMaterial(0);
                        material.AmbientColor = value;
                        material.DiffuseColor = value;
                        material.SpecularColor = value;
                        _overlay.SetPartMaterial(0, material);
                    }
                }
            }

            /// <summary> 
            /// A field each owner of a highlight can use for his own purpose.
            /// If the owner disposes the highlight he needs to clean up this field. 
            /// </summary> 
            public object Tag { get; set; }

            /// <summary> 
            /// The geometry we are referring to here. May be a BoundingBox3D object, or internally e.g. 
            /// a BuildingId object. 
            /// </summary> 
            public object Geometry { get; protected set; }

            protected internal Highlight(object parent, Overlay overlay, object geometry, EventHandler ehDisposed)
            {
                HighlightedParent = parent;
                _overlay = overlay;
                Geometry = geometry;
                _ehDisposed = ehDisposed;
            }

            #region IDisposable Members

            /// <summary>
            /// Disposes the overlay before notifying the owner, then clears parent, tag and
            /// callback. A second call therefore neither disposes nor notifies again.
            /// </summary>
            public virtual void Dispose()
            {
                if (_overlay != null)
                {
                    _overlay.Dispose();
                    _overlay = null;
                }
                if (_ehDisposed != null)
                    _ehDisposed(this, EventArgs.Empty);
                HighlightedParent = null;
                Tag = null;
                _ehDisposed = null;
            }

            #endregion
        }
        #endregion

        /// <summary>
        /// Box highlighting class
        /// </summary>
        public class Box : Highlight
        {
            /// <summary>
            /// A plain box highlight, with the bounding box stored as Geometry.
            /// </summary>
            public Box(object parent, Overlay overlay, BoundingBox3D bbObject, EventHandler ehDisposed) : base(parent, overlay, bbObject, ehDisposed) { }
        }

        public class Wall : Box
        {
            /// <summary>
            /// Every wall property casts the overlay to WallOverlay and forwards to it, so any
            /// other overlay type makes the cast throw.
            /// </summary>
            public float Bottom
            {
                get { return ((WallOverlay)_overlay).WallBottom; }
                set { ((WallOverlay)_overlay).WallBottom = value; }
            }

            public float Height
            {
                get { return ((WallOverlay)_overlay).WallHeight; }
                set { ((WallOverlay)_overlay).WallHeight = value; }
            }

            public float Width
            {
                get { return ((WallOverlay)_overlay).WallWidth; }
                set { ((WallOverlay)_overlay).WallWidth = value; }
            }

            public IList<Location> Nodes
            {
                get { return ((WallOverlay)_overlay).Corners; }
            }
            /// <summary>
            /// Passes no geometry, so Geometry stays null for walls.
            /// </summary>
            internal Wall(object parent, Overlay overlay, EventHandler ehDisposed) : base(parent, overlay, null, ehDisposed) { }
        }

        /// <summary>
        /// This is an extension of the simple Box highlighting class used when
        /// we wish to highlight the real, complex geometry. This geometry will in
        /// almost all cases be taken from the collision manager, i.e. from the
        /// simple collision geometry (which is as complicated as the full
        /// geometry). If only a box could be shown at first, the real geometry
        /// replaces it as soon as the building or its collision data is loaded.
        /// </summary>
        public class ComplexGeometry : Box
        {
            /// <summary>
            /// The building's loader key. It is null for identifier-based highlights, which then
            /// never subscribe to load events.
            /// </summary>
            readonly BuildingStringOnVariant _buildingStringOnVariant;
            private CollisionManager _collisionManager;
            private HighlightingContext _Parent;
            private ModelLoader _modelLoader;
            // we need to remember the color to recreate the original overlay
            readonly Color _Color;
            // Geometry is an alternative box created in case the highlighting is too complex.
            internal bool _bIsAlternativeBoxAndReloadOriginalIfAvailable;
            /// <summary>
            /// Records whether the loader events were subscribed, so Dispose unsubscribes only when
            /// the constructor subscribed.
            /// </summary>
            private bool _bHasRegisteredCollisionEvent;
            /// <summary>
            /// Set at the end of Dispose, so that load events arriving later are ignored.
            /// </summary>
            private bool _bDisposed;

            internal ComplexGeometry(object parent, HighlightingContext context, ModelLoader modelLoader, CollisionManager collisionManager, Color color, BuildingStringOnVariant bsov,
                bool bIsAlternativeBoxAndReloadOriginalIfAvailable, Overlay overlay, BoundingBox3D bbObject, EventHandler ehDisposed)
                : base(parent, overlay, bbObject, ehDisposed)
            {
                _buildingStringOnVariant = bsov;
                _collisionManager = collisionManager;
                _Parent = context;
                _modelLoader = modelLoader;
                _Color = color;
                _bIsAlternativeBoxAndReloadOriginalIfAvailable = bIsAlternativeBoxAndReloadOriginalIfAvailable;
                if (bIsAlternativeBoxAndReloadOriginalIfAvailable && _buildingStringOnVariant != null)
                {
                    modelLoader.CollisionLoaded[_buildingStringOnVariant] += OnCollisionLoaded;
                    modelLoader.BuildingLoaded[_buildingStringOnVariant] += OnBuildingLoaded;
                    _bHasRegisteredCollisionEvent = true;
                }
            }

            #region IDisposable Members

            public override void Dispose()
            {
                // The base disposes the current overlay, which may be the box or the reloaded
                // building overlay.
                base.Dispose();
                // Unsubscribes from the same per-key event slots that the constructor used.
                if (_bHasRegisteredCollisionEvent)
                {
                    _modelLoader.CollisionLoaded[_buildingStringOnVariant] -= OnCollisionLoaded;
                    _modelLoader.BuildingLoaded[_buildingStringOnVariant] -= OnBuildingLoaded;
                    _bHasRegisteredCollisionEvent = false;
                }
                _modelLoader = null;
                _collisionManager = null;
                _modelLoader = null;
                _Parent = null;
                _bDisposed = true;
            }

            #endregion
            /// <summary>
            /// A building load is handled exactly like a collision load.
            /// </summary>
            private void OnBuildingLoaded(object sender, BuildingStringOnVariant bsov, Segment args)
            {
                OnCollisionLoaded(sender, bsov, args);
            }

            private void OnCollisionLoaded(object sender, BuildingStringOnVariant bsov, Segment args)
            {
                if (_bDisposed || !_bIsAlternativeBoxAndReloadOriginalIfAvailable)
                    return;
                if (_buildingStringOnVariant != null && bsov.Equals(_buildingStringOnVariant))
                {
                    BuildingId bid = _collisionManager.GetBuildingIdentifier(bsov);
                    if (bid != null)
                    {
                        bool bOverlayTooComplex;
                        // Box fallback is allowed here, so a building with more than 32767 indices
                        // yields null and the box stays.
                        var ovNew = _Parent.GetBuildingOverlay(bid, _Color, true, out bOverlayTooComplex);
                        if (ovNew != null)
                        {
                            // The box is disposed before the swap. The new overlay uses the stored
                            // color and the default alpha of 0.25.
                            _overlay.Dispose();
                            _overlay = ovNew;
                            _bIsAlternativeBoxAndReloadOriginalIfAvailable = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is an extension of the Highlight class.
        /// It mimics a given overlay, i.e. follows position,
        /// orientation and visibility of an overlay.
        /// </summary>
        public class OverlayHighlight : Highlight
        {
            /// <summary>
            /// The original overlay being followed; its events drive the copy.
            /// </summary>
            private Overlay _ovParent;

            public Overlay Overlay
            {
                get { return _ovParent; }
            }

            internal OverlayHighlight(object parent, Overlay ov, Overlay ovHighlight, object geometry, EventHandler ehDisposed)
                : base(parent, ovHighlight, geometry, ehDisposed)
            {
                _ovParent = ov; // here we assume that ov is a real instance, not a copy
                // Four subscriptions keep the copy in step with the original, covering matrix,
                // position, visibility and disposal. Dispose removes all four.
                ov.MatrixChanged += OnParentMatrixChanged;
                ov.PositionChanged += OnParentPositionChanged;
                ov.VisibleChanged += OvOnVisibleChanged;
                ov.Disposed += OvOnDisposed;
            }

            private void OvOnVisibleChanged(object sender, EventArgs eventArgs)
            {
                // Copies the original's visibility to the copy. When both are SimpleFeatureOverlay
                // instances, it also copies the original's RenderStyle onto the copy.
                _overlay.Visible = ((Overlay)sender).Visible;
                var sovParent = _overlay as SimpleFeatureOverlay;
                var sovHighlight = _ovParent as SimpleFeatureOverlay;
                if (sovParent != null && sovHighlight != null)
                    sovParent.RenderStyle = sovHighlight.RenderStyle;
            }

            private void OvOnDisposed(object sender, EventArgs eventArgs)
            {
                // When the original is disposed, the highlight disposes itself, which also removes
                // it from its context.
                Dispose();
            }

            private void OnParentPositionChanged(object sender, EventArgs e)
            {
                _overlay.Position = ((Overlay)sender).Position;
            }

            /// <summary>
            /// Orientation and scaling are copied first, and then the world matrix is taken from
            /// the original.
            /// </summary>
            private void OnParentMatrixChanged(object sender, EventArgs e)
            {
                var ov = (Overlay)sender;
                _overlay.Orientation = ov.Orientation;
                _overlay.Scaling = ov.Scaling;
                _overlay.SetWorldMatrixFromOtherOverlay(ov);
            }

            #region IDisposable Members

            /// <summary>
            /// Unsubscribes before base disposal. A second call finds _ovParent null and skips this
            /// block.
            /// </summary>
            public override void Dispose()
            {
                if (_ovParent != null)
                {
                    _ovParent.PositionChanged -= OnParentPositionChanged;
                    _ovParent.MatrixChanged -= OnParentMatrixChanged;
                    _ovParent.VisibleChanged -= OvOnVisibleChanged;
                    _ovParent.Disposed -= OvOnDisposed;
                }
                base.Dispose();
                _ovParent = null;
            }

            #endregion
        }

        /// <summary>
        /// This is an extension of the Highlight class.
        /// It is responsible for generating a coordinate system when
        /// the user wants to manipulate an overlay.
        /// </summary>
        public class CoordinateAxes : Highlight
        {
            /// <summary>
            /// The first three fields are the scaling boxes and the last three the rotation lines.
            /// _overlay is the manipulated overlay, which this highlight does not dispose.
            /// </summary>
            private Overlay _ovAxisOne, _ovAxisTwo, _ovAxisThree, _ovAxisX, _ovAxisY, _ovAxisZ;
            private bool _bShowScaleLines, _bShowRotateLines;

            /// <summary>
            /// changes visibility for the scaling axes
            /// </summary>
            public bool ShowScaleLines
            {
                get { return _bShowScaleLines; }
                set
                {
                    _bShowScaleLines = value;
                    UpdateVisibilities();
                }
            }

            /// <summary>
            /// changes visibility for the rotate axes
            /// </summary>
            public bool ShowRotateLines
            {
                get { return _bShowRotateLines; }
                set
                {
                    _bShowRotateLines = value;
                    UpdateVisibilities();
                }
            }

            /// <summary>
            /// The manipulated overlay is passed as the base overlay, so Visible and Color on this
            /// highlight act on that overlay. Axis sizes are computed once here and again on every
            /// position or matrix change.
            /// </summary>
            internal CoordinateAxes(Overlay bbObject, Overlay axis1, Overlay axis2, Overlay axis3, Overlay axisX, Overlay axisY, Overlay axisZ, EventHandler ehDisposed)
                : base(null, bbObject, null, ehDisposed)
            {
                _ovAxisOne = axis1;
                _ovAxisTwo = axis2;
                _ovAxisThree = axis3;

                _ovAxisX = axisX;
                _ovAxisY = axisY;
                _ovAxisZ = axisZ;

                // Both groups start visible. The setters already apply visibility, so the
                // following call repeats it.
                ShowScaleLines = ShowRotateLines = true;
                UpdateVisibilities();
                UpdateCoordinateSystem(this, EventArgs.Empty);
                _overlay.PositionChanged += UpdateCoordinateSystem;
                _overlay.MatrixChanged += UpdateCoordinateSystem;
            }

            /// <summary> 
            /// Show / Hide depending on the settings of ShowRotateLines and ShowScaleLines
            /// </summary> 
            private void UpdateVisibilities()
            {
                if (_ovAxisOne != null)
                    _ovAxisOne.Visible = ShowScaleLines;
                if (_ovAxisTwo != null)
                    _ovAxisTwo.Visible = ShowScaleLines;
                if (_ovAxisThree != null)
                    _ovAxisThree.Visible = ShowScaleLines;
                if (_ovAxisX != null)
                    _ovAxisX.Visible = ShowRotateLines;
                if (_ovAxisY != null)
                    _ovAxisY.Visible = ShowRotateLines;
                if (_ovAxisZ != null)
                    _ovAxisZ.Visible = ShowRotateLines;
            }

            /// <summary> 
            /// Update position and size of rotate / scale lines according to the size of
            /// the manipulated overlay
            /// </summary> 
            private void UpdateCoordinateSystem(object sender, EventArgs eventArgs)
            {
                // The defaults of 5 are overwritten right away by the block below.
                float fLongestSideLength = 5.0f;
                float fWidthHalf = 5.0f, fDepthHalf = 5.0f, fHeightHalf = 5.0f;
                float fLineLenght = 0.1f;
                {
                    // fLongestSideLength is the mean of the three dimensions. Height 20, width 10
                    // and depth 6 give 12, so each rotation line is scaled to 36.
                    fLongestSideLength = (_overlay.Height + _overlay.Width + _overlay.Depth) / 3.0f;
                    fWidthHalf = _overlay.Width / 2.0f;
                    // With Y as the up axis, the second box takes the full height and the third
                    // half the depth. With Z as up, the second takes half the depth and the third
                    // the full height. With the numbers above and Y up, the three boxes get 5, 20
                    // and 3.
                    fDepthHalf = Location.UpAxis == CoordinateSystemAxis.Y ? _overlay.Height : _overlay.Depth / 2.0f;
                    fHeightHalf = Location.UpAxis == CoordinateSystemAxis.Y ? _overlay.Depth / 2.0f : _overlay.Height;
                }

                // Each scaling box becomes a bar 0.1 thick, sized along one axis, placed at a copy
                // of the overlay position and oriented like the overlay.
                if (_ovAxisOne != null)
                {
                    _ovAxisOne.Position = new Location(_overlay.Position);
                    _ovAxisOne.Scaling = new Vector3(fWidthHalf, fLineLenght, fLineLenght);
                    _ovAxisOne.Orientation = _overlay.Orientation;
                    _ovAxisOne.SetWorldMatrixFromOtherOverlay(_overlay);
                }
                if (_ovAxisTwo != null)
                {
                    _ovAxisTwo.Position = new Location(_overlay.Position);
                    _ovAxisTwo.Scaling = new Vector3(fLineLenght, fDepthHalf, fLineLenght);
                    _ovAxisTwo.Orientation = _overlay.Orientation;
                    _ovAxisTwo.SetWorldMatrixFromOtherOverlay(_overlay);
                }
                if (_ovAxisThree != null)
                {
                    _ovAxisThree.Position = new Location(_overlay.Position);
                    _ovAxisThree.Scaling = new Vector3(fLineLenght, fLineLenght, fHeightHalf);
                    _ovAxisThree.Orientation = _overlay.Orientation;
                    _ovAxisThree.SetWorldMatrixFromOtherOverlay(_overlay);
                }
                // Each rotation line is scaled along its own axis by three times the mean side.
                // The X line keeps the overlay's X and Z orientation, and the Y line gets no
                // rotation.
                if (_ovAxisX != null)
                {
                    var f = 3 * fLongestSideLength;
                    _ovAxisX.Position = new Location(_overlay.Position);
                    _ovAxisX.Scaling = new Vector3(f, 1, 1);
                    _ovAxisX.Orientation = new Vector3(_overlay.Orientation.X, 0, _overlay.Orientation.Z);
                    _ovAxisX.SetWorldMatrixFromOtherOverlay(_overlay);
                }
                if (_ovAxisY != null)
                {
                    var f = 3 * fLongestSideLength;
                    _ovAxisY.Position = new Location(_overlay.Position);
                    _ovAxisY.Scaling = new Vector3(1, f, 1);
                    _ovAxisY.Orientation = new Vector3(0, 0, 0);
                    _ovAxisY.SetWorldMatrixFromOtherOverlay(_overlay);
                }
                if (_ovAxisZ != null)
                {
                    var f = 3 * fLongestSideLength;
                    _ovAxisZ.Position = new Location(_overlay.Position);
                    _ovAxisZ.Scaling = new Vector3(1, 1, f);
                    // The second assignment replaces the first, so the Z line ends up with the
                    // overlay's X and Y orientation.
                    _ovAxisZ.Orientation = new Vector3(0, 0, _overlay.Orientation.Z);
                    _ovAxisZ.Orientation = new Vector3(_overlay.Orientation.X, _overlay.Orientation.Y, 0);
                    _ovAxisZ.SetWorldMatrixFromOtherOverlay(_overlay);
                }
            }

            #region IDisposable Members

            /// <summary>
            /// _overlay is unsubscribed and set to null before base.Dispose, so the manipulated
            /// overlay survives. Only the six axis overlays are disposed.
            /// </summary>
            public override void Dispose()
            {
                if (_overlay != null)
                {
                    _overlay.PositionChanged -= UpdateCoordinateSystem;
                    _overlay.MatrixChanged -= UpdateCoordinateSystem;
                    _overlay = null;
                }
                if (_ovAxisOne != null)
                {
                    _ovAxisOne.Dispose();
                    _ovAxisOne = null;
                }
                if (_ovAxisTwo != null)
                {
                    _ovAxisTwo.Dispose();
                    _ovAxisTwo = null;
                }
                if (_ovAxisThree != null)
                {
                    _ovAxisThree.Dispose();
                    _ovAxisThree = null;
                }
                if (_ovAxisX != null)
                {
                    _ovAxisX.Dispose();
                    _ovAxisX = null;
                }
                if (_ovAxisY != null)
                {
                    _ovAxisY.Dispose();
                    _ovAxisY = null;
                }
                if (_ovAxisZ != null)
                {
                    _ovAxisZ.Dispose();
                    _ovAxisZ = null;
                }
                base.Dispose();
            }

            #endregion
        }

        /// <summary> 
        /// This is an extension of the Highlight class.
        /// It creates a sphere at a given overlay position at ground level
        /// See the AddGroundPositionHighlight in HighlightingContext for more details.
        /// </summary> 
        public class GroundPositionHighlight : Highlight
        {
            /// <summary>
            /// The overlay whose ground position is shown. The base _overlay holds the sphere, and
            /// _line holds the connecting line.
            /// </summary>
            private Overlay _ovParent;
            private Line _line;
            /// <summary>
            /// The model is kept for the ray cast repeated on each move.
            /// </summary>
            private readonly CityModel _model;

            /// <summary> 
            /// There are cases which makes it necessary to temporarily disable the ground position highlight
            /// for an already existing ground position highlight.
            /// Example: A helipad edit, user attaches a building to a gimbal and does somethind with the
            /// coordinatesystem while the building is attached. 
            /// You want to no more reposition of this highlight until it is detached. 
            /// </summary> 
            private bool _active; // only if a ground position highlight is active the highlight is repositioned by linked overlay

            /// <summary>
            /// Switching from off to on repositions the highlight at once. Switching off freezes
            /// the sphere and line where they are.
            /// </summary>
            public bool Active
            {
                get { return _active; }
                set
                {
                    var bWasActive = _active;
                    _active = value;
                    if (!bWasActive & value) // when activated we force to update the position once 
                        OnParentPositionChanged(_ovParent, null);
                }
            }

            internal GroundPositionHighlight(Overlay ov, CityModel model, Overlay ovGroundPosition, Line line, object geometry, EventHandler ehDisposed)
                : base(null, ovGroundPosition, geometry, ehDisposed)
            {
                _ovParent = ov; // here we assume that ov is a real instance, not a copy
                _line = line;
                _model = model;
                ov.PositionChanged += OnParentPositionChanged;
                _active = true;
            }

            /// <summary>
            /// Repeats the creation-time downward cast at each move of the followed overlay.
            /// </summary>
            private void OnParentPositionChanged(object sender, EventArgs e)
            {
                if (!Active)
                    return;
                var loc = new Location(new GeoVector3(_ovParent.Position.Geo.X, _ovParent.Position.Geo.Y, _model.BoundingBox.LeftUpperFront.Geo.Z));
                float fDistance;
                var bVisible = _ovParent.Visible;
                _ovParent.Visible = false;
                var id = _model.Collision(loc, Location.UpAxis == CoordinateSystemAxis.Y ? new Vector3(0, -1, 0) : new Vector3(0, 0, -1), CollideAll, out fDistance);
                _ovParent.Visible = bVisible;

                if (id != null)
                {
                    _overlay.Position = new Location(loc.Geo.X, loc.Geo.Y, loc.Geo.Z - Convert.ToDecimal(fDistance));
                    // The sphere and line are shown only when the ground point differs from the
                    // overlay position, so an overlay standing exactly on the ground shows no
                    // marker.
                    var v = _overlay.Position.Model != _ovParent.Position.Model;
                    _overlay.Visible = v;
                    _line.Points = new List<Vector3> { _overlay.Position.Model, _ovParent.Position.Model };
                    _line.Visible = v;
                    return;
                }
                // Without a ground hit, the marker and line are hidden and the sphere moves to the
                // overlay's position.
                _overlay.Position = _ovParent.Position;
                _overlay.Visible = false;
                _line.Visible = false;
            }

            #region IDisposable Members

            /// <summary>
            /// The sphere goes with base disposal. The line is disposed here because the base does
            /// not hold it.
            /// </summary>
            public override void Dispose()
            {
                if (_ovParent != null)
                {
                    _ovParent.PositionChanged -= OnParentPositionChanged;
                }
                base.Dispose();
                _ovParent = null;
                if (_line != null)
                {
                    _line.Dispose();
                    _line = null;
                }
            }

            #endregion
        } 
        #endregion
    }
}
