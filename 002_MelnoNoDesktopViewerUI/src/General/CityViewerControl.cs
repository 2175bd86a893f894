/*
 * Hosts a desktop 3D city viewer as a Windows Forms user control and connects it to a rendering
 * runtime, dockable tool windows and tool strips. The constructor switches global settings to
 * desktop mode, configures logging, registers tool interop handlers and calls Initialize, then
 * builds the memory warning tooltip and logs version and OS. InputEnabled attaches or detaches the
 * keyboard, mouse and focus handlers of the render target as one set. NotificationBar lays a bar
 * along the top edge of the render window. Helper methods decide whether a .zcf project file
 * counts as temporary, show memory and collision hints, restore the saved tool strip layout, and
 * move the camera directly, through a flight service or by searching for an object id.
 */
namespace MelnoNo.DesktopViewer.UI.General
{
    using MelnoNo.BasicRuntime;
    using MelnoNo.BasicRuntime.CCF;
    using MelnoNo.BasicRuntime.Semantic;
    using MelnoNo.BasicRuntime.Services;
    using MelnoNo.BasicRuntime.Utils;
    using MelnoNo.DesktopRuntime;
    using MelnoNo.DesktopViewer.UI.Tools;
    using MelnoNo.DesktopViewer.UI.Tools.AddressSearch;
    using MelnoNo.DesktopViewer.UI.Tools.Favorites;
    using MelnoNo.DesktopViewer.UI.Tools.Map;
    using MelnoNo.WebViewer.UI.Tools.Measuring;
    using MelnoNo.DesktopViewer.UI.Tools.Object;
    using MelnoNo.DesktopViewer.UI.Tools.ObjectProperties;
    using MelnoNo.DesktopViewer.UI.Tools.ObjectSearch;
    using MelnoNo.DesktopViewer.UI.Tools.Overlays;
    using MelnoNo.DesktopViewer.UI.Tools.PoIs;
    using MelnoNo.DesktopViewer.UI.Tools.Recorder;
    using MelnoNo.DesktopViewer.UI.Tools.RoadCondition;
    using MelnoNo.DesktopViewer.UI.Tools.ShadowSimulation;
    using MelnoNo.DesktopViewer.UI.Tools.Stereo;
    using MelnoNo.DesktopViewer.UI.Tools.VectorData;
    using MelnoNo.DesktopViewer.UI.Tools.Xray;
    using MelnoNo.WebViewer;
    using MelnoNo.WebViewer.UI.General;
    using MelnoNo.WebViewer.UI.Popups;
    using MelnoNo.WebViewer.UI.Settings;
    using MelnoNo.WebViewer.UI.Tools;
    using MelnoNo.WebViewer.UI.Tools.LayerSelector;
    using MelnoNo.WebViewer.Utils;
    using CityViewer.XML.Projects;
    using CityViewer.XML.Tools;
    using log4net;
    using log4net.Core;
    using Shared.Assembly;
    using Shared.Auth;
    using Shared.Classes;
    using Shared.FeedbackClient;
    using Shared.Log;
    using Shared.UI.Forms;
    using Shared.UpdateClient;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using WeifenLuo.WinFormsUI.Docking;
    using EventArgs = System.EventArgs;

