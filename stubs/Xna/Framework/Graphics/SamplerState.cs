// Stand-in for XNA Framework 3.1's SamplerState: keeps the states set (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class SamplerState
    {
        internal SamplerState() { }

        public TextureAddressMode AddressU { get; set; } = TextureAddressMode.Wrap;
        public TextureAddressMode AddressV { get; set; } = TextureAddressMode.Wrap;
        public TextureFilter MagFilter { get; set; } = TextureFilter.Point;
        public TextureFilter MinFilter { get; set; } = TextureFilter.Point;
        public TextureFilter MipFilter { get; set; } = TextureFilter.None;
        public int MaxAnisotropy { get; set; } = 1;
    }
}
