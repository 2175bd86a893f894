/*
 * Drives shadow rendering: it checks the device's shader support, owns the depth target, the
 * shadow renderer, the sun light and two effects, and runs each frame's passes. Setting Enabled
 * builds or releases those resources through UpdateStatus, and a failure there marks shadowing as
 * unsupported. Render draws scene depth with DepthEffect, lets ShadowRenderer turn it into an
 * occlusion texture, then draws the lit scene with ModelEffect sampling it. While the camera
 * moves, unless RenderAlways is set, only the lit pass runs. OnLostDevice and OnResetDevice
 * bracket a device reset so the depth target is dropped and rebuilt.
 */
using System;
using MelnoNo.BasicRuntime.Effects;
using MelnoNo.BasicRuntime.Loader;
using MelnoNo.BasicRuntime.Properties;
using MelnoNo.BasicRuntime.Utils;
using CityViewer.XML.Types;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using Effect=MelnoNo.BasicRuntime.Effects.Effect;
using Environment=MelnoNo.BasicRuntime.Environments.Environment;

namespace MelnoNo.BasicRuntime.Shadows
{
    internal class ShadowManager
    {
        /// <summary>
        /// Single-channel float target at back-buffer size that DepthEffect writes scene depth into
        /// and ShadowRenderer reads; null while shadows are off or the device is lost.
        /// </summary>
        RenderTarget2D _targetDepth;
        ShadowRenderer _shadowRenderer;
        /// <summary>
        /// Sun light handed to ShadowRenderer; its color and direction are refreshed from the
        /// environment only on frames where the depth pass runs.
        /// </summary>
        DirectionalLight _lightSun;
        float _fRange;

        bool _bEnabled;

        readonly GraphicsDevice _dxDevice;
        readonly BasicRuntime _runtime;

        /// <summary>
        /// Multisample type the back buffer should return to when shadows are switched off;
        /// CreateDepthTarget overwrites it when it has to drop multisampling.
        /// </summary>
        MultiSampleType _msType;

        /// <summary>
        /// Side length given to ShadowRenderer, fixed in the constructor.
        /// </summary>
        readonly int _iShadowMapSize;

        /// <summary>
        /// Effect active in the current pass: DepthEffect, then the shadow renderer's effect, then
        /// ModelEffect during Render.
        /// </summary>
        internal Effect CurrentEffect { get; private set; }

        ModelEffect ModelEffect
        {
            get; set;
        }

        DepthEffect DepthEffect
        {
            get; set;
        }

        internal bool ShadowingSupported { get; private set; }
        internal bool SmoothingSupported { get; private set; }

        /// <summary>
        /// When true, the depth and shadow passes run even while the camera is moving.
        /// </summary>
        internal bool RenderAlways { get; set; }

        /// <summary>
        /// Setting a new value rebuilds or tears down all shadow resources under the same lock
        /// Render takes, so a frame never sees half-built state; setting the current value does
        /// nothing. Throws when shadowing is unsupported, including after an earlier enable attempt
        /// failed.
        /// </summary>
        internal bool Enabled
        {
            get
            {
                return _bEnabled;
            }
            set
            {
                if (ShadowingSupported)
                {
                    lock (this)
                    {
                        if (_bEnabled != value)
                        {
                            _bEnabled = value;
                            UpdateStatus();
                        }
                    }
                }
                else
                {
                    throw new NotSupportedException("Shadowing not supported by graphics hardware");
                }
            }
        }

        internal ShadowSmoothingType SmoothingType { get; set; }
        
        /// <summary>
        /// True from the start of the depth pass until the shadow renderer returns.
        /// </summary>
        internal bool InDepthPass { get; private set; }

        /// <summary>
        /// Distance covered by shadows; forwarded to the renderer if one exists, and UpdateStatus
        /// copies it again whenever it creates a new renderer.
        /// </summary>
        internal float Range
        {
            get
            {
                return _fRange;
            }
            set
            {
                _fRange = value;

                if (_shadowRenderer != null)
                {
                    _shadowRenderer.Range = value;
                }
            }
        }

        internal Color Color { get; set; }

        internal float Opacity { get; set; }

