/*
 * Looks up one object ID to move the camera to and another to highlight in yellow, using the
 * model's basic semantic database. SearchAndHighlight asks for that database for every model URL.
 * The first non-null database is passed to ReadFromDB, whether it comes from the fetch callback,
 * the FileReady event or the retry timer. ReadFromDB sets bBasicDatabaseFetched, so later
 * deliveries return at once. While the database is missing, a marquee progress form is shown on
 * the render window's thread and a 500 ms timer asks again; closing that form cancels the search,
 * and closing the model releases the highlighting context.
 */
using System;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Semantic.Databases;
using log4net;
using Shared.Classes;
using Shared.CCF3;
using Shared.UI.Forms;
using System.Threading;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Properties;
using SlimMath;
using Timer = System.Threading.Timer;

namespace MelnoNo.BasicRuntime.Semantic
{
	/// <summary>
	/// A thread for searching a database with the metadata according to specific filter and highlight the result
	/// in the 3D model if object known
	/// </summary>
	public class SearchAndHighlightID
	{
		/// <summary>
		/// Key under which the highlighting context is obtained from the service, so every
		/// highlight this class adds lives in that one context.
		/// </summary>
		private const string HighlightingContextKey = "SearchAndHighlightIDContext";

		private HighlightingService _svcHighlighting;
		private HighlightingService.HighlightingContext _ctxHighlighting;
		
		private CityModel _model;
		
		private string _highlightID;
		private string _jumptoID;
		/// <summary>
		/// Highlight added by the last search, kept so it can be disposed when another highlight
		/// with the same parent is created.
		/// </summary>
		private HighlightingService.ComplexGeometry _hi;
		private BasicRuntime _runtime;
		private ProgressForm _ProgressForm;
		private bool bBasicDatabaseFetched = false;
		private bool _bFly;

		private Timer _timerRepeatTryAgain;


		private void ShowForm()
		{
			try
			{
				// Runs on a background thread started by SearchAndHighlight, so it calls itself
				// again on the render window's thread before creating any form.
				if (_runtime.RenderWindowWrapper.InvokeRequired)
				{
					_runtime.RenderWindowWrapper.Invoke(new Shared.Classes.Func(ShowForm), null);
					return;
				}
				// define the information that GetBuilding shows user
				StringBuilder sb = new StringBuilder();
				if (!String.IsNullOrEmpty(_jumptoID))
					sb.AppendLine(_jumptoID);
				if (!String.IsNullOrEmpty(_highlightID))
					sb.AppendLine(_highlightID);

				// show the progress bar
				_ProgressForm = new ProgressForm(Resources.strWaiting, ProgressBarStyle.Marquee, true);
				_ProgressForm.Detail = sb.ToString();
				// The database may have arrived while this thread was starting; then the form is
				// not shown and no timer is started.
				if (!bBasicDatabaseFetched)
				{
					_ProgressForm.Show(_runtime.RenderWindowWrapper);
					// Try again after 0.5 seconds, this may be a more lasting download
					_timerRepeatTryAgain = new Timer(RepeatTryAgain, null, 500, 500);
				}
			}
			catch (Exception e)
			{
				LogManager.GetLogger(GetType()).Error(e.Message, e);
			}
		}

		// tries again to get the building
		private void RepeatTryAgain(object state)
		{
			if (bBasicDatabaseFetched) return;
			// A closed progress form means the user cancelled, so the timer is stopped and
			// disposed and no further requests are made.
			if (_ProgressForm != null && _ProgressForm.IsClosed)
			{
				Timer timerRepeatTryAgain = _timerRepeatTryAgain;
				_timerRepeatTryAgain = null;
				if (timerRepeatTryAgain != null)
					timerRepeatTryAgain.Dispose();
				return;
			}
			foreach (ModelUrl modelUrl in _model.ModelURLs)
			{
				_model.SemanticManager.GetDatabase("basic.ccq", modelUrl, DatabaseType.Basic,
					OnBasicDatabaseFetched);
			}
		}

		public SearchAndHighlightID(BasicRuntime runtime, CityModel model)
		{
			_runtime = runtime;
			_model = model;
			try
			{
				// If ActivateService throws NotSupportedException, the context stays null and
				// SearchAndHighlight returns without doing anything.
				_svcHighlighting = model.ServiceManager.ActivateService<HighlightingService>();
				_ctxHighlighting = _svcHighlighting.GetContext(HighlightingContextKey);
				_svcHighlighting.HighlightCreated += OnHighlightCreated;
				_runtime.ModelClosed += RuntimeOnModelClosed;
			}
			catch (NotSupportedException)
			{
				// no message log here, because there is already a message for this error
			}
		}

