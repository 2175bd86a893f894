/*
 * Handles the viewer control's startup and its menu, toolbar and location-bar events, and passes
 * each user action to the 3D runtime, the dock panel or a dialog. LoadRuntime has to run first: it
 * creates _runtime, wires its events, restores the window layout and replays a model load that was
 * requested before startup. Most handlers then check _runtime or Runtime.IsModelLoaded before
 * acting. Menu Opening handlers copy the current runtime, HUD and dock state into the Checked and
 * Enabled flags of the items, and several click handlers toggle based on those flags. The
 * location-bar text boxes feed OnJumpBtnClick, either through the jump button or through pasted
 * coordinates that OnStripLocationTextChanged confirms.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.WebViewer;
using MelnoNo.WebViewer.UI.General;
using MelnoNo.WebViewer.UI.Settings;
using MelnoNo.WebViewer.Utils;

using CityViewer.XML.Settings;
using CityViewer.XML.Tools;
using CityViewer.XML.Types;

using log4net;

using Microsoft.Xna.Framework.Graphics;

using Shared.Classes;

using SlimMath;

using WeifenLuo.WinFormsUI.Docking;

namespace MelnoNo.DesktopViewer.UI.General
{
    public partial class CityViewerControl : UserControl, ICityViewerControl
    {
        #region Loading

        #region LoadRuntime

        /// <summary>
        /// first time loading of the runtime
        /// </summary>
        public virtual void LoadRuntime()
        {
            // Runs once: later calls, and calls inside the designer, do nothing because _runtime
            // is already set or design mode is detected.
            if (!Shared.Classes.Tools.IsDesignMode(this) && _runtime == null)
            {
                ViewerSettings settings = ViewerSettings.GetInstance();

                int iAntialiasingLevel = settings.AntialiasingLevel;

                // The antialiasing level comes from the settings at creation time, because it is
                // passed to the runtime factory rather than set afterwards.
                _runtime = CreateRuntime(iAntialiasingLevel);

                if (_runtime == null)
                {
                    // A null runtime cannot be recovered from, so startup stops here before any
                    // event is wired or any window is restored.
                    throw new RuntimeException();
                }

                // (Mono makes a new handle for the render target when its form is docked below,
                // where Windows only reparents the window: the runtime is moved to the new one.)
                _wndRender.RenderTarget.HandleCreated += delegate
                {
                    if (_runtime != null)
                        _runtime.RenderControlHandle = _wndRender.RenderTarget.Handle;
                };

                InputEnabled = true;

                // The memory manager gets the runtime so it can reduce the far plane when memory
                // is low; it is registered before any model is loaded.
                _SaveMemoryByDecreaseFarplane = new SaveMemoryByDecreaseFarplane(_runtime);

                MemoryModeManager.RegisterMemoryUsageManager(_SaveMemoryByDecreaseFarplane);

                // Model, cache, camera and password events are subscribed before the pending load
                // request at the end of this method is replayed, so that load already reaches
                // these handlers.
                _runtime.ModelLoading += OnModelLoading;
                _runtime.ModelLoaded += OnModelLoaded;
                _runtime.ModelClosed += OnModelClosed;
                _runtime.ModelLoadingFailed += OnModelLoadingFailed;
                _runtime.ErrorOccured += OnRuntimeErrorOccurred;

                _runtime.CacheManager.OperationStarted += OnCacheOperationStarted;
                _runtime.CacheManager.OperationFinished += OnCacheOperationFinished;

                _runtime.Camera.CameraModified += OnCameraModified;

                _runtime.PasswordRequest += OnPasswordRequest;

                // Streaming and overlay loading share the same start and finish handlers, so both
                // drive the same loading indicator; _bLoadingProgressActive starts out false.
                _runtime.StreamingStarted += OnLoadingStarted;
                _runtime.StreamingFinished += OnLoadingFinished;

                _runtime.OverlayLoadingStarted += OnLoadingStarted;
                _runtime.OverlayLoadingFinished += OnLoadingFinished;

                _bLoadingProgressActive = false;

                // Stored settings are applied only after the events are wired, so changes they
                // cause are reported through the handlers above.
                LoadSettingsToRuntime(settings);

                // Reading Control.Handle forces the window handle to be created if it does not
                // exist yet; the value is cached in _handle.
                _handle = Handle;

                // Keys that the control treats as navigation input: page up/down, plus/minus,
                // WASD, the arrow keys and T.
                _listValidKeys = new List<Keys>();
                _listValidKeys.Add(Keys.Prior);
                _listValidKeys.Add(Keys.Add);
                _listValidKeys.Add(Keys.Subtract);
                _listValidKeys.Add(Keys.Next);
                _listValidKeys.Add(Keys.A);
                _listValidKeys.Add(Keys.D);
                _listValidKeys.Add(Keys.W);
                _listValidKeys.Add(Keys.S);
                _listValidKeys.Add(Keys.Up);
                _listValidKeys.Add(Keys.Down);
                _listValidKeys.Add(Keys.Left);
                _listValidKeys.Add(Keys.Right);
                _listValidKeys.Add(Keys.T);

                Shared.UpdateClient.Client.UpdateClient.Initialize(Product, Version, Build, this, false, RuntimeConstants.IsInBrowserMode, true, false, false, null);

                // Cache recovery runs before the layout is restored and before any model is
                // loaded, so a model load does not start on an unrecovered cache.
                _runtime.CacheManager.RecoverIfNecessary();

                //Load Window Layout
                ProjectManager.RestoreDefaultSettings(DockWindows, _dockMainPanel, _tscMainContainer, GetDockContentPersistString);


                // Restoring a saved layout may leave the render window out of the document area,
                // so it is forced back as the filling document.
                if (_dockMainPanel.ActiveDocument != _wndRender)
                {
                    _wndRender.Dock = DockStyle.Fill;
                    _wndRender.Show(_dockMainPanel, DockState.Document);
                }

                if (_formLayerSelector.DockPanel != _dockMainPanel)
                {
                    _formLayerSelector.DockPanel = _dockMainPanel;
                }
                // The layer selector and properties windows are bound to the main dock panel even
                // when the restored layout did not place them.
                _formProperties.DockPanel = _dockMainPanel;


                // A load requested before the runtime existed is carried out now with its saved
                // start location, look-at target, jump and highlight ids; the fields are cleared
                // afterwards so it runs only once.
                if (_strPreInitLoadRequest != null)
                {
                    LoadModel(_strPreInitLoadRequest, _locStart, _locStartLookAtTarget, _strJumpToId, _strHighlightId, true);
                    _strPreInitLoadRequest = null;
                    _locStart = null;
                    _locStartLookAtTarget = null;
                    _strHighlightId = null;
                    _strJumpToId = null;
                }

                //UpdateUi
                UpdateUi();
            }
        }

        /// <summary>
        /// Callback for restoring the dock layout: maps a persisted type name to a live window.
        /// Matching uses the full type name from GetType().ToString(), so renaming or moving a
        /// window class stops saved layouts from finding it. The first match in DockWindows wins,
        /// the render window is the fallback, and unknown names return null.
        /// </summary>
        private IDockContent GetDockContentPersistString(string strType)
        {
            //Find Window in DockWindows
            foreach (DockContent dockContent in DockWindows)
            {
                if (dockContent.GetType().ToString() == strType)
                {
                    return dockContent;
                }
            }

            //Could not find window in DockWindows

            if (strType == _wndRender.GetType().ToString())
            {
                return _wndRender;
            }
            return null;
        }

        #endregion

        #endregion

        #region SetBlindMode

        /// <summary>
        /// Shows or hides the progress overlay with the given text
        /// </summary>
        /// <param name="bActive"></param>
        /// <param name="strText"></param>
        public void SetBlindMode(bool bActive, string strText)
        {
            // Does nothing when no progress control exists; otherwise the text is set before the
            // visibility changes, and the control is invalidated to redraw.
            if (_ctrlProgress != null)
            {
                _ctrlProgress.Text = strText;
                _ctrlProgress.Visible = bActive;
                Invalidate();
            }
        }

        #endregion

        #region ProgressController

        /// <summary>
        /// Only one ProgressController exists at a time, tied to the owner that first asked for it.
        /// The same owner gets the same instance back; any other owner gets null until the
        /// controller is released and OnProgressControllerReleased clears the field.
        /// </summary>
        public ProgressController GetProgressController(object objOwner)
        {
            if (_progressController != null)
            {
                if (_progressController.Owner != objOwner)
                {
                    return null;
                }
                return _progressController;
            }

            _progressController = new ProgressController(_tspOperation, objOwner, OnProgressControllerReleased);
            return _progressController;
        }

        private void OnProgressControllerReleased(object sender, EventArgs e)
        {
            _progressController = null;
        }

        #endregion

        #region Events


        /// <summary>
        /// Jumps to the selected start location in the view
        /// </summary>
        private void OnSelectedStartLocationIndexChanged(object sender, EventArgs e)
        {
            // A non-null Tag on the combo box suppresses the jump, so code that fills or changes
            // the combo can set Tag to avoid moving the camera. Jumping also needs a loaded model.
            if (_tsComboLastLocations.Tag == null && _runtime != null && _runtime.IsModelLoaded)
            {
                StartLocation location = _tsComboLastLocations.SelectedItem as StartLocation;
                JumpToStartLocation(location);
            }
        }

        /// <summary>
        /// Load a recent project file
        /// </summary>
        private void OnRecentProjectMenuItemClick(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item != null)
            {
                // The menu item's text is the project path, because OnFileMenuOpening builds these
                // items from the MRU path list.
                LoadProject(item.Text, false, null, null, null, null);
            }
        }

        /// <summary>
        /// Shows the help file
        /// </summary>
        private void OnHelpItemClick(object sender, EventArgs e)
        {
            try
            {
                // If the help file cannot be opened, the error is logged and shown in a message
                // box instead of escaping the click handler.
                Help.ShowHelp(this, "CityViewer.chm");
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                Shared.UI.Forms.TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Reset camera
        /// </summary>
        private void OnResetCameraItemClick(object sender, EventArgs e)
        {
            if (_runtime != null && _runtime.IsModelLoaded)
            {
                _runtime.Camera.Reset();
                // The render is delayed through a timer instead of being called directly.
                StartDelayedRenderTimer();
            }
        }

        /// <summary>
        /// Set the camera direction to north
        /// </summary>
        private void OnOriantateNorthItemClick(object sender, EventArgs e)
        {
            if (_runtime != null && _runtime.IsModelLoaded)
            {
                Vector3 northDirection = Shared.Classes.Location.UpAxis == CoordinateSystemAxis.Z ? new Vector3(0, 1, 0) : new Vector3(0, 0, 1);

                // When a flight service exists, it navigates to the current camera position, so
                // the view changes through that service; otherwise the direction is set at once to
                // the north vector for the current up axis, which is (0,1,0) when Z is up and
                // (0,0,1) otherwise.
                if (_svcFlight != null)
                {
                    _svcFlight.NavigateTo(_runtime.Camera.Position, true, true);
                }
                else
                {
                    _runtime.Camera.Direction = northDirection;
                }

                StartDelayedRenderTimer();
            }
        }

        /// <summary>
        /// Open model
        /// </summary>
        protected void OnOpenItemClick(object sender, System.EventArgs e)
        {
            if (_runtime != null)
            {
                OpenModelForm frmServerBrowse = new OpenModelForm();
                // The result of the dialog is handled in OnOpenModelFormClosed rather than here.
                frmServerBrowse.FormClosed += OnOpenModelFormClosed;
                ShowDialogForm(frmServerBrowse);
            }
        }

        private void OnFileMenuOpening(object sender, EventArgs e)
        {
            _itemScreenshot.Enabled = Runtime.IsModelLoaded;
            // Close is enabled while model information is being fetched, or when a model is loaded
            // without a real project (no project, or the default one); a real project is closed
            // through the project menu items.
            _itemClose.Enabled = _bGettingModelInformation || (Runtime.IsModelLoaded && (Project == null || Project.IsDefault));

            _itemOpen.Enabled = true;
            _itemOpenProject.Enabled = true;

            // isProject is true when there is no project at all, so the project items stay enabled
            // even without a project.
            bool isProject = (Project == null || (!Project.IsDefault));

            _itemProjectProperties.Enabled = _itemCloseProject.Enabled = isProject;
            // A temporary project cannot be saved in place, only saved under a new name.
            _itemSaveProject.Enabled = isProject && !_bProjectIsTemp;
            _itemSaveProjectAs.Enabled = isProject || _runtime.IsModelLoaded;

            //Recently opened projects
            if (ViewerSettings.GetDefaultInstance().ProjectMruList.Count > 0)
            {
                // The recent-projects submenu is rebuilt on every opening when the MRU list has
                // entries, so it follows the current list and each new item gets its own click
                // handler.
                _itemRecentlyOpenedProjects.DropDownItems.Clear();
                foreach (string strProjectPath in ViewerSettings.GetDefaultInstance().ProjectMruList)
                {
                    ToolStripMenuItem item = new ToolStripMenuItem(strProjectPath);
                    item.Click += OnRecentProjectMenuItemClick;
                    _itemRecentlyOpenedProjects.DropDownItems.Add(item);
                }
            }

            _itemRecentlyOpenedProjects.Enabled = _itemRecentlyOpenedProjects.DropDownItems.Count > 0;

            // Exit is disabled in browser mode; there it would close the parent form through
            // OnExitItemClick.
            _itemExit.Enabled = (!RuntimeConstants.IsInBrowserMode);
        }

        private void OnModelMenuOpening(object sender, EventArgs e)
        {
            _itemModelInfo.Enabled = Runtime.IsModelLoaded;
            // The layer-selector item counts as shown only when the window is not hidden and has a
            // known dock state; DockState.Unknown means it has never been placed.
            _itemLayerSelection.Checked = !_formLayerSelector.IsHidden && _formLayerSelector.DockState != DockState.Unknown;
        }

        private void OnAboutItemClick(object sender, EventArgs e)
        {
            if (_runtime != null)
            {
                ShowDialogForm(new Shared.UI.Forms.AboutForm(Product, Version, Copyright, Company, Description, Build));
            }
        }

        private void OnDebugWindowClick(object sender, EventArgs e)
        {
            if (_runtime != null)
            {
               _runtime.ShowDebugForm();
            }
        }

        private void OnExitItemClick(object sender, EventArgs e)
        {
            if (_formParent != null)
            {
                _formParent.Close();
            }
        }

        private void OnCloseItemClick(object sender, EventArgs e)
        {
            // Streaming is cancelled before the model closes, so no streaming continues into the
            // closed model.
            _runtime.CancelStreamModel();

            // CloseModel gets true only when a non-default project is open.
            CloseModel(Project != null && !Project.IsDefault);
        }

        /// <summary>
        /// save screenshot of the active 3d view 
        /// </summary>
        private void OnScreenshotItemClick(object sender, EventArgs e)
        {
            if (_runtime != null && Runtime.IsModelLoaded)
            {
                ScreenshotForm frm = new ScreenshotForm(Runtime, null);
                ShowDialogForm(frm);
            }
        }

        /// <summary>
        /// changes camera mode
        /// </summary>
        private void OnCameraModeClick(object sender, EventArgs e)
        {
            try
            {
                // Menu items and toolbar buttons share this handler, and the sender decides the
                // mode: for example _tsBtnPedestrian sets Pedestrian. An unmatched sender leaves
                // the mode unchanged but still refreshes the UI.
                if (sender.Equals(_itemPlanePerspective) || sender.Equals(_tsBtnPlane))
                {
                    Runtime.Camera.Mode = CameraMode.Plane;
                }
                else if (sender.Equals(_itemPedPerspective) || sender.Equals(_tsBtnPedestrian))
                {
                    Runtime.Camera.Mode = CameraMode.Pedestrian;
                }
                else if (sender.Equals(_itemOrtho) || sender.Equals(_tsBtnOrtho))
                {
                    Runtime.Camera.Mode = CameraMode.Orthographic;
                }

                UpdateUi();
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the debugger breaks when one is attached; the user
                // sees no message.
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }
        }

        private void OnCameraControlsItemClick(object sender, EventArgs e)
        {
            if (_runtime != null)
            {
                ControlsForm form = new ControlsForm(_runtime);
                // Closing the form is handled in OnControlsFormClosed, and OnCollisionFormClosed
                // does the same for the collision form below.
                form.FormClosed += OnControlsFormClosed;
                ShowDialogForm(form);
            }
        }

        private void OnCollisionItemClick(object sender, EventArgs e)
        {
            if (_runtime != null)
            {
                CollisionForm form = new CollisionForm(_runtime);
                form.FormClosed += OnCollisionFormClosed;
                ShowDialogForm(form);
            }
        }

        private void OnDisplayMenuOpening(object sender, EventArgs e)
        {
            _itemShowCompass.Checked = Runtime.Hud.ShowCompass;
            _itemShowLegend.Checked = Runtime.Hud.ShowLegend;
            _itemShowAddressInfo.Checked = ViewerSettings.GetInstance().ShowAddressInfo;

            // Always-on-top changes the parent form's TopMost, so the item is disabled and
            // unchecked when the control has no parent form.
            if (ParentForm != null)
            {
                _itemAlwaysOnTop.Enabled = true;
                _itemAlwaysOnTop.Checked = ParentForm.TopMost;
            }
            else
            {
                _itemAlwaysOnTop.Enabled = _itemAlwaysOnTop.Checked = false;
            }
        }

        private void OnPresentationModeOpening(object sender, EventArgs e)
        {
            // At most one fill-mode item is checked, and only when the runtime's mode is one of
            // these three.
            _itemWireframe.Checked = Runtime.FillMode == FillMode.WireFrame;
            _itemSolid.Checked = Runtime.FillMode == FillMode.Solid;
            _itemVertices.Checked = Runtime.FillMode == FillMode.Point;
        }

        private void OnFaceOrientationMenuOpening(object sender, EventArgs e)
        {
            // Clockwise-face culling maps to the front-faces item, counter-clockwise culling to
            // back faces, and no culling to both.
            _itemShowFrontFaces.Checked = Runtime.CullMode == CullMode.CullClockwiseFace;
            _itemShowBackFaces.Checked = Runtime.CullMode == CullMode.CullCounterClockwiseFace;
            _itemShowFrontAndBackFaces.Checked = Runtime.CullMode == CullMode.None;
        }

        private void OnCameraMenuOpening(object sender, EventArgs e)
        {
            _itemPlanePerspective.Checked = Runtime.Camera.Mode == CameraMode.Plane;
            _itemPedPerspective.Checked = Runtime.Camera.Mode == CameraMode.Pedestrian;
            _itemOrtho.Checked = Runtime.Camera.Mode == CameraMode.Orthographic;
            _itemCollision.Checked = Runtime.Camera.CollisionDetection;
        }

        private void OnFeedbackItemClick(object sender, EventArgs e)
        {
            if (_runtime != null)
            {
                ShowDialogForm(new Shared.FeedbackClient.Forms.FeedbackForm(Product, Version, Build, false, false, null));
            }
        }

        /// <summary>
        /// Starts the update process
        /// </summary>
        private void OnUpdateItemClick(object sender, EventArgs e)
        {
            if (_runtime != null)
            {
                // The product name passed to the update form comes from the executing assembly
                // rather than from the Product property.
                Shared.UpdateClient.Forms.UpdateForm frm = new Shared.UpdateClient.Forms.UpdateForm(false, Shared.Assembly.Paths.GetAssemblyProduct(_asmExecuting), RuntimeConstants.IsInBrowserMode, false, false);

                ShowDialogForm(frm);
            }
        }

        #region OpenTools

        private void OnToolsMenuOpening(object sender, EventArgs e)
        {
            UpdateDropDownItemState(_menuTools.DropDownItems);
        }

        private void OnAnalysisToolsMenuOpening(object sender, EventArgs e)
        {
            UpdateDropDownItemState(_itemAnalysisTools.DropDownItems);
        }

        private void OnVisualizationToolsMenuOpening(object sender, EventArgs e)
        {
            UpdateDropDownItemState(_itemVisualizationTools.DropDownItems);
        }

        private void OnPresentationToolsMenuOpening(object sender, EventArgs e)
        {
            UpdateDropDownItemState(_itemPresentationTools.DropDownItems);
        }

        private void OnSearchToolsMenuOpening(object sender, EventArgs e)
        {
            UpdateDropDownItemState(_itemSearchTools.DropDownItems);
        }

        /// <summary>
        /// Sets a menu item's checkmark from the visibility of the dock window held in its Tag:
        /// checked when the window is not hidden and has been placed. Items without a DockContent
        /// Tag are skipped, and tagged items must be ToolStripMenuItems or the cast throws.
        /// </summary>
        private void UpdateDropDownItemState(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                if (item.Tag != null && item.Tag is DockContent)
                {
                    ToolStripMenuItem menuItem = (ToolStripMenuItem)item;
                    DockContent dockControl = (DockContent)menuItem.Tag;

                    menuItem.Checked = (!dockControl.IsHidden && dockControl.DockState != DockState.Unknown);
                }
            }
        }

        private void OnToolButtonClick(object sender, EventArgs e)
        {
            ToolStripButton btn = (ToolStripButton)sender;
            DockContent content = (DockContent)btn.Tag;

            // The button's own Checked flag is the toggle state and is updated by hand after
            // showing or hiding.
            if (btn.Checked)
            {
                content.Hide();
                btn.Checked = false;
            }
            else
            {
                // A window that has never been placed (DockState.Unknown) is shown at its ShowHint
                // position; otherwise Show restores its last placement.
                if (content.DockState == DockState.Unknown)
                {
                    content.Show(_dockMainPanel, content.ShowHint);
                }
                else
                {
                    content.Show(_dockMainPanel);
                }
                btn.Checked = true;
            }
        }

        private void OnWindowItemClick(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            DockContent content = (DockContent)item.Tag;

            // Relies on Checked being set by UpdateDropDownItemState when the menu opened; this
            // handler does not change Checked, and the next opening refreshes it.
            if (item.Checked)
            {
                content.Hide();
            }
            else
            {
                // The ShowHint placement is used only for an unplaced window that already has a
                // dock panel; all other cases use the plain Show.
                if (content.DockState == DockState.Unknown && content.DockPanel != null)
                {
                    content.Show(_dockMainPanel, content.ShowHint);
                }
                else
                {
                    content.Show(_dockMainPanel);
                }
            }
        }

        private void OnProxyItemClick(object sender, EventArgs e)
        {
            if (_runtime != null)
            {
                ShowDialogForm(new Shared.ProxyClient.Forms.ProxyForm());
            }
        }

        private void OnCacheItemClick(object sender, EventArgs e)
        {
            if (_runtime != null)
            {
                ShowDialogForm(new CacheForm(Runtime));
            }
        }


        private void OnDisplayOptionsClick(object sender, EventArgs e)
        {
            if (_runtime != null)
            {
                // Only one display-settings form is kept: while _formDisplaySettings is set, a
                // second click brings the existing form to the front instead of opening another.
                if (_formDisplaySettings != null)
                {
                    _formDisplaySettings.BringToFront();
                    return;
                }
                _formDisplaySettings = new DisplaySettingsForm(Runtime);
                _formDisplaySettings.FormClosed += OnDisplaySettingsFormClosed;
                // Shown without blocking, unlike the other settings dialogs that go through
                // ShowDialogForm.
                ShowForm(_formDisplaySettings);
            }
        }

        private void OnCompassItemClick(object sender, EventArgs e)
        {
            Runtime.Hud.ShowCompass = !Runtime.Hud.ShowCompass;
            // The runtime is rendered at once so the compass change appears without waiting for
            // other input.
            Runtime.Render();
            UpdateUi();
        }

        private void OnAddressInfoItemClick(object sender, EventArgs e)
        {
            // The setting is flipped and the new value kept in one expression: if ShowAddressInfo
            // was false, it becomes true and bShow is true.
            bool bShow = (ViewerSettings.GetInstance().ShowAddressInfo = !ViewerSettings.GetInstance().ShowAddressInfo);

            // Without a loaded model, only the setting is stored; the render window picks it up
            // later.
            if (_runtime != null && _runtime.IsModelLoaded)
            {
                _wndRender.AddressInfo.Visible = (Runtime.IsModelLoaded && bShow);
                if (!_wndRender.AddressInfo.Visible)
                {
                    // Hiding detaches the address service from the panel; showing activates the
                    // OSM address service through the model's service manager.
                    _wndRender.AddressInfo.AddressService = null;
                }
                else
                {
                    OsmAddressInfoService addressService = _runtime.Model.ServiceManager.TryActivateService<OsmAddressInfoService>();
                    _wndRender.AddressInfo.AddressService = addressService;
                }
            }

            UpdateUi();
        }

        private void OnCopyLocationBtnClick(object sender, EventArgs e)
        {
            try
            {
                // iLoop counts the clipboard attempts: after failures it goes 3, 2, 1, 0, and the
                // third failure is rethrown to the outer catch, which logs a warning and shows an
                // input error.
                int iLoop = 3;

                string strLocation = _textEasting.Text.ToString(CultureInfo.InvariantCulture) + " " + _textNorthing.Text.ToString(CultureInfo.InvariantCulture) + " " + _textHeight.Text.ToString(CultureInfo.InvariantCulture);
                // With a debugger attached, a second line holds the camera direction, each
                // component written with invariant culture.
                if (Debugger.IsAttached)
                {
                    strLocation = strLocation + Environment.NewLine + _runtime.Camera.Direction.X.ToString(CultureInfo.InvariantCulture) + " " + _runtime.Camera.Direction.Y.ToString(CultureInfo.InvariantCulture) + " " + _runtime.Camera.Direction.Z.ToString(CultureInfo.InvariantCulture);
                }

                while (true)
                {
                    try
                    {
                        // The success message is shown only after SetText returns, and break then
                        // leaves the retry loop.
                        Clipboard.SetText(strLocation);
                        Shared.UI.Forms.TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strSuccess, MelnoNo.DesktopViewer.Properties.Resources.strLocationCopied, SystemIcons.Information, MessageBoxButtons.OK, null, null, true);
                        break;
                    }
                    catch (Exception)
                    {
                        if (iLoop == 1)
                        {
                            System.Threading.Thread.Sleep(50);
                        }
                        iLoop -= 1;
                        if (iLoop == 0)
                        {
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn(ex.Message, ex);

                Shared.UI.Forms.TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strInputError, ex, true);
            }
        }

        /// <summary>
        /// jump to position in the model, adjusts the viewing direction to north direction
        /// </summary>
        private void OnJumpBtnClick(object sender, EventArgs e)
        {
            if (_runtime != null && _runtime.IsModelLoaded)
            {
                try
                {
                    // Parsing uses invariant culture, so a dot is the decimal separator; text that
                    // cannot be parsed throws and ends in the error message below.
                    decimal dX = Convert.ToDecimal(_textEasting.Text, CultureInfo.InvariantCulture);
                    decimal dY = Convert.ToDecimal(_textNorthing.Text, CultureInfo.InvariantCulture);
                    decimal dZ = Convert.ToDecimal(_textHeight.Text, CultureInfo.InvariantCulture);

                    Location vecPosition = new Location(new GeoVector3(dX, dY, dZ));

                    Vector3 vecDirection = Vector3.Zero;
                    // A direction arrives only when OnStripLocationTextChanged passes six values;
                    // Vector3.Zero means the current direction is kept.
                    if (e is EventArgs<Vector3>)
                    {
                        vecDirection = ((EventArgs<Vector3>)e).Value;
                    }

                    // Without a flight service, the camera is moved at once and rendered; with
                    // one, the move goes through NavigateTo.
                    if (_svcFlight == null)
                    {
                        _runtime.Camera.Position = vecPosition;
                        if (vecDirection != Vector3.Zero)
                        {
                            _runtime.Camera.Direction = vecDirection;
                        }
                        _runtime.Render();
                    }
                    else
                    {
                        if (vecDirection != Vector3.Zero)
                        {
                            _svcFlight.NavigateTo(vecPosition, vecDirection, false);
                        }
                        else
                        {
                            bool? flagOrientateAfterJumpOption = null;
                            // When reorienting to north after navigation is enabled, it happens
                            // only if easting or northing changes at two decimals. Example: from X
                            // 100.004 to 100.001, both round to 100.00 and Y is unchanged, so the
                            // flag is false and a height-only jump keeps the view direction. If
                            // the option is off, the flag stays null.
                            if (FlightService.OrientateNorthAfterNavigation)
                                flagOrientateAfterJumpOption = Math.Round(vecPosition.Geo.X, 2) != Math.Round(Runtime.Camera.Position.Geo.X, 2) || Math.Round(vecPosition.Geo.Y, 2) != Math.Round(Runtime.Camera.Position.Geo.Y, 2);
                            _svcFlight.NavigateTo(vecPosition, flagOrientateAfterJumpOption, false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                    Shared.UI.Forms.TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strInputError, ex, true);
                }
            }
        }

        /// <summary>
        /// user has copied a location text to the location text boxes
        /// </summary>
        private void OnStripLocationTextChanged(object sender, EventArgs e)
        {
            // _bUserLocationTextInput is false while this handler updates the boxes itself, so the
            // TextChanged events those updates raise return here at once.
            if (!_bUserLocationTextInput)
            {
                return;
            }

            decimal[] decVs = null;

            ToolStripTextBox txt = (ToolStripTextBox)sender;
            if (!String.IsNullOrEmpty(txt.Text))
            {
                // Pasted text is split into decimal values; only three values (easting, northing,
                // height) or six values (the same plus a direction) are accepted.
                Shared.Classes.Tools.GetDecimals(txt.Text, out decVs, false);
            }

            if (decVs != null && (decVs.Length == 3 || decVs.Length == 6))
            {
                //get coordinates
                string strEasting = decVs[0].ToString("#.##", CultureInfo.InvariantCulture);
                string strNorthing = decVs[1].ToString("#.##", CultureInfo.InvariantCulture);
                // The "#.##" format rounds to two decimals, for example 1234.567 becomes
                // "1234.57", but formats zero as an empty string, so a zero height is written as
                // "0" explicitly.
                string strHeight = (decVs[2] == decimal.Zero) ? "0" : decVs[2].ToString("#.##", CultureInfo.InvariantCulture);

                // Items 0, 2 and 4 of the location strip provide the labels for the three values
                // in the confirmation text.
                string strConfirm = _stripLocation.Items[0].Text + ": " + strEasting + Environment.NewLine +
                                    _stripLocation.Items[2].Text + ": " + strNorthing + Environment.NewLine +
                                    _stripLocation.Items[4].Text + ": " + strHeight;

                _bUserLocationTextInput = false;

                // A null dialog result counts as No.
                DialogResult dresult = Shared.UI.Forms.TemplateMessageBox.ShowDialog(_formParent, _tsBtnJumpPosition.ToolTipText, strConfirm, SystemIcons.Question, MessageBoxButtons.YesNo, null, null, true) ?? DialogResult.No;
                if (dresult == DialogResult.Yes)
                {
                    _textEasting.Text = strEasting;
                    _textNorthing.Text = strNorthing;
                    _textHeight.Text = strHeight;

                    // Six values carry a direction, which is passed as EventArgs<Vector3> to
                    // OnJumpBtnClick.
                    if (decVs.Length == 6)
                    {
                        e = new EventArgs<Vector3>(new Vector3((float)decVs[3], (float)decVs[4], (float)decVs[5]));
                    }

                    OnJumpBtnClick(_tsBtnJumpPosition, e);
                }
                else
                {
                    // When the user declines, the edited box keeps only the easting value instead
                    // of the whole pasted text.
                    txt.Text = strEasting;
                }

                _bUserLocationTextInput = true;
            }
        }

        private void OnDisplayBarItemClick(object sender, EventArgs e)
        {
            // A toolbar that was dragged to another panel is moved back to the top panel before
            // its visibility is toggled.
            if (_stripDisplay.Parent != _tscMainContainer.TopToolStripPanel)
            {
                _stripDisplay.Parent = _tscMainContainer.TopToolStripPanel;
            }
            _stripDisplay.Visible = !_stripDisplay.Visible;
        }

        private void OnLocationBarItemClick(object sender, EventArgs e)
        {
            if (_stripLocation.Parent != _tscMainContainer.TopToolStripPanel)
            {
                _stripLocation.Parent = _tscMainContainer.TopToolStripPanel;
            }
            _stripLocation.Visible = !_stripLocation.Visible;

            // The new visibility is kept in _bShowLocation, and when the bar appears with a loaded
            // model its boxes are filled from the current camera position.
            _bShowLocation = _stripLocation.Visible;
            if (_bShowLocation && Runtime != null && Runtime.IsModelLoaded)
            {
                Location pos = Runtime.Camera.Position;
                SetLocationBarTexts(pos);
            }
        }

        private void OnChangelogItemClick(object sender, EventArgs e)
        {
            ShowDialogForm(new Shared.UI.Forms.ChangelogForm());
        }

        #endregion

        #endregion
    }
}
