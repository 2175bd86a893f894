/*
 * Routes user-interface and script requests on the viewer control to dialogs, tool windows,
 * toolbar strips, HUD overlays, a single highlighted wall and layer queries, and reports results
 * as int flags of 1 or 0. Most entry points first check for a runtime and then re-enter themselves
 * on the UI thread through Invoke or InvokeMethod. _Open and _ShowToolbar, and likewise _IsOpen
 * and _IsToolbarShown, pass an unknown id to each other once. The bRek flag marks that second hop,
 * so an id that neither method knows is logged instead of bouncing back and forth. Open windows
 * are tracked in _formDialog, _formMeasuring and _formProperties, which OnDialogFormClosed clears.
 * The wall methods share _hoWall: SetWall creates it, and the other wall methods return at once
 * while it is null.
 */
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.BasicRuntime.Services;
using static MelnoNo.BasicRuntime.Services.HighlightingService;
using MelnoNo.WebViewer.UI.General;
using MelnoNo.WebViewer.UI.Settings;
using MelnoNo.WebViewer.UI.Tools.Measuring;
using MelnoNo.WebViewer.UI.Tools.ObjectProperties;
using CityViewer.XML;
using CityViewer.XML.Settings;
using CityViewer.XML.Tools;
using log4net;
using Shared.Classes;
using Shared.ProxyClient.Forms;
using Shared.UI.Forms;
using Shared.UpdateClient.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WebViewer;

namespace MelnoNo.WebViewer
{
	public partial class WebViewerControl : UserControl, IWebViewerNETEvents
	{
		#region public interface implementation

		#region _Open

		/// <summary>
		/// Opens the dialog or tool window for a USER_INTERFACE id. Tool ids are handled by their
		/// own methods and leave formDialog null. Dialog ids build a form here, and ShowDialogForm
		/// shows it at the end. bRek is true only when _ShowToolbar forwards an id it did not
		/// recognize.
		/// </summary>
		private void _Open(Int32 iOpenId, bool bRek)
		{
			if (_runtime != null)
			{
                // Forms must be created on the control's UI thread, so a call from another thread
                // runs this method again there synchronously and then returns.
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(() => _Open(iOpenId, bRek)));
                    return;
                }

				// Stays null in cases that show nothing, such as a locked cache dialog or a
				// screenshot request with no model loaded; the null check at the end then skips
				// showing anything.
				Form formDialog = null;