    public partial class CityViewerControl : UserControl, ICityViewerControl
    {
        /// <summary>
        /// Returns true only when the trimmed name ends in ".zcf" (any case), parses as an absolute
        /// file URI, names an existing file, and its folder has no "model" subfolder or that
        /// subfolder has no "model.zcm". For example, an existing C:\proj\city.zcf with no
        /// C:\proj\model folder gives true. Null, empty, relative, non-file and missing names give
        /// false.
        /// </summary>
        internal static bool CheckOpenTemporaryZcf(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            // Trimming comes before the extension test, so a name padded with spaces still
            // matches.
            fileName = fileName.Trim();
            if (fileName.ToLower().EndsWith(".zcf"))
            {
                Uri zcfFullName;

                try
                {
                    // The Uri constructor throws on relative paths, so a relative name ends here
                    // as false rather than being checked on disk.
                    zcfFullName = new Uri(fileName);
                }
                catch (Exception)
                {
                    return false;
                }

                // Rejects URIs with other schemes, such as http, even when they end in .zcf.
                if (!zcfFullName.IsFile)
                {
                    return false;
                }
                // The existence check uses the trimmed path string, not the parsed URI.
                if (!File.Exists(fileName))
                {
                    return false;
                }

                // GetDirectoryName returns null for a root path, which skips the model checks and
                // falls through to false.
                string strProjectDir = Path.GetDirectoryName(fileName);
                if (strProjectDir != null)
                {
                    strProjectDir = Path.Combine(strProjectDir, "model");
                    if (!Directory.Exists(strProjectDir))
                    {
                        // A project without its model folder is treated as temporary.
                        return true;
                    }
                    if (!File.Exists(Path.Combine(strProjectDir, "model.zcm")))
                    {
                        return true;
                    }
                }
            }

            // Reached for every non-.zcf name and for a project whose model folder holds
            // model.zcm.
            return false;
        }

        //
        // constants
        //
        private const float MouseWheelFactor = 0.05f;

        private const float LookFactor = 6.666667e-05f;

        private const float MoveFactor = 0.0033333334f;

        private const int DelayedRenderInterval = 250;

        private const int DelayRenderCount = 6;

        private TemplateNotificationBar _notificationBar;

        /// <summary>
        /// Taken unchanged from the constructor argument.
        /// </summary>
        private readonly IDictionary<string, bool> _dicArgs;

        /// <summary>
        /// Set from the constructor's formParent argument.
        /// </summary>
        internal readonly Form _formParent;

        /// <summary>
        /// Keys are senders whose collision hint was declined. Only the presence of a key matters
        /// to CheckCollisionHint, and the value stored is always true.
        /// </summary>
        private readonly Dictionary<object, bool> _dicCheckCollisionHint;

        private DisplaySettingsForm _formDisplaySettings;

        private MouseEventArgs _argsLastMouseDown;

        private bool _bContiuousKeyPress;

        private bool _bGettingModelInformation;

        private bool _bProjectIsTemp;

        private bool _bInputEnabled;

        private bool _bLoadingProgressActive;

        private HashSet<object> _setLoadingInstances;

        private bool _bMouseMovedAfterDown; // triggers popup menu display

        private bool _bShowLegendIfAvailable; // triggers display of model legend after model loading finished

        private bool _bShowLocation;

        private string _strLastOpenedModel; // last model opened as single url

        private decimal _decEasting;

        private decimal _decHeight;

        private decimal _decNorthing;

        private float _fCurrentButtonMoveSpeed;

        private float _fPedHeight;

        private int _iLastUiUpdate;

        /// <summary>
        /// CurrentMousePosition returns this field's Location.
        /// </summary>
        private MouseEventArgs _lastMoveArgs;

        private MouseEventArgs _lastMoveArgsHover;

        private IList<IToolKeyboardListener> _listPermanentToolKeyboardListeners;

        private IList<IToolMouseListener> _listPermanentToolMouseListeners;

        private List<Keys> _listPressedKeys;

        private IList<Keys> _listValidKeys;

        private MouseMode _mouseMode;

        private ProgressController _progressController;

        private Point _ptPanningStart;

        private DesktopRuntime _runtime;

        private SaveMemoryByDecreaseFarplane _SaveMemoryByDecreaseFarplane;

        private IntPtr _handle;

        private Timer _timerCheckMemoryCritical;

        private Timer _timerDelayedRender;

        private Timer _timerHover;

        private Timer _timerInput;

        private Stopwatch _stopwatchInput;

        private long _stopwatchInputElapsedSum = 0;

        private int  _stopwatchInputElapsedSumCounter = 0;

        private IToolKeyboardListener _tmlKeyboardListener;

