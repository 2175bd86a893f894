/*
 * Fetches extra files through StreamingManager and passes the result to every caller waiting on
 * the same name. GetExtra records a handler per file name and requests the file only for the first
 * waiter. The manager's ready and failed events for files of type Unknown then remove that name's
 * waiters and call each one with the outcome. Dispose unsubscribes and drops all waiters.
 */
using System;
using System.Collections.Generic;
using MelnoNo.BasicRuntime.Streaming;
using log4net;
using Shared.Classes;
using Shared.CCF3;

namespace MelnoNo.BasicRuntime.Extras
{
	class ExtraManager
	{
		#region Fields

		private readonly StreamingManager _streamingManager;
		private bool _bDisposing;
		/// <summary>
		/// Waiting handlers for each requested file name; an entry exists only while a request for
		/// that name is outstanding.
		/// </summary>
		private Dictionary<string, List<EventHandler<EventArgs<Triple<string, string, Exception>>>>> _dicWaitingHandlers;

		#endregion
		#region Constructors

		internal ExtraManager(StreamingManager manager)
		{
			this._streamingManager = manager;
			this._bDisposing = false;
			this._dicWaitingHandlers = new Dictionary<string, List<EventHandler<EventArgs<Triple<string, string, Exception>>>>>();

			_streamingManager.FileReady[StreamingManager.CCFFileType.Unknown] += this.OnFileReady;
			_streamingManager.FileFailed += this.OnFileFailed;
		}

		#endregion
		#region Public Methods

		internal void GetExtra(string strFilename, EventHandler<EventArgs<Triple<string, string, Exception>>> evHandler)
		{
			// After Dispose the handler is dropped and never called.
			if (_bDisposing)
				return;

			bool bRequest = false;
			lock (this)
			{
				List<EventHandler<EventArgs<Triple<string, string, Exception>>>> list;
				if (!_dicWaitingHandlers.TryGetValue(strFilename, out list))
				{
					list = new List<EventHandler<EventArgs<Triple<string, string, Exception>>>>()
					{
						evHandler
					};
					_dicWaitingHandlers.Add(strFilename, list);
					bRequest = true;
				}
				else
				{
					list.Add(evHandler);
				}
			}

			// The request is sent outside the lock, and only by the caller that created the entry,
			// so concurrent calls for one name send it once.
			if (bRequest)
				_streamingManager.RequestExtra(strFilename, ModelUrl.MainURL);
		}

		#endregion
		#region Private Methods

		private void OnFileFailed(StreamingManager.CcfFileDescription descr, string strName, StreamingStatus status, Exception ex)
		{
			if (_bDisposing)
				return;

			if (descr.Type != StreamingManager.CCFFileType.Unknown)
				return;

			lock (this)
			{
				List<EventHandler<EventArgs<Triple<string, string, Exception>>>> list;
				if (_dicWaitingHandlers.TryGetValue(strName, out list))
				{
					// The entry is removed before the callbacks run, so a handler that asks for
					// the same name again starts a fresh request.
					_dicWaitingHandlers.Remove(strName);

					using (new TemporaryReleaseExistingLock(this))
					{
						foreach (EventHandler<EventArgs<Triple<string, string, Exception>>> ev in list)
						{
							try
							{
								// Failed callbacks get a null path and an exception naming the
								// streaming status, with the original exception as inner
								// exception. A handler that throws is logged and the rest still
								// run.
								ev(this, new EventArgs<Triple<string, string, Exception>>(new Triple<string, string, Exception>(null, strName, new Exception("Streaming status: " + status.ToString(), ex))));
							}
							catch (Exception e)
							{
								LogManager.GetLogger(GetType()).Warn(null, e);
							}
						}
					}
				}
			}
		}

		private void OnFileReady(object sender, StreamingManager.CCFFileType key, Triple<StreamingManager.CcfFileDescription, string, string> args)
		{
			// Unpacks the event's triple into the descriptor, the absolute path and the name.
			this.OnFileReady(args.value1, args.value2, args.value3);
		}

		private void OnFileReady(StreamingManager.CcfFileDescription descr, string strAbsolutePath, string strName)
		{
			if (_bDisposing)
				return;

			if (descr.Type != StreamingManager.CCFFileType.Unknown)
				return;

			lock (this)
			{
				List<EventHandler<EventArgs<Triple<string, string, Exception>>>> list;
				if (_dicWaitingHandlers.TryGetValue(strName, out list))
				{
					_dicWaitingHandlers.Remove(strName);
					Exception e = null;
					// A ready event whose path does not exist is passed on with the path and a
					// FileNotFoundException instead of as a success.
					if (!System.IO.File.Exists(strAbsolutePath))
						e = new System.IO.FileNotFoundException(strAbsolutePath);

					using (new TemporaryReleaseExistingLock(this))
					{
						foreach (EventHandler<EventArgs<Triple<string, string, Exception>>> ev in list)
						{
							try
							{
								ev(this, new EventArgs<Triple<string, string, Exception>>(new Triple<string, string, Exception>(strAbsolutePath, strName, e)));
							}
							catch (Exception ex)
							{
								LogManager.GetLogger(GetType()).Warn(null, ex);
							}
						}
					}
				}
			}
		}

		internal void Dispose()
		{
			lock (this)
			{
				// Repeated calls skip unsubscribing and find the dictionary already null.
				if (!_bDisposing)
				{
					_streamingManager.FileReady[StreamingManager.CCFFileType.Unknown] -= this.OnFileReady;
					_streamingManager.FileFailed -= this.OnFileFailed;
				}

				_bDisposing = true;
				if (_dicWaitingHandlers != null)
				{
					_dicWaitingHandlers.Clear();
					_dicWaitingHandlers = null;
				}
			}
		}

		#endregion
	}
}