				switch (iOpenId)
				{
					case USER_INTERFACE.UI_TOOL_MEASURING:
						ShowMeasuringTool();
						break;
					case USER_INTERFACE.UI_TOOL_LAYERSELECTION:
						ShowLayerSelectorTool();
						break;
					case USER_INTERFACE.UI_DIALOG_FILEOPEN:
						formDialog = new OpenModelForm();
						// The handler runs after the user closes the form and performs the actual
						// model switch.
						formDialog.FormClosed += OnOpenModelFormClosed;
						break;
					case USER_INTERFACE.UI_DIALOG_FEEDBACK:
						formDialog = new Shared.FeedbackClient.Forms.FeedbackForm(Product, Version, Build, false, false, this);
						break;
					case USER_INTERFACE.UI_DIALOG_CACHECONFIG:
						// While _bLocked is set the cache dialog is not created, so the request
						// has no visible effect.
						if (!_bLocked)
						{
							formDialog = new CacheForm(Runtime);
						}
						break;
                    case USER_INTERFACE.UI_DIALOG_SETTINGS_DISPLAY:
                        formDialog = new DisplaySettingsForm(Runtime);
                        formDialog.FormClosed += OnDisplaySettingsFormClosed;
						break;
					case USER_INTERFACE.UI_DIALOG_PROXYDETAILS:
						formDialog = new ProxyForm();
						break;
					case USER_INTERFACE.UI_DIALOG_SETTINGS_KEYS:
						formDialog = new ControlsForm(_runtime);
				        formDialog.FormClosed += OnControlsFormClosed;
						break;
					case USER_INTERFACE.UI_DIALOG_SCREENSHOT:
						// The screenshot and model info dialogs need a loaded model; without one
						// the request is silently ignored.
						if (_runtime.IsModelLoaded)
						{
							formDialog = new ScreenshotForm(Runtime, this);
						}
						break;
					case USER_INTERFACE.UI_DIALOG_ABOUT:
					    var frmAbout = new AboutForm(Product + (InternetExplorer.IsInProtecteMode ? " (Protected mode)" : ""), Version, Copyright, Company, Description, Build);
						// A double-click on the product entry of the About box is routed to
						// OnDebugWindowClick.
						frmAbout.OnProductDoubleClick += OnDebugWindowClick;
                        formDialog = frmAbout;
						break;
					case USER_INTERFACE.UI_DIALOG_MODELINFO:
						if (_runtime.IsModelLoaded)
						{
							formDialog = new ModelInfoForm(_runtime.Model);
						}
						break;
                    case USER_INTERFACE.UI_DIALOG_SETTINGS_COLLISION:
						formDialog = new CollisionForm(_runtime);
				        formDialog.FormClosed += OnCollisionFormClosed;
						break;
					case USER_INTERFACE.UI_DIALOG_CHANGELOG:
						// In protected mode the changelog is written from the embedded resource
						// into the folder returned by InternetExplorer.GetTempPath and opened from
						// there. Any failure is logged and formDialog is reset to null, so the
						// lookup below still runs.
						if (InternetExplorer.IsInProtecteMode)
						{
							// copy from assembly to temp
							try
							{
								string strChangelogFile = Path.Combine(InternetExplorer.GetTempPath(), "changelog.txt");

								// FileMode.Create overwrites any changelog.txt already in that
								// folder.
								using (FileStream fs = new FileStream(strChangelogFile, FileMode.Create))
								{
									Stream stream = GetType().Assembly.GetManifestResourceStream("MelnoNo.WebViewer.changelog.txt");
									if (stream != null)
									{
										Tools.CopyStream(stream, fs);
										stream.Dispose();
									}
								}
								
								// open changelog.txt in temp
								formDialog = new ChangelogForm(strChangelogFile);
							}
							catch (Exception ex) { LogManager.GetLogger(GetType()).Error("Error while creating changelog.txt: " + ex.Message, ex); formDialog = null; }
						}

						// try to find changelog.txt next to the assembly
						if (formDialog == null)
						{
							// Reached outside protected mode, or after the temp copy failed.
							string strChangelogFile = null;

							// CodeBase is a URI, so it is turned into a local path before its
							// folder is taken. If this throws, strChangelogFile stays null,
							// File.Exists returns false for it, and the parameterless
							// ChangelogForm is used.
							try { strChangelogFile = Path.Combine(Path.GetDirectoryName(new Uri(GetType().Assembly.CodeBase).LocalPath), "changelog.txt"); }
							catch (Exception) { }

							if (File.Exists(strChangelogFile))
							{
								formDialog = new ChangelogForm(strChangelogFile);
							}
							else
							{
								formDialog = new ChangelogForm();
							}
						}
						break;
                    case USER_INTERFACE.UI_DIALOG_KEYCODES:
					    ShowHelp();
                        break;                    
					case USER_INTERFACE.UI_MAINMENU:
						break;
					default:
						// An id not handled above is retried as a toolbar id with bShow 1. The
						// recursive flag makes _ShowToolbar log such an id instead of calling back
						// here.
						if (!bRek)
						{
							_ShowToolbar(iOpenId, 1, true);
						}
						else
						{
							LogManager.GetLogger(GetType()).Info("Available user interface constants: " + Environment.NewLine + USER_INTERFACE.GetConstants());
						}
						// Returns directly because no dialog was created for this id.
						return;
				}

