/*
 * Keeps the overlay collections and a pool of shared geometry prototypes, and owns their teardown
 * and memory trimming. The constructor registers the instance as OverlayPrototype's static manager
 * and creates the collections. When an overlay raises its disposal event, OnOverlayDisposed takes
 * it out of the matching collection. That handler also disposes the overlay's prototype once its
 * reference count reaches zero. Dispose takes everything down under lock(this), with _bDisposing
 * raised first so that overlay events are ignored meanwhile; the memory-pressure interface methods
 * all funnel into FreeUnusedMemory. The static builders add a wireframe line-list buffer around
 * the solid box prototypes, and BuildComplexGeometry shifts a mesh so that its first vertex
 * becomes the origin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Loader;
using MelnoNo.BasicRuntime.Overlays.Import;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.BasicRuntime.Utils;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SlimMath;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using Point = System.Drawing.Point;
using Shared.Classes;
using Shared.CCF3;

namespace MelnoNo.BasicRuntime.Overlays
{
    internal partial class OverlayManager : IOverlayManager, IMemoryUsageManager, IOverlayFactory, IOverlayGridManager, IOverlayRenderManager
    {
        private readonly BasicRuntime _runtime;
        /// <summary>
        /// Not readonly because Dispose sets it to null.
        /// </summary>
        private BlockManager _blockManager;
        internal readonly PoiService _poiService;
        private OverlayImporter _importer;
        /// <summary>
        /// While true, OnOverlayDisposed returns at once, so Dispose can dispose overlays without
        /// the handler removing entries from the lists being enumerated.
        /// </summary>
        private bool _bDisposing;
        private bool _bDisposed;

        private const string CoordinateAxisXLineName = "CoordinateAxisXLineGeometry";
        private const string CoordinateAxisYLineName = "CoordinateAxisYLineGeometry";
        private const string CoordinateAxisZLineName = "CoordinateAxisZLineGeometry";
        private const string BoxCenterName = "BoxCenterGeometry";
        private const string BoxLowerFrontLeftName = "BoxLowerFrontLeftGeometry";
        private const string BoxLowerCenterName = "BoxLowerCenterGeometry";
        private const string BorderedBoxCenterName = "BorderedBoxCenterGeometry";
        private const string BorderedBoxLowerFrontLeftName = "BorderedBoxLowerFrontLeftGeometry";
        private const string BorderedBoxLowerCenterName = "BorderedBoxLowerCenterGeometry";
        private const string BoxRealName = "BoxRealGeometry";
        private const string SphereName = "SphereGeometry";
        private const string CircleName = "CircleGeometry";
        private const string CylinderName = "CylinderGeometry";
        private const string ShapePrefix = "ShapeOverlay_";
        private const string WktPrefix = "WKTOverlay_";
        private const string GeometryPrefix = "GEOMETRYOverlay_";
        public const float DefaultLineWidth = 0.1f;

        /// <summary>
        /// Keyed by prototype name: OnOverlayDisposed and DisposePrototype remove entries by
        /// Prototype.Name, and FreeUnusedMemory walks the values to trim large prototypes.
        /// </summary>
        private IDictionary<string, OverlayPrototype> _dicGeometryPool;
        private int _iStockOverlayCounter;
        private const bool WriteColorInformationInVertexbuffer = false;
        private IDictionary<GlobalGridIdx, OverlayGrid> _dicGrid;
        private IDictionary<object, OverlayGrid> _dicGridWithLazy;
        private IList<OverlayGrid> _listGhostGrids;
        private bool _bDoingBulkInsertInGrid;
        private bool _bDoingBulkManipulation;
        private Dictionary<OverlayGrid, List<Triple<Overlay, GlobalGridIdx, bool>>> _dicBulkManipulated;
        private bool _bOverlayRemovedInBulkUpdate;
        /// <summary>
        /// The constructor sizes both per-variant arrays to VariantCount + 1, so every index from 0
        /// to VariantCount is valid.
        /// </summary>
        private readonly int[] _arrOverlaysOnVariant;
        private readonly int[] _arrLazysOnVariant;
        private IDictionary<string, OverlayPrototype> _dicImplicitPrototypes;
        private readonly string _strOverlayTempPath;
        private List<Overlay> _listStaticOverlays;
        /// <summary>
        /// Keyed by the pair (prototype name, overlay name), the same pair OnOverlayDisposed builds
        /// for removal, so equal overlay names under different prototypes are separate entries.
        /// </summary>
        private Dictionary<Pair<string>, Overlay> _dicDynamicOverlaysByName;
        /// <summary>
        /// Holds both Stock and Vector overlays; OnOverlayDisposed removes either kind from this
        /// one list.
        /// </summary>
        private List<Overlay> _listStockOverlays;
        private IDictionary<OverlayGrid, OverlayGrid> _dicRevisableGrid;
        private IDictionary<OverlayGrid, OverlayGrid> _dicOldRevisablesGrid;
        private readonly RecentlyRenderedSomething _recentlyRenderedSomething;
        private readonly Camera _camera;
        private bool _bInRefreshRasterData;
        private bool _bFillingRevisibles;
        internal Matrix _lastWorldMatrix;

        internal BasicRuntime Runtime
        {
            get { return _runtime; }
        }

        public int VariantCount { get; private set; }

        public event EventHandler DynamicOverlaysUpdated;

        private readonly object _lockObjBulkInsert = new object();
        public object VisibleRasterRenderLock = new object();
        private IList<OverlayGrid> _listVisibleRaster = new List<OverlayGrid>();

        #region constructor/destructor
        internal OverlayManager(BasicRuntime runtime, BlockManager blockManager, Camera camera, int iVariantCount)
        {
            // Set before anything else. Because the static field holds a single reference, the
            // most recently constructed manager is the one referenced; Dispose sets it back to
            // null.
            OverlayPrototype.s_OverlayManager = this;
            _runtime = runtime;
            _blockManager = blockManager;
            // The block manager must already have a loaded model here, since both this service and
            // the temp path are read from blockManager.ModelLoader.Model.
            _poiService = _blockManager.ModelLoader.Model.ServiceManager.TryActivateService<PoiService>();
            _camera = camera;
            VariantCount = iVariantCount;
            // For example, 3 variants give arrays of 4 slots, indices 0 to 3.
            _arrOverlaysOnVariant = new int[VariantCount + 1];
            _arrLazysOnVariant = new int[VariantCount + 1];
            _dicGeometryPool = new Dictionary<string, OverlayPrototype>();
            _dicDynamicOverlaysByName = new Dictionary<Pair<string>, Overlay>();
            _listStaticOverlays = new List<Overlay>();
            _listStockOverlays = new List<Overlay>();
            _dicGrid = new Dictionary<GlobalGridIdx, OverlayGrid>();
            _dicImplicitPrototypes = new Dictionary<string, OverlayPrototype>();
            _listGhostGrids = new List<OverlayGrid>();
            _importer = new OverlayImporter();
            _recentlyRenderedSomething = new RecentlyRenderedSomething();
            _dicRevisableGrid = new Dictionary<OverlayGrid, OverlayGrid>();
            // Texture and material rendering both start switched on.
            RenderOverlayTextures = RenderOverlayMaterials = true;
            // Plain string concatenation, so the working directory must already end in a backslash
            // for the temp folder to land inside it.
            _strOverlayTempPath = blockManager.ModelLoader.Model.WorkingDirectory + @"overlays\temp";
        }

        /// <summary>
        /// Only raises the flag; nothing is released here. It does nothing once Dispose has
        /// finished.
        /// </summary>
        internal void BeginDisposing()
        {
            if(_bDisposed) return;
            _bDisposing = true;
        }

        internal void Dispose()
        {
            // A second Dispose call returns immediately, so teardown runs once.
            if(_bDisposed) return;
            // Raises the flag before any overlay is disposed below, so their disposal events are
            // ignored rather than editing collections mid-loop.
            if(!_bDisposing) BeginDisposing();
            // Uses the same lock as OnOverlayDisposed, FreeUnusedMemory and DisposePrototype, so
            // none of them sees the collections half torn down.
            lock (this)
            {
                // Dispose geometry instances
                if (_dicGridWithLazy != null)
                {
                    // The lazy-grid map and ghost-grid list are only emptied, not disposed.
                    _dicGridWithLazy.Clear();
                    _dicGridWithLazy = null;
                }
                if (_listGhostGrids != null)
                {
                    _listGhostGrids.Clear();
                    _listGhostGrids = null;
                }
                if (_listStaticOverlays != null)
                {
                    // Static, stock and dynamic overlays are each disposed before their collection
                    // is cleared.
                    foreach (var overlay in _listStaticOverlays)
                        overlay.Dispose();
                    _listStaticOverlays.Clear();
                    _listStaticOverlays = null;
                }
                if (_listStockOverlays != null)
                {
                    foreach (var overlay in _listStockOverlays)
                        overlay.Dispose();
                    _listStockOverlays.Clear();
                    _listStockOverlays = null;
                }
                if (_dicDynamicOverlaysByName != null)
                {
                    foreach (var overlay in _dicDynamicOverlaysByName.Values)
                        overlay.Dispose();
                    _dicDynamicOverlaysByName.Clear();
                    _dicDynamicOverlaysByName = null;
                }
                if (_dicImplicitPrototypes != null)
                {
                    _dicImplicitPrototypes.Clear();
                    _dicImplicitPrototypes = null;
                }

                // Dispose geometry pool
                if (_dicGeometryPool != null)
                {
                    // Each prototype is disposed inside its own try block, so one failure is
                    // logged as a warning and the rest of the pool is still released.
                    foreach (OverlayPrototype prototype in _dicGeometryPool.Values)
                    {
                        try
                        {
                            prototype.Dispose();
                        }
                        catch (Exception ex)
                        {
                            LogManager.GetLogger(GetType()).Warn("Failed to dispose OverlayPrototype", ex);
                        }
                    }
                    _dicGeometryPool.Clear();
                    _dicGeometryPool = null;
                }

                // Release grid
                if (_dicGrid != null)
                {
                    // The grid map is dropped without disposing its grids.
                    _dicGrid.Clear();
                    _dicGrid = null;
                }

                // Clears the back-reference set in the constructor; the flags below then make
                // later Dispose or BeginDisposing calls return early.
                OverlayPrototype.s_OverlayManager = null;
                _importer = null;
                _blockManager = null;
                _bDisposing = false;
                _bDisposed = true;
            }
        }
        #endregion
        
        /// <summary>
        /// Releases triangle data from large prototypes only. A prototype qualifies when its Parts
        /// are set and VertexCount is at least 1024. At 1024 vertices, ClearTriangles runs on every
        /// part in every list; at 1023, the prototype is left alone. It must not run after Dispose,
        /// which sets the pool to null.
        /// </summary>
        internal void FreeUnusedMemory()
        {
            lock (this)
            {
                foreach (var prot in _dicGeometryPool.Values)
                {
                    // Prototypes without parts are skipped before their vertex count is read.
                    if(prot.Parts == null) continue;
                    if (prot.VertexCount >= 1024)
                    {
                        foreach (var list in prot.Parts.Values)
                        {
                            foreach (var part in list)
                            {
                                part.ClearTriangles();
                            }
                        }
                    }
                }
            }
        }

        private void OnOverlayDisposed(object sender, EventArgs args)
        {
            // During or after Dispose the collections are handled there, so the event is ignored.
            if(_bDisposing || _bDisposed) return;
            Overlay overlay = (Overlay)sender;
            // Unsubscribes first, so a repeated event from the same overlay does not run this
            // again.
            overlay.Disposed -= OnOverlayDisposed;
            bool b = false;
            lock (this)
            {
                // Removes the overlay from the collection that matches its Kind; any other kind
                // touches no collection.
                switch (overlay.Kind)
                {
                    case Overlay.OverlayKind.Static:
                        b |= _listStaticOverlays.Remove(overlay);
                        break;
                    case Overlay.OverlayKind.Dynamic:
                        // Rebuilds the same (prototype name, overlay name) key used by
                        // _dicDynamicOverlaysByName.
                        b |= _dicDynamicOverlaysByName.Remove(new Pair<string>(overlay.Prototype.Name, overlay.Name));
                        break;
                    case Overlay.OverlayKind.Stock:
                    case Overlay.OverlayKind.Vector:
                        b |= _listStockOverlays.Remove(overlay);
                        break;
                }
                // A reference count of zero or below takes the prototype out of the pool and
                // disposes it.
                if (overlay.Prototype.RefCount <= 0)
                {
                    _dicGeometryPool.Remove(overlay.Prototype.Name);
                    overlay.Prototype.Dispose();
                }
                // Called whether or not the prototype was just disposed.
                overlay.Prototype.OnOverlayRemoved(overlay);
            }
        }

        /// <summary>
        /// Only the pool removal holds the manager lock; the prototype's Dispose runs after the
        /// lock is released.
        /// </summary>
        internal void DisposePrototype(OverlayPrototype prototype)
        {
            lock (this)
                _dicGeometryPool.Remove(prototype.Name);
            prototype.Dispose();
        }

        public void UseMemoryMode(MemoryUsageMode newmode, MemoryUsageMode oldmode)
        {
            // Trims only when moving to a higher mode by the enum's underlying value; moving to an
            // equal or lower mode does nothing.
            if (newmode > oldmode)
            {
                FreeUnusedMemory();
            }
        }

        public void ClearCaches()
        {
            // Same trimming pass as a memory-mode increase.
            FreeUnusedMemory();
        }

        public void UseLessMemory(Func<bool> freeMoreMemory)
        {
            // The freeMoreMemory callback is never invoked; one trimming pass runs regardless of
            // what it would return.
            FreeUnusedMemory();
        }

        private static OverlayPrototype BuildBorderedBoxCenterGeometry(GraphicsDevice dxDevice, string strName)
        {
            // Builds the solid centred box first, then adds a wireframe of the unit cube from -0.5
            // to 0.5 on every axis.
            OverlayPrototype prototype = BuildBoxCenterGeometry(dxDevice, strName);

            // Corner numbering shared by all bordered builders: index = 4 × upper + 2 × right +
            // back. For example, 0 is left lower front (-0.5,-0.5,0.5) and 7 is right upper back
            // (0.5,0.5,-0.5).
            VertexPositionColor[] vertices = new VertexPositionColor[8];
            vertices[0] = new VertexPositionColor(new Vector3(-0.5f, -0.5f, 0.5f), Color.White);
            vertices[1] = new VertexPositionColor(new Vector3(-0.5f, -0.5f, -0.5f), Color.White);
            vertices[2] = new VertexPositionColor(new Vector3(0.5f, -0.5f, 0.5f), Color.White);
            vertices[3] = new VertexPositionColor(new Vector3(0.5f, -0.5f, -0.5f), Color.White);

            vertices[4] = new VertexPositionColor(new Vector3(-0.5f, 0.5f, 0.5f), Color.White);
            vertices[5] = new VertexPositionColor(new Vector3(-0.5f, 0.5f, -0.5f), Color.White);
            vertices[6] = new VertexPositionColor(new Vector3(0.5f, 0.5f, 0.5f), Color.White);
            vertices[7] = new VertexPositionColor(new Vector3(0.5f, 0.5f, -0.5f), Color.White);

            // Create a vertex buffer to draw these triangles on Xbox and
            // Windows.
            VertexBuffer vb = new VertexBuffer(dxDevice, vertices.Length * VertexPositionColor.SizeInBytes,
                                               BufferUsage.None);
            // The buffer was sized as 8 × VertexPositionColor.SizeInBytes, exactly the array
            // copied here.
            vb.SetData(vertices);

            // First define the index buffer, which is the order in which
            // the vertices will be drawn.
            short[] triIndices =
                {
                    0, 1, 1, 5, 4, 5, 0, 4,
                    2, 3, 3, 7, 6, 7, 2, 6,
                    0, 2, 4, 6, 5, 7, 1, 3
                };

            // Create an index buffer to draw the triangles on Xbox and
            // Windows.
            IndexBuffer ib = new IndexBuffer(dxDevice, triIndices.Length * 2, BufferUsage.Points, IndexElementSize.SixteenBits);
            // The 24 sixteen-bit indices take 48 bytes, matching the Length × 2 size. Read in
            // pairs they give 12 edges: row one traces the left face (0-1, 1-5, 5-4, 4-0), row two
            // the right face, and row three joins left to right.
            ib.SetData(triIndices);

            // The declaration must match VertexPositionColor, the type the vertex buffer was
            // filled with.
            VertexDeclaration vd = new VertexDeclaration(dxDevice, VertexPositionColor.VertexElements);

            // Create an OverlayGeometryBuffer to control the buffer
            var geomBuffer = new OverlayGeometryBuffer(typeof(VertexPositionColor), vertices.Length, triIndices.Length);
            // The outline uses buffer id 1; the prototype's Buffers and Parts are both keyed by
            // this id.
            geomBuffer.Id = new OverlayPrototype.IdxBuf(1);
            geomBuffer.Vertices = vb;
            geomBuffer.Indices = ib;
            geomBuffer.Transformation = Matrix.Identity;
            geomBuffer.VertexDeclaration = vd;
            prototype.Buffers.Add(geomBuffer.Id, geomBuffer);

            // Create a geometry part
            var geomPart = new OverlayGeometryPart(geomBuffer, PrimitiveType.LineList, 8, 12, new OverlayPrototype.IdxPart(geomBuffer.Id, 0));
            // The part draws 8 vertices as 12 line primitives, one per cube edge, so these counts
            // must stay in step with the index array.
            List<OverlayGeometryPart> list = new List<OverlayGeometryPart>(1);
            list.Add(geomPart);
            prototype.Parts.Add(geomBuffer.Id, list);

            return prototype;
        }

        private static OverlayPrototype BuildBorderedBoxLowerFrontLeftGeometry(GraphicsDevice dxDevice, string strName)
        {
            // Same outline, but the cube spans 0 to 1 on every axis, so the origin is corner
            // vertex 1 instead of the centre.
            OverlayPrototype prototype = BuildBoxLowerFrontLeftGeometry(dxDevice, strName);

            VertexPositionColor[] vertices = new VertexPositionColor[8];
            // Numbering matches the centred box; only the coordinate values change from -0.5/0.5
            // to 0/1.
            vertices[0] = new VertexPositionColor(new Vector3(0f, 0f, 1f), Color.White);
            vertices[1] = new VertexPositionColor(new Vector3(0f, 0f, 0f), Color.White);
            vertices[2] = new VertexPositionColor(new Vector3(1f, 0f, 1f), Color.White);
            vertices[3] = new VertexPositionColor(new Vector3(1f, 0f, 0f), Color.White);

            vertices[4] = new VertexPositionColor(new Vector3(0f, 1f, 1f), Color.White);
            vertices[5] = new VertexPositionColor(new Vector3(0f, 1f, 0f), Color.White);
            vertices[6] = new VertexPositionColor(new Vector3(1f, 1f, 1f), Color.White);
            vertices[7] = new VertexPositionColor(new Vector3(1f, 1f, 0f), Color.White);

            // Create a vertex buffer to draw these triangles on Xbox and
            // Windows.
            VertexBuffer vb = new VertexBuffer(dxDevice, vertices.Length * VertexPositionColor.SizeInBytes,
                                               BufferUsage.None);
            // Same vertex upload as the centred version.
            vb.SetData(vertices);

            // First define the index buffer, which is the order in which
            // the vertices will be drawn.
            short[] triIndices =
                {
                    0, 1, 1, 5, 4, 5, 0, 4,
                    2, 3, 3, 7, 6, 7, 2, 6,
                    0, 2, 4, 6, 5, 7, 1, 3
                };

            // Create an index buffer to draw the triangles on Xbox and
            // Windows.
            IndexBuffer ib = new IndexBuffer(dxDevice, triIndices.Length * 2, BufferUsage.Points, IndexElementSize.SixteenBits);
            // Same 12-edge index pattern, valid because the corner numbering is unchanged.
            ib.SetData(triIndices);

            VertexDeclaration vd = new VertexDeclaration(dxDevice, VertexPositionColor.VertexElements);

            // Create an OverlayGeometryBuffer to control the buffer
            OverlayGeometryBuffer geomBuffer = new OverlayGeometryBuffer(typeof(VertexPositionColor), vertices.Length, triIndices.Length);
            // Buffer id 1 and part index 0 again, as in the other bordered builders.
            geomBuffer.Id = new OverlayPrototype.IdxBuf(1);
            geomBuffer.Vertices = vb;
            geomBuffer.Indices = ib;
            geomBuffer.Transformation = Matrix.Identity;
            geomBuffer.VertexDeclaration = vd;
            prototype.Buffers.Add(geomBuffer.Id, geomBuffer);

            // Create a geometry part
            OverlayGeometryPart geomPart = new OverlayGeometryPart(geomBuffer, PrimitiveType.LineList, 8, 12, new OverlayPrototype.IdxPart(geomBuffer.Id, 0));
            List<OverlayGeometryPart> list = new List<OverlayGeometryPart>(1);
            list.Add(geomPart);
            prototype.Parts.Add(geomBuffer.Id, list);

            return prototype;
        }

        private static OverlayPrototype BuildBorderedBoxLowerCenterGeometry(GraphicsDevice dxDevice, string strName)
        {
            // Centred on the two horizontal axes and spanning 0 to 1 along the up axis, so the box
            // rests on its base.
            OverlayPrototype prototype = BuildBoxLowerCenterGeometry(dxDevice, strName);

            VertexPositionColor[] vertices = new VertexPositionColor[8];
            // With Y up, y spans 0 to 1 and x and z are centred. For any other up axis, z spans 0
            // to 1 and x and y are centred. In that branch z = 1 fills the even (front) slots,
            // keeping the shared numbering.
            if (Location.UpAxis == CoordinateSystemAxis.Y)
            {
                vertices[0] = new VertexPositionColor(new Vector3(-0.5f, 0f, 0.5f), Color.White);
                vertices[1] = new VertexPositionColor(new Vector3(-0.5f, 0f, -0.5f), Color.White);
                vertices[2] = new VertexPositionColor(new Vector3(0.5f, 0f, 0.5f), Color.White);
                vertices[3] = new VertexPositionColor(new Vector3(0.5f, 0f, -0.5f), Color.White);

                vertices[4] = new VertexPositionColor(new Vector3(-0.5f, 1f, 0.5f), Color.White);
                vertices[5] = new VertexPositionColor(new Vector3(-0.5f, 1f, -0.5f), Color.White);
                vertices[6] = new VertexPositionColor(new Vector3(0.5f, 1f, 0.5f), Color.White);
                vertices[7] = new VertexPositionColor(new Vector3(0.5f, 1f, -0.5f), Color.White);
            }
            else
            {
                vertices[0] = new VertexPositionColor(new Vector3(-0.5f, -0.5f, 1f), Color.White);
                vertices[1] = new VertexPositionColor(new Vector3(-0.5f, -0.5f, 0f), Color.White);
                vertices[2] = new VertexPositionColor(new Vector3(0.5f, -0.5f, 1f), Color.White);
                vertices[3] = new VertexPositionColor(new Vector3(0.5f, -0.5f, 0f), Color.White);

                vertices[4] = new VertexPositionColor(new Vector3(-0.5f, 0.5f, 1f), Color.White);
                vertices[5] = new VertexPositionColor(new Vector3(-0.5f, 0.5f, 0f), Color.White);
                vertices[6] = new VertexPositionColor(new Vector3(0.5f, 0.5f, 1f), Color.White);
                vertices[7] = new VertexPositionColor(new Vector3(0.5f, 0.5f, 0f), Color.White);
            }


            // Create a vertex buffer to draw these triangles on Xbox and
            // Windows.
            VertexBuffer vb = new VertexBuffer(dxDevice, vertices.Length * VertexPositionColor.SizeInBytes,
                                               BufferUsage.None);
            // Filled from whichever branch ran above.
            vb.SetData(vertices);

            // First define the index buffer, which is the order in which
            // the vertices will be drawn.
            short[] triIndices =
                {
                    0, 1, 1, 5, 4, 5, 0, 4,
                    2, 3, 3, 7, 6, 7, 2, 6,
                    0, 2, 4, 6, 5, 7, 1, 3
                };

            // Create an index buffer to draw the triangles on Xbox and
            // Windows.
            IndexBuffer ib = new IndexBuffer(dxDevice, triIndices.Length * 2, BufferUsage.Points, IndexElementSize.SixteenBits);
            // One index array serves both branches because both keep the same corner numbering.
            ib.SetData(triIndices);

            VertexDeclaration vd = new VertexDeclaration(dxDevice, VertexPositionColor.VertexElements);

            // Create an OverlayGeometryBuffer to control the buffer
            OverlayGeometryBuffer geomBuffer = new OverlayGeometryBuffer(typeof(VertexPositionColor), vertices.Length, triIndices.Length);
            // Same buffer id and part layout as the other outlines.
            geomBuffer.Id = new OverlayPrototype.IdxBuf(1);
            geomBuffer.Vertices = vb;
            geomBuffer.Indices = ib;
            geomBuffer.Transformation = Matrix.Identity;
            geomBuffer.VertexDeclaration = vd;
            prototype.Buffers.Add(geomBuffer.Id, geomBuffer);

            // Create a geometry part
            OverlayGeometryPart geomPart = new OverlayGeometryPart(geomBuffer, PrimitiveType.LineList, 8, 12, new OverlayPrototype.IdxPart(geomBuffer.Id, 0));
            List<OverlayGeometryPart> list = new List<OverlayGeometryPart>(1);
            list.Add(geomPart);
            prototype.Parts.Add(geomBuffer.Id, list);

            return prototype;
        }

        private static OverlayPrototype BuildBorderedBoxRealGeometry(GraphicsDevice dxDevice, BoundingBox3D box, string strName)
        {
            // The outline follows the given box's actual corners instead of a unit cube, layered
            // on the solid prototype from BuildBoxRealGeometry.
            OverlayPrototype prototype = BuildBoxRealGeometry(dxDevice, box, strName);

            SlimMath.Vector3 v = new SlimMath.Vector3();
            VertexPositionColor[] vertices = new VertexPositionColor[8];
            // Each named corner goes into the slot the unit-cube numbering gives it (left/right,
            // lower/upper, front/back), so the shared index array still traces the true edges;
            // SlimToXna.V converts each corner to an XNA vector.
            vertices[0] = new VertexPositionColor(SlimToXna.V(box.vecLeftLowerFront - v), Color.White);
            vertices[1] = new VertexPositionColor(SlimToXna.V(box.vecLeftLowerBack - v), Color.White);
            vertices[2] = new VertexPositionColor(SlimToXna.V(box.vecRightLowerFront - v), Color.White);
            vertices[3] = new VertexPositionColor(SlimToXna.V(box.vecRightLowerBack - v), Color.White);

            vertices[4] = new VertexPositionColor(SlimToXna.V(box.vecLeftUpperFront - v), Color.White);
            vertices[5] = new VertexPositionColor(SlimToXna.V(box.vecLeftUpperBack - v), Color.White);
            vertices[6] = new VertexPositionColor(SlimToXna.V(box.vecRightUpperFront - v), Color.White);
            vertices[7] = new VertexPositionColor(SlimToXna.V(box.vecRightUpperBack - v), Color.White);

            // Create a vertex buffer to draw these triangles on Xbox and
            // Windows.
            VertexBuffer vb = new VertexBuffer(dxDevice, vertices.Length * VertexPositionColor.SizeInBytes,
                                               BufferUsage.None);
            // Sized for the same 8 corners as the unit-cube outlines.
            vb.SetData(vertices);

            // First define the index buffer, which is the order in which
            // the vertices will be drawn.
            short[] triIndices =
                {
                    0, 1, 1, 5, 4, 5, 0, 4,
                    2, 3, 3, 7, 6, 7, 2, 6,
                    0, 2, 4, 6, 5, 7, 1, 3
                };

            // Create an index buffer to draw the triangles on Xbox and
            // Windows.
            IndexBuffer ib = new IndexBuffer(dxDevice, triIndices.Length * 2, BufferUsage.Points, IndexElementSize.SixteenBits);
            // Same 12-edge pattern as the unit-cube outlines.
            ib.SetData(triIndices);

            VertexDeclaration vd = new VertexDeclaration(dxDevice, VertexPositionColor.VertexElements);

            // Create an OverlayGeometryBuffer to control the buffer
            var geomBuffer = new OverlayGeometryBuffer(typeof(VertexPositionColor), vertices.Length, triIndices.Length);
            // Buffer id 1 with a single part, as in the other bordered builders.
            geomBuffer.Id = new OverlayPrototype.IdxBuf(1);
            geomBuffer.Vertices = vb;
            geomBuffer.Indices = ib;
            geomBuffer.Transformation = Matrix.Identity;
            geomBuffer.VertexDeclaration = vd;
            prototype.Buffers.Add(geomBuffer.Id, geomBuffer);

            // Create a geometry part
            var geomPart = new OverlayGeometryPart(geomBuffer, PrimitiveType.LineList, 8, 12, new OverlayPrototype.IdxPart(geomBuffer.Id, 0));
            List<OverlayGeometryPart> list = new List<OverlayGeometryPart>(1);
            list.Add(geomPart);
            prototype.Parts.Add(geomBuffer.Id, list);

            return prototype;
        }

        /// <summary>
        /// Shifts an arbitrary mesh so its first vertex becomes the origin and reports that vertex
        /// as the placement. For example, (10,0,5), (12,0,5), (10,3,5) become (0,0,0), (2,0,0),
        /// (0,3,0), with position (10,0,5). At least one vertex is required; an empty array throws
        /// at vertexbuffer[0].
        /// </summary>
        private static OverlayPrototype BuildComplexGeometry(GraphicsDevice dxDevice, string strName, Pair<ushort[], int[]> indexbuffer, Vector3[] vertexbuffer, out Location position)
        {
            // we assume the first vertex is inside geometry :)
            Vector3 v = vertexbuffer[0];
            // Every vertex gets white as its colour.
            VertexPositionColor[] vertices = new VertexPositionColor[vertexbuffer.Length];
            for (int i = 0; i < vertices.Length; i++)
                vertices[i] = new VertexPositionColor(vertexbuffer[i] - v, Color.White);

            // The position carries the offset removed from the vertices, so placing the geometry
            // there restores the original coordinates.
            position = new Location(SlimToXna.V(v));
            // Forwards to the overload taking coloured vertices and a buffer usage, passing
            // BufferUsage.None.
            return BuildComplexGeometry(dxDevice, strName, indexbuffer, vertices, BufferUsage.None);
        }
    }
}
