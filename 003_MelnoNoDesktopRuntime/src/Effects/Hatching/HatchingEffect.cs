/*
 * Renders a hatched, sketch-style frame in three stages on each Render call. The scene is drawn
 * with the shader's NormalDepth techniques into _targetNormal, and drawn again with its Lambert
 * techniques into _targetScene. A separate post shader then reads both images and draws the lit
 * one through a sprite batch onto targetScreenshot. Load has to run before Render, because it
 * creates the post shader, the back-buffer-sized targets and the sketch texture. OnLostDevice and
 * OnResetDevice free and rebuild only the two targets, and Dispose also frees the remaining device
 * resources.
 */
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

namespace MelnoNo.DesktopRuntime.Effects.Hatching {
	public class HatchingEffect : BasicRuntime.Effects.Effect {
		#region Properties (8)

		protected override Color AmbientLightColor {
			set { _fxShader.Parameters["AmbientLight"].SetValue(value.ToVector3()); }
		}
		protected override Color DirectionalLightDiffuseColor {
			set { _fxShader.Parameters["DiffuseLight"].SetValue(value.ToVector3()); }
		}
		protected override Vector3 LightDirection {
			set { _fxShader.Parameters["LightDirection"].SetValue(value); }
		}
		public override bool SupportsFog {
			get {
				return false;
			}
		}
		protected override Matrix ViewProjection {
			set { _fxShader.Parameters["ViewProjection"].SetValue(value); }
		}
		protected override Color UntexturedColor {
			set { _fxShader.Parameters["UntexturedColor"].SetValue(value.ToVector4()); }
		}
		/// <summary>
		/// Each assignment sets the world matrix and also sets its inverse from Matrix.Invert under
		/// WorldIT.
		/// </summary>
		protected override Matrix World {
			set {
				_fxShader.Parameters["World"].SetValue(value);
				var matWorldIT = value;
				matWorldIT = Matrix.Invert(matWorldIT);
				_fxShader.Parameters["WorldIT"].SetValue(matWorldIT);
			}
		}
		/// <summary>
		/// This value goes to the post shader, not to _fxShader, so the mask takes effect when the
		/// final image is drawn.
		/// </summary>
		protected override Vector4 StereoMask {
			set { _fxPost.Parameters["StereoMask"].SetValue(value); }
		}
		#endregion
		#region Fields

		private SpriteBatch _spriteBatch;
		
		/// <summary>
		/// Holds the normal-and-depth image, which the post pass binds as NormalDepthTexture.
		/// </summary>
		private RenderTarget2D _targetNormal;
		/// <summary>
		/// Holds the Lambert-lit image, which the post pass draws as a full-screen sprite.
		/// </summary>
		private RenderTarget2D _targetScene;

		private Microsoft.Xna.Framework.Graphics.Effect _fxPost;
		private Texture2D _texSketch;
		/// <summary>
		/// Passed to the post shader as SketchJitter. It is zero after Load and is recomputed at
		/// the end of each Render, so each frame's post pass uses the value from the previous
		/// frame.
		/// </summary>
		private Vector2 _vecJitter;
		#endregion
		#region Constructor

		internal HatchingEffect()
			: base(Abstract.strEffectHatching) { }
		#endregion
		#region Methods (5)

		// Protected Methods (5)

		protected override void Dispose() {
			// Base cleanup runs first, and OnLostDevice then frees the render targets. Each
			// remaining resource has its own try block, so a failing Dispose is only logged and
			// the later ones are still released. Fields are set to null, so a repeat call skips
			// them.
			base.Dispose();
			OnLostDevice();

			try {
				if(_texSketch != null) {
					_texSketch.Dispose(); _texSketch = null;
				}
			} catch(Exception e) {
				LogManager.GetLogger(GetType()).Warn(null, e);
			}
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
			LoadShader("HatchingEffect.xnb");

			var asmType = GetType();
			var strResource = asmType.Namespace + ".HatchingPost.xnb";
			using(Stream stream = asmType.Assembly.GetManifestResourceStream(strResource))
				_fxPost = new Microsoft.Xna.Framework.Graphics.Effect(Device, stream, CompilerOptions.None, null);

			// The sketch and edge settings are fixed once here, and Render only updates the
			// textures and the jitter.
			_fxPost.Parameters["SketchThreshold"].SetValue(0.2f);
			_fxPost.Parameters["SketchBrightness"].SetValue(0.4f);
			_fxPost.Parameters["EdgeWidth"].SetValue(0.6f);
			_fxPost.Parameters["EdgeIntensity"].SetValue(0.75f);
			_vecJitter = new Vector2();

			// This call must follow the creation of _fxPost, because OnResetDevice writes
			// ScreenResolution into it.
			OnResetDevice();

			strResource = asmType.Namespace + ".Sketch.dds";
			using(Stream stream = asmType.Assembly.GetManifestResourceStream(strResource))
				_texSketch = BasicRuntime.BasicRuntime.FromFile(Device, stream);
			_fxPost.Parameters["SketchTexture"].SetValue(_texSketch);

			_spriteBatch = new SpriteBatch(Device);
		}