				if (formDialog != null)
				{
					formDialog.TopMost = true;
					ShowDialogForm(formDialog);
				}
			}
		}

		#endregion _Open

		#region _IsOpen

		/// <summary>
		/// Returns 1 when the window for iOpenId is open, else 0. Dialog checks test the type of
		/// the form held in _formDialog. ShowDialogForm stores a form there only on the Firefox
		/// path, because elsewhere ShowDialog blocks until the dialog closes. The measuring tool is
		/// tracked in _formMeasuring, and ids with no lasting window report 0.
		/// </summary>
		private Int32 _IsOpen(Int32 iOpenId, bool bRek)
		{
			if (_runtime != null)
			{
                if (InvokeRequired)
                {
                    // Invoke returns the result as object, hence the cast back to int.
                    return (int)Invoke(new Func<int>(() => _IsOpen(iOpenId, bRek)));
                }

				switch (iOpenId)
				{
					case USER_INTERFACE.UI_TOOL_MEASURING:
						return _formMeasuring != null ? 1 : 0;
					case USER_INTERFACE.UI_TOOL_LAYERSELECTION:
						return 0;
					case USER_INTERFACE.UI_DIALOG_FILEOPEN:
						return _formDialog is OpenModelForm ? 1 : 0;
					case USER_INTERFACE.UI_DIALOG_FEEDBACK:
						return _formDialog is Shared.FeedbackClient.Forms.FeedbackForm ? 1 : 0;
					case USER_INTERFACE.UI_DIALOG_CACHECONFIG:
						return _formDialog is CacheForm ? 1 : 0;
                    case USER_INTERFACE.UI_DIALOG_SETTINGS_DISPLAY:
                        return _formDialog is DisplaySettingsForm ? 1 : 0;
					case USER_INTERFACE.UI_DIALOG_PROXYDETAILS:
						return _formDialog is ProxyForm ? 1 : 0;
					case USER_INTERFACE.UI_DIALOG_SETTINGS_KEYS:
						return _formDialog is ControlsForm ? 1 : 0;
					case USER_INTERFACE.UI_MAINMENU:
						return 0;
					case USER_INTERFACE.UI_DIALOG_SCREENSHOT:
						return _formDialog is ScreenshotForm ? 1 : 0;
					case USER_INTERFACE.UI_DIALOG_ABOUT:
						return _formDialog is AboutForm ? 1 : 0;
					case USER_INTERFACE.UI_DIALOG_MODELINFO:
						return _formDialog is ModelInfoForm ? 1 : 0;
                    case USER_INTERFACE.UI_DIALOG_SETTINGS_COLLISION:
						return _formDialog is CollisionForm ? 1 : 0;
					case USER_INTERFACE.UI_DIALOG_CHANGELOG:
						return _formDialog is ChangelogForm ? 1 : 0;
                    case USER_INTERFACE.UI_DIALOG_KEYCODES:
                        return 0; 
					default:
						// An unknown id is tried once as a toolbar id. When this call already came
						// from _IsToolbarShown, the valid constants are logged and 0 is returned.
						if (!bRek)
						{
							return _IsToolbarShown(iOpenId, true);
						}
						LogManager.GetLogger(GetType()).Info("Available user interface constants: " + Environment.NewLine + USER_INTERFACE.GetConstants());
						
						return 0;
				}
			}
			return 0;
		}

		#endregion _IsOpen

        #region ShowToolbar

        /// <summary>
        /// api for js, c++
        /// </summary>
        /// <param name="iToolbarId"></param>
        /// <param name="bShow"></param>
        public void ShowToolbar(int iToolbarId, int bShow)
        {
            _ShowToolbar(iToolbarId, bShow, false);
        }

        /// <summary>
        /// Shows or hides a toolbar strip, or switches the compass, legend or address overlay, for
        /// a USER_INTERFACE or COMMAND id; any nonzero bShow means show. Strip cases only pick
        /// ctrToolbar, and visibility is applied once after the switch. Overlay cases act directly
        /// and leave ctrToolbar null.
        /// </summary>
        private void _ShowToolbar(int iToolbarId, int bShow, bool bRek)
        {
            if (_runtime == null)
            {
                return;
            }

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => _ShowToolbar(iToolbarId, bShow, bRek)));
                return;
            }

            Control ctrToolbar = null;

            switch (iToolbarId)
            {
                case USER_INTERFACE.UI_TOOLBAR_MENU:
                    ctrToolbar = _stripMainMenu;
                    break;
                case USER_INTERFACE.UI_TOOLBAR_STATUS:
                    ctrToolbar = _stripStatus;
                    break;
                case USER_INTERFACE.UI_TOOLBAR_DISPLAY:
                    ctrToolbar = _stripDisplay;
                    break;
                case USER_INTERFACE.UI_TOOLBAR_CAMERA:
                    ctrToolbar = _stripCamera;
                    break;
                case USER_INTERFACE.UI_TOOLBAR_LOCATION:
                    ctrToolbar = _stripLocation;
                    // For the location strip, the requested state is also kept in _bShowLocation
                    // besides the strip's Visible flag.
                    _bShowLocation = bShow != 0;
                    break;
                case USER_INTERFACE.UI_TOOLBAR_TOOLS:
                    ctrToolbar = _stripTools;
                    break;
                case USER_INTERFACE.UI_TOOLBAR_MODEL:
                    ctrToolbar = _stripModel;
                    break;
                case USER_INTERFACE.UI_TOOLBAR_LASTLOCATIONS:
                    ctrToolbar = _stripLastLocations;
                    break;
                case COMMAND.WINDOW_SHOWCOMPASS:
                    ShowCompass(bShow != 0);
                    break;
                case COMMAND.WINDOW_SHOWLEGEND:
                    ShowLegend(bShow != 0);
                    break;
                case USER_INTERFACE.UI_TOOLBAR_ADDRESS:
                    ShowAddressInfo(bShow != 0);
                    break;
                default:
                    // An unrecognized id is treated as a dialog or tool id. Showing it opens it
                    // through _Open with the recursive flag; hiding it does nothing, because _Open
                    // has no close path. When this call already came from _Open, the id is only
                    // logged.
                    if (!bRek)
                    {
                        if (bShow != 0)
                        {
                            _Open(iToolbarId, true);
                        }
                    }
                    else
                    {
                        LogManager.GetLogger(GetType()).Info("Available user interface constants: " + Environment.NewLine + USER_INTERFACE.GetConstants());
                    }
                    return;
            }

            if (ctrToolbar != null)
            {
                ctrToolbar.Visible = (bShow != 0);
            }
        }

        #endregion ShowToolbar

		#region IsToolbarShown

        /// <summary>
        /// api for js, c++
        /// </summary>
        public int IsToolbarShown(Int32 iToolbarId)
		{
			return _IsToolbarShown(iToolbarId, false);
		}

		/// <summary>
		/// Returns 1 when the strip or overlay for iToolbarId is shown. Strips report their Visible
		/// flag. Compass and legend are read through GetBool with the same command id, and the
		/// address overlay state comes from ViewerSettings rather than from the control.
		/// </summary>
		private Int32 _IsToolbarShown(Int32 iToolbarId, bool bRek)
		{
			if (_runtime == null)
			{
				return 0;
			}

            if (InvokeRequired)
            {
                return (int)Invoke(new Func<int>(() => _IsToolbarShown(iToolbarId, bRek)));
            }

			Control ctrToolbar = null;

			switch (iToolbarId)
			{
				case USER_INTERFACE.UI_TOOLBAR_MENU:
					ctrToolbar = _stripMainMenu;
					break;
				case USER_INTERFACE.UI_TOOLBAR_STATUS:
					ctrToolbar = _stripStatus;
					break;
				case USER_INTERFACE.UI_TOOLBAR_DISPLAY:
					ctrToolbar = _stripDisplay;
					break;
				case USER_INTERFACE.UI_TOOLBAR_CAMERA:
					ctrToolbar = _stripCamera;
					break;
				case USER_INTERFACE.UI_TOOLBAR_LOCATION:
					ctrToolbar = _stripLocation;
					break;
                case USER_INTERFACE.UI_TOOLBAR_TOOLS:
                    ctrToolbar = _stripTools;
                    break;
				case USER_INTERFACE.UI_TOOLBAR_MODEL:
					ctrToolbar = _stripModel;
					break;
                case USER_INTERFACE.UI_TOOLBAR_LASTLOCATIONS:
                    ctrToolbar = _stripLastLocations;
                    break;
				case COMMAND.WINDOW_SHOWCOMPASS:
					return GetBool(iToolbarId) ? 1 : 0;
				case COMMAND.WINDOW_SHOWLEGEND:
					return GetBool(iToolbarId) ? 1 : 0;
				case USER_INTERFACE.UI_TOOLBAR_ADDRESS:
					return ViewerSettings.GetInstance().ShowAddressInfo ? 1 : 0;
				default:
					// Falls back to _IsOpen with the recursive flag, so an id can be queried
					// through either API; a second miss logs the constants and ends at the return
					// of 0 below.
					if (!bRek)
					{
						return _IsOpen(iToolbarId, true);
					}
					LogManager.GetLogger(GetType()).Info("Available user interface constants: " + Environment.NewLine + USER_INTERFACE.GetConstants());
					break;
			}

			if (ctrToolbar != null)
			{
				return ctrToolbar.Visible ? 1 : 0;

			}
			return 0;
		}

		#endregion IsToolbarShown

		#endregion public interface implementation

		#region dialogs

		/// <summary>
		/// Shows a dialog owned by this control; it is ignored when the form is null or the control
		/// is not yet initialized. Under Firefox the dialog is modeless and kept in _formDialog
		/// until OnDialogFormClosed clears it, so only one such dialog exists at a time. Elsewhere
		/// ShowDialog blocks the caller until the user closes it.
		/// </summary>
		private void ShowDialogForm(Form form)
		{
            if (!IsInitialized)
            {
                return;
            }

			if (form == null)
			{
				return;
			}

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => ShowDialogForm(form)));
                return;
            }

			if (RuntimeConstants.IsRunningInFirefox) // dialogs not shown in firefox AsDialog but modeless
			{
				// When a dialog is already open, the new form is neither shown nor stored; the
				// existing dialog is focused and flashed instead.
				if (_formDialog == null)
				{
					_formDialog = form;
					_formDialog.FormClosed += OnDialogFormClosed;
					_formDialog.Show(this);
				}
				else // make sure dialog is focused
				{
					Native.SetFocus(_formDialog.Handle);
					Native.FlashWindow(_formDialog.Handle, true);
				}
			}
			else
			{
				form.ShowDialog(this);
			}
		}

		#region tools

		private void ShowLayerSelectorTool()
		{
			if (_runtime == null)
			{
				return;
			}
		}

		/// <summary>
		/// Keeps at most one measuring window. The first call creates it and shows it modeless,
		/// owned by this control; later calls bring the existing window forward. OnDialogFormClosed
		/// resets _formMeasuring, so the next call builds a fresh window.
		/// </summary>
		private void ShowMeasuringTool()
		{
			if (_runtime == null)
			{
				return;
			}

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(ShowMeasuringTool));
                return;
            }

			if (_formMeasuring == null)
			{
				_formMeasuring = new MeasuringForm(this);
				_formMeasuring.TopMost = true;
				_formMeasuring.FormClosed += OnDialogFormClosed;
				_formMeasuring.Show(this);
			}
			else                            // make sure tool form is focused
			{
				Native.SetFocus(_formMeasuring.Handle);
				Native.FlashWindow(_formMeasuring.Handle, true);
			}
		}

		#endregion tools

        /// <summary>
        /// Uses the same single-instance pattern for the object properties window and returns that
        /// form, new or existing, as ISetSelectionForm. Returns null when there is no runtime.
        /// </summary>
        public ISetSelectionForm ShowPropertiesTool()
        {
            if (_runtime == null)
            {
                return null;
            }

            if (_formProperties == null)
            {
                _formProperties = new ObjectPropertiesForm(this);
                _formProperties.TopMost = true;
                _formProperties.FormClosed += OnDialogFormClosed;
                _formProperties.Show(this);
            }
            else                            // make sure tool form is focused
            {
                Native.SetFocus(_formProperties.Handle);
                Native.FlashWindow(_formProperties.Handle, true);
            }

            return _formProperties;
        }

        private void ShowHelp() { }

		#endregion dialogs

        #region windows

        /// <summary>
        /// Sets the compass flag on the runtime's HUD, renders so the change shows at once, and
        /// refreshes the controls through UpdateUi.
        /// </summary>
        private void ShowCompass(bool bShow) 
        {
            if (_runtime == null)
            {
                return;
            }

            _runtime.Hud.ShowCompass = bShow;
            _runtime.Render();
            UpdateUi();
        }
        
        /// <summary>
        /// Same sequence as ShowCompass, for the legend flag.
        /// </summary>
        private void ShowLegend(bool bShow) 
        {
            if (_runtime == null)
            {
                return;
            }

            _runtime.Hud.ShowLegend = bShow;
            _runtime.Render();
            UpdateUi();
        }
        
        /// <summary>
        /// Stores the address overlay setting in ViewerSettings even without a runtime, and applies
        /// it to the render window only when a model is loaded.
        /// </summary>
        private void ShowAddressInfo(bool bShow) 
        {
            // update display right away
            bool bImmediateUpdate = bShow && !ViewerSettings.GetInstance().ShowAddressInfo;

            ViewerSettings.GetInstance().ShowAddressInfo = bShow;

            if (_runtime != null && _runtime.IsModelLoaded)
            {
                _wndRender.AddressInfo.Visible = bShow;

                if (!_wndRender.AddressInfo.Visible)
                {
                    // Hiding also detaches the address service from the overlay.
                    _wndRender.AddressInfo.AddressService = null;
                }
                else
                {
                    // Showing attaches the address service obtained from the model's service
                    // manager.
                    var service = _runtime.Model.ServiceManager.TryActivateService<OsmAddressInfoService>();
                    _wndRender.AddressInfo.AddressService = service;

                    if (bImmediateUpdate)
                    {
                        _wndRender.AddressInfo.ForceUpdate(_runtime.Camera);
                    }
                }
            }

            UpdateUi();
        }

        #endregion windows

		#region events

		#region menu form events

		/// <summary>
		/// Shared close handler for the Firefox dialog and both tool windows. It unsubscribes
		/// itself and clears whichever field referenced the closed form, so the show methods and
		/// _IsOpen treat that window as closed.
		/// </summary>
		private void OnDialogFormClosed(object sender, FormClosedEventArgs e)
		{
			Form form = (Form)sender;
			form.FormClosed -= OnDialogFormClosed;

			// set dialog null
			if (form == _formDialog)
			{
				_formDialog = null;
			}
			// set tool null
			if (form == _formMeasuring)
			{
				_formMeasuring = null;
			}
            if (form == _formProperties)
            {
                _formProperties = null;
            }
		}

		/// <summary>
		/// Runs after the open-model dialog closes; it does nothing unless the dialog ended with
		/// OK.
		/// </summary>
		private void OnOpenModelFormClosed(object sender, FormClosedEventArgs e)
		{
			OpenModelForm form = (OpenModelForm)sender;
			form.FormClosed -= OnOpenModelFormClosed;

			if (form.DialogResult == DialogResult.OK)
			{
				// close current model 
				if (Runtime.IsModelLoaded)
				{
					// A return value of 0 from CloseModel stops the switch here, and the new file
					// is not opened.
					if (CloseModel() == 0)
					{
						return;
					}
				}
				
				// open new model 
				if (form.FileName.Length > 0)
				{
					// After a successful load, _bGettingModelInformation is set, the file is added
					// to the recent-model list and the settings are saved. A RuntimeException from
					// loading is logged and shown, and those steps are skipped.
					try
					{
						LoadModel(form.FileName, null, null, null, null);
						_bGettingModelInformation = true;

					    ViewerSettings.AddModelMruEntry(form.FileName);
                        ViewerSettings.GetInstance().Save();
					}
					catch (RuntimeException ex)
					{
						LogManager.GetLogger(GetType()).Error(ex.Message, ex);
						TemplateMessageBox.ShowDialog(this, Properties.Resources.strLoadingFailedTitle, Properties.Resources.strLoadingFailedMessage + Environment.NewLine + Environment.NewLine + ex.Message, ex, true);
					}
				}
				else
				{
                    // An empty file name is reported to the user as an input error.
                    TemplateMessageBox.ShowDialog(this, Properties.Resources.strInputError, Properties.Resources.strInvalidUri, SystemIcons.Error, MessageBoxButtons.OK, null, null, true); 
				}
			}
		}

	    /// <summary>
	    /// One-shot handler: it removes itself and refreshes the controls through UpdateUi once the
	    /// key settings form closes; OnDisplaySettingsFormClosed does the same for the display
	    /// settings form.
	    /// </summary>
	    private void OnControlsFormClosed(object sender, FormClosedEventArgs e)
	    {
	        Form form = (Form) sender;
            form.FormClosed -= OnControlsFormClosed;

            UpdateUi(); 
	    }

	    private void OnDisplaySettingsFormClosed(object sender, FormClosedEventArgs e)
        {
            Form form = (Form) sender;
            form.FormClosed -= OnDisplaySettingsFormClosed;

            UpdateUi();
        }

		#endregion menu form events

		#region tools

		/// <summary>
		/// Builds the highlighted wall from a point string after calling CleanUp. The highlighting
		/// service and its context are activated once and cached in fields for later calls. Any
		/// failure, including a path with fewer than two points, is logged and shown in a message
		/// box rather than thrown to the caller.
		/// </summary>
		public void SetWall(String strWallPoints, Single fHeight, Single fWidth, int iRed, int iGreen, int iBlue)
		{
			if (_runtime == null || !_runtime.IsModelLoaded)
			{
                return;
			}

            if (InvokeRequired)
            {
                // InvokeMethod receives a delegate that runs this method again, with the same
                // arguments, on the UI thread.
                InvokeMethod(new MethodInvoker(() => SetWall(strWallPoints, fHeight, fWidth, iRed, iGreen, iBlue)), null);
                return;
            }
		    
            try
			{
				CleanUp();

                if (_svcHighlighting == null)
                {
                    _svcHighlighting = _runtime.Model.ServiceManager.ActivateService<HighlightingService>();
                }

                if (_ctxHighlighting == null)
                {
                    _ctxHighlighting = _svcHighlighting.GetContext(HighlightingContextKey);
                }

			    // A wall needs at least two locations to form a segment; a shorter list throws
			    // into the catch below.
			    IList<Location> path = ConvertStringToLocationList(strWallPoints);
                if (path.Count < 2)
                {
                    throw new Exception(Properties.Resources.strInvalidWallDefinition);
                }

                // Starts at Single.MaxValue so the first vertex always lowers it. The base ends at
                // the lowest ground level among all vertices: vertices at 312.5 and 308.0 give
                // 308.0.
                Single levelAboveMeanSea = Single.MaxValue;

			    foreach (var location in path)
			    {
                    // Besides the location, each height query receives OnModelHeightKnown and a
                    // delegate that rebuilds the whole wall with the original arguments.
                    Single levelOfCurrentVertex = _runtime.Model.GetLevelAboveMeanSea(location,
                        OnModelHeightKnown,
                        new MethodInvoker(() => SetWall(strWallPoints, fHeight, fWidth, iRed, iGreen, iBlue))
                        );

                    levelAboveMeanSea = Math.Min(levelAboveMeanSea, levelOfCurrentVertex);
			    }

			    _hoWall = _ctxHighlighting.AddWall(path, levelAboveMeanSea);
			    // Color.FromArgb throws for components outside 0 to 255. Here an invalid color
			    // therefore ends in the error message, not in the red fallback that SetWallColor
			    // uses.
			    _hoWall.Color = Color.FromArgb(iRed, iGreen, iBlue);
                // Heights of 0.3 or less, including zero and negative values, fall back to 5: a
                // request of 0.2 gives 5, while 10 stays 10.
                _hoWall.Height = (fHeight > 0.3f)?fHeight:5f;
                _hoWall.Width = fWidth;

                _runtime.Render();
			}
			catch (Exception ex)
			{
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
			}
		}

		/// <summary>
		/// Changes the existing wall's height without the 0.3 minimum that SetWall applies, and
		/// resets Bottom to 0. Like the other wall setters, it has no effect when no wall exists or
		/// no model is loaded.
		/// </summary>
		public void SetWallHeight(Single fHeight)
		{
            if (_runtime == null || !_runtime.IsModelLoaded || _hoWall == null)
            {
                return;
            }

            if (InvokeRequired)
            {
                InvokeMethod(new MethodInvoker(() => SetWallHeight(fHeight)), null);
                return;
            }            

            _hoWall.Height = fHeight;
            _hoWall.Bottom = 0;

            _runtime.Render();
		}

		/// <summary>
		/// Sets the width and, like SetWallHeight, resets Bottom to 0 before rendering.
		/// </summary>
		public void SetWallWidth(Single fWidth)
		{
            if (_runtime == null || !_runtime.IsModelLoaded || _hoWall == null)
            {
                return;
            }

            if (InvokeRequired)
            {
                InvokeMethod(new MethodInvoker(() => SetWallWidth(fWidth)), null);
                return;
            }           
            
            _hoWall.Width = fWidth;
            _hoWall.Bottom = 0;

            _runtime.Render();
		}

		public void SetWallColor(int iRed, int iGreen, int iBlue)
		{
            if (_runtime == null || !_runtime.IsModelLoaded || _hoWall == null)
            {
                return;
            }

            if (InvokeRequired)
            {
                InvokeMethod(new MethodInvoker(() => SetWallColor(iRed, iGreen, iBlue)), null);
                return;
            }                        
            
            // A component outside 0 to 255 replaces the whole color with pure red: (300, 10, 10)
            // becomes (255, 0, 0).
            if (iRed < 0 || iGreen < 0 || iBlue < 0 || iRed > 255 || iGreen > 255 || iBlue > 255)
            {
                iRed = 255;
                iBlue = iGreen = 0;
            }

            // The resulting color is also kept in _colWall.
            _colWall = Color.FromArgb(iRed, iGreen, iBlue);
            _hoWall.Color = _colWall;

            _runtime.Render();
		}

		public void ShowWall(int bShow)
		{
            if (_runtime == null || !_runtime.IsModelLoaded || _hoWall == null)
            {
                return;
            }

            if (InvokeRequired)
            {
                InvokeMethod(new MethodInvoker(() => ShowWall(bShow)), null);
                return;
            }           

		    // Any nonzero value shows the wall.
		    _hoWall.Visible = (bShow != 0);

            _runtime.Render();
		}

		public void ToggleWall()
		{
		    if (_runtime == null || !_runtime.IsModelLoaded || _hoWall == null)
            {
                return;
            }

            if (InvokeRequired)
            {
                InvokeMethod(new MethodInvoker(ToggleWall), null);
                return;
            }           

            _hoWall.Visible = !_hoWall.Visible;

            _runtime.Render();
		}

		/// <summary>
		/// Disposes the wall and clears _hoWall, so the setters, ShowWall and ToggleWall do nothing
		/// until SetWall runs again. A render follows only when a wall existed; errors are logged
		/// and shown.
		/// </summary>
		public void RemoveWall()
		{
            if (_runtime == null || !_runtime.IsModelLoaded)
            {
                return;
            }

            if (InvokeRequired)
            {
                InvokeMethod(new MethodInvoker(RemoveWall), null);
                return;
            }
            
            try
			{
				if (_hoWall != null)
				{
					_hoWall.Dispose();
				    _hoWall = null;
				    _runtime.Render();
				}
			}
			catch (Exception ex)
			{
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
			}
		}

		#endregion tools

		#region layers

		/// <summary>
		/// Returns 1 when the loaded model offers the given layer variant. An undefined layerType
		/// is not answered with 0; it throws a FormatException that lists the valid values. An
		/// undefined basic variant falls through to the final 0.
		/// </summary>
		public Int32 IsLayerTypeAvailable(Int32 layerType, Int32 iVariant)
		{
			if (_runtime == null || !_runtime.IsModelLoaded)
			{
				return 0;
			}

			if (!Enum.IsDefined(typeof(LAYER.TYPE), layerType))
			{
                throw new FormatException("Invalid LAYER_TYPE: " + layerType + Environment.NewLine + "Valid values are: " + Tools.Enum<LAYER.TYPE>.GetValidValuesAndNamesDescription());
			}
			
			LAYER.TYPE type = (LAYER.TYPE)layerType;
			switch (type)
			{
				case LAYER.TYPE.LAYER_GEOMETRY:
					// Variants are zero-based: with GeometryVariantCount 3, variants 0 to 2 return
					// 1 and variant 3 returns 0.
					if (iVariant >= _runtime.Model.GeometryVariantCount)
					{
						return 0;
					}
                    return 1;
				case LAYER.TYPE.LAYER_TERRAINTEXTURE:
					if (iVariant >= _runtime.Model.TerrainTextureVariantCount)
					{
						return 0;
					}
                    return 1;
				case LAYER.TYPE.LAYER_BASIC:
					switch ((LAYER.BASIC)iVariant)
					{
						case LAYER.BASIC.LAYER_BASIC_TERRAIN:
                            // Terrain and objects count as available whenever a model is loaded.
                            return 1;
						case LAYER.BASIC.LAYER_BASIC_OBJECTS:
                            return 1;
						case LAYER.BASIC.LAYER_BASIC_OBJECTTEXTURES:
							if (!_runtime.Model.HasObjectTextures)
							{
								return 0;
							}
                            return 1;
						case LAYER.BASIC.LAYER_BASIC_OBJECTMATERIALS:
							if (!_runtime.Model.HasObjectMaterials)
							{
								return 0;
							}
                            return 1;
						case LAYER.BASIC.LAYER_BASIC_POINTCLOUD:
							// A point cloud counts only when the service can be activated and
							// reports a loaded point cloud; a service without one is treated like
							// a missing service.
							var svcPointcloud = _runtime.Model.ServiceManager.TryActivateService<PointcloudService>();
							if (svcPointcloud != null && !svcPointcloud.IsPointcloudLoaded)
							{
								svcPointcloud = null;
							}
							if (svcPointcloud == null)
							{
								return 0;
							}
							return 1;
						case LAYER.BASIC.LAYER_BASIC_PANORAMA:
							// Panoramas follow the same rule, requiring loaded panorama pictures.
							var svcPanorama = _runtime.Model.ServiceManager.TryActivateService<PanoramaService>();
							if (svcPanorama != null && !svcPanorama.ArePanoramaPicturesLoaded)
							{
								svcPanorama = null;
							}
							if (svcPanorama == null)
							{
								return 0;
							}
							return 1;
					} 
					break;
			}
            return 0;
		}

		/// <summary>
		/// Returns 1 only when a model is loaded and its common geometry variant is empty; with no
		/// model it also reports 0.
		/// </summary>
		public Int32 IsGeometryLayerCommonEmpty()
		{
			if (_runtime == null || !_runtime.IsModelLoaded)
			{
				return 0;
			}

			if (!_runtime.Model.GeometryVariantCommonIsEmpty)
			{
				return 0;
			}
			return 1;
		}

		/// <summary>
		/// Returns 1 when the given layer variant is currently switched on, and validates layerType
		/// the same way IsLayerTypeAvailable does.
		/// </summary>
		public Int32 IsLayerEnabled(Int32 layerType, Int32 iVariant)
		{
			if (_runtime == null || !_runtime.IsModelLoaded)
			{
				return 0;
			}

			if (!Enum.IsDefined(typeof(LAYER.TYPE), layerType) && !Enum.IsDefined(typeof(LAYER.TYPE), layerType))
			{
				throw new FormatException("Invalid LAYER_TYPE: " + layerType + Environment.NewLine + "Valid values are: " + Tools.Enum<LAYER.TYPE>.GetValidValuesAndNamesDescription());
			}

			LAYER.TYPE type = (LAYER.TYPE)layerType;
			switch (type)
			{
				case LAYER.TYPE.LAYER_GEOMETRY:
					if (!_runtime.Model.IsVariantEnabled(iVariant))
					{
						return 0;
					}
                    return 1;
				case LAYER.TYPE.LAYER_TERRAINTEXTURE:
					// A terrain texture variant counts as enabled only when it equals the one
					// returned by GetSelectedTerrainTextureLayer.
					if (GetSelectedTerrainTextureLayer() != iVariant)
					{
						return 0;
					}
                    return 1;
				case LAYER.TYPE.LAYER_BASIC:
					switch ((LAYER.BASIC)iVariant)
					{
						case LAYER.BASIC.LAYER_BASIC_TERRAIN:
							if (!_runtime.Model.RenderTerrain)
							{
								return 0;
							}
                            return 1;
						case LAYER.BASIC.LAYER_BASIC_OBJECTS:
							if (!_runtime.Model.RenderHouses)
							{
								return 0;
							}
                            return 1;
						case LAYER.BASIC.LAYER_BASIC_OBJECTTEXTURES:
							// Textures count as enabled if either model textures or overlay
							// textures are shown; materials follow the same either-or rule.
							if (!_runtime.Model.ShowModelTextures && !_runtime.Model.ShowOverlayTextures)
							{
								return 0;
							}
                            return 1;
						case LAYER.BASIC.LAYER_BASIC_OBJECTMATERIALS:
							if (!_runtime.Model.ShowModelMaterials && !_runtime.Model.ShowOverlayMaterials)
							{
								return 0;
							}
                            return 1;
						case LAYER.BASIC.LAYER_BASIC_POINTCLOUD:
							// Enabled requires a loaded point cloud that is also being rendered.
							// The panorama case likewise needs loaded pictures and rendered place
							// marks.
							PointcloudService svcPointcloud = Runtime.Model.ServiceManager.TryActivateService<PointcloudService>();
							if (svcPointcloud != null && !svcPointcloud.IsPointcloudLoaded)
							{
								svcPointcloud = null;
							}
							if (svcPointcloud == null || !svcPointcloud.RenderPointCloud)
							{
								return 0;
							}			
							return 1;
						case LAYER.BASIC.LAYER_BASIC_PANORAMA:
							PanoramaService svcPanorama = Runtime.Model.ServiceManager.TryActivateService<PanoramaService>();
							if (svcPanorama != null && !svcPanorama.ArePanoramaPicturesLoaded)
							{
								svcPanorama = null;
							}
							if (svcPanorama == null || !svcPanorama.RenderPlaceMarks)
							{
								return 0;
							}
							return 1;
					}
					break;
			}
		    return 0;
		}

        #endregion layers

		#endregion events
	}
}
