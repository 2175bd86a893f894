namespace MelnoNo.WebViewer.UI.General
{
	partial class OpenModelForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Combo box with the model source
		/// </summary>
		private System.Windows.Forms.ComboBox m_comboSource;

		/// <summary>
		/// Browse button
		/// </summary>
		private System.Windows.Forms.Button m_btnBrowse;

		/// <summary>
		/// Ok button
		/// </summary>
		private System.Windows.Forms.Button m_btnOk;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OpenModelForm));
			this.m_comboSource = new System.Windows.Forms.ComboBox();
			this.m_btnBrowse = new System.Windows.Forms.Button();
			this.m_btnOk = new System.Windows.Forms.Button();
			System.Windows.Forms.GroupBox m_boxSource = new System.Windows.Forms.GroupBox();
			m_boxSource.SuspendLayout();
			this.SuspendLayout();
			// 
			// _lblDescription
			// 
			resources.ApplyResources(this._lblDescription, "_lblDescription");
			this._hlpProvider.SetHelpKeyword(this._lblDescription, resources.GetString("_lblDescription.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._lblDescription, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblDescription.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._lblDescription, resources.GetString("_lblDescription.HelpString"));
			this._hlpProvider.SetShowHelp(this._lblDescription, ((bool)(resources.GetObject("_lblDescription.ShowHelp"))));
			// 
			// _lblTitle
			// 
			resources.ApplyResources(this._lblTitle, "_lblTitle");
			this._hlpProvider.SetHelpKeyword(this._lblTitle, resources.GetString("_lblTitle.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._lblTitle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblTitle.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._lblTitle, resources.GetString("_lblTitle.HelpString"));
			this._hlpProvider.SetShowHelp(this._lblTitle, ((bool)(resources.GetObject("_lblTitle.ShowHelp"))));
			// 
			// _hlpProvider
			// 
			resources.ApplyResources(this._hlpProvider, "_hlpProvider");
			// 
			// m_boxSource
			// 
			resources.ApplyResources(m_boxSource, "m_boxSource");
			m_boxSource.Controls.Add(this.m_comboSource);
			m_boxSource.Controls.Add(this.m_btnBrowse);
			this._hlpProvider.SetHelpKeyword(m_boxSource, resources.GetString("m_boxSource.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(m_boxSource, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("m_boxSource.HelpNavigator"))));
			this._hlpProvider.SetHelpString(m_boxSource, resources.GetString("m_boxSource.HelpString"));
			m_boxSource.Name = "m_boxSource";
			this._hlpProvider.SetShowHelp(m_boxSource, ((bool)(resources.GetObject("m_boxSource.ShowHelp"))));
			m_boxSource.TabStop = false;
			// 
			// m_comboSource
			// 
			resources.ApplyResources(this.m_comboSource, "m_comboSource");
			this.m_comboSource.FormattingEnabled = true;
			this._hlpProvider.SetHelpKeyword(this.m_comboSource, resources.GetString("m_comboSource.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this.m_comboSource, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("m_comboSource.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this.m_comboSource, resources.GetString("m_comboSource.HelpString"));
			this.m_comboSource.Name = "m_comboSource";
			this._hlpProvider.SetShowHelp(this.m_comboSource, ((bool)(resources.GetObject("m_comboSource.ShowHelp"))));
			// 
			// m_btnBrowse
			// 
			resources.ApplyResources(this.m_btnBrowse, "m_btnBrowse");
			this._hlpProvider.SetHelpKeyword(this.m_btnBrowse, resources.GetString("m_btnBrowse.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this.m_btnBrowse, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("m_btnBrowse.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this.m_btnBrowse, resources.GetString("m_btnBrowse.HelpString"));
			this.m_btnBrowse.Name = "m_btnBrowse";
			this._hlpProvider.SetShowHelp(this.m_btnBrowse, ((bool)(resources.GetObject("m_btnBrowse.ShowHelp"))));
			this.m_btnBrowse.UseVisualStyleBackColor = true;
			this.m_btnBrowse.Click += new System.EventHandler(this.OnBrowseClick);
			// 
			// m_btnOk
			// 
			resources.ApplyResources(this.m_btnOk, "m_btnOk");
			this.m_btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._hlpProvider.SetHelpKeyword(this.m_btnOk, resources.GetString("m_btnOk.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this.m_btnOk, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("m_btnOk.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this.m_btnOk, resources.GetString("m_btnOk.HelpString"));
			this.m_btnOk.Name = "m_btnOk";
			this._hlpProvider.SetShowHelp(this.m_btnOk, ((bool)(resources.GetObject("m_btnOk.ShowHelp"))));
			this.m_btnOk.UseVisualStyleBackColor = true;
			this.m_btnOk.Click += new System.EventHandler(this.OnBtnOkClick);
			// 
			// OpenModelForm
			// 
			this.AcceptButton = this.m_btnOk;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(m_boxSource);
			this.Controls.Add(this.m_btnOk);
			this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
			this.Name = "OpenModelForm";
			this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.Load += new System.EventHandler(this.OnLoad);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
			this.Controls.SetChildIndex(this.m_btnOk, 0);
			this.Controls.SetChildIndex(m_boxSource, 0);
			m_boxSource.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
