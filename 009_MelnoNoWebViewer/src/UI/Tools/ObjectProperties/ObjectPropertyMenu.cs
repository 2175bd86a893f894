/*
 * Builds a right-click menu for a map object whose details arrive in the menu's Tag as a triple of
 * object id, attribute list and highlight. On opening, it rebuilds a links submenu from string and
 * named-link-list attributes, or asks an overridable hook when there is no attribute list.
 * Choosing the properties item raises an event with the attributes as text and can hand the
 * selection to a properties tool. Choosing a link opens it against the viewer's model URL. Any
 * other close disposes an untagged highlight and clears the Tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Semantic;
using static MelnoNo.BasicRuntime.Services.HighlightingService;
using MelnoNo.WebViewer.Utils;
using Shared.Classes;
using Shared.Semantic;
using Converter = Shared.Classes.Converter;


namespace MelnoNo.WebViewer.UI.Tools.ObjectProperties
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ObjectPropertyMenu : ContextMenuStrip
    {
        private readonly ICityViewerControl _ctrlViewer;
        private readonly ObjectPropertyTool _formProperties;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Submenu of link items; the opening handler keeps the placeholder _tsiNoLink in it and
        /// removes every other item before adding new ones.
        /// </summary>
        protected ToolStripMenuItem _tsiLinks;
        private ToolStripMenuItem _tsiNoLink;
        private ToolStripSeparator _tsiSeparator;
        private ToolStripMenuItem _tsiProperties;
        /// <summary>
        /// Raised with the object's attributes as "Column: value" lines, or with "ID: ..." when the
        /// object has no attributes.
        /// </summary>
        public event EventHandler<EventArgs<string>> ObjectProperties;

        protected internal ObjectPropertyMenu(ICityViewerControl ctrlViewer, ObjectPropertyTool formProperties)
        {
            InitializeComponent();
            _formProperties = formProperties;
            _ctrlViewer = ctrlViewer;
            _tsiProperties.Click += OnPropertyItemClick;
        }

        /// <summary>
        /// Decides whether the properties item and its separator are visible when the menu opens.
        /// </summary>
        public bool PropertysEntry { get; set; }

        /// <summary>
        /// When set, choosing the properties item also opens the viewer's properties tool with this
        /// selection.
        /// </summary>
        public bool ShowPropertyForm { get; set; }

        protected virtual void OnPropertyItemClick(object sender, System.EventArgs e)
        {
            Triple<IObjectId, IList<Pair<SemanticMetadata, object>>, Highlight> objectDetails =
                (Triple<IObjectId, IList<Pair<SemanticMetadata, object>>, Highlight>)Tag;
            // Tag is cleared without CleanUp, so the highlight is kept while the selection is
            // passed on, unlike a link click.
            Tag = null;
            FireOpenPropertiesEvent(objectDetails);
            if (ShowPropertyForm)
            {
                ISetSelectionForm gmlObjectAttributesForm = _ctrlViewer.ShowPropertiesTool();
                if (gmlObjectAttributesForm != null)
                    gmlObjectAttributesForm.SetSelection(objectDetails, true);
            }
        }

        protected void FireOpenPropertiesEvent(Triple<IObjectId, IList<Pair<SemanticMetadata, object>>, Highlight> triple)
        {
            // The triple is read through its pair view: value1 is the object id and value2 the
            // attribute list.
            IList<Pair<SemanticMetadata, object>> attributes = ((Pair<IObjectId, IList<Pair<SemanticMetadata, object>>>)triple).value2;
            StringBuilder sb = new StringBuilder();
            int num = 0;
            if (attributes == null || attributes.Count == 0)
            {
                if (((Pair<IObjectId, IList<Pair<SemanticMetadata, object>>>)triple).value1 != null)
                {
                    sb.Append("ID: ").Append(((Pair<IObjectId, IList<Pair<SemanticMetadata, object>>>)triple).value1);
                    ++num;
                }
            }
            if (ObjectProperties != null)
            {
                if (attributes != null && attributes.Count > 0)
                {
                    foreach (Pair<SemanticMetadata, object> attribute in attributes)
                    {
                        if (attribute.value2 != null &&
                            !string.IsNullOrEmpty(attribute.value2.ToString()))
                        {
                            // num counts lines already written, so a line break goes only between
                            // entries; Name="A", Height=null, Street="B" gives "Name: A", a
                            // newline, then "Street: B".
                            if (num++ > 0)
                                sb.AppendLine();
                            string value = attribute.value2.ToString();
                            sb.Append(attribute.value1.ColumnName).Append(": ").Append(value);
                        }
                    }
                }
                // Raised even when the text is empty, for example with no attributes and a null
                // id.
                ObjectProperties(this, new EventArgs<string>(sb.ToString()));
            }
        }

        protected virtual void OnContextMenuOpening(object sender, CancelEventArgs e)
        {
            _tsiProperties.Visible = PropertysEntry;
            _tsiSeparator.Visible = PropertysEntry;

            // Items to drop are collected first because DropDownItems cannot change while it is
            // being enumerated.
            IList<ToolStripDropDownItem> delete = new List<ToolStripDropDownItem>();
            foreach (ToolStripDropDownItem tsiItem in _tsiLinks.DropDownItems)
            {
                if (tsiItem != _tsiNoLink)
                    delete.Add(tsiItem);
            }
            foreach (ToolStripDropDownItem tsiItem in delete)
            {
                _tsiLinks.DropDownItems.Remove(tsiItem);
            }

            bool enabled = false;
            Triple<IObjectId, IList<Pair<SemanticMetadata, object>>, Highlight> tag = (Triple<IObjectId, IList<Pair<SemanticMetadata, object>>, Highlight>) Tag;
            if (tag.value2 != null)
            {
                foreach (Pair<SemanticMetadata, object> pair in tag.value2)
                {
                    // Values that are not strings or are empty add no link.
                    if (string.IsNullOrEmpty(pair.value2 as string))
                        continue;
                    IList<Pair<string>> list = null;
                    // A plain string attribute becomes one link whose text is the column name and
                    // whose target is the value.
                    if (pair.value1.ValueType == SemanticValueType.String)
                        list = new Pair<string>[] { new Pair<string>(pair.value1.ColumnName, Convert.ToString(pair.value2)) };
                    else if (pair.value1.ValueType == SemanticValueType.NamedLinkList)
                        list = Converter.NamedLinksToList(Convert.ToString(pair.value2));
                    if (list == null) 
                        continue;
                    foreach (Pair<string> url in list)
                    {
                        bool insert = true;
                        // An item with the same text and the same string target is not added
                        // twice.
                        foreach (ToolStripItem item in _tsiLinks.DropDownItems)
                        {
                            if (item.Text == url.value1 && item.Tag is string && item.Tag.Equals(url.value2))
                                insert = false;
                        }
                        if (insert)
                        {
                            _tsiLinks.DropDownItems.Add(url.value1, null, OnLinkClicked).Tag = url.value2;
                            enabled = true;
                        }
                    }
                }
            }
            else 
                enabled |= FillLinkList(tag);

            // Count of one or less means only the placeholder remains, so it is shown.
            _tsiNoLink.Visible = _tsiLinks.DropDownItems.Count <= 1;
            _tsiLinks.Enabled = enabled;
        }

        /// <summary>
        /// Derived menus override this to add link items and return true when any were added.
        /// </summary>
        protected virtual bool FillLinkList(Triple<IObjectId, IList<Pair<SemanticMetadata, object>>, Highlight> triple)
        {
            return false;
        }

        protected virtual void OnLinkClicked(object sender, System.EventArgs e)
        {
            // The link target comes from the clicked item's Tag and is opened relative to the
            // viewer's model URL.
            Utils.Tools.OpenLink((sender as ToolStripMenuItem).Tag as string, this._ctrlViewer.Runtime.Model.Url);
            CleanUp();
        }

        protected virtual void CleanUp()
        {
            try
            {
                Triple<IObjectId, IList<Pair<SemanticMetadata, object>>, Highlight> objectDetails =
                    (Triple<IObjectId, IList<Pair<SemanticMetadata, object>>, Highlight>)Tag;
                if (objectDetails != null)
                {
                    Highlight highlight = objectDetails.value3;
                    // Only a highlight whose own Tag is null is disposed here, and the viewer
                    // re-renders so it disappears.
                    if (highlight != null && highlight.Tag == null)
                    {
                        highlight.Dispose();
                        if (_ctrlViewer != null)
                            _ctrlViewer.Runtime.Render();
                    }
                }
                Tag = null;
            }
            catch (Exception error)
            {
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
                // Failures during cleanup are logged and not rethrown, so closing the menu still
                // finishes.
                log4net.LogManager.GetLogger(GetType()).Error(error.Message, error);
            }
        }

        protected virtual void OnContextMenuClosed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            if (Tag != null)
            {
                // Item clicks are left to their handlers, which either call CleanUp or clear the
                // Tag themselves.
                if (e.CloseReason != ToolStripDropDownCloseReason.ItemClicked)
                {
                    CleanUp();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
 
        /// <summary>
        /// Builds the three entries from resources and hooks the Opening and Closed handlers that
        /// drive the menu.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ObjectPropertyMenu));
            this._tsiLinks = new ToolStripMenuItem();
            this._tsiNoLink = new ToolStripMenuItem();
            this._tsiSeparator = new ToolStripSeparator();
            this._tsiProperties = new ToolStripMenuItem();
            this.SuspendLayout();
            // 
            // _tsiLinks
            // 
            this._tsiLinks.DropDownItems.AddRange(new ToolStripItem[] { this._tsiNoLink});
            this._tsiLinks.Name = "_tsiLinks";
            resources.ApplyResources(this._tsiLinks, "_tsiLinks");
            // 
            // _tsiNoLink
            // 
            resources.ApplyResources(this._tsiNoLink, "_tsiNoLink");
            this._tsiNoLink.Name = "_tsiNoLink";
            // 
            // _tsiSeparator
            // 
            this._tsiSeparator.Name = "_tsiSeparator";
            resources.ApplyResources(this._tsiSeparator, "_tsiSeparator");
            // 
            // _tsiProperties
            // 
            this._tsiProperties.Name = "_tsiProperties";
            resources.ApplyResources(this._tsiProperties, "_tsiProperties");
            // 
            // this
            // 
            this.Items.AddRange(new ToolStripItem[] {
            this._tsiLinks,
            this._tsiSeparator,
            this._tsiProperties});
            resources.ApplyResources(this, "$this");
            this.Closed += OnContextMenuClosed;
            this.Opening += OnContextMenuOpening;
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Abstract form base whose type argument must itself be a Form; it adds no members and can
    /// only be created through a subclass.
    /// </summary>
    public abstract class MyClass<T> : Form where T : Form
    {
        protected MyClass()
        {
        }
    }
}
