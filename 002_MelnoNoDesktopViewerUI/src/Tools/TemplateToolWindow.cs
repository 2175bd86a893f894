/*
 * Base dock window for the viewer's tools: it lays out a header (title, description, icon), a
 * content panel that subclasses fill and a status strip with a marquee progress bar, and it
 * follows the viewer's model-loaded and model-closed events to run InitializeUi or ResetUi on the
 * UI thread. Dirty tracking works from a baseline: SetCheckDirtyingSettings stores a clone of the
 * settings, and IsDirty compares the current Settings against it through CheckDirtying, but only
 * while a non-default project is open. Project, the saving flags and GetProjectPath are static, so
 * every tool window shares them.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using MelnoNo.BasicRuntime.CCF;
using MelnoNo.DesktopViewer.UI.General;

using log4net;

using Shared.Classes;
using Shared.UI.Forms;

using WeifenLuo.WinFormsUI.Docking;

// ReSharper disable InconsistentNaming

namespace MelnoNo.DesktopViewer.UI.Tools
{
    [ComVisible(false)]
    internal partial class TemplateToolWindow : DockContent
    {
        internal enum ToolCategory
        {
            Hidden,

            Misc,

            AnalysisSimulation,

            Visualization,

            Presentation,

            SearchInformation,

            Invalid
        }

        #region FIELDS

        /// <summary>
        /// Balloon tip for the progress bar; null when neither a title nor a text was given, and
        /// ShowProgressBar then shows no tip.
        /// </summary>
        private ToolTip _ttProgress;

        /// <summary>
        /// Set only by the protected constructor; InitializeUi and ResetUi read
        /// _ctrlViewer.Runtime, so a concrete tool must be built through that constructor.
        /// </summary>
        protected readonly CityViewerControl _ctrlViewer;

        /// <summary>
        /// Baseline for dirty checks; while it is null, CheckDirtying never marks the window dirty.
        /// </summary>
        private CityViewer.XML.Tools.ToolSettings _ToolSettings;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// The window's font look, as the designer code of some tools sets it; it applies to the
        /// window when it changes.
        /// </summary>
        protected DevExpress.Utils.AppearanceObject Appearance
        {
            get
            {
                // Created on first access; each later change to the appearance object is applied
                // to this window at once.
                if (_appearance == null)
                {
                    _appearance = new DevExpress.Utils.AppearanceObject();
                    _appearance.Changed += (s, e) => _appearance.ApplyTo(this);
                }
                return _appearance;
            }
        }

        private DevExpress.Utils.AppearanceObject _appearance;

        /// <summary>
        /// GetProjectPath reads this project whenever no save path is set or the previous path is
        /// forced, so it must be assigned before then.
        /// </summary>
        internal static CityViewer.XML.Projects.CityViewerProject Project { get; set; }
        public static bool CurrentlySavingProject { get; set; }
        public static string CurrentlySavinProjectPath { get; set; }

        /// <summary>
        /// Builds the data folder next to the project file, e.g. save path "C:\proj\city.xml" while
        /// saving gives "C:\proj\city_CityViewerProjectData_saving". Forcing the previous path
        /// takes Project.Filename and Project.Name instead and never adds the suffix.
        /// </summary>
        public static string GetProjectPath(bool bForcePreviousProjectPath = false)
        {
            string projectName;
            string projectPath = CurrentlySavinProjectPath;
            if (projectPath == null || bForcePreviousProjectPath)
            {
                projectPath = Project.Filename;
                projectName = Project.Name;
            }
            else
            {
                projectName = Path.GetFileNameWithoutExtension(projectPath);
            }

            string folder = Path.Combine(Path.GetDirectoryName(projectPath), String.Format("{0}_CityViewerProjectData", projectName));

            if (CurrentlySavingProject && !bForcePreviousProjectPath)
            {
                folder += "_saving";
            }

            return folder;
        }

        [Category("Appearance")]
        [DefaultValue(null)]
        [Browsable(true)]
        public string Description { get; set; }

        /// <summary>
        /// Subclasses override this to return their current settings; IsDirty reads it on every
        /// call, so any work a getter does runs then too.
        /// </summary>
        protected internal virtual CityViewer.XML.Tools.ToolSettings Settings { get; set; }

        /// <summary>
        /// Assigned only by the protected constructor; a window built with the parameterless
        /// constructor keeps Hidden, the enum's default value.
        /// </summary>
        [Category("Appearance")]
        [Browsable(true)]
        protected internal ToolCategory Category { get; private set; }

        public bool IsDirty
        {
            get
            {
                CityViewer.XML.Tools.ToolSettings settings = Settings;
                // Once Dirty is true it stays true, because only ResetDirtyFlag,
                // SetCheckDirtyingSettings and OnModelClosed clear it.
                if (Project != null && !Project.IsDefault && !Dirty)
                {
                    CheckDirtying(settings);
                }

                return Dirty;
            }
        }
        /// <summary>
        /// Also drops the baseline, so the window cannot become dirty again until
        /// SetCheckDirtyingSettings supplies a new one.
        /// </summary>
        public void ResetDirtyFlag()
        {
            Dirty = false;
            _ToolSettings = null;
        }
        protected bool Dirty { get; set; }

        public new bool InvokeRequired
        {
            get
            {
                // ReSharper disable once UnusedVariable
                bool handleCreated = IsHandleCreated;
                return base.InvokeRequired;
            }
        }

        #endregion
        #region construction

        /// <summary>
        /// Leaves _ctrlViewer null and subscribes to no viewer events.
        /// </summary>
        public TemplateToolWindow()
        {
            InitializeComponent();
            Dirty = false;
        }

        /// <summary>
        /// Chained after this(), so _tspProgress already exists when the tooltip is set up.
        /// </summary>
        private TemplateToolWindow(string strToolTipTitle, string strToolTipText)
            : this()
        {
            SetProgressToolTipText(strToolTipTitle, strToolTipText);
        }

        /// <summary>
        /// Runs InitializeComponent, then the progress tooltip setup, then stores the viewer and
        /// category and subscribes to its model events.
        /// </summary>
        protected TemplateToolWindow(CityViewerControl ctrlViewer, ToolCategory category, string strToolTipTitle = null, string strToolTipText = null)
            : this(strToolTipTitle, strToolTipText)
        {
            _ctrlViewer = ctrlViewer;
            Category = category;

            _ctrlViewer.ModelLoaded += OnModelLoaded;
            _ctrlViewer.ModelClosed += OnModelClosed;
        }

        #endregion

        #region public methods and event handlers

        /// <summary>
        /// From another thread the call is queued with BeginInvoke and returns at once. If either
        /// the title or the text is non-empty, a new tooltip replaces the old one and the text goes
        /// onto the progress item, where ShowProgressBar reads it; if both are empty, progress tips
        /// are turned off.
        /// </summary>
        protected void SetProgressToolTipText(string strToolTipTitle, string strToolTipText)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() =>
                {
                    SetProgressToolTipText(strToolTipTitle, strToolTipText); return;
                }));
                return;
            }

            if (!String.IsNullOrEmpty(strToolTipTitle) || !String.IsNullOrEmpty(strToolTipText))
            {
                _ttProgress = new ToolTip
                {
                    UseAnimation = true,
                    UseFading = true,
                    ToolTipTitle = strToolTipTitle,
                    ToolTipIcon = ToolTipIcon.Info
                };
                _ttProgress.SetToolTip(_tspProgress.Control, _tspProgress.ToolTipText);

                _tspProgress.ToolTipText = strToolTipText;
            }
            else
            {
                _ttProgress = null;
                _tspProgress.ToolTipText = null;
            }
        }

        /// <summary>
        /// Does nothing before the handle exists; in browser mode it only toggles visibility.
        /// Showing pops the tip for 4000 ms at the item's top-left; hiding removes it only when
        /// bForceToolTipHide is true.
        /// </summary>
        protected void ShowProgressBar(bool bShow, bool bForceToolTipHide = true)
        {
            if (!IsHandleCreated)
                return;

            _tspProgress.Visible = bShow;
            if (CityViewer.XML.Tools.RuntimeConstants.IsInBrowserMode)
                return;

            if (_ttProgress != null)
            {
                if (bShow)
                {
                    _ttProgress.Show(_tspProgress.ToolTipText, _tspProgress.Control, 0, 0, 4000);
                }
                else if (bForceToolTipHide)
                {
                    _ttProgress.Hide(_tspProgress.Control);
                }
            }
        }

        /// <summary>
        /// The base tool has nothing to save and always reports OK.
        /// </summary>
        protected internal virtual DialogResult SaveSettings(bool bSavingProject)
        {
            return DialogResult.OK;
        }

        #endregion
        #region protected methods and event handlers

        /// <summary>
        /// Invoke waits, so the UI is initialised before the handler returns; without a handle,
        /// OnHandleCreated runs InitializeUi later instead.
        /// </summary>
        protected virtual void OnModelLoaded(object sender, EventArgs<CityModel> e)
        {
            if (IsHandleCreated)
            {
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(InitializeUi));
                }
                else
                {
                    InitializeUi();
                }
            }
        }

        /// <summary>
        /// The baseline and the flag are cleared even when no handle exists, so a closed model
        /// never leaves the window dirty.
        /// </summary>
        protected virtual void OnModelClosed(object sender, EventArgs e)
        {
            if (IsHandleCreated)
            {
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(ResetUi));
                }
                else
                {
                    ResetUi();
                }
            }

            SetCheckDirtyingSettings(null);
            Dirty = false;
        }

        protected virtual void InitializeUi()
        {
            // defines whether or not the UI can be activated
            Enabled = _ctrlViewer.Runtime != null && _ctrlViewer.Runtime.IsModelLoaded;
        }

        protected virtual void ResetUi()
        {
            // en-/disable all UI elements when closing a model
            Enabled = _ctrlViewer.Runtime != null && _ctrlViewer.Runtime.IsModelLoaded;
        }

        /// <summary>
        /// Covers a model that was loaded before the handle existed, since OnModelLoaded skips that
        /// case; errors are logged and shown instead of passed on, and design mode is skipped.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (!Shared.Classes.Tools.IsDesignMode(this))
            {
                try
                {
                    InitializeUi();
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                    TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Copies the window text and Description into the header.
            _lblTitle.Text = Text;
            _lblDescription.Text = Description;

            // Create ToolTips
            ToolTip tt = new ToolTip();

            // Set up the ToolTip text for the description label.
            tt.SetToolTip(_lblDescription, _lblDescription.Text);

            if (Icon != null)
            {
                _pbImage.Image = Icon.ToBitmap();
            }
        }

        /// <summary>
        /// Compares with ToolSettings.Equals; with no baseline nothing changes.
        /// </summary>
        protected virtual void CheckDirtying(CityViewer.XML.Tools.ToolSettings settings)
        {
            if (_ToolSettings != null && !_ToolSettings.Equals(settings))
                Dirty = true;
        }

        /// <summary>
        /// The clone matters because a subclass getter may write control values into the same
        /// settings object it returns; without a copy, the baseline would always equal the current
        /// settings.
        /// </summary>
        protected virtual void SetCheckDirtyingSettings(CityViewer.XML.Tools.ToolSettings settings)
        {
            Dirty = false;

            if (settings != null)
            {
                _ToolSettings = settings.Clone();
            }
            else
            {
                _ToolSettings = null;
            }
        }

        #endregion
        #region public NEW methods and event handlers

        /// <summary>
        /// Empty hook for subclasses; the base does nothing after saving.
        /// </summary>
        public virtual void DoneSaving()
        {
            
        }

        public virtual void BeforeMoveDirectory(string strDirectory, string moveBackPath)
        {
            
        }
        #endregion
    }
}