        private IToolMouseListener _tmlMouseListener;

        private ToolTip _ttMemoryCritical;

        private HighlightingService.HighlightingContext _ctxHighlighting;
        /// <summary>
        /// When null, FlyTo sets the camera directly instead of animating a flight.
        /// </summary>
        private FlightService _svcFlight;
        private HighlightingService _svcHighlighting;

        //
        // tools
        //
        private AddressSearchForm _formAddressSearch;
        private FavoritesForm _formFavorites;
        private LayerSelectorForm _formLayerSelector;
        private MapForm _formMap;
        private VectorDataForm _formVectorData;
        private MeasuringForm _formMeasuring;
        private ObjectSearchForm _formObjectSearch;
        private ObjectToolForm _formObjectTool;
        private OverlayForm _formOverlays;
        private PoiSearchForm _formPoiSearch;
        private MelnoNo.DesktopViewer.UI.Tools.Panorama.PointCloudPanoramaForm _formPointCloudPanorama;
        private ObjectPropertiesForm _formProperties;
        private RecorderForm _formRecorder;
        private ShadowSimulationForm _formShadows;
        private StereoForm _formStereo;
        private XrayForm _formXray;
        private RoadConditionForm _formRoadCondition;

        private ObjectPropertyTool _toolProperty;

        private ProgressControl _ctrlProgress;
        private DockPanel _dockMainPanel;
        private RenderTargetControl _wndRender;
        private LegalNoticeForm _formLegalNotice;
        private Location _locStart;

        private string _strPreInitLoadRequest;
        private Location _locStartLookAtTarget;

        private string _strHighlightId;
        private string _strJumpToId;

        // assembly where this type is in
        private Assembly _asmExecuting;

        //
        // Components
        //
        private IContainer components;

        private bool m_bDisposed;

        /// <summary>
        /// Gets or sets dock windows.
        /// </summary>
        internal List<DockContent> DockWindows { get; private set; }

        /// <summary>
        /// Gets the main dock panel window
        /// </summary>
        internal DockPanel DockMainPanel
        {
            get { return _dockMainPanel; }
        }

        /// <inheritdoc cref="ICityViewerControl.Runtime" />
        public BasicRuntime Runtime
        {
            [DebuggerStepThrough]
            get { return _runtime; }
        }

        /// <inheritdoc cref="ICityViewerControl.Project" />
        public CityViewerProject Project
        {
            // Read from the static TemplateToolWindow.Project, not from a field of this control.
            get { return TemplateToolWindow.Project; }
        }

        /// <inheritdoc cref="ICityViewerControl.NotificationBar" />
        public TemplateNotificationBar NotificationBar
        {
            get
            {
                return _notificationBar;
            }

            // Null removes the current bar and tells it with OnNotificationBarReplaced(null). A
            // new bar is placed at the render window's top-left corner with the render window's
            // width and drawn on top.
            set
            {
                if (value == null)
                {
                    if (_notificationBar == null)
                    {
                        return;
                    }

                    Controls.Remove(_notificationBar);
                    _notificationBar.OnNotificationBarReplaced(null);
                    _notificationBar = null;
                    return;
                }

                // The old bar is told which bar replaces it. Assigning the same bar again only
                // repositions it.
                if (_notificationBar != null && _notificationBar != value)
                {
                    _notificationBar.OnNotificationBarReplaced(value);
                }

                // The origin (0,0) of the render window goes to screen and back into this
                // control's coordinates, because the render window may sit inside other
                // containers. For example, a render window at the top of a panel placed at (0,50)
                // gives pt = (0,50).
                Point pt = new Point();
                pt = _wndRender.PointToScreen(pt);
                pt = PointToClient(pt);

                value.Left = pt.X;
                value.Top = pt.Y;
                value.Width = _wndRender.Right - _wndRender.Left;

                // Adds the bar to Controls only when it differs from the current one, so
                // reassigning the current bar does not add it twice.
                if (_notificationBar != value)
                {
                    Controls.Add(value);
                }
                _notificationBar = value;
                // Keeps the bar in front of the render window, which is also a child of this
                // control.
                value.BringToFront();
            }
        }

