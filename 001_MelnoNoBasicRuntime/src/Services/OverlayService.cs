/*
 * Exposes the city model's overlay features through one service. Creation of lines, primitives,
 * features, rasters and instance copies goes to the line manager and the overlay factory, and CCO
 * saving and loading goes to the CCO manager. The constructor takes these collaborators from the
 * CityModel and re-raises the CCO manager's dynamic and static update events as
 * UserOverlaysUpdated and StaticOverlayUpdated. File imports run on a dedicated worker thread, one
 * at a time; that thread registers the new overlays with the CCO manager and reports the result
 * through ImportFinished. StaticOverlays wraps each static prototype so that all of its overlays
 * can be shown or hidden together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;

using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Loader;
using MelnoNo.BasicRuntime.Lines;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Overlays.Import;
using CityViewer.XML.Types;


using log4net;

using Shared.Classes;
using Shared.XML.CompactCityFeature;

using SlimMath;
using MelnoNo.BasicRuntime.Utils.Xna;

namespace MelnoNo.BasicRuntime.Services
{
	public sealed class OverlayService : FeaturedService
	{
		#region Classes

		/// <summary>
		/// Groups the overlays of one static prototype under a display name so they can be shown or
		/// hidden as a unit, while single instances can still be toggled by name. The list passed
		/// in is kept by reference, not copied.
		/// </summary>
		public class StaticPrototype
		{
			#region Private Fields

			/// <summary>
			/// Cached group visibility. It starts true if any overlay was visible at construction,
			/// and SetInstanceVisibility does not update it.
			/// </summary>
			private bool _visible;
			private readonly List<Overlay> _listOverlays;

			#endregion

			#region Public Properties

			public string Name { get; private set; }

			public bool Visible
			{
				get => _visible;
				set
				{
					// Overlays are only touched when the cached value changes. If
					// SetInstanceVisibility hid one overlay while the group is visible, setting
					// Visible to true again leaves that overlay hidden.
					if (value != _visible)
					{
						SetVisible(value);
					}

					_visible = value;
				}
			}

			#endregion

			#region Public Methods

			/// <summary>
			/// Changes only the first overlay whose Name matches exactly; an unknown name changes
			/// nothing.
			/// </summary>
			public void SetInstanceVisibility(string name, bool bVisible)
			{
				foreach (var overlay in _listOverlays)
				{
					if (overlay.Name == name)
					{
						overlay.Visible = bVisible;
						break;
					}
				}
			}

			#endregion

			#region Constructors

			internal StaticPrototype(OverlayPrototype proto, List<Overlay> list)
			{
				Name = proto.Name;

				// Removes every occurrence of this suffix from the prototype name, giving the name
				// that ToString returns.
				Name = Name.Replace("_static_CCO_Prototype42", "");

				_listOverlays = list;
				// The group counts as visible when at least one overlay is visible. For example,
				// three overlays with one visible gives true, and an empty list gives false.
				foreach (var overlay in list)
				{
					if (overlay.Visible)
					{
						_visible = true;
						break;
					}
				}
			}

			#endregion

			#region Overrides

			public override string ToString()
			{
				return Name;
			}

			#endregion

			#region Private Methods

			private void SetVisible(bool bVisible)
			{
				foreach (var overlay in _listOverlays)
				{
					overlay.Visible = bVisible;
				}
			}

			#endregion
		}

		#endregion

		#region Private Static Fields

		/// <summary>
		/// Collision settings used by both GetOverlayAtPosition overloads when they ray-test the
		/// model.
		/// </summary>
		private static readonly CollisionParam OverlayCollisionParam = new CollisionParam(false, false, false, false, true);
		/// <summary>
		/// Kind given to overlays created from shapefiles, WKT and geometries through the public
		/// creation methods.
		/// </summary>
		private const Overlay.OverlayKind DxfShapeKind = Overlay.OverlayKind.Dynamic;

		#endregion

		#region Private Fields

		private CcoManager _ccoManager;

		private IOverlayFactory _overlayFactory;
		private IOverlayRenderManager _overlayRenderer;
		private LineManager _lineManager;

		/// <summary>
		/// Color index for imports; the worker thread reads it and then increments it once per
		/// import.
		/// </summary>
		private int _iNextColor;
		/// <summary>
		/// Non-null while an import thread runs. BeginImportFromFile refuses to start another
		/// import, and the worker clears the field in its finally block.
		/// </summary>
		private Thread _threadImport;

		#endregion

		#region Public Events

		/// <summary>
		/// event called, if one of the overlay importer threads finished an import. Caution: Event is called on worker thread, not on main thread!
		/// </summary>
		public event EventHandler<EventArgs<OverlayImportInfo>> ImportFinished;

		public event EventHandler UserOverlaysUpdated;
		public event EventHandler StaticOverlayUpdated;

		#endregion

		#region Public Properties

		public ReadOnlyDictionary<OverlayPrototype, IList<Overlay>> Overlays => _ccoManager.DynamicPrototypeOverlays;

		public IList<StaticPrototype> StaticOverlays
		{
			get
			{
				// Builds a new list of wrappers on every read, so wrappers from earlier reads keep
				// their own cached visibility.
				var staticOverlays = _ccoManager.StaticPrototypeOverlays;
				var lstOverlays = new List<StaticPrototype>(staticOverlays.Count);

				foreach (var item in staticOverlays)
				{
					// The tag is filtered by type alone; its IsPoiPrototype value is not
					// consulted.
					if (!(item.Key.Tag is OverlayPrototypePoiServiceTag))
					{
						lstOverlays.Add(new StaticPrototype(item.Key, item.Value));
					}
				}
				return lstOverlays.AsReadOnly();
			}
		}

		/// <summary>
		/// path of user overlay folder
		/// </summary>
		public string UserOverlayFolderPath => _ccoManager.UserOverlayFolderPath;

		#endregion

		#region Constructors

		#region Ctor
		internal OverlayService(CityModel model)
			: base(ModelPermission.Overlay, model)
		{
			// The factory and the renderer are the same OverlayManager instance, seen through two
			// interfaces.
			_overlayFactory = model.OverlayManager;
			_ccoManager = model.CcoManager;
			_overlayRenderer = model.OverlayManager;
			_lineManager = model.LineManager;

			// Forwarding these events means callers only need to subscribe to this service, not to
			// the CCO manager.
			_ccoManager.DynamicOverlaysUpdated += OnDynamicOverlaysUpdated;
			_ccoManager.StaticOverlaysUpdated += OnStaticOverlaysUpdated;
		}
		#endregion

		#endregion

		#region Private Methods

		private void OnDynamicOverlaysUpdated(object sender, EventArgs e)
		{
			UserOverlaysUpdated?.Invoke(this, EventArgs.Empty);
		}

		private void OnStaticOverlaysUpdated(object sender, EventArgs e)
		{
			StaticOverlayUpdated?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region Protected Internal Methods

		protected internal override void Dispose()
		{
			base.Dispose();
			_overlayFactory = null;
			_overlayRenderer = null;
			_lineManager = null;
			_ccoManager = null;
		}
		#endregion

		#region Public Methods

		#region RegisterImporter
		public void RegisterImporter(IEquatable<string> extensions, AbstractReader reader)
		{
		}
		#endregion

		#region SaveAllCco
		/// <summary>
		/// save all cco's of models user folder
		/// </summary>
		public void SaveAllUserCco()
		{
			_ccoManager.SaveAllUserCco();
		}
		#endregion

		#region SaveToShape
		public void SaveToShape(OverlayPrototype prototype, string strFilename)
		{
			_ccoManager.SaveShape(prototype, strFilename);
		}
		#endregion

		#region SaveUserCco
		public void SaveUserCco(OverlayPrototype prototype, string path)
		{
			_ccoManager.SaveUserCco(prototype, path);
		}
		#endregion

		#region LoadUserCco
		public void LoadUserCco(string strCcoPath)
		{
			_ccoManager.LoadUserCco(strCcoPath);
		}
		#endregion

		#region BeginBulkCreation
		/// <summary>
		/// Starts a bulk grid insert on the factory around many creations; call EndBulkCreation
		/// after the last one.
		/// </summary>
		public void BeginBulkCreation()
		{
			_overlayFactory.BeginBulkGridInsert();
		}
		#endregion

		#region EndBulkCreation
		public void EndBulkCreation()
		{
			_overlayFactory.EndBulkGridInsert();
		}
		#endregion

		#region BeginBulkPositionUpdate
		/// <summary>
		/// Starts a bulk grid manipulation on the factory around many position changes; call
		/// EndBulkPositionUpdate afterwards.
		/// </summary>
		public void BeginBulkPositionUpdate()
		{
			_overlayFactory.BeginBulkGridManipulation();
		}
		#endregion

		#region EndBulkPositionUpdate
		public void EndBulkPositionUpdate()
		{
			_overlayFactory.EndBulkGridManipulation();
		}
		#endregion

		#region CreateSingleLine
		public SingleLine CreateSingleLine(Location locStart, Location locEnd, Color color, float fThickness)
		{
			// Both Locations are converted to model coordinates, and the System.Drawing color to
			// an XNA color, before the line manager is called.
			return _lineManager.CreateSingleLine(locStart.Model, locEnd.Model, color.DrawingColorToXnaColor(), fThickness);
		}
		#endregion

		#region CreateLine
		public Line CreateLine(IList<Location> listPoints, Color color, float fThickness)
		{
			// The list is pre-sized to the input count, and points keep their order.
			var lstPoints = new List<Vector3>(listPoints.Count);
			foreach (var loc in listPoints)
			{
				lstPoints.Add(loc.Model);
			}
			return _lineManager.CreateLine(lstPoints, color.DrawingColorToXnaColor(), fThickness);
		}
		#endregion

		#region CreateSphere

		public Overlay CreateSphere(float fRadius, Color color)
		{
			return CreateSphere(fRadius, color, false);
		}

		public Overlay CreateSphere(float fRadius, Color color, bool bClickable)
		{
			// When clickable, the Clickable flag is combined with Stock; otherwise the kind is
			// Stock alone. The box, circle and cylinder overloads use the same rule.
			return _overlayFactory.CreateSphere(fRadius, color.DrawingColorToXnaColor(), bClickable ? Overlay.OverlayKind.Stock | Overlay.OverlayKind.Clickable : Overlay.OverlayKind.Stock);
		}
		#endregion

		#region CreateBorderedBox

		public Overlay CreateBorderedBox(BoundingBox3D bbObject, Color color)
		{
			return CreateBorderedBox(bbObject, color, false);
		}

		public Overlay CreateBorderedBox(BoundingBox3D bbObject, Color color, bool bClickable)
		{
			// The box geometry is centred on the given bounding box.
			return _overlayFactory.CreateBorderedBox(bbObject, color.DrawingColorToXnaColor(), BoxGeometryCenterPosition.Center, bClickable ? Overlay.OverlayKind.Stock | Overlay.OverlayKind.Clickable : Overlay.OverlayKind.Stock);
		}
		#endregion

		#region CreateCircle

		public Overlay CreateCircle(float fRadius, int segments, Color color)
		{
			return CreateCircle(fRadius, segments, color, false);
		}

		public Overlay CreateCircle(float fRadius, int segments, Color color, bool bClickable)
		{
			// The circle is built in the XY plane.
			return _overlayFactory.CreateCircle(fRadius, segments, CoordinateSystemPlane.XY, color.DrawingColorToXnaColor(), bClickable ? Overlay.OverlayKind.Stock | Overlay.OverlayKind.Clickable : Overlay.OverlayKind.Stock);
		}
		#endregion

		#region CreateCylinder

		public Overlay CreateCylinder(Location start, Location end, float fRadius, int segments, Color color, bool bWithNormals)
		{
			// Non-clickable variant; bWithNormals selects TriangleStripWithNormals instead of
			// TriangleStrip.
			return _overlayFactory.CreateCylinder(start, end, fRadius, segments, color.DrawingColorToXnaColor(), Overlay.OverlayKind.Stock, bWithNormals ? Overlay.OverlayRenderType.TriangleStripWithNormals : Overlay.OverlayRenderType.TriangleStrip);
		}

		public Overlay CreateCylinder(Location start, Location end, float fRadius, int segments, Color color, bool bClickable, bool bWithNormals)
		{
			return _overlayFactory.CreateCylinder(start, end, fRadius, segments, color.DrawingColorToXnaColor(), bClickable ? Overlay.OverlayKind.Stock | Overlay.OverlayKind.Clickable : Overlay.OverlayKind.Stock, bWithNormals ? Overlay.OverlayRenderType.TriangleStripWithNormals : Overlay.OverlayRenderType.TriangleStrip);
		}

		#endregion

		#region CreateMultipleFromShapeFile

		/// <summary>
		/// creates overlays representing every feature of currently loaded shape file and return the list
		/// </summary>
		/// <param name="strPath">path to shape file</param>
		/// <param name="strName">name of new overlay</param>
		/// <param name="color">color of new overlay</param>
		/// <returns>list of loaded features (overlays of feature type)</returns>
		public IList<SimpleFeatureOverlay> CreateMultipleFromShapeFile(string strPath, String strName, Color color)
		{
			return _overlayFactory.CreateFeaturesFromShapefile(strPath, strName, color.DrawingColorToXnaColor(), DxfShapeKind);
		}

		public IList<SimpleFeatureOverlay> CreateMultipleFromShapeFile(string strPath, GetShapeAttributeDelegate delGetAttribute)
		{
			return _overlayFactory.CreateFeaturesFromShapefile(strPath, delGetAttribute, DxfShapeKind);
		}
		#endregion

		#region CreateFeatureFromGeometry
		/// <summary>
		/// creates a new overlay from an IGeometry
		/// </summary>
		/// <param name="geoms">geometry used to create new overlay</param>
		/// <param name="color">color of new overlay</param>
		/// <returns>new overlay</returns>
		public Overlay CreateFeatureFromGeometry(IGeometry geoms, Color color)
		{
			// Uses the default feature style and a fixed line width of 0.1.
			return _overlayFactory.CreateFeatureFromGeometry(geoms, color.DrawingColorToXnaColor(), DxfShapeKind, OverlayManager.DefaultStyle, 0.1f);
		}
		#endregion

		#region CreateFeatureFromWkt
		/// <summary>
		/// creates a new Overlay beeing a feature from a wkt string
		/// </summary>
		/// <param name="strWkt">wkt string to create new overlay</param>
		/// <param name="color">color of new overlay</param>
		/// <returns>new overlay</returns>
		public Overlay CreateFromWkt(string strWkt, Color color)
		{
			return _overlayFactory.CreateFeatureFromWkt(strWkt, color.DrawingColorToXnaColor(), DxfShapeKind);
		}
		/// <summary>
		/// creates a new Overlay beeing a feature from a wkt string
		/// </summary>
		/// <param name="strWkt">wkt string to create new overlay</param>
		/// <param name="color">color to new overlay</param>
		/// <param name="style">style of new overlay</param>
		/// <param name="fLineWidth">line width of new overlay</param>
		/// <returns>new overlay</returns>
		public Overlay CreateFromWkt(string strWkt, Color color, SimpleFeatureStyle style, float fLineWidth)
		{
			return _overlayFactory.CreateFeatureFromWkt(strWkt, color.DrawingColorToXnaColor(), style, DxfShapeKind, fLineWidth);
		}
		#endregion

		#region CreateFromWktFile
		/// <summary>
		/// creates overlays representing every line of currently loaded wkt file and return the list
		/// </summary>
		/// <param name="strPath">path to wkt file</param>
		/// <param name="color">color of new overlay</param>
		/// <returns></returns>
		public IList<SimpleFeatureOverlay> CreateFromWktFile(string strPath, Color color)
		{
			return _overlayFactory.CreateFeatureFromWktFile(strPath, color.DrawingColorToXnaColor(), DxfShapeKind);
		}
		/// <summary>
		/// creates overlays representing every line of currently loaded wkt file and return the list
		/// </summary>
		/// <param name="strPath">path to wkt file</param>
		/// <param name="strName">name of new overlay</param>
		/// <param name="color">color of new overlay</param>
		/// <param name="style">style of new overlay</param>
		/// <param name="fLineWidth">line width of new overlay</param>
		/// <returns></returns>
		public IList<SimpleFeatureOverlay> CreateFromWktFile(string strPath, string strName, Color color, SimpleFeatureStyle style, float fLineWidth)
		{
			return _overlayFactory.CreateFeatureFromWktFile(strPath, strName, color.DrawingColorToXnaColor(), style, fLineWidth, DxfShapeKind);
		}
		#endregion

		#region CreateNewInstance
		/// <summary>
		/// creates new instance of current static overlay prototype and adds it to model and renderer
		/// </summary>
		/// <param name="strName">name of new instance</param>
		/// <param name="ov">overlay used to create new instance</param>
		/// <returns>created overlay</returns>
		public Overlay CreateNewInstance(string strName, Overlay ov)
		{
			// add overlay to model and make sure it is managed by the cco manager
			var instance = _overlayFactory.CreateOverlayCopy(strName, ov, ov.Kind);
			// The copy keeps the kind of its source overlay. It is added to the renderer first and
			// then handed to the CCO manager as a dynamic overlay.
			_overlayRenderer.Add(instance);

			_ccoManager.ManageDynamicOverlay(instance, true);

			return instance;
		}

		#region BeginImportFromFile

		public void BeginImportFromFile(string strFilename, string strName, float fResolution, bool bIsGeoreferenced, bool bExplodeGroups = false)
		{
			// Only one import runs at a time: a second request while a thread is running throws
			// instead of being queued.
			if (_threadImport != null)
			{
				throw new Exception(@"Overlay importer is currently busy");
			}
			// Arguments travel as one object array because a parameterized thread start takes a
			// single object. OverlayImportMethod unpacks them by position, so this order must
			// match its reads.
			var parameterArray = new object[] { strFilename, strName, fResolution, bIsGeoreferenced, bExplodeGroups };
			// The thread name includes the calling thread's managed thread id.
			_threadImport = new Thread(OverlayImportMethod)
			{
				Name = @"OverlayImport (" + Thread.CurrentThread.ManagedThreadId.ToString() + @")"
			};
			_threadImport.Start(parameterArray);
		}
		#endregion

		public void AddImporter(AbstractReader reader)
		{
			_overlayFactory.AddImporter(reader);
		}

		/// <summary>
		/// Worker thread body. It chooses an import path by file extension and registers the
		/// resulting overlays with the CCO manager as dynamic overlays. In the finally block it
		/// always clears _threadImport and raises ImportFinished, with importInfo holding either
		/// the overlays or the exception.
		/// </summary>
		private void OverlayImportMethod(object objParam)
		{
			OverlayImportInfo importInfo = null;

			try
			{
				var param = (object[])objParam;

				var strFileName = (string)param[0];
				var strName = (string)param[1];
				var fResolution = (float)param[2];
				var bIsGeoreferenced = (bool)param[3];
				var bExplodeGroups = (bool)param[4];

				// Lower-cased so that, for example, "Roads.SHP" takes the .shp branch.
				var ext = Path.GetExtension(strFileName).ToLower();
				// Each import advances _iNextColor: the first import uses index 0, the next uses
				// index 1, and so on.
				var color = Shared.Classes.Tools.GetRandomColor(19374568, _iNextColor++);
				switch (ext)
				{
					case @".shp":
						importInfo = new OverlayImportInfo();
						// Exploding groups yields one feature overlay per shapefile feature; an
						// empty result leaves Overlays null.
						if (bExplodeGroups)
						{
							// Failures here are caught locally and stored in importInfo, so the
							// outer catch does not replace the object.
							try
							{
								var overlays = _overlayFactory.CreateFeaturesFromShapefile(strFileName, strName, color.DrawingColorToXnaColor(), Overlay.OverlayKind.Dynamic);
								_ccoManager.ManageDynamicOverlays(overlays, true);

								importInfo.Overlays = overlays.Count > 0 ? overlays.Cast<Overlay>().ToList() : null;
							}
							catch (Exception ex)
							{
								LogManager.GetLogger(GetType()).Error(@"Overlay import failed", ex);
								importInfo.Exception = ex;
							}
						}
						else
						{
							try
							{
								// Without exploding, the whole shapefile becomes one overlay,
								// wrapped in a single-element array.
								importInfo.Overlays = new[] { _overlayFactory.CreateFeatureFromShapefile(strFileName, strName, color.DrawingColorToXnaColor(), false, Overlay.OverlayKind.Dynamic) };
								_ccoManager.ManageDynamicOverlay(importInfo.Overlays, true);
							}
							catch (Exception ex)
							{
								LogManager.GetLogger(GetType()).Error(@"Overlay import failed", ex);
								importInfo.Exception = ex;
							}
						}
						break;

					case @".wkt":
						importInfo = new OverlayImportInfo();

						// Unlike the shapefile branch, an exception here reaches the outer catch,
						// which creates a fresh importInfo holding only that exception.
						var overlays1 = _overlayFactory.CreateFeatureFromWktFile(strFileName, strName, color.DrawingColorToXnaColor(), OverlayManager.DefaultStyle, 0.1f, Overlay.OverlayKind.Dynamic);
						if (importInfo.Exception == null)
						{
							importInfo.Overlays = overlays1.Count > 0 ? overlays1.Cast<Overlay>().ToList() : null;
							_ccoManager.ManageDynamicOverlays(overlays1, true);
						}
						break;

					default:
						// Any other extension goes to the factory's importers, which return the
						// import info themselves. Overlays are only registered when that info
						// carries no exception.
						importInfo = _overlayFactory.ImportOverlay(strFileName, strName, color.DrawingColorToXnaColor(), false, fResolution, bIsGeoreferenced, bExplodeGroups);

						if (importInfo.Exception == null)
						{
							_ccoManager.ManageDynamicOverlay(importInfo.Overlays, true);
						}
						break;
				}
			}
			catch (Exception ex)
			{
				LogManager.GetLogger(GetType()).Error(@"Overlay import failed", ex);

				importInfo = new OverlayImportInfo { Exception = ex };
			}
			finally
			{
				// The field is cleared before the event is raised, so a handler may start the next
				// import straight away.
				_threadImport = null;
				ImportFinished?.Invoke(this, new EventArgs<OverlayImportInfo>(importInfo));
			}
		}
		#endregion

		#region GetOverlayAtPosition

		/// <summary>
		/// Returns null when nothing is hit or when the hit object is not an Overlay; the
		/// intersection point and ray length are discarded.
		/// </summary>
		public Overlay GetOverlayAtPosition(int iX, int iY)
		{
			// test for collisions with models
			return Model.TestCollision(iX, iY, OverlayCollisionParam, out Vector3 _, out float _) as Overlay;
		}
		#endregion

		#region GetOverlayAtPosition
		public Overlay GetOverlayAtPosition(int iX, int iY, out Location locHit)
		{
			locHit = null;

			Overlay entity = null;

			// test for collisions with models
			var hit = Model.TestCollision(iX, iY, OverlayCollisionParam, out Vector3 vectIntersection, out float fRayLen);
			if (hit != null)
			{
				// This is a hard cast, unlike the as-cast in the other overload, so a hit that is
				// not an Overlay throws InvalidCastException here.
				entity = (Overlay)hit;
				// On a miss, locHit stays null.
				locHit = new Location(vectIntersection);
			}
			return entity;
		}
		#endregion

		#region CreateRaster
		public RasterOverlay CreateRaster(Location lowerLeft, Location upperRight, int unitsNorth, int unitsEast, string strName, Color color, float alpha)
		{
			// The System.Drawing color is passed through as is, without the XNA conversion used by
			// the other creation methods.
			return _overlayFactory.CreateRasterOverlay(lowerLeft, upperRight, unitsNorth, unitsEast, strName, color, alpha);
		}

		public RasterOverlay CreateRaster(Location lowerLeft, Location upperRight, int unitsNorth, int unitsEast, string strName, Color color, float alpha, byte[] bytesVertexBuffer, byte[] bytesIndexbuffer, int iIndexSizeInBytes)
		{
			// The caller's vertex buffer bytes, index buffer bytes and index size are forwarded
			// unchanged to the factory.
			return _overlayFactory.CreateRasterOverlay(lowerLeft, upperRight, unitsNorth, unitsEast, strName, color, alpha, bytesVertexBuffer, bytesIndexbuffer, iIndexSizeInBytes);
		}
		#endregion

		#endregion
	}
}
