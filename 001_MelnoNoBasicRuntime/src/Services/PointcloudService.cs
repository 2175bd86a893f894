/*
 * Exposes a PointCloudManager as the model's point cloud feature service, forwarding its settings
 * and its PointcloudReady event. Some setters filter their input: ThinningFactor and
 * ColorRepetition ignore values that are not positive, and switching RenderPointCloud on also
 * wakes the model's geometry loading loop. RenderPointCloud and IsPointcloudLoaded read false once
 * the manager is null after Dispose.
 */
using System;

using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.PointCloud;

using Shared;
using Shared.Classes;
using Shared.XML.CompactCityFeature;

namespace MelnoNo.BasicRuntime.Services
{
	public sealed class PointcloudService : FeaturedService
	{
		#region Private Fields

		private PointCloudManager _manager;

		#endregion

		#region Public Properties

		public float AlphaPointCloud
		{
			get => _manager.Alpha;
			set => _manager.Alpha = value;
		}

		public int PointCloudPointSize
		{
			get => _manager.PointSize;
			set => _manager.PointSize = value;
		}

		public bool DistanceThinning
		{
			get => _manager.DistanceThinning;
			set => _manager.DistanceThinning = value;
		}

		public bool MovementThinning
		{
			get => _manager.MovementThinning;
			set => _manager.MovementThinning = value;
		}

		public int ThinningFactor
		{
			get => _manager.ThinningFactor;
			set
			{
				// Zero or negative values are dropped silently; for example, setting 0 keeps the
				// previous factor.
				if (value > 0)
				{
					_manager.ThinningFactor = value;
				}
			}
		}

		public PointcloudRenderMode PointcloudRenderMode
		{
			get => _manager.PointcloudRenderMode;
			set
			{
				// Forwarded only on a change, so setting the current mode again never reaches the
				// manager.
				if (value != _manager.PointcloudRenderMode)
				{
					_manager.PointcloudRenderMode = value;
				}
			}
		}

		public float ColorRepetition
		{
			get => _manager.ColorRepetition;
			set
			{
				// Also skipped when the value equals the current one; for example, 0 or -1 is
				// ignored.
				if (value > 0 && _manager.ColorRepetition != value)
				{
					_manager.ColorRepetition = value;
				}
			}
		}

		public float PointCloudVisibleRadius
		{
			get => _manager.VisibleRadius;
			set => _manager.VisibleRadius = value;
		}

		public bool RenderPointCloud
		{
			get { return _manager != null && _manager.RenderPointCloud; }
			set
			{
				// Computed before the assignment, so it is true only for an off-to-on change.
				// Repeated true sets and switching off do not signal the loop.
				var bStart = value && value != _manager.RenderPointCloud;
				_manager.RenderPointCloud = value;

				if (bStart)
				{
					// we need to start geometry loading loop again if it had stopped (because no models were visible)
					Model.BlockManager.ModelLoader.SignalWorkLoadGeometryLoop(false, true);
				}
			}
		}

		public float HeightOffset
		{
			get => _manager.HeightOffset;
			set => _manager.HeightOffset = value;
		}

		public bool IsPointcloudLoaded => _manager != null && _manager.IsPointCloudLoaded;
		#endregion

		#region Public Events
		/// <summary>
		/// While the manager is null, subscribing or unsubscribing does nothing.
		/// </summary>
		public event EventHandler<EventArgs<bool>> PointcloudReady
		{
			add
			{
				if (_manager != null)
				{
					_manager.PointcloudReady += value;
				}
			}

			remove
			{
				if (_manager != null)
				{
					_manager.PointcloudReady -= value;
				}
			}
		}
		#endregion

		#region Constructors

		#region Ctor
		internal PointcloudService(CityModel model, PointCloudManager manager)
			: base(ModelPermission.Pointcloud, model)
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
	}
}
