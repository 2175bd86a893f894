/*
 * Starts the desktop viewer as a single-instance Windows Forms application and turns its command
 * line into a model path plus an optional camera position, look-at target, jump-to ID and
 * highlight ID. Main names the UI thread, installs the last-chance exception handler and runs the
 * nested CityViewer application object. During startup, OnInitialize checks the instance lock and
 * the boot mode and parses the arguments into fields. OnCreateMainForm then hands those fields to
 * the main form. When the program is launched again, the running instance parses the new command
 * line and passes the result to its existing form. The product temp directory is moved aside and
 * recreated early in startup, and deleted at shutdown.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MelnoNo.DesktopViewer.UI.General;
using CityViewer.XML.Tools;
using log4net;
using Microsoft.VisualBasic.ApplicationServices;
using Microsoft.VisualBasic.Logging;
using Shared.Assembly;
using Shared.Classes;
using Shared.FeedbackClient;
using Shared.MemoryMapping;
using Shared.UI.Forms;
using MelnoNo.DesktopViewer.Properties;
using MelnoNo.WebViewer.Utils;
using NetTopologySuite;
using RuntimeConstants = CityViewer.XML.Tools.RuntimeConstants;
using Tools = Shared.Classes.Tools;
using ShutdownMode = Microsoft.VisualBasic.ApplicationServices.ShutdownMode;
using UnhandledExceptionEventArgs = Microsoft.VisualBasic.ApplicationServices.UnhandledExceptionEventArgs;

#endregion

namespace MelnoNo.DesktopViewer
{
	#region Classes

	internal static class Program
	{
		#region Properties

		/// <summary>
		/// Holds the thread Main runs on, which is also the thread that runs the Forms message
		/// loop, because Run is called from it.
		/// </summary>
		public static Thread MainThread;

		#endregion

		#region Methods

		/// <summary>
		/// Windows Forms and its COM-based features, such as the clipboard and drag and drop, need
		/// a single-threaded apartment on the UI thread.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			MainThread = Thread.CurrentThread;
			// The name includes the managed thread ID, so a thread with ID 1 is named "Main (1)".
			MainThread.Name = "Main (" + MainThread.ManagedThreadId + ")";

			// Installed before anything else, so failures while the application object is being
			// built are also reported.
			LastChanceExceptionHandler.Initialize();
			try
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);

				CityViewer f = new CityViewer();
				f.Run(args);
			}
			catch (Exception ex)
			{
				// Anything that escapes Run, including errors from the registry work in the
				// CityViewer constructor, is logged and then handed to the last-chance handler,
				// after which Main returns.
				ILog log = LogManager.GetLogger(typeof (Program));
				log.Error(null, ex);
				LastChanceExceptionHandler.ProcessException(ex);
			}
		}

		#endregion

		#region Nested types

		/// <summary>
		/// Builds on the Visual Basic application model, which supplies single-instance handling,
		/// splash timing and the startup and shutdown callbacks overridden below.
		/// </summary>
		private class CityViewer : WindowsFormsApplicationBase
		{
			/// <summary>
			/// Holds switches given as "-name", stored lower-cased without the dash. Entries are
			/// only ever set to true and the dictionary is never cleared, so switches from later
			/// launches add to earlier ones.
			/// </summary>
			private readonly Dictionary<string, bool> _dicArgs;

			/// <summary>
			/// These fields hold the results of the last ProcessCommandlineArgs call. Each call
			/// first resets them to null, so a launch without a URI, or with a rejected scheme,
			/// leaves them all null.
			/// </summary>
			private string _strModel;
			private Location _locStart;
			private Location _locStartLookAtTarget;
			private string _strJumptoId;
			private string _strHighlightId;

			public CityViewer()
			{
				_dicArgs = new Dictionary<string, bool>();

				EnableVisualStyles = true;
				// With IsSingleInstance set, a second launch opens no new window: the framework
				// forwards its command line to the running instance, which handles it in
				// OnStartupNextInstance.
				IsSingleInstance = true;
				ShutdownStyle = ShutdownMode.AfterMainFormCloses;
				// This is in milliseconds and only matters if a splash form is assigned, which
				// OnCreateSplashScreen here does not do.
				MinimumSplashScreenDisplayTime = 500;

				//set file system access
				if (!RegistryHelper.IsProjectFiletypeAssociated())
				{
					// Each association is checked on every start and written only when the check
					// fails; the model file type and the URL follow the same check-then-associate
					// pattern.
					RegistryHelper.AssociateProject();
				}

				if (!RegistryHelper.IsModelFiletypeAssociated())
				{
					RegistryHelper.AssociateModel();
				}

				if (!RegistryHelper.IsUrlAssociated())
				{
					RegistryHelper.AssociateUrl();
				}
			}

			/// <summary>
			/// Used as an early startup hook rather than to build a splash form. It clears the temp
			/// directory and registers NetTopologySuite as the GeoAPI geometry provider before the
			/// main form is created.
			/// </summary>
			protected override void OnCreateSplashScreen()
			{
				//clean up product temp dir
				ClearProductTempDirectory(true);

				//GeoAPI framework
				GeometryServiceProvider.Instance = NtsGeometryServices.Instance;
			}

			protected override void OnShutdown()
			{
				// Deletes the whole product temp directory when the application shuts down;
				// ClearProductTempDirectory at the next start deals with anything that is left.
				if (Directory.Exists(Paths.ProductTempPath))
				{
					Tools.SaveDeleteDirectory(Paths.ProductTempPath, true);
				}
				base.OnShutdown();
			}

			protected override void OnCreateMainForm()
			{
				// Returns early if a form already exists, so a repeated call never replaces the
				// main form.
				if (MainForm != null)
				{
					return;
				}

				// Set before the form is constructed, so the constructor already sees the switch.
				// Because switch names are lower-cased, "-MemoryMapping" also turns it on.
				FileStreamFactory.UseMemoryMapping = _dicArgs.ContainsKey("memorymapping");

				// The form receives the fields parsed in OnInitialize. After that, the exception
				// handler's product info is refreshed with this form, replacing the null owner set
				// in OnInitialize.
				MainForm = new CityViewerForm(_strModel, _locStart, _locStartLookAtTarget, _strJumptoId, _strHighlightId,
				                              _dicArgs);

				//update feedback exception handler
				LastChanceExceptionHandler.UpdateProductInfo(MainForm, Assembly.GetEntryAssembly(),
				                                             Paths.GetAssemblyRevision(Assembly.GetEntryAssembly()));
			}

			protected override bool OnUnhandledException(UnhandledExceptionEventArgs e)
			{
				//handle globally to allow easy debugging
				LastChanceExceptionHandler.ProcessException(e.Exception);

				//close app immediately instead of waiting for user response -> Vista bug: image list unavailable
				e.ExitApplication = true;

				// A splash screen, if one was ever set, is closed and disposed so it does not stay
				// on screen while the application exits.
				if (SplashScreen != null)
				{
					SplashScreen.Close();
					SplashScreen.Dispose();
				}

				return true;
			}

			/// <summary>
			/// Returning false from here ends startup before any main form exists. That is why both
			/// refusal dialogs are shown without an owner.
			/// </summary>
			protected override bool OnInitialize(ReadOnlyCollection<string> args)
			{
				LastChanceExceptionHandler.UpdateProductInfo(null, Assembly.GetEntryAssembly(),
				                                             Paths.GetAssemblyRevision(Assembly.GetEntryAssembly()));

				//overwrite log file if too large
				Log.DefaultFileLogWriter.DiskSpaceExhaustedBehavior = DiskSpaceExhaustedOption.DiscardMessages;

				// AppLocker is told whether the viewer runs in browser mode and inside Internet
				// Explorer before the lock is tried. If TryGetSingleInstanceLock fails, the user
				// sees the lock message and startup stops.
				AppLocker.SetApplicationToLock(RuntimeConstants.IsInBrowserMode, RuntimeConstants.IsRunningInInternetExplorer);
				if (!AppLocker.TryGetSingleInstanceLock())
				{
					TemplateMessageBox.ShowDialog(null, Resources.strLockTitle, Resources.strLockActive, Resources.icoElementCopy,
					                              MessageBoxButtons.OK, null);
					return false;
				}

				// Any boot mode other than Normal, such as fail-safe (safe mode), is refused with
				// an error dialog.
				if (SystemInformation.BootMode != BootMode.Normal)
				{
					TemplateMessageBox.ShowDialog(null, Resources.strError, Resources.strBootModeWarning, SystemIcons.Error,
					                              MessageBoxButtons.OK, null);
					return false;
				}

				ProcessCommandlineArgs(args);

				// Arguments are parsed before base.OnInitialize continues the framework startup
				// that later leads to OnCreateMainForm.
				return base.OnInitialize(args);
			}

			/// <summary>
			/// Splits args into "-" switches and one URI, then fills the model path and the
			/// optional query values pos, target, dir, jumptoID and highlightID. A bad parameter
			/// only logs a warning and keeps the model path. Any other error breaks into an
			/// attached debugger and is logged, so no Exception leaves this method.
			/// </summary>
			private void ProcessCommandlineArgs(ReadOnlyCollection<string> args)
			{
				try
				{
					_strModel = null;
					_locStart = null;
					_locStartLookAtTarget = null;
					_strJumptoId = null;
					_strHighlightId = null;

					StringBuilder sbArgs = new StringBuilder();
					for (int i = 0; i < args.Count; i++)
					{
						if (args[i].StartsWith("-"))
						{
							// Lower-cases the switch and drops its leading dash, so
							// "-MemoryMapping" is stored as "memorymapping" and a lone "-" stores
							// the empty key.
							_dicArgs[args[i].ToLower().Substring(1, args[i].ToLower().Length - 1)] = true;
						}
						else
						{
							// Non-switch arguments are joined with single spaces, so a path the
							// shell split at a space, such as "C:\My" and "Models\a.xml", becomes
							// one string again.
							if (sbArgs.Length > 0)
							{
								sbArgs.Append(" ");
							}
							sbArgs.Append(args[i]);
						}
					}

					string strUri = sbArgs.ToString();
					// With no URI there is nothing to load; all fields stay null and only the
					// switches take effect.
					if (string.IsNullOrEmpty(strUri))
					{
						return;
					}

					// Throws for text that is neither an absolute URI nor a rooted path; the outer
					// catch logs the error.
					Uri uri = new Uri(strUri);
					if (uri.Scheme.Equals("cityviewer"))
					{
						string strModifiedUri = strUri.Substring("cityviewer".Length + 1);
						if (strModifiedUri.ToLower().StartsWith("www."))
						{
							strModifiedUri = "http://" + strModifiedUri;
						}
						uri = new Uri(strModifiedUri);
					}

					// Only file, http and https are accepted. Any other scheme throws; the outer
					// catch logs it and all fields stay null.
					if (!uri.Scheme.Equals(Uri.UriSchemeFile) && !uri.Scheme.Equals(Uri.UriSchemeHttp) &&
					    !uri.Scheme.Equals(Uri.UriSchemeHttps))
					{
						throw new Exception(Resources.strInvalidUri);
					}

					//Unify Directory Path
					if (!uri.Scheme.Equals(Uri.UriSchemeHttp) || !uri.Scheme.Equals(Uri.UriSchemeHttps))
					{
						// Rebuilds the Uri from its original text with every backslash turned into
						// a forward slash, so "C:\data\m.xml" continues as "C:/data/m.xml".
						uri = new Uri(uri.OriginalString.Replace("\\", "/"));
					}

					// remove params
					bool bHasParams = false;
					// The model path is the decoded original text before the first '?'. The query
					// values below are searched for in the whole original text.
					if (uri.OriginalString.Contains("?"))
					{
						_strModel = Tools.decodeURIComponent(uri.OriginalString.Substring(0, uri.OriginalString.IndexOf('?')));
						bHasParams = true;
					}
					else
					{
						_strModel = Tools.decodeURIComponent(uri.OriginalString);
					}

					if (bHasParams)
					{
						//find position? format: pos=148614.800,543036.600,-100 - x,y,z
						try
						{
							// The text from after the last "pos=" to the end of the string goes to
							// Tools.GetDecimals. Two values get z = -50 appended, so pos=100,200
							// becomes (100, 200, -50). Three or more values use the first three.
							// Fewer leave _locStart null, which also disables target and dir.
							if (uri.OriginalString.Contains("pos="))
							{
								decimal[] arrPos;
								Tools.GetDecimals(Tools.decodeURIComponent(uri.OriginalString.Substring(uri.OriginalString.LastIndexOf("pos=") + 4)),
								                  out arrPos);
								if (arrPos.Length == 2)
								{
									arrPos = new[] {arrPos[0], arrPos[1], (decimal) -50.0};
								}
								if (arrPos.Length >= 3)
								{
									_locStart = new Location(arrPos[0], arrPos[1], arrPos[2]);
								}

								//let model gaze at target (optional)
								if (uri.OriginalString.Contains("target=") && (_locStart != null))
								{
									// target= is an absolute point. It is read only after a
									// position was found and is used only if it yields at least
									// three values.
									Tools.GetDecimals(Tools.decodeURIComponent(uri.OriginalString.Substring(uri.OriginalString.LastIndexOf("target=") + 7)),
									                  out arrPos);
									if (arrPos.Length >= 3)
									{
										_locStartLookAtTarget = new Location(arrPos[0], arrPos[1], arrPos[2]);
									}
								}
							}

							//let model gaze to direction (relative to position)
							if (uri.OriginalString.Contains("dir=") && (_locStart != null))
							{
								// dir= is an offset from the start position. Because it is read
								// after target, it replaces any target: pos 100,200,-50 with dir
								// 1,0,0 looks at (101, 200, -50).
								decimal[] arrDir;
								Tools.GetDecimals(Tools.decodeURIComponent(uri.OriginalString.Substring(uri.OriginalString.LastIndexOf("dir=") + 4)),
								                  out arrDir);
								if (arrDir.Length >= 3)
								{
									_locStartLookAtTarget = new Location(_locStart.Geo.X + arrDir[0], _locStart.Geo.Y + arrDir[1],
									                                     _locStart.Geo.Z + arrDir[2]);
								}
							}

							//find jumptoID?
							if (uri.OriginalString.Contains("jumptoID="))
							{
								// The value runs from after the last "jumptoID=" up to the first
								// '&' left after decoding. Keys match case-sensitively, so
								// "jumptoid=" is not found; highlightID is read the same way.
								_strJumptoId =
									Tools.decodeURIComponent(uri.OriginalString.Substring(uri.OriginalString.LastIndexOf("jumptoID=") +
									                                                      "jumptoID=".Length));
								int iNextParam = _strJumptoId.IndexOf('&');
								if (iNextParam != -1)
								{
									_strJumptoId = _strJumptoId.Substring(0, iNextParam);
								}
							}

							//find highlightID?
							if (uri.OriginalString.Contains("highlightID="))
							{
								_strHighlightId =
									Tools.decodeURIComponent(uri.OriginalString.Substring(uri.OriginalString.LastIndexOf("highlightID=") +
									                                                      "highlightID=".Length));
								int iNextParam = _strHighlightId.IndexOf('&');
								if (iNextParam != -1)
								{
									_strHighlightId = _strHighlightId.Substring(0, iNextParam);
								}
							}
						}
						catch (Exception ex)
						{
							// A bad position, target or ID only logs a warning. The model path
							// stays set, and fields read before the failure keep their values.
							ILog log = LogManager.GetLogger(GetType());
							log.Warn("invalid position or target", ex);
						}
					}
				}
				catch (Exception ex)
				{
					// Outer failures, such as a rejected scheme or an unparseable URI, stop in an
					// attached debugger and are logged; fields set before the failure keep their
					// values.
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
					ILog log = LogManager.GetLogger(GetType());
					log.Error(null, ex);
				}
			}

			/// <summary>
			/// Runs in the already running instance when the program is launched again. It brings
			/// the window to the front, parses the new command line into the fields and hands them
			/// to the existing form. MainForm is cast to CityViewerForm here.
			/// </summary>
			protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
			{
				CityViewerForm form = (CityViewerForm) MainForm;

				//activate instance
				Native.SetForegroundWindow(form.Handle);

				//load new product
				ProcessCommandlineArgs(eventArgs.CommandLine);
				form.ProcessCommandlineArgs(_strModel, _locStart, _locStartLookAtTarget, _strJumptoId, _strHighlightId);
			}

			/// <summary>
			/// Moves the current temp directory aside to a free "&lt;temp&gt;_oldN" name so an
			/// empty one can be created at once, then deletes the moved copy on a background
			/// thread. With bRecreate an empty temp directory exists afterwards, unless every move
			/// attempt fails.
			/// </summary>
			private void ClearProductTempDirectory(bool bRecreate)
			{
				if (Directory.Exists(Paths.ProductTempPath))
				{
					int i = 0;
					// Trailing slashes are trimmed so the suffix lands on the folder name. The
					// index counts up from 0 past every existing copy: with _old0 and _old1
					// present, the target is _old2.
					string strDestinationDirectory = Paths.ProductTempPath.TrimEnd(new[] {'\\', '/'}) + "_old" + i++;
					while (Directory.Exists(strDestinationDirectory))
					{
						strDestinationDirectory = Paths.ProductTempPath.TrimEnd(new[] {'\\', '/'}) + "_old" + i++;
					}

					//retry move temp directory
					int iMoveCounter = 3;
					// Makes three attempts, with the counter at 2, 1 and 0. The first attempt uses
					// Directory.Move and the later ones Tools.SaveMoveDirectory. After a failed
					// later attempt, Tools.SaveDeleteDirectory runs on the temp directory before
					// the next try. A success breaks out of the loop with the counter still at 0
					// or above.
					for (; --iMoveCounter >= 0;)
					{
						try
						{
							if (iMoveCounter == 2)
							{
								Directory.Move(Paths.ProductTempPath, strDestinationDirectory);
							}
							else
							{
								//try saver version
								Tools.SaveMoveDirectory(Paths.ProductTempPath, strDestinationDirectory, false);
							}
							break;
						}
						catch (Exception)
						{
							if (iMoveCounter != 2)
							{
								//move files to new temp directory for removal
								Tools.SaveDeleteDirectory(Paths.ProductTempPath, true, false, true);
							}
						}
					}

					// After three failures the counter is -1, and the temp directory is left in
					// place and not recreated.
					if (iMoveCounter < 0)
					{
						//nothing could have been moved
						return;
					}

					if (bRecreate)
					{
						// Polls every millisecond until the old path is gone, then creates the new
						// empty directory there.
						while (Directory.Exists(Paths.ProductTempPath))
						{
							Thread.Sleep(1);
						}
						Directory.CreateDirectory(Paths.ProductTempPath);
					}

					// The subdirectory and file lists are read here, on the calling thread, and
					// passed together with the path as one object array. The thread deletes each
					// entry and then the directory, ignoring every error. As a background thread
					// it does not keep the process alive, so an _oldN copy can remain after exit.
					DirectoryInfo di = new DirectoryInfo(strDestinationDirectory);
					new Thread(new ParameterizedThreadStart(delegate(object o)
					                                        	{
					                                        		try
					                                        		{
					                                        			object[] arrParams = (object[]) o;
					                                        			if (arrParams[0] != null)
					                                        			{
					                                        				foreach (DirectoryInfo diSubDir in (DirectoryInfo[]) arrParams[0])
					                                        				{
					                                        					try
					                                        					{
					                                        						Directory.Delete(diSubDir.FullName, true);
					                                        					}
					                                        					catch (Exception)
					                                        					{
					                                        						//nothing to do here
					                                        					}
					                                        				}
					                                        			}

					                                        			if (arrParams[1] != null)
					                                        			{
					                                        				foreach (FileInfo fiFile in (FileInfo[]) arrParams[1])
					                                        				{
					                                        					try
					                                        					{
					                                        						File.Delete(fiFile.FullName);
					                                        					}
					                                        					catch (Exception)
					                                        					{
					                                        						//nothing to do here
					                                        					}
					                                        				}
					                                        			}

					                                        			string strPath = arrParams[2] as string;
					                                        			try
					                                        			{
					                                        				Directory.Delete(strPath, true);
					                                        			}
					                                        			catch (Exception)
					                                        			{
					                                        				//nothing to do here
					                                        			}
					                                        		}
					                                        		catch (Exception)
					                                        		{
					                                        			//next time more luck
					                                        		}
					                                        	}))
					{
						Name = "DeleteTempPath",
						IsBackground = true
					}.Start(new object[] {di.GetDirectories(), di.GetFiles(), strDestinationDirectory});
				}
				else
				{
					if (bRecreate)
					{
						Directory.CreateDirectory(Paths.ProductTempPath);
					}
				}
			}
		}

		#endregion
	}

	#endregion
}
