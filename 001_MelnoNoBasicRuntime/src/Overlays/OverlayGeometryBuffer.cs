/*
 * Holds the graphics resources and counts for one overlay's geometry, and pairs lazy load and
 * unload delegates with a manager. A buffer records its vertex type and counts with an identity
 * transform, offers a monitor lock, and on disposal releases its resources and zeroes its counts.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using static MelnoNo.BasicRuntime.Overlays.OverlayPrototype;
using Shared.Classes;

namespace MelnoNo.BasicRuntime.Overlays
{
	public class OverlayGeometryBuffer : IDisposable
	{
		/// <summary>
		/// Buffer ids by use; imported geometry lives in the NORMAL buffer.
		/// </summary>
		public enum UsageMapping
		{
			NORMAL = 0
		}

		internal Matrix Transformation { get; set; }
		public IdxBuf Id { get; internal set; }
		#region Graphica related
		public VertexDeclaration VertexDeclaration { get; set; }
		public IndexBuffer Indices { get; set; }
		public VertexBuffer Vertices { get; set; }

		internal bool BufferIsWritable { get; set; }
		#endregion
		public Type VertexBufferType { get; private set; }
		public int VertexCount { get; private set; }
		public int IndexCount { get; private set; }
		/// <summary>
		/// Chains to the internal constructor, so the counts and identity transform are set before
		/// Id is assigned.
		/// </summary>
		public OverlayGeometryBuffer(IdxBuf id, Type type, int vertexCount, int indexcount) :
			this(type, vertexCount, indexcount)
		{
			this.Id = id;
		}
		internal OverlayGeometryBuffer(Type type, int iVertexCount, int iIndexCount)
		{
			this.VertexBufferType = type;
			this.VertexCount = iVertexCount;
			this.IndexCount = iIndexCount;
			this.Transformation = Matrix.Identity;
		}
		/// <summary>
		/// Lock and Unlock must be paired on the same thread, because Monitor.Exit throws if the
		/// caller does not hold the lock.
		/// </summary>
		internal void Lock() { System.Threading.Monitor.Enter(this); }
		internal void Unlock() { System.Threading.Monitor.Exit(this); }

		/// <summary>
		/// Releases resources belonging to this object.
		/// </summary>
		public void Dispose()
		{
			// Each resource is set to null after disposal, so a second Dispose call skips objects
			// that are already released.
			if (Indices != null)
			{
				Indices.Dispose();
				Indices = null;
			}
			if (Vertices != null)
			{
				Vertices.Dispose();
				Vertices = null;
			}
			if (VertexDeclaration != null)
			{
				VertexDeclaration.Dispose();
				VertexDeclaration = null;
			}
			VertexBufferType = null;
			VertexCount = IndexCount = 0;
		}
	}

	internal class LazyParam : Pair<LoadLazy, UnloadLazy>
	{
		public readonly ILazyManager _Manager;
		public LazyParam(ILazyManager manager, LoadLazy delLoad, UnloadLazy delUnload): base(delLoad, delUnload)
		{
			_Manager = manager;
		}
	}
}
