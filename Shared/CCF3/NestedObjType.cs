namespace Shared.CCF3
{
    /// <summary>
    /// Object kinds made of several ObjectTypeBits; terrain is the kind of the tiles (surface
    /// polygons).
    /// </summary>
    public enum NestedObjType : long
    {
        Terrain = ObjectTypeBits.Polygon | ObjectTypeBits.Surface
    }
}
