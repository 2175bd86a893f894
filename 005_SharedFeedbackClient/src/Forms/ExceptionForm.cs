/*
 * Shows a read-only dialog with an error text followed by each exception in a chain, and keeps a
 * static record of the last error shown so that repeats can be suppressed. The constructor checks
 * the new error against that record, then stores it. If the error is a repeat within 60 seconds,
 * the form closes itself as soon as it is shown. The send button closes the form with OK. The
 * log-file button is visible only when a log file is available.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.Threading;

using DevExpress.XtraEditors;

using System.Diagnostics;

using Shared.UI.Forms;

namespace Shared.FeedbackClient.Forms
{
	public class ExceptionForm : TemplateDialogForm
	{
		/// <summary>
		/// These are static, so every instance compares itself with the error from the previous
		/// dialog; zero ticks in s_lastTime means no error has been timed yet.
		/// </summary>
		private static string s_lastStrError = null;
		private static Exception s_lastException = null;
		private static DateTime s_lastTime = new DateTime();

		private System.ComponentModel.IContainer components;

		private SimpleButton m_btnSend;
		private SimpleButton _btnLogfile;

		private MemoEdit m_textError;

		/// <summary>
		/// Finds a TextBox control among the direct child controls of the specified DevExpress TextEdit control.
		/// </summary>
		/// <param name="editor">The DevExpress TextEdit control to search within.</param>
		/// <returns>The inner TextBox control if found; otherwise, null.</returns>
		private TextBox GetInnerTextBox(TextEdit editor)
		{
			if (editor != null)
			{
				// Walk through all child controls to find the TextBox
				foreach (Control childControl in editor.Controls)
				{
					if (childControl is TextBox)
					{
						// Found the TextBox, return it
						return (TextBox)childControl;
					}
				}
			}
			// No TextBox found
			return null;
		}


		public ExceptionForm(string strError) : this(strError, null)
		{
		}

		public ExceptionForm(Exception ex) : this(null, ex)
		{
		}

		/// <summary>
		/// A match needs equal texts, where two nulls count as equal, and either both exceptions
		/// null or both of the same runtime type with the same stack trace. A match counts only
		/// within 60 seconds of s_lastTime, which does not move while repeats keep matching: errors
		/// at 0 s, 30 s and 70 s give false, true, false. A false result restarts the window.
		/// </summary>
		public static bool IsSameAsLastError(string strError, Exception ex)
		{
			bool isSameAsLastError = (strError == s_lastStrError);
			if(isSameAsLastError)
			{
				isSameAsLastError = false;
				if(ex == null && s_lastException == null)
				{
					isSameAsLastError = true;
				}
				else if(ex != null && s_lastException != null)
				{
					if (ex.GetType() == s_lastException.GetType() &&
					   ex.StackTrace == s_lastException.StackTrace)
					{
						isSameAsLastError = true;
					}
				}
			}
			if(isSameAsLastError && s_lastTime.Ticks > 0)
			{
				if ((DateTime.Now - s_lastTime).TotalSeconds > 60)
				{
					isSameAsLastError = false;
					s_lastTime = DateTime.Now;
				}
			}
			else
			{
				s_lastTime = DateTime.Now;
			}
			return isSameAsLastError;
		}

		/// <summary>
		/// Records the error after comparing it, so the next dialog is checked against this one;
		/// the public check alone stores no error.
		/// </summary>
		private static bool _IsSameAsLastError(string strError, Exception ex)
		{
			bool isSameAsLastError = IsSameAsLastError(strError, ex);

			s_lastStrError = strError;
			s_lastException = ex;

			return isSameAsLastError;
		}

		public ExceptionForm(string strError, Exception ex)
		{
			InitializeComponent();

			// A repeated error still builds the whole form, so callers need no special case; it
			// just closes once shown.
			if(_IsSameAsLastError(strError, ex))
			{
				this.Shown += delegate { this.Close(); };
			}

			if (!string.IsNullOrEmpty(strError))
			{
				GetInnerTextBox(m_textError).AppendText(strError + System.Environment.NewLine);
			}
			else 
			{
				// Without a caller text, the header names the current thread; a thread with no
				// name leaves that part blank.
				GetInnerTextBox(m_textError).AppendText("Unexpected Exception occured in Thread: " + System.Threading.Thread.CurrentThread.Name + Environment.NewLine);
			}

			LastChanceExceptionHandler.FlattenException(ex);

			// Walks from the outer exception down its InnerException chain. Each level starts with
			// a separator and shows its message if there is one, its type name, and its stack
			// trace if there is one.
			while (ex != null)
			{
				GetInnerTextBox(m_textError).AppendText("--------------------------------------" + Environment.NewLine + Environment.NewLine);

				if (!string.IsNullOrEmpty(ex.Message))
				{
					GetInnerTextBox(m_textError).AppendText(ex.Message + Environment.NewLine);
				}

				GetInnerTextBox(m_textError).AppendText(ex.GetType().ToString() + Environment.NewLine);

				if (ex.StackTrace != null)
				{
					GetInnerTextBox(m_textError).AppendText(ex.StackTrace + Environment.NewLine);
				}

				ex = ex.InnerException;
			}

			this._btnLogfile.Visible = LogfileAccess.IsLogFileAvailable;
		}

		private void OnSendBtnClick(object sender, EventArgs e)
		{
			// Closing with OK tells the caller that the send button was used rather than some
			// other way of closing.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void OnViewLogFileClick(object sender, EventArgs e)
		{
			LogfileAccess.OpenLogFileInExplorer(this);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExceptionForm));
			this.m_btnSend = new DevExpress.XtraEditors.SimpleButton();
			this.m_textError = new DevExpress.XtraEditors.MemoEdit();
			this._btnLogfile = new DevExpress.XtraEditors.SimpleButton();
			((System.ComponentModel.ISupportInitialize)(this.m_textError.Properties)).BeginInit();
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
			// m_btnSend
			// 
			resources.ApplyResources(this.m_btnSend, "m_btnSend");
			this.m_btnSend.Name = "m_btnSend";
			this._hlpProvider.SetShowHelp(this.m_btnSend, ((bool)(resources.GetObject("m_btnSend.ShowHelp"))));
			this.m_btnSend.Click += new System.EventHandler(this.OnSendBtnClick);
			// 
			// m_textError
			// 
			resources.ApplyResources(this.m_textError, "m_textError");
			this.m_textError.Name = "m_textError";
			this.m_textError.Properties.ReadOnly = true;
			this._hlpProvider.SetShowHelp(this.m_textError, ((bool)(resources.GetObject("m_textError.ShowHelp"))));
			// 
			// _btnLogfile
			// 
			resources.ApplyResources(this._btnLogfile, "_btnLogfile");
			this._btnLogfile.Name = "_btnLogfile";
			this._hlpProvider.SetShowHelp(this._btnLogfile, ((bool)(resources.GetObject("_btnLogfile.ShowHelp"))));
			this._btnLogfile.Click += new System.EventHandler(this.OnViewLogFileClick);
			// 
			// ExceptionForm
			// 
			this.AcceptButton = this.m_btnSend;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.m_textError);
			this.Controls.Add(this._btnLogfile);
			this.Controls.Add(this.m_btnSend);
			this.Name = "ExceptionForm";
			this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.Controls.SetChildIndex(this.m_btnSend, 0);
			this.Controls.SetChildIndex(this._btnLogfile, 0);
			this.Controls.SetChildIndex(this.m_textError, 0);
			((System.ComponentModel.ISupportInitialize)(this.m_textError.Properties)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
