using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.BasicRuntime.Semantic.Databases;
using MelnoNo.BasicRuntime.Streaming;

using Shared;
using Shared.CCF3;
using Shared.Classes;
using Shared.Interfaces;

namespace MelnoNo.BasicRuntime.Semantic
{
	internal class SemanticManager
	{
		#region file reading/writing to handle masqueraded zips
		//The constant LocalFileHeaderSignature is the signature for a local file header
		private const int LocalFileHeaderSignature = 0x04034b50;

		internal static string GetCCQFileHash(string strFilename)
		{
			return Tools.GetMD5HashAsString(strFilename);
		}

		/// <summary>
		/// Tries the deobfuscate, that means checks for a magic number in the file and decompresses it if needed.
		/// </summary>
		private static void TryDeobfuscate(string strFilename)
		{
			FileStream fileStream = null;
			try
			{
				fileStream = new FileStream(strFilename, FileMode.Open, FileAccess.Read, FileShare.Read);

				// A zip local file header is 30 bytes; only its first four bytes, the signature,
				// are compared.
				Int32 sizeOfLocalFileHeader = 30;
				byte[] bufferLocalFileHeader = new byte[sizeOfLocalFileHeader];
				fileStream.Read(bufferLocalFileHeader, 0, sizeOfLocalFileHeader);

				//check if localfileheader present
				if (BitConverter.ToInt32(bufferLocalFileHeader, 0) != LocalFileHeaderSignature)
				{
					//uncompress with helper class
					string strTempFilename = strFilename + "_temp";

					// The whole unpacked file is held in memory before it is written; the capacity
					// is only an initial guess taken from the packed length.
					MemoryStream inputStream = new MemoryStream((int)fileStream.Length);
					fileStream.Position = 0;

					//embed stream in "gzip stream reader"
					using (MasqueradedZipStream masqueradedZipStream = new MasqueradedZipStream(fileStream))
					{
						//uncompress file and save it into a simple memory stream
						Tools.CopyStream(masqueradedZipStream, inputStream, 1024*1024);

						//save unpacked stream as file
						using (FileStream outputStream = new FileStream(strTempFilename, FileMode.Create, FileAccess.Write, FileShare.None))
						{
							//get the byte array data of the memory stream
							byte[] buffer = inputStream.GetBuffer();
							// A file that did not start with the signature is accepted only if its
							// unpacked content does; otherwise it is rejected and the file on disk
							// stays as it was.
							if (BitConverter.ToInt32(buffer, 0) != LocalFileHeaderSignature)
								throw new RuntimeException("demasquerade ccq failed");

							//save byte array to file
							outputStream.Write(buffer, 0, (int)inputStream.Length);
						}
					}

					//files have to closed, in order to save overwriting it
					fileStream.Close();
					fileStream.Dispose();
					fileStream = null;

					// The original is replaced by the temp file, so it is unpacked once and later
					// reads see a plain archive.
					File.Delete(strFilename);
					File.Move(strTempFilename, strFilename);
				}
			}
			finally
			{
				if (fileStream != null)
				{
					fileStream.Close();
					fileStream.Dispose();
				}
			}
		}

		#endregion
		
		private readonly StreamingManager _streamingManager;
		private readonly List<Pair<string, ModelUrl>> _listAvoidRecursiveDatabaseCreation;

		private IDictionary<Pair<string, ModelUrl>, Database> _dicDatabases;
		private readonly IDictionary<Pair<string, ModelUrl>, List<Triple<DatabaseType, ModelUrl, EventHandler<EventArgs<Triple<Database, Exception, ModelUrl>>>>>> _dicWaitingHandlers;

		private bool _bDisposing;
		private readonly Camera _camera;

		public ModelUrl CurrentUrl { get; private set; }

		#region public methods

		internal SemanticManager(StreamingManager manager, Camera camera, CityModel cityModel)
		{
			_streamingManager = manager;
			_streamingManager.FileReady[StreamingManager.CCFFileType.CCQ] += OnFileReady;
			_streamingManager.FileFailed += OnFileFailed;

			_camera = camera;
			_camera.RoIModified += CameraOnRoIModified;

			_dicDatabases = new Dictionary<Pair<string, ModelUrl>, Database>();
			_listAvoidRecursiveDatabaseCreation = new List<Pair<string, ModelUrl>>();
			_dicWaitingHandlers = new Dictionary<Pair<string, ModelUrl>, List<Triple<DatabaseType, ModelUrl, EventHandler<EventArgs<Triple<Database, Exception, ModelUrl>>>>>>();
		}

