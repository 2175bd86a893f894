/*
 * Shows a capabilities XML string as HTML in an embedded browser control. The browser starts on a
 * blank page, and its first DocumentCompleted event loads an XSLT stylesheet embedded in the
 * executing assembly. It then transforms the XML with it and writes the result into the browser as
 * document text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using Shared.UI;
using Shared.UI.Forms;
using MelnoNo.DesktopViewer.Properties;

namespace MelnoNo.DesktopViewer.UI.Tools.Map
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class CapabilitiesForm : TemplateDialogForm
	{
		#region Fields (3)

		/// <summary>
		/// Stores a list of all variables that need to be disposed after use.
		/// </summary>
		private IContainer components;
		private readonly String _strCapabilities;
		/// <summary>
		/// Set on the first DocumentCompleted, since assigning DocumentText raises the event again
		/// and the transform would otherwise run twice. It is set before the try, so a failed
		/// attempt is not retried.
		/// </summary>
		private bool _bSet;

		#endregion

		#region Constructors (1)

		public CapabilitiesForm(String strCapabilities)
		{
			_strCapabilities = strCapabilities;
			InitializeComponent();
		}

		#endregion

		#region Event Implementations (1)

		private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			if (_bSet)
				return;
			_bSet = true;
			try
			{
				const String szDefaultXSLT = "PANOpticum3D.Resources.defaultss.xsl";
				using (var stStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(szDefaultXSLT))
				{
					// If the embedded stylesheet is not found, the browser stays on its blank page
					// and no error is shown.
					if (stStream != null)
					{
						var xrStream = XmlReader.Create(stStream);
						var xctTrans = new XslCompiledTransform();
						xctTrans.Load(xrStream);

						var sbCapa = new StringBuilder();
						// With CheckCharacters off, the writer passes characters that are not
						// valid XML into the HTML text instead of throwing.
						var xmlResult = XmlWriter.Create(sbCapa, new XmlWriterSettings { CheckCharacters = false });
						var xmlCapa = new XmlDocument();
						// With no resolver, DTDs or external entities referenced by the
						// capabilities XML are not fetched while loading.
						xmlCapa.XmlResolver = null;

						xmlCapa.LoadXml(_strCapabilities);
						xctTrans.Transform(xmlCapa, xmlResult);
						if (!String.IsNullOrEmpty(_strCapabilities) && _wbCapabilities.Document != null)
							_wbCapabilities.DocumentText = sbCapa.ToString();
					}
				}
			}
			catch (Exception ex)
			{
				// Parse and transform errors appear as an error dialog showing the exception
				// message.
				TemplateMessageBox.ShowDialog(this, Resources.strError, ex.Message, SystemIcons.Error, MessageBoxButtons.OK, null, (String[])null, true);
			}
		}

		#endregion

		#region Methods (2)

		/// <summary>
		/// Releases the resources used by the form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Initializes the form.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(CapabilitiesForm));
			this._wbCapabilities = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();
			// 
			// _lblDescription
			// 
			this._hlpProvider.SetShowHelp(this._lblDescription, ((bool)(resources.GetObject("_lblDescription.ShowHelp"))));
			resources.ApplyResources(this._lblDescription, "_lblDescription");
			// 
			// _lblTitle
			// 
			this._hlpProvider.SetShowHelp(this._lblTitle, ((bool)(resources.GetObject("_lblTitle.ShowHelp"))));
			resources.ApplyResources(this._lblTitle, "_lblTitle");
			// 
			// _hlpProvider
			// 
			resources.ApplyResources(this._hlpProvider, "_hlpProvider");
			// 
			// _wbCapabilities
			// 
			this._wbCapabilities.AllowWebBrowserDrop = false;
			resources.ApplyResources(this._wbCapabilities, "_wbCapabilities");
			this._wbCapabilities.IsWebBrowserContextMenuEnabled = false;
			this._wbCapabilities.MinimumSize = new System.Drawing.Size(20, 20);
			this._wbCapabilities.Name = "_wbCapabilities";
			this._hlpProvider.SetShowHelp(this._wbCapabilities, ((bool)(resources.GetObject("_wbCapabilities.ShowHelp"))));
			this._wbCapabilities.Url = new System.Uri("about:blank", System.UriKind.Absolute);
			this._wbCapabilities.WebBrowserShortcutsEnabled = false;
			this._wbCapabilities.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.OnDocumentCompleted);
			// 
			// CapabilitiesForm
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this._wbCapabilities);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.Name = "CapabilitiesForm";
			this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.Controls.SetChildIndex(this._wbCapabilities, 0);
			this.ResumeLayout(false);

		}

		#endregion

		#region Controls (1)

		private System.Windows.Forms.WebBrowser _wbCapabilities;

		#endregion
	}
}
