/*
 * Declares the overlay contracts. The public IOverlayFactory builds prototypes and overlays from
 * boxes, spheres, polygons, cylinders, rasters, WKT text, shapefiles and imported files. The
 * internal IOverlayGridManager places overlays into grids addressed by a GlobalGridIdx and a
 * variant, and loads or unloads implicit and lazy overlays by grid cell. The internal
 * IOverlayRenderManager keeps the overlays to draw and refreshes the visible raster. All three
 * extend IOverlayManager, so every implementation also reports variant and overlay counts.
 */
using System.Collections.Generic;
using Shared;
using Shared.Classes;
using SlimMath;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Vector3 = SlimMath.Vector3;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Microsoft.Xna.Framework.Graphics;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Overlays.Import;
using System.Drawing;
using Shared.CCF3;

using CityViewer.XML.Types;
namespace MelnoNo.BasicRuntime.Overlays
{
	/// <summary>
	/// Load callback type that IOverlayGridManager.AddLazy takes together with an UnloadLazy.
	/// </summary>
	public delegate void LoadLazy(object o);

	/// <summary>
	/// Unload callback type that AddLazy takes next to LoadLazy.
	/// </summary>
	public delegate void UnloadLazy(object tag);

	/// <summary>
	/// Element type of the list given to AddImplicitOverlays. It bundles what placing one overlay
	/// needs: its prototype, the overlay and id strings, a transformation matrix, an opaque tag and
	/// the variant.
	/// </summary>
	internal struct ImplicitOverlayParameters
	{
		internal OverlayPrototype    Prototype;
		internal string              Overlay;
		internal string              Id;
		internal Matrix              Transformation;
		internal object              Tag;
		internal int				 Variant;
	}

