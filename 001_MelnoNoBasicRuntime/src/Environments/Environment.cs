/*
 * Base for sky backgrounds: it keeps the sun position and the lighting colours derived from it,
 * and wraps each subclass's drawing in a save and restore of device render states. Render does
 * nothing while the manager hides environments. Otherwise it calls Update, which turns the
 * camera's geographic position and TimeOfDay into sun angles, a sun colour and a light direction,
 * and then it calls RenderEnvironment. Ambient and diffuse changes go through SetLightColor, which
 * caps their combined lightness. EnvironmentManager calls Load, Close and the device-reset hooks.
 */
using System;
using System.Drawing;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using x = Microsoft.Xna.Framework;
using slim = SlimMath;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using MelnoNo.BasicRuntime.Content;
using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.BasicRuntime.Properties;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.BasicRuntime.Utils.Xna;
using log4net;

namespace MelnoNo.BasicRuntime.Environments
{
	public abstract class Environment
	{
		#region Fields

		protected readonly EnvironmentManager _environmentManager;
		protected readonly GraphicsDevice _dxDevice;
		protected readonly ContentManager _contentManager;
		protected float _fTheta;
		protected float _fPhi;
		protected slim.Vector3 _vecWaveLengths;
		protected Color _colDirectionalLightDiffuse;
		protected Color _colDirectionalLightDiffuseTerrain;
		protected Color _colAmbientLightColor;
		protected Color _colAmbientLightColorTerrain;
		/// <summary>
		/// The last geographic position, world position and time for which the sun angles were
		/// computed; Update compares against these to decide when to recompute.
		/// </summary>
		private GeoTransformation.LbPos _lbLastSunPos = new GeoTransformation.LbPos();
		private DateTime _dtLastSunUpdate;
		private slim.Vector3 _vecLastSunUpdate = slim.Vector3.Zero;
		private bool _bFirstUpdate;
		private Image _imgPreview;

		#endregion
		#region Public Methods

		public abstract bool SupportsCloudCover { get; }
		/// <summary>
		/// DefaultClearColor can only be set inside the assembly, so it keeps this grey after
		/// callers change ClearColor.
		/// </summary>
		static Environment()
		{
			DefaultClearColor = ClearColor = new Color(60, 60, 60);
		}

		protected internal abstract void Load();

		#endregion
		#region Properties

		public static Color DefaultClearColor { get; internal set; }
		public static Color ClearColor { get; set; }

		public string Name { get; protected set; }
		public Image Preview
		{
			get
			{
				// Loaded lazily from a Preview.jpg resource in the concrete type's namespace and
				// assembly, and cached until Close. If there is no such resource it returns null
				// and looks again on the next read.
				if (_imgPreview == null)
				{
					Type t = GetType();
					Stream stream = t.Assembly.GetManifestResourceStream(t.Namespace + ".Preview.jpg");
					if (stream != null)
						_imgPreview = Image.FromStream(stream);
				}
				return _imgPreview;
			}
		}
		public virtual float CloudCover { get; set; }
		public virtual bool RealTime { get; set; }
		public virtual DateTime TimeOfDay { get; set; }
		public virtual Color AmbientLightColor
		{
			get
			{
				return _colAmbientLightColor;
			}
			set
			{
				// Replaces the diffuse colour with the sun colour for the current angle instead of
				// keeping the present diffuse, and gives the new ambient colour priority in the
				// lightness cap.
				SetLightColor(value, this.GetSunColor(-_fTheta, 2), true);
			}
		}
		public virtual Color AmbientLightColorTerrain
		{
			get { return _colAmbientLightColorTerrain; }
		}
		public virtual bool FogEnabled { get; set; }
		public virtual bool DirectionalLightEnabled { get; set; }
		public virtual Color DirectionalLightSpecularColor { get; set; }
		protected internal Color DirectionalLightDiffuseColor
		{
			get
			{
				// Returns black while directional light is off; the stored colour is kept for when
				// it is enabled again.
				if (!DirectionalLightEnabled)
					return Color.Black;

				return _colDirectionalLightDiffuse;
			}
			set
			{
				SetLightColor(AmbientLightColor, value, true);
			}
		}
		protected internal Color DirectionalLightDiffuseColorTerrain
		{
			get
			{
				if (!DirectionalLightEnabled)
					return Color.Black;
				return _colDirectionalLightDiffuseTerrain;
			}
		}
		protected internal slim.Vector3 LightDirection { get; protected set; }
		protected internal bool StereoActive { get; set; }
		public virtual Color FogColor
		{
			get
			{
				// Returns the possibly capped sky diffuse colour, whether or not directional light
				// is enabled.
				return _colDirectionalLightDiffuse;
			}
		}
		internal bool SunAboveHorizon
		{
			get
			{
				return _fPhi > 0;
			}
		}

