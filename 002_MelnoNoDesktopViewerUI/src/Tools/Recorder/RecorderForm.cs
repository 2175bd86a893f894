/*
 * Provides a tool window where the user builds a camera route from waypoints, sets movement, logo,
 * intro/outro and video options, and then plays or records the flight through a recorder service.
 * OnModelLoaded activates the recorder and flight services. InitializeUi copies the stored
 * RecorderSettings into the controls, and when the recorder service exists it loads saved
 * waypoints from a point shapefile and subscribes to the service events. The Settings getter
 * writes the control values back into that same settings object. Recorder status events switch
 * which panels and buttons are enabled, and frame events advance a progress bar. OnModelClosed
 * drops the service references, and ResetUi returns the controls to an empty, locked state.
 */
using System;

using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using GFramework.WinForm;
using log4net;
using Shared.Auth;
using Shared.Classes;

namespace MelnoNo.DesktopViewer.UI.Tools.Recorder
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;

	using MelnoNo.BasicRuntime.CCF;
	using MelnoNo.BasicRuntime.Overlays;
	using MelnoNo.BasicRuntime.Services;
	using MelnoNo.DesktopRuntime.Services;
	using MelnoNo.DesktopRuntime.Video;
	using MelnoNo.DesktopViewer.Properties;
	using MelnoNo.DesktopViewer.UI.General;


	using log4net;

	using static MapTools.ShapeLib;

	using NetTopologySuite.Geometries;

	using Shared.Auth;
	using Shared.Classes;
	using Shared.UI.Forms;

	using SlimMath;

	using VIBlend.WinForms.Controls;

	[System.Runtime.InteropServices.ComVisible(false)]
	internal partial class RecorderForm : TemplateToolWindow
	{
		/// <summary>
		/// Status strip label whose image and tooltip show whether the recorder feature is
		/// available; the constructor inserts it at position 0 of the status strip.
		/// </summary>
		private readonly ToolStripLabel _tslRecorder;

		/// <summary>
		/// Set to true while InitializeUi fills the controls from the settings, and back to false
		/// when it finishes.
		/// </summary>
		private bool _bCalcingRoute = false;

		/// <summary>
		/// Settings object shared by the Settings property, InitializeUi and the Recording status
		/// branch; the constructor creates a default one, and the Settings setter replaces it.
		/// </summary>
		private CityViewer.XML.Tools.RecorderSettings _settings = null;

		/// <summary>
		/// Activated in OnModelLoaded and set to null in OnModelClosed.
		/// </summary>
		private FlightService _svcFlight = null;

		/// <summary>
		/// Null while no model is loaded or the model does not support the service; the window
		/// checks this field before most recorder actions and to decide whether the feature is
		/// unlocked.
		/// </summary>
		private RecorderService _svcRecorder = null;

		/// <summary>
		/// Multisample type that OnRecordingFinished writes back to the viewer runtime after a
		/// recording.
		/// </summary>
		private Microsoft.Xna.Framework.Graphics.MultiSampleType _MultiSampleTypeOld;

		private ReadOnlyCollection<Pair<Shared.Classes.Location, Vector3>> save;

		private IContainer components;
		private CheckBox _cbDisplayRoute;
		private GroupBox _grpControl;
		private Button _btnRecord;
		private Button _btnStop;
		private Button _btnPlay;
		private ProgressBar _pbRecording;
		private Label _lblStatus;
		private Panel _pnlProgress;
		private Panel _pnlDisplayOptions;
		private CheckBox _cbDisplayWaypoints;
		private Button _btnAdd;
		private Button _btnClear;
		private Button _btnRemove;
		private Button _btnSave;
		internal Button _btnLoad;
		private Panel _pnlRouteLength;
		private Label _lblLength;
		private Label _lblRouteLength;
		private System.Windows.Forms.DataGridView _gvWaypoints;
		private FlowLayoutPanel _floWaypointButtons;
		private Button _btnAddAbove;
		private Button _btnAddBelow;
		private vNavPane _npRecorder;
		private vNavPaneItem _npiRoute;
		private vNavPaneItem _npiMovement;
		private vNavPaneItem _npiRecording;
		private vNavPaneItem _npiLogos;
		private CheckBox _cbUseFixedHeight;
		private Label label1;
		private NumericUpDown _udHeight;
		private Label label2;
		private TableLayoutPanel _tloLogoPlacement;
		private GroupBox _grpCameraSpeed;
		private Label _lblSeconds;
		private RadioButton _rbFixedTime;
		private NumericUpDown _udRouteTime;
		private Label label3;
		private RadioButton _rbFixedSpeed;
		private NumericUpDown _udRouteSpeed;
		private GroupBox _grpHeight;
		private GroupBox _grpVideoSettings;
		private Button _btnChooseOutput;
		private TextBox _textOutput;
		private NumericUpDown _udVideoWidth;
		private NumericUpDown _udVideoHeight;
		private Label label7;
		private Label label6;
		private Panel panel2;
		private Panel _pnlOutput;
		private Label _lblOutput;
		private Panel panel4;
		private Panel _pnlButtons;
		private CheckBox _cbBottomLeft;
		private CheckBox _cbTopRight;
		private CheckBox _cbBottomRight;
		private Panel panel5;
		private ListBox _lbLogos;
		private FlowLayoutPanel _floLogoButtons;
		private Button _btnLoadLogo;
		private Button _btnRemoveLogo;
		private Label _lblAvailableLogos;
		private Panel panel6;
		private Panel panel8;
		private PictureBox _pbPreview;
		private Label _lblPreview;
		private Panel panel7;
		private Label _lblPosition;
		private vNavPaneItem _npiIntroExtro;
		private GroupBox _grpExtro;
		private GroupBox _grpIntro;
		private CheckBox _cbUseExtro;
		private Panel _pnlIntro;
		private CheckBox _cbUseIntro;
		private PictureBox _pbIntro;
		private Panel _pnlIntroButton;
		private Button _btnBrowseInput;
		private Panel _pnlExtro;
		private Panel _pnlExtroButton;
		private Button _btnBrowseExtro;
		private GMarkupLabel _gmlCreditsResolutionInfo;
		private PictureBox _pbExtro;
		private Panel _pnlIntroDuration;
		private NumericUpDown _udIntroDuration;
		private Label _lblIntroDuration;
		private Label _lblIntroSeconds;
		private Panel _pnlExtroDuration;
		private Label _lblExtroSeconds;
		private NumericUpDown _udExtroDuration;
		private Label _lblExtroDuration;
		private Label _lblPixelHeight;
		private Label _lblPixelWidth;
		private GMarkupLabel _gmlLogoVisibilityHint;
		private GMarkupLabel _gmlLogoPlacementHint;
		private Panel _pnlWriterSettings;
		private ComboBox _comboWriter;
		private Button _btnConfigureCodec;
		private ToolTip _ttButtons;
		private GroupBox _grpCameraDirection;
		private RadioButton _radioLocationDirection;
		private RadioButton _radioMovingDirection;
		private DataGridViewTextBoxColumn _colId;
		private DataGridViewTextBoxColumn _colCaption;
		private DataGridViewTextBoxColumn _colPosition;

		/// <summary>
		/// Die verwendeten Einstellungen des Werkzeugs aus der Projektdatei.
		/// </summary>
		protected internal override CityViewer.XML.Tools.ToolSettings Settings
		{
			// Without a window handle the controls are not read, and the stored settings are
			// returned as they are.
			get
			{
				if (this.IsHandleCreated)
				{
					this._settings.VideoWidth = Convert.ToInt32(this._udVideoWidth.Value);
					this._settings.VideoHeight = Convert.ToInt32(this._udVideoHeight.Value);
					this._settings.CodecOptions = "";

					this._settings.UseFixedSpeed = this._rbFixedSpeed.Checked;
					this._settings.CameraSpeed = Convert.ToSingle(this._udRouteSpeed.Value);
					this._settings.UseFixedTime = this._rbFixedTime.Checked;
					this._settings.RouteTime = Convert.ToSingle(this._udRouteTime.Value);
					this._settings.DisplayRoute = this._cbDisplayRoute.Checked;
					this._settings.DisplayWaypoints = this._cbDisplayWaypoints.Checked;
					this._settings.UseFixedHeightAboveGround = this._cbUseFixedHeight.Checked;
					this._settings.HeightAboveGround = Convert.ToSingle(this._udHeight.Value);
					this._settings.UseDynamicPanning = this._radioLocationDirection.Checked;

					// The logo list is rebuilt from the list box on every read, so logos removed
					// in the UI also disappear from the settings.
					this._settings.Logos = new List<CityViewer.XML.Tools.RecorderLogo>();
					foreach (CityViewer.XML.Tools.RecorderLogo logo in this._lbLogos.Items)
					{
						this._settings.Logos.Add(logo);
					}
					this._settings.ShowIntro = this._cbUseIntro.Checked;
					// The intro and extro image paths live in the picture boxes' Tag; after
					// ResetUi clears the tags, null is stored here.
					this._settings.IntroImage = (string)this._pbIntro.Tag;
					this._settings.IntroDuration = Convert.ToSingle(this._udIntroDuration.Value);
					this._settings.ShowExtro = this._cbUseExtro.Checked;
					this._settings.ExtroImage = (string)this._pbExtro.Tag;
					this._settings.ExtroDuration = Convert.ToSingle(this._udExtroDuration.Value);
				}
				return this._settings;
			}
			set
			{
				// The `as` cast gives null for any settings object that is not a RecorderSettings,
				// and that same reference is handed to SetCheckDirtyingSettings.
				this._settings = value as CityViewer.XML.Tools.RecorderSettings;
				this.SetCheckDirtyingSettings(this._settings);
			}
		}

		/// <summary>
		/// Initialisiert eine neue Instanz der <see cref="MelnoNo.DesktopViewer.UI.Tools.Recorder.RecorderForm"/> Klasse.
		/// </summary>
		/// <param name="ctrlViewer">Ein Verweis auf den verwendeten CityViewerControl.</param>
		public RecorderForm(CityViewerControl ctrlViewer)
			: base(ctrlViewer, ToolCategory.Presentation, null, null)
		{
			this.InitializeComponent();

			// Each logo placement check box carries the ElementPosition it stands for in its Tag.
			this._cbBottomLeft.Tag = CityViewer.XML.Types.ElementPosition.BottomLeft;
			this._cbBottomRight.Tag = CityViewer.XML.Types.ElementPosition.BottomRight;
			this._cbTopRight.Tag = CityViewer.XML.Types.ElementPosition.TopRight;

			// Default settings keyed by the window's full type name, used until the Settings
			// setter supplies project settings.
			this._settings = new CityViewer.XML.Tools.RecorderSettings(this.GetType().FullName);

			// Starts with the lock image; InitializeUi switches it to the open lock when a
			// recorder service is present.
			this._tslRecorder = new ToolStripLabel(Resources.strLabelRecorder, Resources.imgLock16);
			this._stripStatus.Items.Insert(0, this._tslRecorder);
		}

		protected override void InitializeUi()
		{
			base.InitializeUi();

			this._bCalcingRoute = true;
			// Each stored number is applied only if it lies within the control's Minimum..Maximum;
			// a width below Minimum, for example, is skipped and the control keeps its current
			// value.
			if (this._settings.VideoWidth >= this._udVideoWidth.Minimum && this._settings.VideoWidth <= this._udVideoWidth.Maximum)
			{
				this._udVideoWidth.SetValueSafe(this._settings.VideoWidth);
			}
			if (this._settings.VideoHeight >= this._udVideoHeight.Minimum && this._settings.VideoHeight <= this._udVideoHeight.Maximum)
			{
				this._udVideoHeight.SetValueSafe(this._settings.VideoHeight);
			}

			this._rbFixedSpeed.Checked = this._settings.UseFixedSpeed;
			if (this._settings.CameraSpeed >= Convert.ToSingle(this._udRouteSpeed.Minimum) && this._settings.CameraSpeed <= Convert.ToSingle(this._udRouteSpeed.Maximum))
			{
				this._udRouteSpeed.SetValueSafe(Convert.ToDecimal(this._settings.CameraSpeed));
			}
			// Fixed time is checked whenever fixed speed is off or UseFixedTime is set, so with
			// both flags true the fixed-time radio is checked after the fixed-speed one.
			if (!this._rbFixedSpeed.Checked || this._settings.UseFixedTime)
			{
				this._rbFixedTime.Checked = true;
			}
			if (this._settings.RouteTime >= Convert.ToSingle(this._udRouteTime.Minimum) && this._settings.RouteTime <= Convert.ToSingle(this._udRouteTime.Maximum))
			{
				this._udRouteTime.SetValueSafe(Convert.ToDecimal(this._settings.RouteTime));
			}
			this._cbDisplayRoute.Checked = this._settings.DisplayRoute;
			this._cbDisplayWaypoints.Checked = this._settings.DisplayWaypoints;
			this._cbUseFixedHeight.Checked = this._settings.UseFixedHeightAboveGround;
			if (this._settings.HeightAboveGround >= Convert.ToSingle(this._udHeight.Minimum) && this._settings.HeightAboveGround <= Convert.ToSingle(this._udHeight.Maximum))
			{
				this._udHeight.SetValueSafe(Convert.ToDecimal(this._settings.HeightAboveGround));
			}
			// UseDynamicPanning selects the location-direction radio; the Settings getter reads
			// the flag back from that same radio.
			if (this._settings.UseDynamicPanning)
			{
				this._radioLocationDirection.Checked = true;
			}
			else
			{
				this._radioMovingDirection.Checked = true;
			}
			if (this._settings.Logos != null)
			{
				// Logos whose file no longer exists are dropped without a message, and the next
				// Settings read then removes them from the settings too.
				foreach (CityViewer.XML.Tools.RecorderLogo logo in this._settings.Logos)
				{
					if (File.Exists(logo.Path))
					{
						this._lbLogos.Items.Add(logo);
					}
				}
			}

			// The intro is enabled only when requested, a path is set and the file exists; the
			// click handler is then called directly so the dependent controls match the check box.
			this._cbUseIntro.Checked = this._settings.ShowIntro && !String.IsNullOrEmpty(this._settings.IntroImage) && File.Exists(this._settings.IntroImage);
			this.OnUseIntroCheckClick(this, EventArgs.Empty);
			this._cbUseExtro.Checked = this._settings.ShowExtro && !String.IsNullOrEmpty(this._settings.ExtroImage) && File.Exists(this._settings.ExtroImage);
			this.OnUseExtroCheckClick(this, EventArgs.Empty);

			// Without a recorder service the whole navigation pane stays disabled.
			this._npRecorder.Enabled = (this._svcRecorder != null);

			if (this._svcRecorder != null)
			{
				// For non-default projects, waypoints are read from recorder.shp in the project
				// folder and then handed to the service.
				if (!TemplateToolWindow.Project.IsDefault)
				{
					string strFilename = Path.Combine(TemplateToolWindow.GetProjectPath(false), "recorder.shp");
					this.LoadWaypoints(strFilename);
					this.UpdateServiceWaypoints();
				}

				// Service events are subscribed only here, once a recorder service exists.
				this._svcRecorder.StatusChanged += this.OnRecorderStatusChanged;
				this._svcRecorder.FrameRendered += this.OnFrameRendered;
				this._svcRecorder.ExceptionOccured += this.OnRecorderException;
				this._svcRecorder.RecordingFinished += this.OnRecordingFinished;
				// The service receives the option values the controls hold at this point, after
				// they were filled from the settings.
				this._svcRecorder.DynamicPanning = this._radioLocationDirection.Checked;
				this._svcRecorder.ShowRoute = this._cbDisplayRoute.Checked;
				this._svcRecorder.ShowWaypoints = this._cbDisplayWaypoints.Checked;
				this._svcRecorder.HeightAboveGround = Convert.ToSingle(this._udHeight.Value);
				this._svcRecorder.MaintainHeightAboveGround = this._cbUseFixedHeight.Checked;
				this._svcRecorder.CameraSpeed = Convert.ToSingle(this._udRouteSpeed.Value);

				this._udHeight.Enabled = this._cbUseFixedHeight.Checked;
				this._udRouteSpeed.Enabled = this._rbFixedSpeed.Checked;
				this._udRouteTime.Enabled = this._rbFixedTime.Checked;
				// The writer list is rebuilt from the service's writers, and the first one is
				// preselected if there are any.
				this._comboWriter.Items.Clear();

				foreach (VideoWriter vw in this._svcRecorder.VideoWriter)
				{
					this._comboWriter.Items.Add(vw);
				}

				if (this._comboWriter.Items.Count > 0)
				{
					this._comboWriter.SelectedIndex = 0;
				}

				// A synthetic Stopped status puts the panels and buttons into their idle state.
				this.OnRecorderStatusChanged(this, new Shared.Classes.EventArgs<MelnoNo.DesktopRuntime.Services.RecorderService.RecorderStatus>(RecorderService.RecorderStatus.Stopped));
			}

			this._tslRecorder.Image = (this._svcRecorder != null) ? Resources.imgLockOpen16 : Resources.imgLock16;
			this._tslRecorder.ToolTipText = (this._svcRecorder != null) ? Resources.strFeatureUnlocked : Resources.strFeatureLocked;

			this._bCalcingRoute = false;
		}

		/// <summary>
		/// Any exception except NotSupportedException breaks into an attached debugger, is logged
		/// and is shown; base.OnModelLoaded runs in every case.
		/// </summary>
		protected override void OnModelLoaded(object sender, Shared.Classes.EventArgs<CityModel> e)
		{
			try
			{
				try
				{
					// If the recorder service throws NotSupportedException, the flight service is
					// not activated either, and both fields keep their previous values.
					this._svcRecorder = e.Value.ServiceManager.ActivateService<RecorderService>();
					this._svcFlight = e.Value.ServiceManager.ActivateService<FlightService>();
				}
				catch (NotSupportedException)
				{
					//Nicht vorhanden
				}
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached)
				{
					Debugger.Break();
				}
				LogManager.GetLogger(this.GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
			}
			finally
			{
				base.OnModelLoaded(sender, e);
			}
		}

		/// <summary>
		/// The base handler runs first. Without a window handle nothing else happens, and a call
		/// from a non-UI thread is re-posted to the UI thread with the same arguments.
		/// </summary>
		protected override void OnModelClosed(object sender, EventArgs e)
		{
			base.OnModelClosed(sender, e);

			if (!this.IsHandleCreated)
			{
				return;
			}
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new EventHandler(this.OnModelClosed), sender, e);
				return;
			}

			try
			{
				this._svcFlight = null;
				this._svcRecorder = null;
			}
			catch (Exception ex)
			{
				LogManager.GetLogger(this.GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
			}
		}

		/// <summary>
		/// Returns the window to an empty state: waypoints are cleared (also in the service while
		/// it is still set), images and their path tags are removed, placement boxes are unchecked,
		/// editing buttons and the pane are disabled, and the lock image is shown. base.ResetUi
		/// always runs.
		/// </summary>
		protected override void ResetUi()
		{
			try
			{
				this._npiRoute.ItemPanel.Enabled = true;
				this._npiMovement.ItemPanel.Enabled = true;
				this._npiLogos.ItemPanel.Enabled = true;
				this._btnPlay.Enabled = true;
				this._btnRecord.Enabled = true;
				this._btnPlay.Image = Resources.imgPlay16;
				this._lblStatus.Text = Resources.strRecorderStopped;
				this._pbRecording.Value = 0;

				this.ClearWaypoints();

				this._pbPreview.Image = null;
				this._pbIntro.Image = null;
				this._pbIntro.Tag = null;
				this._pbExtro.Image = null;
				this._pbExtro.Tag = null;

				this._lbLogos.Items.Clear();

				foreach (Control ctrl in this._tloLogoPlacement.Controls)
				{
					if (ctrl is CheckBox)
					{
						((CheckBox)ctrl).Checked = false;
					}
				}

				bool btnsEnabled = false;
				this._btnClear.Enabled = this._btnAddAbove.Enabled = this._btnAddBelow.Enabled = this._btnSave.Enabled = this._btnRemove.Enabled = btnsEnabled;
				this._npRecorder.Enabled = false;
				this._tslRecorder.Image = Resources.imgLock16;
				this._tslRecorder.ToolTipText = null;
			}
			catch (Exception ex)
			{
				LogManager.GetLogger(this.GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
			}
			finally
			{
				base.ResetUi();
			}
		}

		/// <summary>
		/// The grid is cleared first, so a missing or rejected file leaves it empty.
		/// </summary>
		private void LoadWaypoints(string strFilename)
		{
			this.ClearWaypoints();
			if (!File.Exists(strFilename))
			{
				return;
			}

			using (ShapeFile shp = new ShapeFile(strFilename))
			{
				IList<Pair<string, DBFFieldType>> cols = shp.GetAllColumns();
				// The file is accepted only with a string column followed by three double columns
				// and point geometry; anything else shows an input error and loads nothing.
				if (cols.Count != 4 || cols[0].value2 != DBFFieldType.FTString || cols[1].value2 != DBFFieldType.FTDouble || cols[2].value2 != DBFFieldType.FTDouble || cols[3].value2 != DBFFieldType.FTDouble || shp.GetShapeType() != ShapeFile.ShapeType.Point)
				{
					TemplateMessageBox.ShowDialog(this, Resources.strError, Resources.strInputError, SystemIcons.Error);
					return;
				}

				for (int i = 0; i < shp.RecordCount; i++)
				{
					// Get the geometry from the current record in the shapefile.
					double[] x, y, z;
					int[] shapeIds;
					// The location comes from the first vertex of the point geometry, while
					// attribute columns 1 to 3 give the direction vector.
					shp.GetGeomCoordinates(i, out x, out y, out z, out shapeIds);
					string strCaption = shp.GetValue(i, 0) as string;
					// Each attribute is unboxed as double and narrowed to float, so a null or
					// non-double value throws.
					float x2 = (float)(double)shp.GetValue(i, 1);
					float y2 = (float)(double)shp.GetValue(i, 2);
					float z2 = (float)(double)shp.GetValue(i, 3);

					// value1 holds the geographic location and value2 the direction; the row Tag
					// keeps this pair for SaveWaypoints.
					RecorderForm.GridViewTag aTag = new GridViewTag(new Shared.Classes.Location(x[0], y[0], z[0]), new Vector3(x2, y2, z2));
					int intRow = this._gvWaypoints.Rows.Add(1);
					// The first column shows a 1-based number, e.g. row index 0 shows 1.
					this._gvWaypoints.Rows[intRow].Cells[0].Value = intRow + 1;
					this._gvWaypoints.Rows[intRow].Cells[1].Value = strCaption;
					this._gvWaypoints.Rows[intRow].Cells[2].Value = aTag.value1.Geo;
					this._gvWaypoints.Rows[intRow].Tag = aTag;
				}
			}
		}

		/// <summary>
		/// Writes each tagged grid row as a 3D point whose attributes are the caption as Name and
		/// the direction as DirX, DirY and DirZ.
		/// </summary>
		private void SaveWaypoints(string strFilename)
		{
			List<IPoint> locs = new List<IPoint>();
			List<IList<Shared.Classes.Triple<Type, string, object>>> atts = new List<IList<Shared.Classes.Triple<Type, string, object>>>();

			foreach (DataGridViewRow aRow in this._gvWaypoints.Rows)
			{
				RecorderForm.GridViewTag aTag = (RecorderForm.GridViewTag)aRow.Tag;
				// Rows without a tag are skipped.
				if (aTag != null)
				{
					string strCaption = aRow.Cells[1].Value as string;

					IList<Triple<Type, string, object>> attList = new List<Triple<Type, string, object>>();
					attList.Add(new Triple<Type, string, object>(typeof(string), "Name", strCaption));
					attList.Add(new Triple<Type, string, object>(typeof(float), "DirX", aTag.value2.X));
					attList.Add(new Triple<Type, string, object>(typeof(float), "DirY", aTag.value2.Y));
					attList.Add(new Triple<Type, string, object>(typeof(float), "DirZ", aTag.value2.Z));

					// CoordinateZ keeps the height, so the written points are three-dimensional.
					Coordinate aPoint = new CoordinateZ(Convert.ToDouble(aTag.value1.Geo.X), Convert.ToDouble(aTag.value1.Geo.Y), Convert.ToDouble(aTag.value1.Geo.Z));
					locs.Add(GeometryFactory.Default.CreatePoint(aPoint));
					atts.Add(attList);
				}
			}

			// The file is written only when at least one point exists; with no waypoints an
			// existing file is left as it is.
			if (locs.Count > 0)
			{
				ShapeFile.WritePointShape(strFilename, locs, true, atts);
			}
		}

		/// <summary>
		/// Runs on the UI thread: it restores the saved multisample type and then reports success.
		/// </summary>
		private void OnRecordingFinished(object sender, EventArgs e)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new EventHandler(this.OnRecordingFinished), sender, e);
				return;
			}

			this._ctrlViewer.Runtime.MultiSampleType = this._MultiSampleTypeOld;
			TemplateMessageBox.ShowDialog(this, Resources.strSuccess, Resources.strRecordingFinished, SystemIcons.Information);
		}

		/// <summary>
		/// Marshals to the UI thread, then shows the exception the recorder service reported.
		/// </summary>
		private void OnRecorderException(object sender, Shared.Classes.EventArgs<Exception> e)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new EventHandler<Shared.Classes.EventArgs<Exception>>(this.OnRecorderException), sender, e);
				return;
			}

			TemplateMessageBox.ShowDialog(this, Resources.strError, e.Value, true);
		}

		/// <summary>
		/// Maps recorder states onto the UI. Paused only disables Record, shows the play image and
		/// gives input back to the viewer. Playing and Recording lock the option panels and viewer
		/// input. Recording also copies the actual video size from the service and blinds the
		/// viewer. Stopped unlocks everything.
		/// </summary>
		private void OnRecorderStatusChanged(object sender, Shared.Classes.EventArgs<RecorderService.RecorderStatus> e)
		{
			try
			{
				switch (e.Value)
				{
					case RecorderService.RecorderStatus.Paused:
						this._btnRecord.Enabled = false;
						this._btnPlay.Image = Resources.imgPlay16;
						this._lblStatus.Text = Resources.strRecorderPaused;
						this._ctrlViewer.InputEnabled = true;
						break;
					case RecorderService.RecorderStatus.Playing:
						this._npiRoute.ItemPanel.Enabled = false;
						this._npiMovement.ItemPanel.Enabled = false;
						this._npiLogos.ItemPanel.Enabled = false;
						this._npiIntroExtro.ItemPanel.Enabled = false;
						this._grpVideoSettings.Enabled = false;
						this._btnRecord.Enabled = false;
						this._btnPlay.Image = Resources.imgPause16;
						this._lblStatus.Text = Resources.strRecorderPlaying;
						this._ctrlViewer.InputEnabled = false;
						break;
					case RecorderService.RecorderStatus.Recording:
						this._npiRoute.ItemPanel.Enabled = false;
						this._npiMovement.ItemPanel.Enabled = false;
						this._npiLogos.ItemPanel.Enabled = false;
						this._npiIntroExtro.ItemPanel.Enabled = false;
						this._grpVideoSettings.Enabled = false;

						// The size the service records with is stored in the settings, so the next
						// Settings read keeps it.
						this._settings.VideoWidth = this._svcRecorder.VideoWidth;
						this._settings.VideoHeight = this._svcRecorder.VideoHeight;
						this._ctrlViewer.SetBlindMode(true, Resources.strRecordingInProgress);

						this._btnPlay.Enabled = false;
						this._btnRecord.Enabled = false;
						this._lblStatus.Text = Resources.strRecorderRecording;
						this._ctrlViewer.InputEnabled = false;
						break;
					case RecorderService.RecorderStatus.Stopped:
						this._npiRoute.ItemPanel.Enabled = true;
						this._npiMovement.ItemPanel.Enabled = true;
						this._npiLogos.ItemPanel.Enabled = true;
						this._npiIntroExtro.ItemPanel.Enabled = true;
						this._grpVideoSettings.Enabled = true;

						this._btnPlay.Image = Resources.imgPlay16;
						this._btnPlay.Enabled = true;
						this._btnRecord.Enabled = true;
						this._lblStatus.Text = Resources.strRecorderStopped;
						this._ctrlViewer.SetBlindMode(false, "");
						this._ctrlViewer.InputEnabled = true;
						break;
				}
			}
			catch (Exception ex)
			{
				LogManager.GetLogger(this.GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
			}
		}

		/// <summary>
		/// Sets the progress bar in thousandths of the total: frame 250 of 1000 overall frames
		/// gives 250.
		/// </summary>
		private void OnFrameRendered(object sender, Shared.Classes.EventArgs<int> e)
		{
			try
			{
				float fltFrames = Convert.ToSingle(this._svcRecorder.OverallFrames);
				// A total of zero frames is skipped, which avoids dividing by zero.
				if (Math.Abs(fltFrames - default(float)) > float.Epsilon)
				{
					int aPos = Convert.ToInt32((Convert.ToSingle(e.Value) / fltFrames) * 1000);
					// A value above the progress bar's Maximum is ignored rather than assigned.
					if (aPos <= this._pbRecording.Maximum)
					{
						this._pbRecording.Value = aPos;
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.GetLogger(this.GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
			}
		}

		/// <summary>
		/// Returns null when no writer is selected.
		/// </summary>
		private VideoWriter GetSelectedVideoWriter()
		{
			return (MelnoNo.DesktopRuntime.Video.VideoWriter)this._comboWriter.SelectedItem;
		}

		/// <summary>
		/// Hides the route length, empties the grid and, if a recorder service exists, clears its
		/// waypoints and re-renders the view so the drawn route disappears. Errors are logged and
		/// shown.
		/// </summary>
		private void ClearWaypoints()
		{
			try
			{
				this._lblLength.Text = "";
				this._lblRouteLength.Visible = false;
				this._gvWaypoints.Rows.Clear();
				if (this._svcRecorder != null)
				{
					this._svcRecorder.ClearWaypoints();
					this._ctrlViewer.Runtime.Render();
				}
			}
			catch (Exception ex)
			{
				LogManager.GetLogger(this.GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
			}
		}
	}
}
