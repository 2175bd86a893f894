using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using log4net;
using Shared.Classes;
using Shared.UI.Forms;
using SlimMath;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.DesktopRuntime.Services;
using MelnoNo.DesktopRuntime.Video;
using CityViewer.XML;
using CityViewer.XML.Settings;
using CityViewer.XML.Tools;
using CityViewer.XML.Types;
using MessageBox = Shared.UI.Forms.TemplateMessageBox;

namespace MelnoNo.DesktopViewer.UI.Tools.Recorder
{
    /// <summary>	
    /// Fenster zum Konfigurieren des Videorekorders.
    /// </summary>	
    internal partial class RecorderForm : TemplateToolWindow
    {
        #region UPDATE SERVICE

        /// <summary>
        /// Rebuilds the service waypoint list from the grid rows in display order. Then it redraws,
        /// updates the length display and recomputes speed and time.
        /// </summary>
        private void UpdateServiceWaypoints()
        {
            try
            {
                // Liste der Waypoints erstellen
                List<Pair<Location, Vector3>> lstWaypoints = new List<Pair<Location, Vector3>>();

                // Einen Waypoint pro GridView-Row zur Liste hinzufügen
                foreach (DataGridViewRow dgvr in _gvWaypoints.Rows)
                {
                    // Rows without a tag are skipped, so the service only ever gets waypoints that
                    // carry a position and direction.
                    var gvt = (GridViewTag)dgvr.Tag;
                    if (gvt != null)
                        lstWaypoints.Add(gvt);
                }

                // Waypoints im Service setzen
                _svcRecorder.SetWaypoints(lstWaypoints);

                // Neu rendern
                _ctrlViewer.Runtime.Render();

                // Routenlänge anzeigen
                _lblLength.Text = _svcRecorder.RouteLengthMeter > 0
                                      ? _svcRecorder.RouteLengthMeter.ToString("#.##") + "m"
                                      : "";
                // The route-length caption is shown only when there is a length. That means at
                // least two distinct waypoints, since a single point yields 0 and an empty text.
                _lblRouteLength.Visible = !string.IsNullOrEmpty(_lblLength.Text);

                // Routenparameter anpassen
                UpdateRouteParameters();
            }
            catch (Exception e)
            {
                LogManager.GetLogger(GetType()).Error(e.Message, e);
                MessageBox.ShowDialog(this, Properties.Resources.strError, e, true);
            }
        }

        /// <summary>
        /// Passt die Routenparameter (Reisegeschwindigkeit und -zeit) an
        /// </summary>
        private void UpdateRouteParameters()
        {
            try
            {
                // Falls der RadioButton "Feste Reisegeschwindigkeit" ausgewählt ist,
                // Geschwindigkeit im Service setzen
                if (_rbFixedSpeed.Checked)
                    _svcRecorder.CameraSpeed = Convert.ToSingle(_udRouteSpeed.Value);
                else
                {
                    // Ansonsten aus geforderter Reisezeit Geschwindigkeit ausrechnen
                    // und im Service setzen

                    float fRouteLength = _svcRecorder.RouteLengthMeter;
                    // In fixed-time mode the wanted duration in seconds is read and turned into a
                    // speed. The service then works only with speed.
                    float fRouteTimeSeconds = Convert.ToSingle(_udRouteTime.Value);

                    // A route time of zero would divide by zero. In that case CameraSpeed keeps
                    // its previous value.
                    if (fRouteTimeSeconds != 0)
                    {
                        // Converts metres per second to km/h, so CameraSpeed is in km/h. Example:
                        // a 1800 m route over 60 s gives 1800 / 60 * 3.6 = 108 km/h.
                        float fRouteSpeedKmH = fRouteLength / fRouteTimeSeconds * 3.6f;

                        _svcRecorder.CameraSpeed = fRouteSpeedKmH;
                    }
                }

                // Navigationsinformationen im GUI aktualisieren und dabei verhindern,
                // dass Werte neu berechnet werden oder die Routenparameter neu angepasst werden
                _bCalcingRoute = true;

                // The service may hand back speed or length values outside the range of the
                // up-down controls. A failure here is swallowed, so the form stays usable and
                // _bCalcingRoute is still reset below.
                try
                {
                    // Writing back both values lets the control that was not edited show what the
                    // service derived. With _bCalcingRoute set, the ValueChanged handlers return
                    // early, which avoids an endless speed/time feedback loop.
                    _udRouteSpeed.SetValueSafe(Convert.ToDecimal(_svcRecorder.CameraSpeed));
                    _udRouteTime.SetValueSafe(Convert.ToDecimal(_svcRecorder.VideoLength));
                } catch (Exception) {
                    if (Debugger.IsAttached) Debugger.Break();
                }

                // This reset is not in a finally block. It relies on the inner try/catch above,
                // because an exception escaping between set and reset would leave every option
                // handler blocked.
                _bCalcingRoute = false;
            }
            catch (Exception e)
            {
                LogManager.GetLogger(GetType()).Error(e.Message, e);
                MessageBox.ShowDialog(this, Properties.Resources.strError, e, true);
            }
        }

