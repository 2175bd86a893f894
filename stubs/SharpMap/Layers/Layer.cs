// Stand-in for SharpMap.Layers (not served); see ../Map.cs.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using NetTopologySuite.Geometries;
using ProjNet.CoordinateSystems.Transformations;

namespace SharpMap.Layers
{
    public interface ILayer
    {
        string LayerName { get; set; }
        int SRID { get; set; }
        bool Enabled { get; set; }
        void Render(Graphics g, Map map);
    }

    public abstract class Layer : ILayer, IDisposable
    {
        protected Layer(string layerName)
        {
            LayerName = layerName;
            Enabled = true;
        }

        public string LayerName { get; set; }
        public int SRID { get; set; }
        public bool Enabled { get; set; }

        /// <summary>From the layer's SRID to the map's (null: same system).</summary>
        public ICoordinateTransformation CoordinateTransformation { get; set; }

        /// <summary>From the map's SRID back to the layer's.</summary>
        public ICoordinateTransformation ReverseCoordinateTransformation { get; set; }

        public abstract void Render(Graphics g, Map map);

        public virtual void Dispose()
        {
        }

        public override string ToString()
        {
            return LayerName;
        }
    }

    public class LayerCollection : Collection<ILayer>
    {
        public ILayer[] ToArray()
        {
            lock (this) return this.ToList().ToArray();
        }
    }

    /// <summary>Layers whose data change often; TouchTimer asks every map to redraw them, at most once per Interval.</summary>
    public class VariableLayerCollection : LayerCollection
    {
        private static DateTime _lastTouch = DateTime.MinValue;
        private static System.Threading.Timer _pending;

        /// <summary>Raised (on a worker thread) when the variable layers should be redrawn.</summary>
        public static event EventHandler VariableLayerCollectionRequery;

        /// <summary>Milliseconds between two redraws.</summary>
        public static double Interval { get; set; } = 500.0;

        public static void TouchTimer()
        {
            lock (typeof(VariableLayerCollection))
            {
                if (_pending != null) return;
                double wait = Math.Max(0, Interval - (DateTime.Now - _lastTouch).TotalMilliseconds);
                _pending = new System.Threading.Timer(_ =>
                {
                    lock (typeof(VariableLayerCollection))
                    {
                        _pending.Dispose();
                        _pending = null;
                        _lastTouch = DateTime.Now;
                    }
                    VariableLayerCollectionRequery?.Invoke(null, EventArgs.Empty);
                }, null, (long)wait, System.Threading.Timeout.Infinite);
            }
        }
    }
}
