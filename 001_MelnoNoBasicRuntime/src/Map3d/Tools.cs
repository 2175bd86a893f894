/*
 * Geometry helpers for a 3D map built on NetTopologySuite. They flatten collections into single
 * points, lines or polygons, build rectangles, triangles and points from vertex types with decimal
 * coordinates, fill missing Z values, and clean polygons of spikes. The central chain is robust
 * union: UnionRobust tries one unary union, and if that throws, Split halves the input by envelope
 * centre and UnionRobust_rek unions the halves recursively, with RemoveSpikes cleaning each
 * partial result. RemoveSpikes relies on RemoveDoubles, CoordinateEquals and TestSpike, and for
 * multipolygons it calls back into UnionRobust with a raised depth, which it stops raising at 50.
 * The only shared state is two readonly factories, but several methods write Z values or nulls
 * through the Coordinates arrays of the geometries they receive.
 */
namespace Map3d
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Diagnostics;
  using System.Text;

  using NetTopologySuite.Geometries;
  using NetTopologySuite.Operation.Union;
  using NetTopologySuite.Operation.Valid;
  using NetTopologySuite.GeometriesGraph;
  using NetTopologySuite.Operation.Polygonize;
  using NetTopologySuite.Index.Strtree;
  using NetTopologySuite.Geometries.Utilities;


  using Shared;
  using Shared.Classes;
  using Shared.Interfaces;

  /// <summary>
  /// Outer container; every helper here lives in the nested static Geometry class.
  /// </summary>
  public class Tools
  {
    public static class Geometry
    {
      /// <summary>
      /// Factory used when a caller passes none, for the triangle polygons and in Has2DArea.
      /// </summary>
      public static readonly IGeometryFactory Default = GeometryFactory.Default;
      /// <summary>
      /// Precision model with scale 1000 rounds coordinates to three decimals, so 1.23456 becomes
      /// 1.235. Only its PrecisionModel is read, as the rounding grid handed to RemoveSpikes after
      /// each union.
      /// </summary>
      public static readonly IGeometryFactory Fixed3 = new GeometryFactory(new PrecisionModel(1000));

      /// <summary>
      /// Returns the perpendicular distance from p to the infinite line through the first two
      /// coordinates of line. It takes the length of the cross product of (p minus start) with the
      /// direction vector after the Normalize call. Later vertices are ignored, and a point beyond
      /// the segment's ends still gets its distance to the extended line. For example, p (0,1,0)
      /// and a line from (0,0,0) to (2,0,0) give direction (1,0,0), cross product (0,0,-1) and
      /// distance 1.
      /// </summary>
      public static double Distance3D(IPoint p, ILineString line)
      {
        if (p == null || p.IsEmpty || line == null || line.IsEmpty)
        {
          // Null or empty input yields NaN instead of an exception, so callers must test the
          // result with double.IsNaN.
          return double.NaN;
        }

        Coordinate start = line.Coordinates[0];

        if (double.IsNaN(start.Z))
        {
          // A start vertex without Z is placed at height 0, so its NaN does not enter the
          // subtraction below.
          start = new CoordinateZ(start.X, start.Y, 0.0);
        }

        // Only the first segment sets the direction, so line must hold at least two coordinates
        // for these index reads.
        double dX = line.Coordinates[1].X - line.Coordinates[0].X;
        double dY = line.Coordinates[1].Y - line.Coordinates[0].Y;
        double dZ = line.Coordinates[1].Z - line.Coordinates[0].Z;
        // dZ is NaN when either end lacks Z; the segment is then treated as flat.
        if (double.IsNaN(dZ))
        {
          dZ = 0;
        }

        IVertex direction = new GeoVector3(dX, dY, dZ);
        GeoVector3.Normalize(direction);

        double dist = (double)GeoVector3.Length(GeoVector3.Cross(new GeoVector3(p.Coordinate.X, p.Coordinate.Y, p.Coordinate.Z) - new GeoVector3(start.X, start.Y, start.Z), direction));

        return (double)dist;
      }

      /// <summary>
      /// Builds every polygon enclosed by the linework of geometry. A polygonal input contributes
      /// only its boundary rings, all line strings go into an NTS Polygonizer, and edges that never
      /// close a ring come back through dangles. The result is a GeometryCollection from the
      /// input's factory, which is empty when no ring closes.
      /// </summary>
      private static IGeometry Polygonize(IGeometry geometry, out ICollection<ILineString> dangles)
      {
        if (geometry is IPolygonal)
        {
          geometry = geometry.Boundary;
        }

        // The extracted lines are handed to the polygonizer as one batch.
        ICollection<IGeometry> lines = LineStringExtracter.GetLines(geometry);
        var polygonizer = new Polygonizer();
        polygonizer.Add(lines);
        ICollection<IGeometry> polygons = polygonizer.GetPolygons();
        dangles = polygonizer.GetDangles();

        return geometry.Factory.CreateGeometryCollection(GeometryFactory.ToGeometryArray(polygons));
      }

      /// <summary>
      /// Splits polygon along line. Unioning the boundary with the line nodes them at each
      /// crossing, the noded linework is polygonized, and only faces whose interior point lies
      /// inside the original polygon are kept. This drops faces the line closes outside the
      /// polygon. A square crossed fully by a straight line gives two faces. A line that ends
      /// inside gives no new face but returns its inner piece as a dangle.
      /// </summary>
      public static List<IPolygon> CutPolygonByLine(IGeometry polygon, IGeometry line, out List<ILineString> dangles)
      {
        IGeometry union;
        try
        {
          // The union nodes boundary and cutter where they cross, which the polygonizer needs to
          // close faces on both sides of the cut.
          union = polygon.Boundary.Union(line);
        }
        catch (Exception)
        {
          throw;
        }
        ICollection<ILineString> geomDangles;
        IGeometry polygonized = Polygonize(union, out geomDangles);

        var list = new List<IGeometry>();
        for (int i = 0; i < polygonized.NumGeometries; i++)
        {
          var g = (IPolygon)polygonized.GetGeometryN(i);
          // InteriorPoint lies inside its face, so this tests the face itself rather than just its
          // envelope.
          if (polygon.Contains(g.InteriorPoint))
          {
            list.Add(g);
          }
        }

        dangles = new List<ILineString>(geomDangles.Count);
        foreach (ILineString d in geomDangles)
        {
          // Only dangles the polygon contains are reported; pieces reaching outside it are left
          // out.
          if (polygon.Contains(d))
          {
            dangles.Add(d);
          }
        }

        // SplitPolygons also discards faces whose shell has three or fewer coordinates.
        return SplitPolygons(polygon.Factory.BuildGeometry(list));
      }

      /// <summary>
      /// Drops Z by building a new coordinate from X and Y only.
      /// </summary>
      public static Coordinate Get2DRepresentation(Coordinate c)
      {
        return new Coordinate(c.X, c.Y);
      }

      /// <summary>
      /// Returns a copy of geom with every vertex's Z set to NaN and, when prec is given, X and Y
      /// rounded to that model's grid. Only the copy's coordinates are written here.
      /// </summary>
      public static IGeometry Get2DRepresentation(IGeometry geom, IPrecisionModel prec = null)
      {
        var c = (IGeometry)geom.Copy();
        foreach (var vertex in c.Coordinates)
        {
          vertex.Z = double.NaN;
          if (prec != null)
          {
            prec.MakePrecise(vertex);
          }
        }

        return c;
      }
      
      /// <summary>
      /// Flattens a point, a multipoint or a nested collection into single points. Empty members of
      /// multipoints are skipped, and other geometry types contribute nothing. Null or empty input
      /// gives an empty list.
      /// </summary>
      public static List<IPoint> SplitPoints(IGeometry mpoint)
      {
        var ret = new List<IPoint>();

        if (mpoint == null || mpoint.IsEmpty)
        {
          return ret;
        }

        if (mpoint is IPoint)
        {
          var poly = (IPoint)mpoint;
          ret.Add(poly);
        }
        else if (mpoint is IMultiPoint)
        {
          foreach (IPoint p in ((IMultiPoint)mpoint).Geometries)
          {
            if (!p.IsEmpty)
            {
              ret.Add(p);
            }
          }
        }
        else if (mpoint is IGeometryCollection)
        {
          foreach (IGeometry p in ((IGeometryCollection)mpoint).Geometries)
          {
            // Recursion handles collections nested at any depth.
            ret.AddRange(SplitPoints(p));
          }
        }

        return ret;
      }

      /// <summary>
      /// Flattens line geometry into single line strings. With splitEdges each line is further
      /// broken into one two-point line per segment, so A-B-C-D becomes A-B, B-C and C-D. With
      /// bCloneCoordinates the segments get copied coordinates. Otherwise they reuse the Coordinate
      /// objects read from poly.Coordinates. Points and polygons contribute nothing, and null or
      /// empty input gives an empty list.
      /// </summary>
      public static List<ILineString> SplitLineStrings(IGeometry mlinestring, bool splitEdges, bool bCloneCoordinates)
      {
        var ret = new List<ILineString>();

        if (mlinestring == null || mlinestring.IsEmpty)
        {
          return ret;
        }

        if (mlinestring is ILineString)
        {
          var poly = (ILineString)mlinestring;

          // Without splitEdges the line is returned whole, whatever its length.
          if (!splitEdges)
          {
            ret.Add(poly);
            return ret;
          }

          Coordinate[] coords = poly.Coordinates;

          // Fewer than two coordinates form no segment, so nothing is added.
          if (coords.Length < 2)
          {
            return ret;
          }
          // A single segment is returned as the original line, without cloning even when
          // bCloneCoordinates is set.
          if (coords.Length == 2)
          {
            ret.Add(poly);
            return ret;
          }

          for (int i = 0; i < coords.Length - 1; i++)
          {
            if (bCloneCoordinates)
            {
              // Segments are built with the LineString constructor, not with the source line's
              // factory.
              ret.Add(new LineString(new[] { (Coordinate)coords[i].Copy(), (Coordinate)coords[i + 1].Copy() }));
            }
            else
            {
              ret.Add(new LineString(new[] { coords[i], coords[i + 1] }));
            }
          }
        }
        else if (mlinestring is IMultiLineString)
        {
          foreach (ILineString p in ((IMultiLineString)mlinestring).Geometries)
          {
            ret.AddRange(SplitLineStrings(p, splitEdges, bCloneCoordinates));
          }
        }
        else if (mlinestring is IGeometryCollection)
        {
          foreach (IGeometry p in ((IGeometryCollection)mlinestring).Geometries)
          {
            ret.AddRange(SplitLineStrings(p, splitEdges, bCloneCoordinates));
          }
        }

        return ret;
      }

      /// <summary>
      /// Flattens polygonal geometry into single polygons. It keeps only polygons whose shell has
      /// more than three coordinates, which is at least a closed triangle A-B-C-A, so a collapsed
      /// shell such as A-B-A is dropped. Collections are searched recursively, and other geometry
      /// types contribute nothing.
      /// </summary>
      public static List<IPolygon> SplitPolygons(IGeometry mpoly)
      {
        var ret = new List<IPolygon>();

        if (mpoly == null || mpoly.IsEmpty)
        {
          return ret;
        }

        if (mpoly is IPolygon)
        {
          var poly = (IPolygon)mpoly;
          if (poly.Shell.Coordinates.Length > 3)
          {
            ret.Add(poly);
          }
        }
        else if (mpoly is IMultiPolygon)
        {
          foreach (IPolygon p in ((IMultiPolygon)mpoly).Geometries)
          {
            if (p.Shell.Coordinates.Length > 3)
            {
              ret.Add(p);
            }
          }
        }
        else if (mpoly is IGeometryCollection)
        {
          foreach (IGeometry p in ((IGeometryCollection)mpoly).Geometries)
          {
            ret.AddRange(SplitPolygons(p));
          }
        }

        return ret;
      }
      
      /// <summary>
      /// Applies the same shell-length filter as SplitPolygons but returns IGeometry. Inside a
      /// collection only polygonal members are followed, so nested collections are not entered.
      /// </summary>
      public static List<IGeometry> SplitPolygonsGeometry(IGeometry mpoly)
      {
        var ret = new List<IGeometry>();

        if (mpoly == null || mpoly.IsEmpty)
        {
          return ret;
        }

        if (mpoly is IPolygon)
        {
          var poly = (IPolygon)mpoly;
          if (poly.Shell.Coordinates.Length > 3)
          {
            ret.Add(poly);
          }
        }
        else if (mpoly is IMultiPolygon)
        {
          foreach (IPolygon p in ((IMultiPolygon)mpoly).Geometries)
          {
            if (p.Shell.Coordinates.Length > 3)
            {
              ret.Add(p);
            }
          }
        }
        else if (mpoly is IGeometryCollection)
        {
          foreach (IGeometry p in ((IGeometryCollection)mpoly).Geometries)
          {
            if (p is IPolygonal)
            {
              ret.AddRange(SplitPolygonsGeometry(p));
            }
          }
        }

        return ret;
      }

      /// <summary>
      /// Fills NaN Z values of toRepair in place from nearby geometries. For each such coordinate
      /// it first seeks a repairFrom vertex with the same X and Y, rounded by prec, and a real Z.
      /// Failing that, it interpolates along the nearest polygon ring segment whose two ends both
      /// have Z. Failing both, it uses last_chance_Z if given. Candidates come from an STRtree
      /// built on the first NaN, keyed by each vertex's point envelope when bRepairFromCoordinates
      /// is set, otherwise by each geometry's envelope.
      /// </summary>
      public static void RepairNaNValues(IGeometry toRepair, IEnumerable<IGeometry> repairFrom, bool bRepairFromCoordinates, IPrecisionModel prec = null, double? last_chance_Z = null)
      {
        int nanCount = 0;
        STRtree<IGeometry> repairFromTree = null;
        foreach (var c in toRepair.Coordinates)
        {
          if (double.IsNaN(c.Z))
          {
            nanCount++;

            // The tree is built once and only when some Z is missing, so input with full heights
            // never builds an index.
            if (repairFromTree == null)
            {
              repairFromTree = new STRtree<IGeometry>();
              foreach (IGeometry repairGeom in repairFrom)
              {
                if (bRepairFromCoordinates)
                {
                  foreach (var repairCoord in repairGeom.Coordinates)
                  {
                    // With point envelopes a geometry is inserted once per vertex. The query below
                    // then returns only geometries with a vertex at exactly c's X and Y, possibly
                    // several times.
                    repairFromTree.Insert(new Envelope(repairCoord), repairGeom);
                  }
                }
                else
                {
                  repairFromTree.Insert(repairGeom.EnvelopeInternal, repairGeom);
                }
              }
            }

            // Candidates are those whose indexed envelope covers c's point envelope.
            var query = repairFromTree.Query(new Envelope(c));
            bool found = false;
            foreach (IGeometry container in query)
            {
              foreach (var contained in container.Coordinates)
              {
                // The match is 2D after rounding by prec, and the candidate must carry a real Z of
                // its own.
                if (CoordinateEquals(c, contained, prec, false) && !double.IsNaN(contained.Z))
                {
                  c.Z = contained.Z;
                  found = true;
                  break;
                }
              }

              if (found) break;
            }

            if (!found)
            {
              var point = new Point(c);
              var dists = new List<TaggedObject<double, ILineString>>(query.Count);
              // Ermitteln des am nächsten gelegenen Höhenlinien-Punktes innerhalb des umschließenden Hüllquaders
              double dist = -1;
              foreach (IGeometry container in query)
              {
                // Only polygon rings serve as height sources here; line or point candidates add no
                // segments.
                foreach (IPolygon p in SplitPolygons(container))
                {
                  var coords = p.Shell.Coordinates;
                  for (int i = 0; i < coords.Length - 1; i++)
                  {
                    // A segment with a missing end height cannot interpolate, so it is skipped.
                    if (double.IsNaN(coords[i].Z) || double.IsNaN(coords[i + 1].Z))
                    {
                      continue;
                    }

                    var line = new LineString(new[] { coords[i], coords[i + 1] });
                    dist = line.Distance(point);
                    Debug.Assert(!double.IsNaN(dist) && !double.IsInfinity(dist));
                    dists.Add(new TaggedObject<double, ILineString>(dist, line));
                  }

                  // The search stops when the last measured distance is 0, meaning c lies on that
                  // segment. dist starts at -1, so a pass that measured no segment does not stop
                  // it.
                  if (dist == 0) break;

                  foreach (var hole in p.Holes)
                  {
                    coords = hole.Coordinates;
                    for (int i = 0; i < coords.Length - 1; i++)
                    {
                      if (double.IsNaN(coords[i].Z) || double.IsNaN(coords[i + 1].Z))
                      {
                        continue;
                      }

                      var line = new LineString(new[] { coords[i], coords[i + 1] });
                      dist = line.Distance(point);
                      Debug.Assert(!double.IsNaN(dist) && !double.IsInfinity(dist));
                      dists.Add(new TaggedObject<double, ILineString>(dist, line));

                      if (dist == 0) break;
                    }
                  }

                  if (dist == 0) break;
                }

                if (dist == 0) break;
              }

              if (dists.Count > 0)
              {
                // The tagged distances are sorted, and the first entry gives the segment used as
                // the nearest.
                dists.Sort();
                var bestLine = dists[0].Tag;
                var startPoint = bestLine.StartPoint;
                var endPoint = bestLine.EndPoint;
                var d1 = startPoint.Distance(point);
                var d2 = endPoint.Distance(point);

                // Lineare Interpolation, da es der einzige Hinweis auf die Höhenlage ist...
                double sum = d1 + d2;
                double deltaZ = endPoint.Coordinate.Z - startPoint.Coordinate.Z;
                // sum is 0 only when both ends coincide with c; no value is interpolated then.
                if (sum != 0)
                {
                  // The height is weighted by distance to the two ends. With d1 = 1 from a start
                  // at Z 10 and d2 = 3 from an end at Z 14, p1 = 0.25 and Z = 10 + 0.25 * 4 = 11.
                  // For a point off the segment, d1 and d2 are straight distances to the
                  // endpoints, not positions along it.
                  double p1 = d1 / sum;
                  double addZ = startPoint.Coordinate.Z + (p1 * deltaZ);
                  if (!double.IsNaN(addZ))
                  {
                    c.Z = addZ;
                  }
                }
              }

              // last_chance_Z applies only when both lookups left Z as NaN; without it the
              // coordinate stays NaN.
              if (double.IsNaN(c.Z) && last_chance_Z.HasValue)
              {
                c.Z = last_chance_Z.Value;
              }
            }
          }
        }
      }
      
      /// <summary>
      /// The method takes the height of the interpolation line with the smallest distance from coordinate as z value.
      /// </summary>
      /// <param name="coordinate">The coordinate that lacks its height</param>
      /// <param name="heightLines">One or more lines with interpolation points</param>
      /// <param name="last_chance_z">Last z value for the case that no interpolation point could be found</param>
      /// <returns>Returns the height of the coordinate</returns>
      public static double GetHeightFromLineStrings(Coordinate coordinate, ICollection<ILineString> heightLines, double last_chance_z = double.NaN)
      {
        // Uses the same nearest-segment interpolation as the fallback in RepairNaNValues, but over
        // line strings and returning the height instead of writing it.
        var point = new Point(coordinate);
        var dists = new List<TaggedObject<double, ILineString>>(heightLines.Count);
        // Ermitteln des am nächsten gelegenen Höhenlinien-Punktes
        double dist = -1;
        foreach (var lineString in heightLines)
        {
          // SplitLineStrings without splitEdges only flattens multi-lines; the loop below forms
          // the segments.
          foreach (var ls2 in SplitLineStrings(lineString, false, false))
          {
            var coords = ls2.Coordinates;
            for (int i = 0; i < coords.Length - 1; i++)
            {
              // Segments with a NaN end height are skipped, as they give no usable height.
              if (double.IsNaN(coords[i].Z) || double.IsNaN(coords[i + 1].Z))
              {
                continue;
              }

              var line = new LineString(new[] { coords[i], coords[i + 1] });
              dist = line.Distance(point);
              Debug.Assert(!double.IsNaN(dist) && !double.IsInfinity(dist));
              dists.Add(new TaggedObject<double, ILineString>(dist, line));

              if (dist == 0) break;
            }

            if (dist == 0) break;
          }

          if (dist == 0) break;
        }

        if (dists.Count > 0)
        {
          dists.Sort();

          var bestLine = dists[0].Tag;
          var startPoint = bestLine.StartPoint;
          var endPoint = bestLine.EndPoint;
          var d1 = startPoint.Distance(point);
          var d2 = endPoint.Distance(point);

          // Lineare Interpolation, da es der einzige Hinweis auf die Höhenlage ist...
          double sum = d1 + d2;
          double deltaZ = endPoint.Coordinate.Z - startPoint.Coordinate.Z;
          if (sum != 0)
          {
            double p1 = d1 / sum;
            double addZ = startPoint.Coordinate.Z + (p1 * deltaZ);
            if (!double.IsNaN(addZ))
            {
              return addZ;
            }
          }
        }

        // Also reached when heightLines is empty, when every segment lacks a Z end, or when the
        // point coincides with both ends of the chosen segment.
        return last_chance_z;
      }

      /// <summary>
      /// Fills NaN Z values of difPoly in place from its own vertices. Each gap gets the mean of
      /// the nearest earlier and later vertex with Z, searching cyclically around the coordinate
      /// array. For Z values 10, NaN, NaN, 20, the first gap gets (10+20)/2 = 15, and because that
      /// value is written before the next gap, the second gets (15+20)/2 = 17.5. Coordinates that
      /// find no neighbour take the mean of all known Z, or last_chance_Z (0 by default) when none
      /// is known. A null last_chance_Z leaves them NaN.
      /// </summary>
      public static void RepairNaNValues(IGeometry difPoly, double? last_chance_Z = 0.0)
      {
        bool hasNaN = false;
        for (int i = 0; i < difPoly.Coordinates.Length; i++)
        {
          var c = difPoly.Coordinates[i];

          if (double.IsNaN(c.Z))
          {
            int ccc = 0;
            int k = i;
            do
            {
              // The backward walk wraps from index 0 to the last index.
              k--;

              if (k < 0)
              {
                k = difPoly.Coordinates.Length - 1;
              }

              // ccc caps each walk at one full turn plus one step. If no other coordinate has Z, k
              // is reset to i to mark that no neighbour was found.
              if (ccc++ > difPoly.Coordinates.Length)
              {
                k = i;
                break;
              }
            } while (double.IsNaN(difPoly.Coordinates[k].Z));

            int m = i;
            ccc = 0;
            do
            {
              // The forward walk mirrors the backward one and wraps from the last index to 0.
              m++;

              if (m > difPoly.Coordinates.Length - 1)
              {
                m = 0;
              }
              if (ccc++ > difPoly.Coordinates.Length)
              {
                m = i;
                break;
              }
            } while (double.IsNaN(difPoly.Coordinates[m].Z));

            // Both walks must have found a known Z; otherwise the coordinate is left for the
            // fallback below.
            if (k != i && m != i)
            {
              var k1 = difPoly.Coordinates[k];
              var k2 = difPoly.Coordinates[m];
              c.Z = (k1.Z + k2.Z) / 2.0;
            }
            else
            {
              hasNaN = true;
            }
          }
        }

        if (hasNaN)
        {
          bool allNaN = true;
          double sum = 0.0;
          int count = 0;
          foreach (var c in difPoly.Coordinates)
          {
            if (!double.IsNaN(c.Z))
            {
              allNaN = false;
              sum += c.Z;
              count++;
            }
          }
          if (!allNaN)
          {
            // The mean of the known Z values overrides the caller's last_chance_Z, so Z values 10
            // and 20 leave 15 for every remaining gap.
            last_chance_Z = sum / count;
          }

          if (last_chance_Z != null)
          {
            for (int i = 0; i < difPoly.Coordinates.Length; i++)
            {
              if (double.IsNaN(difPoly.Coordinates[i].Z))
              {
                difPoly.Coordinates[i].Z = last_chance_Z.Value;
              }
            }
          }
        }

      }

      /// <summary>
      /// Computes the 3D minimum and maximum vertex over all coordinates. min starts from CreateMax
      /// and max from CreateMin, and UpdateBoundingBoxSize widens them for each coordinate. A NaN Z
      /// counts as 0. X and Y must be finite and within decimal range, because the decimal cast
      /// throws otherwise.
      /// </summary>
      public static void GetBoundingBox(IGeometry BBinput, out IVertex min, out IVertex max)
      {
        min = GeoVector3.CreateMax();
        max = GeoVector3.CreateMin();

        foreach (var c in BBinput.Coordinates)
        {
          Shared.Classes.Tools.UpdateBoundingBoxSize(
                min, max, (decimal)c.X, (decimal)c.Y,
                double.IsNaN(c.Z) ? 0.0m : (decimal)c.Z);
        }
      }

      /// <summary>
      /// Computes the same bounds as the out overload and wraps them in a GeoBox.
      /// </summary>
      public static IGeoBox GetBoundingBox(IGeometry BBinput)
      {
        IVertex min = GeoVector3.CreateMax();
        IVertex max = GeoVector3.CreateMin();

        foreach (var c in BBinput.Coordinates)
        {
          Shared.Classes.Tools.UpdateBoundingBoxSize(
                min, max, (decimal)c.X, (decimal)c.Y,
                double.IsNaN(c.Z) ? 0.0m : (decimal)c.Z);
        }

        return new GeoBox(min, max);
      }
      
      public static IPolygon GetPolygon3D(IVertex min, IVertex max)
      {
        return GetPolygon(min, max, true);
      }

      public static IPolygon GetPolygon2D(IVertex min, IVertex max)
      {
        return GetPolygon(min, max, false);
      }

      /// <summary>
      /// Builds an axis-aligned rectangle from min to max as the ring c1-c2-c3-c4-c1, which runs
      /// counter-clockwise when min lies below and left of max. In 3D, the edge at y1 gets min.Z
      /// and the edge at y2 gets max.Z, so the rectangle tilts along Y rather than lying at one
      /// height.
      /// </summary>
      private static IPolygon GetPolygon(IVertex min, IVertex max, bool b3D)
      {
        double x1 = (double)min.X;
        double x2 = (double)max.X;
        double y1 = (double)min.Y;
        double y2 = (double)max.Y;
        double z1 = (double)min.Z;
        double z2 = (double)max.Z;

        Coordinate c1 = b3D ? new CoordinateZ(x1, y1, z1) : new Coordinate(x1, y1);
        Coordinate c2 = b3D ? new CoordinateZ(x2, y1, z1) : new Coordinate(x2, y1);
        Coordinate c3 = b3D ? new CoordinateZ(x2, y2, z2) : new Coordinate(x2, y2);
        Coordinate c4 = b3D ? new CoordinateZ(x1, y2, z2) : new Coordinate(x1, y2);

        var p1 = new Polygon(new LinearRing(new[] { c1, c2, c3, c4, c1 }));
        // Rectangles and points built in this class are given SRID -1.
        p1.SRID = -1;

        return p1;
      }

      public static IPolygon GetPolygon3D(ITriangle tri, IGeometryFactory factory = null)
      {
        return GetPolygon(tri, true, factory);
      }

      /// <summary>
      /// Tests a triangle in the XY plane with the NTS validity machinery. It builds a geometry
      /// graph of the closed triangle and returns ConsistentAreaTester's node-consistency verdict.
      /// Z is ignored, and a missing vertex gives false.
      /// </summary>
      public static bool Has2DArea(ITriangle tri)
      {
        if (tri.v1 == null || tri.v2 == null || tri.v3 == null)
        {
          return false;
        }

        var c1 = new Coordinate((double)tri.v1.X, (double)tri.v1.Y);
        var c2 = new Coordinate((double)tri.v2.X, (double)tri.v2.Y);
        var c3 = new Coordinate((double)tri.v3.X, (double)tri.v3.Y);

        var graph = new GeometryGraph(0, Default.CreatePolygon(new[] { c1, c2, c3, c1 }));
        var testNodeArea = new ConsistentAreaTester(graph);

        return testNodeArea.IsNodeConsistentArea;
      }

      public static IPolygon GetPolygon2D(ITriangle tri, IGeometryFactory factory = null)
      {
        return GetPolygon(tri, false, factory);
      }

      /// <summary>
      /// Builds the closed triangle v1-v2-v3-v1 with factory, or with Default when factory is null.
      /// Each vertex is rounded by the factory's precision model first, so with Fixed3 a vertex at
      /// 1.23456 becomes 1.235. A triangle with any missing vertex yields Polygon.Empty.
      /// </summary>
      private static IPolygon GetPolygon(ITriangle tri, bool b3D, IGeometryFactory factory)
      {
        if (factory == null)
        {
          factory = Default;
        }

        if (tri.v1 == null || tri.v2 == null || tri.v3 == null)
        {
          return Polygon.Empty;
        }

        var c1 = b3D ? new CoordinateZ((double)tri.v1.X, (double)tri.v1.Y, (double)tri.v1.Z) : new Coordinate((double)tri.v1.X, (double)tri.v1.Y);
        var c2 = b3D ? new CoordinateZ((double)tri.v2.X, (double)tri.v2.Y, (double)tri.v2.Z) : new Coordinate((double)tri.v2.X, (double)tri.v2.Y);
        var c3 = b3D ? new CoordinateZ((double)tri.v3.X, (double)tri.v3.Y, (double)tri.v3.Z) : new Coordinate((double)tri.v3.X, (double)tri.v3.Y);

        var cs = new Coordinate[4];
        factory.PrecisionModel.MakePrecise(c1);
        factory.PrecisionModel.MakePrecise(c2);
        factory.PrecisionModel.MakePrecise(c3);
        cs[0] = c1;
        cs[1] = c2;
        cs[2] = c3;
        // Reusing c1 as the closing point makes the ring closed exactly, even after rounding.
        cs[3] = c1;

        var p1 = new Polygon(new LinearRing(factory.CoordinateSequenceFactory.Create(cs), factory), factory);

        p1.SRID = -1;

        return p1;
      }

      /// <summary>
      /// Closes the vertex list into a ring by repeating the first coordinate. The list needs at
      /// least three vertices, because a ring needs four coordinates including the closing one.
      /// </summary>
      public static IPolygon GetPolygon3D(IList<IVertex> list)
      {
        var cs = new Coordinate[list.Count + 1];
        int i = 0;
        foreach (var p in list)
        {
          cs[i++] = new CoordinateZ((double)p.X, (double)p.Y, (double)p.Z);
        }

        cs[i] = cs[0];

        return new Polygon(new LinearRing(cs));
      }

      /// <summary>
      /// Builds one polygon per vertex list. A single list gives a plain Polygon, several give a
      /// MultiPolygon in list order, and an empty outer list returns null.
      /// </summary>
      public static IGeometry GetPolygon3D(IList<IList<IVertex>> listlist)
      {
        IGeometry ret = null;

        var multiCs = (IPolygon[])null;
        int index = 0;
        foreach (var list in listlist)
        {
          var cs = new Coordinate[list.Count + 1];
          int i = 0;
          foreach (var p in list)
          {
            cs[i++] = new CoordinateZ((double)p.X, (double)p.Y, (double)p.Z);
          }

          cs[i] = cs[0];
          var newPoly = new Polygon(new LinearRing(cs));

          // With one list the polygon is returned directly, and no MultiPolygon is made.
          if (listlist.Count == 1)
          {
            ret = newPoly;
            break;
          }

          if (multiCs == null)
          {
            multiCs = new IPolygon[listlist.Count];
          }

          multiCs[index++] = newPoly;
        }
        if (multiCs != null)
        {
          ret = new MultiPolygon(multiCs);
        }

        return ret;
      }

      /// <summary>
      /// Builds the same XY rectangle as GetPolygon2D, wrapped in a one-member MultiPolygon.
      /// </summary>
      public static IMultiPolygon GetMultiPolygon2D(IVertex min, IVertex max)
      {
        double x1 = (double)min.X;
        double x2 = (double)max.X;
        double y1 = (double)min.Y;
        double y2 = (double)max.Y;

        var c1 = new Coordinate(x1, y1);
        var c2 = new Coordinate(x2, y1);
        var c3 = new Coordinate(x2, y2);
        var c4 = new Coordinate(x1, y2);

        var p1 = new Polygon(new LinearRing(new[] { c1, c2, c3, c4, c1 }));
        p1.SRID = -1;
        var p2 = new MultiPolygon(new[] { p1 });

        p2.SRID = -1;

        return p2;
      }

      /// <summary>
      /// Converts the vertex's decimal ordinates to double for a 3D point.
      /// </summary>
      public static Point GetPoint3D(IVertex v)
      {
        double x = (double)v.X;
        double y = (double)v.Y;
        double z = (double)v.Z;

        var p = new Point(x, y, z);
        p.SRID = -1;

        return p;
      }

      public static Point GetPoint3D(double x, double y, double z)
      {
        var p = new Point(x, y, z);
        p.SRID = -1;

        return p;
      }

      /// <summary>
      /// Converts only X and Y, so the point has no Z.
      /// </summary>
      public static Point GetPoint2D(IVertex v)
      {
        double x = (double)v.X;
        double y = (double)v.Y;

        var p = new Point(x, y);
        p.SRID = -1;

        return p;
      }

      /// <summary>
      /// Formats X, Y and Z with two decimals in invariant culture, separated by spaces, such as
      /// "1.50 2.00 3.25". A point without Z prints NaN as its last part.
      /// </summary>
      public static string GetPointString(IPoint p)
      {
        return p.X.ToString("F", CultureInfo.InvariantCulture) + " " + p.Y.ToString("F", CultureInfo.InvariantCulture) + " " + p.Z.ToString("F", CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Removes entries within a geometry collection that are not polygobjects
      /// all by themselves, multipolygons will be splitted into a collection of single polygons 
      /// </summary>
      public static IGeometry RemoveNonPolygonal(IGeometry geom)
      {
        if (geom == null || geom.IsEmpty)
        {
          return geom;
        }
        // Polygonal input is returned unchanged, so a multipolygon is not split here.
        if (geom is IPolygonal)
        {
          //  case IPolygon : case IMultiPolygon
          return geom;
        }
        else if (geom is IGeometryCollection)
        {
          var coll = (IGeometryCollection)geom;

          var garbageCollector = new List<IPolygon>();
          for (int i = 0; i < coll.NumGeometries; i++)
          {
            // Lines, points and nested collections are discarded; only direct polygon and
            // multipolygon members survive.
            if (coll[i] is IPolygon)
            {
              garbageCollector.Add((IPolygon)coll[i]);
            }
            else if (coll[i] is IMultiPolygon)
            {
              // Multipolygon members are unpacked, and SplitPolygons drops shells of three or
              // fewer coordinates.
              garbageCollector.AddRange(SplitPolygons(coll[i]));
            }
          }

          // No polygon left gives Polygon.Empty, one gives that polygon alone, and several give a
          // MultiPolygon from geom's factory.
          if (garbageCollector.Count == 0)
          {
            return Polygon.Empty;
          }
          else if (garbageCollector.Count == 1)
          {
            return garbageCollector[0];
          }
          else
          {
            return geom.Factory.CreateMultiPolygon(garbageCollector.ToArray());
          }
        }

        // A lone line or point gives Polygon.Empty as well.
        return Polygon.Empty; // unexpected case
      }
      
      /// <summary>
      /// Tiles the bounding box of geom into XY squares of side requestSize, starting at the box
      /// minimum and stepping while the start is below the maximum, so the last row and column can
      /// extend past the box. A box from (0,0) to (25,10) with size 10 gives x starts 0, 10 and 20
      /// and a single y start 0, which is three tiles. requestSize must be positive, or the loops
      /// never end. A box with zero width or height gives no tiles.
      /// </summary>
      public static List<IGeometry> GetRequests(IGeometry geom, decimal requestSize)
      {
        List<IGeometry> list = new List<IGeometry>();
        IVertex min;
        IVertex max;
        GetBoundingBox(geom, out min, out max);
        for (decimal x = min.X; x < max.X; x = requestSize + x)
        {
          for (decimal y = min.Y; y < max.Y; y = requestSize + y)
          {
            list.Add(GetPolygon2D(new GeoVector3(x, y, 0.0m), new GeoVector3(x + requestSize, y + requestSize, 0.0m)));
          }
        }
        return list;
      }

      /// <summary>
      /// Divides geoms into two arrays by comparing each envelope's centre with the centre of the
      /// combined envelope, along X when bSwitch is set and along Y otherwise. Centres below the
      /// midpoint go to split1. Points at x 1, 2 and 9 give a midpoint of 5, so split1 holds the
      /// first two and split2 the last. If one side would be empty, as with identical envelopes,
      /// the array is halved by position instead. Input order is kept within each part.
      /// </summary>
      private static void Split(
          IEnumerable<IGeometry> geoms, out IGeometry[] split1, out IGeometry[] split2,
          bool bSwitch)
      {
        IGeometry[] globalGeoms = null;
        // An array input is used as is; other inputs are copied into a new array.
        if (geoms is IGeometry[])
        {
          globalGeoms = (IGeometry[])geoms;
        }
        else if (geoms is List<IGeometry>)
        {
          globalGeoms = ((List<IGeometry>)geoms).ToArray();
        }
        else if (geoms is IList<IGeometry>)
        {
          globalGeoms = new IGeometry[((IList<IGeometry>)geoms).Count];
          int u = 0;
          foreach (var g in geoms)
          {
            globalGeoms[u++] = g;
          }
        }
        else
        {
          globalGeoms = new List<IGeometry>(geoms).ToArray();
        }

        #region Bounds ermitteln

        double minX = double.MaxValue;
        double minY = double.MaxValue;
        double maxX = double.MinValue;
        double maxY = double.MinValue;
        foreach (var geom in globalGeoms)
        {
          var envelope = geom.EnvelopeInternal;

          minX = Math.Min(minX, envelope.MinX);
          minY = Math.Min(minY, envelope.MinY);
          maxX = Math.Max(maxX, envelope.MaxX);
          maxY = Math.Max(maxY, envelope.MaxY);
        }

        Envelope totalEnvelope = new Envelope(minX, maxX, minY, maxY);
        #endregion

        #region Split
        double xMid = (maxX + minX) / 2.0;
        double yMid = (maxY + minY) / 2.0;

        var arr1 = new List<IGeometry>(globalGeoms.Length / 2);
        var arr2 = new List<IGeometry>(globalGeoms.Length / 2);

        foreach (var geom in globalGeoms)
        {
          var envelope = geom.EnvelopeInternal;
          if (bSwitch)
          {
            // Nach X-Achse aufteilen
            if ((envelope.MaxX + envelope.MinX) / 2.0 < xMid)
            {
              arr1.Add(geom);
            }
            else
            {
              arr2.Add(geom);
            }
          }
          else
          {
            // Nach Y-Achse aufteilen
            if ((envelope.MaxY + envelope.MinY) / 2.0 < yMid)
            {
              arr1.Add(geom);
            }
            else
            {
              arr2.Add(geom);
            }
          }
        }

        // Both sides must be non-empty, or recursion on them would make no progress.
        if (arr1.Count > 0 && arr2.Count > 0)
        {
          split1 = arr1.ToArray();
          split2 = arr2.ToArray();
        }
        else
        {
          // With five items the halves hold 2 and 3. With one item split1 is empty and split2
          // holds it.
          split1 = new IGeometry[globalGeoms.Length / 2];
          if (split1.Length > 0)
          {
            Array.Copy(globalGeoms, 0, split1, 0, split1.Length);
          }

          split2 = new IGeometry[globalGeoms.Length - split1.Length];
          if (split2.Length > 0)
          {
            Array.Copy(globalGeoms, split1.Length, split2, 0, split2.Length);
          }
        }
        #endregion
      }

      /// <summary>
      /// Public entry, which starts the recursion depth at 0.
      /// </summary>
      public static IGeometry UnionRobust(IEnumerable<IGeometry> geoms, IGeometryFactory factory = null)
      {
        return UnionRobust(geoms, factory, 0);
      }
      
      /// <summary>
      /// Versucht geoms komplett mit UnaryUnionOp zu vereinen. Wird dabei ein Fehler geworfen,
      /// wird das Eingabe-Array in zwei Hälften geteilt, die dann wieder einzeln mit UnionRobust_rek...
      /// Die ursprüngliche Reihenfolge die Elemente bleibt dabei erhalten...
      /// </summary>
      /// <param name="geoms">Liste der zu uniende IGeometry-Elemente</param>
      /// <param name="factory">Kann null sein</param>
      /// <returns>Resultierende IGeometry</returns>
      private static IGeometry UnionRobust(IEnumerable<IGeometry> geoms, IGeometryFactory factory, int iDepth)
      {
        // Only null or an empty IList returns early; other empty enumerables reach UnaryUnionOp.
        if (geoms == null || ((geoms is IList<IGeometry>) && ((IList<IGeometry>)geoms).Count == 0))
        {
          return Polygon.Empty;
        }

        try
        {
          // The first attempt unions everything at once and cleans spikes on the Fixed3 grid. Any
          // exception, whether from the union or from RemoveSpikes, falls through to the
          // divide-and-conquer path.
          return RemoveSpikes(new UnaryUnionOp(geoms, factory).Union(), Fixed3.PrecisionModel, iDepth, factory);
        }
        catch (Exception) { /* do nothing */ }

        IGeometry[] globalGeoms1 = null;
        IGeometry[] globalGeoms2 = null;

        // The first split is along X, and each deeper level alternates the axis.
        Split(geoms, out globalGeoms1, out globalGeoms2, true);

        IGeometry globalUnion;
        try
        {
          globalUnion = UnionRobust_rek(globalGeoms1, globalGeoms2, factory, true, iDepth);
        }
        catch (Exception)
        {
          // With a debugger attached, execution pauses before the exception is rethrown to the
          // caller.
          if (Debugger.IsAttached)
          {
            Debugger.Break();
          }

          throw;
        }

        return globalUnion;
      }

      /// <summary>
      /// Unions each half on its own, then merges the two results. An empty half becomes
      /// Polygon.Empty. A single item is used as is unless its envelope has zero area. Several
      /// items go through UnaryUnionOp and RemoveSpikes, and if that throws, the half is split
      /// again on the other axis and recursed one level deeper. The final merge handles a
      /// TopologyException by keeping the valid side or by retrying with OverlayNG.
      /// </summary>
      private static IGeometry UnionRobust_rek(
        IGeometry[] geoms1, IGeometry[] geoms2,
        IGeometryFactory factory, bool bSwitch, int iDepth)
      {
        IGeometry union1 = null;
        try
        {
          if (geoms1 == null || geoms1.Length == 0)
          {
            union1 = Polygon.Empty;
          }
          else if (geoms1.Length == 1)
          {
            union1 = geoms1[0];

            // A lone geometry with zero envelope area, such as a point or a horizontal or vertical
            // line, is treated as empty because it adds no area.
            if (union1.EnvelopeInternal.Area == 0)
            {
              union1 = Polygon.Empty;
            }
          }
          else
          {
            union1 = new UnaryUnionOp(geoms1, factory).Union();
            union1 = RemoveSpikes(union1, Fixed3.PrecisionModel, iDepth, factory);
          }
        }
        catch (Exception) { /* do nothing */ }

        // union1 is still null only when the block above threw, so this is the retry path.
        if (union1 == null)
        {
          IGeometry[] globalGeoms1R1 = null;
          IGeometry[] globalGeoms1R2 = null;

          // The retry splits on the opposite axis to the current level.
          Split(geoms1, out globalGeoms1R1, out globalGeoms1R2, !bSwitch);

          union1 = UnionRobust_rek(globalGeoms1R1, globalGeoms1R2, factory, !bSwitch, iDepth + 1);
        }

        IGeometry union2 = null;
        try
        {
          if (geoms2 == null || geoms2.Length == 0)
          {
            union2 = Polygon.Empty;
          }
          else if (geoms2.Length == 1)
          {
            union2 = geoms2[0];
            if (union2.EnvelopeInternal.Area == 0)
            {
              union2 = Polygon.Empty;
            }
          }
          else
          {
            // The second half follows the same steps as the first.
            union2 = new UnaryUnionOp(geoms2, factory).Union();
            union2 = RemoveSpikes(union2, Fixed3.PrecisionModel);
          }
        }
        catch (Exception) { /* do nothing */ }

        if (union2 == null)
        {
          IGeometry[] globalGeoms2R1 = null;
          IGeometry[] globalGeoms2R2 = null;

          Split(geoms2, out globalGeoms2R1, out globalGeoms2R2, !bSwitch);

          union2 = UnionRobust_rek(globalGeoms2R1, globalGeoms2R2, factory, !bSwitch, iDepth + 1);
        }

        IGeometry globalUnion;
        // An empty side passes the other side through unchanged.
        if (union1.IsEmpty)
        {
          globalUnion = union2;
        }
        else if (union2.IsEmpty)
        {
          globalUnion = union1;
        }
        else
        {
          try
          {
            // Structurally identical halves, such as duplicated input, are returned without a
            // union.
            if (union1.EqualsExact(union2))
            {
              return union1;
            }
            globalUnion = union1.Union(union2);
            globalUnion = RemoveSpikes(globalUnion, Fixed3.PrecisionModel);
          }
          catch (TopologyException topEx)
          {
            // When the two shapes cannot be unioned, the valid one is kept. If both are valid,
            // they are unioned again with the snapping overlay, which keeps both.
            if (!union1.IsValid)
            {
              globalUnion = union2;
            }
            else if (!union2.IsValid)
            {
              globalUnion = union1;
            }
            else
            {
              // Both halves are reported valid here, so the union is retried with OverlayNGRobust
              // instead of the classic overlay.
              globalUnion = NetTopologySuite.Operation.OverlayNG.OverlayNGRobust.Overlay(union1, union2, NetTopologySuite.Operation.Overlay.SpatialFunction.Union);
            }
          }
          catch (Exception exAll)
          {
            if (Debugger.IsAttached)
            {
              Debugger.Break();
            }

            // u1 and u2 stay false if the validity check itself throws. The outcomes are: union2
            // alone valid keeps union2; union2 invalid, or both checks failing, keeps union1; both
            // valid retries with OverlayNG.
            bool u1 = false;
            bool u2 = false;
            try
            {
              u1 = union1.IsValid;
              u2 = union2.IsValid;
            }
            catch (Exception) { /* ok, sind beide invalid*/ }
            if (!u1 && u2)
            {
              globalUnion = union2;
            }
            else if (!u2)
            {
              globalUnion = union1;
            }
            else
            {
              globalUnion = NetTopologySuite.Operation.OverlayNG.OverlayNGRobust.Overlay(union1, union2, NetTopologySuite.Operation.Overlay.SpatialFunction.Union);
            }
          }
        }

        return globalUnion;
      }
      
      /// <summary>
      /// Will detect a problem with the input shell/hole - it will still work as an indicator  but will not remove the spike.
      /// Returns true if the shell has a spike. False otherwise.
      /// </summary>
      /// <param name="shell">The shell to check</param>
      /// <param name="maxSpikeDist">The distance from the start and end of the spike. If the spike width.origin &lt; this then true will be returned.</param>
      /// <returns>Returns true if the shell has a spike. False otherwise</returns>
      public static bool TestSpike(ILinearRing shell, double maxSpikeDist=2e-3)
      {
        // The coordinate array is copied so that nulling entries below leaves shell untouched.
        var cs = new Coordinate[shell.Coordinates.Length];
        Array.Copy(shell.Coordinates, cs, cs.Length);
        bool hasChanged = false;
        // Remove spikes
        for (int i = 0; i < cs.Length - 2; i++)
        {
          var c1 = cs[i];
          if (c1 == null)
          {
            continue;
          }

          for (int k = i + 1; k < cs.Length - 1; k++)
          {
            var c2 = cs[k];
            if (c2 == null)
            {
              continue;
            }

            double dx = Math.Abs(c2.X - c1.X);
            double dy = Math.Abs(c2.Y - c1.Y);
            // Any later vertex within maxSpikeDist of an earlier one in both X and Y is removed.
            // With the default 2e-3, vertices at (0,0) and (0.001,0.0015) count as one. The
            // closing vertex is never removed, because k stops before the last index.
            if (dx < maxSpikeDist && dy < maxSpikeDist)
            {
              cs[k] = null;
              hasChanged = true;
            }
          }
        }

        if (hasChanged)
        {
          var csList = new List<Coordinate>(cs.Length);
          foreach(var c in cs)
          {
            if (c != null)
            {
              csList.Add(c);
            }
          }

          // Fewer than four coordinates cannot form a closed ring, and this counts as a spike.
          if (csList.Count < 4) return true; // Too small, should have been triangles...

          cs = csList.ToArray();

          try
          {
            // The thinned ring is judged by polygon validity. If CreatePolygon throws, that also
            // counts as a spike.
            var p1 = shell.Factory.CreatePolygon(cs);
            if (!p1.IsValid)
            {
              return true;
            }
            return false;
          }
          catch (Exception ex)
          {
            // This should not happen double check this
            Debug.Assert(false);
            return true;
          }
        }

        return false;
      }

      /// <summary>
      /// Cleans one polygon. The shell goes through ring spike removal, and a tiny or spiky shell
      /// empties the whole polygon. Holes that are degenerate, invalid, non-simple, emptied by
      /// cleaning, or tiny and spiky are dropped. A result that is still invalid is rebuilt by
      /// polygonizing its edges, and the rebuild is kept only when it yields exactly one polygon.
      /// </summary>
      public static IGeometry RemoveSpikes(IPolygon p, IPrecisionModel prec = null)
      {
        var ring = RemoveSpikes(p.Shell, prec);
        // The polygon is rebuilt only when the ring object or its shape changed, and an emptied
        // shell empties the polygon.
        if (ring != p.Shell || !p.Shell.Equals(ring))
        {
          if (ring == null || ring.IsEmpty)
          {
            return Polygon.Empty;
          }
          p = ((IGeometry)p).Factory.CreatePolygon(ring, p.Holes);
        }
        var aCheck = p.Area;
        // The threshold is one square unit. A shell of area at most 1 is dropped when its area is
        // 0 or TestSpike flags it, and larger shells are kept. A NaN area also goes to TestSpike.
        if (double.IsNaN(aCheck) || aCheck <= 1)
        {
          if (aCheck == 0 || TestSpike(p.Shell))
          {
            return Polygon.Empty;
          }
        }

        var modified = new List<int>();
        for (int i = 0; i < p.NumInteriorRings; i++)
        {
          ring = p.Holes[i];
          // Holes with fewer than four coordinates, invalid rings and non-simple rings are marked
          // by index for removal without cleaning.
          if (ring.Length < 4 || !ring.IsValid || !ring.IsSimple)
          {
            modified.Add(i);
          }
          else
          {
            // Cleaned rings are written back into p.Holes before the area check.
            ring = p.Holes[i] = RemoveDoubles(ring, prec);
            ring = p.Holes[i] = RemoveSpikes(ring, prec);

            if (ring == null || ring.IsEmpty)
            {
              modified.Add(i);
            }
            else
            {
              var holeArea = ((IGeometry)p).Factory.CreatePolygon(ring).Area;
              if (double.IsNaN(holeArea) || holeArea <= 1)
              {
                // Holes with area under 0.01 are dropped outright; those from 0.01 up to 1 are
                // dropped only when TestSpike flags them.
                if (holeArea < 0.01 || TestSpike(ring))
                {
                  modified.Add(i);
                }
              }
            }
          }
        }
        if (modified.Count > 0)
        {
          // When every hole is marked, the polygon keeps only its shell.
          if (modified.Count == p.NumInteriorRings)
          {
            p = ((IGeometry)p).Factory.CreatePolygon(p.Shell);
          }
          else
          {
            var newHoles = new List<ILinearRing>();
            for (int i = 0; i < p.NumInteriorRings; i++)
            {
              if (!modified.Contains(i))
              {
                // Surviving holes pass through RemoveDoubles once more before the polygon is
                // rebuilt.
                var newRing = RemoveDoubles(p.Holes[i], prec);                
                newHoles.Add(newRing);
              }
            }
            if (newHoles.Count > 0)
            {
              p = ((IGeometry)p).Factory.CreatePolygon(p.Shell, newHoles.ToArray());
            }
            else
            {
              p = ((IGeometry)p).Factory.CreatePolygon(p.Shell);
            }
          }
        }

        // Shell and hole edges are copied into a Polygonizer one segment at a time. The result
        // replaces p only when exactly one polygon comes back; otherwise the invalid p is
        // returned.
        if (!p.IsValid)
        {
          var polygonizer = new Polygonizer();
          var v1 = p.Shell.Coordinates;
          for (int i = 0; i < v1.Length - 1; i++)
          {
            var c1 = (Coordinate)v1[i].Copy();
            var c2 = (Coordinate)v1[i + 1].Copy();
            polygonizer.Add(new LineString(new[] { c1, c2 }));
          }
          if (p.NumInteriorRings > 0)
          {
            foreach (var v2s in p.InteriorRings)
            {
              var v2 = v2s.Coordinates;
              for (int i = 0; i < v2.Length - 1; i++)
              {
                var c1 = (Coordinate)v2[i].Copy();
                var c2 = (Coordinate)v2[i + 1].Copy();
                polygonizer.Add(new LineString(new[] { c1, c2 }));
              }
            }
          }

          var polys = polygonizer.GetPolygons();
          if (polys.Count == 1)
          {
            foreach (var poly in polys) { p = (IPolygon)poly; break; }
          }
        }

        return p;
      }
      
      /// <summary>
      /// Public entry, which starts the recursion depth at 0.
      /// </summary>
      public static ILinearRing RemoveSpikes(ILinearRing ring, IPrecisionModel prec = null)
      {
        return RemoveSpikes(ring, prec, 0);
      }

      /// <summary>
      /// Removes spikes and back-and-forth runs from a ring in several passes. RemoveDoubles merges
      /// repeated neighbours. Vertices on lines the Polygonizer reports as invalid rings are
      /// nulled. The ring may be replaced by the Polygonizer's single hole-free shell. Closed
      /// sub-loops that are not simple are cut out, and A-B-A patterns lose B and the second A.
      /// Survivors are rebuilt into a ring, and the method recurses until nothing changes or depth
      /// 50 is reached. A rebuilt ring that is invalid is replaced by the untouched copy.
      /// </summary>
      private static ILinearRing RemoveSpikes(ILinearRing ring, IPrecisionModel prec, int iDepth)
      {
        if (ring == null || ring.IsEmpty)
        {
          return ring;
        }

        // No ring is possible with fewer than three coordinates. The empty LinearRing returned
        // here is what callers test with IsEmpty to drop the ring.
        if (ring.Coordinates.Length < 3)
        {
          return new LinearRing(null);// Skip this - it's incomplete
        }

        // This copy is kept as the fallback for when the cleaned ring turns out invalid.
        var ringOld = (ILinearRing)ring.Copy();
        ring = RemoveDoubles(ring, prec);
        bool removed = false;
        // coordinateCount bounds the nulling loops below and changes only when the polygonizer
        // shell replaces the ring.
        var coordinateCount = ring.Coordinates.Length;

        try
        {
          // Close ring, with following sequences do not go through Polygonizer mehtod InValidRingLines - this method does
          // a topology check on the resulting lines - since they would be crossed we can identify them...
          var polygonizer = new Polygonizer();
          for (int i = 0; i < ring.Coordinates.Length - 1; i++)
          {
            var c1 = (Coordinate)ring.Coordinates[i].Copy();
            var c2 = (Coordinate)ring.Coordinates[i + 1].Copy();
            if (prec != null)
            {
              // Both ends are rounded, so the coordinates in invalid ring lines are rounded
              // values, and the lookup below rounds each ring vertex the same way before matching.
              prec.MakePrecise(c1);
              prec.MakePrecise(c2);
            }
            polygonizer.Add(new LineString(new[] { c1, c2}));
          }

          var sb = new StringBuilder();
          var crossingCoordinates = new Dictionary<Coordinate, Coordinate>();
          foreach (var invalidsO in polygonizer.GetInvalidRingLines())
          {
            foreach(var cc in invalidsO.Coordinates)
            {
              // A dictionary keyed by coordinate gathers each vertex of the invalid lines once,
              // however many lines share it.
              crossingCoordinates[cc] = cc;
            }
            sb.AppendLine(invalidsO.ToString());
          }

          if (crossingCoordinates.Count > 0)
          {
            // Remove all crossing coordinates - they will be an indicator for the spikes we want to remove...
            for (int i = 0; i < coordinateCount; i++)
            {
              var c1 = (Coordinate)ring.Coordinates[i].Copy();
              if (prec != null)
              {
                prec.MakePrecise(c1);
              }
              if (crossingCoordinates.ContainsKey(c1))
              {
                ring.Coordinates[i] = null;
                removed = true;
              }
            }
          }

          var polys = polygonizer.GetPolygons();
          // A single hole-free polygon from the edges replaces the ring, and coordinateCount
          // follows its length. Nulls written into the previous ring above are then no longer part
          // of ring.
          if (polys.Count == 1)
          {
            foreach (IPolygon poly in polys) 
            { 
              if (poly.Holes.Length < 1)
              {
                ring = poly.Shell;
                coordinateCount = ring.Coordinates.Length;
              }
              break; 
            }
          }

          for (int i = 0; i < coordinateCount - 2 ; i++)
          {
            if (ring.Coordinates[i] == null) continue;
            for (int j = i + 1; j < coordinateCount - 1; j++)
            {
              if (ring.Coordinates[j] == null) continue;
              // A vertex repeated later in the ring closes a sub-loop from i to j.
              if (CoordinateEquals(ring.Coordinates[i], ring.Coordinates[j], prec))
              {
                // Ok, check if the line is still valid
                var arr = new Coordinate[j - i+1];
                for(int k=i;k <= j; k++)
                {
                  var c = ring.Coordinates[k];

                  Coordinate cc;
                  if (prec != null)
                  {
                    // The sub-loop is copied with rounded X and Y so that the simplicity test sees
                    // the same grid as the comparisons.
                    cc = new CoordinateZ(prec.MakePrecise(c.X), prec.MakePrecise(c.Y), c.Z);
                  }
                  else
                  {
                    cc = (Coordinate)c.Copy();
                  }

                  arr[k - i] = cc;
                }

                // This must be a simple line, if not, the values have been removed with the polygonizer...
                if (!ring.Factory.CreateLineString(arr).IsSimple)
                {
                  // The shorter side is removed. If the loop spans fewer than half the
                  // coordinates, vertices i+1 to j go; otherwise everything outside i to j-1 goes
                  // and the loop is kept. In a 20-coordinate ring, a repeat at positions 3 and 6
                  // removes 4, 5 and 6.
                  var diff = j - i;
                  // Decide wheather remove inside or outside...
                  if (diff < ring.Coordinates.Length - diff)
                  {
                    for (int k = i + 1; k <= j; k++)
                    {
                      ring.Coordinates[k] = null;
                    }
                  }
                  else
                  {
                    for (int k = 0; k < ring.Coordinates.Length; k++)
                    {
                      if (k >= i && k < j) continue;
                      ring.Coordinates[k] = null;
                    }
                  }

                  removed = true;
                  // Only the first offending repeat per i is handled before the outer loop moves
                  // to the next i.
                  break;
                }
              }
            }
          }

        }
        catch (Exception)
        {
        }

        // Remove doubles - keep in mind that modified coordinates with same values (but different reals, etc may occur)
        for (int i = 0; i + 2 < coordinateCount - 1; i++)
        {
          // Nulls left by earlier passes mark the ring as changed, so it is rebuilt below.
          if (ring.Coordinates[i] == null)
          {
            removed = true;
            continue;
          }

          int tST = i + 2;
          if (ring.Coordinates[tST] == null)
          {
            removed = true;
            continue;
          }

          // check for spikes like 1-2-1
          if (CoordinateEquals(ring.Coordinates[i], ring.Coordinates[tST], prec))
          {
            // remove one to fill hole, keep in mind that first and last may not be considered
            ring.Coordinates[tST - 1] = null;
            // With A-B-A, both B and the second A go, so P-A-B-A-Q becomes P-A-Q. The loop stops
            // before the closing coordinate, so the ring's last entry is never the second A here.
            ring.Coordinates[tST] = null;
            removed = true;
          }
        }

        if (removed)
        {
          // Survivors are rounded on copies, so the Coordinate objects read from ring keep their
          // values.
          var cs2 = new List<Coordinate>();
          var sb = new StringBuilder();
          foreach (var coord in ring.Coordinates)
          {
            if (coord != null)
            {
              var c = coord;
              if (prec != null)
              {
                c = (Coordinate)c.Copy();
                prec.MakePrecise(c);
              }
              cs2.Add(c);
              sb.AppendLine(new Point(c).ToString());
            }
          }
          if (cs2.Count > 0)
          {
            // Last equals first might have been deleted
            if (!(cs2[0].Equals2D(cs2[cs2.Count - 1]) && cs2[0].Z.Equals(cs2[cs2.Count - 1].Z)))
            {
              // The ring is re-closed with the first coordinate when the last differs from it in
              // X, Y or Z.
              cs2.Add(cs2[0]);
            }
          }
          // With fewer than four survivors the ring is dropped as an empty LinearRing.
          if (cs2.Count < 4)
          {
            return new LinearRing(null);// Skip this - it's not completely recognizable...
          }
          ring = ring.Factory.CreateLinearRing(cs2.ToArray());
          if (!ring.IsValid)
          {
            // It's better to not simplify if topological problems arise...
            ring = ringOld;
          }
          else if (iDepth < 50)
          {
            // Another pass runs on the cleaned ring. Depth 50 ends the passes and pauses in an
            // attached debugger.
            ring = RemoveSpikes(ring, prec, iDepth + 1);
          }
          else
          {
            if (Debugger.IsAttached)
            {
              Debugger.Break();
            }
          }
        }

        return ring;
      }
      
      /// <summary>
      /// Compares two coordinates by X and Y, and by Z when b3D is set. Without prec the comparison
      /// is exact, and two NaN Z values count as equal because double.Equals treats NaN as equal to
      /// NaN. With prec each ordinate is rounded first, so under Fixed3 X values 1.0004 and 0.9996
      /// both become 1.0 and match. For Z, two NaN values match, while exactly one NaN is a
      /// mismatch.
      /// </summary>
      private static bool CoordinateEquals(Coordinate c1, Coordinate c2, IPrecisionModel prec = null, bool b3D = true)
      {
        if (prec == null)
        {
          if (b3D)
          {
            return c1.Equals2D(c2) && c1.Z.Equals(c2.Z);
          }
          else
          {
            return c1.Equals2D(c2);
          }
        }

        double x1 = prec.MakePrecise(c1.X);
        double x2 = prec.MakePrecise(c2.X);
        if (x1 != x2) return false;
        double y1 = prec.MakePrecise(c1.Y);
        double y2 = prec.MakePrecise(c2.Y);
        if (y1 != y2) return false;
        if (b3D)
        {
          if (!(double.IsNaN(c1.Z) || double.IsNaN(c2.Z)))
          {
            double z1 = prec.MakePrecise(c1.Z);
            double z2 = prec.MakePrecise(c2.Z);
            if (z1 != z2) return false;
          }
          else
          {
            if (double.IsNaN(c1.Z) && double.IsNaN(c2.Z))
            {
              return true;
            }
            else
            {
              return false;
            }
          }
        }
        return true;
      }

      /// <summary>
      /// Removes repeated neighbours from a ring while skipping nulls already in the array. A
      /// neighbour equal in X, Y and Z is nulled. A neighbour equal only in X and Y is nulled after
      /// the kept vertex takes the mean of their known Z values, so Z 10 and NaN give 10 and Z 10
      /// and 12 give 11. Decrementing i keeps the same vertex in place, so it absorbs a whole run
      /// of repeats. If anything was removed, the survivors are rebuilt into a closed ring, or into
      /// an empty ring when fewer than four remain.
      /// </summary>
      private static ILinearRing RemoveDoubles(ILinearRing ring, IPrecisionModel prec)
      {
        bool removed = false;
        int coordinateCount = ring.Coordinates.Length;
        for (int i = 0, k = 1; i < coordinateCount - 1; i++)
        {
          if (ring.Coordinates[i] != null)
          {
            k = i + 1;
            for (; k < coordinateCount; k++)
            {
              if (ring.Coordinates[k] != null)
              {
                break;
              }
            }
            // No later non-null coordinate is left to compare, so the scan ends.
            if (k >= coordinateCount)
            {
              break;
            }

            var c1 = ring.Coordinates[i];
            var c2 = ring.Coordinates[k];

            if (c1 == null || c2 == null)
            {
              continue;
            }
            else
            {
              if (CoordinateEquals(c1, c2, prec))
              {
                ring.Coordinates[k] = null;
                removed = true;
                i--;
                continue;
              }

              // Fix 3D Values - keep in mind that spikes may have triggert and invalidtopology, since we use 2D
              if (CoordinateEquals(c1, c2, prec, false))
              {
                if (!(double.IsNaN(c1.Z) && double.IsNaN(c2.Z)))
                {
                  double Z = (double.IsNaN(c1.Z) ? 0.0 : c1.Z) + (double.IsNaN(c2.Z) ? 0.0 : c2.Z);

                  Z /= (double.IsNaN(c1.Z) ? 0 : 1) + (double.IsNaN(c2.Z) ? 0 : 1);
                  c1.Z = Z;
                  // When the absorbed neighbour is the closing coordinate, the first coordinate
                  // gets the same Z so the ring stays closed in 3D.
                  if (k == coordinateCount - 1)
                  {
                    ring.Coordinates[0].Z = Z;
                  }

                  ring.Coordinates[k] = null;
                  removed = true;
                  i--;
                  continue;
                }
              }
            }
          }
        }

        if (removed)
        {
          var csList = new List<Coordinate>();
          foreach (var c in ring.Coordinates)
          {
            if (c != null)
            {
              csList.Add(c);
            }
          }

          if (csList.Count < 4) return new LinearRing(null); // too small

          var cs = csList.ToArray();

          // The last entry is replaced by a copy of the first, so the rebuilt ring is closed.
          cs[cs.Length - 1] = (Coordinate)cs[0].Copy();

          ring = ring.Factory.CreateLinearRing(cs);
        }

        return ring;
      }

      /// <summary>
      /// Public entry with depth 0 and no factory.
      /// </summary>
      public static IGeometry RemoveSpikes(IGeometry geom, IPrecisionModel prec = null)
      {
        return RemoveSpikes(geom, prec, 0, null);
      }

      /// <summary>
      /// Dispatches spike removal by geometry type. Polygons go to the polygon overload, and a
      /// one-member multipolygon is unwrapped. Larger multipolygons are cleaned member by member in
      /// place and re-unioned through UnionRobust when any member changed. Collections are first
      /// reduced to their polygonal parts. Other types, and null or empty input, are returned
      /// unchanged.
      /// </summary>
      public static IGeometry RemoveSpikes(IGeometry geom, IPrecisionModel prec, int iDepth, IGeometryFactory factory)
      {
        if (geom == null || geom.IsEmpty)
        {
          return geom;
        }

        if (geom is IPolygon)
        {
          geom = RemoveSpikes((IPolygon)geom, prec);
        }
        else if (geom is IMultiPolygon)
        {
          var mpoly = (IMultiPolygon)geom;

          if (mpoly.Geometries.Length == 1)
          {
            return RemoveSpikes(mpoly.Geometries[0], prec, iDepth, factory); // Check for single (possible) Polygon
          }

          int emptyCount = 0;
          bool bChanged = false;
          for (int i = 0; i < mpoly.NumGeometries; i++)
          {
            // Each cleaned member replaces the original in the multipolygon's own Geometries
            // array, and GeometryChanged clears the cached derived data such as the envelope.
            var p = RemoveSpikes((IPolygon)mpoly.Geometries[i], prec);
            if (p.IsEmpty)
            {
              emptyCount++;
            }
            // A change is detected either by a new object or by differing shape.
            bChanged |= p != mpoly.Geometries[i] || !p.Equals(mpoly.Geometries[i]);
            mpoly.Geometries[i] = p;
            mpoly.GeometryChanged();
          }
          // The re-union is skipped at depth 50 or more, which ends the mutual recursion with
          // UnionRobust; the member-wise cleaned multipolygon is returned then, empty members
          // included.
          if (bChanged && iDepth < 50) // Polygon Count might have changed
          {
            var polys = new List<IGeometry>();
            foreach (var p in mpoly.Geometries)
            {
              if (!p.IsEmpty)
              {
                polys.Add(p);
              }
            }
            // When one non-empty member remains, it is returned without a union.
            if (polys.Count == 1)
            {
              geom = polys[0];
            }
            else
            {
              // If the re-union throws, geom stays the cleaned multipolygon with any empty members
              // still inside it.
              try
              {
                geom = UnionRobust(
                  polys,
                  factory, 
                  iDepth + 1); // Try to merge again...
              }
              catch (Exception ex) 
              {
                if (Debugger.IsAttached)
                {
                  Debugger.Break();  
                }
              }
            }
          }
        }
        else if (geom is IGeometryCollection)
        {
          var polys = SplitPolygonsGeometry((IGeometryCollection)geom);
          if (polys.Count == 1)
          {
            // Both the single and the multiple polygon cases restart at depth 0 with no prec and a
            // null factory.
            return RemoveSpikes(polys[0]);
          }
          else if (polys.Count > 1)
          {
            var listO = new List<IPolygon>();
            foreach(var p in polys)
            {
              // SplitPolygonsGeometry returns only polygons, so this filter just narrows the type
              // for the MultiPolygon constructor.
              if (p is IPolygon)
              {
                listO.Add((IPolygon)p);
              }
            }
            return RemoveSpikes(new MultiPolygon(listO.ToArray()));
          }
        }
        
        return geom;
      }
    }
  }
}
