/*
 * Reads option values from the registry and registers, removes or checks the application's file
 * type and URL protocol handlers. Readers try the machine-wide Options key first and fall back to
 * the current user's key. Writers use the machine-wide classes root only when CanWriteRegistry
 * holds; otherwise, or after a failure there, they write under the current user's
 * Software\Classes. Each registry block catches and logs its exception, so a failed hive does not
 * stop the other. Checks compare the stored open command with the quoted entry assembly path built
 * by ToShortPathName, the same string the writers store.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using log4net;
using Microsoft.Win32;
using Shared.UpdateClient.Client;

namespace MelnoNo.WebViewer.Utils
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Machine-wide writes are attempted on OS major versions below 6 without checking rights;
        /// from version 6 on, membership in the built-in Administrators group is required.
        /// </summary>
        public static bool CanWriteRegistry
        {
            get { return Environment.OSVersion.Version.Major < 6 || HasAdminRights(); }
        }

        /// <summary>
        /// Key LocalMachine\Software\[ProductId]\Options DirectoryRoot(Path, default is "")
        /// Key CurrentUser\Software\[ProductId]\Options DirectoryRoot(Path, default is "")
		/// </summary>
        /// <returns></returns>
        internal static string GetDirectoryRoot()
        {
            // The machine value wins: if it exists it is returned even when the user key also has
            // one, and an exception here is logged before the user key is tried.
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + UpdateClient.ProductId + @"\Options",
                                                                   false);
                if (key != null)
                {
                    object vv = key.GetValue("DirectoryRoot");
                    if (vv != null)
                    {
                        return Convert.ToString(vv);
                    }
                }
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(typeof(RegistryHelper)).Error(exc.Message, exc);
            }

            // Reached when the machine key or value is missing or reading it threw.
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\" + UpdateClient.ProductId + @"\Options",
                                                                       false);
                if (key != null)
                {
                    object vv = key.GetValue("DirectoryRoot");
                    if (vv != null)
                    {
                        return Convert.ToString(vv);
                    }
                }
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(typeof(RegistryHelper)).Error(exc.Message, exc);
            }

            // Null when neither hive has a DirectoryRoot value or both lookups failed.
            return null;
        }

        /// <summary>
        /// Key LocalMachine\Software\[ProductId]\Options DisableUpdates(1 = disable updates, rest is default)
        /// Key CurrentUser\Software\[ProductId]\Options DisableUpdates(1 = disable updates, rest is default)
		/// </summary>
        /// <returns></returns>
        public static bool IsUpdateDisabled()
        {
            // A machine value that exists decides alone, even when it is not 1. The user key is
            // read only when the machine key or value is missing or reading it threw.
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + UpdateClient.ProductId + @"\Options",
                                                                   false);
                if (key != null)
                {
                    object vv = key.GetValue("DisableUpdates");
                    if (vv != null)
                    {
                        // Convert.ToInt32 accepts a DWORD or a numeric string, so "1" also
                        // disables updates. A non-numeric string throws, is logged, and leads on
                        // to the user key.
                        return Convert.ToInt32(vv) == 1;
                    }
                }
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(typeof(RegistryHelper)).Error(exc.Message, exc);
            }

            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\" + UpdateClient.ProductId + @"\Options",
                                                                       false);
                if (key != null)
                {
                    object vv = key.GetValue("DisableUpdates");
                    if (vv != null)
                    {
                        return Convert.ToInt32(vv) == 1;
                    }
                }
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(typeof(RegistryHelper)).Error(exc.Message, exc);
            }

            // Updates stay enabled when no hive supplies a value.
            return false;
        }

        public static bool AssociateFiletypes()
        {
            // Each result is stored before combining, so both registrations always run; the result
            // is true if either succeeded.
            bool projReg = AssociateProject();
            bool modRev = AssociateModel();
            return projReg || modRev;
        }

        internal static bool DisassociateFiletypes()
        {
            // Both removals always run, and the result is true if either reports success.
            bool projRegDel = DisassociateProject();
            bool modRegDel = DisassociateModel();
            return projRegDel || modRegDel;
        }

        #region FileReg rep

        public static bool AssociateModel()
        {
            // The && short-circuits, so if the first extension fails at both levels the second is
            // never registered.
            return AssociateFiletype(".ccf", "CityViewer.CompactCityModel", 0) &&
                   AssociateFiletype(".zcf", "CityViewer.ZippedCompactCityModel", 0);
        }

        internal static bool DisassociateModel()
        {
            // Short-circuits like AssociateModel, so the second removal is skipped when the first
            // returns false.
            return DisassociateFiletype(".ccf", "CityViewer.CompactCityModel") &&
                   DisassociateFiletype(".zcf", "CityViewer.ZippedCompactCityModel");
        }

        public static bool AssociateProject()
        {
            return AssociateFiletype(".cvp", "CityViewer.CityViewerProject", 0);
        }

        internal static bool DisassociateProject()
        {
            return DisassociateFiletype(".cvp", "CityViewer.CityViewerProject");
        }

        /// <summary>
        /// Registers one extension and its programmatic identifier, at machine level when allowed
        /// and otherwise per user. Returns true after the first level that completes, and false
        /// when both throw.
        /// </summary>
        private static bool AssociateFiletype(string strExtension, string strId, int iIconId)
        {
            #region machine level

            try
            {
                // When this is false, the machine block is skipped without an exception and
                // control falls through to the per-user block.
                if (CanWriteRegistry)
                {
                    // Remove FileTypes if exist
                    if (Registry.ClassesRoot.OpenSubKey(strExtension) != null)
                    {
                        // Existing trees are deleted before being recreated, so no stale subkeys
                        // such as an old command survive.
                        Registry.ClassesRoot.DeleteSubKeyTree(strExtension);
                    }
                    if (Registry.ClassesRoot.OpenSubKey(strId) != null)
                    {
                        Registry.ClassesRoot.DeleteSubKeyTree(strId);
                    }

                    // Create Filetype Associations
                    Registry.ClassesRoot.CreateSubKey(strExtension).SetValue("", strId);
                    // The identifier key's default value holds the extension text, and its subkeys
                    // point the icon and the open verb at the entry assembly.
                    using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(strId))
                    {
                        // Description
                        key.SetValue("", strExtension);

                        // File type icon
                        Uri uri = new Uri(Assembly.GetEntryAssembly().CodeBase);
                        // The icon value is the quoted path, a comma and the icon index, e.g.
                        // "C:\App\v.exe",0 for index 0.
                        key.CreateSubKey("DefaultIcon").SetValue("", ToShortPathName(uri.LocalPath) + "," + iIconId);

                        // Launch command
                        key.CreateSubKey(@"shell\open\command").SetValue("", ToShortPathName(uri.LocalPath) + " \"%1\"");
                    }

                    // Returning here means nothing is written per user once machine-level
                    // registration has succeeded.
                    return true;
                }
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(typeof(RegistryHelper)).Error(exc.Message, exc);
            }
            #endregion

            #region current user level
            // Reached when machine writes are not allowed or threw; the tree under
            // Software\Classes mirrors the machine layout.
            try
            {
                // Remove FileTypes if exist
                if (Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + strExtension) != null)
                {
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + strExtension);
                }
                if (Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + strId) != null)
                {
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + strId);
                }

                // Create Filetype Associations
                Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + strExtension).SetValue("", strId);
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + strId))
                {
                    // Description
                    key.SetValue("", strExtension);

                    // File type icon
                    Uri uri = new Uri(Assembly.GetEntryAssembly().CodeBase);
                    key.CreateSubKey("DefaultIcon").SetValue("", ToShortPathName(uri.LocalPath) + "," + iIconId);

                    // Launch command
                    key.CreateSubKey(@"shell\open\command").SetValue("", ToShortPathName(uri.LocalPath) + " \"%1\"");
                }

                return true;
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(typeof(RegistryHelper)).Error(exc.Message, exc);
            }
            #endregion

            // Reached only when the per-user block also threw.
            return false;
        }

        private static bool DisassociateFiletype(string strExtension, string strId)
        {
            // Both levels are attempted independently; the flag is true if at least one level
            // finished without an exception.
            bool bSuccess = false;

            #region machine level
            // This step does not check CanWriteRegistry: without write access the machine deletion
            // throws and is logged, and the per-user deletion still runs.
            try
            {
                // Remove FileTypes if exist
                if (Registry.ClassesRoot.OpenSubKey(strExtension) != null)
                {
                    Registry.ClassesRoot.DeleteSubKeyTree(strExtension);
                }
                if (Registry.ClassesRoot.OpenSubKey(strId) != null)
                {
                    Registry.ClassesRoot.DeleteSubKeyTree(strId);
                }

                bSuccess = true;
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(typeof(RegistryHelper)).Error(exc.Message, exc);
            }
            #endregion

            #region current user level
            try
            {
                // Remove FileTypes if exist
                if (Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + strExtension) != null)
                {
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + strExtension);
                }
                if (Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + strId) != null)
                {
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + strId);
                }

                bSuccess = true;
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(typeof(RegistryHelper)).Error(exc.Message, exc);
            }
            #endregion

            return bSuccess;
        }

        public static bool IsModelFiletypeAssociated()
        {
            return IsFiletypeAssociated(".ccf", "CityViewer.CompactCityModel");
        }

        public static bool IsProjectFiletypeAssociated()
        {
            return IsFiletypeAssociated(".cvp", "CityViewer.CityViewerProject");
        }

        /// <summary>
        /// IsFiletypeAssociated returns true if file type is associated to this application. Mismatch between current exe and REG entry are ignored!!!
        /// </summary>
        /// <param name="strExtension"></param>
        /// <param name="strProgId"></param>
        /// <returns></returns>
        private static bool IsFiletypeAssociated(string strExtension, string strProgId)
        {
            // Machine-level and per-user matches are OR-ed, so a matching entry at either level is
            // enough.
            bool bSuccess = false;

            #region machine level
            try
            {
                RegistryKey rkey = Registry.ClassesRoot.OpenSubKey(strExtension);
                if (rkey != null)
                {
                    rkey = Registry.ClassesRoot.OpenSubKey(strProgId);
                    if (rkey != null)
                    {
                        // Registry key names are case-insensitive, so this finds the
                        // shell\open\command key the writers create.
                        rkey = rkey.OpenSubKey(@"Shell\Open\Command");

                        if (rkey != null)
                        {
                            // If the command key has no default value, cmd is null and the Equals
                            // call below throws; the exception is logged and this level counts as
                            // not matching.
                            string cmd = (string)rkey.GetValue(string.Empty);
                            Uri codeUri = new Uri(Assembly.GetEntryAssembly().CodeBase);

                            // A match needs the exact quoted entry assembly path followed by a
                            // space and "%1", ignoring case, so a command that points at another
                            // copy of the executable gives false.
                            bSuccess = cmd.Equals(ToShortPathName(codeUri.LocalPath) + " \"%1\"",
                                                  StringComparison.InvariantCultureIgnoreCase);
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                LogManager.GetLogger(typeof(RegistryHelper)).Error(exc.Message, exc);
            }
            #endregion

            #region current user level
            try
            {
                RegistryKey rkey = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + strExtension);
                if (rkey != null)
                {
                    rkey = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + strProgId);
                    if (rkey != null)
                    {
                        rkey = rkey.OpenSubKey(@"Shell\Open\Command");

                        if (rkey != null)
                        {
                            string cmd = (string)rkey.GetValue(string.Empty);
                            Uri codeUri = new Uri(Assembly.GetEntryAssembly().CodeBase);

                            // When the machine level already matched, the || skips the per-user
                            // comparison entirely.
                            bSuccess = bSuccess || cmd.Equals(ToShortPathName(codeUri.LocalPath) + " \"%1\"",
                                                              StringComparison.InvariantCultureIgnoreCase);
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                LogManager.GetLogger(typeof(RegistryHelper)).Error(exc.Message, exc);
            }
            #endregion

            return bSuccess;
        }

        #endregion

        #region URLReg rep

        /// <summary>
        /// Registers a URL scheme key carrying the "URL Protocol" marker, so the shell passes the
        /// whole URL as %1 to the entry assembly. It uses the same machine-then-user fallback as
        /// AssociateFiletype.
        /// </summary>
        public static bool AssociateUrl()
        {
            #region machine level
            try
            {
                // The machine block is skipped when writes are not allowed and abandoned on an
                // exception; either way the per-user block runs next.
                if (CanWriteRegistry)
                {
                    // Remove FileTypes if exist
                    if (Registry.ClassesRoot.OpenSubKey("cityviewer") != null)
                    {
                        Registry.ClassesRoot.DeleteSubKeyTree("cityviewer");
                    }

                    // Create Filetype Associations
                    using (RegistryKey key = Registry.ClassesRoot.CreateSubKey("cityviewer"))
                    {
                        key.SetValue("", @"URL: CityViewer Protocol");
                        // The empty "URL Protocol" value is what marks this key as a URL scheme
                        // handler rather than a plain file type.
                        key.SetValue(@"URL Protocol", "");
                        key.SetValue(@"FriendlyTypeName", "CityViewer Protocol");

                        // File type icon
                        Uri uri = new Uri(Assembly.GetEntryAssembly().CodeBase);
                        // The icon index is fixed at 0 here; string concatenation turns it into
                        // ",0".
                        key.CreateSubKey("DefaultIcon").SetValue("", ToShortPathName(uri.LocalPath) + "," + 0);

                        // Launch command
                        key.CreateSubKey(@"shell\open\command").SetValue("", ToShortPathName(uri.LocalPath) + " \"%1\"");
                    }

                    return true;
                }
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(typeof(RegistryHelper)).Error(exc.Message, exc);
            }
            #endregion

            #region current user level
            try
            {
                // Remove FileTypes if exist
                if (Registry.CurrentUser.OpenSubKey(@"Software\Classes\cityviewer") != null)
                {
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\cityviewer");
                }

                // Create Filetype Associations
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\cityviewer"))
                {
                    key.SetValue("", @"URL: CityViewer Protocol");
                    key.SetValue(@"URL Protocol", "");
                    key.SetValue(@"FriendlyTypeName", "CityViewer Protocol");

                    // File type icon
                    Uri uri = new Uri(Assembly.GetEntryAssembly().CodeBase);
                    key.CreateSubKey("DefaultIcon").SetValue("", ToShortPathName(uri.LocalPath) + "," + 0);

                    // Launch command
                    key.CreateSubKey(@"shell\open\command").SetValue("", ToShortPathName(uri.LocalPath) + " \"%1\"");
                }

                // Per-user registration succeeded; the false below is reached only when both
                // levels threw.
                return true;
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(typeof(RegistryHelper)).Error(exc.Message, exc);
            }
            #endregion

            return false;
        }

        internal static bool DisassociateUrl()
        {
            // True if either deletion block completed.
            bool bSuccess = false;

            #region machine level
            try
            {
                // Remove FileTypes if exist
                if (Registry.ClassesRoot.OpenSubKey("cityviewer") != null)
                {
                    Registry.ClassesRoot.DeleteSubKeyTree("cityviewer");
                }

                bSuccess = true;
            }
            catch (System.UnauthorizedAccessException exc)
            {
                // Only UnauthorizedAccessException is caught in both blocks. Any other exception
                // type propagates to the caller, and if the machine block throws one, the per-user
                // block never runs.
                LogManager.GetLogger(typeof(RegistryHelper)).Error(exc.Message, exc);
            }
            #endregion

            #region current user level
            try
            {
                // Remove FileTypes if exist
                if (Registry.CurrentUser.OpenSubKey(@"Software\Classes\cityviewer") != null)
                {
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\cityviewer");
                }

                bSuccess = true;
            }
            catch (System.UnauthorizedAccessException exc)
            {
                LogManager.GetLogger(typeof(RegistryHelper)).Error(exc.Message, exc);
            }
            #endregion

            return bSuccess;
        }

        /// <summary>
        /// returns true if url is associated to this application. Mismatch between current exe and REG entry are ignored!!!
        /// </summary>
        /// <returns></returns>
        public static bool IsUrlAssociated()
        {
            // When the per-user command key exists, its comparison overwrites the machine result
            // instead of OR-ing with it, so the per-user entry decides; otherwise the machine
            // result stands.
            bool bSuccess = false;

            #region machine level
            try
            {
                RegistryKey rkey = Registry.ClassesRoot.OpenSubKey("cityviewer");
                if (rkey != null)
                {
                    rkey = rkey.OpenSubKey(@"Shell\Open\Command");

                    if (rkey != null)
                    {
                        // A missing default value gives null here, so Equals throws and the
                        // exception is logged, leaving this level's result unchanged.
                        string cmd = (string)rkey.GetValue(string.Empty);
                        Uri codeUri = new Uri(Assembly.GetEntryAssembly().CodeBase);

                        bSuccess = cmd.Equals(ToShortPathName(codeUri.LocalPath) + " \"%1\"",
                                              StringComparison.InvariantCultureIgnoreCase);
                    }
                }
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(typeof(RegistryHelper)).Error(exc.Message, exc);
            }
            #endregion

            #region current user level
            try
            {
                RegistryKey rkey = Registry.CurrentUser.OpenSubKey(@"Software\Classes\cityviewer");
                if (rkey != null)
                {
                    rkey = rkey.OpenSubKey(@"Shell\Open\Command");

                    if (rkey != null)
                    {
                        string cmd = (string)rkey.GetValue(string.Empty);
                        Uri codeUri = new Uri(Assembly.GetEntryAssembly().CodeBase);

                        bSuccess = cmd.Equals(ToShortPathName(codeUri.LocalPath) + " \"%1\"",
                                              StringComparison.InvariantCultureIgnoreCase);
                    }
                }
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(typeof(RegistryHelper)).Error(exc.Message, exc);
            }
            #endregion

            return bSuccess;
        }
        #endregion

        /// <summary>
        /// Returns true when the current Windows identity is the built-in Administrators SID itself
        /// or lists it among its group SIDs. Returns false when no identity or user SID is
        /// available.
        /// </summary>
        public static bool HasAdminRights()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            if (identity == null || identity.User == null)
            {
                return false;
            }

            var localSidAdmin = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            // SecurityIdentifier compares with == by value, so two separately created instances of
            // the same SID compare equal.
            bool isLocalAdmin = identity.User == localSidAdmin;

            bool isAdmin = false;
            if (!isLocalAdmin && identity.Groups != null)
            {
                var sidAdmin = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                foreach (IdentityReference group in identity.Groups)
                {
                    // References that are not SIDs are skipped by the as-cast.
                    var sid = group as SecurityIdentifier;
                    if (sid != null)
                    {
                        if (sid == sidAdmin)
                        {
                            isAdmin = true;
                            break;
                        }
                    }
                }
            }

            return isLocalAdmin || isAdmin;
        }

        /// <summary>
        /// This function wraps a path name in quotes.
        /// </summary>
        /// <param name="strLongName">long path name</param>
        /// <returns>quoted path name</returns>
        private static string ToShortPathName(string strLongName)
        {
            // Wraps the path in double quotes so a path with spaces stays one token; e.g.
            // C:\Program Files\App\v.exe becomes "C:\Program Files\App\v.exe".
            return @"""" + strLongName + @"""";
        }
    }
}
