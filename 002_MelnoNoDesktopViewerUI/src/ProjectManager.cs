/*
 * Saves and restores the dock layout and per-tool settings of the viewer's tool windows in
 * CityViewerProject objects, including a default project kept in the user settings folder. Save
 * captures the dock panel layout as XML text, clones the current viewer settings and collects each
 * tool window's settings before serializing. RestoreSettings loads a project, optionally rebuilds
 * the layout and gives each tool window its matching settings. Every restore ends by publishing
 * the project through the static TemplateToolWindow.Project, and DefaultProject is updated
 * whenever a default project is restored or saved.
 */
#region Using

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using MelnoNo.DesktopViewer.UI.Tools;
using CityViewer.XML.Projects;
using CityViewer.XML.Settings;
using CityViewer.XML.Tools;
using log4net;
using WeifenLuo.WinFormsUI.Docking;

#endregion

namespace MelnoNo.DesktopViewer.UI
{
    #region Classes

    public static class ProjectManager
    {
        #region Properties

        /// <summary>
        /// This is the cached default project. It stays null until RestoreDefaultSettings runs or a
        /// default project is saved.
        /// </summary>
        public static CityViewerProject DefaultProject { private set; get; }

        private static string _DefaultSettingsFilename;

        /// <summary>
        /// Built on first use from RuntimeConstants.UserSettingsPath plus "ToolSettings.cvp", then
        /// cached. No separator is inserted, so the settings path has to end in one.
        /// </summary>
        private static string DefaultSettingsFilename
        {
            get
            {
                if (_DefaultSettingsFilename == null)
                {
                    _DefaultSettingsFilename = RuntimeConstants.UserSettingsPath + "ToolSettings.cvp";
                }

                return _DefaultSettingsFilename;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a fresh default project instead of reusing DefaultProject and saves the current
        /// layout and tool settings into it; Save then makes it the new DefaultProject.
        /// </summary>
        internal static void SaveDefaultSettings(IList<DockContent> listToolWindows, DockPanel dockPanel)
        {
            CityViewerProject project = new CityViewerProject { IsDefault = true, Filename = DefaultSettingsFilename };
            Save(project, listToolWindows, dockPanel);
        }

        /// <summary>
        /// When p is null, the project is read from strFilename and the dock layout is rebuilt from
        /// it. When p is given, only its tool settings are applied and the layout is left as it is.
        /// With bIsDefaultRestore, a missing file yields an empty project instead of an error.
        /// </summary>
        internal static CityViewerProject RestoreSettings(string strFilename, IList<DockContent> listToolWindows, DockPanel dockPanel, DeserializeDockContent deserializeDockContent, CityViewerProject p = null, bool bIsDefaultRestore = false)
        {
            try
            {
                bool bRestoreToolWindows = (p == null);

                if (p == null)
                {
                    if(bIsDefaultRestore && !File.Exists(strFilename))
                    {
                        p = new CityViewerProject();
                    }
                    else
                    {
                        p = CityViewerProject.Deserialize(strFilename);
                    }
                }

                // ResetContents clears the panel before LoadFromXml. A layout error is logged,
                // after breaking into an attached debugger, and the method still goes on to apply
                // the tool settings.
                if ((dockPanel != null) && (bRestoreToolWindows))
                {
                    //reset old windows
                    dockPanel.ResetContents();

                    try
                    {
                        if ((string.IsNullOrEmpty(p.DockStates) == false) &&
                        (deserializeDockContent != null))
                        {
                            // Save wrote DockStates with Encoding.Default, so the text is turned
                            // back into bytes with the same encoding.
                            using (
                                MemoryStream ms =
                                new MemoryStream(Encoding.Default.GetBytes(p.DockStates)))
                            {
                                dockPanel.LoadFromXml(ms, deserializeDockContent, true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (System.Diagnostics.Debugger.IsAttached)
                        {
                            System.Diagnostics.Debugger.Break();
                        }
                        ILog log = LogManager.GetLogger(typeof(CityViewerProject));
                        log.Error(ex.Message, ex);
                    }
                }

                //restore settings
                foreach (DockContent dockContent in listToolWindows)
                {
                    // Only TemplateToolWindow instances take settings. Each gets the first entry
                    // whose ClassName equals its full type name, ignoring case, and keeps its
                    // current settings when none matches.
                    TemplateToolWindow toolWindow = dockContent as TemplateToolWindow;
                    if (toolWindow != null)
                    {
                        //Restore Settings
                        string strFullName = toolWindow.GetType().FullName;
                        foreach (ToolSettings toolSettings in p.Settings)
                        {
                            if (toolSettings.ClassName.Equals(strFullName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                toolWindow.Settings = toolSettings;
                                break;
                            }
                        }
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // Missing-file and missing-folder errors reach the caller; any other failure, such
                // as a deserialization error, is only logged.
                throw;
            }
            catch (DirectoryNotFoundException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ILog log = LogManager.GetLogger(typeof(CityViewerProject));
                log.Error("RestoreSettings failed", ex);
            }

            // If deserialization failed, an empty project carrying the requested file name is
            // used, so callers always get a non-null project.
            if (p == null)
            {
                p = new CityViewerProject();
                p.Filename = strFilename;
            }

            // This is shared static state: every tool window sees the restored project through
            // TemplateToolWindow.Project.
            TemplateToolWindow.Project = p;

            return p;
        }

        /// <summary>
        /// On the first call DefaultProject is null, so the default file is loaded, or an empty
        /// project is made if the file is missing, and the layout is restored. Later calls reuse
        /// the cached project and only reapply tool settings.
        /// </summary>
        internal static CityViewerProject RestoreDefaultSettings(IList<DockContent> listToolWindows, DockPanel dockPanel, ToolStripContainer toolStripContainer, DeserializeDockContent deserializeDockContent)
        {
            CityViewerProject project = RestoreSettings(DefaultSettingsFilename, listToolWindows, dockPanel, deserializeDockContent, DefaultProject, true);
            project.IsDefault = true;
            DefaultProject = project;

            return project;
        }

        /// <summary>
        /// When strProjectDockStates is null, the current dock panel layout is captured. A non-null
        /// value is stored as given, and dockPanel is then not touched.
        /// </summary>
        internal static void Save(CityViewerProject project, IList<DockContent> listToolWindows, DockPanel dockPanel, string strProjectDockStates = null)
        {
            if (strProjectDockStates == null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    dockPanel.Focus();
                    // The layout is written as XML into memory, rewound to the start and read back
                    // as text into DockStates.
                    dockPanel.SaveAsXml(ms, Encoding.Default, true);
                    ms.Position = 0;
                    StreamReader sr = new StreamReader(ms);
                    project.DockStates = sr.ReadToEnd();
                }
            }
            else
            {
                project.DockStates = strProjectDockStates;
            }

            //store viewer settings
            project.ViewerSettings = ViewerSettings.GetInstance().Clone();
            // Settings are rebuilt from scratch. Tool windows whose Settings is null add nothing,
            // but every TemplateToolWindow still has its dirty flag reset.
            project.Settings.Clear();
            foreach (DockContent dockContent in listToolWindows)
            {
                TemplateToolWindow toolWindow = dockContent as TemplateToolWindow;
                if (toolWindow != null)
                {
                    ToolSettings toolSettings = toolWindow.Settings;
                    if (toolSettings != null)
                    {
                        project.Settings.Add(toolSettings);
                    }
                    toolWindow.ResetDirtyFlag();
                }
            }

            //store project
            project.Serialize();

            //keep default project synchronised
            if (project.IsDefault)
            {
                // A default project becomes the cached DefaultProject; any other project passes
                // its viewer settings to ViewerSettings.SetProjectSettings instead.
                DefaultProject = project;
            }
            else
            {
                //store latest settings
                ViewerSettings.SetProjectSettings(project.ViewerSettings);
            }
        }

        /// <summary>
        /// Sets the new file name before saving, so both this write and later Save calls use
        /// strFilename.
        /// </summary>
        internal static void SaveAs(CityViewerProject project, string strFilename, IList<DockContent> listToolWindows, DockPanel dockPanel, string strProjectDockStates = null)
        {
            project.Filename = strFilename;
            Save(project, listToolWindows, dockPanel, strProjectDockStates);
        }

        #endregion
    }

    #endregion
}
