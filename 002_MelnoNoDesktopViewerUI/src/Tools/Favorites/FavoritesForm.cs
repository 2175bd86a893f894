/*
 * Keeps a list of saved camera viewpoints for a loaded city model. Each viewpoint appears as a
 * marker billboard in the 3D view and as a row in a grid, and the user can add, rename, relocate,
 * remove, fly to, jump to, save, load and export them. The billboard created in OnModelLoaded
 * holds the data: each instance's Tag is a Pair of name and view direction. UpdateFavorites
 * rebuilds the grid from that billboard and sets each row's Tag to its instance, so grid handlers
 * read the instance back from the row, change the billboard, then call UpdateFavorites and render.
 * Favorites persist as a point shapefile with name and direction attributes and can be exported as
 * an HTML page of links.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Windows.Forms;
using MelnoNo.DesktopViewer.UI.General;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Billboards;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Services;
using static MelnoNo.BasicRuntime.Services.HighlightingService;
using CityViewer.XML.Tools;
using log4net;
using MapTools;
using NetTopologySuite.Geometries;
using SevenZip;
using Shared.Classes;
using Shared.FeedbackClient;
using Shared.UI.Forms;
using SlimMath;

namespace MelnoNo.DesktopViewer.UI.Tools.Favorites
{
	[System.Runtime.InteropServices.ComVisible(false)]
	internal class FavoritesForm : TemplateToolWindow
	{

		#region  Attributes

		/// <summary>
		/// Marker billboard with one instance per favorite, each Tag a Pair of name and view
		/// direction. It is null before a model is loaded, after the model is closed, or when setup
		/// stopped early. In that case DeserializeContents and SaveFavorites return early and
		/// InitializeUi disables the window.
		/// </summary>
		private Billboard              _bbFavorites;
		/// <summary>
		/// Highlighting context that owns the billboard; OnModelClosed disposes it only after the
		/// billboard has been removed from it.
		/// </summary>
		private HighlightingContext    _highlightingContext;
		/// <summary>
		/// Tool settings; ShowMarkers drives both the checkbox and the billboard's visibility.
		/// </summary>
		private FavoritesSettings      _settings;
        /// <summary>
        /// Stays null when the model offers no flight service; the grid double-click and Return
        /// handlers test for that.
        /// </summary>
        private FlightService          _svcFlight;
        /// <summary>
        /// Status-strip label whose image and tooltip show whether the feature is unlocked, which
        /// InitializeUi decides by whether a billboard exists.
        /// </summary>
        private readonly ToolStripLabel _tslFavorites;
        private HighlightingService _svcHighlighting;
        private IContainer components;
		private FlowLayoutPanel _floButtons;
		private Button _btnAdd;
        private Button _btnRemove;
        private Button _btnClear;
        private Button _btnRelocate;
        private Button _btnSave;
        private Button _btnLoad;
        private Button _btnExportDirectory;
		private DataGridView _gvFavorites;
       
        private CheckBox _checkDisplayViewpoints;
		private ToolTip _ttRelocate;
		private ToolTip _ttButtons;
		/// <summary>
		/// Its Tag carries the grid row last right-clicked, which the Navigate and Jump menu
		/// handlers read back.
		/// </summary>
		private ContextMenuStrip _cmViewpoint;
		private ToolStripMenuItem _itemNavigate;
		private ToolStripMenuItem _itemJump;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem _itemRemove;
		private DataGridViewTextBoxColumn _colId;
		private DataGridViewTextBoxColumn _colCaption;
        #endregion


        protected internal override ToolSettings Settings
        {
            // The checkbox state is copied into the settings only once the window handle exists;
            // before that the stored ShowMarkers value is returned as it stands.
            get
            {
                if ( IsHandleCreated )
                {
                    _settings.ShowMarkers = _checkDisplayViewpoints.Checked;
                }
                return _settings;

            }
            set
            {

                // The as cast yields null for any settings object of another type.
                _settings = value as FavoritesSettings;
                SetCheckDirtyingSettings(_settings);
            }
        }

		#region  Construction
		/// <summary>
		/// Controls are built first, then the settings keyed by this type's full name. The lock
		/// label goes at index 0 of the inherited status strip so it shows first, starting with the
		/// locked image until InitializeUi finds a billboard.
		/// </summary>
		public FavoritesForm(CityViewerControl ctrlViewer) : base(ctrlViewer, ToolCategory.Presentation, null, null)
		{
			InitializeComponent();

			_settings = new FavoritesSettings(GetType().FullName);
			_tslFavorites = new ToolStripLabel(Properties.Resources.strLabelFavorites, Properties.Resources.imgLock16);
			this._stripStatus.Items.Insert(0, _tslFavorites);
		}
		#endregion


		#region  Private methods

		/// <summary>
		/// Empties both the grid and the billboard, then re-renders so the markers vanish from the
		/// view. When rows were present, the grid's RowsRemoved handler disables the buttons that
		/// need rows.
		/// </summary>
		private void ClearFavorites()
		{
			_gvFavorites.Rows.Clear();
			if(_bbFavorites != null)
				_bbFavorites.ClearInstances();
			this._ctrlViewer.Runtime.Render();
		}
		/// <summary>
		/// Rebuilds the grid from the billboard instead of patching it, so every add, remove and
		/// relocate ends here. Row numbers are display-only: the row at index 0 shows 1 and the row
		/// at index 2 shows 3. Each row's Tag is its instance, linking the row back to the marker.
		/// </summary>
		private void UpdateFavorites()
		{
			_gvFavorites.SuspendLayout();
			try
			{
				_gvFavorites.Rows.Clear();
				if (_bbFavorites != null)
				{
					foreach (Billboard.BillboardInstance bi in _bbFavorites.Instances)
					{
						var data = (Pair<string, Vector3>)bi.Tag;
						int i = _gvFavorites.Rows.Add(1);
						_gvFavorites.Rows[i].Cells[0].Value = i + 1;
						_gvFavorites.Rows[i].Cells[1].Value = data.value1;
						_gvFavorites.Rows[i].Tag = bi;
					}
				}
			}
			catch (System.Exception ex)
			{
				LogManager.GetLogger(GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
			}
			// Placed after the catch so the grid is laid out again even when a tag cast failed
			// part way through.
			_gvFavorites.ResumeLayout(true);
		}
		#endregion
		#region Overrides
		/// <summary>
		/// Runs the base first, then restores the checkbox from the settings. While a model is
		/// loaded, the window is enabled and the lock image shown open only if the billboard
		/// exists.
		/// </summary>
		protected override void InitializeUi()
		{
			base.InitializeUi();
			try
			{
				_checkDisplayViewpoints.Checked = _settings.ShowMarkers;
				if (_ctrlViewer.Runtime.IsModelLoaded)
				{
					this.Enabled = _bbFavorites != null;
					UpdateFavorites();
					_tslFavorites.Image = _bbFavorites != null ? Properties.Resources.imgLockOpen16 : Properties.Resources.imgLock16;
					_tslFavorites.ToolTipText = _bbFavorites != null ? Properties.Resources.strFeatureUnlocked : Properties.Resources.strFeatureLocked;
				}
			}
			catch (System.Exception ex)
			{
				LogManager.GetLogger(GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
			}
		}
		protected override void ResetUi()
		{
			try
			{
				// Clearing fires RowsRemoved, which sets button states from the row count; the
				// explicit assignments that follow override those states.
				ClearFavorites();
				_btnClear.Enabled = _btnAdd.Enabled = _btnRemove.Enabled = true;
				_btnRelocate.Enabled = _btnSave.Enabled = _btnExportDirectory.Enabled = _btnRemove.Enabled = false;
				_tslFavorites.Image = Properties.Resources.imgLock16;
				_tslFavorites.ToolTipText = null;
			}
			catch (System.Exception ex)
			{
				LogManager.GetLogger(GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
				return;
			}
			finally
			{
				// The base reset runs in finally, so it happens even after an error was reported.
				base.ResetUi();
			}
		}
        /// <summary>
        /// A project save writes favorites.shp into the project folder with no dialog. Otherwise
        /// the user picks a file, and cancelling returns Cancel without writing. Errors from
        /// SaveFavorites are not caught here and reach the caller, including the Save button
        /// handler.
        /// </summary>
        protected internal override DialogResult SaveSettings(bool bSavingProject)
		{
			DialogResult result = DialogResult.OK;
			string filename;
			if (bSavingProject)
			{
				filename = Path.Combine(GetProjectPath(false), "favorites.shp");
			}
			else
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.Filter = Properties.Resources.strShapeFileFilter;
				saveFileDialog.DefaultExt = ".shp";
				if (saveFileDialog.ShowDialog(this) != DialogResult.OK)
					return DialogResult.Cancel;
				filename = saveFileDialog.FileName;
			}
			SaveFavorites(filename);
			return result;
		}
        /// <summary>
        /// Order matters: the highlighting context must exist before the billboard is added to it.
        /// The billboard must exist before DeserializeContents, which returns at once without it. A
        /// NotSupportedException stops setup where it was thrown; any other error is logged and
        /// shown. The base handler runs in finally, so every path reaches it.
        /// </summary>
        protected override void OnModelLoaded( object sender, Shared.Classes.EventArgs<CityModel> e )
        {
            try
            {
                try
                {
                    _svcHighlighting = e.Value.ServiceManager.ActivateService<HighlightingService>();
                    _highlightingContext = _svcHighlighting.GetContext("Favorites");
                    // The marker image is an embedded resource named after this type's namespace;
                    // the stream is closed once AddBillboard returns.
                    using ( Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream( GetType().Namespace + ".favorite.png" ) )
                    {
                        _bbFavorites = _highlightingContext.AddBillboard("FavoriteMarker", stream);
                        // Initial visibility follows the stored setting.
                        _bbFavorites.Visible = _settings.ShowMarkers;
                    }
                    // The flight service may be missing; the double-click and Return key handlers
                    // check for this, but the Navigate menu handler does not.
                    _svcFlight = e.Value.ServiceManager.TryActivateService<FlightService>();
                    // load existing assets
                    if ( !TemplateToolWindow.Project.IsDefault )
                        DeserializeContents( Path.Combine( GetProjectPath( false ), "favorites.shp" ) );

                }
                catch ( NotSupportedException )
                {
                    // the model is not yet supported.
                }
            }
            catch ( Exception ex )
            {
                if ( System.Diagnostics.Debugger.IsAttached )
                    System.Diagnostics.Debugger.Break();
                LogManager.GetLogger( GetType() ).Error( ex.Message, ex );
                TemplateMessageBox.ShowDialog( this, Properties.Resources.strError, ex, true );
            }
            finally
            {
                base.OnModelLoaded( sender, e );
            }
        }
		/// <summary>
		/// Tears down in the reverse order of OnModelLoaded: the billboard leaves its context, the
		/// context is disposed, then the service references are dropped, so a later model load
		/// starts from nulls. Errors here are only logged, not shown.
		/// </summary>
		protected override void OnModelClosed(object sender, EventArgs e)
		{
			base.OnModelClosed(sender, e);
			try
			{
				if ( _svcHighlighting != null )
				{
					if ( _highlightingContext != null )
					{
						if ( _bbFavorites != null )
						{
							_highlightingContext.RemoveBillboard(_bbFavorites);
							_bbFavorites = null;
						}
						_highlightingContext.Dispose();
						_highlightingContext = null;
					}
					_svcHighlighting = null;
				}
				_svcFlight = null;
			}
			catch (System.Exception ex)
			{
				if (System.Diagnostics.Debugger.IsAttached)
					System.Diagnostics.Debugger.Break();
				LogManager.GetLogger(GetType()).Error(ex.Message, ex);
			}
		}
		#endregion
		#region Data I/O
		/// <summary>
		/// Appends every record of the file to the billboard without clearing it, so loading merges
		/// with the favorites already present. The attribute table must have exactly four columns,
		/// a string followed by three doubles, and the shapes must be points. Otherwise an input
		/// error is thrown before any record is added. A missing file or missing billboard is
		/// ignored silently.
		/// </summary>
		void DeserializeContents(string strFilename)
		{
			if (_bbFavorites == null)
				return;

			if (!File.Exists(strFilename))
				return;

			using (var shpFile = new ShapeFile(strFilename))
			{
				var cols = shpFile.GetAllColumns();
				if (cols.Count != 4 ||
					cols[0].value2 != ShapeLib.DBFFieldType.FTString ||
					cols[1].value2 != ShapeLib.DBFFieldType.FTDouble ||
					cols[2].value2 != ShapeLib.DBFFieldType.FTDouble ||
					cols[3].value2 != ShapeLib.DBFFieldType.FTDouble ||
					shpFile.GetShapeType() != ShapeFile.ShapeType.Point)
					throw new System.Exception(Properties.Resources.strInputError);

				for (int i = 0; i < shpFile.RecordCount; i++)
				{
					double[] x, y, z;
					int[] firstIndexOfPart;
					// Only the first vertex, x[0], y[0] and z[0], is used as the viewpoint
					// position.
					shpFile.GetGeomCoordinates(i, out x, out y, out z, out firstIndexOfPart);
					//1st Attribute Value is the Name
					string name = shpFile.GetValue(i, 0) as string;
					//2nd, 3rd and 4th are the viewpoint
					double dirX = (double)shpFile.GetValue(i, 1);
					double dirY = (double)shpFile.GetValue(i, 2);
					double dirZ = (double)shpFile.GetValue(i, 3);

					var pos = new Shared.Classes.Location(x[0], y[0], z[0]);
					// Directions are narrowed to float to fit Vector3.
					var dir = new  Vector3(Convert.ToSingle(dirX), Convert.ToSingle(dirY), Convert.ToSingle(dirZ));

					_bbFavorites.AddInstance(pos, new Pair<string, Vector3>(name, dir));
				}
			} // using
		}
		/// <summary>
		/// A plain merge into the current set; the caller refreshes the grid afterwards.
		/// </summary>
		void LoadFavorites(string strFilename)
		{
			// merge with new data
			DeserializeContents(strFilename);
		}
		/// <summary>
		/// Builds one 3D point and one attribute row (Name, DirX, DirY, DirZ) per billboard
		/// instance, in instance order, and writes them all in one call. With no instances no file
		/// is written, yet Dirty is still cleared.
		/// </summary>
		void SaveFavorites(string strFilename)
		{
			if (_bbFavorites == null)
				return;

			var ptList = new System.Collections.Generic.List<IPoint>();
			var attributes = new System.Collections.Generic.List<System.Collections.Generic.IList<Triple<Type, string, object>>>();
			foreach (Billboard.BillboardInstance bi in _bbFavorites.Instances)
			{
				Pair<string,Vector3> data = (Pair<string, Vector3>)bi.Tag;
				string name = data.value1;
				System.Collections.Generic.IList<Triple<Type, string, object>> cols = new System.Collections.Generic.List<Triple<Type, string, object>>();
				cols.Add(new Triple<Type, string, object>(typeof(string), "Name", name));
				cols.Add(new Triple<Type, string, object>(typeof(float), "DirX", data.value2.X));
				cols.Add(new Triple<Type, string, object>(typeof(float), "DirY", data.value2.Y));
				cols.Add(new Triple<Type, string, object>(typeof(float), "DirZ", data.value2.Z));
				// The position comes from the instance's Geo coordinates, the same values
				// ExportFavorites puts into its links.
				var coord = new CoordinateZ(Convert.ToDouble(bi.Position.Geo.X), 
											Convert.ToDouble(bi.Position.Geo.Y),
											Convert.ToDouble(bi.Position.Geo.Z));

				ptList.Add(NetTopologySuite.Geometries.GeometryFactory.Default.CreatePoint(coord));
				attributes.Add(cols);
			}

			if (ptList.Count > 0)
				ShapeFile.WritePointShape(strFilename, ptList, true, attributes);
			Dirty = false;
		}

		/// <summary>
		/// Writes an HTML page with one link per grid row, in grid order, after unpacking the
		/// page's support files from an embedded archive into the same folder. Rows without an
		/// instance are skipped, and an empty name falls back to a default caption.
		/// </summary>
		void ExportFavorites(string strFilename)
		{
            var strBuilder = new StringBuilder();
            foreach (DataGridViewRow row in _gvFavorites.Rows)
            {
                var bi = (Billboard.BillboardInstance)row.Tag;
                if (bi == null)
                    continue;

                var strName = row.Cells[1].Value as string;
                if (string.IsNullOrEmpty(strName))
                    strName = Properties.Resources.strNoNameWaypoint;
                
                var _location = bi.Position;
                var data = (Pair<string,Vector3>)bi.Tag;
                // The model URL is HTML-encoded and its spaces become %20. Position and direction
                // are rounded to three decimals with the invariant culture, so a position of
                // (1234.56789, 10.5, 0) becomes pos=1234.568,10.5,0 under any system locale.
                var url = "cityviewer:" + HttpUtility.HtmlEncode(_ctrlViewer.Runtime.Model.Url).Replace(" ", "%20");
                url += "?pos=" + Math.Round(_location.Geo.X, 3).ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + "," + Math.Round(_location.Geo.Y, 3).ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + "," + Math.Round(_location.Geo.Z, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
                url += "&dir=" + Math.Round(data.value2.X, 3).ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + "," + Math.Round(data.value2.Y, 3).ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + "," + Math.Round(data.value2.Z, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
                var strCaption = "<a href=\"" + url + "\">" + HttpUtility.HtmlEncode(strName) + "</a>";
                // Each link is followed by two line breaks.
                strBuilder.AppendLine(strCaption + "<br /><br />");
            }

			// The archive is extracted into the target file's directory before the page itself is
			// written.
			using (Stream resource = EmbeddedResources.ResourceManager.GetBinaryResourceStream("fav_template.7z"))
				using (var sze = new SevenZipExtractor(resource))
						sze.ExtractArchive(Path.GetDirectoryName(strFilename));

            string strFileContent = EmbeddedResources.ResourceManager.GetTextResource("favorites.html");
			// The template text is used as a composite format string that receives the model name
			// twice and then the link list, so any literal braces in it must be doubled or Format
			// throws.
			strFileContent = String.Format(System.Globalization.CultureInfo.InvariantCulture, strFileContent,
                HttpUtility.HtmlEncode(_ctrlViewer.Runtime.Model.ModelName),
                HttpUtility.HtmlEncode(_ctrlViewer.Runtime.Model.ModelName), strBuilder.ToString());

			// This StreamWriter constructor overwrites an existing file at that path.
			using (var sw = new StreamWriter(strFilename))
				sw.Write(strFileContent);
		}
		#endregion
		#region  UI elements event-handlers
		/// <summary>
		/// A left double-click on a data row flies to that favorite with its stored direction.
		/// Header clicks, which have row index -1, and a missing flight service are ignored.
		/// </summary>
		private void OnFavoriteCellDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			try
			{
				if (e.Button != MouseButtons.Left || _svcFlight == null || e.RowIndex < 0)
					return;

				var bi = (Billboard.BillboardInstance)_gvFavorites.Rows[e.RowIndex].Tag;
				if ( bi != null )
					_svcFlight.NavigateTo(bi.Position, ((Pair<string,Vector3>)bi.Tag).value2);
			}
			catch (System.Exception ex)
			{
				LogManager.GetLogger(GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
			}
		}
		/// <summary>
		/// A right-click selects the clicked row; with MultiSelect off, SelectedRows[0] is that
		/// row. The row is parked in the menu's Tag for the menu handlers before the menu opens at
		/// the mouse.
		/// </summary>
		private void OnFavoriteCellClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			try
			{
				if (e.Button == MouseButtons.Right && e.RowIndex >= 0)
				{
					_gvFavorites.Rows[e.RowIndex].Selected = true;
					_cmViewpoint.Tag = _gvFavorites.SelectedRows[0];
					_cmViewpoint.Show(Control.MousePosition);
				}
			}
			catch (System.Exception ex)
			{
				LogManager.GetLogger(GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
			}
		}
		/// <summary>
		/// Delete reuses the Remove button path; Return flies to the selected favorite the same way
		/// a double-click does.
		/// </summary>
		private void OnFavoriteGridKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
				OnRemoveBtnClick(sender, EventArgs.Empty);
			else if(e.KeyCode == Keys.Return && _svcFlight != null && _gvFavorites.SelectedRows.Count > 0)
			{
				var bi = (Billboard.BillboardInstance)_gvFavorites.SelectedRows[0].Tag;
				if ( bi != null )
					_svcFlight.NavigateTo(bi.Position, ((Pair<string,Vector3>)bi.Tag).value2);
			}
		}
		/// <summary>
		/// Relocate depends on the current row, and Remove depends on the selection.
		/// </summary>
		private void OnGridViewSelectionChanged(object sender, EventArgs e)
		{
			_btnRelocate.Enabled = _gvFavorites.CurrentRow != null;
			_btnRemove.Enabled = _gvFavorites.SelectedRows.Count > 0;
		}
		/// <summary>
		/// Fires when UpdateFavorites or ClearFavorites clears the grid as well as for real
		/// deletions, so the buttons that need rows switch off whenever the grid ends up empty.
		/// </summary>
		private void OnGridViewRowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
		{
			_btnRelocate.Enabled = _btnRemove.Enabled = _btnSave.Enabled = _btnClear.Enabled = _btnExportDirectory.Enabled = _gvFavorites.RowCount > 0;
		}
		/// <summary>
		/// Any added row enables Save, Clear and Export, so a rebuild in UpdateFavorites re-enables
		/// them right after its clear.
		/// </summary>
		private void OnGridViewRowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
		{
			_btnSave.Enabled = _btnClear.Enabled = _btnExportDirectory.Enabled = true;
		}
		/// <summary>
		/// Writes an edited caption back into the instance's Pair in place, so a later save or
		/// export uses the new name.
		/// </summary>
		private void OnFavoriteCellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			var bi = (Billboard.BillboardInstance)_gvFavorites.Rows[e.RowIndex].Tag;
			((Pair<string,Vector3>)bi.Tag).value1 = _gvFavorites.Rows[e.RowIndex].Cells[1].Value as string;
		}
		private void OnRemoveItemClick(object sender, EventArgs e)
		{
			OnRemoveBtnClick(sender, EventArgs.Empty);
		}
		/// <summary>
		/// Moves the camera straight to the favorite, without a flight, and re-renders.
		/// </summary>
		private void OnJumpItemClick(object sender, EventArgs e)
		{
			try
			{
				var row = (DataGridViewRow)_cmViewpoint.Tag;
				if (row == null)
					return;
				var bi = (Billboard.BillboardInstance)row.Tag;
				if ( bi != null )
				{
					_ctrlViewer.Runtime.Camera.Position = bi.Position;
					_ctrlViewer.Runtime.Camera.Direction = ((Pair<string,Vector3>)bi.Tag).value2;
					_ctrlViewer.Runtime.Render();
				}
			}
			catch (System.Exception ex)
			{
				LogManager.GetLogger(GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
			}
		}
		/// <summary>
		/// Flies to the favorite stored in the context menu's Tag.
		/// </summary>
		private void OnNavigateItemClick(object sender, EventArgs e)
		{
			try
			{
				var row = (DataGridViewRow)_cmViewpoint.Tag;
				if (row == null)
					return;
				var bi = (Billboard.BillboardInstance)row.Tag;
				if ( bi != null )
					_svcFlight.NavigateTo(bi.Position, ((Pair<string,Vector3>)bi.Tag).value2);
			}
			catch (System.Exception ex)
			{
				LogManager.GetLogger(GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
			}
		}
		/// <summary>
		/// Stores the current camera position and direction as a new favorite under the default
		/// unnamed caption, then rebuilds the grid and marks the tool dirty.
		/// </summary>
		private void OnAddBtnClick(object sender, EventArgs e)
		{
			try
			{
				_bbFavorites.AddInstance(_ctrlViewer.Runtime.Camera.Position, new Pair<string,Vector3>(Properties.Resources.strUnnamed, _ctrlViewer.Runtime.Camera.Direction));
				UpdateFavorites();
				Dirty = true;
				_ctrlViewer.Runtime.Render();
			}
			catch (System.Exception ex)
			{
				LogManager.GetLogger(GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
			}
		}
        /// <summary>
        /// A two-click toggle that uses the button's BackColor as its state. The first click locks
        /// the grid and the other buttons and shows the balloon tooltip while the user moves the
        /// camera. The second click replaces the selected favorite with one at the camera's current
        /// position and direction, keeping its name. Dirty is set on both clicks.
        /// </summary>
        private void OnRelocateBtnClick(object sender, EventArgs e)
		{
			if (_gvFavorites.CurrentRow != null)
			{
				if (_btnRelocate.BackColor == SystemColors.ButtonHighlight)
				{
					// Deactivate relocation mode
					_btnAdd.Enabled = _btnClear.Enabled = _btnRemove.Enabled = 
						_btnExportDirectory.Enabled = _btnSave.Enabled = true;
					_btnRelocate.BackColor = Color.Empty;
					_gvFavorites.Enabled = true;
					_ttRelocate.Active = false;

					Billboard.BillboardInstance bi =
						(Billboard.BillboardInstance)_gvFavorites.SelectedRows[0].Tag;
					if (bi != null)
					{
						string name = ((Pair<string,Vector3>)bi.Tag).value1;
						// The old instance is found by its position, not by reference.
						_bbFavorites.RemoveInstance(bi.Position);
						_bbFavorites.AddInstance(_ctrlViewer.Runtime.Camera.Position,
                            new Pair<string, Vector3>(name, _ctrlViewer.Runtime.Camera.Direction));
						UpdateFavorites();
					}
					_ctrlViewer.Runtime.Render();
				}
				else
				{
					// Activate relocation mode
					_btnAdd.Enabled = _btnClear.Enabled = _btnRemove.Enabled =
						_btnExportDirectory.Enabled = _btnSave.Enabled = false;
					_btnRelocate.BackColor = SystemColors.ButtonHighlight;
					_gvFavorites.Enabled = false;
					_ttRelocate.Active = true;
				}
				Dirty = true;
			}
		}
		/// <summary>
		/// Removes the selected favorite's instance by its position, then rebuilds the grid; with
		/// no selection nothing happens.
		/// </summary>
		private void OnRemoveBtnClick(object sender, EventArgs e)
		{
			try
			{
				if (_gvFavorites.SelectedRows.Count > 0)
				{
					var bi = (Billboard.BillboardInstance)_gvFavorites.SelectedRows[0].Tag;
                    if ( bi != null )
					    _bbFavorites.RemoveInstance( bi.Position );

					UpdateFavorites();
					Dirty = true;
					_ctrlViewer.Runtime.Render();
				}
			}
			catch (System.Exception ex)
			{
				LogManager.GetLogger(GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
			}
		}
		/// <summary>
		/// Asks first; only an explicit Yes clears, and a null or No result leaves everything as it
		/// is.
		/// </summary>
		private void OnClearBtnClick(object sender, EventArgs e)
		{
			try
			{
				DialogResult? res = TemplateMessageBox.ShowDialog(this, Properties.Resources.strRemoveViewpointsTitle, Properties.Resources.strRemoveViewpointsQuestion, SystemIcons.Question, MessageBoxButtons.YesNo);
				if (res == DialogResult.Yes)
				{
					ClearFavorites();
					Dirty = true;
				}
			}
			catch (System.Exception ex)
			{
				LogManager.GetLogger(GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
			}
		}
		/// <summary>
		/// Sets marker visibility directly; the settings take up the checkbox state the next time
		/// Settings is read.
		/// </summary>
		private void OnDisplayViewpointsCheckClick(object sender, EventArgs e)
		{
			try
			{
				_bbFavorites.Visible = _checkDisplayViewpoints.Checked;
				_ctrlViewer.Runtime.Render();
			}
			catch (System.Exception ex)
			{
				LogManager.GetLogger(GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
			}
		}
		/// <summary>
		/// When favorites exist the user is asked first, and only No cancels. The chosen file is
		/// then merged into the current set rather than replacing it.
		/// </summary>
		private void OnLoadBtnClick(object sender, EventArgs e)
		{
			try
			{
				if (_gvFavorites.Rows.Count > 0)
				{
					DialogResult? res = TemplateMessageBox.ShowDialog(this, Properties.Resources.strLoadViewpointsTitle, Properties.Resources.strLoadViewpointsQuestion, SystemIcons.Question, MessageBoxButtons.YesNo);
					if (res == DialogResult.No)
						return;
				}
				OpenFileDialog openFileDialog = new OpenFileDialog();
				openFileDialog.DefaultExt = "shp";
				openFileDialog.Filter = Properties.Resources.strShapeFileFilter;
				if (openFileDialog.ShowDialog(this) == DialogResult.OK)
				{
					LoadFavorites(openFileDialog.FileName);
					UpdateFavorites();
				}
			}
			catch (System.Exception ex)
			{
				LogManager.GetLogger(GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
			}
		}
		/// <summary>
		/// Passes false so SaveSettings lets the user pick the target file.
		/// </summary>
		private void OnSaveBtnClick(object sender, EventArgs e)
		{
            SaveSettings(false);
		}
		/// <summary>
		/// Does nothing while the grid is empty; otherwise the page goes to favorites.html in the
		/// chosen folder, and success is reported after it is written.
		/// </summary>
		private void OnExportBtnClick(object sender, EventArgs e)
		{
			try
			{
				if (_gvFavorites.Rows.Count > 0)
				{
					var folderDialog = new FolderSelectDialog();
					folderDialog.Description = Properties.Resources.strChooseExportDirectory;
					if (folderDialog.ShowDialog(this) == DialogResult.OK)
					{
						ExportFavorites(Path.Combine(folderDialog.SelectedPath, "favorites.html"));
						TemplateMessageBox.ShowDialog(this, Properties.Resources.strSuccess, Properties.Resources.strWaypointsSaved, System.Drawing.SystemIcons.Information, MessageBoxButtons.OK);
					}
				}
			}
			catch (System.Exception ex)
			{
				LogManager.GetLogger(GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
			}
		}
		#endregion

		#region Vom Designer generierter Code
		/// <summary>
		/// Bereinigen aller verwendeten Ressourcen.
		/// </summary>
		/// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
		protected override void  Dispose(bool disposing)
		{
			// The designer container owns both tooltips and the context menu, so it is disposed
			// before the base disposes the window.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Komponenten-Designer generierter Code

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FavoritesForm));
			this._floButtons = new FlowLayoutPanel();
			this._btnAdd = new Button();
			this._btnRemove = new Button();
			this._btnClear = new Button();
			this._btnRelocate = new Button();
			this._btnSave = new Button();
			this._btnLoad = new Button();
			this._btnExportDirectory = new Button();
			this._gvFavorites = new DataGridView();
			this._colId = new DataGridViewTextBoxColumn();
			this._colCaption = new DataGridViewTextBoxColumn();
			this._checkDisplayViewpoints = new CheckBox();
			this._ttButtons = new ToolTip(this.components);
			this._cmViewpoint = new ContextMenuStrip(this.components);
			this._itemNavigate = new ToolStripMenuItem();
			this._itemJump = new ToolStripMenuItem();
			this.toolStripMenuItem1 = new ToolStripSeparator();
			this._itemRemove = new ToolStripMenuItem();
			this._ttRelocate = new ToolTip(this.components);
			this._pnlContent.SuspendLayout();
			this._floButtons.SuspendLayout();
			((ISupportInitialize)(this._gvFavorites)).BeginInit();
			this._cmViewpoint.SuspendLayout();
			this.SuspendLayout();
			// 
			// _lblDescription
			// 
			resources.ApplyResources(this._lblDescription, "_lblDescription");
			this._hlpProvider.SetHelpKeyword(this._lblDescription, resources.GetString("_lblDescription.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._lblDescription, ((HelpNavigator)(resources.GetObject("_lblDescription.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._lblDescription, resources.GetString("_lblDescription.HelpString"));
			this._hlpProvider.SetShowHelp(this._lblDescription, ((Boolean)(resources.GetObject("_lblDescription.ShowHelp"))));
			this._ttRelocate.SetToolTip(this._lblDescription, resources.GetString("_lblDescription.ToolTip"));
			this._ttControls.SetToolTip(this._lblDescription, resources.GetString("_lblDescription.ToolTip1"));
			this._ttButtons.SetToolTip(this._lblDescription, resources.GetString("_lblDescription.ToolTip2"));
			// 
			// _lblTitle
			// 
			resources.ApplyResources(this._lblTitle, "_lblTitle");
			this._hlpProvider.SetHelpKeyword(this._lblTitle, resources.GetString("_lblTitle.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._lblTitle, ((HelpNavigator)(resources.GetObject("_lblTitle.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._lblTitle, resources.GetString("_lblTitle.HelpString"));
			this._hlpProvider.SetShowHelp(this._lblTitle, ((Boolean)(resources.GetObject("_lblTitle.ShowHelp"))));
			this._ttRelocate.SetToolTip(this._lblTitle, resources.GetString("_lblTitle.ToolTip"));
			this._ttControls.SetToolTip(this._lblTitle, resources.GetString("_lblTitle.ToolTip1"));
			this._ttButtons.SetToolTip(this._lblTitle, resources.GetString("_lblTitle.ToolTip2"));
			// 
			// _hlpProvider
			// 
			resources.ApplyResources(this._hlpProvider, "_hlpProvider");
			// 
			// _pnlContent
			// 
			resources.ApplyResources(this._pnlContent, "_pnlContent");
			this._pnlContent.Controls.Add(this._floButtons);
			this._pnlContent.Controls.Add(this._btnExportDirectory);
			this._pnlContent.Controls.Add(this._gvFavorites);
			this._pnlContent.Controls.Add(this._checkDisplayViewpoints);
			this._hlpProvider.SetHelpKeyword(this._pnlContent, resources.GetString("_pnlContent.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._pnlContent, ((HelpNavigator)(resources.GetObject("_pnlContent.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._pnlContent, resources.GetString("_pnlContent.HelpString"));
			this._hlpProvider.SetShowHelp(this._pnlContent, ((Boolean)(resources.GetObject("_pnlContent.ShowHelp"))));
			this._ttControls.SetToolTip(this._pnlContent, resources.GetString("_pnlContent.ToolTip"));
			this._ttButtons.SetToolTip(this._pnlContent, resources.GetString("_pnlContent.ToolTip1"));
			this._ttRelocate.SetToolTip(this._pnlContent, resources.GetString("_pnlContent.ToolTip2"));
			// 
			// _gvFavorites
			// 
			this._gvFavorites.CellEndEdit += new DataGridViewCellEventHandler(this.OnFavoriteCellEndEdit);
			this._gvFavorites.CellMouseClick += new DataGridViewCellMouseEventHandler(this.OnFavoriteCellClick);
			this._gvFavorites.CellMouseDoubleClick += new DataGridViewCellMouseEventHandler(this.OnFavoriteCellDoubleClick);
			this._gvFavorites.RowsAdded += new DataGridViewRowsAddedEventHandler(this.OnGridViewRowsAdded);
			this._gvFavorites.RowsRemoved += new DataGridViewRowsRemovedEventHandler(this.OnGridViewRowsRemoved);
			this._gvFavorites.SelectionChanged += new EventHandler(this.OnGridViewSelectionChanged);
			this._gvFavorites.KeyDown += new KeyEventHandler(this.OnFavoriteGridKeyDown);
			resources.ApplyResources(this._gvFavorites, "_gvFavorites");
			this._gvFavorites.AllowUserToAddRows = false;
			this._gvFavorites.AllowUserToDeleteRows = false;
			this._gvFavorites.AllowUserToResizeRows = false;
			this._gvFavorites.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this._gvFavorites.Columns.AddRange(new DataGridViewColumn[] {
            this._colId,
            this._colCaption});
			this._hlpProvider.SetHelpKeyword(this._gvFavorites, resources.GetString("_gvFavorites.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._gvFavorites, ((HelpNavigator)(resources.GetObject("_gvFavorites.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._gvFavorites, resources.GetString("_gvFavorites.HelpString"));
			this._gvFavorites.MultiSelect = false;
			this._gvFavorites.Name = "_gvFavorites";
			this._gvFavorites.RowHeadersVisible = false;
			this._gvFavorites.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this._gvFavorites.ShowCellErrors = false;
			this._gvFavorites.ShowEditingIcon = false;
			this._hlpProvider.SetShowHelp(this._gvFavorites, ((Boolean)(resources.GetObject("_gvFavorites.ShowHelp"))));
			this._gvFavorites.ShowRowErrors = false;
			this._ttRelocate.SetToolTip(this._gvFavorites, resources.GetString("_gvFavorites.ToolTip"));
			this._ttButtons.SetToolTip(this._gvFavorites, resources.GetString("_gvFavorites.ToolTip1"));
			this._ttControls.SetToolTip(this._gvFavorites, resources.GetString("_gvFavorites.ToolTip2"));
			// 
			// _floButtons
			// 
			resources.ApplyResources(this._floButtons, "_floButtons");
			this._floButtons.Controls.Add(this._btnAdd);
			this._floButtons.Controls.Add(this._btnRemove);
			this._floButtons.Controls.Add(this._btnClear);
			this._floButtons.Controls.Add(this._btnRelocate);
			this._floButtons.Controls.Add(this._btnSave);
			this._floButtons.Controls.Add(this._btnLoad);
			this._hlpProvider.SetHelpKeyword(this._floButtons, resources.GetString("_floButtons.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._floButtons, ((HelpNavigator)(resources.GetObject("_floButtons.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._floButtons, resources.GetString("_floButtons.HelpString"));
			this._floButtons.Name = "_floButtons";
			this._hlpProvider.SetShowHelp(this._floButtons, ((Boolean)(resources.GetObject("_floButtons.ShowHelp"))));
			this._ttButtons.SetToolTip(this._floButtons, resources.GetString("_floButtons.ToolTip"));
			this._ttRelocate.SetToolTip(this._floButtons, resources.GetString("_floButtons.ToolTip1"));
			this._ttControls.SetToolTip(this._floButtons, resources.GetString("_floButtons.ToolTip2"));
			// 
			// _btnAdd
			// 
			resources.ApplyResources(this._btnAdd, "_btnAdd");
			this._hlpProvider.SetHelpKeyword(this._btnAdd, resources.GetString("_btnAdd.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._btnAdd, ((HelpNavigator)(resources.GetObject("_btnAdd.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._btnAdd, resources.GetString("_btnAdd.HelpString"));
			this._btnAdd.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigatePlus16;
			this._btnAdd.Name = "_btnAdd";
			this._hlpProvider.SetShowHelp(this._btnAdd, ((Boolean)(resources.GetObject("_btnAdd.ShowHelp"))));
			this._ttControls.SetToolTip(this._btnAdd, resources.GetString("_btnAdd.ToolTip"));
			this._ttRelocate.SetToolTip(this._btnAdd, resources.GetString("_btnAdd.ToolTip1"));
			this._ttButtons.SetToolTip(this._btnAdd, resources.GetString("_btnAdd.ToolTip2"));
			this._btnAdd.UseVisualStyleBackColor = true;
			this._btnAdd.Click += new EventHandler(this.OnAddBtnClick);
			// 
			// _btnRemove
			// 
			resources.ApplyResources(this._btnRemove, "_btnRemove");
			this._hlpProvider.SetHelpKeyword(this._btnRemove, resources.GetString("_btnRemove.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._btnRemove, ((HelpNavigator)(resources.GetObject("_btnRemove.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._btnRemove, resources.GetString("_btnRemove.HelpString"));
			this._btnRemove.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigateMinus16;
			this._btnRemove.Name = "_btnRemove";
			this._hlpProvider.SetShowHelp(this._btnRemove, ((Boolean)(resources.GetObject("_btnRemove.ShowHelp"))));
			this._ttControls.SetToolTip(this._btnRemove, resources.GetString("_btnRemove.ToolTip"));
			this._ttRelocate.SetToolTip(this._btnRemove, resources.GetString("_btnRemove.ToolTip1"));
			this._ttButtons.SetToolTip(this._btnRemove, resources.GetString("_btnRemove.ToolTip2"));
			this._btnRemove.UseVisualStyleBackColor = true;
			this._btnRemove.Click += new EventHandler(this.OnRemoveBtnClick);
			// 
			// _btnClear
			// 
			resources.ApplyResources(this._btnClear, "_btnClear");
			this._hlpProvider.SetHelpKeyword(this._btnClear, resources.GetString("_btnClear.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._btnClear, ((HelpNavigator)(resources.GetObject("_btnClear.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._btnClear, resources.GetString("_btnClear.HelpString"));
			this._btnClear.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigateCross16;
			this._btnClear.Name = "_btnClear";
			this._hlpProvider.SetShowHelp(this._btnClear, ((Boolean)(resources.GetObject("_btnClear.ShowHelp"))));
			this._ttControls.SetToolTip(this._btnClear, resources.GetString("_btnClear.ToolTip"));
			this._ttRelocate.SetToolTip(this._btnClear, resources.GetString("_btnClear.ToolTip1"));
			this._ttButtons.SetToolTip(this._btnClear, resources.GetString("_btnClear.ToolTip2"));
			this._btnClear.UseVisualStyleBackColor = true;
			this._btnClear.Click += new EventHandler(this.OnClearBtnClick);
			// 
			// _btnRelocate
			// 
			resources.ApplyResources(this._btnRelocate, "_btnRelocate");
			this._hlpProvider.SetHelpKeyword(this._btnRelocate, resources.GetString("_btnRelocate.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._btnRelocate, ((HelpNavigator)(resources.GetObject("_btnRelocate.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._btnRelocate, resources.GetString("_btnRelocate.HelpString"));
			this._btnRelocate.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgFlagBlue16;
			this._btnRelocate.Name = "_btnRelocate";
			this._hlpProvider.SetShowHelp(this._btnRelocate, ((Boolean)(resources.GetObject("_btnRelocate.ShowHelp"))));
			this._ttControls.SetToolTip(this._btnRelocate, resources.GetString("_btnRelocate.ToolTip"));
			this._ttRelocate.SetToolTip(this._btnRelocate, resources.GetString("_btnRelocate.ToolTip1"));
			this._ttButtons.SetToolTip(this._btnRelocate, resources.GetString("_btnRelocate.ToolTip2"));
			this._btnRelocate.UseVisualStyleBackColor = true;
			this._btnRelocate.Click += new EventHandler(this.OnRelocateBtnClick);
			// 
			// _btnSave
			// 
			resources.ApplyResources(this._btnSave, "_btnSave");
			this._hlpProvider.SetHelpKeyword(this._btnSave, resources.GetString("_btnSave.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._btnSave, ((HelpNavigator)(resources.GetObject("_btnSave.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._btnSave, resources.GetString("_btnSave.HelpString"));
			this._btnSave.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgSave16;
			this._btnSave.Name = "_btnSave";
			this._hlpProvider.SetShowHelp(this._btnSave, ((Boolean)(resources.GetObject("_btnSave.ShowHelp"))));
			this._ttControls.SetToolTip(this._btnSave, resources.GetString("_btnSave.ToolTip"));
			this._ttRelocate.SetToolTip(this._btnSave, resources.GetString("_btnSave.ToolTip1"));
			this._ttButtons.SetToolTip(this._btnSave, resources.GetString("_btnSave.ToolTip2"));
			this._btnSave.UseVisualStyleBackColor = true;
			this._btnSave.Click += new EventHandler(this.OnSaveBtnClick);
			// 
			// _btnLoad
			// 
			resources.ApplyResources(this._btnLoad, "_btnLoad");
			this._hlpProvider.SetHelpKeyword(this._btnLoad, resources.GetString("_btnLoad.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._btnLoad, ((HelpNavigator)(resources.GetObject("_btnLoad.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._btnLoad, resources.GetString("_btnLoad.HelpString"));
			this._btnLoad.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgLoad16;
			this._btnLoad.Name = "_btnLoad";
			this._hlpProvider.SetShowHelp(this._btnLoad, ((Boolean)(resources.GetObject("_btnLoad.ShowHelp"))));
			this._ttControls.SetToolTip(this._btnLoad, resources.GetString("_btnLoad.ToolTip"));
			this._ttRelocate.SetToolTip(this._btnLoad, resources.GetString("_btnLoad.ToolTip1"));
			this._ttButtons.SetToolTip(this._btnLoad, resources.GetString("_btnLoad.ToolTip2"));
			this._btnLoad.UseVisualStyleBackColor = true;
			this._btnLoad.Click += new EventHandler(this.OnLoadBtnClick);
			// 
			// _btnExportDirectory
			// 
			resources.ApplyResources(this._btnExportDirectory, "_btnExportDirectory");
			this._hlpProvider.SetHelpKeyword(this._btnExportDirectory, resources.GetString("_btnExportDirectory.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._btnExportDirectory, ((HelpNavigator)(resources.GetObject("_btnExportDirectory.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._btnExportDirectory, resources.GetString("_btnExportDirectory.HelpString"));
			this._btnExportDirectory.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgTextRich16;
			this._btnExportDirectory.Name = "_btnExportDirectory";
			this._hlpProvider.SetShowHelp(this._btnExportDirectory, ((Boolean)(resources.GetObject("_btnExportDirectory.ShowHelp"))));
			this._ttButtons.SetToolTip(this._btnExportDirectory, resources.GetString("_btnExportDirectory.ToolTip"));
			this._ttRelocate.SetToolTip(this._btnExportDirectory, resources.GetString("_btnExportDirectory.ToolTip1"));
			this._ttControls.SetToolTip(this._btnExportDirectory, resources.GetString("_btnExportDirectory.ToolTip2"));
			this._btnExportDirectory.UseVisualStyleBackColor = true;
			this._btnExportDirectory.Click += new EventHandler(this.OnExportBtnClick);
			// 
			// _colId
			// 
			resources.ApplyResources(this._colId, "_colId");
			this._colId.Name = "_colId";
			this._colId.ReadOnly = true;
			this._colId.SortMode = DataGridViewColumnSortMode.NotSortable;
			// 
			// _colCaption
			// 
			this._colCaption.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(this._colCaption, "_colCaption");
			this._colCaption.Name = "_colCaption";
			this._colCaption.SortMode = DataGridViewColumnSortMode.NotSortable;
			// 
			// _checkDisplayViewpoints
			// 
			resources.ApplyResources(this._checkDisplayViewpoints, "_checkDisplayViewpoints");
			this._hlpProvider.SetHelpKeyword(this._checkDisplayViewpoints, resources.GetString("_checkDisplayViewpoints.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._checkDisplayViewpoints, ((HelpNavigator)(resources.GetObject("_checkDisplayViewpoints.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._checkDisplayViewpoints, resources.GetString("_checkDisplayViewpoints.HelpString"));
			this._checkDisplayViewpoints.Name = "_checkDisplayViewpoints";
			this._hlpProvider.SetShowHelp(this._checkDisplayViewpoints, ((Boolean)(resources.GetObject("_checkDisplayViewpoints.ShowHelp"))));
			this._ttRelocate.SetToolTip(this._checkDisplayViewpoints, resources.GetString("_checkDisplayViewpoints.ToolTip"));
			this._ttButtons.SetToolTip(this._checkDisplayViewpoints, resources.GetString("_checkDisplayViewpoints.ToolTip1"));
			this._ttControls.SetToolTip(this._checkDisplayViewpoints, resources.GetString("_checkDisplayViewpoints.ToolTip2"));
			this._checkDisplayViewpoints.UseVisualStyleBackColor = true;
			this._checkDisplayViewpoints.Click += new EventHandler(this.OnDisplayViewpointsCheckClick);
			// 
			// _cmViewpoint
			// 
			resources.ApplyResources(this._cmViewpoint, "_cmViewpoint");
			this._hlpProvider.SetHelpKeyword(this._cmViewpoint, resources.GetString("_cmViewpoint.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._cmViewpoint, ((HelpNavigator)(resources.GetObject("_cmViewpoint.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._cmViewpoint, resources.GetString("_cmViewpoint.HelpString"));
			this._cmViewpoint.Items.AddRange(new ToolStripItem[] {
            this._itemNavigate,
            this._itemJump,
            this.toolStripMenuItem1,
            this._itemRemove});
			this._cmViewpoint.Name = "_cmViewpoint";
			this._hlpProvider.SetShowHelp(this._cmViewpoint, ((Boolean)(resources.GetObject("_cmViewpoint.ShowHelp"))));
			this._ttControls.SetToolTip(this._cmViewpoint, resources.GetString("_cmViewpoint.ToolTip"));
			this._ttButtons.SetToolTip(this._cmViewpoint, resources.GetString("_cmViewpoint.ToolTip1"));
			this._ttRelocate.SetToolTip(this._cmViewpoint, resources.GetString("_cmViewpoint.ToolTip2"));
			// 
			// _itemNavigate
			// 
			resources.ApplyResources(this._itemNavigate, "_itemNavigate");
			this._itemNavigate.Name = "_itemNavigate";
			this._itemNavigate.Click += new EventHandler(this.OnNavigateItemClick);
			// 
			// _itemJump
			// 
			resources.ApplyResources(this._itemJump, "_itemJump");
			this._itemJump.Name = "_itemJump";
			this._itemJump.Click += new EventHandler(this.OnJumpItemClick);
			// 
			// toolStripMenuItem1
			// 
			resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			// 
			// _itemRemove
			// 
			resources.ApplyResources(this._itemRemove, "_itemRemove");
			this._itemRemove.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigateMinus16;
			this._itemRemove.Name = "_itemRemove";
			this._itemRemove.Click += new EventHandler(this.OnRemoveItemClick);
			// 
			// _ttRelocate
			// 
			this._ttRelocate.Active = false;
			this._ttRelocate.IsBalloon = true;
			this._ttRelocate.ToolTipIcon = ToolTipIcon.Info;
			this._ttRelocate.ToolTipTitle = "Aktualisierung des Ansichtspunktes";
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.Description = "Laden/Speichern von Ansichtspunkten";
			this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this, ((HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
			this.Name = "FavoritesForm";
			this._hlpProvider.SetShowHelp(this, ((Boolean)(resources.GetObject("$this.ShowHelp"))));
			this._ttControls.SetToolTip(this, resources.GetString("$this.ToolTip"));
			this._ttRelocate.SetToolTip(this, resources.GetString("$this.ToolTip1"));
			this._ttButtons.SetToolTip(this, resources.GetString("$this.ToolTip2"));
			this.Controls.SetChildIndex(this._pnlContent, 0);
			this._pnlContent.ResumeLayout(false);
			this._pnlContent.PerformLayout();
			this._floButtons.ResumeLayout(false);
			((ISupportInitialize)(this._gvFavorites)).EndInit();
			this._cmViewpoint.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

        }

		#endregion

		#endregion
	}
}
