/*
 * Implements a dockable address search tool with two modes: an integrated mode that queries the
 * loaded model's own address data through AddressSearchService, and a web mode that sends a
 * free-text query through WebAddressSearchService. OnModelLoaded activates the optional services,
 * and InitializeUi hooks their events; any service may be null, and a null service disables its
 * part of the UI. In integrated mode, typing runs a wildcard street search, picking a street fills
 * the house-number combo, and picking a number puts one entry in the result list, which highlights
 * the matching buildings. Web results are reprojected from lon/lat into the model projection when
 * jumping. Search callbacks may arrive off the UI thread, so they re-post themselves with
 * BeginInvoke before touching controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using DotSpatial.Projections;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Semantic.Databases;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.DesktopViewer.Properties;
using MelnoNo.DesktopViewer.UI.General;
using MelnoNo.WebViewer.Utils;
using CityViewer.XML.Constants;
using CityViewer.XML.Tools;
using NetTopologySuite.Geometries;
using SlimMath;
using WeifenLuo.WinFormsUI.Docking;
using Shared.Assembly;
using Shared.CCF3;
using Shared.Classes;
using Shared.UI.Forms;
using Location = Shared.Classes.Location;
using MessageBox = Shared.UI.Forms.TemplateMessageBox;

namespace MelnoNo.DesktopViewer.UI.Tools.AddressSearch
{
    /// <summary>
    /// Tool window that combines the integrated and web address searches, the building highlighting
    /// of results, and camera navigation to a chosen result.
    /// </summary>
    [ComVisible(false)]
    class AddressSearchForm: TemplateToolWindow
    {
        #region [Private Fields]
        /// <summary>
        /// Key passed to HighlightingService.GetContext in OnModelLoaded, so this tool's highlights
        /// sit in their own context and can be cleared without touching other highlights.
        /// </summary>
        private const string                                    HighlightingContextKey = "AddressSearchToolHighlightingContext";

        /// <summary>
        /// Status-strip label for the integrated search; its icon and tooltip switch between locked
        /// and unlocked depending on whether AddressSearchService exists and its data was fetched.
        /// </summary>
        private readonly ToolStripLabel                         _tslAddressSearch;
        /// <summary>
        /// Status-strip label for the web search; it shows unlocked only while
        /// WebAddressSearchService is active.
        /// </summary>
        private readonly ToolStripLabel                         _tslOsmAddressSearch;

        /// <summary>
        /// Progress dialog shown modally by OnAddressInfoBtnClick and closed again by
        /// SvcOsmInfoOnAddressInfoReady when the answer arrives.
        /// </summary>
        private ProgressForm                                    _formProgress;
        /// <summary>
        /// Highlight context for result buildings; it is null when no HighlightingService is
        /// active, so every use is guarded.
        /// </summary>
        private HighlightingService.HighlightingContext         _ctxHighlighting;
        private AddressSearchSettings                           _settings;
        private AddressSearchService                            _svcAddressSearch;
        private WebAddressSearchService                         _svcWebAddressSearch;
        private OsmAddressInfoService                           _svcOsmInfo;
        private FlightService                                   _svcFlight;
        private HighlightingService                             _svcHighlighting;
        /// <summary>
        /// Projection of the loaded model, built from its SRID; it stays null when the SRID is not
        /// positive or cannot be resolved, and web-result jumps then do nothing.
        /// </summary>
        private ProjectionInfo                                  _piModel;
        /// <summary>
        /// True once the user has typed a city that differs (ignoring case) from the city reported
        /// by the info service; while set, OnCityChanged no longer overwrites the city box.
        /// </summary>
        private bool                                            _bUserChangedCity;
        #endregion

        #region [Properties] 
        /// <summary>
        /// Exposes the persisted tool settings; reading them first copies the current radio
        /// selection into SearchMode so the saved mode matches the UI.
        /// </summary>
        protected internal override ToolSettings Settings
        {
            get {
                // Before the window handle exists, the radios have not been set from the settings
                // yet, so the stored mode is returned unchanged.
                if (IsHandleCreated) {
                    // The nested conditional falls back to Google when neither radio is checked,
                    // e.g. both services missing leaves both radios unchecked and saves
                    // Mode.Google.
                    _settings.SearchMode = _radioIntegrated.Checked ? AddressSearchSettings.Mode.Integrated : _radioOsm.Checked ? AddressSearchSettings.Mode.Osm : AddressSearchSettings.Mode.Google;
                }
                return _settings;
            }
            set
            {
                // The "as" cast leaves _settings null if a different ToolSettings type is
                // assigned.
                _settings = value as AddressSearchSettings;
                SetCheckDirtyingSettings(_settings);
            }
        }
        #endregion

        #region [DefaultUI C'Tor] 
        /// <summary>
        /// Builds the designer controls, creates default settings keyed by the type's full name,
        /// and inserts the two lock labels at the front of the status strip, both starting with the
        /// locked icon until InitializeUi updates them.
        /// </summary>
        internal AddressSearchForm(CityViewerControl ctrlViewer) : base(ctrlViewer, ToolCategory.SearchInformation, MelnoNo.DesktopViewer.Properties.Resources.strDownloadingTipTitle, MelnoNo.DesktopViewer.Properties.Resources.strDownloadingTipText) {
            InitializeComponent();
            _settings = new AddressSearchSettings(GetType().FullName);

            _tslAddressSearch = new ToolStripLabel(MelnoNo.DesktopViewer.Properties.Resources.strLabelAddressSearch, MelnoNo.DesktopViewer.Properties.Resources.imgLock16);
            _stripStatus.Items.Insert(0, _tslAddressSearch);

            _tslOsmAddressSearch = new ToolStripLabel(MelnoNo.DesktopViewer.Properties.Resources.strLabelOsmAddressSearch, MelnoNo.DesktopViewer.Properties.Resources.imgLock16);
            _stripStatus.Items.Insert(1, _tslOsmAddressSearch);
        }
        #endregion

        #region [Overrides] 
        protected override void InitializeUi()
        {
            base.InitializeUi();
            try {
                // The address-info button needs OsmAddressInfoService; without it the button stays
                // disabled.
                _btnAddressInfo.Enabled = _svcOsmInfo != null;

                // Each radio is checked only when its service exists and the saved mode selects
                // it; Osm and Google modes both map to the web radio, because the two web modes
                // share that radio.
                _radioIntegrated.Checked = _svcAddressSearch != null && _settings.SearchMode == AddressSearchSettings.Mode.Integrated;
                _radioOsm.Checked = _svcWebAddressSearch != null && (_settings.SearchMode == AddressSearchSettings.Mode.Osm || _settings.SearchMode == AddressSearchSettings.Mode.Google);

                // Event subscriptions and enabling happen only with a loaded model; ResetUi
                // removes the same subscriptions.
                if (_ctrlViewer.Runtime.IsModelLoaded) {
                    Enabled = true;

                    if (_svcAddressSearch != null) {
                        _svcAddressSearch.DataFetched += OnAddressDataFetched;
                    }

                    _pnlIntegrated.Enabled = _svcAddressSearch != null;

                    if (_svcOsmInfo != null) {
                        _svcOsmInfo.CityChanged += OnCityChanged;
                    }
                    if (_svcWebAddressSearch != null) {
                        _svcWebAddressSearch.AddressResultReady += OnWebResultReady;
                    }
                    _pnlOsm.Enabled = _svcWebAddressSearch != null;

                    // Both groups depend only on the web service here; OnAddressDataFetched later
                    // also enables them when the integrated data was fetched.
                    _grpSearchParameters.Enabled = _grpResults.Enabled = _svcWebAddressSearch != null;

                    // Called with the form itself as sender, so neither radio is forced off; it
                    // only clears results and applies the enabled state of the lists and the web
                    // search button.
                    OnModeRadioBtnClick(this, EventArgs.Empty);

                    if (Visible) {
                        // A hidden window does not fetch; OnFormVisibleChanged starts the fetch
                        // once it is shown.
                        FetchAddressData();
                    }

                    _tslAddressSearch.Image = _svcAddressSearch != null ? MelnoNo.DesktopViewer.Properties.Resources.imgLockOpen16 : MelnoNo.DesktopViewer.Properties.Resources.imgLock16;
                    _tslAddressSearch.ToolTipText = _svcAddressSearch != null ? MelnoNo.DesktopViewer.Properties.Resources.strFeatureUnlocked : MelnoNo.DesktopViewer.Properties.Resources.strFeatureLocked;
                    _tslOsmAddressSearch.Image = _svcWebAddressSearch != null ? MelnoNo.DesktopViewer.Properties.Resources.imgLockOpen16 : MelnoNo.DesktopViewer.Properties.Resources.imgLock16;
                    _tslOsmAddressSearch.ToolTipText = _svcWebAddressSearch != null ? MelnoNo.DesktopViewer.Properties.Resources.strFeatureUnlocked : MelnoNo.DesktopViewer.Properties.Resources.strFeatureLocked;
                }
            } catch (Exception x) {
                ILog log = LogManager.GetLogger(GetType());
                log.Error(x.Message, x);
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, x, true);
            }
        }

        protected override void ResetUi()
        {
            try {
                // Assigning null to a TextBox.Text yields an empty string, which also raises
                // TextChanged and runs OnSearchParametersTextChanged.
                _textStreet.Text = _textCity.Text = _textPostalCode.Text = null;
                _comboHouseNumber.Items.Clear();
                _lbStreets.Items.Clear();
                _lbResults.Items.Clear();

                _pnlIntegrated.Enabled = _svcAddressSearch != null;
                _radioIntegrated.Checked = _svcAddressSearch != null && _settings.SearchMode == AddressSearchSettings.Mode.Integrated;
                _radioOsm.Checked = _svcWebAddressSearch != null && (_settings.SearchMode == AddressSearchSettings.Mode.Osm || _settings.SearchMode == AddressSearchSettings.Mode.Google);

                // Unsubscribing mirrors InitializeUi, so a later InitializeUi does not attach
                // handlers twice.
                if (_svcOsmInfo != null) {
                    _svcOsmInfo.CityChanged -= OnCityChanged;
                }
                if (_svcWebAddressSearch != null) {
                    _svcWebAddressSearch.AddressResultReady -= OnWebResultReady;
                }
                if (_svcAddressSearch != null) {
                    _svcAddressSearch.DataFetched -= OnAddressDataFetched;
                }

                _grpSearchParameters.Enabled = _grpResults.Enabled = false;

                _tslAddressSearch.Image = _tslOsmAddressSearch.Image = MelnoNo.DesktopViewer.Properties.Resources.imgLock16;
                _tslAddressSearch.ToolTipText = _tslOsmAddressSearch.ToolTipText = null;
            } catch (Exception x) {
                ILog log = LogManager.GetLogger(GetType());
                log.Error(x.Message, x);
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, x, true);
            } finally {
                // In finally, so the base reset runs even when clearing the controls throws.
                base.ResetUi();
            }
        }

        protected override void OnModelLoaded(object sender, EventArgs<CityModel> e)
        {
            try {
                // Each TryActivateService result may be null; the other methods check each service
                // before use.
                _svcFlight = e.Value.ServiceManager.TryActivateService<FlightService>();
                _svcOsmInfo = e.Value.ServiceManager.TryActivateService<OsmAddressInfoService>();
                _svcWebAddressSearch = e.Value.ServiceManager.TryActivateService<WebAddressSearchService>();
                _svcAddressSearch = e.Value.ServiceManager.TryActivateService<AddressSearchService>();
                _svcHighlighting = e.Value.ServiceManager.TryActivateService<HighlightingService>();
                if (_svcHighlighting != null) {
                    _ctxHighlighting = _svcHighlighting.GetContext(HighlightingContextKey);
                }
                try {
                    // A separate try keeps a projection failure from aborting the tool: the error
                    // is only logged, and _piModel stays null, which turns web-result jumps into
                    // no-ops.
                    if (e.Value.SRID > 0) {
                        _piModel = ProjectionInfo.FromEpsgCode(e.Value.SRID);
                    }
                } catch (Exception x) {
                    if (Debugger.IsAttached) {
                        Debugger.Break();
                    }
                    ILog log = LogManager.GetLogger(GetType());
                    log.Error(x.Message, x);
                }
            } catch (Exception x) {
                if (Debugger.IsAttached) {
                    Debugger.Break();
                }
                ILog log = LogManager.GetLogger(GetType());
                log.Error(x.Message, x);
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, x, true);
            } finally {
                // In finally, so the base handling of the load runs even when service activation
                // throws.
                base.OnModelLoaded(sender, e);
            }
        }

        protected override void OnModelClosed(object sender, EventArgs e)
        {
            // Base handling runs first, then this tool drops its event handlers and service
            // references so no callback reaches a closed model.
            base.OnModelClosed(sender, e);
            try {
                if (_svcAddressSearch != null) {
                    _svcAddressSearch.DataFetched -= OnAddressDataFetched;
                    _svcAddressSearch = null;
                }
                if (_svcHighlighting != null) {
                    if (_ctxHighlighting != null) {
                        // The highlight context is disposed and nulled, and OnModelLoaded requests
                        // a new one for the next model.
                        _ctxHighlighting.Dispose();
                        _ctxHighlighting = null;
                    }
                    _svcHighlighting = null;
                }
                if (_svcWebAddressSearch != null) {
                    _svcWebAddressSearch.AddressResultReady -= OnWebResultReady;
                    _svcWebAddressSearch = null;
                }
                if (_svcOsmInfo != null) {
                    _svcOsmInfo.CityChanged -= OnCityChanged;
                    _svcOsmInfo = null;
                }
                _svcFlight = null;
                // Resetting the flag lets the next model's city from the info service fill the
                // city box again.
                _bUserChangedCity = false;
                _piModel = null;
            } catch (Exception x) {
                if (Debugger.IsAttached) {
                    Debugger.Break();
                }
                ILog log = LogManager.GetLogger(GetType());
                log.Error(x.Message, x);
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, x, true);
            }
        }
        #endregion
        #region [Web Result Ready] 
        private void OnWebResultReady(object sender, WebAddressSearchService.SearchResultArgs e)
        {
            // Web results can arrive on a worker thread; the handler re-posts itself to the UI
            // thread and returns.
            if (InvokeRequired) {
                BeginInvoke(new MethodInvoker(delegate { OnWebResultReady(sender, e); }));
                return;
            }

            // Re-enables the button that OnStartOsmSearchBtnClick disabled, whatever the outcome.
            _btnOsmSearch.Enabled = true;
            try {
                // Results take priority over an error: only with no results is e.Exception shown,
                // and with neither a "no result" message appears.
                if (e.Results != null && e.Results.Count > 0) {
                    _lbResults.Items.Clear();
                    foreach (WebAddressSearchService.SearchResult triple in e.Results) {
                        _lbResults.Items.Add(new OsmResultWrapper(triple));
                    }
                    if (_lbResults.Items.Count > 0) {
                        // Selecting the first result raises OnSelectedResultIndexChanged, which
                        // enables the jump button.
                        _lbResults.SelectedIndex = 0;
                    }
                } else if (e.Exception != null) {
                    TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, e.Exception, true);
                } else {
                    TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strAddressResult, MelnoNo.DesktopViewer.Properties.Resources.strAddressNoResult, SystemIcons.Information, MessageBoxButtons.OK, null, null, true);
                }
            } catch (Exception x) {
                ILog log = LogManager.GetLogger(GetType());
                log.Error(x.Message, x);
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, x, true);
            }
        }
        #endregion
        #region [Private Methods] 
        private void OnCityChanged(object sender, EventArgs<string> e)
        {
            if (InvokeRequired) {
                BeginInvoke(new EventHandler<EventArgs<string>>(OnCityChanged), sender, e);
                return;
            }

            // The service's city fills the box only when it is non-empty and the user has not
            // typed a different one; setting the text raises TextChanged, which keeps the flag
            // false because the texts now match.
            if (!string.IsNullOrEmpty(_svcOsmInfo.City) && !_bUserChangedCity) {
                _textCity.Text = _svcOsmInfo.City;
            }
        }

        /// <summary>
        /// Makes sure the integrated address data for the current model URL is loaded, then updates
        /// the UI through OnAddressDataFetched; called on activation, visibility change and
        /// InitializeUi.
        /// </summary>
        private void FetchAddressData()
        {
            if (_svcAddressSearch != null && Visible) {
                ModelUrl url = _svcAddressSearch.CurrentUrl;
                // Data that is neither loaded nor failed is fetched asynchronously; the service
                // later raises DataFetched, which reaches OnAddressDataFetched with the URL.
                if (!_svcAddressSearch.FetchFailed(url) && !_svcAddressSearch.DataAvailable(url)) {
                    ShowProgressBar(true, true);
                    _svcAddressSearch.FetchData(url);
                } else {
                    // Data already loaded is reported at once with the URL and no exception; after
                    // a failed fetch the handler gets null args, so it treats the fetch as
                    // unsuccessful and leaves the progress bar as it is.
                    if (_svcAddressSearch.DataAvailable(url)) {
                        OnAddressDataFetched(this, new EventArgs<Pair<ModelUrl, Exception>>(new Pair<ModelUrl, Exception>(url, null)));
                    } else {
                        OnAddressDataFetched(this, null);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the outcome of a fetch to the integrated mode: the lock tooltip, the groups'
        /// enabled state and whether the integrated radio may stay checked.
        /// </summary>
        private void OnAddressDataFetched(object sender, EventArgs<Pair<ModelUrl, Exception>> args)
        {
            if (InvokeRequired) {
                BeginInvoke(new EventHandler<EventArgs<Pair<ModelUrl, Exception>>>(OnAddressDataFetched), sender, args);
                return;
            }

            bool fetchSuccess = false;
            // Null args, as passed by FetchAddressData after a failed fetch, keep fetchSuccess
            // false.
            if (args != null) {
                ShowProgressBar(false, true);
                ModelUrl url = args.Value.value1;
                fetchSuccess = _svcAddressSearch != null && _svcAddressSearch.DataAvailable(url);
            }
            _tslAddressSearch.ToolTipText = fetchSuccess ? MelnoNo.DesktopViewer.Properties.Resources.strFeatureUnlocked : MelnoNo.DesktopViewer.Properties.Resources.strFeatureLocked;
            // The groups stay usable when either mode can work, e.g. a failed fetch with an active
            // web service still enables them.
            _grpSearchParameters.Enabled = _grpResults.Enabled = _svcWebAddressSearch != null | fetchSuccess;

            // The integrated radio becomes or stays checked only on success and only if it was
            // already checked, or it is currently disabled (itself or through its panel) while the
            // web radio is unchecked; e.g. a failed fetch always unchecks it.
            _radioIntegrated.Checked = (_radioIntegrated.Checked || (!_radioIntegrated.Enabled && !_radioOsm.Checked)) & fetchSuccess;
            _pnlIntegrated.Enabled = fetchSuccess;

            // Called with the form as sender, so it only refreshes the result list, reruns the
            // street search when integrated mode is checked, and sets the enabled state of the
            // lists.
            OnModeRadioBtnClick(this, EventArgs.Empty);
        }

        private void OnSelectedStreetIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 after the list is cleared or emptied; the house numbers then no
            // longer belong to any street.
            if (_lbStreets.SelectedIndex == -1) {
                _comboHouseNumber.Items.Clear();
            } else {
                if (_svcAddressSearch != null) {    
                    // The street name is passed exactly as listed, without a wildcard, so only
                    // that street's addresses come back. The city gets the same trailing "*"
                    // wildcard as in PerformSearch, or is null when empty.
                    string textCity = String.IsNullOrEmpty(_textCity.Text) ? null : _textCity.Text + "*";
                    _svcAddressSearch.BeginSearchStreet(_svcAddressSearch.CurrentUrl, (string)_lbStreets.SelectedItem, textCity, null, OnSingleStreetSearchResultReady);
                }
            }
        }

        /// <summary>
        /// Callback for the exact search of one selected street; false tells
        /// OnStreetSearchResultReady to refill only the house numbers.
        /// </summary>
        private void OnSingleStreetSearchResultReady(object sender, EventArgs<IList<AddressSearchService.AddressSearchResult>> e)
        {
            if(InvokeRequired) {
                BeginInvoke(new EventHandler<EventArgs<IList<AddressSearchService.AddressSearchResult>>>(OnSingleStreetSearchResultReady), sender, e);
                return;
            }
            OnStreetSearchResultReady(e, false);
        }

        /// <summary>
        /// Callback for the wildcard street search from PerformSearch; true tells
        /// OnStreetSearchResultReady to refill the street list.
        /// </summary>
        private void OnMultipleStreetSearchResultReady(object sender, EventArgs<IList<AddressSearchService.AddressSearchResult>> args)
        {
            if (InvokeRequired) {
                BeginInvoke(new EventHandler<EventArgs<IList<AddressSearchService.AddressSearchResult>>>(OnMultipleStreetSearchResultReady), sender, args);
                return;
            }
            OnStreetSearchResultReady(args, true);
        }
        
        /// <summary>
        /// Starts an integrated street search from the typed text after clearing stale house
        /// numbers, results and highlights and redrawing the view.
        /// </summary>
        private void PerformSearch()
        {
            try {
                _comboHouseNumber.Items.Clear();
                _lbResults.Items.Clear();
                if (_ctxHighlighting != null) {
                    _ctxHighlighting.Clear();
                }
                _ctrlViewer.Runtime.Render();

                // At least two characters are needed; the trailing "*" matches any street starting
                // with the text, e.g. "Ha" becomes "Ha*". Shorter text just empties the street
                // list.
                if (_textStreet.Text.Length >= 2) {
                    string textCity = String.IsNullOrEmpty(_textCity.Text) ? null : _textCity.Text + "*";
                    _svcAddressSearch.BeginSearchStreet(_svcAddressSearch.CurrentUrl, _textStreet.Text + "*", textCity, null, OnMultipleStreetSearchResultReady);
                } else {
                    _lbStreets.Items.Clear();
                }
            } catch (Exception x) {
                ILog log = LogManager.GetLogger(GetType());
                log.Error(x.Message, x);
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, x, true);
            }
        }

        /// <summary>
        /// Keeps the user-changed-city flag current and, in integrated mode, reruns the street
        /// search when the city or street box has at least two characters; the postal-code box is
        /// also wired here but never starts a search.
        /// </summary>
        private void OnSearchParametersTextChanged(object sender, EventArgs e)
        {
            if (sender == _textCity) {
                // Compared in lower case, so typing "bonn" when the service reports "Bonn" still
                // counts as unchanged and later service updates keep filling the box.
                if (_svcOsmInfo != null && !string.IsNullOrEmpty(_svcOsmInfo.City) && _textCity.Text.ToLower() != _svcOsmInfo.City.ToLower()) {
                    _bUserChangedCity = true;    
                } else {
                    _bUserChangedCity = false;
                }
            }
            if (_radioIntegrated.Checked) {
                if (sender == _textCity) {
                    // A city of two or more characters triggers PerformSearch, which still
                    // searches only when the street also has at least two characters.
                    if (_textCity.Text.Length >= 2) {
                        PerformSearch();
                    }
                } else if (sender == _textStreet) {
                    if (_textStreet.Text.Length >= 2) {
                        PerformSearch();
                    }
                }
            }
        }

        /// <summary>
        /// Enter in web mode starts the web search; the search is posted with BeginInvoke so it
        /// runs after this key event finishes, and Handled stops the key from reaching the text
        /// box.
        /// </summary>
        private void OnHandleEnterPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Return && _radioOsm.Checked) {
                BeginInvoke(new MethodInvoker(delegate { OnStartOsmSearchBtnClick(sender, e); }));
                e.Handled = true;
            }
        }

        private void OnZipTextKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Return && _radioOsm.Checked) {
                OnHandleEnterPress(sender, e);
            } else {
                // Outside the web-mode Enter case, only digits and control characters such as
                // Backspace reach the postal-code box; Enter in integrated mode is a control
                // character and passes through.
                e.Handled = !(Char.IsDigit(e.KeyChar) || Char.IsControl(e.KeyChar));
            }
        }

        /// <summary>
        /// Fills either the street list or the house-number combo from a search result list; any
        /// exception, including a null result list, is logged and shown.
        /// </summary>
        private void OnStreetSearchResultReady(EventArgs<IList<AddressSearchService.AddressSearchResult>> args, bool bUpdateStreets)
        {
            try {
                if (bUpdateStreets) {
                    _lbStreets.Items.Clear();
                    // Keyed by street name, so results sharing a street collapse into one entry
                    // (the indexer overwrites), ordered by NaturalComparer; e.g. results for
                    // "Hafenweg 3", "Hauptstr. 1" and "Hauptstr. 2" give two list entries.
                    SortedList<string, AddressSearchService.AddressSearchResult> sortedStreets = new SortedList<string, AddressSearchService.AddressSearchResult>(new NaturalComparer());
                    foreach (AddressSearchService.AddressSearchResult result in args.Value) {
                        sortedStreets[result.Street] = result;
                    }

                    foreach (KeyValuePair<string, AddressSearchService.AddressSearchResult> kvp in sortedStreets) {
                        _lbStreets.Items.Add(kvp.Value.Street);
                    }

                    // A single matching street is selected at once, which raises
                    // OnSelectedStreetIndexChanged and starts the exact search for its house
                    // numbers.
                    if (_lbStreets.Items.Count == 1) {
                        _lbStreets.SelectedIndex = 0;
                    }
                }

                if (!bUpdateStreets) {
                    _comboHouseNumber.Items.Clear();

                    // Groups results by house number so one combo entry holds every result with
                    // that number; results without a house number are skipped.
                    SortedList<string, IList<AddressSearchService.AddressSearchResult>> sortedResults = new SortedList<string, IList<AddressSearchService.AddressSearchResult>>(new NaturalComparer());
                    foreach (AddressSearchService.AddressSearchResult result in args.Value) {
                        if (!string.IsNullOrEmpty(result.HouseNumber)) {
                            if (sortedResults.ContainsKey(result.HouseNumber)) {
                                sortedResults[result.HouseNumber].Add(result);
                            } else {
                                sortedResults[result.HouseNumber] = new List<AddressSearchService.AddressSearchResult>() {result};
                            }
                        }
                    }

                    foreach (KeyValuePair<string, IList<AddressSearchService.AddressSearchResult>> kvp in sortedResults) {
                        _comboHouseNumber.Items.Add(new IntegratedHouseNumberWrapper(kvp.Value));
                    }

                    // Selecting the first number raises OnSelectedHouseNumberIndexChanged, which
                    // shows that address in the result list.
                    if (_comboHouseNumber.Items.Count > 0) {
                        _comboHouseNumber.SelectedIndex = 0;
                    }
                }
            } catch (Exception x) {
                ILog log = LogManager.GetLogger(GetType());
                log.Error(x.Message, x);
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, x, true);
            }
        }

        /// <summary>
        /// Starts a web search once a street and either a city or a postal code are given;
        /// otherwise a warning is shown and nothing is sent.
        /// </summary>
        private void OnStartOsmSearchBtnClick(object sender, EventArgs e)
        {
            try {
                if (!string.IsNullOrEmpty(_textCity.Text) || !string.IsNullOrEmpty(_textPostalCode.Text)) {
                    if (!string.IsNullOrEmpty(_textStreet.Text)) {
                        _lbResults.Items.Clear();

                        // The city wins over the postal code, e.g. street "Marktplatz 5" with an
                        // empty city and postal code "12345" gives the query "Marktplatz 5,
                        // 12345".
                        string searchQuery = _textStreet.Text + ", " + (!string.IsNullOrEmpty(_textCity.Text) ? _textCity.Text : _textPostalCode.Text);
                        
                        if (_radioOsm.Checked) {
                            _radioOsm.Focus();
                        }
                        // The button stays disabled until OnWebResultReady re-enables it, or the
                        // catch below does if starting the search throws.
                        _btnOsmSearch.Enabled = false;
                        _svcWebAddressSearch.StartSearch(searchQuery, null);        
                    } else {
                        TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strWarning, MelnoNo.DesktopViewer.Properties.Resources.strInputError, SystemIcons.Warning, MessageBoxButtons.OK, null, null, true);
                    }
                } else {
                    TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strWarning, MelnoNo.DesktopViewer.Properties.Resources.strInputError, SystemIcons.Warning, MessageBoxButtons.OK, null, null, true);
                }
            } catch (Exception x) {
                _btnOsmSearch.Enabled = true;
                ILog log = LogManager.GetLogger(GetType());
                log.Error(x.Message, x);
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, x, true);
            }
        }

        /// <summary>
        /// Shows the chosen house number as one result entry that carries all its matching results,
        /// and selects it so its buildings are highlighted.
        /// </summary>
        private void OnSelectedHouseNumberIndexChanged(object sender, EventArgs e)
        {
            try {
                if (_comboHouseNumber.SelectedIndex != -1) {
                    _lbResults.Items.Clear();
                    _lbResults.Items.Add(new IntegratedResultWrapper(((IntegratedHouseNumberWrapper)_comboHouseNumber.SelectedItem).ResultList));
                    _lbResults.Items.Add("");
                    _lbResults.SelectedIndex = 0;
                }
            } catch (Exception x) {
                ILog log = LogManager.GetLogger(GetType());
                log.Error(x.Message, x);
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, x, true);
            }
        }

        /// <summary>
        /// Moves the camera to the selected result: integrated results use their boxes or
        /// locations, and web results are reprojected into the model's coordinates first.
        /// </summary>
        private void OnJumpBtnClick(object sender, EventArgs e)
        {
            try {
                if (_lbResults.SelectedItem is IntegratedResultWrapper) {
                    IntegratedResultWrapper resultWrapper = (IntegratedResultWrapper)_lbResults.SelectedItem;
                    if (resultWrapper.ResultList.Count == 1) {
                        Location location = null;
                        Vector3 vWorldViewUp = Vector3.UnitX;
                        // With a box, the camera helper computes the viewing position and
                        // direction; without one, the camera is placed on the line from its
                        // current position to the location.
                        if (resultWrapper.ResultList[0].BoundingBox != null) {
                            _ctrlViewer.Runtime.Camera.GetFocusBoxValues(resultWrapper.ResultList[0].BoundingBox, out location, out vWorldViewUp);
                        } else if (resultWrapper.ResultList[0].Location != null) {
                            // Direction from the camera to the address, e.g. camera at (0,0,0) and
                            // address at (10,0,0) gives (1,0,0) after Normalize, so the target is
                            // (5,0,0), five units short of the address and facing it.
                            vWorldViewUp = resultWrapper.ResultList[0].Location.Model - _ctrlViewer.Runtime.Camera.Position.Model;
                            vWorldViewUp.Normalize();
                            location = new Location(resultWrapper.ResultList[0].Location.Model - 5 * vWorldViewUp);
                        }
                        _svcFlight.NavigateTo(location, vWorldViewUp);
                    } else {
                        // Several results for one house number are framed together by growing a
                        // single box over all of them.
                        BoundingBox3D boundingBox = null;
                        foreach (AddressSearchService.AddressSearchResult result in resultWrapper.ResultList) {
                            if (result.BoundingBox != null) {
                                if (boundingBox == null) {
                                    // A copy of the first box is the start of the union and is then
                                    // grown by Union, so the result's own box stays unchanged.
                                    boundingBox = new BoundingBox3D(result.BoundingBox);
                                } else {
                                    boundingBox.Union(result.BoundingBox);
                                }
                            } else {
                                if (boundingBox == null) {
                                    // A result without a box contributes a BoundingBox3D built
                                    // from its location with 2.0 for each of the three size
                                    // arguments.
                                    boundingBox = new BoundingBox3D(result.Location.Model, 2.0f, 2.0f, 2.0f);
                                } else {
                                    boundingBox.Union(new BoundingBox3D(result.Location.Model, 2.0f, 2.0f, 2.0f));
                                }
                            }
                        }
                        Location location;
                        Vector3 vWorldViewUp;
                        _ctrlViewer.Runtime.Camera.GetFocusBoxValues(boundingBox, out location, out vWorldViewUp);
                        _svcFlight.NavigateTo(location, vWorldViewUp);
                    }
                } else if (_lbResults.SelectedItem is OsmResultWrapper) {
                    if (_piModel != null) {
                        // Longitude goes first as x and latitude second as y, the axis order the
                        // reprojection expects.
                        double[] xy = new double[] {((OsmResultWrapper)_lbResults.SelectedItem).Lon, ((OsmResultWrapper)_lbResults.SelectedItem).Lat};

                        // Reprojects the single point in place from WGS 1984 into the model
                        // projection; the null argument means no z values.
                        Reproject.ReprojectPoints(xy, null, KnownCoordinateSystems.Geographic.World.WGS1984, _piModel, 0, 1);
                        double offsetEasting = 0;
                        // For models with SRID 25832, 32000000 is added to the easting when the
                        // camera's own Geo.X is above that value, so the target uses the same
                        // easting form as the camera.
                        if (_ctrlViewer.Runtime.Model.SRID == 25832) {
                            if (_ctrlViewer.Runtime.Camera.Position.Geo.X > 32000000) {
                                offsetEasting = 32000000;
                            }
                        }
                        // This height is computed but not used; the flight target below keeps the
                        // camera's height, as the jump without a flight does.
                        float? CameraHeightAboveGround = _ctrlViewer.Runtime.Camera.GetCameraHeightAboveGround();
                        if (CameraHeightAboveGround != null) {
                            CameraHeightAboveGround = -1 * CameraHeightAboveGround;
                        } else {
                            CameraHeightAboveGround = (float) _ctrlViewer.Runtime.Camera.Position.Geo.Z;
                        }

                        // The target keeps the camera's current Geo.Z, so only the horizontal
                        // position changes.
                        Location target = new Location(xy[0] + offsetEasting, xy[1], Convert.ToDouble(_ctrlViewer.Runtime.Camera.Position.Geo.Z));
                        if (_svcFlight != null) {
                            _svcFlight.NavigateTo(target, null, true);
                        } else {
                            // Without a flight service the camera is set directly, with no
                            // animated flight.
                            _ctrlViewer.Runtime.Camera.Position = target;
                        }
                    }
                }
            } catch (Exception x) {
                ILog log = LogManager.GetLogger(GetType());
                log.Error(x.Message, x);
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, x, true);
            }
        }

        /// <summary>
        /// Keeps the two radios exclusive by hand: they sit in different panels, and WinForms only
        /// groups radio buttons within the same container.
        /// </summary>
        private void OnModeRadioBtnClick(object sender, EventArgs e)
        {
            if (sender == _radioIntegrated) {
                _radioOsm.Checked = false;

                // Switching to integrated mode drops the old street and house-number lists before
                // PerformSearch refills them.
                _lbStreets.Items.Clear();
                _comboHouseNumber.Items.Clear();
            }

            _lbResults.Items.Clear();
            if (_ctxHighlighting != null) {
                _ctxHighlighting.Clear();
            }
            _ctrlViewer.Runtime.Render();

            if (sender == _radioOsm) {
                _radioIntegrated.Checked = false;
            }
            if (_radioIntegrated.Checked) {
                PerformSearch();
            }

            // The street list and house numbers work only in integrated mode, and the web search
            // button only in web mode.
            _lbStreets.Enabled = _comboHouseNumber.Enabled = _radioIntegrated.Checked;
            _btnOsmSearch.Enabled = _radioOsm.Checked;
        }

        private void OnSelectedResultIndexChanged(object sender, EventArgs e)
        {
            // Any selection enables jumping; OnJumpBtnClick ignores items that are not result
            // wrappers.
            _btnJump.Enabled = _lbResults.SelectedIndex >= 0;

            if (_ctxHighlighting != null) {
                _ctxHighlighting.Clear();
                if (_lbResults.SelectedItem != null) {
                    // Only integrated results are highlighted, one building per result using its
                    // box and id; web results have no building to mark.
                    if (_lbResults.SelectedItem is IntegratedResultWrapper) {
                        foreach (AddressSearchService.AddressSearchResult result in ((IntegratedResultWrapper)_lbResults.SelectedItem).ResultList) {
                            _ctxHighlighting.AddBuilding(result.BoundingBox, result.Id, ViewerConstants.BoundingBoxActiveColor);
                        }
                    }
                }
                _ctrlViewer.Runtime.Render();
            }
        }

        private void OnDockStateChanged(object sender, EventArgs e)
        {
            try {
                // Hiding the docked window removes its highlights from the view so they do not
                // outlast the tool.
                if (DockState == DockState.Hidden) {
                    if (_ctxHighlighting != null) {
                        _ctxHighlighting.Clear();
                    }
                    _ctrlViewer.Runtime.Render();
                }
            } catch (Exception x) {
                ILog log = LogManager.GetLogger(GetType());
                log.Error(x.Message, x);
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, x, true);
            }
        }

        private void OnFormActivated(object sender, EventArgs e)
        {
            FetchAddressData();
        }

        private void OnFormVisibleChanged(object sender, EventArgs e)
        {
            FetchAddressData();
        }

        private void OnAddressInfoBtnClick(object sender, EventArgs e)
        {
            if (_svcOsmInfo != null) {
                GeoVector3 geo = _ctrlViewer.Runtime.Camera.Position.Geo;
                // The camera position is converted from Location.SRID to SRID 4326 before it is
                // passed to the info service as x and y.
                IPoint point = CoordinateTransformationWrapper.TransformGeometry(new NetTopologySuite.Geometries.Point((double)geo.X, (double)geo.Y), Shared.Classes.Location.SRID, 4326) as IPoint;

                _formProgress = new ProgressForm(MelnoNo.DesktopViewer.Properties.Resources.strPleaseWait, ProgressBarStyle.Marquee, true);
                // The handler is attached before the request so a quick answer is not missed;
                // ShowDialog then blocks here until the callback closes the dialog.
                _svcOsmInfo.AddressInfoReady += SvcOsmInfoOnAddressInfoReady;
                _svcOsmInfo.GetAddressInfo(point.X, point.Y, true);
                _formProgress.ShowDialog(this);
            }
        }

        private void SvcOsmInfoOnAddressInfoReady(object sender, OsmAddressInfoService.AddressInfoArgs e)
        {
            // One-shot handler: it detaches itself so each button click gets exactly one answer.
            _svcOsmInfo.AddressInfoReady -= SvcOsmInfoOnAddressInfoReady;
            // The info is shown only when _formProgress.IsClosed is false when the answer arrives;
            // the dialog is closed in both cases.
            bool bCanceled = !_formProgress.IsClosed;
            _formProgress.Close();

            if (bCanceled) {
                StringBuilder sb = new StringBuilder();
                // Each info pair becomes one "name: value" line of the message.
                foreach (Pair<string> pair in e.Info) {
                    sb.AppendLine(pair.value1 + ": " + pair.value2);
                }
                TemplateMessageBox.ShowDialog(this, _btnAddressInfo.Text, sb.ToString(), (Icon)null, MessageBoxButtons.OK, null, null, true);
            }
        }

        #endregion
        #region [Designer]
        private IContainer                                      components;
        private GroupBox                                        _grpResults;
        private ListBox                                         _lbResults;
        private Button                                          _btnJump;
        private GroupBox                                        _grpSearchParameters;
        private Panel                                           _pnlOsm;
        private RadioButton                                     _radioOsm;
        private Button                                          _btnOsmSearch;
        private Panel                                           _pnlIntegrated;
        private RadioButton                                     _radioIntegrated;
        private Label                                           label1;
        private ListBox                                         _lbStreets;
        private Label                                           _lblHouseNumber;
        private ComboBox                                        _comboHouseNumber;
        private TextBox                                         _textPostalCode;
        private Label                                           label5;
        private Label                                           _lblStreet;
        private TextBox                                         _textStreet;
        private Label                                           _lblCity;
        private TextBox                                         _textCity;
        private GroupBox                                        _grpInformation;
        private Button                                          _btnAddressInfo;

        /// <summary>
        /// Disposes the designer component container, then lets the base class release the window.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated layout: it also wires the control events that drive the tool, e.g. a
        /// double-click in the result list jumps like the jump button, and the street and city
        /// boxes start the web search on Enter.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AddressSearchForm));
            _grpResults = new GroupBox();
            _lbResults = new ListBox();
            _btnJump = new Button();
            _grpSearchParameters = new GroupBox();
            _pnlOsm = new Panel();
            _radioOsm = new RadioButton();
            _btnOsmSearch = new Button();
            _pnlIntegrated = new Panel();
            _radioIntegrated = new RadioButton();
            label1 = new Label();
            _lbStreets = new ListBox();
            _lblHouseNumber = new Label();
            _comboHouseNumber = new ComboBox();
            _textPostalCode = new TextBox();
            label5 = new Label();
            _lblStreet = new Label();
            _textStreet = new TextBox();
            _lblCity = new Label();
            _textCity = new TextBox();
            _grpInformation = new GroupBox();
            _btnAddressInfo = new Button();
            _pnlContent.SuspendLayout();
            _grpResults.SuspendLayout();
            _grpSearchParameters.SuspendLayout();
            _pnlOsm.SuspendLayout();
            _pnlIntegrated.SuspendLayout();
            _grpInformation.SuspendLayout();
            SuspendLayout();
            // 
            // _lblDescription
            // 
            resources.ApplyResources(_lblDescription, "_lblDescription");
            _hlpProvider.SetHelpKeyword(_lblDescription, resources.GetString("_lblDescription.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_lblDescription, (HelpNavigator)resources.GetObject("_lblDescription.HelpNavigator"));
            _hlpProvider.SetHelpString(_lblDescription, resources.GetString("_lblDescription.HelpString"));
            _hlpProvider.SetShowHelp(_lblDescription, (bool)resources.GetObject("_lblDescription.ShowHelp"));
            _ttControls.SetToolTip(_lblDescription, resources.GetString("_lblDescription.ToolTip"));
            // 
            // _lblTitle
            // 
            resources.ApplyResources(_lblTitle, "_lblTitle");
            _hlpProvider.SetHelpKeyword(_lblTitle, resources.GetString("_lblTitle.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_lblTitle, (HelpNavigator)resources.GetObject("_lblTitle.HelpNavigator"));
            _hlpProvider.SetHelpString(_lblTitle, resources.GetString("_lblTitle.HelpString"));
            _hlpProvider.SetShowHelp(_lblTitle, (bool)resources.GetObject("_lblTitle.ShowHelp"));
            _ttControls.SetToolTip(_lblTitle, resources.GetString("_lblTitle.ToolTip"));
            // 
            // _hlpProvider
            // 
            resources.ApplyResources(_hlpProvider, "_hlpProvider");
            // 
            // _pnlContent
            // 
            resources.ApplyResources(_pnlContent, "_pnlContent");
            _pnlContent.Controls.Add(_grpInformation);
            _pnlContent.Controls.Add(_grpResults);
            _pnlContent.Controls.Add(_grpSearchParameters);
            _hlpProvider.SetHelpKeyword(_pnlContent, resources.GetString("_pnlContent.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_pnlContent, (HelpNavigator)resources.GetObject("_pnlContent.HelpNavigator"));
            _hlpProvider.SetHelpString(_pnlContent, resources.GetString("_pnlContent.HelpString"));
            _hlpProvider.SetShowHelp(_pnlContent, (bool)resources.GetObject("_pnlContent.ShowHelp"));
            _ttControls.SetToolTip(_pnlContent, resources.GetString("_pnlContent.ToolTip"));
            // 
            // _grpResults
            // 
            resources.ApplyResources(_grpResults, "_grpResults");
            _grpResults.Controls.Add(_lbResults);
            _grpResults.Controls.Add(_btnJump);
            _hlpProvider.SetHelpKeyword(_grpResults, resources.GetString("_grpResults.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_grpResults, (HelpNavigator)resources.GetObject("_grpResults.HelpNavigator"));
            _hlpProvider.SetHelpString(_grpResults, resources.GetString("_grpResults.HelpString"));
            _grpResults.Name = "_grpResults";
            _hlpProvider.SetShowHelp(_grpResults, (bool)resources.GetObject("_grpResults.ShowHelp"));
            _grpResults.TabStop = false;
            _ttControls.SetToolTip(_grpResults, resources.GetString("_grpResults.ToolTip"));
            // 
            // _lbResults
            // 
            resources.ApplyResources(_lbResults, "_lbResults");
            _lbResults.FormattingEnabled = true;
            _hlpProvider.SetHelpKeyword(_lbResults, resources.GetString("_lbResults.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_lbResults, (HelpNavigator)resources.GetObject("_lbResults.HelpNavigator"));
            _hlpProvider.SetHelpString(_lbResults, resources.GetString("_lbResults.HelpString"));
            _lbResults.Name = "_lbResults";
            _hlpProvider.SetShowHelp(_lbResults, (bool)resources.GetObject("_lbResults.ShowHelp"));
            _ttControls.SetToolTip(_lbResults, resources.GetString("_lbResults.ToolTip"));
            _lbResults.SelectedIndexChanged += OnSelectedResultIndexChanged;
            _lbResults.DoubleClick += OnJumpBtnClick;
            // 
            // _btnJump
            // 
            resources.ApplyResources(_btnJump, "_btnJump");
            _hlpProvider.SetHelpKeyword(_btnJump, resources.GetString("_btnJump.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_btnJump, (HelpNavigator)resources.GetObject("_btnJump.HelpNavigator"));
            _hlpProvider.SetHelpString(_btnJump, resources.GetString("_btnJump.HelpString"));
            _btnJump.Name = "_btnJump";
            _hlpProvider.SetShowHelp(_btnJump, (bool)resources.GetObject("_btnJump.ShowHelp"));
            _ttControls.SetToolTip(_btnJump, resources.GetString("_btnJump.ToolTip"));
            _btnJump.UseVisualStyleBackColor = true;
            _btnJump.Click += OnJumpBtnClick;
            // 
            // _grpSearchParameters
            // 
            resources.ApplyResources(_grpSearchParameters, "_grpSearchParameters");
            _grpSearchParameters.Controls.Add(_pnlOsm);
            _grpSearchParameters.Controls.Add(_pnlIntegrated);
            _grpSearchParameters.Controls.Add(_textPostalCode);
            _grpSearchParameters.Controls.Add(label5);
            _grpSearchParameters.Controls.Add(_lblStreet);
            _grpSearchParameters.Controls.Add(_textStreet);
            _grpSearchParameters.Controls.Add(_lblCity);
            _grpSearchParameters.Controls.Add(_textCity);
            _hlpProvider.SetHelpKeyword(_grpSearchParameters, resources.GetString("_grpSearchParameters.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_grpSearchParameters, (HelpNavigator)resources.GetObject("_grpSearchParameters.HelpNavigator"));
            _hlpProvider.SetHelpString(_grpSearchParameters, resources.GetString("_grpSearchParameters.HelpString"));
            _grpSearchParameters.Name = "_grpSearchParameters";
            _hlpProvider.SetShowHelp(_grpSearchParameters, (bool)resources.GetObject("_grpSearchParameters.ShowHelp"));
            _grpSearchParameters.TabStop = false;
            _ttControls.SetToolTip(_grpSearchParameters, resources.GetString("_grpSearchParameters.ToolTip"));
            // 
            // _pnlOsm
            // 
            resources.ApplyResources(_pnlOsm, "_pnlOsm");
            _pnlOsm.Controls.Add(_radioOsm);
            _pnlOsm.Controls.Add(_btnOsmSearch);
            _hlpProvider.SetHelpKeyword(_pnlOsm, resources.GetString("_pnlOsm.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_pnlOsm, (HelpNavigator)resources.GetObject("_pnlOsm.HelpNavigator"));
            _hlpProvider.SetHelpString(_pnlOsm, resources.GetString("_pnlOsm.HelpString"));
            _pnlOsm.Name = "_pnlOsm";
            _hlpProvider.SetShowHelp(_pnlOsm, (bool)resources.GetObject("_pnlOsm.ShowHelp"));
            _ttControls.SetToolTip(_pnlOsm, resources.GetString("_pnlOsm.ToolTip"));
            // 
            // _radioOsm
            // 
            resources.ApplyResources(_radioOsm, "_radioOsm");
            _hlpProvider.SetHelpKeyword(_radioOsm, resources.GetString("_radioOsm.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_radioOsm, (HelpNavigator)resources.GetObject("_radioOsm.HelpNavigator"));
            _hlpProvider.SetHelpString(_radioOsm, resources.GetString("_radioOsm.HelpString"));
            _radioOsm.Name = "_radioOsm";
            _hlpProvider.SetShowHelp(_radioOsm, (bool)resources.GetObject("_radioOsm.ShowHelp"));
            _radioOsm.TabStop = true;
            _ttControls.SetToolTip(_radioOsm, resources.GetString("_radioOsm.ToolTip"));
            _radioOsm.UseVisualStyleBackColor = true;
            _radioOsm.Click += OnModeRadioBtnClick;
            // 
            // _btnOsmSearch
            // 
            resources.ApplyResources(_btnOsmSearch, "_btnOsmSearch");
            _hlpProvider.SetHelpKeyword(_btnOsmSearch, resources.GetString("_btnOsmSearch.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_btnOsmSearch, (HelpNavigator)resources.GetObject("_btnOsmSearch.HelpNavigator"));
            _hlpProvider.SetHelpString(_btnOsmSearch, resources.GetString("_btnOsmSearch.HelpString"));
            _btnOsmSearch.Name = "_btnOsmSearch";
            _hlpProvider.SetShowHelp(_btnOsmSearch, (bool)resources.GetObject("_btnOsmSearch.ShowHelp"));
            _ttControls.SetToolTip(_btnOsmSearch, resources.GetString("_btnOsmSearch.ToolTip"));
            _btnOsmSearch.UseVisualStyleBackColor = true;
            _btnOsmSearch.Click += OnStartOsmSearchBtnClick;
            // 
            // _pnlIntegrated
            // 
            resources.ApplyResources(_pnlIntegrated, "_pnlIntegrated");
            _pnlIntegrated.Controls.Add(_radioIntegrated);
            _pnlIntegrated.Controls.Add(label1);
            _pnlIntegrated.Controls.Add(_lbStreets);
            _pnlIntegrated.Controls.Add(_lblHouseNumber);
            _pnlIntegrated.Controls.Add(_comboHouseNumber);
            _hlpProvider.SetHelpKeyword(_pnlIntegrated, resources.GetString("_pnlIntegrated.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_pnlIntegrated, (HelpNavigator)resources.GetObject("_pnlIntegrated.HelpNavigator"));
            _hlpProvider.SetHelpString(_pnlIntegrated, resources.GetString("_pnlIntegrated.HelpString"));
            _pnlIntegrated.Name = "_pnlIntegrated";
            _hlpProvider.SetShowHelp(_pnlIntegrated, (bool)resources.GetObject("_pnlIntegrated.ShowHelp"));
            _ttControls.SetToolTip(_pnlIntegrated, resources.GetString("_pnlIntegrated.ToolTip"));
            // 
            // _radioIntegrated
            // 
            resources.ApplyResources(_radioIntegrated, "_radioIntegrated");
            _hlpProvider.SetHelpKeyword(_radioIntegrated, resources.GetString("_radioIntegrated.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_radioIntegrated, (HelpNavigator)resources.GetObject("_radioIntegrated.HelpNavigator"));
            _hlpProvider.SetHelpString(_radioIntegrated, resources.GetString("_radioIntegrated.HelpString"));
            _radioIntegrated.Name = "_radioIntegrated";
            _hlpProvider.SetShowHelp(_radioIntegrated, (bool)resources.GetObject("_radioIntegrated.ShowHelp"));
            _radioIntegrated.TabStop = true;
            _ttControls.SetToolTip(_radioIntegrated, resources.GetString("_radioIntegrated.ToolTip"));
            _radioIntegrated.UseVisualStyleBackColor = true;
            _radioIntegrated.Click += OnModeRadioBtnClick;
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            _hlpProvider.SetHelpKeyword(label1, resources.GetString("label1.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(label1, (HelpNavigator)resources.GetObject("label1.HelpNavigator"));
            _hlpProvider.SetHelpString(label1, resources.GetString("label1.HelpString"));
            label1.Name = "label1";
            _hlpProvider.SetShowHelp(label1, (bool)resources.GetObject("label1.ShowHelp"));
            _ttControls.SetToolTip(label1, resources.GetString("label1.ToolTip"));
            // 
            // _lbStreets
            // 
            resources.ApplyResources(_lbStreets, "_lbStreets");
            _lbStreets.FormattingEnabled = true;
            _hlpProvider.SetHelpKeyword(_lbStreets, resources.GetString("_lbStreets.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_lbStreets, (HelpNavigator)resources.GetObject("_lbStreets.HelpNavigator"));
            _hlpProvider.SetHelpString(_lbStreets, resources.GetString("_lbStreets.HelpString"));
            _lbStreets.Name = "_lbStreets";
            _hlpProvider.SetShowHelp(_lbStreets, (bool)resources.GetObject("_lbStreets.ShowHelp"));
            _ttControls.SetToolTip(_lbStreets, resources.GetString("_lbStreets.ToolTip"));
            _lbStreets.SelectedIndexChanged += OnSelectedStreetIndexChanged;
            // 
            // _lblHouseNumber
            // 
            resources.ApplyResources(_lblHouseNumber, "_lblHouseNumber");
            _hlpProvider.SetHelpKeyword(_lblHouseNumber, resources.GetString("_lblHouseNumber.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_lblHouseNumber, (HelpNavigator)resources.GetObject("_lblHouseNumber.HelpNavigator"));
            _hlpProvider.SetHelpString(_lblHouseNumber, resources.GetString("_lblHouseNumber.HelpString"));
            _lblHouseNumber.Name = "_lblHouseNumber";
            _hlpProvider.SetShowHelp(_lblHouseNumber, (bool)resources.GetObject("_lblHouseNumber.ShowHelp"));
            _ttControls.SetToolTip(_lblHouseNumber, resources.GetString("_lblHouseNumber.ToolTip"));
            // 
            // _comboHouseNumber
            // 
            resources.ApplyResources(_comboHouseNumber, "_comboHouseNumber");
            _comboHouseNumber.DropDownStyle = ComboBoxStyle.DropDownList;
            _comboHouseNumber.FormattingEnabled = true;
            _hlpProvider.SetHelpKeyword(_comboHouseNumber, resources.GetString("_comboHouseNumber.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_comboHouseNumber, (HelpNavigator)resources.GetObject("_comboHouseNumber.HelpNavigator"));
            _hlpProvider.SetHelpString(_comboHouseNumber, resources.GetString("_comboHouseNumber.HelpString"));
            _comboHouseNumber.Name = "_comboHouseNumber";
            _hlpProvider.SetShowHelp(_comboHouseNumber, (bool)resources.GetObject("_comboHouseNumber.ShowHelp"));
            _ttControls.SetToolTip(_comboHouseNumber, resources.GetString("_comboHouseNumber.ToolTip"));
            _comboHouseNumber.SelectedIndexChanged += OnSelectedHouseNumberIndexChanged;
            // 
            // _textPostalCode
            // 
            resources.ApplyResources(_textPostalCode, "_textPostalCode");
            _hlpProvider.SetHelpKeyword(_textPostalCode, resources.GetString("_textPostalCode.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_textPostalCode, (HelpNavigator)resources.GetObject("_textPostalCode.HelpNavigator"));
            _hlpProvider.SetHelpString(_textPostalCode, resources.GetString("_textPostalCode.HelpString"));
            _textPostalCode.Name = "_textPostalCode";
            _hlpProvider.SetShowHelp(_textPostalCode, (bool)resources.GetObject("_textPostalCode.ShowHelp"));
            _ttControls.SetToolTip(_textPostalCode, resources.GetString("_textPostalCode.ToolTip"));
            _textPostalCode.TextChanged += OnSearchParametersTextChanged;
            _textPostalCode.KeyPress += OnZipTextKeyPress;
            // 
            // label5
            // 
            resources.ApplyResources(label5, "label5");
            _hlpProvider.SetHelpKeyword(label5, resources.GetString("label5.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(label5, (HelpNavigator)resources.GetObject("label5.HelpNavigator"));
            _hlpProvider.SetHelpString(label5, resources.GetString("label5.HelpString"));
            label5.Name = "label5";
            _hlpProvider.SetShowHelp(label5, (bool)resources.GetObject("label5.ShowHelp"));
            _ttControls.SetToolTip(label5, resources.GetString("label5.ToolTip"));
            // 
            // _lblStreet
            // 
            resources.ApplyResources(_lblStreet, "_lblStreet");
            _hlpProvider.SetHelpKeyword(_lblStreet, resources.GetString("_lblStreet.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_lblStreet, (HelpNavigator)resources.GetObject("_lblStreet.HelpNavigator"));
            _hlpProvider.SetHelpString(_lblStreet, resources.GetString("_lblStreet.HelpString"));
            _lblStreet.Name = "_lblStreet";
            _hlpProvider.SetShowHelp(_lblStreet, (bool)resources.GetObject("_lblStreet.ShowHelp"));
            _ttControls.SetToolTip(_lblStreet, resources.GetString("_lblStreet.ToolTip"));
            // 
            // _textStreet
            // 
            resources.ApplyResources(_textStreet, "_textStreet");
            _hlpProvider.SetHelpKeyword(_textStreet, resources.GetString("_textStreet.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_textStreet, (HelpNavigator)resources.GetObject("_textStreet.HelpNavigator"));
            _hlpProvider.SetHelpString(_textStreet, resources.GetString("_textStreet.HelpString"));
            _textStreet.Name = "_textStreet";
            _hlpProvider.SetShowHelp(_textStreet, (bool)resources.GetObject("_textStreet.ShowHelp"));
            _ttControls.SetToolTip(_textStreet, resources.GetString("_textStreet.ToolTip"));
            _textStreet.TextChanged += OnSearchParametersTextChanged;
            _textStreet.KeyPress += OnHandleEnterPress;
            // 
            // _lblCity
            // 
            resources.ApplyResources(_lblCity, "_lblCity");
            _hlpProvider.SetHelpKeyword(_lblCity, resources.GetString("_lblCity.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_lblCity, (HelpNavigator)resources.GetObject("_lblCity.HelpNavigator"));
            _hlpProvider.SetHelpString(_lblCity, resources.GetString("_lblCity.HelpString"));
            _lblCity.Name = "_lblCity";
            _hlpProvider.SetShowHelp(_lblCity, (bool)resources.GetObject("_lblCity.ShowHelp"));
            _ttControls.SetToolTip(_lblCity, resources.GetString("_lblCity.ToolTip"));
            // 
            // _textCity
            // 
            resources.ApplyResources(_textCity, "_textCity");
            _hlpProvider.SetHelpKeyword(_textCity, resources.GetString("_textCity.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_textCity, (HelpNavigator)resources.GetObject("_textCity.HelpNavigator"));
            _hlpProvider.SetHelpString(_textCity, resources.GetString("_textCity.HelpString"));
            _textCity.Name = "_textCity";
            _hlpProvider.SetShowHelp(_textCity, (bool)resources.GetObject("_textCity.ShowHelp"));
            _ttControls.SetToolTip(_textCity, resources.GetString("_textCity.ToolTip"));
            _textCity.TextChanged += OnSearchParametersTextChanged;
            _textCity.KeyPress += OnHandleEnterPress;
            // 
            // _grpInformation
            // 
            resources.ApplyResources(_grpInformation, "_grpInformation");
            _grpInformation.Controls.Add(_btnAddressInfo);
            _hlpProvider.SetHelpKeyword(_grpInformation, resources.GetString("_grpInformation.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_grpInformation, (HelpNavigator)resources.GetObject("_grpInformation.HelpNavigator"));
            _hlpProvider.SetHelpString(_grpInformation, resources.GetString("_grpInformation.HelpString"));
            _grpInformation.Name = "_grpInformation";
            _hlpProvider.SetShowHelp(_grpInformation, (bool)resources.GetObject("_grpInformation.ShowHelp"));
            _grpInformation.TabStop = false;
            _ttControls.SetToolTip(_grpInformation, resources.GetString("_grpInformation.ToolTip"));
            // 
            // _btnAddressInfo
            // 
            resources.ApplyResources(_btnAddressInfo, "_btnAddressInfo");
            _hlpProvider.SetHelpKeyword(_btnAddressInfo, resources.GetString("_btnAddressInfo.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_btnAddressInfo, (HelpNavigator)resources.GetObject("_btnAddressInfo.HelpNavigator"));
            _hlpProvider.SetHelpString(_btnAddressInfo, resources.GetString("_btnAddressInfo.HelpString"));
            _btnAddressInfo.Name = "_btnAddressInfo";
            _hlpProvider.SetShowHelp(_btnAddressInfo, (bool)resources.GetObject("_btnAddressInfo.ShowHelp"));
            _ttControls.SetToolTip(_btnAddressInfo, resources.GetString("_btnAddressInfo.ToolTip"));
            _btnAddressInfo.UseVisualStyleBackColor = true;
            _btnAddressInfo.Click += OnAddressInfoBtnClick;
            // 
            // AddressSearchForm
            // 
            resources.ApplyResources(this, "$this");
            Appearance.FontSizeDelta = (int)resources.GetObject("AddressSearchForm.Appearance.FontSizeDelta");
            Appearance.FontStyleDelta = (FontStyle)resources.GetObject("AddressSearchForm.Appearance.FontStyleDelta");
            Appearance.GradientMode = (System.Drawing.Drawing2D.LinearGradientMode)resources.GetObject("AddressSearchForm.Appearance.GradientMode");
            Appearance.Image = (Image)resources.GetObject("AddressSearchForm.Appearance.Image");
            Appearance.Options.UseFont = true;
            Description = "Suche nach Straße und Hausnummer";
            _hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            _hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            Name = "AddressSearchForm";
            _hlpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            _ttControls.SetToolTip(this, resources.GetString("$this.ToolTip"));
            DockStateChanged += OnDockStateChanged;
            Activated += OnFormActivated;
            VisibleChanged += OnFormVisibleChanged;
            _pnlContent.ResumeLayout(false);
            _grpResults.ResumeLayout(false);
            _grpSearchParameters.ResumeLayout(false);
            _grpSearchParameters.PerformLayout();
            _pnlOsm.ResumeLayout(false);
            _pnlOsm.PerformLayout();
            _pnlIntegrated.ResumeLayout(false);
            _pnlIntegrated.PerformLayout();
            _grpInformation.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
        #region [Search Service Definition] 
        /// <summary>
        /// Web address search backend that builds a geocoding request URL from the address and
        /// turns the JSON response into result entries.
        /// </summary>
        internal class AddressSearchGoogle: WebAddressSearchService.AddressSearch
        {
            /// <summary>
            /// Fixed request parameters; the address is appended after the final parameter name.
            /// </summary>
            internal const string BaseUrl = "http://maps.google.com/maps/api/geocode/json?region=DE&language=de&sensor=false&address=";

            protected override string GenerateRequestUrl(string strAddress)
            {
                // Only spaces are replaced, e.g. "Marktplatz 5, Bonn" is appended as
                // "Marktplatz+5,+Bonn"; other characters are appended as given.
                string strQuery = strAddress.Replace(' ', '+');
                return BaseUrl + strQuery;
            }

            protected override void GetResults(Stream inStream)
            {
    	        using (JsonReader reader = new JsonTextReader(new StreamReader(inStream))) {
    	            JContainer json = (JContainer) new JsonSerializer().Deserialize(reader);
    	            // Results are read only when the response has both "results" and "status" and
    	            // the status text is "OK"; otherwise nothing is added.
    	            if (json[@"results"] != null && json[@"status"] != null && json[@"status"].ToString() == "OK") {
    	                foreach (JToken result in json[@"results"]) {
    	                    if (result[@"formatted_address"] != null) {
    	                        string resultAddress = result[@"formatted_address"].ToString();
    	                        // An entry needs a formatted address and a geometry location;
    	                        // latitude and longitude are then passed to AddToResultList in
    	                        // that order.
    	                        if (result[@"geometry"] != null && result[@"geometry"][@"location"] != null) {
    	                            double latitude = result[@"geometry"][@"location"][@"lat"].Value<double>();
    	                            double longitude = result[@"geometry"][@"location"][@"lng"].Value<double>();
    	                            AddToResultList(resultAddress, Convert.ToDouble(latitude), Convert.ToDouble(longitude));
    	                        }
    	                    }
    	                }
    	            }
    	        }
            }
        }
        #endregion
        #region [Helper Classes] 
        /// <summary>
        /// Combo entry for one house number that keeps every integrated result sharing it; the list
        /// is never empty because OnStreetSearchResultReady creates it with one result.
        /// </summary>
        private class IntegratedHouseNumberWrapper
        {
            internal IList<AddressSearchService.AddressSearchResult> ResultList { get; private set; }

            internal IntegratedHouseNumberWrapper(IList<AddressSearchService.AddressSearchResult> listResults)
            {
                ResultList = listResults;
            }

            public override string ToString()
            {
                // Displays the first result's house number, which is the same for every result in
                // the list.
                return ResultList[0].HouseNumber;
            }
        }

        /// <summary>
        /// Result-list entry for one integrated address; it keeps all results for that house number
        /// so the jump and the highlight cover them all.
        /// </summary>
        private class IntegratedResultWrapper
        {
            internal IList<AddressSearchService.AddressSearchResult> ResultList { get; private set; }

            internal IntegratedResultWrapper(IList<AddressSearchService.AddressSearchResult> listResults)
            {
                ResultList = listResults;
            }

            public override string ToString()
            {
                // Shows street and house number of the first result, e.g. "Hauptstr." and "2" give
                // "Hauptstr. 2".
                return ResultList[0].Street + " " + ResultList[0].HouseNumber;
            }
        }

        /// <summary>
        /// Result-list entry for one web search hit, keeping the coordinates that OnJumpBtnClick
        /// reprojects and the text shown in the list.
        /// </summary>
        private class OsmResultWrapper
        {
            internal Double Lat { get; private set; }
            internal Double Lon { get; private set; }
            internal string Text { get; private set; }

            /// <summary>
            /// The first value of the triple becomes the latitude, the second the longitude and the
            /// third the display text.
            /// </summary>
            internal OsmResultWrapper(Triple<Double, Double, string> triple)
            {
                Lat = triple.value1;
                Lon = triple.value2;
                Text = triple.value3;
            }

            public override string ToString()
            {
                return Text;
            }
        }
        #endregion
    }
}
