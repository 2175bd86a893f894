// Stand-in for XNA Framework 3.1's GraphicsResource: the base of buffers, textures and effects,
// which keep their data and draw nothing (see README).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class GraphicsResource : IDisposable
    {
        protected GraphicsResource(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public bool IsDisposed { get; private set; }
        public string Name { get; set; }
        public object Tag { get; set; }

        public event EventHandler Disposing;

        public void Dispose()
        {
            if (IsDisposed) return;
            Disposing?.Invoke(this, EventArgs.Empty);
            Dispose(true);
            IsDisposed = true;
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }

        protected void ThrowIfDisposed()
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
        }
    }
}
