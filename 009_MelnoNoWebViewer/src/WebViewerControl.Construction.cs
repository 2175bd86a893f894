/*
 * Builds and registers the embeddable viewer control. The constructor detects the host process,
 * moves an older settings directory, configures log4net and logs a startup summary. It then runs
 * MainInit and Initialize, hides a fixed set of toolbars and marks the instance initialized. The
 * static COM register and unregister functions write and remove the class, AppId and per-user
 * Ext\\Stats registry entries, each section in its own try block, and shut logging down in
 * finally. The drag-and-drop, memory-warning, collision-hint and UpdateModel paths all return
 * early until IsInitialized holds.
 */
using System;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;
using System.Threading;
using DevExpress.XtraEditors;
using log4net;
using NetTopologySuite.Geometries;
using Location = Shared.Classes.Location;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Semantic;
using MelnoNo.WebViewer.Properties;
using MelnoNo.WebViewer.UI.General;
using Shared.Auth;
using Shared.Classes;
using Shared.UI.Forms;
using Shared.Assembly;
using Shared.Log;
using Shared.FeedbackClient;
using Microsoft.Win32;
using Shared.ProxyClient.XML;
using Shared.UpdateClient;
using CityViewer.XML.Tools;
using CityViewer.XML.Projects;
using WebViewer;

namespace MelnoNo.WebViewer
{
	/// <summary>
	/// Main Control
	/// </summary>
	public partial class WebViewerControl : UserControl, IWebViewerNETEvents, IObjectSafety, IWebViewerAccess, IBrowserProxy, ICityViewerControl
	{
		private int _GetBrowserProxyEventTrys = 20;
		private bool _bUserLocationTextInput = true;

		internal bool bDEBUGHideTriangles { get; set; }

		/// <summary>
		/// These assembly-info properties read attributes of the assembly that declares this
		/// instance's runtime type, so they describe the control's DLL rather than the host
		/// process.
		/// </summary>
		public string Product
		{
			get { return Paths.GetAssemblyProduct(GetType().Assembly); }
		}

		public string Company
		{
			get { return Paths.GetAssemblyCompany(GetType().Assembly); }
		}

		public string Version
		{
			get { return Paths.GetAssemblyVersion(GetType().Assembly, false); }
		}

		/// <summary>
		/// Build is the revision number that RegisterClass appends to Version to name the
		/// per-version InprocServer32 subkey, e.g. Version 3.2.0 with Build 15 gives 3.2.0.15.
		/// </summary>
		public int Build
		{
			get { return Paths.GetAssemblyRevision(GetType().Assembly); }
		}

		public string Description
		{
			get { return Paths.GetAssemblyDescription(GetType().Assembly); }
		}

		public string Copyright
		{
			get { return Paths.GetAssemblyCopyright(GetType().Assembly); }
		}

		public KeyEventHandler<string, object> ToolInteropEvents { get; private set; }

		public event EventHandler<EventArgs<Exception>> ModelLoadingFailed;
		public event EventHandler<EventArgs<string>> ModelLoading;
		public event EventHandler ModelClosed;
		public event EventHandler<EventArgs<CityModel>> ModelLoaded;