	/// <summary>
	/// Describes the methods a factory should implement to create and manage overlays.
	/// The Overlays are visible representations of a wide array of digital data
	/// </summary>
	public interface IOverlayFactory : IOverlayManager
	{
		/// <summary>
		/// Bulk grid insert and bulk grid manipulation each come as a parameterless Begin and End
		/// pair, so a caller that opens one should close it with its matching End.
		/// </summary>
		void BeginBulkGridInsert					();
		void EndBulkGridInsert						();
		void BeginBulkGridManipulation				();
		void EndBulkGridManipulation				();
		void ManageOverlayPrototype					( OverlayPrototype prototype );
		bool ContainsPrototype						( string name );
		OverlayPrototype CreateOverlayPrototype	    ( string name, Overlay.OverlayRenderType renderType );
		Overlay CreateOverlay						( string name, OverlayPrototype geom, Overlay.OverlayKind kind );
		Overlay CreateOverlay						( string name, OverlayPrototype geom, Overlay.OverlayKind kind, Location position, Vector3 orientation, Vector3 scaling, bool ignoreBalancePoint, Matrix world );
		/// <summary>
		/// Static overlays take a variant number in place of an OverlayKind, which is the same int
		/// variant the grid manager works with.
		/// </summary>
		Overlay CreateStaticOverlay					( string name, OverlayPrototype geom, int iVariant, Location position, Vector3 orientation, Vector3 scaling, bool ignoreBalancePoint, Matrix world );
		Overlay CreateOverlayCopy					( string name, Overlay ov, Overlay.OverlayKind kind);
        /// <summary>
        /// With the defaults, the box is positioned per BoxGeometryCenterPosition.Center and the
        /// overlay is of Stock kind.
        /// </summary>
        Overlay CreateBorderedBox                   ( BoundingBox3D box, Color color, BoxGeometryCenterPosition type = BoxGeometryCenterPosition.Center, Overlay.OverlayKind kind = Overlay.OverlayKind.Stock);
		Overlay CreateComplex						( string name, Pair<ushort[], int[]> indexbuffer, Microsoft.Xna.Framework.Vector3[] vertexbuffer, Color color, float alpha );
        Overlay CreateBox                           ( BoundingBox3D box, Color color, BoxGeometryCenterPosition type, Overlay.OverlayKind kind );
        Overlay CreateGridBox                       ( BoundingBox3D box, Color color, Overlay.OverlayKind kind );
        /// <summary>
        /// fArea is an out parameter, so the polygon's area comes back to the caller beside the
        /// overlay. The next overload omits the kind.
        /// </summary>
        Overlay CreatePolygon						( IList<Vector3> exterior, IEnumerable<IList<Vector3>> interiors, out float fArea, Overlay.OverlayKind kind );
		Overlay CreatePolygon						( IList<Vector3> exterior, IEnumerable<IList<Vector3>> interiors, out float fArea );
        Overlay CreatePolygonDelauny                ( IList<Coordinate> points, Color color, Overlay.OverlayKind kind );
        Overlay CreateSphere                        ( float fRadius, Color color, Overlay.OverlayKind kind = Overlay.OverlayKind.Stock );
        Overlay CreateCircle                        ( float fRadius, int segments, CoordinateSystemPlane plane, Color color, Overlay.OverlayKind kind);
		Overlay CreateCylinder						( Location start, Location end, float fRadius, int segments, Color color, Overlay.OverlayKind kind, Overlay.OverlayRenderType type );
		WallOverlay CreateWall						( IList<Location> listNodes, float fWallHeightOffset );
        void AddImporter                            ( AbstractReader reader );
        /// <summary>
        /// AddImporter registers AbstractReader instances with the factory. ImportOverlay takes a
        /// file name and returns an OverlayImportInfo rather than an Overlay.
        /// </summary>
        OverlayImportInfo ImportOverlay             ( string strFilename, string strName, Color color, bool bSetToGround, float fResolution, bool bIsGeoreferenced, bool bExplodeGroups );
        Overlay CreateCoordinateAxisLine            ( Location originPosition, CoordinateSystemAxis axis, float size, Color color );
        RasterOverlay CreateRasterOverlay           ( Location lowerLeft, Location upperRight, int unitsNorth, int unitsEast, string strName, System.Drawing.Color color, float alpha );
		/// <summary>
		/// This overload also takes prebuilt vertex and index buffers as raw bytes.
		/// iIndexSizeInBytes gives the width of one index, for example 2 for 16-bit or 4 for 32-bit
		/// indices.
		/// </summary>
		RasterOverlay CreateRasterOverlay			( Location lowerLeft, Location upperRight, int unitsNorth, int unitsEast, string strName, System.Drawing.Color color, float alpha, byte[] bytesVertexBuffer, byte[] bytesIndexbuffer, int iIndexSizeInBytes );
        SimpleFeatureOverlay CreateFeatureFromGeometry ( IGeometry geoms, Color color, Overlay.OverlayKind kind, SimpleFeatureStyle style, float fLineWidth );

        /// <summary>
        /// The WKT and WKT-file overloads differ only in which of name, colour, style and line
        /// width the caller supplies.
        /// </summary>
        SimpleFeatureOverlay CreateFeatureFromWkt ( string wkt, Overlay.OverlayKind kind );
        SimpleFeatureOverlay CreateFeatureFromWkt ( string wkt, Color color, SimpleFeatureStyle style, Overlay.OverlayKind kind, float fLineWidth );
        IList<SimpleFeatureOverlay> CreateFeatureFromWktFile ( string strWktFilePath, string strName, Color color, SimpleFeatureStyle style, float fLineWidth, Overlay.OverlayKind kind );
        SimpleFeatureOverlay CreateFeatureFromWkt ( string wkt, Color color, Overlay.OverlayKind kind );
        IList<SimpleFeatureOverlay> CreateFeatureFromWktFile ( string strWktFilePath, Color color, SimpleFeatureStyle style, float fLineWidth, Overlay.OverlayKind kind );
        IList<SimpleFeatureOverlay> CreateFeatureFromWktFile ( string strWktFilePath, Color color, Overlay.OverlayKind kind );
        SimpleFeatureOverlay CreateFeatureFromShapefile ( string strPath, string strName, Color color, bool bSetToGround, Overlay.OverlayKind kind );
        IList<SimpleFeatureOverlay> CreateFeaturesFromShapefile ( string strPath, string strName, Overlay.OverlayKind kind );