		private void CameraOnRoIModified(object sender, EventArgs<Geometry.RectangleBlockGrid> args)
		{
			// reset semantic to main url when roi modified
			this.CurrentUrl = ModelUrl.MainURL;
		}


		/// <summary>
		/// Gets the database.
		/// if this database is requested for the first time, the database will automatically start to download onto the client
		/// </summary>
		internal void GetDatabase(string strFilename, ModelUrl url, DatabaseType type, EventHandler<EventArgs<Triple<Database, Exception, ModelUrl>>> evHandler)
		{
			Monitor.Enter(this);
			bool bShouldExit = true;
			try
			{
				Pair<string, ModelUrl> name_url = new Pair<string, ModelUrl>(strFilename, url);

				Database database;
				if (_dicDatabases.TryGetValue(name_url, out database))
				{
					// The lock is released before the handler runs, so the handler may call back
					// into this manager; bShouldExit keeps the finally block from exiting a second
					// time.
					Monitor.Exit(this);
					bShouldExit = false;
					// A database that is already open is handed over on the caller's thread,
					// before GetDatabase returns.
					evHandler(this, new EventArgs<Triple<Database, Exception, ModelUrl>>(new Triple<Database, Exception, ModelUrl>(database, null, url)));
				}
				else
				{
					string ccqHash = GetCCQFileHash(strFilename);

					//if database is in the process of streaming: return
					List<Triple<DatabaseType, ModelUrl, EventHandler<EventArgs<Triple<Database, Exception, ModelUrl>>>>> listEvHandler;
					if (!_dicWaitingHandlers.TryGetValue(name_url, out listEvHandler))
					{
						listEvHandler = new List<Triple<DatabaseType, ModelUrl, EventHandler<EventArgs<Triple<Database, Exception, ModelUrl>>>>>();
						listEvHandler.Add(new Triple<DatabaseType, ModelUrl, EventHandler<EventArgs<Triple<Database, Exception, ModelUrl>>>>(type, url, evHandler));
						_dicWaitingHandlers.Add(name_url, listEvHandler);
						// The request to the streaming layer is made outside the lock, so a ready
						// or failed notice raised on this same thread can take the lock.
						Monitor.Exit(this);
						bShouldExit = false;

						// Only the first caller for a name and url starts a download; later
						// callers are queued in the else branch and answered when the file is
						// ready or has failed.
						_streamingManager.RequestSemantic(strFilename, url, ccqHash, SemanticType.eDatabase, OnDatabasePartDownloaded);
					}
					else
					{
						listEvHandler.Add(new Triple<DatabaseType, ModelUrl, EventHandler<EventArgs<Triple<Database, Exception, ModelUrl>>>>(type, url, evHandler));
					}
				}
			}
			finally
			{
				if (bShouldExit)
					Monitor.Exit(this);
			}
		}
		internal void Dispose()
		{
			lock (this)
			{
				try
				{
					_bDisposing = true;

					_streamingManager.FileReady[StreamingManager.CCFFileType.CCQ] -= OnFileReady;
					_streamingManager.FileFailed -= OnFileFailed;

					//dispose the databases
					if (_dicDatabases != null)
					{
						foreach (Database database in _dicDatabases.Values)
							database.Dispose();

						_dicDatabases.Clear();
						_dicDatabases = null;
					}

					//error treatment, that means return an exception to all handler that are waiting
					if (_dicWaitingHandlers != null)
					{
						foreach (List<Triple<DatabaseType, ModelUrl, EventHandler<EventArgs<Triple<Database, Exception, ModelUrl>>>>> listEvHandler in _dicWaitingHandlers.Values)
						{
							foreach (Triple<DatabaseType, ModelUrl, EventHandler<EventArgs<Triple<Database, Exception, ModelUrl>>>> pair in listEvHandler)
							{
								// Handlers still waiting are answered with a disposal exception,
								// so no caller is left waiting for a download that will never be
								// delivered.
								pair.value3(this, new EventArgs<Triple<Database, Exception, ModelUrl>>(new Triple<Database, Exception, ModelUrl>(null, new Exception(Properties.Resources.strSemanticManagerDisposed), pair.value2)));
							}
						}
						_dicWaitingHandlers.Clear();
					}
				}
				catch (Exception ex)
				{
					// Any failure during teardown is only logged, so Dispose never throws.
					log4net.LogManager.GetLogger(GetType()).Warn(null, ex);
				}
			}
		}

