// Stand-in for XNA Framework 3.1's GraphicsDevice: a device that keeps its states, buffers, textures
// and render targets and draws nothing (see README).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class GraphicsDevice : IDisposable
    {
        private PresentationParameters _presentationParameters;

        /// <summary>
        /// The window handle is ignored and no device is made; only the adapter's capabilities, new
        /// state collections and the presentation parameters are kept.
        /// </summary>
        public GraphicsDevice(GraphicsAdapter adapter, DeviceType deviceType, IntPtr renderWindowHandle, PresentationParameters presentationParameters)
        {
            if (adapter == null) throw new ArgumentNullException(nameof(adapter));
            if (presentationParameters == null) throw new ArgumentNullException(nameof(presentationParameters));
            CreationParameters = new GraphicsDeviceCreationParameters(adapter, deviceType);
            GraphicsDeviceCapabilities = adapter.GetCapabilities(deviceType);
            RenderState = new RenderState();
            SamplerStates = new SamplerStateCollection();
            Textures = new TextureCollection();
            Vertices = new VertexStreamCollection();
            ApplyPresentationParameters(presentationParameters);
        }

        private void ApplyPresentationParameters(PresentationParameters presentationParameters)
        {
            _presentationParameters = presentationParameters.Clone();
            int width = Math.Max(1, presentationParameters.BackBufferWidth);
            int height = Math.Max(1, presentationParameters.BackBufferHeight);
            Viewport = new Viewport { X = 0, Y = 0, Width = width, Height = height, MinDepth = 0f, MaxDepth = 1f };
            DepthStencilBuffer = presentationParameters.EnableAutoDepthStencil
                ? new DepthStencilBuffer(this, width, height, presentationParameters.AutoDepthStencilFormat,
                                         presentationParameters.MultiSampleType, presentationParameters.MultiSampleQuality)
                : null;
        }

        public GraphicsDeviceCreationParameters CreationParameters { get; private set; }
        public GraphicsDeviceCapabilities GraphicsDeviceCapabilities { get; private set; }
        /// <summary>
        /// Lost only after Dispose, else Normal; NotReset never occurs and DeviceLost is never
        /// raised, unlike a real device that can be lost.
        /// </summary>
        public GraphicsDeviceStatus GraphicsDeviceStatus => IsDisposed ? GraphicsDeviceStatus.Lost : GraphicsDeviceStatus.Normal;
        public PresentationParameters PresentationParameters => _presentationParameters;
        public RenderState RenderState { get; private set; }
        public SamplerStateCollection SamplerStates { get; private set; }
        public TextureCollection Textures { get; private set; }
        public VertexStreamCollection Vertices { get; private set; }
        public IndexBuffer Indices { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public Viewport Viewport { get; set; }
        public DepthStencilBuffer DepthStencilBuffer { get; set; }
        public bool IsDisposed { get; private set; }

        public event EventHandler DeviceLost;
        public event EventHandler DeviceReset;
        public event EventHandler DeviceResetting;
        public event EventHandler Disposing;

        /// <summary>
        /// Only index 0 has an effect, and only on the viewport; the target itself is not kept,
        /// while XNA binds it for drawing.
        /// </summary>
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            if (renderTargetIndex == 0)
            {
                int width = renderTarget != null ? renderTarget.Width : Math.Max(1, _presentationParameters.BackBufferWidth);
                int height = renderTarget != null ? renderTarget.Height : Math.Max(1, _presentationParameters.BackBufferHeight);
                Viewport = new Viewport { X = 0, Y = 0, Width = width, Height = height, MinDepth = 0f, MaxDepth = 1f };
            }
        }

        public void Clear(Color color) { CheckUsable(); }
        public void Clear(ClearOptions options, Color color, float depth, int stencil) { CheckUsable(); }
        public void Clear(ClearOptions options, Vector4 color, float depth, int stencil) { CheckUsable(); }

        /// <summary>
        /// Draw calls check only for disposal and draw nothing; XNA also checks arguments and the
        /// bound vertex declaration.
        /// </summary>
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { CheckUsable(); }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices,
                                          int startIndex, int primitiveCount)
        {
            CheckUsable();
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
        {
            CheckUsable();
        }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices,
                                                 short[] indexData, int indexOffset, int primitiveCount) where T : struct
        {
            CheckUsable();
        }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices,
                                                 int[] indexData, int indexOffset, int primitiveCount) where T : struct
        {
            CheckUsable();
        }

        public void Present() { CheckUsable(); }

        public void Reset() => Reset(_presentationParameters);

        public void Reset(PresentationParameters presentationParameters)
        {
            CheckUsable();
            DeviceResetting?.Invoke(this, EventArgs.Empty);
            ApplyPresentationParameters(presentationParameters);
            DeviceReset?.Invoke(this, EventArgs.Empty);
        }

        public void EvictManagedResources() { }

        private void CheckUsable()
        {
            if (IsDisposed) throw new ObjectDisposedException(nameof(GraphicsDevice));
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            Disposing?.Invoke(this, EventArgs.Empty);
            IsDisposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
