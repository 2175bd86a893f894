/*
 * Adapts the viewer's overlay and overlay-material objects to the IOverlay and IOverlayMaterial
 * interfaces. Each wrapper holds one inner instance and forwards property reads and writes to it.
 * Both classes inherit equality from WrapperBase, which compares the wrapped objects. They also
 * add == overloads against their own type, the wrapped type and the interface, so mixed
 * comparisons go through Equals rather than reference identity. Materials pass between the two
 * classes: GetPartMaterial wraps what the overlay returns in a new OverlayMaterialImpl, and
 * SetPartMaterial unwraps one to hand its inner material back.
 */
#region

using System;
using System.Drawing;

using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Overlays;

using CityViewer.XML.Types;

using Shared.Classes;
using Shared.CCF3;
using Shared.UI;

#endregion

#pragma warning disable 659

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition {
    /// <summary>
    /// Material wrapper whose colour and alpha properties read and write the inner OverlayMaterial
    /// directly, so changes are seen by every holder of that same material.
    /// </summary>
    public class OverlayMaterialImpl :
        WrapperBase<OverlayMaterial, IOverlayMaterial>, IOverlayMaterial {
        internal readonly OverlayMaterial m;

        /// <summary>
        /// Null on either side is equal only to null; otherwise WrapperBase's Equals compares the
        /// wrapped materials, so distinct wrappers around equal materials are ==.
        /// </summary>
        public static bool operator ==(
            OverlayMaterialImpl c1, OverlayMaterialImpl c2) {
            if (c1 is null || c2 is null)
                return c1 is null && c2 is null;
            return c1.Equals(c2);
        }

        public static bool operator !=(
            OverlayMaterialImpl c1, OverlayMaterialImpl c2) {
            return !(c1 == c2);
        }

        /// <summary>
        /// Compares with a raw OverlayMaterial; c1.Equals binds to Equals(OverlayMaterial), which
        /// is true when the inner material equals c2.
        /// </summary>
        public static bool operator ==(
            OverlayMaterialImpl c1, OverlayMaterial c2) {
            if (c1 is null || c2 is null)
                return c1 is null && c2 is null;
            return c1.Equals(c2);
        }

        public static bool operator !=(
            OverlayMaterialImpl c1, OverlayMaterial c2) {
            return !(c1 == c2);
        }

        /// <summary>
        /// An IOverlayMaterial goes through Equals(object), which compares the two wrapped
        /// materials when c2 is another wrapper.
        /// </summary>
        public static bool operator ==(
            OverlayMaterialImpl c1, IOverlayMaterial c2) {
            if ((c1 is null) || (c2 is null))
                return c1 is null && c2 is null;
            return c1.Equals(c2);
        }

        public static bool operator !=(
            OverlayMaterialImpl c1, IOverlayMaterial c2) {
            return !(c1 == c2);
        }

        public OverlayMaterialImpl(Color c) {
            this.m = new OverlayMaterial(c);
        }

        public OverlayMaterialImpl(Color newOverlayColor, float newOverlayAlpha) {
            this.m = new OverlayMaterial(newOverlayColor, newOverlayAlpha);
        }

		/// <summary>
		/// Keeps the given instance rather than copying it, so the setters below change that same
		/// material.
		/// </summary>
		public OverlayMaterialImpl(OverlayMaterial newOverlayColor) {
            this.m = newOverlayColor;
        }

        public float Alpha {
            get => this.m.Alpha;
            set => this.m.Alpha = value;
        }

        public Color SpecularColor {
            get => this.m.SpecularColor;
            set => this.m.SpecularColor = value;
        }

        public Color DiffuseColor {
            get => this.m.DiffuseColor;
            set => this.m.DiffuseColor = value;
        }

        public Color AmbientColor {
            get => this.m.AmbientColor;
            set => this.m.AmbientColor = value;
        }

        protected override OverlayMaterial wrapped => this.m;
    }

    /// <summary>
    /// Overlay wrapper that forwards visibility, tag, position, bounds and part materials to the
    /// inner Overlay.
    /// </summary>
    public class IOverlayImpl : WrapperBase<Overlay, IOverlay>, IOverlay {
        internal readonly Overlay _ov;

        public static bool operator ==(
            IOverlayImpl c1, IOverlayImpl c2) {
            if (c1 is null || c2 is null)
                return c1 is null && c2 is null;
            return c1.Equals(c2);
        }

        public static bool operator !=(
            IOverlayImpl c1, IOverlayImpl c2) {
            return !(c1 == c2);
        }

        public static bool operator ==(
            IOverlayImpl c1, Overlay c2) {
            if (c1 is null || c2 is null)
                return c1 is null && c2 is null;
            return c1.Equals(c2);
        }

        public static bool operator !=(
            IOverlayImpl c1, Overlay c2) {
            return !(c1 == c2);
        }

        public static bool operator ==(
            IOverlayImpl c1, IOverlay c2) {
            if (c1 is null || c2 is null)
                return c1 is null && c2 is null;
            return c1.Equals(c2);
        }

        public static bool operator !=(
            IOverlayImpl c1, IOverlay c2) {
            return !(c1 == c2);
        }


        public IOverlayImpl(Overlay ov) {
            // A null overlay only pauses an attached debugger; it is still stored, and any later
            // member access then throws NullReferenceException.
            if (ov is null && System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
            this._ov = ov;
        }

        public bool Visible {
            get => this._ov.Visible;
            set => this._ov.Visible = value;
        }

        public object Tag {
            get => this._ov.Tag;
            set => this._ov.Tag = value;
        }

        public ObjectIdType Type => this._ov.Type;

        public Location Position {
            get => this._ov.Position;
            set => this._ov.Position = value;
        }

        public ModelUrl Url => this._ov.Url;

        /// <summary>
        /// Routes through Equals(object), so an IObjectId that is another wrapper or the raw
        /// Overlay is compared by the wrapped overlay.
        /// </summary>
        public bool Equals(IObjectId other) {
            return this.Equals((object) other);
        }

        public SimpleFeatureStyle RenderStyle {
            // Only a SimpleFeatureOverlay carries a render style; for any other overlay, both get
            // and set throw NotSupportedException.
            get {
                if (this._ov is SimpleFeatureOverlay)
                    return ((SimpleFeatureOverlay) this._ov).RenderStyle;
                throw new NotSupportedException();
            }
            set {
                if (this._ov is SimpleFeatureOverlay) {
                    ((SimpleFeatureOverlay) this._ov).RenderStyle = value;
                    return;
                }

                throw new NotSupportedException();
            }
        }

        public BoundingBox3D BoundingBox => this._ov.BoundingBox;

        /// <summary>
        /// Each call builds a new wrapper around the material for part i, so compare results with
        /// == or Equals, not by reference.
        /// </summary>
        public IOverlayMaterial GetPartMaterial(int i) {
            return new OverlayMaterialImpl(this._ov.GetPartMaterial(i));
        }

        public void SetPartMaterial(int p0, IOverlayMaterial p1) {
            // p1 must be an OverlayMaterialImpl: any other IOverlayMaterial makes this cast throw
            // InvalidCastException, and a null p1 fails when a.m is read.
            OverlayMaterialImpl a = (OverlayMaterialImpl) p1;
            this._ov.SetPartMaterial(p0, a.m);
        }

        protected override Overlay wrapped => this._ov;

        /// <summary>
        /// Disposes the inner overlay itself, which is the same instance that was passed to the
        /// constructor.
        /// </summary>
        public void Dispose() {
            this._ov.Dispose();
        }
    }
}
