/*
 * Shows an initialization failure in a dialog. The constructor walks the given exception and then
 * each inner exception, appending a separator, the message and the stack trace for each to a
 * read-only text box. InitializeComponent builds every control from the form's resources and must
 * run first, since the loop writes into the text box it creates. The single button sets the dialog
 * result to OK.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Exceptions;
using GFramework.WinForm;
using Shared.UI.Forms;

namespace MelnoNo.DesktopViewer.UI.Popups
{
    /// <summary>
    /// Represents a form which notifies the user an initialization error.
    /// </summary>
    [ComVisible(false)]
    public class InitializationErrorForm : TemplateDialogForm
    {
        private IContainer components;
        private Button _btnSubmitError;
        private TextBox _textDetails;
        private GMarkupLabel _gmlError;

        /// <summary>
        /// Initialize a new instance of <see cref="InitializationErrorForm"/>.
        /// </summary>
        /// <param name="e"></param>
        public InitializationErrorForm(InitializeException e)
        {
            InitializeComponent();

            // Walks from the outermost exception inward until InnerException is null; a null
            // argument skips the loop and leaves the box empty.
            for (Exception _ex = e; _ex != null; _ex = _ex.InnerException)
            {
                // The separator is written for every level, even one with no message or trace, so
                // a chain of three exceptions yields three separators.
                _textDetails.AppendText("--------------------------------------" + Environment.NewLine + Environment.NewLine);

                if (!string.IsNullOrEmpty(_ex.Message))
                {
                    _textDetails.AppendText(_ex.Message + Environment.NewLine);
                }

                // StackTrace is null for an exception that was created but never thrown, so this
                // check skips the empty trace.
                if (_ex.StackTrace != null)
                {
                    _textDetails.AppendText(_ex.StackTrace + Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Releases the resources used by the form.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Only components is released here; the base form disposes the child controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(InitializationErrorForm));
            _btnSubmitError = new Button();
            _textDetails = new TextBox();
            _gmlError = new GMarkupLabel();
            SuspendLayout();

            // _lblDescription
            resources.ApplyResources(_lblDescription, "_lblDescription");
            _hlpProvider.SetHelpKeyword(_lblDescription, resources.GetString("_lblDescription.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_lblDescription, (HelpNavigator)resources.GetObject("_lblDescription.HelpNavigator"));
            _hlpProvider.SetHelpString(_lblDescription, resources.GetString("_lblDescription.HelpString"));

            // _lblTitle
            resources.ApplyResources(_lblTitle, "_lblTitle");
            _hlpProvider.SetHelpKeyword(_lblTitle, resources.GetString("_lblTitle.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_lblTitle, (HelpNavigator)resources.GetObject("_lblTitle.HelpNavigator"));
            _hlpProvider.SetHelpString(_lblTitle, resources.GetString("_lblTitle.HelpString"));

            // _hlpProvider
            resources.ApplyResources(_hlpProvider, "_hlpProvider");

            // _btnSubmitError
            resources.ApplyResources(_btnSubmitError, "_btnSubmitError");
            _btnSubmitError.DialogResult = DialogResult.OK;
            _hlpProvider.SetHelpKeyword(_btnSubmitError, resources.GetString("_btnSubmitError.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_btnSubmitError, (HelpNavigator)resources.GetObject("_btnSubmitError.HelpNavigator"));
            _hlpProvider.SetHelpString(_btnSubmitError, resources.GetString("_btnSubmitError.HelpString"));
            _btnSubmitError.Name = "_btnSubmitError";
            _hlpProvider.SetShowHelp(_btnSubmitError, (bool)resources.GetObject("_btnSubmitError.ShowHelp"));
            _btnSubmitError.UseVisualStyleBackColor = true;

            // _textDetails
            resources.ApplyResources(_textDetails, "_textDetails");
            _hlpProvider.SetHelpKeyword(_textDetails, resources.GetString("_textDetails.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_textDetails, (HelpNavigator)resources.GetObject("_textDetails.HelpNavigator"));
            _hlpProvider.SetHelpString(_textDetails, resources.GetString("_textDetails.HelpString"));
            _textDetails.Name = "_textDetails";
            _textDetails.ReadOnly = true;
            _hlpProvider.SetShowHelp(_textDetails, (bool)resources.GetObject("_textDetails.ShowHelp"));

            // _gmlError
            resources.ApplyResources(_gmlError, "_gmlError");
            _hlpProvider.SetHelpKeyword(_gmlError, resources.GetString("_gmlError.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_gmlError, (HelpNavigator)resources.GetObject("_gmlError.HelpNavigator"));
            _hlpProvider.SetHelpString(_gmlError, resources.GetString("_gmlError.HelpString"));
            _gmlError.Name = "_gmlError";
            _hlpProvider.SetShowHelp(_gmlError, (bool)resources.GetObject("_gmlError.ShowHelp"));

            // InitializationErrorForm
            resources.ApplyResources(this, "$this");
            Controls.Add(_gmlError);
            Controls.Add(_textDetails);
            Controls.Add(_btnSubmitError);
            _hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            _hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            Name = "InitializationErrorForm";
            _hlpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            Controls.SetChildIndex(_btnSubmitError, 0);
            Controls.SetChildIndex(_textDetails, 0);
            Controls.SetChildIndex(_gmlError, 0);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
