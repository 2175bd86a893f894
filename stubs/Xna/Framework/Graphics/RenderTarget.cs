// Stand-in for XNA Framework 3.1's RenderTarget: a surface that keeps its size and format (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class RenderTarget : GraphicsResource
    {
        protected RenderTarget(GraphicsDevice graphicsDevice, int width, int height, SurfaceFormat format,
                               MultiSampleType multiSampleType, int multiSampleQuality, RenderTargetUsage usage)
            : base(graphicsDevice)
        {
            Width = width;
            Height = height;
            Format = format;
            MultiSampleType = multiSampleType;
            MultiSampleQuality = multiSampleQuality;
            RenderTargetUsage = usage;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public SurfaceFormat Format { get; private set; }
        public MultiSampleType MultiSampleType { get; private set; }
        public int MultiSampleQuality { get; private set; }
        public RenderTargetUsage RenderTargetUsage { get; private set; }
    }
}
