/*
 * Wraps a compiled shader loaded from Model.xnb and renders one frame into a given render target.
 * Each property setter writes its value straight into the shader parameter with the matching name.
 * The setters are write-only, so the shader itself holds this state, and whatever was set last
 * before Render is what the passes use. Render clears the target, draws textured geometry under
 * the ModelTextured technique, then colored geometry under ModelColored, and finally calls the
 * additionals delegate once the shader has ended.
 */
using System.Collections.Generic;
using MelnoNo.BasicRuntime.Effects;
using MelnoNo.BasicRuntime.Environments;
using MelnoNo.BasicRuntime.Loader;
using CityViewer.XML.Types;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Effect = MelnoNo.BasicRuntime.Effects.Effect;

namespace MelnoNo.BasicRuntime.Shadows
{
	public class ModelEffect : Effect
	{
		public override bool SupportsFog => true;

		protected internal override Color SpecularColor
		{
			// ToVector3 drops the alpha channel and scales each byte to 0..1; for example,
			// Color(255, 128, 0) becomes (1, about 0.502, 0).
			set => _fxShader.Parameters["SpecularColor"].SetValue(value.ToVector3());
		}

		protected internal override Color EmissiveColor
		{
			set => _fxShader.Parameters["EmissiveColor"].SetValue(value.ToVector3());
		}

		protected internal override Color DiffuseColor
		{
			set => _fxShader.Parameters["DiffuseColor"].SetValue(value.ToVector3());
		}

		protected internal override float SpecularPower
		{
			set => _fxShader.Parameters["SpecularPower"].SetValue(value);
		}

		protected internal override float Alpha
		{
			set => _fxShader.Parameters["Alpha"].SetValue(value);
		}

		protected internal override Color UntexturedColor
		{
			// Unlike the other colors, this one goes through ToVector4, so its alpha reaches the
			// shader as a fourth component.
			set => _fxShader.Parameters["UntexturedColor"].SetValue(value.ToVector4());
		}

		protected internal override Color AmbientLightColor
		{
			set => _fxShader.Parameters["AmbientLightColor"].SetValue(value.ToVector3());
		}

		protected internal override Color DirectionalLightDiffuseColor
		{
			set => _fxShader.Parameters["DirLightDiffuseColor"].SetValue(value.ToVector3());
		}

		protected internal override Color DirectionalLightSpecularColor
		{
			set => _fxShader.Parameters["DirLightSpecularColor"].SetValue(value.ToVector3());
		}

		protected internal override Color FogColor
		{
			set => _fxShader.Parameters["FogColor"].SetValue(value.ToVector3());
		}

		protected internal override Vector3 FogOptions
		{
			set => _fxShader.Parameters["FogOptions"].SetValue(value);
		}

		protected internal override Vector3 LightDirection
		{
			set => _fxShader.Parameters["DirLightDirection"].SetValue(value);
		}

		protected internal override Vector3 Position
		{
			set => _fxShader.Parameters["EyePosition"].SetValue(value);
		}

		protected internal override Matrix World
		{
			set
			{
				// The inverse below is computed from this same value, so World and WorldIT always
				// change together and never get out of step.
				_fxShader.Parameters["World"].SetValue(value);
				var worldIt = value;
				worldIt = Matrix.Invert(worldIt);
				_fxShader.Parameters["WorldIT"].SetValue(worldIt);
			}
		}

		protected internal override Vector3 HeadLightDirection
		{
			set => _fxShader.Parameters["HeadLightDirection"].SetValue(value);
		}

		protected internal override Color HeadLightDiffuseColor
		{
			set => _fxShader.Parameters["HeadLightDiffuseColor"].SetValue(value.ToVector3());
		}

		protected internal override Vector4 StereoMask
		{
			set => _fxShader.Parameters["StereoMask"].SetValue(value);
		}

		protected internal override Matrix ViewProjection
		{
			set => _fxShader.Parameters["ViewProjection"].SetValue(value);
		}

		/// <summary>
		/// This property and the three after it are internal, not overrides, so only code inside
		/// the assembly can set them; the base Effect type does not expose them.
		/// </summary>
		internal Vector2 RtDimensions
		{
			set => _fxShader.Parameters["RTDimensions"].SetValue(value);
		}

		internal Texture2D ShadowOcclusion
		{
			set => _fxShader.Parameters["ShadowOcclusion"].SetValue(value);
		}

		internal Color ShadowColor
		{
			set => _fxShader.Parameters["ShadowColor"].SetValue(value.ToVector3());
		}

		internal Vector3 ShadowOptions
		{
			set => _fxShader.Parameters["ShadowOptions"].SetValue(value);
		}

		internal ModelEffect() : base("ModelEffect")
		{
		}

		protected internal override void Load()
		{
			// Each string key used by the setters above has to name a parameter that exists in
			// this compiled shader.
			LoadShader("Model.xnb");
		}

		protected internal override void Render(BasicRuntime.ColoredRenderDelegate delRenderPreColored, BasicRuntime.TexturedRenderDelegate delRenderTextured, IDictionary<IndexBuffer, Pair<IList<AbstractRaster>>> dicRaster, BasicRuntime.ColoredRenderDelegate delRenderColored, BasicRuntime.ColoredRenderDelegate delRenderAdditionals, BasicRuntime.ColoredRenderDelegate delRenderOnTop, Environment environment, Camera camera, RenderTarget2D targetScreenshot)
		{
			// Zielbild eintragen
			Device.SetRenderTarget(0, targetScreenshot);
			// Löschen des ZBuffers und der Hintergrundfarbe
			if (camera.Mode == CameraMode.Orthogonal || camera.Mode == CameraMode.Isometric)
			{
				// For orthogonal and isometric cameras, the target is cleared to the static
				// Environment.ClearColor, and the environment then draws its background into it
				// before any model is drawn.
				Device.Clear(Environment.ClearColor);
				environment.Render(camera, targetScreenshot);
			}
			else
			{
				// For other camera modes, the background becomes the environment's fog color and
				// the environment itself is not rendered.
				Device.Clear(environment.FogColor);
			}

			_fxShader.CurrentTechnique = _fxShader.Techniques["ModelTextured"];
			// Each Begin is paired with an End inside finally, so an exception thrown by a render
			// delegate still ends the pass and the effect before it leaves this method.
			_fxShader.Begin();
			try
			{
				foreach (var pass in _fxShader.CurrentTechnique.Passes)
				{
					pass.Begin();
					try
					{
						// Model zeichnen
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

			// Colored geometry is drawn after the textured pass into the same target, so it is
			// depth-tested against the models already drawn.
			_fxShader.CurrentTechnique = _fxShader.Techniques["ModelColored"];
			_fxShader.Begin();
			try
			{
				foreach (var pass in _fxShader.CurrentTechnique.Passes)
				{
					pass.Begin();
					try
					{
						// Model zeichnen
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

			// This call runs after both techniques have ended, so whatever it draws does not use
			// this shader's passes.
			delRenderAdditionals();
		}
	}
}
