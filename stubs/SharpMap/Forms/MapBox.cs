// Stand-in for SharpMap.Forms.MapBox (not served): a control that shows a Map, pans with the mouse
// (ActiveTool Pan), zooms with the wheel and redraws its variable layers when they are touched. See ../Map.cs.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SharpMap.Layers;

namespace SharpMap.Forms
{
    public delegate void MapZoomHandler(double zoom);

    public class MapBox : Control
    {
        public enum Tools
        {
            Pan,
            ZoomIn,
            ZoomOut,
            /// <summary>
            /// Choosing Query only sets a cross cursor in this stub: a click runs no query and
            /// raises no event, unlike SharpMap's MapBox, which queries the layers.
            /// </summary>
            Query,
            None
        }

        public enum MapQueryType
        {
            LayerByIndex,
            VisibleLayers,
            AllLayers,
            TopMostLayer
        }

        public enum PreviewModes
        {
            Best,
            Fast
        }

        private Map _map;
        private Image _image;
        private Point _dragStart;
        private bool _dragging;
        private Tools _activeTool = Tools.None;

        public MapBox()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            Map = new Map();
            WheelZoomMagnitude = 2;
            FineZoomFactor = 10;
            VariableLayerCollection.VariableLayerCollectionRequery += OnVariableLayersTouched;
        }

        public event EventHandler MapRefreshing;
        public event EventHandler MapRefreshed;
        public event MapZoomHandler MapZoomChanged;
        public event MapZoomHandler MapZooming;
        public event EventHandler ActiveToolChanged;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Map Map
        {
            get { return _map; }
            set
            {
                _map = value;
                if (_map != null) _map.Size = ClientSize;
                Refresh();
            }
        }

        public Tools ActiveTool
        {
            get { return _activeTool; }
            set
            {
                _activeTool = value;
                Cursor = value == Tools.Pan ? Cursors.Hand : value == Tools.None ? Cursors.Default : Cursors.Cross;
                ActiveToolChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public MapQueryType MapQueryMode { get; set; }
        /// <summary>
        /// These settings, like MapQueryMode, are stored but never read in this stub, whereas
        /// SharpMap's MapBox acts on them.
        /// </summary>
        public bool ShowProgressUpdate { get; set; }
        public double FineZoomFactor { get; set; }
        public double WheelZoomMagnitude { get; set; }
        public bool PanOnClick { get; set; }
        public PreviewModes PreviewMode { get; set; }
        public float QueryGrowFactor { get; set; }
        public int QueryLayerIndex { get; set; }
        public Color SelectionBackColor { get; set; }
        public Color SelectionForeColor { get; set; }

        /// <summary>Renders the map again and shows it.</summary>
        public override void Refresh()
        {
            if (_map != null && ClientSize.Width > 0 && ClientSize.Height > 0)
            {
                MapRefreshing?.Invoke(this, EventArgs.Empty);
                _map.Size = ClientSize;
                var old = _image;
                // Rendering runs synchronously on the calling thread here, whereas SharpMap's
                // MapBox renders the map in the background.
                _image = _map.GetMap();
                if (old != null) old.Dispose();
                MapRefreshed?.Invoke(this, EventArgs.Empty);
            }
            base.Refresh();
        }

        private void OnVariableLayersTouched(object sender, EventArgs e)
        {
            if (IsDisposed || !IsHandleCreated || _map == null || _map.VariableLayers.Count == 0) return;
            try
            {
                BeginInvoke(new MethodInvoker(Refresh));
            }
            catch (InvalidOperationException)
            {
                // the handle went away meanwhile
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_image != null && Enabled)
            {
                var offset = _dragging ? new Point(PointToClient(MousePosition).X - _dragStart.X, PointToClient(MousePosition).Y - _dragStart.Y) : Point.Empty;
                e.Graphics.DrawImageUnscaled(_image, offset);
            }
            else if (BackgroundImage != null)
            {
                e.Graphics.DrawImage(BackgroundImage, (Width - BackgroundImage.Width) / 2, (Height - BackgroundImage.Height) / 2);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (_map != null && ClientSize.Width > 0 && ClientSize.Height > 0) Refresh();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left && _activeTool == Tools.Pan)
            {
                _dragStart = e.Location;
                _dragging = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_dragging) Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (_map == null) return;
            if (_dragging)
            {
                _dragging = false;
                if (e.Location != _dragStart)
                {
                    var from = _map.ImageToWorld(_dragStart);
                    var to = _map.ImageToWorld(e.Location);
                    _map.Center = new NetTopologySuite.Geometries.Coordinate(_map.Center.X - (to.X - from.X), _map.Center.Y - (to.Y - from.Y));
                    Refresh();
                }
            }
            else if (e.Button == MouseButtons.Left && (_activeTool == Tools.ZoomIn || _activeTool == Tools.ZoomOut))
            {
                _map.Center = _map.ImageToWorld(e.Location);
                ZoomBy(_activeTool == Tools.ZoomIn ? 0.5 : 2.0);
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (_map == null || !Enabled) return;
            double factor = Math.Pow(1.0 + WheelZoomMagnitude / (ModifierKeys == Keys.Control ? FineZoomFactor : 4.0), -Math.Sign(e.Delta));
            ZoomBy(factor);
        }

        /// <summary>Multiplies the zoom (the view width) by the factor.</summary>
        public void ZoomBy(double factor)
        {
            MapZooming?.Invoke(_map.Zoom * factor);
            _map.Zoom *= factor;
            Refresh();
            MapZoomChanged?.Invoke(_map.Zoom);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                VariableLayerCollection.VariableLayerCollectionRequery -= OnVariableLayersTouched;
                if (_image != null) _image.Dispose();
                _image = null;
            }
            base.Dispose(disposing);
        }
    }
}
