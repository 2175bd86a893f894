using System;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Shadows;
using CityViewer.XML.Types;
using log4net;
using SlimMath;
using ModelPermission = Shared.XML.CompactCityFeature.ModelPermission;

namespace MelnoNo.BasicRuntime.Services
{
	/// <summary>
	/// Disposable service class that enables to access and control the shadow simulation and its options. Must be activated
	/// with the <seealso cref="ServiceManager.ActivateService&lt;ShadowSimulationService&gt;"/> method.
	/// </summary>
	public class ShadowSimulationService : FeaturedService
	{
		/// <summary>
		/// This is null after Dispose. ShadowingSupported then turns false, every option below
		/// reads its fallback value, and writes are ignored, except Enabled, which throws.
		/// </summary>
		private ShadowManager _shadowManager;
		private readonly BasicRuntime _runtime;
		/// <summary>The current system time used for shadow calculation. Based on the time, a global position
		/// for the sun is calculated that is used to render shadow in the model.</summary>
		/// <seealso cref="BasicRuntime.EnvironmentManager.CurrentEnvironment"/>
		/// <seealso cref="EnvironmentDescription.SunPosition"/>
		/// <seealso cref="EnvironmentDescription.TimeOfDay"/>
		public DateTime DateTime { get { return _runtime.EnvironmentManager.CurrentEnvironment.TimeOfDay; } set { _runtime.EnvironmentManager.CurrentEnvironment.TimeOfDay = value; } }

		/// <summary>Flag is true if shadow simulation is supported by the hardware.</summary>
		public bool ShadowingSupported { get { return (_shadowManager != null) && _shadowManager.ShadowingSupported; } }

		/// <summary>Flag is true if smoothing of the shadows is supported by the hardware and shadow simulation is supported generally.</summary>
		public bool SmoothingSupported { get { return ShadowingSupported && _shadowManager.SmoothingSupported; } }

		/// <summary>Enables or disables shadow simulation. Will only have effect, if shadow simulation is supported 
		/// at all (see <see cref="ShadowingSupported"/>).</summary>
		public bool Enabled
		{
			get { return ShadowingSupported && _shadowManager.Enabled; }
			set
			{
				// Unlike the other setters, Enabled throws rather than ignoring the write when
				// shadowing is unsupported, so check ShadowingSupported first.
				if (ShadowingSupported)
					_shadowManager.Enabled = value;
				else
					throw new NotSupportedException("Shadowing not supported by graphics hardware");
			}
		}

		/// <summary>The type of shadow smoothing. Will only have effect, if shadow smoothing is supported 
		/// at all (see <see cref="SmoothingSupported"/>).</summary>
		public ShadowSmoothingType SmoothingType
		{
			// This reads Standard whenever smoothing is unsupported, whatever value was set
			// before.
			get { return SmoothingSupported ? _shadowManager.SmoothingType : ShadowSmoothingType.Standard; }
			set { if (SmoothingSupported)	_shadowManager.SmoothingType = value;	}
		}

		/// <summary>The range along X and Z direction from the camera position, which is used to render shadow.
		/// Higher range results in higher memory usage and lower memory efficienty. Reasonable values are from 500 to 3000 (meters).
		/// Will only have effect, if shadow simulation is supported at all (see <see cref="ShadowingSupported"/>).</summary>
		public float Range
		{
			// This reads 0 when shadowing is unsupported, so 0 does not mean a configured range of
			// zero.
			get { return ShadowingSupported ? _shadowManager.Range : 0f; }
			set { if (ShadowingSupported)	_shadowManager.Range = value; }
		}

		/// <summary>Specifies opacity of shadows in range [0..1]. Lower range results in more transparent shadows. Will only have effect, if 
		/// shadow simulation is supported at all (see <see cref="ShadowingSupported"/>).</summary>
		public float Opacity
		{
			// This reads 0 when shadowing is unsupported, which is not the same as a configured
			// opacity of 0.
			get { return ShadowingSupported ? _shadowManager.Opacity : 0f; }
			set { if (ShadowingSupported)	_shadowManager.Opacity = value; }
		}

		/// <summary>Flag is true, if shadow simulation is rendered for all rendered objects. Else only the objects 
		/// being tagged by a service (such as the <seealso cref="HighlightingService"/> as shadow casters
		/// will have shadow. Will only have effect, if shadow simulation is supported at all 
		/// (see <see cref="ShadowingSupported"/>).</summary>
		public bool RenderShadowAlways 
		{ 
			get { return ShadowingSupported && _shadowManager.RenderAlways; }
			set { if (ShadowingSupported) _shadowManager.RenderAlways = value; } 
		}

		/// <summary>
		/// ServiceManager.GetService creates this only after finding the SHADOW permission.
		/// </summary>
		internal ShadowSimulationService(CityModel model, BasicRuntime runtime) : base(ModelPermission.SHADOW, model) 
		{
			 _shadowManager = model.ShadowManager;
			 _runtime = runtime;
		}

		protected internal override void Dispose()
		{
			base.Dispose();
			// _runtime is kept, so DateTime still reads and writes the environment time after
			// Dispose.
			_shadowManager = null;
		}
	}
}
