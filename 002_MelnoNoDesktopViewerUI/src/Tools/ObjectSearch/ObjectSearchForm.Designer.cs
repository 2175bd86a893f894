using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace MelnoNo.DesktopViewer.UI.Tools.ObjectSearch
{
   internal partial class ObjectSearchForm
   {
      /// <summary> 
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components = null;
      private ContextMenuStrip _cmSelection;
      private ErrorProvider _errorProvider;
      private SplitContainer _splitContainer;
      private GroupBox _grpInput;
      private FlowLayoutPanel _floCriteria;
      private Panel _pnlCriteriaBottom;
      private Button _btnSearch;
      private Panel _pnlCriteriaButtons;
      private Button _btnAddCriteria;
      private GroupBox _grpResults;
      private Panel _pnlResultsMiddle;
      private DataGridView _gvSearchResults;
      private Panel _pnlResultsBottom;
      private Button _btnClearResults;
      private Panel _pnlResultsTop;
      private TextBox _textLimitResults;
      private CheckBox _cbLimitResults;
      private CheckBox _cbHighlightResults;
      private ComboBox _comboColorAttribute;

      /// <summary> 
      /// Clean up any resources being used.
      /// </summary>
      /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ObjectSearchForm));
         this._splitContainer = new System.Windows.Forms.SplitContainer();
         this._grpInput = new System.Windows.Forms.GroupBox();
         this._floCriteria = new System.Windows.Forms.FlowLayoutPanel();
         this._pnlCriteriaBottom = new System.Windows.Forms.Panel();
         this._btnSearch = new System.Windows.Forms.Button();
         this._pnlCriteriaButtons = new System.Windows.Forms.Panel();
         this._btnAddCriteria = new System.Windows.Forms.Button();
         this._grpResults = new System.Windows.Forms.GroupBox();
         this._pnlResultsMiddle = new System.Windows.Forms.Panel();
         this._gvSearchResults = new System.Windows.Forms.DataGridView();
         this._pnlResultsBottom = new System.Windows.Forms.Panel();
         this._btnClearResults = new System.Windows.Forms.Button();
         this._pnlResultsTop = new System.Windows.Forms.Panel();
         this._comboColorAttribute = new System.Windows.Forms.ComboBox();
         this._textLimitResults = new System.Windows.Forms.TextBox();
         this._cbLimitResults = new System.Windows.Forms.CheckBox();
         this._cbHighlightResults = new System.Windows.Forms.CheckBox();
         this._cmSelection = new System.Windows.Forms.ContextMenuStrip(this.components);
         this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
         this._pnlContent.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this._splitContainer)).BeginInit();
         this._splitContainer.Panel1.SuspendLayout();
         this._splitContainer.Panel2.SuspendLayout();
         this._splitContainer.SuspendLayout();
         this._grpInput.SuspendLayout();
         this._pnlCriteriaBottom.SuspendLayout();
         this._pnlCriteriaButtons.SuspendLayout();
         this._grpResults.SuspendLayout();
         this._pnlResultsMiddle.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this._gvSearchResults)).BeginInit();
         this._pnlResultsBottom.SuspendLayout();
         this._pnlResultsTop.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
         this.SuspendLayout();
         // 
         // _lblDescription
         // 
         this._hlpProvider.SetShowHelp(this._lblDescription, ((bool)(resources.GetObject("_lblDescription.ShowHelp"))));
         resources.ApplyResources(this._lblDescription, "_lblDescription");
         // 
         // _lblTitle
         // 
         this._hlpProvider.SetShowHelp(this._lblTitle, ((bool)(resources.GetObject("_lblTitle.ShowHelp"))));
         resources.ApplyResources(this._lblTitle, "_lblTitle");
         // 
         // _pnlContent
         // 
         this._pnlContent.Controls.Add(this._splitContainer);
         resources.ApplyResources(this._pnlContent, "_pnlContent");
         // 
         // _splitContainer
         // 
         resources.ApplyResources(this._splitContainer, "_splitContainer");
         this._splitContainer.Name = "_splitContainer";
         // 
         // _splitContainer.Panel1
         // 
         this._splitContainer.Panel1.Controls.Add(this._grpInput);
         resources.ApplyResources(this._splitContainer.Panel1, "_splitContainer.Panel1");
         this._hlpProvider.SetShowHelp(this._splitContainer.Panel1, ((bool)(resources.GetObject("_splitContainer.Panel1.ShowHelp"))));
         // 
         // _splitContainer.Panel2
         // 
         this._splitContainer.Panel2.Controls.Add(this._grpResults);
         resources.ApplyResources(this._splitContainer.Panel2, "_splitContainer.Panel2");
         this._hlpProvider.SetShowHelp(this._splitContainer.Panel2, ((bool)(resources.GetObject("_splitContainer.Panel2.ShowHelp"))));
         this._hlpProvider.SetShowHelp(this._splitContainer, ((bool)(resources.GetObject("_splitContainer.ShowHelp"))));
         // 
         // _grpInput
         // 
         this._grpInput.Controls.Add(this._floCriteria);
         this._grpInput.Controls.Add(this._pnlCriteriaBottom);
         this._grpInput.Controls.Add(this._pnlCriteriaButtons);
         resources.ApplyResources(this._grpInput, "_grpInput");
         this._grpInput.Name = "_grpInput";
         this._hlpProvider.SetShowHelp(this._grpInput, ((bool)(resources.GetObject("_grpInput.ShowHelp"))));
         this._grpInput.TabStop = false;
         // 
         // _floCriteria
         // 
         resources.ApplyResources(this._floCriteria, "_floCriteria");
         this._floCriteria.Name = "_floCriteria";
         this._hlpProvider.SetShowHelp(this._floCriteria, ((bool)(resources.GetObject("_floCriteria.ShowHelp"))));
         this._floCriteria.Resize += new System.EventHandler(this.OnCriteriaPanelResize);
         // 
         // _pnlCriteriaBottom
         // 
         this._pnlCriteriaBottom.Controls.Add(this._btnSearch);
         resources.ApplyResources(this._pnlCriteriaBottom, "_pnlCriteriaBottom");
         this._pnlCriteriaBottom.Name = "_pnlCriteriaBottom";
         this._hlpProvider.SetShowHelp(this._pnlCriteriaBottom, ((bool)(resources.GetObject("_pnlCriteriaBottom.ShowHelp"))));
         // 
         // _btnSearch
         // 
         resources.ApplyResources(this._btnSearch, "_btnSearch");
         this._btnSearch.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgFind16;
         this._btnSearch.Name = "_btnSearch";
         this._hlpProvider.SetShowHelp(this._btnSearch, ((bool)(resources.GetObject("_btnSearch.ShowHelp"))));
         this._btnSearch.UseVisualStyleBackColor = true;
         this._btnSearch.Click += new System.EventHandler(this.OnSearchBtnClick);
         // 
         // _pnlCriteriaButtons
         // 
         this._pnlCriteriaButtons.Controls.Add(this._btnAddCriteria);
         resources.ApplyResources(this._pnlCriteriaButtons, "_pnlCriteriaButtons");
         this._pnlCriteriaButtons.Name = "_pnlCriteriaButtons";
         this._hlpProvider.SetShowHelp(this._pnlCriteriaButtons, ((bool)(resources.GetObject("_pnlCriteriaButtons.ShowHelp"))));
         // 
         // _btnAddCriteria
         // 
         resources.ApplyResources(this._btnAddCriteria, "_btnAddCriteria");
         this._btnAddCriteria.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgAdd16;
         this._btnAddCriteria.Name = "_btnAddCriteria";
         this._hlpProvider.SetShowHelp(this._btnAddCriteria, ((bool)(resources.GetObject("_btnAddCriteria.ShowHelp"))));
         this._btnAddCriteria.UseVisualStyleBackColor = true;
         this._btnAddCriteria.Click += new System.EventHandler(this.OnAddCriteriaBtnClick);
         // 
         // _grpResults
         // 
         this._grpResults.Controls.Add(this._pnlResultsMiddle);
         this._grpResults.Controls.Add(this._pnlResultsBottom);
         this._grpResults.Controls.Add(this._pnlResultsTop);
         resources.ApplyResources(this._grpResults, "_grpResults");
         this._grpResults.Name = "_grpResults";
         this._hlpProvider.SetShowHelp(this._grpResults, ((bool)(resources.GetObject("_grpResults.ShowHelp"))));
         this._grpResults.TabStop = false;
         // 
         // _pnlResultsMiddle
         // 
         this._pnlResultsMiddle.Controls.Add(this._gvSearchResults);
         resources.ApplyResources(this._pnlResultsMiddle, "_pnlResultsMiddle");
         this._pnlResultsMiddle.Name = "_pnlResultsMiddle";
         this._hlpProvider.SetShowHelp(this._pnlResultsMiddle, ((bool)(resources.GetObject("_pnlResultsMiddle.ShowHelp"))));
         // 
         // _gvSearchResults
         // 
         this._gvSearchResults.AllowUserToAddRows = false;
         this._gvSearchResults.AllowUserToDeleteRows = false;
         this._gvSearchResults.AllowUserToResizeRows = false;
         this._gvSearchResults.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
         resources.ApplyResources(this._gvSearchResults, "_gvSearchResults");
         this._gvSearchResults.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
         this._gvSearchResults.MultiSelect = false;
         this._gvSearchResults.Name = "_gvSearchResults";
         this._gvSearchResults.ReadOnly = true;
         this._gvSearchResults.RowHeadersVisible = false;
         this._gvSearchResults.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
         this._gvSearchResults.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
         this._gvSearchResults.ShowCellErrors = false;
         this._gvSearchResults.ShowEditingIcon = false;
         this._hlpProvider.SetShowHelp(this._gvSearchResults, ((bool)(resources.GetObject("_gvSearchResults.ShowHelp"))));
         this._gvSearchResults.ShowRowErrors = false;
         this._gvSearchResults.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.OnResultGridCellDoubleClick);
         this._gvSearchResults.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.OnResultGridCellMouseDown);
         this._gvSearchResults.SelectionChanged += new System.EventHandler(this.OnResultsGridSelectionChanged);
         // 
         // _pnlResultsBottom
         // 
         this._pnlResultsBottom.Controls.Add(this._btnClearResults);
         resources.ApplyResources(this._pnlResultsBottom, "_pnlResultsBottom");
         this._pnlResultsBottom.Name = "_pnlResultsBottom";
         this._hlpProvider.SetShowHelp(this._pnlResultsBottom, ((bool)(resources.GetObject("_pnlResultsBottom.ShowHelp"))));
         // 
         // _btnClearResults
         // 
         resources.ApplyResources(this._btnClearResults, "_btnClearResults");
         this._btnClearResults.Name = "_btnClearResults";
         this._hlpProvider.SetShowHelp(this._btnClearResults, ((bool)(resources.GetObject("_btnClearResults.ShowHelp"))));
         this._btnClearResults.UseVisualStyleBackColor = true;
         this._btnClearResults.Click += new System.EventHandler(this.OnEraseBtnClick);
         // 
         // _pnlResultsTop
         // 
         this._pnlResultsTop.Controls.Add(this._comboColorAttribute);
         this._pnlResultsTop.Controls.Add(this._textLimitResults);
         this._pnlResultsTop.Controls.Add(this._cbLimitResults);
         this._pnlResultsTop.Controls.Add(this._cbHighlightResults);
         resources.ApplyResources(this._pnlResultsTop, "_pnlResultsTop");
         this._pnlResultsTop.Name = "_pnlResultsTop";
         this._hlpProvider.SetShowHelp(this._pnlResultsTop, ((bool)(resources.GetObject("_pnlResultsTop.ShowHelp"))));
         // 
         // _comboColorAttribute
         // 
         resources.ApplyResources(this._comboColorAttribute, "_comboColorAttribute");
         this._comboColorAttribute.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this._comboColorAttribute.FormattingEnabled = true;
         this._comboColorAttribute.Name = "_comboColorAttribute";
         this._hlpProvider.SetShowHelp(this._comboColorAttribute, ((bool)(resources.GetObject("_comboColorAttribute.ShowHelp"))));
         this._comboColorAttribute.DropDown += new System.EventHandler(this.OnColorAttributeDropDown);
         this._comboColorAttribute.SelectedIndexChanged += new System.EventHandler(this.OnColorAttributeSelectedIndexChanged);
         // 
         // _textLimitResults
         // 
         resources.ApplyResources(this._textLimitResults, "_textLimitResults");
         this._textLimitResults.Name = "_textLimitResults";
         this._hlpProvider.SetShowHelp(this._textLimitResults, ((bool)(resources.GetObject("_textLimitResults.ShowHelp"))));
         this._textLimitResults.Validating += new System.ComponentModel.CancelEventHandler(this.OnLimitResultsValidating);
         // 
         // _cbLimitResults
         // 
         resources.ApplyResources(this._cbLimitResults, "_cbLimitResults");
         this._cbLimitResults.Checked = true;
         this._cbLimitResults.CheckState = System.Windows.Forms.CheckState.Checked;
         this._cbLimitResults.Name = "_cbLimitResults";
         this._hlpProvider.SetShowHelp(this._cbLimitResults, ((bool)(resources.GetObject("_cbLimitResults.ShowHelp"))));
         this._cbLimitResults.UseVisualStyleBackColor = true;
         this._cbLimitResults.CheckedChanged += new System.EventHandler(this.OnCheckLimitResultsCheckedChanged);
         // 
         // _cbHighlightResults
         // 
         resources.ApplyResources(this._cbHighlightResults, "_cbHighlightResults");
         this._cbHighlightResults.Name = "_cbHighlightResults";
         this._hlpProvider.SetShowHelp(this._cbHighlightResults, ((bool)(resources.GetObject("_cbHighlightResults.ShowHelp"))));
         this._cbHighlightResults.UseVisualStyleBackColor = true;
         this._cbHighlightResults.Click += new System.EventHandler(this.OnHighlightCheckClick);
         // 
         // _cmSelection
         // 
         this._cmSelection.Name = "con_colSelection";
         this._hlpProvider.SetShowHelp(this._cmSelection, ((bool)(resources.GetObject("_cmSelection.ShowHelp"))));
         resources.ApplyResources(this._cmSelection, "_cmSelection");
         this._cmSelection.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.OnColumnSelectionItemClick);
         // 
         // _errorProvider
         // 
         this._errorProvider.ContainerControl = this;
         // 
         // ObjectSearchForm
         // 
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         Description = "Suche nach Modellobjekten anhand ihrer Attribute";
         this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
         this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
         this.Name = "ObjectSearchForm";
         this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
         this.DockStateChanged += new System.EventHandler(this.OnDockStateChanged);
         this.Activated += new System.EventHandler(this.OnFormActivated);
         this.VisibleChanged += new System.EventHandler(this.OnFormVisibleChanged);
         this.Controls.SetChildIndex(this._pnlContent, 0);
         this._pnlContent.ResumeLayout(false);
         this._splitContainer.Panel1.ResumeLayout(false);
         this._splitContainer.Panel2.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)(this._splitContainer)).EndInit();
         this._splitContainer.ResumeLayout(false);
         this._grpInput.ResumeLayout(false);
         this._pnlCriteriaBottom.ResumeLayout(false);
         this._pnlCriteriaButtons.ResumeLayout(false);
         this._grpResults.ResumeLayout(false);
         this._pnlResultsMiddle.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)(this._gvSearchResults)).EndInit();
         this._pnlResultsBottom.ResumeLayout(false);
         this._pnlResultsTop.ResumeLayout(false);
         this._pnlResultsTop.PerformLayout();
         ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
         this.ResumeLayout(false);
         this.PerformLayout();

      }

      #endregion
   }
}
