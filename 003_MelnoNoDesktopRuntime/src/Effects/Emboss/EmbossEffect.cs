/*
 * Draws the scene once with a lit shader into an off-screen target, then pushes that image through
 * a full-screen post effect into the caller's target. The property setters feed material, lighting
 * and transform values into the scene shader, while only the stereo mask goes to the post effect.
 * Load must run before Render, and the render target is released on device loss and rebuilt at
 * back-buffer size on reset.
 */
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Effects;
using MelnoNo.BasicRuntime.Environments;
using MelnoNo.BasicRuntime.Loader;
using MelnoNo.DesktopRuntime.Properties;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using System.Collections.Generic;

namespace MelnoNo.DesktopRuntime.Effects.Emboss
{
    public class EmbossEffect : MelnoNo.BasicRuntime.Effects.Effect
    {
        #region Fields

        /// <summary>
        /// Off-screen copy of the scene that the post pass samples; null between device loss and
        /// reset.
        /// </summary>
        private RenderTarget2D _targetRender;

        /// <summary>
        /// Post shader from an embedded resource; the only parameter this class sets on it is
        /// StereoMask.
        /// </summary>
        private Microsoft.Xna.Framework.Graphics.Effect _fxPost;

        private SpriteBatch _spriteBatch;

        #endregion

        #region Properties

        public override bool SupportsFog
        {
            get { return false; }
        }

        /// <summary>
        /// Colors here go out as Vector3, dropping their alpha; transparency reaches the shader
        /// only through Alpha, and UntexturedColor alone is sent as a Vector4.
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

                var matrix = value;
                // WorldIT holds the plain inverse of the world matrix, recomputed each time World
                // is set; a translation by (3, 0, 0) yields one by (-3, 0, 0).
                matrix = Matrix.Invert(matrix);

