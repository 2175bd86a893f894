// Stand-in for DotSpatial.Projections.Reproject (not served): hands the points on to a ProjNET 2.0
// transformation. xy holds x,y pairs; z (optional) one height per point.
using System;
using System.Collections.Generic;
using ProjNet.CoordinateSystems.Transformations;

namespace DotSpatial.Projections
{
    public static class Reproject
    {
        private static readonly CoordinateTransformationFactory Factory = new CoordinateTransformationFactory();
        private static readonly Dictionary<Tuple<ProjectionInfo, ProjectionInfo>, MathTransform> Cache = new Dictionary<Tuple<ProjectionInfo, ProjectionInfo>, MathTransform>();

        public static void ReprojectPoints(double[] xy, double[] z, ProjectionInfo source, ProjectionInfo dest, int startIndex, int numPoints)
        {
            if (xy == null) throw new ArgumentNullException(nameof(xy));
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (dest == null) throw new ArgumentNullException(nameof(dest));
            MathTransform transform;
            var key = Tuple.Create(source, dest);
            lock (Cache)
            {
                if (!Cache.TryGetValue(key, out transform))
                {
                    transform = Factory.CreateFromCoordinateSystems(source.CoordinateSystem, dest.CoordinateSystem).MathTransform;
                    Cache[key] = transform;
                }
            }
            lock (transform)
            {
                for (int i = startIndex; i < startIndex + numPoints; i++)
                {
                    double x = xy[2 * i], y = xy[2 * i + 1], h = z != null ? z[i] : 0.0;
                    transform.Transform(ref x, ref y, ref h);
                    xy[2 * i] = x;
                    xy[2 * i + 1] = y;
                    if (z != null) z[i] = h;
                }
            }
        }
    }
}
