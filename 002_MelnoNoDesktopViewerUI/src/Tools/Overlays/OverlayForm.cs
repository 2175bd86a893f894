/*
 * Dockable tool window that lists the loaded model's user overlays in a tree grouped by prototype,
 * and lets the user show, rename, remove, instantiate, place and scale them. OnModelLoaded
 * activates the overlay, highlighting, flight and geometry services and loads saved overlay files.
 * Service updates and interop events then rebuild the tree through RefreshOverlayTree, which also
 * refills _dicNodes, the overlay-to-node map every lookup relies on. Selecting a node copies the
 * overlay's values into the numeric fields, and edits there are written back, with
 * _bUpdatingValues preventing feedback. As a registered mouse listener, the form also picks and
 * drags overlays in the 3D view.
 */
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.DesktopViewer.UI.General;
using CityViewer.XML.Constants;
using CityViewer.XML.Tools;
using Shared.Classes;
using Shared.UI.Forms;
using SlimMath;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MelnoNo.DesktopViewer.Properties;
using MelnoNo.WebViewer.UI.Tools;
using log4net;
using WeifenLuo.WinFormsUI.Docking;
using Control = System.Windows.Forms.Control;
using CoordinateAxes = MelnoNo.BasicRuntime.Services.HighlightingService.CoordinateAxes;
using EventArgs = System.EventArgs;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;

namespace MelnoNo.DesktopViewer.UI.Tools.Overlays
{
    [ComVisible(false)]
    internal class OverlayForm : TemplateToolWindow, IToolMouseListener
    {
        #region Constants

        /// <summary>
        /// Name under which the form gets its own HighlightingService context in OnModelLoaded.
        /// Every highlight, axes object and ground marker this form creates lives in that context,
        /// which OnModelClosed disposes.
        /// </summary>
        private const string HighlightingContextKey = "OverlayToolHighlightingContext";

        #endregion

        #region Private Static

        /// <summary>
        /// Converts radians to degrees for the orientation fields; for example π/2 becomes 90. Used
        /// only when the yaw, pitch and roll fields are filled from an overlay.
        /// </summary>
        private static double RadianToDegree(double dAngle)
        {
            return dAngle * (180.0 / Math.PI);
        }

        /// <summary>
        /// Inverse of RadianToDegree, used when the yaw, pitch and roll fields are written back; 90
        /// degrees becomes about 1.5708 radians.
        /// </summary>
        private static double DegreeToRadian(double dAngle)
        {
            return Math.PI * dAngle / 180.0;
        }

        #endregion

        #region Private Constant Statics

        /// <summary>
        /// Axis colours for the scale lines and for rows 2 to 4 of the scaling layout.
        /// OnUpdateCoordinateSystemCheckedChanged swaps the Y and Z colours between the depth and
        /// height rows when the up axis is Y, so each row takes the colour of the vector component
        /// it scales.
        /// </summary>
        private static readonly Color ColorAxisX = Color.Cyan;
        private static readonly Color ColorAxisY = Color.Magenta;
        private static readonly Color ColorAxisZ = Color.Yellow;

        /// <summary>
        /// Second colour set, passed to the coordinate axes highlight and used for the yaw, pitch
        /// and roll rows of the rotation layout.
        /// </summary>
        private static readonly Color ColorAxis2X = Color.OrangeRed;
        private static readonly Color ColorAxis2Y = Color.MediumSlateBlue;
        private static readonly Color ColorAxis2Z = Color.LimeGreen;

        /// <summary>
        /// Used both for the ground-position marker under a selected overlay and for the three
        /// position rows while mouse positioning is checked.
        /// </summary>
        private static readonly Color ColorPositioning = Color.LightSalmon;

        #endregion

        #region Private Fields

        /// <summary>
        /// Status strip label that the constructor inserts at index 0. InitializeUi and
        /// OnModelClosed switch its lock icon and tooltip depending on whether the overlay service
        /// is available.
        /// </summary>
        private readonly ToolStripLabel _tslOverlays;

        /// <summary>
        /// Handed to the viewer as its notification bar while mouse positioning is checked. It is
        /// taken away again by setting the viewer's bar to null.
        /// </summary>
        private readonly OverlayNotificationBar _notificationBar;
        /// <summary>
        /// True from the first dragging mouse move until mouse up. While it is set, the cursor is
        /// hidden and each move repositions _ovMoving on _plnMovement.
        /// </summary>
        private bool _bMoveMode;

        /// <summary>
        /// Reset to true on every mouse down. It is cleared when that press selected a different
        /// overlay than the one already selected, so such a press only selects and does not start a
        /// drag.
        /// </summary>
        private bool _bDoMoveOverlay;
        /// <summary>
        /// Re-entrancy guard. While it is true, OnOverlayParameterValueChanged and
        /// OnUpdateCoordinateSystemCheckedChanged return at once, so fields filled by code are not
        /// written back to the overlay.
        /// </summary>
        private bool _bUpdatingValues;
        /// <summary>
        /// Set during removal so that OnOverlaysUpdated and RefreshOverlayTree do nothing while
        /// tags are disposed. The callers rebuild the tree once after removal is done.
        /// </summary>
        private bool _bRemovingNodes;

        /// <summary>
        /// Counts notifications that OnOverlaysUpdated has posted to the UI thread and that have
        /// not yet run. When it is above 3, further ones are dropped until the UI-thread call
        /// resets it to 0.
        /// </summary>
        private int _iInvokingOnOverlaysUpdated;

        /// <summary>
        /// The runtime's UseMaxCollisionDistanceForOverlays as first seen by InitializeUi, and null
        /// until then. CheckOverlayCollisionDistance restores it, or true when it is still null,
        /// whenever the window is hidden or no model is loaded.
        /// </summary>
        private bool? _bOldUseMaxCollisionDistanceForOverlays;

        /// <summary>
        /// Obtained with HighlightingContextKey when a model loads, and disposed and set to null
        /// when it closes. The highlight helpers below assume it is set.
        /// </summary>
        private HighlightingService.HighlightingContext _ctxHighlighting;

        /// <summary>
        /// At most one help form exists at a time. OnHelpFormClosed clears the field so the button
        /// can open a new one.
        /// </summary>
        private OverlayOrientationHelpForm _formHelp;
        /// <summary>
        /// Modeless import form used in the flagged branch of OnAddBtnClick. It is non-null while
        /// the form is open, and the overlay panel stays disabled until it closes.
        /// </summary>
        private OverlayImportForm _formImportOverlay;
        /// <summary>
        /// Maps each overlay to its tree node. It is filled only by RefreshOverlayTree and cleared
        /// with the tree, so FindNodeWithOverlay finds nothing for overlays added to the service
        /// since the last rebuild.
        /// </summary>
        private readonly Dictionary<object, IntelligentTreeNode> _dicNodes;

        /// <summary>
        /// Environment.TickCount of the last applied drag step, used to limit dragging to one
        /// update per 30 ms.
        /// </summary>
        private int _iLastOverlayMovement;
        /// <summary>
        /// Overlay picked on mouse down while mouse positioning is checked, or null when no drag
        /// can start. While it is non-null, OnRenderControlMouseWheel also cancels wheel events.
        /// </summary>
        private Overlay _ovMoving;
        /// <summary>
        /// Plane through the overlay's position on which the drag moves it. It is built once per
        /// drag, on the first move.
        /// </summary>
        private Plane _plnMovement;
        /// <summary>
        /// Screen cursor position at mouse down. The first drag move puts the hidden cursor back
        /// there.
        /// </summary>
        private Point _ptMouseStart;
        private OverlaySettings _settings;
        private FlightService _svcFlight;
        private GeometryService _svcGeometry;
        private HighlightingService _svcHighlighting;
        private OverlayService _svcOverlays;
        /// <summary>
        /// Offset computed at drag start from the plane hits of the mouse ray and of a ray towards
        /// the overlay. It is added to every later mouse-ray hit to get the overlay's new model
        /// position.
        /// </summary>
        private Vector3 _vecMovementOffset;

        /// <summary>
        /// Expanded state keyed by node text, captured by SaveExpanedState and applied by
        /// RestoreExpanedState around tree rebuilds. Nodes with equal text share one entry.
        /// </summary>
        private Dictionary<string, bool> _dicTreeViewState;
        /// <summary>
        /// Tag of the node selected at save time, or null when a group or no node was selected.
        /// RestoreExpanedState reselects its overlay after a rebuild.
        /// </summary>
        private OverlayTreeNodeTag _stateOverlay;
        /// <summary>
        /// False while VisibilityChanged rebuilds the tree, so group check changes made during the
        /// rebuild are not broadcast as Overlay.User.
        /// </summary>
        private bool _bFireVisibilityChanged;

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Creates the designer controls and a settings object keyed by the type's full name, then
        /// subscribes to both overlay interop events. It also sets up the tree images (0 for
        /// groups, 1 for overlays) and the status label. The services stay null until a model
        /// loads, so InitializeUi keeps the content disabled before that.
        /// </summary>
        internal OverlayForm(CityViewerControl ctrlViewer)
            : base(ctrlViewer, ToolCategory.Visualization, null, null)
        {
            InitializeComponent();

            _settings = new OverlaySettings(GetType().FullName);

            _notificationBar = new OverlayNotificationBar(this, Icon.ToBitmap());
            // Both keys are subscribed, but VisibilityChanged acts only on Overlay.User.
            _ctrlViewer.ToolInteropEvents["Overlay.Static"] += VisibilityChanged;
            _ctrlViewer.ToolInteropEvents["Overlay.User"] += VisibilityChanged;
            _bFireVisibilityChanged = true;

            _dicNodes = new Dictionary<object, IntelligentTreeNode>();

            ImageList imgList = new ImageList();
            imgList.Images.Add(Resources.imgCubes16);
            imgList.Images.Add(Resources.imgCube16);
            _tvOverlays.ImageList = imgList;

            _tslOverlays = new ToolStripLabel(Resources.strLabelOverlays, Resources.imgLock16);
            _stripStatus.Items.Insert(0, _tslOverlays);

            // Widens the position fields to the whole decimal range, replacing the limits set in
            // InitializeComponent.
            _udEasting.Minimum = _udNorthing.Minimum = _udHeight.Minimum = decimal.MaxValue * -1m;
            _udEasting.Maximum = _udNorthing.Maximum = _udHeight.Maximum = decimal.MaxValue * 1m;
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// The getter copies the four check boxes into the settings, but only once the window
        /// handle exists; before that the stored values are returned unchanged. The setter keeps
        /// the value only if it is an OverlaySettings, and anything else leaves _settings null.
        /// </summary>
        protected internal override ToolSettings Settings
        {
            get
            {
                if (IsHandleCreated)
                {
                    _settings.HighlightObjects = _checkHighlightObjects.Checked;
                    _settings.ShowScalingLines = _checkScaleLines.Checked;
                    _settings.ShowRotationLines = _checkOrientationLines.Checked;
                    _settings.LockScaleRatio = _checkLockScaleRatio.Checked;
                }

                return _settings;
            }
            set
            {
                _settings = value as OverlaySettings;
                SetCheckDirtyingSettings(_settings);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Hides the progress bar when overlay loading ends. Calls from other threads are reposted
        /// to the UI thread with BeginInvoke and return immediately.
        /// </summary>
        private void RuntimeOnOverlayLoadingFinished(object sender, System.EventArgs eventArgs)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new System.EventHandler(this.RuntimeOnOverlayLoadingFinished), sender, eventArgs);
            }
            else
            {
                this.ShowProgressBar(false, false);
            }
        }

        /// <summary>
        /// Shows the progress bar only when the event carries true; null or false is ignored before
        /// the thread check is made.
        /// </summary>
        private void RuntimeOnOverlayLoadingStarted(object sender, EventArgs<bool?> eventArgs)
        {
            if (eventArgs.Value.HasValue && eventArgs.Value.Value)
            {
                if (InvokeRequired)
                    this.BeginInvoke(new EventHandler<EventArgs<bool?>>(this.RuntimeOnOverlayLoadingStarted), sender, eventArgs);
                else
                    this.ShowProgressBar(true, true);
            }
        }

