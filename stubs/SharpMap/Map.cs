// Stand-in for SharpMap (not served): a small map that draws vector layers (NetTopologySuite geometries,
// reprojected with ProjNET transformations), tile layers (BruTile stand-in) and WMS layers (GetMap images
// fetched from the service's URL), with decorations, in a MapBox control. Called members only.
using System;
using System.Collections.Generic;
using System.Drawing;
using NetTopologySuite.Geometries;
using SharpMap.Layers;
using SharpMap.Rendering.Decoration;

namespace SharpMap
{
    public delegate void MapViewChangedHandler();

    /// <summary>The view: a centre and a zoom (the world width shown) over an image of Size pixels.</summary>
    public class Map : IDisposable
    {
        private Coordinate _center = new Coordinate(0, 0);
        private double _zoom = 1.0;
        private Size _size = new Size(640, 480);

        public Map()
        {
            Layers = new LayerCollection();
            BackgroundLayer = new LayerCollection();
            VariableLayers = new VariableLayerCollection();
            Decorations = new List<IMapDecoration>();
            BackColor = Color.Transparent;
        }

        public event MapViewChangedHandler MapViewOnChange;

        public LayerCollection Layers { get; private set; }
        public LayerCollection BackgroundLayer { get; private set; }
        public VariableLayerCollection VariableLayers { get; private set; }
        public List<IMapDecoration> Decorations { get; private set; }
        public Color BackColor { get; set; }

        /// <summary>Kept for the callers; the stand-in never limits the view.</summary>
        public bool EnforceMaximumExtents { get; set; }

        public Coordinate Center
        {
            get { return _center; }
            set
            {
                _center = value;
                OnViewChange();
            }
        }

        /// <summary>The width of the view in world units.</summary>
        public double Zoom
        {
            get { return _zoom; }
            set
            {
                if (value <= 0 || double.IsNaN(value) || double.IsInfinity(value)) return;
                _zoom = value;
                OnViewChange();
            }
        }

        public Size Size
        {
            get { return _size; }
            set
            {
                _size = new Size(Math.Max(1, value.Width), Math.Max(1, value.Height));
                OnViewChange();
            }
        }

        /// <summary>World units per pixel.</summary>
        public double PixelSize
        {
            get { return _zoom / _size.Width; }
        }

        public double MapHeight
        {
            get { return PixelSize * _size.Height; }
        }

        public Envelope Envelope
        {
            get
            {
                double w = _zoom / 2, h = MapHeight / 2;
                return new Envelope(_center.X - w, _center.X + w, _center.Y - h, _center.Y + h);
            }
        }

        public Coordinate ImageToWorld(PointF p)
        {
            return new Coordinate(_center.X + (p.X - _size.Width / 2.0) * PixelSize, _center.Y - (p.Y - _size.Height / 2.0) * PixelSize);
        }

        public PointF WorldToImage(Coordinate c)
        {
            return new PointF((float)((c.X - _center.X) / PixelSize + _size.Width / 2.0), (float)((_center.Y - c.Y) / PixelSize + _size.Height / 2.0));
        }

        public void ZoomToBox(Envelope box)
        {
            if (box == null || box.IsNull) return;
            _center = box.Centre;
            _zoom = Math.Max(box.Width, box.Height * _size.Width / _size.Height);
            if (_zoom <= 0) _zoom = 1;
            OnViewChange();
        }

        /// <summary>Draws background, layers, variable layers and decorations.</summary>
        public void RenderMap(Graphics g)
        {
            if (BackColor != Color.Transparent) g.Clear(BackColor);
            foreach (var collection in new[] { BackgroundLayer, Layers, VariableLayers })
            {
                foreach (var layer in collection.ToArray())
                {
                    if (layer.Enabled) layer.Render(g, this);
                }
            }
            foreach (var decoration in Decorations.ToArray()) decoration.Render(g, this);
        }

        public Image GetMap()
        {
            var bmp = new Bitmap(_size.Width, _size.Height);
            using (var g = Graphics.FromImage(bmp)) RenderMap(g);
            return bmp;
        }

        private void OnViewChange()
        {
            MapViewOnChange?.Invoke();
        }

        public void Dispose()
        {
            foreach (var collection in new[] { BackgroundLayer, Layers, VariableLayers })
                foreach (var layer in collection.ToArray()) (layer as IDisposable)?.Dispose();
        }
    }
}
