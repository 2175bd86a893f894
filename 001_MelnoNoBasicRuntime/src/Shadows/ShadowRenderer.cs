/*
 * Builds a screen-sized shadow occlusion texture for one directional light. Render swaps in a
 * depth buffer sized to the shadow map, moves the given world-space frustum corners into view
 * space, and fits an orthographic light camera around them in CalculateFrustum. It then passes
 * that camera's view-projection matrix to ShadowMapEffect, first to draw the shadow map and then
 * the occlusion pass. When shadows are skipped, it only clears the occlusion target to white.
 * OnResetDevice creates the targets and must run before Render; OnLostDevice releases them, and
 * Dispose also releases the effect.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelnoNo.BasicRuntime.Loader;
using CityViewer.XML.Types;
using log4net;
using Shared.Classes;
using static MelnoNo.BasicRuntime.BasicRuntime;

namespace MelnoNo.BasicRuntime.Shadows {
	class ShadowRenderer {
		private readonly GraphicsDevice _dxDevice;
		private readonly int _iShadowMapSize;

		internal float Range {
			set { _fRange = value; }
		}
		internal ShadowMapEffect ShadowMapEffect { get; private set; }

		/// <summary>
		/// Scratch arrays overwritten on each Render; the far array receives entries 4–7 of the
		/// view-space corners.
		/// </summary>
		private readonly Vector3[] _arrFrustumCornersVs = new Vector3[8];
		private readonly Vector3[] _arrFrustumCornersLs = new Vector3[8];
		private readonly Vector3[] _arrFarFrustumCornersVs = new Vector3[4];
		private float _fRange;

		private DepthStencilBuffer _dsBuffer;
		private RenderTarget2D _targetShadowMap;
		private RenderTarget2D _targetShadowOcclusion;
		private FullScreenQuad _quadFullscreen;

		private OrthographicCamera _camLight;
		private Vector3[] _arrFrustumCornersWs;

		internal ShadowRenderer(GraphicsDevice dxDevice, int iShadowMapSize) {
			this._dxDevice = dxDevice;
			_iShadowMapSize = iShadowMapSize;
			_fRange = 0;
			ShadowMapEffect = new ShadowMapEffect();
			ShadowMapEffect.Load();
			OnResetDevice();
		}
		internal RenderTarget2D Render(ColoredRenderDelegate delRenderPreColored, TexturedRenderDelegate delRenderTextured,
			IDictionary<IndexBuffer, Pair<IList<AbstractRaster>>> dicRaster, ColoredRenderDelegate delRenderColored, ColoredRenderDelegate delRenderAdditionals,
			ColoredRenderDelegate delRenderOnTop, Camera camera, RenderTarget2D targetDepth, ShadowSmoothingType smoothingType, float fRange, DirectionalLight light, Vector3[] arrCorners, Matrix matProjection, bool bSunAboveHorizon) {
			// Shadows are drawn only when the sun is above the horizon, Y is up, and the camera is
			// not orthographic.
			if (bSunAboveHorizon && Location.UpAxis == CoordinateSystemAxis.Y && camera.Mode != CameraMode.Orthographic) { //no shadows if camera is orthographic
				// Render never restores this buffer itself; it is handed on to
				// RenderShadowOcclusion.
				DepthStencilBuffer dsBufferScreen = _dxDevice.DepthStencilBuffer;
				// The shadow map is sized differently from the back buffer, so it needs a depth
				// buffer of its own size.
				_dxDevice.DepthStencilBuffer = _dsBuffer;

				_dxDevice.SetRenderTarget(0, _targetShadowMap);
				// The target is cleared to white and the depth to 1 in two calls, so the map
				// starts as "nothing closer".
				_dxDevice.Clear(ClearOptions.Target, Color.White, 1, 0);
				_dxDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1, 0);

				Matrix matView = camera.View;
				_arrFrustumCornersWs = arrCorners;
				Vector3.Transform(_arrFrustumCornersWs, ref matView, _arrFrustumCornersVs);
				// Corners 4–7 are treated as the far plane.
				for (int i = 0; i < 4; ++i) {
					_arrFarFrustumCornersVs[i] = _arrFrustumCornersVs[i + 4];
				}
				this.CalculateFrustum(light, camera, fRange);

				ShadowMapEffect.RenderShadowMap(delRenderPreColored, delRenderTextured, dicRaster, delRenderColored, delRenderAdditionals, delRenderOnTop, camera, _targetShadowMap, _camLight.ViewProjectionMatrix);
				// Occlusion uses _fRange, the value last set through Range, while the frustum fit
				// used the fRange argument.
				ShadowMapEffect.RenderShadowOcclusion(camera, targetDepth, dsBufferScreen, smoothingType, _targetShadowOcclusion, _targetShadowMap, _fRange, _arrFarFrustumCornersVs, _camLight.ViewProjectionMatrix, _quadFullscreen);
			}
			else { //fill with "not in shadow"
				// White in the occlusion target means "not in shadow" for every pixel.
				_dxDevice.SetRenderTarget(0, _targetShadowOcclusion);
				_dxDevice.Clear(ClearOptions.Target, Color.White, 1, 0);
			}
			return _targetShadowOcclusion;
		}
		private void CalculateFrustum(DirectionalLight light, Camera mainCamera, float fRange) {
			Vector3 v3Center = new Vector3(0, 0, 0);
			for (int i = 0; i < 8; ++i) {
				v3Center += _arrFrustumCornersWs[i];
			}
			v3Center /= 8;

			// The light eye sits this far back from the frustum centre, against the light
			// direction. Example: range 500, near plane 1, far edge 300 gives max(499, 300) + 50 =
			// 549.
			float fRadius2 = MathHelper.Max(fRange - mainCamera.Nearplane, (_arrFrustumCornersVs[4] - _arrFrustumCornersVs[5]).Length()) + 50;

			Vector3 v3Up = Location.UpAxis == CoordinateSystemAxis.Y ? new Vector3(0, 1, 0) : new Vector3(0, 0, 1);
			Matrix matLightView = Matrix.CreateLookAt(v3Center - light.Direction * fRadius2, v3Center, v3Up);
			Vector3.Transform(_arrFrustumCornersWs, ref matLightView, _arrFrustumCornersLs);

			// Seeding with corner 0 lets the else-if pairs work, because the first corner equals
			// both bounds.
			Vector3 v3Min = _arrFrustumCornersLs[0];
			Vector3 v3Max = _arrFrustumCornersLs[0];

			for (int i = 0; i < 8; ++i) {
				if (_arrFrustumCornersLs[i].X > v3Max.X) {
					v3Max.X = _arrFrustumCornersLs[i].X;
				}
				else if (_arrFrustumCornersLs[i].X < v3Min.X) {
					v3Min.X = _arrFrustumCornersLs[i].X;
				}

				if (_arrFrustumCornersLs[i].Y > v3Max.Y) {
					v3Max.Y = _arrFrustumCornersLs[i].Y;
				}
				else if (_arrFrustumCornersLs[i].Y < v3Min.Y) {
					v3Min.Y = _arrFrustumCornersLs[i].Y;
				}

				if (_arrFrustumCornersLs[i].Z > v3Max.Z) {
					v3Max.Z = _arrFrustumCornersLs[i].Z;
				}
				else if (_arrFrustumCornersLs[i].Z < v3Min.Z) {
					v3Min.Z = _arrFrustumCornersLs[i].Z;
				}
			}

			// The box size depends only on the diagonal from corner 0 to corner 6, not on the
			// light's orientation. This keeps texel size constant as the camera turns. Example:
			// fArc 1024 on a 2048 map gives 0.5 units per texel.
			float fArc = (_arrFrustumCornersWs[0] - _arrFrustumCornersWs[6]).Length() + 2;
			float fUnitsPerTexel = fArc / _iShadowMapSize;

			// Pads each axis so the box spans exactly fArc, centred on the corners. Example: an X
			// extent of 800 with fArc 1024 adds 112 on each side.
			Vector3 vBorderOffset = (
				new Vector3(fArc, fArc, fArc) - (v3Max - v3Min)
			) * 0.5f;
			v3Max += vBorderOffset;
			v3Min -= vBorderOffset;

			// Snapping both bounds to whole texel multiples makes the light box move in full
			// texels, which limits shimmering edges.
			v3Min /= fUnitsPerTexel;
			v3Min.X = (float)Math.Floor(v3Min.X);
			v3Min.Y = (float)Math.Floor(v3Min.Y);
			v3Min.Z = (float)Math.Floor(v3Min.Z);
			v3Min *= fUnitsPerTexel;

			v3Max /= fUnitsPerTexel;
			v3Max.X = (float) Math.Floor(v3Max.X);
			v3Max.Y = (float)Math.Floor(v3Max.Y);
			v3Max.Z = (float)Math.Floor(v3Max.Z);
			v3Max *= fUnitsPerTexel;

			// CreateLookAt views look down negative Z, so depth bounds are negated; the extra 100
			// units widen the depth span on the light's side.
			if (Location.UpAxis == CoordinateSystemAxis.Y) {
				_camLight = new OrthographicCamera(v3Min.X, v3Max.X, v3Min.Y, v3Max.Y, -v3Max.Z - 100, -v3Min.Z);
				}
			else {
				_camLight = new OrthographicCamera(-v3Max.X, -v3Min.X, v3Min.Z, v3Max.Z, -v3Max.Y - 100, -v3Min.Y);
			}
			_camLight.ViewMatrix = matLightView;
		}
		/// <summary>
		/// Each resource is released in its own try, so one failure is logged without skipping the
		/// rest. Nulling the fields makes repeated calls harmless.
		/// </summary>
		internal void OnLostDevice() {
			try {
				if (_targetShadowMap != null) {
					_targetShadowMap.Dispose();
					_targetShadowMap = null;
				}
			}
			catch (Exception ex) {
				LogManager.GetLogger(GetType()).Warn(null, ex);
			}
			try {
				if (_dsBuffer != null) {
					_dsBuffer.Dispose();
					_dsBuffer = null;
				}
			}
			catch (Exception ex) {
				LogManager.GetLogger(GetType()).Warn(null, ex);
			}
			try {
				if (_targetShadowOcclusion != null) {
					_targetShadowOcclusion.Dispose();
					_targetShadowOcclusion = null;
				}
			}
			catch (Exception ex) {
				LogManager.GetLogger(GetType()).Warn(null, ex);
			}
			try {
				if (_quadFullscreen != null) {
					_quadFullscreen.Dispose();
					_quadFullscreen = null;
				}
			}
			catch (Exception ex) {
				LogManager.GetLogger(GetType()).Warn(null, ex);
			}
		}
		internal void OnResetDevice() {
			_targetShadowMap = new RenderTarget2D(_dxDevice, _iShadowMapSize, _iShadowMapSize, 1, SurfaceFormat.Single, RenderTargetUsage.DiscardContents);
			// Copies the format of whatever depth buffer the device holds at call time.
			_dsBuffer = new DepthStencilBuffer(_dxDevice, _iShadowMapSize, _iShadowMapSize, _dxDevice.DepthStencilBuffer.Format);
			// Matches the back buffer's size and multisampling, since the occlusion result is read
			// per screen pixel.
			_targetShadowOcclusion = new RenderTarget2D(_dxDevice, _dxDevice.PresentationParameters.BackBufferWidth,
				_dxDevice.PresentationParameters.BackBufferHeight, 1, SurfaceFormat.Color, _dxDevice.PresentationParameters.MultiSampleType,
				_dxDevice.PresentationParameters.MultiSampleQuality,
				RenderTargetUsage.DiscardContents);
			_quadFullscreen = new FullScreenQuad(_dxDevice);
		}
		internal void Dispose() {
			OnLostDevice();
			try {
				if (ShadowMapEffect != null) {
					ShadowMapEffect.Dispose();
					ShadowMapEffect = null;
				}
			}
			catch (Exception ex) {
				LogManager.GetLogger(GetType()).Warn(null, ex);
			}
		}
	}
}
