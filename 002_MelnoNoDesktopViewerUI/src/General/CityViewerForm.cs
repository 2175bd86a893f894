/*
 * Hosts the city viewer control in the main window and routes model, project and archive requests
 * to it. The constructor restores saved window geometry and stores the start-up request. OnLoad
 * creates the viewer control and subscribes to its events, then OnShown loads the runtime and
 * replays the stored request through ProcessCommandlineArgs, which later pipe calls also use.
 * Requests from the command line, the pipe or drag and drop are sorted by file extension, and a
 * non-file URI is first downloaded on a worker thread while a modal progress dialog blocks. The
 * title bar is rebuilt after every load or close event, and closing lets the viewer refuse before
 * window geometry, state and tool strip layout are saved.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using CityViewer.XML.Settings;
using log4net;

namespace MelnoNo.DesktopViewer.UI.General
{
    /// <summary>
    /// Main window of the viewer; the request fields below hold the start-up arguments until
    /// OnShown can pass them on, because the viewer control only exists after OnLoad.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CityViewerForm : Form
    {
        /// <summary>
        /// Null until OnLoad runs outside design mode, which is why most handlers check it before
        /// use.
        /// </summary>
        private CityViewerControl                   _ctrlViewer;
        /// <summary>
        /// Only handed to the CityViewerControl constructor in OnLoad.
        /// </summary>
        private readonly IDictionary<string, bool>  _dicArgs;
        /// <summary>
        /// Together with the fields up to _strJumpToId, this is the pending request replayed in
        /// OnShown; ProcessCommandlineArgs replaces it for .ccf and .zcf requests.
        /// </summary>
        private Shared.Classes.Location             _locStart;
        private string                              _strModel;
        private Shared.Classes.Location             _locStartLookAtTarget;
        private string                              _strHighlightId;
        private string                              _strJumpToId;
        /// <summary>
        /// Base caption without model or project names; UpdateUi appends those names to it, so it
        /// must be captured before any name is added.
        /// </summary>
        private string                              _strTitle;

        /// <summary>
        /// Nothing in InitializeComponent assigns this container, so Dispose checks it for null
        /// before disposing it.
        /// </summary>
        protected System.ComponentModel.IContainer  components;
        protected ToolStripContentPanel             RenderPanel;
        protected ToolStripPanel                    BottomToolStripPanel;
        protected ToolStripPanel                    TopToolStripPanel;
        protected ToolStripPanel                    RightToolStripPanel;
        protected ToolStripPanel                    LeftToolStripPanel;
        private HelpProvider _hlpProvider;

        /// <summary>
        /// Returns true only when the saved rectangle has a non-negative origin and its right and
        /// bottom edges stay within the primary screen's working-area width and height. For
        /// example, location (1800, 100) with size 300×200 on a 1920-wide area gives 2100 &gt;
        /// 1920, so the result is false and the saved geometry is ignored.
        /// </summary>
        private static bool GeometryIsBizarreLocation(System.Drawing.Point loc, System.Drawing.Size size)
        {
            if (loc.X < 0)
                return false;
            if (loc.Y < 0)
                return false;

            if (loc.X + size.Width > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width)
                return false;
            if (loc.Y + size.Height > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height)
                return false;

            return true;
        }



        /// <summary>
        /// Returns true when both dimensions fit inside the primary working area; a size equal to
        /// the area still passes.
        /// </summary>
        private static bool GeometryIsBizarreSize(System.Drawing.Size size)
        {
            if (size.Height > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height)
                return false;
            if (size.Width > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width)
                return false;

            return true;
        }


        /// <summary>
        /// Only restores the window and stores the request; nothing is loaded here, because the
        /// viewer control is created later in OnLoad.
        /// </summary>
        public CityViewerForm(string strModel, Shared.Classes.Location locStart, Shared.Classes.Location locStartLookAtTarget, 
                              string strJumpToId, string strHighlightId, IDictionary<string, bool> dicArgs)
        {

            // Must run first, so that resources have set Text before _strTitle is captured and so
            // that the icon set below overrides the resource icon.
            this.InitializeComponent();

            try
            {
                // A seasonal icon replaces the resource icon only on the matching day; on other
                // days the icon from resources stays.
                if (Shared.Classes.FancyCalendar.IsChristmas())
                {
                    this.Icon = Properties.Resources.icoHousesXmas;
                }
                else if (Shared.Classes.FancyCalendar.IsNewYear())
                {
                    this.Icon = Properties.Resources.icoHousesNewYear;
                }
                else if (Shared.Classes.FancyCalendar.IsEaster())
                {
                    this.Icon = Properties.Resources.icoHousesEaster;
                }



                // A saved Minimized state matches neither branch, so the designer defaults for
                // position and state are kept.
                if (Properties.Settings.Default.WindowState == FormWindowState.Normal)
                {
                    bool okLocation = GeometryIsBizarreLocation(Properties.Settings.Default.WindowLocation, Properties.Settings.Default.WindowSize);
                    bool okSize = GeometryIsBizarreSize(Properties.Settings.Default.WindowSize);

                    // If either check fails, nothing is applied and the default start position is
                    // used, so a window saved on a larger or removed screen still opens visibly.
                    if (okLocation && okSize)
                    {
                        this.Location = Properties.Settings.Default.WindowLocation;
                        this.Size = Properties.Settings.Default.WindowSize;
                        // Manual is required, otherwise the form's start position would override
                        // the Location set above.
                        this.StartPosition = FormStartPosition.Manual;

                        this.WindowState = FormWindowState.Normal;
                    }
                }
                else if (Properties.Settings.Default.WindowState == FormWindowState.Maximized)
                {
                    // A fixed origin and Manual start position are set before maximizing; the
                    // saved size is not applied in this branch.
                    this.Location = new System.Drawing.Point(100, 100);
                    this.StartPosition = FormStartPosition.Manual;

                    //_Maximized will be shown maximized after this constructor is finished
                    this.WindowState = FormWindowState.Maximized;
                }
            }
            catch (Exception ex)
            {
                // https://stackoverflow.com/questions/1843240/how-to-break-if-debugger-is-attached
                if (Debugger.IsAttached)
                {
                    // Breaks only when a debugger is attached; otherwise the failure is logged and
                    // construction continues with whatever settings were already applied.
                    Debugger.Break();
                }

                LogManager.GetLogger(this.GetType()).Error(ex.Message, ex);
            }

            // Captured here and captured again in OnLoad.
            _strTitle = this.Text;

           // Stored instead of processed now: ProcessCommandlineArgs does nothing while
           // _ctrlViewer is still null.
           _strModel = strModel;
            _locStart = locStart;
            _dicArgs = dicArgs;
            _locStartLookAtTarget = locStartLookAtTarget;
            _strHighlightId = strHighlightId;
            _strJumpToId = strJumpToId;
        }


        /// <summary>
        /// Accepts a model (.ccf, .zcf), a project (.cvp) or a project archive (.zvp, .zip, .7z).
        /// Any other ending, an empty path or a missing viewer control leads to no action. Any
        /// exception is logged and shown in a loading-failed dialog.
        /// </summary>
        public void ProcessCommandlineArgs(string strModel, Shared.Classes.Location locStart, Shared.Classes.Location locStartLookAtTarget, 
                                           string strJumpToId, string strHighlightId)
        {
            // invoked by Pipe and startup

            try
            {
                // Strips the exact prefix, e.g. "cityviewer:x.zcf" becomes "x.zcf", so the
                // extension tests below see the plain path.
                if (!string.IsNullOrEmpty(strModel) && strModel.StartsWith("cityviewer:"))
                {
                    strModel = strModel.Substring("cityviewer:".Length, strModel.Length - "cityviewer:".Length);
                }

                if (_ctrlViewer != null && !string.IsNullOrEmpty(strModel))
                {
                    bool okToProceed = false;

                    if (strModel.EndsWith(".ccf", StringComparison.InvariantCultureIgnoreCase) ||
                        strModel.EndsWith(".zcf", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // With a model already open, the request either targets that same model,
                        // which only moves the camera, or a different one, which needs the user's
                        // consent.
                        if (_ctrlViewer.Runtime.IsModelLoaded)
                        {
                            bool hit = false;

                            try
                            {
                                // Both URLs have "%20" turned into spaces before parsing, so an
                                // encoded and an unencoded form of the same path give equal
                                // AbsoluteUri values. If either string cannot be parsed, hit stays
                                // false and the plain string comparison below decides.
                                Uri one = new Uri(_ctrlViewer.Runtime.Model.Url.Replace("%20", " "));
                                Uri two = new Uri(strModel.Replace("%20", " "));

                                hit = (one.AbsoluteUri == two.AbsoluteUri);
                            }
                            catch (Exception)
                            {
                            }

                            if (hit || _ctrlViewer.Runtime.Model.Url.Equals(strModel))
                            {
                                // The model is not reloaded; the view only flies to the requested
                                // location, target and ids.
                                _ctrlViewer.FlyTo(locStart, locStartLookAtTarget, strJumpToId, strHighlightId, true);
                            }
                            else
                            {

                                // Show dialog, if new city model should be loaded, when new service call is made, but a previous city model is still present.
                                DialogResult? t = Shared.UI.Forms.TemplateMessageBox.ShowDialog(this, Properties.Resources.strOpenNewModelTitle,
                                                                                                     Properties.Resources.strOpenNewModelQuestion,
                                                                                                     System.Drawing.SystemIcons.Question,
                                                                                                     MessageBoxButtons.YesNo);
                                // The dialog result is nullable; only an explicit Yes allows the
                                // load, and No or null keeps the current model.
                                if (t == DialogResult.Yes)
                                {
                                    okToProceed = true;
                                }
                            }
                        }
                        else 
                        {
                            // No model is open, so the requested model loads without asking.
                            okToProceed = true;
                        }

                        
                        // The stored request is replaced whether or not a load follows, including
                        // when the user declined or when only a fly-to was done.
                        _strModel = strModel;
                        _locStart = locStart;
                        _locStartLookAtTarget = locStartLookAtTarget;
                        _strHighlightId = strHighlightId;
                        _strJumpToId = strJumpToId;

                        if (okToProceed)
                        {
                            _ctrlViewer.LoadModel(strModel, locStart, locStartLookAtTarget, strJumpToId, strHighlightId, true);
                        }
                    }
                    else if (strModel.EndsWith(".cvp", StringComparison.InvariantCultureIgnoreCase))
                    {
                        okToProceed = true;

                        // A non-default project must be closed first; if CloseProject returns
                        // false, for example when the user cancels, nothing is loaded.
                        if (!_ctrlViewer.Project.IsDefault)
                        {
                            okToProceed = _ctrlViewer.CloseProject();
                        }
                        
                        if (okToProceed)
                        {
                            // DownloadFile returns the input for a local file and a temp path
                            // after a download, so okToDeleteLater is true only when a downloaded
                            // copy is being loaded.
                            string str = DownloadFile(strModel);
                            bool okToDeleteLater = str != strModel;

                            _ctrlViewer.LoadProject(str, okToDeleteLater, locStart, locStartLookAtTarget, strJumpToId, strHighlightId);
                        } 
                    }
                    else if (strModel.EndsWith(".zvp", StringComparison.InvariantCultureIgnoreCase) ||
                             strModel.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase) ||
                             strModel.EndsWith(".7z",  StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Archives follow the same close-first rule as .cvp projects before
                        // anything is downloaded or extracted.
                        okToProceed = true;

                        if (!_ctrlViewer.Project.IsDefault)
                        {
                            okToProceed = _ctrlViewer.CloseProject();
                        }

                        if (okToProceed)
                        {
                            // The flag is always true in this branch, since the project comes from
                            // the extraction folder.
                            bool okToDeleteLater = true;
                            string strProject = DownloadFile(strModel);

                            // A failed download leaves the result null, so the method stops here
                            // without extracting anything.
                            if (string.IsNullOrEmpty(strProject))
                            {
                                return;
                            }

                            // A single fixed folder is reused; deleting it first means the search
                            // below only finds files from this archive.
                            string strPath = Path.Combine(CityViewer.XML.Tools.RuntimeConstants.ProductTempPath, @"TmpPrj");

                            if (Directory.Exists(strPath))
                            {
                                Shared.Classes.Tools.SaveDeleteDirectory(strPath, true);
                            }

                            Directory.CreateDirectory(strPath);
                            Shared.Classes.CompressionHelper.Extract(strProject, strPath, null);


                            // GetFiles searches only the top level of the extraction folder, and
                            // the first .cvp found is loaded. If the archive has none, nothing
                            // happens and no message is shown.
                            string[] files = Directory.GetFiles(strPath, "*.cvp");

                            if (files.Length > 0)
                            {
                                _ctrlViewer.LoadProject(files[0], okToDeleteLater, locStart, locStartLookAtTarget, strJumpToId, strHighlightId);
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Logged first, then the same failure is shown to the user with the exception
                // message appended.
                LogManager.GetLogger(this.GetType()).Error(err.Message, err);
                Shared.UI.Forms.TemplateMessageBox.ShowDialog(this, Properties.Resources.strLoadingFailedTitle,
                    Properties.Resources.strLoadingFailedMessage + Environment.NewLine + Environment.NewLine + err.Message, err);
            }
        }


        /// <summary>
        /// Runs on the worker thread started by DownloadFile. Slot 0 of the object array holds the
        /// URL, slot 1 the progress form and slot 2 the result, which gets the temp path only after
        /// the full copy; on any failure, or if the thread is aborted, slot 2 stays null.
        /// </summary>
        private void Download(object o)
        {
            object[] oa = (object[])o;
            string strFile = oa[0].ToString();
            Shared.UI.Forms.DownloadProgressForm f = (Shared.UI.Forms.DownloadProgressForm)oa[1];

            try
            {
                System.Net.WebResponse response = Shared.ProxyClient.XML.ProxySettings.GetInstance().GetWebRequest(strFile).GetResponse();

                using (Stream responseStream = response.GetResponseStream())
                {
                    string strFileName = Path.GetFileName(strFile.Replace('/', '\\'));
                    string strTempFile = Path.Combine(CityViewer.XML.Tools.RuntimeConstants.ProductTempPath, strFileName);

                    // FileMode.Create overwrites a file of the same name left in the temp path by
                    // an earlier download.
                    using (FileStream fs = new FileStream(strTempFile, FileMode.Create))
                    {
                        f.Download(responseStream, (int)response.ContentLength, fs);
                    }

                    // Written only after the file stream is closed, so the caller never gets a
                    // path to a partly written file.
                    oa[2] = strTempFile;
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // The error is logged and shown, and slot 2 stays null, so the caller sees the
                // failure as a null result.
                LogManager.GetLogger(this.GetType()).Error(ex.Message, ex);

                Shared.UI.Forms.TemplateMessageBox.ShowDialog(this, Properties.Resources.strLoadingFailedTitle,
                    Properties.Resources.strLoadingFailedMessage + Environment.NewLine + Environment.NewLine + ex.Message, ex);
            }
            finally
            {
                // The form is closed in every outcome, which ends the modal ShowDialog in
                // DownloadFile and lets it read the result.
                f.Close();
            }
        }


        /// <summary>
        /// Returns local file URIs unchanged and downloads anything else to the temp path,
        /// returning null if that download fails. A string that cannot be parsed as an absolute URI
        /// makes new Uri throw, and the input is returned after a warning.
        /// </summary>
        private string DownloadFile(string file)
        {
            try
            {
                Uri uri = new Uri(file);

                if (!uri.IsFile)
                {
                    Shared.UI.Forms.DownloadProgressForm f = new Shared.UI.Forms.DownloadProgressForm(string.Format(Properties.Resources.strDownloading, Path.GetFileNameWithoutExtension(file)), ProgressBarStyle.Marquee, true);

                    System.Threading.Thread t = new System.Threading.Thread(Download);
                    // The progress form is given the worker thread.
                    f.ClosingThread = t;

                    // This array is the only channel between the threads: Download fills index 2,
                    // and it is read here only after the dialog has closed.
                    object[] oa = { file, f, null };
                    t.Start(oa);

                    // Blocks this method until Download's finally block closes the form.
                    f.ShowDialog();

                    return (string)oa[2];
                }

                return file;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn("Failed to download project file: " + file, ex);

                return file;
            }
        }


        /// <summary>
        /// Builds the caption from _strTitle. With project "P" and model "M" it gives "Title - P
        /// (M)", with only a model "Title - M", with only a project "Title - P", and with neither
        /// just "Title". While the runtime is null, the caption is left unchanged.
        /// </summary>
        private void UpdateUi()
        {
            if (_ctrlViewer != null && _ctrlViewer.Runtime != null)
            {
                if ((_ctrlViewer.Project != null && !_ctrlViewer.Project.IsDefault) || _ctrlViewer.Runtime.IsModelLoaded)
                {

                    string strModel = "";
                    string strProject = "";

                    if (_ctrlViewer.Runtime.IsModelLoaded)
                    {
                        strModel = _ctrlViewer.Runtime.Model.ModelName;
                    }

                    if (_ctrlViewer.Project != null && !_ctrlViewer.Project.IsDefault)
                    {
                        strProject = _ctrlViewer.Project.Name;
                    }

                    if (!string.IsNullOrEmpty(strProject))
                    {
                        this.Text = _strTitle + " - " + strProject + (string.IsNullOrEmpty(strModel) ? "" : " (" + strModel + ")");
                    }
                    else
                    {
                        this.Text = _strTitle + " - " + strModel;
                    }
                }
                else
                {
                    this.Text = _strTitle;
                }
            }
        }


        /// <summary>
        /// Skipped in the designer. The control is added before LoadToolStrips so the tool strips
        /// can be placed around it, and the title is captured again after resources and settings
        /// have been applied.
        /// </summary>
        protected virtual void OnLoad(object sender, EventArgs e)
        {
            if (!Shared.Classes.Tools.IsDesignMode(this))
            {
                _ctrlViewer = new CityViewerControl(this, _dicArgs);
                _ctrlViewer.Dock = DockStyle.Fill;
                Controls.Add(_ctrlViewer);

                _strTitle = Text;

                _ctrlViewer.LoadToolStrips(this);
                UpdateUi();

                // Subscribed after the first UpdateUi; every load or close event from now on
                // refreshes the caption.
                _ctrlViewer.ModelLoadingFailed += OnModelLoadingFailed;
                _ctrlViewer.ModelLoaded += OnModelLoaded;
                _ctrlViewer.ModelClosed += OnModelClosed;
                _ctrlViewer.ProjectLoaded += OnProjectLoaded;
                _ctrlViewer.ProjectClosed += OnProjectClosed;
            }
        }


        /// <summary>
        /// Only the one message and the two command values tested here start a timer, and only once
        /// the runtime exists; each match creates its own timer. The message is always passed on to
        /// the base handler afterwards.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // http://www.codeproject.com/Articles/170605/C-Snippets

            if (m.Msg == 0x112)
            {
                int command = (int)m.WParam;

                if (command == 0xF030 || command == 0xF120)
                {
                    if (_ctrlViewer != null && _ctrlViewer.Runtime != null)
                    {
                        // Fires one second later so the render happens after the window has taken
                        // its new size.
                        Timer timer = new Timer { Interval = 1000 };
                        timer.Tick += TOnTick;
                        timer.Start();
                    }
                }
            }

            base.WndProc(ref m);
        }


        /// <summary>
        /// A one-shot timer: it unsubscribes and disposes itself so that each timer renders exactly
        /// once.
        /// </summary>
        private void TOnTick(object sender, EventArgs eventArgs)
        {
            Timer timer = (Timer)sender;
            timer.Tick -= TOnTick;
            timer.Dispose();

            if (_ctrlViewer != null && _ctrlViewer.Runtime != null)
            {
                _ctrlViewer.Runtime.Render();
            }
        }


        /// <summary>
        /// A close requested through Application.Exit is always cancelled. For other reasons, the
        /// viewer may refuse, and a refused close cancels before any settings are saved.
        /// </summary>
        protected virtual void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.ApplicationExitCall)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                e.Cancel = true;
                return;
            }
            
            try
            {
                if (_ctrlViewer != null && _ctrlViewer.Runtime != null)
                {
                    // A non-default project is closed; otherwise the model is closed. Either call
                    // returning false keeps the window open.
                    if (!_ctrlViewer.Project.IsDefault)
                    {
                        if (!_ctrlViewer.CloseProject())
                        {
                            e.Cancel = true;
                            return;
                        }
                    }
                    else
                    {
                        if (!_ctrlViewer.CloseModel(true))
                        {
                            e.Cancel = true;
                            return;
                        }
                    }
                }

                // In Normal state the live bounds are saved; otherwise RestoreBounds is saved, so
                // the constructor's screen checks see the normal-size rectangle at the next start.
                if (WindowState == FormWindowState.Normal)
                {
                    Properties.Settings.Default.WindowLocation = Location;
                    Properties.Settings.Default.WindowSize = Size;
                }
                else
                {
                    Properties.Settings.Default.WindowLocation = new System.Drawing.Point(RestoreBounds.Left, RestoreBounds.Top);
                    Properties.Settings.Default.WindowSize = RestoreBounds.Size;
                }

                // A saved Minimized state is stored as well, though the constructor restores
                // neither location nor size for it.
                Properties.Settings.Default.WindowState = WindowState;
                Properties.Settings.Default.Save();

                // The key includes the assembly revision, so each build stores its tool strip
                // layout under its own key.
                ToolStripManager.SaveSettings(this, "Brightwater_" + Shared.Assembly.Paths.GetAssemblyRevision(System.Reflection.Assembly.GetExecutingAssembly()));
                
                if (_ctrlViewer != null)
                {
                    // Disposed before the Spatialite cleanup, which pairs with the Init call in
                    // OnShown.
                    _ctrlViewer.Dispose();
                }
                System.Data.SQLite.Spatialite.Cleanup();
            }
            catch (Exception ex)
            {
                // https://stackoverflow.com/questions/1843240/how-to-break-if-debugger-is-attached
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                // Logged only; e.Cancel is not set here, so the form still closes after a failure
                // in saving or cleanup.
                LogManager.GetLogger(this.GetType()).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Last observed window state, so that OnWindowStateChanged renders on a change of state
        /// and not on every resize.
        /// </summary>
        private FormWindowState _oldWindowState;

        /// <summary>
        /// Wired to both Resize and SizeChanged. It renders only when the form enters Normal or
        /// Maximized from a different state, e.g. when restored from Minimized; resizing while
        /// staying Normal does not render.
        /// </summary>
        private void OnWindowStateChanged(object sender, EventArgs e)
        {
            if (_ctrlViewer == null || _ctrlViewer.Runtime == null)
            {
                return;
            }

            if (WindowState == FormWindowState.Normal || WindowState == FormWindowState.Maximized)
            {
                if (_oldWindowState != WindowState)
                {
                    _ctrlViewer.Runtime.Render();
                }
            }

            _oldWindowState = WindowState;
        }

        private void OnResizeBegin(object sender, EventArgs e)
        {
            if (_ctrlViewer == null || _ctrlViewer.Runtime == null)
            {
                return;
            }

            // Set for the length of a user drag-resize and cleared again in OnResizeEnd.
            _ctrlViewer.Runtime.ResizingRenderControl = true;
        }

        private void OnResizeEnd(object sender, EventArgs e)
        {
            if (_ctrlViewer == null || _ctrlViewer.Runtime == null)
            {
                return;
            }

            _ctrlViewer.Runtime.ResizingRenderControl = false;
        }

        /// <summary>
        /// Sets Link for a single dropped file or a text value ending in .ccf, .zcf or .cvp, and
        /// None otherwise. File drops are also refused while the runtime cache is busy. Archive
        /// types accepted by ProcessCommandlineArgs are not accepted by drag and drop.
        /// </summary>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            string str = null;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                Array aStrings = (Array)e.Data.GetData(DataFormats.FileDrop);

                if (aStrings != null && aStrings.Length == 1 && _ctrlViewer.Runtime != null)
                {
                    if (!_ctrlViewer.Runtime.IsCacheBusy)
                    {
                        str = aStrings.GetValue(0).ToString().ToLower();
                    }
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.Text))
            {
                object dataObj = e.Data.GetData(DataFormats.Text);

                if (dataObj != null)
                {
                    str = dataObj.ToString();
                }
            }

            if (str != null)
            {
                if (str.EndsWith(".ccf", StringComparison.InvariantCultureIgnoreCase) ||
                    str.EndsWith(".zcf", StringComparison.InvariantCultureIgnoreCase) ||
                    str.EndsWith(".cvp", StringComparison.InvariantCultureIgnoreCase))
                {
                    e.Effect = DragDropEffects.Link;
                    return;
                }
            }

            e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Repeats the extension routing of OnDragEnter and loads the path directly, without
        /// downloading or the cityviewer: prefix handling; for a file drop only the first entry is
        /// used.
        /// </summary>
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            string str = null;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                str = ((Array)e.Data.GetData(DataFormats.FileDrop)).GetValue(0).ToString();
            }
            else if (e.Data.GetDataPresent(DataFormats.Text))
            {
                object dataObj = e.Data.GetData(DataFormats.Text);

                if (dataObj != null)
                {
                    str = dataObj.ToString();
                }
            }

            if (str != null)
            {
                if (str.EndsWith(".ccf", StringComparison.InvariantCultureIgnoreCase) ||
                    str.EndsWith(".zcf", StringComparison.InvariantCultureIgnoreCase))
                {
                    // A model drop is ignored while the cache is busy.
                    if (!_ctrlViewer.Runtime.IsCacheBusy)
                    {
                        // The check on the dropped model path stops the load. The message has
                        // "%%%" replaced by the path and literal "\n" sequences turned into line
                        // breaks.
                        if (CityViewerControl.CheckOpenTemporaryZcf(str))
                        {
                            string strMsg = Properties.Resources.strLoadingFailedTip.Replace("%%%", str).Replace("\\n", Environment.NewLine);

                            Shared.UI.Forms.TemplateMessageBox.ShowDialog(this, Properties.Resources.strLoadingFailedTitle,
                                                                               strMsg, System.Drawing.SystemIcons.Information,
                                                                               MessageBoxButtons.OK);
                            return;
                        }
                        
                        // The open model is closed first; a refused close leaves it open and skips
                        // the load.
                        if (_ctrlViewer.Runtime.IsModelLoaded)
                        {
                            if (!_ctrlViewer.CloseModel(true))
                            {
                                return;
                            }
                        }

                        _ctrlViewer.LoadModel(str, null, null, null, null, true);
                    }
                }
                else if (str.EndsWith(".cvp", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!_ctrlViewer.Project.IsDefault)
                    {
                        if (!_ctrlViewer.CloseProject())
                        {
                            return;
                        }
                    }

                    // The dropped file is not a temporary copy, so false is passed.
                    _ctrlViewer.LoadProject(str, false, null, null, null, null);
                }
            }
        }

        /// <summary>
        /// Each activation runs the memory check and re-renders the scene.
        /// </summary>
        protected virtual void OnActivated(object sender, EventArgs e)
        {
            if (_ctrlViewer != null)
            {
                _ctrlViewer.CheckMemoryCritical();

                if (_ctrlViewer.Runtime != null)
                {
                    _ctrlViewer.Runtime.Render();
                }
            }
        }

        /// <summary>
        /// Order matters: the runtime and Spatialite must be ready before the stored request is
        /// replayed, and only then is the form enabled.
        /// </summary>
        protected virtual void OnShown(object sender, EventArgs e)
        {
            if (Shared.Classes.Tools.IsDesignMode(this)) return;

            try
            {
                _ctrlViewer.LoadRuntime();
                System.Data.SQLite.Spatialite.Init(0);

                ProcessCommandlineArgs(_strModel, _locStart, _locStartLookAtTarget, _strJumpToId, _strHighlightId);

                Enabled = true;

                // The changelog opens when the stored version is empty or differs from Version +
                // "_" + Build (version 3.1 with build 42 gives "3.1_42"); otherwise the tips
                // dialog opens if it is enabled.
                if (string.IsNullOrEmpty(ViewerSettings.GetDefaultInstance().CurrentVersion) || 
                    !ViewerSettings.GetDefaultInstance().CurrentVersion.Equals(_ctrlViewer.Version + "_" + _ctrlViewer.Build))
                {
                    new Shared.UI.Forms.ChangelogForm().Show(this);
                }
                else
                {
                    if (ViewerSettings.GetDefaultInstance().ShowTipsOnStartup)
                    {
                        new TipsForm().ShowDialog(this);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any start-up failure is logged and shown in a dialog: an InitializeException
                // gets its own form and other exceptions the generic one. OK on either offers the
                // feedback form, and the window then closes through OnFormClosing.
                LogManager.GetLogger(this.GetType()).Error(ex.Message, ex);

                if (ex is MelnoNo.BasicRuntime.Exceptions.InitializeException)
                {
                    if (new Popups.InitializationErrorForm((MelnoNo.BasicRuntime.Exceptions.InitializeException)ex).ShowDialog(this) == DialogResult.OK)
                    {
                        new Shared.FeedbackClient.Forms.FeedbackForm(_ctrlViewer.Product, _ctrlViewer.Version, _ctrlViewer.Build, true, ex).ShowDialog(this);
                    }
                }
                else
                {
                    if (new Shared.FeedbackClient.Forms.ExceptionForm(ex).ShowDialog(this) == DialogResult.OK)
                    {
                        new Shared.FeedbackClient.Forms.FeedbackForm(_ctrlViewer.Product, _ctrlViewer.Version, _ctrlViewer.Build, true, ex).ShowDialog(this);
                    }
                }

                Close();
            }
        }

        /// <summary>
        /// Together with the four handlers below, this only refreshes the caption.
        /// </summary>
        private void OnProjectClosed(object sender, System.EventArgs e)
        {
            UpdateUi();
        }

        private void OnProjectLoaded(object sender, Shared.Classes.EventArgs<CityViewer.XML.Projects.CityViewerProject> e)
        {
            UpdateUi();
        }

        private void OnModelLoaded(object sender, Shared.Classes.EventArgs<MelnoNo.BasicRuntime.CCF.CityModel> e)
        {
            UpdateUi();
        }

        private void OnModelLoadingFailed(object sender, Shared.Classes.EventArgs<Exception> e)
        {
            UpdateUi();
        }

        private void OnModelClosed(object sender, EventArgs e)
        {
            UpdateUi();
        }



        /// <summary>
        /// Disposes the designer container when present; the viewer control itself is disposed in
        /// OnFormClosing.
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
        /// Besides layout, this wires all the form's event handlers: Resize and SizeChanged both go
        /// to OnWindowStateChanged, and AllowDrop enables the drag handlers.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        protected void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CityViewerForm));
            this.BottomToolStripPanel = new System.Windows.Forms.ToolStripPanel();
            this.TopToolStripPanel = new System.Windows.Forms.ToolStripPanel();
            this.RightToolStripPanel = new System.Windows.Forms.ToolStripPanel();
            this.LeftToolStripPanel = new System.Windows.Forms.ToolStripPanel();
            this.RenderPanel = new System.Windows.Forms.ToolStripContentPanel();
            this._hlpProvider = new System.Windows.Forms.HelpProvider();
            this.SuspendLayout();
            // 
            // BottomToolStripPanel
            // 
            resources.ApplyResources(this.BottomToolStripPanel, "BottomToolStripPanel");
            this.BottomToolStripPanel.Name = "BottomToolStripPanel";
            this.BottomToolStripPanel.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.BottomToolStripPanel.RowMargin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            // 
            // TopToolStripPanel
            // 
            resources.ApplyResources(this.TopToolStripPanel, "TopToolStripPanel");
            this.TopToolStripPanel.Name = "TopToolStripPanel";
            this.TopToolStripPanel.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.TopToolStripPanel.RowMargin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            // 
            // RightToolStripPanel
            // 
            resources.ApplyResources(this.RightToolStripPanel, "RightToolStripPanel");
            this.RightToolStripPanel.Name = "RightToolStripPanel";
            this.RightToolStripPanel.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.RightToolStripPanel.RowMargin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            // 
            // LeftToolStripPanel
            // 
            resources.ApplyResources(this.LeftToolStripPanel, "LeftToolStripPanel");
            this.LeftToolStripPanel.Name = "LeftToolStripPanel";
            this.LeftToolStripPanel.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.LeftToolStripPanel.RowMargin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            // 
            // RenderPanel
            // 
            resources.ApplyResources(this.RenderPanel, "RenderPanel");
            // 
            // _hlpProvider
            // 
            resources.ApplyResources(this._hlpProvider, "_hlpProvider");
            // 
            // CityViewerForm
            // 
            this.AllowDrop = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.KeyPreview = true;
            this.Name = "CityViewerForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Activated += new System.EventHandler(this.OnActivated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.Load += new System.EventHandler(this.OnLoad);
            this.Shown += new System.EventHandler(this.OnShown);
            this.Resize += new System.EventHandler(this.OnWindowStateChanged);
            this.SizeChanged += new System.EventHandler(this.OnWindowStateChanged);
            this.ResizeBegin += new System.EventHandler(this.OnResizeBegin);
            this.ResizeEnd += new System.EventHandler(this.OnResizeEnd);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