		#endregion

		#region private methods
		private void OnFileReady(object sender, StreamingManager.CCFFileType key, Triple<StreamingManager.CcfFileDescription, string, string> args)
		{
			OnFileReady(args.value1, args.value2, args.value3);
		}

		/// <summary>
		/// Called when [file ready].
		/// </summary>
		/// <param name="descr">The descr.</param>
		/// <param name="strAbsolutePath">The STR absolute path.</param>
		private void OnFileReady(StreamingManager.CcfFileDescription descr, string strAbsolutePath, string strFilename)
		{

			if (descr.Type == StreamingManager.CCFFileType.CCQ)
			{
				string name = Path.GetFileName(strAbsolutePath);
				if (string.IsNullOrEmpty(name))
					return;

				Pair<string, ModelUrl> name_url = new Pair<string, ModelUrl>(name, descr.Url);
				
				bool bAvoidRecursiveDatabaseCreation;
				// While a database for this name and url is being built, a further ready notice
				// for it returns at once, so the same file is never opened twice in parallel.
				lock (_listAvoidRecursiveDatabaseCreation)
					bAvoidRecursiveDatabaseCreation = _listAvoidRecursiveDatabaseCreation.Contains(name_url);
				if (bAvoidRecursiveDatabaseCreation)
					return;

				lock (this)
				{
					if (_dicWaitingHandlers.ContainsKey(name_url))
					{
						// The type of the first queued request decides whether a basic or a
						// semantic database is opened for every waiting caller.
						DatabaseType type = _dicWaitingHandlers[name_url][0].value1;

						//reset the list immediately. some additional handlers to this database may come
						List<Triple<DatabaseType, ModelUrl, EventHandler<EventArgs<Triple<Database, Exception, ModelUrl>>>>> listEvHandler = _dicWaitingHandlers[name_url];
						// Takes a copy of the waiting handlers and clears the stored list, which
						// stays in the dictionary; callers arriving while the database loads are
						// added to it, not to the copy being served.
						List<Triple<DatabaseType, ModelUrl, EventHandler<EventArgs<Triple<Database, Exception, ModelUrl>>>>> listEvHandler2 = new List<Triple<DatabaseType, ModelUrl, EventHandler<EventArgs<Triple<Database, Exception, ModelUrl>>>>>(listEvHandler);
						listEvHandler.Clear();

						// Every waiting handler gets a FileNotFoundException and the entry is
						// removed, so a later request can start over.
						if (!File.Exists(strAbsolutePath))
						{
							//error treatment, that means return an exception to all handler that are waiting
							foreach (Triple<DatabaseType, ModelUrl, EventHandler<EventArgs<Triple<Database, Exception, ModelUrl>>>> pair in listEvHandler2)
							{
								pair.value3(this, new EventArgs<Triple<Database, Exception, ModelUrl>>(new Triple<Database, Exception, ModelUrl>(null, new FileNotFoundException(strAbsolutePath), pair.value2)));
							}
							_dicWaitingHandlers.Remove(name_url);

							return;
						}

						//load the database in seperate thread. Otherwise this thread is used for loading the database.
						DoStuffInThreadPool.Work(delegate
						{
							try
							{
								//because this is potentially dangerous, this databases may be loaded if they aren't already or are requested
								lock (this)
								{
									lock (_listAvoidRecursiveDatabaseCreation)
										_listAvoidRecursiveDatabaseCreation.Add(name_url);
								}


								Database database = null;
								switch (type)
								{
									case DatabaseType.Basic:
										database = new BasicDatabase(strAbsolutePath, descr.Url, OnDatabaseDisposed);
										break;
									case DatabaseType.Semantic:
										database = new SemanticDatabase(strAbsolutePath, descr.Url, OnDatabaseDisposed);
										break;
								}

								//signal
								if (database != null)
								{
									lock (this)
									{
										_dicDatabases[new Pair<string, ModelUrl>(database.Name, database.Url)] = database;

										// Repeats until no handler is left, because handlers added
										// during the callbacks are moved from listEvHandler into
										// listEvHandler2 and served in the next pass.
										while (listEvHandler2.Count > 0)
										{
											foreach (Triple<DatabaseType, ModelUrl, EventHandler<EventArgs<Triple<Database, Exception, ModelUrl>>>> pair in listEvHandler2)
											{
												// The lock on this is released while each handler
												// runs, so a handler can call GetDatabase again
												// without deadlock; a request for this same file
												// then lands in listEvHandler, which was cleared
												// earlier and is still the list stored in
												// _dicWaitingHandlers.
												using (new TemporaryReleaseExistingLock(this))
												{
													pair.value3(this, new EventArgs<Triple<Database, Exception, ModelUrl>>(new Triple<Database, Exception, ModelUrl>(database, null, pair.value2)));
												}
											}
											//EventHandler were added through recursion
											listEvHandler2.Clear();
											listEvHandler2.AddRange(listEvHandler);
											listEvHandler.Clear();
										}
										if (FileReady != null)
											FileReady(this, new EventArgs<Database>(database));
									}
								}
								// Reached on success and when the type matched neither case; the
								// catch below removes the entry as well, so the name is always
								// released.
								lock (_listAvoidRecursiveDatabaseCreation)
									_listAvoidRecursiveDatabaseCreation.Remove(name_url);
							}
							catch (Exception ex)
							{
								lock (_listAvoidRecursiveDatabaseCreation)
									_listAvoidRecursiveDatabaseCreation.Remove(name_url);

								//error treatment, that means return an exception to all handler that are waiting,
								//also to those queued in listEvHandler while the database loaded
								lock (this)
									listEvHandler2.AddRange(listEvHandler);
								foreach (Triple<DatabaseType, ModelUrl, EventHandler<EventArgs<Triple<Database, Exception, ModelUrl>>>> pair in listEvHandler2)
								{
									pair.value3(this, new EventArgs<Triple<Database, Exception, ModelUrl>>(new Triple<Database, Exception, ModelUrl>(null, ex, pair.value2)));
								}
							}
							finally
							{
								// Runs after every outcome of the load, so the next GetDatabase
								// call for this name starts a new request.
								lock (this)
									_dicWaitingHandlers.Remove(name_url);
							}
						});
					}
				}
			}
		}

