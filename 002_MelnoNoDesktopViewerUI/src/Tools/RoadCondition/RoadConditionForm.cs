/*
 * Runs a dockable road-condition tool window with a login tab and three grids that drill down from
 * streets to sections to parts. A login loads a workspace configuration and shapefile on a
 * background thread. It then fills the streets grid and turns on the Highlighter, the context
 * menus and an autosave timer. The form owns one RoadConditionDataManager, one Highlighter and the
 * mouse and keyboard listeners that forward 3D-view input to them. The nested LoginTab,
 * StreetsTab, SectionsTab and PartsTab classes hook the form's controls and reach each other only
 * through the form's fields. Model loaded and closed events from the viewer attach or drop the
 * runtime services, and a model close also logs out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.DesktopViewer.Properties;
using MelnoNo.DesktopViewer.UI.General;
using MelnoNo.WebViewer.UI.Tools;
using CityViewer.XML.Tools;
using Shared.Classes;
using Shared.UI.Forms;
using Timer = System.Threading.Timer;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
	/// <summary>
	/// Tool window hosted by the viewer. It keeps login state, the per-user workspace settings and
	/// the wiring between the grids and the 3D highlighting.
	/// </summary>
	[ComVisible(false)]
	internal class RoadConditionForm : TemplateToolWindow
	{
		/// <summary>
		/// Row background colours that SetBackgroundColor picks from a StreetPartWorkingStatus.
		/// They are static and public, so changing one affects every grid filled afterwards.
		/// </summary>
		public static Color DefaultTodoColor = Color.FromKnownColor(KnownColor.Window);

		public static Color DefaultDoneColor = Color.LightGreen;

		public static Color DefaultMarkedColor_i = Color.LightSkyBlue;

		public static Color DefaultMarkedColor_e = Color.MediumTurquoise;

		public static Color DefaultMissingValueColor = Color.LightCoral;

		/// <summary>
		/// Single data source for all three grids. The tabs read it through properties at call
		/// time, so it may be created after them in the constructor.
		/// </summary>
		internal readonly RoadConditionDataManager _dataManager;
		private readonly RoadConditionDataManagerGridViewControl _dataManagerControl;
		public readonly RoadConditionParts _formParts;
		internal readonly Highlighter _highlighter;
		private readonly ForwardingToolKeyboardListener _keyboardListener;
		private readonly ForwardingToolMouseListener _mouseListener;
		internal readonly LoginTab _tab1;
		internal readonly StreetsTab _tab2;
		internal readonly SectionsTab _tab3;
		internal readonly PartsTab _tab4;

		/// <summary>
		/// Control window shown by the model-view button. A replacement is created whenever it
		/// closes, so the field is not null after login.
		/// </summary>
		private ModelViewControlForm _ctrlForm;
		internal ICityViewer _PointcloudService;
		internal RoadConditionMenu _cmConditionMenu;
		internal Tab2Menu _cmTab2Menu;
		internal Tab3Menu _cmTab3Menu;
		internal Tab4Menu _cmTab4Menu;
		internal General.CityViewerControl ControlViewer { get { return _ctrlViewer; } }
		/// <summary>
		/// Holds the workspace path and user name. It is written on each successful login click and
		/// read back when the window is shown or settings are assigned.
		/// </summary>
		internal RoadConditionSettings _settings;
		/// <summary>
		/// System.Threading.Timer, so its callback runs on a thread-pool thread rather than the UI
		/// thread.
		/// </summary>
		private Timer _timerAutoSave;
		/// <summary>
		/// Tracks whether the forwarding listeners are registered with the viewer. It is cleared on
		/// logout, on model close and when the viewer unregisters a listener, so HookUserInput can
		/// register again.
		/// </summary>
		private bool bListenerActive;
		internal ICityViewer _iCityViewer;


		#region Windows Form Designer generated code
		private IContainer components;
		internal ToolTip _toolTip;
		private TabControl _tabControl;
		private TabPage _tabPage1;
		private GroupBox _groupWorkspace;
		private TextBox _textWorkspace;
		private Button _btnSelectWorkspace;
		private GroupBox _groupCredentials;
		private ProgressBar _progressBar;
		private Label label1;
		private Label label2;
		private Button _btnLogin;
		private Label _labelDate;
		private TextBox _textUser;
		private Button _btbSaveShapeResult;
		private Button _btnSave;
		private Button _btnLogout;
		private TabPage _tabPage2;
		private Panel _panelStreetsBottom1;
		private TextBox _textSearchStreet;
		private Panel _panelStreetsBottom2;
		private Label _lblStatusStreet;
		private Panel _panelStreetsTop;
		/// <summary>
		/// Column order here matters to the search code: cell 0 is the show check box, cell 1 the
		/// street key and cell 2 the street name.
		/// </summary>
		private DataGridView _gvStreets;
		private DataGridViewCheckBoxColumn StreetShow;
		private DataGridViewTextBoxColumn StreetKey;
		private DataGridViewTextBoxColumn StreetStreetName;
		private DataGridViewTextBoxColumn StreetSectionsTotal;
		private DataGridViewTextBoxColumn StreetPartsTotal;
		private DataGridViewTextBoxColumn StreetPartsMarked_e;
		private DataGridViewTextBoxColumn StreetPartsMarked_i;
		private DataGridViewTextBoxColumn StreetPercentageReady;
		private TabPage _tabPage3;
		private Panel _panelSectionsBottom1;
		private TextBox _textSearchStreet1;
		private Panel _panelSectionsBottom2;
		private Label _lblStatusSections;
		private Panel _panelSectionsTop;
		private DataGridView _gvSections;
		private DataGridViewCheckBoxColumn SectionShow;
		private DataGridViewTextBoxColumn SectionName;
		private DataGridViewTextBoxColumn SecPartsTotal;
		private DataGridViewTextBoxColumn SecPartsMarked_i;
		private DataGridViewTextBoxColumn SecPartsMarked_e;
		private DataGridViewTextBoxColumn SecReady;
		private TabPage _tabPage4;
		private Panel _panelPartsTop;
		private DataGridView _gvParts;
		private DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1;
		private DataGridViewTextBoxColumn PartName;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
		private Panel _panelPartsBottom1;
		private TextBox _textSearchStreet2;
		private Panel _panelPartsBottom2;
		private Label _lblStatusParts;
		private Button _btnModelView;
		#endregion

		public RoadConditionForm(General.CityViewerControl ctrlCityViewer)
			: base(ctrlCityViewer, ToolCategory.AnalysisSimulation)
		{
			// Must run first, because each tab helper hooks events on controls that
			// InitializeComponent creates.
			InitializeComponent();

			// Every helper below receives this wrapper rather than the raw control, so the
			// services attached in RuntimeOnModelLoaded reach all of them.
			_iCityViewer = new ICityViewerImpl(ctrlCityViewer);
			_settings = new RoadConditionSettings(GetType().FullName);
			_tab1 = new LoginTab(this, _tabPage1);
			_tab2 = new StreetsTab(this, _tabPage2);
			_tab3 = new SectionsTab(this, _tabPage3);
			_tab4 = new PartsTab(this, _tabPage4);
			_highlighter = new Highlighter(this);
			_dataManager = new RoadConditionDataManager(_iCityViewer);
			_dataManagerControl = new RoadConditionDataManagerGridViewControl(_gvStreets, _dataManager);
			_formParts = new RoadConditionParts(this);

			// The parts window is docked next to this form. OnLoggedIn enables it only after a
			// successful login.
			_iCityViewer.AddDockWindow(_formParts, WeifenLuo.WinFormsUI.Docking.DockState.DockLeft);



			DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Float | WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft | WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight;

			_iCityViewer.ModelLoaded += RuntimeOnModelLoaded;
			_iCityViewer.ModelClosed += RuntimeOnModelClosed;

			_mouseListener = new ForwardingToolMouseListener(true);
			_keyboardListener = new ForwardingToolKeyboardListener(false);

			// When the viewer drops either listener, bListenerActive is reset so the next
			// HookUserInput call registers them again.
			_mouseListener.OnUnregistered = OnToolListenerUnregistered;
			_keyboardListener.OnUnregistered = OnToolListenerUnregistered;

			// Clears the three status labels and disables the tabs until a model is loaded.
			SetStipStatusString("");
			UpdateUI();
		}

		#region Properties
		internal ICityViewer CtrlViewer
		{
			get { return _iCityViewer; }
		}

		internal ICityViewer Runtime
		{
			get { return CtrlViewer; }
		}

		public WeifenLuo.WinFormsUI.Docking.DockState DockState
		{
			get { return base.DockState; }
			set { base.DockState = value; }
		}

		public bool LoggedIn
		{
			get { return _tab1.LoggedIn; }
		}
		public string User
		{
			get
			{
				// Stops in an attached debugger when the user name is read before login. The text
				// is still returned afterwards.
				if (!_tab1.LoggedIn && Debugger.IsAttached) Debugger.Break();
				return _textUser.Text;
			}
		}

		protected internal override ToolSettings Settings
		{
			get
			{
				return _settings;
			}
			set
			{
				// The `as` cast leaves _settings null when the value is of another type. In that
				// case the text boxes keep their current contents.
				_settings = value as RoadConditionSettings;
				if (_settings != null)
				{
					SetCheckDirtyingSettings(_settings);

					_textWorkspace.Text = _settings.PathWorkspace;
					_textUser.Text = _settings.User;
				}
			}
		}
		#endregion

		/// <summary>
		/// Called when settings are saved. While logged in, it asks whether to keep the session.
		/// Yes saves the data, No clears it with ClearAll(false), and Cancel changes nothing. The
		/// chosen result is returned so the caller can react to Cancel. Without a login it returns
		/// OK at once.
		/// </summary>
		protected internal override DialogResult SaveSettings(bool bSavingProject)
		{
			DialogResult res = DialogResult.OK;
			if (LoggedIn)
			{
				// The dialog reports through a callback, so res is assigned inside the lambda and
				// read by the switch after ShowDialog returns.
				TemplateMessageBox.ShowDialog(this, "Strassenzustandsbewertung speichern", "Sie sind noch eingeloggt." + Environment.NewLine + "Soll die aktuelle Sitzung der Strassenzustandsbewertung gespeichert werden?", SystemIcons.Question, MessageBoxButtons.YesNoCancel, (sender, result) => { res = result.Result; });

				switch (res)
				{
					case DialogResult.Cancel:
						break;
					case DialogResult.Yes:
						_dataManager.Save();
						break;
					case DialogResult.No:
						_dataManager.ClearAll(false);
						break;
				}
			}
			return res;
		}

		private void RoadCondition_Shown(object sender, EventArgs e)
		{
			// load project settings (if existing)
			if (!string.IsNullOrEmpty(_settings.User)) _textUser.Text = _settings.User;
			// Only non-empty stored values overwrite the text boxes, so anything typed before the
			// window was shown survives an empty setting.
			if (!string.IsNullOrEmpty(_settings.PathWorkspace)) _textWorkspace.Text = _settings.PathWorkspace;
		}

		#region Runtime events
		/// <summary>
		/// On model close the listeners are cleared and the session logged out before the service
		/// references are dropped. Without this order, logout code could still reach services of
		/// the closed model.
		/// </summary>
		private void RuntimeOnModelClosed(object sender, System.EventArgs eventArgs)
		{
			ICityViewerImpl gThis = (ICityViewerImpl)_iCityViewer;
			_mouseListener.ClearListener();
			_keyboardListener.ClearListener();
			bListenerActive = false;
			Logout();
			UpdateUI();
			gThis._highlightingService = null;
			gThis._overlayService = null;
			gThis._objectIdService = null;
			gThis._flightService = null;
		}

		/// <summary>
		/// Copies the viewer's runtime and activates the highlighting, overlay, object-id and
		/// flight services of the new model into the shared wrapper. The data manager is then
		/// pointed at it.
		/// </summary>
		private void RuntimeOnModelLoaded(object sender, EventArgs<CityModel> args)
		{
			try
			{
				CityModel newModel = args.Value;
				ICityViewerImpl gThis = (ICityViewerImpl)_iCityViewer;
				gThis._runtime = _ctrlViewer.Runtime;
				// If any activation throws NotSupportedException, the remaining steps, including
				// SetRuntimeAndModel and UpdateUI, are skipped by the empty catch below.
				gThis._highlightingService = newModel.ServiceManager.TryActivateService<HighlightingService>();
				gThis._overlayService = newModel.ServiceManager.TryActivateService<OverlayService>();
				gThis._objectIdService = newModel.ServiceManager.TryActivateService<ObjectIdService>();
				gThis._flightService = newModel.ServiceManager.TryActivateService<FlightService>();
				_dataManager.SetRuntimeAndModel(_iCityViewer);
				UpdateUI();
			}
			catch (NotSupportedException) { }
		}
		#endregion
		private void OnOverlayClicked(object sender, EventArgs<Triple<IOverlay, MouseButtons, Point>> e)
		{
			// A right click on the 3D view opens the condition menu for the clicked overlay.
			if (e.Value.value2 == MouseButtons.Right)
			{
				// The clicked overlay is stored in Tag so the menu knows which part its commands
				// apply to.
				_cmConditionMenu.Tag = e.Value.value1;
				_cmConditionMenu.Show(_iCityViewer.RenderControl, e.Value.value3);
			}
		}

		private void OnFormRoadConditionEnter(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Resets login state, which also clears Dirty. It empties the streets grid and highlights,
		/// detaches the listeners, clears all data, returns to the login tab and redraws the 3D
		/// view.
		/// </summary>
		public void Logout()
		{
			_tab1.SetLoggedIn(false);
			_tab1.OnLoggedOut();
			_tab2.OnLoggedOut();
			_highlighter.OnLoggedOut();

			_mouseListener.ClearListener();
			_keyboardListener.ClearListener();

			_dataManager.ClearAll();

			_tabControl.SelectTab(_tabPage1);

			_iCityViewer.Render();
		}

		/// <summary>
		/// All three tabs show the same status text, so one call updates whichever tab is visible.
		/// </summary>
		internal void SetStipStatusString(string status)
		{
			_lblStatusStreet.Text = _lblStatusSections.Text = _lblStatusParts.Text = status;
		}

		private void HookUserInput()
		{
			// The guard keeps the Highlighter from being added to the listeners and registered
			// with the viewer twice.
			if (!bListenerActive)
			{
				_mouseListener.AddListener(_highlighter);
				_keyboardListener.AddListener(_highlighter);
				_iCityViewer.RegisterToolListener(_mouseListener, Cursor.Current);
				_iCityViewer.RegisterToolListener(_keyboardListener);

				bListenerActive = true;
			}
		}

		private void OnToolListenerUnregistered()
		{
			bListenerActive = false;
		}

		/// <summary>
		/// The form and its first three tabs are usable only while the runtime exists and reports a
		/// loaded model.
		/// </summary>
		private void UpdateUI()
		{
			bool isModelLoaded = _ctrlViewer.Runtime != null && _ctrlViewer.Runtime.IsModelLoaded;
			Enabled = isModelLoaded;
			_tabPage1.Enabled = isModelLoaded;
			_tabPage2.Enabled = isModelLoaded;
			_tabPage3.Enabled = isModelLoaded;
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			bool processed;
			// Every command key is first offered to the keyboard listener. Its processed flag
			// alone decides the return value, and base.ProcessCmdKey is not called.
			_keyboardListener.OnRenderControlProcessCmdKey(ref msg, keyData, out processed);
			return processed;
		}

		/// <summary>
		/// Keeps the user on the login tab until logged in. When the sections or parts tab is
		/// opened, their grids are brought in line with the selection on the tab before.
		/// </summary>
		private void OnTabControlSelectedIndexChanged(object sender, EventArgs e)
		{
			if (!LoggedIn && _tabControl.SelectedTab != _tabPage1)
			{
				_tabControl.SelectedTab = _tabPage1;
				_tabPage2.Enabled = _tabPage3.Enabled = false;
			}
			else
				_tabPage2.Enabled = _tabPage3.Enabled = true;

			switch (_tabControl.SelectedIndex)
			{
				// Sections tab: reload only when the selected street differs from the one last
				// shown. For example, after picking another street on tab 2, opening tab 3
				// rebuilds its rows.
				case 2:
					if (_tab3.CurrentStreet != _tab2.CurrentStreet && _tab2.CurrentStreet != null)
					{
						_tab3.RefreshGridView(_tab2.CurrentStreet);
					}
					break;
				// Parts tab: first align sections with the street, then reload the parts if the
				// selected section is not the one they were built from.
				case 3:
					if (_tab3.CurrentStreet != _tab2.CurrentStreet && _tab2.CurrentStreet != null)
					{
						_tab3.RefreshGridView(_tab2.CurrentStreet);
					}

					if (_tab3.CurrentSection != _tab4.CurrentSection)
					{
						_tab4.RefreshGridView(_tab3.CurrentSection);
					}
					break;
			}
		}

		#region Loading
		/// <summary>
		/// Called from the login thread, so it re-posts itself to the UI thread when needed. On
		/// success it shows the session buttons and registers listeners, the Highlighter, the
		/// model-view window and the context menus. It also starts autosave. On failure it
		/// re-enables the credential inputs and tears those down.
		/// </summary>
		private void OnLoggedIn(bool bLoggedIn)
		{
			if (InvokeRequired)
				BeginInvoke((MethodInvoker)(() => OnLoggedIn(bLoggedIn)));
			else
			{
				_tab1.SetLoggedIn(bLoggedIn);
				_formParts.Enabled = bLoggedIn;

				if (bLoggedIn)
				{
					_progressBar.Value = _progressBar.Maximum;
					_progressBar.Style = ProgressBarStyle.Blocks;
					_groupCredentials.Enabled = _groupWorkspace.Enabled = false;
					_btnLogout.Visible = _btnSave.Visible = _btbSaveShapeResult.Visible = _btnModelView.Visible = true;

					_tabControl.SelectTab(_tabPage2);

					_iCityViewer.RegisterToolListener(_mouseListener, Cursor.Current);
					_iCityViewer.RegisterToolListener(_keyboardListener);

					CreateModelControlWindow();

					_mouseListener.AddListener(_highlighter);
					_keyboardListener.AddListener(_highlighter);

					_cmConditionMenu = new RoadConditionMenu(_iCityViewer, this, _formParts);
					_highlighter.OverlayClicked += OnOverlayClicked;
					_cmTab2Menu = new Tab2Menu(_iCityViewer, this, _formParts);
					_cmTab3Menu = new Tab3Menu(_iCityViewer, this, _formParts);
					_cmTab4Menu = new Tab4Menu(_iCityViewer, this, _formParts);
					_highlighter.ResetOverlayVisibility();

					HookUserInput();

					if (_timerAutoSave != null) _timerAutoSave.Dispose();
					// 1000 * 60 * 10 = 600000 ms, used both as the first delay and as the period.
					// The first autosave comes ten minutes after login, then every ten minutes.
					_timerAutoSave = new Timer(OnAutoSaveTimer, null, 1000 * 60 * 10, 1000 * 60 * 10); // check 10 minutes
				}
				else
				{
					if (_timerAutoSave != null) _timerAutoSave.Dispose();
					_progressBar.Visible = false;
					_groupCredentials.Enabled = _groupWorkspace.Enabled = true;

					_mouseListener.ClearListener();
					_keyboardListener.ClearListener();
					bListenerActive = false;

					// Unhooking OverlayClicked before disposing the menu keeps right clicks in the
					// 3D view from opening a disposed menu.
					if (_cmConditionMenu != null)
					{
						_highlighter.OverlayClicked -= OnOverlayClicked;
						_cmConditionMenu.Dispose();
						_cmConditionMenu = null;
					}
					if (_cmTab2Menu != null)
					{
						_cmTab2Menu.Dispose();
						_cmTab2Menu = null;
					}
					if (_cmTab3Menu != null)
					{
						_cmTab3Menu.Dispose();
						_cmTab3Menu = null;
					}
				}
			}

			_iCityViewer.Render();
		}

		#endregion

		#region Ctrl UI

		/// <summary>
		/// Swaps the closed control form for a fresh instance so the model-view button always has a
		/// form to show. The old instance is removed from the listeners and the new one added.
		/// </summary>
		private void OnModelViewControlFormClosed(object sender, EventArgs eventArgs)
		{
			_keyboardListener.RemoveListener(_ctrlForm);
			_mouseListener.RemoveListener(_ctrlForm);

			_ctrlForm = new ModelViewControlForm(_ctrlViewer, this);
			_ctrlForm.Closed += OnModelViewControlFormClosed;

			_keyboardListener.AddListener(_ctrlForm);
			_mouseListener.AddListener(_ctrlForm);
		}

		private void CreateModelControlWindow()
		{
			// Closing the previous form first means only one control window is fed by the
			// listeners.
			if (_ctrlForm != null) _ctrlForm.Close();
			_ctrlForm = new ModelViewControlForm(_ctrlViewer, this);
			_ctrlForm.Closed += OnModelViewControlFormClosed;

			_keyboardListener.AddListener(_ctrlForm);
			_mouseListener.AddListener(_ctrlForm);
		}
		#endregion

		#region Color settings

		/// <summary>
		/// Runs on a thread-pool thread. A failed autosave is reported through BeginInvoke, because
		/// the dialog must be shown on the UI thread.
		/// </summary>
		private void OnAutoSaveTimer(object o)
		{
			if (!_dataManager.AutoSave())
				BeginInvoke((MethodInvoker)(() => TemplateMessageBox.ShowDialog(this, "Autosave failed", "An error occured during autosave. Please save manually", SystemIcons.Warning, MessageBoxButtons.OK)));
		}
		private static void SetBackgroundColor(DataGridViewRow row, StreetPartWorkingStatus status)
		{
			Color col;
			switch (status)
			{
				case StreetPartWorkingStatus.MARKED_intern: col = DefaultMarkedColor_i; break;
				case StreetPartWorkingStatus.MARKED_extern: col = DefaultMarkedColor_e; break;
				case StreetPartWorkingStatus.DONE: col = DefaultDoneColor; break;
				default:
				case StreetPartWorkingStatus.TODO: col = DefaultTodoColor; break;
			}
			foreach (DataGridViewCell cell in row.Cells)
				cell.Style.BackColor = col;
		}

		/// <summary>
		/// Selects every row whose Tag equals the given object and makes the last match the current
		/// cell. It then scrolls it into view. If setting the first displayed row throws, it tries
		/// the row above. For example, from index 5 it tries 4, then 3, down to 1. Index 0 is never
		/// set explicitly.
		/// </summary>
		private static void SelectRow(DataGridView gv, object tag)
		{
			DataGridViewRow selected = null;
			foreach (DataGridViewRow row in gv.Rows)
			{
				if (row.Tag.Equals(tag))
				{
					selected = row;
					row.Selected = true;
				}
			}
			if (selected != null)
			{
				gv.CurrentCell = selected.Cells[0];
				int index = selected.Index;
				while (index > 0)
				{
					try
					{
						gv.FirstDisplayedScrollingRowIndex = index;
					}
					catch (Exception)
					{
						index--;
						continue;
					}
					break;
				}
			}
		}

		private void button1_Click(object sender, EventArgs e)
		{
			// Tag null means the control form has not been shown yet. The first click shows it and
			// marks Tag, and later clicks only bring it to the front.
			if (_ctrlForm.Tag == null)
			{
				_ctrlForm.Tag = true;
				_ctrlForm.Show();
				return;
			}
			_ctrlForm.Activate();
		}

		/// <summary>
		/// Disposes designer-created components such as the tool tip before the base window is
		/// disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RoadConditionForm));
			this._toolTip = new System.Windows.Forms.ToolTip(this.components);
			this._tabControl = new System.Windows.Forms.TabControl();
			this._tabPage1 = new System.Windows.Forms.TabPage();
			this._groupWorkspace = new System.Windows.Forms.GroupBox();
			this._textWorkspace = new System.Windows.Forms.TextBox();
			this._btnSelectWorkspace = new System.Windows.Forms.Button();
			this._groupCredentials = new System.Windows.Forms.GroupBox();
			this._progressBar = new System.Windows.Forms.ProgressBar();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this._btnLogin = new System.Windows.Forms.Button();
			this._labelDate = new System.Windows.Forms.Label();
			this._textUser = new System.Windows.Forms.TextBox();
			this._btbSaveShapeResult = new System.Windows.Forms.Button();
			this._btnSave = new System.Windows.Forms.Button();
			this._btnModelView = new System.Windows.Forms.Button();
			this._btnLogout = new System.Windows.Forms.Button();
			this._tabPage2 = new System.Windows.Forms.TabPage();
			this._panelStreetsBottom1 = new System.Windows.Forms.Panel();
			this._textSearchStreet = new System.Windows.Forms.TextBox();
			this._panelStreetsBottom2 = new System.Windows.Forms.Panel();
			this._lblStatusStreet = new System.Windows.Forms.Label();
			this._panelStreetsTop = new System.Windows.Forms.Panel();
			this._gvStreets = new System.Windows.Forms.DataGridView();
			this.StreetShow = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.StreetKey = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.StreetStreetName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.StreetSectionsTotal = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.StreetPartsTotal = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.StreetPartsMarked_e = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.StreetPartsMarked_i = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.StreetPercentageReady = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this._tabPage3 = new System.Windows.Forms.TabPage();
			this._panelSectionsBottom1 = new System.Windows.Forms.Panel();
			this._textSearchStreet1 = new System.Windows.Forms.TextBox();
			this._panelSectionsBottom2 = new System.Windows.Forms.Panel();
			this._lblStatusSections = new System.Windows.Forms.Label();
			this._panelSectionsTop = new System.Windows.Forms.Panel();
			this._gvSections = new System.Windows.Forms.DataGridView();
			this.SectionShow = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.SectionName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.SecPartsTotal = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.SecPartsMarked_i = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.SecPartsMarked_e = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.SecReady = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this._tabPage4 = new System.Windows.Forms.TabPage();
			this._panelPartsTop = new System.Windows.Forms.Panel();
			this._gvParts = new System.Windows.Forms.DataGridView();
			this.dataGridViewCheckBoxColumn1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.PartName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this._panelPartsBottom1 = new System.Windows.Forms.Panel();
			this._textSearchStreet2 = new System.Windows.Forms.TextBox();
			this._panelPartsBottom2 = new System.Windows.Forms.Panel();
			this._lblStatusParts = new System.Windows.Forms.Label();
			this._pnlContent.SuspendLayout();
			this._tabControl.SuspendLayout();
			this._tabPage1.SuspendLayout();
			this._groupWorkspace.SuspendLayout();
			this._groupCredentials.SuspendLayout();
			this._tabPage2.SuspendLayout();
			this._panelStreetsBottom1.SuspendLayout();
			this._panelStreetsBottom2.SuspendLayout();
			this._panelStreetsTop.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._gvStreets)).BeginInit();
			this._tabPage3.SuspendLayout();
			this._panelSectionsBottom1.SuspendLayout();
			this._panelSectionsBottom2.SuspendLayout();
			this._panelSectionsTop.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._gvSections)).BeginInit();
			this._tabPage4.SuspendLayout();
			this._panelPartsTop.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._gvParts)).BeginInit();
			this._panelPartsBottom1.SuspendLayout();
			this._panelPartsBottom2.SuspendLayout();
			this.SuspendLayout();
			// 
			// _lblDescription
			// 
			resources.ApplyResources(this._lblDescription, "_lblDescription");
			this._hlpProvider.SetHelpKeyword(this._lblDescription, resources.GetString("_lblDescription.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._lblDescription, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblDescription.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._lblDescription, resources.GetString("_lblDescription.HelpString"));
			this._hlpProvider.SetShowHelp(this._lblDescription, ((bool)(resources.GetObject("_lblDescription.ShowHelp"))));
			this._toolTip.SetToolTip(this._lblDescription, resources.GetString("_lblDescription.ToolTip"));
			this._ttControls.SetToolTip(this._lblDescription, resources.GetString("_lblDescription.ToolTip1"));
			// 
			// _lblTitle
			// 
			resources.ApplyResources(this._lblTitle, "_lblTitle");
			this._hlpProvider.SetHelpKeyword(this._lblTitle, resources.GetString("_lblTitle.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._lblTitle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblTitle.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._lblTitle, resources.GetString("_lblTitle.HelpString"));
			this._hlpProvider.SetShowHelp(this._lblTitle, ((bool)(resources.GetObject("_lblTitle.ShowHelp"))));
			this._toolTip.SetToolTip(this._lblTitle, resources.GetString("_lblTitle.ToolTip"));
			this._ttControls.SetToolTip(this._lblTitle, resources.GetString("_lblTitle.ToolTip1"));
			// 
			// _hlpProvider
			// 
			resources.ApplyResources(this._hlpProvider, "_hlpProvider");
			// 
			// _pnlContent
			// 
			resources.ApplyResources(this._pnlContent, "_pnlContent");
			this._pnlContent.Controls.Add(this._tabControl);
			this._hlpProvider.SetHelpKeyword(this._pnlContent, resources.GetString("_pnlContent.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._pnlContent, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlContent.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._pnlContent, resources.GetString("_pnlContent.HelpString"));
			this._hlpProvider.SetShowHelp(this._pnlContent, ((bool)(resources.GetObject("_pnlContent.ShowHelp"))));
			this._toolTip.SetToolTip(this._pnlContent, resources.GetString("_pnlContent.ToolTip"));
			this._ttControls.SetToolTip(this._pnlContent, resources.GetString("_pnlContent.ToolTip1"));
			// 
			// _tabControl
			// 
			resources.ApplyResources(this._tabControl, "_tabControl");
			this._tabControl.Controls.Add(this._tabPage1);
			this._tabControl.Controls.Add(this._tabPage2);
			this._tabControl.Controls.Add(this._tabPage3);
			this._tabControl.Controls.Add(this._tabPage4);
			this._hlpProvider.SetHelpKeyword(this._tabControl, resources.GetString("_tabControl.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._tabControl, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tabControl.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._tabControl, resources.GetString("_tabControl.HelpString"));
			this._tabControl.Name = "_tabControl";
			this._tabControl.SelectedIndex = 0;
			this._hlpProvider.SetShowHelp(this._tabControl, ((bool)(resources.GetObject("_tabControl.ShowHelp"))));
			this._toolTip.SetToolTip(this._tabControl, resources.GetString("_tabControl.ToolTip"));
			this._ttControls.SetToolTip(this._tabControl, resources.GetString("_tabControl.ToolTip1"));
			// 
			// _tabPage1
			// 
			resources.ApplyResources(this._tabPage1, "_tabPage1");
			this._tabPage1.Controls.Add(this._groupWorkspace);
			this._tabPage1.Controls.Add(this._groupCredentials);
			this._tabPage1.Controls.Add(this._btbSaveShapeResult);
			this._tabPage1.Controls.Add(this._btnSave);
			this._tabPage1.Controls.Add(this._btnModelView);
			this._tabPage1.Controls.Add(this._btnLogout);
			this._hlpProvider.SetHelpKeyword(this._tabPage1, resources.GetString("_tabPage1.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._tabPage1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tabPage1.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._tabPage1, resources.GetString("_tabPage1.HelpString"));
			this._tabPage1.Name = "_tabPage1";
			this._hlpProvider.SetShowHelp(this._tabPage1, ((bool)(resources.GetObject("_tabPage1.ShowHelp"))));
			this._ttControls.SetToolTip(this._tabPage1, resources.GetString("_tabPage1.ToolTip"));
			this._toolTip.SetToolTip(this._tabPage1, resources.GetString("_tabPage1.ToolTip1"));
			this._tabPage1.UseVisualStyleBackColor = true;
			// 
			// _groupWorkspace
			// 
			resources.ApplyResources(this._groupWorkspace, "_groupWorkspace");
			this._groupWorkspace.Controls.Add(this._textWorkspace);
			this._groupWorkspace.Controls.Add(this._btnSelectWorkspace);
			this._hlpProvider.SetHelpKeyword(this._groupWorkspace, resources.GetString("_groupWorkspace.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._groupWorkspace, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_groupWorkspace.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._groupWorkspace, resources.GetString("_groupWorkspace.HelpString"));
			this._groupWorkspace.Name = "_groupWorkspace";
			this._hlpProvider.SetShowHelp(this._groupWorkspace, ((bool)(resources.GetObject("_groupWorkspace.ShowHelp"))));
			this._groupWorkspace.TabStop = false;
			this._ttControls.SetToolTip(this._groupWorkspace, resources.GetString("_groupWorkspace.ToolTip"));
			this._toolTip.SetToolTip(this._groupWorkspace, resources.GetString("_groupWorkspace.ToolTip1"));
			// 
			// _textWorkspace
			// 
			resources.ApplyResources(this._textWorkspace, "_textWorkspace");
			this._hlpProvider.SetHelpKeyword(this._textWorkspace, resources.GetString("_textWorkspace.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._textWorkspace, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textWorkspace.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._textWorkspace, resources.GetString("_textWorkspace.HelpString"));
			this._textWorkspace.Name = "_textWorkspace";
			this._hlpProvider.SetShowHelp(this._textWorkspace, ((bool)(resources.GetObject("_textWorkspace.ShowHelp"))));
			this._toolTip.SetToolTip(this._textWorkspace, resources.GetString("_textWorkspace.ToolTip"));
			this._ttControls.SetToolTip(this._textWorkspace, resources.GetString("_textWorkspace.ToolTip1"));
			// 
			// _btnSelectWorkspace
			// 
			resources.ApplyResources(this._btnSelectWorkspace, "_btnSelectWorkspace");
			this._hlpProvider.SetHelpKeyword(this._btnSelectWorkspace, resources.GetString("_btnSelectWorkspace.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._btnSelectWorkspace, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnSelectWorkspace.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._btnSelectWorkspace, resources.GetString("_btnSelectWorkspace.HelpString"));
			this._btnSelectWorkspace.Name = "_btnSelectWorkspace";
			this._hlpProvider.SetShowHelp(this._btnSelectWorkspace, ((bool)(resources.GetObject("_btnSelectWorkspace.ShowHelp"))));
			this._ttControls.SetToolTip(this._btnSelectWorkspace, resources.GetString("_btnSelectWorkspace.ToolTip"));
			this._toolTip.SetToolTip(this._btnSelectWorkspace, resources.GetString("_btnSelectWorkspace.ToolTip1"));
			this._btnSelectWorkspace.UseVisualStyleBackColor = true;
			// 
			// _groupCredentials
			// 
			resources.ApplyResources(this._groupCredentials, "_groupCredentials");
			this._groupCredentials.Controls.Add(this._progressBar);
			this._groupCredentials.Controls.Add(this.label1);
			this._groupCredentials.Controls.Add(this.label2);
			this._groupCredentials.Controls.Add(this._btnLogin);
			this._groupCredentials.Controls.Add(this._labelDate);
			this._groupCredentials.Controls.Add(this._textUser);
			this._hlpProvider.SetHelpKeyword(this._groupCredentials, resources.GetString("_groupCredentials.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._groupCredentials, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_groupCredentials.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._groupCredentials, resources.GetString("_groupCredentials.HelpString"));
			this._groupCredentials.Name = "_groupCredentials";
			this._hlpProvider.SetShowHelp(this._groupCredentials, ((bool)(resources.GetObject("_groupCredentials.ShowHelp"))));
			this._groupCredentials.TabStop = false;
			this._ttControls.SetToolTip(this._groupCredentials, resources.GetString("_groupCredentials.ToolTip"));
			this._toolTip.SetToolTip(this._groupCredentials, resources.GetString("_groupCredentials.ToolTip1"));
			// 
			// _progressBar
			// 
			resources.ApplyResources(this._progressBar, "_progressBar");
			this._hlpProvider.SetHelpKeyword(this._progressBar, resources.GetString("_progressBar.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._progressBar, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_progressBar.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._progressBar, resources.GetString("_progressBar.HelpString"));
			this._progressBar.Name = "_progressBar";
			this._hlpProvider.SetShowHelp(this._progressBar, ((bool)(resources.GetObject("_progressBar.ShowHelp"))));
			this._toolTip.SetToolTip(this._progressBar, resources.GetString("_progressBar.ToolTip"));
			this._ttControls.SetToolTip(this._progressBar, resources.GetString("_progressBar.ToolTip1"));
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this._hlpProvider.SetHelpKeyword(this.label1, resources.GetString("label1.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this.label1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label1.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this.label1, resources.GetString("label1.HelpString"));
			this.label1.Name = "label1";
			this._hlpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
			this._toolTip.SetToolTip(this.label1, resources.GetString("label1.ToolTip"));
			this._ttControls.SetToolTip(this.label1, resources.GetString("label1.ToolTip1"));
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this._hlpProvider.SetHelpKeyword(this.label2, resources.GetString("label2.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this.label2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label2.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this.label2, resources.GetString("label2.HelpString"));
			this.label2.Name = "label2";
			this._hlpProvider.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
			this._toolTip.SetToolTip(this.label2, resources.GetString("label2.ToolTip"));
			this._ttControls.SetToolTip(this.label2, resources.GetString("label2.ToolTip1"));
			// 
			// _btnLogin
			// 
			resources.ApplyResources(this._btnLogin, "_btnLogin");
			this._hlpProvider.SetHelpKeyword(this._btnLogin, resources.GetString("_btnLogin.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._btnLogin, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnLogin.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._btnLogin, resources.GetString("_btnLogin.HelpString"));
			this._btnLogin.Name = "_btnLogin";
			this._hlpProvider.SetShowHelp(this._btnLogin, ((bool)(resources.GetObject("_btnLogin.ShowHelp"))));
			this._ttControls.SetToolTip(this._btnLogin, resources.GetString("_btnLogin.ToolTip"));
			this._toolTip.SetToolTip(this._btnLogin, resources.GetString("_btnLogin.ToolTip1"));
			this._btnLogin.UseVisualStyleBackColor = true;
			// 
			// _labelDate
			// 
			resources.ApplyResources(this._labelDate, "_labelDate");
			this._hlpProvider.SetHelpKeyword(this._labelDate, resources.GetString("_labelDate.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._labelDate, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_labelDate.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._labelDate, resources.GetString("_labelDate.HelpString"));
			this._labelDate.Name = "_labelDate";
			this._hlpProvider.SetShowHelp(this._labelDate, ((bool)(resources.GetObject("_labelDate.ShowHelp"))));
			this._toolTip.SetToolTip(this._labelDate, resources.GetString("_labelDate.ToolTip"));
			this._ttControls.SetToolTip(this._labelDate, resources.GetString("_labelDate.ToolTip1"));
			// 
			// _textUser
			// 
			resources.ApplyResources(this._textUser, "_textUser");
			this._hlpProvider.SetHelpKeyword(this._textUser, resources.GetString("_textUser.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._textUser, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textUser.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._textUser, resources.GetString("_textUser.HelpString"));
			this._textUser.Name = "_textUser";
			this._hlpProvider.SetShowHelp(this._textUser, ((bool)(resources.GetObject("_textUser.ShowHelp"))));
			this._toolTip.SetToolTip(this._textUser, resources.GetString("_textUser.ToolTip"));
			this._ttControls.SetToolTip(this._textUser, resources.GetString("_textUser.ToolTip1"));
			// 
			// _btbSaveShapeResult
			// 
			resources.ApplyResources(this._btbSaveShapeResult, "_btbSaveShapeResult");
			this._hlpProvider.SetHelpKeyword(this._btbSaveShapeResult, resources.GetString("_btbSaveShapeResult.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._btbSaveShapeResult, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btbSaveShapeResult.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._btbSaveShapeResult, resources.GetString("_btbSaveShapeResult.HelpString"));
			this._btbSaveShapeResult.Name = "_btbSaveShapeResult";
			this._hlpProvider.SetShowHelp(this._btbSaveShapeResult, ((bool)(resources.GetObject("_btbSaveShapeResult.ShowHelp"))));
			this._ttControls.SetToolTip(this._btbSaveShapeResult, resources.GetString("_btbSaveShapeResult.ToolTip"));
			this._toolTip.SetToolTip(this._btbSaveShapeResult, resources.GetString("_btbSaveShapeResult.ToolTip1"));
			this._btbSaveShapeResult.UseVisualStyleBackColor = true;
			// 
			// _btnSave
			// 
			resources.ApplyResources(this._btnSave, "_btnSave");
			this._hlpProvider.SetHelpKeyword(this._btnSave, resources.GetString("_btnSave.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._btnSave, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnSave.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._btnSave, resources.GetString("_btnSave.HelpString"));
			this._btnSave.Name = "_btnSave";
			this._hlpProvider.SetShowHelp(this._btnSave, ((bool)(resources.GetObject("_btnSave.ShowHelp"))));
			this._ttControls.SetToolTip(this._btnSave, resources.GetString("_btnSave.ToolTip"));
			this._toolTip.SetToolTip(this._btnSave, resources.GetString("_btnSave.ToolTip1"));
			this._btnSave.UseVisualStyleBackColor = true;
			// 
			// _btnModelView
			// 
			resources.ApplyResources(this._btnModelView, "_btnModelView");
			this._hlpProvider.SetHelpKeyword(this._btnModelView, resources.GetString("_btnModelView.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._btnModelView, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnModelView.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._btnModelView, resources.GetString("_btnModelView.HelpString"));
			this._btnModelView.Name = "_btnModelView";
			this._hlpProvider.SetShowHelp(this._btnModelView, ((bool)(resources.GetObject("_btnModelView.ShowHelp"))));
			this._ttControls.SetToolTip(this._btnModelView, resources.GetString("_btnModelView.ToolTip"));
			this._toolTip.SetToolTip(this._btnModelView, resources.GetString("_btnModelView.ToolTip1"));
			this._btnModelView.UseVisualStyleBackColor = true;
			this._btnModelView.Click += new System.EventHandler(this.button1_Click);
			// 
			// _btnLogout
			// 
			resources.ApplyResources(this._btnLogout, "_btnLogout");
			this._hlpProvider.SetHelpKeyword(this._btnLogout, resources.GetString("_btnLogout.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._btnLogout, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnLogout.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._btnLogout, resources.GetString("_btnLogout.HelpString"));
			this._btnLogout.Name = "_btnLogout";
			this._hlpProvider.SetShowHelp(this._btnLogout, ((bool)(resources.GetObject("_btnLogout.ShowHelp"))));
			this._ttControls.SetToolTip(this._btnLogout, resources.GetString("_btnLogout.ToolTip"));
			this._toolTip.SetToolTip(this._btnLogout, resources.GetString("_btnLogout.ToolTip1"));
			this._btnLogout.UseVisualStyleBackColor = true;
			// 
			// _tabPage2
			// 
			resources.ApplyResources(this._tabPage2, "_tabPage2");
			this._tabPage2.Controls.Add(this._panelStreetsBottom1);
			this._tabPage2.Controls.Add(this._panelStreetsBottom2);
			this._tabPage2.Controls.Add(this._panelStreetsTop);
			this._hlpProvider.SetHelpKeyword(this._tabPage2, resources.GetString("_tabPage2.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._tabPage2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tabPage2.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._tabPage2, resources.GetString("_tabPage2.HelpString"));
			this._tabPage2.Name = "_tabPage2";
			this._hlpProvider.SetShowHelp(this._tabPage2, ((bool)(resources.GetObject("_tabPage2.ShowHelp"))));
			this._ttControls.SetToolTip(this._tabPage2, resources.GetString("_tabPage2.ToolTip"));
			this._toolTip.SetToolTip(this._tabPage2, resources.GetString("_tabPage2.ToolTip1"));
			this._tabPage2.UseVisualStyleBackColor = true;
			// 
			// _panelStreetsBottom1
			// 
			resources.ApplyResources(this._panelStreetsBottom1, "_panelStreetsBottom1");
			this._panelStreetsBottom1.Controls.Add(this._textSearchStreet);
			this._hlpProvider.SetHelpKeyword(this._panelStreetsBottom1, resources.GetString("_panelStreetsBottom1.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._panelStreetsBottom1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_panelStreetsBottom1.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._panelStreetsBottom1, resources.GetString("_panelStreetsBottom1.HelpString"));
			this._panelStreetsBottom1.Name = "_panelStreetsBottom1";
			this._hlpProvider.SetShowHelp(this._panelStreetsBottom1, ((bool)(resources.GetObject("_panelStreetsBottom1.ShowHelp"))));
			this._toolTip.SetToolTip(this._panelStreetsBottom1, resources.GetString("_panelStreetsBottom1.ToolTip"));
			this._ttControls.SetToolTip(this._panelStreetsBottom1, resources.GetString("_panelStreetsBottom1.ToolTip1"));
			// 
			// _textSearchStreet
			// 
			resources.ApplyResources(this._textSearchStreet, "_textSearchStreet");
			this._textSearchStreet.ForeColor = System.Drawing.SystemColors.ControlDark;
			this._hlpProvider.SetHelpKeyword(this._textSearchStreet, resources.GetString("_textSearchStreet.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._textSearchStreet, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textSearchStreet.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._textSearchStreet, resources.GetString("_textSearchStreet.HelpString"));
			this._textSearchStreet.Name = "_textSearchStreet";
			this._hlpProvider.SetShowHelp(this._textSearchStreet, ((bool)(resources.GetObject("_textSearchStreet.ShowHelp"))));
			this._toolTip.SetToolTip(this._textSearchStreet, resources.GetString("_textSearchStreet.ToolTip"));
			this._ttControls.SetToolTip(this._textSearchStreet, resources.GetString("_textSearchStreet.ToolTip1"));
			// 
			// _panelStreetsBottom2
			// 
			resources.ApplyResources(this._panelStreetsBottom2, "_panelStreetsBottom2");
			this._panelStreetsBottom2.Controls.Add(this._lblStatusStreet);
			this._hlpProvider.SetHelpKeyword(this._panelStreetsBottom2, resources.GetString("_panelStreetsBottom2.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._panelStreetsBottom2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_panelStreetsBottom2.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._panelStreetsBottom2, resources.GetString("_panelStreetsBottom2.HelpString"));
			this._panelStreetsBottom2.Name = "_panelStreetsBottom2";
			this._hlpProvider.SetShowHelp(this._panelStreetsBottom2, ((bool)(resources.GetObject("_panelStreetsBottom2.ShowHelp"))));
			this._toolTip.SetToolTip(this._panelStreetsBottom2, resources.GetString("_panelStreetsBottom2.ToolTip"));
			this._ttControls.SetToolTip(this._panelStreetsBottom2, resources.GetString("_panelStreetsBottom2.ToolTip1"));
			// 
			// _lblStatusStreet
			// 
			resources.ApplyResources(this._lblStatusStreet, "_lblStatusStreet");
			this._hlpProvider.SetHelpKeyword(this._lblStatusStreet, resources.GetString("_lblStatusStreet.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._lblStatusStreet, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblStatusStreet.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._lblStatusStreet, resources.GetString("_lblStatusStreet.HelpString"));
			this._lblStatusStreet.Name = "_lblStatusStreet";
			this._hlpProvider.SetShowHelp(this._lblStatusStreet, ((bool)(resources.GetObject("_lblStatusStreet.ShowHelp"))));
			this._toolTip.SetToolTip(this._lblStatusStreet, resources.GetString("_lblStatusStreet.ToolTip"));
			this._ttControls.SetToolTip(this._lblStatusStreet, resources.GetString("_lblStatusStreet.ToolTip1"));
			// 
			// _panelStreetsTop
			// 
			resources.ApplyResources(this._panelStreetsTop, "_panelStreetsTop");
			this._panelStreetsTop.Controls.Add(this._gvStreets);
			this._hlpProvider.SetHelpKeyword(this._panelStreetsTop, resources.GetString("_panelStreetsTop.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._panelStreetsTop, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_panelStreetsTop.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._panelStreetsTop, resources.GetString("_panelStreetsTop.HelpString"));
			this._panelStreetsTop.Name = "_panelStreetsTop";
			this._hlpProvider.SetShowHelp(this._panelStreetsTop, ((bool)(resources.GetObject("_panelStreetsTop.ShowHelp"))));
			this._toolTip.SetToolTip(this._panelStreetsTop, resources.GetString("_panelStreetsTop.ToolTip"));
			this._ttControls.SetToolTip(this._panelStreetsTop, resources.GetString("_panelStreetsTop.ToolTip1"));
			// 
			// _gvStreets
			// 
			resources.ApplyResources(this._gvStreets, "_gvStreets");
			this._gvStreets.AllowUserToAddRows = false;
			this._gvStreets.AllowUserToDeleteRows = false;
			this._gvStreets.AllowUserToOrderColumns = true;
			this._gvStreets.AllowUserToResizeRows = false;
			this._gvStreets.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this._gvStreets.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this._gvStreets.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.StreetShow,
            this.StreetKey,
            this.StreetStreetName,
            this.StreetSectionsTotal,
            this.StreetPartsTotal,
            this.StreetPartsMarked_e,
            this.StreetPartsMarked_i,
            this.StreetPercentageReady});
			this._gvStreets.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this._hlpProvider.SetHelpKeyword(this._gvStreets, resources.GetString("_gvStreets.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._gvStreets, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_gvStreets.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._gvStreets, resources.GetString("_gvStreets.HelpString"));
			this._gvStreets.MultiSelect = false;
			this._gvStreets.Name = "_gvStreets";
			this._gvStreets.ReadOnly = true;
			this._gvStreets.RowHeadersVisible = false;
			this._gvStreets.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this._gvStreets.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this._gvStreets.ShowCellErrors = false;
			this._gvStreets.ShowEditingIcon = false;
			this._hlpProvider.SetShowHelp(this._gvStreets, ((bool)(resources.GetObject("_gvStreets.ShowHelp"))));
			this._gvStreets.ShowRowErrors = false;
			this._toolTip.SetToolTip(this._gvStreets, resources.GetString("_gvStreets.ToolTip"));
			this._ttControls.SetToolTip(this._gvStreets, resources.GetString("_gvStreets.ToolTip1"));
			// 
			// StreetShow
			// 
			resources.ApplyResources(this.StreetShow, "StreetShow");
			this.StreetShow.Name = "StreetShow";
			this.StreetShow.ReadOnly = true;
			this.StreetShow.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			// 
			// StreetKey
			// 
			resources.ApplyResources(this.StreetKey, "StreetKey");
			this.StreetKey.Name = "StreetKey";
			this.StreetKey.ReadOnly = true;
			// 
			// StreetStreetName
			// 
			resources.ApplyResources(this.StreetStreetName, "StreetStreetName");
			this.StreetStreetName.Name = "StreetStreetName";
			this.StreetStreetName.ReadOnly = true;
			// 
			// StreetSectionsTotal
			// 
			resources.ApplyResources(this.StreetSectionsTotal, "StreetSectionsTotal");
			this.StreetSectionsTotal.Name = "StreetSectionsTotal";
			this.StreetSectionsTotal.ReadOnly = true;
			// 
			// StreetPartsTotal
			// 
			resources.ApplyResources(this.StreetPartsTotal, "StreetPartsTotal");
			this.StreetPartsTotal.Name = "StreetPartsTotal";
			this.StreetPartsTotal.ReadOnly = true;
			// 
			// StreetPartsMarked_e
			// 
			resources.ApplyResources(this.StreetPartsMarked_e, "StreetPartsMarked_e");
			this.StreetPartsMarked_e.Name = "StreetPartsMarked_e";
			this.StreetPartsMarked_e.ReadOnly = true;
			// 
			// StreetPartsMarked_i
			// 
			resources.ApplyResources(this.StreetPartsMarked_i, "StreetPartsMarked_i");
			this.StreetPartsMarked_i.Name = "StreetPartsMarked_i";
			this.StreetPartsMarked_i.ReadOnly = true;
			// 
			// StreetPercentageReady
			// 
			resources.ApplyResources(this.StreetPercentageReady, "StreetPercentageReady");
			this.StreetPercentageReady.Name = "StreetPercentageReady";
			this.StreetPercentageReady.ReadOnly = true;
			// 
			// _tabPage3
			// 
			resources.ApplyResources(this._tabPage3, "_tabPage3");
			this._tabPage3.Controls.Add(this._panelSectionsBottom1);
			this._tabPage3.Controls.Add(this._panelSectionsBottom2);
			this._tabPage3.Controls.Add(this._panelSectionsTop);
			this._hlpProvider.SetHelpKeyword(this._tabPage3, resources.GetString("_tabPage3.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._tabPage3, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tabPage3.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._tabPage3, resources.GetString("_tabPage3.HelpString"));
			this._tabPage3.Name = "_tabPage3";
			this._hlpProvider.SetShowHelp(this._tabPage3, ((bool)(resources.GetObject("_tabPage3.ShowHelp"))));
			this._ttControls.SetToolTip(this._tabPage3, resources.GetString("_tabPage3.ToolTip"));
			this._toolTip.SetToolTip(this._tabPage3, resources.GetString("_tabPage3.ToolTip1"));
			this._tabPage3.UseVisualStyleBackColor = true;
			// 
			// _panelSectionsBottom1
			// 
			resources.ApplyResources(this._panelSectionsBottom1, "_panelSectionsBottom1");
			this._panelSectionsBottom1.Controls.Add(this._textSearchStreet1);
			this._hlpProvider.SetHelpKeyword(this._panelSectionsBottom1, resources.GetString("_panelSectionsBottom1.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._panelSectionsBottom1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_panelSectionsBottom1.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._panelSectionsBottom1, resources.GetString("_panelSectionsBottom1.HelpString"));
			this._panelSectionsBottom1.Name = "_panelSectionsBottom1";
			this._hlpProvider.SetShowHelp(this._panelSectionsBottom1, ((bool)(resources.GetObject("_panelSectionsBottom1.ShowHelp"))));
			this._toolTip.SetToolTip(this._panelSectionsBottom1, resources.GetString("_panelSectionsBottom1.ToolTip"));
			this._ttControls.SetToolTip(this._panelSectionsBottom1, resources.GetString("_panelSectionsBottom1.ToolTip1"));
			// 
			// _textSearchStreet1
			// 
			resources.ApplyResources(this._textSearchStreet1, "_textSearchStreet1");
			this._textSearchStreet1.ForeColor = System.Drawing.SystemColors.ControlDark;
			this._hlpProvider.SetHelpKeyword(this._textSearchStreet1, resources.GetString("_textSearchStreet1.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._textSearchStreet1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textSearchStreet1.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._textSearchStreet1, resources.GetString("_textSearchStreet1.HelpString"));
			this._textSearchStreet1.Name = "_textSearchStreet1";
			this._hlpProvider.SetShowHelp(this._textSearchStreet1, ((bool)(resources.GetObject("_textSearchStreet1.ShowHelp"))));
			this._toolTip.SetToolTip(this._textSearchStreet1, resources.GetString("_textSearchStreet1.ToolTip"));
			this._ttControls.SetToolTip(this._textSearchStreet1, resources.GetString("_textSearchStreet1.ToolTip1"));
			// 
			// _panelSectionsBottom2
			// 
			resources.ApplyResources(this._panelSectionsBottom2, "_panelSectionsBottom2");
			this._panelSectionsBottom2.Controls.Add(this._lblStatusSections);
			this._hlpProvider.SetHelpKeyword(this._panelSectionsBottom2, resources.GetString("_panelSectionsBottom2.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._panelSectionsBottom2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_panelSectionsBottom2.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._panelSectionsBottom2, resources.GetString("_panelSectionsBottom2.HelpString"));
			this._panelSectionsBottom2.Name = "_panelSectionsBottom2";
			this._hlpProvider.SetShowHelp(this._panelSectionsBottom2, ((bool)(resources.GetObject("_panelSectionsBottom2.ShowHelp"))));
			this._toolTip.SetToolTip(this._panelSectionsBottom2, resources.GetString("_panelSectionsBottom2.ToolTip"));
			this._ttControls.SetToolTip(this._panelSectionsBottom2, resources.GetString("_panelSectionsBottom2.ToolTip1"));
			// 
			// _lblStatusSections
			// 
			resources.ApplyResources(this._lblStatusSections, "_lblStatusSections");
			this._hlpProvider.SetHelpKeyword(this._lblStatusSections, resources.GetString("_lblStatusSections.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._lblStatusSections, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblStatusSections.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._lblStatusSections, resources.GetString("_lblStatusSections.HelpString"));
			this._lblStatusSections.Name = "_lblStatusSections";
			this._hlpProvider.SetShowHelp(this._lblStatusSections, ((bool)(resources.GetObject("_lblStatusSections.ShowHelp"))));
			this._toolTip.SetToolTip(this._lblStatusSections, resources.GetString("_lblStatusSections.ToolTip"));
			this._ttControls.SetToolTip(this._lblStatusSections, resources.GetString("_lblStatusSections.ToolTip1"));
			// 
			// _panelSectionsTop
			// 
			resources.ApplyResources(this._panelSectionsTop, "_panelSectionsTop");
			this._panelSectionsTop.Controls.Add(this._gvSections);
			this._hlpProvider.SetHelpKeyword(this._panelSectionsTop, resources.GetString("_panelSectionsTop.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._panelSectionsTop, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_panelSectionsTop.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._panelSectionsTop, resources.GetString("_panelSectionsTop.HelpString"));
			this._panelSectionsTop.Name = "_panelSectionsTop";
			this._hlpProvider.SetShowHelp(this._panelSectionsTop, ((bool)(resources.GetObject("_panelSectionsTop.ShowHelp"))));
			this._toolTip.SetToolTip(this._panelSectionsTop, resources.GetString("_panelSectionsTop.ToolTip"));
			this._ttControls.SetToolTip(this._panelSectionsTop, resources.GetString("_panelSectionsTop.ToolTip1"));
			// 
			// _gvSections
			// 
			resources.ApplyResources(this._gvSections, "_gvSections");
			this._gvSections.AllowUserToAddRows = false;
			this._gvSections.AllowUserToDeleteRows = false;
			this._gvSections.AllowUserToResizeRows = false;
			this._gvSections.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this._gvSections.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this._gvSections.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.SectionShow,
            this.SectionName,
            this.SecPartsTotal,
            this.SecPartsMarked_i,
            this.SecPartsMarked_e,
            this.SecReady});
			this._gvSections.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this._hlpProvider.SetHelpKeyword(this._gvSections, resources.GetString("_gvSections.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._gvSections, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_gvSections.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._gvSections, resources.GetString("_gvSections.HelpString"));
			this._gvSections.MultiSelect = false;
			this._gvSections.Name = "_gvSections";
			this._gvSections.ReadOnly = true;
			this._gvSections.RowHeadersVisible = false;
			this._gvSections.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this._gvSections.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this._gvSections.ShowCellErrors = false;
			this._gvSections.ShowEditingIcon = false;
			this._hlpProvider.SetShowHelp(this._gvSections, ((bool)(resources.GetObject("_gvSections.ShowHelp"))));
			this._gvSections.ShowRowErrors = false;
			this._toolTip.SetToolTip(this._gvSections, resources.GetString("_gvSections.ToolTip"));
			this._ttControls.SetToolTip(this._gvSections, resources.GetString("_gvSections.ToolTip1"));
			// 
			// SectionShow
			// 
			resources.ApplyResources(this.SectionShow, "SectionShow");
			this.SectionShow.Name = "SectionShow";
			this.SectionShow.ReadOnly = true;
			this.SectionShow.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			// 
			// SectionName
			// 
			resources.ApplyResources(this.SectionName, "SectionName");
			this.SectionName.Name = "SectionName";
			this.SectionName.ReadOnly = true;
			// 
			// SecPartsTotal
			// 
			resources.ApplyResources(this.SecPartsTotal, "SecPartsTotal");
			this.SecPartsTotal.Name = "SecPartsTotal";
			this.SecPartsTotal.ReadOnly = true;
			// 
			// SecPartsMarked_i
			// 
			resources.ApplyResources(this.SecPartsMarked_i, "SecPartsMarked_i");
			this.SecPartsMarked_i.Name = "SecPartsMarked_i";
			this.SecPartsMarked_i.ReadOnly = true;
			// 
			// SecPartsMarked_e
			// 
			resources.ApplyResources(this.SecPartsMarked_e, "SecPartsMarked_e");
			this.SecPartsMarked_e.Name = "SecPartsMarked_e";
			this.SecPartsMarked_e.ReadOnly = true;
			// 
			// SecReady
			// 
			resources.ApplyResources(this.SecReady, "SecReady");
			this.SecReady.Name = "SecReady";
			this.SecReady.ReadOnly = true;
			// 
			// _tabPage4
			// 
			resources.ApplyResources(this._tabPage4, "_tabPage4");
			this._tabPage4.Controls.Add(this._panelPartsTop);
			this._tabPage4.Controls.Add(this._panelPartsBottom1);
			this._tabPage4.Controls.Add(this._panelPartsBottom2);
			this._hlpProvider.SetHelpKeyword(this._tabPage4, resources.GetString("_tabPage4.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._tabPage4, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tabPage4.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._tabPage4, resources.GetString("_tabPage4.HelpString"));
			this._tabPage4.Name = "_tabPage4";
			this._hlpProvider.SetShowHelp(this._tabPage4, ((bool)(resources.GetObject("_tabPage4.ShowHelp"))));
			this._ttControls.SetToolTip(this._tabPage4, resources.GetString("_tabPage4.ToolTip"));
			this._toolTip.SetToolTip(this._tabPage4, resources.GetString("_tabPage4.ToolTip1"));
			this._tabPage4.UseVisualStyleBackColor = true;
			// 
			// _panelPartsTop
			// 
			resources.ApplyResources(this._panelPartsTop, "_panelPartsTop");
			this._panelPartsTop.Controls.Add(this._gvParts);
			this._hlpProvider.SetHelpKeyword(this._panelPartsTop, resources.GetString("_panelPartsTop.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._panelPartsTop, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_panelPartsTop.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._panelPartsTop, resources.GetString("_panelPartsTop.HelpString"));
			this._panelPartsTop.Name = "_panelPartsTop";
			this._hlpProvider.SetShowHelp(this._panelPartsTop, ((bool)(resources.GetObject("_panelPartsTop.ShowHelp"))));
			this._toolTip.SetToolTip(this._panelPartsTop, resources.GetString("_panelPartsTop.ToolTip"));
			this._ttControls.SetToolTip(this._panelPartsTop, resources.GetString("_panelPartsTop.ToolTip1"));
			// 
			// _gvParts
			// 
			resources.ApplyResources(this._gvParts, "_gvParts");
			this._gvParts.AllowUserToAddRows = false;
			this._gvParts.AllowUserToDeleteRows = false;
			this._gvParts.AllowUserToResizeRows = false;
			this._gvParts.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this._gvParts.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this._gvParts.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewCheckBoxColumn1,
            this.PartName,
            this.dataGridViewTextBoxColumn4});
			this._gvParts.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this._hlpProvider.SetHelpKeyword(this._gvParts, resources.GetString("_gvParts.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._gvParts, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_gvParts.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._gvParts, resources.GetString("_gvParts.HelpString"));
			this._gvParts.MultiSelect = false;
			this._gvParts.Name = "_gvParts";
			this._gvParts.ReadOnly = true;
			this._gvParts.RowHeadersVisible = false;
			this._gvParts.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this._gvParts.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this._gvParts.ShowCellErrors = false;
			this._gvParts.ShowEditingIcon = false;
			this._hlpProvider.SetShowHelp(this._gvParts, ((bool)(resources.GetObject("_gvParts.ShowHelp"))));
			this._gvParts.ShowRowErrors = false;
			this._toolTip.SetToolTip(this._gvParts, resources.GetString("_gvParts.ToolTip"));
			this._ttControls.SetToolTip(this._gvParts, resources.GetString("_gvParts.ToolTip1"));
			// 
			// dataGridViewCheckBoxColumn1
			// 
			resources.ApplyResources(this.dataGridViewCheckBoxColumn1, "dataGridViewCheckBoxColumn1");
			this.dataGridViewCheckBoxColumn1.Name = "dataGridViewCheckBoxColumn1";
			this.dataGridViewCheckBoxColumn1.ReadOnly = true;
			this.dataGridViewCheckBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			// 
			// PartName
			// 
			resources.ApplyResources(this.PartName, "PartName");
			this.PartName.Name = "PartName";
			this.PartName.ReadOnly = true;
			// 
			// dataGridViewTextBoxColumn4
			// 
			resources.ApplyResources(this.dataGridViewTextBoxColumn4, "dataGridViewTextBoxColumn4");
			this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
			this.dataGridViewTextBoxColumn4.ReadOnly = true;
			// 
			// _panelPartsBottom1
			// 
			resources.ApplyResources(this._panelPartsBottom1, "_panelPartsBottom1");
			this._panelPartsBottom1.Controls.Add(this._textSearchStreet2);
			this._hlpProvider.SetHelpKeyword(this._panelPartsBottom1, resources.GetString("_panelPartsBottom1.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._panelPartsBottom1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_panelPartsBottom1.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._panelPartsBottom1, resources.GetString("_panelPartsBottom1.HelpString"));
			this._panelPartsBottom1.Name = "_panelPartsBottom1";
			this._hlpProvider.SetShowHelp(this._panelPartsBottom1, ((bool)(resources.GetObject("_panelPartsBottom1.ShowHelp"))));
			this._toolTip.SetToolTip(this._panelPartsBottom1, resources.GetString("_panelPartsBottom1.ToolTip"));
			this._ttControls.SetToolTip(this._panelPartsBottom1, resources.GetString("_panelPartsBottom1.ToolTip1"));
			// 
			// _textSearchStreet2
			// 
			resources.ApplyResources(this._textSearchStreet2, "_textSearchStreet2");
			this._textSearchStreet2.ForeColor = System.Drawing.SystemColors.ControlDark;
			this._hlpProvider.SetHelpKeyword(this._textSearchStreet2, resources.GetString("_textSearchStreet2.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._textSearchStreet2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textSearchStreet2.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._textSearchStreet2, resources.GetString("_textSearchStreet2.HelpString"));
			this._textSearchStreet2.Name = "_textSearchStreet2";
			this._hlpProvider.SetShowHelp(this._textSearchStreet2, ((bool)(resources.GetObject("_textSearchStreet2.ShowHelp"))));
			this._toolTip.SetToolTip(this._textSearchStreet2, resources.GetString("_textSearchStreet2.ToolTip"));
			this._ttControls.SetToolTip(this._textSearchStreet2, resources.GetString("_textSearchStreet2.ToolTip1"));
			// 
			// _panelPartsBottom2
			// 
			resources.ApplyResources(this._panelPartsBottom2, "_panelPartsBottom2");
			this._panelPartsBottom2.Controls.Add(this._lblStatusParts);
			this._hlpProvider.SetHelpKeyword(this._panelPartsBottom2, resources.GetString("_panelPartsBottom2.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._panelPartsBottom2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_panelPartsBottom2.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._panelPartsBottom2, resources.GetString("_panelPartsBottom2.HelpString"));
			this._panelPartsBottom2.Name = "_panelPartsBottom2";
			this._hlpProvider.SetShowHelp(this._panelPartsBottom2, ((bool)(resources.GetObject("_panelPartsBottom2.ShowHelp"))));
			this._toolTip.SetToolTip(this._panelPartsBottom2, resources.GetString("_panelPartsBottom2.ToolTip"));
			this._ttControls.SetToolTip(this._panelPartsBottom2, resources.GetString("_panelPartsBottom2.ToolTip1"));
			// 
			// _lblStatusParts
			// 
			resources.ApplyResources(this._lblStatusParts, "_lblStatusParts");
			this._hlpProvider.SetHelpKeyword(this._lblStatusParts, resources.GetString("_lblStatusParts.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._lblStatusParts, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblStatusParts.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._lblStatusParts, resources.GetString("_lblStatusParts.HelpString"));
			this._lblStatusParts.Name = "_lblStatusParts";
			this._hlpProvider.SetShowHelp(this._lblStatusParts, ((bool)(resources.GetObject("_lblStatusParts.ShowHelp"))));
			this._toolTip.SetToolTip(this._lblStatusParts, resources.GetString("_lblStatusParts.ToolTip"));
			this._ttControls.SetToolTip(this._lblStatusParts, resources.GetString("_lblStatusParts.ToolTip1"));
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
			this.KeyPreview = true;
			this.Name = "RoadConditionForm";
			this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this._ttControls.SetToolTip(this, resources.GetString("$this.ToolTip"));
			this._toolTip.SetToolTip(this, resources.GetString("$this.ToolTip1"));
			this.Shown += new System.EventHandler(this.RoadCondition_Shown);
			this.Enter += new System.EventHandler(this.OnFormRoadConditionEnter);
			this._pnlContent.ResumeLayout(false);
			this._tabControl.ResumeLayout(false);
			this._tabPage1.ResumeLayout(false);
			this._groupWorkspace.ResumeLayout(false);
			this._groupWorkspace.PerformLayout();
			this._groupCredentials.ResumeLayout(false);
			this._groupCredentials.PerformLayout();
			this._tabPage2.ResumeLayout(false);
			this._panelStreetsBottom1.ResumeLayout(false);
			this._panelStreetsBottom1.PerformLayout();
			this._panelStreetsBottom2.ResumeLayout(false);
			this._panelStreetsBottom2.PerformLayout();
			this._panelStreetsTop.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._gvStreets)).EndInit();
			this._tabPage3.ResumeLayout(false);
			this._panelSectionsBottom1.ResumeLayout(false);
			this._panelSectionsBottom1.PerformLayout();
			this._panelSectionsBottom2.ResumeLayout(false);
			this._panelSectionsBottom2.PerformLayout();
			this._panelSectionsTop.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._gvSections)).EndInit();
			this._tabPage4.ResumeLayout(false);
			this._panelPartsTop.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._gvParts)).EndInit();
			this._panelPartsBottom1.ResumeLayout(false);
			this._panelPartsBottom1.PerformLayout();
			this._panelPartsBottom2.ResumeLayout(false);
			this._panelPartsBottom2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		#endregion

		#region HELPER CLASS LoginTab

		/// <summary>
		/// Runs the first tab: workspace selection, login and logout, saving, and shapefile export.
		/// It also wires the three search boxes to one shared search over the streets grid.
		/// </summary>
		internal class LoginTab
		{
			/// <summary>
			/// Placeholder text shown in an empty search box. It is compared case-insensitively, so
			/// it never triggers a search.
			/// </summary>
			private const string strdefault = "Suche...";
			private readonly RoadConditionForm _form;
			private readonly TabPage _tab;
			/// <summary>
			/// _bChanginTextBox is set while the three search boxes are synchronised, so the
			/// resulting TextChanged events do not start new searches.
			/// </summary>
			private bool _bChanginTextBox, _bLoggedIn;
			private DateTime _dateSessionStart;

			public LoginTab(RoadConditionForm form, TabPage tab)
			{
				_form = form;
				_tab = tab;

				_form._btnLogin.Click += OnBtnLoginClick;
				_form._btnLogout.Click += OnBtnLogoutClick;
				_form._btnSave.Click += OnBtnSaveClick;
				_form._btbSaveShapeResult.Click += OnBtnSaveClickFinalClick;
				_form._btnSelectWorkspace.Click += OnBtnSelectWorkspaceClick;

				// All three search boxes share the same handlers, so a search typed on any tab
				// behaves the same way and the boxes stay in sync on leave.
				_form._textSearchStreet.TextChanged += OnTextSearchStreetOnTextChanged;
				_form._textSearchStreet.Enter += TextSearchStreetOnEnter;
				_form._textSearchStreet.Leave += TextSearchStreetOnLeave;

				_form._textSearchStreet1.TextChanged += OnTextSearchStreetOnTextChanged;
				_form._textSearchStreet1.Enter += TextSearchStreetOnEnter;
				_form._textSearchStreet1.Leave += TextSearchStreetOnLeave;

				_form._textSearchStreet2.TextChanged += OnTextSearchStreetOnTextChanged;
				_form._textSearchStreet2.Enter += TextSearchStreetOnEnter;
				_form._textSearchStreet2.Leave += TextSearchStreetOnLeave;
			}

			#region Properties
			public bool ConfigurationLoaded
			{
				get { return _form._dataManager.ConfigurationLoaded; }
			}

			public bool LoggedIn
			{
				get { return _bLoggedIn; }
			}

			public DateTime SesseionStart
			{
				get { return _dateSessionStart; }
			}
			#endregion

			/// <summary>
			/// Restores the placeholder in an empty box. It then copies text and colour to the
			/// other two boxes under the _bChanginTextBox guard.
			/// </summary>
			private void TextSearchStreetOnLeave(object sender, EventArgs eventArgs)
			{
				TextBox self = (TextBox)sender;
				if (string.IsNullOrEmpty(self.Text))
					self.Text = strdefault;

				_bChanginTextBox = true;
				_form._textSearchStreet.Text = _form._textSearchStreet1.Text = _form._textSearchStreet2.Text = self.Text;
				_form._textSearchStreet.ForeColor = _form._textSearchStreet1.ForeColor = _form._textSearchStreet2.ForeColor = self.ForeColor;
				_bChanginTextBox = false;
			}

			private void TextSearchStreetOnEnter(object sender, EventArgs eventArgs)
			{
				TextBox self = (TextBox)sender;
				if (self.Text == strdefault)
					self.Text = "";
			}

			/// <summary>
			/// Searches streets first, then section names, then part names. Placeholder or empty
			/// text returns before the guard is checked.
			/// </summary>
			private void OnTextSearchStreetOnTextChanged(object sender, EventArgs eventArgs)
			{
				TextBox from = (TextBox)sender;
				String strSearch = from.Text.ToLower();
				if (string.IsNullOrEmpty(strSearch) || strSearch == strdefault.ToLower())
				{
					if (strSearch == strdefault.ToLower())
						from.ForeColor = Color.FromKnownColor(KnownColor.ControlDark);
					return;
				}

				if (_bChanginTextBox) return;

				from.ForeColor = Color.FromKnownColor(KnownColor.WindowText);

				DataGridView gv = _form._gvStreets;
				int id;
				// Numeric input searches the key column (1), other text the name column (2). For
				// example, "12" parses, so keys are matched, while "haupt" matches names.
				int cellIdx = Int32.TryParse(strSearch, out id) ? 1 : 2;

				object selected = null;
				// A prefix match wins. A substring match anywhere is tried only when no row starts
				// with the text.
				foreach (DataGridViewRow row in gv.Rows)
				{
					if (row.Cells[cellIdx].Value.ToString().ToLower().StartsWith(strSearch))
					{
						selected = row.Tag;
						break;
					}
				}

				if (selected == null)
				{
					foreach (DataGridViewRow row in gv.Rows)
					{
						if (row.Cells[cellIdx].Value.ToString().ToLower().Contains(strSearch))
						{
							selected = row.Tag;
							break;
						}
					}
				}

				if (selected != null)
				{
					// A match that is already selected is not selected again, but the streets tab
					// is still brought to front.
					foreach (DataGridViewRow row in gv.SelectedRows)
					{
						if (row.Tag == selected)
							selected = null;
					}

					if (selected != null)
						SelectRow(gv, selected);
					
					_form._tabControl.SelectTab(1);
					return;
				}


				// Section and part names must match exactly, ignoring case. The first matching
				// section wins, and parts are searched only when no section matched.
				foreach (StreetSection section in _form._dataManager.Config._listStreetSections)
				{
					if (section.Section.ToLower() == strSearch)
					{
						_form._tab3.SelectSection(section, true);
						selected = section;
						break;
					}
				}

				if (selected == null)
				{
					foreach (StreetPart part in _form._dataManager.Config._dicStreetParts.Values)
					{
						if (part.Name.ToLower() == strSearch)
						{
							_form._tab4.SelectPart(part, true);
							break;
						}
					}
				}
			}

			/// <summary>
			/// Login state drives Dirty, so an active session marks the tool settings as changed
			/// and a logout clears the mark.
			/// </summary>
			public void SetLoggedIn(bool bLoggedIn)
			{
				_bLoggedIn = bLoggedIn;
				_form.Dirty = bLoggedIn;
			}

			public void OnLoggedOut()
			{
				_form._progressBar.Value = 0;
				_form._progressBar.Visible = false;
				_form._groupCredentials.Enabled = _form._groupWorkspace.Enabled = true;
				_form._btnLogout.Visible = _form._btnSave.Visible = _form._btbSaveShapeResult.Visible = false;
				_form._labelDate.Text = "-";
			}

			/// <summary>
			/// Yes saves before logging out, No logs out without saving, and Cancel keeps the
			/// session.
			/// </summary>
			private void OnBtnLogoutClick(object sender, EventArgs e)
			{
				var res = TemplateMessageBox.ShowDialog(_form, "Änderungen speichern", "Sollen Änderungen vor dem Logout gespeichert werden?", SystemIcons.Question, MessageBoxButtons.YesNoCancel);
				if (res == DialogResult.Cancel)
					return;
				else if (res == DialogResult.Yes)
					_form._dataManager.Save();

				_form.Logout();
			}

			private void OnBtnSaveClick(object sender, EventArgs e)
			{
				_form._dataManager.Save();
			}

			/// <summary>
			/// Exports the current condition data as a shapefile. Any exception from the export is
			/// shown in a dialog instead of propagating.
			/// </summary>
			private void OnBtnSaveClickFinalClick(object sender, EventArgs e)
			{
				SaveFileDialog sfd = new SaveFileDialog();
				sfd.Filter = @"Shapefile|*.shp";
				if (sfd.ShowDialog() == DialogResult.OK)
				{
					try
					{
						_form._dataManager.SaveConditionShape(sfd.FileName);
						TemplateMessageBox.ShowDialog(_form, "Saved successfull", "Saved " + sfd.FileName, SystemIcons.Information, MessageBoxButtons.OK);
					}
					catch (Exception ex)
					{
						TemplateMessageBox.ShowDialog(_form, "Error", ex, true);
					}
				}
			}

			/// <summary>
			/// Requires a user name. A configuration from another workspace is unloaded first. If
			/// none is loaded, config.xml is read or, when missing, created from a chosen
			/// shapefile. The settings record the workspace and user, and loading continues in the
			/// background.
			/// </summary>
			private void OnBtnLoginClick(object sender, EventArgs e)
			{
				if (!string.IsNullOrEmpty(_form._textUser.Text))
				{
					var config = Path.Combine(_form._textWorkspace.Text, "config.xml");

					if (ConfigurationLoaded && _form._dataManager.Config.WorkingDirectory != _form._textWorkspace.Text)
					{
						_form._dataManager.LoadConfiguration((Configuration)null);
					}

					bool bcompare = false;
					if (!ConfigurationLoaded)
					{
						// A workspace without a Streets subfolder is treated like a new one, so
						// the configuration is filled from the shapefile.
						if (!Directory.Exists(Path.Combine(_form._textWorkspace.Text, "Streets")))
						{
							bcompare = true;
						}


						if (!File.Exists(config))
						{
							var newconfig = CreateNewConfigFile(config);
							if (newconfig != null)
							{
								_form._dataManager.LoadConfiguration(newconfig);
								bcompare = true;
							}
							else
							{
								TemplateMessageBox.ShowDialog(null, "No workspace", "Please select a valid workspace",
								                              SystemIcons.Error, MessageBoxButtons.OK);
								return;
							}
						}
						else
						{
							_form._dataManager.LoadConfiguration(config);
						}
					}

					_dateSessionStart = DateTime.Now;

					_form._labelDate.Text = _dateSessionStart.ToShortDateString() + " " + _dateSessionStart.ToShortTimeString();

					_form._settings.PathWorkspace = _form._textWorkspace.Text;
					_form._settings.User = _form._textUser.Text;

					_form._groupCredentials.Enabled = _form._groupWorkspace.Enabled = false;

					// bcompare selects the mode: true fills the configuration from the shapefile,
					// and false compares the shapefile with the existing configuration.
					LogIn_async(!bcompare, bcompare); //do we need to create a new config and fill it by the shapefile
				}
				else
					TemplateMessageBox.ShowDialog(null, "No user", "Please enter your username", SystemIcons.Error, MessageBoxButtons.OK);
			}

			/// <summary>
			/// Choosing the folder already shown does nothing. Otherwise an existing config.xml is
			/// loaded. A missing one is created from a chosen shapefile, and on success the current
			/// configuration is unloaded so login loads the new one.
			/// </summary>
			private void OnBtnSelectWorkspaceClick(object sender, EventArgs e)
			{
				FolderSelectDialog dlg = new FolderSelectDialog();
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					if (dlg.SelectedPath == _form._textWorkspace.Text)
						return;

					var config = Path.Combine(dlg.SelectedPath, "config.xml");
					if (!File.Exists(config))
					{
						if (CreateNewConfigFile(config) != null)
						{
							_form._dataManager.LoadConfiguration((Configuration)null);
						}
					}
					else if (File.Exists(config))
					{
						_form._dataManager.LoadConfiguration(config);
					}

					_form._textWorkspace.Text = dlg.SelectedPath;


					if (ConfigurationLoaded)
						TemplateMessageBox.ShowDialog(_form, "Configuration file loaded", config, SystemIcons.Information, MessageBoxButtons.OK);
				}
			}

			/// <summary>
			/// Loads on a background thread so the UI stays responsive behind the marquee bar. Grid
			/// filling is marshalled with Invoke, and OnLoggedIn marshals itself.
			/// </summary>
			private void LogIn_async(bool bCompareShapeWithConfig, bool bFillConfigWithShape)
			{
				_form._progressBar.Style = ProgressBarStyle.Marquee;
				_form._progressBar.Visible = true; //because something is broken in the templatecontrol

				Thread thread = new Thread(() =>
				{
					try
					{
						// InitConfiguration runs only when an existing configuration is compared,
						// not when a new one is filled from the shapefile.
						if (!bFillConfigWithShape)
						{
							_form._dataManager.InitConfiguration();
						}

						_form._dataManager.LoadShape(bCompareShapeWithConfig, bFillConfigWithShape);

						if (bFillConfigWithShape)
						{
							// A configuration built from the shapefile is written to disk so the
							// next login can load it.
							_form._dataManager.Config.Save();
						}
						_form.Invoke((MethodInvoker)(() => _form._tab2.FillGridView()));

						_form.OnLoggedIn(true);
					}
					catch (Exception e)
					{
						_form.Invoke((MethodInvoker)(() => TemplateMessageBox.ShowDialog(_form, e.GetType().ToString(), e.Message, SystemIcons.Error, MessageBoxButtons.OK)));
						_form.OnLoggedIn(false);
						_form._dataManager.ClearAll();
						_form.Invoke((MethodInvoker)(() => _form._gvStreets.Rows.Clear()));
					}
				})
				{
					// Background thread, so it does not keep the process alive if the application
					// exits during loading.
					Name = "LoadConfiguration",
					IsBackground = true,
				};

				thread.Start();
			}

			/// <summary>
			/// Writes an empty configuration first, then asks for a shapefile. On cancel the
			/// written file is deleted again and null is returned.
			/// </summary>
			private Configuration CreateNewConfigFile(string fileName)
			{
				Configuration conf = new Configuration(true);

				OpenFileDialog ofd = new OpenFileDialog();
				ofd.InitialDirectory = _form._textWorkspace.Text;
				ofd.Filter = @"Shapefile|*.shp";

				conf.Save(fileName);

				if (ofd.ShowDialog() == DialogResult.OK)
				{
					// Collects every file sharing the chosen base name, such as roads.shp,
					// roads.dbf and roads.shx.
					var files = Directory.GetFiles(Path.GetDirectoryName(ofd.FileName), Path.GetFileNameWithoutExtension(ofd.FileName) + ".*");

					var baseshape = Path.Combine(conf.WorkingDirectory, "Shape");
					Directory.CreateDirectory(baseshape);
					foreach (var file in files)
					{
						// Each copy gets a fixed base name plus the original extension. For
						// example, roads.dbf becomes do_not_replace_this.shp.dbf in the Shape
						// folder. File.Copy without overwrite throws if that file already exists.
						var newfile = "do_not_replace_this.shp" + Path.GetExtension(file);
						File.Copy(file, Path.Combine(baseshape, newfile));
					}

					return conf;
				}
				else
				{
					File.Delete(fileName);
					return null;
				}
			}
		}
		#endregion

		#region HELPER CLASS StreetsTab

		/// <summary>
		/// Runs the streets grid. It toggles visibility for whole streets, opens the sections of a
		/// double-clicked street and refreshes street rows when a section's status changes.
		/// </summary>
		internal class StreetsTab
		{
			public readonly RoadConditionForm _form;
			public readonly TabPage _tab;
			
			public StreetsTab(RoadConditionForm form, TabPage tab)
			{
				_form = form;
				_tab = tab;
				
				_gvStreets.CellDoubleClick += GvShapesOnCellContentDoubleClick;
				_gvStreets.CellClick += GvStreetsOnCellClick;
				_gvStreets.MouseUp += GvStreetsOnMouseUp;
			}

			public DataGridView _gvStreets
			{
				get { return _form._gvStreets; }
			}

			public RoadConditionDataManager _dataManager
			{
				get { return _form._dataManager; }
			}

			/// <summary>
			/// MultiSelect is off, so the first selected row is the only one. Its Tag holds the
			/// Street.
			/// </summary>
			public Street CurrentStreet
			{
				get
				{
					if (_gvStreets.SelectedRows.Count <= 0)
						return null;
					return (Street)_gvStreets.SelectedRows[0].Tag;
				}
			}

			private void GvStreetsOnMouseUp(object sender, MouseEventArgs args)
			{
				if (args.Button == MouseButtons.Right)
				{
					var info = _gvStreets.HitTest(args.X, args.Y);
					if (info.RowIndex >= 0)
					{
						// Right click selects the row under the cursor first, so the context menu
						// acts on that street.
						_gvStreets.Rows[info.RowIndex].Selected = true;
						_form._cmTab2Menu.Show((Control)sender, args.X, args.Y);
					}
				}
			}

			public void OnLoggedOut()
			{
				_gvStreets.Rows.Clear();
			}

			private void GvStreetsOnCellClick(object sender, DataGridViewCellEventArgs args)
			{
				// A click in the check-box column toggles the street. It then cascades the new
				// value to every section and part, updates each part's overlay visibility,
				// refreshes the other two grids and redraws. Clicks elsewhere only update the
				// status text.
				if (args.ColumnIndex == 0 && args.RowIndex != -1)
				{
					DataGridViewCheckBoxCell check = (DataGridViewCheckBoxCell)_gvStreets.Rows[args.RowIndex].Cells[0];
					bool bNewValue = !(bool)check.Value;

					check.Value = bNewValue;
					Street street = (Street)_gvStreets.Rows[args.RowIndex].Tag;
					street.Show = bNewValue;

					foreach (var section in street)
					{
						section.Show = bNewValue;
						foreach (var part in section.StreetParts)
						{
							part.Show = bNewValue;
							_form._highlighter.SetPartOverlayVisibility(part);
						}
					}

					_form._tab3.RefreshGridView(CurrentStreet);
					_form._tab4.RefreshGridView(_form._tab4.CurrentSection);
					_form._ctrlViewer.Runtime.Render();
				}
				else
					UpdateStrip();
			}

			private void GvShapesOnCellContentDoubleClick(object sender, DataGridViewCellEventArgs args)
			{
				if (args.RowIndex < 0)
					return;

				Street street = (Street)_gvStreets.Rows[args.RowIndex].Tag;
				_form._tab3.RefreshGridView(street);
				_form._tabControl.SelectTab(_form._tab3._tab);
			}

			/// <summary>
			/// Adds all rows in one call, then fills each from a configuration entry. The entry is
			/// stored in Tag, which later code reads as a Street. The first row is selected.
			/// </summary>
			public void FillGridView()
			{
				_gvStreets.AutoSize = true;
				int iCounter = 0;
				_gvStreets.Rows.Add(_dataManager.Config._dicStreetSections.Count);
				foreach (var shape in _dataManager.Config._dicStreetSections.Values)
				{
					StreetPartWorkingStatus colorId;
					_gvStreets.Rows[iCounter].SetValues(shape.GetRowValues(out colorId));
					SetBackgroundColor(_gvStreets.Rows[iCounter], colorId);
					_gvStreets.Rows[iCounter++].Tag = shape;
				}

				if (_gvStreets.Rows.Count > 0) _gvStreets.Rows[0].Selected = true;
				UpdateStrip();
			}

			public void UpdateStreetStatus(StreetSection sectionWithNewStatus)
			{
				UpdateStreetStatus(sectionWithNewStatus.Parent);
			}

			/// <summary>
			/// Recomputes the row values and colour for the street owning a changed section. No
			/// break is used, so every row tagged with that street is updated.
			/// </summary>
			private void UpdateStreetStatus(Street street)
			{
				foreach (DataGridViewRow row in _gvStreets.Rows)
				{
					Street r_street = (Street)row.Tag;
					if (r_street == street)
					{
						StreetPartWorkingStatus status;
						row.SetValues(r_street.GetRowValues(out status));
						SetBackgroundColor(row, status);
					}
				}
			}

			private void UpdateStrip()
			{
				if (_gvStreets.SelectedRows.Count > 0)
				{
					Street street = (Street)_gvStreets.SelectedRows[0].Tag;
					_form.SetStipStatusString(street.StreetName);
				}
				else
					_form.SetStipStatusString("");
			}

			public void SelectStreet(Street street, bool bSelectTab)
			{
				SelectRow(_gvStreets, street);
				if (bSelectTab) _form._tabControl.SelectTab(_tab);
				UpdateStrip();
			}
		}
		#endregion

		#region HELPER CLASS SectionsTab

		/// <summary>
		/// Runs the sections grid for one street. It toggles section visibility, opens the parts of
		/// a double-clicked section and reports status changes up to the streets tab.
		/// </summary>
		internal class SectionsTab
		{
			public readonly RoadConditionForm _form;
			public readonly TabPage _tab;

			/// <summary>
			/// The street the rows were last built from. It is compared with the streets tab
			/// selection to decide whether a rebuild is needed.
			/// </summary>
			public Street CurrentStreet { get; private set; }

			public SectionsTab(RoadConditionForm form, TabPage tab)
			{
				_form = form;
				_tab = tab;

				_form.Closed += ParentOnClosed;
				_gvSections.CellDoubleClick += GvShapesOnCellContentDoubleClick;
				_gvSections.CellClick += GvSectionsOnCellClick;
				_gvSections.MouseUp += GvSectionsOnMouseUp;
			}

			public DataGridView _gvSections
			{
				get { return _form._gvSections; }
			}

			public RoadConditionDataManager _dataManager
			{
				get { return _form._dataManager; }
			}

			/// <summary>
			/// Returns the shared viewer wrapper under the name _flightService.
			/// </summary>
			public ICityViewer _flightService
			{
				get { return _form._iCityViewer; }
			}

			/// <summary>
			/// Returns the shared viewer wrapper under the name _runtime.
			/// </summary>
			public ICityViewer _runtime
			{
				get { return _form._iCityViewer; }
			}

			/// <summary>
			/// Returns the shared viewer wrapper under the name _highlightingService.
			/// </summary>
			public ICityViewer _highlightingService
			{
				get { return _form._iCityViewer; }
			}

			public RoadConditionParts _formParts
			{
				get { return _form._formParts; }
			}

			public StreetSection CurrentSection
			{
				get
				{
					if (_gvSections.SelectedRows.Count <= 0)
						return null;
					return (StreetSection)_gvSections.SelectedRows[0].Tag;
				}
			}

			private void GvSectionsOnMouseUp(object sender, MouseEventArgs args)
			{
				if (args.Button == MouseButtons.Right)
				{
					var info = _gvSections.HitTest(args.X, args.Y);
					if (info.RowIndex >= 0)
					{
						_gvSections.Rows[info.RowIndex].Selected = true;
						_form._cmTab3Menu.Show((Control)sender, args.X, args.Y);
					}
				}
			}

			private void GvSectionsOnCellClick(object sender, DataGridViewCellEventArgs args)
			{
				// A click in the check-box column toggles the section and all its parts. It
				// updates their overlays, rebuilds the parts grid for that section and redraws.
				// Clicks elsewhere only update the status text.
				if (args.ColumnIndex == 0 && args.RowIndex != -1)
				{
					DataGridViewCheckBoxCell check = (DataGridViewCheckBoxCell)_gvSections.Rows[args.RowIndex].Cells[0];
					bool bNewValue = !(bool)check.Value;

					check.Value = bNewValue;
					StreetSection section = (StreetSection)_gvSections.Rows[args.RowIndex].Tag;
					section.Show = bNewValue;

					foreach (var part in section.StreetParts)
					{
						part.Show = bNewValue;
						_form._highlighter.SetPartOverlayVisibility(part);
					}
						
					_form._tab4.RefreshGridView(section);
					_runtime.Render();
				}
				else
					UpdateStrip();
			}

			private void GvShapesOnCellContentDoubleClick(object sender, DataGridViewCellEventArgs args)
			{
				if (args.RowIndex < 0) return;

				StreetSection section = _gvSections.Rows[args.RowIndex].Tag as StreetSection;
				_form._tab4.RefreshGridView(section);
				_form._tabControl.SelectTab(_form._tab4._tab);
			}

			/// <summary>
			/// Removes its own subscription when the form closes, so the handler runs once.
			/// </summary>
			private void ParentOnClosed(object sender, EventArgs eventArgs)
			{
				_form.Closed -= ParentOnClosed;
			}

			/// <summary>
			/// Rebuilds the grid from the street's sections, recording the street as CurrentStreet
			/// and putting its name in the strip. The first row ends up selected.
			/// </summary>
			public void RefreshGridView(Street street)
			{
				CurrentStreet = street;
				_form._stripStatus.Text = street.StreetName;
				_gvSections.Rows.Clear();
				int iCounter = 0;
				_gvSections.Rows.Add(street.Count);
				foreach (var shape in street)
				{
					StreetPartWorkingStatus colorId;
					_gvSections.Rows[iCounter].SetValues(shape.GetRowValues(out colorId));
					SetBackgroundColor(_gvSections.Rows[iCounter], colorId);
					_gvSections.Rows[iCounter++].Tag = shape;
				}

				if (_gvSections.Rows.Count > 0)
					_gvSections.Rows[0].Selected = true;

				UpdateStrip();
			}

			public void UpdateSectionStatus(StreetPart partWithNewStatus)
			{
				UpdateSectionStatus(partWithNewStatus.Parent);
			}

			/// <summary>
			/// Refreshes the section's row, then passes the change on so the street's totals and
			/// colour follow.
			/// </summary>
			private void UpdateSectionStatus(StreetSection section)
			{
				foreach (DataGridViewRow row in _gvSections.Rows)
				{
					StreetSection r_section = (StreetSection)row.Tag;
					if (r_section == section)
					{
						StreetPartWorkingStatus status;
						row.SetValues(r_section.GetRowValues(out status));
						SetBackgroundColor(row, status);
						break; //there should only exists one with the keystring
					}
				}

				_form._tab2.UpdateStreetStatus(section);
			}

			private void UpdateStrip()
			{
				if (_gvSections.SelectedRows.Count > 0)
				{
					StreetSection section = (StreetSection)_gvSections.SelectedRows[0].Tag;
					_form.SetStipStatusString(section.Parent.StreetName + " -> " + section.Section);
				}
				else
					_form.SetStipStatusString("");
			}

			/// <summary>
			/// Keeps the street selection on the streets tab consistent, rebuilds this grid if it
			/// shows another street, then selects the section row.
			/// </summary>
			public void SelectSection(StreetSection section, bool bSelectTab)
			{
				if (_form._tab2.CurrentStreet != section.Parent)
					_form._tab2.SelectStreet(section.Parent, false);

				if (CurrentStreet != section.Parent)
					RefreshGridView(section.Parent);

				SelectRow(_gvSections, section);

				if (bSelectTab) _form._tabControl.SelectTab(_tab);
				UpdateStrip();
			}
		}


		#endregion

		#region HELPER CLASS PartsTab

		/// <summary>
		/// Runs the parts grid for one section. It toggles part visibility and highlights, opens a
		/// condition wizard on double click and refreshes a row when its part changes.
		/// </summary>
		internal class PartsTab
		{
			public readonly RoadConditionForm _form;
			public readonly TabPage _tab;

			public PartsTab(RoadConditionForm form, TabPage tab)
			{
				_form = form;
				_tab = tab;
				_gvParts.CellDoubleClick += GvShapesOnCellContentDoubleClick;
				_gvParts.CellClick += GvPartsOnCellClick;
				_gvParts.MouseUp += GvPartsOnMouseUp;
			}

			public DataGridView _gvParts
			{
				get { return _form._gvParts; }
			}

			public MelnoNo.BasicRuntime.BasicRuntime _runtime
			{
				get { return _form._ctrlViewer.Runtime; }
			}

			public Highlighter _Highlighter
			{
				get { return _form._highlighter; }
			}

			/// <summary>
			/// The section the rows were built from. RefreshGridView sets it to null when given
			/// null.
			/// </summary>
			public StreetSection CurrentSection { get; protected set; }

			private void GvPartsOnMouseUp(object sender, MouseEventArgs args)
			{
				if (args.Button == MouseButtons.Right)
				{
					var info = _gvParts.HitTest(args.X, args.Y);
					if (info.RowIndex >= 0)
					{
						_gvParts.Rows[info.RowIndex].Selected = true;
						_form._cmTab4Menu.Show((Control)sender, args.X, args.Y);
					}
				}
			}

			private void GvPartsOnCellClick(object sender, DataGridViewCellEventArgs args)
			{
				if (args.ColumnIndex == 0 && args.RowIndex != -1)
				{
					DataGridViewCheckBoxCell check = (DataGridViewCheckBoxCell)_gvParts.Rows[args.RowIndex].Cells[0];
					bool bNewValue = !(bool)check.Value;

					check.Value = bNewValue;
					StreetPart part = (StreetPart)_gvParts.Rows[args.RowIndex].Tag;
					part.Show = bNewValue;

					// Showing a part also highlights its overlay. Hiding it only changes
					// visibility.
					if (bNewValue)
						_Highlighter.AddHighLight(part.Overlay);

					_form._highlighter.SetPartOverlayVisibility(part);
					_runtime.Render();
				}
				else UpdateStrip();
			}

			private void GvShapesOnCellContentDoubleClick(object sender, DataGridViewCellEventArgs args)
			{
				if (args.RowIndex < 0) return;

				StreetPart part = (StreetPart)_gvParts.Rows[args.RowIndex].Tag;
				_Highlighter.AddHighLight(part.Overlay);
				// The part's condition is entered in a wizard: its condition values, or with Shift its grade (note).
				IWizardForm wizard = (Control.ModifierKeys & Keys.Shift) != 0 ? (IWizardForm)new NoteWizardForm(_form) : new ZWWizardForm(_form);
				// The binding carries the row index with the part, so the wizard can refer back to
				// its grid row.
				wizard.SetPart(new StreetPartBinding(args.RowIndex, part));
				((Form)wizard).Show(_form);
			}

			/// <summary>
			/// Clears the grid and, for a non-null section, adds one row per part with its status
			/// colour. The first row is selected.
			/// </summary>
			public void RefreshGridView(StreetSection section)
			{
				CurrentSection = section;
				_gvParts.Rows.Clear();

				if (section == null)
					return;

				_form._stripStatus.Text = section.StreetName;

				int iCounter = 0;
				_gvParts.Rows.Add(section.StreetParts.Count);
				foreach (var part in section.StreetParts)
				{
					_gvParts.Rows[iCounter].SetValues(part.GetRowValues());
					SetBackgroundColor(_gvParts.Rows[iCounter], part.Status);
					OverlayTag tag = (OverlayTag)part.Overlay.Tag;

					// The name cell is recoloured with the overlay's colour, overriding the status
					// colour set just before for that cell.
					_gvParts.Rows[iCounter].Cells[1].Style.BackColor = tag.Color;

					_gvParts.Rows[iCounter++].Tag = part;
				}

				if (_gvParts.Rows.Count > 0)
					_gvParts.Rows[0].Selected = true;

				UpdateStrip();
			}

			public void UpdatePartStatus(StreetPart part)
			{
				// Parts of other sections are not in this grid, so their updates are ignored.
				if (part.Parent != CurrentSection)
					return;

				foreach (DataGridViewRow row in _gvParts.Rows)
				{
					StreetPart r_part = (StreetPart)row.Tag;
					if (r_part == part)
					{
						row.SetValues(r_part.GetRowValues());
						SetBackgroundColor(row, r_part.Status);

						OverlayTag tag = (OverlayTag)part.Overlay.Tag;

						row.Cells[1].Style.BackColor = tag.Color;
						break; //there should only exists one with the keystring
					}
				}
			}

			private void UpdateStrip()
			{
				if (_gvParts.SelectedRows.Count > 0)
				{
					StreetPart part = (StreetPart)_gvParts.SelectedRows[0].Tag;
					_form.SetStipStatusString(part.Parent.StreetName + " -> " + part.Parent.Section + " -> " + part.Name);
				}
				else
					_form.SetStipStatusString("");
			}

			/// <summary>
			/// Brings the sections and streets tabs in line with the part's section and street. The
			/// parts grid is rebuilt if needed, then the part row is selected.
			/// </summary>
			public void SelectPart(StreetPart part, bool bSelectTab)
			{
				if (_form._tab3.CurrentSection != part.Parent)
					_form._tab3.SelectSection(part.Parent, false);

				if (_form._tab2.CurrentStreet != part.Parent.Parent)
					_form._tab2.SelectStreet(part.Parent.Parent, false);

				if (CurrentSection != part.Parent)
					RefreshGridView(part.Parent);

				SelectRow(_gvParts, part);

				if (bSelectTab) _form._tabControl.SelectTab(_tab);
				UpdateStrip();
			}
		}
		#endregion
	}

}