		#endregion
		#region Constructors

		protected Environment(EnvironmentManager manager, GraphicsDevice dxDevice, ContentManager contentManager, string strName)
		{
			this._environmentManager = manager;
			this._dxDevice = dxDevice;
			this._contentManager = contentManager;
			this.Name = strName;

			// Order matters here. The ambient setter overwrites the diffuse colour with a sun
			// colour, so the diffuse colour is set afterwards for it to take effect. Update later
			// replaces it again with the sun colour.
			this.AmbientLightColor = new Color(126, 126, 126);
			this.DirectionalLightEnabled = true;
			this.DirectionalLightDiffuseColor = new Color(130, 130, 130);
			this.DirectionalLightSpecularColor = Color.Black;
			_vecWaveLengths = new slim.Vector3(0.650f, 0.570f, 0.475f);
			_dtLastSunUpdate = DateTime.MinValue;

			// Makes the first Update compute the sun angles however TimeOfDay compares with
			// _dtLastSunUpdate.
			_bFirstUpdate = true;

			TimeOfDay = DateTime.Now;
		}

		#endregion
		#region Public Methods

		protected slim.Vector3 GetLightDirection()
		{
			// With both angles at 0 the result is (0, 0, -1). The cross product below is (-1, 0,
			// 0), so the rotations are about -X by phi and then about -Y by theta.
			var vecLight1 = new x.Vector3(0, 0, -1);
			var vecLight2 = new x.Vector3(0, 1, 0);

			// Rotate vecLight around X axis by phi angle and then around Y axis by theta angle
			var vecLight3 = x.Vector3.Cross(vecLight2, vecLight1);
			x.Vector3 vecLight = x.Vector3.Transform(vecLight1, x.Matrix.CreateFromAxisAngle(vecLight3, _fPhi));
			vecLight = x.Vector3.Transform(vecLight, x.Matrix.CreateFromAxisAngle(-vecLight2, _fTheta));

			return new slim.Vector3(vecLight.X, vecLight.Y, vecLight.Z);
		}

		protected internal virtual void Update(Camera cam)
		{
			// The geographic position is recomputed when the camera has moved more than 1000 units
			// since the last computation, or when the stored position is not valid.
			float fLength = (cam.PositionVector - _vecLastSunUpdate).Length;
			bool bRecalc = false;
			if (fLength > 1000 || !_lbLastSunPos.IsValid)
			{
				GeoTransformation.LocationToLbwGs84(cam.Position, out _lbLastSunPos);
				_vecLastSunUpdate = cam.PositionVector;
				bRecalc = true;
			}

			// Sun angles are recomputed when TimeOfDay is more than 10 seconds from the last
			// computed time in either direction, after a position change, or on the first call.
			if (Math.Abs((_dtLastSunUpdate - TimeOfDay).TotalSeconds) > 10 | bRecalc | _bFirstUpdate)
			{
				_bFirstUpdate = false;
				_dtLastSunUpdate = TimeOfDay;

				double dTheta, dPhi;
				MelnoNo.BasicRuntime.Utils.SolarCalculator.GetSolarAngles(TimeOfDay, _lbLastSunPos.Lat, _lbLastSunPos.Lon, out dTheta, out dPhi);
				_fTheta = Convert.ToSingle(dTheta);
				_fPhi = Convert.ToSingle(dPhi);


				DirectionalLightDiffuseColor = this.GetSunColor(-_fTheta, 2);
				this.LightDirection = this.GetLightDirection();
				this.LightDirection.Normalize();
			}
		}