        /// <inheritdoc cref="ICityViewerControl.InputEnabled" />
        public bool InputEnabled
        {
            get { return _bInputEnabled; }

            set
            {
                // The early return keeps subscriptions from being doubled when enabling twice, and
                // from being removed twice when disabling twice.
                if (value == _bInputEnabled)
                {
                    return;
                }

                if (value)
                {
                    // Each subscription here has a matching unsubscription in the else branch. A
                    // handler added to one list must also be added to the other.
                    _runtime.OnProcessInput = OnProcessInput;

                    _wndRender.RenderTarget.KeyDown += OnRenderControlKeyDown;
                    _wndRender.RenderTarget.KeyUp += OnRenderControlKeyUp;
                    _wndRender.RenderTarget.DoubleClick += OnRenderControlMouseDoubleClick;
                    _wndRender.RenderTarget.MouseDown += OnRenderControlMouseDown;
                    _wndRender.RenderTarget.MouseUp += OnRenderControlMouseUp;
                    // Mouse movement comes from the runtime's RenderWindowWrapper rather than from
                    // RenderTarget, so removal must use the same source.
                    _runtime.RenderWindowWrapper.MouseMove += OnRenderControlMouseMove;
                    _wndRender.RenderTarget.MouseWheel += OnRenderControlMouseWheel;
                    _wndRender.RenderTarget.LostFocus += OnRenderControlFocusLost;
                }
                else
                {
                    _runtime.OnProcessInput = null;

                    _wndRender.RenderTarget.KeyDown -= OnRenderControlKeyDown;
                    _wndRender.RenderTarget.KeyUp -= OnRenderControlKeyUp;
                    _wndRender.RenderTarget.DoubleClick -= OnRenderControlMouseDoubleClick;
                    _wndRender.RenderTarget.MouseDown -= OnRenderControlMouseDown;
                    _wndRender.RenderTarget.MouseUp -= OnRenderControlMouseUp;
                    _runtime.RenderWindowWrapper.MouseMove -= OnRenderControlMouseMove;
                    _wndRender.RenderTarget.MouseWheel -= OnRenderControlMouseWheel;
                    _wndRender.RenderTarget.LostFocus -= OnRenderControlFocusLost;
                }

                _bInputEnabled = value;
            }
        }

        /// <inheritdoc cref="ICityViewerControl.RenderControl" />
        public Control RenderControl
        {
            // Returns the inner render target, the same control the input handlers attach to, not
            // the _wndRender wrapper.
            get { return _wndRender.RenderTarget; }
        }

        /// <inheritdoc cref="ICityViewerControl.CurrentMousePosition" />
        public Point CurrentMousePosition
        {
            get { return _lastMoveArgs.Location; }
        }

        /// <summary>
        /// hides random rendering of house interiors to increase render performance
        /// </summary>
        internal bool bDEBUGHideTriangles
        {
            get;
            set;
        }

        /// <inheritdoc cref="ICityViewerControl.Product" />
        public string Product
        {
            // These six properties go through the Paths helpers to _asmExecuting. The
            // constructor's version log reads Version and Build after Initialize has run.
            get { return Paths.GetAssemblyProduct(_asmExecuting); }
        }

        /// <inheritdoc cref="ICityViewerControl.Company" />
        public string Company
        {
            get { return Paths.GetAssemblyCompany(_asmExecuting); }
        }

        /// <inheritdoc cref="ICityViewerControl.Version" />
        public string Version
        {
            get { return Paths.GetAssemblyVersion(_asmExecuting, false); }
        }

        /// <inheritdoc cref="ICityViewerControl.Build" />
        public int Build
        {
            get { return Paths.GetAssemblyRevision(_asmExecuting); }
        }

