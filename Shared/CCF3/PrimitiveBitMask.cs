using System;

namespace Shared.CCF3
{
    /// <summary>
    /// What a primitive of the geometry file holds: its primitive kind (triangle list, strip, fan,
    /// line strip, line list, points), its vertex attributes and how its texture is used.
    /// </summary>
    [Flags]
    public enum PrimitiveBitMask
    {
        Vertices = 1 << 0,
        TextureCoords = 1 << 1,
        TextureIndex = 1 << 2,
        TextureFromTile = 1 << 3,
        TextureHasTransparentParts = 1 << 4,
        TextureOnlyAlphaTest = 1 << 5,
        BoneIndezesAndWeights1 = 1 << 6,
        Triangle = 1 << 8,
        TriangleStrip = 1 << 9,
        TriangleFan = 1 << 10,
        LineStrip = 1 << 11,
        Line = 1 << 12,
        Point = 1 << 13
    }
}
