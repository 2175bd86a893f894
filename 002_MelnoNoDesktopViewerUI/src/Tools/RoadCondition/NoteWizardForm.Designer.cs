namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    partial class NoteWizardForm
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
            this.components = new System.ComponentModel.Container();
            this._gv = new System.Windows.Forms.DataGridView();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this._checkAlwaysOnTop = new System.Windows.Forms.CheckBox();
            this._btnExit = new System.Windows.Forms.Button();
            this._btnScreenshot = new System.Windows.Forms.Button();
            this._btnClear = new System.Windows.Forms.Button();
            this._textPatternName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this._btnNewPattern = new System.Windows.Forms.Button();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this._listBoxPattern = new System.Windows.Forms.ListBox();
            this._btnDelete = new System.Windows.Forms.Button();
            this._textNote = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.Bewertung = new System.Windows.Forms.GroupBox();
            this._labelStreetSurfaceChanged = new System.Windows.Forms.Label();
            this._textStreetSurface = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._gv)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.groupBox6.SuspendLayout();
            this.Bewertung.SuspendLayout();
            this.SuspendLayout();
            // 
            // _gv
            // 
            this._gv.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._gv.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._gv.Location = new System.Drawing.Point(12, 26);
            this._gv.Name = "_gv";
            this._gv.Size = new System.Drawing.Size(810, 68);
            this._gv.TabIndex = 0;
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // _checkAlwaysOnTop
            // 
            this._checkAlwaysOnTop.AutoSize = true;
            this._checkAlwaysOnTop.Location = new System.Drawing.Point(2, 3);
            this._checkAlwaysOnTop.Name = "_checkAlwaysOnTop";
            this._checkAlwaysOnTop.Size = new System.Drawing.Size(92, 17);
            this._checkAlwaysOnTop.TabIndex = 2;
            this._checkAlwaysOnTop.Text = "Always on top";
            this._checkAlwaysOnTop.UseVisualStyleBackColor = true;
            this._checkAlwaysOnTop.CheckedChanged += new System.EventHandler(this.OnAlwaysOnTopCheckedChanged);
            // 
            // _btnExit
            // 
            this._btnExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnExit.Location = new System.Drawing.Point(686, 252);
            this._btnExit.Name = "_btnExit";
            this._btnExit.Size = new System.Drawing.Size(136, 23);
            this._btnExit.TabIndex = 4;
            this._btnExit.Text = "Exit";
            this._btnExit.UseVisualStyleBackColor = true;
            this._btnExit.Click += new System.EventHandler(this.OnBtnExitClick);
            // 
            // _btnScreenshot
            // 
            this._btnScreenshot.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnScreenshot.Location = new System.Drawing.Point(686, 192);
            this._btnScreenshot.Name = "_btnScreenshot";
            this._btnScreenshot.Size = new System.Drawing.Size(136, 23);
            this._btnScreenshot.TabIndex = 4;
            this._btnScreenshot.Text = "Screenshot";
            this._btnScreenshot.UseVisualStyleBackColor = true;
            this._btnScreenshot.Click += new System.EventHandler(this.OnBtnScreenshotClick);
            // 
            // _btnClear
            // 
            this._btnClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnClear.Location = new System.Drawing.Point(686, 223);
            this._btnClear.Name = "_btnClear";
            this._btnClear.Size = new System.Drawing.Size(136, 23);
            this._btnClear.TabIndex = 4;
            this._btnClear.Text = "Clear";
            this._btnClear.UseVisualStyleBackColor = true;
            this._btnClear.Click += new System.EventHandler(this.OnBtnClearClick);
            // 
            // _textPatternName
            // 
            this._textPatternName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._textPatternName.Location = new System.Drawing.Point(489, 21);
            this._textPatternName.Name = "_textPatternName";
            this._textPatternName.Size = new System.Drawing.Size(92, 20);
            this._textPatternName.TabIndex = 6;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(450, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(35, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Name";
            // 
            // _btnNewPattern
            // 
            this._btnNewPattern.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnNewPattern.Location = new System.Drawing.Point(587, 19);
            this._btnNewPattern.Name = "_btnNewPattern";
            this._btnNewPattern.Size = new System.Drawing.Size(75, 23);
            this._btnNewPattern.TabIndex = 7;
            this._btnNewPattern.Text = "Hinzufügen";
            this._btnNewPattern.UseVisualStyleBackColor = true;
            this._btnNewPattern.Click += new System.EventHandler(this.OnBtnNewPatternClick);
            // 
            // groupBox6
            // 
            this.groupBox6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox6.Controls.Add(this._listBoxPattern);
            this.groupBox6.Controls.Add(this._btnDelete);
            this.groupBox6.Controls.Add(this._btnNewPattern);
            this.groupBox6.Controls.Add(this.label2);
            this.groupBox6.Controls.Add(this._textPatternName);
            this.groupBox6.Location = new System.Drawing.Point(12, 185);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(668, 140);
            this.groupBox6.TabIndex = 8;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Zustandsmuster";
            // 
            // _listBoxPattern
            // 
            this._listBoxPattern.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._listBoxPattern.FormattingEnabled = true;
            this._listBoxPattern.Location = new System.Drawing.Point(6, 19);
            this._listBoxPattern.Name = "_listBoxPattern";
            this._listBoxPattern.Size = new System.Drawing.Size(425, 108);
            this._listBoxPattern.TabIndex = 8;
            this._listBoxPattern.SelectedIndexChanged += new System.EventHandler(this.OnListViewPatternSelectedIndexChanged);
            // 
            // _btnDelete
            // 
            this._btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnDelete.Location = new System.Drawing.Point(587, 48);
            this._btnDelete.Name = "_btnDelete";
            this._btnDelete.Size = new System.Drawing.Size(75, 23);
            this._btnDelete.TabIndex = 7;
            this._btnDelete.Text = "Entfernen";
            this._btnDelete.UseVisualStyleBackColor = true;
            this._btnDelete.Click += new System.EventHandler(this.OnBtnDeleteClick);
            // 
            // _textNote
            // 
            this._textNote.Location = new System.Drawing.Point(93, 40);
            this._textNote.Name = "_textNote";
            this._textNote.Size = new System.Drawing.Size(100, 20);
            this._textNote.TabIndex = 9;
            this._textNote.TextChanged += new System.EventHandler(this._textNote_TextChanged);
            this._textNote.Validating += new System.ComponentModel.CancelEventHandler(this.OnTextBoxValidating);
            this._textNote.Validated += new System.EventHandler(this.OnTextBoxValidated);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 43);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(84, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "Bewertungsnote";
            // 
            // Bewertung
            // 
            this.Bewertung.Controls.Add(this._labelStreetSurfaceChanged);
            this.Bewertung.Controls.Add(this._textStreetSurface);
            this.Bewertung.Controls.Add(this._textNote);
            this.Bewertung.Controls.Add(this.label3);
            this.Bewertung.Controls.Add(this.label1);
            this.Bewertung.Location = new System.Drawing.Point(12, 100);
            this.Bewertung.Name = "Bewertung";
            this.Bewertung.Size = new System.Drawing.Size(810, 79);
            this.Bewertung.TabIndex = 11;
            this.Bewertung.TabStop = false;
            this.Bewertung.Text = "Bewertung";
            // 
            // _labelStreetSurfaceChanged
            // 
            this._labelStreetSurfaceChanged.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._labelStreetSurfaceChanged.AutoSize = true;
            this._labelStreetSurfaceChanged.Location = new System.Drawing.Point(749, 16);
            this._labelStreetSurfaceChanged.Name = "_labelStreetSurfaceChanged";
            this._labelStreetSurfaceChanged.Size = new System.Drawing.Size(55, 13);
            this._labelStreetSurfaceChanged.TabIndex = 11;
            this._labelStreetSurfaceChanged.Text = "(geändert)";
            // 
            // _textStreetSurface
            // 
            this._textStreetSurface.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._textStreetSurface.Location = new System.Drawing.Point(162, 14);
            this._textStreetSurface.Name = "_textStreetSurface";
            this._textStreetSurface.Size = new System.Drawing.Size(581, 20);
            this._textStreetSurface.TabIndex = 9;
            this._textStreetSurface.TextChanged += new System.EventHandler(this._textStreetSurface_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(153, 13);
            this.label3.TabIndex = 10;
            this.label3.Text = "Ausgewiesener Fahrbahnbelag";
            // 
            // NoteWizardForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(834, 333);
            this.Controls.Add(this.Bewertung);
            this.Controls.Add(this.groupBox6);
            this.Controls.Add(this._btnClear);
            this.Controls.Add(this._btnScreenshot);
            this.Controls.Add(this._btnExit);
            this.Controls.Add(this._checkAlwaysOnTop);
            this.Controls.Add(this._gv);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(775, 200);
            this.Name = "NoteWizardForm";
            this.Text = "NoteWizardForm";
            ((System.ComponentModel.ISupportInitialize)(this._gv)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.Bewertung.ResumeLayout(false);
            this.Bewertung.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.DataGridView _gv;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.CheckBox _checkAlwaysOnTop;
        private System.Windows.Forms.Button _btnExit;
        private System.Windows.Forms.Button _btnClear;
        private System.Windows.Forms.Button _btnScreenshot;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Button _btnDelete;
        private System.Windows.Forms.Button _btnNewPattern;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox _textPatternName;
        private System.Windows.Forms.ListBox _listBoxPattern;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox _textNote;
        private System.Windows.Forms.GroupBox Bewertung;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox _textStreetSurface;
        private System.Windows.Forms.Label _labelStreetSurfaceChanged;
    }
}
