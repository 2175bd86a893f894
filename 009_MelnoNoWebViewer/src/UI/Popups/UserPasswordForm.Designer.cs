using Shared.UI.Forms;

namespace MelnoNo.WebViewer.UI.Popups
{
    partial class UserPasswordForm
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label _txtPassword;
        private System.Windows.Forms.Button _btnOk;
        private System.Windows.Forms.Label _txtUsername;
        private System.Windows.Forms.TextBox _textUsername;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox _textPassword;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region component designer

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserPasswordForm));
            this._txtUsername = new System.Windows.Forms.Label();
            this._txtPassword = new System.Windows.Forms.Label();
            this._btnOk = new System.Windows.Forms.Button();
            this._textUsername = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._textPassword = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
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
            // _txtUsername
            // 
            resources.ApplyResources(this._txtUsername, "_txtUsername");
            this._txtUsername.Name = "_txtUsername";
            this._hlpProvider.SetShowHelp(this._txtUsername, ((bool)(resources.GetObject("_txtUsername.ShowHelp"))));
            // 
            // _txtPassword
            // 
            resources.ApplyResources(this._txtPassword, "_txtPassword");
            this._txtPassword.Name = "_txtPassword";
            this._hlpProvider.SetShowHelp(this._txtPassword, ((bool)(resources.GetObject("_txtPassword.ShowHelp"))));
            // 
            // _btnOk
            // 
            this._btnOk.DialogResult = System.Windows.Forms.DialogResult.None;
            resources.ApplyResources(this._btnOk, "_btnOk");
            this._btnOk.Name = "_btnOk";
            this._hlpProvider.SetShowHelp(this._btnOk, ((bool)(resources.GetObject("_btnOk.ShowHelp"))));
            this._btnOk.UseVisualStyleBackColor = true;
            this._btnOk.Click += new System.EventHandler(this.OnOkBtnClick);
            // 
            // _textUsername
            // 
            resources.ApplyResources(this._textUsername, "_textUsername");
            this._textUsername.Name = "_textUsername";
            this._hlpProvider.SetShowHelp(this._textUsername, ((bool)(resources.GetObject("_textUsername.ShowHelp"))));
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this._textPassword);
            this.groupBox1.Controls.Add(this._txtUsername);
            this.groupBox1.Controls.Add(this._textUsername);
            this.groupBox1.Controls.Add(this._txtPassword);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this._hlpProvider.SetShowHelp(this.groupBox1, ((bool)(resources.GetObject("groupBox1.ShowHelp"))));
            this.groupBox1.TabStop = false;
            // 
            // _textPassword
            // 
            resources.ApplyResources(this._textPassword, "_textPassword");
            this._textPassword.Name = "_textPassword";
            this._hlpProvider.SetShowHelp(this._textPassword, ((bool)(resources.GetObject("_textPassword.ShowHelp"))));
            this._textPassword.UseSystemPasswordChar = true;
            // 
            // UserPasswordForm
            // 
            this.AcceptButton = this._btnOk;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this._btnOk);
            this.Name = "UserPasswordForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Controls.SetChildIndex(this._btnOk, 0);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
