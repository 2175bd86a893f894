using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.DesktopViewer.UI.General;
using MelnoNo.DesktopViewer.UI.Tools;
using MelnoNo.WebViewer;
using MelnoNo.WebViewer.UI.General;
using MelnoNo.WebViewer.UI.Popups;
using MelnoNo.WebViewer.UI.Tools;
using CityViewer.XML.Projects;
using CityViewer.XML.Settings;
using CityViewer.XML.Tools;
using CityViewer.XML.Types;
using MelnoNo.DesktopViewer.UI.Settings;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using Shared.Interfaces;
using Shared.UI.Controls;
using Shared.UI.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Color = System.Drawing.Color;
using Graphics = System.Drawing.Graphics;

namespace MelnoNo.DesktopViewer.UI.General
{
    public partial class CityViewerControl : ICityViewerControl
    {
        #region MenuMain

        void OnLayerSelectionItemClick(object sender, EventArgs e)
        {
            if (_formLayerSelector.DockState != DockState.Hidden &&
                _formLayerSelector.DockState != DockState.Unknown) _formLayerSelector.Hide();
            else if (_formLayerSelector.DockState == DockState.Unknown)
                _formLayerSelector.Show(_formLayerSelector.DockPanel, _formLayerSelector.ShowHint);
            else _formLayerSelector.Show();

            _tsBtnLayerSelector.Checked = _formLayerSelector.DockState != DockState.Unknown
                                          && _formLayerSelector.DockState != DockState.Hidden;
        }

        void OnModelInfoItemClick(object sender, EventArgs e)
        {
            if (_runtime != null && _runtime.IsModelLoaded)
                ShowDialogForm(new ModelInfoForm(_runtime.Model));
        }

        void OnAssociationsItemClick(object sender, EventArgs e)
        {
            ShowDialogForm(new AssociationsForm());
        }

