namespace MelnoNo.WebViewer.UI.Settings
{
    partial class CollisionForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CollisionForm));
            this._cbCollisions = new System.Windows.Forms.CheckBox();
            this._grpOptions = new System.Windows.Forms.GroupBox();
            this._lblCollisionDistance = new System.Windows.Forms.Label();
            this._textDistance = new System.Windows.Forms.TextBox();
            this._trackCollisionDistance = new System.Windows.Forms.TrackBar();
            this._grpOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackCollisionDistance)).BeginInit();
            this.SuspendLayout();
            // 
            // _lblDescription
            // 
            resources.ApplyResources(this._lblDescription, "_lblDescription");
            this._hlpProvider.SetHelpKeyword(this._lblDescription, resources.GetString("_lblDescription.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblDescription, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblDescription.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblDescription, resources.GetString("_lblDescription.HelpString"));
            // 
            // _lblTitle
            // 
            resources.ApplyResources(this._lblTitle, "_lblTitle");
            this._hlpProvider.SetHelpKeyword(this._lblTitle, resources.GetString("_lblTitle.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblTitle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblTitle.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblTitle, resources.GetString("_lblTitle.HelpString"));
            // 
            // _hlpProvider
            // 
            resources.ApplyResources(this._hlpProvider, "_hlpProvider");
            // 
            // _cbCollisions
            // 
            resources.ApplyResources(this._cbCollisions, "_cbCollisions");
            this._hlpProvider.SetHelpKeyword(this._cbCollisions, resources.GetString("_cbCollisions.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._cbCollisions, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cbCollisions.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._cbCollisions, resources.GetString("_cbCollisions.HelpString"));
            this._cbCollisions.Name = "_cbCollisions";
            this._hlpProvider.SetShowHelp(this._cbCollisions, ((bool)(resources.GetObject("_cbCollisions.ShowHelp"))));
            this._cbCollisions.UseVisualStyleBackColor = true;
            this._cbCollisions.CheckedChanged += new System.EventHandler(this.OnCollisionsCheckedChanged);
            // 
            // _grpOptions
            // 
            resources.ApplyResources(this._grpOptions, "_grpOptions");
            this._grpOptions.Controls.Add(this._lblCollisionDistance);
            this._grpOptions.Controls.Add(this._textDistance);
            this._grpOptions.Controls.Add(this._trackCollisionDistance);
            this._hlpProvider.SetHelpKeyword(this._grpOptions, resources.GetString("_grpOptions.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpOptions, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpOptions.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpOptions, resources.GetString("_grpOptions.HelpString"));
            this._grpOptions.Name = "_grpOptions";
            this._hlpProvider.SetShowHelp(this._grpOptions, ((bool)(resources.GetObject("_grpOptions.ShowHelp"))));
            this._grpOptions.TabStop = false;
            // 
            // _lblCollisionDistance
            // 
            resources.ApplyResources(this._lblCollisionDistance, "_lblCollisionDistance");
            this._hlpProvider.SetHelpKeyword(this._lblCollisionDistance, resources.GetString("_lblCollisionDistance.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblCollisionDistance, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblCollisionDistance.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblCollisionDistance, resources.GetString("_lblCollisionDistance.HelpString"));
            this._lblCollisionDistance.Name = "_lblCollisionDistance";
            this._hlpProvider.SetShowHelp(this._lblCollisionDistance, ((bool)(resources.GetObject("_lblCollisionDistance.ShowHelp"))));
            // 
            // _textDistance
            // 
            resources.ApplyResources(this._textDistance, "_textDistance");
            this._textDistance.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._hlpProvider.SetHelpKeyword(this._textDistance, resources.GetString("_textDistance.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textDistance, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textDistance.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textDistance, resources.GetString("_textDistance.HelpString"));
            this._textDistance.Name = "_textDistance";
            this._textDistance.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textDistance, ((bool)(resources.GetObject("_textDistance.ShowHelp"))));
            // 
            // _trackCollisionDistance
            // 
            resources.ApplyResources(this._trackCollisionDistance, "_trackCollisionDistance");
            this._hlpProvider.SetHelpKeyword(this._trackCollisionDistance, resources.GetString("_trackCollisionDistance.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._trackCollisionDistance, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_trackCollisionDistance.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._trackCollisionDistance, resources.GetString("_trackCollisionDistance.HelpString"));
            this._trackCollisionDistance.LargeChange = 10;
            this._trackCollisionDistance.Maximum = 3500;
            this._trackCollisionDistance.Name = "_trackCollisionDistance";
            this._hlpProvider.SetShowHelp(this._trackCollisionDistance, ((bool)(resources.GetObject("_trackCollisionDistance.ShowHelp"))));
            this._trackCollisionDistance.TickFrequency = 200;
            this._trackCollisionDistance.TickStyle = System.Windows.Forms.TickStyle.Both;
            this._trackCollisionDistance.Scroll += new System.EventHandler(this.OnCollisionDistanceTrackScroll);
            // 
            // CollisionForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._grpOptions);
            this.Controls.Add(this._cbCollisions);
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.Name = "CollisionForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Controls.SetChildIndex(this._cbCollisions, 0);
            this.Controls.SetChildIndex(this._grpOptions, 0);
            this._grpOptions.ResumeLayout(false);
            this._grpOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackCollisionDistance)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox _cbCollisions;
        private System.Windows.Forms.GroupBox _grpOptions;
        private System.Windows.Forms.TextBox _textDistance;
        private System.Windows.Forms.TrackBar _trackCollisionDistance;
        private System.Windows.Forms.Label _lblCollisionDistance;


    }
}