		protected override void OnLostDevice() {
			base.OnLostDevice();

			// Only the back-buffer-sized targets are freed here. The shaders, sketch texture and
			// sprite batch are left for Dispose.
			try {
				if(_targetNormal != null) {
					_targetNormal.Dispose(); _targetNormal = null;
				}
			} catch(Exception e) {
				LogManager.GetLogger(GetType()).Warn(null, e);
			}
			try {
				if(_targetScene != null) {
					_targetScene.Dispose(); _targetScene = null;
				}
			} catch(Exception e) {
				LogManager.GetLogger(GetType()).Warn(null, e);
			}
		}

		protected override void OnResetDevice() {
			base.OnResetDevice();

			// Both targets copy the back buffer's size, format and multisampling. For example, a
			// 1280x720 back buffer gives two 1280x720 targets and a ScreenResolution of (1280,
			// 720).
			var parms = Device.PresentationParameters;
			_targetNormal = new RenderTarget2D(Device,
				parms.BackBufferWidth, parms.BackBufferHeight, 1,
				parms.BackBufferFormat, parms.MultiSampleType, parms.MultiSampleQuality);
			_targetScene = new RenderTarget2D(Device,
				parms.BackBufferWidth, parms.BackBufferHeight, 1,
				parms.BackBufferFormat, parms.MultiSampleType, parms.MultiSampleQuality);

			var vecResolution = new Vector2(parms.BackBufferWidth, parms.BackBufferHeight);
			_fxPost.Parameters["ScreenResolution"].SetValue(vecResolution);
		}

		protected override void Render(BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderPreColored, BasicRuntime.BasicRuntime.TexturedRenderDelegate delRenderTextured, IDictionary<IndexBuffer, Pair> dicRaster, BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderColored, BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderAdditionals, BasicRuntime.BasicRuntime.ColoredRenderDelegate delRenderOnTop, BasicRuntime.Environments.Environment environment, Camera camera, RenderTarget2D targetScreenshot) {
			Device.SetRenderTarget(0, _targetNormal);

			// Only the Walk and Fly modes draw the environment background, and every other mode
			// clears to the fog color.
			if(camera.Mode == CityViewer.XML.Types.CameraMode.Walk || camera.Mode == CityViewer.XML.Types.CameraMode.Fly) {
				Device.Clear(BasicRuntime.Environments.Environment.ClearColor);
				environment.Render(camera, targetScreenshot);
			} else Device.Clear(environment.FogColor);

			// The pre-colored delegate is optional, while the textured, colored, on-top and
			// additional delegates are called without a null check.
			if(delRenderPreColored != null) {
				_fxShader.CurrentTechnique = _fxShader.Techniques["NormalDepthColored"];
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

			_fxShader.CurrentTechnique = _fxShader.Techniques["NormalDepthTextured"];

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

			_fxShader.CurrentTechnique = _fxShader.Techniques["NormalDepthColored"];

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

			_fxShader.CurrentTechnique = _fxShader.Techniques["NormalDepthTextured"];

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

			// This delegate runs while no technique of _fxShader is active.
			delRenderAdditionals();

			// The second stage repeats the same draws in the same order with the Lambert
			// techniques, which gives the lit color image of the same view.
			Device.SetRenderTarget(0, _targetScene);
			if(camera.Mode == CityViewer.XML.Types.CameraMode.Walk || camera.Mode == CityViewer.XML.Types.CameraMode.Fly) {
				Device.Clear(BasicRuntime.Environments.Environment.ClearColor);
				environment.Render(camera, targetScreenshot);
			} else Device.Clear(environment.FogColor);

			if(delRenderPreColored != null) {
				_fxShader.CurrentTechnique = _fxShader.Techniques["LambertColored"];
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

			_fxShader.CurrentTechnique = _fxShader.Techniques["LambertTextured"];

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

			_fxShader.CurrentTechnique = _fxShader.Techniques["LambertColored"];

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

			_fxShader.CurrentTechnique = _fxShader.Techniques["LambertTextured"];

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

			delRenderAdditionals();

			// Moving the target off _targetScene before GetTexture lets its texture hold this
			// frame's lit image.
			Device.SetRenderTarget(0, targetScreenshot);
			var texture = _targetScene.GetTexture();

			_fxPost.Parameters["NormalDepthTexture"].SetValue(_targetNormal.GetTexture());
			_fxPost.Parameters["SketchJitter"].SetValue(_vecJitter);

			// Immediate mode sends each Draw to the device while the post pass is active, so the
			// post pixel shader processes the sprite. SpriteBlendMode.None makes the sprite
			// overwrite the target.
			_spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.SaveState);

			_fxPost.Begin();
			try {
				foreach(EffectPass pass in _fxPost.CurrentTechnique.Passes) {
					pass.Begin();
					try {
						_spriteBatch.Draw(texture, Vector2.Zero, Color.White);
						_spriteBatch.End();
					} finally {
						pass.End();
					}
				}
			} finally {
				_fxPost.End();
			}

			// X is random divided by 2^31, so a value of 1073741824 gives 0.5. Y scales the
			// absolute value of random times itself in the same way.
			var random = Math.Abs(GetCameraRandom(camera));

			_vecJitter.X = random / 2147483648f;
			_vecJitter.Y = (Math.Abs(random * random)) / 2147483648f;
		}
		#endregion
	}
}
