// Stand-in for WeifenLuo DockPanelSuite's DockPanel: a Panel with a document area (fill) and four side
// areas (left, right, top, bottom) with splitters. A side area shows its contents as tabs under a
// caption strip with a close button; floating contents are top-level tool windows. The layout is
// written and read as a small XML list of (persist string, state). See DockEnums.cs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace WeifenLuo.WinFormsUI.Docking
{
    public class DockPanel : Panel
    {
        private readonly List<DockContent> _contents = new List<DockContent>();
        private readonly Panel _documentArea;
        private readonly Dictionary<DockState, DockArea> _areas = new Dictionary<DockState, DockArea>();
        private DockContent _activeDocument;

        public DockPanel()
        {
            _documentArea = new Panel { Dock = DockStyle.Fill };
            Controls.Add(_documentArea);
            // Added after the document area so that they are laid out first (outermost).
            AddArea(DockState.DockBottom, DockStyle.Bottom);
            AddArea(DockState.DockTop, DockStyle.Top);
            AddArea(DockState.DockRight, DockStyle.Right);
            AddArea(DockState.DockLeft, DockStyle.Left);
        }

        public bool AllowEndUserNestedDocking { get; set; }

        public DocumentStyle DocumentStyle { get; set; }

        /// <summary>The content shown in the document area, if any.</summary>
        public IDockContent ActiveDocument
        {
            get { return _activeDocument != null && _activeDocument.DockState == DockState.Document ? _activeDocument : null; }
        }

        private void AddArea(DockState state, DockStyle dock)
        {
            var area = new DockArea(this, dock);
            var splitter = new Splitter { Dock = dock, Visible = false, Size = new Size(4, 4) };
            area.Splitter = splitter;
            Controls.Add(splitter);
            Controls.Add(area);
            _areas[state] = area;
        }

        private static DockState SideOf(DockState state)
        {
            switch (state)
            {
                case DockState.DockLeftAutoHide: return DockState.DockLeft;
                case DockState.DockRightAutoHide: return DockState.DockRight;
                case DockState.DockTopAutoHide: return DockState.DockTop;
                case DockState.DockBottomAutoHide: return DockState.DockBottom;
                default: return state;
            }
        }

        internal void Register(DockContent content)
        {
            if (!_contents.Contains(content)) _contents.Add(content);
        }

        /// <summary>Removes the content from wherever it is shown, keeping it registered.</summary>
        internal void Take(DockContent content)
        {
            foreach (var area in _areas.Values) area.Remove(content);
            if (content.Parent == _documentArea) _documentArea.Controls.Remove(content);
            if (content.TopLevel && content.DockState == DockState.Float) content.Visible = false;
            if (_activeDocument == content) _activeDocument = null;
        }

        /// <summary>Removes the content from the panel for good.</summary>
        internal void Detach(DockContent content)
        {
            Take(content);
            _contents.Remove(content);
        }

        /// <summary>Shows the content in the area of the given state.</summary>
        internal void Place(DockContent content, DockState state)
        {
            Register(content);
            Take(content);
            state = SideOf(state);
            if (state == DockState.Float)
            {
                if (!content.TopLevel)
                {
                    content.Dock = DockStyle.None;
                    content.TopLevel = true;
                }
                content.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                content.Owner = FindForm();
                return;
            }
            content.TopLevel = false;
            content.FormBorderStyle = FormBorderStyle.None;
            content.Dock = DockStyle.Fill;
            if (state == DockState.Document)
            {
                // One document is shown at a time (DockingSdi).
                foreach (Control c in _documentArea.Controls.Cast<Control>().ToList())
                {
                    _documentArea.Controls.Remove(c);
                    var other = c as DockContent;
                    if (other != null) other.SetState(DockState.Hidden);
                }
                _documentArea.Controls.Add(content);
                _activeDocument = content;
            }
            else
            {
                _areas[state].Add(content);
            }
            content.Visible = true;
        }

        internal void Activate(DockContent content)
        {
            foreach (var area in _areas.Values) area.Select(content);
            if (content.DockState == DockState.Document) _activeDocument = content;
        }

        /// <summary>Hides every content (all of them can be shown again).</summary>
        public void ResetContents()
        {
            foreach (var content in _contents.ToList())
            {
                if (content.DockState != DockState.Unknown && content.DockState != DockState.Hidden)
                {
                    content.Hide();
                }
            }
        }

        /// <summary>Writes the layout: one element per content with its persist string and state.</summary>
        public void SaveAsXml(Stream stream, Encoding encoding, bool upstream = false)
        {
            var settings = new XmlWriterSettings { Encoding = encoding, Indent = true, CloseOutput = !upstream };
            using (var writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartElement("DockPanel");
                foreach (var area in _areas)
                {
                    writer.WriteStartElement("Area");
                    writer.WriteAttributeString("State", area.Key.ToString());
                    writer.WriteAttributeString("Size", (area.Value.Dock == DockStyle.Left || area.Value.Dock == DockStyle.Right ? area.Value.Width : area.Value.Height).ToString());
                    writer.WriteEndElement();
                }
                foreach (var content in _contents)
                {
                    writer.WriteStartElement("Content");
                    writer.WriteAttributeString("PersistString", content.GetPersistString());
                    writer.WriteAttributeString("State", content.DockState.ToString());
                    writer.WriteAttributeString("LastState", content.LastShownState.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>Reads a layout written by SaveAsXml and shows each content that the callback returns.</summary>
        public void LoadFromXml(Stream stream, DeserializeDockContent deserializeContent, bool closeStream = false)
        {
            var doc = new XmlDocument();
            try
            {
                doc.Load(stream);
            }
            finally
            {
                if (closeStream) stream.Close();
            }
            if (doc.DocumentElement == null || doc.DocumentElement.Name != "DockPanel")
                throw new ArgumentException("Not a dock panel layout.");
            foreach (XmlElement el in doc.DocumentElement.SelectNodes("Area"))
            {
                DockState state;
                int size;
                if (Enum.TryParse(el.GetAttribute("State"), out state) && _areas.ContainsKey(state) && int.TryParse(el.GetAttribute("Size"), out size) && size > 0)
                    _areas[state].PreferredSize2 = size;
            }
            foreach (XmlElement el in doc.DocumentElement.SelectNodes("Content"))
            {
                var content = deserializeContent(el.GetAttribute("PersistString")) as DockContent;
                if (content == null) continue;
                DockState state, last;
                Enum.TryParse(el.GetAttribute("State"), out state);
                Enum.TryParse(el.GetAttribute("LastState"), out last);
                if (state == DockState.Unknown) continue;
                if (state == DockState.Hidden)
                {
                    content.DockPanel = this;
                    if (last != DockState.Unknown) content.ShowHint = last;
                    continue;
                }
                content.Show(this, state);
            }
        }

        /// <summary>A side area: a caption strip with the active content's title and a close button over tabs.</summary>
        private sealed class DockArea : Panel
        {
            private readonly DockPanel _owner;
            private readonly TabControl _tabs;
            private readonly ToolStripLabel _caption;
            private int _size = 250;

            internal Splitter Splitter;

            internal DockArea(DockPanel owner, DockStyle dock)
            {
                _owner = owner;
                Dock = dock;
                Visible = false;
                Width = Height = _size;
                _tabs = new TabControl { Dock = DockStyle.Fill, Alignment = TabAlignment.Bottom };
                _tabs.SelectedIndexChanged += (s, e) => UpdateCaption();
                var strip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
                _caption = new ToolStripLabel();
                var close = new ToolStripButton("×") { Alignment = ToolStripItemAlignment.Right, ToolTipText = "Close" };
                close.Click += (s, e) =>
                {
                    var content = Selected;
                    if (content != null) content.CloseFromPanel();
                };
                strip.Items.Add(_caption);
                strip.Items.Add(close);
                Controls.Add(_tabs);
                Controls.Add(strip);
            }

            internal int PreferredSize2
            {
                set
                {
                    _size = value;
                    if (Dock == DockStyle.Left || Dock == DockStyle.Right) Width = value; else Height = value;
                }
            }

            private DockContent Selected
            {
                get { return _tabs.SelectedTab != null && _tabs.SelectedTab.Controls.Count > 0 ? _tabs.SelectedTab.Controls[0] as DockContent : null; }
            }

            internal void Add(DockContent content)
            {
                var page = new TabPage(content.TabText);
                page.Controls.Add(content);
                content.TextChanged += OnContentTextChanged;
                _tabs.TabPages.Add(page);
                _tabs.SelectedTab = page;
                Visible = Splitter.Visible = true;
                UpdateCaption();
            }

            internal void Remove(DockContent content)
            {
                foreach (TabPage page in _tabs.TabPages)
                {
                    if (page.Controls.Contains(content))
                    {
                        content.TextChanged -= OnContentTextChanged;
                        page.Controls.Remove(content);
                        _tabs.TabPages.Remove(page);
                        page.Dispose();
                        break;
                    }
                }
                Visible = Splitter.Visible = _tabs.TabPages.Count > 0;
                UpdateCaption();
            }

            internal void Select(DockContent content)
            {
                foreach (TabPage page in _tabs.TabPages)
                {
                    if (page.Controls.Contains(content)) _tabs.SelectedTab = page;
                }
            }

            private void OnContentTextChanged(object sender, EventArgs e)
            {
                var content = (DockContent)sender;
                if (content.Parent is TabPage) content.Parent.Text = content.TabText;
                UpdateCaption();
            }

            private void UpdateCaption()
            {
                var content = Selected;
                _caption.Text = content != null ? content.Text : string.Empty;
            }
        }
    }
}