		public WebViewerControl()
		{
			// All construction steps share one try; on any exception the error is logged as fatal,
			// buffers are flushed and the last-chance handler runs, leaving _bInitialized false so
			// the guarded handlers below stay inert.
			try
			{
				// The lock keeps instance numbers unique when controls are created on several
				// threads; the first control gets 0, and only instance 0 adds the version to the
				// startup log.
				lock (_instanceLock)
				{
					_iInstance = _iInstanceCounter++;
				}

				// As long as this flag stays true, CheckMemoryCritical never shows its tooltip,
				// because that method requires browser mode to be off.
				RuntimeConstants.IsInBrowserMode = true;

				// Host detection goes by the executable's file name: a name containing "iexplore",
				// or one containing "test" when WebViewerExeAsIE is set, sets the flag; e.g.
				// "iexplore.exe" matches, while "other.exe" takes the else branch.
				string strProcessPath = Process.GetCurrentProcess().MainModule.FileName;
				string strProcessName = Path.GetFileName(strProcessPath);
				if (strProcessName != null && (strProcessName.ToLower().Contains("iexplore") || (WebViewerExeAsIE && strProcessName.ToLower().Contains("test"))))
					RuntimeConstants.IsRunningInInternetExplorer = true;
				else
					InternetExplorer.SetNotRunningInInternetExplorer();

				// Console logging is on when UseConsole is set or a debugger is attached.
				bool bUseConsole = UseConsole || Debugger.IsAttached;

				Console.WriteLine(Paths.ProductTempPath);
				Console.WriteLine(Paths.GlobalSettingsPath);
				Console.WriteLine(Paths.UserSettingsPath);

				// The move runs before log4net is configured because the log configuration file is
				// read from under GlobalSettingsPath, which the move may fill.
				MoveOldProgramDataDirectoryToNewLocation();

				log4netConfigurator.Configure(Path.Combine(RuntimeConstants.GlobalSettingsPath, "log_.xml"), bUseConsole);

				StringBuilder sbStartInfo = new StringBuilder();
				Exception exLegacy = RuntimePolicyHelper.LegacyV2RuntimeEnabledException;
				// The legacy-runtime outcome is logged as a flag; the failure message is appended
				// only when an exception was captured, and that exception is also passed to the
				// Info call at the end.
				string strLegacy = LegacyV2RuntimeEnabledSuccessfully ? "LegacyV2RuntimeEnabledSuccessfully" : "LegacyV2RuntimeEnabledFailed " + (exLegacy != null ? exLegacy.Message : "");
				sbStartInfo.Append("Start new WebViewer instance (" + _iInstance + ") ").Append(strLegacy);

				// In this branch the label starts as "Firefox" and becomes "Chrome" when the
				// process name contains chrome.exe; the file version is read only when the
				// executable path exists, and without one the entry is just the label in brackets.
				if (RuntimeConstants.IsRunningInFirefox)
				{
					string strBrowserVersion = null;
					string strBrowser = "Firefox";
					if (strProcessName != null && strProcessPath != null && File.Exists(strProcessPath))
					{
						if (strProcessName.ToLower().Contains("chrome.exe"))
							strBrowser = "Chrome";

						strBrowserVersion = FileVersionInfo.GetVersionInfo(strProcessPath).FileVersion;
					}

					if (string.IsNullOrEmpty(strBrowserVersion))
						sbStartInfo.Append("(" + strBrowser + ")");
					else
						sbStartInfo.Append("(" + strBrowser + " " + strBrowserVersion + ")");
				}
				else
				{
					// Otherwise the entry names the browser, adds the version only when one is
					// found and adds a protected-mode marker when that mode is on.
					sbStartInfo.Append("(Internet Explorer ");
					string strIEVersion = InternetExplorer.GetVersion();
					if (!string.IsNullOrEmpty(strIEVersion))
						sbStartInfo.Append(strIEVersion + " ");

					if (InternetExplorer.IsInProtecteMode)
						sbStartInfo.Append(" [Protected mode]");

					sbStartInfo.Append(")");
				}

				if (_iInstance == 0)
					sbStartInfo.AppendLine(" (WebViewer Version=" + GetVersion() + ")");

				// Each path goes on its own line so the log shows where temp files, global and
				// user settings and the physical log file live for this run.
				sbStartInfo.AppendLine(" (CodeBase=" + new Uri(GetType().Assembly.CodeBase).AbsolutePath + ")");
				sbStartInfo.AppendLine(" (ProductTempPath=" + RuntimeConstants.ProductTempPath + ")");
				sbStartInfo.AppendLine(" (GlobalSettingsPath=" + RuntimeConstants.GlobalSettingsPath + ")");
				sbStartInfo.AppendLine(" (UserSettingsPath=" + RuntimeConstants.UserSettingsPath + ")");
				sbStartInfo.AppendLine(" (LogFilePhysical=" + log4netConfigurator.LogFilePhysical + ")");

				log4net.LogManager.GetLogger(GetType()).Info(sbStartInfo.ToString(), exLegacy);

				// Setup runs before the toolbar calls and before the hint dictionary and the
				// initialized flag are set, so a failure in either setup call leaves the control
				// uninitialized.
				MainInit();
				Initialize();

				// Eight fixed toolbar ids are each passed with 0; the ids are defined by
				// ShowToolbar and are not interpreted here.
				ShowToolbar(2000010, 0);
				ShowToolbar(2000020, 0);
				ShowToolbar(3000030, 0);
				ShowToolbar(3000040, 0);
				ShowToolbar(3000050, 0);
				ShowToolbar(3000060, 0);
				ShowToolbar(3000070, 0);
				ShowToolbar(3000080, 0);

				// The dictionary is created only after every earlier step succeeded;
				// CheckCollisionHint uses it only behind IsInitialized.
				_dicCheckCollisionHint = new Dictionary<object, bool>();
				_bInitialized = true;
			}
			catch (Exception ex)
			{
				log4net.LogManager.GetLogger(GetType()).Fatal(ex.Message, ex);
				log4netConfigurator.FlushBuffers();
				LastChanceExceptionHandler.ProcessException("Exception in WebViewerControl constructor", ex, false);
			}
		}

