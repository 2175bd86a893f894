// Stand-in for VIBlend WinForms Controls' vNavPaneItem (not served): a header button over an ItemPanel
// that holds the item's controls; see vNavPane.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VIBlend.WinForms.Controls
{
    public class vNavPaneItem : Control
    {
        private readonly Button _header;
        private readonly ToolTip _toolTip = new ToolTip();
        private string _tooltipText;

        public vNavPaneItem()
        {
            ItemPanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            _header = new Button { Dock = DockStyle.Top, Height = HeaderHeight, TextAlign = ContentAlignment.MiddleLeft, ImageAlign = ContentAlignment.MiddleLeft, TextImageRelation = TextImageRelation.ImageBeforeText, FlatStyle = FlatStyle.Flat };
            _header.Click += (s, e) => { if (Owner != null) Owner.Expand(this); };
            Controls.Add(ItemPanel);
            Controls.Add(_header);
        }

        internal vNavPane Owner { get; set; }

        internal int HeaderHeight { get { return 28; } }

        /// <summary>The panel that holds this item's controls.</summary>
        public Panel ItemPanel { get; private set; }

        public string HeaderText
        {
            get { return _header.Text; }
            set { _header.Text = value; }
        }

        public Image Image
        {
            get { return _header.Image; }
            set { _header.Image = value; }
        }

        public string TooltipText
        {
            get { return _tooltipText; }
            set
            {
                _tooltipText = value;
                _toolTip.SetToolTip(_header, value);
            }
        }

        public bool IsExpanded
        {
            get { return ItemPanel.Visible; }
            internal set { ItemPanel.Visible = value; }
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            var pane = Parent as vNavPane;
            if (pane != null && !pane.Items.Contains(this)) pane.Items.Add(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
