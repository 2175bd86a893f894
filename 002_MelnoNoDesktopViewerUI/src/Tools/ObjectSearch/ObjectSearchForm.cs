/*
 * Lets the user search model objects by their attribute values and shows the hits in a grid,
 * optionally outlining their bounding boxes in the 3D view. OnModelLoaded activates the search,
 * flight and highlighting services, and FetchObjectData asks the search service for attribute
 * metadata while the form is visible. OnObjectDataFetched unlocks the UI and builds grid columns,
 * the column menu, a first criteria row and the colour-attribute list from that metadata.
 * OnSearchBtnClick turns the criteria rows into a query string with $n placeholders and starts an
 * asynchronous search whose callback, OnSearchFinished, chooses visible columns, fills rows and
 * creates highlights. Each row, its QueryResult and its highlight are tied together through their
 * Tag properties, which the clear, visibility, selection and recolouring handlers follow;
 * OnModelClosed releases the services and the highlighting context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Semantic;
using MelnoNo.BasicRuntime.Semantic.Databases;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.DesktopViewer.UI.General;
using log4net;
using Shared.CCF3;
using Shared.Classes;
using Shared.Semantic;
using Shared.UI.Forms;
using SlimMath;
using WeifenLuo.WinFormsUI.Docking;
using MelnoNo.DesktopViewer.Properties;
using CityViewer.XML.Constants;
using CityViewer.XML.Tools;
// ReSharper disable LocalizableElement

namespace MelnoNo.DesktopViewer.UI.Tools.ObjectSearch
{
	[global::System.Runtime.InteropServices.ComVisible(false)]
	internal partial class ObjectSearchForm : TemplateToolWindow
   {
      #region constants & fields

      /// <summary>
      /// Key under which the highlighting service hands out this form's own context; the context is
      /// fetched with it in OnModelLoaded and disposed in OnModelClosed.
      /// </summary>
      private const string HighlightingContextKey = "ObjectSearchHighlightingContext";

      /// <summary>
      /// Criteria rows currently placed in _floCriteria, kept in step with the panel by
      /// AddNewCriteria, ClearCriteria and OnDeleteCriteriaBtnClick; OnSearchFinished reads the
      /// selected attributes from this list.
      /// </summary>
      private readonly IList<CriteriaControl> _listSearchCriteria;
      /// <summary>
      /// Designer caption of the results group; OnSearchFinished appends the hit count to it and
      /// ClearResults puts it back.
      /// </summary>
      private readonly string _strResultGroupCaption;
      /// <summary>
      /// Status-strip label showing a lock image and tooltip, switched to the unlocked image once
      /// metadata for the current model is available.
      /// </summary>
      private readonly ToolStripLabel _tslObjectSearch;
      /// <summary>
      /// Maps each distinct value of the chosen colour attribute (null becomes an empty string) to
      /// a running index for GetRandomColor: the first new value gets 0, the next 1, and so on. It
      /// is only replaced when the colour attribute changes, so one value keeps its colour across
      /// searches.
      /// </summary>
      private Dictionary<object, int> _dicColor;
      /// <summary>
      /// Stays null when the highlighting service is not supported; every highlighting path checks
      /// it or _svcHighlighting first.
      /// </summary>
      private HighlightingService.HighlightingContext _ctxHighlighting;
      /// <summary>
      /// Highlight of the selected grid row, drawn in the active colour;
      /// OnResultsGridSelectionChanged sets it back to the inactive colour before choosing a new
      /// one.
      /// </summary>
      private HighlightingService.Highlight _hoSelected;
      private ObjectSearchSettings _settings;
      private FlightService _svcFlight;
      private HighlightingService _svcHighlighting;
      private ObjectSearchService _svcSearch;
      /// <summary>
      /// Orders string cells in GvSearchResultsOnSortCompare when the two strings do not both parse
      /// as dates.
      /// </summary>
      private readonly NaturalComparer _gridCompraComparer;

      #endregion

      #region properties

      /// <summary>
      /// The getter copies the current control state into _settings only after the window handle
      /// exists, so before that the stored values come back unchanged.
      /// </summary>
      protected internal override ToolSettings Settings
      {
         get
         {
            if (IsHandleCreated)
            {
               _settings.HighlightResults = _cbHighlightResults.Checked;
               _settings.LimitResults = _cbLimitResults.Checked;
               int iLimit;
               // Limit text that does not parse, such as "abc", leaves the previous
               // ResultCountLimit in place; "250" stores 250.
               if (int.TryParse(_textLimitResults.Text, out iLimit))
                  _settings.ResultCountLimit = iLimit;
            }
            return _settings;
         }
         set
         {
            // The as cast gives null for a settings object of any other type.
            _settings = value as ObjectSearchSettings;
            SetCheckDirtyingSettings(_settings);
         }
      }

      #endregion

      /// <summary>
      /// InitializeComponent must run first because later steps read _grpResults.Text and insert
      /// into _stripStatus.
      /// </summary>
      internal ObjectSearchForm(CityViewerControl ctrlViewer)
         : base(ctrlViewer, ToolCategory.SearchInformation, MelnoNo.DesktopViewer.Properties.Resources.strDownloadingTipTitle, MelnoNo.DesktopViewer.Properties.Resources.strDownloadingTipText)
      {
         InitializeComponent();
         _settings = new ObjectSearchSettings(GetType().FullName);
         _listSearchCriteria = new List<CriteriaControl>();
         _gridCompraComparer = new NaturalComparer();
         _dicColor = new Dictionary<object, int>();
         _strResultGroupCaption = _grpResults.Text;
         _settings = new ObjectSearchSettings(GetType().FullName);
         // Inserted at index 0 so the lock label is the first item of the status strip; it starts
         // locked until metadata arrives.
         _tslObjectSearch = new ToolStripLabel(MelnoNo.DesktopViewer.Properties.Resources.strLabelObjectSearch, MelnoNo.DesktopViewer.Properties.Resources.imgLock16);
         _stripStatus.Items.Insert(0, _tslObjectSearch);
         _gvSearchResults.DefaultCellStyle.SelectionForeColor = Color.Black;
         // Selected rows use black text on the active bounding-box colour with its luminance
         // scaled by 0.5, so the grid selection matches the highlighted box in the view.
         _gvSearchResults.DefaultCellStyle.SelectionBackColor = Shared.Classes.Tools.ColorMultiplyLuminance(ViewerConstants.BoundingBoxActiveColor, 0.5f);
         _gvSearchResults.SortCompare += GvSearchResultsOnSortCompare;
      }

      /// <summary>
      /// Custom ordering used when the grid sorts a column; both cells must hold the same type
      /// (double, string, DateTime or int), otherwise Handled stays false and the grid's default
      /// comparison applies.
      /// </summary>
      private void GvSearchResultsOnSortCompare(object sender, DataGridViewSortCompareEventArgs e)
      {
         if (e.CellValue1 is double && e.CellValue2 is double)
         {
            e.SortResult = ((double) e.CellValue1).CompareTo((double) e.CellValue2);
            e.Handled = true;
         }
         else if (e.CellValue1 is string && e.CellValue2 is string)
         {
            // Strings are tried as dates first because OnSearchFinished turns date-only values
            // into short date strings; these then sort by time rather than as text.
            DateTime dTime, eTime;
            if (DateTime.TryParse((string) e.CellValue1, out dTime) && DateTime.TryParse((string) e.CellValue2, out eTime))
               e.SortResult = dTime.CompareTo(eTime);
            else
               e.SortResult = _gridCompraComparer.Compare((string) e.CellValue1, (string) e.CellValue2);
            e.Handled = true;
         }
         else if (e.CellValue1 is DateTime && e.CellValue2 is DateTime)
         {
            e.Handled = true;
            e.SortResult = ((DateTime) e.CellValue1).CompareTo((DateTime)e.CellValue2);
         }
         else if (e.CellValue1 is int && e.CellValue2 is int)
         {
            e.Handled = true;
            e.SortResult = ((int) e.CellValue1).CompareTo((int) e.CellValue2);
         }
      }

      /// <summary>
      /// Copies the stored settings into the controls; the colour combo is enabled only while
      /// highlighting is on, the same rule OnHighlightCheckClick keeps.
      /// </summary>
      protected override void InitializeUi()
      {
         base.InitializeUi();
         _tslObjectSearch.Enabled = true;
         _cbHighlightResults.Checked = _settings.HighlightResults;
         _comboColorAttribute.Enabled = _settings.HighlightResults;
         _cbLimitResults.Checked = _settings.LimitResults;
         _textLimitResults.Text = _settings.ResultCountLimit.ToString();
      }

      #region event handlers

      /// <summary>
      /// The outer NotSupportedException means the search service is missing, and the form then
      /// stays without search; the inner one leaves flight and highlighting unset, which their
      /// handlers test for. base.OnModelLoaded runs in finally, so it runs on every path.
      /// </summary>
      protected override void OnModelLoaded(object sender, EventArgs<CityModel> e)
      {
         try
         {
            try
            {
               _svcSearch = e.Value.ServiceManager.ActivateService<ObjectSearchService>();
               // Subscribed before FetchObjectData below, so the completion of the first fetch
               // reaches OnObjectDataFetched.
               _svcSearch.DataFetched += OnObjectDataFetched;
               try
               {
                  _svcFlight = e.Value.ServiceManager.ActivateService<FlightService>();
                  _svcHighlighting = e.Value.ServiceManager.ActivateService<HighlightingService>();
                  _ctxHighlighting = _svcHighlighting.GetContext(HighlightingContextKey);
               }
               catch (NotSupportedException)
               {
                  // navigation and highlighting are optional
               }
               SetProgressToolTipText(MelnoNo.DesktopViewer.Properties.Resources.strDownloadingTipTitle, MelnoNo.DesktopViewer.Properties.Resources.strDownloadingTipText);
               // A hidden form does not fetch now; Activated and VisibleChanged call
               // FetchObjectData later.
               if (Visible)
                  FetchObjectData();
            }
            catch (NotSupportedException)
            {
               // object search is not available for this model
            }
         }
         catch (Exception ex)
         {
            if (Debugger.IsAttached)
               Debugger.Break();
            LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
         }
         finally
         {
            base.OnModelLoaded(sender, e);
         }
      }

      /// <summary>
      /// Calls the base handler, does nothing more if no window handle exists, and moves the rest
      /// onto the UI thread. It saves the highlight checkbox into the settings, then in finally
      /// drops the services, unsubscribes DataFetched and disposes the highlighting context, even
      /// if saving threw.
      /// </summary>
      protected override void OnModelClosed(object sender, EventArgs e)
      {
         base.OnModelClosed(sender, e);
         if (!IsHandleCreated)
            return;
         if (InvokeRequired)
         {
            // Re-runs this whole method on the UI thread and returns, so the controls are only
            // touched from that thread.
            BeginInvoke(new EventHandler(OnModelClosed), sender, e);
            return;
         }
         try
         {
            _settings.HighlightResults = _cbHighlightResults.Checked;
         }
         catch (Exception ex)
         {
            LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
         }
         finally
         {
            _svcFlight = null;
            if (_svcSearch != null)
            {
               _svcSearch.DataFetched -= OnObjectDataFetched;
               _svcSearch = null;
            }
            _hoSelected = null;
            if (_svcHighlighting != null)
            {
               if (_ctxHighlighting != null)
               {
                  // Disposing the context happens here while the service reference is still set;
                  // afterwards both fields are null, which turns off every highlighting path.
                  _ctxHighlighting.Dispose();
                  _ctxHighlighting = null;
               }
               _svcHighlighting = null;
            }
         }
      }

      /// <summary>
      /// Brings the form back to its locked, empty state: the split container is disabled until
      /// OnObjectDataFetched enables it again; base.ResetUi runs in finally.
      /// </summary>
      protected override void ResetUi()
      {
         try
         {
            _splitContainer.Enabled = false;
            ClearCriteria();
            ClearResults();
            // Columns are cleared only after ClearResults, which still needs the rows and their
            // tags to dispose the highlights.
            _gvSearchResults.Columns.Clear();
            _tslObjectSearch.Enabled = false;
            _tslObjectSearch.Image = MelnoNo.DesktopViewer.Properties.Resources.imgLock16;
            _tslObjectSearch.ToolTipText = MelnoNo.DesktopViewer.Properties.Resources.strFeatureLocked;
         }
         catch (Exception ex)
         {
            LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
         }
         finally
         {
            base.ResetUi();
         }
      }


      /// <summary>
      /// Starts a metadata download only with a service and a visible form, and skips URLs whose
      /// fetch already failed or whose data is already there, so repeated activation does not
      /// download again. The progress bar shown here is hidden in OnObjectDataFetched.
      /// </summary>
      private void FetchObjectData()
      {
         try
         {
            if (_svcSearch != null && Visible)
            {
               ModelUrl url = _svcSearch.CurrentUrl;
               if (!_svcSearch.FetchFailed(url) && !_svcSearch.DataAvailable(url))
               {
                  ShowProgressBar(true, true);
                  _svcSearch.FetchData(url);
               }
            }
         }
         catch (Exception e)
         {
            LogManager.GetLogger(GetType()).Error(e.Message, e);
            TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, e, true);
         }
      }

      /// <summary>
      /// The fetch completion may come from another thread, so the handler moves itself onto the UI
      /// thread; success is judged by DataAvailable, and the exception in the pair is not read
      /// here.
      /// </summary>
      private void OnObjectDataFetched(object sender, EventArgs<Pair<ModelUrl, Exception>> args)
      {
         if (InvokeRequired)
         {
            BeginInvoke(new EventHandler<EventArgs<Pair<ModelUrl, Exception>>>(OnObjectDataFetched), sender, args);
            return;
         }
         ModelUrl url = args.Value.value1;
         try
         {
            ShowProgressBar(false, true);
            SetProgressToolTipText(null, null);
            bool bDataAvailable = _svcSearch.DataAvailable(args.Value.value1);
            _splitContainer.Enabled = bDataAvailable;
            _tslObjectSearch.Image = _svcSearch.DataAvailable(args.Value.value1) ? MelnoNo.DesktopViewer.Properties.Resources.imgLockOpen16 : MelnoNo.DesktopViewer.Properties.Resources.imgLock16;
            _tslObjectSearch.ToolTipText = bDataAvailable ? MelnoNo.DesktopViewer.Properties.Resources.strFeatureUnlocked : MelnoNo.DesktopViewer.Properties.Resources.strFeatureLocked;
            if (bDataAvailable)
            {
               // Metadata entries are merged into SameMetadataList groups; this one list drives
               // the grid columns, the criteria choices and the colour-attribute combo.
               List<SameMetadataList> listConsolidatedMetas = SameMetadataList.CombineMetas(_svcSearch.Metadata(url));
               foreach (CriteriaControl crtlCriteria in _listSearchCriteria)
                  crtlCriteria.SetMetadata(listConsolidatedMetas);
               InitGridColumns(listConsolidatedMetas);
               // Any existing rows are removed and a single fresh criteria row is added for the
               // current URL.
               ClearCriteria();
               AddNewCriteria(url);
               
               // convert metadata for combobox
               _comboColorAttribute.Items.Clear();
               // Index 0 is an empty entry meaning no colour attribute, and the lists start at
               // index 1, which is why the colouring code tests SelectedIndex > 0; -1 leaves
               // nothing selected.
               if (listConsolidatedMetas.Count > 0)
               {
                  _comboColorAttribute.Items.Add(string.Empty);
                  foreach (SameMetadataList list in listConsolidatedMetas)
                     _comboColorAttribute.Items.Add(list);
                  _comboColorAttribute.SelectedIndex = -1;
               }
            }
         }
         catch (Exception e)
         {
            LogManager.GetLogger(GetType()).Error(e.Message, e);
            TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, e, true);
         }
      }

      /// <summary>
      /// Creates one text column and one column-menu item per merged list, all named after
      /// meta.Name, so OnColumnSelectionItemClick and OnSearchFinished can find a column by the
      /// item text.
      /// </summary>
      private void InitGridColumns(IEnumerable<SameMetadataList> metadatas)
      {
         _gvSearchResults.Columns.Clear();
         _cmSelection.Items.Clear();
         foreach (SameMetadataList meta in metadatas)
         {
            DataGridViewTextBoxColumn gridCol = new DataGridViewTextBoxColumn();
            gridCol.ToolTipText = meta.Description;
            gridCol.Name = gridCol.HeaderText = meta.Name;
            _gvSearchResults.Columns.Add(gridCol);

            ToolStripMenuItem item = new ToolStripMenuItem(meta.Name);
            // Bounding-box attributes start unchecked in the column menu; OnSearchFinished later
            // sets both the checks and the column visibility from the results.
            item.Checked = meta.ValueType != SemanticValueType.BoundingBox;
            _cmSelection.Items.Add(item);
         }
      }

      /// <summary>
      /// Adds a criteria row that shares the form's ErrorProvider and gets its own merged copy of
      /// the metadata. Only the first row in the list gets IsFirst true, which OnSearchBtnClick
      /// uses to leave out the joining operator.
      /// </summary>
      private void AddNewCriteria(ModelUrl url)
      {
         CriteriaControl ctrlCriteria = new CriteriaControl(_errorProvider);
         _listSearchCriteria.Add(ctrlCriteria);
         var metadatas = _svcSearch.Metadata(url);
         if (metadatas != null)
            ctrlCriteria.SetMetadata(SameMetadataList.CombineMetas(metadatas));
         if (_listSearchCriteria.Count > 1)
            ctrlCriteria.IsFirst = false;
         else
            ctrlCriteria.IsFirst = true;
         ctrlCriteria.DeleteButtonClicked += OnDeleteCriteriaBtnClick;
         // Width is the panel's Right minus twice its right padding minus its Left and left
         // padding; for Left 0, Right 400 and padding 3 on both sides: 400 - 6 - 3 = 391.
         ctrlCriteria.Width = _floCriteria.Right - 2 * _floCriteria.Padding.Right - (_floCriteria.Left + _floCriteria.Padding.Left);
         _floCriteria.Controls.Add(ctrlCriteria);
      }

      private void ClearCriteria()
      {
         // Both the panel controls and the list are emptied so they stay in step.
         foreach (CriteriaControl crtlCriteria in _listSearchCriteria)
            _floCriteria.Controls.Remove(crtlCriteria);
         _listSearchCriteria.Clear();
      }

      /// <summary>
      /// Disposes every row's highlight inside one bulk bracket, then empties the grid and puts the
      /// caption back. Rows without a QueryResult tag are skipped, and redrawing the view is left
      /// to the caller.
      /// </summary>
      private void ClearResults()
      {
         try
         {
            #region remove bounding boxes from result grid

            if (_svcHighlighting != null)
               _svcHighlighting.BeginBulkHighlight();
            try
            {
               foreach (DataGridViewRow row in _gvSearchResults.Rows)
               {
                  QueryResult result = (QueryResult) row.Tag;
                  if (result != null)
                  {
                     HighlightingService.Highlight highlight = (HighlightingService.Highlight) result.Tag;
                     if (highlight != null)
                        highlight.Dispose();
                  }
               }
            }
            finally
            {
               // EndBulkHighlight runs in finally so the bracket is closed even when disposing a
               // highlight throws.
               if (_svcHighlighting != null)
                  _svcHighlighting.EndBulkHighlight();
            }

            #endregion

            _gvSearchResults.Rows.Clear();
            _hoSelected = null;
            _grpResults.Text = _strResultGroupCaption;
         }
         catch (Exception e)
         {
            LogManager.GetLogger(GetType()).Error(e.Message, e);
            TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, e, true);
         }
      }

      /// <summary>
      /// The sender is the criteria row that raised DeleteButtonClicked; the other rows keep their
      /// IsFirst flags, and OnSearchBtnClick still avoids a leading operator through its own bFirst
      /// flag.
      /// </summary>
      private void OnDeleteCriteriaBtnClick(object sender, EventArgs e)
      {
         CriteriaControl ctrlCriteria = (CriteriaControl) sender;
         _listSearchCriteria.Remove(ctrlCriteria);
         _floCriteria.Controls.Remove(ctrlCriteria);
      }

      private void OnAddCriteriaBtnClick(object sender, EventArgs e)
      {
         if (_svcSearch != null)
            AddNewCriteria(_svcSearch.CurrentUrl);
      }

      /// <summary>
      /// Walks the criteria rows in panel order and builds a query from each enabled row that has
      /// an attribute selected. Each metadata entry in that attribute's merged list adds "$n
      /// operator operand", entries of one row are joined with "or", and rows are joined by the
      /// row's composite operator. With a two-entry attribute, "=" and quoted abc, then an "and"
      /// row with "&gt;" and 5, the string becomes "$0 = 'abc' or $1 = 'abc' and $2 &gt; 5", with
      /// metadatas[n] matching $n.
      /// </summary>
      private void OnSearchBtnClick(object sender, EventArgs e)
      {
         try
         {
            bool noError = true;
            IList<SemanticMetadata> metadatas = new List<SemanticMetadata>();
            int iParameterIndex = 0;
            string strSql = "";
            bool bFirst = true;
            foreach (Control ctrl in _floCriteria.Controls)
            {
               if (ctrl is CriteriaControl)
               {
                  CriteriaControl ctrlCriteria = (CriteriaControl) ctrl;
                  if (ctrlCriteria.CriteriaEnabled)
                  {
                     SameMetadataList metaSelected = ctrlCriteria.GetSelectedMetadata();
                     if (metaSelected != null)
                     {
                        // The &= keeps noError false once any row fails, so later rows still
                        // validate and show their own errors but add no text; the search is
                        // dropped at the end.
                        noError &= ctrlCriteria.DoValidate();
                        if (noError)
                        {
                           // The joining operator is left out for the first row and also until
                           // some clause has been written, so a disabled or deleted first row does
                           // not leave a leading operator.
                           if (!ctrlCriteria.IsFirst && !bFirst)
                           {
                              string strGroupOperator = ctrlCriteria.GetCompositeOperator();
                              strSql += " " + strGroupOperator + " ";
                           }
                           int iGroup = 0;
                           foreach (SemanticMetadata meta in metaSelected.List)
                           {
                              if (iGroup++ > 0)
                              {
                                 string strOperator = "or";
                                 strSql += " " + strOperator + " ";
                              }
                              bFirst = false;
                              metadatas.Add(meta);
                              strSql += "$" + iParameterIndex + " ";
                              string strOperand = ctrlCriteria.GetOperand();
                              bool bOperandIsNull = false;
                              // An empty operand becomes the literal NULL, GetOperator is told so
                              // it can pick a null comparison, and it is never quoted.
                              if (string.IsNullOrEmpty(strOperand))
                              {
                                 strOperand = "NULL";
                                 bOperandIsNull = true;
                              }
                              string strSqlOperator = ctrlCriteria.GetOperator(bOperandIsNull);
                              strSql += strSqlOperator + " ";
                              // Quotes only where the service asks for it, doubling embedded
                              // single quotes: it's becomes 'it''s'.
                              if (!bOperandIsNull && _svcSearch.OperandNeedsQuotes(meta))
                                 strSql += "'" + strOperand.Replace("'", "''") + "'";
                              else
                                 strSql += strOperand;
                              ++iParameterIndex;
                           }
                        }
                     }
                  }
               }
            }
            // bFirst still true means no clause was written, so there is nothing to search.
            if (!noError || bFirst) // criteria count is 0
               return;
            ClearResults();
            // Inputs stay disabled until OnSearchFinished or the catch below turns them on again.
            _grpInput.Enabled = false;
            _btnClearResults.Enabled = false;
            Cursor.Current = Cursors.WaitCursor;
            ModelUrl url = _svcSearch.CurrentUrl;
            // Stays 0 when limiting is off or the text does not parse, and is passed on as is to
            // BeginSearch.
            int iResultLimit = 0;
            if (_cbLimitResults.Checked)
               int.TryParse(_textLimitResults.Text, out iResultLimit);
            _svcSearch.BeginSearch(strSql, url, metadatas, OnSearchFinished, iResultLimit);
            ShowProgressBar(true, true);
         }
         catch (Exception ex)
         {
            LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
            _grpInput.Enabled = true;
            _btnClearResults.Enabled = true;
         }
      }


      /// <summary>
      /// Search callback, moved onto the UI thread. It turns the inputs back on and, for a null or
      /// empty result, returns with the grid already emptied by OnSearchBtnClick. Otherwise it
      /// decides the visible columns, adds one row per result with its values and highlight, and
      /// reports when the limit is reached.
      /// </summary>
      private void OnSearchFinished(object sender, EventArgs<Pair<int, IList<QueryResult>>> args)
      {
         if (InvokeRequired)
         {
            BeginInvoke(new EventHandler<EventArgs<Pair<int, IList<QueryResult>>>>(OnSearchFinished), sender, args);
            return;
         }
         try
         {
            _grpInput.Enabled = true;
            _btnClearResults.Enabled = true;
            ShowProgressBar(false, true);
            Cursor.Current = Cursors.Default;
            IList<QueryResult> results = args.Value.value2;
            if (results == null || results.Count == 0)
               return;
            IList<SemanticMetadata> allMetadatas = _svcSearch.Metadata(_svcSearch.CurrentUrl);
            _gvSearchResults.SuspendLayout();
            _gvSearchResults.Rows.Clear();
            // colNameSet holds the column names to show; colQueriedDict maps each raw ColumnName
            // to the grid column it is shown in; colQueriedSplitted holds raw names that belong to
            // a merged list with a different name.
            HashSet<string> colNameSet = new HashSet<string>();
            Dictionary<string, string> colQueriedDict = new Dictionary<string, string>();
            HashSet<string> colQueriedSplitted = new HashSet<string>();
            IList<SameMetadataList> listAllMetas = null;
            // Attributes used in criteria make their merged column visible; listAllMetas ends up
            // as the last row's MetadataAll.
            foreach (CriteriaControl ctrlCriteria in _listSearchCriteria)
            {
               SameMetadataList queriedMetaList = ctrlCriteria.GetSelectedMetadata();
               if (queriedMetaList != null)
               foreach (SemanticMetadata meta in queriedMetaList.List)
               {
                  colQueriedDict[meta.ColumnName] = queriedMetaList.Name;
                  colNameSet.Add(queriedMetaList.Name);
                  if (meta.ColumnName != queriedMetaList.Name)
                     colQueriedSplitted.Add(meta.ColumnName);
               }
               listAllMetas = ctrlCriteria.MetadataAll;
            }
            // Every member of every merged list is mapped to the merged name, so attributes not
            // used in criteria also land in one shared column.
            if (listAllMetas != null)
            {
               foreach (SameMetadataList queriedMetaList in listAllMetas)
               {
                  foreach (SemanticMetadata meta in queriedMetaList.List)
                  {
                     colQueriedDict[meta.ColumnName] = queriedMetaList.Name;
                     if (meta.ColumnName != queriedMetaList.Name)
                        colQueriedSplitted.Add(meta.ColumnName);
                  }
               }
            }
            // For each result, a non-empty value of an ordinary column makes that column visible.
            // Values of merged members are grouped by merged name: if one result has values for
            // two or more members, say A and B merged as M, then M is dropped and A and B become
            // columns of their own. A single member keeps M visible. These mapping changes hold
            // for later results and for filling the rows.
            Dictionary<string, List<SemanticMetadata>> dicGroupedComposites = new Dictionary<string, List<SemanticMetadata>>();
            foreach (QueryResult result in results)
            {
               dicGroupedComposites.Clear();
               foreach (Pair<SemanticMetadata, object> pair in result.Values)
               {
                  // if non-composite parameter has value, show column
                  if (pair.value2 != null && !string.IsNullOrEmpty(pair.value2.ToString()))
                  {
                     if (!colQueriedSplitted.Contains(pair.value1.ColumnName)) // non-composite result
                     {
                        // The assignment maps the raw name to itself, so the fill loop below finds
                        // a column name for it.
                        if (!colNameSet.Contains(pair.value1.ColumnName))
                        {
                           colQueriedDict[pair.value1.ColumnName] = pair.value1.ColumnName;
                           colNameSet.Add(pair.value1.ColumnName);
                        }
                        continue;
                     }
                     string strCompositeName = colQueriedDict[pair.value1.ColumnName];
                     List<SemanticMetadata> listSplittedMetas;
                     if (dicGroupedComposites.TryGetValue(strCompositeName, out listSplittedMetas))
                        listSplittedMetas.Add(pair.value1);
                     else
                        dicGroupedComposites.Add(strCompositeName, new List<SemanticMetadata>(new [] { pair.value1 }));
                  }
               }
               foreach (KeyValuePair<string, List<SemanticMetadata>> kvp in dicGroupedComposites)
               {
                  List<SemanticMetadata> listMetas = kvp.Value;
                  if (listMetas.Count > 1)
                  {
                     colQueriedDict.Remove(kvp.Key);
                     colNameSet.Remove(kvp.Key);
                     foreach (SemanticMetadata meta in listMetas)
                     {
                        colQueriedDict[meta.ColumnName] = meta.ColumnName;
                        colNameSet.Add(meta.ColumnName);
                     }
                  }
                  else
                     colNameSet.Add(kvp.Key);
               }
               // Scanning stops early once the number of visible names equals the number of raw
               // metadata entries.
               if (colNameSet.Count == allMetadatas.Count)
                  break;
            }
            foreach (ToolStripMenuItem item in _cmSelection.Items)
            {
               // Menu checks and the visibility of matching columns follow colNameSet, which also
               // shows columns hidden at first, such as bounding-box attributes.
               bool bChecked = colNameSet.Contains(item.Text);
               item.Checked = bChecked;

               // Consolidated columns which already known by grid or which are initially hidden (geographic extent) have to be set visible
               DataGridViewColumn gridCol = _gvSearchResults.Columns[item.Text];
               if (gridCol != null)
                  gridCol.Visible = bChecked;
            }

            // Hide not yet known columns initally and set visibility afterwards during result display
            foreach (DataGridViewColumn gridCol in _gvSearchResults.Columns)
            {
               // Columns from earlier searches that are not in colNameSet are hidden; columns
               // added while filling below are created visible.
               bool bChecked = colNameSet.Contains(gridCol.HeaderText);
               gridCol.Visible = bChecked;
            }

            // All rows are added in one call and filled by index in result order, so row i holds
            // results[i].
            _gvSearchResults.Rows.Add(results.Count);
            int iRow = 0;
            // The bulk bracket opens only with highlighting on, and the same test closes it in
            // finally.
            if (_svcHighlighting != null && _cbHighlightResults.Checked)
               _svcHighlighting.BeginBulkHighlight();
            try
            {
               foreach (QueryResult result in results)
               {
                  DataGridViewRow row = _gvSearchResults.Rows[iRow++];
                  // A highlight is made only with highlighting on, a bounding box and a context.
                  // The colour is the inactive one unless a colour attribute is chosen; then each
                  // value of that attribute gets an index from _dicColor, and the last matching
                  // value in a result decides the colour. Values x, y, x over three results give
                  // indices 0, 1, 0, so both x results share a colour.
                  if (_cbHighlightResults.Checked && result.BoundingBox != null && _ctxHighlighting != null)
                  {
                     Color color = ViewerConstants.BoundingBoxInactiveColor;
                     if (_comboColorAttribute.SelectedIndex > 0)
                     {
                        SameMetadataList selectedList = _comboColorAttribute.SelectedItem as SameMetadataList;
                        foreach (Pair<SemanticMetadata, object> valuePair in result.Values)
                        {
                           if (selectedList != null && selectedList.List.Contains(valuePair.value1))
                           {
                              object colorKey = valuePair.value2 ?? string.Empty;
                              int iColorIndex;
                              if (!_dicColor.TryGetValue(colorKey, out iColorIndex))
                              {
                                 iColorIndex = _dicColor.Count;
                                 _dicColor.Add(colorKey, iColorIndex);
                              }
                              // The first argument is a fixed constant, so a given index always
                              // yields the same colour.
                              color = Shared.Classes.Tools.GetRandomColor(194137, iColorIndex);
                           }
                        }
                     }

                     // Ties the three objects together: result.Tag holds the highlight, the
                     // highlight's Tag holds the row, and the row's Tag holds the result;
                     // ClearResults, SetBoundingBoxesVisible and the selection handler follow
                     // these links.
                     var highlight = _ctxHighlighting.AddBuilding(result.BoundingBox, result.Id, color);
                     result.Tag = highlight;
                     highlight.Tag = row;
                  }
                  row.Tag = result;
                  foreach (Pair<SemanticMetadata, object> pair in result.Values)
                  {
                     object value = pair.value2;
                     if (value != null && !string.IsNullOrEmpty(value.ToString()))
                     {
                        // DateTime values with a zero time of day are shown as short date strings
                        // with no midnight time; the sort handler parses them back into dates.
                        if (value is DateTime)
                        {
                           DateTime dateTime = (DateTime) value;
                           if (dateTime.TimeOfDay.Ticks == 0)
                              value = dateTime.ToShortDateString();
                        }
                        // Looks up the display column through the mapping built above; a name the
                        // grid does not have yet is added with equal name and header.
                        string strColumName = colQueriedDict[pair.value1.ColumnName];
                        if (!_gvSearchResults.Columns.Contains(strColumName))
                           _gvSearchResults.Columns.Add(strColumName, strColumName);
                        row.Cells[strColumName].Value = value;
                     }
                  }
               }
            }
            finally
            {
               if (_svcHighlighting != null && _cbHighlightResults.Checked)
                  _svcHighlighting.EndBulkHighlight();
            }

            _grpResults.Text = _strResultGroupCaption + " (" + results.Count + ")";
            int iLimit;
            // With a limit of 100 and 100 or more hits the dialog appears; its title is the
            // checkbox caption and its message the limit text.
            if (_cbLimitResults.Checked && int.TryParse(_textLimitResults.Text, out iLimit) && results.Count >= iLimit)
               TemplateMessageBox.ShowDialog(this, _cbLimitResults.Text, _textLimitResults.Text, null, MessageBoxButtons.OK, null, null, true);
            // Redraws so the new highlights show at once.
            _ctrlViewer.Runtime.Render();
         }
         catch (Exception e)
         {
            LogManager.GetLogger(GetType()).Error(e.Message, e);
            TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, e, true);
         }
         finally
         {
            // Runs on every path, early return included, so the grid always resumes layout.
            _gvSearchResults.ResumeLayout(true);
         }
      }

      /// <summary>
      /// Shows or hides the existing highlights without disposing them; each row is expected to
      /// carry a QueryResult in its Tag.
      /// </summary>
      private void SetBoundingBoxesVisible(bool bVisible)
      {
         try
         {
            foreach (DataGridViewRow row in _gvSearchResults.Rows)
            {
               HighlightingService.Highlight highlight = (HighlightingService.Highlight) ((QueryResult) row.Tag).Tag;
               if (highlight != null)
                  highlight.Visible = bVisible;
            }
            _ctrlViewer.Runtime.Render();
         }
         catch (Exception e)
         {
            LogManager.GetLogger(GetType()).Error(e.Message, e);
            TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, e, true);
         }
      }

      /// <summary>
      /// Clearing does not redraw, so the view is redrawn here to remove the disposed boxes.
      /// </summary>
      private void OnEraseBtnClick(object sender, EventArgs e)
      {
         ClearResults();
         _ctrlViewer.Runtime.Render();
      }

      /// <summary>
      /// Resizes each row to span from its own Left to the panel's right edge minus twice the right
      /// padding, then lays the panel out again so the rows flow at their new width.
      /// </summary>
      private void OnCriteriaPanelResize(object sender, EventArgs e)
      {
         foreach (Control ctrl in _floCriteria.Controls)
            ctrl.Width = _floCriteria.Right - 2 * _floCriteria.Padding.Right - ctrl.Left;
         _floCriteria.PerformLayout();
      }

      /// <summary>
      /// Checking creates highlights for every row through UpdateHighlights; unchecking disposes
      /// them and clears result.Tag so later code sees no highlight. Without highlighting support
      /// nothing happens, not even the combo enable state.
      /// </summary>
      private void OnHighlightCheckClick(object sender, EventArgs e)
      {
         if (_svcHighlighting == null || _ctxHighlighting == null)
            return;
         try
         {
            _svcHighlighting.BeginBulkHighlight();
            try
            {
               _comboColorAttribute.Enabled = _cbHighlightResults.Checked;
               if (_cbHighlightResults.Checked)
                  UpdateHighlights();
               else
               {
                  foreach (DataGridViewRow row in _gvSearchResults.Rows)
                  {
                     QueryResult result = (QueryResult) row.Tag;
                     HighlightingService.Highlight highlight = (HighlightingService.Highlight) result.Tag;
                     if (highlight != null)
                     {
                        result.Tag = null;
                        highlight.Dispose();
                     }
                  }
               }
            }
            finally
            {
               _svcHighlighting.EndBulkHighlight();
            }
            _ctrlViewer.Runtime.Render();
         }
         catch (Exception ex)
         {
            LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
         }
      }

      /// <summary>
      /// Rebuilds the highlight of every row that has a bounding box, using the same colour rule as
      /// OnSearchFinished, by disposing the old highlight and adding a new one. It needs
      /// _ctxHighlighting set, and both callers check it and wrap the call in a bulk bracket.
      /// </summary>
      private void UpdateHighlights()
      {
         foreach (DataGridViewRow row in _gvSearchResults.Rows)
         {
            QueryResult result = (QueryResult) row.Tag;
            BoundingBox3D box = result.BoundingBox;
            if (box != null)
            {
               Color color = ViewerConstants.BoundingBoxInactiveColor;
               if (_comboColorAttribute.SelectedIndex > 0)
               {
                  SameMetadataList selectedList = _comboColorAttribute.SelectedItem as SameMetadataList;
                  foreach (Pair<SemanticMetadata, object> valuePair in result.Values)
                  {
                     if (selectedList != null && selectedList.List.Contains(valuePair.value1))
                     {
                        object colorKey = valuePair.value2 ?? string.Empty;
                        int iColorIndex;
                        if (!_dicColor.TryGetValue(colorKey, out iColorIndex))
                        {
                           iColorIndex = _dicColor.Count;
                           _dicColor.Add(colorKey, iColorIndex);
                        }
                        color = Shared.Classes.Tools.GetRandomColor(194137, iColorIndex);
                     }
                  }
               }
               // The old highlight is disposed before its replacement is stored in result.Tag, so
               // one result never holds two boxes.
               HighlightingService.Highlight highlight = (HighlightingService.Highlight) result.Tag;
               if (highlight != null)
                  highlight.Dispose();
               highlight = _ctxHighlighting.AddBuilding(box, result.Id, color);
               result.Tag = highlight;
               highlight.Tag = row;
            }
         }
      }

      /// <summary>
      /// Clears results and highlights when the window becomes hidden; the viewer check covers
      /// events that arrive before a runtime exists.
      /// </summary>
      private void OnDockStateChanged(object sender, EventArgs e)
      {
         try
         {
            if (_ctrlViewer == null || _ctrlViewer.Runtime == null)
               return;
            if (DockState == DockState.Hidden)
               OnEraseBtnClick(this, null);
         }
         catch (Exception ex)
         {
            LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
         }
      }

      /// <summary>
      /// Activation only asks for data; FetchObjectData skips work already done or already failed.
      /// </summary>
      private void OnFormActivated(object sender, EventArgs e)
      {
         FetchObjectData();
      }

      /// <summary>
      /// Highlights follow the form's visibility only once metadata exists for the current URL;
      /// after that a fetch is tried as well.
      /// </summary>
      private void OnFormVisibleChanged(object sender, EventArgs e)
      {
         if (_svcSearch != null)
         {
            if (_svcSearch.Metadata(_svcSearch.CurrentUrl) != null)
               SetBoundingBoxesVisible(Visible);
            FetchObjectData();
         }
      }

      /// <summary>
      /// Ignores the header row (RowIndex -1) and a missing flight service. A bounding box is flown
      /// to directly; otherwise the camera moves to 5 units short of the object, along the line
      /// from the camera, looking along it. Camera (0,0,0) and object (10,0,0) give direction
      /// (1,0,0) and destination (5,0,0).
      /// </summary>
      private void OnResultGridCellDoubleClick(object sender, DataGridViewCellEventArgs e)
      {
         if (e.RowIndex < 0 || _svcFlight == null)
            return;
         QueryResult result = (QueryResult) _gvSearchResults.Rows[e.RowIndex].Tag;
         if (result.BoundingBox != null)
            _svcFlight.NavigateTo(result.BoundingBox);
         else if (result.Location != null)
         {
            var viewVector = result.Location.Model - _ctrlViewer.Runtime.Camera.Position.Model;
            viewVector.Normalize();
            const float distance = 5; // m
            Vector3 destination = result.Location.Model - distance * viewVector;
            _svcFlight.NavigateTo(new Location(destination), viewVector);
         }
      }

      private void OnResultGridCellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
      {
         // A right click on the column header row (RowIndex -1) opens the column menu at the
         // cursor.
         if (e.Button == MouseButtons.Right && e.RowIndex == -1)
            _cmSelection.Show(Cursor.Position);
      }

      /// <summary>
      /// Puts the previous selection's highlight back to the inactive colour, then draws the newly
      /// selected row's highlight in the active colour and redraws the view; rows without a
      /// highlight only reset the old one.
      /// </summary>
      private void OnResultsGridSelectionChanged(object sender, EventArgs e)
      {
         if (_hoSelected != null)
         {
            _hoSelected.Color = ViewerConstants.BoundingBoxInactiveColor;
            _hoSelected = null;
         }
         if (_gvSearchResults.SelectedRows.Count == 0)
            return;
         QueryResult result = (QueryResult) _gvSearchResults.SelectedRows[0].Tag;
         if (result == null)
            return;
         HighlightingService.Highlight highlight = (HighlightingService.Highlight) result.Tag;
         if (highlight != null)
         {
            highlight.Color = ViewerConstants.BoundingBoxActiveColor;
            _hoSelected = highlight;
         }
         _ctrlViewer.Runtime.Render();
      }

      /// <summary>
      /// Empty text is accepted. Otherwise the error icon is moved inside the box's right edge:
      /// padding is minus the icon width plus the border width, so a 16-pixel icon, 100-wide bounds
      /// and 96-wide client area give -20. int.Parse throws for text like "12a" or a number beyond
      /// int range; the message is shown and e.Cancel keeps the focus in the box.
      /// </summary>
      private void OnLimitResultsValidating(object sender, CancelEventArgs e)
      {
         try
         {
            if (!string.IsNullOrEmpty(_textLimitResults.Text))
            {
               int iWidthDifference = _errorProvider.Icon.Width + _textLimitResults.Bounds.Width - _textLimitResults.ClientRectangle.Width;
               _errorProvider.SetIconPadding(_textLimitResults, -iWidthDifference);
               _errorProvider.SetIconAlignment(_textLimitResults, ErrorIconAlignment.MiddleRight);
               int.Parse(_textLimitResults.Text);
            }
               // Reached only when the text is empty or parsed, and removes any earlier error.
               _errorProvider.SetError(_textLimitResults, null);
         }
         catch (Exception ex)
         {
            LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            _errorProvider.SetError(_textLimitResults, ex.Message);
            e.Cancel = true;
         }
      }

      /// <summary>
      /// Only enables or disables input; the Settings getter and the search still read the text on
      /// their own checks.
      /// </summary>
      private void OnCheckLimitResultsCheckedChanged(object sender, EventArgs e)
      {
         _textLimitResults.Enabled = _cbLimitResults.Checked;
      }

      /// <summary>
      /// Toggles the item's check and the visibility of the column with the same name; an item
      /// whose column is not in the grid only changes its check.
      /// </summary>
      private void OnColumnSelectionItemClick(object sender, ToolStripItemClickedEventArgs e)
      {
         ToolStripMenuItem item = (ToolStripMenuItem) e.ClickedItem;
         item.Checked = !item.Checked;
         DataGridViewColumn gridCol = _gvSearchResults.Columns[item.Text];
         if (gridCol != null)
            gridCol.Visible = item.Checked;
      }

      /// <summary>
      /// A fresh dictionary restarts the colour indices at 0 for the new attribute, then every
      /// highlight is rebuilt with its new colour inside one bulk bracket.
      /// </summary>
      private void OnColorAttributeSelectedIndexChanged(object sender, EventArgs e)
      {
         if (_svcHighlighting == null || _ctxHighlighting == null)
            return;
         try
         {
            // reset
            _dicColor = new Dictionary<object, int>();

            _svcHighlighting.BeginBulkHighlight();
            try
            {
               UpdateHighlights();
            }
            finally
            {
               _svcHighlighting.EndBulkHighlight();
            }
         }
         catch (Exception ex)
         {
            LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
         }
      }

      /// <summary>
      /// Widens the drop-down to the widest item text in the combo's font, plus the scroll bar
      /// width when there are more items than MaxDropDownItems, never narrower than the combo. A
      /// widest text of 180.4 with a 17-wide scroll bar on a 150-wide combo gives 197.
      /// </summary>
      private void OnColorAttributeDropDown(object sender, EventArgs e)
      {
         float maxWidth = 0.0f;
         int scrollBarWidth = _comboColorAttribute.Items.Count > _comboColorAttribute.MaxDropDownItems ? SystemInformation.VerticalScrollBarWidth : 0;
         using (Graphics g = _comboColorAttribute.CreateGraphics())
         {
            foreach (object item in _comboColorAttribute.Items)
            {
               // Items are measured by ToString, which gives the text of the SameMetadataList
               // entries and the empty first entry.
               string s = item != null ? item.ToString() : string.Empty;
               float localWidth = g.MeasureString(s, _comboColorAttribute.Font).Width;
               maxWidth = Math.Max(maxWidth, localWidth);
            }
         }
         _comboColorAttribute.DropDownWidth = Math.Max(_comboColorAttribute.Width, (int)maxWidth + scrollBarWidth);
      }

      #endregion
   }
}