        /// <summary>
        /// Rebuilds the tree when another sender raises Overlay.User, keeping expansion and
        /// selection. Events sent by this form itself from OnAfterNodeCheck are skipped, and
        /// nothing happens while the model is closing. Overlay.Static falls through the switch
        /// without action.
        /// </summary>
        private void VisibilityChanged(object sender, string key, object o)
        {
            if (ReferenceEquals(sender, this) || _ctrlViewer.Runtime.IsModelClosing)
                return;

            switch (key)
            {
                case "Overlay.User":
                    {
                        this._bFireVisibilityChanged = false;
                        // The state is saved before the rebuild and restored with clearing
                        // afterwards. The flag is reset last so that later user checks are
                        // broadcast again.
                        this.SaveExpanedState();
                        this.RefreshOverlayTree();
                        this.RestoreExpanedState(true);
                        this._bFireVisibilityChanged = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs the base setup and records the runtime's collision-distance flag once. It copies
        /// the settings into the check boxes under the guard, then enables the content only when
        /// the overlay service exists, which is from OnModelLoaded until OnModelClosed.
        /// </summary>
        protected override void InitializeUi()
        {
            base.InitializeUi();

            // Only the first call records the value. Later calls keep it even after
            // CheckOverlayCollisionDistance has changed the runtime flag.
            if (!this._bOldUseMaxCollisionDistanceForOverlays.HasValue)
            {
                this._bOldUseMaxCollisionDistanceForOverlays = this._ctrlViewer.Runtime.UseMaxCollisionDistanceForOverlays;
            }

            if (_settings != null)
            {
                // The guard makes OnUpdateCoordinateSystemCheckedChanged return while the line
                // boxes are set here. OnHighlightObjectsCheckClick listens to Click, which setting
                // Checked from code does not raise.
                _bUpdatingValues = true;
                _checkHighlightObjects.Checked = _settings.HighlightObjects;
                _checkScaleLines.Checked = _settings.ShowScalingLines;
                _checkOrientationLines.Checked = _settings.ShowRotationLines;
                _checkLockScaleRatio.Checked = _settings.LockScaleRatio;
                _bUpdatingValues = false;
            }

            _pnlContent.Enabled = _svcOverlays != null;
            _tslOverlays.Image = _svcOverlays != null ? Resources.imgLockOpen16 : Resources.imgLock16;
            _tslOverlays.ToolTipText = _svcOverlays != null
                                           ? Resources.strFeatureUnlocked
                                           : Resources.strFeatureLocked;

            if (_svcOverlays != null)
            {
                RefreshOverlayTree();
                // Clear is enabled only when the rebuilt tree has at least one prototype node.
                _btnClear.Enabled = _tvOverlays.Nodes.Count > 0;
            }
        }

        /// <summary>
        /// Adds or removes the bounding highlight for the checked selected nodes. An overlay node
        /// is handled directly, and a group node passes the change to each of its overlay children;
        /// unchecked selected nodes are left as they are. A highlight is created only when bState
        /// is true and none exists, and disposed only when bState is false and one exists, so
        /// repeating a call with the same state changes nothing.
        /// </summary>
        private void SetHighlightsVisible(bool bState)
        {
            try
            {
                foreach (IntelligentTreeNode tn in _tvOverlays.SelectedNodes)
                {
                    if (tn.Checked)
                    {
                        // Object Node?
                        var tag = tn.Tag as OverlayTreeNodeTag;
                        if (tag != null)
                        {
                            if (tag.Highlight == null && bState)
                            {
                                tag.Highlight = _ctxHighlighting.AddOverlay(tag.Overlay, ViewerConstants.BoundingBoxActiveColor);
                            }

                            if (tag.Highlight != null && !bState)
                            {
                                tag.Highlight.Dispose();
                                tag.Highlight = null;
                            }
                        }
                        else
                        {
                            // Node with all nodes
                            foreach (IntelligentTreeNode tnOverlay in tn.Nodes)
                            {
                                tag = tnOverlay.Tag as OverlayTreeNodeTag;
                                if (tag != null)
                                {
                                    if (tag.Highlight == null && bState)
                                    {
                                        tag.Highlight = _ctxHighlighting.AddOverlay(tag.Overlay, ViewerConstants.BoundingBoxActiveColor);
                                    }

                                    if (tag.Highlight != null && !bState)
                                    {
                                        tag.Highlight.Dispose();
                                        tag.Highlight = null;
                                    }
                                }
                            }
                        }
                    }
                }

                _ctrlViewer.Runtime.Render();
            }
            catch (Exception e)
            {
                // The catch encloses the whole loop, so processing stops at the first failing
                // node, and the error is logged and shown.
                LogManager.GetLogger(GetType()).Error(e.Message, e);
                TemplateMessageBox.ShowDialog(this, Resources.strError, e, true);
            }
        }

        /// <summary>
        /// Same pattern as SetHighlightsVisible, applied to coordinate axes: bState creates or
        /// disposes them, and the two flags choose whether scale and rotation lines are drawn. It
        /// is called with bState true whenever either line box is checked.
        /// </summary>
        private void SetHighlightBoxesVisible(bool bState, bool bShowScaleLines, bool bShowOrientationLines)
        {
            try
            {
                foreach (IntelligentTreeNode tn in _tvOverlays.SelectedNodes)
                {
                    if (tn.Checked)
                    {
                        // Object Node?
                        var tag = tn.Tag as OverlayTreeNodeTag;
                        if (tag != null)
                        {
                            if (tag.CoordinateAxes == null && bState)
                            {
                                tag.CoordinateAxes = GetAxesHighlight(tag.Overlay);
                            }

                            if (tag.CoordinateAxes != null && !bState)
                            {
                                tag.CoordinateAxes.Dispose();
                                tag.CoordinateAxes = null;
                            }
                        }
                        else
                        {
                            // Node with all nodes
                            foreach (IntelligentTreeNode tnOverlay in tn.Nodes)
                            {
                                tag = tnOverlay.Tag as OverlayTreeNodeTag;
                                if (tag != null)
                                {
                                    if (tag.CoordinateAxes == null && bState)
                                    {
                                        tag.CoordinateAxes = GetAxesHighlight(tag.Overlay);
                                    }

                                    if (tag.CoordinateAxes != null && !bState)
                                    {
                                        tag.CoordinateAxes.Dispose();
                                        tag.CoordinateAxes = null;
                                    }
                                }
                            }
                        }

                        // Sets the line flags on the axes held by tag as it stands after the
                        // branch above, if there are any.
                        if (tag?.CoordinateAxes != null)
                        {
                            tag.CoordinateAxes.ShowScaleLines = bShowScaleLines;
                            tag.CoordinateAxes.ShowRotateLines = bShowOrientationLines;
                        }
                    }
                }

                _ctrlViewer.Runtime.Render();
            }
            catch (Exception e)
            {
                LogManager.GetLogger(GetType()).Error(e.Message, e);
                TemplateMessageBox.ShowDialog(this, Resources.strError, e, true);
            }
        }

        /// <summary>
        /// Removes one node after disposing the tags below it. A prototype group node is removed
        /// only after the user answers Yes. An overlay node is removed at once, and if its group is
        /// then empty, the group node is removed as well. The Remove and Clear buttons are updated
        /// afterwards.
        /// </summary>
        private void RemoveNode(TreeNode tn)
        {
            try
            {
                if (tn == null) return;

                if (tn.Tag is PrototypeTreeNodeTag)
                {
                    DialogResult? dret = TemplateMessageBox.ShowDialog(this, 
                        Resources.strDeletePrototypeTitle + ": " + tn.Text, Resources.strDeletePrototypeQuestion, 
                        System.Drawing.SystemIcons.Question, MessageBoxButtons.YesNo,
                        null,
                        null,
                        true);

                    // TemplateMessageBox returns a nullable result, and anything other than Yes,
                    // including null, keeps the node.
                    if (dret == DialogResult.Yes)
                        this.RemoveNodeRecursively(tn, true);
                }
                else
                {
                    TreeNode tnParent = tn.Parent;
                    this.RemoveNodeRecursively(tn, true);

                    // Example: removing the only overlay under a group leaves Nodes.Count at 0, so
                    // the group node and its tag are removed too.
                    if (tnParent != null && tnParent.Nodes.Count == 0)
                    {
                        this.RemoveNodeRecursively(tnParent, true);
                    }
                }

                _btnRemove.Enabled = _tvOverlays.SelectedNode != null;
                _btnClear.Enabled = _tvOverlays.Nodes.Count > 0;
            }
            catch (Exception e)
            {
                LogManager.GetLogger(GetType()).Error(e.Message, e);
                TemplateMessageBox.ShowDialog(this, Resources.strError, e, true);
            }
        }

        /// <summary>
        /// Works depth-first, processing children before the node itself. Each non-null tag is
        /// disposed if it implements IDisposable and marks the form dirty. Only the top call
        /// (bFirst) detaches the node from the tree, which takes the whole subtree with it.
        /// </summary>
        private void RemoveNodeRecursively(TreeNode itn, bool bFirst)
        {
            if (itn == null) return;
            foreach (TreeNode tn in itn.Nodes)
            {
                RemoveNodeRecursively(tn, false);
            }
            if (itn.Tag != null)
            {
                var dsp = itn.Tag as IDisposable;
                if (dsp != null)
                {
                    dsp.Dispose();
                }

                // Any node with a tag marks the form dirty, whether or not the tag was disposable.
                SetDirtyFlag(true);
            }
            if (bFirst)
            {
                itn.Remove();
            }
        }

        /// <summary>
        /// Records the expansion of every node and the selected node's overlay tag. Call it before
        /// any rebuild that should keep the user's view. A group node's tag is not an
        /// OverlayTreeNodeTag, so when a group is selected, null is stored and no selection is
        /// restored.
        /// </summary>
        private void SaveExpanedState()
        {
            _dicTreeViewState = new Dictionary<string, bool>();
            if (this._tvOverlays.SelectedNode != null)
            {
                this._stateOverlay = this._tvOverlays.SelectedNode.Tag as OverlayTreeNodeTag;
            }
            else
            {
                this._stateOverlay = null;
            }

            foreach (TreeNode tn in _tvOverlays.Nodes)
            {
                ExpanedStatusRecursively(tn, this._dicTreeViewState, true);
            }
        }

        /// <summary>
        /// Applies the stored expansion by node text and reselects the node of the stored overlay
        /// through _dicNodes, which the rebuild has refilled. With bClear false, the stored state
        /// stays for later calls such as OnOverlaysUpdated, which restores without saving first.
        /// </summary>
        private void RestoreExpanedState(bool bClear = true)
        {
            if (this._dicTreeViewState != null)
            {
                foreach (TreeNode tn in _tvOverlays.Nodes)
                {
                    ExpanedStatusRecursively(tn, this._dicTreeViewState, false);
                }
            }

            if (this._stateOverlay != null)
            {
                var tn = this.FindNodeWithOverlay(this._stateOverlay.Overlay);
                if (tn != null)
                {
                    this._tvOverlays.SelectedNode = tn;
                }
            }

            if (bClear)
            {
                this._dicTreeViewState = null;
                this._stateOverlay = null;
            }
        }

        /// <summary>
        /// Walks the subtree in post-order. With SaveOrRestoreState true it writes Text →
        /// IsExpanded; with false it expands or collapses nodes whose stored state differs. Nodes
        /// with the same text share one key and the last one saved wins: two groups named Trees,
        /// one open and one closed, are both restored to the state of the one visited later. Nodes
        /// missing from the map are left unchanged.
        /// </summary>
        private static void ExpanedStatusRecursively(TreeNode itn, Dictionary<string, bool> dicStatus, bool SaveOrRestoreState)
        {
            if (itn == null) return;
            foreach (TreeNode tn in itn.Nodes)
            {
                ExpanedStatusRecursively(tn, dicStatus, SaveOrRestoreState);
            }

            if (SaveOrRestoreState)
            {
                dicStatus[itn.Text] = itn.IsExpanded;
            }
            else
            {
                // Restore
                bool bExpandNode;
                if (dicStatus.TryGetValue(itn.Text, out bExpandNode))
                {
                    if (bExpandNode != itn.IsExpanded)
                    {
                        if (bExpandNode)
                        {
                            itn.Expand();
                        }
                        else
                        {
                            // Collapse(true) collapses only this node and leaves its children's
                            // own expansion state as it is.
                            itn.Collapse(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Single entry point for filling fields from code. Callers set _bUpdatingValues around it.
        /// </summary>
        private static void SetUpDownValue(NumericUpDown ud, decimal value)
        {
            ud.SetValueSafe(value);
        }

        /// <summary>
        /// Fills every field from the overlay under the guard. It then adds or recolours the
        /// highlight, axes and ground marker according to the check boxes, and renders. With null
        /// it zeroes all fields instead. In either case, the operation tabs are enabled only for an
        /// overlay, and Remove only while a node is selected.
        /// </summary>
        private void SetSelectedOverlay(OverlayTreeNodeTag tag)
        {
            try
            {
                if (tag != null)
                {
                    var ov = tag.Overlay;

                    this._bUpdatingValues = true;

                    SetUpDownValue(this._udEasting, ov.Position.Geo.X);
                    SetUpDownValue(this._udNorthing, ov.Position.Geo.Y);
                    SetUpDownValue(this._udHeight, ov.Position.Geo.Z);

                    // With Y up, the overlay stores yaw in X, roll in Y and pitch in Z, and height
                    // scaling in Y. With any other up axis, pitch and roll sit in Y and Z and
                    // height scaling in Z. OnOverlayParameterValueChanged writes the vectors back
                    // with the same mapping.
                    if (Shared.Classes.Location.UpAxis == CoordinateSystemAxis.Y)
                    {
                        SetUpDownValue(_udYaw, Convert.ToDecimal(RadianToDegree(ov.Orientation.X)));
                        SetUpDownValue(_udPitch, Convert.ToDecimal(RadianToDegree(ov.Orientation.Z)));
                        SetUpDownValue(_udRoll, Convert.ToDecimal(RadianToDegree(ov.Orientation.Y)));

                        SetUpDownValue(_udRelativeWidthScale, Convert.ToDecimal(ov.Scaling.X));
                        SetUpDownValue(_udRelativeDepthScale, Convert.ToDecimal(ov.Scaling.Z));
                        SetUpDownValue(_udRelativeHeightScale, Convert.ToDecimal(ov.Scaling.Y));

                        // The absolute fields show the current bounding box size, the same way for
                        // both axis conventions.
                        SetUpDownValue(_udAbsoluteWidthScale, Convert.ToDecimal(ov.BoundingBox.Width));
                        SetUpDownValue(_udAbsoluteDepthScale, Convert.ToDecimal(ov.BoundingBox.Depth));
                        SetUpDownValue(_udAbsoluteHeightScale, Convert.ToDecimal(ov.BoundingBox.Height));
                    }
                    else
                    {
                        SetUpDownValue(_udYaw, Convert.ToDecimal(RadianToDegree(ov.Orientation.X)));
                        SetUpDownValue(_udPitch, Convert.ToDecimal(RadianToDegree(ov.Orientation.Y)));
                        SetUpDownValue(_udRoll, Convert.ToDecimal(RadianToDegree(ov.Orientation.Z)));

                        SetUpDownValue(_udRelativeWidthScale, Convert.ToDecimal(ov.Scaling.X));
                        SetUpDownValue(_udRelativeDepthScale, Convert.ToDecimal(ov.Scaling.Y));
                        SetUpDownValue(_udRelativeHeightScale, Convert.ToDecimal(ov.Scaling.Z));

                        SetUpDownValue(_udAbsoluteWidthScale, Convert.ToDecimal(ov.BoundingBox.Width));
                        SetUpDownValue(_udAbsoluteDepthScale, Convert.ToDecimal(ov.BoundingBox.Depth));
                        SetUpDownValue(_udAbsoluteHeightScale, Convert.ToDecimal(ov.BoundingBox.Height));
                    }

                    this._bUpdatingValues = false;

                    if (_checkHighlightObjects.Checked)
                    {
                        if (tag.Highlight != null)
                        {
                            tag.Highlight.Color = ViewerConstants.BoundingBoxActiveColor;
                        }
                        else
                        {
                            tag.Highlight = _ctxHighlighting.AddOverlay(tag.Overlay, ViewerConstants.BoundingBoxActiveColor);
                        }
                    }

                    // Axes exist whenever either line box is checked. Both flags are then copied
                    // so that only the wanted lines are drawn.
                    if (_checkScaleLines.Checked || _checkOrientationLines.Checked)
                    {
                        if (tag.CoordinateAxes != null)
                        {
                            tag.CoordinateAxes.Color = ViewerConstants.BoundingBoxActiveColor;
                        }
                        else
                        {
                            tag.CoordinateAxes = GetAxesHighlight(tag.Overlay);
                        }

                        tag.CoordinateAxes.ShowScaleLines = this._checkScaleLines.Checked;
                        tag.CoordinateAxes.ShowRotateLines = this._checkOrientationLines.Checked;
                    }

                    // The ground marker is only created here, never recoloured;
                    // OnGroupPositionLeave disposes it again.
                    if (_checkMousePositioning.Checked && tag.GroundPositionHighlight == null)
                    {
                        tag.GroundPositionHighlight = GetGroundPositionHighlight(tag.Overlay);
                    }

                    _ctrlViewer.Runtime.Render();
                }
                else
                {
                    this._bUpdatingValues = true;

                    // Fields are set directly to 0 under the guard. The scale fields keep the
                    // default lower limit of 0, and the position fields were widened in the
                    // constructor.
                    _udEasting.Value = _udNorthing.Value = _udHeight.Value = 0;
                    _udAbsoluteDepthScale.Value = _udAbsoluteHeightScale.Value = _udAbsoluteWidthScale.Value = 0;
                    _udRelativeDepthScale.Value = _udRelativeHeightScale.Value = _udRelativeWidthScale.Value = 0;
                    _udYaw.Value = _udPitch.Value = _udRoll.Value = 0;

                    this._bUpdatingValues = false;
                }

                _tabsOperations.Enabled = tag != null;
                _btnRemove.Enabled = _tvOverlays.SelectedNode != null;
            }
            catch (Exception e)
            {
                LogManager.GetLogger(GetType()).Error(e.Message, e);
                TemplateMessageBox.ShowDialog(this, Resources.strError, e, true);
            }
        }

        /// <summary>
        /// Sets the inherited Dirty flag. Editing paths call it with true; a successful save and a
        /// model load call it with false.
        /// </summary>
        private void SetDirtyFlag(bool bDirty)
        {
            Dirty = bDirty;
        }

        /// <summary>
        /// Looks up an overlay's node in _dicNodes. It returns null for a null overlay or for one
        /// that is not in the last rebuilt tree.
        /// </summary>
        private IntelligentTreeNode FindNodeWithOverlay(Overlay ov)
        {
            if (ov == null) return null;
            
            IntelligentTreeNode tn;
            _dicNodes.TryGetValue(ov, out tn);
            return tn;
        }

        /// <summary>
        /// Rebuilds the whole tree from OverlayService.Overlays: one group node per prototype key
        /// (image 0), and under it one node per overlay (image 1), checked when that overlay is
        /// visible. Nothing happens without a loaded model or during removal. Afterwards the fields
        /// are cleared through SetSelectedOverlay(null), so callers that want the selection back
        /// call RestoreExpanedState next.
        /// </summary>
        private void RefreshOverlayTree()
        {
            try
            {
                if (!_ctrlViewer.Runtime.IsModelLoaded || this._bRemovingNodes) return;

                _tvOverlays.BeginUpdate();
                _tvOverlays.Nodes.Clear();
                _dicNodes.Clear();
                foreach (var item in this._svcOverlays.Overlays)
                {
                    var tagGroup = new PrototypeTreeNodeTag(item.Key);
                    var tnDir = new IntelligentTreeNode(item.Key.Name, 0, 0, IntelligentTreeNode.NodeType.Normal,
                                                        tagGroup, true);
                    this._tvOverlays.Nodes.Add(tnDir);

                    bool bVisible = false;
                    foreach (Overlay ov in item.Value)
                    {
                        var tag = new OverlayTreeNodeTag(ov);
                        var tnOverlay = new IntelligentTreeNode(ov.Name, 1, 1, IntelligentTreeNode.NodeType.Normal,
                                                                tag, ov.Visible);
                        // Add throws if the same overlay appears twice. The catch below then
                        // reports it, but only while a model is loaded.
                        _dicNodes.Add(ov, tnOverlay);
                        // The group is checked when at least one of its overlays is visible;
                        // children hidden, shown, hidden leave it checked.
                        bVisible = bVisible || ov.Visible;
                        tnDir.Nodes.Add(tnOverlay);
                    }

                    tnDir.UpdateCheckState(bVisible, true, false);
                }
                _tvOverlays.EndUpdate();

                this.SetSelectedOverlay(null);
                _btnClear.Enabled = _tvOverlays.Nodes.Count > 0;
            }
            catch (Exception e)
            {
                // Errors are reported only while a model is loaded; failures after unloading pass
                // silently.
                if (_ctrlViewer.Runtime.IsModelLoaded)
                {
                    LogManager.GetLogger(GetType()).Error(e.Message, e);
                    TemplateMessageBox.ShowDialog(this, Resources.strError, e, true);
                }
            }

        }

        /// <summary>
        /// Expands the parent, then selects and scrolls to the node of an overlay. It does nothing
        /// if the overlay has no node.
        /// </summary>
        private void ExpandNodeAndSelectOverlay(Overlay ov)
        {
            var tn = FindNodeWithOverlay(ov);
            if (tn != null)
            {
                if (tn.Parent != null) tn.Parent.Expand();
                this._tvOverlays.SelectedNode = tn;
                tn.EnsureVisible();
            }
        }

        /// <summary>
        /// Finds a point in front of the camera for a new overlay. It steps along the view
        /// direction 1 unit at a time, lowered by half the overlay's height along model Y, until
        /// the point projects onto the screen. Up to 31 + (int)SphereRadius points are tried; with
        /// radius 12.7 that is 43 points at distances 1 to 43. If none projects, the last point
        /// tried is returned.
        /// </summary>
        public static Location GetOverlayPositionOnScreen(MelnoNo.BasicRuntime.BasicRuntime runtime, Overlay ov)
        {
            float fOffsetPos = 0;
            int iU;
            int iV;
            Location loc;

            int iRetries = 0;
            int iMaxRetries = 30 + (int) ov.BoundingBox.SphereRadius;

            do
            {
                fOffsetPos += 1f;

                loc = new Location(runtime.Camera.Position.Model + runtime.Camera.Direction * fOffsetPos
                                                                 -
                                                                 new Vector3(0f, ov.BoundingBox.Height/2f, 0f));

                if (runtime.Model.GetScreenCoordinates(loc, out iU, out iV))
                    break;
            } while (iRetries++ < iMaxRetries);

            return loc;
        }

        /// <summary>
        /// Removes every node under the _bRemovingNodes guard, copying the top-level nodes first
        /// because removal changes the collection being iterated. It then rebuilds the tree from
        /// the service, disables both buttons, marks the form dirty and renders.
        /// </summary>
        private void ClearNodes()
        {
            this._bRemovingNodes = true;

            _tvOverlays.BeginUpdate();

            var lst = new List<TreeNode>();
            foreach (TreeNode tn in _tvOverlays.Nodes)
            {
                lst.Add(tn);
            }

            foreach (TreeNode tn in lst)
            {
                this.RemoveNodeRecursively(tn, true);
            }

            // The guard is lifted before RefreshOverlayTree, which would otherwise return without
            // rebuilding.
            this._bRemovingNodes = false;

            this.RefreshOverlayTree();

            _tvOverlays.EndUpdate();

            this._btnRemove.Enabled = false;
            this._btnClear.Enabled = false;

            SetDirtyFlag(true);
            _ctrlViewer.Runtime.Render();
        }

        /// <summary>
        /// Removes each selected node through RemoveNode, which may ask for confirmation per group.
        /// The selection is copied first because removal changes it. The tree is rebuilt once at
        /// the end, with expansion saved beforehand and restored afterwards.
        /// </summary>
        private void RemoveSelectedNodes()
        {
            _bRemovingNodes = true;

            _tvOverlays.BeginUpdate();

            this.SaveExpanedState();

            var lst = new List<TreeNode>(_tvOverlays.SelectedNodes);

            foreach (TreeNode tn in lst)
            {
                this.RemoveNode(tn);
            }

            _tvOverlays.EndUpdate();

            // Lifted after EndUpdate and before the rebuild, for the same reason as in ClearNodes.
            this._bRemovingNodes = false;

            this.RefreshOverlayTree();
            this.RestoreExpanedState(true);

            SetDirtyFlag(true);
            _ctrlViewer.Runtime.Render();
        }

        /// <summary>
        /// Loads every .cco file in the given folder into the overlay service. A missing folder or
        /// a missing service loads nothing.
        /// </summary>
        private void DeserializeContents(string strOverlayDir)
        {
            if (this._svcOverlays == null) return;

            if (!Directory.Exists(strOverlayDir)) return;
            foreach (string s in Directory.GetFiles(strOverlayDir, "*.cco"))
            {
                this._svcOverlays.LoadUserCco(s);
            }
        }

        /// <summary>
        /// Before a project folder moves from Src to Dst, looks at each subfolder of
        /// Dst\overlays_user\Temp whose name matches a .cco file in Src\overlays_user. Every file
        /// in that subfolder's own subfolders whose extension is not .txt or .md5 is passed to
        /// SaveMoveFile, with Dst replaced by Src in its path. Nothing happens unless
        /// Dst\overlays_user exists.
        /// </summary>
        public override void BeforeMoveDirectory(string Src, string Dst)
        {
            // project save/save as handling
            string strOverlayNew = Path.Combine(Dst, "overlays_user");
            if (!Directory.Exists(strOverlayNew))
            {
                return;
            }
            var setSceneNames = new HashSet<string>();
            string strOverlayOld = Path.Combine(Src, "overlays_user");
            if (Directory.Exists(strOverlayOld))
            {
                foreach (string file in Directory.GetFiles(strOverlayOld, "*.cco"))
                {
                    setSceneNames.Add(Path.GetFileNameWithoutExtension(file));
                }
            }

            strOverlayNew = Path.Combine(strOverlayNew, "Temp");
            if (Directory.Exists(strOverlayNew))
            {
                foreach (string dir in Directory.GetDirectories(strOverlayNew))
                {
                    string strSceneName = Path.GetFileName(dir);
                    if (setSceneNames.Contains(strSceneName))
                    {
                        foreach (string scene in Directory.GetDirectories(dir))
                        {
                            foreach (string file in Directory.GetFiles(scene))
                            {
                                string strExt = Path.GetExtension(file);
                                // Files without an extension are skipped. ToLower makes the
                                // comparison case-insensitive, so .TXT counts as .txt.
                                if (!string.IsNullOrEmpty(strExt))
                                {
                                    strExt = strExt.ToLower();
                                    if (strExt.ToLower() != ".txt" && strExt != ".md5")
                                    {
                                        // Example: <Dst>\overlays_user\Temp\A\s\m.obj maps to
                                        // <Src>\overlays_user\Temp\A\s\m.obj. string.Replace
                                        // changes every occurrence of Dst in the path, not just
                                        // the prefix. A missing target folder is created first.
                                        string strOldPath = file.Replace(Dst, Src);
                                        if (!Directory.Exists(Path.GetDirectoryName(strOldPath)))
                                        {
                                            Directory.CreateDirectory(Path.GetDirectoryName(strOldPath));
                                        }
                                        Shared.Classes.Tools.SaveMoveFile(file, strOldPath, false, false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handler for OverlayService.UserOverlaysUpdated, ignored during removal. From another
        /// thread it is reposted to the UI thread, with at most four posts pending before further
        /// calls are dropped. On the UI thread it resets the counter, rebuilds the tree and
        /// restores the last saved view without clearing it.
        /// </summary>
        private void OnOverlaysUpdated(object sender, EventArgs e)
        {
            if (this._bRemovingNodes) return;

            if (InvokeRequired)
            {
                if (this._iInvokingOnOverlaysUpdated > 3)
                {
                    // emergency invoke avoid
                    return;
                }
                BeginInvoke(new System.EventHandler(this.OnOverlaysUpdated), sender, e);
                this._iInvokingOnOverlaysUpdated++;
            }
            else
            {
                this._iInvokingOnOverlaysUpdated = 0;

                RefreshOverlayTree();
                this.RestoreExpanedState(false);
            }
        }

        /// <summary>
        /// Attaches the form to a newly loaded model. It subscribes to loading progress, activates
        /// four services, gets the highlighting context and registers as mouse listener when docked
        /// visibly. It then adjusts the collision flag, loads the project's saved overlays, and
        /// clears the dirty flag and the selection. A NotSupportedException skips the remaining
        /// steps silently, other errors are logged and shown, and the base handler runs last in
        /// every case.
        /// </summary>
        protected override void OnModelLoaded(object sender, EventArgs<CityModel> e)
        {
            try
            {
                try
                {
                    _ctrlViewer.Runtime.OverlayLoadingStarted += RuntimeOnOverlayLoadingStarted;
                    _ctrlViewer.Runtime.OverlayLoadingFinished += RuntimeOnOverlayLoadingFinished;

                    // Cleared before the service is replaced, so no node map from the previous
                    // model survives.
                    this._dicNodes.Clear();

                    _svcOverlays = e.Value.ServiceManager.ActivateService<OverlayService>();
                    _svcOverlays.UserOverlaysUpdated += this.OnOverlaysUpdated;

                    _svcHighlighting = e.Value.ServiceManager.ActivateService<HighlightingService>();
                    _ctxHighlighting = _svcHighlighting.GetContext(HighlightingContextKey);

                    _svcFlight = e.Value.ServiceManager.ActivateService<FlightService>();
                    _svcGeometry = e.Value.ServiceManager.ActivateService<GeometryService>();

                    // A hidden or unknown dock state means the window is not shown;
                    // OnDockStateChanged registers the listener later when it appears.
                    if (this.DockState != DockState.Hidden && this.DockState != DockState.Unknown)
                    {
                        _ctrlViewer.RegisterPermanentToolListener(this);
                    }

                    CheckOverlayCollisionDistance();

                    // Saved overlays are read only for a non-default project, from its
                    // overlays_user folder, which SaveSettings writes when the project is saved.
                    if (!Project.IsDefault)
                    {
                        DeserializeContents(Path.Combine(GetProjectPath(false), "overlays_user"));
                    }

                    // Loading saved overlays is not an edit, so the dirty flag is cleared
                    // afterwards.
                    SetDirtyFlag(false);
                    SetSelectedOverlay(null);
                }
                catch (NotSupportedException)
                {
                }

            }
            catch (Exception exc)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                LogManager.GetLogger(GetType()).Error(exc.Message, exc);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exc, true);
            }
            finally
            {
                base.OnModelLoaded(sender, e);
            }
        }

        /// <summary>
        /// Detaches from the closed model on the UI thread. The base handler runs first; then, if
        /// the handle exists, the method unsubscribes the loading events and disposes the
        /// highlighting context. It also drops the stored view state and the services, locks the
        /// status label and clears the fields. Without a handle, only the base call happens.
        /// </summary>
        protected override void OnModelClosed(object sender, EventArgs e)
        {
            base.OnModelClosed(sender, e);

            if (!IsHandleCreated) return;

            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler(OnModelClosed), sender, e);
            }
            else
            {
                try
                {
                    _ctrlViewer.Runtime.OverlayLoadingStarted -= RuntimeOnOverlayLoadingStarted;
                    _ctrlViewer.Runtime.OverlayLoadingFinished -= RuntimeOnOverlayLoadingFinished;

                    if (_ctxHighlighting != null)
                    {
                        _ctxHighlighting.Dispose();
                        _ctxHighlighting = null;
                    }

                    this._dicTreeViewState = null;
                    this._stateOverlay = null;

                    _svcFlight = null;
                    _svcHighlighting = null;
                    _svcOverlays = null;

                    _tslOverlays.Image = Resources.imgLock16;
                    _tslOverlays.ToolTipText = null;

                    SetSelectedOverlay(null);
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                    TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
                }
            }
        }

        /// <summary>
        /// Empties the tree and disables content, tabs and buttons, then always runs the base
        /// reset. _dicNodes is not touched here; OnModelLoaded and RefreshOverlayTree clear it.
        /// </summary>
        protected override void ResetUi()
        {
            try
            {
                _pnlContent.Enabled = false;

                _tvOverlays.BeginUpdate();
                _tvOverlays.Nodes.Clear();
                _tvOverlays.EndUpdate();
                _tabsOperations.Enabled = false;
                _btnClear.Enabled = false;
                _btnRemove.Enabled = false;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
            finally
            {
                base.ResetUi();
            }
        }

        /// <summary>
        /// Checking an overlay node sets that overlay's visibility and renders. Checking a group
        /// node broadcasts Overlay.User with the prototype and its new state, with this form as
        /// sender so its own VisibilityChanged ignores it. Nothing is sent while
        /// _bFireVisibilityChanged is false.
        /// </summary>
        private void OnAfterNodeCheck(object sender, TreeViewEventArgs e)
        {
            try
            {
                if (e.Node.Tag is OverlayTreeNodeTag)
                {
                    var tag = (OverlayTreeNodeTag)e.Node.Tag;

                    bool bVisibility = ((IntelligentTreeNode)e.Node).Checked;
                    tag.SetVisible(bVisibility);
                    _ctrlViewer.Runtime.Render();
                }
                else if (e.Node.Tag is PrototypeTreeNodeTag)
                {
                    var tag = (PrototypeTreeNodeTag)e.Node.Tag;
                    if (_bFireVisibilityChanged)
                        _ctrlViewer.ToolInteropEvents.TryInvoke("Overlay.User", this, new Pair<OverlayPrototype, bool>(tag.Prototype, e.Node.Checked));
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Creates coordinate axes for an overlay in this form's context, with the active
        /// bounding-box colour and both axis colour sets.
        /// </summary>
        private CoordinateAxes GetAxesHighlight(Overlay ov)
        {
            return _ctxHighlighting.AddCoordinateAxes(ov, true, ViewerConstants.BoundingBoxActiveColor,
                                                             ColorAxisX, ColorAxisY, ColorAxisZ,
                                                             ColorAxis2Y, ColorAxis2X, ColorAxis2Z);
        }

        /// <summary>
        /// Creates the ground-position marker for an overlay in the positioning colour.
        /// </summary>
        private HighlightingService.GroundPositionHighlight GetGroundPositionHighlight(Overlay ov)
        {
            return _ctxHighlighting.AddGroundPositionHighlight(ov, 0.5f, ColorPositioning);
        }


        /// <summary>
        /// Colours the newly selected node, black text on the active bounding-box colour at half
        /// luminance, then fills the fields. For a group node the tag cast gives null, which clears
        /// the fields and disables the tabs. Errors here are shown but not logged.
        /// </summary>
        private void OnAfterNodeSelected(object sender, TreeViewEventArgs e)
        {
            try
            {
                e.Node.ForeColor = Color.Black;
                e.Node.BackColor = Shared.Classes.Tools.ColorMultiplyLuminance(ViewerConstants.BoundingBoxActiveColor, 0.5f);

                var tag = e.Node.Tag as OverlayTreeNodeTag;
                SetSelectedOverlay(tag);
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Delete removes all selected nodes, and F2 starts label editing for overlay and group
        /// nodes. Other keys, and any key with no selection, do nothing.
        /// </summary>
        private void OnTreeViewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (_tvOverlays.SelectedNode != null)
                {
                    switch (e.KeyCode)
                    {
                        case Keys.Delete:
                            RemoveSelectedNodes();
                            break;
                        case Keys.F2:
                            if ((_tvOverlays.SelectedNode.Tag is OverlayTreeNodeTag)
                                || (_tvOverlays.SelectedNode.Tag is PrototypeTreeNodeTag))
                            {
                                _tvOverlays.SelectedNode.BeginEdit();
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
        /// When an overlay node loses selection, its highlights are disposed and the view is
        /// rendered.
        /// </summary>
        private void OnTreeNodeUnselected(object sender, TreeViewEventArgs e)
        {
            try
            {
                var tag = e.Node.Tag as OverlayTreeNodeTag;
                if (tag != null)
                {
                    tag.DisposeHighlights(true);
                    _ctrlViewer.Runtime.Render();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Validates a new node label and applies it to the overlay or prototype name. A null label
        /// cancels the edit. An empty label, surrounding whitespace or any invalid file-name or
        /// path character throws; the catch turns this into a message and a cancelled edit. For
        /// example " Tower" is rejected because trimming changes it, and the message shows the name
        /// produced by MakeValidFilename. The dirty flag is set only when the name really changed.
        /// </summary>
        private void OnAfterNodeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            try
            {
                var bChanged = false;

                // The label is null when the user cancelled the edit; cancelling here keeps the
                // old text.
                if (e.Label == null)
                {
                    e.CancelEdit = true;
                    return;
                }
                string strText = e.Label.Trim();
                if (string.IsNullOrEmpty(strText))
                {
                    throw new ArgumentException("Invalid name" + Environment.NewLine + Environment.NewLine +
                                                "<empty>");
                }

                // Union of the invalid file-name and path characters, with duplicates removed.
                var lstInvalidNameParts = new List<char>(Path.GetInvalidFileNameChars());
                lstInvalidNameParts.AddRange(Path.GetInvalidPathChars());
                lstInvalidNameParts = new List<char>(lstInvalidNameParts.Distinct());

                var chrText = strText.ToCharArray();

                if (strText != e.Label || chrText.Any(lstInvalidNameParts.Contains))
                {
                    string strNameNew = Shared.Classes.Tools.MakeValidFilename(e.Label, '\u007F');
                    throw new ArgumentException("Invalid name" + Environment.NewLine + Environment.NewLine +
                                                strNameNew);
                }
                else
                {
                    var tag = e.Node.Tag as OverlayTreeNodeTag;
                    if (tag != null)
                    {
                        bChanged |= tag.Overlay.Name != strText;
                        tag.Overlay.Name = strText;
                    }
                    else
                    {
                        var tagGroup = e.Node.Tag as PrototypeTreeNodeTag;
                        if (tagGroup != null)
                        {
                            bChanged |= tagGroup.Prototype.Name != strText;
                            tagGroup.Prototype.Name = strText;
                        }
                    }

                    if (bChanged)
                    {
                        SetDirtyFlag(true);
                    }
                }
            }
            catch (DoubleNameException exc)
            {
                // A DoubleNameException thrown while setting the name is shown without logging,
                // and the edit is cancelled so the node keeps its old label.
                TemplateMessageBox.ShowDialog(this, Resources.strError, exc, true);
                e.CancelEdit = true;
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(GetType()).Error(exc.Message, exc);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exc, true);
                e.CancelEdit = true;
            }
        }

        /// <summary>
        /// A right-click opens the context menu at the click point converted to screen coordinates;
        /// OnContextMenuOpening decides which items are enabled.
        /// </summary>
        private void OnNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right)
                {
                    Point pt = _tvOverlays.PointToScreen(new Point(e.X, e.Y));
                    this._cmOverlays.Show(pt.X, pt.Y);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// A double-click jumps to the selected overlay; OnJumpItemClick ignores group nodes.
        /// </summary>
        private void OnNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            this.OnJumpItemClick(sender, EventArgs.Empty);
        }

        /// <summary>
        /// When mouse positioning is on and enabled, the three position rows get the positioning
        /// colour and ground markers appear for checked selected overlays. When it is off or
        /// disabled, the colours and markers go and _ovMoving is cleared.
        /// </summary>
        private void OnMousePositioningCheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_checkMousePositioning.Checked || !_checkMousePositioning.Enabled)
                {
                    _tloPosition.RemoveRowHighlighting(0);
                    _tloPosition.RemoveRowHighlighting(1);
                    _tloPosition.RemoveRowHighlighting(2);
                    this._ovMoving = null;
                    this.OnGroupPositionLeave(sender, e);
                }
                else
                {
                    if (_checkMousePositioning.Enabled)
                    {
                        _tloPosition.AddRowHighlighting(0, ColorPositioning);
                        _tloPosition.AddRowHighlighting(1, ColorPositioning);
                        _tloPosition.AddRowHighlighting(2, ColorPositioning);
                        this.OnGroupPositionEnter(sender, e);
                    }
                }

                // The notification bar follows Checked alone, even while the box is disabled.
                if (_checkMousePositioning.Checked)
                {
                    _notificationBar.Text = Resources.strNotificationOverlay;
                    _ctrlViewer.NotificationBar = _notificationBar;
                }
                else
                {
                    _ctrlViewer.NotificationBar = null;
                }

                _ctrlViewer.Runtime.Render();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Drops the selected overlay onto the model. A ray is cast straight down in model space
        /// from the overlay's easting and northing, starting at the Z of the model bounding box's
        /// LeftUpperFront corner. The new height is that Z minus the hit distance; for example 120
        /// and 95.5 give 24.5. Without a hit, the position stays.
        /// </summary>
        private void OnSetOnModelBtnClick(object sender, EventArgs e)
        {
            try
            {
                if (_tvOverlays.SelectedNode != null && _tvOverlays.SelectedNode.Tag is OverlayTreeNodeTag)
                {
                    var tag = (OverlayTreeNodeTag)_tvOverlays.SelectedNode.Tag;

                    float fCollisionDist;
                    bool bOldVisible = tag.Overlay.Visible;
                    // The overlay is hidden during the collision test and its previous visibility
                    // restored afterwards; the dirty flag is set whether or not a hit was found.
                    tag.SetVisible(false);
                    var loc = new Location(new GeoVector3(tag.Overlay.Position.Geo.X, tag.Overlay.Position.Geo.Y,
					                 _ctrlViewer.Runtime.Model.BoundingBox.LeftUpperFront.Geo.Z));
                    if (_svcGeometry.Collision(loc, new Vector3(0f, -1f, 0f), out fCollisionDist) != null)
                    {
                        tag.Overlay.Position = new Location(loc.Geo.X,
                                                            loc.Geo.Y,
                                                            loc.Geo.Z - Convert.ToDecimal(fCollisionDist));
                        // Only the height field is updated; easting and northing already hold the
                        // overlay's values.
                        this._udHeight.SetValueSafe(tag.Overlay.Position.Geo.Z);
                        _ctrlViewer.Runtime.Render();
                    }
                    tag.Overlay.Visible = bOldVisible;
                    SetDirtyFlag(true);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }

        }

        /// <summary>
        /// Width and depth fields are editable only when the ratio is unlocked and their mode is
        /// active. Height fields follow the mode alone, so with the lock on, only the height of the
        /// active mode can be edited. Also reached through the relative radio, whose CheckedChanged
        /// fires whichever radio is chosen.
        /// </summary>
        private void OnScalingModeCheckedChanged(object sender, EventArgs e)
        {
            _udRelativeDepthScale.Enabled = _udRelativeWidthScale.Enabled = !_checkLockScaleRatio.Checked
                                                                            && _radioRelativeScale.Checked;
            _udAbsoluteDepthScale.Enabled = _udAbsoluteWidthScale.Enabled = !_checkLockScaleRatio.Checked
                                                                            && _radioAbsoluteScale.Checked;
            _udRelativeHeightScale.Enabled = _radioRelativeScale.Checked;
            _udAbsoluteHeightScale.Enabled = _radioAbsoluteScale.Checked;
        }

        /// <summary>
        /// Writes all field values back to the selected overlay. Position is taken as entered,
        /// angles are converted to radians and packed by up axis, and scaling depends on mode and
        /// lock. In relative mode the height field is a factor; in absolute mode it is divided by
        /// the original height, so 20 over 10 gives 2. With the lock on, width and depth follow
        /// height at their current ratios. The guard keeps the field refreshes from re-entering.
        /// </summary>
        private void OnOverlayParameterValueChanged(object sender, EventArgs e)
        {
            if (_tvOverlays.SelectedNode == null || !(_tvOverlays.SelectedNode.Tag is OverlayTreeNodeTag) || this._bUpdatingValues)
            {
                return;
            }

            try
            {
                this._bUpdatingValues = true;

                #region Update of control Enabled Property

                _udRelativeDepthScale.Enabled = _udRelativeWidthScale.Enabled = !_checkLockScaleRatio.Checked
                                                                                && _radioRelativeScale.Checked;
                _udAbsoluteDepthScale.Enabled = _udAbsoluteWidthScale.Enabled = !_checkLockScaleRatio.Checked
                                                                                && _radioAbsoluteScale.Checked;
                _udRelativeHeightScale.Enabled = _radioRelativeScale.Checked;
                _udAbsoluteHeightScale.Enabled = _radioAbsoluteScale.Checked;
                #endregion

                var tag = (OverlayTreeNodeTag)_tvOverlays.SelectedNode.Tag;
                // An overlay-less tag changes nothing, and the finally block still clears the
                // guard.
                if (tag.Overlay == null)
                {
                    return;
                }

                var ov = tag.Overlay;
                ov.Position = new Location(_udEasting.Value, _udNorthing.Value, _udHeight.Value);

                float fYaw = Convert.ToSingle(DegreeToRadian(Convert.ToDouble(_udYaw.Value)));
                float fPitch = Convert.ToSingle(DegreeToRadian(Convert.ToDouble(_udPitch.Value)));
                float fRoll = Convert.ToSingle(DegreeToRadian(Convert.ToDouble(_udRoll.Value)));
                // Same packing as SetSelectedOverlay reads: with Y up, X is yaw, Y is roll and Z
                // is pitch.
                if (Shared.Classes.Location.UpAxis == CoordinateSystemAxis.Y)
                {
                    ov.Orientation = new Vector3(fYaw, fRoll, fPitch);
                }
                else
                {
                    ov.Orientation = new Vector3(fYaw, fPitch, fRoll);
                }

                float fScaleRatioX;
                float fScaleRatioZ;
                // Ratios of width and depth to height, taken from the current scaling, or 0 when
                // height scaling is 0. With Y up and scaling (2, 4, 1), the width ratio is 0.5 and
                // the depth ratio 0.25, so a locked height factor of 8 gives width 4 and depth 2.
                if (Shared.Classes.Location.UpAxis == CoordinateSystemAxis.Y)
                {
                    fScaleRatioX = ov.Scaling.Y != 0.0f ? (ov.Scaling.X/ov.Scaling.Y) : 0.0f;
                    fScaleRatioZ = ov.Scaling.Y != 0.0f ? (ov.Scaling.Z/ov.Scaling.Y) : 0.0f;
                }
                else
                {
                    fScaleRatioX = ov.Scaling.Z != 0.0f ? (ov.Scaling.X/ov.Scaling.Z) : 0.0f;
                    fScaleRatioZ = ov.Scaling.Z != 0.0f ? (ov.Scaling.Y/ov.Scaling.Z) : 0.0f;
                }

                float fWidthScale, fDepthScale;
                float fHeightScale;
                if (_radioRelativeScale.Checked)
                {
                    fHeightScale = Convert.ToSingle(_udRelativeHeightScale.Value);
                    if (_checkLockScaleRatio.Checked)
                    {
                        fWidthScale = fHeightScale*fScaleRatioX;
                        fDepthScale = fHeightScale*fScaleRatioZ;
                        _udRelativeDepthScale.SetValueSafe(Convert.ToDecimal(fDepthScale));
                        _udRelativeWidthScale.SetValueSafe(Convert.ToDecimal(fWidthScale));
                    }
                    else
                    {
                        fDepthScale = Convert.ToSingle(_udRelativeDepthScale.Value);
                        fWidthScale = Convert.ToSingle(_udRelativeWidthScale.Value);
                    }

                    // Absolute fields show original size times factor; for example, original width
                    // 3 with factor 4 gives 12.
                    _udAbsoluteWidthScale.SetValueSafe(Convert.ToDecimal(ov.OriginalWidth*fWidthScale));
                    _udAbsoluteDepthScale.SetValueSafe(Convert.ToDecimal(ov.OriginalDepth*fDepthScale));
                    _udAbsoluteHeightScale.SetValueSafe(Convert.ToDecimal(ov.OriginalHeight*fHeightScale));
                }
                else
                {
                    fHeightScale = Convert.ToSingle(_udAbsoluteHeightScale.Value)/ov.OriginalHeight;
                    if (_checkLockScaleRatio.Checked)
                    {
                        fWidthScale = fHeightScale*fScaleRatioX;
                        fDepthScale = fHeightScale*fScaleRatioZ;
                        _udAbsoluteDepthScale.SetValueSafe(Convert.ToDecimal(ov.OriginalDepth*fDepthScale));
                        _udAbsoluteWidthScale.SetValueSafe(Convert.ToDecimal(ov.OriginalWidth*fWidthScale));
                    }
                    else
                    {
                        // Width and depth factors fall back to 0 when the original size on that
                        // axis is 0.
                        fDepthScale = ov.OriginalDepth == 0.0
                                          ? 0.0f
                                          : Convert.ToSingle(_udAbsoluteDepthScale.Value)/ov.OriginalDepth;
                        fWidthScale = ov.OriginalWidth == 0.0
                                          ? 0.0f
                                          : Convert.ToSingle(_udAbsoluteWidthScale.Value)/ov.OriginalWidth;
                    }

                    // The relative fields are refreshed with the derived factors so both modes
                    // show the same scaling.
                    _udRelativeWidthScale.SetValueSafe(Convert.ToDecimal(fWidthScale));
                    _udRelativeDepthScale.SetValueSafe(Convert.ToDecimal(fDepthScale));
                    _udRelativeHeightScale.SetValueSafe(Convert.ToDecimal(fHeightScale));
                }

                // Packed with height scaling in Y when Y is up and in Z otherwise, matching
                // SetSelectedOverlay.
                if (Shared.Classes.Location.UpAxis == CoordinateSystemAxis.Y)
                {
                    ov.Scaling = new Vector3(fWidthScale, fHeightScale, fDepthScale);
                }
                else
                {
                    ov.Scaling = new Vector3(fWidthScale, fDepthScale, fHeightScale);
                }

                SetDirtyFlag(true);
                _ctrlViewer.Runtime.Render();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
            finally
            {
                this._bUpdatingValues = false;
            }
        }

        /// <summary>
        /// Bound to Click, not CheckedChanged, so setting the box from code in InitializeUi does
        /// not trigger it. The setting is stored at once and highlights are updated for the checked
        /// selected nodes.
        /// </summary>
        private void OnHighlightObjectsCheckClick(object sender, EventArgs e)
        {
            _settings.HighlightObjects = _checkHighlightObjects.Checked;
            this.SetHighlightsVisible(_checkHighlightObjects.Checked);
        }

        /// <summary>
        /// Colours the scaling rows (2 width, 3 depth, 4 height) when the scale-line box is checked
        /// and enabled, and the rotation rows (0 yaw, 1 pitch, 2 roll) when the orientation-line
        /// box is, picking the axis colour by up axis. It then shows or hides axes on the checked
        /// selected nodes, and returns early while fields are filled from code.
        /// </summary>
        private void OnUpdateCoordinateSystemCheckedChanged(object sender, EventArgs e)
        {
            if (_bUpdatingValues) return;

            if (_checkScaleLines.Enabled && _checkScaleLines.Checked)
            {
                _tloScaling.AddRowHighlighting(2, ColorAxisX);
                // With Y up, depth takes the Z colour and height the Y colour, the components the
                // scaling vector uses for them.
                _tloScaling.AddRowHighlighting(3, Shared.Classes.Location.UpAxis == CoordinateSystemAxis.Y ? ColorAxisZ : ColorAxisY);
                _tloScaling.AddRowHighlighting(4, Shared.Classes.Location.UpAxis == CoordinateSystemAxis.Y ? ColorAxisY : ColorAxisZ);
            }
            else
            {
                _tloScaling.RemoveRowHighlighting(2);
                _tloScaling.RemoveRowHighlighting(3);
                _tloScaling.RemoveRowHighlighting(4);
            }

            if (_checkOrientationLines.Enabled && _checkOrientationLines.Checked)
            {
                _tloRotation.AddRowHighlighting(0, ColorAxis2X);
                _tloRotation.AddRowHighlighting(1, Shared.Classes.Location.UpAxis == CoordinateSystemAxis.Y ? ColorAxis2Z : ColorAxis2Y);
                _tloRotation.AddRowHighlighting(2, Shared.Classes.Location.UpAxis == CoordinateSystemAxis.Y ? ColorAxis2Y : ColorAxis2Z);
            }
            else
            {
                _tloRotation.RemoveRowHighlighting(0);
                _tloRotation.RemoveRowHighlighting(1);
                _tloRotation.RemoveRowHighlighting(2);
            }

            this.SetHighlightBoxesVisible(_checkScaleLines.Checked || _checkOrientationLines.Checked,
                                          _checkScaleLines.Checked, _checkOrientationLines.Checked);
        }

        /// <summary>
        /// Opens the help form once, owned by this window; clicking again while it is open does
        /// nothing.
        /// </summary>
        private void OnRotationHelpBtnClick(object sender, EventArgs e)
        {
            if (this._formHelp == null)
            {
                this._formHelp = new OverlayOrientationHelpForm();
                this._formHelp.FormClosed += this.OnHelpFormClosed;
                this._formHelp.Show(this);
            }
        }

        /// <summary>
        /// Imports overlays. When the RuntimeConstants flag tested here is set, the import form is
        /// modeless, the overlay panel is disabled and OnOverlayImportFormClosed rebuilds the tree.
        /// Otherwise the modal dialog is awaited. If it reports ImportInfo, the tree is rebuilt
        /// with the view kept and the first imported overlay is selected.
        /// </summary>
        private void OnAddBtnClick(object sender, EventArgs e)
        {
            if (RuntimeConstants.IsRunningInFirefox)
            {
                if (this._formImportOverlay == null)
                {
                    this._formImportOverlay = new OverlayImportForm(_ctrlViewer, _svcOverlays);
                    this._formImportOverlay.FormClosed += OnOverlayImportFormClosed;
                    this._pnlOverlays.Enabled = false;
                    this._formImportOverlay.Show(this);
                }
            }
            else
            {
                var frmImportOverlay = new OverlayImportForm(_ctrlViewer, _svcOverlays);
                this.SaveExpanedState();
                frmImportOverlay.ShowDialog(this);

                if (frmImportOverlay.ImportInfo != null)
                {
                    SetDirtyFlag(true);
                    // Saved again after the dialog, so the rebuild keeps the expansion as it is
                    // now.
                    this.SaveExpanedState();
                    this.RefreshOverlayTree();
                    this.RestoreExpanedState(true);
                    if (frmImportOverlay.ImportInfo.Overlays != null && frmImportOverlay.ImportInfo.Overlays.Count > 0)
                    {
                        this.ExpandNodeAndSelectOverlay(frmImportOverlay.ImportInfo.Overlays[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Creates or reactivates the ground marker for each checked selected overlay node,
        /// skipping group nodes. Called when mouse positioning is switched on.
        /// </summary>
        private void OnGroupPositionEnter(object sender, EventArgs e)
        {
            foreach (IntelligentTreeNode tn in _tvOverlays.SelectedNodes)
            {
                if (tn.Checked)
                {
                    // Object Node?
                    var tag = tn.Tag as OverlayTreeNodeTag;
                    if (tag != null)
                    {
                        if (tag.GroundPositionHighlight == null)
                        {
                            tag.GroundPositionHighlight = GetGroundPositionHighlight(tag.Overlay);
                        }
                        else
                        {
                            tag.GroundPositionHighlight.Active = true;
                        }
                    }
                }
            }

            _ctrlViewer.Runtime.Render();
        }

        /// <summary>
        /// Disposes the ground markers of all overlay nodes two levels deep, but only when mouse
        /// positioning is off; while it is on, the markers stay.
        /// </summary>
        private void OnGroupPositionLeave(object sender, EventArgs e)
        {
            if (_checkMousePositioning.Checked) return;

            foreach (TreeNode tnBelow in _tvOverlays.Nodes)
            {
                foreach (TreeNode tn in tnBelow.Nodes)
                {
                    // Object Node?
                    var tag = tn.Tag as OverlayTreeNodeTag;
                    if (tag != null)
                    {
                        if (tag.GroundPositionHighlight != null)
                        {
                            tag.GroundPositionHighlight.Dispose();
                            tag.GroundPositionHighlight = null;
                        }
                    }
                }
            }
            _ctrlViewer.Runtime.Render();
        }

        private void OnRemoveBtnClick(object sender, EventArgs e)
        {
            RemoveSelectedNodes();
        }

        /// <summary>
        /// Clears all overlays after a Yes answer; ClearNodes has already marked the form dirty and
        /// rendered before this repeats both.
        /// </summary>
        private void OnClearBtnClick(object sender, EventArgs e)
        {
            var hret = TemplateMessageBox.ShowDialog(this, Resources.strClearOverlaysQuestionTitle,
                                                           Resources.strClearOverlaysQuestion,
                                                           SystemIcons.Question,
                                                           MessageBoxButtons.YesNo,
                                                           null,
                                                           null,
                                                           true);

            if (hret == DialogResult.Yes)
            {
                ClearNodes();

                SetDirtyFlag(true);
                _ctrlViewer.Runtime.Render();
            }
        }

        /// <summary>
        /// Saves the user overlays through OverlaySaver and returns its result. When the project is
        /// being saved, the path is the project's overlays_user folder; otherwise null is passed.
        /// Only OK clears the dirty flag. Without an overlay service nothing is saved and OK is
        /// returned.
        /// </summary>
        protected internal override DialogResult SaveSettings(bool bSavingProject)
        {
            var ret = DialogResult.OK;
            if (_svcOverlays != null)
            {
                var strPath = !bSavingProject ? null : Path.Combine(GetProjectPath(false), "overlays_user");
                var os = new OverlaySaver(this, _svcOverlays, strPath);
                ret = os.Save();

                if (ret == DialogResult.OK)
                {
                    SetDirtyFlag(false);
                }
                return ret;
            }

            return ret;
        }

        private void OnSaveBtnClick(object sender, EventArgs e)
        {
            // Passes false, so OverlaySaver gets a null path rather than the project folder.
            this.SaveSettings(false);
        }

        /// <summary>
        /// Loads each chosen file as a user overlay file, stopping at the first error. The finally
        /// block rebuilds the tree and restores the view even after a cancel or error, and keeps
        /// the saved state for later restores.
        /// </summary>
        private void OnLoadBtnClick(object sender, EventArgs e)
        {
            try
            {
                var ofd = new OpenFileDialog();
                ofd.Filter = Resources.strOverlayLoadingFileFilter;
                ofd.Multiselect = true;

                if (ofd.ShowDialog(this) == DialogResult.OK)
                {
                    foreach (var s in ofd.FileNames)
                    {
                        this._svcOverlays.LoadUserCco(s);
                        SetDirtyFlag(true);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
            finally
            {
                this.SaveExpanedState();
                this.RefreshOverlayTree();
                this.RestoreExpanedState(false);
                _ctrlViewer.Runtime.Render();
            }
        }

        /// <summary>
        /// Changing the lock only changes which scale fields are enabled; the overlay is not
        /// rescaled until a field changes.
        /// </summary>
        private void OnLockScaleRatioCheckedChanged(object sender, EventArgs e)
        {
            this.OnScalingModeCheckedChanged(sender, e);
        }

        /// <summary>
        /// Unhooks and forgets the help form, so the next click opens a new one.
        /// </summary>
        private void OnHelpFormClosed(object sender, FormClosedEventArgs e)
        {
            if (this._formHelp != null)
            {
                this._formHelp.FormClosed -= this.OnHelpFormClosed;
                this._formHelp = null;
            }
        }

        /// <summary>
        /// Re-enables the overlay panel. When the import produced ImportInfo, it also marks the
        /// form dirty and rebuilds the tree with the view kept. The form reference is released
        /// last.
        /// </summary>
        private void OnOverlayImportFormClosed(object sender, FormClosedEventArgs e)
        {
            if (this._formImportOverlay != null)
            {
                this._formImportOverlay.FormClosed -= OnOverlayImportFormClosed;

                this._pnlOverlays.Enabled = true;

                if (this._formImportOverlay.ImportInfo != null)
                {
                    SetDirtyFlag(true);
                    this.SaveExpanedState();
                    this.RefreshOverlayTree();
                    this.RestoreExpanedState(true);
                }

                this._formImportOverlay = null;
            }
        }

        /// <summary>
        /// Turns off the runtime's use of the maximum collision distance while this window is
        /// docked visibly and a model is loaded. Otherwise it restores the value recorded in
        /// InitializeUi, or true when none was recorded.
        /// </summary>
        private void CheckOverlayCollisionDistance()
        {
            if (this._ctrlViewer.Runtime == null) return;

            if ((this.DockState != DockState.Hidden && this.DockState != DockState.Unknown) && _ctrlViewer.Runtime.IsModelLoaded)
            {
                this._ctrlViewer.Runtime.UseMaxCollisionDistanceForOverlays = false;
            }
            else
            {
                this._ctrlViewer.Runtime.UseMaxCollisionDistanceForOverlays = !this._bOldUseMaxCollisionDistanceForOverlays.HasValue
                                                                              || this._bOldUseMaxCollisionDistanceForOverlays.Value;
            }
        }

        /// <summary>
        /// Keeps the collision flag and the mouse listener in step with visibility. A hidden or
        /// unknown state unregisters the listener. Any visible state registers it when a model is
        /// loaded, and rebuilds the tree with the view kept.
        /// </summary>
        private void OnDockStateChanged(object sender, EventArgs e)
        {
            try
            {
                this.CheckOverlayCollisionDistance();

                DockState dsNew = this.DockState;
                if (dsNew == DockState.Hidden || dsNew == DockState.Unknown)
                {
                    if (this._ctrlViewer != null)
                    {
                        this._ctrlViewer.UnregisterPermanentToolListener(this);
                    }
                }
                else
                {
                    if (this._ctrlViewer != null)
                    {
                        if (this._ctrlViewer.Runtime.IsModelLoaded)
                        {
                            this._ctrlViewer.RegisterPermanentToolListener(this);
                        }
                    }

                    if (this._svcOverlays != null)
                    {
                        this.SaveExpanedState();
                        this.RefreshOverlayTree();
                        this.RestoreExpanedState(true);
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
        /// Cancels the menu when nothing is selected. bOverlay is true only for exactly one
        /// selected overlay node. Rename needs exactly one node, Remove is always enabled, Jump and
        /// Instantiate need one overlay node, and shape export needs one node that is not an
        /// overlay.
        /// </summary>
        private void OnContextMenuOpening(object sender, CancelEventArgs e)
        {
            try
            {
                if (_tvOverlays.SelectedNode == null)
                {
                    e.Cancel = true;
                    return;
                }

                var iSelCount = _tvOverlays.SelectedNodes.Count;
                bool bOverlay = _tvOverlays.SelectedNode.Tag is OverlayTreeNodeTag && iSelCount == 1;

                _miRename.Enabled = (iSelCount == 1 && (bOverlay || !bOverlay));
                _miRemove.Enabled = bOverlay || !bOverlay;
                _miInstantiate.Enabled = iSelCount == 1 & bOverlay;
                _miJump.Enabled = iSelCount == 1 & bOverlay;
                _miShapeExport.Enabled = iSelCount == 1 && !bOverlay;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        private void OnRemoveItemClick(object sender, EventArgs e)
        {
            RemoveSelectedNodes();
        }

        /// <summary>
        /// Same rule as F2: editing starts only for overlay and group nodes.
        /// </summary>
        private void OnRenameItemClick(object sender, EventArgs e)
        {
            if (_tvOverlays.SelectedNode != null)
            {
                if ((_tvOverlays.SelectedNode.Tag is OverlayTreeNodeTag)
                    || (_tvOverlays.SelectedNode.Tag is PrototypeTreeNodeTag))
                {
                    _tvOverlays.SelectedNode.BeginEdit();
                }
            }
        }

        /// <summary>
        /// Flies the camera to the selected overlay's bounding box; group nodes are ignored.
        /// </summary>
        private void OnJumpItemClick(object sender, EventArgs e)
        {
            try
            {
                if (_tvOverlays.SelectedNode != null && _tvOverlays.SelectedNode.Tag is OverlayTreeNodeTag)
                {
                    var tag = (OverlayTreeNodeTag)_tvOverlays.SelectedNode.Tag;
                    _svcFlight.NavigateTo(tag.Overlay.BoundingBox, null);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Creates a new instance of the selected overlay, or of the first overlay in a selected
        /// group. The name is the prototype name, an underscore and the instance count plus one, so
        /// a prototype Tree with 3 instances gives Tree_4. The copy is placed in front of the
        /// camera, the tree is rebuilt with the view kept, and the new node is selected.
        /// </summary>
        private void OnInstantiateItemClick(object sender, EventArgs e)
        {
            try
            {

                var tag = _tvOverlays.SelectedNode.Tag as OverlayTreeNodeTag;
                if (tag == null)
                {
                    // For a group node, the first child's tag serves as the template.
                    tag = (OverlayTreeNodeTag)_tvOverlays.SelectedNode.Nodes[0].Tag;
                }

                this.SaveExpanedState();

                var ov = this._svcOverlays.CreateNewInstance(tag.Overlay.PrototypeName + "_" +
                                                             (tag.Overlay.Prototype.OverlayInstanceCount + 1)
                                                             , tag.Overlay);

                ov.Position = GetOverlayPositionOnScreen(_ctrlViewer.Runtime, ov);

                this.RefreshOverlayTree();
                this.RestoreExpanedState(true);

                SetSelection(ov);

                SetDirtyFlag(true);
                _ctrlViewer.Runtime.Render();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Writes the selected group's prototype to a shapefile the user chooses and confirms
        /// success. Other nodes and a cancelled dialog do nothing.
        /// </summary>
        private void OnShapeExportItemClick(object sender, EventArgs e)
        {
            try
            {
                if (_tvOverlays.SelectedNode == null || !(_tvOverlays.SelectedNode.Tag is PrototypeTreeNodeTag))
                {
                    return;
                }

                var tag = (PrototypeTreeNodeTag)_tvOverlays.SelectedNode.Tag;

                var sfd = new SaveFileDialog();
                sfd.Filter = @"Shapefile (*.shp)|*.shp";
                sfd.DefaultExt = @".shp";

                if (tag.Prototype != null && sfd.ShowDialog(this) == DialogResult.OK)
                {
                    this._svcOverlays.SaveToShape(tag.Prototype, sfd.FileName);

                    TemplateMessageBox.ShowDialog(this, Resources.strSuccess,
                        Resources.strOverlaysSavedCustom,
                        SystemIcons.Information, MessageBoxButtons.OK,
                        null,
                        null,
                        true);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        #endregion

        #region IToolMouseListener Members

        /// <param name="bCancelEvent">Gibt an, ob die Durchleitung des Ereignisses abgebrochen werden soll -> das nachfolgende Werkzeug wird nicht mehr aufgerufen</param>
        public void OnRenderControlMouseDown(MouseEventArgs args, out bool bCancelEvent)
        {
            // Prepares a possible drag when mouse positioning is checked and an overlay node is
            // selected. A left or right press on an overlay that has a node selects it and cancels
            // the event for later tools. _ovMoving becomes the overlay hit if it has a node,
            // otherwise null.
            bCancelEvent = false;

            // If stream tool active but this tool also, this function would also be called.
            this._bDoMoveOverlay = true;
            if (_checkMousePositioning.Checked)
            {
                if (args.Button == MouseButtons.Left || args.Button == MouseButtons.Right)
                {
                    var tag = this._tvOverlays.SelectedNode != null
                                  ? this._tvOverlays.SelectedNode.Tag as OverlayTreeNodeTag
                                  : null;
                    if (tag != null)
                    {
                        var ov = this._svcOverlays.GetOverlayAtPosition(args.X, args.Y);
                        if (ov != null)
                        {
                            var tn = FindNodeWithOverlay(ov);
                            if (tn != null)
                            {
                                // Tags are compared by reference. The hit node carries a different
                                // tag when another overlay was clicked, and that press then only
                                // selects.
                                if (tn.Tag != tag)
                                {
                                    _bDoMoveOverlay = false;
                                }
                                this._tvOverlays.SelectedNode = tn;
                                tn.Parent.Expand();
                                bCancelEvent = true;
                            }

                            this._ptMouseStart = Cursor.Position;
                        }
                        // FindNodeWithOverlay returns null for a null overlay, so a press on empty
                        // space clears _ovMoving.
                        this._ovMoving = FindNodeWithOverlay(ov) != null ? ov : null;
                    }
                    else
                    {
                        this._ovMoving = null;
                    }
                }
            }
        }

        /// <param name="bCancelEvent">Gibt an, ob die Durchleitung des Ereignisses abgebrochen werden soll -> das nachfolgende Werkzeug wird nicht mehr aufgerufen</param>
        public void OnRenderControlMouseMove(MouseEventArgs args, out bool bCancelEvent)
        {
            // Drags _ovMoving while a left or right button is held and the press allowed moving.
            // The first move enters move mode and sets up the plane and offset. Each later move,
            // at most once per 30 ms, puts the overlay where the pick ray meets the plane plus the
            // offset and refreshes the position fields. These moves cancel the event, and all but
            // throttled ones mark the form dirty.
            bCancelEvent = false;

            if (args.Button == MouseButtons.Left || args.Button == MouseButtons.Right)
            {
                if (this._ovMoving != null && _bDoMoveOverlay)
                {
                    if (!this._bMoveMode)
                    {
                        bCancelEvent = true;
                        this._bMoveMode = true;
                        Cursor.Hide();
                        // The cursor is hidden and pinned back to where the button went down.
                        Cursor.Position = this._ptMouseStart;

                        this._iLastOverlayMovement = Environment.TickCount;

                        // Forward is the camera direction flattened into the model's X-Z plane;
                        // right is its cross product with camera up.
                        var vecFwdNorm = new Vector3(this._ctrlViewer.Runtime.Camera.Direction.X, 0,
                                                     this._ctrlViewer.Runtime.Camera.Direction.Z);
                        vecFwdNorm.Normalize();
                        var vecRightNorm = Vector3.Cross(vecFwdNorm, this._ctrlViewer.Runtime.Camera.Up);
                        vecRightNorm.Normalize();

                        var vecStart = this._ovMoving.Position.Model;

                        Vector3 vecEnd;
                        // With the left button, the plane contains camera up and right, so the
                        // overlay moves up, down and sideways. With the right button, it contains
                        // flattened forward and right, so the overlay moves forward, back and
                        // sideways.
                        if (args.Button == MouseButtons.Left)
                        {
                            vecEnd = vecStart + this._ctrlViewer.Runtime.Camera.Up;
                        }
                        else
                        {
                            vecEnd = vecStart + vecFwdNorm;
                        }

                        var vecRight = vecStart + vecRightNorm;

                        // Plane through the three points start, end and start plus right.
                        this._plnMovement = new Plane(vecStart, vecEnd, vecRight);

                        var ray = this._ctrlViewer.Runtime.Model.GetPickRay(args.X, args.Y);
                        float fMouseDist;
                        bool bMouseDistSuccess = ray.Intersects(ref this._plnMovement, out fMouseDist);

                        // A second ray from the same origin points at the overlay's position; the
                        // plane hits of both rays yield the offset.
                        vecFwdNorm = this._ovMoving.Position.Model - ray.Position;
                        vecFwdNorm.Normalize();
                        var rayMid = new Ray(ray.Position, vecFwdNorm);

                        var fOverlayDist = 0f;
                        bool bOverlayDistSuccess = rayMid.Intersects(ref this._plnMovement, out fOverlayDist);

                        // The offset is updated only when both rays hit the plane; otherwise the
                        // value from an earlier drag stays in use.
                        if (bMouseDistSuccess && bOverlayDistSuccess)
                        {
                            vecFwdNorm = ray.Direction;
                            vecFwdNorm.Normalize();
                            // v1 and v2 each take the ray origin minus the direction times the hit
                            // distance, and their difference becomes the offset.
                            var v1 = ray.Position - (vecFwdNorm*fMouseDist);

                            vecFwdNorm = rayMid.Direction;
                            vecFwdNorm.Normalize();
                            var v2 = rayMid.Position - (vecFwdNorm*fOverlayDist);

                            this._vecMovementOffset = v1 - v2;
                        }
                    }
                    else
                    {
                        bCancelEvent = true;
                        // Throttle: with the last step at tick 1000, a move at 1025 is skipped and
                        // one at 1031 is applied.
                        if ((Environment.TickCount - this._iLastOverlayMovement) < 30) return;

                        this._iLastOverlayMovement = Environment.TickCount;

                        var ray = this._ctrlViewer.Runtime.Model.GetPickRay(args.X, args.Y);
                        float fHitDist;
                        // Without a hit, for example with a ray parallel to the plane, the overlay
                        // stays where it is, but the fields are still refreshed.
                        if (ray.Intersects(ref this._plnMovement, out fHitDist))
                        {
                            var vec = ray.Direction;
                            vec.Normalize();
                            var vecNewPosition = ray.Position + (vec*fHitDist) + this._vecMovementOffset;
                            this._ovMoving.Position = new Location(vecNewPosition);
                        }
                        _ctrlViewer.Runtime.Render();

                        // The fields are refreshed under the guard, so the drag is not written
                        // back a second time through OnOverlayParameterValueChanged.
                        _bUpdatingValues = true;

                        SetUpDownValue(_udEasting, this._ovMoving.Position.Geo.X);
                        SetUpDownValue(_udNorthing, this._ovMoving.Position.Geo.Y);
                        SetUpDownValue(_udHeight, this._ovMoving.Position.Geo.Z);

                        _bUpdatingValues = false;
                    }

                    SetDirtyFlag(true);
                }
            }
        }

        /// <param name="bCancelEvent">Gibt an, ob die Durchleitung des Ereignisses abgebrochen werden soll -> das nachfolgende Werkzeug wird nicht mehr aufgerufen</param>
        public void OnRenderControlMouseUp(MouseEventArgs args, bool bMouseMovedAfterDown, out bool bCancelEvent)
        {
            // Ends a drag on button release. The cursor is shown again and the event cancelled
            // only if move mode began, and _ovMoving is cleared. Otherwise, a left click without
            // movement on an overlay selects it in the tree and cancels the event.
            bCancelEvent = false;

            if (args.Button == MouseButtons.Left || args.Button == MouseButtons.Right)
            {
                if (_ovMoving != null)
                {
                    if (this._bMoveMode)
                    {
                        Cursor.Show();
                        bCancelEvent = true;
                        this._bMoveMode = false;
                    }

                    this._ovMoving = null;
                    return;
                }
            }

            // If an overlay was clicked, select the overlay in the tree view
            if (!bMouseMovedAfterDown
                && args.Button == MouseButtons.Left)
            {
                if (this._svcOverlays != null)
                {
                    var ov = this._svcOverlays.GetOverlayAtPosition(args.X, args.Y);
                    if (ov != null)
                    {
                        this.SetSelection(ov);
                        bCancelEvent = true;
                    }
                }
            }
        }

        /// <summary>
        /// Selects the node of a user-kind overlay, expands its group and shows this window,
        /// docking it back through ShowHint when it is hidden. Returns false for null, non-user
        /// overlays or overlays without a node.
        /// </summary>
        public bool SetSelection(Overlay ov)
        {
            if (ov != null && ov.Kind == Overlay.OverlayKind.User)
            {
                var tn = FindNodeWithOverlay(ov);
                if (tn != null)
                {
                    tn.Parent.Expand();
                    this._tvOverlays.SelectedNode = tn;
                    tn.EnsureVisible();
                    if (this.DockState == DockState.Hidden && this.DockPanel != null)
                    {
                        this.Show(this._ctrlViewer.DockMainPanel, this.ShowHint);
                    }
                    else
                    {
                        this.Show(this._ctrlViewer.DockMainPanel);
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With no button pressed, hovering over a user overlay cancels the event and sets the hand
        /// cursor on the render control.
        /// </summary>
        public void OnRenderControlMouseMoveIntermittent(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;

            try
            {
                if (args.Button == MouseButtons.None && this._svcOverlays != null)
                {
                    var ov = this._svcOverlays.GetOverlayAtPosition(args.X, args.Y);
                    if (ov != null && ov.Kind == Overlay.OverlayKind.User)
                    {
                        bCancelEvent = true;
                    }
                }

                if (bCancelEvent)
                {
                    this._ctrlViewer.RenderControl.Cursor = Cursors.Hand;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Cancelled whenever _ovMoving is set, which lasts from a press on an overlay until mouse
        /// up.
        /// </summary>
        public void OnRenderControlMouseWheel(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = this._ovMoving != null;
        }

        public void OnRenderControlMouseDoubleClick(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        /// <summary>
        /// Unchecking mouse positioning raises its CheckedChanged handler, which removes the row
        /// colours, markers and notification bar.
        /// </summary>
        public void OnMouseListenerUnregistered()
        {
            _checkMousePositioning.Checked = false;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Disposes the designer container and its components before the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #endregion Dispose

        #region Designer

        /// <summary>
        /// Designer container that owns the context menu and tooltip; it is disposed in Dispose.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Shown by a right-click on a tree node; its Opening handler sets the item states.
        /// </summary>
        private ContextMenuStrip _cmOverlays;
        private ToolTip _ttButtons;
        /// <summary>
        /// Enabled only for a single overlay node.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem _miJump;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        /// <summary>
        /// Enabled whenever exactly one node is selected.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem _miRename;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        /// <summary>
        /// Enabled whenever the menu opens.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem _miRemove;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        /// <summary>
        /// Enabled only for a single overlay node.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem _miInstantiate;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        /// <summary>
        /// Enabled only for a single node that is not an overlay, that is, a prototype group.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem _miShapeExport;

        /// <summary>
        /// Designer-generated layout. Every numeric field raises OnOverlayParameterValueChanged,
        /// and both line boxes raise OnUpdateCoordinateSystemCheckedChanged. Only the relative
        /// scale radio has a CheckedChanged handler, which fires whichever radio is picked. Both
        /// line boxes start checked and relative mode starts selected. The constructor replaces the
        /// position limits set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OverlayForm));
            this._cmOverlays = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._miJump = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this._miRename = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this._miRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this._miInstantiate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this._miShapeExport = new System.Windows.Forms.ToolStripMenuItem();
            this._ttButtons = new System.Windows.Forms.ToolTip(this.components);
            this._btnAdd = new System.Windows.Forms.Button();
            this._btnRemove = new System.Windows.Forms.Button();
            this._btnClear = new System.Windows.Forms.Button();
            this._btnSave = new System.Windows.Forms.Button();
            this._btnLoad = new System.Windows.Forms.Button();
            this._tabsOperations = new System.Windows.Forms.TabControl();
            this._tabPosition = new System.Windows.Forms.TabPage();
            this._btnSetOnModel = new System.Windows.Forms.Button();
            this._tloPosition = new System.Windows.Forms.HighlightableTableLayoutPanel();
            this._lblEasting = new System.Windows.Forms.Label();
            this._lblNorthing = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this._lblHeight = new System.Windows.Forms.Label();
            this._udHeight = new System.Windows.Forms.NumericUpDown();
            this._udEasting = new System.Windows.Forms.NumericUpDown();
            this._udNorthing = new System.Windows.Forms.NumericUpDown();
            this._checkMousePositioning = new System.Windows.Forms.CheckBox();
            this._tabOrientation = new System.Windows.Forms.TabPage();
            this._btnRotationHelp = new System.Windows.Forms.Button();
            this._checkOrientationLines = new System.Windows.Forms.CheckBox();
            this._tloRotation = new System.Windows.Forms.HighlightableTableLayoutPanel();
            this._lblYaw = new System.Windows.Forms.Label();
            this._udYaw = new System.Windows.Forms.NumericUpDown();
            this._lblDegreesRoll = new System.Windows.Forms.Label();
            this._lblPitch = new System.Windows.Forms.Label();
            this._lblDegreesPitch = new System.Windows.Forms.Label();
            this._udPitch = new System.Windows.Forms.NumericUpDown();
            this._lblDegreesYaw = new System.Windows.Forms.Label();
            this._lblRoll = new System.Windows.Forms.Label();
            this._udRoll = new System.Windows.Forms.NumericUpDown();
            this._tabScaling = new System.Windows.Forms.TabPage();
            this._tloScaling = new System.Windows.Forms.HighlightableTableLayoutPanel();
            this._checkScaleLines = new System.Windows.Forms.CheckBox();
            this._lblWidthScale = new System.Windows.Forms.Label();
            this._lblDepthScale = new System.Windows.Forms.Label();
            this._udRelativeHeightScale = new System.Windows.Forms.NumericUpDown();
            this._lblHeightScale = new System.Windows.Forms.Label();
            this._udRelativeDepthScale = new System.Windows.Forms.NumericUpDown();
            this._udRelativeWidthScale = new System.Windows.Forms.NumericUpDown();
            this._radioRelativeScale = new System.Windows.Forms.RadioButton();
            this._radioAbsoluteScale = new System.Windows.Forms.RadioButton();
            this._udAbsoluteWidthScale = new System.Windows.Forms.NumericUpDown();
            this._udAbsoluteDepthScale = new System.Windows.Forms.NumericUpDown();
            this._udAbsoluteHeightScale = new System.Windows.Forms.NumericUpDown();
            this._checkLockScaleRatio = new System.Windows.Forms.CheckBox();
            this._pnlOverlays = new System.Windows.Forms.Panel();
            this._tvOverlays = new System.Windows.Forms.IntelligentTreeView();
            this._tloDisplayOptions = new System.Windows.Forms.HighlightableTableLayoutPanel();
            this._checkHighlightObjects = new System.Windows.Forms.CheckBox();
            this._floButtons = new System.Windows.Forms.FlowLayoutPanel();
            this._pnlContent.SuspendLayout();
            this._cmOverlays.SuspendLayout();
            this._tabsOperations.SuspendLayout();
            this._tabPosition.SuspendLayout();
            this._tloPosition.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._udHeight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udEasting)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udNorthing)).BeginInit();
            this._tabOrientation.SuspendLayout();
            this._tloRotation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._udYaw)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udPitch)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udRoll)).BeginInit();
            this._tabScaling.SuspendLayout();
            this._tloScaling.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._udRelativeHeightScale)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udRelativeDepthScale)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udRelativeWidthScale)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udAbsoluteWidthScale)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udAbsoluteDepthScale)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udAbsoluteHeightScale)).BeginInit();
            this._pnlOverlays.SuspendLayout();
            this._tloDisplayOptions.SuspendLayout();
            this._floButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // _lblDescription
            // 
            resources.ApplyResources(this._lblDescription, "_lblDescription");
            this._hlpProvider.SetHelpKeyword(this._lblDescription, resources.GetString("_lblDescription.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblDescription, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblDescription.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblDescription, resources.GetString("_lblDescription.HelpString"));
            this._hlpProvider.SetShowHelp(this._lblDescription, ((bool)(resources.GetObject("_lblDescription.ShowHelp"))));
            this._ttButtons.SetToolTip(this._lblDescription, resources.GetString("_lblDescription.ToolTip"));
            this._ttControls.SetToolTip(this._lblDescription, resources.GetString("_lblDescription.ToolTip1"));
            // 
            // _lblTitle
            // 
            resources.ApplyResources(this._lblTitle, "_lblTitle");
            this._hlpProvider.SetHelpKeyword(this._lblTitle, resources.GetString("_lblTitle.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblTitle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblTitle.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblTitle, resources.GetString("_lblTitle.HelpString"));
            this._hlpProvider.SetShowHelp(this._lblTitle, ((bool)(resources.GetObject("_lblTitle.ShowHelp"))));
            this._ttButtons.SetToolTip(this._lblTitle, resources.GetString("_lblTitle.ToolTip"));
            this._ttControls.SetToolTip(this._lblTitle, resources.GetString("_lblTitle.ToolTip1"));
            // 
            // _hlpProvider
            // 
            resources.ApplyResources(this._hlpProvider, "_hlpProvider");
            // 
            // _pnlContent
            // 
            resources.ApplyResources(this._pnlContent, "_pnlContent");
            this._pnlContent.Controls.Add(this._tabsOperations);
            this._pnlContent.Controls.Add(this._pnlOverlays);
            this._hlpProvider.SetHelpKeyword(this._pnlContent, resources.GetString("_pnlContent.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._pnlContent, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlContent.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._pnlContent, resources.GetString("_pnlContent.HelpString"));
            this._hlpProvider.SetShowHelp(this._pnlContent, ((bool)(resources.GetObject("_pnlContent.ShowHelp"))));
            this._ttButtons.SetToolTip(this._pnlContent, resources.GetString("_pnlContent.ToolTip"));
            this._ttControls.SetToolTip(this._pnlContent, resources.GetString("_pnlContent.ToolTip1"));
            // 
            // _cmOverlays
            // 
            resources.ApplyResources(this._cmOverlays, "_cmOverlays");
            this._hlpProvider.SetHelpKeyword(this._cmOverlays, resources.GetString("_cmOverlays.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._cmOverlays, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cmOverlays.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._cmOverlays, resources.GetString("_cmOverlays.HelpString"));
            this._cmOverlays.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._miJump,
            this.toolStripMenuItem1,
            this._miRename,
            this.toolStripMenuItem2,
            this._miRemove,
            this.toolStripMenuItem3,
            this._miInstantiate,
            this.toolStripMenuItem4,
            this._miShapeExport});
            this._cmOverlays.Name = "_cmOverlays";
            this._hlpProvider.SetShowHelp(this._cmOverlays, ((bool)(resources.GetObject("_cmOverlays.ShowHelp"))));
            this._ttButtons.SetToolTip(this._cmOverlays, resources.GetString("_cmOverlays.ToolTip"));
            this._ttControls.SetToolTip(this._cmOverlays, resources.GetString("_cmOverlays.ToolTip1"));
            this._cmOverlays.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuOpening);
            // 
            // _miJump
            // 
            resources.ApplyResources(this._miJump, "_miJump");
            this._miJump.Name = "_miJump";
            this._miJump.Click += new System.EventHandler(this.OnJumpItemClick);
            // 
            // toolStripMenuItem1
            // 
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            // 
            // _miRename
            // 
            resources.ApplyResources(this._miRename, "_miRename");
            this._miRename.Name = "_miRename";
            this._miRename.Click += new System.EventHandler(this.OnRenameItemClick);
            // 
            // toolStripMenuItem2
            // 
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            // 
            // _miRemove
            // 
            resources.ApplyResources(this._miRemove, "_miRemove");
            this._miRemove.Name = "_miRemove";
            this._miRemove.Click += new System.EventHandler(this.OnRemoveItemClick);
            // 
            // toolStripMenuItem3
            // 
            resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            // 
            // _miInstantiate
            // 
            resources.ApplyResources(this._miInstantiate, "_miInstantiate");
            this._miInstantiate.Name = "_miInstantiate";
            this._miInstantiate.Click += new System.EventHandler(this.OnInstantiateItemClick);
            // 
            // toolStripMenuItem4
            // 
            resources.ApplyResources(this.toolStripMenuItem4, "toolStripMenuItem4");
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            // 
            // _miShapeExport
            // 
            resources.ApplyResources(this._miShapeExport, "_miShapeExport");
            this._miShapeExport.Name = "_miShapeExport";
            this._miShapeExport.Click += new System.EventHandler(this.OnShapeExportItemClick);
            // 
            // _btnAdd
            // 
            resources.ApplyResources(this._btnAdd, "_btnAdd");
            this._hlpProvider.SetHelpKeyword(this._btnAdd, resources.GetString("_btnAdd.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._btnAdd, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnAdd.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._btnAdd, resources.GetString("_btnAdd.HelpString"));
            this._btnAdd.Name = "_btnAdd";
            this._hlpProvider.SetShowHelp(this._btnAdd, ((bool)(resources.GetObject("_btnAdd.ShowHelp"))));
            this._ttControls.SetToolTip(this._btnAdd, resources.GetString("_btnAdd.ToolTip"));
            this._ttButtons.SetToolTip(this._btnAdd, resources.GetString("_btnAdd.ToolTip1"));
            this._btnAdd.UseVisualStyleBackColor = true;
            this._btnAdd.Click += new System.EventHandler(this.OnAddBtnClick);
            // 
            // _btnRemove
            // 
            resources.ApplyResources(this._btnRemove, "_btnRemove");
            this._hlpProvider.SetHelpKeyword(this._btnRemove, resources.GetString("_btnRemove.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._btnRemove, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnRemove.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._btnRemove, resources.GetString("_btnRemove.HelpString"));
            this._btnRemove.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigateMinus16;
            this._btnRemove.Name = "_btnRemove";
            this._hlpProvider.SetShowHelp(this._btnRemove, ((bool)(resources.GetObject("_btnRemove.ShowHelp"))));
            this._ttControls.SetToolTip(this._btnRemove, resources.GetString("_btnRemove.ToolTip"));
            this._ttButtons.SetToolTip(this._btnRemove, resources.GetString("_btnRemove.ToolTip1"));
            this._btnRemove.UseVisualStyleBackColor = true;
            this._btnRemove.Click += new System.EventHandler(this.OnRemoveBtnClick);
            // 
            // _btnClear
            // 
            resources.ApplyResources(this._btnClear, "_btnClear");
            this._hlpProvider.SetHelpKeyword(this._btnClear, resources.GetString("_btnClear.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._btnClear, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnClear.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._btnClear, resources.GetString("_btnClear.HelpString"));
            this._btnClear.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigateCross16;
            this._btnClear.Name = "_btnClear";
            this._hlpProvider.SetShowHelp(this._btnClear, ((bool)(resources.GetObject("_btnClear.ShowHelp"))));
            this._ttControls.SetToolTip(this._btnClear, resources.GetString("_btnClear.ToolTip"));
            this._ttButtons.SetToolTip(this._btnClear, resources.GetString("_btnClear.ToolTip1"));
            this._btnClear.UseVisualStyleBackColor = true;
            this._btnClear.Click += new System.EventHandler(this.OnClearBtnClick);
            // 
            // _btnSave
            // 
            resources.ApplyResources(this._btnSave, "_btnSave");
            this._hlpProvider.SetHelpKeyword(this._btnSave, resources.GetString("_btnSave.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._btnSave, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnSave.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._btnSave, resources.GetString("_btnSave.HelpString"));
            this._btnSave.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgSave16;
            this._btnSave.Name = "_btnSave";
            this._hlpProvider.SetShowHelp(this._btnSave, ((bool)(resources.GetObject("_btnSave.ShowHelp"))));
            this._ttControls.SetToolTip(this._btnSave, resources.GetString("_btnSave.ToolTip"));
            this._ttButtons.SetToolTip(this._btnSave, resources.GetString("_btnSave.ToolTip1"));
            this._btnSave.UseVisualStyleBackColor = true;
            this._btnSave.Click += new System.EventHandler(this.OnSaveBtnClick);
            // 
            // _btnLoad
            // 
            resources.ApplyResources(this._btnLoad, "_btnLoad");
            this._hlpProvider.SetHelpKeyword(this._btnLoad, resources.GetString("_btnLoad.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._btnLoad, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnLoad.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._btnLoad, resources.GetString("_btnLoad.HelpString"));
            this._btnLoad.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgLoad16;
            this._btnLoad.Name = "_btnLoad";
            this._hlpProvider.SetShowHelp(this._btnLoad, ((bool)(resources.GetObject("_btnLoad.ShowHelp"))));
            this._ttControls.SetToolTip(this._btnLoad, resources.GetString("_btnLoad.ToolTip"));
            this._ttButtons.SetToolTip(this._btnLoad, resources.GetString("_btnLoad.ToolTip1"));
            this._btnLoad.UseVisualStyleBackColor = true;
            this._btnLoad.Click += new System.EventHandler(this.OnLoadBtnClick);
            // 
            // _tabsOperations
            // 
            resources.ApplyResources(this._tabsOperations, "_tabsOperations");
            this._tabsOperations.Controls.Add(this._tabPosition);
            this._tabsOperations.Controls.Add(this._tabOrientation);
            this._tabsOperations.Controls.Add(this._tabScaling);
            this._hlpProvider.SetHelpKeyword(this._tabsOperations, resources.GetString("_tabsOperations.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tabsOperations, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tabsOperations.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tabsOperations, resources.GetString("_tabsOperations.HelpString"));
            this._tabsOperations.Name = "_tabsOperations";
            this._tabsOperations.SelectedIndex = 0;
            this._hlpProvider.SetShowHelp(this._tabsOperations, ((bool)(resources.GetObject("_tabsOperations.ShowHelp"))));
            this._ttButtons.SetToolTip(this._tabsOperations, resources.GetString("_tabsOperations.ToolTip"));
            this._ttControls.SetToolTip(this._tabsOperations, resources.GetString("_tabsOperations.ToolTip1"));
            // 
            // _tabPosition
            // 
            resources.ApplyResources(this._tabPosition, "_tabPosition");
            this._tabPosition.Controls.Add(this._btnSetOnModel);
            this._tabPosition.Controls.Add(this._tloPosition);
            this._tabPosition.Controls.Add(this._checkMousePositioning);
            this._hlpProvider.SetHelpKeyword(this._tabPosition, resources.GetString("_tabPosition.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tabPosition, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tabPosition.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tabPosition, resources.GetString("_tabPosition.HelpString"));
            this._tabPosition.Name = "_tabPosition";
            this._hlpProvider.SetShowHelp(this._tabPosition, ((bool)(resources.GetObject("_tabPosition.ShowHelp"))));
            this._ttControls.SetToolTip(this._tabPosition, resources.GetString("_tabPosition.ToolTip"));
            this._ttButtons.SetToolTip(this._tabPosition, resources.GetString("_tabPosition.ToolTip1"));
            this._tabPosition.UseVisualStyleBackColor = true;
            // 
            // _btnSetOnModel
            // 
            resources.ApplyResources(this._btnSetOnModel, "_btnSetOnModel");
            this._hlpProvider.SetHelpKeyword(this._btnSetOnModel, resources.GetString("_btnSetOnModel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._btnSetOnModel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnSetOnModel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._btnSetOnModel, resources.GetString("_btnSetOnModel.HelpString"));
            this._btnSetOnModel.Name = "_btnSetOnModel";
            this._hlpProvider.SetShowHelp(this._btnSetOnModel, ((bool)(resources.GetObject("_btnSetOnModel.ShowHelp"))));
            this._ttControls.SetToolTip(this._btnSetOnModel, resources.GetString("_btnSetOnModel.ToolTip"));
            this._ttButtons.SetToolTip(this._btnSetOnModel, resources.GetString("_btnSetOnModel.ToolTip1"));
            this._btnSetOnModel.UseVisualStyleBackColor = true;
            this._btnSetOnModel.Click += new System.EventHandler(this.OnSetOnModelBtnClick);
            // 
            // _tloPosition
            // 
            resources.ApplyResources(this._tloPosition, "_tloPosition");
            this._tloPosition.Controls.Add(this._lblEasting, 0, 0);
            this._tloPosition.Controls.Add(this._lblNorthing, 0, 1);
            this._tloPosition.Controls.Add(this.label3, 2, 2);
            this._tloPosition.Controls.Add(this._lblHeight, 0, 2);
            this._tloPosition.Controls.Add(this._udHeight, 1, 2);
            this._tloPosition.Controls.Add(this._udEasting, 1, 0);
            this._tloPosition.Controls.Add(this._udNorthing, 1, 1);
            this._hlpProvider.SetHelpKeyword(this._tloPosition, resources.GetString("_tloPosition.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tloPosition, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tloPosition.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tloPosition, resources.GetString("_tloPosition.HelpString"));
            this._tloPosition.Name = "_tloPosition";
            this._hlpProvider.SetShowHelp(this._tloPosition, ((bool)(resources.GetObject("_tloPosition.ShowHelp"))));
            this._ttButtons.SetToolTip(this._tloPosition, resources.GetString("_tloPosition.ToolTip"));
            this._ttControls.SetToolTip(this._tloPosition, resources.GetString("_tloPosition.ToolTip1"));
            // 
            // _lblEasting
            // 
            resources.ApplyResources(this._lblEasting, "_lblEasting");
            this._lblEasting.BackColor = System.Drawing.Color.Transparent;
            this._hlpProvider.SetHelpKeyword(this._lblEasting, resources.GetString("_lblEasting.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblEasting, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblEasting.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblEasting, resources.GetString("_lblEasting.HelpString"));
            this._lblEasting.Name = "_lblEasting";
            this._hlpProvider.SetShowHelp(this._lblEasting, ((bool)(resources.GetObject("_lblEasting.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblEasting, resources.GetString("_lblEasting.ToolTip"));
            this._ttButtons.SetToolTip(this._lblEasting, resources.GetString("_lblEasting.ToolTip1"));
            // 
            // _lblNorthing
            // 
            resources.ApplyResources(this._lblNorthing, "_lblNorthing");
            this._lblNorthing.BackColor = System.Drawing.Color.Transparent;
            this._hlpProvider.SetHelpKeyword(this._lblNorthing, resources.GetString("_lblNorthing.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblNorthing, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblNorthing.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblNorthing, resources.GetString("_lblNorthing.HelpString"));
            this._lblNorthing.Name = "_lblNorthing";
            this._hlpProvider.SetShowHelp(this._lblNorthing, ((bool)(resources.GetObject("_lblNorthing.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblNorthing, resources.GetString("_lblNorthing.ToolTip"));
            this._ttButtons.SetToolTip(this._lblNorthing, resources.GetString("_lblNorthing.ToolTip1"));
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this._hlpProvider.SetHelpKeyword(this.label3, resources.GetString("label3.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.label3, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label3.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.label3, resources.GetString("label3.HelpString"));
            this.label3.Name = "label3";
            this._hlpProvider.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
            this._ttControls.SetToolTip(this.label3, resources.GetString("label3.ToolTip"));
            this._ttButtons.SetToolTip(this.label3, resources.GetString("label3.ToolTip1"));
            // 
            // _lblHeight
            // 
            resources.ApplyResources(this._lblHeight, "_lblHeight");
            this._lblHeight.BackColor = System.Drawing.Color.Transparent;
            this._hlpProvider.SetHelpKeyword(this._lblHeight, resources.GetString("_lblHeight.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblHeight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblHeight.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblHeight, resources.GetString("_lblHeight.HelpString"));
            this._lblHeight.Name = "_lblHeight";
            this._hlpProvider.SetShowHelp(this._lblHeight, ((bool)(resources.GetObject("_lblHeight.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblHeight, resources.GetString("_lblHeight.ToolTip"));
            this._ttButtons.SetToolTip(this._lblHeight, resources.GetString("_lblHeight.ToolTip1"));
            // 
            // _udHeight
            // 
            resources.ApplyResources(this._udHeight, "_udHeight");
            this._udHeight.DecimalPlaces = 2;
            this._hlpProvider.SetHelpKeyword(this._udHeight, resources.GetString("_udHeight.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udHeight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udHeight.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udHeight, resources.GetString("_udHeight.HelpString"));
            this._udHeight.Increment = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this._udHeight.Maximum = new decimal(new int[] {
            10000000,
            0,
            0,
            0});
            this._udHeight.Minimum = new decimal(new int[] {
            10000000,
            0,
            0,
            -2147483648});
            this._udHeight.Name = "_udHeight";
            this._hlpProvider.SetShowHelp(this._udHeight, ((bool)(resources.GetObject("_udHeight.ShowHelp"))));
            this._ttButtons.SetToolTip(this._udHeight, resources.GetString("_udHeight.ToolTip"));
            this._ttControls.SetToolTip(this._udHeight, resources.GetString("_udHeight.ToolTip1"));
            this._udHeight.ValueChanged += new System.EventHandler(this.OnOverlayParameterValueChanged);
            // 
            // _udEasting
            // 
            resources.ApplyResources(this._udEasting, "_udEasting");
            this._tloPosition.SetColumnSpan(this._udEasting, 2);
            this._udEasting.DecimalPlaces = 2;
            this._hlpProvider.SetHelpKeyword(this._udEasting, resources.GetString("_udEasting.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udEasting, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udEasting.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udEasting, resources.GetString("_udEasting.HelpString"));
            this._udEasting.Increment = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this._udEasting.Maximum = new decimal(new int[] {
            10000000,
            0,
            0,
            0});
            this._udEasting.Minimum = new decimal(new int[] {
            10000000,
            0,
            0,
            -2147483648});
            this._udEasting.Name = "_udEasting";
            this._hlpProvider.SetShowHelp(this._udEasting, ((bool)(resources.GetObject("_udEasting.ShowHelp"))));
            this._ttButtons.SetToolTip(this._udEasting, resources.GetString("_udEasting.ToolTip"));
            this._ttControls.SetToolTip(this._udEasting, resources.GetString("_udEasting.ToolTip1"));
            this._udEasting.ValueChanged += new System.EventHandler(this.OnOverlayParameterValueChanged);
            // 
            // _udNorthing
            // 
            resources.ApplyResources(this._udNorthing, "_udNorthing");
            this._tloPosition.SetColumnSpan(this._udNorthing, 2);
            this._udNorthing.DecimalPlaces = 2;
            this._hlpProvider.SetHelpKeyword(this._udNorthing, resources.GetString("_udNorthing.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udNorthing, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udNorthing.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udNorthing, resources.GetString("_udNorthing.HelpString"));
            this._udNorthing.Increment = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this._udNorthing.Maximum = new decimal(new int[] {
            10000000,
            0,
            0,
            0});
            this._udNorthing.Minimum = new decimal(new int[] {
            10000000,
            0,
            0,
            -2147483648});
            this._udNorthing.Name = "_udNorthing";
            this._hlpProvider.SetShowHelp(this._udNorthing, ((bool)(resources.GetObject("_udNorthing.ShowHelp"))));
            this._ttButtons.SetToolTip(this._udNorthing, resources.GetString("_udNorthing.ToolTip"));
            this._ttControls.SetToolTip(this._udNorthing, resources.GetString("_udNorthing.ToolTip1"));
            this._udNorthing.ValueChanged += new System.EventHandler(this.OnOverlayParameterValueChanged);
            // 
            // _checkMousePositioning
            // 
            resources.ApplyResources(this._checkMousePositioning, "_checkMousePositioning");
            this._hlpProvider.SetHelpKeyword(this._checkMousePositioning, resources.GetString("_checkMousePositioning.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkMousePositioning, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkMousePositioning.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkMousePositioning, resources.GetString("_checkMousePositioning.HelpString"));
            this._checkMousePositioning.Name = "_checkMousePositioning";
            this._hlpProvider.SetShowHelp(this._checkMousePositioning, ((bool)(resources.GetObject("_checkMousePositioning.ShowHelp"))));
            this._ttButtons.SetToolTip(this._checkMousePositioning, resources.GetString("_checkMousePositioning.ToolTip"));
            this._ttControls.SetToolTip(this._checkMousePositioning, resources.GetString("_checkMousePositioning.ToolTip1"));
            this._checkMousePositioning.UseVisualStyleBackColor = true;
            this._checkMousePositioning.CheckedChanged += new System.EventHandler(this.OnMousePositioningCheckedChanged);
            // 
            // _tabOrientation
            // 
            resources.ApplyResources(this._tabOrientation, "_tabOrientation");
            this._tabOrientation.Controls.Add(this._btnRotationHelp);
            this._tabOrientation.Controls.Add(this._checkOrientationLines);
            this._tabOrientation.Controls.Add(this._tloRotation);
            this._hlpProvider.SetHelpKeyword(this._tabOrientation, resources.GetString("_tabOrientation.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tabOrientation, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tabOrientation.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tabOrientation, resources.GetString("_tabOrientation.HelpString"));
            this._tabOrientation.Name = "_tabOrientation";
            this._hlpProvider.SetShowHelp(this._tabOrientation, ((bool)(resources.GetObject("_tabOrientation.ShowHelp"))));
            this._ttControls.SetToolTip(this._tabOrientation, resources.GetString("_tabOrientation.ToolTip"));
            this._ttButtons.SetToolTip(this._tabOrientation, resources.GetString("_tabOrientation.ToolTip1"));
            this._tabOrientation.UseVisualStyleBackColor = true;
            // 
            // _btnRotationHelp
            // 
            resources.ApplyResources(this._btnRotationHelp, "_btnRotationHelp");
            this._hlpProvider.SetHelpKeyword(this._btnRotationHelp, resources.GetString("_btnRotationHelp.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._btnRotationHelp, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnRotationHelp.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._btnRotationHelp, resources.GetString("_btnRotationHelp.HelpString"));
            this._btnRotationHelp.Name = "_btnRotationHelp";
            this._hlpProvider.SetShowHelp(this._btnRotationHelp, ((bool)(resources.GetObject("_btnRotationHelp.ShowHelp"))));
            this._ttControls.SetToolTip(this._btnRotationHelp, resources.GetString("_btnRotationHelp.ToolTip"));
            this._ttButtons.SetToolTip(this._btnRotationHelp, resources.GetString("_btnRotationHelp.ToolTip1"));
            this._btnRotationHelp.UseVisualStyleBackColor = true;
            this._btnRotationHelp.Click += new System.EventHandler(this.OnRotationHelpBtnClick);
            // 
            // _checkOrientationLines
            // 
            resources.ApplyResources(this._checkOrientationLines, "_checkOrientationLines");
            this._checkOrientationLines.Checked = true;
            this._checkOrientationLines.CheckState = System.Windows.Forms.CheckState.Checked;
            this._hlpProvider.SetHelpKeyword(this._checkOrientationLines, resources.GetString("_checkOrientationLines.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkOrientationLines, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkOrientationLines.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkOrientationLines, resources.GetString("_checkOrientationLines.HelpString"));
            this._checkOrientationLines.Name = "_checkOrientationLines";
            this._hlpProvider.SetShowHelp(this._checkOrientationLines, ((bool)(resources.GetObject("_checkOrientationLines.ShowHelp"))));
            this._ttButtons.SetToolTip(this._checkOrientationLines, resources.GetString("_checkOrientationLines.ToolTip"));
            this._ttControls.SetToolTip(this._checkOrientationLines, resources.GetString("_checkOrientationLines.ToolTip1"));
            this._checkOrientationLines.UseVisualStyleBackColor = true;
            this._checkOrientationLines.CheckedChanged += new System.EventHandler(this.OnUpdateCoordinateSystemCheckedChanged);
            // 
            // _tloRotation
            // 
            resources.ApplyResources(this._tloRotation, "_tloRotation");
            this._tloRotation.Controls.Add(this._lblYaw, 0, 0);
            this._tloRotation.Controls.Add(this._udYaw, 1, 0);
            this._tloRotation.Controls.Add(this._lblDegreesRoll, 2, 2);
            this._tloRotation.Controls.Add(this._lblPitch, 0, 1);
            this._tloRotation.Controls.Add(this._lblDegreesPitch, 2, 1);
            this._tloRotation.Controls.Add(this._udPitch, 1, 1);
            this._tloRotation.Controls.Add(this._lblDegreesYaw, 2, 0);
            this._tloRotation.Controls.Add(this._lblRoll, 0, 2);
            this._tloRotation.Controls.Add(this._udRoll, 1, 2);
            this._hlpProvider.SetHelpKeyword(this._tloRotation, resources.GetString("_tloRotation.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tloRotation, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tloRotation.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tloRotation, resources.GetString("_tloRotation.HelpString"));
            this._tloRotation.Name = "_tloRotation";
            this._hlpProvider.SetShowHelp(this._tloRotation, ((bool)(resources.GetObject("_tloRotation.ShowHelp"))));
            this._ttButtons.SetToolTip(this._tloRotation, resources.GetString("_tloRotation.ToolTip"));
            this._ttControls.SetToolTip(this._tloRotation, resources.GetString("_tloRotation.ToolTip1"));
            // 
            // _lblYaw
            // 
            resources.ApplyResources(this._lblYaw, "_lblYaw");
            this._lblYaw.BackColor = System.Drawing.Color.Transparent;
            this._hlpProvider.SetHelpKeyword(this._lblYaw, resources.GetString("_lblYaw.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblYaw, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblYaw.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblYaw, resources.GetString("_lblYaw.HelpString"));
            this._lblYaw.Name = "_lblYaw";
            this._hlpProvider.SetShowHelp(this._lblYaw, ((bool)(resources.GetObject("_lblYaw.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblYaw, resources.GetString("_lblYaw.ToolTip"));
            this._ttButtons.SetToolTip(this._lblYaw, resources.GetString("_lblYaw.ToolTip1"));
            // 
            // _udYaw
            // 
            resources.ApplyResources(this._udYaw, "_udYaw");
            this._udYaw.DecimalPlaces = 1;
            this._hlpProvider.SetHelpKeyword(this._udYaw, resources.GetString("_udYaw.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udYaw, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udYaw.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udYaw, resources.GetString("_udYaw.HelpString"));
            this._udYaw.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this._udYaw.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
            this._udYaw.Minimum = new decimal(new int[] {
            360,
            0,
            0,
            -2147483648});
            this._udYaw.Name = "_udYaw";
            this._hlpProvider.SetShowHelp(this._udYaw, ((bool)(resources.GetObject("_udYaw.ShowHelp"))));
            this._ttButtons.SetToolTip(this._udYaw, resources.GetString("_udYaw.ToolTip"));
            this._ttControls.SetToolTip(this._udYaw, resources.GetString("_udYaw.ToolTip1"));
            this._udYaw.ValueChanged += new System.EventHandler(this.OnOverlayParameterValueChanged);
            // 
            // _lblDegreesRoll
            // 
            resources.ApplyResources(this._lblDegreesRoll, "_lblDegreesRoll");
            this._lblDegreesRoll.BackColor = System.Drawing.Color.Transparent;
            this._hlpProvider.SetHelpKeyword(this._lblDegreesRoll, resources.GetString("_lblDegreesRoll.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblDegreesRoll, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblDegreesRoll.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblDegreesRoll, resources.GetString("_lblDegreesRoll.HelpString"));
            this._lblDegreesRoll.Name = "_lblDegreesRoll";
            this._hlpProvider.SetShowHelp(this._lblDegreesRoll, ((bool)(resources.GetObject("_lblDegreesRoll.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblDegreesRoll, resources.GetString("_lblDegreesRoll.ToolTip"));
            this._ttButtons.SetToolTip(this._lblDegreesRoll, resources.GetString("_lblDegreesRoll.ToolTip1"));
            // 
            // _lblPitch
            // 
            resources.ApplyResources(this._lblPitch, "_lblPitch");
            this._lblPitch.BackColor = System.Drawing.Color.Transparent;
            this._hlpProvider.SetHelpKeyword(this._lblPitch, resources.GetString("_lblPitch.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblPitch, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblPitch.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblPitch, resources.GetString("_lblPitch.HelpString"));
            this._lblPitch.Name = "_lblPitch";
            this._hlpProvider.SetShowHelp(this._lblPitch, ((bool)(resources.GetObject("_lblPitch.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblPitch, resources.GetString("_lblPitch.ToolTip"));
            this._ttButtons.SetToolTip(this._lblPitch, resources.GetString("_lblPitch.ToolTip1"));
            // 
            // _lblDegreesPitch
            // 
            resources.ApplyResources(this._lblDegreesPitch, "_lblDegreesPitch");
            this._lblDegreesPitch.BackColor = System.Drawing.Color.Transparent;
            this._hlpProvider.SetHelpKeyword(this._lblDegreesPitch, resources.GetString("_lblDegreesPitch.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblDegreesPitch, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblDegreesPitch.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblDegreesPitch, resources.GetString("_lblDegreesPitch.HelpString"));
            this._lblDegreesPitch.Name = "_lblDegreesPitch";
            this._hlpProvider.SetShowHelp(this._lblDegreesPitch, ((bool)(resources.GetObject("_lblDegreesPitch.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblDegreesPitch, resources.GetString("_lblDegreesPitch.ToolTip"));
            this._ttButtons.SetToolTip(this._lblDegreesPitch, resources.GetString("_lblDegreesPitch.ToolTip1"));
            // 
            // _udPitch
            // 
            resources.ApplyResources(this._udPitch, "_udPitch");
            this._udPitch.DecimalPlaces = 1;
            this._hlpProvider.SetHelpKeyword(this._udPitch, resources.GetString("_udPitch.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udPitch, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udPitch.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udPitch, resources.GetString("_udPitch.HelpString"));
            this._udPitch.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this._udPitch.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
            this._udPitch.Minimum = new decimal(new int[] {
            360,
            0,
            0,
            -2147483648});
            this._udPitch.Name = "_udPitch";
            this._hlpProvider.SetShowHelp(this._udPitch, ((bool)(resources.GetObject("_udPitch.ShowHelp"))));
            this._ttButtons.SetToolTip(this._udPitch, resources.GetString("_udPitch.ToolTip"));
            this._ttControls.SetToolTip(this._udPitch, resources.GetString("_udPitch.ToolTip1"));
            this._udPitch.ValueChanged += new System.EventHandler(this.OnOverlayParameterValueChanged);
            // 
            // _lblDegreesYaw
            // 
            resources.ApplyResources(this._lblDegreesYaw, "_lblDegreesYaw");
            this._lblDegreesYaw.BackColor = System.Drawing.Color.Transparent;
            this._hlpProvider.SetHelpKeyword(this._lblDegreesYaw, resources.GetString("_lblDegreesYaw.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblDegreesYaw, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblDegreesYaw.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblDegreesYaw, resources.GetString("_lblDegreesYaw.HelpString"));
            this._lblDegreesYaw.Name = "_lblDegreesYaw";
            this._hlpProvider.SetShowHelp(this._lblDegreesYaw, ((bool)(resources.GetObject("_lblDegreesYaw.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblDegreesYaw, resources.GetString("_lblDegreesYaw.ToolTip"));
            this._ttButtons.SetToolTip(this._lblDegreesYaw, resources.GetString("_lblDegreesYaw.ToolTip1"));
            // 
            // _lblRoll
            // 
            resources.ApplyResources(this._lblRoll, "_lblRoll");
            this._lblRoll.BackColor = System.Drawing.Color.Transparent;
            this._hlpProvider.SetHelpKeyword(this._lblRoll, resources.GetString("_lblRoll.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblRoll, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblRoll.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblRoll, resources.GetString("_lblRoll.HelpString"));
            this._lblRoll.Name = "_lblRoll";
            this._hlpProvider.SetShowHelp(this._lblRoll, ((bool)(resources.GetObject("_lblRoll.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblRoll, resources.GetString("_lblRoll.ToolTip"));
            this._ttButtons.SetToolTip(this._lblRoll, resources.GetString("_lblRoll.ToolTip1"));
            // 
            // _udRoll
            // 
            resources.ApplyResources(this._udRoll, "_udRoll");
            this._udRoll.DecimalPlaces = 1;
            this._hlpProvider.SetHelpKeyword(this._udRoll, resources.GetString("_udRoll.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udRoll, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udRoll.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udRoll, resources.GetString("_udRoll.HelpString"));
            this._udRoll.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this._udRoll.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
            this._udRoll.Minimum = new decimal(new int[] {
            360,
            0,
            0,
            -2147483648});
            this._udRoll.Name = "_udRoll";
            this._hlpProvider.SetShowHelp(this._udRoll, ((bool)(resources.GetObject("_udRoll.ShowHelp"))));
            this._ttButtons.SetToolTip(this._udRoll, resources.GetString("_udRoll.ToolTip"));
            this._ttControls.SetToolTip(this._udRoll, resources.GetString("_udRoll.ToolTip1"));
            this._udRoll.ValueChanged += new System.EventHandler(this.OnOverlayParameterValueChanged);
            // 
            // _tabScaling
            // 
            resources.ApplyResources(this._tabScaling, "_tabScaling");
            this._tabScaling.Controls.Add(this._tloScaling);
            this._hlpProvider.SetHelpKeyword(this._tabScaling, resources.GetString("_tabScaling.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tabScaling, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tabScaling.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tabScaling, resources.GetString("_tabScaling.HelpString"));
            this._tabScaling.Name = "_tabScaling";
            this._hlpProvider.SetShowHelp(this._tabScaling, ((bool)(resources.GetObject("_tabScaling.ShowHelp"))));
            this._ttControls.SetToolTip(this._tabScaling, resources.GetString("_tabScaling.ToolTip"));
            this._ttButtons.SetToolTip(this._tabScaling, resources.GetString("_tabScaling.ToolTip1"));
            this._tabScaling.UseVisualStyleBackColor = true;
            // 
            // _tloScaling
            // 
            resources.ApplyResources(this._tloScaling, "_tloScaling");
            this._tloScaling.Controls.Add(this._checkScaleLines, 0, 0);
            this._tloScaling.Controls.Add(this._lblWidthScale, 0, 2);
            this._tloScaling.Controls.Add(this._lblDepthScale, 0, 3);
            this._tloScaling.Controls.Add(this._udRelativeHeightScale, 1, 4);
            this._tloScaling.Controls.Add(this._lblHeightScale, 0, 4);
            this._tloScaling.Controls.Add(this._udRelativeDepthScale, 1, 3);
            this._tloScaling.Controls.Add(this._udRelativeWidthScale, 1, 2);
            this._tloScaling.Controls.Add(this._radioRelativeScale, 1, 1);
            this._tloScaling.Controls.Add(this._radioAbsoluteScale, 3, 1);
            this._tloScaling.Controls.Add(this._udAbsoluteWidthScale, 3, 2);
            this._tloScaling.Controls.Add(this._udAbsoluteDepthScale, 3, 3);
            this._tloScaling.Controls.Add(this._udAbsoluteHeightScale, 3, 4);
            this._tloScaling.Controls.Add(this._checkLockScaleRatio, 1, 5);
            this._hlpProvider.SetHelpKeyword(this._tloScaling, resources.GetString("_tloScaling.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tloScaling, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tloScaling.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tloScaling, resources.GetString("_tloScaling.HelpString"));
            this._tloScaling.Name = "_tloScaling";
            this._hlpProvider.SetShowHelp(this._tloScaling, ((bool)(resources.GetObject("_tloScaling.ShowHelp"))));
            this._ttButtons.SetToolTip(this._tloScaling, resources.GetString("_tloScaling.ToolTip"));
            this._ttControls.SetToolTip(this._tloScaling, resources.GetString("_tloScaling.ToolTip1"));
            // 
            // _checkScaleLines
            // 
            resources.ApplyResources(this._checkScaleLines, "_checkScaleLines");
            this._checkScaleLines.Checked = true;
            this._checkScaleLines.CheckState = System.Windows.Forms.CheckState.Checked;
            this._tloScaling.SetColumnSpan(this._checkScaleLines, 4);
            this._hlpProvider.SetHelpKeyword(this._checkScaleLines, resources.GetString("_checkScaleLines.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkScaleLines, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkScaleLines.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkScaleLines, resources.GetString("_checkScaleLines.HelpString"));
            this._checkScaleLines.Name = "_checkScaleLines";
            this._hlpProvider.SetShowHelp(this._checkScaleLines, ((bool)(resources.GetObject("_checkScaleLines.ShowHelp"))));
            this._ttButtons.SetToolTip(this._checkScaleLines, resources.GetString("_checkScaleLines.ToolTip"));
            this._ttControls.SetToolTip(this._checkScaleLines, resources.GetString("_checkScaleLines.ToolTip1"));
            this._checkScaleLines.UseVisualStyleBackColor = true;
            this._checkScaleLines.CheckedChanged += new System.EventHandler(this.OnUpdateCoordinateSystemCheckedChanged);
            // 
            // _lblWidthScale
            // 
            resources.ApplyResources(this._lblWidthScale, "_lblWidthScale");
            this._lblWidthScale.BackColor = System.Drawing.Color.Transparent;
            this._hlpProvider.SetHelpKeyword(this._lblWidthScale, resources.GetString("_lblWidthScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblWidthScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblWidthScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblWidthScale, resources.GetString("_lblWidthScale.HelpString"));
            this._lblWidthScale.Name = "_lblWidthScale";
            this._hlpProvider.SetShowHelp(this._lblWidthScale, ((bool)(resources.GetObject("_lblWidthScale.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblWidthScale, resources.GetString("_lblWidthScale.ToolTip"));
            this._ttButtons.SetToolTip(this._lblWidthScale, resources.GetString("_lblWidthScale.ToolTip1"));
            // 
            // _lblDepthScale
            // 
            resources.ApplyResources(this._lblDepthScale, "_lblDepthScale");
            this._lblDepthScale.BackColor = System.Drawing.Color.Transparent;
            this._hlpProvider.SetHelpKeyword(this._lblDepthScale, resources.GetString("_lblDepthScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblDepthScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblDepthScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblDepthScale, resources.GetString("_lblDepthScale.HelpString"));
            this._lblDepthScale.Name = "_lblDepthScale";
            this._hlpProvider.SetShowHelp(this._lblDepthScale, ((bool)(resources.GetObject("_lblDepthScale.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblDepthScale, resources.GetString("_lblDepthScale.ToolTip"));
            this._ttButtons.SetToolTip(this._lblDepthScale, resources.GetString("_lblDepthScale.ToolTip1"));
            // 
            // _udRelativeHeightScale
            // 
            resources.ApplyResources(this._udRelativeHeightScale, "_udRelativeHeightScale");
            this._udRelativeHeightScale.DecimalPlaces = 2;
            this._hlpProvider.SetHelpKeyword(this._udRelativeHeightScale, resources.GetString("_udRelativeHeightScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udRelativeHeightScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udRelativeHeightScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udRelativeHeightScale, resources.GetString("_udRelativeHeightScale.HelpString"));
            this._udRelativeHeightScale.Increment = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this._udRelativeHeightScale.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this._udRelativeHeightScale.Name = "_udRelativeHeightScale";
            this._hlpProvider.SetShowHelp(this._udRelativeHeightScale, ((bool)(resources.GetObject("_udRelativeHeightScale.ShowHelp"))));
            this._ttButtons.SetToolTip(this._udRelativeHeightScale, resources.GetString("_udRelativeHeightScale.ToolTip"));
            this._ttControls.SetToolTip(this._udRelativeHeightScale, resources.GetString("_udRelativeHeightScale.ToolTip1"));
            this._udRelativeHeightScale.ValueChanged += new System.EventHandler(this.OnOverlayParameterValueChanged);
            // 
            // _lblHeightScale
            // 
            resources.ApplyResources(this._lblHeightScale, "_lblHeightScale");
            this._lblHeightScale.BackColor = System.Drawing.Color.Transparent;
            this._hlpProvider.SetHelpKeyword(this._lblHeightScale, resources.GetString("_lblHeightScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblHeightScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblHeightScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblHeightScale, resources.GetString("_lblHeightScale.HelpString"));
            this._lblHeightScale.Name = "_lblHeightScale";
            this._hlpProvider.SetShowHelp(this._lblHeightScale, ((bool)(resources.GetObject("_lblHeightScale.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblHeightScale, resources.GetString("_lblHeightScale.ToolTip"));
            this._ttButtons.SetToolTip(this._lblHeightScale, resources.GetString("_lblHeightScale.ToolTip1"));
            // 
            // _udRelativeDepthScale
            // 
            resources.ApplyResources(this._udRelativeDepthScale, "_udRelativeDepthScale");
            this._udRelativeDepthScale.DecimalPlaces = 2;
            this._hlpProvider.SetHelpKeyword(this._udRelativeDepthScale, resources.GetString("_udRelativeDepthScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udRelativeDepthScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udRelativeDepthScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udRelativeDepthScale, resources.GetString("_udRelativeDepthScale.HelpString"));
            this._udRelativeDepthScale.Increment = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this._udRelativeDepthScale.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this._udRelativeDepthScale.Name = "_udRelativeDepthScale";
            this._hlpProvider.SetShowHelp(this._udRelativeDepthScale, ((bool)(resources.GetObject("_udRelativeDepthScale.ShowHelp"))));
            this._ttButtons.SetToolTip(this._udRelativeDepthScale, resources.GetString("_udRelativeDepthScale.ToolTip"));
            this._ttControls.SetToolTip(this._udRelativeDepthScale, resources.GetString("_udRelativeDepthScale.ToolTip1"));
            this._udRelativeDepthScale.ValueChanged += new System.EventHandler(this.OnOverlayParameterValueChanged);
            // 
            // _udRelativeWidthScale
            // 
            resources.ApplyResources(this._udRelativeWidthScale, "_udRelativeWidthScale");
            this._udRelativeWidthScale.DecimalPlaces = 2;
            this._hlpProvider.SetHelpKeyword(this._udRelativeWidthScale, resources.GetString("_udRelativeWidthScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udRelativeWidthScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udRelativeWidthScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udRelativeWidthScale, resources.GetString("_udRelativeWidthScale.HelpString"));
            this._udRelativeWidthScale.Increment = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this._udRelativeWidthScale.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this._udRelativeWidthScale.Name = "_udRelativeWidthScale";
            this._hlpProvider.SetShowHelp(this._udRelativeWidthScale, ((bool)(resources.GetObject("_udRelativeWidthScale.ShowHelp"))));
            this._ttButtons.SetToolTip(this._udRelativeWidthScale, resources.GetString("_udRelativeWidthScale.ToolTip"));
            this._ttControls.SetToolTip(this._udRelativeWidthScale, resources.GetString("_udRelativeWidthScale.ToolTip1"));
            this._udRelativeWidthScale.ValueChanged += new System.EventHandler(this.OnOverlayParameterValueChanged);
            // 
            // _radioRelativeScale
            // 
            resources.ApplyResources(this._radioRelativeScale, "_radioRelativeScale");
            this._radioRelativeScale.Checked = true;
            this._hlpProvider.SetHelpKeyword(this._radioRelativeScale, resources.GetString("_radioRelativeScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioRelativeScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioRelativeScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioRelativeScale, resources.GetString("_radioRelativeScale.HelpString"));
            this._radioRelativeScale.Name = "_radioRelativeScale";
            this._hlpProvider.SetShowHelp(this._radioRelativeScale, ((bool)(resources.GetObject("_radioRelativeScale.ShowHelp"))));
            this._radioRelativeScale.TabStop = true;
            this._ttControls.SetToolTip(this._radioRelativeScale, resources.GetString("_radioRelativeScale.ToolTip"));
            this._ttButtons.SetToolTip(this._radioRelativeScale, resources.GetString("_radioRelativeScale.ToolTip1"));
            this._radioRelativeScale.UseVisualStyleBackColor = true;
            this._radioRelativeScale.CheckedChanged += new System.EventHandler(this.OnScalingModeCheckedChanged);
            // 
            // _radioAbsoluteScale
            // 
            resources.ApplyResources(this._radioAbsoluteScale, "_radioAbsoluteScale");
            this._hlpProvider.SetHelpKeyword(this._radioAbsoluteScale, resources.GetString("_radioAbsoluteScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._radioAbsoluteScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_radioAbsoluteScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._radioAbsoluteScale, resources.GetString("_radioAbsoluteScale.HelpString"));
            this._radioAbsoluteScale.Name = "_radioAbsoluteScale";
            this._hlpProvider.SetShowHelp(this._radioAbsoluteScale, ((bool)(resources.GetObject("_radioAbsoluteScale.ShowHelp"))));
            this._ttControls.SetToolTip(this._radioAbsoluteScale, resources.GetString("_radioAbsoluteScale.ToolTip"));
            this._ttButtons.SetToolTip(this._radioAbsoluteScale, resources.GetString("_radioAbsoluteScale.ToolTip1"));
            this._radioAbsoluteScale.UseVisualStyleBackColor = true;
            // 
            // _udAbsoluteWidthScale
            // 
            resources.ApplyResources(this._udAbsoluteWidthScale, "_udAbsoluteWidthScale");
            this._udAbsoluteWidthScale.DecimalPlaces = 2;
            this._hlpProvider.SetHelpKeyword(this._udAbsoluteWidthScale, resources.GetString("_udAbsoluteWidthScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udAbsoluteWidthScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udAbsoluteWidthScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udAbsoluteWidthScale, resources.GetString("_udAbsoluteWidthScale.HelpString"));
            this._udAbsoluteWidthScale.Increment = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this._udAbsoluteWidthScale.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this._udAbsoluteWidthScale.Name = "_udAbsoluteWidthScale";
            this._hlpProvider.SetShowHelp(this._udAbsoluteWidthScale, ((bool)(resources.GetObject("_udAbsoluteWidthScale.ShowHelp"))));
            this._ttButtons.SetToolTip(this._udAbsoluteWidthScale, resources.GetString("_udAbsoluteWidthScale.ToolTip"));
            this._ttControls.SetToolTip(this._udAbsoluteWidthScale, resources.GetString("_udAbsoluteWidthScale.ToolTip1"));
            this._udAbsoluteWidthScale.ValueChanged += new System.EventHandler(this.OnOverlayParameterValueChanged);
            // 
            // _udAbsoluteDepthScale
            // 
            resources.ApplyResources(this._udAbsoluteDepthScale, "_udAbsoluteDepthScale");
            this._udAbsoluteDepthScale.DecimalPlaces = 2;
            this._hlpProvider.SetHelpKeyword(this._udAbsoluteDepthScale, resources.GetString("_udAbsoluteDepthScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udAbsoluteDepthScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udAbsoluteDepthScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udAbsoluteDepthScale, resources.GetString("_udAbsoluteDepthScale.HelpString"));
            this._udAbsoluteDepthScale.Increment = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this._udAbsoluteDepthScale.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this._udAbsoluteDepthScale.Name = "_udAbsoluteDepthScale";
            this._hlpProvider.SetShowHelp(this._udAbsoluteDepthScale, ((bool)(resources.GetObject("_udAbsoluteDepthScale.ShowHelp"))));
            this._ttButtons.SetToolTip(this._udAbsoluteDepthScale, resources.GetString("_udAbsoluteDepthScale.ToolTip"));
            this._ttControls.SetToolTip(this._udAbsoluteDepthScale, resources.GetString("_udAbsoluteDepthScale.ToolTip1"));
            this._udAbsoluteDepthScale.ValueChanged += new System.EventHandler(this.OnOverlayParameterValueChanged);
            // 
            // _udAbsoluteHeightScale
            // 
            resources.ApplyResources(this._udAbsoluteHeightScale, "_udAbsoluteHeightScale");
            this._udAbsoluteHeightScale.DecimalPlaces = 2;
            this._hlpProvider.SetHelpKeyword(this._udAbsoluteHeightScale, resources.GetString("_udAbsoluteHeightScale.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udAbsoluteHeightScale, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udAbsoluteHeightScale.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udAbsoluteHeightScale, resources.GetString("_udAbsoluteHeightScale.HelpString"));
            this._udAbsoluteHeightScale.Increment = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this._udAbsoluteHeightScale.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this._udAbsoluteHeightScale.Name = "_udAbsoluteHeightScale";
            this._hlpProvider.SetShowHelp(this._udAbsoluteHeightScale, ((bool)(resources.GetObject("_udAbsoluteHeightScale.ShowHelp"))));
            this._ttButtons.SetToolTip(this._udAbsoluteHeightScale, resources.GetString("_udAbsoluteHeightScale.ToolTip"));
            this._ttControls.SetToolTip(this._udAbsoluteHeightScale, resources.GetString("_udAbsoluteHeightScale.ToolTip1"));
            this._udAbsoluteHeightScale.ValueChanged += new System.EventHandler(this.OnOverlayParameterValueChanged);
            // 
            // _checkLockScaleRatio
            // 
            resources.ApplyResources(this._checkLockScaleRatio, "_checkLockScaleRatio");
            this._hlpProvider.SetHelpKeyword(this._checkLockScaleRatio, resources.GetString("_checkLockScaleRatio.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkLockScaleRatio, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkLockScaleRatio.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkLockScaleRatio, resources.GetString("_checkLockScaleRatio.HelpString"));
            this._checkLockScaleRatio.Name = "_checkLockScaleRatio";
            this._hlpProvider.SetShowHelp(this._checkLockScaleRatio, ((bool)(resources.GetObject("_checkLockScaleRatio.ShowHelp"))));
            this._ttButtons.SetToolTip(this._checkLockScaleRatio, resources.GetString("_checkLockScaleRatio.ToolTip"));
            this._ttControls.SetToolTip(this._checkLockScaleRatio, resources.GetString("_checkLockScaleRatio.ToolTip1"));
            this._checkLockScaleRatio.UseVisualStyleBackColor = true;
            this._checkLockScaleRatio.CheckedChanged += new System.EventHandler(this.OnLockScaleRatioCheckedChanged);
            // 
            // _pnlOverlays
            // 
            resources.ApplyResources(this._pnlOverlays, "_pnlOverlays");
            this._pnlOverlays.Controls.Add(this._tvOverlays);
            this._pnlOverlays.Controls.Add(this._tloDisplayOptions);
            this._pnlOverlays.Controls.Add(this._floButtons);
            this._hlpProvider.SetHelpKeyword(this._pnlOverlays, resources.GetString("_pnlOverlays.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._pnlOverlays, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlOverlays.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._pnlOverlays, resources.GetString("_pnlOverlays.HelpString"));
            this._pnlOverlays.Name = "_pnlOverlays";
            this._hlpProvider.SetShowHelp(this._pnlOverlays, ((bool)(resources.GetObject("_pnlOverlays.ShowHelp"))));
            this._ttButtons.SetToolTip(this._pnlOverlays, resources.GetString("_pnlOverlays.ToolTip"));
            this._ttControls.SetToolTip(this._pnlOverlays, resources.GetString("_pnlOverlays.ToolTip1"));
            // 
            // _tvOverlays
            // 
            resources.ApplyResources(this._tvOverlays, "_tvOverlays");
            this._tvOverlays.FullRowSelect = true;
            this._hlpProvider.SetHelpKeyword(this._tvOverlays, resources.GetString("_tvOverlays.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tvOverlays, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tvOverlays.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tvOverlays, resources.GetString("_tvOverlays.HelpString"));
            this._tvOverlays.HideSelection = false;
            this._tvOverlays.LabelEdit = true;
            this._tvOverlays.Name = "_tvOverlays";
            this._hlpProvider.SetShowHelp(this._tvOverlays, ((bool)(resources.GetObject("_tvOverlays.ShowHelp"))));
            this._ttButtons.SetToolTip(this._tvOverlays, resources.GetString("_tvOverlays.ToolTip"));
            this._ttControls.SetToolTip(this._tvOverlays, resources.GetString("_tvOverlays.ToolTip1"));
            this._tvOverlays.NodeUnselected += new System.EventHandler<System.Windows.Forms.TreeViewEventArgs>(OnTreeNodeUnselected);
            this._tvOverlays.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.OnAfterNodeLabelEdit);
            this._tvOverlays.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterNodeCheck);
            this._tvOverlays.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterNodeSelected);
            this._tvOverlays.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnNodeMouseClick);
            this._tvOverlays.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnNodeMouseDoubleClick);
            this._tvOverlays.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTreeViewKeyDown);
            // 
            // _tloDisplayOptions
            // 
            resources.ApplyResources(this._tloDisplayOptions, "_tloDisplayOptions");
            this._tloDisplayOptions.Controls.Add(this._checkHighlightObjects, 0, 0);
            this._hlpProvider.SetHelpKeyword(this._tloDisplayOptions, resources.GetString("_tloDisplayOptions.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tloDisplayOptions, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tloDisplayOptions.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tloDisplayOptions, resources.GetString("_tloDisplayOptions.HelpString"));
            this._tloDisplayOptions.Name = "_tloDisplayOptions";
            this._hlpProvider.SetShowHelp(this._tloDisplayOptions, ((bool)(resources.GetObject("_tloDisplayOptions.ShowHelp"))));
            this._ttButtons.SetToolTip(this._tloDisplayOptions, resources.GetString("_tloDisplayOptions.ToolTip"));
            this._ttControls.SetToolTip(this._tloDisplayOptions, resources.GetString("_tloDisplayOptions.ToolTip1"));
            // 
            // _checkHighlightObjects
            // 
            resources.ApplyResources(this._checkHighlightObjects, "_checkHighlightObjects");
            this._hlpProvider.SetHelpKeyword(this._checkHighlightObjects, resources.GetString("_checkHighlightObjects.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._checkHighlightObjects, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_checkHighlightObjects.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._checkHighlightObjects, resources.GetString("_checkHighlightObjects.HelpString"));
            this._checkHighlightObjects.Name = "_checkHighlightObjects";
            this._hlpProvider.SetShowHelp(this._checkHighlightObjects, ((bool)(resources.GetObject("_checkHighlightObjects.ShowHelp"))));
            this._ttButtons.SetToolTip(this._checkHighlightObjects, resources.GetString("_checkHighlightObjects.ToolTip"));
            this._ttControls.SetToolTip(this._checkHighlightObjects, resources.GetString("_checkHighlightObjects.ToolTip1"));
            this._checkHighlightObjects.UseVisualStyleBackColor = true;
            this._checkHighlightObjects.Click += new System.EventHandler(this.OnHighlightObjectsCheckClick);
            // 
            // _floButtons
            // 
            resources.ApplyResources(this._floButtons, "_floButtons");
            this._floButtons.Controls.Add(this._btnAdd);
            this._floButtons.Controls.Add(this._btnRemove);
            this._floButtons.Controls.Add(this._btnClear);
            this._floButtons.Controls.Add(this._btnSave);
            this._floButtons.Controls.Add(this._btnLoad);
            this._hlpProvider.SetHelpKeyword(this._floButtons, resources.GetString("_floButtons.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._floButtons, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_floButtons.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._floButtons, resources.GetString("_floButtons.HelpString"));
            this._floButtons.Name = "_floButtons";
            this._hlpProvider.SetShowHelp(this._floButtons, ((bool)(resources.GetObject("_floButtons.ShowHelp"))));
            this._ttControls.SetToolTip(this._floButtons, resources.GetString("_floButtons.ToolTip"));
            this._ttButtons.SetToolTip(this._floButtons, resources.GetString("_floButtons.ToolTip1"));
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.Description = "Integration dynamischer Modellobjekte";
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.Name = "OverlayForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this._ttButtons.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this._ttControls.SetToolTip(this, resources.GetString("$this.ToolTip1"));
            this.DockStateChanged += new System.EventHandler(this.OnDockStateChanged);
            this.Controls.SetChildIndex(this._pnlContent, 0);
            this._pnlContent.ResumeLayout(false);
            this._cmOverlays.ResumeLayout(false);
            this._tabsOperations.ResumeLayout(false);
            this._tabPosition.ResumeLayout(false);
            this._tabPosition.PerformLayout();
            this._tloPosition.ResumeLayout(false);
            this._tloPosition.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._udHeight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udEasting)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udNorthing)).EndInit();
            this._tabOrientation.ResumeLayout(false);
            this._tabOrientation.PerformLayout();
            this._tloRotation.ResumeLayout(false);
            this._tloRotation.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._udYaw)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udPitch)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udRoll)).EndInit();
            this._tabScaling.ResumeLayout(false);
            this._tloScaling.ResumeLayout(false);
            this._tloScaling.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._udRelativeHeightScale)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udRelativeDepthScale)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udRelativeWidthScale)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udAbsoluteWidthScale)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udAbsoluteDepthScale)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udAbsoluteHeightScale)).EndInit();
            this._pnlOverlays.ResumeLayout(false);
            this._tloDisplayOptions.ResumeLayout(false);
            this._floButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        /// <summary>
        /// Disabled whenever no overlay node is selected.
        /// </summary>
        private System.Windows.Forms.TabControl _tabsOperations;
        private System.Windows.Forms.TabPage _tabPosition;
        /// <summary>
        /// Drops the selected overlay onto the model surface below it.
        /// </summary>
        private System.Windows.Forms.Button _btnSetOnModel;
        /// <summary>
        /// Rows 0 to 2 hold easting, northing and height, the rows OnMousePositioningCheckedChanged
        /// colours.
        /// </summary>
        private System.Windows.Forms.HighlightableTableLayoutPanel _tloPosition;
        private System.Windows.Forms.Label _lblEasting;
        private System.Windows.Forms.Label _lblNorthing;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label _lblHeight;
        private System.Windows.Forms.NumericUpDown _udHeight;
        private System.Windows.Forms.NumericUpDown _udEasting;
        private System.Windows.Forms.NumericUpDown _udNorthing;
        /// <summary>
        /// Internal, unlike the other controls. When checked, it enables picking and dragging
        /// overlays in the view.
        /// </summary>
        internal System.Windows.Forms.CheckBox _checkMousePositioning;
        private System.Windows.Forms.TabPage _tabOrientation;
        private System.Windows.Forms.Button _btnRotationHelp;
        /// <summary>
        /// Starts checked; while it or the scale-line box is on, selected overlays show coordinate
        /// axes.
        /// </summary>
        private System.Windows.Forms.CheckBox _checkOrientationLines;
        /// <summary>
        /// Rows 0, 1 and 2 hold yaw, pitch and roll, the row indexes coloured by
        /// OnUpdateCoordinateSystemCheckedChanged.
        /// </summary>
        private System.Windows.Forms.HighlightableTableLayoutPanel _tloRotation;
        private System.Windows.Forms.Label _lblYaw;
        private System.Windows.Forms.NumericUpDown _udYaw;
        private System.Windows.Forms.Label _lblDegreesRoll;
        private System.Windows.Forms.Label _lblPitch;
        private System.Windows.Forms.Label _lblDegreesPitch;
        private System.Windows.Forms.NumericUpDown _udPitch;
        private System.Windows.Forms.Label _lblDegreesYaw;
        private System.Windows.Forms.Label _lblRoll;
        private System.Windows.Forms.NumericUpDown _udRoll;
        private System.Windows.Forms.TabPage _tabScaling;
        /// <summary>
        /// Row 0 holds the line box, row 1 the mode radios, rows 2 to 4 width, depth and height,
        /// and row 5 the lock. Column 1 holds the relative fields and column 3 the absolute fields.
        /// </summary>
        private System.Windows.Forms.HighlightableTableLayoutPanel _tloScaling;
        /// <summary>
        /// Starts checked; its state is kept in the settings as ShowScalingLines.
        /// </summary>
        private System.Windows.Forms.CheckBox _checkScaleLines;
        private System.Windows.Forms.Label _lblWidthScale;
        private System.Windows.Forms.Label _lblDepthScale;
        private System.Windows.Forms.NumericUpDown _udRelativeHeightScale;
        private System.Windows.Forms.Label _lblHeightScale;
        private System.Windows.Forms.NumericUpDown _udRelativeDepthScale;
        private System.Windows.Forms.NumericUpDown _udRelativeWidthScale;
        /// <summary>
        /// Selected by default; OnOverlayParameterValueChanged treats anything else as absolute
        /// mode.
        /// </summary>
        private System.Windows.Forms.RadioButton _radioRelativeScale;
        private System.Windows.Forms.RadioButton _radioAbsoluteScale;
        private System.Windows.Forms.NumericUpDown _udAbsoluteWidthScale;
        private System.Windows.Forms.NumericUpDown _udAbsoluteDepthScale;
        private System.Windows.Forms.NumericUpDown _udAbsoluteHeightScale;
        /// <summary>
        /// Locks width and depth to their current ratio to height; its state is kept in the
        /// settings.
        /// </summary>
        private System.Windows.Forms.CheckBox _checkLockScaleRatio;
        /// <summary>
        /// Disabled while the modeless import form is open.
        /// </summary>
        private System.Windows.Forms.Panel _pnlOverlays;
        /// <summary>
        /// Tree of prototype groups and their overlay nodes, with multi-selection through
        /// SelectedNodes and label editing switched on.
        /// </summary>
        private System.Windows.Forms.IntelligentTreeView _tvOverlays;
        private System.Windows.Forms.HighlightableTableLayoutPanel _tloDisplayOptions;
        /// <summary>
        /// Drives the bounding highlights; its state is kept in the settings.
        /// </summary>
        private System.Windows.Forms.CheckBox _checkHighlightObjects;
        private System.Windows.Forms.FlowLayoutPanel _floButtons;
        /// <summary>
        /// Opens the import form, modal or modeless depending on the runtime flag.
        /// </summary>
        private System.Windows.Forms.Button _btnAdd;
        /// <summary>
        /// Enabled only while a node is selected; it is updated after selection and removal.
        /// </summary>
        private System.Windows.Forms.Button _btnRemove;
        /// <summary>
        /// Enabled only while the tree has nodes.
        /// </summary>
        private System.Windows.Forms.Button _btnClear;
        /// <summary>
        /// Saves outside a project save.
        /// </summary>
        private System.Windows.Forms.Button _btnSave;
        /// <summary>
        /// Loads chosen files into the overlay service and rebuilds the tree.
        /// </summary>
        private System.Windows.Forms.Button _btnLoad;

        #endregion
    }
}