		/// <summary>
		/// Stores both colours, then caps their combined HSL lightness, which is the third
		/// component and is passed back as the lightness argument of HSL2RGB. The sky pair may sum
		/// to at most 1.2 and the terrain pair to at most 1.0. The colour without priority is
		/// lowered and keeps its hue and saturation. Both checks use the original inputs. Example:
		/// ambient 0.5, diffuse 0.8, ambient priority gives a sky diffuse of 0.7 and a terrain
		/// diffuse of 0.5, and ambient is unchanged.
		/// </summary>
		protected void SetLightColor(Color ambient, Color diffuse, bool ambientPriotity)
		{
			//sets the bright colors

			double dcol;
			double dcol1;
			double dcol2;

			Shared.Classes.Tools.RGB2HSL(ambient.XnaColorToDrawingColor(), out dcol, out dcol1, out dcol2);

			double dcol3;
			double dcol4;
			double dcol5;

			Shared.Classes.Tools.RGB2HSL(diffuse.XnaColorToDrawingColor(), out dcol3, out dcol4, out dcol5);



			_colAmbientLightColor = ambient;
			_colDirectionalLightDiffuse = diffuse;
			_colAmbientLightColorTerrain = ambient;
			_colDirectionalLightDiffuseTerrain = diffuse;

			if ((dcol2 + dcol5) > 1.2)
			{
				if (ambientPriotity)
				{
					double dLightness = 1.2 - dcol2;
					Color c = Shared.Classes.Tools.HSL2RGB(dcol3, dcol4, dLightness).DrawingColorToXnaColor();
					_colDirectionalLightDiffuse = c;
				}
				else
				{
					double dLightness = 1.2 - dcol5;
					Color c = Shared.Classes.Tools.HSL2RGB(dcol, dcol1, dLightness).DrawingColorToXnaColor();
					_colAmbientLightColor = c;
				}
			}

			if ((dcol2 + dcol5) > 1)
			{
				if (ambientPriotity)
				{
					double dLightness = 1 - dcol2;
					Color c = Shared.Classes.Tools.HSL2RGB(dcol3, dcol4, dLightness).DrawingColorToXnaColor();
					_colDirectionalLightDiffuseTerrain = c;

				}
				else
				{

					double dLightness = 1 - dcol5;
					Color c = Shared.Classes.Tools.HSL2RGB(dcol, dcol1, dLightness).DrawingColorToXnaColor();

					_colAmbientLightColorTerrain = c;
				}
			}

		}

		/// <summary>
		/// Builds each channel from _vecWaveLengths as the product of two exponential falloffs
		/// driven by mprime, or 0 when mprime is negative. fBeta grows linearly with turbidity
		/// (about 0.04631 for 2). Example: Update passes -_fTheta, so for _fTheta = pi, m = 1,
		/// mprime is about 0.9999 and red is about 0.998 * 0.922, roughly 0.92.
		/// </summary>
		private Color GetSunColor(float fTheta, int nTurbidity)
		{
			float fBeta = 0.04608365822050f * nTurbidity - 0.04586025928522f;
			float k0, k1;
			float[] col = new float[3];

			float m = (float)(Math.Cos(fTheta + 3.141592653589793));
			double tetadeg = fTheta / 3.141592653589793 * 180;
			float power = (float)(Math.Pow((93.885 - tetadeg), -1.253));
			float mprime = 1.0f / (m + 0.150f * power);

			for (int i = 0; i < 3; i++)
			{
				power = ((float)Math.Pow(_vecWaveLengths[i], 4));
				k0 = (float)(Math.Exp(-mprime * 0.008735f * power));

				power = (float)Math.Pow(_vecWaveLengths[i], -1.3f);
				if (mprime < 0)
				{
					col[i] = 0;
					continue;
				}
				k1 = (float)(Math.Exp(-mprime * fBeta * power));

				col[i] = k0 * k1;
			}

			return new Color(col[0], col[1], col[2], 1.0f);
		}

