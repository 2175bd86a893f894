/*
 * Renders each frame in two stages. First, the scene is drawn into an offscreen render target the
 * size of the back buffer, using the shader loaded by LoadShader. Second, that image is drawn as
 * one sprite through a post-processing effect, read from an embedded resource, into
 * targetScreenshot. Write-only property overrides push material, light, camera and transform
 * values straight into shader parameters, and StereoMask alone goes to the post effect. Load must
 * run before Render because it creates the render target, the post effect and the sprite batch.
 * OnLostDevice and OnResetDevice drop and rebuild the render target around device resets, and
 * Dispose releases all three objects.
 */
using System;
using System.Collections.Generic;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Effects;
using MelnoNo.BasicRuntime.Environments;
using MelnoNo.BasicRuntime.Loader;
using MelnoNo.DesktopRuntime.Properties;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using CityViewer.XML.Types;
using Effect = MelnoNo.BasicRuntime.Effects.Effect;
using Environment = MelnoNo.BasicRuntime.Environments.Environment;

namespace MelnoNo.DesktopRuntime.Effects.BlackWhite
{
    public class BlackWhiteEffect : Effect
    {
        /// <summary>
        /// Offscreen target the scene is drawn into, sized to the back buffer when created; it is
        /// null between OnLostDevice and the next OnResetDevice.
        /// </summary>
        private RenderTarget2D _targetRender;
        /// <summary>
        /// Post-processing effect applied while copying _targetRender to the output; it is drawn
        /// with whatever technique is current, and this class sets only StereoMask on it.
        /// </summary>
        private Microsoft.Xna.Framework.Graphics.Effect _fxPost;
        private SpriteBatch _spriteBatch;


        /// <summary>
        /// Tells the base class that this effect does not handle fog.
        /// </summary>
        public override bool SupportsFog { get { return false; } }



        /// <summary>
        /// The color setters pass only RGB to the shader through ToVector3, dropping alpha;
        /// UntexturedColor is the one color sent as a Vector4 with its alpha.
        /// </summary>
        protected override Color SpecularColor { set { _fxShader.Parameters["SpecularColor"].SetValue(value.ToVector3()); } }

        protected override float SpecularPower { set { _fxShader.Parameters["SpecularPower"].SetValue(value); } }

        protected override Color EmissiveColor { set { _fxShader.Parameters["EmissiveColor"].SetValue(value.ToVector3()); } }

        protected override float Alpha { set { _fxShader.Parameters["Alpha"].SetValue(value); } }

        protected override Color AmbientLightColor { set { _fxShader.Parameters["AmbientLightColor"].SetValue(value.ToVector3()); } }

        protected override Color DirectionalLightDiffuseColor { set { _fxShader.Parameters["DirLightDiffuseColor"].SetValue(value.ToVector3()); } }

        protected override Color DirectionalLightSpecularColor { set { _fxShader.Parameters["DirLightSpecularColor"].SetValue(value.ToVector3()); } }

        protected override Vector3 LightDirection { set { _fxShader.Parameters["DirLightDirection"].SetValue(value); } }

        protected override Vector3 Position { set { _fxShader.Parameters["EyePosition"].SetValue(value); } }

        protected override Matrix ViewProjection { set { _fxShader.Parameters["ViewProjection"].SetValue(value); } }

        protected override Color UntexturedColor { set { _fxShader.Parameters["UntexturedColor"].SetValue(value.ToVector4()); } }

        /// <summary>
        /// Sets the world matrix together with its inverse under WorldIT, so both shader parameters
        /// change in step whenever the world transform does.
        /// </summary>
        protected override Matrix World
        {
            set
            {
                _fxShader.Parameters["World"].SetValue(value);

                Matrix it = value;
                it = Matrix.Invert(it);
                _fxShader.Parameters["WorldIT"].SetValue(it);
            }
        }

        /// <summary>
        /// Unlike the other setters, this writes to the post effect, so the mask acts during the
        /// final sprite pass rather than while geometry is drawn.
        /// </summary>
        protected override Vector4 StereoMask { set { _fxPost.Parameters["StereoMask"].SetValue(value); } }


        internal BlackWhiteEffect() : base(Resources.strEffectBlackWhite) { }


        protected override void Load()
        {
			//load effect
            LoadShader("BlackWhiteEffect.xnb");
            // Creates the initial _targetRender, which Render draws into from its first call.
            OnResetDevice();

            Type type = GetType();
            // The post effect is embedded in this assembly under the type's namespace plus the
            // file name, so the resource has to stay in that namespace path.
            String strUri = type.Namespace + ".BlackWhitePost.xnb";

            using (var stmEffect = type.Assembly.GetManifestResourceStream(strUri))
                _fxPost = new Microsoft.Xna.Framework.Graphics.Effect(Device, stmEffect, CompilerOptions.None, null);


            _spriteBatch = new SpriteBatch(Device);
        }

