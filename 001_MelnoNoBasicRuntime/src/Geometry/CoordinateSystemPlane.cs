using SlimMath;

namespace MelnoNo.BasicRuntime.Geometry
{
	/// <summary>
	/// Explicit values keep the numbering stable if the members are reordered.
	/// </summary>
	public enum CoordinateSystemPlane
	{
		XZ = 0,
		XY = 1, 
		YZ = 2,
		// the name that the desktop runtime's feature layers use
		XY_PLANE = XY
	}
}