		/// <summary>
		/// Called when [file failed].
		/// </summary>
		/// <param name="strName">Name of the STR.</param>
		/// <param name="status">The status.</param>
		/// <param name="ex">The ex.</param>
		private void OnFileFailed(StreamingManager.CcfFileDescription descr, string strName, StreamingStatus status, Exception ex)
		{
			if (descr.Type == StreamingManager.CCFFileType.CCQ)
			{
				string name = Path.GetFileName(strName);
				if (string.IsNullOrEmpty(name))
					return;
				Pair<string, ModelUrl> name_url = new Pair<string, ModelUrl>(name, descr.Url);

				log4net.LogManager.GetLogger(this.GetType()).Warn(status + ": " + strName, ex);
				//error treatment, that means return an exception to all handler that are waiting
				lock (this)
				{
					if (_dicWaitingHandlers.ContainsKey(name_url))
					{
						List<Triple<DatabaseType, ModelUrl, EventHandler<EventArgs<Triple<Database, Exception, ModelUrl>>>>> listEvHandler = _dicWaitingHandlers[name_url];
						_dicWaitingHandlers.Remove(name_url);
						// Wraps the streaming failure once; every waiting handler receives the
						// same exception object.
						ex = new Exception("Streaming status: " + status, ex);
						foreach (Triple<DatabaseType, ModelUrl, EventHandler<EventArgs<Triple<Database, Exception, ModelUrl>>>> pair in listEvHandler)
						{
							pair.value3(this, new EventArgs<Triple<Database, Exception, ModelUrl>>(new Triple<Database, Exception, ModelUrl>(null, ex, pair.value2)));
						}
						return;
					}
				}
			}
		}

		private void OnDatabasePartDownloaded(string strFilename, int iPartsCompleted, int iTotalParts)
		{
			if (DownloadProgress != null)
				DownloadProgress(this, new EventArgs<float>((float)(iPartsCompleted) / iTotalParts));
		}

		private void OnDatabaseDisposed(object sender, EventArgs args)
		{
			lock (this)
			{
				// While Dispose runs it loops over _dicDatabases itself, so removing entries here
				// would change that collection during the loop.
				if (_bDisposing)
					return;

				Database database = (Database)sender;
				_dicDatabases.Remove(new Pair<string, ModelUrl>(database.Name, database.Url));
			}
		}

		#endregion

		internal event EventHandler<EventArgs<float>> DownloadProgress;
		internal event EventHandler<EventArgs<Database>> FileReady;
	}
}
