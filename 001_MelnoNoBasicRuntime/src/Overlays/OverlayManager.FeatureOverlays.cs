/*
 * Turns NetTopologySuite geometries into feature overlays and registers them with this manager.
 * CreateFeaturesFromShapefile makes one overlay per shapefile record, with optional per-record
 * parameters from a delegate, and adds them inside a bulk grid insert. CreateFeatureFromShapefile
 * merges a whole file into one overlay through BuildFeatureOverlay. GetFeatures maps a sequence of
 * geometries to one overlay each. The prototype-building InitFeatureOverlay overload builds vertex
 * and index buffers per geometry collection into a single colored prototype, then creates a
 * Dynamic overlay from it, and removes and disposes the prototype if any step fails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MelnoNo.BasicRuntime.Overlays.Import;
using MelnoNo.BasicRuntime.Properties;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.BasicRuntime.Utils.Xna;
using CityViewer.XML.Types;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Shared.Classes;
using Shared.Interfaces;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Point = NetTopologySuite.Geometries.Point;
using Location = Shared.Classes.Location;

namespace MelnoNo.BasicRuntime.Overlays
{
    internal partial class OverlayManager :  IOverlayManager, IMemoryUsageManager, IOverlayFactory, IOverlayGridManager, IOverlayRenderManager
    {
        /// <summary>
        /// Reads every record, then builds one overlay per accepted record in arrRes. Nothing is
        /// passed to Add until the loop has finished, so an unsupported geometry type throws before
        /// any overlay from this file is registered. Records the delegate rejects produce no
        /// overlay. Every overlay that is built is returned.
        /// </summary>
        private IList<SimpleFeatureOverlay> CreateFeaturesFromShapefile(string strPath, string strName, Color color, GetShapeAttributeDelegate delGetFeatureAttributes, SimpleFeatureStyle style, float fLineWidth, Overlay.OverlayKind kind)
        {
            List<SimpleFeatureOverlay> arrRes = new List<SimpleFeatureOverlay>();

            // Prefix rules: a null or empty name gives ShapePrefix, "roads" becomes "roads_", and
            // "roads_" stays unchanged.
            string strPrefix = string.IsNullOrEmpty(strName) ? ShapePrefix : strName.EndsWith("_") ? strName : strName + "_";
            string strDefaultPrefix = strPrefix;
            // Nothing in this method changes this value, so every record is built with ground
            // placement off.
            bool bSetToGround = false;

            ShapefileReader reader = new ShapefileReader(strPath);
            IGeometryCollection collection = reader.ReadAll();

            // nId is the zero-based record index handed to the delegate. It is advanced on every
            // path, including skipped records, so record n is always queried with id n.
            int nId = 0;
            foreach (IGeometry geom in collection.Geometries)
            {
                ShapeCreationParameter param = null;
                // The prefix is reset for each record because an earlier record with its own name
                // set it to null.
                strPrefix = strDefaultPrefix;
                Color clrFill;
                string strSpecialName = null;

                if (delGetFeatureAttributes != null)
                {
                    bool res = false;
                    try
                    {
                        // If the delegate throws, the exception is logged as a warning and res
                        // stays false, so the record is skipped instead of aborting the whole
                        // file.
                        res = delGetFeatureAttributes.Invoke(nId, out param);
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetLogger(GetType()).Warn(null, ex);
                    }
                    if (!res || param == null)
                    {
                        nId += 1;
                        continue;
                    }
                    if (!string.IsNullOrEmpty(param.Name))
                    {
                        // Once a record supplies its own name, the prefix is cleared for this
                        // record.
                        strPrefix = null;
                        strSpecialName = param.Name;
                    }
                    // With a delegate, fill color, style and line width all come from the record's
                    // param, and the color, style and width arguments are ignored for that record.
                    clrFill = param.FillColor;
                }
                else
                {
                    // Without a delegate, every record shares one param built from the arguments.
                    // The border is the text contrast color of the fill, converted to
                    // System.Drawing and back to XNA.
                    clrFill = color;

                    // use a contreast color for the border
                    Color clrBorder = ConverterXna.DrawingColorToXnaColor(Tools.GetContrastTextColorFromBackColor(ConverterXna.XnaColorToDrawingColor(clrFill)));

                    param = new ShapeCreationParameter
                    {
                        Style = style,
                        LineWidth = fLineWidth,
                        FillColor = color,
                        BorderColor = clrBorder
                    };
                }

                // Empty geometry -> Create single sim point
                if (geom.IsEmpty)
                {
                    // The point uses the X and Z components of Location.Transformation as its
                    // planar coordinates. It gets only the fill color, with no style or line
                    // width.
                    arrRes.Add(InitFeatureOverlay(strPrefix, strSpecialName, new List<IPoint> { new Point((double)Location.Transformation.X, (double)Location.Transformation.Z) }, clrFill, bSetToGround, kind));
                }
                else
                {
                    // Upper-casing makes the type match case-insensitive. Each branch adds exactly
                    // one overlay, so the Tag copy after the switch always targets this record's
                    // overlay. Multi-geometries are flattened into one list for a single
                    // InitFeatureOverlay call.
                    string strType = geom.GeometryType.ToUpper();
                    switch (strType)
                    {
                        case "MULTIPOLYGON":
                            List<IPolygon> arrPolys = new List<IPolygon>();
                            foreach (IGeometry geometry in ((IMultiPolygon)geom).Geometries)
                            {
                                IPolygon p = (IPolygon)geometry;
                                arrPolys.Add(p);
                            }
                            // Polygons receive the whole param: fill, border and style.
                            arrRes.Add(InitFeatureOverlay(strPrefix, strSpecialName, arrPolys, param, bSetToGround, kind));
                            break;
                        case "POLYGON":
                            List<IPolygon> arrPoly = new List<IPolygon> { (IPolygon)geom };
                            arrRes.Add(InitFeatureOverlay(strPrefix, strSpecialName, arrPoly, param, bSetToGround, kind));
                            break;
                        case "LINESTRING":
                            List<ILineString> arrLines = new List<ILineString>() { (ILineString)geom };
                            // Lines receive the fill color plus the style and line width from
                            // param. Borders are not used for lines.
                            arrRes.Add(InitFeatureOverlay(strPrefix, strSpecialName, arrLines, clrFill, bSetToGround, kind, param.Style, param.LineWidth));
                            break;
                        case "MULTILINESTRING":
                            List<ILineString> arrMLines = new List<ILineString>();
                            foreach (IGeometry geometry in ((IMultiLineString)geom).Geometries)
                            {
                                ILineString p = (ILineString)geometry;
                                arrMLines.Add(p);
                            }
                            arrRes.Add(InitFeatureOverlay(strPrefix, strSpecialName, arrMLines, clrFill, bSetToGround, kind, param.Style, param.LineWidth));
                            break;
                        case "POINT":
                            List<IPoint> arrPoints = new List<IPoint> { (IPoint)geom };
                            // Points receive only the fill color.
                            arrRes.Add(InitFeatureOverlay(strPrefix, strSpecialName, arrPoints, clrFill, bSetToGround, kind));
                            break;
                        case "MULTIPOINT":
                            List<IPoint> arrMPoints = new List<IPoint>();
                            foreach (IGeometry geometry in ((IMultiPoint)geom).Geometries)
                            {
                                IPoint p = (IPoint)geometry;
                                arrMPoints.Add(p);
                            }
                            arrRes.Add(InitFeatureOverlay(strPrefix, strSpecialName, arrMPoints, clrFill, bSetToGround, kind));
                            break;
                        default:
                            throw new NotImplementedException($"Type is not implemented: {geom.GeometryType}");
                    }
                }

                // if style was from a tag
                if (param != null && param.Tag != null)
                    arrRes[arrRes.Count - 1].Tag = param.Tag;

                // The counter is only reached after a successful add, but records skipped above
                // advance it themselves, so ids stay aligned with record positions.
                nId += 1;
            }

            // A bulk insert is opened only if none is already running. A caller that started one
            // keeps ownership and closes it itself.
            bool bBulkInsert = !_bDoingBulkInsertInGrid;
            try
            {
                if (bBulkInsert)
                {
                    // Insert is begun before manipulation and ended after it in the finally block.
                    // This keeps the grid's bulk state balanced even if Add throws partway through
                    // the list.
                    BeginBulkGridInsert();
                    BeginBulkGridManipulation();
                }
                foreach (var overlay in arrRes)
                    Add(overlay);
            }
            finally
            {
                if (bBulkInsert)
                {
                    EndBulkGridManipulation();
                    EndBulkGridInsert();
                }
            }

            return arrRes;
        }

        /// <summary>
        /// Unlike CreateFeaturesFromShapefile, all records become a single overlay, named strName
        /// with ShapePrefix as its prefix. BuildFeatureOverlay requires the file's geometries to be
        /// non-empty and homogeneous. The overlay is added individually, with no bulk grid insert
        /// around it.
        /// </summary>
        public Overlay CreateFeatureFromShapefile(string strPath, string strName, Color color, SimpleFeatureStyle style, float fLineWidth, bool bSetToGround, Overlay.OverlayKind kind)
        {
            ShapefileReader reader = new ShapefileReader(strPath);
            IGeometryCollection collection = reader.ReadAll();

            Overlay drawObject = BuildFeatureOverlay(ShapePrefix, strName, collection, color, style, fLineWidth, bSetToGround, kind);

            // add to general list, even if it was loaded from shapefile
            Add(drawObject);

            return drawObject;
        }


        /// <summary>
        /// Builds into info one Colored prototype named strName, holding one buffer and one part
        /// per collection in listGeoms. It then registers the prototype, creates and adds a Dynamic
        /// overlay placed at the computed center, and gives every part a material. The kind is
        /// always Dynamic, because this overload takes no kind parameter.
        /// </summary>
        private void InitFeatureOverlay(IList<IGeometryCollection> listGeoms, string strName, Color color, SimpleFeatureStyle style, bool bSetToGround, OverlayImportInfo info, float fWidth)
        {
            // Duplicate names are rejected before anything is allocated, so an existing pooled
            // prototype is never touched.
            if (_dicGeometryPool.ContainsKey(strName))
                throw new Exception(Resources.strPrototypeAlreadyExists);

            bool bError = false;
            // The prototype is assigned before the try so the finally block can find and dispose
            // it if a later step fails.
            info.Prototypes = new[]
            {
                new OverlayPrototype(strName, Overlay.OverlayRenderType.Colored),
            };

            Color clrColor = color;

            try
            {
                // Check if geom is empty
                if (listGeoms.Count == 0 || listGeoms[0].NumGeometries == 0)
                    throw new Exception("Empty prototype");

                // Try to read the center coord
                Coordinate coordCenter = listGeoms[0].Geometries[0].Centroid.Coordinate;
                // The center comes from the centroid of the first geometry in the first
                // collection. If either centroid component is NaN, that geometry's first
                // coordinate is used instead.
                if (double.IsNaN(coordCenter.X) || double.IsNaN(coordCenter.Y))
                    coordCenter = listGeoms[0].Geometries[0].Coordinate;

                // vCenter is passed by ref to each buffer builder below. Whatever value it holds
                // after the loop becomes the overlay's Position.
                Vector3double vCenter = new Vector3double(coordCenter.X, coordCenter.Y, coordCenter.Z);

                // If the shape has no altitude information, center it on our ground layer
                if (double.IsNaN(vCenter.Z))
                    vCenter.Z = 0;

                foreach (IGeometryCollection col in listGeoms)
                {
                    VertexBuffer vertices = null;
                    IndexBuffer indices = null;
                    int nVertCount = 0, nVertIndexCount = 0, nTriangleCount = 0;
                    // The first geometry's type decides the branch for the whole collection, and
                    // every element is then cast to that type.
                    PrimitiveType type = PrimitiveType.LineList;

                    // This is the primitive count: vertices divided by vertices per primitive. For
                    // example, 12 vertices in a triangle list give 12 / 3 = 4.
                    int nElementsPerPart = 0;

                    switch (col.Geometries[0].GeometryType.ToUpper())
                    {
                        case "MULTIPOLYGON":
                        case "POLYGON":
                            List<IPolygon> listPoly = new List<IPolygon>();
                            foreach (IPolygon poly in col.Geometries)
                            {
                                // A System.Drawing.Color in UserData overrides the base color and
                                // is written back as an XNA color. Otherwise the original argument
                                // clrColor is used. After the loop, color holds the last
                                // geometry's value.
                                if (poly.UserData is System.Drawing.Color)
                                    color = ConverterXna.DrawingColorToXnaColor((System.Drawing.Color)poly.UserData);
                                else
                                    color = clrColor;

                                poly.UserData = color;
                                listPoly.Add(poly);
                            }

                            // Vertices are built white. The visible color is applied later through
                            // the part materials.
                            Color clrWhite = Color.White;
                            int[] arrNumVertices;
                            BuildBuffersFromPolys(listPoly, clrWhite, new ShapeCreationParameter { Style = style }, bSetToGround, out vertices, out indices, out nVertIndexCount, out arrNumVertices, ref vCenter);
                            // Only the first entry of arrNumVertices is used as this buffer's
                            // vertex count.
                            nVertCount = arrNumVertices[0];

                            type = PrimitiveType.TriangleList;
                            nElementsPerPart = nVertCount / 3;

                            break;
                        case "LINESTRING":
                        case "MULTILINESTRING":
                            List<ILineString> listLine = new List<ILineString>();
                            foreach (ILineString line in col.Geometries)
                            {
                                if (line.UserData is System.Drawing.Color)
                                    color = ConverterXna.DrawingColorToXnaColor((System.Drawing.Color)line.UserData);
                                else
                                    color = clrColor;

                                line.UserData = color;
                                listLine.Add(line);
                            }
                            Color clrLine = Color.White;
                            // The line builder reports the primitive type and the per-part element
                            // count itself, because they depend on the line style and width.
                            BuildBuffersFromLines(listLine, clrLine, style, fWidth, bSetToGround, out vertices, out indices, out nVertIndexCount, out nVertCount, ref vCenter, out type, out nElementsPerPart);
                            break;
                        case "POINT":
                        case "MULTIPOINT":
                            List<IPoint> listPoint = new List<IPoint>();
                            foreach (IPoint point in col.Geometries)
                            {
                                if (point.UserData is System.Drawing.Color)
                                    color = ConverterXna.DrawingColorToXnaColor((System.Drawing.Color)point.UserData);
                                else
                                    color = clrColor;

                                // Unlike polygons and lines, point UserData is read but not
                                // rewritten.
                                listPoint.Add(point);
                            }
                            Color clrPoint = Color.White;
                            BuildBuffersFromPoints(listPoint, clrPoint, bSetToGround, out vertices, out indices, out nVertIndexCount, out nVertCount, ref vCenter);
                            type = PrimitiveType.PointList;
                            nElementsPerPart = nVertCount / 1; // one for pointlist, two for linelist, three for trianglelist
                            break;
                    }

                    // Each collection gets its own buffer. Its id is the prototype's buffer count
                    // before adding, so ids run 0, 1, 2 in listGeoms order.
                    OverlayGeometryBuffer buffer = new OverlayGeometryBuffer(typeof(VertexPositionColor), nVertIndexCount, nVertCount);
                    buffer.Id = new OverlayPrototype.IdxBuf(info.Prototypes[0].Buffers.Count);
                    buffer.Vertices = vertices;
                    buffer.Indices = indices;
                    buffer.Transformation = Matrix.Identity;
                    // Creating the vertex declaration needs Runtime.Device to be available.
                    buffer.VertexDeclaration = new VertexDeclaration(Runtime.Device, VertexPositionColor.VertexElements);

                    info.Prototypes[0].Buffers.Add(buffer.Id, buffer);

                    List<OverlayGeometryPart> parts = new List<OverlayGeometryPart>(1);
                    // One part per buffer, with part index 0, covering all nVertIndexCount indices
                    // of that buffer.
                    OverlayGeometryPart part = new OverlayGeometryPart(buffer, type, nVertIndexCount, nElementsPerPart, new OverlayPrototype.IdxPart(buffer.Id, 0));
                    parts.Add(part);
                    info.Prototypes[0].Parts.Add(buffer.Id, parts);
                }

                // The prototype is registered only after every buffer and part has been built.
                ManageOverlayPrototype(info.Prototypes[0]);

                info.Overlays = new[] { new Overlay(strName, this, info.Prototypes[0], OnOverlayDisposed, Overlay.OverlayKind.Dynamic) };

                info.Overlays[0].Position = new Location(new GeoVector3(vCenter.X, vCenter.Y, vCenter.Z));

                Add(info.Overlays[0]);

                // Every part gets the same material, built from color, which is the color of the
                // last geometry processed. Alpha is A / 255, so A = 128 gives about 0.502.
                // Emissive is black, so parts are lit only by the ambient, diffuse and specular
                // terms.
                for (int i = 0; i < info.Overlays[0].PartCount; i++)
                {
                    Color clr = color;
                    OverlayMaterial material = new OverlayMaterial { Alpha = clr.A/255f, AmbientMaterial = clr, SpecularMaterial = clr, DiffuseMaterial = clr, EmissiveMaterial = Color.Black };
                    info.Overlays[0].SetPartMaterial(i, material);
                }
            }
            catch (Exception)
            {
                // The flag tells the finally block to clean up. The exception is rethrown
                // unchanged to the caller.
                bError = true;
                throw;
            }
            finally
            {
                if (bError)
                {
                    if (info.Prototypes != null && info.Prototypes.Count > 0)
                    {
                        // The prototype is removed from the pool by name and disposed, and info is
                        // cleared so the caller sees no partial result.
                        _dicGeometryPool.Remove(info.Prototypes[0].Name);
                        info.Prototypes[0].Dispose();
                        info.Prototypes = null;
                    }
                    info.Overlays = null;
                }
            }
        }

        /// <summary>
        /// Merges a whole collection into one overlay and returns it without adding it. The
        /// collection must be non-empty and homogeneous, and the first geometry's type selects the
        /// branch. Polygons get a contrast border and the style; lines get the style and line
        /// width; points get only the color.
        /// </summary>
        private SimpleFeatureOverlay BuildFeatureOverlay(string strPrefix, string appName, IGeometryCollection collection, Color color, SimpleFeatureStyle style, float fLineWidth, bool bSetToGround, Overlay.OverlayKind kind)
        {
            if(collection.Count == 0)
                throw new Exception("No Geometries");

            if(!collection.IsHomogeneous)
                throw new Exception("Feature does not contain homogeneous geometry (geometry of same type)");

            switch (collection.Geometries[0].GeometryType.ToUpper())
            {
                // Multipolygons are flattened. For example, two multipolygons with 3 and 2
                // polygons give a list of 5 polygons in one overlay.
                case "MULTIPOLYGON":
                    List<IPolygon> listPoly = new List<IPolygon>();
                    foreach (IGeometry geometry in collection.Geometries)
                    {
                        foreach (IPolygon p in ((IMultiPolygon)geometry).Geometries)
                        {
                            listPoly.Add(p);
                        }
                    }

                    // The border is derived the same way as in CreateFeaturesFromShapefile: the
                    // text contrast color of the fill.
                    Color clrBorder = ConverterXna.DrawingColorToXnaColor(Tools.GetContrastTextColorFromBackColor(ConverterXna.XnaColorToDrawingColor(color)));
                    ShapeCreationParameter param = new ShapeCreationParameter()
                    {
                        Style = style,
                        FillColor = color,
                        BorderColor = clrBorder,
                    };
                    return InitFeatureOverlay(strPrefix, appName, listPoly, param, bSetToGround, kind);
                case "POLYGON":
                    List<IPolygon> arrPolys = new List<IPolygon>();
                    foreach (IGeometry geometry in collection.Geometries)
                    {
                        arrPolys.Add((IPolygon)geometry);
                    }

                    Color clrBorder2 = ConverterXna.DrawingColorToXnaColor(Tools.GetContrastTextColorFromBackColor(ConverterXna.XnaColorToDrawingColor(color)));
                    ShapeCreationParameter param2 = new ShapeCreationParameter()
                    {
                        Style = style,
                        FillColor = color,
                        BorderColor = clrBorder2,
                    };
                    return InitFeatureOverlay(strPrefix, appName, arrPolys, param2, bSetToGround, kind);
                // All line strings in the collection go into one overlay with the shared style and
                // width.
                case "LINESTRING":
                    List<ILineString> arrLines = new List<ILineString>();
                    foreach (IGeometry geometry in collection.Geometries)
                    {
                        arrLines.Add((ILineString)geometry);
                    }
                    return InitFeatureOverlay(strPrefix, appName, arrLines, color, bSetToGround, kind, style, fLineWidth);
                // Each multilinestring's components are appended in order to one flat list.
                case "MULTILINESTRING":
                    List<ILineString> listLines = new List<ILineString>();
                    foreach (IGeometry geometry in collection.Geometries)
                    {
                        foreach (ILineString p in ((IMultiLineString)geometry).Geometries)
                        {
                            listLines.Add(p);
                        }
                    }
                    return InitFeatureOverlay(strPrefix, appName, listLines, color, bSetToGround, kind, style, fLineWidth);
                case "POINT":
                    List<IPoint> arrPoints = new List<IPoint>();
                    foreach (IGeometry geometry in collection.Geometries)
                    {
                        arrPoints.Add((IPoint)geometry);
                    }
                    return InitFeatureOverlay(strPrefix, appName, arrPoints, color, bSetToGround, kind);
                // Multipoint components from all geometries are merged into one point overlay.
                case "MULTIPOINT":
                    List<IPoint> arrMulitPoints = new List<IPoint>();
                    foreach (IGeometry geometry in collection.Geometries)
                    {
                        foreach (IPoint p in ((IMultiPoint)geometry).Geometries)
                        {
                            arrMulitPoints.Add(p);
                        }
                    }
                    return InitFeatureOverlay(strPrefix, appName, arrMulitPoints, color, bSetToGround, kind);
                default:
                    // Only the six listed type names are handled. Any other type throws, and no
                    // overlay is built for the collection.
                    throw new NotImplementedException($"Type is not implemented: {collection.Geometries[0].GeometryType.ToUpper()}");
            }
        }

        /// <summary>
        /// Builds one overlay per input geometry, with a null name so only the prefix applies, and
        /// always with ground placement off. It does not call Add; the caller decides what to do
        /// with the returned list. An unsupported type throws and discards the whole list.
        /// </summary>
        private List<SimpleFeatureOverlay> GetFeatures(string preFix, IEnumerable<IGeometry> geoms, Color color, SimpleFeatureStyle style, Overlay.OverlayKind kind, float fLineWidth)
        {
            var features = new List<SimpleFeatureOverlay>();
            foreach (IGeometry geom in geoms)
            {
                switch (geom.GeometryType.ToUpper())
                {
                    case "MULTIPOLYGON":
                        // The list is sized to the multipolygon's component count before the
                        // polygons are copied in.
                        List<IPolygon> listPoly = new List<IPolygon>(((IMultiPolygon)geom).Geometries.Length);
                        foreach (IGeometry geometry in ((IMultiPolygon)geom).Geometries)
                            listPoly.Add((IPolygon)geometry);

                        Color clrBorder = ConverterXna.DrawingColorToXnaColor(Tools.GetContrastTextColorFromBackColor(ConverterXna.XnaColorToDrawingColor(color)));
                        features.Add(InitFeatureOverlay(preFix, null, listPoly, new ShapeCreationParameter { Style = style, FillColor = color, BorderColor = clrBorder }, false, kind));
                        break;
                    case "POLYGON":
                        // Each polygon gets its own border, the text contrast color of the shared
                        // fill.
                        Color clrBorder1 = ConverterXna.DrawingColorToXnaColor(Tools.GetContrastTextColorFromBackColor(ConverterXna.XnaColorToDrawingColor(color)));
                        features.Add(InitFeatureOverlay(preFix, null, new[] { (IPolygon)geom }, new ShapeCreationParameter { Style = style, FillColor = color, BorderColor = clrBorder1 }, false, kind));
                        break;
                    case "LINESTRING":
                        // Lines carry the fill color, style and width, but no border.
                        features.Add(InitFeatureOverlay(preFix, null, new[] { (ILineString)geom }, color, false, kind, style, fLineWidth));
                        break;
                    case "MULTILINESTRING":
                        List<ILineString> listLines = new List<ILineString>();
                        foreach (IGeometry geometry in ((IMultiLineString)geom).Geometries)
                            listLines.Add((ILineString)geometry);

                        features.Add(InitFeatureOverlay(preFix, null, listLines, color, false, kind, style, fLineWidth));
                        break;
                    case "POINT":
                        // Points carry only the fill color.
                        features.Add(InitFeatureOverlay(preFix, null, new[] { (IPoint)geom }, color, false, kind));
                        break;
                    case "MULTIPOINT":
                        List<IPoint> arrPoints = new List<IPoint>();
                        foreach (IGeometry geometry in ((IMultiPoint)geom).Geometries)
                            arrPoints.Add((IPoint)geometry);
                        features.Add(InitFeatureOverlay(preFix, null, arrPoints, color, false, kind));
                        break;
                    default:
                        throw new NotImplementedException(geom.GeometryType.ToUpper());
                }
            }

            return features;
        }
    }
}