		/// <summary>
		/// The new directory is the grandparent of GlobalSettingsPath and the old one is a
		/// CityViewer.XML sibling of it; e.g. with "C:\\P\\App\\Settings\\" the new directory is
		/// C:\\P\\App and the old one C:\\P\\CityViewer.XML.
		/// </summary>
		private void MoveOldProgramDataDirectoryToNewLocation()
		{
			string strNewDirectory = Path.GetDirectoryName(Path.GetDirectoryName(RuntimeConstants.GlobalSettingsPath));
			string strOldDirectory = Path.Combine(Path.GetDirectoryName(strNewDirectory), "CityViewer.XML");

			if (!Directory.Exists(strOldDirectory))
				return;

			// The move happens only when the new directory is missing or has no files in any
			// subdirectory, so a directory that already holds files is left alone.
			if (!Directory.Exists(strNewDirectory) || Directory.GetFiles(strNewDirectory, "*.*", SearchOption.AllDirectories).Length == 0)
			{
				try
				{
					// A failed move is swallowed so the constructor carries on with startup.
					Shared.Classes.Tools.SaveMoveDirectory(strOldDirectory, strNewDirectory, false);
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Hands out one shared ProgressController: the first caller becomes its owner, that owner
		/// gets the same instance on later calls, and any other owner gets null while the field is
		/// set.
		/// </summary>
		ProgressController ICityViewerControl.GetProgressController(object objOwner)
		{
			if (_progressController != null)
			{
				if (_progressController.Owner != objOwner)
					return null;

				return _progressController;
			}

			_progressController = new ProgressController(_tspOperation, objOwner, OnProgressControllerReleased);
			return _progressController;
		}

		/// <summary>
		/// Runs when the assembly is registered for COM. Logging goes to an installation log config
		/// next to the DLL. Three independent sections each catch their own errors, so a failure in
		/// one still lets the others run, and log4net is shut down in finally.
		/// </summary>
		[ComRegisterFunction]
		public static void RegisterClass(string key)
		{
			try
			{
				Console.WriteLine("RegisterClass: " + key);

				try
				{
					string strDirectory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
					if (strDirectory != null)
						log4netConfigurator.Configure(Path.Combine(strDirectory, "error_log_installation.xml"), false);

					// The key may carry a HKEY_CLASSES_ROOT\\ prefix, which is stripped so it can
					// be opened relative to Registry.ClassesRoot; e.g.
					// "HKEY_CLASSES_ROOT\\CLSID\\{x}" becomes "CLSID\\{x}".
					StringBuilder sbKey = new StringBuilder(key);
					sbKey.Replace("HKEY_CLASSES_ROOT\\", "");

					RegistryKey keyClass = Registry.ClassesRoot.OpenSubKey(sbKey.ToString(), true);
					if (keyClass != null)
					{
						// Links the class to the same AppId GUID that the second section creates.
						keyClass.SetValue("AppId", "{0803DD33-04F2-41F4-8795-6FAF8AC6252D}", RegistryValueKind.String);

						// Control and Programmable are empty marker subkeys; each is closed at
						// once, because only its existence matters.
						RegistryKey keyControl = keyClass.CreateSubKey("Control");
						if (keyControl != null)
							keyControl.Close();
						else
							log4net.LogManager.GetLogger(typeof(WebViewerControl)).Warn("Could not create Registry key: " + keyClass.Name + "\\Control");

						RegistryKey keyProgrammable = keyClass.CreateSubKey("Programmable");
						if (keyProgrammable != null)
							keyProgrammable.Close();
						else
							log4net.LogManager.GetLogger(typeof(WebViewerControl)).Warn("Could not create Registry key: " + keyClass.Name + "\\Programmable");

						// InprocServer32 is opened for writing, or created when it is missing.
						RegistryKey keyInprocServer = keyClass.OpenSubKey("InprocServer32", true);
						if (keyInprocServer == null)
							keyInprocServer = keyClass.CreateSubKey("InprocServer32");

						if (keyInprocServer != null)
						{
							Uri uriCodeBase = new Uri(Assembly.GetExecutingAssembly().CodeBase);
							string strVersion = Paths.GetAssemblyVersion(Assembly.GetExecutingAssembly(), false) + "." + Paths.GetAssemblyRevision(Assembly.GetExecutingAssembly());

							// The subkey matching strVersion gets its CodeBase refreshed to the
							// DLL's local path, and deletion is attempted for every other one; a
							// failing delete is ignored so the loop continues.
							foreach (string strSubKey in keyInprocServer.GetSubKeyNames())
							{
								if (strSubKey == strVersion)
								{
									RegistryKey keyVersion = keyInprocServer.OpenSubKey(strSubKey, true);
									if (keyVersion != null)
									{
										keyVersion.SetValue("CodeBase", uriCodeBase.LocalPath);
										keyVersion.Close();
									}
								}
								else
								{
									try
									{
										keyInprocServer.DeleteSubKeyTree(strSubKey);
									}
									catch (Exception)
									{
									}
								}
							}

							keyInprocServer.SetValue("CodeBase", uriCodeBase.LocalPath);
							keyInprocServer.Close();

							using (RegistryKey keyInstalledVersion = keyClass.CreateSubKey("InstalledVersion"))
							{
								if (keyInstalledVersion != null)
								{
									keyInstalledVersion.SetValue(null, strVersion.Replace('.', ','));
									keyInstalledVersion.Close();
								}
							}
						}
						else
						{
							log4net.LogManager.GetLogger(typeof(WebViewerControl)).Warn("Could not open Registry for writing: " + keyClass.Name + "\\InprocServer32");
						}

						keyClass.Close();
					}
					else
					{
						log4net.LogManager.GetLogger(typeof(WebViewerControl)).Warn("Could not open Registry for writing: ClassesRoot\\" + sbKey);
					}
				}
				catch (Exception ex)
				{
					log4net.LogManager.GetLogger(typeof(WebViewerControl)).Error("ERROR (1): " + ex.Message, ex);
				}

				// Creates the AppId entry both under the Wow6432Node view and under
				// HKLM\\SOFTWARE\\Classes\\AppID, giving it an empty DllSurrogate string, which in
				// COM selects the system-supplied surrogate process.
				try
				{
					RegistryKey keyAppId = Registry.ClassesRoot.OpenSubKey("Wow6432Node\\AppId", true);
					if (keyAppId != null)
					{
						RegistryKey keyControlAppId = keyAppId.CreateSubKey("{0803DD33-04F2-41F4-8795-6FAF8AC6252D}");
						if (keyControlAppId != null)
						{
							keyControlAppId.SetValue("DllSurrogate", "", RegistryValueKind.String);
							keyControlAppId.Close();
						}
						keyAppId.Close();
					}

					keyAppId = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Classes\\AppID\\{0803DD33-04F2-41F4-8795-6FAF8AC6252D}");
					if (keyAppId != null)
					{
						keyAppId.SetValue("DllSurrogate", "", RegistryValueKind.String);
						keyAppId.Close();
					}
				}
				catch (Exception ex)
				{
					log4net.LogManager.GetLogger(typeof(WebViewerControl)).Error("ERROR (2): " + ex.Message, ex);
				}

				// Walks every hive under HKEY_USERS; a user is touched only when its Ext\\Stats
				// key already exists, and that user then gets an AllowedDomains\\* subkey and an
				// iexplore entry with Count 0, Flags 4 and Type 1.
				try
				{
					RegistryKey keyUsers = Registry.Users.OpenSubKey("");
					if (keyUsers != null)
					{
						foreach (string strUser in keyUsers.GetSubKeyNames())
						{
							string strStatsKey = strUser + "\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Ext\\Stats";
							// The key is opened read-only just to test that it exists, then
							// closed.
							RegistryKey keyStats = Registry.Users.OpenSubKey(strStatsKey, false);
							if (keyStats == null)
								continue;

							keyStats.Close();

							string strAllowedDomainsKey = strStatsKey + "\\{0803DD33-04F2-41F4-8795-6FAF8AC6252D}\\iexplore\\AllowedDomains\\*";
							RegistryKey keyAllowedDomains = Registry.Users.CreateSubKey(strAllowedDomainsKey);
							if (keyAllowedDomains != null)
								keyAllowedDomains.Close();
							else
								log4net.LogManager.GetLogger(typeof(WebViewerControl)).Warn("Could not create Registry key: " + strAllowedDomainsKey);

							string strIExploreKey = strUser + "\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Ext\\Stats\\{0803DD33-04F2-41F4-8795-6FAF8AC6252D}\\iexplore";
							RegistryKey keyIExplore = Registry.Users.CreateSubKey(strIExploreKey);
							if (keyIExplore != null)
							{
								keyIExplore.SetValue("Count", 0, RegistryValueKind.DWord);
								keyIExplore.SetValue("Flags", 4, RegistryValueKind.DWord);
								keyIExplore.SetValue("Type", 1, RegistryValueKind.DWord);
								keyIExplore.Close();
							}
							else
							{
								log4net.LogManager.GetLogger(typeof(WebViewerControl)).Warn("Could not create Registry key: " + strIExploreKey);
							}
						}
					}
				}
				catch (Exception ex)
				{
					log4net.LogManager.GetLogger(typeof(WebViewerControl)).Error("ERROR (3): " + ex.Message, ex);
				}
			}
			catch (Exception ex)
			{
				log4net.LogManager.GetLogger(typeof(WebViewerControl)).Error("ERROR:  (4)" + ex.Message, ex);
			}
			finally
			{
				log4netConfigurator.Shutdown();
			}
		}

		/// <summary>
		/// Reverses RegisterClass using its own deinstallation log config. It deletes the class key
		/// tree, the AppId entries in both locations and each user's Ext\\Stats entry for the
		/// control, with every section in its own try. The finally prints the log file path when
		/// Shutdown returns true.
		/// </summary>
		[ComUnregisterFunction]
		public static void UnregisterClass(string key)
		{
			try
			{
				Console.WriteLine("UnregisterClass: " + key);

				try
				{
					string strDirectory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
					if (strDirectory != null)
						log4netConfigurator.Configure(Path.Combine(strDirectory, "error_log_deinstallation.xml"), false);

					StringBuilder sbKey = new StringBuilder(key);
					sbKey.Replace("HKEY_CLASSES_ROOT\\", "");

					// The key is opened read-only only to check that it exists, because
					// DeleteSubKeyTree throws when the key is missing.
					RegistryKey keyClass = Registry.ClassesRoot.OpenSubKey(sbKey.ToString(), false);
					if (keyClass != null)
					{
						keyClass.Close();
						Registry.ClassesRoot.DeleteSubKeyTree(sbKey.ToString());
					}
				}
				catch (Exception ex)
				{
					log4net.LogManager.GetLogger(typeof(WebViewerControl)).Error("ERROR (1):" + ex.Message, ex);
				}

				try
				{
					RegistryKey keyAppId = Registry.ClassesRoot.OpenSubKey("Wow6432Node\\AppId", true);
					if (keyAppId != null)
					{
						// With false as the second argument, DeleteSubKey does not throw when the
						// AppId entry is already gone.
						keyAppId.DeleteSubKey("{0803DD33-04F2-41F4-8795-6FAF8AC6252D}", false);
						keyAppId.Close();
					}

					keyAppId = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Classes\\AppID", true);
					if (keyAppId != null)
					{
						keyAppId.DeleteSubKey("{0803DD33-04F2-41F4-8795-6FAF8AC6252D}", false);
						keyAppId.Close();
					}
				}
				catch (Exception ex)
				{
					log4net.LogManager.GetLogger(typeof(WebViewerControl)).Error("ERROR (2): " + ex.Message, ex);
				}

				try
				{
					RegistryKey keyUsers = Registry.Users.OpenSubKey("");
					if (keyUsers != null)
					{
						foreach (string strUser in keyUsers.GetSubKeyNames())
						{
							string strControlStatsKey = strUser + "\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Ext\\Stats\\{0803DD33-04F2-41F4-8795-6FAF8AC6252D}";
							// Each user has its own try, so one failing hive does not stop the
							// others.
							try
							{
								RegistryKey keyControlStats = Registry.Users.OpenSubKey(strControlStatsKey, false);
								if (keyControlStats != null)
								{
									keyControlStats.Close();
									Registry.Users.DeleteSubKeyTree(strControlStatsKey);
								}
							}
							catch (Exception ex)
							{
								log4net.LogManager.GetLogger(typeof(WebViewerControl)).Error("ERROR (3): " + ex.Message, ex);
							}
						}
					}
				}
				catch (Exception ex)
				{
					log4net.LogManager.GetLogger(typeof(WebViewerControl)).Error("ERROR (4): " + ex.Message, ex);
				}
			}
			catch (Exception ex)
			{
				log4net.LogManager.GetLogger(typeof(WebViewerControl)).Error("ERROR (5):" + ex.Message, ex);
			}
			finally
			{
				if (log4netConfigurator.Shutdown())
					Console.WriteLine("ERROR. Log file in: " + log4netConfigurator.LogFile);
			}
		}

		/// <summary>
		/// Creates the warning tooltip and a one-second timer whose tick runs CheckMemoryCritical;
		/// the timer is not started here. Tag must hold a bool before any check runs, because
		/// CheckMemoryCritical casts it, and a null Tag would throw inside that method's catch.
		/// </summary>
		private void BuildMemoryCriticalToolTip()
		{
			_ttMemoryCritical = new ToolTip();
			_ttMemoryCritical.ToolTipTitle = Resources.strMemoryCriticalTitle;
			_ttMemoryCritical.ToolTipIcon = ToolTipIcon.Warning;
			_ttMemoryCritical.UseAnimation = true;
			_ttMemoryCritical.UseFading = true;
			_ttMemoryCritical.SetToolTip(this, Resources.strMemoryCriticalText);

			_timerCheckMemoryCritical = new System.Windows.Forms.Timer();
			_timerCheckMemoryCritical.Interval = 1000;
			_timerCheckMemoryCritical.Tick += OnTimerCheckMemoryCriticalTick;

			_ttMemoryCritical.Tag = false;
		}

		/// <summary>
		/// Offers the collision hint per sender only when distance limiting is on and the limit is
		/// below 200, e.g. 150 prompts and 250 does not. A Yes opens 1000110 without recording the
		/// sender, so the hint can come again; any other answer records the sender, so it is not
		/// asked again.
		/// </summary>
		void ICityViewerControl.CheckCollisionHint(object sender)
		{
			if (!IsInitialized)
				return;

			if (!_dicCheckCollisionHint.ContainsKey(sender) && Runtime.UseMaxCollisionDistance && Runtime.MaxCollisionDistance < 200f)
			{
				DialogResult? result = TemplateMessageBox.ShowDialog(this, Resources.strCollision, Resources.strCollisionHint, SystemIcons.Information, MessageBoxButtons.YesNo, null, null, true);
				if (result == DialogResult.Yes)
				{
					Open(1000110);
					return;
				}

				_dicCheckCollisionHint[sender] = true;
			}
		}

		/// <summary>
		/// Sets the drag cursor. A single dropped file while the cache is idle, or any dropped
		/// text, becomes the candidate name; a .ccf, .zcf or .cvp ending, compared
		/// case-insensitively, gives Link, and anything else gives None.
		/// </summary>
		private void OnDragEnter(object sender, DragEventArgs e)
		{
			if (!IsInitialized)
				return;

			try
			{
				string strFile = null;
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					Array aFiles = (Array)e.Data.GetData(DataFormats.FileDrop);
					// Several files, an empty drop or a busy cache leave strFile null, which ends
					// in None.
					if (aFiles != null && aFiles.Length == 1 && !Runtime.IsCacheBusy)
						strFile = aFiles.GetValue(0).ToString().ToLower();
				}
				else if (e.Data.GetDataPresent(DataFormats.Text))
				{
					object objText = e.Data.GetData(DataFormats.Text);
					if (objText != null)
						strFile = objText.ToString();
				}

				if (strFile != null)
				{
					if (strFile.EndsWith(".ccf", StringComparison.InvariantCultureIgnoreCase) || strFile.EndsWith(".zcf", StringComparison.InvariantCultureIgnoreCase) || strFile.EndsWith(".cvp", StringComparison.InvariantCultureIgnoreCase))
					{
						e.Effect = DragDropEffects.Link;
						return;
					}
				}

				e.Effect = DragDropEffects.None;
			}
			catch (Exception ex)
			{
				log4net.LogManager.GetLogger(GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
			}
		}

		/// <summary>
		/// Loads a dropped model from the first dropped file or the text. Only .ccf and .zcf names
		/// are kept, and nothing happens while the cache is busy. A file that CheckOpenTemporaryZcf
		/// flags shows the loading-failed tip; otherwise any loaded model is closed first, and a
		/// CloseModel result of 0 stops the load.
		/// </summary>
		private void OnDragDrop(object sender, DragEventArgs e)
		{
			if (!IsInitialized)
				return;

			try
			{
				string strFile = null;
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					strFile = ((Array)e.Data.GetData(DataFormats.FileDrop)).GetValue(0).ToString().ToLower();
				}
				else if (e.Data.GetDataPresent(DataFormats.Text))
				{
					object objText = e.Data.GetData(DataFormats.Text);
					if (objText != null)
						strFile = objText.ToString();
				}

				if (strFile == null)
					return;

				if (!strFile.EndsWith(".ccf", StringComparison.InvariantCultureIgnoreCase) && !strFile.EndsWith(".zcf", StringComparison.InvariantCultureIgnoreCase))
					return;

				if (Runtime.IsCacheBusy)
					return;

				if (CheckOpenTemporaryZcf(strFile))
				{
					// The resource text uses %%% as the file placeholder and a literal \\n
					// sequence for line breaks.
					string strMessage = Resources.strLoadingFailedTip.Replace("%%%", strFile).Replace("\\n", Environment.NewLine);
					TemplateMessageBox.ShowDialog(this, Resources.strLoadingFailedTitle, strMessage, SystemIcons.Information, MessageBoxButtons.OK, null, null, true);
					return;
				}

				if (Runtime.IsModelLoaded && CloseModel() == 0)
					return;

				// The dropped file is loaded with no destination, look-at target, jump id or
				// highlight id.
				LoadModel(strFile, null, null, null, null);
			}
			catch (Exception ex)
			{
				log4net.LogManager.GetLogger(GetType()).Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, ex.Message, ex, true);
			}
		}

		private void OnTimerCheckMemoryCriticalTick(object sender, EventArgs e)
		{
			CheckMemoryCritical();
		}

		/// <summary>
		/// Shows the warning only in non-browser mode, with a model loaded, the tip not yet shown
		/// and physical memory low. The tip is placed from the measured text size near the
		/// bottom-right corner for 4000 ms; e.g. a 800x600 control and 300x40 text put it at (440,
		/// 520).
		/// </summary>
		internal void CheckMemoryCritical()
		{
			if (!IsInitialized)
				return;

			try
			{
				if (!RuntimeConstants.IsInBrowserMode && Runtime.IsModelLoaded && !(bool)_ttMemoryCritical.Tag && MemoryManager.PhysicalMemoryLow)
				{
					// Tag is set before Show so later ticks skip the tip while Tag stays true.
					_ttMemoryCritical.Tag = true;
					Size sizeText = TextRenderer.MeasureText(Resources.strMemoryCriticalTitle + Environment.NewLine + Resources.strMemoryCriticalText, Font);
					_ttMemoryCritical.Show(Resources.strMemoryCriticalText, this, Width - sizeText.Width - 60, Height - sizeText.Height - 40, 4000);
				}
			}
			catch (Exception ex)
			{
				log4net.LogManager.GetLogger(GetType()).Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// Restores the toolstrip layout from settings keyed by "Pelrinex_" plus a revision. Strips
		/// still in the top panel after the first load move to the bottom panel, and a second load
		/// then keys on the calling assembly's revision. Finally the main menu is forced back into
		/// the top panel and made visible, and _bShowLocation takes the location strip's
		/// visibility.
		/// </summary>
		internal void LoadToolStrips(Form form)
		{
			try
			{
				ToolStripManager.LoadSettings(form, "Pelrinex_" + Paths.GetAssemblyRevision(Assembly.GetExecutingAssembly()));

				foreach (ToolStrip strip in _tscMainContainer.TopToolStripPanel.Controls)
					strip.Parent = _tscMainContainer.BottomToolStripPanel;

				ToolStripManager.LoadSettings(form, "Pelrinex_" + Paths.GetAssemblyRevision(Assembly.GetCallingAssembly()));

				if (_stripMainMenu.Parent != _tscMainContainer.TopToolStripPanel)
					_stripMainMenu.Parent = _tscMainContainer.TopToolStripPanel;

				if (!_stripMainMenu.Visible)
					_stripMainMenu.Visible = true;

				_bShowLocation = _stripLocation.Visible;
			}
			catch (Exception ex)
			{
				log4net.LogManager.GetLogger(GetType()).Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// Script entry point; an empty strModel falls back to the current model. With a model
		/// loaded, a name still empty after the fallback disposes the model, and a different name
		/// loads it with the given destination and target. Otherwise a jump or highlight id runs a
		/// search, and without one the camera moves.
		/// </summary>
		[ComVisible(true)]
		public void UpdateModel(string strModel, double locDestinationX, double locDestinationY, double locDestinationZ, double locDestinationLookAtTargetX, double locDestinationLookAtTargetY,
			double locDestinationLookAtTargetZ, string jumpToId, string strHighlightId)
		{
			if (!IsInitialized)
				return;

			if (string.IsNullOrEmpty(strModel))
				strModel = _strCurrentModel;

			if (_runtime != null && _runtime.IsModelLoaded)
				if (string.IsNullOrEmpty(strModel))
				{
					Runtime.Model.Dispose();
					return;
				}
				else if (strModel != _strCurrentModel)
				{
                    // An all-zero coordinate triple is taken as no location, e.g. (0,0,0) gives
                    // null and (0,0,5) gives a location; the same holds for the look-at target.
                    Location aLocationDestination = null;
                    if ((locDestinationX != 0) || (locDestinationY != 0) || (locDestinationZ != 0))
                        aLocationDestination = new Location(locDestinationX, locDestinationY, locDestinationZ);

                    Location aLocationDestinationLookAtTarget = null;
                    if ((locDestinationLookAtTargetX != 0) || (locDestinationLookAtTargetY != 0) || (locDestinationLookAtTargetZ != 0))
                        aLocationDestinationLookAtTarget = new Location(locDestinationLookAtTargetX, locDestinationLookAtTargetY, locDestinationLookAtTargetZ);

                    LoadModel(strModel, aLocationDestination, aLocationDestinationLookAtTarget, jumpToId, strHighlightId);

					return;
				}


			Location aLocationDest = null;
			if ((locDestinationX != 0) || (locDestinationY != 0) || (locDestinationZ != 0))
				aLocationDest = new Location(locDestinationX, locDestinationY, locDestinationZ);


			Location aLocationDestLookAtTarget = null;
			if ((locDestinationLookAtTargetX != 0) || (locDestinationLookAtTargetY != 0) || (locDestinationLookAtTargetZ != 0))
				aLocationDestLookAtTarget = new Location(locDestinationLookAtTargetX, locDestinationLookAtTargetY, locDestinationLookAtTargetZ);


			// A jump or highlight id takes priority over the camera coordinates and returns after
			// the search.
			if (Runtime.IsModelLoaded)
				if ((!string.IsNullOrEmpty(jumpToId)) || (!string.IsNullOrEmpty(strHighlightId)))
				{
					SearchAndHighlightID aSearchAndHighlightId = new SearchAndHighlightID(Runtime, Runtime.Model);
					aSearchAndHighlightId.SearchAndHighlight(jumpToId, strHighlightId, true);

					return;
				}


			// Without a flight service the camera jumps: a null destination keeps the current
			// position, a look-at target sets the direction to target minus position in model
			// coordinates, and one render follows.
			if (_svcFlight == null)
			{
				if (aLocationDest == null)
					aLocationDest = Runtime.Camera.Position;

				Runtime.Camera.Position = aLocationDest;

				if (aLocationDestLookAtTarget != null)
					Runtime.Camera.Direction = aLocationDestLookAtTarget.Model - aLocationDest.Model;

				Runtime.Render();
			}
			else
			{
				// With a flight service nothing moves unless a destination is given; the look-at
				// target passed to Navigate may be null.
				if (aLocationDest != null)
					_svcFlight.Navigate(Runtime.Camera.Position, Runtime.Camera.Direction, aLocationDest, aLocationDestLookAtTarget, true);
			}
		}
	}
}
