/*
 * Draws the scene once into the back-buffer-sized _targetRender using the shader's Colored and
 * Textured techniques. It then copies that image onto targetScreenshot as a full-screen sprite
 * drawn under a separate post shader. The lighting, specular and eye-position properties all feed
 * _fxShader, and StereoMask is the only post-shader parameter set here. Load builds the shader,
 * render target, post shader and sprite batch, while OnLostDevice and OnResetDevice rebuild only
 * the render target.
 */
#region References
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Effects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Pair = Shared.Classes.Pair<System.Collections.Generic.IList<MelnoNo.BasicRuntime.Loader.AbstractRaster>>;
using Abstract = MelnoNo.DesktopRuntime.Properties.Resources;
#endregion

namespace MelnoNo.DesktopRuntime.Effects.Inverted {
	public class InvertedEffect : BasicRuntime.Effects.Effect {
		#region Properties (14)

		protected override Color AmbientLightColor {
			set { _fxShader.Parameters["AmbientLightColor"].SetValue(value.ToVector3()); }
		}
		protected override float Alpha {
			set { _fxShader.Parameters["Alpha"].SetValue(value); }
		}
		protected override Color DirectionalLightDiffuseColor {
			set { _fxShader.Parameters["DirLightDiffuseColor"].SetValue(value.ToVector3()); }
		}
		protected override Color DirectionalLightSpecularColor {
			set { _fxShader.Parameters["DirLightSpecularColor"].SetValue(value.ToVector3()); }
		}
		protected override Color EmissiveColor {
			set { _fxShader.Parameters["EmissiveColor"].SetValue(value.ToVector3()); }
		}
		protected override Vector3 LightDirection {
			set { _fxShader.Parameters["DirLightDirection"].SetValue(value); }
		}
		protected override Vector3 Position {
			set { _fxShader.Parameters["EyePosition"].SetValue(value); }
		}
		protected override Color SpecularColor {
			set { _fxShader.Parameters["SpecularColor"].SetValue(value.ToVector3()); }
		}
		protected override float SpecularPower {
			set { _fxShader.Parameters["SpecularPower"].SetValue(value); }
		}
		public override bool SupportsFog {
			get { return false; }
		}
		protected override Matrix ViewProjection {
			set { _fxShader.Parameters["ViewProjection"].SetValue(value); }
		}
		protected override Color UntexturedColor {
			set { _fxShader.Parameters["UntexturedColor"].SetValue(value.ToVector4()); }
		}
		/// <summary>
		/// The shader receives the world matrix and, under WorldIT, its inverse from Matrix.Invert.
		/// </summary>
		protected override Matrix World {
			set {
				_fxShader.Parameters["World"].SetValue(value);
				var matWorldIT = value;
				matWorldIT = Matrix.Invert(matWorldIT);
				_fxShader.Parameters["WorldIT"].SetValue(matWorldIT);
			}
		}
		protected override Vector4 StereoMask {
			set { _fxPost.Parameters["StereoMask"].SetValue(value); }
		}
		#endregion
		#region Fields

		/// <summary>
		/// Receives the whole scene each frame and is the texture that the post pass draws. It is
		/// sized to the back buffer and replaced on every device reset.
		/// </summary>
		private RenderTarget2D _targetRender;

		private Microsoft.Xna.Framework.Graphics.Effect _fxPost;
		private SpriteBatch _spriteBatch;
		#endregion
		#region Constructor

		internal InvertedEffect()
			: base(Abstract.strEffectInverted) { }
		#endregion
		#region Methods (5)

		// Protected Methods (5)

		protected override void Dispose() {
			// Base cleanup runs first, and OnLostDevice then frees the render target. The sprite
			// batch and the post shader each have their own try block, so a failing Dispose is
			// only logged and the other is still released.
			base.Dispose();

			OnLostDevice();

			try {
				if(_spriteBatch != null) {
					_spriteBatch.Dispose(); _spriteBatch = null;
				}
			} catch(Exception e) {
				LogManager.GetLogger(GetType()).Warn(null, e);
			}
			try {
				if(_fxPost != null) {
					_fxPost.Dispose(); _fxPost = null;
				}
			} catch(Exception e) {
				LogManager.GetLogger(GetType()).Warn(null, e);
			}
		}

