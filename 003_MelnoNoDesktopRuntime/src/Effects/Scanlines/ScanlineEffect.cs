/*
 * Renders the scene into an offscreen target the size of the back buffer, then copies that frame
 * onto the output target through a second, post-processing shader that gets a per-frame timer
 * value. Load must run first: it loads the scene shader, creates the offscreen target through
 * OnResetDevice, and builds the post shader and the sprite batch. Render drives the scene shader
 * through its Colored and Textured techniques and calls the caller's drawing delegates once per
 * pass. OnLostDevice and OnResetDevice drop and rebuild the offscreen target around device resets,
 * and Dispose releases all of these resources.
 */
using System.Diagnostics.CodeAnalysis;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Effects;
using MelnoNo.BasicRuntime.Environments;
using MelnoNo.BasicRuntime.Loader;
using MelnoNo.DesktopRuntime.Properties;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using System;
using System.Collections.Generic;
using System.IO;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Effect = MelnoNo.BasicRuntime.Effects.Effect;
using Environment = MelnoNo.BasicRuntime.Environments.Environment;

namespace MelnoNo.DesktopRuntime.Effects.Scanlines
{
    public class ScanlineEffect : Effect
    {
        #region Constructor
        ///--------------------------------------------------------------------
        /// <summary>Initializes a new instance of the ScanlineEffect class.</summary>
        ///--------------------------------------------------------------------
        internal ScanlineEffect() : base(Resources.strEffectScanlines)
        {
            // The frame counter starts at zero, so the first Render sends a Timer value of 8.001.
            _fTimer = 0.0f;
        }
        #endregion

        /// <summary>
        /// Fog is not supported; in the non-stereo path the fog color is used only to clear the
        /// offscreen target.
        /// </summary>
        public override bool SupportsFog
        {
            get { return false; }
        }

        #region Properties
        /// <summary>
        /// Each setter writes straight to a scene-shader parameter. Colors are sent as Vector3,
        /// which drops alpha; only UntexturedColor is sent as Vector4, so its alpha reaches the
        /// shader.
        /// </summary>
        protected override Color SpecularColor
        {
            set { _fxShader.Parameters["SpecularColor"].SetValue(value.ToVector3()); }
        }
        protected override float SpecularPower
        {
            set { _fxShader.Parameters["SpecularPower"].SetValue(value); }
        }
        protected override Color EmissiveColor
        {
            set { _fxShader.Parameters["EmissiveColor"].SetValue(value.ToVector3()); }
        }
        protected override float Alpha
        {
            set { _fxShader.Parameters["Alpha"].SetValue(value); }
        }
        protected override Color AmbientLightColor
        {
            set { _fxShader.Parameters["AmbientLightColor"].SetValue(value.ToVector3()); }
        }
        protected override Color DirectionalLightDiffuseColor
        {
            set { _fxShader.Parameters["DirLightDiffuseColor"].SetValue(value.ToVector3()); }
        }
        protected override Color DirectionalLightSpecularColor
        {
            set { _fxShader.Parameters["DirLightSpecularColor"].SetValue(value.ToVector3()); }
        }
        protected override Vector3 LightDirection
        {
            set { _fxShader.Parameters["DirLightDirection"].SetValue(value); }
        }
        protected override Vector3 Position
        {
            set { _fxShader.Parameters["EyePosition"].SetValue(value); }
        }
        protected override Matrix ViewProjection
        {
            set { _fxShader.Parameters["ViewProjection"].SetValue(value); }
        }
        protected override Color UntexturedColor
        {
            set { _fxShader.Parameters["UntexturedColor"].SetValue(value.ToVector4()); }
        }
        protected override Matrix World
        {
            set
            {
                _fxShader.Parameters["World"].SetValue(value);
                Matrix m = value;
                // WorldIT receives the inverse of the world matrix, recomputed every time World is
                // set.
                m = Matrix.Invert(m);
                _fxShader.Parameters["WorldIT"].SetValue(m);
            }
        }
        /// <summary>
        /// Unlike the other setters, this one targets the post shader, which is null until Load has
        /// run.
        /// </summary>
        protected override Vector4 StereoMask
        {
            set { _fxPost.Parameters["StereoMask"].SetValue(value); }
        }
        #endregion

        #region Variables
        /// <summary>
        /// Offscreen scene target matching the back buffer's size, format and multisampling; it is
        /// recreated by OnResetDevice and released by OnLostDevice.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Pragmatism")]
        private RenderTarget2D _targetRender;
        /// <summary>
        /// Post shader that draws the finished offscreen frame onto the output target.
        /// </summary>
        private Microsoft.Xna.Framework.Graphics.Effect _fxPost;
        private SpriteBatch _spriteBatch;
        /// <summary>
        /// Frame counter, incremented once per Render and folded into the post shader's Timer
        /// value.
        /// </summary>
        private float _fTimer;
        #endregion

        protected override void Load()
        {
            LoadShader("ScanlineEffect.xnb");
            // Creates _targetRender, so the offscreen target exists before the first Render.
            OnResetDevice();
            Type t = GetType();
            // The post shader is an embedded resource named after this class's namespace plus
            // ScanlinePost.xnb.
            var s = t.Namespace + ".ScanlinePost.xnb";
            using (Stream stream = t.Assembly.GetManifestResourceStream(s))
            {
                _fxPost = new Microsoft.Xna.Framework.Graphics.Effect(Device, stream, CompilerOptions.None, null);
            }
            _spriteBatch = new SpriteBatch(Device);
        }

