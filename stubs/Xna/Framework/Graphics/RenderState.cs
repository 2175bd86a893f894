// Stand-in for XNA Framework 3.1's RenderState: keeps the states set, with Direct3D's defaults (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Setting these properties only stores the values, since nothing is rendered; in XNA they go
    /// to the device and change how it draws.
    /// </summary>
    public sealed class RenderState
    {
        internal RenderState() { }

        public bool AlphaBlendEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
        public CompareFunction AlphaFunction { get; set; } = CompareFunction.Always;
        public int ReferenceAlpha { get; set; }
        public Blend SourceBlend { get; set; } = Blend.One;
        public Blend DestinationBlend { get; set; } = Blend.Zero;
        public CullMode CullMode { get; set; } = CullMode.CullCounterClockwiseFace;
        public FillMode FillMode { get; set; } = FillMode.Solid;
        public bool DepthBufferEnable { get; set; } = true;
        public bool DepthBufferWriteEnable { get; set; } = true;
        public float DepthBias { get; set; }
        public bool FogEnable { get; set; }
        public Color FogColor { get; set; }
        public float FogDensity { get; set; } = 1f;
        public bool MultiSampleAntiAlias { get; set; } = true;
        public float PointSize { get; set; } = 1f;
    }
}
