namespace MelnoNo.WebViewer.UI.Settings
{
    partial class CacheForm
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CacheForm));
            this._grpSettings = new System.Windows.Forms.GroupBox();
            this._progressUsage = new System.Windows.Forms.ProgressBar();
            this.label4 = new System.Windows.Forms.Label();
            this.m_udMaxSize = new System.Windows.Forms.NumericUpDown();
            this.m_btnPurge = new System.Windows.Forms.Button();
            this.m_labInUse = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.m_btnChoseCacheFolder = new System.Windows.Forms.Button();
            this.m_rOwnCachePath = new System.Windows.Forms.RadioButton();
            this.m_rDefaultCachePath = new System.Windows.Forms.RadioButton();
            this._grpPath = new System.Windows.Forms.GroupBox();
            this.m_textPath = new System.Windows.Forms.TextBox();
            this._grpSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_udMaxSize)).BeginInit();
            this._grpPath.SuspendLayout();
            this.SuspendLayout();
            // 
            // _lblDescription
            // 
            resources.ApplyResources(this._lblDescription, "_lblDescription");
            // 
            // _lblTitle
            // 
            resources.ApplyResources(this._lblTitle, "_lblTitle");
            // 
            // _grpSettings
            // 
            this._grpSettings.Controls.Add(this._progressUsage);
            this._grpSettings.Controls.Add(this.label4);
            this._grpSettings.Controls.Add(this.m_udMaxSize);
            this._grpSettings.Controls.Add(this.m_btnPurge);
            this._grpSettings.Controls.Add(this.m_labInUse);
            this._grpSettings.Controls.Add(this.label2);
            resources.ApplyResources(this._grpSettings, "_grpSettings");
            this._grpSettings.Name = "_grpSettings";
            this._grpSettings.TabStop = false;
            // 
            // _progressUsage
            // 
            resources.ApplyResources(this._progressUsage, "_progressUsage");
            this._progressUsage.Name = "_progressUsage";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // m_udMaxSize
            // 
            resources.ApplyResources(this.m_udMaxSize, "m_udMaxSize");
            this.m_udMaxSize.Maximum = new decimal(new int[] {
            2500,
            0,
            0,
            0});
            this.m_udMaxSize.Minimum = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.m_udMaxSize.Name = "m_udMaxSize";
            this.m_udMaxSize.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.m_udMaxSize.ValueChanged += new System.EventHandler(this.OnMaximumValueChanged);
            // 
            // m_btnPurge
            // 
            resources.ApplyResources(this.m_btnPurge, "m_btnPurge");
            this.m_btnPurge.Name = "m_btnPurge";
            this.m_btnPurge.UseVisualStyleBackColor = true;
            this.m_btnPurge.Click += new System.EventHandler(this.OnPurgeBtnClick);
            // 
            // m_labInUse
            // 
            resources.ApplyResources(this.m_labInUse, "m_labInUse");
            this.m_labInUse.Name = "m_labInUse";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // m_btnChoseCacheFolder
            // 
            resources.ApplyResources(this.m_btnChoseCacheFolder, "m_btnChoseCacheFolder");
            this.m_btnChoseCacheFolder.Name = "m_btnChoseCacheFolder";
            this.m_btnChoseCacheFolder.UseVisualStyleBackColor = true;
            this.m_btnChoseCacheFolder.Click += new System.EventHandler(this.OnChooseCacheFolderBtnClick);
            // 
            // m_rOwnCachePath
            // 
            resources.ApplyResources(this.m_rOwnCachePath, "m_rOwnCachePath");
            this.m_rOwnCachePath.Name = "m_rOwnCachePath";
            this.m_rOwnCachePath.UseVisualStyleBackColor = true;
            this.m_rOwnCachePath.CheckedChanged += new System.EventHandler(this.OnUseOwnCachePathCheckedChanged);
            // 
            // m_rDefaultCachePath
            // 
            resources.ApplyResources(this.m_rDefaultCachePath, "m_rDefaultCachePath");
            this.m_rDefaultCachePath.Checked = true;
            this.m_rDefaultCachePath.Name = "m_rDefaultCachePath";
            this.m_rDefaultCachePath.TabStop = true;
            this.m_rDefaultCachePath.UseVisualStyleBackColor = true;
            // 
            // _grpPath
            // 
            this._grpPath.Controls.Add(this.m_textPath);
            this._grpPath.Controls.Add(this.m_rDefaultCachePath);
            this._grpPath.Controls.Add(this.m_btnChoseCacheFolder);
            this._grpPath.Controls.Add(this.m_rOwnCachePath);
            resources.ApplyResources(this._grpPath, "_grpPath");
            this._grpPath.Name = "_grpPath";
            this._grpPath.TabStop = false;
            // 
            // m_textPath
            // 
            resources.ApplyResources(this.m_textPath, "m_textPath");
            this.m_textPath.Name = "m_textPath";
            this.m_textPath.ReadOnly = true;
            // 
            // CacheForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._grpPath);
            this.Controls.Add(this._grpSettings);
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "CacheForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.Controls.SetChildIndex(this._grpSettings, 0);
            this.Controls.SetChildIndex(this._grpPath, 0);
            this._grpSettings.ResumeLayout(false);
            this._grpSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_udMaxSize)).EndInit();
            this._grpPath.ResumeLayout(false);
            this._grpPath.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox _grpSettings;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label m_labInUse;
        private System.Windows.Forms.RadioButton m_rOwnCachePath;
        private System.Windows.Forms.RadioButton m_rDefaultCachePath;
        private System.Windows.Forms.Button m_btnChoseCacheFolder;
        private System.Windows.Forms.GroupBox _grpPath;
        private System.Windows.Forms.TextBox m_textPath;
        private System.Windows.Forms.Button m_btnPurge;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown m_udMaxSize;
        private System.Windows.Forms.ProgressBar _progressUsage;
    }
}