        protected override void Render(BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderPreColored,
                                       BasicRuntime.BasicRuntime.TexturedRenderDelegate delRenderTextured,
                                       [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Known typename")] IDictionary<IndexBuffer, Pair<IList<AbstractRaster>>> dicRaster,
                                       BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderColored,
                                       BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderAdditionals,
                                       BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderOnTop,
                                       Environment environment,
                                       Camera camera,
                                       RenderTarget2D targetScreenshot)
        {
            // All scene drawing below lands in the offscreen target, not on screen.
            Device.SetRenderTarget(0, _targetRender);
            
            // In both stereo modes the target is cleared with the shared clear color and the
            // environment is drawn first.
            if (camera.Mode == CityViewer.XML.Types.CameraMode.Stereo || camera.Mode== CityViewer.XML.Types.CameraMode.Stereo3D)
            {
                Device.Clear(Environment.ClearColor);
                environment.Render(camera, targetScreenshot);
            }
            else
            {
                // Outside stereo, no environment is drawn and the fog color fills the background.
                Device.Clear(environment.FogColor);
            }

            // Pre-colored geometry is optional; the other delegates are invoked without a null
            // check.
            if (delRenderPreColored != null)
            {
                _fxShader.CurrentTechnique = _fxShader.Techniques["Colored"];
                _fxShader.Begin();
                // Each delegate runs once per pass of the current technique, between pass.Begin
                // and pass.End.
                foreach (EffectPass pass in _fxShader.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    delRenderPreColored();
                    pass.End();
                }
                _fxShader.End();
            }

            _fxShader.CurrentTechnique = _fxShader.Techniques["Textured"];
            _fxShader.Begin();
            foreach (EffectPass pass in _fxShader.CurrentTechnique.Passes)
            {
                pass.Begin();
                delRenderTextured(dicRaster);
                pass.End();
            }
            _fxShader.End();

            // The order is pre-colored, textured rasters, colored geometry, and then on-top
            // geometry with the Textured technique; later draws land over earlier ones.
            _fxShader.CurrentTechnique = _fxShader.Techniques["Colored"];
            _fxShader.Begin();
            foreach (EffectPass pass in _fxShader.CurrentTechnique.Passes)
            {
                pass.Begin();
                delRenderColored();
                pass.End();
            }
            _fxShader.End();

            _fxShader.CurrentTechnique = _fxShader.Techniques["Textured"];
            _fxShader.Begin();
            foreach (EffectPass pass in _fxShader.CurrentTechnique.Passes)
            {
                pass.Begin();
                delRenderOnTop();
                pass.End();
            }
            _fxShader.End();

            // Additional geometry is drawn outside any technique of the scene shader.
            delRenderAdditionals();
            // Switching render target 0 away from _targetRender comes before GetTexture, because
            // the offscreen frame must be resolved before its texture can be read.
            Device.SetRenderTarget(0, targetScreenshot);

            var renderedFrame = _targetRender.GetTexture();

            // The fraction repeats every 1000 frames, so Timer stays within 8.000 to 8.999; frame
            // 1500 gives 1500 % 1000 = 500, so 8 + 0.5 = 8.5.
            _fTimer += 1.0f;
            _fxPost.Parameters["Timer"].SetValue(8.0f + (_fTimer % 1000.0f) / 1000.0f);

            // With no blending, the frame overwrites the target. Immediate mode lets the post
            // shader apply during Draw, and SaveState restores device state when the batch ends.
            _spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            _fxPost.Begin();
            foreach (EffectPass pass in _fxPost.CurrentTechnique.Passes)
            {
                pass.Begin();
                // Drawn at the origin with a white tint, so the texture colors reach the post
                // shader unchanged.
                _spriteBatch.Draw(renderedFrame, Vector2.Zero, Color.White);
                // The immediate batch draws the sprite under the post shader at Draw and is
                // ended inside the pass.
                _spriteBatch.End();
                pass.End();
            }
            _fxPost.End();
        }

        protected override void Dispose()
        {
            base.Dispose();
            // Releases the offscreen target through the same path that a device loss uses.
            OnLostDevice();

            // Each resource is released in its own try block, so a failure is logged as a warning
            // and the remaining releases still run; the fields are nulled so a repeated call skips
            // them.
            try
            {
                if (_spriteBatch != null)
                {
                    _spriteBatch.Dispose();
                    _spriteBatch = null;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn(null, ex);
            }

            try
            {
                if (_fxPost != null)
                {
                    _fxPost.Dispose();
                    _fxPost = null;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn(null, ex);
            }
        }

        protected override void OnLostDevice()
        {
            base.OnLostDevice();
            try
            {
                // The null check makes repeated losses, or a loss followed by Dispose, harmless.
                if (_targetRender != null)
                {
                    _targetRender.Dispose();
                    _targetRender = null;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn(null, ex);
            }
        }

        protected override void OnResetDevice()
        {
            base.OnResetDevice();
            // The target is recreated from the current presentation parameters, so after a reset
            // it follows any new back-buffer size or format.
            PresentationParameters pp = Device.PresentationParameters;
            _targetRender = new RenderTarget2D(Device, pp.BackBufferWidth, pp.BackBufferHeight, 1, pp.BackBufferFormat, pp.MultiSampleType, pp.MultiSampleQuality);
        }
    }
}