		protected override void Load() {
			LoadShader("InvertedEffect.xnb");
			// OnResetDevice here touches only the render target, so it can run before _fxPost
			// exists.
			OnResetDevice();

			var asmType = GetType();
			var strResource = asmType.Namespace + ".InvertedPost.xnb";
			// The post shader comes from an embedded resource named from this type's namespace
			// plus InvertedPost.xnb, and no post parameters are set at load.
			using(Stream stream = asmType.Assembly.GetManifestResourceStream(strResource))
				_fxPost = new Microsoft.Xna.Framework.Graphics.Effect(Device, stream, CompilerOptions.None, null);

			_spriteBatch = new SpriteBatch(Device);
		}

		protected override void OnLostDevice() {
			base.OnLostDevice();

			try {
				if(_targetRender != null) {
					_targetRender.Dispose(); _targetRender = null;
				}
			} catch(Exception e) {
				LogManager.GetLogger(GetType()).Warn(null, e);
			}
		}

		protected override void OnResetDevice() {
			base.OnResetDevice();

			// The target copies the back buffer's width, height, format and multisample type and
			// quality.
			var parms = Device.PresentationParameters;
			_targetRender = new RenderTarget2D(Device,
				parms.BackBufferWidth, parms.BackBufferHeight, 1,
				parms.BackBufferFormat, parms.MultiSampleType, parms.MultiSampleQuality);
		}

		protected override void Render(BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderPreColored, BasicRuntime.BasicRuntime.TexturedRenderDelegate delRenderTextured, IDictionary<IndexBuffer, Pair> dicRaster, BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderColored, BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderAdditionals, BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderOnTop, BasicRuntime.Environments.Environment environment, Camera camera, RenderTarget2D targetScreenshot) {
			Device.SetRenderTarget(0, _targetRender);

			// Walk and Fly modes draw the environment background, and every other mode just clears
			// to the fog color.
			if(camera.Mode == CityViewer.XML.Types.CameraMode.Walk || camera.Mode == CityViewer.XML.Types.CameraMode.Fly) {
				Device.Clear(BasicRuntime.Environments.Environment.ClearColor);
				environment.Render(camera, targetScreenshot);
			} else Device.Clear(environment.FogColor);

			// Only the pre-colored delegate may be null, and the others are called without a
			// check.
			if(delRenderPreColored != null) {
				_fxShader.CurrentTechnique = _fxShader.Techniques["Colored"];
				_fxShader.Begin();
				try {
					foreach(EffectPass pass in _fxShader.CurrentTechnique.Passes) {
						pass.Begin();
						try {
							delRenderPreColored();
						} finally {
							pass.End();
						}
					}
				} finally { _fxShader.End(); }
			}

			_fxShader.CurrentTechnique = _fxShader.Techniques["Textured"];

			_fxShader.Begin();
			try {
				foreach(EffectPass pass in _fxShader.CurrentTechnique.Passes) {
					pass.Begin();
					try {
						delRenderTextured(dicRaster);
					} finally {
						pass.End();
					}
				}
			} finally { _fxShader.End(); }

			_fxShader.CurrentTechnique = _fxShader.Techniques["Colored"];

			_fxShader.Begin();
			try {
				foreach(EffectPass pass in _fxShader.CurrentTechnique.Passes) {
					pass.Begin();
					try {
						delRenderColored();
					} finally {
						pass.End();
					}
				}
			} finally { _fxShader.End(); }

			_fxShader.CurrentTechnique = _fxShader.Techniques["Textured"];

			_fxShader.Begin();
			try {
				foreach(EffectPass pass in _fxShader.CurrentTechnique.Passes) {
					pass.Begin();
					try {
						delRenderOnTop();
					} finally {
						pass.End();
					}
				}
			} finally { _fxShader.End(); }

			// The additional delegate runs after every technique of _fxShader has ended.
			delRenderAdditionals();
			
			// Changing the render target before GetTexture lets the texture of _targetRender hold
			// this frame's image.
			Device.SetRenderTarget(0, targetScreenshot);
			Texture2D texture = _targetRender.GetTexture();

			_fxPost.Begin();
			try {
				foreach(EffectPass pass in _fxPost.CurrentTechnique.Passes) {
					// Immediate mode sends the Draw to the device while the pass is active, so the
					// post pixel shader handles the sprite. SaveState restores the device state
					// when the batch ends.
					_spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.SaveState);
					pass.Begin();
					try {
						_spriteBatch.Draw(texture, Vector2.Zero, Color.White);
						// Begin and End are called inside the pass loop, so the sprite batch is
						// begun and ended once for each pass of the post technique.
						_spriteBatch.End();
					} finally {
						pass.End();
					}
				}
			} finally {
				_fxPost.End();
			}
		}
		#endregion
	}
}
