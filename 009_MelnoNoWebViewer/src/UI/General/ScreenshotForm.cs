/*
 * Dialog that renders the current view to an image file at a chosen pixel size, format and JPEG
 * quality by calling WebViewerControl._SaveScreenshot. When the ratio box is checked, width and
 * height stay linked through the aspect ratio of the rendering size taken at construction. The
 * destination comes either from the typed filename or from a browse through
 * InternetExplorer.SaveFileIE_1. A browse hands back a state object that is later finished with
 * SaveFileIE_2, on save, on a later browse, on a cancelled browse or on close. Format, quality and
 * multisampling choices are written to the shared ViewerSettings instance.
 */
namespace MelnoNo.WebViewer.UI.General
{
	using System;
	using System.Diagnostics;
	using System.Drawing;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;

	using log4net;

	using MelnoNo.BasicRuntime;
	using MelnoNo.WebViewer.Properties;

	using CityViewer.XML.Settings;

	using Shared.Classes;
	using Shared.UI.Forms;

	[ComVisible(false)]
	public class ScreenshotForm : TemplateDialogForm
	{
		/// <summary>
		/// Width divided by height of the rendering size at construction, e.g. 1600x900 gives about
		/// 1.778; it does not change while the dialog is open.
		/// </summary>
		private readonly float _fAspectRatio;
		private readonly IWin32Window _msgBoxOwner;
		private readonly BasicRuntime _runtime;

		/// <summary>
		/// Set by whichever size handler runs first, so the handler raised by its own change to the
		/// other box returns at once and clears the flag instead of recomputing back.
		/// </summary>
		private bool _bHeightChanged;
		private bool _bWidthChanged;
		/// <summary>
		/// Browse session data: _strTempfile is where the image is rendered, and a non-null _oState
		/// means a SaveFileIE_1 session still awaits SaveFileIE_2.
		/// </summary>
		private string _strTempfile;
		/// <summary>
		/// Result of the last browse, passed on to SaveFileIE_2 when saving; it starts as Cancel.
		/// </summary>
		private DialogResult _DialogResult = DialogResult.Cancel;
		private string _strDestFile;
		private object _oState;

		private System.ComponentModel.IContainer components;
		private NumericUpDown _udWidth;
		private NumericUpDown _udHeight;
		private GroupBox m_grpSize;
		private Label label1;
		private Label label2;
		private Button _btnSave;
		private CheckBox _cbMaintainRatio;
		private Label label4;
		private Label label3;
		private GroupBox _grpOutput;
		private Button _btnBrowse;
		private TextBox _textFilename;
		private Label label6;
		private Label label5;
		private ComboBox _comboFormat;
		private NumericUpDown _udQuality;
		private Label label7;
		private CheckBox _cbMaxMultisampling;

		public ScreenshotForm(BasicRuntime runtime, IWin32Window msgBoxOwner = null)
		{
			this.InitializeComponent();

			// Message boxes belong to the given window, or to this dialog when none is given.
			this._msgBoxOwner = msgBoxOwner ?? this;
			this._runtime = runtime;

			Size maxScreenshotSize = runtime.MaxScreenshotSize;
			// Each maximum is the runtime's limit but never below 2048, e.g. a limit of 1024x4096
			// gives maxima of 2048 and 4096.
			this._udWidth.Maximum = maxScreenshotSize.Width > 2048 ? maxScreenshotSize.Width : 2048;
			this._udHeight.Maximum = maxScreenshotSize.Height > 2048 ? maxScreenshotSize.Height : 2048;

			Size renderingSize = runtime.CurrentRenderingSize;
			this._fAspectRatio = Convert.ToSingle(renderingSize.Width) / Convert.ToSingle(renderingSize.Height);

			this._udWidth.SetValueSafe(renderingSize.Width);
			this._udHeight.SetValueSafe(renderingSize.Height);

			// Order matters: the index goes to _SaveScreenshot and to settings, and index 0 (JPG)
			// is the only one that enables the quality box.
			this._comboFormat.Items.Add(new FilterItem("JPG", ".jpg"));
			this._comboFormat.Items.Add(new FilterItem("PNG", ".png"));
			this._comboFormat.Items.Add(new FilterItem("BMP", ".bmp"));

			ViewerSettings settings = ViewerSettings.GetInstance(false);

			// Restores the last format; because the handler is already wired, this also writes the
			// index back and runs UpdateFilename.
			this._comboFormat.SelectedIndex = settings.ScreenshotExportFormatIndex;

			this._udQuality.SetValueSafe(settings.ScreenshotQuality);
			this._udQuality.Enabled = this._comboFormat.SelectedIndex == 0;
			// When IsInProtecteMode is true, the typed path is locked and only Browse can supply a
			// destination.
			this._textFilename.Enabled = !InternetExplorer.IsInProtecteMode;
			this._cbMaxMultisampling.Checked = settings.ScreenshotMaxMultisamping;
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// A browse result that no save consumed is still pending, so it is handed back as
			// cancelled before closing.
			if (this._oState != null)
				InternetExplorer.SaveFileIE_2(DialogResult.Cancel, this._strTempfile, this._oState, this._strDestFile);

			base.OnClosing(e);
		}

