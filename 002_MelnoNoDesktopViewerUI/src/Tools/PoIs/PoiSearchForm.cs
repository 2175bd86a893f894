/*
 * Hosts a dockable tool window that lists the points of interest (PoIs) of a loaded city model in
 * a category tree, shows the selected PoI's description as HTML and moves the camera to a PoI on
 * double-click. When a model loads, the form activates the highlighting, flight and PoI services,
 * subscribes to the PoI service's DataFetched and PoiOverlayLoaded events, and replays data and
 * overlays that already exist so nothing fired before subscribing is lost. PoIs that have no
 * overlay of their own are drawn as instances of one shared billboard, while PoIs that do have
 * overlays are matched to those overlays through a "category|name" or "category|position" key.
 * Both event handlers share the two overlay dictionaries and the billboard under lock(this).
 * Typing in the search box replaces the tree with asynchronous search results, and closing the
 * model unsubscribes and drops all of this state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Billboards;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Semantic;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.DesktopViewer.UI.General;
using CityViewer.XML.Tools;
using log4net;
using Shared.Classes;
using Shared.Semantic;
using Shared.UI.Controls;
using Shared.UI.Forms;
using SlimMath;
using WeifenLuo.WinFormsUI.Docking;
using CCF = MelnoNo.BasicRuntime.CCF;
using CCF3 = Shared.CCF3;
using Domain = MelnoNo.BasicRuntime.Domain;
using DataException = System.Data.DataException;
using Resources = MelnoNo.DesktopViewer.Properties.Resources;

namespace MelnoNo.DesktopViewer.UI.Tools.PoIs
{
    [ComVisible(false)]
    internal partial class PoiSearchForm : TemplateToolWindow
    {
        #region Properties

        /// <summary>
        /// Returns the tool's persisted settings, and setting it registers the new object so that
        /// later value changes mark the settings as modified.
        /// </summary>
        protected internal override ToolSettings Settings
        {
            get
            {
                // The checkbox's state is copied into the settings only once the window handle
                // exists; before that, InitializeUi has not yet loaded the checkbox from the
                // settings, and copying it would overwrite the stored value.
                if (IsHandleCreated)
                    _settings.ShowMarkers = _cbShowMarkers.Checked;

                return _settings;
            }
            set
            {
                // The 'as' cast leaves _settings null when the value is not a PoiSettings.
                _settings = value as PoiSettings;

                // don't forget: register type and properties of settings for dirtying (i.e. marking as modified) on change of setting values
                SetCheckDirtyingSettings(_settings);
            }
        }
        #endregion


        #region Class fields

        /// <summary>
        /// Status-strip label whose lock icon and tooltip show whether PoI data could be loaded for
        /// the current model.
        /// </summary>
        private readonly ToolStripLabel _tslPois;
        /// <summary>
        /// Shared billboard that holds one instance per PoI drawn without its own overlay. It is
        /// created in OnDataFetched and removed in OnModelClosed.
        /// </summary>
        private Billboard _bbPois;
        /// <summary>
        /// Every PoI overlay received so far, keyed by GetMarkerIdentifier(Overlay). It is used to
        /// tag overlays with their search result and to toggle all of them with the show-markers
        /// checkbox.
        /// </summary>
        private Dictionary<string, Overlay> _dicAllPoiOverlays;

        /// <summary>
        /// Overlays that arrived while _bbPois did not exist yet. OnDataFetched takes an entry out
        /// of this map when it matches a search result, so that no billboard instance is added for
        /// that PoI.
        /// </summary>
        private Dictionary<string, Overlay> _dicPendingPoiOverlays;
        private HighlightingService.HighlightingContext _highlightingContext;
        private PoiSettings _settings;
        private FlightService _svcFlight;
        private HighlightingService _svcHighlighting;
        private PoiService _svcPoI;
        #endregion


        /// <summary>
        /// Creates an Poi's tree form.
        /// </summary>
        /// <param name="ctrlViewer">the Viewer control to work with</param>
        internal PoiSearchForm(CityViewerControl ctrlViewer)
            : base(
                ctrlViewer, ToolCategory.SearchInformation, Resources.strDownloadingTipTitle,
                Resources.strDownloadingTipText)
        {
            // The designer controls must exist before the image list and the status label below
            // are attached to them.
            InitializeComponent();

            // Default settings keyed by the form's full type name, used until the Settings setter
            // replaces them.
            _settings = new PoiSettings(GetType().FullName);

            // add custom images to treeview's image list
            var imgList = new ImageList();
            // Image indices are fixed by the order of adding: 0 is the closed folder and 1 the
            // opened folder, which category nodes use in FillPoiList and the expand/collapse
            // handlers, and 2 is the flag used for PoI leaf nodes.
            imgList.Images.Add(Resources.imgFolderClosed16);
            imgList.Images.Add(Resources.imgFolderOpened16);
            imgList.Images.Add(Resources.imgFlagBlue16);
            _tvPois.ImageList = imgList;

            // Starts with the locked icon and is inserted at position 0, so it sits first in the
            // status strip.
            _tslPois = new ToolStripLabel(Resources.strLabelPois, Resources.imgLock16);
            _stripStatus.Items.Insert(0, _tslPois);
        }


        /// <summary>
        /// Loads the checkbox state from the settings and sets the lock icon according to whether a
        /// PoI service is active, after the base class has prepared the UI.
        /// </summary>
        protected override void InitializeUi()
        {
            base.InitializeUi();

            _cbShowMarkers.Checked = _settings.ShowMarkers;

            _tslPois.Image = _svcPoI != null ? Resources.imgLockOpen16 : Resources.imgLock16;
            _cbShowMarkers.Enabled = true;
            _tslPois.Enabled = true;
        } //InitializeUi()


        #region Event handlers


        /// <summary>
        /// Wires the form to a newly loaded model. The dictionaries are created before any handler
        /// runs, because both OnDataFetched and OnPoiOverlayLoaded write into them. The base
        /// handler runs in finally, so it runs even when activation fails.
        /// </summary>
        protected override void OnModelLoaded(object sender, EventArgs<CCF.CityModel> e)
        {
            try
            {
                _svcHighlighting = e.Value.ServiceManager.ActivateService<HighlightingService>();
                // All billboards and overlay highlighting for this tool go through the context
                // named "PoI".
                _highlightingContext = _svcHighlighting.GetContext("PoI");

                // The flight service is optional; without it, a double-click on a PoI sets the
                // camera directly.
                _svcFlight = e.Value.ServiceManager.TryActivateService<FlightService>();

                _dicPendingPoiOverlays = new Dictionary<string, Overlay>();
                _dicAllPoiOverlays = new Dictionary<string, Overlay>();

                _svcPoI = e.Value.ServiceManager.ActivateService<PoiService>();
                _svcPoI.DataFetched += OnDataFetched;
                // The event handler is attached before the replay loop, and each model URL whose
                // PoI data is already available is replayed as a successful fetch, so data fetched
                // before this point still reaches the tree.
                foreach (var url in e.Value.ModelURLs)
                {
                    if (_svcPoI.DataAvailable(url))
                        OnDataFetched(this,
                            new EventArgs<Triple<bool, CCF3.ModelUrl, Exception>>(new Triple<bool, CCF3.ModelUrl, Exception>(true, url, null)));
                }

                // Overlays that the service had already loaded are replayed through the same
                // handler, which keeps the pending and all-overlays maps complete.
                _svcPoI.PoiOverlayLoaded += OnPoiOverlayLoaded;
                foreach (var ov in _svcPoI.LoadedOverlays)
                    OnPoiOverlayLoaded(this, new EventArgs<Overlay>(ov));

                // Data is fetched right away only when the window is showing; otherwise FetchData
                // runs later from the Activated or VisibleChanged handlers.
                if (Visible)
                    FetchData();
            }
            catch (NotSupportedException)
            {
                // ignore (its fault not ours)
            }
            catch (Exception ex)
            {
                // With a debugger attached, execution stops here before the error is logged and
                // shown to the user.
                if (Debugger.IsAttached)
                    Debugger.Break();

                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
            finally
            {
                base.OnModelLoaded(sender, e);
            }
        } //OnModelLoaded(...)


        /// <summary>
        /// Releases everything OnModelLoaded acquired. The base handler runs first, and the form is
        /// disabled at the end even when the cleanup throws.
        /// </summary>
        protected override void OnModelClosed(object sender, EventArgs e)
        {
            base.OnModelClosed(sender, e);

            try
            {
                // The billboard and both maps are dropped only while a highlighting context
                // exists, before that context is disposed.
                if (_svcHighlighting != null)
                {
                    if (_highlightingContext != null)
                    {
                        if (_bbPois != null)
                        {
                            _highlightingContext.RemoveBillboard(_bbPois);
                            _bbPois = null;
                        }
                        _dicPendingPoiOverlays = null;
                        _dicAllPoiOverlays = null;

                        _highlightingContext.Dispose();
                    }
                    _svcHighlighting = null;
                }

                // Detaching both handlers keeps a later fetch or overlay load for this service
                // from reaching a form that no longer has a model.
                if (_svcPoI != null)
                {
                    _svcPoI.DataFetched -= OnDataFetched;
                    _svcPoI.PoiOverlayLoaded -= OnPoiOverlayLoaded;
                    _svcPoI = null;
                }

                _svcFlight = null;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }

            Enabled = false;
        } //OnModelClosed(...)


        /// <summary>
        /// Returns the controls to the state of "no data": the tree, details and search text are
        /// emptied, the input controls are disabled and the status label is locked. The base reset
        /// runs in finally.
        /// </summary>
        protected override void ResetUi()
        {
            try
            {
                _tvPois.Nodes.Clear();

                _htmlPoi.Content = "";
                _textSearch.Text = "";

                _grpSearch.Enabled = _tvPois.Enabled = _cbShowMarkers.Enabled = false;
                _grpDetails.Enabled = _grpDetails.Enabled;

                _tslPois.Enabled = false;
                _tslPois.Image = Resources.imgLock16;
                _tslPois.ToolTipText = null;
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
        } //ResetUi()


        /// <summary>
        /// Starts loading PoI data for the service's current URL, but only while the form is
        /// visible.
        /// </summary>
        private void FetchData()
        {
            try
            {
                if (_svcPoI != null && Visible)
                {
                    var url = _svcPoI.CurrentUrl;
                    // A fetch is started only if the data is not available, has not failed and has
                    // not already been fetched from the database. In every other case, the handler
                    // is called directly with success = true, and it then fills the tree only if
                    // the data is actually available.
                    if (!_svcPoI.DataAvailable(url) && !_svcPoI.FetchFailed(url) &&
                        !_svcPoI.DatabaseFetched(url))
                    {
                        // The progress bar shown here is hidden again at the start of
                        // OnDataFetched.
                        ShowProgressBar(true, true);
                        _svcPoI.FetchData(url);
                    }
                    else
                    {
                        OnDataFetched(this,
                            new EventArgs<Triple<bool, CCF3.ModelUrl, Exception>>(new Triple<bool, CCF3.ModelUrl, Exception>
                            (true, url, null)));
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        } //FetchData()


        /// <summary>
        /// Handles the end of a fetch. In the event argument, value1 is the success flag, value2
        /// the model URL and value3 the exception. It builds the billboard for PoIs without an
        /// overlay and then fills the tree.
        /// </summary>
        private void OnDataFetched(object sender, EventArgs<Triple<bool, CCF3.ModelUrl, Exception>> args)
        {
            // The service may raise the event on another thread. BeginInvoke queues the same call
            // on the UI thread and returns at once, so the code below always runs on the UI
            // thread.
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<EventArgs<Triple<bool, CCF3.ModelUrl, Exception>>>(OnDataFetched),
                    sender, args);
                return;
            }

            try
            {
                ShowProgressBar(false, true);

                _tslPois.ToolTipText = args.Value.value1
                    ? Resources.strFeatureUnlocked
                    : Resources.strFeatureLocked;

                // A failed fetch disables the search box, the tree, the marker checkbox and the
                // details view, and leaves them disabled.
                _cbShowMarkers.Enabled = _grpSearch.Enabled = _tvPois.Enabled = _htmlPoi.Enabled = args.Value.value1;
                var foobar = _grpDetails.InvokeRequired;

                if (args.Value.value1 && _svcPoI.DataAvailable(args.Value.value2))
                {
                    // PoIs are read for the service's current URL, while availability is checked
                    // for the URL named in the event.
                    var results = _svcPoI.GetAllPoIs(_svcPoI.CurrentUrl);
                    if (results != null && results.Count > 0)
                    {
                        // The lock is shared with OnPoiOverlayLoaded, so an overlay cannot arrive
                        // halfway through this matching and miss both the pending map and the
                        // billboard.
                        lock (this)
                        {
                            // The marker image is an embedded resource named after this class's
                            // namespace plus ".poi.png". The stream is only needed while the
                            // billboard is created.
                            using (Stream s =
                                Assembly.GetExecutingAssembly().GetManifestResourceStream(GetType().Namespace + ".poi.png"))
                            {
                                _bbPois = _highlightingContext.AddBillboard("PoiMarker", s);
                                _bbPois.Visible = _cbShowMarkers.Checked;
                            }
                            // Billboard instances are drawn at eight times the default scale in
                            // both directions.
                            _bbPois.Scaling = new Vector2(8);

                            foreach (PoiService.PoiSearchResult result in results)
                            {
                                Location location = null;
                                // A result with a non-empty Id keeps its exact location. A result
                                // without an Id is placed further down, 4 units higher on the Y
                                // axis of its geo position.
                                if (!string.IsNullOrEmpty(result.Id) && result.Location != null)
                                {
                                    location = result.Location;
                                }

                                if (result.Location != null || location != null)
                                {
                                    Overlay ov;

                                    // Each result has two possible keys, one built from its name
                                    // and one from its position. An overlay may have been
                                    // registered under either key.
                                    string markerName = GetMarkerIdentifier(result, true);
                                    string markerDescr = GetMarkerIdentifier(result, false);
                                    // A pending overlay that matches by name, or failing that by
                                    // position, is linked to the result, leaves the pending map
                                    // and follows the checkbox. In that case no billboard instance
                                    // is added.
                                    if (_dicPendingPoiOverlays.TryGetValue(markerName, out ov))
                                    {
                                        ov.Tag = result;
                                        _dicPendingPoiOverlays.Remove(markerName);
                                        ov.Visible = _cbShowMarkers.Checked;
                                    }
                                    else if (_dicPendingPoiOverlays.TryGetValue(markerDescr, out ov))
                                    {
                                        ov.Tag = result;
                                        _dicPendingPoiOverlays.Remove(markerDescr);
                                        ov.Visible = _cbShowMarkers.Checked;
                                    }
                                    else if (!_dicAllPoiOverlays.ContainsKey(markerName) &&
                                             !_dicAllPoiOverlays.ContainsKey(markerDescr))
                                    {
                                        Location location2 = location ?? new Location(result.Location.Geo.X,
                                            result.Location.Geo.Y + 4, result.Location.Geo.Z);
                                        _bbPois.AddInstance(markerName, location2);
                                    }
                                }
                            }
                        }

                        // Runs outside the lock, because it only touches the tree and tags
                        // overlays that are already known.
                        FillPoiList(results);
                    }
                }
            }
            catch (DataException ex)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();

                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        } //OnDataFetched(...)


        /// <summary>
        /// Builds a marker key. With bName set, or when the result has no location, the key uses
        /// the PoI name; otherwise it uses the text form of a NetTopologySuite point made from the
        /// geo X, Y and Z. A non-empty category is put in front with a '|', so a category "Hotel"
        /// and the name "Adler" give "Hotel|Adler", and with no category the key is just "Adler".
        /// </summary>
        public string GetMarkerIdentifier(PoiService.PoiSearchResult result, bool bName)
        {
            string sName = (bName || result.Location == null) ? result.Name : new NetTopologySuite.Geometries.Point((double)result.Location.Geo.X, (double)result.Location.Geo.Y, (double)result.Location.Geo.Z).ToString();
            return !string.IsNullOrEmpty(result.Category) ? (result.Category + "|" + sName) : sName;
        }


        /// <summary>
        /// Builds an overlay's key as "Tag|Name" when the overlay's Tag has non-empty text, and as
        /// Name alone otherwise. This matches a PoI key when the overlay's Tag holds the category
        /// and its Name holds the PoI name or position text.
        /// </summary>
        public string GetMarkerIdentifier(Overlay ov)
        {
            string text = ov.Tag != null && !string.IsNullOrEmpty(ov.Tag.ToString())
                ? (ov.Tag + "|" + ov.Name)
                : ov.Name;
            return text;
        }


        /// <summary>
        /// Registers an overlay the PoI service has loaded. The overlay follows the checkbox at
        /// once, and the same lock as OnDataFetched keeps the billboard and both maps consistent.
        /// </summary>
        private void OnPoiOverlayLoaded(object sender, EventArgs<Overlay> e)
        {
            e.Value.Visible = _cbShowMarkers.Checked;

            lock (this)
            {
                string nameAndDescr = GetMarkerIdentifier(e.Value);

                // remove pending PoIs from shared overlay
                if (_bbPois != null)
                {
                    _bbPois.RemoveInstance(nameAndDescr);
                }
                else
                {
                    if (Debugger.IsAttached && _dicPendingPoiOverlays.ContainsKey(nameAndDescr))
                        Debugger.Break();

                    _dicPendingPoiOverlays[nameAndDescr] = e.Value;
                }

                // A duplicate key stops an attached debugger. In any case, the newer overlay
                // replaces the older one in the map.
                if (Debugger.IsAttached && _dicAllPoiOverlays.ContainsKey(nameAndDescr))
                    Debugger.Break();

                _dicAllPoiOverlays[nameAndDescr] = e.Value;
            }
        }


        /// <summary>
        /// Rebuilds the tree from a result list: one root node per category, with the PoIs
        /// underneath as leaves. Each known overlay is tagged with its result along the way.
        /// </summary>
        private void FillPoiList(IList<PoiService.PoiSearchResult> listResults)
        {
            try
            {
                _tvPois.Nodes.Clear();

                // The results are wrapped with their name as the sort key and ordered with
                // NaturalComparer before nodes are created, so the leaves under each category
                // appear in that order.
                var dataList = new List<TaggedObject<string, PoiService.PoiSearchResult>>();
                foreach (PoiService.PoiSearchResult result in listResults)
                {
                    dataList.Add(new TaggedObject<string, PoiService.PoiSearchResult>(result.Name, result));
                }
                dataList.Sort(new NaturalComparer<TaggedObject<string, PoiService.PoiSearchResult>>());

                foreach (TaggedObject<string, PoiService.PoiSearchResult> data in dataList)
                {
                    var result = data.Tag;
                    // PoIs with an empty category are grouped under the localized "uncategorized"
                    // node.
                    string category = string.IsNullOrEmpty(result.Category)
                        ? Resources.strUncategorizedPoiCategory
                        : result.Category;
                    // link overlay and PoI
                    string markerName = GetMarkerIdentifier(result, true);
                    string markerDescr = GetMarkerIdentifier(result, false);

                    Overlay ov;
                    // The overlay is looked up by the name key first and then by the position key,
                    // the same order OnDataFetched uses.
                    if (_dicAllPoiOverlays.TryGetValue(markerName, out ov))
                        ov.Tag = result;
                    else if (_dicAllPoiOverlays.TryGetValue(markerDescr, out ov))
                        ov.Tag = result;

                    // add\get node for PoiTag category
                    TreeNode nodeCategory;
                    // The category text serves as both the node key and its label, so each
                    // category gets exactly one root node. The tree is cleared above, so the first
                    // PoI of a category creates the node.
                    if (_tvPois.Nodes.ContainsKey(category))
                        nodeCategory = _tvPois.Nodes[category];
                    else
                        nodeCategory = _tvPois.Nodes.Add(category, category);
                    nodeCategory.SelectedImageIndex = nodeCategory.ImageIndex = 0;

                    // add node for PoI
                    TreeNode nodePoi = nodeCategory.Nodes.Add(null, result.Name);
                    // Leaf nodes carry the search result in Tag. The select and double-click
                    // handlers cast Tag back to a search result, while category nodes keep Tag
                    // null.
                    nodePoi.SelectedImageIndex = nodePoi.ImageIndex = 2;
                    nodePoi.Tag = result;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        } //FillPoiList(...)


        /// <summary>
        /// Responds to each edit of the search box. Two or more characters start an asynchronous
        /// search whose results arrive in OnSearchResultReady. An empty box restores the full list.
        /// Exactly one character changes nothing, so the current list stays.
        /// </summary>
        private void OnSearchTextChanged(object sender, EventArgs e)
        {
            try
            {
                CCF3.ModelUrl url = _svcPoI.CurrentUrl;

                if (_textSearch.Text.Length >= 2) // search for any category
                {
                    _svcPoI.BeginSearch(url, _textSearch.Text, OnSearchResultReady);
                }
                else if (_textSearch.Text.Length == 0)
                {
                    FillPoiList(_svcPoI.GetAllPoIs(url));
                }
            }
            catch (DataException ex)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();

                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        } //OnSearchTextChanged


        /// <summary>
        /// Callback for BeginSearch; it marshals to the UI thread the same way OnDataFetched does
        /// and then replaces the tree with the results.
        /// </summary>
        private void OnSearchResultReady(object sender, EventArgs<IList<PoiService.PoiSearchResult>> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<EventArgs<IList<PoiService.PoiSearchResult>>>(OnSearchResultReady), sender,
                    e);
                return;
            }

            FillPoiList(e.Value);
        } //OnSearchResultReady(...)


        /// <summary>
        /// Selects the PoI linked to a picked object. value1 is the object id, whose Url is used
        /// for fetching, and value2 is the list of semantic metadata and value pairs. It returns
        /// true only when a matching leaf was found, in which case the form is also shown, and
        /// false when no PoI service is active.
        /// </summary>
        public bool SetSelection(Triple<Domain.IObjectId, IList<Pair<SemanticMetadata, object>>, HighlightingService.Highlight> triple)
        {
            bool bFound = false;

            if (_svcPoI == null) return false;

            try
            {
                TreeNode nodeFound = null;

                if (triple != null && triple.value2 != null && triple.value2.Count > 0)
                {
                    // An empty tree with no data and no failed fetch for the object's URL starts a
                    // fetch. That fetch completes asynchronously, so this call cannot find the
                    // node yet.
                    if (_tvPois.Nodes.Count == 0 && !_svcPoI.DataAvailable(triple.value1.Url) && !_svcPoI.FetchFailed(triple.value1.Url))
                        _svcPoI.FetchData(triple.value1.Url);

                    // The first pair with SemanticFunction.Emergency whose value text equals the
                    // text of a leaf node decides the selection, and the search stops there.
                    foreach (var pair in triple.value2)
                    {
                        // loop thru all assigned info's semantic meta, evaluate the PoI link(s)
                        if (pair.value1.Function == SemanticFunction.Emergency)
                        {
                            string linkFound = pair.value2.ToString();
                            TreeNode nodePoi = FindNode(_tvPois.Nodes, linkFound, true);
                            if (nodePoi != null)
                            {
                                nodeFound = nodePoi;
                                bFound = true;
                                break;
                            }
                        }
                    }
                }

                if (bFound)
                {
                    // make sure form is visible
                    if (DockState == DockState.Unknown && DockPanel != null)
                        Show(_ctrlViewer.DockMainPanel, ShowHint);
                    else
                        Show(_ctrlViewer.DockMainPanel);

                    // select node in treeview
                    SelectNode(nodeFound);
                }
            }
            catch (DataException ex)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();

                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }

            return bFound;
        } //SetSelection(...)


        /// <summary>
        /// Decides whether the text is a list of bracketed entries for Converter.NamedLinksToList.
        /// It tracks the bracket depth and rejects the text at the first character that lies
        /// outside every bracket. "&lt;a&gt;&lt;b&gt;" passes, but "&lt;a&gt;x" fails at the 'x'
        /// because the depth has returned to 0. A '&gt;' at depth 0 is skipped. The first check
        /// returns false only when the text neither starts with '&lt;' nor ends with '&gt;'.
        /// </summary>
        private static bool IsNamedLinkList(string text)
        {
            if (!text.StartsWith("<") && !text.EndsWith(">")) return false;

            var chars = text.ToCharArray();
            int iComplexType = 0;
            for (int i = 0; i < chars.Length; i++)
            {
                switch (chars[i])
                {
                    case '<':
                        iComplexType++;
                        break;
                    case '>':
                        if (iComplexType > 0)
                            iComplexType--;
                        break;
                    default:
                        if (iComplexType == 0)
                            return false;
                        break;
                }
            }
            return true;
        }


        /// <summary>
        /// Depth-first search in pre-order that returns the first node whose text equals the given
        /// text. With bOnlyLeave set, a matching node that has children is passed over, but its
        /// subtree is still searched.
        /// </summary>
        private static TreeNode FindNode(TreeNodeCollection parent, string text, bool bOnlyLeave)
        {
            foreach (TreeNode node in parent)
            {
                if (node.Text == text)
                {
                    if (!bOnlyLeave || node.Nodes.Count == 0)
                        return node;
                }

                if (node.Nodes.Count > 0)
                {
                    TreeNode found = FindNode(node.Nodes, text, bOnlyLeave);
                    if (found != null) return found;
                }
            }
            return null;
        }


        /// <summary>
        /// Selects a node in the tree, expanding its parent category first so the node can become
        /// visible.
        /// </summary>
        public void SelectNode(TreeNode nodeFound)
        {
            if ((nodeFound.Parent != null) && (!nodeFound.Parent.IsExpanded))
                nodeFound.Parent.Expand();

            _tvPois.SelectedNode = nodeFound;
            // If the node is still not visible, the first leaf with the same text is scrolled to
            // the top and selected in its place. That leaf can be a different node when two PoIs
            // share a name.
            if (!nodeFound.IsVisible)
            {
                TreeNode nodeTop = FindNode(_tvPois.Nodes, nodeFound.Text, true);
                _tvPois.TopNode = nodeTop;
                _tvPois.SelectedNode = nodeTop;
            }
            // Gives the tree focus, so the selection is highlighted even though HideSelection is
            // off.
            _tvPois.Select();
        } //SelectNode(...)


        /// <summary>
        /// Renders a PoI description into the HTML view. Every piece of text is HTML-encoded, and
        /// null or empty input clears the view.
        /// </summary>
        private void SetDetailsText(string strText)
        {
            try
            {
                var sbHtml = new StringBuilder();

                if (!(string.IsNullOrEmpty(strText)))
                {
                    if (IsNamedLinkList(strText))
                    {
                        // For each entry, value2 becomes the link title and target. value1 is
                        // shown as the link text, and value2 is shown instead when value1 is
                        // empty.
                        var listEntries = Converter.NamedLinksToList(strText);

                        foreach (var entry in listEntries)
                        {
                            string url = entry.value1;
                            if (string.IsNullOrEmpty(url))
                                url = entry.value2;

                            sbHtml.Append("<a title=\"").Append(WebUtility.HtmlEncode(entry.value2))
                                .Append("\" href=\"").Append(WebUtility.HtmlEncode(entry.value2)).Append("\">")
                                .Append(WebUtility.HtmlEncode(url)).Append("</a>")
                                .AppendLine();
                        }
                    }
                    else if (strText.StartsWith("http://") || strText.StartsWith("https://") ||
                             strText.StartsWith("www."))
                    {
                        string name = strText;
                        string url = (strText.StartsWith("www.") ? "http://" : "") + strText;
                        sbHtml.Append("<a title=\"").Append(WebUtility.HtmlEncode(url))
                            .Append("\" href=\"").Append(WebUtility.HtmlEncode(url)).Append("\">")
                            .Append(WebUtility.HtmlEncode(name)).Append("</a>")
                            .AppendLine();
                    }
                    else
                        sbHtml.Append(WebUtility.HtmlEncode(strText));
                }
                _htmlPoi.Content = sbHtml.ToString();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        } //SetDetailsText


        /// <summary>
        /// Applies the checkbox to the shared billboard and to every known PoI overlay, then
        /// renders once so the change appears immediately.
        /// </summary>
        private void OnShowMarkersClick(object sender, EventArgs e)
        {
            try
            {
                if (_bbPois != null)
                {
                    _bbPois.Visible = _cbShowMarkers.Checked;
                }

                if (_dicAllPoiOverlays != null)
                {
                    foreach (Overlay overlay in _dicAllPoiOverlays.Values)
                    {
                        overlay.Visible = _cbShowMarkers.Checked;
                    }
                }

                _ctrlViewer.Runtime.Render();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        } //OnShowMarkersClick


        /// <summary>
        /// Activating the form and changing its visibility both call FetchData, which returns
        /// without doing anything while the form is hidden.
        /// </summary>
        private void OnFormActivated(object sender, EventArgs e)
        {
            FetchData();
        } //OnFormActivated(...)


        private void OnFormVisibleChanged(object sender, EventArgs e)
        {
            FetchData();
        } //OnFormVisibleChanged(...)


        /// <summary>
        /// Only leaf nodes carry a search result, so selecting a category node clears the details
        /// view.
        /// </summary>
        private void OnPoiTreeViewAfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                if (e.Node.Tag != null)
                {
                    var poiPayload = (PoiService.PoiSearchResult)e.Node.Tag;
                    SetDetailsText(poiPayload.Description);
                }
                else
                {
                    SetDetailsText("");
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        } //OnPoiTreeViewAfterSelect


        /// <summary>
        /// On double click sets camera on selected poi.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPoiTreeNodeDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Picks a camera target in order of priority. An IdBox is used first. If the PoI has
            // both a location and a target, the camera stands at the location and looks toward the
            // target, and that direction is not normalized. If it has only a location, the camera
            // backs off along the line from its current position to the location. A PoI with none
            // of these leaves the camera unchanged.
            try
            {
                if (e.Node.Tag != null)
                {
                    var poiPayload = (PoiService.PoiSearchResult)e.Node.Tag;
                    Vector3 viewDir = _ctrlViewer.Runtime.Camera.Direction;
                    Vector3 viewPos = _ctrlViewer.Runtime.Camera.Position.Model;

                    BoundingBox3D box = null;
                    if (poiPayload.IdBox != null)
                    {
                        box = poiPayload.IdBox;
                    }
                    else if ((poiPayload.Location != null) && (poiPayload.Target != null))
                    {
                        viewDir = poiPayload.Target.Model - poiPayload.Location.Model;
                        viewPos = poiPayload.Location.Model;
                    }
                    else if (poiPayload.Location != null)
                    {
                        viewDir = poiPayload.Location.Model - _ctrlViewer.Runtime.Camera.Position.Model;
                        viewDir.Normalize();
                        // The camera stops 15 units before the location along the normalized view
                        // line and 5 units up along the camera's up vector. For example, with the
                        // camera at (0,0,0), the location at (30,0,0) and up (0,1,0), the
                        // direction is (1,0,0) and the new position is (15,5,0).
                        viewPos = poiPayload.Location.Model - 15 * viewDir + 5 * _ctrlViewer.Runtime.Camera.Up;
                    }
                    else
                    {
                        return;
                    }

                    // With the flight service, the camera moves to the target through NavigateTo;
                    // without it, the camera is set directly and the scene is rendered once.
                    if (_svcFlight != null)
                    {
                        if (box != null)
                        {
                            _svcFlight.NavigateTo(box);
                        }
                        else
                        {
                            _svcFlight.NavigateTo(new Location(viewPos), viewDir);
                        }
                    }
                    else
                    {
                        if (box != null)
                        {
                            _ctrlViewer.Runtime.Camera.FocusBox(box);
                        }
                        else
                        {
                            _ctrlViewer.Runtime.Camera.Direction = viewDir;
                            _ctrlViewer.Runtime.Camera.Position = new Location(viewPos);
                        }
                        _ctrlViewer.Runtime.Render();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        } //OnPoiTreeNodeDoubleClick


        /// <summary>
        /// Only category nodes have children, so only they switch between image 1, the opened
        /// folder, on expand and image 0, the closed folder, on collapse.
        /// </summary>
        private void OnPoiTreeAfterExpand(object sender, TreeViewEventArgs e)
        {
            e.Node.SelectedImageIndex = e.Node.ImageIndex = 1;
        }

        private void OnPoiTreeAfterCollapse(object sender, TreeViewEventArgs e)
        {
            e.Node.SelectedImageIndex = e.Node.ImageIndex = 0;
        } //OnPoiTreeAfterCollapse

        #endregion Event handlers
    }
}
