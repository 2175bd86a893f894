using System;

using Shared.Classes;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.CCF;
using SlimMath;
using Microsoft.Xna.Framework;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Vector3 = SlimMath.Vector3;

namespace MelnoNo.BasicRuntime.Overlays
{
	/// <summary>
	/// A sphere that is capable of LOD-ing itself.
	/// </summary>
	public class SphereOverlay : Overlay
	{
		/// <summary>
		/// the camera distance after scaling is considered, updated on camera change
		/// </summary>
		private float _fScaledCameraDistance;

		internal SphereOverlay(string strName, IOverlayGridManager overlayManager, OverlayPrototype prototype, EventHandler evDisposed, OverlayKind kind)
			: base(strName, overlayManager, prototype, evDisposed, kind)
		{
		}

		internal SphereOverlay(
			string strName, IOverlayGridManager overlayManager, OverlayPrototype prototype,
			EventHandler evDisposed, OverlayKind kind, int iVariant,
			Location position, Vector3 orientation, Vector3 scaling,
			bool ignoreBalancePoint, Matrix world)
			: base(strName, overlayManager, prototype, evDisposed, kind, iVariant, position, orientation, scaling,
				ignoreBalancePoint, world)
		{
		}
		#region LODing
		/// <summary>
		/// replaces current level of detail calculation
		/// up the level of detail if the distance gets smaller
		/// </summary>
		internal override int LOD
		{
			get
			{
				// The value holds a squared distance times the average scale, so the thresholds
				// are squared units. For example, 10000 means 100 units at scale 1, and 400 means
				// 20.
				if (_fScaledCameraDistance > 10000)
				{
					return 3;
				}
				if (_fScaledCameraDistance > 2500)
				{
					return 2;
				}
				if (_fScaledCameraDistance > 400)
				{
					return 1;
				}
				// Close range leaves the choice to the base overlay.
				return base.LOD;
			}
		}
		#endregion
		/// <summary>
		/// calculates the distance between localised camera and center
		/// </summary>
		/// <param name="camPos"></param>
		internal void UpdateCameraDistance(Location camPos)
		{
			// The squared length avoids a square root, and the LOD thresholds are squared to
			// match.
			this._fScaledCameraDistance = (camPos.Model - this.Position.Model).LengthSquared;

			// The average scale is multiplied in unsquared. With scale (2,2,2), a distance of 30
			// gives 900 * 2 = 1800 and LOD 1.
			var avgScale = (Scaling.X + Scaling.Y + Scaling.Z) / 3;
			this._fScaledCameraDistance *= avgScale;
		}
	}
}