        protected override void Render(BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderPreColored, BasicRuntime.BasicRuntime.TexturedRenderDelegate delRenderTextured, IDictionary<IndexBuffer, Pair<IList<AbstractRaster>>> dicRaster, BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderColored, BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderAdditionals, BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderOnTop, Environment environment, Camera camera, RenderTarget2D targetScreenshot)
        {
            // All scene drawing below goes to the offscreen target; the output target is bound
            // only at the end.
            Device.SetRenderTarget(0, _targetRender);
            // Background and screenshot cameras draw the environment over the static ClearColor;
            // any other mode only clears to the environment's fog color.
            if (camera.Mode == CameraMode.Background || camera.Mode == CameraMode.Screenshot)
            {
                Device.Clear(Environment.ClearColor);
                environment.Render(camera, targetScreenshot);
            }
            else
                Device.Clear(environment.FogColor);


            // Only the pre-colored stage is optional; the textured, colored, on-top and additional
            // delegates are invoked without null checks, so callers must supply them.
            if (delRenderPreColored != null)
            {
                // Each stage selects a technique, then wraps its delegate in Begin/End for every
                // pass; the finally blocks make sure a throwing delegate still ends both the pass
                // and the effect.
                _fxShader.CurrentTechnique = _fxShader.Techniques["Colored"];
                _fxShader.Begin();
                try
                {
                    foreach (EffectPass pass in _fxShader.CurrentTechnique.Passes)
                    {
                        pass.Begin();
                        try
                        {
                            delRenderPreColored();
                        }
                        finally
                        {
                            pass.End();
                        }
                    }
                }
                finally
                {
                    _fxShader.End();
                }
            }


            // Textured rasters from dicRaster are drawn after the pre-colored geometry and before
            // the colored geometry.
            _fxShader.CurrentTechnique = _fxShader.Techniques["Textured"];
            _fxShader.Begin();
            try
            {
                foreach (EffectPass pass in _fxShader.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    try
                    {
                        delRenderTextured(dicRaster);
                    }
                    finally
                    {
                        pass.End();
                    }
                }
            }
            finally
            {
                _fxShader.End();
            }


            _fxShader.CurrentTechnique = _fxShader.Techniques["Colored"];
            _fxShader.Begin();
            try
            {
                foreach (EffectPass pass in _fxShader.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    try
                    {
                        delRenderColored();
                    }
                    finally
                    {
                        pass.End();
                    }
                }
            }
            finally
            {
                _fxShader.End();
            }


            // On-top geometry is drawn with the Textured technique.
            _fxShader.CurrentTechnique = _fxShader.Techniques["Textured"];
            _fxShader.Begin();
            try
            {
                foreach (EffectPass pass in _fxShader.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    try
                    {
                        delRenderOnTop();
                    }
                    finally
                    {
                        pass.End();
                    }
                }
            }
            finally
            {
                _fxShader.End();
            }

            // Additional geometry is drawn with no shader begun here, so it depends on the state
            // its delegate sets, and it still lands in the offscreen target.
            delRenderAdditionals();


            // Unbinding _targetRender has to come before GetTexture, because XNA gives out a
            // render target's contents only once that target is no longer bound.
            Device.SetRenderTarget(0, targetScreenshot);

            Texture2D texRender = _targetRender.GetTexture();
            // Immediate sort mode sends the sprite as soon as Draw is called, so the post-effect
            // pass begun around it applies; SaveState restores the device state the batch changed
            // once it ends.
            _spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            _fxPost.Begin();
            try
            {
                foreach (EffectPass pass in _fxPost.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    try
                    {
                        _spriteBatch.Draw(texRender, Vector2.Zero, Color.White);
                        // SpriteBatch.End runs inside the first pass and ends the single
                        // immediate batch there, so the post shader must have exactly one pass; a
                        // second pass would call End on a batch that is no longer begun.
                        _spriteBatch.End();
                    }
                    finally
                    {
                        pass.End();
                    }
                }
            }
            finally
            {
                _fxPost.End();
            }
        }

		protected override void Dispose()
		{
			base.Dispose();

			// Reuses the device-loss path to dispose _targetRender.
			OnLostDevice();

			// Each resource is released in its own try, so a failure on one is logged as a warning
			// and does not stop the next; nulling the fields makes a repeated call skip them.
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
                // Render targets do not survive a device reset, so this one is disposed here and
                // stays null until OnResetDevice rebuilds it.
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

            PresentationParameters presParams = Device.PresentationParameters;
            // Matches the back buffer's width, height, format and multisampling at reset time,
            // with one mip level; a 1920x1080 back buffer gives a 1920x1080 target, so the sprite
            // drawn at Vector2.Zero maps onto the back buffer one to one.
            _targetRender = new RenderTarget2D(Device, presParams.BackBufferWidth, presParams.BackBufferHeight, 1, presParams.BackBufferFormat, presParams.MultiSampleType, presParams.MultiSampleQuality);
        }
    }
}