        /// <inheritdoc cref="ICityViewerControl.Description" />
        public string Description
        {
            get { return Paths.GetAssemblyDescription(_asmExecuting); }
        }

        /// <inheritdoc cref="ICityViewerControl.Copyright" />
        public string Copyright
        {
            get { return Paths.GetAssemblyCopyright(_asmExecuting); }
        }

        /// <inheritdoc cref="ICityViewerControl.ModelClosed" />
        public event EventHandler ModelClosed;

        /// <inheritdoc cref="ICityViewerControl.ModelLoaded" />
        public event EventHandler<EventArgs<CityModel>> ModelLoaded;

        /// <inheritdoc cref="ICityViewerControl.ModelLoading" />
        public event EventHandler<EventArgs<string>> ModelLoading;

        /// <inheritdoc cref="ICityViewerControl.ModelLoadingFailed" />
        public event EventHandler<EventArgs<Exception>> ModelLoadingFailed;

        /// <inheritdoc cref="ICityViewerControl.ProjectLoaded" />
        public event EventHandler<EventArgs<CityViewerProject>> ProjectLoaded;

        /// <inheritdoc cref="ICityViewerControl.ProjectClosed" />
        public event EventHandler ProjectClosed;

        /// <summary>
        /// A keyed event handler. The constructor routes both the "Model.RenderTerrain" and
        /// "Model.RenderHouses" keys to OnModelVisibilityChanged.
        /// </summary>
        public KeyEventHandler<string, object> ToolInteropEvents { get; set; }

        private bool _bUserLocationTextInput = true;

        /// <summary>
        /// Create a new instance of <see cref="CityViewerControl"/> base user control.
        /// </summary>
        public CityViewerControl(Form formParent, IDictionary<string, bool> dicArgs)
        {
            // Sets the global desktop mode first. CheckMemoryCritical tests this flag and shows
            // its hint only outside browser mode.
            RuntimeConstants.IsInBrowserMode = false;

            InternetExplorer.SetNotRunningInInternetExplorer();

            // load our own log config
            log4netConfigurator.Configure(Path.Combine(RuntimeConstants.GlobalSettingsPath, @"log_.xml"), false);

            // The logger is named after the runtime type of this control.
            ILog loggerParent = LogManager.GetLogger(GetType());
            loggerParent.Info("Start new CityViewer instance (Desktop)");

            _formParent = formParent;
            _dicArgs = dicArgs;

            // The interop handler and the two collections below are created before Initialize
            // runs.
            ToolInteropEvents = new KeyEventHandler<string, object>();
            ToolInteropEvents["Model.RenderTerrain"] += OnModelVisibilityChanged;
            ToolInteropEvents["Model.RenderHouses"] += OnModelVisibilityChanged;

            _setLoadingInstances = new HashSet<object>();
            _dicCheckCollisionHint = new Dictionary<object, bool>();

            // initialize global app-wide settings (needs to be done first)
            Initialize();

            // build tooltip to show when memory gets critical
            BuildMemoryCriticalToolTip();

            // Stays empty when there is no entry assembly, so the log line then has no build time.
            string strExecutingProcessAppendix = "";

            Assembly assemblyExecuting = Assembly.GetEntryAssembly();
            if (assemblyExecuting != null)
            {
                FileInfo fi = new FileInfo(assemblyExecuting.Location);
                // The creation time of the entry assembly's file is logged as its build time.
                strExecutingProcessAppendix = " (Buildtime=" + fi.CreationTime + ")";
            }
            
            // The log text is "Version=", then Version, ".", Build, the optional build-time
            // appendix, " OS=" and the result of GetOSVersion.
            loggerParent.Info("Version=" + Version + "." + Build + strExecutingProcessAppendix + " OS=" + GetOSVersion());
        }

