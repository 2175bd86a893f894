// Stand-in for XNA Framework 3.1's RenderTarget2D: nothing is drawn into it, so its texture holds
// what was last set into it (cleared: zeros) (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public class RenderTarget2D : RenderTarget
    {
        private Texture2D _texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : this(graphicsDevice, width, height, numberLevels, format, MultiSampleType.None, 0, RenderTargetUsage.DiscardContents) { }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, RenderTargetUsage usage)
            : this(graphicsDevice, width, height, numberLevels, format, MultiSampleType.None, 0, usage) { }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format,
                              MultiSampleType multiSampleType, int multiSampleQuality)
            : this(graphicsDevice, width, height, numberLevels, format, multiSampleType, multiSampleQuality, RenderTargetUsage.DiscardContents) { }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format,
                              MultiSampleType multiSampleType, int multiSampleQuality, RenderTargetUsage usage)
            : base(graphicsDevice, width, height, format, multiSampleType, multiSampleQuality, usage)
        {
            // A numberLevels of 0 is accepted and passed on unused here, whereas XNA's
            // RenderTarget2D builds a full mip chain from it.
            _texture = new Texture2D(graphicsDevice, width, height, numberLevels, TextureUsage.None, format);
        }

        /// <summary>The texture holding the target's pixels.</summary>
        public Texture2D GetTexture()
        {
            ThrowIfDisposed();
            return _texture;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _texture.Dispose();
        }
    }
}
