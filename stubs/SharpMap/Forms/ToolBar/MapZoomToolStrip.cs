// Stand-in for SharpMap.Forms.ToolBar.MapZoomToolStrip (not served): zoom in, zoom out, pan and
// zoom-to-extents buttons for a MapBox. See ../../Map.cs.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using NetTopologySuite.Geometries;

namespace SharpMap.Forms.ToolBar
{
    public class MapZoomToolStrip : ToolStrip
    {
        private readonly ToolStripButton _zoomIn = new ToolStripButton("+") { ToolTipText = "Zoom in" };
        private readonly ToolStripButton _zoomOut = new ToolStripButton("−") { ToolTipText = "Zoom out" };
        private readonly ToolStripButton _pan = new ToolStripButton("Pan") { ToolTipText = "Pan", CheckOnClick = true };
        private readonly ToolStripButton _extents = new ToolStripButton("⤢") { ToolTipText = "Zoom to extents" };
        private MapBox _mapControl;

        public MapZoomToolStrip()
        {
            // This stub offers only these four buttons, while SharpMap's MapZoomToolStrip has
            // further ones, such as zooming to a drawn window.
            Items.AddRange(new ToolStripItem[] { _zoomIn, _zoomOut, _pan, _extents });
            _zoomIn.Click += (s, e) => { if (_mapControl != null) _mapControl.ZoomBy(0.5); };
            _zoomOut.Click += (s, e) => { if (_mapControl != null) _mapControl.ZoomBy(2.0); };
            _pan.Click += (s, e) => { if (_mapControl != null) _mapControl.ActiveTool = _pan.Checked ? MapBox.Tools.Pan : MapBox.Tools.None; };
            _extents.Click += OnExtentsClick;
            Enabled = false;
        }

        public MapZoomToolStrip(IContainer container) : this()
        {
            if (container != null) container.Add(this);
        }

        public MapBox MapControl
        {
            get { return _mapControl; }
            set
            {
                if (_mapControl != null) _mapControl.ActiveToolChanged -= OnActiveToolChanged;
                _mapControl = value;
                if (_mapControl != null) _mapControl.ActiveToolChanged += OnActiveToolChanged;
                Enabled = _mapControl != null;
            }
        }

        private void OnActiveToolChanged(object sender, EventArgs e)
        {
            _pan.Checked = _mapControl.ActiveTool == MapBox.Tools.Pan;
        }

        private void OnExtentsClick(object sender, EventArgs e)
        {
            if (_mapControl == null || _mapControl.Map == null) return;
            var env = new Envelope();
            foreach (var layer in _mapControl.Map.Layers.ToArray())
            {
                var vl = layer as SharpMap.Layers.VectorLayer;
                if (vl != null && vl.DataSource != null && vl.CoordinateTransformation == null) env.ExpandToInclude(vl.DataSource.GetExtents());
            }
            if (!env.IsNull)
            {
                _mapControl.Map.ZoomToBox(env);
                _mapControl.Refresh();
            }
        }
    }
}
