// Stand-in for GeometryTransform of the NetTopologySuite 1.x coordinate-system glue
// (NetTopologySuite.CoordinateSystems.Transformations), which NetTopologySuite 2.6 no longer holds:
// a copy of the geometry with every coordinate transformed by a ProjNET 2.0 MathTransform.
using NetTopologySuite.Geometries;
using ProjNet.CoordinateSystems.Transformations;

namespace NetTopologySuite.CoordinateSystems.Transformations
{
    public static class GeometryTransform
    {
        public static Geometry TransformGeometry(GeometryFactory factory, Geometry g, MathTransform transform)
        {
            if (g == null)
                return null;
            Geometry result = factory.CreateGeometry(g);
            result.Apply(new TransformFilter(transform));
            return result;
        }

        private sealed class TransformFilter : ICoordinateSequenceFilter
        {
            private readonly MathTransform _transform;

            public TransformFilter(MathTransform transform)
            {
                _transform = transform;
            }

            public void Filter(CoordinateSequence seq, int i)
            {
                bool bHasZ = seq.HasZ && !double.IsNaN(seq.GetZ(i));
                double[] pt = bHasZ
                    ? new[] { seq.GetX(i), seq.GetY(i), seq.GetZ(i) }
                    : new[] { seq.GetX(i), seq.GetY(i) };
                double[] res = _transform.Transform(pt);
                seq.SetX(i, res[0]);
                seq.SetY(i, res[1]);
                if (bHasZ && res.Length > 2)
                    seq.SetZ(i, res[2]);
            }

            public bool Done => false;

            public bool GeometryChanged => true;
        }
    }
}
