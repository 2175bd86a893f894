/*
 * Sets up the city viewer control, keeps its toolbar and status labels in step with the runtime,
 * drives a short burst of repeated renders, registers docked tool windows and loads and saves
 * projects. Initialize builds the collections, timers, dock panel and render target. OnLoad then
 * creates the tool windows through AddDockWindow, which adds each one to DockWindows and to the
 * Tools menus, and PopulateToolsStrip builds grouped toolbar buttons from that same list.
 * LoadProject closes the current project or model, restores settings and dock layout through
 * ProjectManager and then finds and loads a model. SaveProject writes tool and project files into
 * a project folder and replaces any existing folder. StartDelayedRenderTimer and
 * OnDelayedRenderTimer share the timer's Tag as a countdown of renders still to do.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.DesktopViewer.Properties;
using MelnoNo.WebViewer;
using MelnoNo.WebViewer.UI;
using MelnoNo.WebViewer.UI.General;
using MelnoNo.WebViewer.Utils;
using MelnoNo.DesktopViewer.UI.Tools.Map;
using MelnoNo.DesktopViewer.UI.Tools.RoadCondition;
using MapTools;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using log4net;
using netDxf;
using Newtonsoft.Json;
using Shared.Auth;
using Shared.Classes;
using Shared.FeedbackClient;
using Shared.ProxyClient;
using Shared.Semantic;
using Shared.UI.Forms;
using CityViewer.XML;
using CityViewer.XML.Projects;
using CityViewer.XML.Settings;
using CityViewer.XML.Tools;
using CityViewer.XML.Types;
using VIBlend.Utilities;
using VIBlend.WinForms.Controls;
using DotSpatial.Projections;
using IVertex = Shared.Interfaces.IVertex;
using System.Linq;
using System.Threading;
using Shared;
using Task = System.Threading.Tasks.Task;
using System.IO;
using System.Diagnostics;
using System.Collections;
using MelnoNo.DesktopViewer.UI.Tools;
using ToolCategory = MelnoNo.DesktopViewer.UI.Tools.TemplateToolWindow.ToolCategory;
using WeifenLuo.WinFormsUI.Docking;
using Microsoft.VisualBasic.FileIO;
using MelnoNo.DesktopViewer.UI.Tools.Stereo;
using MelnoNo.DesktopViewer.UI.Tools.ObjectProperties;
using System.Threading.Tasks;
using MelnoNo.DesktopViewer.UI.Tools.AddressSearch;
using MelnoNo.DesktopViewer.UI.Tools.ObjectSearch;
using MelnoNo.DesktopViewer.UI.Tools.PoIs;
using MelnoNo.DesktopViewer.UI.Tools.Measuring;
using MelnoNo.DesktopViewer.UI.Tools.Favorites;
using MelnoNo.DesktopViewer.UI.Tools.ShadowSimulation;
using MelnoNo.DesktopViewer.UI.Tools.VectorData;
using MelnoNo.DesktopViewer.UI.Tools.Recorder;
using MelnoNo.DesktopViewer.UI.Tools.Xray;
using MelnoNo.DesktopViewer.UI.Tools.Overlays;
using MelnoNo.DesktopViewer.UI.Tools.Panorama;
using MelnoNo.DesktopViewer.UI.Tools.Object;
using MelnoNo.WebViewer.UI.Tools.LayerSelector;
using Timer = System.Windows.Forms.Timer;

namespace MelnoNo.DesktopViewer.UI.General
{
    /// <summary>
    /// City viewer control.
    /// </summary>
    public partial class CityViewerControl : UserControl, ICityViewerControl
    {
        #region Initialization

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // Windows Form Designer support
            InitializeComponent();

            // Initialize csfields
            _setLoadingInstances = new HashSet<object>();
            _listPermanentToolMouseListeners = new List<MelnoNo.WebViewer.UI.Tools.IToolMouseListener>();
            _listPermanentToolKeyboardListeners = new List<MelnoNo.WebViewer.UI.Tools.IToolKeyboardListener>();
            // AddDockWindow appends every tool window here, and the toolbar builder, project
            // restore and project save all walk this list in order.
            this.DockWindows = new List<DockContent>();

            // Initialize main assembly for accessing application settings
            if (RuntimeConstants.IsInBrowserMode)
            {
                // In browser mode the assembly that called Initialize is used, because
                // Assembly.GetEntryAssembly can return null when the process was not started from
                // a managed executable.
                _asmExecuting = System.Reflection.Assembly.GetCallingAssembly();
            }
            else
            {
                _asmExecuting = System.Reflection.Assembly.GetEntryAssembly();
            }

            // Initialize timer for delayed rendering (e.g. after runtime settings)
            _timerDelayedRender = new Timer
                                      {
                                          Enabled = false,
                                          Interval = DelayedRenderInterval
                                      };

            //Initialize timer for user input
            _timerInput = new Timer()
                              {
                                  Enabled = false
                              };
            // The tick handler is attached here, but the timer stays disabled, so input processing
            // only begins once something enables it.
            _timerInput.Tick += OnInputTimer;
            // A configured interval of zero or less falls back to 30 ms, so the WinForms timer
            // never receives an invalid interval.
            _timerInput.Interval = ViewerSettings.GetDefaultInstance().InputTimerInterval > 0
                                       ? ViewerSettings.GetDefaultInstance().InputTimerInterval
                                       : 30;
            _stopwatchInput = new Stopwatch();
            // The route frame rate is 1000 divided by the configured interval in milliseconds, for
            // example 40 ms gives 25 frames per second. It reads the setting directly, not the
            // interval chosen just above.
            RouteManager.Framerate = (1000f/ViewerSettings.GetDefaultInstance().InputTimerInterval);


            // Initialize timer for object filter information
            _timerHover = new Timer()
                              {
                                  Enabled = false,
                                  Interval = 40
                              };
            // Hover handling runs on its own 40 ms timer, separate from the input timer, and stays
            // off until enabled.
            _timerHover.Tick += OnRenderControlMouseMoveIntermittent;

            // Initialize value for panning 'first point'
            _ptPanningStart.X = -1;
            // Both coordinates start at -1, the value the control uses before any panning start
            // point has been recorded.
            _ptPanningStart.Y = -1;

            // Initialize csfields for additional keyboard input
            _listPressedKeys = new List<Keys>();

            // Initialize dock panel for host windows
            _dockMainPanel = new DockPanel
            {
                Dock = DockStyle.Fill,
                AllowEndUserNestedDocking = true,
                DocumentStyle = DocumentStyle.DockingSdi
            };
            // The dock panel fills the tool strip container's content area. DockingSdi with nested
            // docking lets the tool windows dock around the main document.
            _tscMainContainer.ContentPanel.Controls.Add(_dockMainPanel);

            // Resizing the render surface triggers UpdateLayout, and key presses on it go to the
            // render control's key handlers.
            _wndRender = new RenderTargetControl();
            _wndRender.RenderTarget.SizeChanged += UpdateLayout;
            _wndRender.RenderTarget.KeyDown += OnRenderControlKeyDown;
            _wndRender.RenderTarget.KeyUp += OnRenderControlKeyUp;

            // If updates are disabled in the registry, the update menu item is greyed out and the
            // update client's automatic updates are switched off.
            if (RegistryHelper.IsUpdateDisabled())
            {
                _itemUpdates.Enabled = false;
                Shared.UpdateClient.Client.UpdateClient.Settings.AutomaticUpdate = false;
            }
        }

        #endregion

        #region User Interface

        /// <summary>
        /// Invalidates the main layout.
        /// </summary>
        private void UpdateLayout(object sender, EventArgs eventArgs)
        {
            // The self-assignment runs the NotificationBar setter again, so its layout work is
            // repeated whenever the render surface changes size.
            this.NotificationBar = this.NotificationBar; // force layout update via updating actions
        }

        /// <summary>
        /// Updates the user interface.
        /// </summary>
        private void UpdateUi()
        {
            // Any failure while refreshing controls is logged and swallowed, so a broken refresh
            // never escapes to the caller.
            try
            {
                if (Runtime != null)
                {
                    // Only one of the three fill-mode buttons can match the runtime's current
                    // FillMode, so the buttons act as a radio group.
                    _tsBtnSolid.Checked = Runtime.FillMode == FillMode.Solid;
                    _tsBtnWireframe.Checked = Runtime.FillMode == FillMode.WireFrame;
                    _tsBtnVertices.Checked = Runtime.FillMode == FillMode.Point;

                    // The front button means clockwise faces are culled, back means
                    // counter-clockwise faces are culled, and both means no culling. These three
                    // read the _runtime field directly.
                    _tsBtnFront.Checked = (_runtime).CullMode == CullMode.CullClockwiseFace;
                    _tsBtnBack.Checked = (_runtime).CullMode == CullMode.CullCounterClockwiseFace;
                    _tsBtnBoth.Checked = (_runtime).CullMode == CullMode.None;

                    _tsBtnShowCompass.Checked = Runtime.Hud.ShowCompass;
                    // The legend button also shows as checked when _bShowLegendIfAvailable is set,
                    // even if the HUD is not showing a legend yet.
                    _tsBtnShowLegend.Checked = Runtime.Hud.ShowLegend || _bShowLegendIfAvailable;
                    _tsBtnShowAddressInfo.Checked = ViewerSettings.GetInstance().ShowAddressInfo;
                    _tsBtnModelInfo.Enabled = Runtime.IsModelLoaded;
                    // Always-on-top needs a parent form whose TopMost can be mirrored. Without
                    // one, the button is disabled and unchecked.
                    if (ParentForm != null)
                    {
                        _tsBtnAlwaysOnTop.Enabled = true;
                        _tsBtnAlwaysOnTop.Checked = ParentForm.TopMost;
                    }
                    else
                    {
                        _tsBtnAlwaysOnTop.Enabled = _tsBtnAlwaysOnTop.Checked = false;
                    }

                    _tsBtnPedestrian.Checked = Runtime.Camera.Mode == CameraMode.Pedestrian;
                    _tsBtnPlane.Checked = Runtime.Camera.Mode == CameraMode.Plane;
                    _tsBtnOrtho.Checked = Runtime.Camera.Mode == CameraMode.Orthographic;

                    _tsBtnCollision.Checked = Runtime.Camera.CollisionDetection;
                    // The pedestrian height label appears only in pedestrian camera mode.
                    _tslPedHeight.Visible = Runtime.Camera.Mode == CameraMode.Pedestrian;
                }

                // The jump, copy-location, coordinate boxes and recent-locations combo need a
                // loaded model, so they share one flag that is false when there is no runtime.
                bool enable = Runtime != null && Runtime.IsModelLoaded;
                _tsBtnJumpPosition.Enabled =
                    _tsBtnCopyLocation.Enabled = _textHeight.Enabled = _textEasting.Enabled = _textNorthing.Enabled = enable;

                _tsComboLastLocations.Enabled = enable;

                if (enable)
                {
                    _tslDescription.Text = Runtime.Model.ModelDescription;
                    _tslModel.Text = Runtime.Model.ModelName;

                    // A default project shows no project label. Any other project shows its name.
                    _tslProject.Visible = !Project.IsDefault;
                    if (!Project.IsDefault)
                    {
                        _tslProject.Text = Project.Name;
                    }
                    // Once a model is loaded the progress overlay is hidden. It may still be null
                    // if this runs before OnLoad creates it.
                    if (_ctrlProgress != null)
                    {
                        _ctrlProgress.Visible = false;
                    }
                }
                else
                {
                    _tslProject.Visible = true;
                    if (Project != null && !Project.IsDefault && _runtime.IsModelLoaded)
                    {
                        _tslProject.Text = Project.Name;
                        _tslModel.Text =
                            _tslDescription.Text = "";
                    }
                    else
                    {
                        // With nothing loaded, the three labels show the company, a version string
                        // and the product. For example, Version 3.2 and Build 118 give "v3.2
                        // (Build 118)".
                        _tslDescription.Text = this.Company;
                        _tslModel.Text = "v" + this.Version + " (Build " + this.Build + ")";
                        _tslProject.Text = this.Product;
                    }
                }
            }
            catch (Exception e)
            {
                // When a debugger is attached, execution breaks here first so the failure can be
                // inspected before it is logged.
                if (Debugger.IsAttached)
                    Debugger.Break();
                LogManager.GetLogger(GetType()).Error(e.Message, e);
            }
        }

        public void StartDelayedRenderTimer()
        {
            // The timer's Tag holds how many renders are still owed. A call while the timer is
            // running adds one more tick instead of starting again.
            if (_timerDelayedRender.Enabled)
            {
                // The cast relies on Tag having been set by the else branch when the timer was
                // enabled.
                int iterations = (int)_timerDelayedRender.Tag;
                _timerDelayedRender.Tag = iterations + 1;
            }
            else
            {
                // The handler is attached only when starting from the disabled state and is
                // detached when the countdown ends, so one burst never gets two subscriptions.
                _timerDelayedRender.Tick += OnDelayedRenderTimer;
                _timerDelayedRender.Enabled = true;
                _timerDelayedRender.Tag = DelayRenderCount; // do six iterations
            }
        }

        /// <summary>
        /// Gets triggered by delayed render timer to finish renderings
        /// </summary>
        private void OnDelayedRenderTimer(object sender, EventArgs e)
        {
            try
            {
                // A burst started with count N renders N+1 times. Ticks see N, N-1, ... 0, and the
                // tick that sees 0 stops the timer but still renders.
                int nOpenIterations = (int)_timerDelayedRender.Tag;
                if (nOpenIterations <= 0)
                {
                    _timerDelayedRender.Stop();
                    _timerDelayedRender.Enabled = false;
                    _timerDelayedRender.Tick -= OnDelayedRenderTimer;
                }
                else
                {
                    nOpenIterations--;
                }
                _timerDelayedRender.Tag = nOpenIterations;
                // The C runtime's _fpreset reinitializes floating-point state before each render.
                Native._fpreset();
                // Ticks are harmless without a model: the countdown still runs, but nothing is
                // drawn.
                if (_runtime != null && _runtime.IsModelLoaded)
                    _runtime.Render();
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
        }

        #endregion

        #region Base Events

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.UserControl.Load"></see> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                // Tool windows are created only after the base Load and a layout pass, once the
                // control has its size and handle.
                base.OnLoad(e);
                PerformLayout();

                // create tools
                _formObjectTool = new ObjectToolForm(this);
                // Each AddDockWindow call registers a left-docked, hidden and disabled window. The
                // order of these calls sets the order of menu entries and toolbar buttons within a
                // category.
                this.AddDockWindow(_formObjectTool, DockState.DockLeft);

                _formMeasuring = new MelnoNo.WebViewer.UI.Tools.Measuring.MeasuringForm(this);
			    this.AddDockWindow(_formMeasuring, DockState.DockLeft);

                _formObjectSearch = new ObjectSearchForm(this);
                this.AddDockWindow(_formObjectSearch, DockState.DockLeft);

                _formAddressSearch = new AddressSearchForm(this);
			    this.AddDockWindow(_formAddressSearch, DockState.DockLeft);

                _formPoiSearch = new PoiSearchForm(this);
                this.AddDockWindow(_formPoiSearch, DockState.DockLeft);

                _formRecorder = new RecorderForm(this);
                this.AddDockWindow(_formRecorder, DockState.DockLeft);

                _formStereo = new StereoForm(this);
                this.AddDockWindow(_formStereo, DockState.DockLeft);

                _formXray = new XrayForm(this);
                this.AddDockWindow(_formXray, DockState.DockLeft);

                _formShadows = new ShadowSimulationForm(this);
                this.AddDockWindow(_formShadows, DockState.DockLeft);

                _formFavorites = new FavoritesForm(this);
                this.AddDockWindow(_formFavorites, DockState.DockLeft);

                _formOverlays = new OverlayForm(this);
                this.AddDockWindow(_formOverlays, DockState.DockLeft);

                _formPointCloudPanorama = new PointCloudPanoramaForm(this);
                this.AddDockWindow(_formPointCloudPanorama, DockState.DockLeft);

                _formMap = new MapForm(this);
                this.AddDockWindow(_formMap, DockState.DockLeft);

                // The vector data window receives the map window, so the map window must be
                // created first.
                _formVectorData = new VectorDataForm(this, _formMap);
                this.AddDockWindow(_formVectorData, DockState.DockLeft);
                // The road condition tool exists only when the startup arguments contain
                // "panorama".
                if (_dicArgs.ContainsKey("panorama"))
                {
                    _formRoadCondition = new RoadConditionForm(this);
                    this.AddDockWindow(_formRoadCondition, DockState.DockLeft);
                }

                //create tools menu items
                PopulateToolsStrip();
                // The debug menu appears when a "debug" argument was passed or a debugger is
                // attached.
                _menuDebug.Visible = _dicArgs.ContainsKey("debug") || Debugger.IsAttached;

                // Property Window
                _formLayerSelector = new LayerSelectorForm(this);
                this.AddDockWindow(_formLayerSelector, DockState.DockRight);
                _formProperties = new ObjectPropertiesForm(this);
                this.AddDockWindow(_formProperties, DockState.DockRight);
                // The property tool is wired to the properties, POI search and overlay windows,
                // which is why those windows are created before it.
                _toolProperty = new ObjectPropertyTool(this, _formProperties, _formPoiSearch, _formOverlays);
                // Objects with these two semantic functions show a hand cursor when the mouse is
                // over them.
                _toolProperty.HandCursorForMouseOver.AddRange(new[] { SemanticFunction.parken, SemanticFunction.Veranstaltung });
                _toolProperty.HighlightObjects = true;
                _toolProperty.OpenMenuIfNoMouseOver = true;

                // Add progress bar
                this._ctrlProgress = new ProgressControl();
                // The progress overlay is a child of the render surface so it draws over the 3D
                // view. UpdateUi hides it once a model is loaded.
                this._wndRender.RenderTarget.Controls.Add(_ctrlProgress);

                // This only turns the timer off. It does not detach a Tick handler that
                // StartDelayedRenderTimer may have added.
                _timerDelayedRender.Enabled = false;
                // The location strip's designer visibility is remembered as the initial
                // show-location state.
                this._bShowLocation = _stripLocation.Visible;

                ViewerSettings instance = ViewerSettings.GetInstance();
                // The toolbar and status labels are synced once, now that the tool windows and
                // progress overlay exist.
                UpdateUi();
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                // Unlike the other handlers here, a load failure is logged with a "(rethrow)"
                // prefix and passed on, so the host sees it.
                LogManager.GetLogger(GetType()).Error("(rethrow) " + ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Populates the tool strip menu with all tool windows.
        /// </summary>
        private void PopulateToolsStrip()
        {
            // The strip is cleared and rebuilt from scratch. Categories are listed in the order
            // they first appear in DockWindows, and Invalid and duplicates are skipped.
            _stripTools.Items.Clear();
            IList<ToolCategory> listCategories = new List<ToolCategory>();
            foreach (DockContent dock in this.DockWindows)
            {
                if (dock is TemplateToolWindow tool && tool.Category != ToolCategory.Invalid && !listCategories.Contains(tool.Category))
                {
                    listCategories.Add(tool.Category);
                }
            }

            // The second pass adds buttons one category at a time, so tools of the same category
            // sit together even if they were registered apart.
            for (var iCategory = 0; iCategory < listCategories.Count; iCategory++)
            {
                foreach (DockContent dock in this.DockWindows)
                {
                    if (dock is TemplateToolWindow tool && tool.Category == listCategories[iCategory])
                    {
                        // The button's Tag holds its dock window, which is how the dock-state
                        // handler and RemoveDockWindow find it later.
                        var toolStripButton = new ToolStripButton(dock.Icon.ToBitmap());
                        toolStripButton.ToolTipText = dock.Text + ": " + tool.Description;
                        toolStripButton.Tag = dock;
                        toolStripButton.Click += OnToolButtonClick;
                        _stripTools.Items.Add(toolStripButton);
                        // Each button's checked state follows its window through DockStateChanged.
                        dock.DockStateChanged += OnToolDockStateChanged;
                    }
                }

                // This condition puts a separator after every category except the last. With three
                // categories it fires for indexes 0 and 1, with two categories only for 0, and
                // with one category never.
                if ((iCategory == 0 && listCategories.Count > 1)
                    || (iCategory == listCategories.Count - 2 && listCategories.Count > 2)
                    || (iCategory > 0 && iCategory < (listCategories.Count - 2)))
                {
                    _stripTools.Items.Add(new ToolStripSeparator());
                }
            }
        }

        /// <summary>
        /// Adds the dock window and window tool menu item.
        /// </summary>
        /// <param name="dock">The dock.</param>
        /// <param name="state">The state.</param>
        internal void AddDockWindow(DockContent dock, DockState state)
        {
            // Document state belongs to the primary render view, so passing it for a tool window
            // throws.
            if (state == DockState.Document)
            {
                throw new Exception("DockState Document is only allowed for the primary render target.");
            }
            // With HideOnClose, closing a tool window only hides it, so it stays in DockWindows
            // and can be reopened.
            dock.HideOnClose = true;
            dock.AutoScroll = true;
            dock.Visible = false;
            // The window starts invisible and disabled. ShowHint chooses where it docks when it is
            // first shown.
            dock.ShowHint = state;
            dock.Enabled = false;
            this.DockWindows.Add(dock);

            // Only template tool windows with a valid category get a menu entry. Misc goes
            // straight into the Tools menu, and any category not handled by the switch gets no
            // entry.
            if (dock is TemplateToolWindow tool)
            {
                if (tool.Category != ToolCategory.Invalid)
                {
                    var menuItem = new ToolStripMenuItem(dock.Text);
                    menuItem.Tag = dock;
                    menuItem.Click += OnWindowItemClick;
                    menuItem.Image = dock.Icon.ToBitmap();
                    switch (tool.Category)
                    {
                        case ToolCategory.SearchInformation:
                            _itemSearchTools.DropDownItems.Add(menuItem);
                            break;
                        case ToolCategory.AnalysisSimulation:
                            _itemAnalysisTools.DropDownItems.Add(menuItem);
                            break;
                        case ToolCategory.Presentation:
                            _itemPresentationTools.DropDownItems.Add(menuItem);
                            break;
                        case ToolCategory.Visualization:
                            _itemVisualizationTools.DropDownItems.Add(menuItem);
                            break;
                        case ToolCategory.Misc:
                            _menuTools.DropDownItems.Add(menuItem);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Called when tools dock state changes.
        /// </summary>
        private void OnToolDockStateChanged(object sender, EventArgs e)
        {
            // Only toolbar buttons carry a dock window as their Tag, so any item that matches can
            // be cast to a button.
            DockContent dock = (DockContent)sender;
            foreach (ToolStripItem item in _stripTools.Items)
            {
                if (item.Tag == dock)
                {
                    ((ToolStripButton)item).Checked = dock.DockState != DockState.Hidden && dock.DockState != DockState.Unknown;
                }
            }
        }

        /// <summary>
        /// Removes the dock window and destroys the window tool menu item.
        /// </summary>
        /// <param name="content"></param>
        internal void RemoveDockWindow(DockContent content)
        {
            // Browser mode has no docking, so removal throws there.
            if (RuntimeConstants.IsInBrowserMode)
            {
                throw new Exception("No docking support while in browser mode");
            }
            // Close is called only when the window was registered. The toolbar is searched in
            // either case.
            if (this.DockWindows.Remove(content))
            {
                content.Close();
            }
            for (var i = 0; i < _stripTools.Items.Count; i++)
            {
                if (_stripTools.Items[i].Tag == content)
                {
                    var item = _stripTools.Items[i];
                    _stripTools.Items.RemoveAt(i);
                    item.Tag = null;
                    // Detaching the click handler and clearing the Tag leaves the removed button
                    // with no reference back to the window.
                    item.Click -= OnToolButtonClick;
                }
            }
        }

        #endregion

        #region Render Control


        /// <summary>
        /// Gets triggered when rendertarget or parent form loses focus
        /// </summary>
        private void OnRenderControlFocusLost(object sender, EventArgs e)
        {
            // Clearing the held keys stops keys that were released while the control lacked focus
            // from staying pressed, since their KeyUp never reaches the render surface.
            _listPressedKeys.Clear();
            // If the camera is still moving and the focus loss was not caused by the render
            // window's own focusing, StartInput is called again.
            if (_runtime.IsMoving && !_wndRender.Focussing)
                StartInput();

            // Render again after focus loss
            StartDelayedRenderTimer();
        }

        #endregion

        #region Project Management

        /// <summary>
        /// Loads the project and all corresponding files of it
        /// </summary>
        internal void LoadProject(String strProject, Boolean bIsTemp = false, Location start = null, Location locStartLookAtTarget = null, string strJumpToID = null, string strHighlightID = null)
        {
            // Invoke if asynch (e.g. execution within new window)
            if (this.InvokeRequired)
            {
                // Calls from another thread are run synchronously on the UI thread with the same
                // arguments. The return stops this call from running a second time.
                this.Invoke((Action)delegate { LoadProject(strProject, bIsTemp, start, locStartLookAtTarget, strJumpToID, strHighlightID); });
                return;
            }

            // A non-default project is closed first. If CloseProject returns false, loading is
            // abandoned. For the default project, only a loaded model is closed.
            if (Project.IsDefault == false)
            {
                if (!CloseProject())
                {
                    return;
                }
            }
            else if (_runtime.IsModelLoaded)
            {
                CloseModel(false);
            }

            try
            {
                _bProjectIsTemp = bIsTemp;
                // Let the project manager restore the project(s)
                TemplateToolWindow.Project = ProjectManager.RestoreSettings(strProject, DockWindows, _dockMainPanel, GetDockContentPersistString);
                if (start != null)
                {
                    IVertex lookAt = new GeoVector3();
                    if (locStartLookAtTarget != null)
                    {
                        lookAt = locStartLookAtTarget.Geo;
                    }
                    // A start location from the caller replaces the project's start view but keeps
                    // its model. Without a look-at target, the look-at point is a newly
                    // constructed GeoVector3.
                    Project.ModelContext = new StartLocation(Project.ModelContext.Model, start.Geo.X, start.Geo.Y, start.Geo.Z, lookAt.X, lookAt.Y, lookAt.Z);
                }

                if (strJumpToID != null || strHighlightID != null)
                {
                    // Both IDs are assigned together, so passing only one clears the other in the
                    // model context.
                    Project.ModelContext.JumpToID = strJumpToID;
                    Project.ModelContext.HighlightID = strHighlightID;
                }

                //save previous settings in the runtime
                LoadSettingsFromRuntime(ViewerSettings.GetDefaultInstance());

                if (Project.ViewerSettings != null)
                {
                    ViewerSettings.SetProjectSettings(Project.ViewerSettings);
                    LoadSettingsToRuntime(Project.ViewerSettings);
                }

                //load project, else search for model and load that
                if (!string.IsNullOrEmpty(Project.ModelContext.Model))
                {
                    _strLastOpenedModel = Project.ModelContext.Model;
                }
                else
                {
                    // Without a model path in the project, a model is searched for in the project
                    // file's directory.
                    _strLastOpenedModel = SearchModel(Path.GetDirectoryName(strProject));
                }
                if (string.IsNullOrEmpty(_strLastOpenedModel))
                {
                    var x = TemplateMessageBox.ShowDialog(this, Resources.strModel,
                        Resources.strProjectNoModelWarning, SystemIcons.Question, MessageBoxButtons.YesNo);

                    // Yes opens the project properties dialog, and its model choice is picked up
                    // afterwards. No only shows a second warning, and the project loads without a
                    // model.
                    if (x == DialogResult.Yes)
                    {
                        OnProjectPropertiesItemClick(this, EventArgs.Empty);
                        if (!string.IsNullOrEmpty(Project.ModelContext.Model))
                        {
                            _strLastOpenedModel = Project.ModelContext.Model;
                        }
                    }
                    else
                    {
                        TemplateMessageBox.ShowDialog(this, Resources.strWarning,
                            Resources.strProjectNoModelWarning2, SystemIcons.Warning, MessageBoxButtons.OK);
                    }
                }
                if (!string.IsNullOrEmpty(_strLastOpenedModel))
                {
                    Location loc = null;
                    Location dir = null;
                    if (!string.IsNullOrEmpty(Project.ModelContext.Location))
                    {
                        loc = new Location(Converter.StringToGeoVector(Project.ModelContext.Location));
                    }
                    // A view direction is parsed only when a location was parsed, because the
                    // direction string is turned into a target relative to that location.
                    if (loc != null && !string.IsNullOrEmpty(Project.ModelContext.Direction))
                    {
                        dir = Converter.StringToTarget(loc, Project.ModelContext.Direction);
                    }
                    // This is read before LoadModel. When the model was only found by the
                    // directory search, the model path is cleared again afterwards so it is not
                    // written into the project.
                    bool needsReset = // reset model information if not present in the project (and is just internal)
                        string.IsNullOrEmpty(Project.ModelContext.Model);
                    LoadModel(_strLastOpenedModel, loc, dir, strJumpToID, strHighlightID, true);
                    if (needsReset)
                    {
                        Project.ModelContext.Model = null;
                    }
                }

                //add project to list of last opened stuff
                ViewerSettings.AddProjectMruEntry(strProject);
                // On success the project is added to the recent list, named in the status bar and
                // announced through ProjectLoaded.
                _tslProject.Text = Project.Name;

                if (this.ProjectLoaded != null)
                {
                    this.ProjectLoaded(this, new EventArgs<CityViewerProject>(this.Project));
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(GetType()).Error(e.Message, e);
                // After any failure the default project and dock layout are restored, and the
                // error is shown rather than thrown.
                TemplateToolWindow.Project = ProjectManager.RestoreDefaultSettings(DockWindows, _dockMainPanel, _tscMainContainer, GetDockContentPersistString);
                TemplateMessageBox.ShowDialog(this, Resources.strError, e, true);
            }
        }

        /// <summary>
        /// Saves the project and all corresponding tool files of it (into a given directory).
        /// </summary>
        private bool SaveProject(string strFilename, bool bMessageBoxSaved, string strProjectDockStates = null)
        {
            string strOldPath = null;
            try
            {
                // The target filename is published on TemplateToolWindow before the project folder
                // path is computed, so GetProjectPath can base the folder on it.
                TemplateToolWindow.CurrentlySavinProjectPath = strFilename;
                var strProjectPath = TemplateToolWindow.GetProjectPath(false);
                // If a project folder already exists, it is remembered as the old path, and a
                // second path is computed with CurrentlySavingProject set. Tools then save into a
                // fresh folder that later replaces the old one.
                if (Directory.Exists(strProjectPath))
                {
                    strOldPath = strProjectPath;
                    TemplateToolWindow.CurrentlySavingProject = true;
                    strProjectPath = TemplateToolWindow.GetProjectPath(false); // do again because of filename modifications
                    if (Directory.Exists(strProjectPath))
                    {
                        Shared.Classes.Tools.SaveDeleteDirectory(strProjectPath);
                    }
                }
                Directory.CreateDirectory(strProjectPath);

                foreach (DockContent dock in this.DockWindows)
                {
                    // A tool answering Cancel stops the whole save with false. The finally block
                    // still clears CurrentlySavingProject.
                    if (dock is TemplateToolWindow tool && tool.SaveSettings(true) == DialogResult.Cancel)
                    {
                        return false;
                    }
                }

                if (_runtime.IsModelLoaded)
                {
                    // The camera position is stored as a geo point, and the direction is stored as a geo
                    // point one direction vector ahead of the camera.
                    GeoVector3 pos = new Location(_runtime.Camera.Position).Geo;
                    Project.ModelContext.Location = ViewerSettings.VectorToString(pos.X, pos.Y, pos.Z);
                    // For example, a camera at local (100, 200, 50) looking along (0, 1, 0) stores
                    // the geo point of (100, 201, 50) as its direction.
                    GeoVector3 dir = new Location(_runtime.Camera.Position + _runtime.Camera.Direction).Geo;
                    Project.ModelContext.Direction = ViewerSettings.VectorToString(dir.X, dir.Y, dir.Z);
                }

                //save general runtime settings
                LoadSettingsFromRuntime(ViewerSettings.GetInstance());

                // A filename means Save As to that file. Otherwise the project is saved to its
                // existing file.
                if (!string.IsNullOrEmpty(strFilename))
                {
                    ProjectManager.SaveAs(Project, strFilename, DockWindows, DockMainPanel, strProjectDockStates);
                }
                else
                {
                    ProjectManager.Save(Project, DockWindows, DockMainPanel, strProjectDockStates);
                }
                // A project folder that no tool wrote anything into is deleted rather than kept
                // empty.
                var projectFiles = Directory.GetFileSystemEntries(strProjectPath).Length != 0;
                if (!projectFiles)
                {
                    Shared.Classes.Tools.SaveDeleteDirectory(strProjectPath);
                }

                // When an old folder existed, tools are told about the move, the old folder is
                // deleted, and the new folder is moved into its place if it has files.
                if (strOldPath != null)
                {
                    foreach (DockContent dock in this.DockWindows)
                    {
                        if (dock is TemplateToolWindow tool)
                        {
                            tool.BeforeMoveDirectory(strProjectPath, strOldPath);
                        }
                    }

                    Shared.Classes.Tools.SaveDeleteDirectory(strOldPath);
                    if (projectFiles)
                    {
                        Shared.Classes.Tools.MoveDirectory(strProjectPath, strOldPath);
                    }
                }

                // Every template tool gets DoneSaving after all files are in their final place.
                foreach (DockContent dock in this.DockWindows)
                {
                    if (dock is TemplateToolWindow tool)
                    {
                        tool.DoneSaving();
                    }
                }
                // The published save path is cleared only on this success path.
                TemplateToolWindow.CurrentlySavinProjectPath = null;

                ViewerSettings.AddProjectMruEntry(strFilename);
                _tslProject.Text = Project.Name;
                if (bMessageBoxSaved)
                {
                    // The optional confirmation shows the project's filename after the success
                    // message.
                    TemplateMessageBox.ShowDialog(this, Resources.strSuccess, Resources.strProjectSaved + Environment.NewLine + Environment.NewLine + Project.Filename, SystemIcons.Information, MessageBoxButtons.OK);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Save errors are logged and shown, and the method returns false.
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
            finally
            {
                // CurrentlySavingProject is reset whether the save succeeds, is cancelled or
                // fails.
                TemplateToolWindow.CurrentlySavingProject = false;
            }
            return false;
        }

        #endregion
    }
}