		#region Eventhandlers

		private void OnSaveBtnClick(object sender, EventArgs e)
		{
			var settings = ViewerSettings.GetInstance(false);
			settings.ScreenshotQuality = Convert.ToInt32(this._udQuality.Value);

			// Runs first so that a typed path carries the extension of the chosen format before it
			// is used.
			this.UpdateFilename();

			bool bMoveFile = false;
			// No browse was confirmed, so the image is rendered to a new temp file and then moved to the
			// typed path.
			if (this._strTempfile == null)
			{
				this._strTempfile = InternetExplorer.GetTempFileName(((FilterItem) this._comboFormat.SelectedItem).Extension);
				bMoveFile = true;
			}

			// A confirmed browse has already filled _strDestFile, so the typed text is only a
			// fallback.
			if (string.IsNullOrEmpty(this._strDestFile))
				this._strDestFile = this._textFilename.Text;

			if (WebViewerControl._SaveScreenshot(this._strTempfile,
			                                     Convert.ToInt32(this._udWidth.Value), Convert.ToInt32(this._udHeight.Value),
			                                     this._comboFormat.SelectedIndex, Convert.ToInt64(this._udQuality.Value),
			                                     this._cbMaxMultisampling.Checked, this._runtime))
			{
				if (bMoveFile)
				{
					// File.Move throws when the target exists, so an existing file is deleted
					// first.
					if (System.IO.File.Exists(this._strDestFile))
						System.IO.File.Delete(this._strDestFile);

					System.IO.File.Move(this._strTempfile, this._strDestFile);
				}
				else
				{
					// For a browsed destination, the rendered temp file is passed to SaveFileIE_2
					// together with the browse result and state.
					InternetExplorer.SaveFileIE_2(this._DialogResult, this._strTempfile, this._oState, this._strDestFile);
				}

				// Cleared so that OnClosing does not cancel a session that was just completed.
				this._oState = null;

				TemplateMessageBox.ShowDialog(this._msgBoxOwner, Resources.strSuccess, Resources.strScreenshotSuccess, SystemIcons.Information,
				                              MessageBoxButtons.OK);

				this.Close();
			}
			else
			{
				// On failure the dialog stays open and the pending state is dropped without
				// calling SaveFileIE_2.
				this._oState = null;

				TemplateMessageBox.ShowDialog(this._msgBoxOwner, Resources.strError, Resources.strScreenshotFailure, SystemIcons.Error,
				                              MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// changes the height according to the new width, if ratio stuff is checked
		/// </summary>
		private void OnWidthValueChanged(object sender, EventArgs e)
		{
			// A set flag means this change came from the height handler, so the flag is consumed
			// and nothing is recomputed.
			if (this._bHeightChanged)
			{
				this._bHeightChanged = false;
				return;
			}

			this._bWidthChanged = true;
			try
			{
				if (this._cbMaintainRatio.Checked)
				{
					decimal newHeight = Convert.ToDecimal(Convert.ToSingle(this._udWidth.Value)/this._fAspectRatio);
					// if auto width or height is NOT exceeding its boundaries
					if (newHeight <= this._udHeight.Maximum && newHeight >= this._udHeight.Minimum)
					{
						this._udHeight.SetValueSafe(newHeight);
					}
					else
					{
						// Out of range, height is clamped and width is recomputed from it: at
						// 16:9, width 4000 gives 2250, so height becomes 2048 and width becomes
						// about 3641.
						if (newHeight < this._udHeight.Minimum)
							this._udHeight.SetValueSafe(this._udHeight.Minimum);
						else
							this._udHeight.SetValueSafe(this._udHeight.Maximum);

						this._udWidth.SetValueSafe(Convert.ToDecimal(Convert.ToSingle(this._udHeight.Value)*this._fAspectRatio));
					}
				}
			}
			catch (Exception ex)
			{
				// Conversion or range errors break into an attached debugger, then they are logged
				// and swallowed, leaving the boxes as they are.
				if (Debugger.IsAttached) Debugger.Break();
				LogManager.GetLogger(this.GetType()).Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// changes the width according to the new height, if ratio stuff is checked
		/// </summary>
		private void OnHeightValueChanged(object sender, EventArgs e)
		{
			if (this._bWidthChanged)
			{
				this._bWidthChanged = false;
				return;
			}

			this._bHeightChanged = true;
			try
			{
				if (this._cbMaintainRatio.Checked)
				{
					// Mirror of the width handler: at 16:9, height 900 gives width 1600.
					decimal newWidth = Convert.ToDecimal(Convert.ToSingle(this._udHeight.Value)*this._fAspectRatio);
					if (newWidth <= this._udWidth.Maximum && newWidth >= this._udWidth.Minimum)
					{
						this._udWidth.SetValueSafe(newWidth);
					}
					else
					{
						if (newWidth < this._udWidth.Minimum)
							this._udWidth.SetValueSafe(this._udWidth.Minimum);
						else
							this._udWidth.SetValueSafe(this._udWidth.Maximum);

						this._udHeight.SetValueSafe(Convert.ToDecimal(Convert.ToSingle(this._udWidth.Value)/this._fAspectRatio));
					}
				}
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached) Debugger.Break();
				LogManager.GetLogger(this.GetType()).Error(ex.Message, ex);
			}
		}

		private void OnBrowseBtnClick(object sender, EventArgs e)
		{
			// Any earlier browse that is still pending is cancelled before a new one starts.
			if (this._oState != null)
			{
				InternetExplorer.SaveFileIE_2(DialogResult.Cancel, this._strTempfile, this._oState, this._strDestFile);
			}

			// Each browse renders to a fresh temp file named with the selected format's extension.
			this._strTempfile = InternetExplorer.GetTempFileName(((FilterItem) this._comboFormat.SelectedItem).Extension);

			// SaveFileIE_1 shows the save dialog with this format's filter and returns the session
			// state and the chosen path through out parameters.
			this._DialogResult = InternetExplorer.SaveFileIE_1(this,
			                                                   this._strTempfile,
			                                                   ((FilterItem) this._comboFormat.SelectedItem).FilterString,
			                                                   ((FilterItem) this._comboFormat.SelectedItem).Extension,
			                                                   out this._oState, out this._strDestFile);
			if (this._DialogResult == DialogResult.OK)
			{
				this._textFilename.Text = this._strDestFile;
			}
			else
			{
				// On any result other than OK, the session is released and all three fields are
				// cleared, so the next save falls back to the typed filename.
				if (this._oState != null)
					InternetExplorer.SaveFileIE_2(DialogResult.Cancel, this._strTempfile, this._oState, this._strDestFile);
				this._oState = null;
				this._strTempfile = null;
				this._strDestFile = null;
			}
		}

		/// <summary>
		/// updates the filename according to the new selected format extension
		/// </summary>
		private void OnSelectedFormatIndexChanged(object sender, EventArgs e)
		{
			var settings = ViewerSettings.GetInstance(false);
			// Persisted on every change, including the one made by the constructor.
			settings.ScreenshotExportFormatIndex = this._comboFormat.SelectedIndex;

			this.UpdateFilename();

			this._udQuality.Enabled = this._comboFormat.SelectedIndex == 0;
		}

		private void OnMaxMultisamplingCheckedChanged(object sender, EventArgs e)
		{
			var settings = ViewerSettings.GetInstance(false);
			settings.ScreenshotMaxMultisamping = this._cbMaxMultisampling.Checked;
		}
		#endregion

		/// <summary>
		/// changes the filename according to the new seleced format extension
		/// </summary>
		private void UpdateFilename()
		{
			if (!String.IsNullOrEmpty(this._textFilename.Text))
			{
				// Swaps only the extension, e.g. C:\shots\view.jpg becomes C:\shots\view.png with
				// PNG; a bare "view" has an empty directory and becomes "view.png".
				string strFilename = Path.GetDirectoryName(this._textFilename.Text);
				strFilename = Path.Combine(strFilename, Path.GetFileNameWithoutExtension(this._textFilename.Text));
				strFilename += ((FilterItem) this._comboFormat.SelectedItem).Extension;

				this._textFilename.Text = strFilename;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
				this.components.Dispose();

			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout from resources; the handlers wired here already fire during the
		/// constructor's later value assignments.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(ScreenshotForm));
			this._udWidth = new NumericUpDown();
			this._udHeight = new NumericUpDown();
			this.m_grpSize = new GroupBox();
			this.label4 = new Label();
			this.label3 = new Label();
			this._cbMaintainRatio = new CheckBox();
			this.label2 = new Label();
			this.label1 = new Label();
			this._btnSave = new Button();
			this._grpOutput = new GroupBox();
			this._udQuality = new NumericUpDown();
			this.label7 = new Label();
			this._cbMaxMultisampling = new CheckBox();
			this._btnBrowse = new Button();
			this._textFilename = new TextBox();
			this.label6 = new Label();
			this.label5 = new Label();
			this._comboFormat = new ComboBox();
			((System.ComponentModel.ISupportInitialize) this._udWidth).BeginInit();
			((System.ComponentModel.ISupportInitialize) this._udHeight).BeginInit();
			this.m_grpSize.SuspendLayout();
			this._grpOutput.SuspendLayout();
			((System.ComponentModel.ISupportInitialize) this._udQuality).BeginInit();
			this.SuspendLayout();
			//
			// _lblDescription
			//
			resources.ApplyResources(this._lblDescription, "_lblDescription");
			this._hlpProvider.SetHelpKeyword(this._lblDescription, resources.GetString("_lblDescription.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._lblDescription, (HelpNavigator) resources.GetObject("_lblDescription.HelpNavigator"));
			this._hlpProvider.SetHelpString(this._lblDescription, resources.GetString("_lblDescription.HelpString"));
			this._hlpProvider.SetShowHelp(this._lblDescription, (bool) resources.GetObject("_lblDescription.ShowHelp"));
			//
			// _lblTitle
			//
			resources.ApplyResources(this._lblTitle, "_lblTitle");
			this._hlpProvider.SetHelpKeyword(this._lblTitle, resources.GetString("_lblTitle.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._lblTitle, (HelpNavigator) resources.GetObject("_lblTitle.HelpNavigator"));
			this._hlpProvider.SetHelpString(this._lblTitle, resources.GetString("_lblTitle.HelpString"));
			this._hlpProvider.SetShowHelp(this._lblTitle, (bool) resources.GetObject("_lblTitle.ShowHelp"));
			//
			// _hlpProvider
			//
			resources.ApplyResources(this._hlpProvider, "_hlpProvider");
			//
			// _udWidth
			//
			resources.ApplyResources(this._udWidth, "_udWidth");
			this._hlpProvider.SetHelpKeyword(this._udWidth, resources.GetString("_udWidth.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._udWidth, (HelpNavigator) resources.GetObject("_udWidth.HelpNavigator"));
			this._hlpProvider.SetHelpString(this._udWidth, resources.GetString("_udWidth.HelpString"));
			this._udWidth.Minimum = 10;
			this._udWidth.Name = "_udWidth";
			this._hlpProvider.SetShowHelp(this._udWidth, (bool) resources.GetObject("_udWidth.ShowHelp"));
			this._udWidth.Value = 100;
			this._udWidth.ValueChanged += this.OnWidthValueChanged;
			//
			// _udHeight
			//
			resources.ApplyResources(this._udHeight, "_udHeight");
			this._hlpProvider.SetHelpKeyword(this._udHeight, resources.GetString("_udHeight.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._udHeight, (HelpNavigator) resources.GetObject("_udHeight.HelpNavigator"));
			this._hlpProvider.SetHelpString(this._udHeight, resources.GetString("_udHeight.HelpString"));
			this._udHeight.Minimum = 10;
			this._udHeight.Name = "_udHeight";
			this._hlpProvider.SetShowHelp(this._udHeight, (bool) resources.GetObject("_udHeight.ShowHelp"));
			this._udHeight.Value = 100;
			this._udHeight.ValueChanged += this.OnHeightValueChanged;
			//
			// m_grpSize
			//
			resources.ApplyResources(this.m_grpSize, "m_grpSize");
			this.m_grpSize.Controls.Add(this.label4);
			this.m_grpSize.Controls.Add(this.label3);
			this.m_grpSize.Controls.Add(this._cbMaintainRatio);
			this.m_grpSize.Controls.Add(this.label2);
			this.m_grpSize.Controls.Add(this.label1);
			this.m_grpSize.Controls.Add(this._udWidth);
			this.m_grpSize.Controls.Add(this._udHeight);
			this._hlpProvider.SetHelpKeyword(this.m_grpSize, resources.GetString("m_grpSize.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this.m_grpSize, (HelpNavigator) resources.GetObject("m_grpSize.HelpNavigator"));
			this._hlpProvider.SetHelpString(this.m_grpSize, resources.GetString("m_grpSize.HelpString"));
			this.m_grpSize.Name = "m_grpSize";
			this._hlpProvider.SetShowHelp(this.m_grpSize, (bool) resources.GetObject("m_grpSize.ShowHelp"));
			this.m_grpSize.TabStop = false;
			//
			// label4
			//
			resources.ApplyResources(this.label4, "label4");
			this._hlpProvider.SetHelpKeyword(this.label4, resources.GetString("label4.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this.label4, (HelpNavigator) resources.GetObject("label4.HelpNavigator"));
			this._hlpProvider.SetHelpString(this.label4, resources.GetString("label4.HelpString"));
			this.label4.Name = "label4";
			this._hlpProvider.SetShowHelp(this.label4, (bool) resources.GetObject("label4.ShowHelp"));
			//
			// label3
			//
			resources.ApplyResources(this.label3, "label3");
			this._hlpProvider.SetHelpKeyword(this.label3, resources.GetString("label3.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this.label3, (HelpNavigator) resources.GetObject("label3.HelpNavigator"));
			this._hlpProvider.SetHelpString(this.label3, resources.GetString("label3.HelpString"));
			this.label3.Name = "label3";
			this._hlpProvider.SetShowHelp(this.label3, (bool) resources.GetObject("label3.ShowHelp"));
			//
			// _cbMaintainRatio
			//
			resources.ApplyResources(this._cbMaintainRatio, "_cbMaintainRatio");
			this._cbMaintainRatio.Checked = true;
			this._cbMaintainRatio.CheckState = CheckState.Checked;
			this._hlpProvider.SetHelpKeyword(this._cbMaintainRatio, resources.GetString("_cbMaintainRatio.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._cbMaintainRatio, (HelpNavigator) resources.GetObject("_cbMaintainRatio.HelpNavigator"));
			this._hlpProvider.SetHelpString(this._cbMaintainRatio, resources.GetString("_cbMaintainRatio.HelpString"));
			this._cbMaintainRatio.Name = "_cbMaintainRatio";
			this._hlpProvider.SetShowHelp(this._cbMaintainRatio, (bool) resources.GetObject("_cbMaintainRatio.ShowHelp"));
			this._cbMaintainRatio.UseVisualStyleBackColor = true;
			//
			// label2
			//
			resources.ApplyResources(this.label2, "label2");
			this._hlpProvider.SetHelpKeyword(this.label2, resources.GetString("label2.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this.label2, (HelpNavigator) resources.GetObject("label2.HelpNavigator"));
			this._hlpProvider.SetHelpString(this.label2, resources.GetString("label2.HelpString"));
			this.label2.Name = "label2";
			this._hlpProvider.SetShowHelp(this.label2, (bool) resources.GetObject("label2.ShowHelp"));
			//
			// label1
			//
			resources.ApplyResources(this.label1, "label1");
			this._hlpProvider.SetHelpKeyword(this.label1, resources.GetString("label1.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this.label1, (HelpNavigator) resources.GetObject("label1.HelpNavigator"));
			this._hlpProvider.SetHelpString(this.label1, resources.GetString("label1.HelpString"));
			this.label1.Name = "label1";
			this._hlpProvider.SetShowHelp(this.label1, (bool) resources.GetObject("label1.ShowHelp"));
			//
			// _btnSave
			//
			resources.ApplyResources(this._btnSave, "_btnSave");
			this._btnSave.DialogResult = DialogResult.OK;
			this._hlpProvider.SetHelpKeyword(this._btnSave, resources.GetString("_btnSave.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._btnSave, (HelpNavigator) resources.GetObject("_btnSave.HelpNavigator"));
			this._hlpProvider.SetHelpString(this._btnSave, resources.GetString("_btnSave.HelpString"));
			this._btnSave.Name = "_btnSave";
			this._hlpProvider.SetShowHelp(this._btnSave, (bool) resources.GetObject("_btnSave.ShowHelp"));
			this._btnSave.UseVisualStyleBackColor = true;
			this._btnSave.Click += this.OnSaveBtnClick;
			//
			// _grpOutput
			//
			resources.ApplyResources(this._grpOutput, "_grpOutput");
			this._grpOutput.Controls.Add(this._udQuality);
			this._grpOutput.Controls.Add(this.label7);
			this._grpOutput.Controls.Add(this._cbMaxMultisampling);
			this._grpOutput.Controls.Add(this._btnBrowse);
			this._grpOutput.Controls.Add(this._textFilename);
			this._grpOutput.Controls.Add(this.label6);
			this._grpOutput.Controls.Add(this.label5);
			this._grpOutput.Controls.Add(this._comboFormat);
			this._grpOutput.Controls.Add(this._btnSave);
			this._hlpProvider.SetHelpKeyword(this._grpOutput, resources.GetString("_grpOutput.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._grpOutput, (HelpNavigator) resources.GetObject("_grpOutput.HelpNavigator"));
			this._hlpProvider.SetHelpString(this._grpOutput, resources.GetString("_grpOutput.HelpString"));
			this._grpOutput.Name = "_grpOutput";
			this._hlpProvider.SetShowHelp(this._grpOutput, (bool) resources.GetObject("_grpOutput.ShowHelp"));
			this._grpOutput.TabStop = false;
			//
			// _udQuality
			//
			resources.ApplyResources(this._udQuality, "_udQuality");
			this._hlpProvider.SetHelpKeyword(this._udQuality, resources.GetString("_udQuality.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._udQuality, (HelpNavigator) resources.GetObject("_udQuality.HelpNavigator"));
			this._hlpProvider.SetHelpString(this._udQuality, resources.GetString("_udQuality.HelpString"));
			this._udQuality.Minimum = 1;
			this._udQuality.Name = "_udQuality";
			this._hlpProvider.SetShowHelp(this._udQuality, (bool) resources.GetObject("_udQuality.ShowHelp"));
			this._udQuality.Value = 85;
			//
			// label7
			//
			resources.ApplyResources(this.label7, "label7");
			this._hlpProvider.SetHelpKeyword(this.label7, resources.GetString("label7.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this.label7, (HelpNavigator) resources.GetObject("label7.HelpNavigator"));
			this._hlpProvider.SetHelpString(this.label7, resources.GetString("label7.HelpString"));
			this.label7.Name = "label7";
			this._hlpProvider.SetShowHelp(this.label7, (bool) resources.GetObject("label7.ShowHelp"));
			//
			// _cbMaxMultisampling
			//
			resources.ApplyResources(this._cbMaxMultisampling, "_cbMaxMultisampling");
			this._cbMaxMultisampling.Checked = true;
			this._cbMaxMultisampling.CheckState = CheckState.Checked;
			this._hlpProvider.SetHelpKeyword(this._cbMaxMultisampling, resources.GetString("_cbMaxMultisampling.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._cbMaxMultisampling, (HelpNavigator) resources.GetObject("_cbMaxMultisampling.HelpNavigator"));
			this._hlpProvider.SetHelpString(this._cbMaxMultisampling, resources.GetString("_cbMaxMultisampling.HelpString"));
			this._cbMaxMultisampling.Name = "_cbMaxMultisampling";
			this._hlpProvider.SetShowHelp(this._cbMaxMultisampling, (bool) resources.GetObject("_cbMaxMultisampling.ShowHelp"));
			this._cbMaxMultisampling.UseVisualStyleBackColor = true;
			this._cbMaxMultisampling.CheckedChanged += this.OnMaxMultisamplingCheckedChanged;
			//
			// _btnBrowse
			//
			resources.ApplyResources(this._btnBrowse, "_btnBrowse");
			this._hlpProvider.SetHelpKeyword(this._btnBrowse, resources.GetString("_btnBrowse.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._btnBrowse, (HelpNavigator) resources.GetObject("_btnBrowse.HelpNavigator"));
			this._hlpProvider.SetHelpString(this._btnBrowse, resources.GetString("_btnBrowse.HelpString"));
			this._btnBrowse.Name = "_btnBrowse";
			this._hlpProvider.SetShowHelp(this._btnBrowse, (bool) resources.GetObject("_btnBrowse.ShowHelp"));
			this._btnBrowse.UseVisualStyleBackColor = true;
			this._btnBrowse.Click += this.OnBrowseBtnClick;
			//
			// _textFilename
			//
			resources.ApplyResources(this._textFilename, "_textFilename");
			this._hlpProvider.SetHelpKeyword(this._textFilename, resources.GetString("_textFilename.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._textFilename, (HelpNavigator) resources.GetObject("_textFilename.HelpNavigator"));
			this._hlpProvider.SetHelpString(this._textFilename, resources.GetString("_textFilename.HelpString"));
			this._textFilename.Name = "_textFilename";
			this._hlpProvider.SetShowHelp(this._textFilename, (bool) resources.GetObject("_textFilename.ShowHelp"));
			//
			// label6
			//
			resources.ApplyResources(this.label6, "label6");
			this._hlpProvider.SetHelpKeyword(this.label6, resources.GetString("label6.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this.label6, (HelpNavigator) resources.GetObject("label6.HelpNavigator"));
			this._hlpProvider.SetHelpString(this.label6, resources.GetString("label6.HelpString"));
			this.label6.Name = "label6";
			this._hlpProvider.SetShowHelp(this.label6, (bool) resources.GetObject("label6.ShowHelp"));
			//
			// label5
			//
			resources.ApplyResources(this.label5, "label5");
			this._hlpProvider.SetHelpKeyword(this.label5, resources.GetString("label5.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this.label5, (HelpNavigator) resources.GetObject("label5.HelpNavigator"));
			this._hlpProvider.SetHelpString(this.label5, resources.GetString("label5.HelpString"));
			this.label5.Name = "label5";
			this._hlpProvider.SetShowHelp(this.label5, (bool) resources.GetObject("label5.ShowHelp"));
			//
			// _comboFormat
			//
			resources.ApplyResources(this._comboFormat, "_comboFormat");
			this._comboFormat.DropDownStyle = ComboBoxStyle.DropDownList;
			this._comboFormat.FormattingEnabled = true;
			this._hlpProvider.SetHelpKeyword(this._comboFormat, resources.GetString("_comboFormat.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._comboFormat, (HelpNavigator) resources.GetObject("_comboFormat.HelpNavigator"));
			this._hlpProvider.SetHelpString(this._comboFormat, resources.GetString("_comboFormat.HelpString"));
			this._comboFormat.Name = "_comboFormat";
			this._hlpProvider.SetShowHelp(this._comboFormat, (bool) resources.GetObject("_comboFormat.ShowHelp"));
			this._comboFormat.SelectedIndexChanged += this.OnSelectedFormatIndexChanged;
			//
			// ScreenshotForm
			//
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this._grpOutput);
			this.Controls.Add(this.m_grpSize);
			this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this, (HelpNavigator) resources.GetObject("$this.HelpNavigator"));
			this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
			this.Name = "ScreenshotForm";
			this._hlpProvider.SetShowHelp(this, (bool) resources.GetObject("$this.ShowHelp"));
			this.Controls.SetChildIndex(this.m_grpSize, 0);
			this.Controls.SetChildIndex(this._grpOutput, 0);
			((System.ComponentModel.ISupportInitialize) this._udWidth).EndInit();
			((System.ComponentModel.ISupportInitialize) this._udHeight).EndInit();
			this.m_grpSize.ResumeLayout(false);
			this.m_grpSize.PerformLayout();
			this._grpOutput.ResumeLayout(false);
			this._grpOutput.PerformLayout();
			((System.ComponentModel.ISupportInitialize) this._udQuality).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Pairs a format name with its extension; ToString supplies the combo text.
		/// </summary>
		internal class FilterItem
		{
			public string FilterString
			{
				// E.g. ("PNG", ".png") yields "PNG (.png)|*.png", the description|pattern form
				// used by Windows file dialog filters.
				get { return this._strName + " (" + this._strExtension + ")|*" + this._strExtension; }
			}

			public string Extension
			{
				get { return this._strExtension; }
			}

			private readonly string _strExtension;
			private readonly string _strName;

			internal FilterItem(string strName, string strExtension)
			{
				this._strName = strName;
				this._strExtension = strExtension;
			}

			public override string ToString()
			{
				return this._strName;
			}
		}
	}
}
