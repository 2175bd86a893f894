/*
 * Draws the scene into an off-screen render target the size of the back buffer, then copies that
 * image through a second, post-processing shader onto the caller's target. Load creates the scene
 * shader through the base class, then the render target, the post shader from an embedded resource
 * and a sprite batch. OnLostDevice and OnResetDevice drop and rebuild the render target, and
 * Dispose releases all of these resources. The lighting and matrix setters push values into the
 * scene shader, except StereoMask, which goes to the post shader and so works only once Load has
 * run. A call counter kept across Render calls feeds a repeating timer value to the post shader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Effects;
using MelnoNo.BasicRuntime.Environments;
using MelnoNo.BasicRuntime.Loader;
using MelnoNo.DesktopRuntime.Properties;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using Environment = MelnoNo.BasicRuntime.Environments.Environment;

namespace MelnoNo.DesktopRuntime.Effects.OldFilm
{
    public class OldFilmEffect : BasicRuntime.Effects.Effect
    {
        #region fields

        /// <summary>
        /// Off-screen target that receives the scene before post-processing; OnResetDevice creates
        /// it at back-buffer size and OnLostDevice disposes it, so it is null between a device loss
        /// and the next reset.
        /// </summary>
        private RenderTarget2D _targetRender;
        private Microsoft.Xna.Framework.Graphics.Effect _fxPost;
        private SpriteBatch _spriteBatch;
        /// <summary>
        /// Grows by one on each Render call; only its remainder modulo 1000 reaches the post
        /// shader.
        /// </summary>
        private float _fTimer;

        #endregion


        #region properties

        public override Boolean SupportsFog
        {
            get { return false; }
        }

        /// <summary>
        /// Each setter from here to UntexturedColor writes one named parameter of the scene shader,
        /// so the names must match those declared in OldFilmEffect.xnb; none of these properties
        /// has a getter.
        /// </summary>
        protected override Color SpecularColor
        {
            set
            {
                _fxShader.Parameters["SpecularColor"].SetValue(value.ToVector3());
            }
        }

        protected override Single SpecularPower
        {
            set
            {
                _fxShader.Parameters["SpecularPower"].SetValue(value);
            }
        }

        protected override Color EmissiveColor
        {
            set
            {
                _fxShader.Parameters["EmissiveColor"].SetValue(value.ToVector3());
            }
        }

        protected override Single Alpha
        {
            set
            {
                _fxShader.Parameters["Alpha"].SetValue(value);
            }
        }

        protected override Color AmbientLightColor
        {
            set
            {
                _fxShader.Parameters["AmbientLightColor"].SetValue(value.ToVector3());
            }
        }

        protected override Color DirectionalLightDiffuseColor
        {
            set
            {
                _fxShader.Parameters["DirLightDiffuseColor"].SetValue(value.ToVector3());
            }
        }

        protected override Color DirectionalLightSpecularColor
        {
            set
            {
                _fxShader.Parameters["DirLightSpecularColor"].SetValue(value.ToVector3());
            }
        }

        protected override Vector3 LightDirection
        {
            set
            {
                _fxShader.Parameters["DirLightDirection"].SetValue(value);
            }
        }

        protected override Vector3 Position
        {
            set
            {
                _fxShader.Parameters["EyePosition"].SetValue(value);
            }
        }

        protected override Matrix ViewProjection
        {
            set
            {
                _fxShader.Parameters["ViewProjection"].SetValue(value);
            }
        }

        protected override Color UntexturedColor
        {
            set
            {
                // Unlike the other colours, this one is passed as a Vector4, so its alpha channel
                // reaches the shader as well.
                _fxShader.Parameters["UntexturedColor"].SetValue(value.ToVector4());
            }
        }

        protected override Matrix World
        {
            set
            {
                _fxShader.Parameters["World"].SetValue(value);
                // WorldIT receives the inverse of the world matrix, recomputed on every assignment
                // of World.
                Matrix worldInverse = value;
                worldInverse = Matrix.Invert(worldInverse);
                _fxShader.Parameters["WorldIT"].SetValue(worldInverse);
            }
        }

        protected override Vector4 StereoMask
        {
            set
            {
                // Goes to the post shader rather than the scene shader, so it can only be set
                // after Load has created _fxPost.
                _fxPost.Parameters["StereoMask"].SetValue(value);
            }
        }

        #endregion


        #region constructors/destructor

        internal OldFilmEffect()
            : base(Resources.strEffectOldMovie)
        {
            // The first Render raises this to 1, which gives a timer value of 8.001.
            _fTimer = 0;
        }

        #endregion


        #region methods

        protected override void Load()
        {
            // The scene shader is loaded first, and OnResetDevice then creates the render target
            // from the device's current presentation parameters.
            base.LoadShader("OldFilmEffect.xnb");
            OnResetDevice();
            Type t = GetType();
            // The resource name is this type's namespace plus the file name, so the post shader
            // must be embedded under the same namespace as the class.
            String strManifestResourceName = t.Namespace + ".OldFilmPost.xnb";
            using (Stream stream = t.Assembly.GetManifestResourceStream(strManifestResourceName))
                _fxPost = new Microsoft.Xna.Framework.Graphics.Effect(Device, stream, CompilerOptions.None, null);
            // The sprite batch is used only to draw the full-screen copy at the end of Render.
            _spriteBatch = new SpriteBatch(Device);
        }

        protected override void Render(BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderPreColored,
            BasicRuntime.BasicRuntime.TexturedRenderDelegate delRenderTextured, IDictionary<IndexBuffer, Pair<IList<AbstractRaster>>> dicRaster,
            BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderColored, BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderAdditionals,
            BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderOnTop, Environment environment, Camera camera, RenderTarget2D targetScreenshot)
        {
            // Everything drawn up to the second SetRenderTarget lands in the off-screen target.
            Device.SetRenderTarget(0, _targetRender);
            // Perspective and orthographic cameras get the static clear colour followed by the
            // environment's own drawing; any other mode only clears to the environment's fog
            // colour.
            if (camera.Mode == CityViewer.XML.Types.CameraMode.Perspective
                || camera.Mode == CityViewer.XML.Types.CameraMode.Orthographic)
            {
                Device.Clear(Environment.ClearColor);
                environment.Render(camera, targetScreenshot);
            }
            else
                Device.Clear(environment.FogColor);

            // Only the pre-coloured delegate is checked for null; the other delegates are invoked
            // directly.
            if (delRenderPreColored != null)
            {
                // Layers go in a fixed order: pre-coloured with Colored, textured rasters with
                // Textured, coloured geometry with Colored, on-top geometry with Textured, then
                // the additionals with no technique begun here. Each Begin has its End in a
                // finally block, so an exception in a delegate still closes the pass and the
                // shader.
                _fxShader.CurrentTechnique = _fxShader.Techniques["Colored"];
                _fxShader.Begin();
                try
                {
                    foreach (EffectPass pass in _fxShader.CurrentTechnique.Passes)
                    {
                        pass.Begin();
                        try { delRenderPreColored(); }
                        finally { pass.End(); }
                    }
                }
                finally { _fxShader.End(); }
            }
            _fxShader.CurrentTechnique = _fxShader.Techniques["Textured"];
            _fxShader.Begin();
            try
            {
                foreach (EffectPass pass in _fxShader.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    try { delRenderTextured(dicRaster); }
                    finally { pass.End(); }
                }
            }
            finally { _fxShader.End(); }
            _fxShader.CurrentTechnique = _fxShader.Techniques["Colored"];
            _fxShader.Begin();
            try
            {
                foreach (EffectPass pass in _fxShader.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    try { delRenderColored(); }
                    finally { pass.End(); }
                }
            }
            finally { _fxShader.End(); }
            _fxShader.CurrentTechnique = _fxShader.Techniques["Textured"];
            _fxShader.Begin();
            try
            {
                foreach (EffectPass pass in _fxShader.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    try { delRenderOnTop(); }
                    finally { pass.End(); }
                }
            }
            finally { _fxShader.End(); }
            delRenderAdditionals();


            // Switching targets resolves the off-screen image so that GetTexture below can read
            // it; in XNA, a null targetScreenshot selects the back buffer.
            Device.SetRenderTarget(0, targetScreenshot);
            Texture2D tex = _targetRender.GetTexture();
            _fTimer += 1.0f;
            // The value cycles through [8, 9). For example, the 1500th call gives 1500 % 1000 =
            // 500, so 8 + 0.5 = 8.5, and every 1000th call returns to 8.0.
            _fxPost.Parameters["Timer"].SetValue(8 + (_fTimer % 1000) / 1000);
            // Immediate mode lets the active post pass apply to the sprite as it is drawn, blend
            // None overwrites the target with the copy, and SaveState restores the device state
            // that the batch changed.
            _spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            _fxPost.Begin();
            try
            {
                foreach (EffectPass pass in _fxPost.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    try
                    {
                        // Because the render target matches the back-buffer size, a white draw at
                        // the origin covers the whole output with the unmodified image, and the
                        // post shader alone alters it.
                        _spriteBatch.Draw(tex, Vector2.Zero, Color.White);
                        // End is called inside the pass, so the immediate batch, which draws the
                        // sprite at once under the post shader, is ended while that pass is active.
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
            // Base resources are released first, then OnLostDevice releases the render target.
            // Each remaining resource has its own try block, so a failure is logged as a warning
            // and does not stop the rest.
            base.Dispose();
            OnLostDevice();
            try
            {
                if (_spriteBatch != null)
                {
                    _spriteBatch.Dispose();
                    // Fields are set to null after disposal, so a repeated Dispose skips them.
                    _spriteBatch = null;
                }
            }
            catch (Exception ex) { LogManager.GetLogger(GetType()).Warn(null, ex); }
            try
            {
                if (_fxPost != null)
                {
                    _fxPost.Dispose();
                    _fxPost = null;
                }
            }
            catch (Exception ex) { LogManager.GetLogger(GetType()).Warn(null, ex); }
        }

        /// <summary>
        /// Render targets belong to the device, so the off-screen target is released here and
        /// OnResetDevice builds a new one.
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
            catch (Exception ex) { LogManager.GetLogger(GetType()).Warn(null, ex); }
        }

        protected override void OnResetDevice()
        {
            base.OnResetDevice();
            PresentationParameters presentParams = Device.PresentationParameters;
            // Width, height, format and multisampling all copy the back buffer, so the final
            // sprite maps one texel to each pixel; the 1 requests a single mip level.
            _targetRender = new RenderTarget2D(
                Device,
                presentParams.BackBufferWidth,
                presentParams.BackBufferHeight,
                1,
                presentParams.BackBufferFormat,
                presentParams.MultiSampleType,
                presentParams.MultiSampleQuality);
        }

        #endregion
    }
}
