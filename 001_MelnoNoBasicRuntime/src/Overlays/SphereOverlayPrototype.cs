/*
 * Describes sphere overlays and tracks every SphereOverlay passed to AddOverlay, keeping each
 * one's camera distance current. That distance is refreshed when an overlay is added, when it
 * raises PositionChanged, and when the camera raises CameraPositionModified. The list is guarded
 * by a lock on itself. Around drawing, SetRenderStates saves the device cull mode and switches to
 * clockwise culling, and ResetRenderStates puts the saved mode back, so the two calls must pair in
 * that order. Dispose drops all event subscriptions and releases the camera.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

using MelnoNo.BasicRuntime.Geometry;

namespace MelnoNo.BasicRuntime.Overlays
{
    class SphereOverlayPrototype : OverlayPrototype
    {
        internal const float SphereRadius = 1f;

        Camera _cam;
        /// <summary>
        /// Overlays whose camera distance this prototype keeps current; lock it before reading or
        /// changing it.
        /// </summary>
        internal readonly List<SphereOverlay> _overlays;

        /// <summary>
        /// Cull mode found on the device by the last SetRenderStates call, which ResetRenderStates
        /// restores.
        /// </summary>
        CullMode _oldCullMode;

        internal SphereOverlayPrototype(Camera cam, string strName, Overlay.OverlayRenderType renderType) : base(strName, renderType)
        {
            _overlays = new List<SphereOverlay>();

            _cam = cam;
            // This subscription links the camera to this prototype until Dispose removes it.
            _cam.CameraPositionModified += CameraOnCameraPositionModified;
        }

        internal override void Dispose()
        {
            lock (_overlays)
            {
                foreach (SphereOverlay ov in _overlays)
                {
                    ov.PositionChanged -= OverlayOnPositionChanged;
                }
                _overlays.Clear();
            }

            if (_cam != null)
            {
                _cam.CameraPositionModified -= CameraOnCameraPositionModified;
                // Cleared so a second Dispose call skips the unsubscribe.
                _cam = null;
            }
            base.Dispose();
        }

        internal void AddOverlay(SphereOverlay overlay)
        {
            lock (_overlays)
            {
                _overlays.Add(overlay);
            }
            // Sets the initial distance at once; later updates come from the position and camera
            // handlers.
            overlay.UpdateCameraDistance(_cam.Position);
            overlay.PositionChanged += OverlayOnPositionChanged;
        }

        void OverlayOnPositionChanged(object sender, Shared.Classes.EventArgs<SlimMath.Vector3> eventArgs)
        {
            SphereOverlay ov = sender as SphereOverlay;
            if (ov != null)
            {
                ov.UpdateCameraDistance(_cam.Position);
            }
        }

        internal override void OnOverlayRemoved(Overlay overlay)
        {
            if (overlay is SphereOverlay)
            {
                lock (_overlays)
                {
                    _overlays.Remove(overlay as SphereOverlay);
                }
            }

            // Unsubscribes for any overlay type, not only SphereOverlay.
            overlay.PositionChanged -= OverlayOnPositionChanged;
            base.OnOverlayRemoved(overlay);
        }

        void CameraOnCameraPositionModified(object sender, Shared.Classes.EventArgs<Shared.Classes.Location> eventArgs)
        {
            lock (_overlays)
            {
                foreach (SphereOverlay ov in _overlays)
                {
                    ov.UpdateCameraDistance(_cam.Position);
                }
            }
        }

        internal override void SetRenderStates(GraphicsDevice dxDevice)
        {
            _oldCullMode = dxDevice.RenderState.CullMode;
            if (_oldCullMode != CullMode.CullClockwiseFace)
                dxDevice.RenderState.CullMode = CullMode.CullClockwiseFace;
        }

        internal override void ResetRenderStates(GraphicsDevice dxDevice)
        {
            base.ResetRenderStates(dxDevice);
            if (dxDevice.RenderState.CullMode != _oldCullMode)
                dxDevice.RenderState.CullMode = _oldCullMode;
        }

        public override OverlayPrototypeType Type { get { return OverlayPrototypeType.Sphere; } }

        /// <summary>
        /// A side of 2 on every axis matches the diameter of a sphere of radius SphereRadius.
        /// </summary>
        private static readonly BoundingBox3D Box = new BoundingBox3D(SlimMath.Vector3.Zero, SphereRadius * 2, SphereRadius * 2, SphereRadius * 2);
        internal override BoundingBox3D GetBoundingBox(Overlay ov, Microsoft.Xna.Framework.Matrix world)
        {
            BoundingBox3D box2 = new BoundingBox3D(Box);
            box2.Transform(world);
            return box2;
        }
    }
}