        void OnRuntimeHudLegendFetched(object sender, EventArgs eventArgs)
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => OnRuntimeHudLegendFetched(sender, eventArgs)));
                return;
            }

            var show = Runtime.Hud.ShowLegend;
            Runtime.Hud.ShowLegend = show && Runtime.Hud.LegendAvailable;

            _bShowLegendIfAvailable = show;

            UpdateUi();
        }

        void OnLegendItemClick(object sender, EventArgs e)
        {
            try
            {
                Runtime.Hud.ShowLegend = _bShowLegendIfAvailable = !Runtime.Hud.ShowLegend;
                Runtime.Render();
                UpdateUi();
            }
            catch (Exception ex)
            {
#if DEBUG
                if (Debugger.IsAttached)
                    Debugger.Break();
#endif
                LogHelper.Error(GetType(), ex.Message, ex);
            }
        }

        void OnPresentationModeClick(object sender, EventArgs e)
        {
            try
            {
                if (sender.Equals(_itemSolid) || sender.Equals(_tsBtnSolid)) Runtime.FillMode = FillMode.Solid;
                else if (sender.Equals(_itemWireframe) || sender.Equals(_tsBtnWireframe)) Runtime.FillMode = FillMode.WireFrame;
                else if (sender.Equals(_itemVertices) || sender.Equals(_tsBtnVertices)) Runtime.FillMode = FillMode.Point;

                _runtime.Render();
                UpdateUi();
            }
            catch (Exception ex)
            {
#if DEBUG
                if (Debugger.IsAttached)
                    Debugger.Break();
#endif
                LogHelper.Error(GetType(), ex.Message, ex);
            }
        }

        void OnToolbarDropDownOpening(object sender, EventArgs e)
        {
            _itemDisplayBar.Checked = _stripDisplay.Visible;
            _itemLocationBar.Checked = _stripLocation.Visible;
            _itemCameraBar.Checked = _stripCamera.Visible;
            _itemTools.Checked = _stripTools.Visible;
            _itemModel.Checked = _stripModel.Visible;
            _itemLastLocations.Checked = _stripLastLocations.Visible;
        }

        void OnCullModeBtnClick(object sender, EventArgs e)
        {
            try
            {
                if (sender.Equals(_tsBtnFront) || sender.Equals(_itemShowFrontFaces)) _runtime.CullMode = CullMode.CullClockwiseFace;
                else if (sender.Equals(_tsBtnBack) || sender.Equals(_itemShowBackFaces)) _runtime.CullMode = CullMode.CullCounterClockwiseFace;
                else _runtime.CullMode = CullMode.None;

                _runtime.Render();
                UpdateUi();
            }
            catch (Exception ex)
            {
#if DEBUG
                if (Debugger.IsAttached)
                    Debugger.Break();
#endif
                LogHelper.Error(GetType(), ex.Message, ex);
            }
        }

        void OnCameraBarItemClick(object sender, EventArgs e)
        {
            if (_stripCamera.Parent != _tscMainContainer.TopToolStripPanel) _stripCamera.Parent = _tscMainContainer.TopToolStripPanel;
            _stripCamera.Visible = !_stripCamera.Visible;
        }

        void OnToolBarItemClick(object sender, EventArgs e)
        {
            if (_stripTools.Parent != _tscMainContainer.TopToolStripPanel) _stripTools.Parent = _tscMainContainer.TopToolStripPanel;
            _stripTools.Visible = !_stripTools.Visible;
        }

        void OnModelBarItemClick(object sender, EventArgs e)
        {
            if (_stripModel.Parent != _tscMainContainer.TopToolStripPanel) _stripModel.Parent = _tscMainContainer.TopToolStripPanel;
            _stripModel.Visible = !_stripModel.Visible;
        }

        void OnLastLocationsBarItemClick(object sender, EventArgs e)
        {
            if (_stripLastLocations.Parent != _tscMainContainer.TopToolStripPanel) _stripLastLocations.Parent = _tscMainContainer.TopToolStripPanel;
            _stripLastLocations.Visible = !_stripLastLocations.Visible;
        }

        void OnAlwaysOnTopClick(object sender, EventArgs e)
        {
            if (ParentForm == null) return;

            ParentForm.TopMost = !ParentForm.TopMost;
            UpdateUi();
        }

        void OnTipsItemClick(object sender, EventArgs e)
        {
            var frmTips = new TipsForm();
            frmTips.ShowDialog(this);
        }
        #endregion

        #region MenuProject
        void OnOpenProjectItemClick(object sender, EventArgs e)
        {
            var dlg = new OpenFileDialog();

            dlg.Filter = Properties.Resources.strProjectFileFilter;

            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            if (string.IsNullOrEmpty(dlg.FileName)) return;

            var ext = Path.GetExtension(dlg.FileName);

            var bOpenCompressed = false;

            if (dlg.FileName.EndsWith(".cvp", StringComparison.InvariantCultureIgnoreCase)) { }
            else if (dlg.FileName.EndsWith(".zvp", StringComparison.InvariantCultureIgnoreCase)
                || dlg.FileName.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase)
                || dlg.FileName.EndsWith(".7z", StringComparison.InvariantCultureIgnoreCase))
            {
                var strUnpacked = Path.Combine(RuntimeConstants.ProductTempPath, "TmpPrj");

                if (Directory.Exists(strUnpacked))
                    Shared.Classes.Tools.SaveDeleteDirectory(strUnpacked, true);

                Directory.CreateDirectory(strUnpacked);

                CompressionHelper.Extract(dlg.FileName, strUnpacked);

                var lstFiles = Directory.GetFiles(strUnpacked, "*.cvp");

                if (lstFiles.Length > 0)
                {
                    bOpenCompressed = true;
                    dlg.FileName = lstFiles[0];
                }
            }

            LoadProject(dlg.FileName, bOpenCompressed);
        }

        void OnProjectPropertiesItemClick(object sender, EventArgs e)
        {
            if (Project.IsDefault)
                return;

            var frm = new ProjectPropertiesForm(Project);
            frm.FormClosed += OnProjectPropertiesFormClosed;

            ShowDialogForm(frm);
        }

        void OnSaveProjectItemClick(object sender, EventArgs e)
        {
            if (Project.IsDefault)
                return;

            SaveProject(Project.Filename, true);
        }

        void OnSaveProjectAsItemClick(object sender, EventArgs e)
        {
            var dlg = new SaveFileDialog();

            dlg.Filter = Properties.Resources.strProjectFileFilter;
            dlg.DefaultExt = "cvp";

            try
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    if (Project.IsDefault)
                    {
                        try
                        {
                            TemplateToolWindow.Project = new CityViewerProject();
                            Project.Filename = dlg.FileName;
                        }
                        catch (Exception)
                        {
#if DEBUG
                            if (Debugger.IsAttached) Debugger.Break();
#endif
                            throw;
                        }
                    }

                    if (Project.ModelContext.Model == null && Runtime.IsModelLoaded)
                        Project.ModelContext.Model = Runtime.Model.Url;

                    SaveProject(dlg.FileName, true);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(GetType(), ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Properties.Resources.strLoadingFailedTitle, Properties.Resources.strLoadingFailedMessage + Environment.NewLine + Environment.NewLine + ex.Message, ex, true);
            }
        }

        void OnCloseProjectItemClick(object sender, EventArgs e)
        {
            if (Project == null)
                return;

            CloseProject();
        }
        #endregion

        #region Events
        void OnLoadingFinished(object sender, EventArgs e)
        {
            int iCount;

            lock (_setLoadingInstances)
            {
                _setLoadingInstances.Remove(sender);
                iCount = _setLoadingInstances.Count;
            }

            if (!_bLoadingProgressActive) return;

            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler(OnLoadingFinished), sender, e);
                return;
            }

            if (iCount == 0)
            {
                _tslLoading.Enabled = false;

                if (_tslLoading.Visible)
                    if (!Runtime.IsModelLoaded || !Runtime.Model.IsStreamingModel)
                        if (_tslLoading.Visible)
                            _tslLoading.Visible = false;

                _bLoadingProgressActive = false;
            }
        }

        void OnLoadingStarted(object sender, EventArgs e)
        {
            int iCount;

            lock (_setLoadingInstances)
            {
                if (!_setLoadingInstances.Contains(sender))
                    _setLoadingInstances.Add(sender);

                iCount = _setLoadingInstances.Count;
            }

            if (_bLoadingProgressActive) return;

            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)delegate
                {
                    lock (_setLoadingInstances)
                    {
                        if (_setLoadingInstances.Contains(sender))
                        {
                            OnLoadingStarted(sender, e);
                        }
                    }
                });
                return;
            }

            if (iCount > 0)
            {
                if (!_tslLoading.Visible)
                {
                    var flag = true;

                    if (e is Shared.Classes.EventArgs<bool?> eventArgsNullableBool)
                        if (eventArgsNullableBool.Value.HasValue)
                            if (eventArgsNullableBool.Value.Value)
                                flag = false;

                    if (_tslLoading.Visible != flag)
                        _tslLoading.Visible = flag;
                }

                _tslLoading.Enabled = true;
                _bLoadingProgressActive = true;
            }
        }

        void OnCacheOperationFinished(object sender, EventArgs eventArgs)
        {
            try
            {
                if (InvokeRequired)
                {
                    Invoke(new EventHandler(OnCacheOperationFinished), sender, eventArgs);
                    return;
                }

                _stripMainMenu.Enabled = true;

                foreach (var itm in _stripMainMenu.Items)
                    ((ToolStripItem)itm).Enabled = true;

                if (_ctrlProgress != null)
                    _ctrlProgress.Visible = false;

                if (_strPreInitLoadRequest != null)
                {
                    LoadModel(_strPreInitLoadRequest, _locStart, _locStartLookAtTarget, _strJumpToId, _strHighlightId, true);
                    _strPreInitLoadRequest = null;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(GetType(), ex.Message, ex);
            }
        }

        void OnCacheOperationStarted(object sender, EventArgs eventArgs)
        {
            try
            {
                if (InvokeRequired)
                {
                    Invoke(new EventHandler(OnCacheOperationStarted), sender, eventArgs);
                    return;
                }

                _stripMainMenu.Enabled = false;

                foreach (var itm in _stripMainMenu.Items)
                    ((ToolStripItem)itm).Enabled = false;

                if (_ctrlProgress != null)
                {
                    _ctrlProgress.Text = Properties.Resources.strCleaningCache;
                    _ctrlProgress.Visible = true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(GetType(), ex.Message, ex);
            }
        }

        // ReSharper disable UnusedParameter.Local
        void OnFlightServiceNavigationStopped(object sender, EventArgs eventArgs)
        // ReSharper restore UnusedParameter.Local
        {
            if (!_bShowLocation)
                return;

            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<EventArgs>(OnFlightServiceNavigationStopped), sender, eventArgs);
                return;
            }

            var locPosition = Runtime.Camera.Position;

            SetLocationBarTexts(locPosition);
            StartDelayedRenderTimer();
        }

        void SetLocationBarTexts(Location locPosition)
        {
            _bUserLocationTextInput = false;

            _textEasting.Text = locPosition.Geo.X.ToString("0.00", CultureInfo.InvariantCulture);
            _textNorthing.Text = locPosition.Geo.Y.ToString("0.00", CultureInfo.InvariantCulture);
            _textHeight.Text = locPosition.Geo.Z.ToString("0.00", CultureInfo.InvariantCulture);
            _decEasting = locPosition.Geo.X;
            _decNorthing = locPosition.Geo.Y;
            _decHeight = locPosition.Geo.Z;

            _bUserLocationTextInput = true;
        }

        void OnCameraModified(object sender, Shared.Classes.EventArgs<bool> eventArgs)
        {
            _wndRender.AddressInfo.Update(_runtime.Camera);

            if (!_runtime.IsModelLoaded || _runtime.IsRecording || (_runtime.Camera.Mode != CameraMode.Pedestrian && !_bShowLocation))
                return;

            if (Environment.TickCount - _iLastUiUpdate < 200)
                return;

            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<Shared.Classes.EventArgs<bool>>(OnCameraModified), sender, eventArgs);
                return;
            }

            _iLastUiUpdate = Environment.TickCount;

            try
            {
                if (_bShowLocation && !_textEasting.Focused && !_textNorthing.Focused && !_textHeight.Focused)
                {
                    _bUserLocationTextInput = false;
                    var sngPosition = Runtime.Camera.Position;

                    if (Math.Abs(sngPosition.Geo.X - _decEasting) >= 0.01M)
                    {
                        _decEasting = sngPosition.Geo.X;
                        _textEasting.Text = sngPosition.Geo.X.ToString("0.00", CultureInfo.InvariantCulture);
                    }

                    if (Math.Abs(sngPosition.Geo.Y - _decNorthing) >= 0.01M)
                    {
                        _decNorthing = sngPosition.Geo.Y;
                        _textNorthing.Text = sngPosition.Geo.Y.ToString("0.00", CultureInfo.InvariantCulture);
                    }

                    if (Math.Abs(sngPosition.Geo.Z - _decHeight) >= 0.01M)
                    {
                        _decHeight = sngPosition.Geo.Z;
                        _textHeight.Text = sngPosition.Geo.Z.ToString("0.00", CultureInfo.InvariantCulture);
                    }

                    _bUserLocationTextInput = true;
                }

                if (_runtime.Camera.Mode == CameraMode.Pedestrian && Math.Abs(_runtime.Camera.PedestrianHeight - _fPedHeight) >= 0.01)
                {
                    _fPedHeight = _runtime.Camera.PedestrianHeight;
                    _tslPedHeight.Text = Properties.Resources.strPedestrianHeight + _runtime.Camera.PedestrianHeight.ToString("0.00", CultureInfo.InvariantCulture) + " m";
                }
            }
            catch (Exception ex)
            {
#if DEBUG
                if (Debugger.IsAttached)
                    Debugger.Break();
#endif
                LogHelper.Error(GetType(), ex.Message, ex);
            }
        }

        void OnModelClosed(object sender, EventArgs eventArgs)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler(OnModelClosed), sender, eventArgs);
                return;
            }

            try
            {
                if (NotificationBar != null)
                    NotificationBar = null;

                Location locCurrentTarget = new Location(Runtime.Camera.Position.Model + Runtime.Camera.Direction);

                var stLoc = new StartLocation(_tslModel.Text,
                    Runtime.Camera.Position.Geo.X, Runtime.Camera.Position.Geo.Y, Runtime.Camera.Position.Geo.Z,
                    locCurrentTarget.Geo.X, locCurrentTarget.Geo.Y, locCurrentTarget.Geo.Z);

                ViewerSettings.GetInstance().AddStartLocation(stLoc);

                _tsComboLastLocations.Items.Clear();

                if (_bShowLegendIfAvailable)
                    Runtime.Hud.ShowLegend = true;

                _wndRender.AddressInfo.AddressService = null;
                _wndRender.AddressInfo.Visible = false;

                lock (_setLoadingInstances)
                    _setLoadingInstances.Clear();

                _tslLoading.Enabled = false;
                _tslLoading.Visible = false;
                _bLoadingProgressActive = false;

                UpdateUi();
                _wndRender.AddressInfo.Clear();

                _timerCheckMemoryCritical.Stop();

                if (_svcHighlighting != null)
                {
                    if (_ctxHighlighting != null)
                    {
                        _ctxHighlighting.Dispose();
                        _ctxHighlighting = null;
                    }
                    _svcHighlighting = null;
                }

                if (_svcFlight != null)
                {
                    _svcFlight.NavigationStopped -= OnFlightServiceNavigationStopped;
                }

                _svcFlight = null;

                _tmlMouseListener = null;

                foreach (var l in _listPermanentToolMouseListeners)
                    l.OnMouseListenerUnregistered();

                _listPermanentToolMouseListeners.Clear();

                _tmlKeyboardListener = null;

                foreach (var l in _listPermanentToolKeyboardListeners)
                    l.OnKeyboardListenerUnregistered();

                _listPermanentToolKeyboardListeners.Clear();

                _formLegalNotice?.Close();

                ModelClosed?.Invoke(this, null);

                _wndRender.RenderTarget.Cursor = Cursors.Default;
                _timerHover.Stop();
            }
            catch (Exception ex)
            {
#if DEBUG
                if (Debugger.IsAttached)
                    Debugger.Break();
#endif
                LogHelper.Error(GetType(), ex.Message, ex);
            }
        }

        void OnModelLoading(object sender, Shared.Classes.EventArgs<string> eventArgs)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<Shared.Classes.EventArgs<string>>(OnModelLoading), sender, eventArgs);
                return;
            }

            try
            {
                _bGettingModelInformation = true;
                _tslProject.Text = _tslModel.Text = Properties.Resources.strWaitingForConnection;
                _tslDescription.Text = eventArgs.Value;

                if (_ctrlProgress != null)
                {
                    _ctrlProgress.Text = Properties.Resources.strLoadingModel;
                    _ctrlProgress.Visible = true;
                }

                if (ModelLoading != null)
                    ModelLoading(this, new Shared.Classes.EventArgs<string>(eventArgs.Value));
            }
            catch (Exception ex)
            {
#if DEBUG
                if (Debugger.IsAttached)
                    Debugger.Break();
#endif
                LogHelper.Error(GetType(), ex.Message, ex);
            }
        }

        void OnModelLoaded(object sender, Shared.Classes.EventArgs<bool> eventArgs)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<Shared.Classes.EventArgs<bool>>(OnModelLoaded), sender, eventArgs);
                return;
            }

            try
            {
                _bGettingModelInformation = false;

                _tsComboLastLocations.Tag = new object();
                _tsComboLastLocations.Items.Clear();

                var boxExtent = _runtime.Model.BoundingBox;

                foreach (var stLoc in ViewerSettings.GetInstance().StartLocationList)
                {
                    var locStart = new Location(Converter.StringToGeoVector(stLoc.Location));

                    if (boxExtent.IsInBox(locStart.Model))
                        _tsComboLastLocations.Items.Add(stLoc);
                }

                if (_tsBtnAutoJump.Checked && _tsComboLastLocations.Items.Count > 0)
                {
                    var loc = (StartLocation)_tsComboLastLocations.Items[0];
                    JumpToStartLocation(loc);
                }

                if (_tsComboLastLocations.Items.Count > 0)
                    _tsComboLastLocations.SelectedIndex = 0;

                _tsComboLastLocations.Tag = null;

                UpdateUi();

                _ttMemoryCritical.Tag = false;
                _timerCheckMemoryCritical.Interval = 1000;
                _timerCheckMemoryCritical.Start();

                _dicCheckCollisionHint.Clear();

                _wndRender.AddressInfo.Initialize(_runtime.Model.SRID);
                _wndRender.AddressInfo.Visible = ViewerSettings.GetInstance().ShowAddressInfo;

                if (_wndRender.AddressInfo.Visible)
                    _wndRender.AddressInfo.ForceUpdate(_runtime.Camera);

                if (ViewerSettings.GetInstance().ShowAddressInfo)
                {
                    try
                    {
                        OsmAddressInfoService svcAddressInfo = _runtime.Model.ServiceManager.ActivateService<OsmAddressInfoService>();
                        _wndRender.AddressInfo.AddressService = svcAddressInfo;
                    }
                    catch (NotSupportedException)
                    { }
                }

                try
                {
                    _svcFlight = _runtime.Model.ServiceManager.ActivateService<FlightService>();
                    _svcFlight.NavigationStopped += OnFlightServiceNavigationStopped;
                }
                catch (NotSupportedException)
                { }

                var modelLoaded = Runtime.Model;

                ModelLoaded?.Invoke(this, new Shared.Classes.EventArgs<CityModel>(modelLoaded));

                if (!string.IsNullOrEmpty(modelLoaded.LegalNotice) && !string.IsNullOrEmpty(Shared.Classes.Tools.RemoveCdata(modelLoaded.LegalNotice)))
                {
                    _formLegalNotice = new LegalNoticeForm();
                    _formLegalNotice.Closed += (o, args) => _formLegalNotice = null;
                    _formLegalNotice.LegalNotice = modelLoaded.LegalNotice;
                    _formLegalNotice.Show(this);
                }

                _timerHover.Start();
            }
            catch (Exception ex)
            {
#if DEBUG
                if (Debugger.IsAttached)
                    Debugger.Break();
#endif
                LogHelper.Error(GetType(), ex.Message, ex);
            }
        }

        void JumpToStartLocation(StartLocation location)
        {
            try
            {
                var locStart = new Location(Converter.StringToGeoVector(location.Location));
                var locTarget = Converter.StringToTarget(locStart, location.Direction);

                if (Runtime.IsModelLoaded)
                {
                    Runtime.Camera.Position = locStart;
                    Runtime.Camera.Direction = locTarget.Model - locStart.Model;
                    Runtime.Render();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(GetType(), ex.Message, ex);
            }
        }
        #endregion
    }
}