        internal ShadowManager(GraphicsDevice dxDevice, BasicRuntime runtime)
        {
            _dxDevice = dxDevice;
            _runtime = runtime;
            // Remember the starting multisample type so turning shadows off can restore it.
            _msType = dxDevice.PresentationParameters.MultiSampleType;

            _bEnabled = false;
            InDepthPass = false;

            RenderAlways = false;
            Range = 400;
            Color = Color.Black;
            Opacity = 0.3f;

            //Shadowing requires VS_2_0 and PS_2_0
            ShadowingSupported = ((int)dxDevice.GraphicsDeviceCapabilities.MaxVertexShaderProfile >=
                          (int)ShaderProfile.VS_2_0) &&
                                 ((int)dxDevice.GraphicsDeviceCapabilities.MaxPixelShaderProfile >=
                                  (int)ShaderProfile.PS_2_0);

            // Smoothing needs shader model 3 on both stages in addition to basic shadow support.
            SmoothingSupported = ShadowingSupported &&
                          ((int)dxDevice.GraphicsDeviceCapabilities.MaxVertexShaderProfile >=
                                (int)ShaderProfile.VS_3_0) &&
                                 ((int)dxDevice.GraphicsDeviceCapabilities.MaxPixelShaderProfile >=
                                  (int)ShaderProfile.PS_3_0);

            // must by default be disabled/off
            SmoothingType = ShadowSmoothingType.None;

            if (ShadowingSupported && SmoothingSupported)
            {
                // enable smooth by default
                SmoothingType = ShadowSmoothingType.Op5X5;
            }
            
            // Shadow map side is the smaller of the device's maximum texture height and width,
            // capped at 4096: an 8192 by 8192 limit gives 4096, a 2048 by 4096 limit gives 2048.
            int iShadowMapSize = Math.Min(_dxDevice.GraphicsDeviceCapabilities.MaxTextureHeight, _dxDevice.GraphicsDeviceCapabilities.MaxTextureWidth);
            iShadowMapSize = Math.Min(4096, iShadowMapSize);
            _iShadowMapSize = iShadowMapSize;
        }

        /// <summary>
        /// Enabling creates the light, loads both effects, then builds the renderer and the depth
        /// target in that order; disabling releases them and restores the multisample type saved
        /// earlier.
        /// </summary>
        private void UpdateStatus()
        {
            if (Enabled)
            {
                try
                {
                    _lightSun = new DirectionalLight();

                    DepthEffect = new DepthEffect();
                    DepthEffect.Load();
                    ModelEffect = new ModelEffect();
                    ModelEffect.Load();
                    CurrentEffect = ModelEffect;

                    _shadowRenderer = new ShadowRenderer(_dxDevice, _iShadowMapSize);
                    _shadowRenderer.Range = Range;

                    CreateDepthTarget();

                    _bEnabled = true;
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Error("ShadowManager failure. Shadows disabled", ex);

                    // Marking shadowing unsupported makes later attempts to set Enabled throw, and
                    // Dispose frees whatever was built before the failure.
                    ShadowingSupported = false;
                    _bEnabled = false;
                    Dispose();
                }
            }
            else
            {
                Dispose();
                // CreateDepthTarget may have switched the back buffer to no multisampling; put
                // back the saved type.
                if (_msType != _dxDevice.PresentationParameters.MultiSampleType)
                {
                    _runtime.MultiSampleType = _msType;
                }

                _bEnabled = false;
            }
        }