		public void Render(Camera cam, RenderTarget2D targetScreenshot)
		{
			// Hidden environments neither update nor draw.
			if (!_environmentManager.EnvironmentVisible)
				return;

			// Update runs before the state snapshot, so the subclass draws with current sun and
			// light values.
			this.Update(cam);

			// Store rendering states to protect their modification by environment
			var bAlphaBlend = _dxDevice.RenderState.AlphaBlendEnable;
			var bAlphaTest = _dxDevice.RenderState.AlphaTestEnable;
			var bZFunc = _dxDevice.RenderState.DepthBufferEnable;
			var bZWrite = _dxDevice.RenderState.DepthBufferWriteEnable;
			var srcBlend = _dxDevice.RenderState.SourceBlend;
			var destBlend = _dxDevice.RenderState.DestinationBlend;
			var bFogEnable = _dxDevice.RenderState.FogEnable;
			var fillMode = _dxDevice.RenderState.FillMode;
			var cullMode = _dxDevice.RenderState.CullMode;

			// Render current environment
			this.RenderEnvironment(cam, targetScreenshot);

			// Restore rendering states
			if (_dxDevice.RenderState.AlphaBlendEnable != bAlphaBlend)
				_dxDevice.RenderState.AlphaBlendEnable = bAlphaBlend;
			if (_dxDevice.RenderState.AlphaTestEnable != bAlphaTest)
				_dxDevice.RenderState.AlphaTestEnable = bAlphaTest;
			if (_dxDevice.RenderState.DepthBufferEnable != bZFunc)
				_dxDevice.RenderState.DepthBufferEnable = bZFunc;
			if (_dxDevice.RenderState.DepthBufferWriteEnable != bZWrite)
				_dxDevice.RenderState.DepthBufferWriteEnable = bZWrite;
			if (_dxDevice.RenderState.SourceBlend != srcBlend)
				_dxDevice.RenderState.SourceBlend = srcBlend;
			if (_dxDevice.RenderState.DestinationBlend != destBlend)
				_dxDevice.RenderState.DestinationBlend = destBlend;
			if (_dxDevice.RenderState.FogEnable != bFogEnable)
				_dxDevice.RenderState.FogEnable = bFogEnable;
			if (_dxDevice.RenderState.FillMode != fillMode)
				_dxDevice.RenderState.FillMode = fillMode;
			if (_dxDevice.RenderState.CullMode != cullMode)
				_dxDevice.RenderState.CullMode = cullMode;
		}

		protected internal virtual void OnLostDevice()
		{
		}

		protected internal virtual void OnResetDevice()
		{
			//Force an update
			_dtLastSunUpdate = DateTime.MinValue;
			// Together with the MinValue timestamp above, this makes the next Update's time check
			// pass, so the sun angles are recomputed.
			_vecLastSunUpdate = slim.Vector3.Zero;
			_lbLastSunPos.Lat = _lbLastSunPos.Lon = 0;
		}

		protected abstract void RenderEnvironment(Camera cam, RenderTarget2D targetScreenshot);

		protected internal virtual void Close()
		{
			// Only the cached preview image is released here; Clouds calls this first and then
			// releases its own resources.
			if (_imgPreview != null)
			{
				_imgPreview.Dispose();
				_imgPreview = null;
			}
		}

		public override string ToString()
		{
			return Name;
		}

		#endregion
	}
}
