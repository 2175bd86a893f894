/*
 * Shows a dialog of localized tips, one at a time, in an embedded browser. Loading splits the
 * "tips" text resource on "###", trims each piece and picks a random start index. The browser
 * opens on about:blank; once it completes, a styled empty page is written and SetText puts the
 * current tip into its body. Links are opened externally, and in-control navigation away from
 * about:blank and new windows are cancelled.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using log4net;
using MelnoNo.DesktopViewer.EmbeddedResources;
using CityViewer.XML.Settings;
using Shared.UI.Forms;

namespace MelnoNo.DesktopViewer.UI.General
{
	[ComVisible(false)]
	internal class TipsForm : TemplateDialogForm
	{
		/// <summary>
		/// Set once the first document completes; until then there is no body to write a tip into.
		/// </summary>
		private bool _bNavigated;
		/// <summary>
		/// Kept within 0..Length-1 by the wraparound in the previous/next handlers.
		/// </summary>
		private int _iCurrentIndex;
		private string[] _arrTips;
		private IContainer components;
		private WebBrowser _wbTips;
		private Panel panel2;
		private Button _btnPrevious;
		private CheckBox _checkShowOnStartup;
		private Button _btnNext;

		public TipsForm()
		{
			InitializeComponent();
		}

		private void SetText()
		{
			if (_bNavigated && _wbTips.Document != null && _arrTips != null && _arrTips.GetLength(0) > 0)
			{
				_wbTips.Document.Body.InnerHtml = _arrTips[_iCurrentIndex];
			}
			// Replacing InnerHtml creates new link elements, so handlers and target are attached
			// again on each call.
			if (_wbTips.Document != null)
			{
				foreach (object obj in _wbTips.Document.Links)
				{
					HtmlElement htmlElement = (HtmlElement)obj;
					htmlElement.SetAttribute("target", "_self");
					htmlElement.AttachEventHandler("onclick", OnLinkClicked);
				}
			}
		}

		private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			lock (this)
			{
				_bNavigated = true;
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append("<html>");
				stringBuilder.Append("<head>");
				stringBuilder.Append("<style type=\"text/css\">");
				stringBuilder.Append("body { ");
				stringBuilder.Append("margin:0px;");
				stringBuilder.Append("padding:2px;");
				stringBuilder.Append("font-family: Verdana;");
				stringBuilder.Append("font-size: 12px;");
				stringBuilder.Append("background-color: #E0E0E0;");
				stringBuilder.Append("text-align: justify;");
				stringBuilder.Append("}");
				stringBuilder.Append("</style>");
				stringBuilder.Append("</head>");
				stringBuilder.Append("<body>");
				stringBuilder.Append("</body>");
				stringBuilder.Append("</html>");
				_wbTips.Document.Write(stringBuilder.ToString());
				SetText();
			}
		}

		private void OnLinkClicked(object sender, EventArgs e)
		{
			if (_wbTips.Document != null)
			{
				HtmlElement activeElement = _wbTips.Document.ActiveElement;
				if (activeElement != null)
				{
					// The click event carries no element, so the link is taken from the focused
					// element.
					string attribute = activeElement.GetAttribute("href");
					if (!string.IsNullOrEmpty(attribute))
					{
						Process.Start(attribute);
					}
				}
			}
		}

		private void OnNavigating(object sender, WebBrowserNavigatingEventArgs e)
		{
			// Every navigation except about:blank is cancelled, so links never load inside the
			// control; OnLinkClicked opens them instead.
			if (e.Url.OriginalString != "about:blank")
			{
				e.Cancel = true;
			}
		}

		private void OnNewWindow(object sender, CancelEventArgs e)
		{
			e.Cancel = true;
		}

		private void OnLoad(object sender, EventArgs e)
		{
			try
			{
				string localizedTextResource = ResourceManager.GetLocalizedTextResource("tips", "txt");
				// "A ### B" yields "A " and " B", trimmed below. RemoveEmptyEntries drops only
				// truly empty pieces, so whitespace-only pieces become empty strings after
				// trimming.
				_arrTips = localizedTextResource.Split(new string[]
				{
					"###"
				}, StringSplitOptions.RemoveEmptyEntries);
				if (_arrTips != null && _arrTips.GetLength(0) > 0)
				{
					for (int i = 0; i < _arrTips.GetLength(0); i++)
					{
						_arrTips[i] = _arrTips[i].Trim();
					}
					// The upper bound is exclusive: with 5 tips the start index is 0 to 4.
					_iCurrentIndex = new Random().Next(0, _arrTips.GetLength(0));
				}
				// Both buttons are enabled only when at least one tip exists, so the modulo in
				// OnNextBtnClick never sees a zero length from a click.
				_btnNext.Enabled = (_btnPrevious.Enabled = (_arrTips != null && _arrTips.GetLength(0) > 0));
				_checkShowOnStartup.Checked = ViewerSettings.GetDefaultInstance(false, null).ShowTipsOnStartup;
			}
			catch (Exception ex)
			{
				LogManager.GetLogger(GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
			}
		}

		private void OnPreviousBtnClick(object sender, EventArgs e)
		{
			if (_iCurrentIndex > 0)
			{
				_iCurrentIndex--;
			}
			else
			{
				// Wraps backwards: with 5 tips, Previous at 0 goes to 4.
				_iCurrentIndex = _arrTips.GetLength(0) - 1;
			}
			SetText();
		}

		private void OnNextBtnClick(object sender, EventArgs e)
		{
			// Wraps forwards: with 5 tips, index 4 becomes (4 + 1) % 5 = 0.
			_iCurrentIndex = (_iCurrentIndex + 1) % _arrTips.GetLength(0);
			SetText();
		}

		private void OnShowOnStartupCheckClick(object sender, EventArgs e)
		{
			// The setting is written on each click, not when the dialog closes.
			ViewerSettings.GetDefaultInstance(false, null).ShowTipsOnStartup = _checkShowOnStartup.Checked;
		}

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
			ComponentResourceManager resources = new ComponentResourceManager(typeof(TipsForm));
			_wbTips = new WebBrowser();
			panel2 = new Panel();
			_btnNext = new Button();
			_btnPrevious = new Button();
			_checkShowOnStartup = new CheckBox();
			panel2.SuspendLayout();
			SuspendLayout();
			_hlpProvider.SetShowHelp(_lblDescription, (bool)resources.GetObject("_lblDescription.ShowHelp"));
			resources.ApplyResources(_lblDescription, "_lblDescription");
			_hlpProvider.SetShowHelp(_lblTitle, (bool)resources.GetObject("_lblTitle.ShowHelp"));
			resources.ApplyResources(_lblTitle, "_lblTitle");
			_wbTips.AllowWebBrowserDrop = false;
			resources.ApplyResources(_wbTips, "_wbTips");
			_wbTips.IsWebBrowserContextMenuEnabled = false;
			_wbTips.MinimumSize = new Size(20, 20);
			_wbTips.Name = "_wbTips";
			_hlpProvider.SetShowHelp(_wbTips, (bool)resources.GetObject("_wbTips.ShowHelp"));
			_wbTips.Url = new Uri("about:blank", UriKind.Absolute);
			_wbTips.WebBrowserShortcutsEnabled = false;
			_wbTips.DocumentCompleted += OnDocumentCompleted;
			_wbTips.Navigating += OnNavigating;
			_wbTips.NewWindow += OnNewWindow;
			panel2.Controls.Add(_btnNext);
			panel2.Controls.Add(_btnPrevious);
			panel2.Controls.Add(_checkShowOnStartup);
			panel2.Controls.Add(_wbTips);
			resources.ApplyResources(panel2, "panel2");
			panel2.Name = "panel2";
			_hlpProvider.SetShowHelp(panel2, (bool)resources.GetObject("panel2.ShowHelp"));
			resources.ApplyResources(_btnNext, "_btnNext");
			_btnNext.Image = Properties.Resources.imgNavigateRight16;
			_btnNext.Name = "_btnNext";
			_hlpProvider.SetShowHelp(_btnNext, (bool)resources.GetObject("_btnNext.ShowHelp"));
			_btnNext.UseVisualStyleBackColor = true;
			_btnNext.Click += OnNextBtnClick;
			resources.ApplyResources(_btnPrevious, "_btnPrevious");
			_btnPrevious.Image = Properties.Resources.imgNavigateLeft16;
			_btnPrevious.Name = "_btnPrevious";
			_hlpProvider.SetShowHelp(_btnPrevious, (bool)resources.GetObject("_btnPrevious.ShowHelp"));
			_btnPrevious.UseVisualStyleBackColor = true;
			_btnPrevious.Click += OnPreviousBtnClick;
			resources.ApplyResources(_checkShowOnStartup, "_checkShowOnStartup");
			_checkShowOnStartup.Name = "_checkShowOnStartup";
			_hlpProvider.SetShowHelp(_checkShowOnStartup, (bool)resources.GetObject("_checkShowOnStartup.ShowHelp"));
			_checkShowOnStartup.UseVisualStyleBackColor = true;
			_checkShowOnStartup.Click += OnShowOnStartupCheckClick;
			resources.ApplyResources(this, "$this");
			Controls.Add(panel2);
			FormBorderStyle = FormBorderStyle.Sizable;
			Name = "TipsForm";
			_hlpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			Load += OnLoad;
			Controls.SetChildIndex(panel2, 0);
			panel2.ResumeLayout(false);
			panel2.PerformLayout();
			ResumeLayout(false);
		}
	}
}
