/*
 * Forms the base for shader-based render effects that share one static graphics device. A subclass
 * loads its compiled shader from an embedded resource in its own namespace, overrides the
 * parameter setters its shader supports, and draws a frame through Render using delegates supplied
 * by the caller. The base also keeps a MaterialOptions vector whose X and Y are set from the
 * use-texture and use-material flags, and pushes it to the shader only when a value really
 * changes. Dispose releases the shader and preview, and a later Load can recreate them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using log4net;
using Microsoft.Xna.Framework.Graphics;
using MelnoNo.BasicRuntime.Environments;
using MelnoNo.BasicRuntime.Loader;
using Shared.Classes;
using static MelnoNo.BasicRuntime.BasicRuntime;

namespace MelnoNo.BasicRuntime.Effects
{
    public abstract class Effect
    {
        protected readonly string _strName;
        protected Microsoft.Xna.Framework.Graphics.Effect _fxShader;
        protected EffectParameter _paramMaterialOptions;
        protected Microsoft.Xna.Framework.Vector2 _vecMaterialOptions;
        /// <summary>
        /// Shared by every effect. EffectManager sets it before any effect is loaded and clears it
        /// on dispose, so Load and the setters need it set.
        /// </summary>
        protected internal static GraphicsDevice Device { get; set; }

        /// <summary>
        /// Combines the hashes of camera position and direction, so the same camera pose always
        /// yields the same number.
        /// </summary>
        protected static int GetCameraRandom(Camera cam)
        {
            return cam.PositionVector.GetHashCode() + 29 * cam.Direction.GetHashCode();
        }

        private Image _imgPreview;

        /// <summary>
        /// Loaded lazily from a Preview.jpg resource in the subclass's namespace. When the resource
        /// is absent the result is null, and the lookup repeats on the next access.
        /// </summary>
        public virtual Image Preview
        {
            get
            {
                if (_imgPreview == null)
                {
                    Type type = GetType();
                    string streamname = type.Namespace + ".Preview.jpg";
                    System.IO.Stream stream = type.Assembly.GetManifestResourceStream(streamname);
                    if(stream != null) _imgPreview = Image.FromStream(stream);
                }
                return _imgPreview;
            }
        }

        public abstract bool SupportsFog { get; }

        /// <summary>
        /// Reads zero when the shader has no MaterialOptions parameter, and writes are then
        /// ignored. Otherwise a write reaches the shader and is committed only if a component moved
        /// by more than float.Epsilon.
        /// </summary>
        protected internal virtual Microsoft.Xna.Framework.Vector2 MaterialOptions
        {
            get
            {
                return _paramMaterialOptions != null ? _vecMaterialOptions : Microsoft.Xna.Framework.Vector2.Zero;
            }
            set
            {
                if (_paramMaterialOptions != null &&
                    (Math.Abs(value.X - _vecMaterialOptions.X) > float.Epsilon ||
                    Math.Abs(value.Y - _vecMaterialOptions.Y) > float.Epsilon))
                {
                    _vecMaterialOptions = value;
                    _paramMaterialOptions.SetValue(_vecMaterialOptions);
                    _fxShader.CommitChanges();
                }
            }
        }

        /// <summary>
        /// These setters do nothing by default, so a subclass overrides only the values its shader
        /// uses, and callers may set the rest freely.
        /// </summary>
        protected internal virtual float Alpha { set { } }
        protected internal virtual Microsoft.Xna.Framework.Graphics.Color DiffuseColor { set { } }
        protected internal virtual Microsoft.Xna.Framework.Graphics.Color EmissiveColor { set { } }
        protected internal virtual float SpecularPower { set { } }
        protected internal virtual Microsoft.Xna.Framework.Graphics.Color SpecularColor { set { } }
        protected internal virtual Microsoft.Xna.Framework.Graphics.Color UntexturedColor { get; set; }
        protected internal virtual Microsoft.Xna.Framework.Vector3 LightDirection { set { } }
        protected internal virtual Microsoft.Xna.Framework.Vector3 HeadLightDirection { set { } }
        protected internal virtual Microsoft.Xna.Framework.Graphics.Color HeadLightDiffuseColor { set { } }
        protected internal virtual Microsoft.Xna.Framework.Graphics.Color AmbientLightColor { set { } }
        protected internal virtual Microsoft.Xna.Framework.Graphics.Color DirectionalLightDiffuseColor { set { } }
        protected internal virtual Microsoft.Xna.Framework.Graphics.Color DirectionalLightSpecularColor { set { } }
        protected internal virtual Microsoft.Xna.Framework.Graphics.Color FogColor { set { } }
        protected internal virtual Microsoft.Xna.Framework.Vector3 FogOptions { set { } }
        protected internal virtual Microsoft.Xna.Framework.Matrix ViewProjection { set { } }
        /// <summary>
        /// Unlike the other setters, View and Projection throw unless a subclass overrides them.
        /// </summary>
        protected internal virtual Microsoft.Xna.Framework.Matrix View
        {
            set { throw new Exception("this matrix should only be used by the shadow renderer"); }
        }
        protected internal virtual Microsoft.Xna.Framework.Matrix Projection
        {
            set { throw new Exception("this matrix should only be used by the shadow renderer"); }
        }
        protected internal virtual Microsoft.Xna.Framework.Matrix World { set { } }
        protected internal virtual Microsoft.Xna.Framework.Vector3 Position { set { } }
        protected internal virtual Microsoft.Xna.Framework.Vector4 StereoMask { set { } }

        protected Effect(string strName)
        {
            _strName = strName;
        }

        /// <summary>
        /// The resource name is the subclass's namespace plus the file name; for example, namespace
        /// X.Y with StandardEffect.xnb gives X.Y.StandardEffect.xnb.
        /// </summary>
        protected virtual void LoadShader(string strFilename)
        {
            Type type = GetType();
            string strResource = type.Namespace + "." + strFilename;
            using (System.IO.Stream stream = type.Assembly.GetManifestResourceStream(strResource))
            {
                _fxShader = new Microsoft.Xna.Framework.Graphics.Effect(Device, stream, CompilerOptions.None, null);
            }
            // A shader without MaterialOptions is not treated as an error. The failure is logged
            // as a warning and the parameter field stays unset, which turns MaterialOptions and
            // SetUseTextureUseMaterial into no-ops.
            try
            {
                _paramMaterialOptions = _fxShader.Parameters["MaterialOptions"];
                _vecMaterialOptions  = _paramMaterialOptions.GetValueVector2();
            }
            catch (Exception e)
            {
                LogManager.GetLogger(GetType()).Warn(null, e);
            }
        }

        protected internal abstract void Load();

        protected internal abstract void Render(ColoredRenderDelegate delRenderPreColored, TexturedRenderDelegate delRenderTextured, IDictionary<IndexBuffer, Pair<IList<AbstractRaster>>> dicRaster, ColoredRenderDelegate delRenderColored, ColoredRenderDelegate delRenderAdditionals, ColoredRenderDelegate delRenderOnTop, Environments.Environment environment, Camera camera, RenderTarget2D targetScreenshot);

        protected internal virtual void OnLostDevice()
        {
        }

        protected internal virtual void OnResetDevice()
        {
        }

        public override string ToString()
        {
            return _strName;
        }

        /// <summary>
        /// Fields are nulled after disposal, so a repeated call does nothing and a later Load can
        /// build a new shader; errors are only logged.
        /// </summary>
        protected internal virtual void Dispose()
        {
            try
            {
                if (_fxShader != null)
                {
                    _fxShader.Dispose();
                    _fxShader = null;
                }
                if (_imgPreview != null)
                {
                    _imgPreview.Dispose();
                    _imgPreview = null;
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(GetType()).Warn(null, e);
            }
        }

        /// <summary>
        /// Sets X to 1 or 0 from bUseTexture and Y from bUseMaterial, skipping null arguments and
        /// unchanged values; a true result tells the caller a commit is still pending. Example:
        /// options (1, 0) with bUseTexture false become (0, 0) and the method returns true, or it
        /// commits itself and returns false when bCommitChanges is set.
        /// </summary>
        internal bool SetUseTextureUseMaterial(bool? bUseTexture, bool? bUseMaterial = null, bool bCommitChanges = false)
        {
            bool bReturn = false;
            if (_paramMaterialOptions != null)
            {
                if (bUseTexture.HasValue)
                {
                    float fUnUsed = (bUseTexture.Value ? 1 : 0);
                    if (Math.Abs(_vecMaterialOptions.X - fUnUsed) > float.Epsilon)
                    {
                        _vecMaterialOptions.X = fUnUsed;
                        bReturn = true;
                    }
                }
                if (bUseMaterial.HasValue)
                {
                    float fUnUsed = (bUseMaterial.Value ? 1 : 0);
                    if (Math.Abs(_vecMaterialOptions.Y - fUnUsed) > float.Epsilon)
                    {
                        _vecMaterialOptions.Y = fUnUsed;
                        bReturn = true;
                    }
                }
            }
            if (bReturn)
            {
                _paramMaterialOptions.SetValue(_vecMaterialOptions);
            }
            if (bCommitChanges && bReturn)
            {
                _fxShader.CommitChanges();
                return false;
            }
            return bReturn;
        }

        protected internal virtual void CommitChanges()
        {
            _fxShader.CommitChanges();
        }
    }
}
