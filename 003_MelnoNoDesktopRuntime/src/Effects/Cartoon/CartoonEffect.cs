/*
 * Draws the scene twice per frame and merges the two images into the cartoon output. The first
 * pass uses the NormalDepth techniques and writes into _targetNormal. The second pass draws the
 * same geometry with the Toon techniques into _targetScene. A full-screen sprite then carries the
 * toon image through _fxPost, which also samples the first image as NormalDepthTexture, into the
 * caller's target. Load must run before Render or the StereoMask setter, and both targets are
 * released on device loss and rebuilt on reset.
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

namespace MelnoNo.DesktopRuntime.Effects.Cartoon
{
    public class CartoonEffect : MelnoNo.BasicRuntime.Effects.Effect
    {
        #region Fields

        /// <summary>
        /// Draws the full-screen quad for the post pass; created in Load and kept until Dispose, so
        /// a device reset does not rebuild it.
        /// </summary>
        private SpriteBatch _spriteBatch;

        /// <summary>
        /// Holds the NormalDepth pass, later bound as NormalDepthTexture; null between OnLostDevice
        /// and OnResetDevice, like _targetScene.
        /// </summary>
        private RenderTarget2D _targetNormal;
        private RenderTarget2D _targetScene;

        /// <summary>
        /// Post shader read from an embedded resource; it holds the edge settings,
        /// ScreenResolution, StereoMask and the normal/depth texture, and is null before Load and
        /// after Dispose.
        /// </summary>
        private Microsoft.Xna.Framework.Graphics.Effect _fxPost;

        #endregion

        #region Properties

        /// <summary>
        /// Reports false; outside street and orbital camera modes the fog color is used only to
        /// clear the targets.
        /// </summary>
        public override bool SupportsFog
        {
            get { return false; }
        }

        protected override Color UntexturedColor
        {
            set { _fxShader.Parameters["UntexturedColor"].SetValue(value.ToVector4()); }
        }

        protected override Vector3 LightDirection
        {
            set { _fxShader.Parameters["LightDirection"].SetValue(value); }
        }

        protected override Matrix ViewProjection
        {
            set { _fxShader.Parameters["ViewProjection"].SetValue(value); }
        }

        protected override Matrix World
        {
            set
            {
                _fxShader.Parameters["World"].SetValue(value);

                var matrix = value;
                // WorldIT receives the plain inverse of the world matrix, recomputed on every
                // assignment; for a uniform scale of 2 it holds a uniform scale of 0.5.
                matrix = Matrix.Invert(matrix);

                _fxShader.Parameters["WorldIT"].SetValue(matrix);
            }
        }

        /// <summary>
        /// Written to the post effect rather than the scene shader, so the mask acts on the
        /// composited image; it must only be set after Load has created _fxPost.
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

        internal CartoonEffect()
            : base(Resources.strEffectCartoon)
        {
        }

        #endregion

        #region Methods

        protected override void Load()
        {
            LoadShader("CartoonEffect.xnb");

            //
            // Post
            //

            var type = GetType();
            // Namespace plus file name, e.g.
            // MelnoNo.DesktopRuntime.Effects.Cartoon.CartoonPost.xnb, so the embedded file must be
            // registered under exactly that name.
            var strResourceName = type.Namespace + ".CartoonPost.xnb";

            using (var stream = type.Assembly.GetManifestResourceStream(strResourceName))
            {
                _fxPost = new Microsoft.Xna.Framework.Graphics.Effect(Device, stream, CompilerOptions.None, null);
            }

            // These edge settings are written once here and changed nowhere else in this class.
            _fxPost.Parameters["EdgeWidth"].SetValue(0.65f);
            _fxPost.Parameters["EdgeIntensity"].SetValue(0.75f);

            // Must follow the creation of _fxPost, because OnResetDevice writes ScreenResolution
            // into it.
            OnResetDevice();

            _spriteBatch = new SpriteBatch(Device);
        }

        /// <summary>
        /// Both passes call the delegates in the same order: optional pre-colored, textured
        /// rasters, colored, on-top, then additionals. Only delRenderPreColored is checked for
        /// null, so all other delegates must be supplied.
        /// </summary>
        protected override void Render(MelnoNo.BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderPreColored, MelnoNo.BasicRuntime.BasicRuntime.TexturedRenderDelegate delRenderTextured, IDictionary<IndexBuffer, Pair<IList<AbstractRaster>>> dicRaster, MelnoNo.BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderColored, MelnoNo.BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderAdditionals, MelnoNo.BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderOnTop, Environment environment, Camera camera, RenderTarget2D targetScreenshot)
        {
            Device.SetRenderTarget(0, _targetNormal);

            // Street and orbital cameras clear to the shared clear color and let the environment
            // draw its background; every other mode clears to the environment's fog color with no
            // background.
            if (camera.Mode == CityViewer.XML.Types.CameraMode.Street || camera.Mode == CityViewer.XML.Types.CameraMode.Orbital)
            {
                Device.Clear(Environment.ClearColor);
                environment.Render(camera, targetScreenshot);
            }
            else
                Device.Clear(environment.FogColor);

            if (delRenderPreColored != null)
            {
                _fxShader.CurrentTechnique = _fxShader.Techniques["NormalDepthColored"];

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

            _fxShader.CurrentTechnique = _fxShader.Techniques["NormalDepthTextured"];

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

            _fxShader.CurrentTechnique = _fxShader.Techniques["NormalDepthColored"];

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

            _fxShader.CurrentTechnique = _fxShader.Techniques["NormalDepthTextured"];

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

            // Called after the last shader End, so no technique from this class is active while
            // additionals draw.
            delRenderAdditionals();

            //
            // Computed normal
            //

            Device.SetRenderTarget(0, _targetScene);

            // The second pass repeats the background step and the same delegate sequence, swapping
            // each NormalDepth technique for its Toon counterpart; both targets must receive the
            // same geometry for the normal/depth image to line up with the shaded one.
            if (camera.Mode == CityViewer.XML.Types.CameraMode.Street || camera.Mode == CityViewer.XML.Types.CameraMode.Orbital)
            {
                Device.Clear(Environment.ClearColor);
                environment.Render(camera, targetScreenshot);
            }
            else
                Device.Clear(environment.FogColor);

            if (delRenderPreColored != null)
            {
                _fxShader.CurrentTechnique = _fxShader.Techniques["ToonColored"];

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

            _fxShader.CurrentTechnique = _fxShader.Techniques["ToonTextured"];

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

            _fxShader.CurrentTechnique = _fxShader.Techniques["ToonColored"];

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

            _fxShader.CurrentTechnique = _fxShader.Techniques["ToonTextured"];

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

            delRenderAdditionals();

            // By now both intermediate targets have been switched away from, so their textures
            // hold the finished passes.
            Device.SetRenderTarget(0, targetScreenshot);

            var texture = _targetScene.GetTexture();

            _fxPost.Parameters["NormalDepthTexture"].SetValue(_targetNormal.GetTexture());

            // Immediate sorting submits the sprite while the post pass is active, so the post
            // shader processes it; blend mode None overwrites the destination and SaveState
            // restores device state when the batch ends.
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
        /// Releases base resources, then the render targets via OnLostDevice, then the sprite batch
        /// and post effect; each release logs failures and moves on, and nulled fields make a
        /// repeat call skip them.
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
        /// Each target is disposed in its own guarded block and nulled, so one failure does not
        /// keep the other alive and OnResetDevice can recreate both.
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
            catch (System.Exception exc)
            {
                LogManager.GetLogger(GetType()).Warn(null, exc);
            }

            try
            {
                if (_targetScene != null)
                {
                    _targetScene.Dispose();
                    _targetScene = null;
                }
            }
            catch (System.Exception exc)
            {
                LogManager.GetLogger(GetType()).Warn(null, exc);
            }
        }

        /// <summary>
        /// Both targets copy the back buffer's width, height, format and multisampling with a
        /// single mip level, so the full-screen sprite maps one to one onto a back-buffer-sized
        /// output.
        /// </summary>
        protected override void OnResetDevice()
        {
            base.OnResetDevice();

            var @params = Device.PresentationParameters;
            _targetNormal = new RenderTarget2D(Device, @params.BackBufferWidth, @params.BackBufferHeight, 1, @params.BackBufferFormat, @params.MultiSampleType, @params.MultiSampleQuality);
            _targetScene = new RenderTarget2D(Device, @params.BackBufferWidth, @params.BackBufferHeight, 1, @params.BackBufferFormat, @params.MultiSampleType, @params.MultiSampleQuality);

            Vector2 vector = new Vector2(@params.BackBufferWidth, @params.BackBufferHeight);
            // Passes the back-buffer size in pixels, e.g. 1280x720 gives (1280, 720); refreshed on
            // every reset so a resized buffer is picked up.
            _fxPost.Parameters["ScreenResolution"].SetValue(vector);
        }
        #endregion
    }
}
