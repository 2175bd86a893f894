/*
 * Defines the cylinder overlay prototype. Its bounding box is a fixed box centred at (0, 0.5, 0),
 * with sizes derived from CylinderRadius, copied and transformed by the given world matrix on each
 * call. SetRenderStates saves the device cull mode and switches to clockwise culling, and
 * ResetRenderStates restores the saved mode, so the two are meant to be called in pairs.
 */
using System;
using MelnoNo.BasicRuntime.Geometry;
using Microsoft.Xna.Framework.Graphics;
using SlimMath;
using Matrix = Microsoft.Xna.Framework.Matrix;

namespace MelnoNo.BasicRuntime.Overlays
{
	internal class CylinderOverlayPrototype : OverlayPrototype
	{
		public override OverlayPrototypeType Type
		{
			get
			{
				return OverlayPrototypeType.Cylinder;
			}
		}

		internal const Single CylinderRadius = 1;
		internal const Single CylinderHeight = 1;
		
		internal override BoundingBox3D GetBoundingBox(Overlay ov, Matrix world)
		{
			BoundingBox3D myBox = new BoundingBox3D(Box);
			myBox.Transform(world);

			return myBox;
		}

		private static readonly BoundingBox3D Box = new BoundingBox3D( new Vector3(0, 0.5f, 0), CylinderRadius*2, CylinderRadius*1, CylinderRadius*2);

		internal CylinderOverlayPrototype (String strName, Overlay.OverlayRenderType renderType) : base(strName, renderType)
		{
		}

		/// <summary>
		/// Holds the cull mode saved by SetRenderStates until ResetRenderStates restores it; a
		/// second SetRenderStates before a reset overwrites it.
		/// </summary>
		private CullMode _oldCullMode;

		internal override void SetRenderStates (GraphicsDevice dxDevice)
		{
			base.SetRenderStates(dxDevice);
			
			_oldCullMode = dxDevice.RenderState.CullMode;
			if(_oldCullMode != CullMode.CullClockwiseFace)
				dxDevice.RenderState.CullMode = CullMode.CullClockwiseFace;
		}

		internal override void ResetRenderStates (GraphicsDevice dxDevice)
		{
			base.ResetRenderStates(dxDevice);
			
			if(dxDevice.RenderState.CullMode!=_oldCullMode)
				dxDevice.RenderState.CullMode = _oldCullMode;
		}
	}
}
