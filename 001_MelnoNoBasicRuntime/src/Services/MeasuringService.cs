/*
 * Runs interactive measurements in the 3D city view. The caller starts one with Begin, passes
 * cursor moves to UpdateMeasure to draw a live preview, fixes points with AddSegment, and ends
 * with Stop or Cancel. While a measurement runs, the service owns its helper overlays: the
 * rubber-band line, the termination line, the wall overlay and the node-marker spheres. Stop moves
 * the overlays it keeps into the nested Measurement, disposes the rest and stores finished
 * measurements in a list. Screen positions become model locations through the model's collision
 * test, with optional point or edge snapping. Each Measurement reports its own disposal back
 * through a callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Lines;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Text;
using MelnoNo.BasicRuntime.Utils.Xna;
using CityViewer.XML.Tools;
using log4net;
using NetTopologySuite.Geometries;
using Shared.Classes;
using Shared.Interfaces;
using SlimMath;
using Location = Shared.Classes.Location;

namespace MelnoNo.BasicRuntime.Services
{
    /// <summary>
    ///     The measuring service lets the user measuring distance, height and area.
    /// </summary>
    public sealed class MeasuringService : FeaturedService
    {
        #region Constructor

        /// <summary>
        /// </summary>
        internal MeasuringService (CityModel model, BasicRuntime runtime)
            : base (Shared.XML.CompactCityFeature.ModelPermission.Measuring, model)
        {
            // Takes the line manager and overlay factory from the model and the camera from the
            // runtime. Ids start at 1, so the first measurement is named measure_1.
            this._lineManager = model.LineManager;
            this._camera = runtime.Camera;
            this._overlayFactory = model.OverlayManager;
            this._iNextId = 1;
            // Holds finished measurements only; the one in progress lives in _measurement until
            // Stop moves it here.
            this._listMeasurements = new List<Measurement> ();
        }

        /// <summary>
        /// </summary>
        protected internal override void Dispose ()
        {
            // While this is set, OnMeasurementDisposed ignores callbacks. So disposing the stored
            // measurements below neither changes _listMeasurements inside its own foreach nor
            // raises MeasurementDeleted for each one.
            this._bDisposing = true;
            base.Dispose ();

            // Clean up nodeMarker
            try
            {
                // Each resource is released in its own try block, so an exception from one overlay
                // is logged as a warning and the remaining cleanup still runs.
                if ( this._listNodeMarker != null )
                {
                    foreach ( var ove in this._listNodeMarker )
                    {
                        ove.Dispose ();
                    }
                    this._listNodeMarker.Clear ();
                    this._listNodeMarker = null;
                }
            }
            catch ( Exception ex )
            {
                LogManager.GetLogger (GetType ()).Warn (null, ex);
            }

            // Clean up wall
            try
            {
                if ( this._ovWall != null )
                {
                    this._ovWall.Dispose ();
                    this._ovWall = null;
                }
            }
            catch ( Exception ex )
            {
                LogManager.GetLogger (GetType ()).Warn (null, ex);
            }

            // Clean up current measurement line
            try
            {
                if ( this._lineMeasuring != null )
                {
                    this._lineMeasuring.Dispose ();
                    this._lineMeasuring = null;
                }
            }
            catch ( Exception ex )
            {
                LogManager.GetLogger (GetType ()).Warn (null, ex);
            }

            // Clean up current termination line
            try
            {
                if ( this._lineTermination != null )
                {
                    this._lineTermination.Dispose ();
                    this._lineTermination = null;
                }
            }
            catch ( Exception ex )
            {
                LogManager.GetLogger (GetType ()).Warn (null, ex);
            }

            // Clean up measurements
            try
            {
                if ( this._listMeasurements != null )
                {
                    // Each measurement's Dispose calls back into OnMeasurementDisposed, which
                    // skips its work because _bDisposing is set; the list is cleared here instead.
                    foreach ( Measurement measure in this._listMeasurements )
                    {
                        measure.Dispose ();
                    }
                    this._listMeasurements.Clear ();
                    this._listMeasurements = null;
                }
            }
            catch ( Exception ex )
            {
                LogManager.GetLogger (GetType ()).Warn (null, ex);
            }

            // Clean up active measurement
            try
            {
                if ( this._measurement != null )
                {
                    this._measurement.Dispose ();
                    this._measurement = null;
                }
            }
            catch ( Exception ex )
            {
                LogManager.GetLogger (GetType ()).Warn (null, ex);
            }

            // References are dropped only after their overlays are disposed; the disposing flag is
            // cleared last, so every callback raised during cleanup is still ignored.
            this._camera = null;
            this._lineManager = null;
            this._overlayFactory = null;
            this._bDisposing = false;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// </summary>
        public void Begin (MeasuringMode mode, float fWidth, Color color, bool bAlwaysOnTop)
        {
            // A Wall measurement is always created with AlwaysOnTop false, whatever the caller
            // passed; every other mode uses bAlwaysOnTop. Begin sets Active before the measurement
            // exists, and the new id is consumed in either branch.
            if ( mode == MeasuringMode.Wall )
            {
                // Create new active measurement.
                this.Active = true;
                this._measurement = new Measurement (this._iNextId, mode, "measure_" + this._iNextId, fWidth, color, false,
                    this._overlayFactory, this.OnMeasurementDisposed);
                // Ids grow by one per Begin and are never handed out twice by this service;
                // Measurement equality and hashing compare only these ids.
                this._iNextId++;
            }
            else
            {
                // Create new active measurement.
                this.Active = true;
                this._measurement = new Measurement (this._iNextId, mode, "measure_" + this._iNextId, fWidth, color, bAlwaysOnTop,
                    this._overlayFactory, this.OnMeasurementDisposed);
                this._iNextId++;

                // Line of sight starts at the viewer, so its start point, rubber band and start
                // sphere are made here rather than on a click. Its first AddSegment then hits the
                // branch that already finishes the measurement.
                if ( mode == MeasuringMode.LineOfSight )
                {
                    // The start is lowered by a quarter of the camera's near-plane distance along
                    // whichever axis Location.UpAxis names as up. Example: a near plane of 0.4
                    // moves the start 0.1 down.
                    var start = this._camera.PositionVector;
                    if (Location.UpAxis == CoordinateSystemAxis.YAxis)
                    {
                        start.Y -= this._camera.Nearplane / 4;
                    }
                    else
                    {
                        start.Z -= this._camera.Nearplane / 4;
                    }
                    
                    Location loc = new Location(start);


                    // Create line and initial location marker
                    this._measurement.Start = new Location (loc.Model);
                    this._measurement.End = new Location (loc.Model);
                    // The rubber band starts with zero length, from the start point to itself;
                    // UpdateMeasure later moves its End with the cursor.
                    this._lineMeasuring = this._lineManager.CreateSingleLine (loc.Model, loc.Model, ConverterXna.DrawingColorToXnaColor (color), fWidth);
                    this._lineMeasuring.AlwaysOnTop = bAlwaysOnTop;
                    // The sphere is created from the opaque RGB colour, and transparency is
                    // applied separately through part 0's material alpha. Example: colour alpha
                    // 128 gives a material alpha of 128/255, about 0.5.
                    Color renderColor = Color.FromArgb (color.R, color.G, color.B);
                    Overlay sphere = this._overlayFactory.CreateSphere (fWidth * 2, ConverterXna.DrawingColorToXnaColor (renderColor), Overlay.OverlayKind.Stock);
                    OverlayMaterial om = sphere.GetPartMaterial (0);
                    om.Alpha = color.A / 255f;
                    sphere.SetPartMaterial (0, om);
                    sphere.Position = new Location (loc.Model);
                    sphere.AlwaysOnTop = bAlwaysOnTop;
                    // This list later becomes the measurement's node markers; its first entry is
                    // the start sphere, and UpdateMeasure appends the end sphere.
                    this._listNodeMarker = new List<Overlay> ();
                    this._listNodeMarker.Add (sphere);
                }
            }

            // Inform subscribers
            if ( this.MeasurementStarted != null )
            {
                // Raised for every mode once the measurement object exists, with the new
                // measurement as payload.
                this.MeasurementStarted (this, new EventArgs<Measurement> (this._measurement));
            }
        }

        /// <summary>
        /// </summary>
        private void OnMeasurementDisposed (object sender, System.EventArgs e)
        {
            // Callback handed to every Measurement and run at the end of Measurement.Dispose.
            // Outside service disposal it removes the measurement from the finished list and
            // raises MeasurementDeleted. This also happens when Stop discards or cancels an
            // unfinished measurement. In that case Remove finds nothing, but MeasurementDeleted is
            // still raised.
            if ( !this._bDisposing )
            {
                Measurement measure = (Measurement) sender;
                this._listMeasurements.Remove (measure);
                if ( this.MeasurementDeleted != null )
                {
                    this.MeasurementDeleted (this, new EventArgs<Measurement> (measure));
                }
            }
        }

        /// <summary>
        /// </summary>
        public void AddSegment (Location loc)
        {
            // Get start location.
            if ( this._listNodeMarker == null )
            {
                // Fixes one clicked point for the running measurement; what the click means
                // depends on the mode. The marker list is created empty here if no earlier call
                // made it, so the code below can always append.
                this._listNodeMarker = new List<Overlay> ();
            }

            // Markers are created from the opaque RGB part of the colour; their transparency is
            // set on the material afterwards.
            Color color = System.Drawing.Color.FromArgb(this._measurement.Color.R, this._measurement.Color.G, this._measurement.Color.B);
            List<Location> listNodes;
            float min;
            float max;
            switch (this._measurement.Mode)
            {
                case MeasuringMode.Wall:
                    // The first wall click builds a wall from two corners: the click and a
                    // placeholder one model unit along X. _bWallInitialized records that the
                    // second corner is still that placeholder.
                    if ( this._ovWall == null )
                    {
                        // Get initial load marker.
                        listNodes = new List<Location> ();
                        listNodes.Add (loc);
                        listNodes.Add (new Location (loc.Model + Vector3.UnitX));
                        this._ovWall = this._overlayFactory.CreateWall (listNodes, 0f);
                        this._ovWall.WallColor = this._measurement.Color;
                        this._ovWall.WallWidth = this._measurement.Width;
                        // Bottom and height come from the city blocks under the corners;
                        // GetWallMinMax returns the lowest bottom and the highest top.
                        this.GetWallMinMax(listNodes, out min, out max);
                        this._ovWall.WallBottom = min;
                        this._ovWall.WallHeight = max - min;
                        this._bWallInitialized = true;
                    }
                    else
                    {
                        // The wall overlay is rebuilt on every later click. Its corners are
                        // copied, the placeholder is dropped the first time, and the click is
                        // appended. A new wall is created with the old width and colour, and only
                        // then is the old one disposed. Example: clicks A, B, C give corners [A,
                        // A+X], then [A, B], then [A, B, C].
                        listNodes = new List<Location> (this._ovWall.Corners);
                        if ( this._bWallInitialized )
                        {
                            listNodes.RemoveAt (1);
                            this._bWallInitialized = false;
                        }
                        listNodes.Add (loc);
                        WallOverlay wo = this._overlayFactory.CreateWall (listNodes, 0f);
                        wo.WallWidth = this._ovWall.WallWidth;
                        wo.WallColor = this._ovWall.WallColor;
                        // The vertical span is recomputed over all corners, so a new corner over a
                        // taller block raises the whole wall.
                        this.GetWallMinMax(listNodes, out min, out max);
                        wo.WallBottom = min;
                        wo.WallHeight = max - min;
                        this._ovWall.Dispose();
                        this._ovWall = wo;
                    }
                    break;
                default:
                    break;
            }

            // Second dispatch, independent of the wall step above; Wall mode matches no case here,
            // so wall clicks add no markers or lines.
            switch ( this._measurement.Mode )
            {
                // Single line measurements.
                case MeasuringMode.LineDistance:
                case MeasuringMode.LineOfSight:
                case MeasuringMode.LineHeight:
                    // Set end location.
                    this._measurement.End = new Location (loc.Model);
                    // On the first click the End is set to the click, a zero-length rubber band is
                    // created there, and Start is set to a copy of the click. On the second click
                    // the band is pinned to the click and Stop finishes. These modes therefore end
                    // after two clicks, and line of sight after one, because Begin already created
                    // its band.
                    if ( this._lineMeasuring == null )
                    {
                        // Create line and initial location marker
                        this._lineMeasuring = this._lineManager.CreateSingleLine (loc.Model, loc.Model, ConverterXna.DrawingColorToXnaColor (this._measurement.Color),
                            this._measurement.Width);
                        this._lineMeasuring.AlwaysOnTop = this._measurement.AlwaysOnTop;
                        this._measurement.Start = loc.Clone ();
                    }
                    else
                    {
                        // Update temporary measurement line.
                        this._lineMeasuring.End = loc.Model;

                        // Stop here for single line measurements.
                        this.Stop ();
                    }
                    break;

                // Multi point measurements.
                case MeasuringMode.Points:
                case MeasuringMode.TwoPoints:
                case MeasuringMode.TIN:
                    // Set start and end locations.
                    if ( this._listNodeMarker.Count <= 1 )
                    {
                        // Start and End jump to the click only while at most one marker exists,
                        // which is the first click. After that UpdateMeasure keeps them in step
                        // with the first and last markers.
                        this._measurement.Start = new Location (loc.Model);
                        this._measurement.End = new Location (loc.Model);
                    }
                    // Create location marker sphere
                    Overlay nodeSphere = this._overlayFactory.CreateSphere (this._measurement.Width * 2, ConverterXna.DrawingColorToXnaColor (color),
                        Overlay.OverlayKind.Stock);
                    OverlayMaterial nodeMaterial = nodeSphere.GetPartMaterial (0);
                    nodeMaterial.Alpha = this._measurement.Color.A / 255f;
                    nodeSphere.SetPartMaterial (0, nodeMaterial);
                    nodeSphere.Position = loc;
                    nodeSphere.AlwaysOnTop = this._measurement.AlwaysOnTop;
                    // The new sphere is appended as the last marker, which UpdateMeasure drags
                    // from now on. The previous last marker, dragged there by the cursor, stays at
                    // the clicked spot. The list therefore holds the clicked points plus one
                    // trailing cursor marker.
                    this._listNodeMarker.Add (nodeSphere);

                    // For two points render update line and stop
                    if ( this._listNodeMarker.Count == 3 && this._measurement.Mode == MeasuringMode.TwoPoints )
                    {
                        // Two clicked points plus the trailing cursor marker make three, so the
                        // second click ends a TwoPoints measurement.
                        this.Stop();
                    }

                    // Add triangle overlay                   
                    if ( this._listNodeMarker.Count >= 3 && this._measurement.Mode == MeasuringMode.TIN )
                    {
                        // The triangulation takes every marker's Geo position, including the
                        // trailing cursor marker, and skips coordinates the list already contains.
                        // Right after a click the new marker and the one dragged there can share a
                        // position. Example: clicks p1 and p2 give markers [p1, p2, p2], so only
                        // two points; a third click adds a third distinct point and the first
                        // triangle.
                        List<Coordinate> points = new List<Coordinate>();
                        foreach ( Overlay overlay in this._listNodeMarker )
                        {
                            Coordinate geo = new CoordinateZ(
                                (double)overlay.Position.Geo.X,
                                (double)overlay.Position.Geo.Y,
                                (double)overlay.Position.Geo.Z);
                            if (!points.Contains(geo))
                            {
                                points.Add(geo);
                            }
                        }
                        // Remove old overlay
                        if ( this._measurement.AreaMarker != null )
                        {
                            // The previous triangulation overlay is disposed before the new one
                            // replaces it, so at most one area overlay exists.
                            this._measurement.AreaMarker.Dispose();
                        }

                        // Generate trialgle overlay
                        this._measurement.AreaMarker = this._overlayFactory.CreatePolygonDelauny(points, ConverterXna.DrawingColorToXnaColor(color), Overlay.OverlayKind.Stock);
                        // CreatePolygonDelauny may return null; then no material is applied and
                        // Area keeps its previous value.
                        if (this._measurement.AreaMarker != null)
                        {
                            // Render the triangles
                            OverlayMaterial areaMaterial = this._measurement.AreaMarker.GetPartMaterial(0);
                            areaMaterial.Alpha = this._measurement.Color.A / 255f;
                            areaMaterial.AmbientColor = this._measurement.Color;
                            areaMaterial.DiffuseColor = this._measurement.Color;
                            areaMaterial.SpecularColor = this._measurement.Color;
                            this._measurement.AreaMarker.SetPartMaterial(0, areaMaterial);
                            this._measurement.AreaMarker.AlwaysOnTop = this._measurement.AlwaysOnTop;

                            // Calculate the area
                            decimal area = 0;
                            foreach ( ITriangle tri in this._measurement.AreaMarker.Triangles )
                            {
                                area += Tools.GetTriangleArea(tri.v1, tri.v2, tri.v3);
                            }
                            this._measurement.Area = (float)area;
                        }
                    }

                    break;

                // Multi line measurements.
                case MeasuringMode.PolyLine:
                case MeasuringMode.Area:
                    // First click: start a zero-length rubber band at the click and put Start and
                    // End there.
                    if ( this._lineMeasuring == null )
                    {
                        // Create initial line and location marker
                        this._lineMeasuring = this._lineManager.CreateSingleLine (loc.Model, loc.Model, ConverterXna.DrawingColorToXnaColor (this._measurement.Color),
                            this._measurement.Width);
                        this._lineMeasuring.AlwaysOnTop = this._measurement.AlwaysOnTop;
                        this._measurement.Start = new Location (loc.Model);
                        this._measurement.End = new Location (loc.Model);
                    }
                    else
                    {
                        // Merge lines into permanent line.
                        IList<Vector3> listPoints;
                        // Later clicks move the finished part into the permanent Line. On the
                        // second click there is no Line yet, so it is built from the band's start
                        // and the End that UpdateMeasure last set. On later clicks the old Line's
                        // points gain the click, and a new Line replaces the disposed one.
                        if ( this._measurement.Line != null )
                        {
                            listPoints = this._measurement.Line.Points;
                            this._measurement.Line.Dispose ();
                            listPoints.Add (loc.Model);
                        }
                        else
                        {
                            listPoints = new List<Vector3> {this._lineMeasuring.Start, this._lineMeasuring.End};
                        }
                        this._measurement.Line = this._lineManager.CreateLine (listPoints, ConverterXna.DrawingColorToXnaColor (this._measurement.Color), this._measurement.Width);
                        this._measurement.Line.AlwaysOnTop = this._measurement.AlwaysOnTop;
                        // The old rubber band is disposed and a new zero-length one starts at the
                        // click, ready to follow the cursor to the next point.
                        this._lineMeasuring.Dispose ();

                        // Create new temporal measurement line.
                        this._lineMeasuring = this._lineManager.CreateSingleLine (loc.Model, loc.Model, ConverterXna.DrawingColorToXnaColor (this._measurement.Color),
                            this._measurement.Width);
                        this._lineMeasuring.AlwaysOnTop = this._measurement.AlwaysOnTop;

                        // Create termination line
                        if ( this._measurement.Mode == MeasuringMode.Area )
                        {
                            // Area mode keeps a closing line from the first point of the permanent
                            // line to the latest click. It is created once and only its End moves
                            // afterwards.
                            if ( this._lineTermination == null )
                            {
                                this._lineTermination = this._lineManager.CreateSingleLine (this._measurement.Line.Points[0], loc.Model,
                                    ConverterXna.DrawingColorToXnaColor (this._measurement.Color),
                                    this._measurement.Width);
                                this._lineTermination.AlwaysOnTop = this._measurement.AlwaysOnTop;
                            }
                            else
                            {
                                this._lineTermination.End = loc.Model;
                            }
                        }
                    }

                    // Create location marker sphere
                    Overlay sphere = this._overlayFactory.CreateSphere (this._measurement.Width * 2, ConverterXna.DrawingColorToXnaColor (color),
                        Overlay.OverlayKind.Stock);
                    OverlayMaterial om = sphere.GetPartMaterial (0);
                    om.Alpha = this._measurement.Color.A / 255f;
                    sphere.SetPartMaterial (0, om);
                    sphere.Position = new Location (loc.Model);
                    sphere.AlwaysOnTop = this._measurement.AlwaysOnTop;
                    // Every click appends a sphere; the newest is the one UpdateMeasure drags
                    // along the rubber band's end, so the list holds one more marker than clicks.
                    this._listNodeMarker.Add (sphere);
                    break;
            }
        }

        /// <summary>
        /// </summary>
        public void AddSegment (int iX, int iY, bool bSnapPoint, bool bSnapEdge)
        {
            // Screen-space overload: does nothing unless a measurement is running; otherwise a
            // pick at pixel (iX, iY) supplies the location.
            if ( !this.Active || this._measurement == null )
            {
                return;
            }

            // Get start location
            Vector3 v;
            float f;
            // Starts from AddSegmentParam with the point-cloud distance set to the line width. If
            // terrain is hidden on a CCF3 model, or houses are hidden, a new parameter set is
            // built. It collides with buildings only when houses render, and with terrain only
            // when terrain renders on a CCF3 model. && binds tighter than || in that condition.
            CollisionParam param = AddSegmentParam;
            param.ColideWithPointCloudDistance = this._measurement.Width;

            // Remove pointcloud and terrain
            if(!this.Model.RenderTerrain && this.Model.IsCcf3 || !this.Model.RenderHouses)
                param = new CollisionParam(param.ColideWithBuildings && this.Model.RenderHouses, param.ColideWithTerrain && (this.Model.RenderTerrain && this.Model.IsCcf3),
                param.ColideWithStockOverlays, param.ColideWithStaticOverlays, param.ColideWithDynamicOverlays, param.ColideWithVectorOverlays,
                param.ColideWithPointCloudDistance);

            // The snap radius is four thirds of the line width, or 0 to switch snapping off.
            // Example: width 0.3 gives a 0.4 radius for points and edges.
            param.SnapPoint = bSnapPoint ? 4 * this._measurement.Width / 3f : 0;
            param.SnapLine = bSnapEdge ? 4 * this._measurement.Width / 3f : 0;
            // A null result means the pick hit nothing, so the click is dropped; otherwise the hit
            // position v becomes the new point.
            if ( this.Model.TestCollision (iX, iY, param, out v, out f) == null )
            {
                return;
            }
            var loc = new Location (v);
            this.AddSegment (loc);
        }

        /// <summary>
        /// </summary>
        public void UpdateMeasure (int iX, int iY, bool bSnapPoint, bool bSnapEdge)
        {
            // Cursor counterpart of the screen-space AddSegment, with the same collision filtering
            // and snap radius; it checks only Active before reading _measurement.
            if ( !this.Active )
            {
                return;
            }

            // Update temporary measurement line and location marker
            UpdateMeasureParam.ColideWithPointCloudDistance = this._measurement.Width;
            Vector3 v;
            float f;
            CollisionParam updateCollisionParam = UpdateMeasureParam;
            updateCollisionParam.ColideWithPointCloudDistance = this._measurement.Width;

            // Remove pointcloud and terrain
            if (!this.Model.RenderTerrain && this.Model.IsCcf3 || !this.Model.RenderHouses)
                updateCollisionParam = new CollisionParam(updateCollisionParam.ColideWithBuildings && this.Model.RenderHouses, updateCollisionParam.ColideWithTerrain && (this.Model.RenderTerrain && this.Model.IsCcf3),
                updateCollisionParam.ColideWithStockOverlays, updateCollisionParam.ColideWithStaticOverlays, updateCollisionParam.ColideWithDynamicOverlays, updateCollisionParam.ColideWithVectorOverlays,
                updateCollisionParam.ColideWithPointCloudDistance);

            updateCollisionParam.SnapPoint = bSnapPoint ? 4 * this._measurement.Width / 3f : 0;
            updateCollisionParam.SnapLine = bSnapEdge ? 4 * this._measurement.Width / 3f : 0;
            // Only a hit moves the preview; a miss leaves it where it was.
            if ( this.Model.TestCollision (iX, iY, updateCollisionParam, out v, out f) != null )
            {
                this.UpdateMeasure (new Location (v));
            }
        }

        /// <summary>
        /// </summary>
        public void UpdateMeasure (Location loc)
        {
            // Moves the running measurement's preview to loc. Before the first click it places the
            // start marker; afterwards it moves the rubber band, the markers and the derived
            // values. In every mode it then rebuilds the labels and raises MeasurementUpdated.
            if ( !this.Active )
            {
                return;
            }

            // Render current measure from start location to given position.
            Color color = Color.FromArgb (this._measurement.Color.R, this._measurement.Color.G, this._measurement.Color.B);
            switch ( this._measurement.Mode )
            {
                // Height measurement.
                case MeasuringMode.LineHeight:
                    // Before the first click there is no band. The start sphere is created on the
                    // first call and moved on later ones, and Start and End follow the cursor.
                    if ( this._lineMeasuring == null )
                    {
                        // Create initial line and location marker
                        Location location = loc.Clone();
                        if ( this._listNodeMarker == null )
                        {
                            Overlay startSphere = this._overlayFactory.CreateSphere(this._measurement.Width * 2, ConverterXna.DrawingColorToXnaColor(this._measurement.Color), Overlay.OverlayKind.Stock);
                            OverlayMaterial om = startSphere.GetPartMaterial(0);
                            startSphere.SetPartMaterial(0, om);
                            startSphere.Position = new Location(location.Model);
                            startSphere.AlwaysOnTop = this._measurement.AlwaysOnTop;
                            this._listNodeMarker = new List<Overlay>();
                            this._listNodeMarker.Add(startSphere);
                        }
                        else
                        {
                            this._listNodeMarker[0].Position = location;
                        }
                        this._measurement.Start = loc.Clone();
                        this._measurement.End = loc.Clone();
                    }
                    else
                    {
                        // After the first click the band's End keeps the start's horizontal
                        // coordinates and takes only the cursor's up coordinate, so the line is
                        // vertical. Example with Y up: start (10, 5, 20) and cursor (13, 9, 24)
                        // give end (10, 9, 20) and Length 4.
                        if(Location.UpAxis == CoordinateSystemAxis.YAxis)
                            // Make sure, that the height of start and end location are the same.
                            this._lineMeasuring.End = new Vector3(this._lineMeasuring.Start.X, loc.Model.Y, this._lineMeasuring.Start.Z);
                        else
                            this._lineMeasuring.End = new Vector3(this._lineMeasuring.Start.X, this._lineMeasuring.Start.Y, loc.Model.Z);

                        this._measurement.End = new Location (this._lineMeasuring.End);
                        this._measurement.Length = (this._measurement.End.Model - this._measurement.Start.Model).Length;

                        // Update end and termination location
                        if ( this._listNodeMarker.Count > 1 )
                        {
                            // Markers are [start, vertical end, cursor]. Index 1 follows the
                            // vertical end and the last one the raw cursor position.
                            this._listNodeMarker[1].Position = this._measurement.End;
                            this._listNodeMarker[this._listNodeMarker.Count - 1].Position = loc.Clone ();
                        }
                        else
                        {
                            // New Termination sphere
                            Overlay sphere = this._overlayFactory.CreateSphere (this._measurement.Width * 2, ConverterXna.DrawingColorToXnaColor (color),
                                Overlay.OverlayKind.Stock);
                            // On the first move after the click both extra spheres are created,
                            // the second copying the first's position; later moves only reposition
                            // them.
                            OverlayMaterial om = sphere.GetPartMaterial (0);
                            om.Alpha = this._measurement.Color.A / 255f;
                            sphere.SetPartMaterial (0, om);
                            sphere.Position = new Location (this._lineMeasuring.End);
                            sphere.AlwaysOnTop = this._measurement.AlwaysOnTop;
                            this._listNodeMarker.Add (sphere);


                            // New Termination sphere
                            sphere = this._overlayFactory.CreateSphere (this._measurement.Width * 2, ConverterXna.DrawingColorToXnaColor (color),
                                Overlay.OverlayKind.Stock);
                            om = sphere.GetPartMaterial (0);
                            om.Alpha = this._measurement.Color.A / 255f;
                            sphere.SetPartMaterial (0, om);
                            sphere.Position = new Location (this._listNodeMarker[this._listNodeMarker.Count - 1].Position.Model);
                            sphere.AlwaysOnTop = this._measurement.AlwaysOnTop;
                            this._listNodeMarker.Add (sphere);
                        }

                        // Update termination line
                        if ( this._lineTermination != null )
                        {
                            // The termination line, from the vertical end to the cursor, is
                            // recreated on each move instead of being moved.
                            this._lineTermination.Dispose ();
                        }
                        this._lineTermination = this._lineManager.CreateSingleLine (this._listNodeMarker[1].Position.Model,
                            this._listNodeMarker[this._listNodeMarker.Count - 1].Position.Model, ConverterXna.DrawingColorToXnaColor (this._measurement.Color),
                            this._measurement.Width);
                        this._lineTermination.AlwaysOnTop = this._measurement.AlwaysOnTop;
                    }
                    break;

                // Single line measurements.
                case MeasuringMode.LineOfSight:
                case MeasuringMode.LineDistance:
                    // Before the first click LineDistance places and then moves a start sphere
                    // whose name gets _START. Line of sight does not enter this branch, because
                    // Begin already created its band.
                    if ( this._lineMeasuring == null )
                    {
                        // Create initial location marker
                        Location location = loc.Clone();
                        if ( this._listNodeMarker == null )
                        {
                            Overlay startSphere = this._overlayFactory.CreateSphere(this._measurement.Width * 2, ConverterXna.DrawingColorToXnaColor(color), Overlay.OverlayKind.Stock);
                            startSphere.Name += "_START";
                            OverlayMaterial om = startSphere.GetPartMaterial(0);
                            om.Alpha = this._measurement.Color.A / 255f;
                            startSphere.SetPartMaterial(0, om);
                            startSphere.Position = new Location(location.Model);
                            startSphere.AlwaysOnTop = this._measurement.AlwaysOnTop;
                            this._listNodeMarker = new List<Overlay>();
                            this._listNodeMarker.Add(startSphere);
                        }
                        else
                        {
                            this._listNodeMarker[0].Position = location;
                        }
                        this._measurement.Start = loc.Clone();
                        this._measurement.End = loc.Clone();
                    }
                    else
                    {
                        this._lineMeasuring.End = loc.Model;

                        // Calculate pitch from height difference and horizontal distance
                        Vector3 horizontalStart = this._lineMeasuring.Start;
                        // Pitch in degrees is atan(rise / horizontal run). The run comes from
                        // copies of start and end with the up coordinate zeroed. Example: rise 3
                        // and run 4 give atan(0.75), about 36.87°; a purely vertical line gives
                        // ±90°.
                        Vector3 horizontalEnd = this._lineMeasuring.End;
                        float heightDifference;
                        if ( Location.UpAxis == CoordinateSystemAxis.YAxis )
                        {
                            heightDifference = this._lineMeasuring.End.Y - this._lineMeasuring.Start.Y;
                            horizontalStart.Y = 0;
                            horizontalEnd.Y = 0;
                        }
                        else
                        {
                            heightDifference = this._lineMeasuring.End.Z - this._lineMeasuring.Start.Z;
                            horizontalStart.Z = 0;
                            horizontalEnd.Z = 0;
                        }
                        float horizontalDistance = (horizontalEnd - horizontalStart).Length;
                        this._measurement.Pitch = Convert.ToSingle (Math.Atan (heightDifference / horizontalDistance) * (180.0 / Math.PI));

                        this._measurement.End = new Location (this._lineMeasuring.End);
                        // Length is the full 3D distance, not the run: rise 3 and run 4 give
                        // Length 5.
                        this._measurement.Length = (this._measurement.End.Model - this._measurement.Start.Model).Length;

                        // Update end location
                        if ( this._listNodeMarker == null )
                        {
                            this._listNodeMarker = new List<Overlay> ();
                        }
                        // The end sphere, named with _END, is added once while only the start
                        // marker exists and then follows End.
                        if ( this._listNodeMarker.Count > 1 )
                        {
                            this._listNodeMarker[this._listNodeMarker.Count - 1].Position = this._measurement.End;
                        }
                        else
                        {
                            Overlay endSphere = this._overlayFactory.CreateSphere (this._measurement.Width * 2, ConverterXna.DrawingColorToXnaColor (color),
                                Overlay.OverlayKind.Stock);
                            endSphere.Name += "_END";
                            OverlayMaterial om = endSphere.GetPartMaterial (0);
                            om.Alpha = this._measurement.Color.A / 255f;
                            endSphere.SetPartMaterial (0, om);
                            endSphere.Position = this._measurement.End;
                            endSphere.AlwaysOnTop = this._measurement.AlwaysOnTop;
                            this._listNodeMarker.Add (endSphere);
                        }
                    }
                    break;

                // Multi line measurements.
                case MeasuringMode.PolyLine:
                case MeasuringMode.Area:
                    // Before the first click the start sphere follows the cursor, as in the
                    // single-line modes.
                    if ( this._lineMeasuring == null )
                    {
                        // Create initial location marker
                        Location location = loc.Clone();
                        if ( this._listNodeMarker == null )
                        {
                            Overlay startSphere = this._overlayFactory.CreateSphere(this._measurement.Width * 2, ConverterXna.DrawingColorToXnaColor(color), Overlay.OverlayKind.Stock);
                            OverlayMaterial om = startSphere.GetPartMaterial(0);
                            om.Alpha = this._measurement.Color.A / 255f;
                            startSphere.SetPartMaterial(0, om);
                            startSphere.Position = new Location(location.Model);
                            startSphere.AlwaysOnTop = this._measurement.AlwaysOnTop;
                            this._listNodeMarker = new List<Overlay>();
                            this._listNodeMarker.Add(startSphere);
                        }
                        else
                        {
                            this._listNodeMarker[0].Position = location;
                        }
                        this._measurement.Start = loc.Clone();
                        this._measurement.End = loc.Clone();
                    }
                    else
                    {
                        // Update temporary measurement line.
                        this._lineMeasuring.End = loc.Model;

                        // Update termination line
                        if ( this._measurement.Mode == MeasuringMode.Area && this._lineTermination != null )
                        {
                            this._lineTermination.End = loc.Model;
                        }

                        // Sum up the total length
                        float length = this._lineMeasuring.Length;
                        if ( this._measurement.Line != null )
                        {
                            length += this._measurement.Line.Length;
                        }
                        if ( this._lineTermination != null )
                        {
                            length += this._lineTermination.Length;
                        }
                        // Only PolyLine moves End with the cursor; an Area keeps End at its first
                        // click.
                        if ( this._measurement.Mode == MeasuringMode.PolyLine )
                        {
                            this._measurement.End = new Location (this._lineMeasuring.End);
                        }
                        this._measurement.Length = length;
                        // The last marker is the sphere from the latest click, dragged along the
                        // band's end.
                        this._listNodeMarker[this._listNodeMarker.Count - 1].Position = new Location (this._lineMeasuring.End);
                    }
                    break;

                // Multi point measurements.
                case MeasuringMode.Points:
                case MeasuringMode.TwoPoints:
                case MeasuringMode.TIN:
                    {
                        // On the first call one marker is created. From then on the last marker
                        // follows the cursor, and Start and End are read back from the first and
                        // last markers.
                        Location location = loc.Clone();
                        if ( this._listNodeMarker == null )
                        {
                            Overlay nodeSphere = this._overlayFactory.CreateSphere(this._measurement.Width * 2, ConverterXna.DrawingColorToXnaColor(color),
                            Overlay.OverlayKind.Stock);
                            OverlayMaterial om = nodeSphere.GetPartMaterial(0);
                            om.Alpha = this._measurement.Color.A / 255f;
                            nodeSphere.SetPartMaterial(0, om);
                            nodeSphere.Position = new Location(location.Model);
                            nodeSphere.AlwaysOnTop = this._measurement.AlwaysOnTop;
                            this._listNodeMarker = new List<Overlay>();
                            this._listNodeMarker.Add(nodeSphere);
                        }
                        else
                        {
                            this._listNodeMarker[this._listNodeMarker.Count - 1].Position = location;
                        }
                        this._measurement.Start = this._listNodeMarker[0].Position;
                        this._measurement.End = this._listNodeMarker[this._listNodeMarker.Count - 1].Position;
                        break;
                    }
                default:
                    break;
            }

            // Update measurement text.
            this._measurement.UpdateMeasurementTexts (this.Model.TextManager, this._listNodeMarker);

            // Inform subscribers
            if ( this.MeasurementUpdated != null )
            {
                // Subscribers are told only after the labels were rebuilt from the live markers,
                // the cursor marker included.
                this.MeasurementUpdated (this, new EventArgs<Measurement> (this._measurement));
            }
        }

        /// <summary>
        /// </summary>
        public void Stop ()
        {
            // Finishes the running measurement and keeps it if its mode's minimum is met;
            // otherwise subscribers get MeasurementCanceled.
            this.Stop (false);
        }

        /// <summary>
        /// </summary>
        public void Cancel ()
        {
            // Ends the running measurement and always discards it; subscribers get
            // MeasurementCanceled.
            this.Stop (true);
        }
        #endregion Public Methods

        #region Nested Types

        /// <summary>
        ///     Defines the measuring mode (or measurement type)
        /// </summary>
        public enum MeasuringMode
        {
            /// <summary>
            ///     Measure points and show their coordinates.
            /// </summary>
            Points,

            /// <summary>
            ///     Measure single line of sight (like laser rangefinder).
            /// </summary>
            LineOfSight,

            /// <summary>
            ///     Measure single line distance.
            /// </summary>
            LineDistance,

            /// <summary>
            ///     Measure line up/down height difference without horizontal distance.
            /// </summary>
            LineHeight,

            /// <summary>
            ///     Measure line distance with multiple lines without closing end to end.
            /// </summary>
            PolyLine,

            /// <summary>
            ///     Measure line distance with multiple lines with closing end to end.
            /// </summary>
            Area,

            /// <summary>
            /// Vertical wall through the clicked corners, spanning the city blocks below them.
            /// </summary>
            Wall,
            /// <summary>
            /// Two clicked points; AddSegment stops after the second.
            /// </summary>
            TwoPoints,
            /// <summary>
            /// Clicked points triangulated into a surface whose area is the sum of its triangles.
            /// </summary>
            TIN,

            // the names that the measuring windows of the desktop viewer and the browser control use (p002)
            ReferencePoints = Points,
            /// <summary>
            /// Each alias has the same value as its member, so a case on Points also matches
            /// ReferencePoints, and Triangle and TrianglePatch both equal TIN.
            /// </summary>
            Distance = LineDistance,
            Height = LineHeight,
            Path = PolyLine,
            Triangle = TIN,
            TrianglePatch = TIN,
            BoundingBox = TwoPoints
        }

        /// <summary>
        /// </summary>
        public class Measurement : IDisposable
        {
            #region Private Members

            /// <summary>
            /// Identity of the measurement; Equals and GetHashCode compare only this value.
            /// </summary>
            private readonly int _id;

            /// <summary>
            /// </summary>

            internal List<Text3D> Texts = null;

            /// <summary>
            /// Service callback run once at the end of Dispose and then cleared.
            /// </summary>
            private EventHandler _ehDisposed;

            private bool _bHighlighted;
            /// <summary>
            /// Width, colour and AlwaysOnTop are copied into the attached overlays by the property
            /// setters below.
            /// </summary>
            private float _fWidth;
            private Color _color;
            private bool _bAlwaysOnTop;
            /// <summary>
            /// Used by the Width setter to rebuild node spheres; Dispose sets it to null.
            /// </summary>
            private IOverlayFactory _overlayFactory;

            #endregion Private Members

            #region Public Properties

            /// <summary>
            ///     Unique measurement id for this session.
            /// </summary>
            public int Id
            {
                get
                {
                    return this._id;
                }
            }

            /// <summary>
            ///     Gets the measuring mode or measurement type
            /// </summary>
            public MeasuringMode Mode { get; private set; }

            /// <summary>
            ///     Gets/sets the name of this measurement
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            ///     Whether this object is currently highlighted or not
            /// </summary>
            public bool Highlighted
            {
                get
                {
                    return this._bHighlighted;
                }
                set
                {
                    // Switching on recolours the attached overlays with
                    // RuntimeConstants.ActiveHighlightColor, whose alpha is the measurement's
                    // alpha plus 76, capped at 255. Switching off restores the measurement's own
                    // colour. Example: alpha 100 becomes 176, and alpha 200 becomes 255.
                    this._bHighlighted = value;
                    Color highlightColor = Color.FromArgb (Math.Min ( 255, this._color.A + 76),
                        RuntimeConstants.ActiveHighlightColor.R, 
                        RuntimeConstants.ActiveHighlightColor.G,
                        RuntimeConstants.ActiveHighlightColor.B);
                    Color activeChainColor = RuntimeConstants.ActiveHighlightColor;
                    if ( this.Wall != null )
                    {
                        this.Wall.WallColor = value ? highlightColor : this._color;
                    }
                    Color renderColor = Color.FromArgb (this._color.R, this._color.G, this._color.B);

                    if ( this.Line != null )
                    {
                        // The line uses the highlight constant unchanged when on, and the opaque
                        // RGB colour when off.
                        this.Line.Color = value ? ConverterXna.DrawingColorToXnaColor (activeChainColor) : ConverterXna.DrawingColorToXnaColor (renderColor);
                    }
                    if ( this.AreaMarker != null )
                    {
                        OverlayMaterial om = this.AreaMarker.GetPartMaterial (0);
                        om.AmbientColor = value ? highlightColor : renderColor;
                        om.DiffuseColor = value ? highlightColor : renderColor;
                        om.SpecularColor = value ? highlightColor : renderColor;
                        om.Alpha = value ? this._color.A / 255f : this._color.A / 255f;
                        this.AreaMarker.SetPartMaterial (0, om);
                    }
                    if ( this.NodeMarker != null )
                    {
                        foreach ( var m in this.NodeMarker )
                        {
                            OverlayMaterial om = m.GetPartMaterial (0);
                            om.AmbientColor = value ? highlightColor : renderColor;
                            om.DiffuseColor = value ? highlightColor : renderColor;
                            om.SpecularColor = value ? highlightColor : renderColor;
                            // Node spheres take the raised highlight alpha when on and the
                            // measurement's own alpha when off.
                            om.Alpha = value ? highlightColor.A / 255f : this._color.A / 255f;
                            m.SetPartMaterial (0, om);
                        }
                    }
                }
            }

            /// <summary>
            ///     Gets the node markers. Only if measurement mode is not area or wall.
            /// </summary>
            internal IList<Overlay> NodeMarker { get; set; }

            /// <summary>
            ///     Gets the area marker. Only if measurement mode is area.
            /// </summary>
            internal Overlay AreaMarker { get; set; }

            /// <summary>
            ///     Gets/sets whether this overlay will be rendered allways on top or not.
            /// </summary>
            public bool AlwaysOnTop
            {
                get
                {
                    return this._bAlwaysOnTop;
                }
                set
                {
                    // Pushed to the line, the area marker and every node marker; the wall is not
                    // touched here.
                    this._bAlwaysOnTop = value;
                    if ( this.Line != null )
                    {
                        this.Line.AlwaysOnTop = value;
                    }
                    if ( this.AreaMarker != null )
                    {
                        this.AreaMarker.AlwaysOnTop = value;
                    }
                    if ( this.NodeMarker != null )
                    {
                        foreach ( Overlay ovl in this.NodeMarker )
                        {
                            ovl.AlwaysOnTop = value;
                        }
                    }
                }
            }

            /// <summary>
            ///     Gets/sets the width for lines (and wall width).
            /// </summary>
            public float Width
            {
                get
                {
                    return this._fWidth;
                }
                set
                {
                    // Wall and line widths are set directly. Node spheres get their size only when
                    // CreateSphere makes them. So each sphere is replaced by a new one of twice
                    // the width at the same position, and the old one is disposed.
                    this._fWidth = value;

                    if ( this.Wall != null )
                    {
                        this.Wall.WallWidth = value;
                    }
                    if ( this.Line != null )
                    {
                        this.Line.Width = value;
                    }
                    if ( this.NodeMarker != null )
                    {
                        Color color = Color.FromArgb (this.Color.R, this.Color.G, this.Color.B);

                        for ( int i = 0; i < this.NodeMarker.Count; i++ )
                        {
                            Overlay sphere = this._overlayFactory.CreateSphere (this._fWidth * 2, ConverterXna.DrawingColorToXnaColor (color),
                                Overlay.OverlayKind.Stock);
                            OverlayMaterial om = sphere.GetPartMaterial (0);
                            om.Alpha = this.Color.A / 255f;
                            sphere.SetPartMaterial (0, om);
                            sphere.Position = this.NodeMarker[i].Position;
                            this.NodeMarker[i].Dispose ();
                            this.NodeMarker[i] = sphere;
                        }
                    }
                }
            }

            /// <summary>
            ///     Gets the start location
            /// </summary>
            public Location Start { get; internal set; }

            /// <summary>
            ///     Gets the end location
            /// </summary>
            public Location End { get; internal set; }

            /// <summary>
            ///     Gets the pitch from start to end location. Only valid for line and line of sight mode.
            /// </summary>
            public float Pitch { get; internal set; }

            /// <summary>
            ///     Gets the measured area. Only valid for area and TIN mode.
            /// </summary>
            public float Area { get; internal set; }

            /// <summary>
            ///     Gets the height from start to end location. Only valid for line height mode.
            /// </summary>
            public float Height
            {
                get
                {
                    // With nodes, the height is the spread between the lowest and highest Geo Z,
                    // so it is never negative. Example: Z values 12.5, 20 and 15 give 7.5. Without
                    // nodes it falls back to End minus Start, which keeps its sign.
                    if ( this.Nodes != null && this.Nodes.Count > 0 )
                    {
                        // Calulate height at polyine thrue lowest and highest point
                        decimal low = decimal.MaxValue;
                        decimal high = decimal.MinValue;
                        foreach ( Location node in this.Nodes )
                        {
                            low = Math.Min (low, node.Geo.Z);
                            high = Math.Max (high, node.Geo.Z);
                        }
                        return (float)Math.Abs (low - high);
                    }
                    // Fallback to simple heigt calculation
                    return (float)(this.End.Geo.Z - this.Start.Geo.Z);
                }
            }

            /// <summary>
            ///     Gets/sets the measurement's color.
            /// </summary>
            public Color Color
            {
                get
                {
                    return this._color;
                }
                set
                {
                    // Stores the full ARGB value. Line and material colours get the opaque RGB
                    // part, and the material alpha carries the transparency. The wall receives the
                    // colour including alpha.
                    this._color = value;
                    var c = Color.FromArgb (value.R, value.G, value.B);
                    if ( this.Line != null )
                    {
                        this.Line.Color = ConverterXna.DrawingColorToXnaColor (c);
                    }
                    if ( this.Wall != null )
                    {
                        this.Wall.WallColor = value;
                    }
                    if ( this.AreaMarker != null )
                    {
                        OverlayMaterial om = this.AreaMarker.GetPartMaterial (0);
                        om.AmbientColor = c;
                        om.DiffuseColor = c;
                        om.SpecularColor = c;
                        om.Alpha = value.A / 255f;
                        this.AreaMarker.SetPartMaterial (0, om);
                    }
                    if ( this.NodeMarker != null )
                    {
                        foreach ( var m in this.NodeMarker )
                        {
                            OverlayMaterial om = m.GetPartMaterial (0);
                            om.AmbientColor = c;
                            om.DiffuseColor = c;
                            om.SpecularColor = c;
                            om.Alpha = value.A / 255f;
                            m.SetPartMaterial (0, om);
                        }
                    }
                }
            }

            /// <summary>
            ///     Gets the lines. Only if measurement mode is polyline or area.
            /// </summary>
            internal Lines.Line Line { get; set; }

            /// <summary>
            ///     Gets the wall. Only if measurement mode is wall.
            /// </summary>
            internal WallOverlay Wall { get; set; }

            /// <summary>
            ///     Gets/sets the length.
            /// </summary>
            public float Length { get; internal set; }

            /// <summary>
            ///     Controls the visibility of this measurement
            /// </summary>
            public bool Visible
            {
                get
                {
                    // Visibility is read from one overlay per mode: the first node marker, the
                    // line, or the wall for any other mode. A missing overlay reads as invisible.
                    switch ( this.Mode )
                    {
                        case MeasuringMode.Points:
                        case MeasuringMode.TwoPoints:
                        case MeasuringMode.TIN:
                            return this.NodeMarker == null || this.NodeMarker.Count <= 0 ? false : this.NodeMarker[0].Visible;

                        case MeasuringMode.LineOfSight:
                        case MeasuringMode.LineDistance:
                        case MeasuringMode.LineHeight:
                        case MeasuringMode.PolyLine:
                        case MeasuringMode.Area:
                            return this.Line != null && this.Line.Visible;

                        default:
                            return this.Wall != null && this.Wall.Visible;
                    }
                }
                set
                {
                    // The setter writes every attached overlay and label regardless of mode, so
                    // reading and writing can involve different overlays.
                    if ( this.AreaMarker != null )
                    {
                        this.AreaMarker.Visible = value;
                    }
                    if ( this.Line != null )
                    {
                        this.Line.Visible = value;
                    }
                    if ( this.Wall != null )
                    {
                        this.Wall.Visible = value;
                    }
                    if ( this.NodeMarker != null )
                    {
                        foreach ( Overlay o in this.NodeMarker )
                        {
                            o.Visible = value;
                        }
                    }
                    if ( this.Texts != null )
                    {
                        foreach ( Text3D txt in this.Texts )
                        {
                            txt.Visible = value;
                        }
                    }
                }
            }

            /// <summary>
            ///     Gets/sets the triangles. Only if measurement mode is area.
            /// </summary>
            public ReadOnlyCollection<ITriangle> Triangles
            {
                get
                {
                    // Returns a fresh read-only copy of the area marker's triangles; it is empty
                    // when no area marker exists.
                    List<ITriangle> listRes = new List<ITriangle>();
                    if ( this.AreaMarker != null )
                    {
                        foreach ( ITriangle tri in this.AreaMarker.Triangles )
                        {
                            listRes.Add (tri);
                        }
                    }
                    return listRes.AsReadOnly ();
                }
            }

            /// <summary>
            ///     Gets/sets the nodes, representing the measurement.
            /// </summary>
            public IList<Location> Nodes
            {
                get
                {
                    // Builds a new list on every read, from the node marker positions, the line
                    // points or the wall corners, depending on mode.
                    List<Location> listRes = new List<Location> ();
                    switch ( this.Mode )
                    {
                        case MeasuringMode.Points:
                        case MeasuringMode.TwoPoints:
                        case MeasuringMode.TIN:
                            if ( this.NodeMarker != null )
                            {
                                foreach ( Overlay o in this.NodeMarker )
                                {
                                    listRes.Add (o.Position);
                                }
                            }
                            break;

                        case MeasuringMode.LineOfSight:
                        case MeasuringMode.LineDistance:
                        case MeasuringMode.LineHeight:
                        case MeasuringMode.PolyLine:
                        case MeasuringMode.Area:
                            if ( this.Line != null )
                            {
                                foreach ( Vector3 v in this.Line.Points )
                                {
                                    listRes.Add (new Location (v));
                                }
                            }
                            break;

                        case MeasuringMode.Wall:
                            if ( this.Wall != null )
                            {
                                foreach ( Location loc in this.Wall.Corners )
                                {
                                    listRes.Add (loc);
                                }
                                // A wall's corner ring is closed by repeating the first corner.
                                // Example: corners A, B, C give A, B, C, A.
                                listRes.Add (this.Wall.Corners[0]);
                            }
                            break;
                    }
                    return listRes.AsReadOnly ();
                }
            }

            #endregion Public Properties

            #region Constructor

            internal Measurement (int id, MeasuringMode mode, string name, float fWidth, Color color, bool bAlwaysOnTop,
                IOverlayFactory overlayFactory,
                EventHandler ehDisposed)
            {
                // Only stores values; the service attaches line, wall, area and node overlays
                // later.
                this._id = id;
                this.Mode = mode;
                this.Name = name;
                this._fWidth = fWidth;
                this._color = color;
                this._bAlwaysOnTop = bAlwaysOnTop;
                this._overlayFactory = overlayFactory;
                this._ehDisposed = ehDisposed;
            }

            #endregion Constructor

            #region Public Methods

            /// <summary>
            ///     Returns a readable string with measurement values.
            /// </summary>
            public override string ToString ()
            {
                // Writes one key=value line each for Start, End, Length, Height, Pitch and Area,
                // with numbers in invariant culture. The nodes' Geo values follow, joined by
                // semicolons. A missing Start or End appends nothing after its key.
                StringBuilder sb = new StringBuilder ();
                sb.Append ("Start=").Append (this.Start != null ? this.Start.Geo.ToString () : null);
                sb.AppendLine ().Append ("End=").Append (this.End != null ? this.End.Geo.ToString () : null);
                sb.AppendLine ().Append ("Length=").Append (this.Length.ToString (CultureInfo.InvariantCulture));
                float height = this.Height;
                sb.AppendLine ().Append ("Height=").Append (height.ToString (CultureInfo.InvariantCulture));
                sb.AppendLine ().Append ("Pitch=").Append (this.Pitch.ToString (CultureInfo.InvariantCulture));
                sb.AppendLine ().Append ("Area=").Append (this.Area.ToString (CultureInfo.InvariantCulture));
                // c counts nodes, so the separator goes only between entries and never before the
                // first.
                int c = 0;
                sb.AppendLine ().Append ("Nodes=");
                foreach ( Location loc in this.Nodes )
                {
                    if ( c++ > 0 )
                    {
                        sb.Append (';');
                    }
                    sb.Append (loc.Geo);
                }
                return sb.ToString ();
            }

            /// <summary>
            ///     Returns a value indicating whether this object is the same as an other.
            /// </summary>
            public override bool Equals (object obj)
            {
                // The as cast gives null for other types, which the typed overload turns into
                // false.
                return this.Equals (obj as Measurement);
            }

            /// <summary>
            ///     Returns a value indicating whether this object is the same as an other.
            /// </summary>
            public bool Equals (Measurement other)
            {
                if ( other == null )
                {
                    return false;
                }

                if ( ReferenceEquals (this, other) )
                {
                    return true;
                }
                // Different instances count as equal when their ids match; GetHashCode hashes the
                // same id, so equal measurements share a hash.
                return other._id == this._id;
            }

            /// <summary>
            ///     Returns a hash code for this measurement.
            /// </summary>
            public override int GetHashCode ()
            {
                return this._id.GetHashCode ();
            }

            /// <summary>
            /// </summary>
            public void Dispose ()
            {
                // Releases every attached overlay and label and sets each reference to null, so a
                // repeated call finds nothing left to dispose.
                if ( this.AreaMarker != null )
                {
                    this.AreaMarker.Dispose ();
                    this.AreaMarker = null;
                }
                if ( this.NodeMarker != null )
                {
                    foreach ( Overlay ov in this.NodeMarker )
                    {
                        ov.Dispose ();
                    }
                    this.NodeMarker.Clear ();
                    this.NodeMarker = null;
                }
                if ( this.Texts != null )
                {
                    foreach (Text3D txt in this.Texts)
                    {
                        txt.Dispose();
                    }
                    this.Texts = null;
                }
                if ( this.Line != null )
                {
                    this.Line.Dispose ();
                    this.Line = null;
                }
                if ( this.Wall != null )
                {
                    this.Wall.Dispose ();
                    this.Wall = null;
                }

                // The service callback runs only after everything is released, and is cleared so
                // it fires at most once.
                if ( this._ehDisposed != null )
                {
                    this._ehDisposed (this, System.EventArgs.Empty); // Make sure this always stands laster
                    this._ehDisposed = null;
                }
                this._overlayFactory = null;
            }

            /// <summary>
            ///     Helper method creating the measurement text fields.
            /// </summary>
            internal void UpdateMeasurementTexts (TextRenderingManager textManager, IList<Overlay> listNodeMarker = null)
            {
                // Replaces all labels of this measurement. The live preview passes the service's
                // node markers, including the cursor marker; finished measurements use Nodes.
                IList<Location> listNodes = this.Nodes;

                // If an overlay is specified take these points instead of the ones in the measurment containing all points
                if (listNodeMarker != null)
                {
                    listNodes = new List<Location> ();
                    foreach (Overlay overlay in listNodeMarker)
                    {
                        listNodes.Add (overlay.Position);
                    }
                }

                // The old labels are disposed before the list is replaced, so labels never pile up
                // across updates.
                if ( this.Texts != null )
                {
                    foreach (Text3D txt in this.Texts)
                    {
                        txt.Dispose();
                    }
                }
                this.Texts = new List<Text3D> ();

                switch ( this.Mode )
                {
                    case MeasuringMode.LineOfSight:
                    case MeasuringMode.LineDistance:
                    case MeasuringMode.LineHeight:
                    case MeasuringMode.PolyLine:
                        // One label per segment at its midpoint, showing the 3D length to at most
                        // two decimals followed by m. Example: (0,0,0) to (3,4,0) gives 5m at
                        // (1.5, 2, 0). Modes without a case here get an empty label list.
                        if ( listNodes.Count > 1 )
                        {
                            for ( int i = 0; i < listNodes.Count - 1; i++ )
                            {
                                Location loc = listNodes[i];
                                Location locNext = listNodes[i + 1];
                                float distance = (loc.Model - locNext.Model).Length;
                                Location locText = new Location (loc.Model + (locNext.Model - loc.Model) / 2f);
                                string text = distance.ToString ("0.##", CultureInfo.InvariantCulture) + "m";
                                this.Texts.Add (textManager.CreateText ("Measurement", text, locText, false));
                            }
                        }
                        break;
                    case MeasuringMode.Area:
                        // Area gets a single label, and only once Area is positive; for Area mode
                        // that value is set in Stop.
                        if ( this.Area > 0 )
                        {
                            List<IPoint> coll = new List<IPoint> ();
                            // Accumulates the Geo Z of every node; divided by the node count it
                            // gives the label's height.
                            decimal maxZ = 0;
                            foreach ( Location node in this.Nodes )
                            {
                                coll.Add (new NetTopologySuite.Geometries.Point ((double)node.Geo.X, (double)node.Geo.Y, (double)node.Geo.Z));
                                maxZ += node.Geo.Z;
                            }
                            // The label's horizontal position is the NetTopologySuite centroid of
                            // the nodes' X and Y.
                            var centerpoint = new MultiPoint (coll.ToArray ()).Centroid;
                            Location lm = new Location (centerpoint.X, centerpoint.Y, (double)maxZ / this.Nodes.Count);
                            // With #.## a value below 1 has no leading zero, so an area of 0.5
                            // reads .5m².
                            this.Texts.Add (textManager.CreateText ("Measurement", this.Area.ToString ("#.##", CultureInfo.InvariantCulture) + "m²", lm, false));
                        }
                        break;
                }
            }

            #endregion Public Methods
        }

        #endregion Nested Types

        #region Public Events

        /// <summary>
        ///     Raised when a measurement will start.
        /// </summary>
        public event EventHandler<EventArgs<Measurement>> MeasurementStarted;

        /// <summary>
        ///     Raised when a measurement is deleted.
        /// </summary>
        public event EventHandler<EventArgs<Measurement>> MeasurementDeleted;

        /// <summary>
        ///     Raised when a measurement finished.
        /// </summary>
        public event EventHandler<EventArgs<Measurement>> MeasurementFinished;

        /// <summary>
        ///     Raised when a measurement is canceled.
        /// </summary>
        public event EventHandler MeasurementCanceled;

        /// <summary>
        ///     Raised when a measurement is updated.
        /// </summary>
        public event EventHandler<EventArgs<Measurement>> MeasurementUpdated;

        #endregion Public Events

        #region Public Properties

        /// <summary>
        ///     Whether the service is already active or not.
        /// </summary>
        public bool Active { get; private set; }

        /// <summary>
        ///     Returns a list with all measurements in this session.
        /// </summary>
        public ReadOnlyCollection<Measurement> Measurements
        {
            get
            {
                // Wraps the live list instead of copying it, so the view reflects later additions
                // and removals.
                return new ReadOnlyCollection<Measurement> (this._listMeasurements);
            }
        }

        /// <summary>
        ///     Returns the measurement currently in progress.
        /// </summary>
        public Measurement CurrentMeasurement
        {
            get
            {
                // Null when no measurement is running, because Stop clears the field before it
                // finishes the measurement.
                return this._measurement;
            }
        }
        #endregion Public Properties

        #region Private Members

        /// <summary>
        /// Rubber-band line from the last fixed point to the cursor; recreated at each PolyLine or
        /// Area click.
        /// </summary>
        private Lines.SingleLine _lineMeasuring;

        /// <summary>
        /// Second helper line: the closing line of an Area, or the vertical-end-to-cursor line of a
        /// LineHeight.
        /// </summary>
        private Lines.SingleLine _lineTermination;
        private LineManager _lineManager;
        /// <summary>
        /// Wall under construction; Stop moves it into the result.
        /// </summary>
        private WallOverlay _ovWall;

        /// <summary>
        /// Markers of the running measurement. Stop hands them to the result; in point, polyline
        /// and area modes it first removes the trailing cursor marker.
        /// </summary>
        private IList<Overlay> _listNodeMarker;
        /// <summary>
        /// True while the wall's second corner is still the placeholder added by the first click.
        /// </summary>
        private bool _bWallInitialized;

        private IOverlayFactory _overlayFactory;

        private Camera _camera;

        private IList<Measurement> _listMeasurements;
        private Measurement _measurement;

        private int _iNextId;

        /// <summary>
        /// Set only while Dispose runs, so disposal callbacks from measurements are ignored.
        /// </summary>
        private bool _bDisposing;

        /// <summary>
        /// Arguments in order: buildings, terrain, stock overlays, static, dynamic and vector
        /// overlays, point-cloud distance. Stock overlays are left out and everything else is hit.
        /// </summary>
        private static readonly CollisionParam AddSegmentParam = new CollisionParam (true, true,
            false, true,
            true, true, 0.1f);

        private static readonly CollisionParam UpdateMeasureParam = new CollisionParam (true, true,
            false, true,
            true, true, 0.1f);

        #endregion Private Members

        #region Private Methods

        /// <summary>
        /// </summary>
        private void Stop (bool bCancel)
        {
            // Does nothing unless a measurement is running. It detaches the measurement, validates
            // and finalises it per mode, and moves the overlays it keeps into it. Every leftover
            // helper is disposed. Then it either stores the measurement and raises
            // MeasurementFinished, or raises MeasurementCanceled.
            if ( this.Active )
            {
                this.Active = false;

                // Create Measurement
                Measurement result = this._measurement;
                this._measurement = null;
                if ( result != null )
                {
                    switch ( result.Mode )
                    {
                        case MeasuringMode.Points:
                        case MeasuringMode.TwoPoints:
                        case MeasuringMode.TIN:
                            // The trailing cursor marker is removed; what remains are the clicked
                            // points. Example: TwoPoints stops with three markers and keeps two.
                            if ( this._listNodeMarker != null && this._listNodeMarker.Count > 0 )
                            {
                                this._listNodeMarker[this._listNodeMarker.Count - 1].Dispose ();
                                this._listNodeMarker.RemoveAt (this._listNodeMarker.Count - 1);
                            }
                            if (this._listNodeMarker != null && this._listNodeMarker.Count > 0)
                            {
                                result.Start = this._listNodeMarker[0].Position;
                                result.End = this._listNodeMarker[this._listNodeMarker.Count - 1].Position;
                                result.NodeMarker = this._listNodeMarker;
                                this._listNodeMarker = null;
                                // A TIN needs three clicked points; with fewer it is discarded.
                                if ( result.Mode == MeasuringMode.TIN &&
                                    result.NodeMarker.Count < 3 )
                                {
                                    result.Dispose();
                                    result = null;
                                }

                            }
                            else
                            {
                                // No clicked point at all, so the measurement is discarded.
                                result.Dispose ();
                                result = null;
                            }
                            break;

                        case MeasuringMode.LineHeight:
                            // Needs the rubber band and at least the start and vertical-end
                            // markers.
                            if ( this._lineMeasuring == null || this._listNodeMarker == null || this._listNodeMarker.Count < 2 )
                            {
                                result.Dispose ();
                                result = null;
                                break;
                            }
                            // The final line runs through every marker (start, vertical end,
                            // cursor), but Length is only the first segment, the vertical height.
                            IList<Vector3> listPointsLine = new List<Vector3> ();
                            foreach ( Overlay ov in this._listNodeMarker )
                            {
                                listPointsLine.Add (ov.Position.Model);
                            }
                            result.Line = this._lineManager.CreateLine (listPointsLine, ConverterXna.DrawingColorToXnaColor (result.Color), result.Width);
                            result.Line.AlwaysOnTop = result.AlwaysOnTop;
                            result.Length = (listPointsLine[1] - listPointsLine[0]).Length;
                            result.Start = new Location (result.Line.Points[0]);
                            result.End = new Location (result.Line.Points[1]);
                            result.NodeMarker = this._listNodeMarker;
                            this._listNodeMarker = null;
                            break;

                        case MeasuringMode.LineOfSight:
                        case MeasuringMode.LineDistance:
                            // The final line is the rubber band's two ends; Length, Start and End
                            // are read back from it.
                            if ( this._lineMeasuring == null || this._listNodeMarker == null )
                            {
                                result.Dispose ();
                                result = null;
                                break;
                            }
                            IList<Vector3> listPointsLineOfSight = new List<Vector3> ();
                            listPointsLineOfSight.Add (this._lineMeasuring.Start);
                            listPointsLineOfSight.Add (this._lineMeasuring.End);
                            result.Line = this._lineManager.CreateLine (listPointsLineOfSight, ConverterXna.DrawingColorToXnaColor (result.Color), result.Width);
                            result.Line.AlwaysOnTop = result.AlwaysOnTop;
                            result.Length = result.Line.Length;
                            result.Start = new Location (result.Line.Points[0]);
                            result.End = new Location (result.Line.Points[result.Line.Points.Count - 1]);
                            result.NodeMarker = this._listNodeMarker;
                            this._listNodeMarker = null;
                            break;

                        case MeasuringMode.PolyLine:
                        case MeasuringMode.Area:
                            // Without a permanent Line, meaning fewer than two clicks, the
                            // measurement is discarded.
                            IList<Vector3> listPointsPolyLine = new List<Vector3> ();
                            if ( result.Line != null )
                            {
                                foreach ( Vector3 v in result.Line.Points )
                                {
                                    listPointsPolyLine.Add (v);
                                }
                                result.Line.Dispose ();
                                result.Line = null;

                                // Merge termination
                                if ( result.Mode == MeasuringMode.Area && listPointsPolyLine.Count > 0 )
                                {
                                    listPointsPolyLine.Add (listPointsPolyLine[0]);
                                }

                                result.Line = this._lineManager.CreateLine (listPointsPolyLine, ConverterXna.DrawingColorToXnaColor (result.Color), result.Width);
                                result.Line.AlwaysOnTop = result.AlwaysOnTop;
                                result.Length = result.Line.Length;
                                result.Start = new Location (result.Line.Points[0]);
                                result.End = new Location (result.Line.Points[result.Line.Points.Count - 1]);
                                // The trailing cursor marker is removed before the markers are
                                // handed over, leaving one per click.
                                this._listNodeMarker[this._listNodeMarker.Count - 1].Dispose ();
                                this._listNodeMarker.RemoveAt (this._listNodeMarker.Count - 1);
                                result.NodeMarker = this._listNodeMarker;
                                this._listNodeMarker = null;
                                if ( result.Mode == MeasuringMode.Area )
                                {
                                    // More than three points means at least three clicked vertices
                                    // plus the closing copy. Example: A, B, C, A has four.
                                    // CreatePolygon builds the fill and reports the area through
                                    // its out parameter; smaller rings are discarded.
                                    if (result.Line.Points.Count > 3)
                                    {
                                        float area;
                                        result.AreaMarker = this._overlayFactory.CreatePolygon (result.Line.Points, null, out area);
                                        OverlayMaterial om = result.AreaMarker.GetPartMaterial (0);
                                        om.Alpha = result.Color.A / 255f;
                                        Color c = Color.FromArgb (result.Color.R, result.Color.G, result.Color.B);
                                        om.AmbientColor = c;
                                        om.DiffuseColor = c;
                                        om.SpecularColor = c;
                                        result.AreaMarker.SetPartMaterial (0, om);
                                        result.AreaMarker.AlwaysOnTop = result.AlwaysOnTop;
                                        result.Area = area;
                                    }
                                    else
                                    {
                                        result.Dispose();
                                        result = null;
                                    }
                                }
                            }
                            else
                            {
                                result.Dispose ();
                                result = null;
                            }
                            break;
                        case MeasuringMode.Wall:
                            // Ownership of the wall moves to the result. With more than one corner
                            // it is kept, with Start and End both at the first corner and Length
                            // from WallLength.
                            result.Wall = this._ovWall;
                            this._ovWall = null;
                            if ( result.Wall != null && result.Wall.Corners.Count > 1 )
                            {
                                result.Start = result.Wall.Corners[0];
                                result.End = result.Wall.Corners[0];
                                result.Length = result.Wall.WallLength;
                            }
                            else
                            {
                                result.Dispose();
                                result = null;
                            }
                            break;
                    }
                }

                // Clean up node markers
                if ( this._listNodeMarker != null )
                {
                    // Whatever was not handed to the result is disposed here, including every
                    // marker of a discarded measurement.
                    foreach ( Overlay ovl in this._listNodeMarker )
                    {
                        ovl.Dispose ();
                    }
                    this._listNodeMarker.Clear ();
                    this._listNodeMarker = null;
                }

                // Clean up line
                if ( this._lineMeasuring != null )
                {
                    this._lineMeasuring.Dispose ();
                    this._lineMeasuring = null;
                }

                // Clean up termination line
                if ( this._lineTermination != null )
                {
                    this._lineTermination.Dispose ();
                    this._lineTermination = null;
                }

                // Cancel?
                if ( bCancel && result != null )
                {
                    // Cancel throws away even a result that passed the checks above.
                    result.Dispose ();
                    result = null;
                }

                // Inform subscribers
                if ( result != null )
                {
                    // Labels are rebuilt from Nodes before the measurement joins the list. A
                    // discarded or cancelled result instead ends with MeasurementCanceled. Its
                    // Dispose above has already run OnMeasurementDisposed, which raised
                    // MeasurementDeleted.
                    result.UpdateMeasurementTexts (this.Model.TextManager);
                    this._listMeasurements.Add (result);
                    if ( this.MeasurementFinished != null )
                    {
                        this.MeasurementFinished (this, new EventArgs<Measurement> (result));
                    }
                }

                else
                {
                    if ( this.MeasurementCanceled != null )
                    {
                        this.MeasurementCanceled (this, System.EventArgs.Empty);
                    }

                }
            }
        }



        #endregion Private Methods

        /// <summary>
        /// Finds the wall's vertical extent along the up axis from the bounding boxes of the city
        /// blocks containing the corners: min is the lowest block bottom and max the highest block
        /// top. If no corner lies in an existing block, the model's bounding box supplies the
        /// missing value. max is always raised by 2 at the end.
        /// </summary>
        private void GetWallMinMax(IList<Location> listNodes, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;

            foreach (Location location in listNodes)
            {
                Shared.CCF3.BlockIdx idx = this.Model.BlockManager.GetBlockIdx(location.Model);
                Shared.Interfaces.IBlock block = this.Model.BlockManager.GetBlock(idx);
                if (block != null)
                {
                    if(Location.UpAxis == CoordinateSystemAxis.YAxis)
                        min = Math.Min(min, block.Box.LowerLeft.Y);
                    else
                        min = Math.Min(min, block.Box.LowerLeft.Z);


                    if (Location.UpAxis == CoordinateSystemAxis.YAxis)
                        max = Math.Max(max, block.Box.UpperRight.Y);
                    else
                        max = Math.Max(max, block.Box.UpperRight.Z);
                }
            }

            // min still at its starting value means no block was found, so the model's lower bound
            // is used.
            if (Math.Abs(min - float.MaxValue) < float.Epsilon)
            {
                if(Location.UpAxis == CoordinateSystemAxis.YAxis)
                    min = this.Model.BoundingBox.LeftLowerFront.Model.Y;
                else
                    min = this.Model.BoundingBox.LeftLowerFront.Model.Z;
            }

            if (Math.Abs(max - float.MinValue) < float.Epsilon)
            {
                if(Location.UpAxis == CoordinateSystemAxis.YAxis)
                    max = this.Model.BoundingBox.RightUpperBack.Model.Y;
                else
                    max = this.Model.BoundingBox.RightUpperBack.Model.Z;
            }
            // Example: blocks spanning 10 to 35 give a bottom of 10 and a top of 37, so AddSegment
            // sets WallHeight to 27.
            max += 2f;
        }
    }
}
