/*
 * A dialog that takes an overlay file from a browse dialog or drag and drop, checks the entered
 * name and maximum resolution, and starts an import through the overlay service. The service
 * reports back through ImportFinished, which is handled on the UI thread. That handler stores the
 * import info, subscribes to its InfoUpdated, refreshes the message box, re-enables the controls
 * and then places the overlays. A disabled Browse button marks a running import, and closing is
 * refused while it stays disabled.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Overlays.Import;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.DesktopViewer.Properties;
using MelnoNo.DesktopViewer.UI.General;
using log4net;
using Shared.Classes;
using Shared.UI.Forms;

namespace MelnoNo.DesktopViewer.UI.Tools.Overlays
{
	[ComVisible(false)]
	internal class OverlayImportForm : TemplateDialogForm
	{
		#region Member Variables
		private CityViewerControl       _ctrlViewer;
		private OverlayService          _svcOverlays;
		#endregion

		#region Designer Variables
		private IContainer components;
		private GroupBox _grpInput;
		private Button _btnBrowse;
		private TextBox _textInput;
		private ProgressBar _pbImport;
		private Button _btnImport;
		private GroupBox groupBox1;
		private TextBox _textMessages;
		private Label _lblPrototypeName;
		private TextBox _textName;
		private Label _lblModelFile;
		private CheckBox _checkInputIsGeoreferenced;
		private Label _lblMaxResolution2;
		private Label _lblMaxResolution;
		private TextBox _textResolution;
		private CheckBox _checkExplodeGroups;
		#endregion

		#region Properties
		/// <summary>
		/// Stays null until the first ImportFinished arrives; OnFormClosing renders the viewer only
		/// while it is still null.
		/// </summary>
		internal OverlayImportInfo ImportInfo
		{
			get;
			private set;
		}
		#endregion

		#region Constructors
		public OverlayImportForm(CityViewerControl ctrlViewer, OverlayService svcOverlays)
		{
			InitializeComponent();

			_ctrlViewer		= ctrlViewer;
			_svcOverlays	= svcOverlays;

			// This subscription is removed only in OnFormClosing.
			_svcOverlays.ImportFinished += OnImportFinished;
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Each call rebuilds the message text from scratch and re-enables every control that
		/// OnImportBtnClick disabled. BeginInvoke queues the call on the UI thread without waiting
		/// when the event comes from another thread.
		/// </summary>
		private void OnImportUpdated(object sender, System.EventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler<System.EventArgs>(OnImportUpdated), new[] { sender, e });
				return;
			}

			if (_ctrlViewer != null)
			{
				//force image redraw to smoothen progress bar
				_ctrlViewer.Runtime.Render();
			}

			var sb = new System.Text.StringBuilder();

			try
			{
				var info = (OverlayImportInfo)sender;

				_btnBrowse.Enabled = true;
				_btnImport.Enabled = true;
				_checkInputIsGeoreferenced.Enabled = true;
				_checkExplodeGroups.Enabled = true;
				_pbImport.Style = ProgressBarStyle.Continuous;

				//add warnings
				if (info.WarningCount > 0)
				{
					// Warnings are listed before the counts so they remain visible when an
					// exception stops the method early.
					sb.AppendLine("");
					foreach (var warning in info.Warnings)
					{
						sb.AppendLine(warning);
					}
				}

				// On a failed import the handler unsubscribes itself and returns before the
				// counts, but the finally block still shows the warnings gathered so far.
				if (info.Exception != null)
				{
					info.InfoUpdated -= OnImportUpdated;
					return;
				}

				//display logged information if any
				if ((info.VertexCount > 0) || (info.IndexCount > 0) || (info.TextureCount > 0) || (info.MaterialCount > 0))
				{
					sb.AppendLine(Resources.strVertices   + ": " + info.VertexCount);
					sb.AppendLine(Resources.strIndices    + ": " + info.IndexCount);
					sb.AppendLine(Resources.strTextures   + ": " + info.TextureCount);
					sb.AppendLine(Resources.strMaterials  + ": " + info.MaterialCount);
				}
			}
			catch (Exception ex)
			{
				LogManager.GetLogger(GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Resources.strError, ex);
			}
			finally
			{
				// Runs after the early return or a caught exception too. Select(0, 0) puts the
				// caret at the start so the top of a long message list shows.
				_textMessages.Text = sb.ToString();
				if (sb.Length > 0)
				{
					_textMessages.Select(0, 0);
				}
			}
		}

		/// <summary>
		/// Invoke, unlike the BeginInvoke in OnImportUpdated, makes the raising thread wait until
		/// the dialogs below are closed.
		/// </summary>
		private void OnImportFinished(object sender, EventArgs<OverlayImportInfo> e)
		{
			if (InvokeRequired)
			{
				Invoke(new EventHandler<EventArgs<OverlayImportInfo>>(OnImportFinished), new[] { sender, e });
				return;
			}

			try
			{
				ImportInfo = e.Value;
				e.Value.InfoUpdated += OnImportUpdated;
				// A direct first call fills the message box and restores the controls; later
				// changes arrive through InfoUpdated.
				OnImportUpdated(e.Value, System.EventArgs.Empty);

				//zero unprojected overlays in front of user
				if ((ImportInfo.Overlays != null) && (ImportInfo.Overlays.Count > 0))
				{
					//try to position overlay
					if (!_checkInputIsGeoreferenced.Checked)
					{
						//check for real-world position
						if ((ImportInfo.Reader != null) && ImportInfo.Reader.FoundOffset)
						{
							var res =TemplateMessageBox.ShowDialog(this, Resources.strOverlayGeoreferenceFound, 
																			Resources.strOverlayGeoreferenceFoundQ, 
																			SystemIcons.Question,
																			MessageBoxButtons.YesNo, 
																			null, 
																			new[] { Resources.strOverlayGeoreferenceFoundA2, Resources.strOverlayGeoreferenceFoundA1 });
							// Only a No answer switches the checkbox on and moves every overlay to
							// the reader's offset. Any other answer falls through to screen
							// placement.
							if (res == DialogResult.No)
							{
								//georeference overlays
								_checkInputIsGeoreferenced.Checked = true;
								foreach (var overlay in ImportInfo.Overlays)
								{
									overlay.Position = ImportInfo.Reader.Offset;
								}
							}
						}

						//position overlay
						if (!_checkInputIsGeoreferenced.Checked)
						{
							// The screen position is computed from the first overlay and given to
							// all of them, so a multi-overlay import lands at one shared point.
							var loc    = OverlayForm.GetOverlayPositionOnScreen(_ctrlViewer.Runtime, ImportInfo.Overlays[0]);
							
							foreach (var overlay in ImportInfo.Overlays)
							{
								overlay.Position = loc;
							}
						}

					}
					else if ((ImportInfo.Reader != null) && ImportInfo.Reader.FoundOffset && (ImportInfo.Overlays != null))
					{
						// When the checkbox was already checked, the reader's offset is applied
						// only if the reader found one; otherwise positions stay as imported.
						foreach (var overlay in ImportInfo.Overlays)
						{
							overlay.Position = ImportInfo.Reader.Offset;
						}
					}

					//assign default name to overlays
					foreach (var overlay in ImportInfo.Overlays)
					{
						// Each prototype Tag gets the input file path from _textInput, not the
						// name typed in _textName.
						overlay.Prototype.Tag = _textInput.Text;
					}

					//notify success
					_ctrlViewer.Runtime.Render();
					TemplateMessageBox.ShowDialog(this, Resources.strSuccess, Resources.strImportSuccessful, SystemIcons.Information, MessageBoxButtons.OK);
				}
				else if (e.Value.Exception != null)
				{
					// The last argument is false only for a DoubleOverlayPrototypeException.
					TemplateMessageBox.ShowDialog(this, Resources.strError, e.Value.Exception, !(e.Value.Exception is DoubleOverlayPrototypeException));
				}
			}
			catch (Exception ex)
			{
				LogManager.GetLogger(GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Resources.strError, ex);
			}
		}

		private void OnBrowseBtnClick(object sender, System.EventArgs e)
		{
			var dlg = new OpenFileDialog();
			dlg.Filter = Resources.strOverlayImportFileFilter;
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				SetInputFile(dlg.FileName);
			}
		}

		/// <summary>
		/// The name is filled only when empty, so a name the user typed survives a new file choice.
		/// For "C:\data\roads.SHP" the name becomes "roads", and ".SHP" lowercases to ".shp", which
		/// checks the georeferenced box. Other extensions leave the checkbox as it was.
		/// </summary>
		private void SetInputFile(string strFilename)
		{
			_textInput.Text = strFilename;
			if (String.IsNullOrEmpty(_textName.Text) && !String.IsNullOrEmpty(Path.GetFileNameWithoutExtension(_textInput.Text)))
			{
				_textName.Text = Path.GetFileNameWithoutExtension(_textInput.Text);
			}

			//georeferenced file types
			var sExt = Path.GetExtension(strFilename);
			if (sExt != null)
			{
				switch (sExt.ToLower())
				{
					case ".bmp":
					case ".jpg":
					case ".png":
					case ".tif":
					case ".xyz":
					case ".shp":
					case ".dxf":
					case ".wkt":
						_checkInputIsGeoreferenced.Checked = true;
						break;
				}
			}
		}

		private void OnImportBtnClick(object sender, System.EventArgs e)
		{
			try
			{
				if (String.IsNullOrEmpty(_textInput.Text))
				{
					TemplateMessageBox.ShowDialog(this, Resources.strInputError, Resources.strOverlayInputFileMissing, SystemIcons.Warning, MessageBoxButtons.OK);
					return;
				}

				if (String.IsNullOrEmpty(_textName.Text))
				{
					TemplateMessageBox.ShowDialog(this, Resources.strInputError, Resources.strPrototypeNameMissing, SystemIcons.Warning, MessageBoxButtons.OK);
					return;
				}

				float fMaxResolution;
				// Invariant parsing with NumberStyles.Any accepts "1,024.5" as 1024.5 in every
				// locale. "0" passes, while "-1" or "abc" shows the warning and stops.
				if (!float.TryParse(_textResolution.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out fMaxResolution) ||
					fMaxResolution < 0.0f)
				{
					TemplateMessageBox.ShowDialog(this, Resources.strInputError, string.Format(Resources.strPrototypeTextureResolutionFailed, "0 " + _lblMaxResolution2.Text), SystemIcons.Warning, MessageBoxButtons.OK);
					return;
				}

				//disable UI
				_btnBrowse.Enabled  = false;
				_btnImport.Enabled  = false;
				_checkInputIsGeoreferenced.Enabled = false;
				_checkExplodeGroups.Enabled = false;
				// The marquee style and the disabled controls stay until OnImportUpdated restores
				// them.
				_pbImport.Style     = ProgressBarStyle.Marquee;

				//call service
				_svcOverlays.BeginImportFromFile(_textInput.Text, _textName.Text, fMaxResolution,
												 _checkInputIsGeoreferenced.Checked, _checkExplodeGroups.Checked);
			}
			catch (Exception ex)
			{
				// If starting the import throws, the controls go back to their idle state, because
				// no InfoUpdated will come to restore them.
				_btnBrowse.Enabled = true;
				_btnImport.Enabled = true;
				_checkInputIsGeoreferenced.Enabled = true;
				_checkExplodeGroups.Enabled = true;
				_pbImport.Style = ProgressBarStyle.Continuous;

				LogManager.GetLogger(GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Resources.strError, ex);
			}
		}

		/// <summary>
		/// While an import runs, Browse is disabled, so the close is cancelled rather than
		/// detaching the handler mid-import.
		/// </summary>
		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			//abort immediately if import is still running
			if (!_btnBrowse.Enabled)
			{
				e.Cancel = true;
				return;
			}

			if (ImportInfo == null)
			{
				_ctrlViewer.Runtime.Render();
			}

			//clean up
			_svcOverlays.ImportFinished -= OnImportFinished;
			// ImportFinished is detached here so a closed form no longer receives results.
			_svcOverlays = null;
		}

		private void OnDragDrop(object sender, DragEventArgs e)
		{
			string s = null;
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				// Only the first dropped file is used; OnDragEnter already refuses drops of more
				// than one file.
				s = ((Array)e.Data.GetData(DataFormats.FileDrop)).GetValue(0).ToString();
			}
			else if (e.Data.GetDataPresent(DataFormats.Text))
			{
				var data = e.Data.GetData(DataFormats.Text);
				if (data != null)
				{
					s = data.ToString();
				}
			}
			if (s != null)
			{
				var ext = Path.GetExtension(s);
				// The extension is matched case-insensitively as a substring of the file filter
				// text. For example, ".dxf" is accepted when the filter contains "*.dxf".
				if ((ext != null) && Resources.strOverlayImportFileFilter.ToLower().Contains(ext.ToLower()))
				{
					SetInputFile(s);
				}
			}
		}

		private void OnDragEnter(object sender, DragEventArgs e)
		{
			string s = null;
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				var dataArray = ((Array)e.Data.GetData(DataFormats.FileDrop));
				// A multi-file drop leaves s null, so the effect falls through to None.
				if ((dataArray != null) && dataArray.Length == 1)
				{
					s = dataArray.GetValue(0).ToString().ToLower();
				}
			}
			else if (e.Data.GetDataPresent(DataFormats.Text))
			{
				var data = e.Data.GetData(DataFormats.Text);
				if (data != null)
				{
					s = data.ToString();
				}
			}
			if (s != null)
			{
				var ext = Path.GetExtension(s);
				if ((ext != null) && Resources.strOverlayImportFileFilter.ToLower().Contains(ext.ToLower()))
				{
					// A non-None effect is what lets the drop reach OnDragDrop.
					e.Effect = DragDropEffects.Link;
					return;
				}
			}
			e.Effect = DragDropEffects.None;
		}
		#endregion

        #region Inherited Methods
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Designer layout. _textInput is read-only, so the path enters only through SetInputFile.
		/// AllowDrop is what enables the DragEnter and DragDrop handlers.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(OverlayImportForm));
			this._grpInput = new GroupBox();
			this._checkExplodeGroups = new CheckBox();
			this._checkInputIsGeoreferenced = new CheckBox();
			this._lblMaxResolution2 = new Label();
			this._lblMaxResolution = new Label();
			this._lblPrototypeName = new Label();
			this._textResolution = new TextBox();
			this._textName = new TextBox();
			this._lblModelFile = new Label();
			this._btnBrowse = new Button();
			this._textInput = new TextBox();
			this._pbImport = new ProgressBar();
			this._btnImport = new Button();
			this.groupBox1 = new GroupBox();
			this._textMessages = new TextBox();
			this._grpInput.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// _lblDescription
			// 
			resources.ApplyResources(this._lblDescription, "_lblDescription");
			this._lblDescription.Appearance.DisabledImage = ((Image)(resources.GetObject("_lblDescription.Appearance.DisabledImage")));
			this._lblDescription.Appearance.Font = ((Font)(resources.GetObject("_lblDescription.Appearance.Font")));
			this._lblDescription.Appearance.FontSizeDelta = ((int)(resources.GetObject("_lblDescription.Appearance.FontSizeDelta")));
			this._lblDescription.Appearance.FontStyleDelta = ((FontStyle)(resources.GetObject("_lblDescription.Appearance.FontStyleDelta")));
			this._lblDescription.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("_lblDescription.Appearance.GradientMode")));
			this._lblDescription.Appearance.HoverImage = ((Image)(resources.GetObject("_lblDescription.Appearance.HoverImage")));
			this._lblDescription.Appearance.Image = ((Image)(resources.GetObject("_lblDescription.Appearance.Image")));
			this._lblDescription.Appearance.PressedImage = ((Image)(resources.GetObject("_lblDescription.Appearance.PressedImage")));
			this._hlpProvider.SetHelpKeyword(this._lblDescription, resources.GetString("_lblDescription.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._lblDescription, ((HelpNavigator)(resources.GetObject("_lblDescription.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._lblDescription, resources.GetString("_lblDescription.HelpString"));
			this._hlpProvider.SetShowHelp(this._lblDescription, ((bool)(resources.GetObject("_lblDescription.ShowHelp"))));
			// 
			// _lblTitle
			// 
			resources.ApplyResources(this._lblTitle, "_lblTitle");
			this._lblTitle.Appearance.DisabledImage = ((Image)(resources.GetObject("_lblTitle.Appearance.DisabledImage")));
			this._lblTitle.Appearance.Font = ((Font)(resources.GetObject("_lblTitle.Appearance.Font")));
			this._lblTitle.Appearance.FontSizeDelta = ((int)(resources.GetObject("_lblTitle.Appearance.FontSizeDelta")));
			this._lblTitle.Appearance.FontStyleDelta = ((FontStyle)(resources.GetObject("_lblTitle.Appearance.FontStyleDelta")));
			this._lblTitle.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("_lblTitle.Appearance.GradientMode")));
			this._lblTitle.Appearance.HoverImage = ((Image)(resources.GetObject("_lblTitle.Appearance.HoverImage")));
			this._lblTitle.Appearance.Image = ((Image)(resources.GetObject("_lblTitle.Appearance.Image")));
			this._lblTitle.Appearance.PressedImage = ((Image)(resources.GetObject("_lblTitle.Appearance.PressedImage")));
			this._hlpProvider.SetHelpKeyword(this._lblTitle, resources.GetString("_lblTitle.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._lblTitle, ((HelpNavigator)(resources.GetObject("_lblTitle.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._lblTitle, resources.GetString("_lblTitle.HelpString"));
			this._hlpProvider.SetShowHelp(this._lblTitle, ((bool)(resources.GetObject("_lblTitle.ShowHelp"))));
			// 
			// _hlpProvider
			// 
			resources.ApplyResources(this._hlpProvider, "_hlpProvider");
			// 
			// _grpInput
			// 
			resources.ApplyResources(this._grpInput, "_grpInput");
			this._grpInput.Controls.Add(this._checkExplodeGroups);
			this._grpInput.Controls.Add(this._checkInputIsGeoreferenced);
			this._grpInput.Controls.Add(this._lblMaxResolution2);
			this._grpInput.Controls.Add(this._lblMaxResolution);
			this._grpInput.Controls.Add(this._lblPrototypeName);
			this._grpInput.Controls.Add(this._textResolution);
			this._grpInput.Controls.Add(this._textName);
			this._grpInput.Controls.Add(this._lblModelFile);
			this._grpInput.Controls.Add(this._btnBrowse);
			this._grpInput.Controls.Add(this._textInput);
			this._hlpProvider.SetHelpKeyword(this._grpInput, resources.GetString("_grpInput.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._grpInput, ((HelpNavigator)(resources.GetObject("_grpInput.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._grpInput, resources.GetString("_grpInput.HelpString"));
			this._grpInput.Name = "_grpInput";
			this._hlpProvider.SetShowHelp(this._grpInput, ((bool)(resources.GetObject("_grpInput.ShowHelp"))));
			this._grpInput.TabStop = false;
			// 
			// _checkExplodeGroups
			// 
			resources.ApplyResources(this._checkExplodeGroups, "_checkExplodeGroups");
			this._hlpProvider.SetHelpKeyword(this._checkExplodeGroups, resources.GetString("_checkExplodeGroups.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._checkExplodeGroups, ((HelpNavigator)(resources.GetObject("_checkExplodeGroups.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._checkExplodeGroups, resources.GetString("_checkExplodeGroups.HelpString"));
			this._checkExplodeGroups.Name = "_checkExplodeGroups";
			this._hlpProvider.SetShowHelp(this._checkExplodeGroups, ((bool)(resources.GetObject("_checkExplodeGroups.ShowHelp"))));
			this._checkExplodeGroups.UseVisualStyleBackColor = true;
			// 
			// _checkInputIsGeoreferenced
			// 
			resources.ApplyResources(this._checkInputIsGeoreferenced, "_checkInputIsGeoreferenced");
			this._hlpProvider.SetHelpKeyword(this._checkInputIsGeoreferenced, resources.GetString("_checkInputIsGeoreferenced.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._checkInputIsGeoreferenced, ((HelpNavigator)(resources.GetObject("_checkInputIsGeoreferenced.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._checkInputIsGeoreferenced, resources.GetString("_checkInputIsGeoreferenced.HelpString"));
			this._checkInputIsGeoreferenced.Name = "_checkInputIsGeoreferenced";
			this._hlpProvider.SetShowHelp(this._checkInputIsGeoreferenced, ((bool)(resources.GetObject("_checkInputIsGeoreferenced.ShowHelp"))));
			this._checkInputIsGeoreferenced.UseVisualStyleBackColor = true;
			// 
			// _lblMaxResolution2
			// 
			resources.ApplyResources(this._lblMaxResolution2, "_lblMaxResolution2");
			this._hlpProvider.SetHelpKeyword(this._lblMaxResolution2, resources.GetString("_lblMaxResolution2.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._lblMaxResolution2, ((HelpNavigator)(resources.GetObject("_lblMaxResolution2.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._lblMaxResolution2, resources.GetString("_lblMaxResolution2.HelpString"));
			this._lblMaxResolution2.Name = "_lblMaxResolution2";
			this._hlpProvider.SetShowHelp(this._lblMaxResolution2, ((bool)(resources.GetObject("_lblMaxResolution2.ShowHelp"))));
			// 
			// _lblMaxResolution
			// 
			resources.ApplyResources(this._lblMaxResolution, "_lblMaxResolution");
			this._hlpProvider.SetHelpKeyword(this._lblMaxResolution, resources.GetString("_lblMaxResolution.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._lblMaxResolution, ((HelpNavigator)(resources.GetObject("_lblMaxResolution.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._lblMaxResolution, resources.GetString("_lblMaxResolution.HelpString"));
			this._lblMaxResolution.Name = "_lblMaxResolution";
			this._hlpProvider.SetShowHelp(this._lblMaxResolution, ((bool)(resources.GetObject("_lblMaxResolution.ShowHelp"))));
			// 
			// _lblPrototypeName
			// 
			resources.ApplyResources(this._lblPrototypeName, "_lblPrototypeName");
			this._hlpProvider.SetHelpKeyword(this._lblPrototypeName, resources.GetString("_lblPrototypeName.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._lblPrototypeName, ((HelpNavigator)(resources.GetObject("_lblPrototypeName.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._lblPrototypeName, resources.GetString("_lblPrototypeName.HelpString"));
			this._lblPrototypeName.Name = "_lblPrototypeName";
			this._hlpProvider.SetShowHelp(this._lblPrototypeName, ((bool)(resources.GetObject("_lblPrototypeName.ShowHelp"))));
			// 
			// _textResolution
			// 
			resources.ApplyResources(this._textResolution, "_textResolution");
			this._hlpProvider.SetHelpKeyword(this._textResolution, resources.GetString("_textResolution.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._textResolution, ((HelpNavigator)(resources.GetObject("_textResolution.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._textResolution, resources.GetString("_textResolution.HelpString"));
			this._textResolution.Name = "_textResolution";
			this._hlpProvider.SetShowHelp(this._textResolution, ((bool)(resources.GetObject("_textResolution.ShowHelp"))));
			// 
			// _textName
			// 
			resources.ApplyResources(this._textName, "_textName");
			this._hlpProvider.SetHelpKeyword(this._textName, resources.GetString("_textName.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._textName, ((HelpNavigator)(resources.GetObject("_textName.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._textName, resources.GetString("_textName.HelpString"));
			this._textName.Name = "_textName";
			this._hlpProvider.SetShowHelp(this._textName, ((bool)(resources.GetObject("_textName.ShowHelp"))));
			// 
			// _lblModelFile
			// 
			resources.ApplyResources(this._lblModelFile, "_lblModelFile");
			this._hlpProvider.SetHelpKeyword(this._lblModelFile, resources.GetString("_lblModelFile.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._lblModelFile, ((HelpNavigator)(resources.GetObject("_lblModelFile.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._lblModelFile, resources.GetString("_lblModelFile.HelpString"));
			this._lblModelFile.Name = "_lblModelFile";
			this._hlpProvider.SetShowHelp(this._lblModelFile, ((bool)(resources.GetObject("_lblModelFile.ShowHelp"))));
			// 
			// _btnBrowse
			// 
			resources.ApplyResources(this._btnBrowse, "_btnBrowse");
			this._hlpProvider.SetHelpKeyword(this._btnBrowse, resources.GetString("_btnBrowse.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._btnBrowse, ((HelpNavigator)(resources.GetObject("_btnBrowse.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._btnBrowse, resources.GetString("_btnBrowse.HelpString"));
			this._btnBrowse.Name = "_btnBrowse";
			this._hlpProvider.SetShowHelp(this._btnBrowse, ((bool)(resources.GetObject("_btnBrowse.ShowHelp"))));
			this._btnBrowse.UseVisualStyleBackColor = true;
			this._btnBrowse.Click += new System.EventHandler(this.OnBrowseBtnClick);
			// 
			// _textInput
			// 
			resources.ApplyResources(this._textInput, "_textInput");
			this._hlpProvider.SetHelpKeyword(this._textInput, resources.GetString("_textInput.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._textInput, ((HelpNavigator)(resources.GetObject("_textInput.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._textInput, resources.GetString("_textInput.HelpString"));
			this._textInput.Name = "_textInput";
			this._textInput.ReadOnly = true;
			this._hlpProvider.SetShowHelp(this._textInput, ((bool)(resources.GetObject("_textInput.ShowHelp"))));
			// 
			// _pbImport
			// 
			resources.ApplyResources(this._pbImport, "_pbImport");
			this._hlpProvider.SetHelpKeyword(this._pbImport, resources.GetString("_pbImport.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._pbImport, ((HelpNavigator)(resources.GetObject("_pbImport.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._pbImport, resources.GetString("_pbImport.HelpString"));
			this._pbImport.Name = "_pbImport";
			this._hlpProvider.SetShowHelp(this._pbImport, ((bool)(resources.GetObject("_pbImport.ShowHelp"))));
			// 
			// _btnImport
			// 
			resources.ApplyResources(this._btnImport, "_btnImport");
			this._hlpProvider.SetHelpKeyword(this._btnImport, resources.GetString("_btnImport.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._btnImport, ((HelpNavigator)(resources.GetObject("_btnImport.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._btnImport, resources.GetString("_btnImport.HelpString"));
			this._btnImport.Name = "_btnImport";
			this._hlpProvider.SetShowHelp(this._btnImport, ((bool)(resources.GetObject("_btnImport.ShowHelp"))));
			this._btnImport.UseVisualStyleBackColor = true;
			this._btnImport.Click += new System.EventHandler(this.OnImportBtnClick);
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this._textMessages);
			this._hlpProvider.SetHelpKeyword(this.groupBox1, resources.GetString("groupBox1.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this.groupBox1, ((HelpNavigator)(resources.GetObject("groupBox1.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this.groupBox1, resources.GetString("groupBox1.HelpString"));
			this.groupBox1.Name = "groupBox1";
			this._hlpProvider.SetShowHelp(this.groupBox1, ((bool)(resources.GetObject("groupBox1.ShowHelp"))));
			this.groupBox1.TabStop = false;
			// 
			// _textMessages
			// 
			resources.ApplyResources(this._textMessages, "_textMessages");
			this._hlpProvider.SetHelpKeyword(this._textMessages, resources.GetString("_textMessages.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._textMessages, ((HelpNavigator)(resources.GetObject("_textMessages.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._textMessages, resources.GetString("_textMessages.HelpString"));
			this._textMessages.Name = "_textMessages";
			this._textMessages.ReadOnly = true;
			this._hlpProvider.SetShowHelp(this._textMessages, ((bool)(resources.GetObject("_textMessages.ShowHelp"))));
			// 
			// OverlayImportForm
			// 
			resources.ApplyResources(this, "$this");
			this.AllowDrop = true;
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this._grpInput);
			this.Controls.Add(this._pbImport);
			this.Controls.Add(this._btnImport);
			this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this, ((HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
			this.Name = "OverlayImportForm";
			this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.FormClosing += new FormClosingEventHandler(this.OnFormClosing);
			this.DragDrop += new DragEventHandler(this.OnDragDrop);
			this.DragEnter += new DragEventHandler(this.OnDragEnter);
			this.Controls.SetChildIndex(this._btnImport, 0);
			this.Controls.SetChildIndex(this._pbImport, 0);
			this.Controls.SetChildIndex(this._grpInput, 0);
			this.Controls.SetChildIndex(this.groupBox1, 0);
			this._grpInput.ResumeLayout(false);
			this._grpInput.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