        /// <summary>
        /// Maps the platform and version numbers to a short Windows name, then appends the full
        /// Environment.OSVersion text in parentheses. For example, Win32NT 6.1 gives "Win7 (" plus
        /// that text plus ")". An unmatched version, such as major 10, gives only the parenthesized
        /// text.
        /// </summary>
        public string GetOSVersion()
        {
            String os = "";

            PlatformID platform = Environment.OSVersion.Platform;

            // Win32S returns at once, without the parenthesized version text the other paths add.
            if (platform == PlatformID.Win32S)
                return "Win 3.1";

            if (platform == PlatformID.Win32Windows)
                switch (Environment.OSVersion.Version.Minor)
                {
                    case 0: os = "Win95"; break;
                    case 10: os = "Win98"; break;
                    case 90: os = "WinME"; break;
                }

            if (platform == PlatformID.Win32NT)
                switch (Environment.OSVersion.Version.Major)
                {
                    case 3: os = "NT 3.51"; break;
                    case 4: os = "NT 4.0"; break;
                    case 5:
                        switch (Environment.OSVersion.Version.Minor)
                        {
                            case 0: os = "Win2000"; break;
                            case 1: os = "WinXP"; break;
                            case 2: os = "Win2003"; break;
                        }
                        break;
                    case 6:
                        switch (Environment.OSVersion.Version.Minor)
                        {
                            case 0: os = "Vista"; break;
                            case 1: os = "Win7"; break;
                            case 2: os = "Win8"; break;
                            case 3: os = "Win8.1"; break;
                        }
                        break;
                }

            if (platform == PlatformID.WinCE)
                os = "Win CE";

            // The separating space is added only when a short name was found.
            if (!string.IsNullOrEmpty(os))
                os += " ";

            os += "(" + Environment.OSVersion?.ToString() + ")";

            return os;
        }

        /// <summary>
        /// Builds memory critical tooltip
        /// </summary>
        private void BuildMemoryCriticalToolTip()
        {
            // The tooltip's Tag serves as an "already shown" flag read by CheckMemoryCritical. The
            // timer ticks every 1000 ms into CheckMemoryCritical, but it is not started here.
            _ttMemoryCritical = new ToolTip();
            _ttMemoryCritical.ToolTipTitle = Properties.Resources.strMemoryCriticalTitle;
            _ttMemoryCritical.ToolTipIcon = ToolTipIcon.Warning;
            _ttMemoryCritical.UseAnimation = true;
            _ttMemoryCritical.UseFading = true;
            _ttMemoryCritical.SetToolTip(this, Properties.Resources.strMemoryCriticalText);
            _timerCheckMemoryCritical = new Timer();
            _timerCheckMemoryCritical.Interval = 1000;
            _timerCheckMemoryCritical.Tick += OnTimerCheckMemoryCriticalTick;
            // Must be a bool before the first check, because CheckMemoryCritical unboxes Tag with
            // (bool). A null Tag would throw there.
            _ttMemoryCritical.Tag = false;
        }

        private void OnTimerCheckMemoryCriticalTick(object sender, EventArgs e)
        {
            CheckMemoryCritical();
        }

        /// <summary>
        /// Shows the warning only in desktop mode, with a runtime that has a model loaded, while
        /// physical memory is low, and only if the Tag flag is still false.
        /// </summary>
        public void CheckMemoryCritical()
        {
            // show memory critical hint when memory has gone critial during a model is shown
            if (!RuntimeConstants.IsInBrowserMode && _runtime != null && _runtime.IsModelLoaded && !(bool)_ttMemoryCritical.Tag && MemoryManager.PhysicalMemoryLow)
            {
                // The flag is set before showing, so later timer ticks skip the warning.
                _ttMemoryCritical.Tag = true;
                // The measured size of the title and text in this control's font places the
                // balloon near the bottom-right corner. For example, Width 800 and text width 300
                // give x = 800 - 300 - 60 = 440. The balloon shows for 4000 ms.
                Size textSize = TextRenderer.MeasureText(Properties.Resources.strMemoryCriticalTitle + Environment.NewLine + Properties.Resources.strMemoryCriticalText,Font);
                _ttMemoryCritical.Show(Properties.Resources.strMemoryCriticalText,this,Width-textSize.Width-60, Height-textSize.Height-40, 4000);
            }
        }

