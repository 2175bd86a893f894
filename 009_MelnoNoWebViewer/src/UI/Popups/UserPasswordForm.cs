/*
 * Credential dialog that collects a username and password into a ServiceAccessArgs supplied by the
 * caller. It enables only the fields that the args mark as required, and it writes the entered
 * values back into that same object when OK passes validation.
 */
using System;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.WebViewer.Properties;
using Shared.UI.Forms;

namespace MelnoNo.WebViewer.UI.Popups
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class UserPasswordForm : TemplateDialogForm
    {
        private readonly ServiceAccessArgs _accessArgs;

        public UserPasswordForm(ServiceAccessArgs args)
        {
            InitializeComponent();

            _accessArgs = args;
            _textUsername.Enabled = args.UsernameRequired;
            _textPassword.Enabled = args.PasswordRequired;
        }

        private void OnOkBtnClick(object sender, EventArgs e)
        {
            // The OK button's DialogResult is None, so a failed check keeps the dialog open. For
            // example, an empty password with PasswordRequired true shows the error and returns,
            // while an empty username passes if UsernameRequired is false.
            if (((string.IsNullOrEmpty(_textUsername.Text)) && (_accessArgs.UsernameRequired)) ||
                ((string.IsNullOrEmpty(_textPassword.Text)) && (_accessArgs.PasswordRequired)))
            {
                TemplateMessageBox.ShowDialog(this, Resources.strInputError, Resources.strUsernamePasswordRequired, System.Drawing.SystemIcons.Error,
                    System.Windows.Forms.MessageBoxButtons.OK, (TemplateMessageBox.OnMessageBoxClosed)null, (string[])null, true);
                return;
            }

            _accessArgs.Username = _textUsername.Text;
            _accessArgs.Password = _textPassword.Text;

            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }
    }
}
