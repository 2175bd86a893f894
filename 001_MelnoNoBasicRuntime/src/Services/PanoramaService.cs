/*
 * Wraps a PanoramaManager, supplied at construction, as the model's panorama feature service,
 * forwarding settings, picking calls and events to it. The Boolean flags,
 * ArePanoramaPicturesLoaded and TotalPanoramaCount read as false or 0 once the manager is null,
 * while most other members dereference it directly. Picking and activation methods return null or
 * do nothing until ArePanoramaPicturesLoaded is true. InnerPanoramaView is the only setter that
 * raises an event of this service, PanoramaModeChanged, and it does so only when the value really
 * changes.
 */
using System;
using System.Collections.ObjectModel;

using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Panorama;

using Shared;
using Shared.Classes;

namespace MelnoNo.BasicRuntime.Services
{
	public sealed class PanoramaService : FeaturedService
	{
		#region Private Fields

		private PanoramaManager _manager;

		#endregion

		#region Public Properties

		/// <summary>
		/// Returns 0 rather than throwing when no manager is set, for example after Dispose.
		/// </summary>
		public int TotalPanoramaCount => _manager?.TotalPanoramaCount ?? 0;

		public ReadOnlyCollection<PanoramaPicture> Images => _manager.Panoramas;

		public int CurrentActivatedIndex => _manager.CurrentActivatedIndex;

		public string CurrentActivatedName => _manager.CurrentActivatedName;

		public DateTime CurrentActiveTimestamp => _manager.CurrentActiveTimestamp;

		public bool UsePanoramaCircles
		{
			get => _manager != null && _manager.UsePanoramaCircles;
			set => _manager.UsePanoramaCircles = value;
		}

		public float PlacemarkRadius
		{
			get => _manager.PlacemarkRadius;
			set => _manager.PlacemarkRadius = value;
		}

		#region SetPlacemarkStyle

		/// <summary>
		/// A null argument keeps the current value. For example, SetPlacemarkStyle(null, 5f) keeps
		/// UsePanoramaCircles and sets the radius to 5. When both arguments are null, the method
		/// returns without calling the manager.
		/// </summary>
		public void SetPlacemarkStyle(bool? bCircles, float? fRadius = null)
		{
			if (!bCircles.HasValue && !fRadius.HasValue)
			{
				return;
			}
			if (!bCircles.HasValue)
			{
				bCircles = UsePanoramaCircles;
			}
			if (!fRadius.HasValue)
			{
				fRadius = PlacemarkRadius;
			}
			_manager.SetPlacemarkStyle(bCircles.Value, fRadius.Value);
		}
		#endregion

		public float PanoramaHeightAboveGround => _manager.PanoramaHeightAboveGround;

		public float PlacemarkOffset
		{
			get => _manager.PlacemarkOffset;
			set => _manager.PlacemarkOffset = value;
		}

		public float PanoramaRadius => _manager.PanoramaRadius;

		public bool RenderPlaceMarks
		{
			get => _manager != null && _manager.RenderPlaceMarks;
			set => _manager.RenderPlaceMarks = value;
		}

		public bool RenderActivated
		{
			get => _manager != null && _manager.RenderActivated;
			set => _manager.RenderActivated = value;
		}

		public float PanoramaAlpha
		{
			get => _manager.PanoramaAlpha;
			set => _manager.PanoramaAlpha = value;
		}

		public void SetPanoramaAttributes(float gamma, float brightness, float contrast)
		{
			_manager.SetPanoramaAttributes(gamma, brightness, contrast);
		}

		public float PanoramaGamma
		{
			get => _manager.PanoramaGamma;
			set => _manager.PanoramaGamma = value;
		}

		public float PanoramaBrightness
		{
			get => _manager.PanoramaBrightness;
			set => _manager.PanoramaBrightness = value;
		}

		public float PanoramaContrast
		{
			get => _manager.PanoramaContrast;
			set => _manager.PanoramaContrast = value;
		}

		public event EventHandler PanoramaModeChanged;