        /// <summary>
        /// Check and display a hint regarding collision detection on first model render
        /// </summary>
        /// <param name="sender">The sender calling that method</param>
        public void CheckCollisionHint(object sender)
        {
            // Asks only when this sender has not declined before and the collision distance limit
            // is on and below 200. A limit of 150 asks; a limit of 200 does not.
            if (!_dicCheckCollisionHint.ContainsKey(sender) && _runtime.UseMaxCollisionDistance && _runtime.MaxCollisionDistance < 200)
            {
                DialogResult? drHint = TemplateMessageBox.ShowDialog(this, Properties.Resources.strCollision,
                                                                     Properties.Resources.strCollisionHint,
                                                                     SystemIcons.Information,
                                                                     MessageBoxButtons.YesNo);

                // A dialog closed without an answer gives null, which is not Yes, so it is
                // recorded like No.
                if (drHint == DialogResult.Yes)
                {
                    // On Yes the sender is not recorded, so the same sender can be asked again
                    // later.
                    OnCollisionItemClick(this, new System.EventArgs());
                }
                else
                {
                    // Declining records the sender, so this sender is not asked again.
                    _dicCheckCollisionHint[sender] = true;
                }
            }
        }

        /// <summary>
        /// Loads all menus and tool bars (applied the user settings)
        /// </summary>
        /// <param name="form"></param>
        public void LoadToolStrips(Form form)
        {
            try
            {
                // The first load uses a key made of a fixed prefix and the revision of this
                // executing assembly. The strips are then moved down, and a second load at 619
                // uses the calling assembly's revision.
                ToolStripManager.LoadSettings(form, "Brightwater_" + Paths.GetAssemblyRevision(Assembly.GetExecutingAssembly()));
                // Move all Toolbars to the bottom because we reversed the locations
                // (Mono's control enumerator throws once a strip leaves the collection; .NET's goes on
                // at the next index, so every second strip moves. This loop does the same on both.)
                Control.ControlCollection tops = _tscMainContainer.TopToolStripPanel.Controls;
                // Count shrinks as strips leave, so with strips A B C D: i=0 moves A, i=1 moves C,
                // and the loop ends with B and D still on top.
                for (int i = 0; i < tops.Count; i++)
                {
                    tops[i].Parent = _tscMainContainer.BottomToolStripPanel;
                }

                // Applies the saved layout for the calling assembly's revision on top of the first
                // load.
                ToolStripManager.LoadSettings(form, "Brightwater_" + Paths.GetAssemblyRevision(Assembly.GetCallingAssembly()));

                // The top panel's strips, taken out to be added again (see below).
                Func<Control[]> takeTops = () =>
                {
                    // The strips are copied before Clear, so callers can add them back in their
                    // original order.
                    Control[] all = new Control[tops.Count];
                    tops.CopyTo(all, 0);
                    tops.Clear();
                    return all;
                };

                // Puts the main menu back as the first strip of the top panel and re-adds the
                // others after it.
                if (_stripMainMenu.Parent != _tscMainContainer.TopToolStripPanel)
                {
                    // (Mono's panel does not grow for a strip added after the others, so the menu
                    // would be cut off below them: it is put back as the first strip.)
                    Control[] others = takeTops();
                    _stripMainMenu.Parent = _tscMainContainer.TopToolStripPanel;
                    tops.AddRange(others);
                }
                // The main menu is forced visible whatever the saved settings say.
                if (!_stripMainMenu.Visible)
                {
                    _stripMainMenu.Visible = true;
                }

                // (A strip parked in the hidden bottom panel still counts itself as shown, so its
                // Toolbars item would hide it at the first click: it is marked hidden.)
                foreach (Control strip in _tscMainContainer.BottomToolStripPanel.Controls)
                    strip.Visible = false;

                // (Mono sizes a tool strip text box by its text, an empty one 0 px wide: the
                // location boxes keep at least their width.)
                foreach (ToolStripTextBox box in new[] { _textEasting, _textNorthing, _textHeight })
                    box.TextBox.MinimumSize = new System.Drawing.Size(box.Width, 0);

                // (Mono's panel places a strip shown later over the others and does not grow for
                // it: the panel's strips are added again, in their order, when one is shown.)
                bool bRearranging = false;
                // The bRearranging guard keeps the handler from running again while it re-adds the
                // strips itself. Hiding a strip is ignored.
                EventHandler onStripShown = (s, e) =>
                {
                    if (bRearranging || !((Control)s).Visible) return;
                    bRearranging = true;
                    tops.AddRange(takeTops());
                    _tscMainContainer.TopToolStripPanel.PerformLayout();
                    bRearranging = false;
                };
                // Only these six strips trigger re-adding; the main menu is not among them.
                foreach (ToolStrip strip in new[] { _stripModel, _stripCamera, _stripDisplay, _stripLocation, _stripTools, _stripLastLocations })
                    strip.VisibleChanged += onStripShown;

                // Records whether the location strip is shown after the saved layout has been
                // applied.
                _bShowLocation = _stripLocation.Visible;
            }
            catch (Exception exc)
            {
                // Any failure is logged and swallowed, which can leave the layout only partly
                // restored.
                LogManager.GetLogger(GetType()).Error(exc.Message, exc);
            }
        }