        internal void Render(BasicRuntime.ColoredRenderDelegate delRenderPreColored,
                             BasicRuntime.TexturedRenderDelegate delRenderTextured,
                             BasicRuntime.ColoredRenderDelegate delRenderOnTop,
                             System.Collections.Generic.IDictionary<IndexBuffer, Pair<System.Collections.Generic.IList<AbstractRaster>>> dicRaster,
                             BasicRuntime.ColoredRenderDelegate delRenderColored,
                             BasicRuntime.ColoredRenderDelegate delRenderAdditionals,
                             Environment environment,
                             Camera camera, RenderTarget2D targetScreenshot,
                             bool bMoving)
        {
            lock (this)
            {
                // Full shadowing runs when the camera is still or RenderAlways is set; otherwise
                // only the lit pass runs, without occlusion.
                if (!bMoving || RenderAlways)
                {
                    // depth and shadow pass:
                    InDepthPass = true;
                    // InDepthPass and CurrentEffect expose which pass is active while the
                    // delegates draw.
                    CurrentEffect = DepthEffect;

                    Vector3[] arrFrustumCornersVs;
                    Matrix matViewProjection;
                    camera.GetShadowFrustum(Range, out arrFrustumCornersVs, out matViewProjection);

                    // Depth is drawn, and the sun refreshed from the environment, only for a
                    // non-orthographic camera, when Location.UpAxis is CoordinateSystemAxis.Up and
                    // the sun is above the horizon; otherwise the depth target keeps what it last
                    // held.
                    if (camera.Mode != CameraMode.Ortho
                        && Location.UpAxis == CoordinateSystemAxis.Up
                        && _runtime.EnvironmentManager.CurrentEnvironment.SunAboveHorizon)
                    {
                        // check validity or do update
                        environment.Update(camera);

                        _lightSun.Color = SlimToXna.V(environment.DirectionalLightDiffuseColor.ToVector3());
                        _lightSun.Direction = SlimToXna.V(environment.LightDirection);
                        DepthEffect.Render(delRenderPreColored, delRenderTextured,
                            dicRaster, delRenderColored, delRenderAdditionals,
                            delRenderOnTop, camera, _targetDepth, Range, matViewProjection);
                    }
                    // The shadow renderer's pass runs on every full-shadow frame and is told
                    // whether the sun is above the horizon.
                    CurrentEffect = _shadowRenderer.ShadowMapEffect;
                    RenderTarget2D shadowOcclusion = _shadowRenderer.Render(delRenderPreColored, delRenderTextured,
                        dicRaster, delRenderColored, delRenderAdditionals,
                        delRenderOnTop, camera, _targetDepth, SmoothingType,
                        Range, _lightSun,
                        arrFrustumCornersVs,
                        matViewProjection,
                        _runtime.EnvironmentManager.CurrentEnvironment.SunAboveHorizon);
                    InDepthPass = false;

                    CurrentEffect = ModelEffect;

                    // Main Lighting Pass
                    DrawMainLightingPass(delRenderTextured, dicRaster,
                        delRenderColored, delRenderAdditionals, delRenderOnTop,
                        environment, camera, targetScreenshot, shadowOcclusion);
                }
                else
                {
                    // Same condition as the depth pass, so the environment is still updated while
                    // moving.
                    bool bDoEnvUpdate = camera.Mode != CameraMode.Ortho
                        && Location.UpAxis == CoordinateSystemAxis.Up
                        && _runtime.EnvironmentManager.CurrentEnvironment.SunAboveHorizon;
                    if (bDoEnvUpdate)
                    {
                        environment.Update(camera);
                    }
                    CurrentEffect = ModelEffect;
                    // Passing null occlusion makes DrawMainLightingPass set the shadow flag to 0.
                    DrawMainLightingPass(delRenderTextured, dicRaster,
                        delRenderColored, delRenderAdditionals, delRenderOnTop, environment, camera, targetScreenshot, null);
                }
            }
        }

        /// <summary>
        /// Binds camera, shadow settings and the occlusion texture to ModelEffect and draws the
        /// scene to the back buffer. While it runs, CcfRenderer.OnNewMatrix points at OnNewMatrix
        /// so any new view matrix updates the effect's view-projection; the finally clears the hook
        /// even when drawing throws.
        /// </summary>
        private void DrawMainLightingPass(BasicRuntime.TexturedRenderDelegate delRenderTextured,
                                          System.Collections.Generic.IDictionary<IndexBuffer, Pair<System.Collections.Generic.IList<AbstractRaster>>> dicRaster,
                                          BasicRuntime.ColoredRenderDelegate delRenderColored,
                                          BasicRuntime.ColoredRenderDelegate delRenderAdditionals,
                                          BasicRuntime.ColoredRenderDelegate delRenderOnTop,
                                          Environment environment, Camera camera, RenderTarget2D targetScreenshot,
                                          RenderTarget2D shadowOcclusion)
        {
            int iWidth = _dxDevice.PresentationParameters.BackBufferWidth;
            int iHeight = _dxDevice.PresentationParameters.BackBufferHeight;
            ModelEffect.RtDimensions = new Vector2(iWidth, iHeight);

            CCF.CcfRenderer.OnNewMatrix = OnNewMatrix;
            try
            {
                Matrix viewProj = camera.View*camera.Projection;

                ModelEffect.ViewProjection = viewProj;
                ModelEffect.ShadowColor = Color;
                // X is range, Y opacity, Z is 1 when an occlusion texture exists; with the
                // defaults a full-shadow frame sends (400, 0.3, 1).
                ModelEffect.ShadowOptions = new Vector3(Range, Opacity, (shadowOcclusion == null) ? 0 : 1);
                // The back buffer is bound before the occlusion texture is fetched, so the
                // occlusion target is no longer the active target.
                _dxDevice.SetRenderTarget(0, null);

                ModelEffect.ShadowOcclusion = (shadowOcclusion != null) ? shadowOcclusion.GetTexture() : null;

                ModelEffect.Render(null,
                        delRenderTextured, dicRaster, delRenderColored, delRenderAdditionals,
                        delRenderOnTop, environment, camera, targetScreenshot);
            }
            finally
            {
                CCF.CcfRenderer.OnNewMatrix = null;
            }
        }