		void RuntimeOnModelClosed(object sender, System.EventArgs eventArgs)
		{
			if (_svcHighlighting != null)
				_svcHighlighting.HighlightCreated -= OnHighlightCreated;
			_svcHighlighting = null;
			if (_ctxHighlighting != null)
				_ctxHighlighting.Dispose();
			_ctxHighlighting = null;
		}

		void OnHighlightCreated(object sender, Shared.Classes.EventArgs<Pair<HighlightingService.HighlightingContext, HighlightingService.Highlight>> args)
		{
			// Parents are compared by their string form, not by reference.
			if (_hi != null && args.Value.value2.HighlightedParent != null && _hi.HighlightedParent != null && args.Value.value2.HighlightedParent.ToString() == _hi.HighlightedParent.ToString())
			{
				_hi.Dispose();
				_hi = null;
			}
		}
		
		public void SearchAndHighlight(string jumptoId, string highlightID, bool bFly)
		{
			if (_ctxHighlighting == null)
				return;
			_highlightID = highlightID;
			_jumptoID = jumptoId;
			_bFly = bFly;
			_model.SemanticManager.FileReady += SemanticManagerOnFileReady;
			foreach (ModelUrl modelUrl in _model.ModelURLs)
			{
				// First, open the basic database
				_model.SemanticManager.GetDatabase("basic.ccq", modelUrl, DatabaseType.Basic,
					OnBasicDatabaseFetched);
			}
			// The callback may already have run inside GetDatabase; only if it has not is the
			// progress form shown, from a new thread, so this call does not wait on the UI.
			if (!bBasicDatabaseFetched)
				new Thread(ShowForm) { IsBackground = true }.Start();
		}

		private void SemanticManagerOnFileReady(object sender, Shared.Classes.EventArgs<Database> eventArgs)
		{
			if (eventArgs.Value.Type == DatabaseType.Basic)
				ReadFromDB(eventArgs.Value);
		}

		private void OnBasicDatabaseFetched(object sender, Shared.Classes.EventArgs<Triple<Database, Exception, ModelUrl>> e)
		{
			ReadFromDB(e.Value.value1);
		}

		private void ReadFromDB(Database db)
		{
			try
			{
				if (bBasicDatabaseFetched) return;
				if (_ProgressForm != null)
				{
					// After the user has closed the progress form, a database that arrives late is
					// ignored.
					if (_ProgressForm.IsClosed) return;
				}
				lock (this)
				{
					// A null database leaves the flag unset, but the progress form below is still
					// closed, and RepeatTryAgain then stops the timer.
					if (db != null)
					{
						bBasicDatabaseFetched = true;
						Timer timerRepeatTryAgain = _timerRepeatTryAgain;
						_timerRepeatTryAgain = null;
						if (timerRepeatTryAgain != null)
							timerRepeatTryAgain.Dispose();
						QueryResult resultJump = null;
						if (!string.IsNullOrEmpty(_jumptoID))
						{
							resultJump = db.GetDataForId(_jumptoID);
							if (resultJump != null && resultJump.BoundingBox != null)
							{
								Location location;
								Vector3 vector3;
								// With bFly true and a FlightService granted, the camera flies to
								// the focus box; otherwise, or when TryActivateService returns
								// null, position and direction are set at once.
								_runtime.Camera.GetFocusBoxValues(resultJump.BoundingBox, out location, out vector3);
								FlightService flightService = null;
								if (_bFly)
								{
									flightService = _runtime.Model.ServiceManager.TryActivateService<FlightService>();
								}
								if (flightService == null)
								{
									_runtime.Camera.Position = location;
									_runtime.Camera.Direction = vector3;
								}
								else
								{
									flightService.NavigateTo(location, vector3);
								}
							}
						}
						if (!string.IsNullOrEmpty(_highlightID))
						{
							QueryResult resultHighlight = null;
							// When both IDs are equal, the jump result is reused instead of
							// querying the database a second time.
							if (_highlightID == _jumptoID)
								resultHighlight = resultJump;
							else
								resultHighlight = db.GetDataForId(_highlightID);
							if (resultHighlight != null && resultHighlight.BoundingBox != null)
							{
								_hi = _ctxHighlighting.AddBuilding(resultHighlight.BoundingBox, _highlightID, Color.Yellow);
							}
						}
						_runtime.Render(); //#7060
					}
				}
				if (_ProgressForm != null)
					_ProgressForm.CloseFromThread();
			}
			catch (Exception e)
			{
				LogManager.GetLogger(GetType()).Error(e.Message, e);
			}
		}		
	}
}