        /// <summary>
        /// Orient the camera position and direction.
        /// Order of access: 1. jumpId; 2. highlightId; 3. curren camera position
        /// </summary>
        /// <param name="locDestination">Camera position to orient</param>
        /// <param name="locDestinationLookAtTarget">Focus point the camera is looking at</param>
        /// <param name="jumpToId">Zoom and jump to specific GmlObject indentified by this id</param>
        /// <param name="strHighlightId">Highlight GmlObject indentified by this id</param>
        /// <param name="bFly">Exchange the camera positions using flight service</param>
        public void FlyTo(Location locDestination, Location locDestinationLookAtTarget, string jumpToId,
                          string strHighlightId, bool bFly)
        {
            // jumpId and highlightId lastly processed, since the are intended to override predefined camera orientation
            if (Runtime.IsModelLoaded && 
               (!string.IsNullOrEmpty(jumpToId) ||
                !string.IsNullOrEmpty(strHighlightId)))
            {
                // With a loaded model and a jump or highlight id, the id search replaces the
                // camera move. locDestination and the look-at target are then ignored.
                new SearchAndHighlightID(Runtime, Runtime.Model).SearchAndHighlight(jumpToId, 
                                                                                    strHighlightId, 
                                                                                    bFly);
            }
            
            // apply camera location and direction (e.g. the start location)
            else if (_svcFlight == null)
            {
                // A null destination keeps the current position, so only the direction changes,
                // and only if a target is given.
                if (locDestination == null)
                {
                    locDestination = Runtime.Camera.Position;
                }

                Runtime.Camera.Position = locDestination;

                // get direction vector from target (e.g. start view target)
                if (locDestinationLookAtTarget != null)
                {
                    // Direction is the target minus the destination in model coordinates. For
                    // example, destination (0,0,10) and target (100,0,10) give direction
                    // (100,0,0).
                    Runtime.Camera.Direction = locDestinationLookAtTarget.Model - locDestination.Model;
                }
                // Renders at once because this branch changes the camera without animation.
                Runtime.Render();
            }

            // use flight service for fly-over effect
            else
            {
                // With a flight service, a null destination does nothing, even when a look-at
                // target is given.
                if (locDestination != null)
                {
                    // The flight starts from the current camera position and direction and heads
                    // to the destination and its look-at target.
                    _svcFlight.Navigate(Runtime.Camera.Position,
                                        Runtime.Camera.Direction,
                                        locDestination, 
                                        locDestinationLookAtTarget,
                                        true);
                }
            }
        }
    }
}
