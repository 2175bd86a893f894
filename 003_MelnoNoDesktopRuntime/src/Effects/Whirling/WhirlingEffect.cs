/*
 * Renders the scene into an offscreen target the size of the back buffer, then draws that frame
 * onto the output target through a post-processing shader that receives a slowly rising timer, a
 * fixed seed and a fixed noise amount. Load must precede Render: it loads the scene shader,
 * creates the offscreen target through OnResetDevice, loads the post shader from an embedded
 * resource, and creates the sprite batch. Render passes the caller's drawing delegates through the
 * Colored and Textured techniques of the scene shader. The offscreen target is dropped and rebuilt
 * around device loss and reset, and Dispose releases it together with the post shader and the
 * sprite batch.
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

namespace MelnoNo.DesktopRuntime.Effects.Whirling
{
    public class WhirlingEffect : Effect
    {
        #region Constructor
        ///--------------------------------------------------------------------
        /// <summary>Initializes a new instance of the WhirlingEffect class.</summary>
        ///--------------------------------------------------------------------
        internal WhirlingEffect() : base(Resources.strEffectWhirling)
        {
        }
        #endregion

        /// <summary>
        /// Fog is not supported here; in the non-stereo path the fog color only clears the
        /// offscreen target.
        /// </summary>
        public override bool SupportsFog
        {
            get { return false; }
        }

        #region Properties
        /// <summary>
        /// These setters write straight to scene-shader parameters. Colors go as Vector3 without
        /// alpha, except UntexturedColor, which keeps its alpha as a Vector4.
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
                // WorldIT gets the inverse of the world matrix, recomputed on each set.
                m = Matrix.Invert(m);
                _fxShader.Parameters["WorldIT"].SetValue(m);
            }
        }
        /// <summary>
        /// This setter alone goes to the post shader, which stays null until Load creates it.
        /// </summary>
        protected override Vector4 StereoMask
        {
            set { _fxPost.Parameters["StereoMask"].SetValue(value); }
        }
        #endregion

        #region Variables
        /// <summary>
        /// Offscreen scene target matching the back buffer's size, format and multisampling;
        /// OnResetDevice creates it and OnLostDevice releases it.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Pragmatism")]
        private RenderTarget2D _targetRender;
        /// <summary>
        /// Post shader that distorts the offscreen frame while drawing it onto the output target.
        /// </summary>
        private Microsoft.Xna.Framework.Graphics.Effect _fxPost;
        private SpriteBatch _spriteBatch;
        /// <summary>
        /// Value sent as the post shader's fTimer. It grows by 0.0001 per Render with no wrap, so
        /// after 10 frames it is 0.0005 + 10 × 0.0001 = 0.0015.
        /// </summary>
        private float _fWhirlTimer;
        #endregion

        protected override void Load()
        {
            LoadShader("WhirlingEffect.xnb");
            // Creates _targetRender before the first Render needs it.
            OnResetDevice();
            Type t = GetType();
            // The resource name is this class's namespace followed by WhirlingPost.xnb.
            var s = t.Namespace + ".WhirlingPost.xnb";
            using (Stream stream = t.Assembly.GetManifestResourceStream(s))
            {
                _fxPost = new Microsoft.Xna.Framework.Graphics.Effect(Device, stream, CompilerOptions.None, null);
            }
            // The timer is reset here, so each Load starts the timer again from 0.0005.
            _fWhirlTimer = 0.0005f;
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
            // Scene drawing below goes to the offscreen target.
            Device.SetRenderTarget(0, _targetRender);

            // Both stereo modes clear with the shared clear color and draw the environment before
            // the geometry.
            if (camera.Mode == CityViewer.XML.Types.CameraMode.Stereo || camera.Mode == CityViewer.XML.Types.CameraMode.Stereo3D)
            {
                Device.Clear(Environment.ClearColor);
                environment.Render(camera, targetScreenshot);
            }
            else
            {
                // Otherwise no environment is drawn, and the fog color is the background.
                Device.Clear(environment.FogColor);
            }

            // Pre-colored geometry is optional; the other delegates are called without a null
            // check.
            if (delRenderPreColored != null)
            {
                _fxShader.CurrentTechnique = _fxShader.Techniques["Colored"];
                _fxShader.Begin();
                // Each delegate is called once per pass of the selected technique.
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

            // When present, the pre-colored geometry is drawn a second time, after the textured
            // rasters, so it lands over them.
            if (delRenderPreColored != null)
            {
                _fxShader.CurrentTechnique = _fxShader.Techniques["Colored"];
                _fxShader.Begin();
                foreach (EffectPass pass in _fxShader.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    delRenderPreColored();
                    pass.End();
                }
                _fxShader.End();
            }

            // Colored geometry follows, and on-top geometry is then drawn with the Textured
            // technique; each later draw covers earlier ones where they overlap.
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

            // Additional geometry is drawn with no scene-shader technique active.
            delRenderAdditionals();

            // Render target 0 must move off _targetRender before GetTexture, so the offscreen
            // frame is resolved before it is read.
            Device.SetRenderTarget(0, targetScreenshot);

            var renderedFrame = _targetRender.GetTexture();

            // No blending, so the frame replaces the target's contents. Immediate mode lets the
            // post shader act during Draw, and SaveState restores device state when the batch
            // ends.
            _spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.SaveState);

            // Parameters are set before _fxPost.Begin so the pass sees this frame's values.
            _fWhirlTimer += 0.0001f;
            _fxPost.Parameters["fTimer"].SetValue(_fWhirlTimer);
            // Seed and noise amount are the same constants on every frame.
            const int seed = 1337;
            _fxPost.Parameters["iSeed"].SetValue(seed);
            float noise = 0.01f;
            _fxPost.Parameters["fNoiseAmount"].SetValue(noise);
            _fxPost.Begin();
            foreach (EffectPass pass in _fxPost.CurrentTechnique.Passes)
            {
                pass.Begin();
                // Drawn at the origin with a white tint, so the frame's colors reach the post
                // shader unchanged.
                _spriteBatch.Draw(renderedFrame, Vector2.Zero, Color.White);
                // The immediate batch draws the sprite at Draw while the post shader is active
                // and is ended inside the pass.
                _spriteBatch.End();
                pass.End();
            }
            _fxPost.End();
        }

        protected override void Dispose()
        {
            base.Dispose();
            // Releases the offscreen target through the device-loss path.
            OnLostDevice();

            // Separate try blocks let the second release run even if the first throws; failures
            // are logged as warnings, and the nulled fields make a repeated Dispose skip them.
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
                // The null check makes a repeated loss, or a loss followed by Dispose, do nothing.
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
            // The target is rebuilt from the current presentation parameters, so it follows a
            // changed back-buffer size or format after a reset.
            PresentationParameters pp = Device.PresentationParameters;
            _targetRender = new RenderTarget2D(Device, pp.BackBufferWidth, pp.BackBufferHeight, 1, pp.BackBufferFormat, pp.MultiSampleType, pp.MultiSampleQuality);
        }
    }
}
