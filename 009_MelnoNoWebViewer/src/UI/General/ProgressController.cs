using System;
using System.Windows.Forms;

namespace MelnoNo.WebViewer.UI.General
{
	/// <summary>
	/// Controls a progress bar and its tool tip. 
	/// Must be a class and not an interface since interfaces are not suitable
	/// for event handlers!
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ProgressController
	{
		#region Fields
		/// <summary>
		/// Internal flag, whether the control is to be displayed.
		/// </summary>
		private bool _bVisible;

		/// <summary>
		/// The event handler, executed when the control has been released.
		/// </summary>
		private EventHandler _evReleased;

		/// <summary>
		/// The progress bar to control.
		/// </summary>
		private ToolStripProgressBar _pgControl;

		/// <summary>
		/// The tool tip for download process.
		/// </summary>
		private ToolTip _ttProgress;
		#endregion Fields

		#region Properties
		/// <summary>
		/// Progress of the progress bar.
		/// </summary>
		internal int Progress
		{
			get
			{
				return _pgControl.Value;
			}
			set
			{
				// The value must lie between the bar's Minimum and Maximum, or the progress bar
				// raises an exception.
				_pgControl.Value = value;
			}
		}

		/// <summary>
		/// Maximum of the progress bar.
		/// </summary>
		internal int Maximum
		{
			get
			{
				return _pgControl.Maximum;
			}
			set
			{
				_pgControl.Maximum = value;
			}
		}

		/// <summary>
		/// Style of progress bar.
		/// </summary>
		public ProgressBarStyle Style
		{
			get
			{
				return _pgControl.Style;
			}
			set
			{
				_pgControl.Style = value;
			}
		}

		/// <summary>
		/// Progress bar has to be set visible.
		/// </summary>
		public bool Visible
		{
			get
			{
				return _bVisible;
			}
			set
			{
				_bVisible = value;
				_pgControl.Visible = value;

				// In browser mode the balloon tooltip is neither shown nor hidden; only the bar's
				// visibility changes.
				if (!CityViewer.XML.Tools.RuntimeConstants.IsInBrowserMode)
				{
					// show tooltip
					if (value)
						_ttProgress.Show(Properties.Resources.strDownloadingTipText,
							_pgControl.Control, -190, -40, 4000);
					else
						_ttProgress.Hide(_pgControl.Control);
				}
			}
		}

		/// <summary>
		/// Owner object that the progress bar is controlling
		/// </summary>
		public object Owner
		{
			get;
			private set;
		}
		#endregion Properties

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ProgressController"/> class.
		/// </summary>
		/// <param name="pgControl">The progress bar that is controlled.</param>
		/// <param name="objOwner">The owner of this class.</param>
		/// <param name="evReleased">The event handler, called when the control has been released.</param>
		public ProgressController(ToolStripProgressBar pgControl, object objOwner, EventHandler evReleased)
		{
			// store the parameters
			this._pgControl = pgControl;
			this._evReleased = evReleased;
			this._pgControl.ToolTipText = Properties.Resources.strDownloadingTipText;

			// initialize tooltip
			this._ttProgress = new ToolTip();
			this._ttProgress.ToolTipTitle = Properties.Resources.strDownloadingTipTitle;
			this._ttProgress.ToolTipIcon = ToolTipIcon.Info;
			this._ttProgress.UseAnimation = true;
			this._ttProgress.UseFading = true;
			// The same download text is used both as the bar's own tooltip and as the hover
			// tooltip of its hosted control.
			this._ttProgress.SetToolTip(_pgControl.Control, _pgControl.ToolTipText);

			this.Owner = objOwner;
		}
		#endregion Constructors

		#region Methods
		/// <summary>
		/// Release resources and clean member variables.
		/// </summary>
		public void Release()
		{
			// release control
			Owner = null;

			// Release may be called more than once; fields that are already null are skipped.
			if (_ttProgress != null)
			{
				_ttProgress.Dispose();
				_ttProgress = null;
			}

			if (_pgControl != null)
			{
				// The bar is only hidden and not disposed, because its owner keeps it; after this,
				// the properties that use it fail.
				_pgControl.Visible = false;
				_pgControl = null;
			}

			// release event handler
			if (_evReleased != null)
			{
				// The callback runs last, after the tooltip is disposed and the bar is hidden, and
				// is passed null as its event args.
				_evReleased(this, null);
				// Clearing the handler makes sure the callback runs at most once.
				_evReleased = null;
			}
		}
		#endregion Methods
	}
}
