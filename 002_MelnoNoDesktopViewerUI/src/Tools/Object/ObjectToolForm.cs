/*
 * Lets the user pick objects in the 3D view, list them in a two-level tree, group them, hide or
 * show them, highlight them and fly the camera to them. While the selection box is checked the
 * form is registered as a mouse listener: a plain left click asks the object-id service for the
 * object under the cursor and adds a tree node whose NodeTag holds the object id, its bounding box
 * and an optional highlight. Check boxes on the nodes drive the concealment service, and selection
 * in the tree recolours highlights. The tree is flattened into semicolon-separated strings in the
 * settings and rebuilt by LoadObjects, which runs once with the model to re-hide objects and again
 * when the UI is built to refill the tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using WeifenLuo.WinFormsUI.Docking;

using SlimMath;

using log4net;

using CityViewer.XML.Constants;
using CityViewer.XML.Tools;

using Shared.CCF3;
using Shared.Classes;
using Shared.Interfaces;
using Shared.UI.Forms;

using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.DesktopViewer.Properties;
using MelnoNo.DesktopViewer.UI.General;
using MelnoNo.WebViewer.UI.Tools;

using Debugger = System.Diagnostics.Debugger;
using EventArgs = System.EventArgs;
using Highlight = MelnoNo.BasicRuntime.Services.HighlightingService.Highlight;

namespace MelnoNo.DesktopViewer.UI.Tools.Object
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal partial class ObjectToolForm : TemplateToolWindow, IToolMouseListener
    {
        #region Constants

        /// <summary>
        /// Key under which this tool gets its own highlighting context, so its highlights are kept
        /// apart from those of other tools using the same service.
        /// </summary>
        private const string HighlightingContextKey = "ObjectToolHighlightingContext";

        #endregion Constants

        #region Variables

        /// <summary>
        /// Status-bar label showing whether object concealment is available; it starts with the
        /// lock icon and is switched to the open lock in InitializeUi when the concealment service
        /// exists.
        /// </summary>
        private readonly ToolStripLabel _tslObjectConcealment;

        /// <summary>
        /// Status-bar label showing whether object selection is available, driven by the presence
        /// of the object-id service.
        /// </summary>
        private readonly ToolStripLabel _tslObjectSelection;
        /// <summary>
        /// Bar handed to the viewer while selection mode is on and taken back (set to null) when it
        /// is switched off.
        /// </summary>
        private readonly ObjectNotificationBar _notificationBar;

        /// <summary>
        /// Owned highlighting context; created in OnModelLoaded and disposed in OnModelClosed.
        /// Every highlight-creating path checks it or runs after checks that need it.
        /// </summary>
        private HighlightingService.HighlightingContext _ctxHighlighting;
        /// <summary>
        /// Numbers new groups; reset to 1 on each model load, so names restart at the first number
        /// for every model.
        /// </summary>
        private int _iGroupCounter;

        /// <summary>
        /// Hides the base class settings field with the tool-specific type; the Settings property
        /// reads and writes this field.
        /// </summary>
        private new ObjectToolSettings _settings;

        // Additional services
        private FlightService _svcFlight;
        private HighlightingService _svcHighlighting;
        private ObjectConcealmentService _svcObjectConcealment;
        private ObjectIdService _svcObjectId;
        private ObjectPropertyService _svcObjectProperties;

        #endregion Variables

        #region Constructors

        /// <summary>
        /// Builds the designer controls first because everything below assigns to controls
        /// InitializeComponent creates.
        /// </summary>
        internal ObjectToolForm(CityViewerControl ctrlViewer)
            : base(ctrlViewer, ToolCategory.Visualization, null, null)
        {
            InitializeComponent();

            // Settings are keyed by the full type name, so all instances of this form share one
            // settings section.
            _settings = new ObjectToolSettings(GetType().FullName);
            _notificationBar = new ObjectNotificationBar(this, Icon.ToBitmap());

            // Image order matters: index 0 is used for single object nodes and index 2 for group
            // nodes throughout this class.
            ImageList ilAddObject = new ImageList();
            ilAddObject.Images.Add(Resources.imgHouse16);
            ilAddObject.Images.Add(Resources.imgHouseGray16);
            ilAddObject.Images.Add(Resources.imgHouses16);
            ilAddObject.Images.Add(Resources.imgHousesGray16);

            _tvSelectedObjects.ImageList = ilAddObject;

            // Both labels start locked; InitializeUi and ResetUi switch the images and tooltips
            // later.
            _tslObjectSelection =
                new ToolStripLabel(Resources.strLabelObjectSelection, Resources.imgLock16);
            _tslObjectConcealment =
                new ToolStripLabel(Resources.strLabelObjectConcealment, Resources.imgLock16);

            // Inserted at positions 0 and 1 so they appear ahead of any items the base template
            // already put in the status strip.
            _stripStatus.Items.Insert(0, _tslObjectSelection);
            _stripStatus.Items.Insert(1, _tslObjectConcealment);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Settings are pulled from the live controls only after the window handle exists; before
        /// that the last loaded or assigned values are returned unchanged.
        /// </summary>
        protected internal override ToolSettings Settings
        {
            get
            {
                if (IsHandleCreated)
                {
                    // The property name is spelled this way in the settings class and must stay as
                    // is for persisted values to match.
                    _settings.HightlightObjects = _cbHighlightObjects.Checked;

                    // Serializes the whole tree into _settings.SelectedObjects each time the
                    // getter runs, replacing the previous list.
                    SaveObjects();
                }

                return _settings;
            }

            set
            {
                // An 'as' cast, so a settings object of another type leaves _settings null.
                _settings = value as ObjectToolSettings;

                SetCheckDirtyingSettings(_settings);
            }
        }

        #endregion Properties

        #region Event Handling (private)

        #region TemplateToolWindow

        /// <summary>
        /// Refreshes controls for the current model using the services that OnModelLoaded stored;
        /// when no model is loaded only the base initialisation and the highlight check box are
        /// applied.
        /// </summary>
        protected override void InitializeUi()
        {
            base.InitializeUi();

            try
            {
                _cbHighlightObjects.Checked = _settings.HightlightObjects;

                if (_ctrlViewer.Runtime.IsModelLoaded)
                {
                    Enabled = true;

                    // The content panel is usable only when picking is possible, i.e. when the
                    // object-id service was activated.
                    _pnlContent.Enabled = _svcObjectId != null;

                    _tslObjectSelection.Image = _svcObjectId != null
                        ? Resources.imgLockOpen16
                        : Resources.imgLock16;
                    _tslObjectSelection.ToolTipText = _svcObjectId != null
                        ? Resources.strFeatureUnlocked
                        : Resources.strFeatureLocked;
                    _tslObjectConcealment.Image = _svcObjectConcealment != null
                        ? Resources.imgLockOpen16
                        : Resources.imgLock16;
                    _tslObjectConcealment.ToolTipText = _svcObjectConcealment != null
                        ? Resources.strFeatureUnlocked
                        : Resources.strFeatureLocked;

                    // Chained assignment enables both labels in one statement.
                    _tslObjectSelection.Enabled = 
                        _tslObjectConcealment.Enabled = true;

                    // Loads the saved list only into the tree (bUI true, bService false); hiding
                    // concealed objects already happened in OnModelLoaded. Default projects have
                    // no stored selection.
                    if (!Project.IsDefault)
                        LoadObjects(true, false);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown to the user but not rethrown, so a broken setting
                // does not stop the tool window from opening.
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this,
                    Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Returns the form to its no-model state: selection mode off, id box empty, tree and its
        /// highlights cleared, labels locked and content disabled.
        /// </summary>
        protected override void ResetUi()
        {
            try
            {
                // Unchecking raises CheckedChanged, which unregisters the mouse listener and
                // removes the notification bar.
                _cbActivateSelection.Checked = false;
                _textSelectedObjectId.Text = "";

                // Disposes highlights before emptying the tree so the highlighting context keeps
                // no stray boxes.
                ClearSelectedItems();

                _tslObjectSelection.Image = _tslObjectConcealment.Image = Resources.imgLock16;
                _tslObjectSelection.ToolTipText = _tslObjectConcealment.ToolTipText = null;

                _pnlContent.Enabled = false;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this,
                    Resources.strError, ex, true);
            }
            finally
            {
                // Runs in finally so the base reset happens even when clearing this tool's state
                // failed.
                base.ResetUi();
            }
        }

        /// <summary>
        /// Activates the services this tool needs from the newly loaded model; any of them may come
        /// back null, and the rest of the class checks for null before relying on most of them.
        /// </summary>
        protected override void OnModelLoaded(object sender, Shared.Classes.EventArgs<MelnoNo.BasicRuntime.CCF.CityModel> e)
        {
            try
            {
                // Group names start again at the first number for each loaded model.
                _iGroupCounter = 1;

                _svcObjectId = e.Value.ServiceManager.TryActivateService<ObjectIdService>();
                _svcObjectConcealment = e.Value.ServiceManager.TryActivateService<ObjectConcealmentService>();
                _svcObjectProperties = e.Value.ServiceManager.TryActivateService<ObjectPropertyService>();

                _svcHighlighting = e.Value.ServiceManager.TryActivateService<HighlightingService>();
                if (_svcHighlighting != null)
                    _ctxHighlighting = _svcHighlighting.GetContext(HighlightingContextKey);

                _svcFlight = e.Value.ServiceManager.TryActivateService<FlightService>();

                // Applies stored concealment to the model (bService true) without touching the
                // tree, so objects the user hid stay hidden after reload.
                if (_svcObjectConcealment != null && !Project.IsDefault)
                    LoadObjects(false, true);
            }
            catch (Exception ex)
            {
                // Breaks into an attached debugger before logging, to stop at the failing
                // activation during development.
                if (Debugger.IsAttached)
                    Debugger.Break();

                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
            finally
            {
                // The base handler runs in finally, so the base class sees the model even if
                // service activation threw.
                base.OnModelLoaded(sender, e);
            }
        }

        /// <summary>
        /// Calls the base first, then releases the highlight context and drops every service
        /// reference; the tree itself is cleared separately by ResetUi.
        /// </summary>
        protected override void OnModelClosed(object sender, EventArgs e)
        {
            base.OnModelClosed(sender, e);

            try
            {
                if (_svcHighlighting != null)
                {
                    if (_ctxHighlighting != null)
                    {
                        // Disposing the context removes its highlights from the renderer; the
                        // field is nulled so later code paths see no context.
                        _ctxHighlighting.Dispose();
                        _ctxHighlighting = null;
                    }

                    _svcHighlighting = null;
                }

                _svcFlight = null;
                _svcObjectId = null;
                _svcObjectConcealment = null;
                _svcObjectProperties = null;
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();

                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
        }

        #endregion TemplateToolWindow

        #region IToolMouseListener

        /// <summary>
        /// Mouse down is not used; returning false lets other listeners and the camera handle it.
        /// </summary>
        public void OnRenderControlMouseDown(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        public void OnRenderControlMouseMove(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        /// <summary>
        /// Picks an object on a plain left click: it resolves the id at the cursor, builds a unique
        /// node name, optionally creates a highlight and appends a new root node to the tree.
        /// </summary>
        public void OnRenderControlMouseUp(MouseEventArgs args, bool bMouseMovedAfterDown, out bool bCancelEvent)
        {
            bCancelEvent = false;

            // A mouse up after dragging is a camera move, not a click, so nothing is picked.
            if (bMouseMovedAfterDown)
                return;

            try
            {
                if (_cbActivateSelection.Checked && args.Button == MouseButtons.Left)
                {
                    float fDistance;
                    BoundingBox3D boundingbox;
                    string strId;

                    // Returns the picked object together with its display id, distance and
                    // bounding box; the distance is not used here.
                    IObjectId objectId = _svcObjectId.GetObjectId(args.X, args.Y, out strId,
                                                                  out fDistance, out boundingbox);

                    Overlay ovlSelection = objectId as Overlay;

                    // Overlays are selectable only when they are footprints; any other overlay
                    // kind ends the click without adding a node.
                    if (ovlSelection != null && ovlSelection.Kind != Overlay.OverlayKind.FOOTPRINT)
                        return;

                    if (!String.IsNullOrEmpty(strId))
                    {
                        // The variant name is appended to the id so the same id from different
                        // variants gets separate nodes; names COMMON and CCF2 are left off.
                        // Example: id B42 in variant V1 becomes "B42 (V1)".
                        string strModelId = _ctrlViewer.Runtime.Model.GetVariantNameFromObjectId(objectId);

                        if (!String.IsNullOrEmpty(strModelId)
                            && strModelId != "COMMON"
                            && strModelId != "CCF2")
                        {
                            strId += " (" + strModelId + ")";
                        }

                        // Unique server versions

                        if (_tvSelectedObjects.Nodes.Count > 0)
                        {
                            // Makes the name unique across servers: if a node with the name exists
                            // and has the same URL (or the picked id is null) the click is ignored
                            // as a duplicate; otherwise " (Server n)" is appended and the search
                            // repeats. Example: "B42" taken by another URL gives "B42 (Server 1)",
                            // and if that is taken too, "B42 (Server 2)".
                            TreeNode tn;
                            int iCounter = 1;
                            string strUnique = strId;

                            // FindNodeWithId walks from the first root node through all siblings
                            // and children, so group members are checked too.
                            while ((tn = FindNodeWithId(_tvSelectedObjects.Nodes[0], strId)) != null)
                            {
                                NodeTag ntComp = (NodeTag) tn.Tag;

                                if (objectId == null || ntComp.value1.value1.Url == objectId.Url)
                                    return;

                                strId = strUnique + " (Server " + (iCounter++) + ")";
                            }
                        }

                        // If an object is validated the user decides to select them or not to select them.
                        // If they are selected they can not be selected a second time.

                        Pair<IObjectId, BoundingBox3D> objInfo = new Pair<IObjectId, BoundingBox3D>(objectId, boundingbox);
                        // Stays null when highlighting is off, no bounding box was returned or no
                        // context exists; UpdateHighlightedObjects can create it later on demand.
                        Highlight hl = null;

                        // Activate highlighting

                        if (_cbHighlightObjects.Checked && boundingbox != null && _ctxHighlighting != null)
                        {
                            // Buildings get the inactive colour because a new node is not
                            // selected; overlays are drawn in the active colour. A stub without a
                            // loaded overlay falls back to a bordered box around its bounding box.
                            switch (objectId.Type)
                            {
                                case ObjectIdType.BUILDING_ID:
                                    hl = _ctxHighlighting.AddBuilding(boundingbox, objectId,
                                                                      ViewerConstants.BoundingBoxInactiveColor);
                                    break;

                                case ObjectIdType.OVERLAY_ID:
                                    if (objectId is Overlay)
                                        hl = _ctxHighlighting.AddOverlay((Overlay) objectId,
                                                                         ViewerConstants.BoundingBoxActiveColor);
                                    else if (objectId is OverlayStub)
                                    {
                                        OverlayStub ols = (OverlayStub) objectId;

                                        if (ols.Overlay != null)
                                            hl = _ctxHighlighting.AddOverlay(ols.Overlay,
                                                                             ViewerConstants.BoundingBoxActiveColor);
                                        else if (boundingbox != null)
                                            hl = _ctxHighlighting.AddBorderedBox(boundingbox,
                                                                                 ViewerConstants.BoundingBoxActiveColor);
                                    }
                                    break;
                            }

                            // Renders at once so the new highlight shows without waiting for the
                            // next frame request.
                            _ctrlViewer.Runtime.Render();
                        }

                        NodeTag nt = new NodeTag(objInfo, hl);

                        _textSelectedObjectId.Text = strId;

                        // Check boxes are shown only when the concealment service exists, because
                        // checking a node is what hides or shows the object.
                        TreeNode tnSel = new IntelligentTreeNode(strId, 0, 0, _svcObjectConcealment != null
                                ? IntelligentTreeNode.NodeType.CheckBoxOnLeft
                                : IntelligentTreeNode.NodeType.None);

                        // Name holds the unique id string used by FindNodeWithId and GetObjectIds;
                        // Text can later differ for renamed groups.
                        tnSel.Name = strId;

                        _tvSelectedObjects.Nodes.Add(tnSel);

                        // The tag is set after adding the node; it holds the object, its box and
                        // the highlight for all later operations.
                        tnSel.Tag = nt;

                        // Back reference from the highlight to its tree node.
                        if (hl != null)
                            hl.Tag = tnSel;

                        // Marks unsaved changes only for real projects; the default project keeps
                        // no selection.
                        Dirty = !Project.IsDefault;

                        // Consumes the click so the viewer does not also treat it as a camera or
                        // other tool action.
                        bCancelEvent = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Hover feedback: while selection is on and no button is pressed, the id under the cursor
        /// is shown in the read-only text box and the cursor becomes a hand over pickable objects.
        /// </summary>
        public void OnRenderControlMouseMoveIntermittent(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;

            try
            {
                string strId = null;
                
                if (_cbActivateSelection.Checked && args.Button == MouseButtons.None)
                {
                    float f;
                    BoundingBox3D boundingbox;

                    // Holt die ID an der Mausposition falls es eine gibt
                    Overlay ovlSelection = _svcObjectId.GetObjectId(args.X, args.Y, out strId,
                                                                    out f, out boundingbox) as Overlay;

                    // Mirrors the click filter: only non-overlays and footprint overlays are
                    // reported; for other overlays the text box keeps its previous value.
                    if (ovlSelection == null || ovlSelection.Kind == Overlay.OverlayKind.FOOTPRINT)
                    {
                        // An empty or null id clears the text box, which is how leaving an object
                        // is shown.
                        _textSelectedObjectId.Text = strId;

                        // Cancelling here signals that an object is under the cursor; it is false
                        // when strId is empty.
                        bCancelEvent = !String.IsNullOrEmpty(strId);
                    }
                }

                if (bCancelEvent)
                    _ctrlViewer.RenderControl.Cursor = Cursors.Hand;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Wheel and double click are left to the viewer.
        /// </summary>
        public void OnRenderControlMouseWheel(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        public void OnRenderControlMouseDoubleClick(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        /// <summary>
        /// Unchecking the box fires OnActivateSelectionBtnCheckedChanged, which clears the
        /// notification bar and calls UnregisterToolListener again.
        /// </summary>
        public void OnMouseListenerUnregistered()
        {
            _cbActivateSelection.Checked = false;
        }

        #endregion IToolMouseListener

        #region Context Menu

        /// <summary>
        /// Dissolves the single selected group: its item nodes move to the root level in their
        /// current order and the empty group node is removed. The context menu enables this only
        /// for exactly one selected group.
        /// </summary>
        private void OnUngroupItemClick(object sender, EventArgs e)
        {
            try
            {
                TreeNode tnOld = _tvSelectedObjects.SelectedNodes[0];

                // The children are copied to an array first because removing a node while
                // enumerating its Nodes collection would change the collection being walked.
                TreeNode[] aChildren = new TreeNode[tnOld.Nodes.Count];
                tnOld.Nodes.CopyTo(aChildren, 0);

                foreach (TreeNode tn in aChildren)
                {
                    tn.Remove();

                    _tvSelectedObjects.Nodes.Add(tn);
                }

                tnOld.Remove();

                // Recolours highlights for the new tree layout; the moved items keep their tags
                // and highlights.
                UpdateHighlightedObjects();

                _ctrlViewer.Runtime.Render();

                Dirty = !Project.IsDefault;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Moves every selected node under a new group node named from the group resource text plus
        /// the running counter, e.g. counter 3 gives the resource text followed by 3; the counter
        /// then becomes 4.
        /// </summary>
        private void OnGroupItemClick(object sender, EventArgs e)
        {
            try
            {
                // A snapshot of the selection is taken because removing nodes changes
                // SelectedNodes.
                List<TreeNode> lNodes = new List<TreeNode>(_tvSelectedObjects.SelectedNodes);

                foreach (TreeNode tn in lNodes)
                    tn.Remove();

                // Image index 2 is the multi-house icon; group nodes carry no tag, which is how
                // other methods recognise them.
                TreeNode tnGroup = new IntelligentTreeNode(Resources.strGroup + _iGroupCounter++, 2, 2,
                                                           _svcObjectConcealment != null
                                                               ? IntelligentTreeNode.NodeType.CheckBoxOnLeft
                                                               : IntelligentTreeNode.NodeType.None);

                tnGroup.Nodes.AddRange(lNodes.ToArray());
                _tvSelectedObjects.Nodes.Add(tnGroup);

                // Highlights are updated before node colours so both reflect the same selection.
                UpdateHighlightedObjects();
                UpdateSelectedTreeNodes();

                _ctrlViewer.Runtime.Render();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Enables menu items from the current selection: Jump needs exactly one node; Rename and
        /// Ungroup need exactly one node that is a group; Group needs two or more nodes of which
        /// none is a group.
        /// </summary>
        private void OnContextMenuOpening(object sender, CancelEventArgs e)
        {
            _miJumpTo.Enabled = _tvSelectedObjects.SelectedNodes.Count == 1;

            bool bGroup = false;

            // A node with children counts as a group; one such node among the selection is enough
            // to set the flag.
            foreach (TreeNode tn in _tvSelectedObjects.SelectedNodes)
            {
                if (tn.Nodes.Count > 0)
                {
                    bGroup = true;
                    break;
                }
            }

            _miRename.Enabled = bGroup && _tvSelectedObjects.SelectedNodes.Count == 1;
            _miGroup.Enabled = !bGroup && _tvSelectedObjects.SelectedNodes.Count > 1;
            _miUngroup.Enabled = bGroup && _tvSelectedObjects.SelectedNodes.Count == 1;
        }

        private void OnRemoveItemClick(object sender, EventArgs e)
        {
            try
            {
                RemoveSelectedNodes();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Uses the first selected node; the menu enables Jump only when exactly one node is
        /// selected.
        /// </summary>
        private void OnJumpItemClick(object sender, EventArgs e)
        {
            JumpToNode(_tvSelectedObjects.SelectedNodes[0]);
        }

        /// <summary>
        /// Starts label editing; label editing is enabled on the tree in the designer, and the menu
        /// allows this only for a single group.
        /// </summary>
        private void OnRenameItemClick(object sender, EventArgs e)
        {
            try
            {
                _tvSelectedObjects.SelectedNodes[0].BeginEdit();

                Dirty = !Project.IsDefault;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        #endregion Context Menu

        #region UI

        #region Tool Strip

        #region Buttons

        /// <summary>
        /// Copies the ids of all leaf nodes to the clipboard, bucketed by the suffix text found in
        /// each node name, and reports how many ids were copied.
        /// </summary>
        private void OnCopyBtnClick(object sender, System.EventArgs e)
        {
            try
            {
                // With no nodes there is nothing to copy and no message is shown.
                if (_tvSelectedObjects.Nodes.Count == 0)
                    return;

                Dictionary<string /* prefix */, StringBuilder /* ids */> dicIds =
                    new Dictionary<string, StringBuilder>();

                // Passing the first root node makes the recursion visit every root node through
                // NextNode and every group item through the children.
                int iIdsCopied = ObjectToolForm.GetObjectIds(_tvSelectedObjects.Nodes[0], dicIds);

                // With one bucket the ids are copied as a plain list, one per line, without a
                // header.
                if (dicIds.Count == 1)
                {
                    foreach (KeyValuePair<string, StringBuilder> kvp in dicIds)
                    {
                        Clipboard.SetText(kvp.Value.ToString());
                        break;
                    }
                }
                else if (dicIds.Count > 1)
                {
                    // With several buckets each block starts with "key:" then its ids; the bucket
                    // of ids without a suffix uses the empty key and so gets a bare ":" header.
                    StringBuilder sbIds = new StringBuilder();

                    foreach (KeyValuePair<string, StringBuilder> kvp in dicIds)
                    {
                        sbIds.AppendLine(kvp.Key + ":");
                        sbIds.AppendLine(kvp.Value.ToString());
                    }

                    Clipboard.SetText(sbIds.ToString());
                }

                // The count is prepended directly to the description text, e.g. 5 ids gives "5"
                // followed by the resource string.
                TemplateMessageBox.ShowDialog(this,
                    Resources.strCopyProcessTitle, iIdsCopied + Resources.strCopyProcessDescription,
                    SystemIcons.Information,
                    MessageBoxButtons.OK);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this,
                    Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Toggling highlighting creates highlights on demand or disposes them all through
        /// UpdateHighlightedObjects.
        /// </summary>
        private void OnHighlightCheckedChanged(object sender, EventArgs e)
        {
            UpdateHighlightedObjects();
        }

        #endregion Buttons

        #region Other

        /// <summary>
        /// Turning selection on registers this form as mouse listener with a hand cursor and shows
        /// the notification bar; turning it off reverses both. Unregistering calls
        /// OnMouseListenerUnregistered, which sets the box to unchecked again.
        /// </summary>
        private void OnActivateSelectionBtnCheckedChanged(object sender, EventArgs e)
        {
            if (_cbActivateSelection.Checked)
            {
                _ctrlViewer.RegisterToolListener(this, Cursors.Hand);

                // Lets the viewer warn when this tool's mouse handling collides with another
                // active tool.
                _ctrlViewer.CheckCollisionHint(this);

                _notificationBar.Text = Resources.strNotificationObjectSelection;
                _ctrlViewer.NotificationBar = _notificationBar;
            }
            else
            {
                _ctrlViewer.NotificationBar = null;

                _ctrlViewer.UnregisterToolListener(this);
            }
        }

        #endregion Other

        #endregion Tool Strip

        #region Tree View

        #region After Node Check/Select Handling

        /// <summary>
        /// A checked node means visible and an unchecked node means concealed; nothing happens
        /// without the concealment service, since the nodes then have no check boxes.
        /// </summary>
        private void OnAfterNodeCheck(object sender, TreeViewEventArgs e)
        {
            if (_svcObjectConcealment != null)
            {
                // Update visibility state
                bool bShowNode = ((IntelligentTreeNode) e.Node).Checked;

                ShowHideNode(e.Node, bShowNode);

                _ctrlViewer.Runtime.Render();
            }
        }

        private void OnNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right)
                {
                    // Node coordinates are client coordinates of the tree, so they are converted
                    // to screen coordinates for the context menu.
                    Point pt = _tvSelectedObjects.PointToScreen(new Point(e.X, e.Y));

                    _cmSelection.Show(pt.X, pt.Y);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }
        /// <summary>
        /// Double click flies the camera to the node, or to the combined box of a group's items.
        /// </summary>
        private void OnNodeDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            JumpToNode(e.Node);
        }

        private void OnTreeViewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Keys are ignored without a selection, so Delete on an empty selection does
                // nothing.
                if (_tvSelectedObjects.SelectedNodes.Count > 0)
                {
                    switch (e.KeyCode)
                    {
                        case Keys.Delete:

                            RemoveSelectedNodes();

                            break;

                        case Keys.F2:

                            // F2 renames only a single group node, matching the Rename menu rule.
                            if (_tvSelectedObjects.SelectedNodes.Count == 1
                                && _tvSelectedObjects.SelectedNodes[0].Nodes.Count > 0)
                            {
                                _tvSelectedObjects.SelectedNodes[0].BeginEdit();
                            }

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// When highlighting is on, the selected objects switch to the active colour before the
        /// tree colours are updated.
        /// </summary>
        private void OnAfterNodeSelected(object sender, TreeViewEventArgs e)
        {
            try
            {
                if (_cbHighlightObjects.Checked)
                {
                    UpdateHighlightedObjects();

                    _ctrlViewer.Runtime.Render();
                }

                UpdateSelectedTreeNodes();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Paints selection colours by hand for the two tree levels: a selected root node and, for
        /// a selected group, all its items get black text on the active box colour at half
        /// luminance. Only item nodes are reset to the normal window colours here.
        /// </summary>
        private void UpdateSelectedTreeNodes()
        {
            List<TreeNode> lNodes = new List<TreeNode>(_tvSelectedObjects.SelectedNodes);

            // Color group and containing items manually: select/deselect manually
            foreach (TreeNode tn in _tvSelectedObjects.Nodes)
            {
                bool bParentSelected = false;

                // Contains on a list is linear, so the cost grows with selection size times node
                // count; fine for short lists.
                if (lNodes.Contains(tn))
                {
                    // Highlight selected group node
                    tn.ForeColor = Color.Black;
                    tn.BackColor = Shared.Classes.Tools.ColorMultiplyLuminance(ViewerConstants.BoundingBoxActiveColor, 0.5f);

                    bParentSelected = true;
                }

                foreach (TreeNode tnItem in tn.Nodes)
                {
                    if (lNodes.Contains(tnItem) || bParentSelected)
                    {
                        // Highlight selected group item node
                        tnItem.ForeColor = Color.Black;
                        tnItem.BackColor = Shared.Classes.Tools.ColorMultiplyLuminance(ViewerConstants.BoundingBoxActiveColor, 0.5f);
                    }
                    else
                    {
                        // Normal color
                        tnItem.ForeColor = SystemColors.WindowText;
                        tnItem.BackColor = SystemColors.Window;
                    }
                }
            }
        }

        #endregion After Node Check/Select Handling

        #region Drag'n'Drop Handling

        /// <summary>
        /// Only leaf nodes can be dragged, so groups cannot be nested inside other groups.
        /// </summary>
        private void OnTreeNodeDrag(object sender, ItemDragEventArgs e)
        {
            TreeNode tnSource = (TreeNode) e.Item;

            if (e.Button == MouseButtons.Left && tnSource.Nodes.Count == 0)
            {
                // The node itself is the drag data, which OnDragDrop reads back under the node's
                // type name.
                DoDragDrop(tnSource, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Moves the dragged node under the node it was dropped on; OnDragOver sets the effect to
        /// None for anything but a group, so drops normally land only on groups.
        /// </summary>
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            try
            {
                // The format string is the full type name of the dragged node; other data gives
                // null and the drop is ignored.
                TreeNode tnSource = (TreeNode) e.Data.GetData("System.Windows.Forms.IntelligentTreeNode");

                Point pt = _tvSelectedObjects.PointToClient(new Point(e.X, e.Y));
                TreeNode tnSelection = _tvSelectedObjects.GetNodeAt(pt);

                if (tnSelection != null && tnSource != null)
                {
                    tnSource.Remove();

                    tnSelection.Nodes.Add(tnSource);

                    Dirty = !Project.IsDefault;
                }
            }
            catch (Exception ex)
            {
                // Drop errors are shown but not logged, unlike the other handlers.
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            // Accepts whatever effect the source allows; OnDragOver then narrows it per hovered
            // node.
            e.Effect = e.AllowedEffect;
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            Point pt = _tvSelectedObjects.PointToClient(new Point(e.X, e.Y));
            TreeNode tnHover = _tvSelectedObjects.GetNodeAt(pt);

            // Hovering a group accepts the drop and selects the group as visual feedback; leaf
            // nodes or empty space refuse it.
            if (tnHover != null && tnHover.Nodes.Count > 0)
            {
                e.Effect = e.AllowedEffect;

                _tvSelectedObjects.SelectedNode = tnHover;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        #endregion Drag'n'Drop Handling

        #endregion Tree View

        #region Docking

        /// <summary>
        /// Hiding the dock window stops picking, so clicks in the 3D view are not captured by a
        /// tool the user cannot see.
        /// </summary>
        private void OnDockStateChanged(object sender, EventArgs e)
        {
            try
            {
                if (DockState == DockState.Hidden && _ctrlViewer != null)
                    _ctrlViewer.UnregisterToolListener(this);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Showing the form recreates highlights for all nodes (if highlighting is on) and hiding
        /// it disposes them, so a hidden tool leaves no boxes in the view.
        /// </summary>
        private void OnFormVisibleChanged(object sender, EventArgs e)
        {
            if (_ctrlViewer == null || _ctrlViewer.Runtime == null)
                return;

            if (_tvSelectedObjects.Nodes.Count > 0)
                SetBoundingBoxesVisible(_tvSelectedObjects.Nodes[0], Visible);
        }

        #endregion Docking

        #endregion UI

        #region Settings

        /// <summary>
        /// Writes the tree as one string per row in the form check;expand;group;id;box;location. A
        /// single root object gives "True;False;;B42;box;loc" and a group gives a header
        /// "True;True;Group1;;;" followed by one row per item carrying the group name.
        /// </summary>
        private void SaveObjects()
        {
            // Store model UUID to validate this state after reloading melnoNo resource

            if (_ctrlViewer.Runtime.IsModelLoaded)
                _settings.SelectedObjectsInModelUUID = _ctrlViewer.Runtime.Model.UUID;
            else
                _settings.SelectedObjectsInModelUUID = null;

            // The list is cleared before writing, so each save replaces the previous state
            // entirely.
            _settings.SelectedObjects.Clear();

            try
            {
                foreach (IntelligentTreeNode tnLevel1 in _tvSelectedObjects.Nodes)
                {
                    IntelligentTreeNode tnGroup = null;

                    // A root node without children is stored as a single object with an empty
                    // group field.
                    if (tnLevel1.Nodes.Count == 0)
                    {
                        // Level 1 - Single Node (First level nodes without group)

                        NodeTag nt = (NodeTag) tnLevel1.Tag;

                        bool bCheck = tnLevel1.Checked;
                        bool bExpand = tnLevel1.IsExpanded;
                        string strGroup = null;
                        string strId = tnLevel1.Text;
                        string strUrl, strLocation, strBox;

                        // The id field is replaced by the object's own string form, dropping any
                        // variant or server suffix shown in the node text.
                        strId = nt.value1.value1.ToString();
                        strUrl = nt.value1.value1.Url == null ? null : nt.value1.value1.Url.ToString();

                        // The stored location is the top centre of the bounding box: centre plus
                        // half its height along z. No box gives a null location.
                        Location vLocation = nt.value1.value2 != null
                                                 ? nt.value1.value2.Center +
                                                   new GeoVector3(0, 0, nt.value1.value2.Height/2)
                                                 : null;

                        strBox = nt.value1.value2 != null ? nt.value1.value2.ToSerializeString() : null;
                        strLocation = _svcObjectConcealment.SerializeIObjectId(nt.value1.value1, vLocation);

                        StringBuilder sb = new StringBuilder();

                        // StringBuilder.Append(null) appends nothing, so missing parts become
                        // empty fields and every row still has exactly six fields.
                        sb.Append(bCheck);
                        sb.Append(';');
                        sb.Append(bExpand);
                        sb.Append(';');
                        sb.Append(strGroup);
                        sb.Append(';');
                        sb.Append(strId);
                        sb.Append(';');
                        sb.Append(strBox);
                        sb.Append(';');
                        sb.Append(strLocation);

                        _settings.SelectedObjects.Add(sb.ToString());
                    }
                    else
                    {
                        // Level 1 - Group Nodes
                        tnGroup = tnLevel1;

                        // Group nodes carry no tag; this value is not used for the header row.
                        NodeTag nt = (NodeTag) tnLevel1.Tag;

                        bool bCheck = tnLevel1.Checked;
                        bool bExpand = tnLevel1.IsExpanded;
                        // The group's display text is its name, which is also the key that links
                        // the following item rows to it.
                        string strGroup = tnLevel1.Text;
                        string strId = null;
                        string strBox = null;
                        string strLocation = null;

                        StringBuilder sb = new StringBuilder();

                        sb.Append(bCheck);
                        sb.Append(';');
                        sb.Append(bExpand);
                        sb.Append(';');
                        sb.Append(strGroup);
                        sb.Append(';');
                        sb.Append(strId);
                        sb.Append(';');
                        sb.Append(strBox);
                        sb.Append(';');
                        sb.Append(strLocation);

                        _settings.SelectedObjects.Add(sb.ToString());

                        // Level 2 - Items
                        foreach (IntelligentTreeNode tnLevel2 in tnLevel1.Nodes)
                        {
                            nt = (NodeTag) tnLevel2.Tag;

                            bCheck = tnLevel2.Checked;
                            strGroup = tnGroup.Text;
                            strId = tnLevel2.Text;

                            Location vLocation2 = nt.value1.value2 != null
                                                      ? nt.value1.value2.Center +
                                                        new GeoVector3(0, 0, nt.value1.value2.Height/2)
                                                      : null;

                            strBox = nt.value1.value2 != null ? nt.value1.value2.ToSerializeString() : null;
                            strLocation = _svcObjectConcealment.SerializeIObjectId(nt.value1.value1, vLocation2);

                            sb = new StringBuilder();
                            sb.Append(bCheck);
                            sb.Append(';');
                            sb.Append(bExpand);
                            sb.Append(';');
                            sb.Append(strGroup);
                            sb.Append(';');
                            sb.Append(strId);
                            sb.Append(';');
                            sb.Append(strBox);
                            sb.Append(';');
                            sb.Append(strLocation);

                            _settings.SelectedObjects.Add(sb.ToString());
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error("Error in SaveObjects", ex);
            }
        }

        /// <summary>
        /// Rebuilds the selection from saved rows. bService re-hides unchecked objects in the
        /// concealment service; bUI adds the rebuilt nodes to the tree and highlights them. Without
        /// the concealment service nothing is loaded.
        /// </summary>
        private void LoadObjects(bool bUI, bool bService)
        {
            if (_svcObjectConcealment == null) return;

            List<IntelligentTreeNode> lsNodeTree = new List<IntelligentTreeNode>();

            try
            {
                bool bSameModel = true;

                // Saved locations are passed to deserialisation only if the saved UUID matches the
                // current model; otherwise ids are resolved without them.
                if (_settings.SelectedObjectsInModelUUID != _ctrlViewer.Runtime.Model.UUID)
                    bSameModel = false;
                
                TreeNode tnGroup = null;

                foreach (string strSetting in _settings.SelectedObjects)
                {
                    // Empty rows and rows without exactly six fields are skipped, so a field
                    // containing ';' drops the whole row.
                    if (String.IsNullOrEmpty(strSetting)) continue;
                   
                    string[] strSplit = strSetting.Split(';');

                    if (strSplit.Length != 6) continue;

                    // Boolean.Parse throws on anything but true/false text; the outer catch then
                    // ends the whole load and keeps the rows built so far out of the tree.
                    bool
                        bCheck = Boolean.Parse(strSplit[0]),
                        bExpand = Boolean.Parse(strSplit[1]);

                    string
                        strGroup = strSplit[2],
                        strId = strSplit[3],
                        strBox = strSplit[4],
                        strLocation = strSplit[5];

                    BoundingBox3D bbSaved = !String.IsNullOrEmpty(strBox) ? new BoundingBox3D(strBox) : null;

                    IntelligentTreeNode tnSel = null;

                    // A row with a group name and no id is a group header; a row with both is an
                    // item of the last header read.
                    if (!String.IsNullOrEmpty(strGroup))
                    {
                        if (String.IsNullOrEmpty(strId))
                        {
                            tnGroup = tnSel = new IntelligentTreeNode(strGroup, 2, 2, IntelligentTreeNode.NodeType.CheckBoxOnLeft);
                            // The expand state is parked in the tag as a bool until the node is
                            // added to the tree, where it is applied and the tag cleared.
                            tnGroup.Tag = bExpand;
                            tnSel.Checked = bCheck;

                            lsNodeTree.Add(tnSel);
                        }
                        else if (tnGroup != null)
                        {
                            tnSel = new IntelligentTreeNode(strId, 0, 0, IntelligentTreeNode.NodeType.CheckBoxOnLeft);
                            tnSel.Checked = bCheck;
                            
                            IObjectId objectId = _svcObjectConcealment.DeserializeIObjectId(
                                strId, bSameModel ? strLocation : null);

                            // An item whose id cannot be resolved is left out, since tnSel is
                            // already set and the root-level path below is skipped.
                            if (objectId != null)
                            {
                                if (!bCheck && bService)
                                    _svcObjectConcealment.HideObject(objectId);

                                // A stored box is preferred; otherwise the property service is
                                // asked, and only without it the object-id service.
                                BoundingBox3D bbSel = bbSaved;

                                if (bbSel == null)
                                {
                                    // Fast access support
                                    if (_svcObjectProperties != null)
                                    {
                                        bbSel = _svcObjectProperties.GetBoundingBox(objectId);
                                    }
                                    else if (bbSel == null)
                                    {
                                        bbSel = _svcObjectId.TryGetBoundingbox(objectId);
                                    }
                                }

                                // Highlights start as null and are created later by
                                // UpdateHighlightedObjects.
                                NodeTag ntSel = new NodeTag(new Pair<IObjectId, BoundingBox3D>(objectId, bbSel), null);

                                tnSel.Tag = ntSel;
                                tnSel.Name = strId;

                                tnGroup.Nodes.Add(tnSel);
                            }
                        }
                    }

                    // Reached for root-level rows and for item rows without a preceding header.
                    if (tnSel == null)
                    {
                        IObjectId objectId = _svcObjectConcealment.DeserializeIObjectId(
                            strId, bSameModel ? strLocation : null);

                        if (objectId != null)
                        {
                            // The same variant suffix rule as for picked objects keeps reloaded
                            // names consistent with names from clicks.
                            string strModelId = _ctrlViewer.Runtime.Model.GetVariantNameFromObjectId(objectId);

                            if (!String.IsNullOrEmpty(strModelId)
                                && strModelId != "COMMON"
                                && strModelId != "CCF2")
                            {
                                strId += " (" + strModelId + ")";
                            }

                            tnSel = new IntelligentTreeNode(strId, 0, 0, IntelligentTreeNode.NodeType.CheckBoxOnLeft);
                            tnSel.Checked = bCheck;

                            if (!bCheck && bService)
                                _svcObjectConcealment.HideObject(objectId);

                            BoundingBox3D bbSel = bbSaved;

                            if (bbSel == null)
                            {
                                // Fast access support
                                if (_svcObjectProperties != null)
                                {
                                    bbSel = _svcObjectProperties.GetBoundingBox(objectId);
                                }
                                else if (bbSel == null)
                                {
                                    bbSel = _svcObjectId.TryGetBoundingbox(objectId);
                                }
                            }

                            NodeTag ntSel = new NodeTag(new Pair<IObjectId, BoundingBox3D>(objectId, bbSel), null);
                            tnSel.Tag = ntSel;
                            tnSel.Name = strId;

                            lsNodeTree.Add(tnSel);
                        }
                        else
                        {
                            // An unresolved root object gets a node that is never added to the
                            // list, so it is dropped from the tree.
                            tnSel = new IntelligentTreeNode(strId, 0, 0, IntelligentTreeNode.NodeType.CheckBoxOnLeft);
                            tnSel.Checked = bCheck;
                        }
                    }
                }

                if (lsNodeTree.Count > 0)
                {
                    // Nodes are only built when bUI is false; this is how the service-only call
                    // avoids touching the tree.
                    if (bUI)
                    {
                        foreach (IntelligentTreeNode tn in lsNodeTree)
                        {
                            _tvSelectedObjects.Nodes.Add(tn);

                            // Only group nodes carry a bool tag here; expanding and collapsing
                            // works only after the node is in the tree, which is why the state was
                            // parked until now.
                            if (tn.Tag is bool)
                            {
                                if (!(bool) tn.Tag)
                                {
                                    tn.Collapse();
                                }
                                else
                                {
                                    tn.Expand();
                                }

                                tn.Tag = null;
                            }
                        }

                        // Selecting the first root node triggers selection handling and gives the
                        // highlight update a selected node.
                        _tvSelectedObjects.SelectedNode = _tvSelectedObjects.Nodes[0];

                        // Update highlighting
                        UpdateHighlightedObjects();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error("Error in LoadObjects", ex);
            }
        }

        #endregion Settings

        #endregion Event Handling (private)

        #region Methods (private)

        #region Object Management

        /// <summary>
        /// Syncs every highlight with the tree: each highlight is visible when its node is checked,
        /// unselected objects get the inactive colour, selected ones the active colour, missing
        /// highlights are created when highlighting is on and all are disposed when it is off.
        /// Always renders at the end.
        /// </summary>
        private void UpdateHighlightedObjects()
        {
            bool bHighlight = _cbHighlightObjects.Checked;

            if (_ctxHighlighting != null)
            {
                // Alle Boundingboxen sichtbar machen
                List<TreeNode> lSelectedNodes = new List<TreeNode>(_tvSelectedObjects.SelectedNodes);
                // The tree has at most two levels, so root nodes plus their children cover every
                // node.
                IList<TreeNode> lAllNodes = new List<TreeNode>();

                // Get new node list
                foreach (TreeNode tnLevel1 in _tvSelectedObjects.Nodes)
                {
                    // Level 1
                    lAllNodes.Add(tnLevel1);

                    foreach (TreeNode tnLevel2 in tnLevel1.Nodes)
                    {
                        // Level 2
                        lAllNodes.Add(tnLevel2);
                    }
                }

                // Unselected objects
                foreach (TreeNode tn in lAllNodes)
                {
                    NodeTag nt = (NodeTag) tn.Tag;
                    bool bCheck = ((IntelligentTreeNode) tn).Checked;

                    // Unchecked (concealed) objects keep their highlight object but hide it.
                    if (nt != null && nt.value2 != null)
                        nt.value2.Visible = bCheck;

                    // Create missing highlights on demand

                    if (!lSelectedNodes.Contains(tn) && nt != null)
                    {
                        if (nt.value2 == null && nt.value1 != null && bHighlight)
                        {
                            Highlight ho = null;

                            switch (nt.value1.value1.Type)
                            {
                                case ObjectIdType.BUILDING_ID:
                                    // The stored box may be null here, e.g. when no box was found
                                    // on load; overlays without a box get no bordered box.
                                    ho = _ctxHighlighting.AddBuilding(nt.value1.value2, nt.value1.value1,
                                                                      ViewerConstants.BoundingBoxInactiveColor);
                                    break;

                                case ObjectIdType.OVERLAY_ID:
                                    if (nt.value1.value1 is Overlay)
                                        ho = _ctxHighlighting.AddOverlay((Overlay)nt.value1.value1,
                                                                         ViewerConstants.BoundingBoxActiveColor);
                                    else if (nt.value1.value1 is OverlayStub)
                                    {
                                        OverlayStub ols = (OverlayStub) nt.value1.value1;

                                        if (ols.Overlay != null)
                                            ho = _ctxHighlighting.AddOverlay(ols.Overlay,
                                                                             ViewerConstants.BoundingBoxActiveColor);
                                        else if (nt.value1.value2 != null)
                                            ho = _ctxHighlighting.AddBorderedBox(nt.value1.value2,
                                                                                 ViewerConstants.BoundingBoxActiveColor);
                                    }
                                    break;
                            }

                            nt.value2 = ho;
                        }

                        // New overlay highlights were created in the active colour and are
                        // switched to the inactive colour here, like all unselected highlights.
                        if (nt.value2 != null)
                        {
                            if (!bHighlight)
                            {
                                nt.value2.Dispose();
                                nt.value2 = null;
                            }
                            else
                            {
                                nt.value2.Color = ViewerConstants.BoundingBoxInactiveColor;
                            }
                        }
                    }
                }

                // Selected objects
                foreach (TreeNode tn in lSelectedNodes)
                {
                    NodeTag nt = (NodeTag) tn.Tag;

                    // A null tag means a selected group: its items are recoloured active, but
                    // missing highlights are not created for them in this branch.
                    if (nt == null)
                    {
                        // select level 2 nodes of group node
                        foreach (TreeNode tni in tn.Nodes)
                        {
                            nt = (NodeTag)tni.Tag;

                            if (nt.value2 != null)
                            {
                                if (!bHighlight)
                                {
                                    nt.value2.Dispose();
                                    nt.value2 = null;
                                }
                                else
                                {
                                    nt.value2.Color = ViewerConstants.BoundingBoxActiveColor;
                                }
                            }
                        }

                        // Groups have no object of their own, so the rest of the loop is skipped.
                        continue;
                    }

                    //
                    // Create missing highlights on demand
                    //

                    if (nt.value2 == null && nt.value1 != null && bHighlight)
                    {
                        Highlight ho = null;

                        // A selected building gets the active colour right away, unlike the
                        // inactive colour used for unselected ones above.
                        switch (nt.value1.value1.Type)
                        {
                            case ObjectIdType.BUILDING_ID:
                                ho = _ctxHighlighting.AddBuilding(nt.value1.value2, nt.value1.value1,
                                                                  ViewerConstants.BoundingBoxActiveColor);
                                break;

                            case ObjectIdType.OVERLAY_ID:
                                if (nt.value1.value1 is Overlay)
                                    ho = _ctxHighlighting.AddOverlay((Overlay)nt.value1.value1,
                                                                     ViewerConstants.BoundingBoxActiveColor);
                                else if (nt.value1.value1 is OverlayStub)
                                {
                                    OverlayStub ols = (OverlayStub) nt.value1.value1;

                                    if (ols.Overlay != null)
                                        ho = _ctxHighlighting.AddOverlay(ols.Overlay,
                                                                         ViewerConstants.BoundingBoxActiveColor);
                                    else if (nt.value1.value2 != null)
                                        ho = _ctxHighlighting.AddBorderedBox(nt.value1.value2,
                                                                             ViewerConstants.BoundingBoxActiveColor);
                                }
                                break;
                        }

                        nt.value2 = ho;
                    }

                    if (nt.value2 != null)
                    {
                        if (!bHighlight)
                        {
                            nt.value2.Dispose();
                            nt.value2 = null;
                        }
                        else
                        {
                            nt.value2.Color = ViewerConstants.BoundingBoxActiveColor;
                        }
                    }
                }
            }

            _ctrlViewer.Runtime.Render();
        }

        /// <summary>
        /// Collects all selected objects (validation! there are multiple copies with different ids possible)
        /// </summary>
        /// <param name="tn">Node</param>
        /// <param name="dicsb">Object ids string builders per server url</param>
        /// <returns>Copied node count</returns>
        private static int GetObjectIds(TreeNode tn, Dictionary<string, StringBuilder> dicsb)
        {
            // Counts and collects the ids of leaf nodes from this node and all following siblings,
            // descending into groups; the returned count is the number of leaves reached.
            if (tn == null)
                return 0;

            if (tn.Nodes.Count == 0)
            {
                // A leaf without a NodeTag is listed by its name under the empty key.
                if (!(tn.Tag is NodeTag))
                {
                    StringBuilder sbSorting;

                    if (!dicsb.TryGetValue(String.Empty, out sbSorting))
                    {
                        dicsb[String.Empty] = sbSorting = new StringBuilder();
                    }

                    sbSorting.AppendLine(tn.Name);
                }
                else
                {
                    NodeTag nt = (NodeTag) tn.Tag;
                    StringBuilder sbSorting;

                    string strUrl = String.Empty, strId = nt.value1.value1.ToString();

                    // When the name equals the object's id, no suffix was appended and the id goes
                    // under the empty key.
                    if (strId == tn.Name)
                    {
                        // no model reference appended
                        
                        if (!dicsb.TryGetValue(String.Empty, out sbSorting))
                        {
                            dicsb[String.Empty] = sbSorting = new StringBuilder();
                        }
                    }
                    else
                    {
                        // The key is what remains of the name after removing the id and its
                        // parentheses. Example: name "B42 (V1)" with id B42 gives " (V1)", trimmed
                        // to "(V1)", then "V1".
                        strUrl = tn.Name.Replace(strId, "").Trim().TrimStart('(').TrimEnd(')');

                        if (!dicsb.TryGetValue(strUrl, out sbSorting))
                        {
                            dicsb[strUrl] = sbSorting = new StringBuilder();
                        }
                    }

                    sbSorting.AppendLine(strId);
                }
            }
            else if (tn.Nodes.Count > 0)
            {
                // For a group the count is that of its children plus that of the following
                // siblings; the group itself is not counted.
                return GetObjectIds(tn.Nodes[0], dicsb) + GetObjectIds(tn.NextNode, dicsb);
            }

            // One for this leaf plus everything after it at the same level.
            return 1 + GetObjectIds(tn.NextNode, dicsb);
        }

        /// <summary>
        /// Computes a camera position and view direction for a node and flies there, or sets the
        /// camera directly when no flight service exists.
        /// </summary>
        private void JumpToNode(TreeNode tn)
        {
            try
            {
                NodeTag nt = (NodeTag) tn.Tag;

                Vector3 vDir;
                Location vPos;

                // A null tag marks a group: the focus box is the union of all item boxes, and an
                // empty group is ignored.
                if (nt == null)
                {
                    if (tn.Nodes.Count == 0)
                        return;

                    // Group
                    nt = (NodeTag) tn.Nodes[0].Tag;

                    BoundingBox3D bbVolume = null;

                    // The first item's box is copied so that Union below grows the copy, not the
                    // box cached in the item's tag.
                    if (nt.value1.value2 != null)
                        bbVolume = new BoundingBox3D(nt.value1.value2);
                    else
                    {
                        // Missing boxes are looked up and cached in the tag for later jumps; if
                        // none is found, a zero-size box at the object's position is used.
                        if (_svcObjectProperties != null)
                        {
                            nt.value1.value2 = _svcObjectProperties.GetBoundingBox(nt.value1.value1);
                        }
                        else if (nt.value1.value2 == null)
                        {
                            nt.value1.value2 = _svcObjectId.TryGetBoundingbox(nt.value1.value1);
                        }

                        if (nt.value1.value2 != null)
                            bbVolume = new BoundingBox3D(nt.value1.value2);
                        else
                            bbVolume = new BoundingBox3D(nt.value1.value1.Position.Model, nt.value1.value1.Position.Model);
                    }

                    // Starts at index 1 because item 0 seeded the volume; items without a box add
                    // just their position.
                    for (int i = 1; i < tn.Nodes.Count; i++)
                    {
                        nt = (NodeTag) tn.Nodes[i].Tag;

                        if (nt.value1.value2 != null)
                            bbVolume.Union(nt.value1.value2);
                        else
                            bbVolume.Union(nt.value1.value1.Position);
                    }

                    // The camera computes a position and direction that frame the whole box.
                    _ctrlViewer.Runtime.Camera.GetFocusBoxValues(bbVolume, out vPos, out vDir);
                }
                else if (nt.value1.value2 != null)
                    _ctrlViewer.Runtime.Camera.GetFocusBoxValues(nt.value1.value2, out vPos, out vDir);
                else
                {
                    // Same lookup order as in LoadObjects: property service first, object-id
                    // service only when the former is missing.
                    if (_svcObjectProperties != null)
                    {
                        nt.value1.value2 = _svcObjectProperties.GetBoundingBox(nt.value1.value1);
                    }
                    else if (nt.value1.value2 == null)
                    {
                        nt.value1.value2 = _svcObjectId.TryGetBoundingbox(nt.value1.value1);
                    }
                    
                    if (nt.value1.value2 != null)
                        _ctrlViewer.Runtime.Camera.GetFocusBoxValues(nt.value1.value2, out vPos, out vDir);
                    else
                    {
                        // Without any box the camera looks from its current position toward the
                        // object and stands 5 units in front of it. Example: camera at (0,0,0),
                        // object at (10,0,0) gives direction (1,0,0) and position (5,0,0).
                        vDir = nt.value1.value1.Position.Model - _ctrlViewer.Runtime.Camera.Position.Model;

                        vDir.Normalize();

                        vPos = new Location(nt.value1.value1.Position.Model - 5 * vDir);
                    }
                }

                // The flight service animates the move; the fallback jumps at once and needs an
                // explicit render.
                if (_svcFlight != null)
                {
                    _svcFlight.NavigateTo(vPos, vDir);
                }
                else
                {
                    _ctrlViewer.Runtime.Camera.Direction = vDir;
                    _ctrlViewer.Runtime.Camera.Position = vPos;

                    _ctrlViewer.Runtime.Render();
                }


            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this,
                    Resources.strError, ex, true);
            }
        }

        #endregion Object Management

        #region Tree View Management

        /// <summary>
        /// Disposes all highlights through SetBoundingBoxesVisible before removing the nodes, so no
        /// highlight outlives its node in the context.
        /// </summary>
        private void ClearSelectedItems()
        {
            try
            {
                if (_tvSelectedObjects.Nodes.Count > 0)
                {
                    SetBoundingBoxesVisible(_tvSelectedObjects.Nodes[0], false); // #D 2858471

                    _tvSelectedObjects.Nodes.Clear();

                    _ctrlViewer.Runtime.Render();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        #endregion Tree View Management

        #region Hide/Show

        /// <summary>
        /// Hides or restores the node's object in the concealment service and marks the project
        /// dirty; group nodes have no tag and only trigger the highlight update.
        /// </summary>
        private void ShowHideNode(TreeNode tn, bool bShow)
        {
            NodeTag nt = (NodeTag) tn.Tag;

            if (nt != null)
            {
                if (bShow)
                {
                    if (nt.value1.value1 != null)
                        _svcObjectConcealment.RestoreObject(nt.value1.value1);
                }
                else
                {
                    if (nt.value1.value1 != null)
                        _svcObjectConcealment.HideObject(nt.value1.value1);
                }

                Dirty = !Project.IsDefault;
            }

            // Highlight visibility follows the check state, so highlights are refreshed after
            // every change.
            UpdateHighlightedObjects();
        }

        #endregion Hide/Show

        #region Deletion

        /// <summary>
        /// Removes all selected nodes, deepest levels first: the pass for the deepest level removes
        /// item nodes, then passes for lower levels remove root nodes. With an empty selection the
        /// start value stays int.MinValue and no pass runs.
        /// </summary>
        private void RemoveSelectedNodes()
        {
            try
            {
                int iMaxLevels = int.MinValue;
                TreeNodeCollection coll = _tvSelectedObjects.Nodes;

                // remove highest nodes first to avoid slow updating process of tree
                foreach (TreeNode tn in _tvSelectedObjects.SelectedNodes)
                {
                    iMaxLevels = Math.Max(iMaxLevels, tn.Level);
                }

                for (; iMaxLevels >= 0; iMaxLevels--)
                {
                    foreach (TreeNode tn in _tvSelectedObjects.SelectedNodes)
                    {
                        if (tn.Level >= iMaxLevels)
                            RemoveNode(tn);
                    }
                }

                // The selection is cleared explicitly because the removed nodes may still be
                // listed in it.
                _tvSelectedObjects.SelectedNodes = null;

                UpdateHighlightedObjects();

                Dirty = !Project.IsDefault;

                _ctrlViewer.Runtime.Render();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Removes a node and its subtree: disposes its highlight, restores its object if it was
        /// concealed, removes children recursively and finally removes a group that became empty.
        /// </summary>
        private void RemoveNode(TreeNode tn)
        {
            try
            {
                NodeTag nt = (NodeTag) tn.Tag;

                if (nt != null)
                {
                    if (nt.value2 != null)
                    {
                        nt.value2.Dispose();
                        nt.value2 = null;
                    }

                    // Only unchecked nodes are restored, so removing an object from the list never
                    // leaves it hidden in the view.
                    if (nt.value1 != null &&
                        nt.value1.value1 != null && 
                        !((IntelligentTreeNode)tn).Checked) // only concealed objects may get restored
                    {
                        IObjectId objectId = nt.value1.value1;

                        _svcObjectConcealment.RestoreObject(objectId);
                    }
                }

                // Always removes child 0, since each call detaches that child; the loop runs as
                // many times as there were children at the start.
                for (int i = tn.Nodes.Count; i > 0; i--)
                {
                    RemoveNode(tn.Nodes[0]);
                }

                tn.Nodes.Clear();

                TreeNode tnParent = tn.Parent;
                tn.Remove();
                _tvSelectedObjects.Nodes.Remove(tn);

                // The parent is captured before Remove because Parent is no longer available
                // afterwards; a group without items would have no meaning and is removed too.
                if (tnParent != null && tnParent.Nodes.Count == 0)
                {
                    tnParent.Remove();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        #endregion Deletion

        #region Highlight Hooking

        /// <summary>
        /// Walks this node, its children and all following siblings: with bVisible and highlighting
        /// on, each node with a box gets a fresh highlight replacing any old one; otherwise
        /// highlights are disposed. Called with the first root node it covers the whole tree.
        /// </summary>
        private void SetBoundingBoxesVisible(TreeNode tn, bool bVisible)
        {
            try
            {
                if (tn == null)
                    return;

                NodeTag nt = (NodeTag) tn.Tag;

                if (nt != null)
                {
                    // Creating requires both the highlight check box and bVisible; either being
                    // false disposes the highlight.
                    if (_cbHighlightObjects.Checked && bVisible)
                    {
                        BoundingBox3D boundingbox = nt.value1.value2;
                        IObjectId objectId = nt.value1.value1;

                        // Objects without a stored box get no highlight here, even overlays that
                        // could be drawn without one.
                        if (boundingbox != null && objectId != null)
                        {
                            Highlight ho = null;

                            switch (nt.value1.value1.Type)
                            {
                                case ObjectIdType.BUILDING_ID:
                                    ho = _ctxHighlighting.AddBuilding(boundingbox, objectId,
                                                                      ViewerConstants.BoundingBoxInactiveColor);
                                    break;

                                case ObjectIdType.OVERLAY_ID:
                                    if (objectId is Overlay)
                                        ho = _ctxHighlighting.AddOverlay((Overlay) objectId,
                                                                         ViewerConstants.BoundingBoxActiveColor);
                                    else if (objectId is OverlayStub)
                                    {
                                        OverlayStub ols = (OverlayStub) objectId;

                                        if (ols.Overlay != null)
                                            ho = _ctxHighlighting.AddOverlay(ols.Overlay,
                                                                             ViewerConstants.BoundingBoxActiveColor);
                                        else if (nt.value1.value2 != null)
                                            ho = _ctxHighlighting.AddBorderedBox(nt.value1.value2,
                                                                                 ViewerConstants.BoundingBoxActiveColor);
                                    }
                                    break;
                            }

                            // The old highlight is disposed before the new one is stored so it is
                            // not left in the context.
                            if (nt.value2 != null)
                                nt.value2.Dispose();

                            nt.value2 = ho;

                            if (ho != null)
                                ho.Tag = tn;
                        }
                    }
                    else
                    {
                        if (nt.value2 != null)
                        {
                            nt.value2.Dispose();
                            nt.value2 = null;
                        }
                    }
                }

                // Children first, then the next sibling, giving a depth-first walk over the two
                // levels.
                if (tn.Nodes.Count > 0)
                {
                    SetBoundingBoxesVisible(tn.Nodes[0], bVisible);
                }

                SetBoundingBoxesVisible(tn.NextNode, bVisible);

                // Renders once per visited node, so the view updates as highlights change.
                _ctrlViewer.Runtime.Render();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        #endregion Highlight Hooking

        #endregion Methods (private)

        #region Auxillary Methods (private)

        /// <summary>
        /// Depth-first search by Name starting at the given node: its children are searched before
        /// its following siblings. Returns the first match or null.
        /// </summary>
        private static TreeNode FindNodeWithId(TreeNode tn, string strId)
        {
            if (tn == null)
                return null;

            if (tn.Name == strId)
                return tn;

            TreeNode tnRes = null;

            if (tn.Nodes.Count > 0)
            {
                tnRes = FindNodeWithId(tn.Nodes[0], strId);
            }

            return tnRes ?? FindNodeWithId(tn.NextNode, strId);
        }

        #endregion Auxillary Methods (private)

        #region Nested Classes

        /// <summary>
        /// Tag of each object node: value1 pairs the object id with its bounding box (either may be
        /// null), value2 holds the highlight or null. Group nodes carry no NodeTag.
        /// </summary>
        private class NodeTag : Pair<Pair<IObjectId, BoundingBox3D>, Highlight>
        {
            public NodeTag(Pair<IObjectId, BoundingBox3D> pairInner, Highlight ho)
            {
                value1 = pairInner;
                value2 = ho;
            }
        }

        #endregion
    }
}