        IList<SimpleFeatureOverlay> CreateFeaturesFromShapefile ( string strPath, string strName, Color color, Overlay.OverlayKind kind );
        IList<SimpleFeatureOverlay> CreateFeaturesFromShapefile ( string strPath, string strName, Color color, SimpleFeatureStyle style, float fLineWidth, Overlay.OverlayKind kind );

        /// <summary>
        /// iterates over all features in the shapefile and creates one overlay per feature.
        /// feature data is added to overlay, if delegate delAttribute is set.
        /// </summary>
        IList<SimpleFeatureOverlay> CreateFeaturesFromShapefile ( string strPath, GetShapeAttributeDelegate delGetAttribute, Overlay.OverlayKind kind );
	}

	/// <summary>
	/// Helper
	/// </summary>
	internal interface IOverlayGridManager : IOverlayManager
	{
		bool					VariantHasOverlays	( int iVariant );
		/// <summary>
		/// Maps a position and a variant to the GlobalGridIdx of the grid cell that holds that
		/// position.
		/// </summary>
		GlobalGridIdx			GetGridIdx			( Vector3 pos, int iVariant );
		OverlayGrid				GetGrid				( GlobalGridIdx idx );
		/// <summary>
		/// With bCreateIfNotExist, a missing grid can be created on request; the one-argument
		/// overload takes no such flag.
		/// </summary>
		OverlayGrid				GetGrid				( GlobalGridIdx idx, bool bCreateIfNotExist );
		OverlayGrid				InsertInGrid		( Overlay ov, GlobalGridIdx gridIdx );
		void					RemoveFromGrid		( Overlay ov );
		void					InternalUpdateParentGrid( Overlay ov, Vector3 vec );
		void					AddImplicitOverlays	( IList<ImplicitOverlayParameters> listOverlayParams, IDictionary<string, OverlayPrototype> dicPrototypesByName );
		/// <summary>
		/// Implicit overlays are loaded and unloaded per grid cell, given by iX and iY, and loading
		/// also needs the GraphicsDevice.
		/// </summary>
		void					LoadImplicitOverlays( int iX, int iY, GraphicsDevice dxDevice );
		void					UnloadImplicitOverlays( int iX, int iY );
		bool					RemoveLazy			( object o );
		/// <summary>
		/// Registers an object with a position and a pair of load and unload callbacks under an
		/// ILazyManager. RemoveLazy returns a bool that reports whether the object was removed.
		/// </summary>
		void					AddLazy				( ILazyManager manager, Location position, object o, LoadLazy delLoad, UnloadLazy delUnload );
	}

	/// <summary>
	/// Summarizes general methods used in Overlay managing
	/// </summary>
	public interface IOverlayManager
	{
		int	VariantCount	{ get; }
		int TotalOverlayCount{ get; }
		int DynamicOverlayCount { get; }
		int StockOverlayCount { get; }
		int StaticOverlayCount { get; }
	}

	/// <summary>
    /// Helper
    /// </summary>
    internal interface IOverlayRenderManager : IOverlayManager
    {
        bool            RenderOverlayTextures   { get; set; }
        bool            RenderOverlayMaterials  { get; set; }
        void            Add                     ( Overlay o );
        void            Remove                  ( Overlay o );
        /// <summary>
        /// BeginRefreshRaster returns a bool, and EndRefreshRaster takes a list of OverlayGrid
        /// instances gathered for lazy loading.
        /// </summary>
        bool            BeginRefreshRaster      ();
        void            EndRefreshRaster        ( List<OverlayGrid> listLoadLazys );
        /// <summary>
        /// Both fill methods append grids for x, y to the list the caller supplies instead of
        /// returning a new list.
        /// </summary>
        void            FillRevisibles          ( int x, int y, List<OverlayGrid> listAppend );
        void            FillRevisiblesOverlaps  ( int x, int y, List<OverlayGrid> listAppend );
        void            RefreshVisibleRaster    ();
    }
}
