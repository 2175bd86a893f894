namespace MelnoNo.DesktopViewer.UI.Tools.Panorama
{
    partial class PointCloudPanoramaForm
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ErrorProvider _errorProvider;
		private System.Windows.Forms.ToolTip _ttRange;
        private System.Windows.Forms.GroupBox _grpModel;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.CheckBox _checkRenderTerrain;
        private System.Windows.Forms.CheckBox _checkRenderBuildings;
        private System.Windows.Forms.TrackBar _trackModelAlpha;
        private System.Windows.Forms.NumericUpDown _nudGlobalOffset;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.GroupBox _grpPointcloud;
        private System.Windows.Forms.Button _btnPointcloudOptions;
        private System.Windows.Forms.Panel _pnlCloudOptions;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TrackBar _trackPointcloudAlpha;
        private System.Windows.Forms.TrackBar _trackDistance;
        private System.Windows.Forms.CheckBox _checkRenderPointCloud;        
        private System.Windows.Forms.GroupBox _grpPanorama;
        private System.Windows.Forms.Button _btnPanoramaOptions;
        private System.Windows.Forms.Panel _pnlPanoramaOptions;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TextBox _textPanoramaIndex;
        private System.Windows.Forms.Label _labelPanoramaIndex;
        private System.Windows.Forms.Button _btnNextPanorama;
        private System.Windows.Forms.Label _labelName;
        private System.Windows.Forms.TrackBar _trackPanoramaAlpha;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TrackBar _trackGamma;
        private System.Windows.Forms.Label _labelGamma;
        private System.Windows.Forms.Button _btnPreviousPanorama;
        private System.Windows.Forms.CheckBox _checkRenderPanorama;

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

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PointCloudPanoramaForm));
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this._ttRange = new System.Windows.Forms.ToolTip(this.components);
            this._grpModel = new System.Windows.Forms.GroupBox();
            this.label9 = new System.Windows.Forms.Label();
            this._checkRenderTerrain = new System.Windows.Forms.CheckBox();
            this._checkRenderBuildings = new System.Windows.Forms.CheckBox();
            this._trackModelAlpha = new System.Windows.Forms.TrackBar();
            this._nudGlobalOffset = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this._grpPointcloud = new System.Windows.Forms.GroupBox();
            this._btnPointcloudOptions = new System.Windows.Forms.Button();
            this._pnlCloudOptions = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this._trackPointcloudAlpha = new System.Windows.Forms.TrackBar();
            this._trackDistance = new System.Windows.Forms.TrackBar();
            this._checkRenderPointCloud = new System.Windows.Forms.CheckBox();
            this._grpPanorama = new System.Windows.Forms.GroupBox();
            this._btnPanoramaOptions = new System.Windows.Forms.Button();
            this._pnlPanoramaOptions = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this._textPanoramaIndex = new System.Windows.Forms.TextBox();
            this._labelPanoramaIndex = new System.Windows.Forms.Label();
            this._btnNextPanorama = new System.Windows.Forms.Button();
            this._labelName = new System.Windows.Forms.Label();
            this._trackPanoramaAlpha = new System.Windows.Forms.TrackBar();
            this.label2 = new System.Windows.Forms.Label();
            this._trackGamma = new System.Windows.Forms.TrackBar();
            this._labelGamma = new System.Windows.Forms.Label();
            this._btnPreviousPanorama = new System.Windows.Forms.Button();
            this._checkRenderPanorama = new System.Windows.Forms.CheckBox();
            this._pnlContent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this._grpModel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackModelAlpha)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._nudGlobalOffset)).BeginInit();
            this._grpPointcloud.SuspendLayout();
            this._pnlCloudOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackPointcloudAlpha)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackDistance)).BeginInit();
            this._grpPanorama.SuspendLayout();
            this._pnlPanoramaOptions.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackPanoramaAlpha)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackGamma)).BeginInit();
            this.SuspendLayout();
            // 
            // _hlpProvider
            // 
            this._hlpProvider.SetShowHelp(this._lblDescription, ((bool)(resources.GetObject("_lblDescription.ShowHelp"))));
            resources.ApplyResources(this._lblDescription, "_lblDescription");
            this._hlpProvider.SetShowHelp(this._lblTitle, ((bool)(resources.GetObject("_lblTitle.ShowHelp"))));
            resources.ApplyResources(this._lblTitle, "_lblTitle");
            // 
            // _pnlContent
            // 
            this._pnlContent.Controls.Add(this._grpModel);
            this._pnlContent.Controls.Add(this._grpPointcloud);
            this._pnlContent.Controls.Add(this._grpPanorama);
            resources.ApplyResources(this._pnlContent, "_pnlContent");
            // 
            // _errorProvider
            // 
            this._errorProvider.ContainerControl = this;
            // 
            // _ttRange
            // 
            this._ttRange.AutomaticDelay = 200;
            this._ttRange.ShowAlways = true;
            // 
            // _grpModel
            // 
            resources.ApplyResources(this._grpModel, "_grpModel");
            this._grpModel.Controls.Add(this.label9);
            this._grpModel.Controls.Add(this._checkRenderTerrain);
            this._grpModel.Controls.Add(this._checkRenderBuildings);
            this._grpModel.Controls.Add(this._trackModelAlpha);
            this._grpModel.Controls.Add(this._nudGlobalOffset);
            this._grpModel.Controls.Add(this.label1);
            this._grpModel.Controls.Add(this.label7);
            this._grpModel.Name = "_grpModel";
            this._hlpProvider.SetShowHelp(this._grpModel, ((bool)(resources.GetObject("_grpModel.ShowHelp"))));
            this._grpModel.TabStop = false;
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            this._hlpProvider.SetShowHelp(this.label9, ((bool)(resources.GetObject("label9.ShowHelp"))));
            // 
            // _checkRenderTerrain
            // 
            resources.ApplyResources(this._checkRenderTerrain, "_checkRenderTerrain");
            this._checkRenderTerrain.Checked = true;
            this._checkRenderTerrain.CheckState = System.Windows.Forms.CheckState.Checked;
            this._checkRenderTerrain.Name = "_checkRenderTerrain";
            this._hlpProvider.SetShowHelp(this._checkRenderTerrain, ((bool)(resources.GetObject("_checkRenderTerrain.ShowHelp"))));
            this._checkRenderTerrain.UseVisualStyleBackColor = true;
            this._checkRenderTerrain.CheckedChanged += new System.EventHandler(this.OnRenderTerrainCheckedChanged);
            // 
            // _checkRenderBuildings
            // 
            resources.ApplyResources(this._checkRenderBuildings, "_checkRenderBuildings");
            this._checkRenderBuildings.Checked = true;
            this._checkRenderBuildings.CheckState = System.Windows.Forms.CheckState.Checked;
            this._checkRenderBuildings.Name = "_checkRenderBuildings";
            this._hlpProvider.SetShowHelp(this._checkRenderBuildings, ((bool)(resources.GetObject("_checkRenderBuildings.ShowHelp"))));
            this._checkRenderBuildings.UseVisualStyleBackColor = true;
            this._checkRenderBuildings.CheckedChanged += new System.EventHandler(this.OnRenderBuildingsCheckedChanged);
            // 
            // _trackModelAlpha
            // 
            resources.ApplyResources(this._trackModelAlpha, "_trackModelAlpha");
            this._trackModelAlpha.Maximum = 1000;
            this._trackModelAlpha.Name = "_trackModelAlpha";
            this._hlpProvider.SetShowHelp(this._trackModelAlpha, ((bool)(resources.GetObject("_trackModelAlpha.ShowHelp"))));
            this._trackModelAlpha.TickFrequency = 0;
            this._trackModelAlpha.TickStyle = System.Windows.Forms.TickStyle.Both;
            this._trackModelAlpha.Scroll += new System.EventHandler(this.OnModelAlphaScroll);
            // 
            // _nudGlobalOffset
            // 
            this._nudGlobalOffset.DecimalPlaces = 2;
            resources.ApplyResources(this._nudGlobalOffset, "_nudGlobalOffset");
            this._nudGlobalOffset.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this._nudGlobalOffset.Minimum = new decimal(new int[] {
            10000,
            0,
            0,
            -2147483648});
            this._nudGlobalOffset.Name = "_nudGlobalOffset";
            this._hlpProvider.SetShowHelp(this._nudGlobalOffset, ((bool)(resources.GetObject("_nudGlobalOffset.ShowHelp"))));
            this._nudGlobalOffset.ValueChanged += new System.EventHandler(this.OnGlobalOffsetValueChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this._hlpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            this._hlpProvider.SetShowHelp(this.label7, ((bool)(resources.GetObject("label7.ShowHelp"))));
            // 
            // _grpPointcloud
            // 
            resources.ApplyResources(this._grpPointcloud, "_grpPointcloud");
            this._grpPointcloud.Controls.Add(this._btnPointcloudOptions);
            this._grpPointcloud.Controls.Add(this._pnlCloudOptions);
            this._grpPointcloud.Controls.Add(this._checkRenderPointCloud);
            this._grpPointcloud.Name = "_grpPointcloud";
            this._hlpProvider.SetShowHelp(this._grpPointcloud, ((bool)(resources.GetObject("_grpPointcloud.ShowHelp"))));
            this._grpPointcloud.TabStop = false;
            // 
            // _btnPointcloudOptions
            // 
            resources.ApplyResources(this._btnPointcloudOptions, "_btnPointcloudOptions");
            this._btnPointcloudOptions.Name = "_btnPointcloudOptions";
            this._hlpProvider.SetShowHelp(this._btnPointcloudOptions, ((bool)(resources.GetObject("_btnPointcloudOptions.ShowHelp"))));
            this._btnPointcloudOptions.UseVisualStyleBackColor = true;
            this._btnPointcloudOptions.Click += new System.EventHandler(this.OnPointcloudOptionsClick);
            // 
            // _pnlCloudOptions
            // 
            resources.ApplyResources(this._pnlCloudOptions, "_pnlCloudOptions");
            this._pnlCloudOptions.Controls.Add(this.label5);
            this._pnlCloudOptions.Controls.Add(this.label3);
            this._pnlCloudOptions.Controls.Add(this._trackPointcloudAlpha);
            this._pnlCloudOptions.Controls.Add(this._trackDistance);
            this._pnlCloudOptions.Name = "_pnlCloudOptions";
            this._hlpProvider.SetShowHelp(this._pnlCloudOptions, ((bool)(resources.GetObject("_pnlCloudOptions.ShowHelp"))));
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            this._hlpProvider.SetShowHelp(this.label5, ((bool)(resources.GetObject("label5.ShowHelp"))));
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            this._hlpProvider.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
            // 
            // _trackPointcloudAlpha
            // 
            resources.ApplyResources(this._trackPointcloudAlpha, "_trackPointcloudAlpha");
            this._trackPointcloudAlpha.Maximum = 1000;
            this._trackPointcloudAlpha.Name = "_trackPointcloudAlpha";
            this._hlpProvider.SetShowHelp(this._trackPointcloudAlpha, ((bool)(resources.GetObject("_trackPointcloudAlpha.ShowHelp"))));
            this._trackPointcloudAlpha.TickFrequency = 0;
            this._trackPointcloudAlpha.TickStyle = System.Windows.Forms.TickStyle.Both;
            this._trackPointcloudAlpha.Scroll += new System.EventHandler(this.OnPointcloudAlphaScroll);
            // 
            // _trackDistance
            // 
            resources.ApplyResources(this._trackDistance, "_trackDistance");
            this._trackDistance.LargeChange = 2;
            this._trackDistance.Maximum = 500;
            this._trackDistance.Minimum = 50;
            this._trackDistance.Name = "_trackDistance";
            this._hlpProvider.SetShowHelp(this._trackDistance, ((bool)(resources.GetObject("_trackDistance.ShowHelp"))));
            this._trackDistance.TickFrequency = 20;
            this._trackDistance.TickStyle = System.Windows.Forms.TickStyle.Both;
            this._trackDistance.Value = 50;
            this._trackDistance.Scroll += new System.EventHandler(this.OnDistanceSizeScroll);
            // 
            // _checkRenderPointCloud
            // 
            resources.ApplyResources(this._checkRenderPointCloud, "_checkRenderPointCloud");
            this._checkRenderPointCloud.Checked = true;
            this._checkRenderPointCloud.CheckState = System.Windows.Forms.CheckState.Checked;
            this._checkRenderPointCloud.Name = "_checkRenderPointCloud";
            this._hlpProvider.SetShowHelp(this._checkRenderPointCloud, ((bool)(resources.GetObject("_checkRenderPointCloud.ShowHelp"))));
            this._checkRenderPointCloud.UseVisualStyleBackColor = true;
            this._checkRenderPointCloud.CheckedChanged += new System.EventHandler(this.OnRenderPointCloudCheckedChanged);
            // 
            // _grpPanorama
            // 
            resources.ApplyResources(this._grpPanorama, "_grpPanorama");
            this._grpPanorama.Controls.Add(this._btnPanoramaOptions);
            this._grpPanorama.Controls.Add(this._pnlPanoramaOptions);
            this._grpPanorama.Controls.Add(this._checkRenderPanorama);
            this._grpPanorama.Name = "_grpPanorama";
            this._hlpProvider.SetShowHelp(this._grpPanorama, ((bool)(resources.GetObject("_grpPanorama.ShowHelp"))));
            this._grpPanorama.TabStop = false;
            // 
            // _btnPanoramaOptions
            // 
            resources.ApplyResources(this._btnPanoramaOptions, "_btnPanoramaOptions");
            this._btnPanoramaOptions.Name = "_btnPanoramaOptions";
            this._hlpProvider.SetShowHelp(this._btnPanoramaOptions, ((bool)(resources.GetObject("_btnPanoramaOptions.ShowHelp"))));
            this._btnPanoramaOptions.UseVisualStyleBackColor = true;
            this._btnPanoramaOptions.Click += new System.EventHandler(this.OnPanoramaOptionsClick);
            // 
            // _pnlPanoramaOptions
            // 
            resources.ApplyResources(this._pnlPanoramaOptions, "_pnlPanoramaOptions");
            this._pnlPanoramaOptions.Controls.Add(this.splitContainer1);
            this._pnlPanoramaOptions.Controls.Add(this._btnNextPanorama);
            this._pnlPanoramaOptions.Controls.Add(this._labelName);
            this._pnlPanoramaOptions.Controls.Add(this._trackPanoramaAlpha);
            this._pnlPanoramaOptions.Controls.Add(this.label2);
            this._pnlPanoramaOptions.Controls.Add(this._trackGamma);
            this._pnlPanoramaOptions.Controls.Add(this._labelGamma);
            this._pnlPanoramaOptions.Controls.Add(this._btnPreviousPanorama);
            this._pnlPanoramaOptions.Name = "_pnlPanoramaOptions";
            this._hlpProvider.SetShowHelp(this._pnlPanoramaOptions, ((bool)(resources.GetObject("_pnlPanoramaOptions.ShowHelp"))));
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this._textPanoramaIndex);
            this._hlpProvider.SetShowHelp(this.splitContainer1.Panel1, ((bool)(resources.GetObject("splitContainer1.Panel1.ShowHelp"))));
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this._labelPanoramaIndex);
            this._hlpProvider.SetShowHelp(this.splitContainer1.Panel2, ((bool)(resources.GetObject("splitContainer1.Panel2.ShowHelp"))));
            this._hlpProvider.SetShowHelp(this.splitContainer1, ((bool)(resources.GetObject("splitContainer1.ShowHelp"))));
            // 
            // _textPanoramaIndex
            // 
            resources.ApplyResources(this._textPanoramaIndex, "_textPanoramaIndex");
            this._textPanoramaIndex.Name = "_textPanoramaIndex";
            this._hlpProvider.SetShowHelp(this._textPanoramaIndex, ((bool)(resources.GetObject("_textPanoramaIndex.ShowHelp"))));
            this._textPanoramaIndex.KeyDown += new System.Windows.Forms.KeyEventHandler(this._textPanoramaIndex_KeyDown);
            this._textPanoramaIndex.Leave += new System.EventHandler(this._textPanoramaIndex_Leave);
            this._textPanoramaIndex.Validating += new System.ComponentModel.CancelEventHandler(this._textPanoramaIndex_Validating);
            // 
            // _labelPanoramaIndex
            // 
            resources.ApplyResources(this._labelPanoramaIndex, "_labelPanoramaIndex");
            this._labelPanoramaIndex.Name = "_labelPanoramaIndex";
            this._hlpProvider.SetShowHelp(this._labelPanoramaIndex, ((bool)(resources.GetObject("_labelPanoramaIndex.ShowHelp"))));
            // 
            // _btnNextPanorama
            // 
            resources.ApplyResources(this._btnNextPanorama, "_btnNextPanorama");
            this._btnNextPanorama.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavRight24;
            this._btnNextPanorama.Name = "_btnNextPanorama";
            this._hlpProvider.SetShowHelp(this._btnNextPanorama, ((bool)(resources.GetObject("_btnNextPanorama.ShowHelp"))));
            this._btnNextPanorama.UseVisualStyleBackColor = true;
            this._btnNextPanorama.Click += new System.EventHandler(this.OnNextPanoramaButtonClick);
            // 
            // _labelName
            // 
            resources.ApplyResources(this._labelName, "_labelName");
            this._labelName.Name = "_labelName";
            this._hlpProvider.SetShowHelp(this._labelName, ((bool)(resources.GetObject("_labelName.ShowHelp"))));
            // 
            // _trackPanoramaAlpha
            // 
            resources.ApplyResources(this._trackPanoramaAlpha, "_trackPanoramaAlpha");
            this._trackPanoramaAlpha.Maximum = 1000;
            this._trackPanoramaAlpha.Name = "_trackPanoramaAlpha";
            this._hlpProvider.SetShowHelp(this._trackPanoramaAlpha, ((bool)(resources.GetObject("_trackPanoramaAlpha.ShowHelp"))));
            this._trackPanoramaAlpha.TickFrequency = 0;
            this._trackPanoramaAlpha.TickStyle = System.Windows.Forms.TickStyle.Both;
            this._trackPanoramaAlpha.Scroll += new System.EventHandler(this.OnPanoramaAlphaScroll);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this._hlpProvider.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            // 
            // _trackGamma
            // 
            resources.ApplyResources(this._trackGamma, "_trackGamma");
            this._trackGamma.Maximum = 100;
            this._trackGamma.Minimum = 1;
            this._trackGamma.Name = "_trackGamma";
            this._hlpProvider.SetShowHelp(this._trackGamma, ((bool)(resources.GetObject("_trackGamma.ShowHelp"))));
            this._trackGamma.TickFrequency = 0;
            this._trackGamma.TickStyle = System.Windows.Forms.TickStyle.Both;
            this._trackGamma.Value = 1;
            this._trackGamma.Scroll += new System.EventHandler(this.OnPanoramaGammaScroll);
            // 
            // _labelGamma
            // 
            resources.ApplyResources(this._labelGamma, "_labelGamma");
            this._labelGamma.Name = "_labelGamma";
            this._hlpProvider.SetShowHelp(this._labelGamma, ((bool)(resources.GetObject("_labelGamma.ShowHelp"))));
            // 
            // _btnPreviousPanorama
            // 
            this._btnPreviousPanorama.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavLeft24;
            resources.ApplyResources(this._btnPreviousPanorama, "_btnPreviousPanorama");
            this._btnPreviousPanorama.Name = "_btnPreviousPanorama";
            this._hlpProvider.SetShowHelp(this._btnPreviousPanorama, ((bool)(resources.GetObject("_btnPreviousPanorama.ShowHelp"))));
            this._btnPreviousPanorama.UseVisualStyleBackColor = true;
            this._btnPreviousPanorama.Click += new System.EventHandler(this.OnPreviousPanoramaButtonClick);
            // 
            // _checkRenderPanorama
            // 
            resources.ApplyResources(this._checkRenderPanorama, "_checkRenderPanorama");
            this._checkRenderPanorama.Checked = true;
            this._checkRenderPanorama.CheckState = System.Windows.Forms.CheckState.Checked;
            this._checkRenderPanorama.Name = "_checkRenderPanorama";
            this._hlpProvider.SetShowHelp(this._checkRenderPanorama, ((bool)(resources.GetObject("_checkRenderPanorama.ShowHelp"))));
            this._checkRenderPanorama.UseVisualStyleBackColor = true;
            this._checkRenderPanorama.CheckedChanged += new System.EventHandler(this.OnRenderPanoramaCheckedChanged);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Darstellung von 3D-Punktwolken und Panoramabildern";
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.Name = "PointCloudPanoramaForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Load += new System.EventHandler(this.OnLoad);
            this._pnlContent.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this._grpModel.ResumeLayout(false);
            this._grpModel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackModelAlpha)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._nudGlobalOffset)).EndInit();
            this._grpPointcloud.ResumeLayout(false);
            this._grpPointcloud.PerformLayout();
            this._pnlCloudOptions.ResumeLayout(false);
            this._pnlCloudOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackPointcloudAlpha)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackDistance)).EndInit();
            this._grpPanorama.ResumeLayout(false);
            this._grpPanorama.PerformLayout();
            this._pnlPanoramaOptions.ResumeLayout(false);
            this._pnlPanoramaOptions.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._trackPanoramaAlpha)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackGamma)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


    }
}
