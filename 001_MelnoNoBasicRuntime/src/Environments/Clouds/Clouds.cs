/*
 * Draws a camera-centred sky dome textured with an embedded cloud map, as one selectable
 * environment. Load builds the effect and texture from resources embedded next to the Clouds type,
 * binds the texture and attaches a clone of the effect to the dome model. RenderEnvironment sets
 * culling, turns off depth testing and draws the dome around the camera. Close releases the effect
 * and texture. The base class Render saves and restores the render states changed here.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using MelnoNo.BasicRuntime.Content;
using MelnoNo.BasicRuntime.Properties;
using MelnoNo.BasicRuntime.Utils;
using log4net;
using x = Microsoft.Xna.Framework;

namespace MelnoNo.BasicRuntime.Environments.Clouds
{
	public class Clouds : Environment
	{
		#region Fields

		private Texture2D _texClouds;
		private Effect _fxEffect = null;
		private Model _modelDome;

		#endregion
		#region Properties

		/// <summary>
		/// Returns false, so callers can tell this environment does not use the CloudCover value.
		/// </summary>
		public override bool SupportsCloudCover { get { return false; } }

		#endregion
		#region Constructors

		internal Clouds(EnvironmentManager manager, GraphicsDevice dxDevice, ContentManager contentManager)
			: base(manager, dxDevice, contentManager, Resources.strEnvironmentClouds)
		{
		}

		#endregion
		#region Public Methods

		protected internal override void Load()
		{
			// Walks up from the runtime type to Clouds, so resource names use the namespace and
			// assembly of Clouds even when the instance is a derived type.
			Type t = GetType();
			while (t != typeof(Clouds))
			{
				t = t.BaseType;
			}

			using (Stream stream = t.Assembly.GetManifestResourceStream(t.Namespace + ".Effects.SkyDomeEffect.xnb"))
			{
				this._fxEffect = new Effect(_dxDevice, stream, CompilerOptions.None, null);
			}

			String resourceName = t.Namespace + ".Textures.cloudMap.jpg";
			using (Stream stream = t.Assembly.GetManifestResourceStream(resourceName))
			{
				_texClouds = BasicRuntime.FromFile(_dxDevice, stream);
			}

			// The texture is bound before the effect is cloned onto the dome's first mesh part
			// below.
			this._fxEffect.Parameters["Texture"].SetValue(_texClouds);

			this._modelDome = this._contentManager.Load<Model>("Sky\\SkyDome");
			this._modelDome.Meshes[0].MeshParts[0].Effect = this._fxEffect.Clone(this._dxDevice);
		}

		protected internal override void Close()
		{
			base.Close();

			try
			{
				if (_fxEffect != null)
				{
					_fxEffect.Dispose();
					_fxEffect = null;
				}
			}
			catch (Exception e)
			{
				LogManager.GetLogger(GetType()).Warn(null, e);
			}
			try
			{
				if (_texClouds != null)
				{
					_texClouds.Dispose();
					_texClouds = null;
				}
			}
			catch (Exception e)
			{
				LogManager.GetLogger(GetType()).Warn(null, e);
			}
			// The model came from the content manager, so only the reference is dropped here.
			_modelDome = null;
		}

		#endregion
		#region Private Methods

		protected override void RenderEnvironment(Camera cam, RenderTarget2D targetScreenshot)
		{
			// Back face culling
			if (_dxDevice.RenderState.FillMode != FillMode.Solid)
				_dxDevice.RenderState.FillMode = FillMode.Solid;
			if (_dxDevice.RenderState.CullMode != CullMode.CullCounterClockwiseFace)
				_dxDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

			// Disable z buffer check

			if (_dxDevice.RenderState.DepthBufferEnable)
				_dxDevice.RenderState.DepthBufferEnable = false;
			// With depth writes also off, geometry drawn after the dome is never hidden by it.
			if (_dxDevice.RenderState.DepthBufferWriteEnable)
				_dxDevice.RenderState.DepthBufferWriteEnable = false;

			Matrix[] boneTransforms = new Matrix[_modelDome.Bones.Count];
			_modelDome.CopyAbsoluteBoneTransformsTo(boneTransforms);

			// Shifts the dome down 0.1 model units, scales it by 100 (so the shift becomes 10) and
			// centres it on the camera; a vertex at the model origin lands 10 units below the
			// camera. In a Z-up world the dome is first rotated 90 degrees about X, which turns
			// model +Y into +Z.
			Matrix matMoveDir;
			if (Shared.Classes.Location.UpAxis == CoordinateSystemAxis.Y)
				matMoveDir = Matrix.CreateTranslation(0, -0.1f, 0) * Matrix.CreateScale(100) * Matrix.CreateTranslation(cam.PositionVector.V());
			else
			{
				matMoveDir = x.Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), (float)(Math.PI / 2.0f));
				matMoveDir = Matrix.Multiply(matMoveDir, Matrix.CreateTranslation(0, 0, -0.1f) * Matrix.CreateScale(100) * Matrix.CreateTranslation(cam.PositionVector.V()));
			}

			// Draw clouds and sky model
			foreach (ModelMesh mesh in _modelDome.Meshes)
			{
				foreach (Effect currentEffect in mesh.Effects)
				{
					// Get current transform matrix
					var mWorld = boneTransforms[mesh.ParentBone.Index] * matMoveDir;

					currentEffect.CurrentTechnique = currentEffect.Techniques["SkyDome"];

					currentEffect.Parameters["World"].SetValue(mWorld);
					currentEffect.Parameters["View"].SetValue(cam.View);
					currentEffect.Parameters["Projection"].SetValue(cam.Projection);
				}

				mesh.Draw();
			}
		}

		#endregion
	}
}