        #endregion UPDATE SERVICE

        #region WAYPOINTS

        #region WAYPOINTS GUI

        /// <summary>
        /// Fügt die aktuelle Position am Ende der Wegbeschreibung ein
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnAddBtnClick(object sender, EventArgs e)
        {
            try
            {
                // Aktuelle Kameraposition auslesen
                Location pos = _ctrlViewer.Runtime.Camera.Position;
                Vector3 dir = _ctrlViewer.Runtime.Camera.Direction;
                var gridTag = new GridViewTag(pos, dir);

                // Prüfen, ob derselbe Wegpunkt dem letzten Wegpunkt entspricht
                if (_gvWaypoints.Rows.Count > 0)
                {
                    // The new waypoint is dropped if it equals the last one. Consecutive identical
                    // points would create a zero-length segment in the route.
                    Pair<Location, Vector3> lastpos = (GridViewTag) _gvWaypoints.Rows[_gvWaypoints.Rows.Count - 1].Tag;
                    if (gridTag == lastpos) return;
                }

                // Zeile mit aktueller Position anhängen
                int idx = _gvWaypoints.Rows.Add(1);
                // Column 0 holds the 1-based row number shown to the user, and column 2 the
                // geographic position. The Tag keeps the full position/direction pair for the
                // service.
                _gvWaypoints.Rows[idx].Cells[0].Value = (idx + 1);
                _gvWaypoints.Rows[idx].Cells[2].Value = pos.Geo;
                _gvWaypoints.Rows[idx].Tag = gridTag;

                // Liste im Service setzen
                UpdateServiceWaypoints();

                Dirty = true;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        private void OnAddAboveBtnClick(object sender, EventArgs e)
        {
            try
            {
                // Falls eine Zeile ausgewählt ist
                if (_gvWaypoints.SelectedRows.Count > 0)
                {
                    // The new row is inserted before the selected one, which therefore moves down
                    // to iPos + 1.
                    int iPos = _gvWaypoints.SelectedRows[0].Index;

                    // Aktuelle Kameraposition auslesen
                    Location pos = _ctrlViewer.Runtime.Camera.Position;
                    Vector3 dir = _ctrlViewer.Runtime.Camera.Direction;
                    var gridTag = new GridViewTag(pos, dir);

                    // Prüfen, ob derselbe Wegpunkt dem vorherigen Wegpunkt entspricht
                    if (iPos > 0)
                    {
                        // The new point is compared with both neighbours it will end up between:
                        // row iPos - 1 and the current row iPos, which becomes its successor.
                        Pair<Location, Vector3> lastpos = (GridViewTag) _gvWaypoints.Rows[iPos - 1].Tag;
                        if (gridTag == lastpos) return;
                    }
                    // Prüfen, ob derselbe Wegpunkt dem folgenden Wegpunkt entspricht
                    if ((GridViewTag) _gvWaypoints.Rows[iPos].Tag == gridTag) return;

                    // Inserting shifts every later row down, so all numbers are rewritten below.
                    // The number passed here is only provisional.
                    _gvWaypoints.Rows.Insert(iPos, new object[] { iPos + 1, "", pos.Geo });
                    _gvWaypoints.Rows[iPos].Tag = gridTag;

                    // Alle Rows neu durchnummerieren
                    for (int i = 0; i < _gvWaypoints.Rows.Count; i++)
                        _gvWaypoints.Rows[i].Cells[0].Value = (i + 1);

                    UpdateServiceWaypoints();

                    Dirty = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        private void OnAddBelowBtnClick(object sender, EventArgs e)
        {
            try
            {
                // Falls eine Zeile ausgewählt ist
                if (_gvWaypoints.SelectedRows.Count > 0)
                {
                    // Insert position is the row after the selection. If that index does not
                    // exist, appending at the end is the same operation.
                    int iPos = _gvWaypoints.SelectedRows[0].Index + 1;

                    // Falls die letzte Row ausgewählt wurde: regulären "Hinzufügen"-Button aufrufen
                    if (iPos >= _gvWaypoints.Rows.Count)
                    {
                        // Delegating to OnAddBtnClick keeps the duplicate check against the last
                        // row in one place.
                        OnAddBtnClick(sender, e);
                        return;
                    }

                    // Aktuelle Kameraposition auslesen
                    Location pos = _ctrlViewer.Runtime.Camera.Position;
                    Vector3 dir = _ctrlViewer.Runtime.Camera.Direction;
                    var gridTag = new GridViewTag(pos, dir);

                    // Prüfen, ob derselbe Wegpunkt dem folgenden Wegpunkt entspricht
                    if ((GridViewTag) _gvWaypoints.Rows[iPos].Tag == gridTag) return;

                    // Prüfen, ob derselbe Wegpunkt dem Wegpunkt danach entspricht
                    if (_gvWaypoints.Rows.Count > iPos + 1)
                    {
                        // After insertion the new row sits between the selected row and the row at
                        // iPos. It is compared with iPos and iPos + 1, but not with the selected
                        // row above it.
                        Pair<Location, Vector3> nextpos = (GridViewTag) _gvWaypoints.Rows[iPos + 1].Tag;
                        if (gridTag == nextpos) return;
                    }

                    // Row numbers after iPos move by one, so they are renumbered afterwards.
                    _gvWaypoints.Rows.Insert(iPos, new object[] { iPos + 1, "", pos.Geo });
                    _gvWaypoints.Rows[iPos].Tag = gridTag;

                    // Alle Rows neu durchnummerieren
                    for (int i = 0; i < _gvWaypoints.Rows.Count; i++)
                        _gvWaypoints.Rows[i].Cells[0].Value = (i + 1);

                    UpdateServiceWaypoints();

                    Dirty = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Löscht den ausgewählten Wegpunkt
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnRemoveBtnClick(object sender, EventArgs e)
        {
            // Aktuelle Row entfernen und Service aktualisieren
            if (_gvWaypoints.SelectedRows.Count > 0)
            {
                // Deleting leaves a gap in the numbering in column 0. Unlike the insert handlers,
                // the rows are not renumbered here.
                _gvWaypoints.Rows.Remove(_gvWaypoints.SelectedRows[0]);

                // Liste im Service setzen
                UpdateServiceWaypoints();

                Dirty = true;
            }
        }

        /// <summary>
        /// Löscht alle Wegpunkte
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnClearBtnClick(object sender, EventArgs e)
        {
            DialogResult? dr = MessageBox.ShowDialog(
                this,
                Properties.Resources.strClearWaypointsQuestionTitle,
                Properties.Resources.strClearWaypointsQuestion,
                SystemIcons.Question,
                MessageBoxButtons.YesNo);
            if (dr == DialogResult.Yes)
            {
                // Waypoints löschen
                ClearWaypoints();

                Dirty = true;
            }
        }

        /// <summary>
        /// Schaltet die Anzeige der Route in der 3D-Ansicht an oder aus.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnDisplayRouteCheckedChanged(object sender, EventArgs e)
        {
            // Falls gerade neue Werte berechnet werden, aktuelle Routenoptionen nicht verändern
            if (_bCalcingRoute)
                return;

            try
            {
                // Falls sich der Status geändert hat, entsprechend handeln
                _svcRecorder.ShowRoute = _cbDisplayRoute.Checked;

                _ctrlViewer.Runtime.Render();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Schaltet die Anzeige der Waypoint-Billboards in der 3D-Ansicht an oder aus.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnDisplayWaypointsCheckedChanged(object sender, EventArgs e)
        {
            // Falls gerade neue Werte berechnet werden, aktuelle Routenoptionen nicht verändern
            if (_bCalcingRoute)
                return;

            try
            {
                // Falls sich der Status geändert hat, entsprechend handeln
                _svcRecorder.ShowWaypoints = _cbDisplayWaypoints.Checked;

                _ctrlViewer.Runtime.Render();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        #endregion WAYPOINTS GUI

        #region WAYPOINTS LOAD/SAVE

        /// <summary>
        /// Speichert die aktuelle Liste der Waypoints als .shp-Datei
        /// </summary>
        /// <param name="bSavingProject">True, falls die Einstellungen beim Speichern eines Projektes gespeichert werden.</param>
        protected internal override DialogResult SaveSettings(bool bSavingProject)
        {
            DialogResult answer = DialogResult.OK;
            try
            {
                // With no waypoints nothing is written, and OK is returned. Project saving does
                // not fail just because the route is empty.
                if (_gvWaypoints.Rows.Count > 0)
                {
                    string filename;
                    // When the whole project is saved, a fixed file name inside the project folder
                    // is used without asking. A manual save asks for a path.
                    if (bSavingProject)
                        filename = Path.Combine(GetProjectPath(false), "recorder.shp");
                    else
                    {
                        SaveFileDialog dlgSave = new SaveFileDialog {DefaultExt = "shp", Filter = Properties.Resources.strShapeFileFilter};
                        answer = dlgSave.ShowDialog(this);
                        filename = dlgSave.FileName;
                    }
                    if (answer == DialogResult.OK)
                    {
                        SaveWaypoints(filename);

                        // Dirty is cleared only after a successful write. If SaveWaypoints throws,
                        // the form stays dirty and Cancel is returned.
                        Dirty = false;

                        if (!bSavingProject)
                            MessageBox.ShowDialog(this,
                                Properties.Resources.strSuccess, Properties.Resources.strWaypointsSaved,
                                SystemIcons.Information, MessageBoxButtons.OK);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
                // Cancel signals the caller, for example a project save, that the recorder
                // settings were not stored.
                answer = DialogResult.Cancel;
            }
            return answer;
        }

        private void OnSaveBtnClick(object sender, EventArgs e)
        {
            SaveSettings(false);
        }

        /// <summary>
        /// Lädt die Liste der Waypoints aus einer .shp-Datei
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnLoadBtnClick(object sender, EventArgs e)
        {
            try
            {
                // Falls schon Objekte existieren das Laden bestätigen lassen
                if (_gvWaypoints.Rows.Count > 0)
                {
                    DialogResult? res = MessageBox.ShowDialog(
                        this,
                        Properties.Resources.strLoadWaypointsQuestionTitle,
                        Properties.Resources.strLoadWaypointsQuestion,
                        SystemIcons.Question, MessageBoxButtons.YesNo);
                    // Anything but an explicit Yes, including a closed dialog (null), cancels
                    // loading.
                    if (res != DialogResult.Yes)
                        return;
                }

                OpenFileDialog ofdLoad = new OpenFileDialog();
                ofdLoad.DefaultExt = "shp";
                ofdLoad.Filter = Properties.Resources.strShapeFileFilter;

                if (ofdLoad.ShowDialog(this) == DialogResult.OK)
                {
                    // Waypoints laden
                    LoadWaypoints(ofdLoad.FileName);

                    // Liste im Service setzen
                    UpdateServiceWaypoints();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        #endregion WAYPOINTS LOAD/SAVE

        #endregion WAYPOINTS

        #region PLAYBACK

        /// <summary>
        /// Spielt die definierte Flugroute ab
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnStartBtnClick(object sender, EventArgs e)
        {
            try
            {
                if (_gvWaypoints.Rows.Count > 0)
                {
                    // One button toggles between play, pause and resume depending on the service
                    // status. Other statuses, such as recording, do nothing.
                    switch (_svcRecorder.Status)
                    {
                        case RecorderService.RecorderStatus.Playing:
                            _svcRecorder.Pause();
                            break;

                        case RecorderService.RecorderStatus.Paused:
                            _svcRecorder.Resume();
                            break;

                        case RecorderService.RecorderStatus.Stopped:

                            // "Dynamic Panning" an- oder ausschalten
                            _svcRecorder.DynamicPanning = _radioLocationDirection.Checked;

                            _svcRecorder.Play();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Stoppt die Wiedergabe des Videos
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnStopBtnClick(object sender, EventArgs e)
        {
            try
            {
                _svcRecorder.Stop();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        #endregion PLAYBACK

        #region RECORDING

        /// <summary>
        /// Erstellt das Video
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnRecordBtnClick(object sender, EventArgs e)
        {
            try
            {
                // Prüfung: Genügend Wegpunkte?
                if (_gvWaypoints.Rows.Count > 1)
                {
                    // Ausgewählten Writer holen
                    VideoWriter writer = GetSelectedVideoWriter();

                    // Prüfung: Videoname eingegeben
                    if (string.IsNullOrEmpty(_textOutput.Text))
                    {
                        MessageBox.ShowDialog(this,
                            Properties.Resources.strError,
                            Properties.Resources.strFilenameRequired,
                            SystemIcons.Error,
                            MessageBoxButtons.OK);
                    }
                    // Prüfung: Codec konfiguriert (falls erforderlich)
                    else if (!writer.CodecConfigured)
                    {
                        MessageBox.ShowDialog(this,
                            Properties.Resources.strError,
                            Properties.Resources.strCodecConfigRequired,
                            SystemIcons.Error,
                            MessageBoxButtons.OK);
                    }
                    else
                    {
                        // Nur Logos mit festgelegter Position übernehmen
                        IList<RecorderLogo> load = new List<RecorderLogo>();
                        // Logos whose position is None are left out, so adding a logo to the list
                        // alone does not put it into the video.
                        foreach (RecorderLogo l in _lbLogos.Items)
                            if (l.Position != ElementPosition.None)
                                load.Add(l);

                        string img_intro = null;
                        string img_extro = null;
                        // Durations are always read and passed, even when intro or outro is off.
                        // In that case the image path stays null.
                        float dur_intro;
                        float dur_extro;

                        dur_intro = Convert.ToSingle(_udIntroDuration.Value);
                        dur_extro = Convert.ToSingle(_udExtroDuration.Value);

                        // The image path comes from the picture box Tag set in the choose
                        // handlers. If no image was chosen the Tag is null, and so is the path.
                        if (_cbUseIntro.Checked)
                            img_intro = (string)_pbIntro.Tag;
                        if (_cbUseExtro.Checked)
                            img_extro = (string)_pbExtro.Tag;

                        // "Dynamic Panning" an- oder ausschalten
                        _svcRecorder.DynamicPanning = _radioLocationDirection.Checked;

                        // Antialiasing-Einstellungen überschreiben, falls nötig
                        _MultiSampleTypeOld = _ctrlViewer.Runtime.MultiSampleType;
                        // The last entry of MultiSampleCaps is taken as the highest supported
                        // multisampling level.
                        if (_settings.ScreenshotMaxMultisamping)
                            _ctrlViewer.Runtime.MultiSampleType = _ctrlViewer.Runtime.MultiSampleCaps[_ctrlViewer.Runtime.MultiSampleCaps.Count - 1];

                        _svcRecorder.Record(writer, _textOutput.Text, new Size(Convert.ToInt32(_udVideoWidth.Value), Convert.ToInt32(_udVideoHeight.Value)),
                                            load, img_intro, dur_intro, true, img_extro, dur_extro, true);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        #endregion RECORDING

        #region OPTIONS

        /// <summary>
        /// Gibt an, ob die Höhe der Kamera über Grund gehalten werden soll
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnMaintainHeightCheckedChanged(object sender, EventArgs e)
        {
            // Falls gerade neue Werte berechnet werden, aktuelle Routenoptionen nicht verändern
            if (_bCalcingRoute)
                return;

            // _udHeight is enabled only while a fixed height above ground is kept.
            _svcRecorder.MaintainHeightAboveGround = _cbUseFixedHeight.Checked;
            _udHeight.Enabled = _cbUseFixedHeight.Checked;
        }

        /// <summary>
        /// Wert der Kamerahöhe
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnHeightValueChanged(object sender, EventArgs e)
        {
            // Falls gerade neue Werte berechnet werden, aktuelle Routenoptionen nicht verändern
            if (_bCalcingRoute)
                return;

            _svcRecorder.HeightAboveGround = Convert.ToSingle(_udHeight.Value);
        }

        /// <summary>
        /// Wert der Reisegeschwindigkeit (UpDown)
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnRouteSpeedValueChanged(object sender, EventArgs e)
        {
            // Falls gerade neue Werte berechnet werden, aktuelle Routenoptionen nicht verändern
            if (_bCalcingRoute)
                return;

            // Nullwerte verhindern
            if (_udRouteSpeed.Value == 0)
            {
                // Zero speed is replaced by Minimum + Increment, not by Minimum, because Minimum
                // may itself be zero. SetValueSafe fires this handler again with the non-zero
                // value, and that second call updates the route.
                _udRouteSpeed.SetValueSafe(_udRouteSpeed.Minimum + _udRouteSpeed.Increment);
                // Return without updating. The re-entrant call caused by SetValueSafe does the
                // update.
                return;
            }
            // Ansonsten Reisegeschwindigkeit ändern
            UpdateRouteParameters();
        }

        /// <summary>
        /// Wert der Reisezeit (UpDown)
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnRouteTimeValueChanged(object sender, EventArgs e)
        {
            // Falls gerade neue Werte berechnet werden, aktuelle Routenoptionen nicht verändern
            if (_bCalcingRoute)
                return;

            // Nullwerte verhindern
            if (_udRouteTime.Value == 0)
            {
                // Same guard as for speed. A route time of zero would make the speed calculation
                // divide by zero.
                _udRouteTime.SetValueSafe(_udRouteTime.Minimum + _udRouteTime.Increment);
                return;
            }
            // Ansonsten Reisegeschwindigkeit ändern
            UpdateRouteParameters();
        }

        /// <summary>
        /// Gibt an, ob die Reisegeschwindigkeit fest ist
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnUseFixedSpeedCheckedChanged(object sender, EventArgs e)
        {
            // Falls gerade neue Werte berechnet werden, aktuelle Routenoptionen nicht verändern
            if (_bCalcingRoute)
                return;

            // Only the field for the chosen mode, speed or time, can be edited. The other is
            // computed by UpdateRouteParameters.
            _udRouteSpeed.Enabled = _rbFixedSpeed.Checked;
            _udRouteTime.Enabled = _rbFixedTime.Checked;
        }

        /// <summary>
        /// Passt die Aktivierung der Geschwindigkeits- und Zeitfelder an
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnUseDynamicPanningCheckedChanged(object sender, EventArgs e)
        {
            _udRouteSpeed.Enabled = _rbFixedSpeed.Checked;
            _udRouteTime.Enabled = _rbFixedTime.Checked;
        }

        #endregion OPTIONS

        #region GENERAL

        /// <summary>
        /// Wählt einen Pfad zum Speichern des Videos aus
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnChooseOutputBtnClick(object sender, EventArgs e)
        {
            try
            {
                SaveFileDialog dlgOutput = new SaveFileDialog();

                // Dateifilter ausschließlich auf ausgewählte Endung setzen
                VideoWriter writer = GetSelectedVideoWriter();
                // The filter allows only the selected writer's extension. Extension is expected to
                // start with a dot, for example ".avi", which Substring(1) strips for DefaultExt.
                dlgOutput.Filter = writer.Name + " (*" + writer.Extension + ")|*" + writer.Extension;
                dlgOutput.DefaultExt = writer.Extension.Substring(1); // Punkt entfernen

                if (dlgOutput.ShowDialog() == DialogResult.OK)
                {
                    _textOutput.Text = dlgOutput.FileName;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Öffnet den Codec-Konfigurations-Dialog
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnConfigureCodecBtnClick(object sender, EventArgs e)
        {
            try
            {
                GetSelectedVideoWriter().ShowConfigDialog();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        #endregion GENERAL

        #region LOGOS

        /// <summary>
        /// Fügt der Liste ein neues Logo hinzu
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnLoadLogoBtnClick(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog dlgOpenLogo = new OpenFileDialog();
                dlgOpenLogo.Filter = Properties.Resources.strFilterImages;

                if (dlgOpenLogo.ShowDialog(this) == DialogResult.OK)
                {
                    _lbLogos.Items.Add(new RecorderLogo(dlgOpenLogo.FileName));
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Entfernt das ausgewählte Logo aus der Liste der Logos
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnRemoveLogoBtnClick(object sender, EventArgs e)
        {
            try
            {
                if (_lbLogos.SelectedIndex >= 0)
                {
                    _lbLogos.Items.Remove(_lbLogos.SelectedItem);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Zeigt ein Vorschaubild des ausgewählten Logos an
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnSelectedLogoChanged(object sender, EventArgs e)
        {
            try
            {
                if (_lbLogos.SelectedIndex >= 0)
                {
                    // The image is cloned and the original disposed, so Image.FromFile does not
                    // keep the logo file locked while the preview shows it.
                    using (Image img = Image.FromFile(((RecorderLogo) _lbLogos.SelectedItem).Path))
                    {
                        _pbPreview.Image = (Image) img.Clone();
                    }
                }
                else
                    _pbPreview.Image = null;

                // Positions-Buttons de/aktivieren
                foreach (Control c in _tloLogoPlacement.Controls)
                    if (c is CheckBox)
                    {
                        CheckBox cb = (CheckBox) c;
                        // With nothing selected, all position checkboxes are cleared and disabled.
                        if (_lbLogos.SelectedItem == null)
                            cb.Checked = cb.Enabled = false;
                        else
                        {
                            RecorderLogo item = (RecorderLogo) _lbLogos.SelectedItem;
                            // A checkbox stays usable if it is unchecked or if it matches the
                            // selected logo's position. A position checked by another logo stays
                            // disabled, so two logos never share one position.
                            cb.Enabled = (!cb.Checked) || (((ElementPosition) cb.Tag) == item.Position);
                        }
                    }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Legt die Position des aktuellen Logos fest.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnLogoPositionCheckClick(object sender, EventArgs e)
        {
            try
            {
                var cb = (CheckBox) sender;

                ((RecorderLogo) _lbLogos.SelectedItem).Position = cb.Checked
                                                                      ? (ElementPosition) cb.Tag
                                                                      : ElementPosition.None;

                // Andere Buttons abwählen
                if (cb.Checked)
                    foreach (Control ctrl in _tloLogoPlacement.Controls)
                        if (ctrl is CheckBox)
                        {
                            var cb2 = (CheckBox) ctrl;
                            // Disabled boxes belong to positions taken by other logos and must
                            // stay checked. Only enabled boxes are cleared when this logo picks a
                            // new position.
                            if (cb2 != cb && cb2.Enabled)
                                cb2.Checked = false;
                        }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        #endregion LOGOS

        #region INTRO/OUTRO

        /// <summary>
        /// De-/aktiviert die Intro-Controls
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnUseIntroCheckClick(object sender, EventArgs e)
        {
            _pnlIntro.Enabled = _pnlIntroDuration.Enabled = _cbUseIntro.Checked;
        }

        /// <summary>
        /// De-/aktiviert die Outro-Controls
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnUseExtroCheckClick(object sender, EventArgs e)
        {
            _pnlExtro.Enabled = _pnlExtroDuration.Enabled = _cbUseExtro.Checked;
        }

        /// <summary>
        /// Wählt ein Intro-Bild aus.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnChooseIntroBtnClick(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog dlgOpen = new OpenFileDialog();
                dlgOpen.Filter = Properties.Resources.strFilterImages;

                if (dlgOpen.ShowDialog(this) == DialogResult.OK)
                {
                    // The picture is cloned and the file released. The path itself is kept in the
                    // Tag because the recorder needs the file name, not the bitmap.
                    using (Image img = Image.FromFile(dlgOpen.FileName))
                    {
                        _pbIntro.Image = (Image) img.Clone();
                    }
                    // Dateiname als Tag speichern
                    _pbIntro.Tag = dlgOpen.FileName;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Wählt ein Outro-Bild aus.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnChooseExtroBtnClick(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog dlgOpen = new OpenFileDialog();
                dlgOpen.Filter = Properties.Resources.strFilterImages;

                if (dlgOpen.ShowDialog(this) == DialogResult.OK)
                {
                    using (Image img = Image.FromFile(dlgOpen.FileName))
                    {
                        _pbExtro.Image = (Image) img.Clone();
                    }
                    // Dateiname als Tag speichern
                    _pbExtro.Tag = dlgOpen.FileName;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        #endregion INTRO/OUTRO

        #region VIDEO WRITER

        /// <summary>
        /// Passt die Endung im Ausgabefenster und die De-/Aktivierung
        /// des Codec-Buttons an
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnSelectedWriterChanged(object sender, EventArgs e)
        {
            VideoWriter writer = GetSelectedVideoWriter();

            // Falls ein Ausgabepfad angegeben ist: Endung anpassen
            if (!string.IsNullOrEmpty(_textOutput.Text))
            {
                // Only the extension is swapped, and the folder and base name are kept. Example:
                // "C:\v\flight.avi" with a writer extension of ".wmv" becomes "C:\v\flight.wmv".
                string tmp = Path.GetFileNameWithoutExtension(_textOutput.Text);
                tmp += writer.Extension;
                _textOutput.Text = Path.GetDirectoryName(_textOutput.Text) + "\\" + tmp;
            }

            // Codec-Button anpassen
            _btnConfigureCodec.Enabled = writer.HasConfigDialog;
        }

        #endregion VIDEO WRITER

        #region GRIDVIEW

        /// <summary>
        /// Aktiviert Buttons, falls gerade eine neue Row erstellt wurde
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnGridViewRowAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            _btnClear.Enabled = _btnSave.Enabled = true;
        }

        /// <summary>
        /// De-/aktiviert Buttons, falls gerade einige Rows gelöscht wurden
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnGridViewRowRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            // Once the last row is gone, every button that needs a row is disabled. The Add button
            // stays enabled.
            _btnClear.Enabled = _btnRemove.Enabled = _btnAddAbove.Enabled = _btnAddBelow.Enabled = _btnSave.Enabled = _gvWaypoints.RowCount > 0;
        }

        /// <summary>
        /// Springt zu einer Gridview-Position
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnGridViewCellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Doppelklick auf den Spaltenkopf ignorieren
            if (e.RowIndex < 0)
                return;

            try
            {
                // Falls wir nicht in der ersten Zeile sind, vom Vorgänger aus zum Wegpunkt fliegen
                GridViewTag lastgettag = null;
                // From the second row on, the camera flies from the previous waypoint to this one.
                // This shows the segment as it would be played. The first row is jumped to
                // directly.
                if (e.RowIndex > 0)
                {
                    lastgettag = (GridViewTag) _gvWaypoints.Rows[e.RowIndex - 1].Tag;
                }

                // WP-Koords auslesen
                var wpInfo = (GridViewTag) _gvWaypoints.Rows[e.RowIndex].Tag;

                // The service's current waypoint list is stored in a field before the flight
                // service takes over the camera.
                save = _svcRecorder.Waypoints;

                if (wpInfo != null)
                {
                    // Without a flight service, the camera is set directly to the waypoint and
                    // redrawn, with no animation.
                    if (_svcFlight != null)
                    {
                        if (lastgettag == null)
                        {
                            _svcFlight.NavigateTo(wpInfo.value1, wpInfo.value2, false);
                        }
                        else
                        {
                            _svcFlight.Play(_svcFlight,
                                            new List<Pair<Location, Vector3>>(
                                                new Pair<Location, Vector3>[] { lastgettag, wpInfo }),
                                            _radioLocationDirection.Checked,
                                            (float)ViewerSettings.GetInstance().FlightServiceAnimationTime);
                        }
                    }
                    else
                    {
                        // Rekorderkamera aktualisieren
                        _ctrlViewer.Runtime.Camera.Position = wpInfo.value1;
                        _ctrlViewer.Runtime.Camera.Direction = wpInfo.value2;

                        _ctrlViewer.Runtime.Render();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Markiert die ausgewählte Position
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Eventparameter</param>
        private void OnGridViewSelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // Selection events can fire while the form is being built, before the recorder
                // service exists.
                if (_svcRecorder != null)
                {
                    if (_gvWaypoints.SelectedRows.Count > 0)
                        _svcRecorder.HighlightedWaypoint = _gvWaypoints.SelectedRows[0].Index;
                    else
                        _svcRecorder.HighlightedWaypoint = -1;

                    _ctrlViewer.Runtime.Render();
                }

                _btnRemove.Enabled = _gvWaypoints.SelectedRows.Count > 0;
                // Insert above/below depends on CurrentRow, while Remove depends on SelectedRows.
                _btnAddAbove.Enabled = _btnAddBelow.Enabled =  _gvWaypoints.CurrentRow != null;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                MessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }

        #endregion GRIDVIEW
    }
}
