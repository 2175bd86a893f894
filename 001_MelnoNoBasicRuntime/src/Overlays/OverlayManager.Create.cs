/*
 * Builds overlay objects of several shapes and registers each one with this manager through Add
 * before returning it. The grid box and the polygon get a new prototype on every call, with vertex
 * and index buffers filled on Runtime.Device. The circle, cylinder, sphere and wall take their
 * prototype from _dicGeometryPool by name and build and register it only when the lookup misses,
 * so later overlays of the same kind share one prototype. Instances differ only in material,
 * scaling, orientation and position. Feature overlays come from WKT text, WKT files,
 * NetTopologySuite geometries or a Delaunay triangulation and all pass through GetFeatures. The
 * shorter overloads only fill in defaults for color, style, line width or name and forward to the
 * fuller ones.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Properties;
using MelnoNo.BasicRuntime.Utils;
using Shared.Classes;
using MelnoNo.BasicRuntime.Utils.Xna;
using NetTopologySuite.IO;
using CityViewer.XML.Types;
using log4net;

namespace MelnoNo.BasicRuntime.Overlays
{
    internal partial class OverlayManager : IOverlayManager, IMemoryUsageManager, IOverlayFactory, IOverlayGridManager, IOverlayRenderManager
    {
        #region Implemenation of IOverlayManager

        #region Grid

        public Overlay CreateGridBox(BoundingBox3D box, Color color, Overlay.OverlayKind kind)
        {
            // Only the first eight slots get a corner position. The index buffer below refers to
            // slots 0 to 7 only.
            VertexPositionColor[] verts = new VertexPositionColor[12];
            verts[0] = new VertexPositionColor(box.vecLeftLowerBack.V(), color);
            verts[1] = new VertexPositionColor(box.vecRightLowerBack.V(), color);
            verts[2] = new VertexPositionColor(box.vecRightUpperBack.V(), color);
            verts[3] = new VertexPositionColor(box.vecLeftUpperBack.V(), color);
            verts[4] = new VertexPositionColor(box.vecLeftLowerFront.V(), color);
            verts[5] = new VertexPositionColor(box.vecRightLowerFront.V(), color);
            verts[6] = new VertexPositionColor(box.vecRightUpperFront.V(), color);
            verts[7] = new VertexPositionColor(box.vecLeftUpperFront.V(), color);



            // The buffer is sized from verts.Length, so its byte size follows the array length
            // rather than the eight corners that are filled.
            VertexBuffer geometry = new VertexBuffer(Runtime.Device, verts.Length * VertexPositionColor.SizeInBytes,
                BufferUsage.None);

            geometry.SetData<VertexPositionColor>(verts);

            // Each pair of indices is one line segment. Twelve pairs draw the twelve edges of the
            // box: four around each end face and four joining corner n to corner n+4.
            short[] ib = {  0, 1, 1, 2, 2, 3, 3, 0, // Front face
                            6, 7, 7, 4, 4, 5, 5, 6, // Back face
                            4, 0, 5, 1, 6, 2, 7, 3 };// Sides

            IndexBuffer indices = new IndexBuffer(Runtime.Device, ib.Length * sizeof(short),
                                            BufferUsage.Points, IndexElementSize.SixteenBits);
            indices.SetData<short>(ib);
            VertexDeclaration declaration = new VertexDeclaration(Runtime.Device, VertexPositionColor.VertexElements);
            // Post-increment gives each call its own suffix, such as GridBox_0 and then GridBox_1.
            // The same counter is used by every create method here, so names stay distinct across
            // shape kinds too.
            string name = "GridBox_" + _iStockOverlayCounter++;

            OverlayPrototype geomInfo = new OverlayPrototype(name, Overlay.OverlayRenderType.Colored);
            // The prototype is registered before its buffers and parts are added, so the manager
            // holds a reference to the same object that is filled in below.
            ManageOverlayPrototype(geomInfo);

            OverlayGeometryBuffer buf = new OverlayGeometryBuffer(typeof(VertexPositionColor), verts.Length, ib.Length);
            buf.Id = new OverlayPrototype.IdxBuf(0);
            buf.Vertices = geometry;
            buf.Indices = indices;
            buf.Transformation = Matrix.Identity;
            buf.VertexDeclaration = declaration;
            geomInfo.Buffers.Add(buf.Id, buf);


            // Build Parts
            List<OverlayGeometryPart> lstParts = new List<OverlayGeometryPart>(1);
            // 8 vertices and 12 primitives: with LineList, 24 indices make 12 lines, one per box
            // edge.
            OverlayGeometryPart part = new OverlayGeometryPart(buf, PrimitiveType.LineList, 8, 12,
                                                        new OverlayPrototype.IdxPart(buf.Id, 0));
            lstParts.Add(part);
            geomInfo.Parts.Add(buf.Id, lstParts);



            Overlay gpo = new Overlay(name, this, geomInfo, OnOverlayDisposed, kind);
            // The overlay is placed at the prototype's balance point, and IgnoreBalancePoint stays
            // false. The vertices above keep their absolute box coordinates.
            gpo.IgnoreBalancePoint = false;
            gpo.Position = new Shared.Classes.Location(geomInfo.BalancePoint);
            
            //Set Material
            OverlayMaterial mat = new OverlayMaterial();
            // Alpha is fixed at 1 whatever the alpha of color is, unlike the circle, cylinder and
            // sphere, which derive it from color.A.
            mat.Alpha = 1;
            mat.AmbientColor = color.XnaColorToDrawingColor();
            mat.SpecularColor = color.XnaColorToDrawingColor();
            mat.DiffuseColor = color.XnaColorToDrawingColor();
            gpo.SetPartMaterial(0, mat);

            Add(gpo);
            return gpo;


        }

        #endregion

        #region Polygon

        /// <summary>
        /// Triangulates an outer ring and optional holes with the odd winding rule, reports the
        /// summed triangle area through fArea, and builds a white, double-sided triangle overlay
        /// whose vertices are stored relative to the first triangulated vertex.
        /// </summary>
        public Overlay CreatePolygon(IList<SlimMath.Vector3> arrExterior, IEnumerable<IList<SlimMath.Vector3>> interiors, out float fArea, Overlay.OverlayKind kind)
        {
            // A null exterior is rejected before any triangulator is created. A null interiors
            // sequence is allowed and simply means no holes.
            if (arrExterior == null)
            {
                throw new ArgumentException("arrExterior");
            }
            Vector3[] arrTriangulatedVertices;
            using (Triangulator triangulator = new Triangulator())
            {
                triangulator.BeginPolygon();
                triangulator.BeginContour();
                int cnt = 0;
                foreach (SlimMath.Vector3 p in arrExterior)
                {
                    // A vertex is skipped only when it is the last one and equals the first, so a
                    // closed ring such as A,B,C,A feeds A,B,C and an open ring feeds every point.
                    if (cnt != arrExterior.Count - 1 || p != arrExterior[0])
                    {
                        triangulator.AddVertex(Convert.ToDouble(p.X), Convert.ToDouble(p.Y), Convert.ToDouble(p.Z));
                    }
                    else
                    {
                        break;
                    }
                    cnt++;
                }
                triangulator.EndContour();
                // Each hole becomes its own contour. With WindingRule.Odd, areas inside an even
                // number of contours are left out of the result.
                if (interiors != null)
                {
                    foreach (IList<SlimMath.Vector3> l in interiors)
                    {
                        triangulator.BeginContour();
                        cnt = 0;
                        foreach (SlimMath.Vector3 p in l)
                        {
                            if (cnt != l.Count - 1 || p != l[0])
                            {
                                triangulator.AddVertex(Convert.ToDouble(p.X), Convert.ToDouble(p.Y),
                                                       Convert.ToDouble(p.Z));
                            }
                            else
                            {
                                break;
                            }
                            cnt++;
                        }
                        triangulator.EndContour();
                    }
                }
                triangulator.EndPolygon(WindingRule.Odd);
                // The triangulator's index list is expanded into a flat, non-indexed list, so
                // every group of three entries is one triangle and shared corners are repeated.
                arrTriangulatedVertices = new Vector3[triangulator.Indices.GetLength(0)];
                for (int i = 0; i < arrTriangulatedVertices.Length; i++)
                {
                    double x = triangulator.Vertices[triangulator.Indices[i]].X;
                    double y = triangulator.Vertices[triangulator.Indices[i]].Y;
                    double z = triangulator.Vertices[triangulator.Indices[i]].Z;
                    Vector3 pos = new Vector3(Convert.ToSingle(x), Convert.ToSingle(y), Convert.ToSingle(z));
                    arrTriangulatedVertices[i] = pos;
                }
                fArea = 0;
                // Heron's formula per triangle: s is half the perimeter and the area is
                // sqrt(s(s-a)(s-b)(s-c)). For sides 3, 4 and 5, s = 6 and the area is
                // sqrt(6*3*2*1) = 6.
                for (int i = 0; i < arrTriangulatedVertices.Length / 3; i++)
                {
                    Vector3 a = (arrTriangulatedVertices[3 * i + 1] - arrTriangulatedVertices[3 * i]);
                    Vector3 b = (arrTriangulatedVertices[3 * i + 2] - arrTriangulatedVertices[3 * i]);
                    Vector3 c = (arrTriangulatedVertices[3 * i + 2] - arrTriangulatedVertices[3 * i + 1]);
                    float s = (a.Length() + b.Length() + c.Length()) / 2f;

                    fArea += Convert.ToSingle(Math.Sqrt(s * (s - a.Length()) * (s - b.Length()) * (s - c.Length())));
                }
            }
            VertexPositionColor[] arrVertices = new VertexPositionColor[arrTriangulatedVertices.Length];
            // The first triangulated vertex becomes the local origin, and the overlay Position is
            // set to it further down. An empty triangulation falls back to the zero vector.
            Vector3 center = (arrTriangulatedVertices.Length > 0) ? arrTriangulatedVertices[0] : Vector3.Zero;
            // Indices are written twice: forward in the first half and mirrored in the second. For
            // three vertices this gives 0,1,2,2,1,0, so the second copy has the opposite winding
            // and the triangle stays visible from both sides when back faces are culled.
            short[] arrTriangulatedIndices =
                new short[arrTriangulatedVertices.Length * 2]; //for backfece culling only one side is visible
            for (int i = 0; i < arrTriangulatedVertices.Length; i++)
            {
                arrVertices[i] = new VertexPositionColor(arrTriangulatedVertices[i] - center,
                                                             Color.White);
                arrTriangulatedIndices[i] = (short)(i);
                arrTriangulatedIndices[arrTriangulatedIndices.Length - i - 1] = (short)(i);
            }
            OverlayMaterial mat = new OverlayMaterial()
            {
                Alpha = 1,
                AmbientColor = System.Drawing.Color.White,
                DiffuseColor = System.Drawing.Color.White,
                EmissiveColor = System.Drawing.Color.Black,
                SpecularColor = System.Drawing.Color.White
            };
            VertexBuffer vb = new VertexBuffer(Runtime.Device,
                                               VertexPositionColor.SizeInBytes*arrVertices.Length, BufferUsage.None);
            // Two bytes per index, matching the SixteenBits element size. Because indices are
            // shorts, vertex numbers above short.MaxValue cannot be addressed.
            IndexBuffer ib = new IndexBuffer(Runtime.Device, 2 * arrTriangulatedIndices.Length, BufferUsage.None,
                                             IndexElementSize.SixteenBits);
            vb.SetData<VertexPositionColor>(arrVertices);
            ib.SetData<Int16>(arrTriangulatedIndices);
            VertexDeclaration decl = new VertexDeclaration(Runtime.Device, VertexPositionColor.VertexElements);
            
            string strPrototypeName = "Polygon_"+_iStockOverlayCounter++;
            OverlayPrototype geomInfo = new OverlayPrototype(strPrototypeName, Overlay.OverlayRenderType.Colored);
            
            // This small negative depth bias is stored on this polygon's prototype only. The other
            // shapes in this file do not set one.
            geomInfo.DepthBias = -0.00001f;
            ManageOverlayPrototype(geomInfo);
            OverlayGeometryBuffer buf = new OverlayGeometryBuffer(typeof(VertexPositionColor), arrVertices.Length,
                                                                  arrTriangulatedIndices.Length);
            buf.Id = new OverlayPrototype.IdxBuf(0);
            buf.Vertices = vb;
            buf.Indices = ib;
            buf.Transformation = Matrix.Identity;
            buf.VertexDeclaration = decl;
            geomInfo.Buffers.Add(buf.Id, buf);

            // Build Parts
            List<OverlayGeometryPart> lstParts = new List<OverlayGeometryPart>(1);
            // The primitive count is 2n/3: for n triangulated vertices there are n/3 triangles,
            // each drawn once per winding.
            OverlayGeometryPart part = new OverlayGeometryPart(buf, PrimitiveType.TriangleList, arrTriangulatedVertices.Length,
                                                               2 * arrTriangulatedVertices.Length / 3,
                                                               new OverlayPrototype.IdxPart(buf.Id, 0));
            lstParts.Add(part);

            geomInfo.Parts.Add(buf.Id, lstParts);

            
            Overlay gpo = new Overlay(strPrototypeName, this, geomInfo, OnOverlayDisposed, kind);
            gpo.Position = new Location(center.V());
            // IgnoreBalancePoint is true because the geometry is already centered on the first
            // vertex, and Position alone carries it back to its world location.
            gpo.IgnoreBalancePoint = true;

            // The material is white with black emissive. Unlike the other shapes, this overload
            // takes no color parameter.
            gpo.SetPartMaterial(0, mat);

            Add(gpo);
            return gpo;
        }

        /// <summary>
        /// Same as the full overload, with the overlay kind fixed to Stock.
        /// </summary>
        public Overlay CreatePolygon(IList<SlimMath.Vector3> listPoints, IEnumerable<IList<SlimMath.Vector3>> interiors, out float fArea)
        {
            return CreatePolygon(listPoints, interiors, out fArea, Overlay.OverlayKind.Stock);
        }

        /// <summary>
        /// Fewer than three points gives null. Exactly three points skip triangulation and are
        /// turned into one polygon ring in the order 0, 2, 1. More points go through a conforming
        /// Delaunay triangulation in NetTopologySuite, keeping the Z values.
        /// </summary>
        public Overlay CreatePolygonDelauny(IList<Coordinate> points, Color color, Overlay.OverlayKind kind)
        {
            if (points.Count < 3)
            {
                return null;
            }
            if (points.Count == 3)
            {
                return CreateFeatureFromGeometry(new NetTopologySuite.Geometries.Polygon(new NetTopologySuite.Geometries.LinearRing(new[] { points[0], points[2], points[1], points[0] })), color, kind, DefaultStyle, DefaultLineWidth);
            }
            NetTopologySuite.Triangulate.ConformingDelaunayTriangulationBuilder builder =
                new NetTopologySuite.Triangulate.ConformingDelaunayTriangulationBuilder();
            List<IPoint> sites = new List<IPoint>(points.Count);
            foreach (Coordinate coord in points)
            {
                sites.Add(new NetTopologySuite.Geometries.Point(coord.X, coord.Y, coord.Z));
            }
            builder.SetSites((IGeometry)new NetTopologySuite.Geometries.MultiPoint(sites.ToArray()));
            // Only polygons whose coordinate array has four entries are kept, which means a closed
            // triangle ring of three corners plus the repeated start. Any other geometry in the
            // collection is dropped.
            IGeometryCollection collection = builder.GetTriangles(NetTopologySuite.Geometries.GeometryFactory.Default);
            List<IPolygon> triangles = new List<IPolygon>();
            foreach (IGeometry geom in collection.Geometries)
            {
                IPolygon poly = geom as IPolygon;
                if (poly != null)
                {
                    Coordinate[] arr = poly.Coordinates;
                    if (arr.Length == 4)
                    {
                        // Counter-clockwise triangles are reversed, so every kept triangle is
                        // clockwise before it reaches CreateFeatureFromGeometry.
                        if (NetTopologySuite.Algorithm.Orientation.IsCCW(arr))
                        {
                            poly = (IPolygon)poly.Reverse();
                        }
                        triangles.Add(poly);
                    }
                }
            }
            if (triangles.Count > 0)
            {
                // A single triangle is passed on as a plain polygon, and two or more as one
                // multipolygon, so the caller gets one overlay either way.
                if (triangles.Count == 1)
                {
                    return CreateFeatureFromGeometry(triangles[0], color, kind, DefaultStyle, DefaultLineWidth);
                }
                return CreateFeatureFromGeometry(new NetTopologySuite.Geometries.MultiPolygon(triangles.ToArray()), color, kind,
                    DefaultStyle, DefaultLineWidth);
            }
            else {
                return null;
            }
        }
        #endregion

        #region Circle

        /// <summary>
        /// Circles share a prototype per plane and segment count, so two calls with the same plane
        /// and 32 segments reuse one geometry. Each call still gets its own overlay, material and
        /// scaling.
        /// </summary>
        public Overlay CreateCircle(float fRadius, int segments, CoordinateSystemPlane plane, Color color, Overlay.OverlayKind kind = Overlay.OverlayKind.Stock)
        {


            OverlayPrototype protoType;
            string strProtoName = CircleName + plane.ToString() +  segments.ToString();
            _dicGeometryPool.TryGetValue(strProtoName, out protoType);
            if (protoType == null)
            {
                protoType = BuildCircleGeometry(Runtime.Device, strProtoName, segments, plane);
                ManageOverlayPrototype(protoType);
            }

            Overlay go = new Overlay("Circle_" + _iStockOverlayCounter++, this, protoType, OnOverlayDisposed, kind);


            OverlayMaterial mat = new OverlayMaterial();
            // Alpha is the color's byte alpha scaled to 0..1. For example, A = 128 gives about
            // 0.502.
            mat.Alpha = color.A / 255f;
            mat.AmbientColor = color.XnaColorToDrawingColor();
            mat.SpecularColor = color.XnaColorToDrawingColor();
            mat.DiffuseColor = color.XnaColorToDrawingColor();
            go.SetPartMaterial(0, mat);
            // Uniform scaling by fRadius sets the circle's size, which is why the radius is not
            // part of the prototype key.
            go.Scaling = new SlimMath.Vector3(fRadius);
            Add(go);
            return go;
        }

        #endregion

        #region Cylinder

        /// <summary>
        /// Places a shared cylinder prototype between two model-space locations. The radius and
        /// length come from scaling, and the direction is expressed as yaw about the vertical axis
        /// plus pitch away from straight up.
        /// </summary>
        public Overlay CreateCylinder(Location start, Location end, float fRadius, int segments, Color color, Overlay.OverlayKind kind, Overlay.OverlayRenderType type)
        {
            OverlayPrototype protoType;
            // The key combines segment count and render type, so colored and other render variants
            // with the same segment count get separate prototypes.
            string strProtoName = CylinderName + segments.ToString() + type.ToString();
            _dicGeometryPool.TryGetValue(strProtoName, out protoType);
            if (protoType == null)
            {
                protoType = BuildCylinderGeometry(Runtime.Device, strProtoName, segments, type);
                ManageOverlayPrototype(protoType);
            }

            Overlay go = new Overlay("Cylinder_" + _iStockOverlayCounter++, this, protoType, OnOverlayDisposed, kind);
            OverlayMaterial mat = new OverlayMaterial();
            mat.Alpha = color.A / 255f;
            mat.AmbientColor = color.XnaColorToDrawingColor();
            mat.SpecularColor = color.XnaColorToDrawingColor();
            mat.DiffuseColor = color.XnaColorToDrawingColor();
            // Three parts are given the same material. The prototype is expected to expose parts
            // 0, 1 and 2.
            go.SetPartMaterial(0, mat);
            go.SetPartMaterial(1, mat);
            go.SetPartMaterial(2, mat);
            go.IgnoreBalancePoint = true;

            SlimMath.Vector3 direction = end.Model - start.Model;
            float fLength = direction.Length;

            direction.Normalize();


            // Scaling by the segment length on the second axis and by the radius on the other two
            // stretches the shared geometry to span from start to end.
            go.Scaling = new SlimMath.Vector3(fRadius, fLength, fRadius);
            SlimMath.Vector3 netHorizontalDirection = new SlimMath.Vector3(direction.X, 0, direction.Z);
            float yaw = 0;
            // A vertical direction has no horizontal part, so yaw stays 0 instead of taking Atan2
            // of a zero vector.
            if (netHorizontalDirection != SlimMath.Vector3.Zero)
            {
                netHorizontalDirection.Normalize();
                yaw = (float)Math.Atan2(netHorizontalDirection.X, netHorizontalDirection.Z);
            }

            // Pitch is pi/2 minus the elevation angle. Straight up (0,1,0) gives yaw 0 and pitch
            // 0. A horizontal direction (0,0,1) gives yaw atan2(0,1) = 0 and pitch pi/2.
            float pitch = MathHelper.PiOver2;

            float asin = (float)Math.Asin(direction.Y);
            pitch -= asin;

            go.Orientation = new SlimMath.Vector3(yaw, pitch, 0);
            // The overlay is anchored at start rather than at the midpoint. Together with
            // IgnoreBalancePoint, this assumes the prototype grows from its origin along the
            // scaled axis.
            go.Position = start;
            Add(go);
            return go;
        }
        #endregion

        #region Sphere

        /// <summary>
        /// Every sphere shares the one prototype stored under SphereName, and only scaling and
        /// material differ per instance.
        /// </summary>
        public Overlay CreateSphere(float fRadius, Color color, Overlay.OverlayKind kind = Overlay.OverlayKind.Stock)
        {
            OverlayPrototype protoType;
            string strProtoName = SphereName;
            _dicGeometryPool.TryGetValue(strProtoName, out protoType);
            if (protoType == null)
            {
                protoType = BuildSphereGeometry(Runtime.Device, strProtoName);
                ManageOverlayPrototype(protoType);
            }

            SphereOverlay go = new SphereOverlay("Sphere_" + _iStockOverlayCounter++, this, protoType, OnOverlayDisposed, kind);
            OverlayMaterial mat = new OverlayMaterial();
            mat.Alpha = color.A / 255f;
            mat.AmbientColor = color.XnaColorToDrawingColor();
            mat.SpecularColor = color.XnaColorToDrawingColor();
            mat.DiffuseColor = color.XnaColorToDrawingColor();
            go.SetPartMaterial(0, mat);
            go.Scaling = new SlimMath.Vector3(fRadius);
            Add(go);
            ((SphereOverlayPrototype)protoType).AddOverlay(go);
            return go;
        }

        #endregion

        /// <summary>
        /// At least two nodes are required, since one node cannot span a wall segment. The nodes
        /// and the height offset are handed to WallOverlay, which draws on the shared
        /// bordered-box-center prototype. No material is set here.
        /// </summary>
        public WallOverlay CreateWall(IList<Location> listNodes, float fWallHeightOffset)
        {
            if (listNodes.Count < 2)
            {
                throw new ArgumentException(Resources.strInsufficientWallNodes);
            }
            OverlayPrototype protoType;
            _dicGeometryPool.TryGetValue(BorderedBoxCenterName, out protoType);
            if (protoType == null)
            {
                protoType = BuildBorderedBoxCenterGeometry(Runtime.Device, BorderedBoxCenterName);
                ManageOverlayPrototype(protoType);
            }
            WallOverlay wo = new WallOverlay(listNodes, fWallHeightOffset, "Wall_" + _iStockOverlayCounter++, this, protoType, OnOverlayDisposed);
            Add(wo);
            return wo;
        }
        
        #region WKT

        public SimpleFeatureOverlay CreateFeatureFromWkt(string wkt, Overlay.OverlayKind kind)
        {
            // Orange is the default color for this overload, and the default style and line width
            // are added by the overload it calls.
            SimpleFeatureOverlay wo = CreateFeatureFromWkt(wkt, Color.Orange, kind);
            return wo;
        }
        public SimpleFeatureOverlay CreateFeatureFromGeometry(IGeometry geoms, Color color, Overlay.OverlayKind kind, SimpleFeatureStyle style, float fLineWidth)
        {

            // The name prefix is GeometryPrefix with the text GEOMETRY replaced by the geometry's
            // type name, for example Polygon. Only the first overlay that GetFeatures returns is
            // added and returned.
            IList<SimpleFeatureOverlay> o = GetFeatures(GeometryPrefix.Replace("GEOMETRY", geoms.GeometryType), new[] { geoms }, color, style, kind, fLineWidth);
            Add(o[0]);
            return o[0];
        }
        public SimpleFeatureOverlay CreateFeatureFromWkt(string wkt, Color color, Overlay.OverlayKind kind)
        {
            return CreateFeatureFromWkt(wkt, color, DefaultStyle, kind, DefaultLineWidth);
        }

        /// <summary>
        /// The WKT string is parsed in one go. A parse failure from WKTReader is not caught here
        /// and reaches the caller.
        /// </summary>
        public SimpleFeatureOverlay CreateFeatureFromWkt(string wkt, Color color, SimpleFeatureStyle style, Overlay.OverlayKind kind, float fLineWidth)
        {
            WKTReader reader = new WKTReader();
            IGeometry geom = reader.Read(wkt);
            IList<SimpleFeatureOverlay> o = GetFeatures(WktPrefix, new[] { geom }, color, style, kind, fLineWidth);
            Add(o[0]);
            return o[0];

        }


        public IList<SimpleFeatureOverlay> CreateFeatureFromWktFile(string strWktFilePath, Color color, Overlay.OverlayKind kind)
        {
            return CreateFeatureFromWktFile(strWktFilePath, null, color, DefaultStyle, DefaultLineWidth, kind);
        }
        public IList<SimpleFeatureOverlay> CreateFeatureFromWktFile(string strWktFilePath, Color color, SimpleFeatureStyle style, float fLineWidth, Overlay.OverlayKind kind)
        {
            return CreateFeatureFromWktFile(strWktFilePath, null, color, style, fLineWidth, kind);
        }

        /// <summary>
        /// Reads a text file of WKT geometries that may be one per line or spread over several
        /// lines. It uppercases every line and uses lines that start with a geometry keyword to
        /// mark where a new geometry begins. It then builds one feature overlay set from all the
        /// geometries it parsed.
        /// </summary>
        public IList<SimpleFeatureOverlay> CreateFeatureFromWktFile(string strWktFilePath, string strName, Color color, SimpleFeatureStyle style, float fLineWidth, Overlay.OverlayKind kind)
        {
            FileStream fs = null;
            StreamReader sr = null;
            try
            {
                fs = new FileStream(strWktFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                sr = new StreamReader(fs);

                List<IGeometry> geometries = new List<IGeometry>();

                // A line starting with one of these keywords marks a new geometry. Other lines are
                // treated as continuations of the current text.
                string[] arrGeom = new[] { "POINT", "POLYGON", "LINESTRING", "MULTIPOINT", "MULTILINESTRING", "MULTIPOLYGON" };
                StringBuilder sb = new StringBuilder();
                while (!sr.EndOfStream)
                {
                    string strLine = sr.ReadLine();
                    if (strLine != null)
                    {
                        strLine = strLine.ToUpper();


                        int iGeomStart = 0;
                        foreach (string strSearch in arrGeom)
                        {
                            if (strLine.StartsWith(strSearch))
                            {
                                iGeomStart++;
                            }
                        }
                        // A new keyword line first tries to close off the text gathered so far. If
                        // that text does not parse, the failure is swallowed and the text stays in
                        // the buffer.
                        if (iGeomStart == 1 && sb.Length > 0)
                        {
                            try
                            {
                                WKTReader reader = new WKTReader();
                                IGeometry geom = reader.Read(sb.ToString());
                                geometries.Add(geom);
                                sb = new StringBuilder();
                            }
                            catch (Exception)
                            {
                            }
                        }
                        if (iGeomStart <= 1)
                        {
                            // Lines are joined without any separator. For example, POLYGON ((0 0,
                            // 1 0, followed by 1 1, 0 0)) becomes POLYGON ((0 0, 1 0,1 1, 0 0)).
                            sb.Append(strLine);
                        }


                        // A keyword line is tried right away, which handles one-line geometries.
                        // For a geometry spread over several lines the parse fails, the partial
                        // text is kept, and the following lines are appended to it.
                        if (iGeomStart == 1)
                        {
                            try
                            {
                                WKTReader reader = new WKTReader();
                                IGeometry geom = reader.Read(sb.ToString());
                                geometries.Add(geom);
                                sb = new StringBuilder();
                            }
                            catch (Exception)
                            {
                            }
                            continue;
                        }


                    }

                }
                // Whatever remains at end of file must parse. Unlike the swallowed failures inside
                // the loop, a failure here ends the call with an Invalid WKT exception.
                if (sb.Length > 0)
                {
                    try
                    {
                        WKTReader reader = new WKTReader();
                        IGeometry geom = reader.Read(sb.ToString());
                        geometries.Add(geom);
                        sb = new StringBuilder();
                    }
                    catch (Exception)
                    {
                        throw new Exception("Invalid WKT");
                    }
                }

                // A null or empty name gives WktPrefix. A name is otherwise used as the prefix
                // with exactly one trailing underscore, so roads becomes roads_ and roads_ stays
                // as it is.
                string pre = string.IsNullOrEmpty(strName) ? WktPrefix :
                    (strName.EndsWith("_")) ? strName : (strName + "_");
                IList<SimpleFeatureOverlay> overlay = GetFeatures(pre, geometries, color, style, kind, fLineWidth);
                foreach (SimpleFeatureOverlay o in overlay)
                {
                    Add(o);
                }
                return overlay;


            }
            finally
            {
                // The reader and the stream are closed on every path out, including the Invalid
                // WKT exception and errors from GetFeatures.
                if (sr != null)
                {
                    sr.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        public IList<SimpleFeatureOverlay> CreateFeaturesFromShapefile(string strPath, string strName, Overlay.OverlayKind kind)
        {
            // Orange is the default color here, as with the single-WKT overload.
            IList<SimpleFeatureOverlay> sfo = CreateFeaturesFromShapefile(strPath, strName, Color.Orange, kind);
            return sfo;
        }

        public IList<SimpleFeatureOverlay> CreateFeaturesFromShapefile(string strPath, string strName, Color color, Overlay.OverlayKind kind)
        {
            return CreateFeaturesFromShapefile(strPath, strName, color, DefaultStyle, DefaultLineWidth, kind);
        }

        public IList<SimpleFeatureOverlay> CreateFeaturesFromShapefile(string strPath, string strName, Color color, SimpleFeatureStyle style, float fLineWidth, Overlay.OverlayKind kind)
        {
            // A null attribute delegate is passed, so every feature is drawn with the one given
            // color.
            return CreateFeaturesFromShapefile(strPath, strName, color, null, style, fLineWidth, kind);
        }

        public IList<SimpleFeatureOverlay> CreateFeaturesFromShapefile(string strPath, GetShapeAttributeDelegate delGetAttribute, Overlay.OverlayKind kind)
        {
            // The delegate is required in this overload. The color passed on is White, and no name
            // is given.
            if (delGetAttribute == null)
            {
                throw new ArgumentException("delGetAttribute");
            }
            return CreateFeaturesFromShapefile(strPath, null, Color.White, delGetAttribute, DefaultStyle, DefaultLineWidth, kind);
        }

        public SimpleFeatureOverlay CreateFeatureFromShapefile(string strPath, string strName, Color color, bool bSetToGround, Overlay.OverlayKind kind)
        {
            // The result of the overload with the bSetToGround flag is cast to
            // SimpleFeatureOverlay.
            return (SimpleFeatureOverlay)CreateFeatureFromShapefile(strPath, strName, color, DefaultStyle, DefaultLineWidth, bSetToGround, kind);
        }


        #endregion

        #endregion
    }
}
