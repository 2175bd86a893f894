using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Shared.UI.Forms;

namespace Shared.FeedbackClient
{
    /// <summary>
    /// Helper class to check, if a log file is available.
    /// </summary>
    /// <remarks>
    /// The logfile can only be checked if the FeedbackClient is integrated
    /// in the same process as a log4net instance is running.
    /// </remarks>
    public static class LogfileAccess
    {
        #region member variables

        /// <summary>
        /// Null means not checked yet; false is not cached, so both properties repeat the check
        /// until a log file is found.
        /// </summary>
        private static bool?        _bIsLogFileAvailable;
        private static string       _pathLogfile;
        private static MethodInfo   _methodFlushBuffers;

        #endregion

        #region properties

        //************************************************************************
        /// <summary>
        /// Return a flag if a logfile is available (ie. if the native log4net
        /// wrapper is loaded by the process or not)
        /// </summary>
        /// <returns>TRUE if a logfile is available, FALSE otherwise</returns>
        //************************************************************************
        public static bool IsLogFileAvailable
        {
            get
            {
                // Once found, the path is kept; a false result makes every access search the disk
                // again.
                if (!_bIsLogFileAvailable.HasValue || !_bIsLogFileAvailable.Value)
                {
                    CheckLogfile();
                }

                return _bIsLogFileAvailable != null && _bIsLogFileAvailable.Value;
            }
        }

        //************************************************************************
        /// <summary>
        /// Return the logfile, if it is available.
        /// </summary>
        /// <returns>Path to logfile, or NULL if loggin is disabled or not available</returns>
        //************************************************************************
        public static string LogFile
        {
            get
            {
                if (!_bIsLogFileAvailable.HasValue || !_bIsLogFileAvailable.Value)
                {
                    CheckLogfile();
                }

                // this might be useful to ensure all log entries are written when the exception happens
                if (_methodFlushBuffers != null)
                {
                    // Flushes on every read of LogFile, so the file holds the latest entries when
                    // it is opened.
                    _methodFlushBuffers.Invoke(null, null);
                }

                return _pathLogfile;
            }
        }

        #endregion

        #region logfile checking and opening

        //************************************************************************
        /// <summary>
        /// Check if any log file is available. This checks if the Shared.dll is
        /// present in the same folder than FeedbackClient.dll and then loads the
        /// assembly and checks the logfile path.
        /// </summary>
        //************************************************************************
        private static void CheckLogfile()
        {
            // Reset first so any failure below, caught silently, leaves "no log file" rather than
            // stale data.
            _bIsLogFileAvailable = false;
            _pathLogfile = null;

            try
            {
                // should the Shared.DLL not be in the same directory as the assembly currently
                // executing, then this file is not available and there is no logfile
                if (File.Exists(Path.Combine(Path.GetDirectoryName(typeof(LogfileAccess).Assembly.Location), "Shared.dll")))
                {
                    // (re)load the Shared assembly from the location desiribed as the ApplicationBase
                    Type type = System.Reflection.Assembly.Load("Shared").GetType("Shared.Log.log4netConfigurator");
                    // Static property, read via reflection so this assembly has no compile-time
                    // dependency on Shared.
                    string log = (string)type.GetProperty("LogFilePhysical", BindingFlags.Static | BindingFlags.Public).GetValue(type, null);
                    if (!String.IsNullOrEmpty(log))
                    {
                        _methodFlushBuffers = type.GetMethod("FlushBuffers");
                        // this might be useful to ensure all log entries are written when the exception happens
                        if (_methodFlushBuffers != null)
                        {
                            _methodFlushBuffers.Invoke(null, null);
                        }

                        // check if the log file exists or if we need to check for the rolling log file appendix
                        string strExtension = Path.GetExtension(log);
                        // check for rolling log files
                        string[] strFilenames = Directory.GetFiles(Path.GetDirectoryName(log), Path.GetFileNameWithoutExtension(log) + "*" + strExtension + "*");
                        List<FileInfo> fileInfos = new List<FileInfo>();
                        foreach (string strFilename in strFilenames)
                        {
                            fileInfos.Add(new FileInfo(strFilename));
                        }
                        if (fileInfos.Count > 0)
                        {
                            // there is a newer rolling log file
                            fileInfos.Sort(CompareFileInfo);
                            _pathLogfile = fileInfos[0].FullName;
                            _bIsLogFileAvailable = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        //************************************************************************
        /// <summary>
        /// Compare two file infos
        /// </summary>
        /// <param name="x">First element</param>
        /// <param name="y">Second element</param>
        /// <returns>0 if equal, -1 if x is more recent than y, 1 if y is more recent than x</returns>
        //************************************************************************
        public static int CompareFileInfo(FileInfo x, FileInfo y)
        {
            // Negated to sort in descending order of last write time.
            return -(x.LastWriteTime.CompareTo(y.LastWriteTime));
        }

        //************************************************************************
        /// <summary>
        /// Opens the log file using an exlorer representation and sets
        /// the focus to the file itself. Shows an error message box
        /// if no log file can be found
        /// </summary>
        /// <param name="owner">Error message dialog's owner</param>
        //************************************************************************
        public static void OpenLogFileInExplorer(IWin32Window owner = null)
        {
            // Each LogFile read runs the check and flush again.
            if (File.Exists(LogFile))
            {
                // open a file explorer instance focussing on the log file itself
                string args = string.Format("/Select, {0}", LogFile);

                try
                {
                    Process.Start(new ProcessStartInfo("Explorer.exe", args));
                }
                catch (Exception)
                {
                    // display the log file (last chance)
                    TemplateMessageBox.Show(owner, "Log file", LogFile, null, MessageBoxButtons.OK, null, null, true);
                }
            }
            else if (Directory.Exists(Path.GetDirectoryName(LogFile)))
            {
                // open a file explorer instance focussing on the log files directory itself
                string args = string.Format("/Select, {0}", Path.GetDirectoryName(LogFile));

                try
                {
                    Process.Start(new ProcessStartInfo("Explorer.exe", args));
                }
                catch (Exception)
                {
                    // display the log file (last chance)
                    TemplateMessageBox.Show(owner, "Log file", Path.GetDirectoryName(LogFile), null, MessageBoxButtons.OK, null, null, true);
                }
            }
        }

        #endregion
    }
}
