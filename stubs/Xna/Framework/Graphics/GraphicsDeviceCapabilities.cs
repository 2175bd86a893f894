// Stand-in for XNA Framework 3.1's GraphicsDeviceCapabilities: the stand-in device draws nothing and
// so reports a shader model 3 device with the usual filters (see README).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class GraphicsDeviceCapabilities
    {
        internal GraphicsDeviceCapabilities() { }

        /// <summary>
        /// Fixed values whatever the adapter or device type; XNA reports what the hardware
        /// supports.
        /// </summary>
        public int AdapterOrdinalInGroup => 0;
        public ShaderProfile MaxPixelShaderProfile => ShaderProfile.PS_3_0;
        public ShaderProfile MaxVertexShaderProfile => ShaderProfile.VS_3_0;
        public Version PixelShaderVersion => new Version(3, 0);
        public Version VertexShaderVersion => new Version(3, 0);
        public int MaxTextureWidth => 8192;
        public int MaxTextureHeight => 8192;
        public int MaxAnisotropy => 16;
        public int MaxStreamStride => 508;
        public DeviceCaps DeviceCapabilities => new DeviceCaps();
        public FilterCaps TextureFilterCapabilities => new FilterCaps();
        public RasterCaps RasterCapabilities => new RasterCaps();
        public TextureCaps TextureCapabilities => new TextureCaps();

        /// <summary>
        /// Each caps struct here has only a few of XNA's flags, all fixed.
        /// </summary>
        public struct DeviceCaps
        {
            public bool SupportsHardwareTransformAndLight => true;
            public bool SupportsDrawPrimitivesTransformedVertex => true;
        }

        public struct FilterCaps
        {
            public bool SupportsMagnifyAnisotropic => true;
            public bool SupportsMagnifyLinear => true;
            public bool SupportsMagnifyPoint => true;
            public bool SupportsMagnifyGaussianQuad => false;
            public bool SupportsMagnifyPyramidalQuad => false;
            public bool SupportsMinifyAnisotropic => true;
            public bool SupportsMinifyLinear => true;
            public bool SupportsMinifyPoint => true;
            public bool SupportsMinifyGaussianQuad => false;
            public bool SupportsMinifyPyramidalQuad => false;
            public bool SupportsMipMapLinear => true;
            public bool SupportsMipMapPoint => true;
        }

        public struct RasterCaps
        {
            public bool SupportsFogVertex => true;
        }

        public struct TextureCaps
        {
            public bool RequiresPower2 => false;
            public bool RequiresSquareOnly => false;
        }
    }
}
