/*
 * Renders the scene once with a lit shader into an off-screen target, then draws that image as a
 * full-screen sprite through a post effect into the caller's target. Material, light and transform
 * setters write into the scene shader; the stereo mask is the only value routed to the post
 * effect. Load must precede Render, and the single render target is dropped on device loss and
 * recreated at back-buffer size on reset.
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

namespace MelnoNo.DesktopRuntime.Effects.Grayscale
{
    public class GrayscaleEffect : MelnoNo.BasicRuntime.Effects.Effect
    {
        #region Fields

        /// <summary>
        /// Intermediate scene image sampled by the post pass; null while the device is lost.
        /// </summary>
        private RenderTarget2D _targetRender;

        /// <summary>
        /// Post shader loaded from an embedded resource; StereoMask is the only parameter this
        /// class writes to it.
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
        /// Colors in these setters are converted with ToVector3, so their alpha never reaches the
        /// shader; Alpha is the separate transparency input and UntexturedColor is the one color
        /// sent with alpha.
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
                // WorldIT gets the plain inverse of the world matrix on every World assignment; a
                // uniform scale of 4 becomes a uniform scale of 0.25.
                matrix = Matrix.Invert(matrix);

                _fxShader.Parameters["WorldIT"].SetValue(matrix);
            }
        }

        /// <summary>
        /// Writes to the post effect, which exists only after Load, so this must not be set
        /// earlier.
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

        internal GrayscaleEffect()
            : base(Resources.strEffectGrayscale)
        {
        }

        #endregion

        #region Methods

        protected override void Load()
        {
            LoadShader("GrayscaleEffect.xnb");

            // Safe to call before the post effect exists only because OnResetDevice here creates
            // _targetRender and sets no post parameter.
            OnResetDevice();

            var type = GetType();
            // Resolves to e.g. MelnoNo.DesktopRuntime.Effects.Grayscale.GrayscalePost.xnb; the
            // embedded file has to be registered under that exact name.
            var strResourceName = type.Namespace + ".GrayscalePost.xnb";

            using (var stream = type.Assembly.GetManifestResourceStream(strResourceName))
            {
                _fxPost = new Microsoft.Xna.Framework.Graphics.Effect(Device, stream, CompilerOptions.None, null);
            }

            _spriteBatch = new SpriteBatch(Device);
        }

        /// <summary>
        /// Draws the optional pre-colored geometry, textured rasters, colored geometry, on-top
        /// geometry and additionals into _targetRender, then sends the result through the post
        /// effect to targetScreenshot. Every delegate except delRenderPreColored is called without
        /// a null check.
        /// </summary>
        protected override void Render(MelnoNo.BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderPreColored, MelnoNo.BasicRuntime.BasicRuntime.TexturedRenderDelegate delRenderTextured, IDictionary<IndexBuffer, Pair<IList<AbstractRaster>>> dicRaster, MelnoNo.BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderColored, MelnoNo.BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderAdditionals, MelnoNo.BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderOnTop, Environment environment, Camera camera, RenderTarget2D targetScreenshot)
        {
            Device.SetRenderTarget(0, _targetRender);

            // Only street and orbital cameras draw the environment background over the shared
            // clear color; all other modes get a plain fog-colored clear.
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

            // On-top geometry is drawn with the same Textured technique as the rasters.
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

            // Invoked after the last shader End, so no technique from this class applies to
            // additionals.
            delRenderAdditionals();

            // Leaving _targetRender for the output target makes its finished contents readable
            // through GetTexture.
            Device.SetRenderTarget(0, targetScreenshot);

            var texture = _targetRender.GetTexture();

            // Immediate mode sends the sprite while the post pass is bound; blending None
            // overwrites the target, and SaveState puts device state back at End.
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
        /// Releases base resources, the render target via OnLostDevice, then the sprite batch and
        /// post effect, each in a try/catch that logs and continues; nulled fields make repeat
        /// calls skip them.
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
        /// Disposes and clears _targetRender when the device is lost, logging rather than
        /// rethrowing on failure, so OnResetDevice can build a fresh one.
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
        /// Uses the back buffer's size, format and multisampling with one mip level so the sprite
        /// drawn at the origin fills a back-buffer-sized output exactly.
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
