/*
 * Handles the project and model lifecycle of the viewer control and moves viewer settings between
 * a ViewerSettings object and the 3D runtime. LoadModel first calls CloseModel, which may ask to
 * save dirty tool windows, then checks for a legacy overlay folder, and parks the request in
 * fields if the runtime cache is busy. Otherwise it streams the model, records it in the MRU list
 * and updates the project's model context. CloseProject gathers every kind of unsaved state into
 * one prompt, then closes the model and falls back to the default project and settings.
 * LoadSettingsFromRuntime and LoadSettingsToRuntime are counterparts that read live runtime state
 * into settings and push settings back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Windows.Forms;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Cache;
using MelnoNo.BasicRuntime.Effects;
using MelnoNo.BasicRuntime.Environments;
using MelnoNo.BasicRuntime.Hud;
using MelnoNo.BasicRuntime.Loader;
using MelnoNo.BasicRuntime.Utils.Xna;
using MelnoNo.DesktopRuntime;
using MelnoNo.DesktopViewer.Properties;
using MelnoNo.DesktopViewer.UI.Tools;
using MelnoNo.WebViewer;
using CityViewer.XML.Settings;
using CityViewer.XML.Types;
using Microsoft.Xna.Framework.Graphics;
using NetTopologySuite.Geometries;
using Shared.Classes;
using Location = Shared.Classes.Location;
using Shared.UI.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Environment = MelnoNo.BasicRuntime.Environments.Environment;
using EventArgs = System.EventArgs;
using File = System.IO.File;

namespace MelnoNo.DesktopViewer.UI.General
{
    public partial class CityViewerControl : UserControl, ICityViewerControl, IWin32Window
    {
        #region METHODS

        /// <summary>
        /// Returns false when nothing was closed: the default project is never closed, and Cancel
        /// in the save prompt aborts. Otherwise it closes the model, restores the default layout
        /// and settings, raises ProjectClosed and returns true.
        /// </summary>
        internal bool CloseProject()
        {
            if (Project.IsDefault)
                return false;
            // A temporary project skips every dirty check and prompt, so its changes are dropped
            // without asking.
            if (!_bProjectIsTemp)
            {
                #region CHECK FOR DIRTY TOOLS
                // Collects tool windows with unsaved changes so their titles can be listed in the
                // single prompt below.
                IList<TemplateToolWindow> lstDirtyTools = new List<TemplateToolWindow>();
                foreach (DockContent dc in DockWindows)
                {
                    TemplateToolWindow tool = dc as TemplateToolWindow;
                    if (tool != null && tool.IsDirty)
                        lstDirtyTools.Add(tool);
                }
                #endregion

                // Copies live runtime values into the active settings first, so the
                // ProjectSettingsDirty comparison on the next line sees what the user currently
                // has.
                LoadSettingsFromRuntime(ViewerSettings.GetInstance(false));

                // ** LAYOUT **
                bool bLayoutIsDirty = ViewerSettings.ProjectSettingsDirty();
                bool bDockingIsDirty = false;
                string strLayout = null;
                // Serializes the current dock layout to XML and compares it with the stored
                // Project.DockStates text. The string is kept so that SaveProject can store it
                // without serializing the layout a second time.
                using (MemoryStream ms = new MemoryStream())
                {
                    if (DockMainPanel != null)
                    {
                        DockMainPanel.Focus();
                        DockMainPanel.SaveAsXml(ms, Encoding.Default, true);
                        ms.Position = 0;
                        strLayout = new StreamReader(ms).ReadToEnd();
                        bDockingIsDirty = !Equals(Project.DockStates, strLayout);
                    }
                }

                // ** LAST MODEL START LOCATION **
                bool bAutoJumpLastModelEnabled = false;
                StartLocation stLastModelLocation = null;
                if (_runtime.IsModelLoaded)
                {
                    // Builds the look-at target one Direction step ahead of the camera in model
                    // space, then converts it to geo coordinates, so the saved start location
                    // carries a view direction as well as a position.
                    GeoVector3 vTarget = new Location(_runtime.Camera.Position.Model + _runtime.Camera.Direction).Geo;
                    stLastModelLocation = new StartLocation(_runtime.Model.Url, _runtime.Camera.Position.Geo.X, _runtime.Camera.Position.Geo.Y, _runtime.Camera.Position.Geo.Z, vTarget.X, vTarget.Y, vTarget.Z);
                }
                if (Project.ViewerSettings != null)
                    Project.ViewerSettings.AddStartLocation(stLastModelLocation);
                // The last camera location counts as unsaved only when a model is loaded, it
                // differs from the project's model context, and the auto-jump button is checked.
                if (stLastModelLocation != Project.ModelContext && stLastModelLocation != null)
                {
                    if (_tsBtnAutoJump.Checked)
                        bAutoJumpLastModelEnabled = true;
                }

                // Gathers one "- " line per dirty area. An empty builder means nothing changed,
                // and in that case no prompt is shown.
                StringBuilder sbDirty = new StringBuilder();
                if (bLayoutIsDirty)
                    sbDirty.AppendLine("- " + Resources.strViewerSettings);
                if (bDockingIsDirty)
                    sbDirty.AppendLine("- " + Resources.strToolWindows);
                if (Project.IsDirty)
                    sbDirty.AppendLine("- " + Resources.strProjectProperties);
                if (bAutoJumpLastModelEnabled)
                    sbDirty.AppendLine("- " + Resources.strProjectStartLocation);
                foreach (TemplateToolWindow tw in lstDirtyTools)
                    sbDirty.AppendLine("- " + tw.Text.Replace("&&", "&"));
                if (sbDirty.Length > 0)
                {
                    string strDetails = string.Format(Resources.strUnsavedProjectOrModelToolSettings, sbDirty);
                    // Yes saves and then continues closing, No continues without saving, and
                    // Cancel aborts. A null result matches neither branch and so behaves like No.
                    DialogResult? dr = TemplateMessageBox.ShowDialog(
                        this,
                        Resources.strUnsavedProjectSettings,
                        strDetails,
                        SystemIcons.Question,
                        MessageBoxButtons.YesNoCancel);
                    if (dr == DialogResult.Cancel)
                        return false;
                    // Saves with the layout string already captured above, so the project stores
                    // the dock state as it was at the moment of the prompt.
                    if (dr == DialogResult.Yes)
                        SaveProject(Project.Filename, false, strLayout);
                }
            }
            // Clears the temporary flag before closing, so the next project is not treated as
            // temporary.
            _bProjectIsTemp = false;
            // Passes false so CloseModel does not prompt again; dirty tool windows of a
            // non-temporary project were already listed in the prompt above.
            CloseModel(false);
            // Restores the default dock layout and makes the resulting default project current for
            // all tool windows.
            if (!Project.IsDefault)
                TemplateToolWindow.Project = ProjectManager.RestoreDefaultSettings(DockWindows, _dockMainPanel, _tscMainContainer, GetDockContentPersistString);
            // Drops the project-specific settings layer, then applies the default settings to the
            // runtime so the viewer looks as it does with no project open.
            ViewerSettings.SetProjectSettings(null);
            LoadSettingsToRuntime(ViewerSettings.GetDefaultInstance(false));
            if (ProjectClosed != null)
                ProjectClosed(this, EventArgs.Empty);
            return true;
        }
        /// <summary>
        /// Returns false to cancel model loading when a local model's folder holds an
        /// "overlays_user" subfolder containing .cco files. Both answers to the prompt still return
        /// false. Any exception, for example when strModel is not an absolute URI, is swallowed and
        /// loading continues with true.
        /// </summary>
        private bool CheckOverlaysUser(string strModel)
        {
            try
            {
                Uri uri = new Uri(strModel);
                if (uri.IsFile)
                {
                    string strOverlayFolder = Path.Combine(Path.GetDirectoryName(uri.LocalPath), "overlays_user");
                    if (Directory.Exists(strOverlayFolder) && Directory.GetFiles(strOverlayFolder, "*.cco").Length > 0)
                    {
                        if(Project.IsDefault)
                        {
                            DialogResult? dr = TemplateMessageBox.ShowDialog(this, Resources.strDeprecatedOverlays1, Resources.strDeprecatedOverlays2, SystemIcons.Warning, MessageBoxButtons.YesNo);
                            if(dr == DialogResult.Yes)
                            {
                                // With only the default project open, Yes creates a new project
                                // named after the model with a .cvp extension and saves it. The
                                // overlay folder is then moved into the project's folder, and the
                                // saved file is reopened with LoadProject after the default
                                // project is made current again.
                                TemplateToolWindow.Project = new CityViewer.XML.Projects.CityViewerProject();
                                Project.Filename = Path.ChangeExtension(strModel, ".cvp");
                                SaveProject(Project.Filename, true, null);
                                string strUserProjectFolder = Path.Combine(TemplateToolWindow.GetProjectPath(false), "overlays_user");
                                Shared.Classes.Tools.SaveMoveDirectory(strOverlayFolder, strUserProjectFolder, true);
                                string strProjectFile = Project.Filename;
                                TemplateToolWindow.Project = ProjectManager.DefaultProject;
                                LoadProject(strProjectFile);
                            }
                        }
                        else
                        {
                            // With a real project open, Yes moves the overlays into that project's
                            // folder and starts loading the model again.
                            DialogResult? dr = TemplateMessageBox.ShowDialog(this, Resources.strDeprecatedOverlays1, Resources.strDeprecatedOverlays3, SystemIcons.Warning, MessageBoxButtons.YesNo);
                            if (dr == DialogResult.Yes)
                            {
                                string strUserProjectFolder = Path.Combine(TemplateToolWindow.GetProjectPath(false), "overlays_user");
                                Shared.Classes.Tools.SaveMoveDirectory(strOverlayFolder, strUserProjectFolder, false);
                                // Skips the dirty-tool prompt because CloseModel already ran at
                                // the start of the outer LoadModel call. This nested call runs the
                                // overlay check again on the model's folder.
                                LoadModel(strModel, bCheckDirtyTools: false);
                            }
                        }
                        return false; // CANCEL MODEL LOADING!
                    }
                }
            }
            catch (Exception) { }
            return true;
        }
        /// <summary>
        /// Returns true only when streaming was started. It returns false when closing the current
        /// model was cancelled, when the overlay check cancelled loading, or when the request was
        /// deferred because the cache is busy.
        /// </summary>
        internal bool LoadModel(string strModel, Location locStart = null, Location locStartLookAtTarget = null, string strJumpToId = null, string strHighlightId = null, bool bCheckDirtyTools = true)
        {
            if (!CloseModel(bCheckDirtyTools)) // CLOSE AN OPEN MODEL!
                return false;
            // check overlays_user
            if (!CheckOverlaysUser(strModel))
                return false;
            // While the cache is busy the model and every start argument are stored in fields and
            // nothing is streamed. The caller gets false, just as for a cancel.
            if (_runtime.IsCacheBusy)
            {
                _strPreInitLoadRequest = strModel;
                _locStart = locStart;
                _locStartLookAtTarget = locStartLookAtTarget;
                _strHighlightId = strHighlightId;
                _strJumpToId = strJumpToId;
                return false;
            }

            // Ensures a project exists, because Project.IsDefault and Project.ModelContext are
            // read further down.
            if (Project == null)
                TemplateToolWindow.Project = ProjectManager.RestoreDefaultSettings(DockWindows, _dockMainPanel, _tscMainContainer, GetDockContentPersistString);

            // Hooks the proxy authentication events before streaming, so credential requests
            // raised during the load reach this control.
            _runtime.ProxyAuthenticationFailed += OnProxyAuthenticationFailed;
            _runtime.ProxyAuthenticationRequired += OnProxyAuthenticationRequired;

            // Strips the "cityviewer:" prefix, so "cityviewer:C:\data\city.xml" becomes
            // "C:\data\city.xml". The stripped form is what is streamed and stored in the MRU
            // list.
            if (!string.IsNullOrEmpty(strModel) && strModel.StartsWith("cityviewer:"))
                strModel = strModel.Substring("cityviewer:".Length, strModel.Length - "cityviewer:".Length);
            // With a start location, the camera position and look-at target are passed to the
            // runtime; without one, only the model, jump id and highlight id are passed.
            if (locStart != null)
                _runtime.StreamModel(strModel, locStart, locStartLookAtTarget, strJumpToId, strHighlightId);
            else
                _runtime.StreamModel(strModel, strJumpToId, strHighlightId);
            // Records the model in the MRU list and saves the default settings at once, so the
            // entry is kept even if the application does not close normally.
            ViewerSettings.AddModelMruEntry(strModel);
            ViewerSettings.GetDefaultInstance(false).Save(false);

            if (!Project.IsDefault)
            {
                // Marks the project dirty when its stored model differs from this one, or when it
                // has no model and this one differs from _strLastOpenedModel. For example, a
                // stored "a.xml" with "b.xml" loaded is dirty, and the old location and direction
                // are cleared because they belonged to "a.xml". The comparison is ordinal and
                // case-sensitive.
                bool dirty = Project.ModelContext.Model != null && !string.Equals(Project.ModelContext.Model, strModel) || Project.ModelContext.Model == null && !string.Equals(_strLastOpenedModel, strModel);
                if (dirty)
                {
                    Project.ModelContext.Model = strModel;
                    Project.ModelContext.Location = null;
                    Project.ModelContext.Direction = null;
                }
                // Uses OR so that earlier unsaved project changes are never cleared here.
                Project.IsDirty |= dirty;
            }
            return true;
        }

        /// <summary>
        /// Returns true when no model is loaded or the model was closed. It returns false when the
        /// user cancels the prompt or any tool's SaveSettings returns Cancel. With bCheckDirtyTools
        /// false, tool changes are discarded silently.
        /// </summary>
        internal bool CloseModel(bool bCheckDirtyTools)
        {
            if (_runtime != null && _runtime.IsModelLoaded)
            {
                IList<TemplateToolWindow> lstDirtyTools = new List<TemplateToolWindow>();
                if (bCheckDirtyTools)
                {
                    foreach (DockContent dc in DockWindows)
                    {
                        TemplateToolWindow tool = dc as TemplateToolWindow;
                        if (tool != null && tool.IsDirty)
                            lstDirtyTools.Add(tool);
                    }
                }
                if (lstDirtyTools.Count > 0)
                {
                    string strToolList = "";
                    foreach (TemplateToolWindow tool in lstDirtyTools)
                        strToolList += tool.Text + System.Environment.NewLine;
                    string strDetails = string.Format(Resources.strUnsavedModelToolSettings, strToolList);
                    DialogResult? dr = TemplateMessageBox.ShowDialog(
                        this,
                        Resources.strUnsavedModelSettings,
                        strDetails,
                        SystemIcons.Question,
                        MessageBoxButtons.YesNoCancel);
                    if (dr == DialogResult.Cancel)
                        return false;
                    if (dr == DialogResult.Yes)
                    {
                        foreach (TemplateToolWindow tool in lstDirtyTools)
                        {
                            // Stops at the first tool that cancels; tools earlier in the list stay
                            // saved and the model stays open.
                            if (tool.SaveSettings(false) == DialogResult.Cancel)
                                return false;
                        }
                    }
                }
                // Disposes the loaded model and then refreshes the UI so that it reflects that no
                // model is open.
                Runtime.Model.Dispose();
                UpdateUi();
            }
            return true;
        }

        /// <summary>
        /// Virtual so a derived control can supply its own runtime. The runtime gets two assembly
        /// names and renders into the handle of _wndRender's render target.
        /// </summary>
        protected virtual DesktopRuntime.DesktopRuntime CreateRuntime(int iAntialiasingLevel)
        {
            List<string> lstAssemblies = new List<string> { "WebViewer", "CityViewer" };
            return DesktopRuntime.DesktopRuntime.GetInstance("CityViewer", lstAssemblies, _wndRender.RenderTarget.Handle, iAntialiasingLevel);
        }
        /// <summary>
        /// Reads the live runtime, HUD, camera and current environment state into the given
        /// settings object.
        /// </summary>
        private void LoadSettingsFromRuntime(ViewerSettings settings)
        {
            settings.FieldOfView = _runtime.Camera.FieldOfView;
            settings.Farplane = _runtime.Camera.Farplane;
            settings.FillModeXna = _runtime.FillMode;
            settings.FogEnabled = _runtime.EnvironmentManager.CurrentEnvironment.FogEnabled;
            settings.BackgroundColor = ConverterXna.XnaColorToString(Environment.ClearColor);
            settings.CullModeXna = _runtime.CullMode;
            settings.AmbientIntensity = ConverterXna.XnaColorToString(_runtime.EnvironmentManager.CurrentEnvironment.AmbientLightColor);
            settings.UntexturedSurfaceColor = ConverterXna.XnaColorToString(_runtime.UntexturedSurfaceColor);
            settings.AlphaThreshold = _runtime.AlphaThreshold;
            // Stores antialiasing as the integer index of the MultiSampleType value;
            // LoadSettingsToRuntime turns it back with IntToEnum.
            settings.AntialiasingLevel = Converter.EnumToInt(typeof(MultiSampleType), _runtime.MultiSampleType);
            settings.TextureScaleFactor = _runtime.TextureScaleFactor;
            settings.Effect = _runtime.EffectManager.CurrentEffect.ToString();
            settings.Environment = _runtime.EnvironmentManager.CurrentEnvironment.Name;
            settings.ShowCompass = _runtime.Hud.ShowCompass;
            // Saves the legend as shown when _bShowLegendIfAvailable is set, even if the HUD is
            // not showing it right now.
            settings.ShowLegend = _runtime.Hud.ShowLegend || _bShowLegendIfAvailable;
            settings.CompassScaleMode = _runtime.Hud.CompassScaleMode;
            settings.CompassScaleFactor = _runtime.Hud.CompassScaleFactor;
            settings.LegendScaleMode = _runtime.Hud.LegendScaleMode;
            settings.LegendScaleFactor = _runtime.Hud.LegendScaleFactor;
            settings.CompassPriority = _runtime.Hud.CompassPriority;
            // Builds the version text as Version and Build joined by an underscore; for example, 3
            // and 120 give "3_120".
            settings.CurrentVersion = string.Format("{0}_{1}", Version, Build);
            settings.CloudCover = _runtime.EnvironmentManager.CurrentEnvironment.CloudCover;
            settings.SyncSunToSystemTime = _runtime.EnvironmentManager.CurrentEnvironment.RealTime;
            settings.TimeOfDay = _runtime.EnvironmentManager.CurrentEnvironment.TimeOfDay;
            settings.CollisionDetection = _runtime.Camera.CollisionDetection;
            settings.PedestrianHeight = _runtime.Camera.PedestrianHeight;
            settings.CameraMode = _runtime.Camera.Mode;
            settings.MaxCollisionDistance = _runtime.MaxCollisionDistance;
            settings.SunEnabled = _runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightEnabled;
            // Keeps only the red component, because LoadSettingsToRuntime writes the same value
            // into all three channels as a gray specular color.
            settings.SunShininess = _runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightSpecularColor.R;
            settings.CameraLightEnabled = _runtime.CameraLightEnabled;
            if (ParentForm != null)
                settings.AlwaysOnTop = ParentForm.TopMost;
            settings.AutomaticallyJumpToLastLocation = _tsBtnAutoJump.Checked;
        }
        /// <summary>
        /// Only the terrain and house visibility keys update settings; any other key returns
        /// without changes.
        /// </summary>
        private void OnModelVisibilityChanged(object sender, string key, object args)
        {
            ViewerSettings settings = ViewerSettings.GetInstance(false);
            switch (key)
            {
                case "Model.RenderTerrain":
                    settings.RenderTerrain = _runtime.Model.RenderTerrain;
                    break;
                case "Model.RenderHouses":
                    settings.RenderHouses = _runtime.Model.RenderHouses;
                    break;
                default:
                    return;
            }
        }
        private void LoadSettingsToRuntime(ViewerSettings settings)
        {
            // TOP-MOST
            if (ParentForm != null)
                ParentForm.TopMost = settings.AlwaysOnTop;

            // ANTIALLIASING 
            int multiSampleTypeIndex = settings.AntialiasingLevel;
            // Steps the index down until the device reports support for the sample type or None is
            // reached. For example, if index 4 is missing from MultiSampleCaps but 3 is present, 3
            // is used.
            MultiSampleType multiSampleType = Converter.IntToEnum<MultiSampleType>(typeof(MultiSampleType), multiSampleTypeIndex);
            while (!_runtime.MultiSampleCaps.Contains(multiSampleType) && multiSampleType != MultiSampleType.None)
                multiSampleType = Converter.IntToEnum<MultiSampleType>(typeof(MultiSampleType), --multiSampleTypeIndex);

            _runtime.TextureScaleFactor = settings.TextureScaleFactor;
            _runtime.MultiSampleType = multiSampleType;
            _runtime.Camera.FieldOfView = settings.FieldOfView; // FIELD OF VIEW
            _runtime.Camera.Farplane = settings.Farplane; // FAR-PLANE
            _runtime.FillMode = settings.FillModeXna;
            _runtime.Hud.ShowCompass = settings.ShowCompass;
            _runtime.Hud.ShowLegend = settings.ShowLegend;
            _runtime.Hud.CompassScaleFactor = settings.CompassScaleFactor;
            _runtime.Hud.CompassScaleMode = settings.CompassScaleMode;
            _runtime.Hud.CompassPriority = settings.CompassPriority;
            _runtime.Hud.LegendScaleFactor = settings.LegendScaleFactor;
            _runtime.Hud.LegendScaleMode = settings.LegendScaleMode;
            // Subscribes the legend handler so the control is notified when the HUD fetches a
            // legend.
            _runtime.Hud.LegendFetched += OnRuntimeHudLegendFetched;
            _runtime.CullMode = settings.CullModeXna;
            _runtime.UntexturedSurfaceColor = ConverterXna.StringToXnaColor(settings.UntexturedSurfaceColor, "0 0 0");
            _runtime.AlphaThreshold = settings.AlphaThreshold;
            _runtime.MaxCollisionDistance = settings.MaxCollisionDistance;
            _runtime.CameraLightEnabled = settings.CameraLightEnabled;
            // Matches the saved effect by its ToString text. If none matches, the current effect
            // is kept; if several match, the last match wins.
            foreach (var effect in _runtime.EffectManager.Effects)
            {
                if (effect.ToString().Equals(settings.Effect))
                    _runtime.EffectManager.CurrentEffect = effect; // SET THE SAVED EFFECT
            }
            // Selects the environment by name before the environment properties below are set,
            // since they all apply to CurrentEnvironment. Reversing the order would write them to
            // the previous environment.
            foreach (Environment environment in _runtime.EnvironmentManager.Environments)
            {
                if (environment.Name.Equals(settings.Environment))
                    _runtime.EnvironmentManager.CurrentEnvironment = environment;
            }
            _runtime.EnvironmentManager.CurrentEnvironment.FogEnabled = settings.FogEnabled;
            _runtime.EnvironmentManager.CurrentEnvironment.AmbientLightColor = ConverterXna.StringToXnaColor(settings.AmbientIntensity, "0 0 0");
            // ClearColor is static on Environment, so the background color applies to every
            // environment. The environment's default clear color is passed as the fallback text.
            Environment.ClearColor = ConverterXna.StringToXnaColor(settings.BackgroundColor, ConverterXna.XnaColorToString(Environment.DefaultClearColor));
            _runtime.EnvironmentManager.CurrentEnvironment.CloudCover = settings.CloudCover;
            _runtime.EnvironmentManager.CurrentEnvironment.RealTime = settings.SyncSunToSystemTime;
            _runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightEnabled = settings.SunEnabled;
            // Turns the single shininess value into a gray color with equal red, green and blue.
            _runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightSpecularColor = new Microsoft.Xna.Framework.Graphics.Color(settings.SunShininess, settings.SunShininess, settings.SunShininess);
            _runtime.EnvironmentManager.CurrentEnvironment.TimeOfDay = settings.TimeOfDay;
            _runtime.Camera.CollisionDetection = settings.CollisionDetection;
            _runtime.Camera.PedestrianHeight = settings.PedestrianHeight;
            _runtime.Camera.Mode = settings.CameraMode;

            // Sets the auto-jump button from the current settings instance, so it is read from
            // GetInstance(false) rather than from the settings argument.
            _tsBtnAutoJump.Checked = ViewerSettings.GetInstance(false).AutomaticallyJumpToLastLocation;
        }

        #endregion
    }
}
