// Stand-in for SharpMap.Data.Providers (not served): where a VectorLayer takes its geometries; see ../../Map.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;

namespace SharpMap.Data.Providers
{
    public interface IProvider : IDisposable
    {
        int SRID { get; set; }

        /// <summary>The geometries whose envelope meets the box (in the provider's system).</summary>
        IEnumerable<Geometry> GetGeometriesInView(Envelope box);

        Envelope GetExtents();
    }

    /// <summary>Geometries held in memory; a geometry changed in place is drawn as it is now.</summary>
    public class GeometryProvider : IProvider
    {
        public GeometryProvider(Geometry geometry) : this(new[] { geometry })
        {
        }

        public GeometryProvider(IEnumerable<Geometry> geometries)
        {
            Geometries = new List<Geometry>(geometries.Where(g => g != null));
        }

        public IList<Geometry> Geometries { get; private set; }

        public int SRID { get; set; }

        public IEnumerable<Geometry> GetGeometriesInView(Envelope box)
        {
            return Geometries.Where(g => box == null || box.Intersects(g.EnvelopeInternal)).ToList();
        }

        public Envelope GetExtents()
        {
            var env = new Envelope();
            foreach (var g in Geometries) env.ExpandToInclude(g.EnvelopeInternal);
            return env;
        }

        public void Dispose()
        {
        }
    }
}
