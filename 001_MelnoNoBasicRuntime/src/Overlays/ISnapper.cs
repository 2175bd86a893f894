/*
 * Declares snapping that adjusts a ray's hit point and distance through ref parameters.
 */
using Shared.Classes;
using SlimMath;

namespace MelnoNo.BasicRuntime.Overlays
{
	public interface ISnapper
	{
		void SnapDistance( float snapPoint, float snapLine , Location locStart, Vector3 dir, ref Vector3 vecCollision, ref float fDistance);
	}

}
