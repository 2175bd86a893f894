// Stand-in for XNA Framework 3.1's GraphicsAdapter: one adapter for the stand-in device, which draws
// nothing and accepts the formats it is asked about (see README).
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class GraphicsAdapter
    {
        private static readonly ReadOnlyCollection<GraphicsAdapter> s_adapters =
            new ReadOnlyCollection<GraphicsAdapter>(new[] { new GraphicsAdapter() });

        private GraphicsAdapter() { }

        public static ReadOnlyCollection<GraphicsAdapter> Adapters => s_adapters;
        public static GraphicsAdapter DefaultAdapter => s_adapters[0];

        public string Description => "XNA stand-in device (draws nothing)";

        public DisplayMode CurrentDisplayMode
        {
            get
            {
                // Uses the primary screen's bounds, or 1024×768 with no primary screen, with a
                // fixed Bgr32 format and 60 Hz; XNA reports the adapter's actual mode.
                System.Drawing.Rectangle bounds = Screen.PrimaryScreen != null ? Screen.PrimaryScreen.Bounds : new System.Drawing.Rectangle(0, 0, 1024, 768);
                return new DisplayMode(bounds.Width, bounds.Height, SurfaceFormat.Bgr32, 60);
            }
        }

        public GraphicsDeviceCapabilities GetCapabilities(DeviceType deviceType) => new GraphicsDeviceCapabilities();

        /// <summary>
        /// This and each format check below answer true whatever is asked; XNA asks Direct3D.
        /// </summary>
        public bool CheckDeviceType(DeviceType deviceType, SurfaceFormat displayFormat, SurfaceFormat backBufferFormat, bool isFullScreen) => true;

        public bool CheckDeviceFormat(DeviceType deviceType, SurfaceFormat adapterFormat, TextureUsage usage, QueryUsages queryUsages,
                                      ResourceType resourceType, DepthFormat checkFormat) => true;

        public bool CheckDeviceFormat(DeviceType deviceType, SurfaceFormat adapterFormat, TextureUsage usage, QueryUsages queryUsages,
                                      ResourceType resourceType, SurfaceFormat checkFormat) => true;

        public bool CheckDepthStencilMatch(DeviceType deviceType, SurfaceFormat adapterFormat, SurfaceFormat renderTargetFormat,
                                           DepthFormat depthStencilFormat) => true;

        public bool CheckDeviceMultiSampleType(DeviceType deviceType, SurfaceFormat surfaceFormat, bool isFullScreen, MultiSampleType sampleType)
            => CheckDeviceMultiSampleType(deviceType, surfaceFormat, isFullScreen, sampleType, out int _);

        /// <summary>Multisampling: none only (the stand-in draws no samples).</summary>
        public bool CheckDeviceMultiSampleType(DeviceType deviceType, SurfaceFormat surfaceFormat, bool isFullScreen,
                                               MultiSampleType sampleType, out int qualityLevels)
        {
            qualityLevels = sampleType == MultiSampleType.None ? 1 : 0;
            return sampleType == MultiSampleType.None;
        }
    }
}
