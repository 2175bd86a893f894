/*
 * Implements the default effect on a shader with Colored and Textured techniques. Each property
 * override writes straight into the named shader parameter, so none of them can be used before
 * Load has created the shader. Render clears the target and draws the environment in Earth and
 * Flight camera modes. It then runs the caller's geometry delegates in a fixed order: pre-colored,
 * textured rasters, colored, on-top, and finally the additionals, outside any shader pass.
 */
using System.Collections.Generic;
using MelnoNo.BasicRuntime.Environments;
using MelnoNo.BasicRuntime.Loader;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using static MelnoNo.BasicRuntime.BasicRuntime;

namespace MelnoNo.BasicRuntime.Effects.Standard
{
    public class StandardEffect : Effect
    {
        public override bool SupportsFog
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Colors go to the shader as Vector3, so their alpha is dropped; opacity is set separately
        /// through Alpha.
        /// </summary>
        protected internal override Color SpecularColor { set { _fxShader.Parameters["SpecularColor"].SetValue(value.ToVector3()); } }
        protected internal override Color EmissiveColor { set { _fxShader.Parameters["EmissiveColor"].SetValue(value.ToVector3()); } }
        protected internal override Color DiffuseColor { set { _fxShader.Parameters["DiffuseColor"].SetValue(value.ToVector3()); } }
        protected internal override float SpecularPower { set { _fxShader.Parameters["SpecularPower"].SetValue(value); } }
        protected internal override float Alpha { set { _fxShader.Parameters["Alpha"].SetValue(value); } }
        /// <summary>
        /// Unlike the other colors, this one keeps alpha as a Vector4 and also stores the value in
        /// the base property so it can be read back.
        /// </summary>
        protected internal override Color UntexturedColor 
        {
            set
            {
                base.UntexturedColor = value;
                _fxShader.Parameters["UntexturedColor"].SetValue(value.ToVector4());
            } 
        }
        protected internal override Color AmbientLightColor { set { _fxShader.Parameters["AmbientLightColor"].SetValue(value.ToVector3()); } }
        protected internal override Color DirectionalLightDiffuseColor { set { _fxShader.Parameters["DirLightDiffuseColor"].SetValue(value.ToVector3()); } }
        protected internal override Color DirectionalLightSpecularColor { set { _fxShader.Parameters["DirLightSpecularColor"].SetValue(value.ToVector3()); } }
        protected internal override Color FogColor { set { _fxShader.Parameters["FogColor"].SetValue(value.ToVector3()); } }
        protected internal override Microsoft.Xna.Framework.Vector3 FogOptions { set { _fxShader.Parameters["FogOptions"].SetValue(value); } }
        protected internal override Microsoft.Xna.Framework.Vector3 LightDirection { set { _fxShader.Parameters["DirLightDirection"].SetValue(value); } }
        protected internal override Microsoft.Xna.Framework.Vector3 Position { set { _fxShader.Parameters["EyePosition"].SetValue(value); } }
        protected internal override Microsoft.Xna.Framework.Matrix ViewProjection { set { _fxShader.Parameters["ViewProjection"].SetValue(value); } }
        /// <summary>
        /// WorldIT receives Matrix.Invert of the world matrix, computed on the CPU on every world
        /// change.
        /// </summary>
        protected internal override Microsoft.Xna.Framework.Matrix World
        {
            set
            {
                _fxShader.Parameters["World"].SetValue(value);
                Microsoft.Xna.Framework.Matrix m = value;
                m = Microsoft.Xna.Framework.Matrix.Invert(m);
                _fxShader.Parameters["WorldIT"].SetValue(m);
            }
        }
        protected internal override Microsoft.Xna.Framework.Vector3 HeadLightDirection { set { _fxShader.Parameters["HeadLightDirection"].SetValue(value); } }
        protected internal override Color HeadLightDiffuseColor { set { _fxShader.Parameters["HeadLightDiffuseColor"].SetValue(value.ToVector3()); } }
        protected internal override Microsoft.Xna.Framework.Vector4 StereoMask { set { _fxShader.Parameters["StereoMask"].SetValue(value); } }

        internal StandardEffect()
            : base(Properties.Resources.strEffectStandard)
        {
        }

        protected internal override void Load()
        {
            LoadShader("StandardEffect.xnb");
        }

        protected internal override void Render(ColoredRenderDelegate delRenderPreColored, TexturedRenderDelegate delRenderTextured, IDictionary<IndexBuffer, Pair<IList<AbstractRaster>>> dicRaster, ColoredRenderDelegate delRenderColored, ColoredRenderDelegate delRenderAdditionals, ColoredRenderDelegate delRenderOnTop, Environments.Environment environment, Camera camera, RenderTarget2D targetScreenshot)
        {
            // In XNA a null target here selects the back buffer, so the screenshot target is
            // optional.
            Device.SetRenderTarget(0, targetScreenshot);
            // In Earth and Flight modes the environment paints the background after a clear with
            // the fixed clear colour, and a failure of that clear is ignored. Other modes clear
            // with the environment's fog colour.
            if (camera.Mode == CityViewer.XML.Types.CameraMode.Earth || camera.Mode == CityViewer.XML.Types.CameraMode.Flight)
            {
                try
                {
                    Device.Clear(Environments.Environment.ClearColor);
                }
                catch (System.Exception)
                {
                }

                environment.Render(camera, targetScreenshot);
            }
            else
            {
                Device.Clear(environment.FogColor);
            }
            // Only the pre-colored delegate may be null; the textured, colored, on-top and
            // additionals delegates are called without a check.
            if (delRenderPreColored != null)
            {
                _fxShader.CurrentTechnique = _fxShader.Techniques["Colored"];
                _fxShader.Begin();
                try
                {
                    // Each pass and the technique are closed in finally blocks, so a throwing
                    // delegate still leaves Begin and End balanced for the next frame.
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
            // On-top geometry uses the Textured technique and is the last group this shader draws.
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
            // Additionals run after the last End, while no technique of this shader is active, so
            // whatever they draw is not bound to this shader's passes.
            delRenderAdditionals();
        }
    }
}
