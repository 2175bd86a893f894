/*
 * Renders the scene twice into two off-screen targets, once with techniques that write normals and
 * depth and once with Lambert lighting. A post-processing shader then combines both images with a
 * sketch texture and draws the result onto the caller's target. Load creates the scene shader
 * through the base class, the post shader with fixed sketch and edge settings, the two targets,
 * the sketch texture and a sprite batch. OnLostDevice and OnResetDevice drop and rebuild the
 * targets and refresh the post shader's screen resolution. A jitter vector is computed from the
 * camera at the end of each Render and passed to the post shader in the next one, and it is the
 * only per-frame state carried between calls.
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
using MelnoNo.DesktopRuntime.Effects.Hatching;
using MelnoNo.DesktopRuntime.Properties;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using Environment = MelnoNo.BasicRuntime.Environments.Environment;

namespace MelnoNo.DesktopRuntime.Effects.Pencil
{
    public class PencilEffect : BasicRuntime.Effects.Effect
    {
        #region fields

        private SpriteBatch _spriteBatch;
        /// <summary>
        /// Holds the normal/depth image of the current frame; the post shader reads it through
        /// NormalDepthTexture.
        /// </summary>
        private RenderTarget2D _targetNormal;
        /// <summary>
        /// Holds the Lambert-lit image that the post shader draws to the output.
        /// </summary>
        private RenderTarget2D _targetScene;
        private Microsoft.Xna.Framework.Graphics.Effect _fxPost;
        /// <summary>
        /// Sketch texture loaded from the hatching effect's resources and handed to the post shader
        /// once, in Load.
        /// </summary>
        private Texture2D _texSketch;
        /// <summary>
        /// Jitter sent to the post shader: zero for the first frame, and after that the value
        /// computed at the end of the previous Render.
        /// </summary>
        private Vector2 _vecJitter;

        #endregion


        #region properties

        public override Boolean SupportsFog
        {
            get { return false; }
        }

        /// <summary>
        /// These setters write only the parameters this shader declares, under its own names such
        /// as AmbientLight and DiffuseLight; no setter here forwards specular, emissive, alpha or
        /// eye-position values.
        /// </summary>
        protected override Color UntexturedColor
        {
            set
            {
                _fxShader.Parameters["UntexturedColor"].SetValue(value.ToVector4());
            }
        }

        protected override Vector3 LightDirection
        {
            set
            {
                _fxShader.Parameters["LightDirection"].SetValue(value);
            }
        }

        protected override Matrix ViewProjection
        {
            set
            {
                _fxShader.Parameters["ViewProjection"].SetValue(value);
            }
        }

        protected override Matrix World
        {
            set
            {
                _fxShader.Parameters["World"].SetValue(value);
            }
        }

        protected override Color AmbientLightColor
        {
            set
            {
                _fxShader.Parameters["AmbientLight"].SetValue(value.ToVector3());
            }
        }

        protected override Color DirectionalLightDiffuseColor
        {
            set
            {
                _fxShader.Parameters["DiffuseLight"].SetValue(value.ToVector3());
            }
        }

        /// <summary>
        /// Goes to the post shader, so it needs Load to have created _fxPost first.
        /// </summary>
        protected override Vector4 StereoMask
        {
            set
            {
                _fxPost.Parameters["StereoMask"].SetValue(value);
            }
        }

        #endregion


        #region constructors/destructor

        internal PencilEffect()
            : base(Resources.strEffectPencil)
        {
        }

        #endregion


        #region methods

        protected override void Load()
        {
            base.LoadShader("PencilEffect.xnb");

            Type t = GetType();
            // The post shader must be embedded under this class's namespace, because its resource
            // name is built from it.
            String strManifestResourceName = t.Namespace + ".PencilPost.xnb";
            using (Stream stream = t.Assembly.GetManifestResourceStream(strManifestResourceName))
                _fxPost = new Microsoft.Xna.Framework.Graphics.Effect(Device, stream, CompilerOptions.None, null);
            // Fixed tuning values for the post shader, written once here; nothing in this class
            // changes them later.
            _fxPost.Parameters["SketchThreshold"].SetValue(0.1f);
            _fxPost.Parameters["SketchBrightness"].SetValue(0.4f);
            _fxPost.Parameters["EdgeWidth"].SetValue(0.65f);
            _fxPost.Parameters["EdgeIntensity"].SetValue(0.75f);
            _vecJitter = new Vector2();
            // Must run after _fxPost is created, because OnResetDevice writes ScreenResolution
            // into the post shader.
            OnResetDevice();

            // The sketch texture is embedded next to HatchingEffect, so both its assembly and its
            // namespace come from that type rather than this one.
            Type typeHatching = typeof(HatchingEffect);
            strManifestResourceName = typeHatching.Namespace + ".Sketch.dds";
            using (Stream stream = typeHatching.Assembly.GetManifestResourceStream(strManifestResourceName))
                _texSketch = BasicRuntime.BasicRuntime.FromFile(Device, stream);
            _fxPost.Parameters["SketchTexture"].SetValue(_texSketch);

            _spriteBatch = new SpriteBatch(Device);
        }

        protected override void Render(BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderPreColored,
            BasicRuntime.BasicRuntime.TexturedRenderDelegate delRenderTextured, IDictionary<IndexBuffer, Pair<IList<AbstractRaster>>> dicRaster,
            BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderColored, BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderAdditionals,
            BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderOnTop, Environment environment, Camera camera, RenderTarget2D targetScreenshot)
        {
            // First pass: the scene goes into the normal/depth target using the NormalDepth
            // techniques, in the same layer order as the lit pass below.
            Device.SetRenderTarget(0, _targetNormal);
            // Perspective and orthographic cameras clear to the static clear colour and draw the
            // environment; any other mode only clears to the environment's fog colour.
            if (camera.Mode == CityViewer.XML.Types.CameraMode.Perspective|| camera.Mode == CityViewer.XML.Types.CameraMode.Orthographic)
            {
                Device.Clear(Environment.ClearColor);
                environment.Render(camera, targetScreenshot);
            }
            else
                Device.Clear(environment.FogColor);

            // Only delRenderPreColored may be null here; the remaining delegates are invoked
            // unchecked.
            if (delRenderPreColored != null)
            {
                _fxShader.CurrentTechnique = _fxShader.Techniques["NormalDepthColored"];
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
            // Each Begin has a matching End in a finally block, so a delegate that throws still
            // closes its pass and the shader.
            _fxShader.CurrentTechnique = _fxShader.Techniques["NormalDepthTextured"];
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
            _fxShader.CurrentTechnique = _fxShader.Techniques["NormalDepthColored"];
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
            _fxShader.CurrentTechnique = _fxShader.Techniques["NormalDepthTextured"];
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
            // In both passes, the additionals are drawn without any technique begun by this
            // method.
            delRenderAdditionals();


            // Second pass: switching targets resolves _targetNormal for reading later, and the
            // same clearing, environment and layers are drawn again with the Lambert techniques.
            Device.SetRenderTarget(0, _targetScene);
            if (camera.Mode == CityViewer.XML.Types.CameraMode.Perspective
                || camera.Mode == CityViewer.XML.Types.CameraMode.Orthographic)
            {
                Device.Clear(Environment.ClearColor);
                // The environment is drawn again because the new target starts out cleared.
                environment.Render(camera, targetScreenshot);
            }
            else
                Device.Clear(environment.FogColor);

            if (delRenderPreColored != null)
            {
                _fxShader.CurrentTechnique = _fxShader.Techniques["LambertColored"];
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
            _fxShader.CurrentTechnique = _fxShader.Techniques["LambertTextured"];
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
            _fxShader.CurrentTechnique = _fxShader.Techniques["LambertColored"];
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
            _fxShader.CurrentTechnique = _fxShader.Techniques["LambertTextured"];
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


            // Switching to the output resolves _targetScene so its texture can be read; in XNA, a
            // null targetScreenshot selects the back buffer.
            Device.SetRenderTarget(0, targetScreenshot);
            Texture2D texScene = _targetScene.GetTexture();
            // The normal/depth texture is fetched and bound on every frame, since the targets are
            // recreated after a device reset.
            _fxPost.Parameters["NormalDepthTexture"].SetValue(_targetNormal.GetTexture());
            _fxPost.Parameters["SketchJitter"].SetValue(_vecJitter);
            // Immediate mode applies the active post pass to the sprite as it is drawn, blend None
            // overwrites the output, and SaveState restores the device state when the batch ends.
            _spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            _fxPost.Begin();
            try
            {
                foreach (EffectPass pass in _fxPost.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    try
                    {
                        _spriteBatch.Draw(texScene, Vector2.Zero, Color.White);
                        // The immediate batch has drawn the sprite at Draw while the post
                        // shader is active; End is called inside the pass so the batch is ended
                        // before the pass.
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
            // The jitter is computed after drawing, so it affects only the next frame. X is the
            // absolute camera value scaled into [0, 1]. Y first squares that value in default
            // unchecked int arithmetic, which wraps: for 100000, X is about 0.0000466, while the
            // square 10^10 wraps to 1410065408, so Y is about 0.657.
            Int32 iRandom = Math.Abs(GetCameraRandom(camera));
            _vecJitter.X = iRandom / (float)Int32.MaxValue;
            // A square can never wrap to Int32.MinValue, because that would need an odd power of
            // two as a factor, so this Math.Abs cannot overflow and Y stays in [0, 1].
            _vecJitter.Y = Math.Abs(iRandom * iRandom) / (float)Int32.MaxValue;
        }

        protected override void Dispose()
        {
            // Base resources go first, then OnLostDevice releases both targets; each remaining
            // resource has its own try block, so a failed release is only logged and the rest
            // still run.
            base.Dispose();
            OnLostDevice();
            try
            {
                if (_texSketch != null)
                {
                    // Fields are set to null after disposal, so a second Dispose skips them.
                    _texSketch.Dispose();
                    _texSketch = null;
                }
            }
            catch (Exception ex) { LogManager.GetLogger(GetType()).Warn(null, ex); }
            try
            {
                if (_spriteBatch != null)
                {
                    _spriteBatch.Dispose();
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
        /// Both render targets depend on the device, so they are released here, and OnResetDevice
        /// builds new ones.
        /// </summary>
        protected override void OnLostDevice()
        {
            base.OnLostDevice();
            try
            {
                if (_targetNormal != null)
                {
                    _targetNormal.Dispose();
                    _targetNormal = null;
                }
            }
            catch (Exception ex) { LogManager.GetLogger(GetType()).Warn(null, ex); }
            try
            {
                if (_targetScene != null)
                {
                    _targetScene.Dispose();
                    _targetScene = null;
                }
            }
            catch (Exception ex) { LogManager.GetLogger(GetType()).Warn(null, ex); }
        }

        protected override void OnResetDevice()
        {
            base.OnResetDevice();
            PresentationParameters presentParams = Device.PresentationParameters;
            // Both targets copy the back buffer's size, format and multisampling with one mip
            // level, so each image lines up pixel for pixel with the output.
            _targetNormal = new RenderTarget2D(
                Device,
                presentParams.BackBufferWidth,
                presentParams.BackBufferHeight,
                1,
                presentParams.BackBufferFormat,
                presentParams.MultiSampleType,
                presentParams.MultiSampleQuality);
            _targetScene = new RenderTarget2D(
                Device,
                presentParams.BackBufferWidth,
                presentParams.BackBufferHeight,
                1,
                presentParams.BackBufferFormat,
                presentParams.MultiSampleType,
                presentParams.MultiSampleQuality);
            // The post shader receives the back-buffer size in pixels, for example (1280, 720) for
            // a 1280×720 buffer, refreshed on every reset in case the size has changed.
            Vector2 vecSize = new Vector2(presentParams.BackBufferWidth, presentParams.BackBufferHeight);
            _fxPost.Parameters["ScreenResolution"].SetValue(vecSize);
        }

        #endregion
    }
}
