using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate.Polygon;
using Shared.Classes;
using Shared.Interfaces;

namespace MelnoNo.BasicRuntime.Overlays
{
    /// <summary>
    /// Splits a planar polygon in 3D, given as contours (the outer one and its holes), into
    /// triangles. The polygon is projected onto the coordinate plane that its normal faces most,
    /// triangulated there by NetTopologySuite, and each triangle is wound like the outer contour.
    /// Vertices are the vertices added, in order, and Indices three of them per triangle; no
    /// vertices are generated, so AddTextureCoodinatesCallback is not called.
    /// </summary>
    public class Triangulator : IDisposable
    {
        private readonly List<List<Vector3double>> _listContours = new List<List<Vector3double>>();

        public Action<int[], float[], int> AddTextureCoodinatesCallback { get; set; }

        public IList<IVector3double> Vertices { get; private set; }

        public int[] Indices { get; private set; }

        public int GetGeneratedVertexCount()
        {
            return 0;
        }

        public void BeginPolygon()
        {
            _listContours.Clear();
            Vertices = new List<IVector3double>();
            Indices = new int[0];
        }

        public void BeginContour()
        {
            _listContours.Add(new List<Vector3double>());
        }

        public void AddVertex(double x, double y, double z)
        {
            var v = new Vector3double(x, y, z);
            _listContours[_listContours.Count - 1].Add(v);
            Vertices.Add(v);
        }

        public void EndContour()
        {
        }

        public void EndPolygon(WindingRule rule)
        {
            // Newell's normal of all contours picks the projection plane and the winding.
            double nx = 0, ny = 0, nz = 0;
            foreach (var contour in _listContours)
                for (int i = 0; i < contour.Count; i++)
                {
                    Vector3double a = contour[i], b = contour[(i + 1) % contour.Count];
                    nx += (a.Y - b.Y) * (a.Z + b.Z);
                    ny += (a.Z - b.Z) * (a.X + b.X);
                    nz += (a.X - b.X) * (a.Y + b.Y);
                }
            int iDrop = Math.Abs(nx) >= Math.Abs(ny) && Math.Abs(nx) >= Math.Abs(nz) ? 0 : Math.Abs(ny) >= Math.Abs(nz) ? 1 : 2;

            var dicIndex = new Dictionary<Coordinate, int>();
            var rings = new List<LinearRing>();
            int iVertex = 0;
            foreach (var contour in _listContours)
            {
                if (contour.Count < 3)
                {
                    iVertex += contour.Count;
                    continue;
                }
                var coords = new List<Coordinate>();
                foreach (var v in contour)
                {
                    var c = iDrop == 0 ? new Coordinate(v.Y, v.Z) : iDrop == 1 ? new Coordinate(v.Z, v.X) : new Coordinate(v.X, v.Y);
                    if (!dicIndex.ContainsKey(c))
                        dicIndex.Add(c, iVertex);
                    coords.Add(c);
                    iVertex++;
                }
                coords.Add(coords[0]);
                rings.Add(new LinearRing(coords.ToArray()));
            }
            if (rings.Count == 0)
                return;

            // The contour that encloses the largest area is the outer one; the others are holes.
            rings.Sort((r1, r2) => new Polygon(r2).Area.CompareTo(new Polygon(r1).Area));
            var polygon = new Polygon(rings[0], rings.GetRange(1, rings.Count - 1).ToArray());

            var listIndices = new List<int>();
            NetTopologySuite.Geometries.Geometry triangles = PolygonTriangulator.Triangulate(polygon);
            for (int i = 0; i < triangles.NumGeometries; i++)
            {
                Coordinate[] corners = triangles.GetGeometryN(i).Coordinates;
                int i0 = dicIndex[corners[0]], i1 = dicIndex[corners[1]], i2 = dicIndex[corners[2]];
                IVector3double a = Vertices[i0], b = Vertices[i1], c = Vertices[i2];
                double dot = nx * ((b.Y - a.Y) * (c.Z - a.Z) - (b.Z - a.Z) * (c.Y - a.Y))
                           + ny * ((b.Z - a.Z) * (c.X - a.X) - (b.X - a.X) * (c.Z - a.Z))
                           + nz * ((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X));
                listIndices.AddRange(dot < 0 ? new[] { i0, i2, i1 } : new[] { i0, i1, i2 });
            }
            Indices = listIndices.ToArray();
        }

        public void Dispose()
        {
            _listContours.Clear();
        }
    }
}
