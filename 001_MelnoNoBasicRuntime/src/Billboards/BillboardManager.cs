/*
 * Owns the shared billboard effect and vertex declaration, and hands out one Billboard per texture
 * name from a dictionary cache. Render sets the camera-dependent effect parameters once, then
 * within each effect pass lets every billboard draw itself. It skips all of that setup when no
 * billboard has instances. Billboards unregister themselves through a disposal callback, except
 * while the manager itself is disposing and iterating the dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;

using _GLB = Microsoft.Xna.Framework.Graphics;
using _GEO = Microsoft.Xna.Framework;

using SlimMath;

using MelnoNo.BasicRuntime.Utils;

using _Sys = System;
using _SysIO = System.IO;

namespace MelnoNo.BasicRuntime.Billboards
{
	/// <summary>
	/// Packed sequentially, so the field offsets are 0, 12 and 20, matching the element offsets
	/// below; the second texture coordinate channel (usage index 1) carries the scaling.
	/// </summary>
	[_Sys.Runtime.InteropServices.StructLayout(_Sys.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
	public struct BillboardVertex
	{
		public static readonly int SizeInBytes = 36;

		public static readonly _GLB.VertexElement[] VertexElements = new _GLB.VertexElement[]
		                                       {
			                                       new _GLB.VertexElement(0, 0, _GLB.VertexElementFormat.Vector3, _GLB.VertexElementMethod.Default, _GLB.VertexElementUsage.Position,
			                                                              0),
			                                       new _GLB.VertexElement(0, 0 + 12, _GLB.VertexElementFormat.Vector2, _GLB.VertexElementMethod.Default,
			                                                              _GLB.VertexElementUsage.TextureCoordinate, 0), // texture coodinates
			                                       new _GLB.VertexElement(0, 0 + 8 + 12, _GLB.VertexElementFormat.Vector2, _GLB.VertexElementMethod.Default,
			                                                              _GLB.VertexElementUsage.TextureCoordinate, 1) // scaling
		                                       };

		public _GEO.Vector3 Position;
		public _GEO.Vector2 TexCoord;
		public _GEO.Vector2 Scaling;

		public BillboardVertex(_GEO.Vector3 vecPosition, _GEO.Vector2 vecTexCoord, _GEO.Vector2 vecScaling)
		{
			this.Position = vecPosition;
			this.TexCoord = vecTexCoord;
			this.Scaling = vecScaling;
		}
	}

	internal class BillboardManager
	{
		_GLB.Effect _fxBillboard;

		IDictionary<string, Billboard> _dicBillboards;

		_GLB.GraphicsDevice _dxDevice;

		_GLB.VertexDeclaration _declVertices;

		bool _bDisposing;

		/// <summary>
		/// Write-only; ignored once Dispose has released the effect.
		/// </summary>
		internal _GEO.Vector4 StereoMask 
		{
			set
			{
				lock (this)
				{
					if (_fxBillboard != null)
					{
						_fxBillboard.Parameters["xStereoMask"].SetValue(value);
					}
				}
			}
		}

		internal BillboardManager(_GLB.GraphicsDevice dxDevice)
		{
			_dxDevice = dxDevice;
			_bDisposing = false;

			_dicBillboards = new Dictionary<string, Billboard>();

			// Built from VertexPositionTexture's elements, the format Billboard writes its
			// vertices in.
			_declVertices = new _GLB.VertexDeclaration(dxDevice, _GLB.VertexPositionTexture.VertexElements);

			Type t = this.GetType();

			// Walks up to BillboardManager so the effect resource is looked up in this class's
			// assembly and namespace even for a subclass, giving
			// MelnoNo.BasicRuntime.Billboards.BillboardEffect.xnb.
			while(t != typeof(BillboardManager))
			{
				t = t.BaseType;
			}

			using (Stream stream = t.Assembly.GetManifestResourceStream(t.Namespace + ".BillboardEffect" + ".xnb"))
			{
				_fxBillboard = new _GLB.Effect(_dxDevice, stream, _GLB.CompilerOptions.None, null);
			}
		}

		/// <summary>
		/// Returns the cached billboard for this texture name, creating it on the first request.
		/// The stream is used only at creation, and null is returned after Dispose.
		/// </summary>
		internal Billboard GetBillboard(string strTexture, _Sys.IO.Stream streamTexture)
		{
			lock (this)
			{
				if (_dicBillboards != null)
				{
					if (_dicBillboards.ContainsKey(strTexture))
					{
						return _dicBillboards[strTexture];
					}
					var bb = new Billboard(_dxDevice, strTexture, streamTexture, OnBillboardDisposed);
					_dicBillboards.Add(strTexture, bb);
					return bb;
				}
			}
			return null;
		}

		/// <summary>
		/// Only forgets the billboard; it is not disposed here.
		/// </summary>
		internal void RemoveBillboard(Billboard bb)
		{
			lock (this)
			{
				if (_dicBillboards != null)
				{
					_dicBillboards.Remove(bb.Name);
				}
			}
		}

		private void OnBillboardDisposed(object sender, EventArgs e)
		{
			lock (this)
			{
				// Dispose enumerates the dictionary while disposing each billboard, and removing
				// entries during that enumeration would throw, so callbacks are ignored then; the
				// lock is reentrant, so a callback on the same thread does not block.
				if (_bDisposing)
				{
					return;
				}
				var bb = (Billboard)sender;
				if (_dicBillboards.ContainsKey(bb.Name))
				{
					_dicBillboards.Remove(bb.Name);
				}
			}
		}

		internal void Dispose()
		{
			lock (this)
			{
				// Set first so the billboard callbacks triggered below leave the dictionary alone.
				_bDisposing = true;

				if (_declVertices != null)
				{
					_declVertices.Dispose();
					_declVertices = null;
				}
				if (_dicBillboards != null)
				{
					foreach (Billboard bb in _dicBillboards.Values)
					{
						bb.Dispose();
					}
					_dicBillboards.Clear();
					_dicBillboards = null;
				}
				if (_fxBillboard != null)
				{
					_fxBillboard.Dispose();
					_fxBillboard = null;
				}
				_dxDevice = null;
			}
		}

		internal void Render(Camera cam)
		{
			// Cheap exit without locking once the manager has been disposed.
			if (_declVertices == null)
			{
				return;
			}
			lock (this)
			{
				if (_dicBillboards != null && _dicBillboards.Count > 0)
				{
					// Are there any instances at all?
					bool bHasRealBillboards = false;
					foreach (Billboard bb in _dicBillboards.Values)
					{
						if (bb.HasInstances)
						{
							bHasRealBillboards = true;
							break;
						}
					}
					if (!bHasRealBillboards)
					{
						return;
					}
					// There are instances: Enable billboard rendering
					_dxDevice.VertexDeclaration = _declVertices;
					// Camera state is set once for all billboards; each billboard only adds its
					// own scaling and texture.
					_fxBillboard.CurrentTechnique = _fxBillboard.Techniques["SpheBillboard"];
					_fxBillboard.Parameters["xWorld"].SetValue(_GEO.Matrix.Identity);
					_fxBillboard.Parameters["xProjection"].SetValue(cam.Projection);
					_fxBillboard.Parameters["xView"].SetValue(cam.View);
					_fxBillboard.Parameters["xCamPos"].SetValue(SlimToXna.V(cam.PositionVector));
					_fxBillboard.Parameters["xCamUp"].SetValue(SlimToXna.V(cam.Up));
					// Effect Begin/End and per-pass Begin/End are paired in finally blocks, so the
					// effect is closed even if a billboard draw throws.
					try
					{
						_fxBillboard.Begin();

						foreach (_GLB.EffectPass pass in _fxBillboard.CurrentTechnique.Passes)
						{
							try
							{
								pass.Begin();

								foreach (Billboard bb in _dicBillboards.Values)
								{
									bb.Render(_dxDevice, _fxBillboard);
								}
							}
							finally
							{
								pass.End();
							}
						}
					}
					finally
					{
						_fxBillboard.End();
					}
				}
			}
		}
	}
}
