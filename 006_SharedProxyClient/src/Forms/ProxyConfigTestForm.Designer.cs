using DevExpress.XtraEditors;
using Shared.UI.Forms;

namespace Shared.ProxyClient.Forms
{
    partial class ProxyConfigTestForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private GroupControl _grpAddress;
        private GroupControl _grpLog;
        private MemoEdit _textLog;
        private TextEdit _textAddress;
        private SimpleButton _btnTest;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProxyConfigTestForm));
            this._grpAddress = new DevExpress.XtraEditors.GroupControl();
            this._textAddress = new DevExpress.XtraEditors.TextEdit();
            this._btnTest = new DevExpress.XtraEditors.SimpleButton();
            this._grpLog = new DevExpress.XtraEditors.GroupControl();
            this._textLog = new DevExpress.XtraEditors.MemoEdit();
            ((System.ComponentModel.ISupportInitialize)(this._grpAddress)).BeginInit();
            this._grpAddress.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._textAddress.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._grpLog)).BeginInit();
            this._grpLog.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._textLog.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // _lblDescription
            // 
            this._lblDescription.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("_lblDescription.Appearance.Font")));
            resources.ApplyResources(this._lblDescription, "_lblDescription");
            this._hlpProvider.SetShowHelp(this._lblDescription, ((bool)(resources.GetObject("_lblDescription.ShowHelp"))));
            // 
            // _lblTitle
            // 
            this._lblTitle.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("_lblTitle.Appearance.Font")));
            this._hlpProvider.SetShowHelp(this._lblTitle, ((bool)(resources.GetObject("_lblTitle.ShowHelp"))));
            resources.ApplyResources(this._lblTitle, "_lblTitle");
            // 
            // _grpAddress
            // 
            this._grpAddress.Controls.Add(this._textAddress);
            this._grpAddress.Controls.Add(this._btnTest);
            resources.ApplyResources(this._grpAddress, "_grpAddress");
            this._grpAddress.Name = "_grpAddress";
            this._hlpProvider.SetShowHelp(this._grpAddress, ((bool)(resources.GetObject("_grpAddress.ShowHelp"))));
            // 
            // _textAddress
            // 
            resources.ApplyResources(this._textAddress, "_textAddress");
            this._textAddress.Name = "_textAddress";
            this._hlpProvider.SetShowHelp(this._textAddress, ((bool)(resources.GetObject("_textAddress.ShowHelp"))));
            // 
            // _btnTest
            // 
            resources.ApplyResources(this._btnTest, "_btnTest");
            this._btnTest.Name = "_btnTest";
            this._hlpProvider.SetShowHelp(this._btnTest, ((bool)(resources.GetObject("_btnTest.ShowHelp"))));
            this._btnTest.Click += new System.EventHandler(this.OnTestBtnClick);
            // 
            // _grpLog
            // 
            this._grpLog.Controls.Add(this._textLog);
            resources.ApplyResources(this._grpLog, "_grpLog");
            this._grpLog.Name = "_grpLog";
            this._hlpProvider.SetShowHelp(this._grpLog, ((bool)(resources.GetObject("_grpLog.ShowHelp"))));
            // 
            // _textLog
            // 
            resources.ApplyResources(this._textLog, "_textLog");
            this._textLog.Name = "_textLog";
            this._textLog.Properties.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textLog, ((bool)(resources.GetObject("_textLog.ShowHelp"))));
            // 
            // ProxyConfigTestForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._grpAddress);
            this.Controls.Add(this._grpLog);
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "ProxyConfigTestForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.Controls.SetChildIndex(this._grpLog, 0);
            this.Controls.SetChildIndex(this._grpAddress, 0);
            ((System.ComponentModel.ISupportInitialize)(this._grpAddress)).EndInit();
            this._grpAddress.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._textAddress.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._grpLog)).EndInit();
            this._grpLog.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._textLog.Properties)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