                _fxShader.Parameters["WorldIT"].SetValue(matrix);
            }   
        }

        /// <summary>
        /// Targets the post effect, so it must only be set after Load has created _fxPost.
        /// </summary>
        protected override Vector4 StereoMask
        {
            set { _fxPost.Parameters["StereoMask"].SetValue(value); }
        }

        #endregion

        #region ..ctors

        //
        // ..ctors
        //

        internal EmbossEffect()
            : base(Resources.strEffectEmboss)
        {
        }

        #endregion

        #region Methods

        protected override void Load()
        {
            LoadShader("EmbossEffect.xnb");

            // Running this before _fxPost exists works only because OnResetDevice here creates
            // _targetRender and touches nothing on the post effect.
            OnResetDevice();

            var type = GetType();
            // Namespace plus file name, e.g. MelnoNo.DesktopRuntime.Effects.Emboss.EmbossPost.xnb;
            // the embedded file must carry exactly that name.
            var strResourceName = type.Namespace + ".EmbossPost.xnb";

            using (var stream = type.Assembly.GetManifestResourceStream(strResourceName))
            {
                _fxPost = new Microsoft.Xna.Framework.Graphics.Effect(Device, stream, CompilerOptions.None, null);
            }

            _spriteBatch = new SpriteBatch(Device);
        }

        /// <summary>
        /// Renders optional pre-colored geometry, textured rasters, colored geometry, on-top
        /// geometry and additionals into _targetRender, then draws that image through the post
        /// effect into targetScreenshot. Only delRenderPreColored is checked for null.
        /// </summary>
        protected override void Render(MelnoNo.BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderPreColored, MelnoNo.BasicRuntime.BasicRuntime.TexturedRenderDelegate delRenderTextured, IDictionary<IndexBuffer, Pair<IList<AbstractRaster>>> dicRaster, MelnoNo.BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderColored, MelnoNo.BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderAdditionals, MelnoNo.BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderOnTop, Environment environment, Camera camera, RenderTarget2D targetScreenshot)
        {
            Device.SetRenderTarget(0, _targetRender);

            // Street and orbital cameras get the environment's background over the shared clear
            // color; other modes clear to the fog color only.
            if (camera.Mode == CityViewer.XML.Types.CameraMode.Street || camera.Mode == CityViewer.XML.Types.CameraMode.Orbital)
            {
                Device.Clear(Environment.ClearColor);
                environment.Render(camera, targetScreenshot);
            }
            else
                Device.Clear(environment.FogColor);

            if (delRenderPreColored != null)
            {
                _fxShader.CurrentTechnique = _fxShader.Techniques["Colored"];

                _fxShader.Begin();
                {
                    foreach (var fxPass in _fxShader.CurrentTechnique.Passes)
                    {
                        fxPass.Begin();
                        {
                            delRenderPreColored();
                        }
                        fxPass.End();
                    }
                }
                _fxShader.End();
            }

            _fxShader.CurrentTechnique = _fxShader.Techniques["Textured"];

            _fxShader.Begin();
            {
                foreach (var fxPass in _fxShader.CurrentTechnique.Passes)
                {
                    fxPass.Begin();
                    {
                        delRenderTextured(dicRaster);
                    }
                    fxPass.End();
                }
            }
            _fxShader.End();

            _fxShader.CurrentTechnique = _fxShader.Techniques["Colored"];

            _fxShader.Begin();
            {
                foreach (var fxPass in _fxShader.CurrentTechnique.Passes)
                {
                    fxPass.Begin();
                    {
                        delRenderColored();
                    }
                    fxPass.End();
                }
            }
            _fxShader.End();

            // On-top geometry reuses the Textured technique, same as the rasters.
            _fxShader.CurrentTechnique = _fxShader.Techniques["Textured"];

            _fxShader.Begin();
            {
                foreach (var fxPass in _fxShader.CurrentTechnique.Passes)
                {
                    fxPass.Begin();
                    {
                        delRenderOnTop();
                    }
                    fxPass.End();
                }
            }
            _fxShader.End();

            // Runs after the last shader End, so no technique from this class is active for
            // additionals.
            delRenderAdditionals();

            // Switching to the output target is what leaves _targetRender's finished image ready
            // for GetTexture.
            Device.SetRenderTarget(0, targetScreenshot);

            var texture = _targetRender.GetTexture();

            // Immediate sorting submits the sprite during the active post pass; blend mode None
            // replaces destination pixels, and SaveState restores device state when the batch
            // ends.
            _spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.SaveState);

            _fxPost.Begin();
            {
                foreach (var fxPass in _fxPost.CurrentTechnique.Passes)
                {
                    fxPass.Begin();
                    {
                        _spriteBatch.Draw(texture, Vector2.Zero, Color.White);
                        _spriteBatch.End();
                    }
                    fxPass.End();
                }
            }
            _fxPost.End();
        }

        /// <summary>
        /// Base resources first, then the render target via OnLostDevice, then sprite batch and
        /// post effect, each in a try/catch that logs and continues; nulled fields make a repeat
        /// call skip them.
        /// </summary>
        protected override void Dispose()
        {
            base.Dispose();

            OnLostDevice();

            try
            {
                if (_spriteBatch != null)
                {
                    _spriteBatch.Dispose();
                    _spriteBatch = null;
                }
            }
            catch (System.Exception exc)
            {
                LogManager.GetLogger(GetType()).Warn(null, exc);
            }

            try
            {
                if (_fxPost != null)
                {
                    _fxPost.Dispose();
                    _fxPost = null;
                }
            }
            catch (System.Exception exc)
            {
                LogManager.GetLogger(GetType()).Warn(null, exc);
            }
        }

        /// <summary>
        /// Disposes and nulls _targetRender on device loss so OnResetDevice can create a fresh one;
        /// a failure is only logged.
        /// </summary>
        protected override void OnLostDevice()
        {
            base.OnLostDevice();

            try
            {
                if (_targetRender != null)
                {
                    _targetRender.Dispose();
                    _targetRender = null;
                }
            }
            catch (System.Exception exc)
            {
                LogManager.GetLogger(GetType()).Warn(null, exc);
            }
        }

        /// <summary>
        /// Matches the back buffer's size, format and multisampling with one mip level, so the
        /// image drawn at the origin covers a back-buffer-sized output one to one.
        /// </summary>
        protected override void OnResetDevice()
        {
            base.OnResetDevice();

            var @params = Device.PresentationParameters;
            _targetRender = new RenderTarget2D(Device, @params.BackBufferWidth, @params.BackBufferHeight, 1, @params.BackBufferFormat, @params.MultiSampleType, @params.MultiSampleQuality);
        }
        #endregion
    }
}