		public bool InnerPanoramaView
		{
			get => _manager != null && _manager.InnerPanoramaView;
			set
			{
				// The comparison is made before the assignment, so the event fires once per real
				// change and not for repeated sets of the same value.
				var bChanged = _manager.InnerPanoramaView != value;
				_manager.InnerPanoramaView = value;

				if (bChanged)
				{
					PanoramaModeChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public bool RenderInBackground
		{
			get => _manager.RenderInBackground;
			set => _manager.RenderInBackground = value;
		}

		public float HeightOffset
		{
			get => _manager.HeightOffset;
			set => _manager.HeightOffset = value;
		}

		public Location CurrentPanoramaPosition => _manager.CurrentPanoramaPosition;

		public bool ArePanoramaPicturesLoaded => _manager != null && _manager.ArePanoramaPicturesLoaded;

		#endregion

		#region Public Events

		/// <summary>
		/// Subscriptions are attached directly to the manager's event. While the manager is null,
		/// adding or removing a handler does nothing. PanoramaReady and PanoramaFailed work the
		/// same way.
		/// </summary>
		public event EventHandler<EventArgs<Pair<PanoramaPicture>>> BeforePictureLoaded
		{
			add
			{
				if (_manager != null)
				{
					_manager.BeforePictureLoaded += value;
				}
			}

			remove
			{
				if (_manager != null)
				{
					_manager.BeforePictureLoaded -= value;
				}
			}
		}

		public event EventHandler<EventArgs<bool>> PanoramaReady
		{
			add
			{
				if (_manager != null)
				{
					_manager.PanoramaReady += value;
				}
			}

			remove
			{
				if (_manager != null)
				{
					_manager.PanoramaReady -= value;
				}
			}
		}

		public event EventHandler<EventArgs<Pair<PanoramaPicture, Exception>>> PanoramaFailed
		{
			add
			{
				if (_manager != null)
				{
					_manager.PanoramaFailed += value;
				}
			}
			remove
			{
				if (_manager != null)
				{
					_manager.PanoramaFailed -= value;
				}
			}
		}
		#endregion

		#region Constructors

		#region Ctor
		/// <summary>
		/// The manager may be null; the null-checked members tolerate that, the others throw.
		/// </summary>
		internal PanoramaService(CityModel model, PanoramaManager manager)
			: base(Shared.XML.CompactCityFeature.ModelPermission.Panorama, model)
		{
			_manager = manager;
		}
		#endregion

		#endregion

		#region Protected Internal Methods

		protected internal override void Dispose()
		{
			base.Dispose();
			_manager = null;
		}
		#endregion

		#region Public Methods

		#region TryActivate
		public PanoramaPicture TryActivate(int iX, int iY)
		{
			// Until pictures are loaded, this returns null without reaching the manager. The other
			// picking and activation methods use the same guard.
			return !ArePanoramaPicturesLoaded ? null : _manager.TryActivate(iX, iY);
		}
		#endregion

		#region TrySelect
		public PanoramaPicture TrySelect(int iX, int iY)
		{
			return !ArePanoramaPicturesLoaded ? null : _manager.TrySelect(iX, iY);
		}
		#endregion

		#region TryHover
		public PanoramaPicture TryHover(int iX, int iY)
		{
			return !ArePanoramaPicturesLoaded ? null : _manager.TryHover(iX, iY);
		}
		#endregion

		#region Unselect
		public void Unselect()
		{
			if (!ArePanoramaPicturesLoaded)
			{
				return;
			}
			_manager.Unselect();
		}
		#endregion

		#region Activate
		public PanoramaPicture Activate(int iIndex)
		{
			return !ArePanoramaPicturesLoaded ? null : _manager.Activate(iIndex);
		}
		#endregion

		public PanoramaPicture ActivateNext(int iNext)
		{
			return !ArePanoramaPicturesLoaded ? null : _manager.ActivateNext(iNext);
		}

		#region InvalidatePanoramaWorldMatrices
		/// <summary>
		/// Does nothing until panorama pictures are loaded.
		/// </summary>
		public void InvalidatePanoramaWorldMatrices()
		{
			if (!ArePanoramaPicturesLoaded)
			{
				return;
			}
			_manager.InvalidatePanoramaWorldMatrices();
		}
		#endregion

		#endregion
	}
}