        /// <summary>
        /// Combines a view matrix from the CCF renderer with the runtime camera's projection.
        /// </summary>
        private void OnNewMatrix(Matrix value)
        {
            Matrix viewProj = value * _runtime.Camera.Projection;

            ModelEffect.ViewProjection = viewProj;
        }

        /// <summary>
        /// Creates the depth target in single-float format with the back buffer's size and
        /// multisample type. If the adapter can't pair that format with the current multisample
        /// type, the wanted type is saved to _msType and the runtime is switched to none before the
        /// second check.
        /// </summary>
        private void CreateDepthTarget()
        {
            MultiSampleType type = _dxDevice.PresentationParameters.MultiSampleType;
            if (!GraphicsAdapter.Adapters[_dxDevice.GraphicsDeviceCapabilities.AdapterOrdinalInGroup]
                     .CheckDeviceMultiSampleType(DeviceType.Hardware, SurfaceFormat.Single, false, type))
            {
                // Save desired state
                _msType = type;
                // Change back buffer to reachable state
                _runtime.MultiSampleType = MultiSampleType.None;
                type = MultiSampleType.None;
                // A reset done at once has already made the target through OnResetDevice.
                if (_targetDepth != null)
                    return;
            }

            // This checks the type the back buffer now uses. It throws when that type is
            // unsupported.
            if (GraphicsAdapter.Adapters[_dxDevice.GraphicsDeviceCapabilities.AdapterOrdinalInGroup]
                     .CheckDeviceMultiSampleType(DeviceType.Hardware, SurfaceFormat.Single, false, type))
            {
                _targetDepth = new RenderTarget2D(_dxDevice,
                                                  _dxDevice.PresentationParameters.BackBufferWidth,
                                                  _dxDevice.PresentationParameters.BackBufferHeight,
                                                  1, SurfaceFormat.Single,
                                                  type, 0, RenderTargetUsage.DiscardContents);
            }
            else
            {
                throw new Exception(Resources.strShadowTextureTypeNotSupported);
            }
        }

        /// <summary>
        /// Releases the device-bound depth target and lets the renderer release its own resources;
        /// on any failure shadows are turned off.
        /// </summary>
        internal void OnLostDevice()
        {
            if (_bEnabled)
            {
                try
                {
                    if (_targetDepth != null)
                    {
                        _targetDepth.Dispose();
                        _targetDepth = null;
                    }

                    if (_shadowRenderer != null)
                    {
                        _shadowRenderer.OnLostDevice();
                    }
                }
                catch (Exception ex)
                {
                    Enabled = false;

                    LogManager.GetLogger(GetType()).Error("OnLostDevice failed", ex);
                }
            }
        }

        /// <summary>
        /// Rebuilds the depth target at the new back-buffer size after a reset; on failure shadows
        /// are turned off.
        /// </summary>
        internal void OnResetDevice()
        {
            if (Enabled)
            {
                try
                {
                    CreateDepthTarget();

                    if (_shadowRenderer != null)
                    {
                        _shadowRenderer.OnResetDevice();
                    }
                }
                catch (Exception ex)
                {
                    Enabled = false;

                    LogManager.GetLogger(GetType()).Error("OnResetDevice failed", ex);
                }
            }
        }

        /// <summary>
        /// Each resource is released in its own try, so one failure is logged as a warning and the
        /// rest are still freed; fields are set to null, so a second call does nothing. The sun
        /// light is kept.
        /// </summary>
        internal void Dispose()
        {
            try
            {
                if (_targetDepth != null)
                {
                    _targetDepth.Dispose();
                    _targetDepth = null;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn(null, ex);
            }

            try
            {
                if (_shadowRenderer != null)
                {
                    _shadowRenderer.Dispose();
                    _shadowRenderer = null;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn(null, ex);
            }

            try
            {
                if (DepthEffect != null)
                {
                    DepthEffect.Dispose();
                    DepthEffect = null;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn(null, ex);
            }

            try
            {
                if (ModelEffect != null)
                {
                    ModelEffect.Dispose();
                    ModelEffect = null;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn(null, ex);
            }
        }
    }
}
