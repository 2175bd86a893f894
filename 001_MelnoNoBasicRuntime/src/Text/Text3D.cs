/*
 * Turns a string into a flat mesh of textured quads, one per character, sized so that one line is
 * one unit high. It draws that mesh either placed in a 3D scene or mapped to a pixel rectangle. A
 * first pass over the glyph texture rectangles measures the text, and a second pass writes six
 * vertices per character. The GPU buffer sits in a reference-counted holder that clones share, and
 * only the last release frees it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelnoNo.BasicRuntime.Utils;
using Shared.Classes;
using Effect = MelnoNo.BasicRuntime.Effects.Effect;

namespace MelnoNo.BasicRuntime.Text
{
	public class Text3D : IDisposable
	{
		private Text3DGroup _manager;
		private VertexBufferRefCount _vb;
		internal int StartVertex;
		internal int PrimitiveCount;
		internal int NumVertices;
		public string Text { get; private set; }

		public bool Visible { get; set; }
		public bool RenderIn3D { get; set; }

		/// <summary>
		/// Build sets these: the mesh size in model units, the widest line in texture units
		/// (Width_U), and the glyph v span (Height_V).
		/// </summary>
		public float Width_m { get; private set; }
		public float Height_m { get; private set; }
		public float Width_U { get; private set; }
		public float Height_V { get; private set; }

		private Location _position;
		public Location Position
		{
			get => _position; set
			{
				_position = value;
				// Only the translation of World is used: Render3D copies its three components into
				// the matrix it receives.
				World = Matrix.CreateTranslation(this.Position.Model.V());
			}
		}
		private Matrix World;

		internal Text3D(Text3D clone, bool renderIn3D)
		{
			Visible = true;
			RenderIn3D = renderIn3D;

			this._manager = clone._manager;
			this.Text = clone.Text;
			this.NumVertices = clone.NumVertices;
			this.PrimitiveCount = clone.PrimitiveCount;
			this.StartVertex = clone.StartVertex;

			Width_U = clone.Width_U;
			Height_V = clone.Height_V;
			Height_m = clone.Height_m;
			Width_m = clone.Width_m;
			// The count is raised under the shared holder's lock, the same lock its Dispose takes,
			// so a clone of a label that is disposed, or whose last owner has freed the buffer, is
			// refused instead of sharing it.
			var vbShared = clone._vb;
			if (vbShared == null)
				throw new ObjectDisposedException(nameof(Text3D));
			lock (vbShared)
			{
				if (vbShared._iRefCount == 0)
					throw new ObjectDisposedException(nameof(Text3D));
				vbShared._iRefCount++;
			}
			this._vb = vbShared;
		}
		internal Text3D(Text3DGroup manager, string text, GraphicsDevice device, System.Collections.Generic.Dictionary<string, float[]> coords, bool renderIn3D)
		{
			Visible = true;
			RenderIn3D = renderIn3D;

			this._manager = manager;
			this.Text = text;
			VertexBuffer vb;
			Build(this.Text, device, coords, out vb, out NumVertices, out PrimitiveCount, out StartVertex);
			_vb = new VertexBufferRefCount();
			_vb._vb = vb;
			_vb._iRefCount = 1;
		}

		internal void Build(string text, GraphicsDevice device, System.Collections.Generic.Dictionary<string, float[]> coords, out VertexBuffer vb, out int numvertices, out int primitivecount, out int startVertex)
		{
			numvertices = primitivecount = 0;
			startVertex = 0;
			vb = null;
			// Text that is empty or holds only spaces and newlines gets no buffer and zero counts.
			if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(text.Trim(new[] { '\n', ' ' })))
				return;//nothing to render
			//3 verticies per triangle, 2 triangles per glyph, so 6 verticies per glyph
			numvertices = 6 * text.Length;
			vb = new VertexBuffer(device, typeof(VertexPositionNormalTexture), numvertices, BufferUsage.None);
			VertexTextureNormalPosition[] vbarr;
			Build(text, numvertices, coords, out primitivecount, out vbarr);
			vb.SetData(vbarr);
		}

		/// <summary>
		/// Every character reserves six vertex slots, newlines included. Newline slots are left
		/// unwritten but still count toward primitivecount.
		/// </summary>
		internal void Build(string text, int numvertices, System.Collections.Generic.Dictionary<string, float[]> coords, out int primitivecount, out VertexTextureNormalPosition[] arrVb)
		{
			primitivecount = 0;
			arrVb = new VertexTextureNormalPosition[numvertices];
			var arrTextCoords = new float[text.Length][];
			//find the maximum u
			Width_U = 0;
			float thisCharWidth = 0;
			Height_V = 0;
			int iLines = 1;
			for (var i = 0; i < text.Length; i++)
			{
				if (text[i] == '\n')
				{//new line
					thisCharWidth = 0;
					iLines++;
					continue;
				}
				var ch = new string(text[i], 1);
				float[] coord;
				if (!coords.TryGetValue(ch, out coord))
					coord = coords[String.Empty];//unmappable character
				var minx = coord[0];//input order is always: x,y,x2,y2
				var miny = coord[1];
				var maxx = coord[2];
				var maxy = coord[3];
				arrTextCoords[i] = coord;

				var width = maxx - minx;

				// thisCharWidth is the running width of the current line and resets at each
				// newline, so Width_U ends as the widest line.
				thisCharWidth += width;

				Width_U = System.Math.Max(Width_U, thisCharWidth);
				// Each glyph overwrites Height_V, so all glyphs are taken to share one v span.
				Height_V = maxy - miny;
			}
			Height_m = 1;
			// Applies the texture aspect ratio: with Width_U 0.5 and Height_V 0.1, Width_m is 5
			// for a height of 1.
			Width_m = Width_U / Height_V * Height_m;

			var x = -Width_m / 2;
			var y = 0f;
			// Centers the block vertically. For 3 lines, y starts at 3/2 - 1/2 = 1, so the line
			// centers are 1, 0 and -1.
			if (iLines > 1)
			{
				var width = iLines * Height_m;
				y += width / 2;
				y -= Height_m / 2;
			}

			primitivecount = 2 * text.Length;
			var fixedZ = 0f;

			for (var i = 0; i < text.Length; i++)
			{
				if (text[i] == '\n')
				{//new line
					y -= Height_m;
					x = -Width_m / 2;
					continue;
				}
				var minx = arrTextCoords[i][0];//input order is always: x,y,x2,y2
				var miny = arrTextCoords[i][1];
				var maxx = arrTextCoords[i][2];
				var maxy = arrTextCoords[i][3];

				var topLeftPoint = new Vector3(x, y + (Height_m / 2), fixedZ);
				var bottomLeftPoint = new Vector3(x, y - (Height_m / 2), fixedZ);

				var charWidth = maxx - minx;
				// A glyph advances by charWidth / Height_V, which keeps its texture aspect. Each
				// line restarts at -Width_m/2, so shorter lines are left-aligned.
				var relativeCharWidth = charWidth / Width_U;
				x += Width_m * relativeCharWidth;

				var topRightPoint = new Vector3(x, y + Height_m / 2, fixedZ);
				var bottomRightPoint = new Vector3(x, y - Height_m / 2, fixedZ);

				var normalOrigin = new Vector3(0f, 0f, 1f);

				var topLeftUV = new Vector2(minx, miny);
				var bottomLeftUV = new Vector2(minx, maxy);
				var topRightUV = new Vector2(maxx, miny);
				var bottomRightUV = new Vector2(maxx, maxy);

				var a = new VertexTextureNormalPosition(topLeftUV, normalOrigin, topLeftPoint);
				var b = new VertexTextureNormalPosition(bottomLeftUV, normalOrigin, bottomLeftPoint);
				var c = new VertexTextureNormalPosition(bottomRightUV, normalOrigin, bottomRightPoint);
				var d = new VertexTextureNormalPosition(topLeftUV, normalOrigin, topLeftPoint);
				var e = new VertexTextureNormalPosition(bottomRightUV, normalOrigin, bottomRightPoint);
				var f = new VertexTextureNormalPosition(topRightUV, normalOrigin, topRightPoint);

				// Each glyph is two triangles, top-left/bottom-left/bottom-right and
				// top-left/bottom-right/top-right, stored at slot i*6.
				arrVb[i * 6 + 0] = a;
				arrVb[i * 6 + 1] = b;
				arrVb[i * 6 + 2] = c;
				arrVb[i * 6 + 3] = d;
				arrVb[i * 6 + 4] = e;
				arrVb[i * 6 + 5] = f;
			}
		}

		/// <summary>
		/// Keeps the rotation part of V and replaces its translation row with the label's position.
		/// Because V is passed by ref, the caller's matrix changes too.
		/// </summary>
		internal void Render3D(GraphicsDevice device, int vertexStrideSize, Effect effect, ref Matrix V)
		{
			V.M41 = World.M41;
			V.M42 = World.M42;
			V.M43 = World.M43;
			effect.World = V;
			device.Vertices[0].SetSource(_vb._vb, 0, vertexStrideSize);
			effect.CommitChanges();
			device.DrawPrimitives(PrimitiveType.TriangleList, StartVertex, PrimitiveCount);
		}
		internal void Render2D(GraphicsDevice device, int vertexStrideSize, Effect effect, float pxX, float pxY, float pxWidth, float pxHeight)
		{
			var hw = Width_m / 2;
			var hh = Height_m / 2;
			var z = 0f;
			var scaleX = pxWidth / Width_m;
			var scaleY = pxHeight / Height_m;
			var w = Matrix.Identity;
			// Row-vector matrices apply left to right: flip Y, shift the top-left corner to the
			// origin, scale to pixels, then move to (pxX, pxY). For one line with Width_m 4 and
			// pxWidth 200, x goes from -2..2 to 0..4 to 0..200.
			w.M22 = -1;
			w *= Matrix.CreateTranslation(hw, hh, z);
			w *= Matrix.CreateScale(scaleX, scaleY, 1);
			w *= Matrix.CreateTranslation(pxX, pxY, 0);
			effect.World = w;
			device.Vertices[0].SetSource(_vb._vb, 0, vertexStrideSize);
			effect.CommitChanges();
			device.DrawPrimitives(PrimitiveType.TriangleList, StartVertex, PrimitiveCount);
		}

		public object Tag { get; set; }

		internal bool m_bCulledVisible = false;

		/// <summary>
		/// The _manager check makes a second call do nothing. Disposed is raised while Text is
		/// still set, so the group can find this entry.
		/// </summary>
		public void Dispose()
		{
			if (_manager != null)
			{
				if (_vb != null)
					_vb.Dispose();
				_vb = null;

				Disposed?.Invoke(this, EventArgs.Empty);
				_manager = null;
			}
		}

		internal event EventHandler Disposed;

		private class VertexBufferRefCount
		{
			public VertexBuffer _vb;
			public int _iRefCount;

			public void Dispose()
			{
				lock (this)
				{
					// Only the release that brings the count to zero frees the buffer. After that,
					// the clone constructor refuses this holder.
					if (--_iRefCount == 0 && _vb != null)
					{
						_vb.Dispose();
						_vb = null;
					}
				}
			}
		}
	}
}
