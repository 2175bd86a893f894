// Stand-in for XNA Framework 3.1's PresentationParameters (see README).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; } = SurfaceFormat.Color;
        public int BackBufferCount { get; set; } = 1;
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
        public bool IsFullScreen { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public DepthFormat AutoDepthStencilFormat { get; set; } = DepthFormat.Depth24;
        public SwapEffect SwapEffect { get; set; }
        public PresentInterval PresentationInterval { get; set; }
        public PresentOptions PresentOptions { get; set; }
        public int FullScreenRefreshRateInHz { get; set; }

        public PresentationParameters Clone() => (PresentationParameters)MemberwiseClone();
    }
}
