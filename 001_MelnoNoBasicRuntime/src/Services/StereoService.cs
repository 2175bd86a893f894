using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Stereo;
using log4net;
using ModelPermission = Shared.XML.CompactCityFeature.ModelPermission;

namespace MelnoNo.BasicRuntime.Services
{
	/// <summary>
	/// Service to access stereo view methods.
	/// </summary>
	public sealed class StereoService : FeaturedService
	{
		/// <summary>
		/// This is null after Dispose. The properties above dereference it without a check, so they
		/// must not be used once the service is disposed.
		/// </summary>
		private StereoRenderer _stereoRenderer;

		/// <summary>
		/// Checks or sets if Stereoview is activated.
		/// </summary>
		public bool Active { get { return _stereoRenderer.Active; } set { _stereoRenderer.Active = value; } }
		
		/// <summary>
		/// Checks or sets visually perceived eye distance in meters.
		/// </summary>
		public float EyeDistance { get { return _stereoRenderer.EyeDistance; } set { _stereoRenderer.EyeDistance = value; } }

		/// <summary>
		/// Checks or sets perceived focal distance in meters.
		/// </summary>
		public float FocalDistance { get { return _stereoRenderer.FocalDistance; } set { _stereoRenderer.FocalDistance = value; } }

		internal StereoService(CityModel model) : base(ModelPermission.STEREO, model)
		{
			_stereoRenderer = model.StereoRenderer;
		}

		protected internal override void Dispose()
		{
			base.Dispose();
			// A failure while switching stereo off is only logged. It never escapes Dispose, which
			// ServiceManager.Reset calls for each active service in turn.
			try
			{
				if (_stereoRenderer != null)
				{
					_stereoRenderer.Active = false; // shutdown stereo rendering
					_stereoRenderer = null;
				}
			}
			catch (System.Exception e)
			{
				LogManager.GetLogger(GetType()).Warn(null, e);
			}
		}
	}
}
