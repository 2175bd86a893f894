/*
 * Base for thin wrappers whose identity is the wrapped object: equality, hashing and ToString all
 * delegate to the instance that subclasses expose through wrapped.
 */
#region

using System;
using System.Windows.Forms;

using CityViewer.XML.Types;

#endregion

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition {
    public abstract class WrapperBase<TWrap, TInterface> where TWrap : class {
        protected abstract TWrap wrapped { get; }

        public static bool operator ==(
            WrapperBase<TWrap, TInterface> c1, WrapperBase<TWrap, TInterface> c2) {
            if (c1 is null || c2 is null)
                return c1 is null && c2 is null;
            return c1.Equals(c2);
        }

        public static bool operator !=(
            WrapperBase<TWrap, TInterface> c1, WrapperBase<TWrap, TInterface> c2) {
            return !(c1 == c2);
        }


        /// <summary>
        /// Lets a wrapper be compared directly with a raw TWrap; null on either side yields true
        /// only when both are null, and otherwise Equals decides.
        /// </summary>
        public static bool operator ==(
            WrapperBase<TWrap, TInterface> c1, TWrap c2) {
            if (c1 is null || c2 is null)
                return c1 is null && c2 is null;
            return c1.Equals(c2);
        }

        public static bool operator !=(
            WrapperBase<TWrap, TInterface> c1, TWrap c2) {
            return !(c1 == c2);
        }


        public static bool operator ==(
            WrapperBase<TWrap, TInterface> c1, TInterface c2) {
            if (c1 is null || c2 is null)
                return c1 is null && c2 is null;
            return c1.Equals(c2);
        }

        public static bool operator !=(
            WrapperBase<TWrap, TInterface> c1, TInterface c2) {
            return !(c1 == c2);
        }

        public override bool Equals(object obj) {
            // Two wrappers match when their wrapped objects are equal by object.Equals, so
            // separate wrappers around one overlay are equal; anything else is tried as a TWrap,
            // which makes a wrapper equal to the raw object it wraps.
            if (obj is WrapperBase<TWrap, TInterface> @base)
                return Equals(@base.wrapped, wrapped);
            return this.Equals(obj as TWrap);
        }

        public virtual bool Equals(TWrap obj) {
            if (obj is null) return wrapped is null;
            return !(wrapped is null) && wrapped.Equals(obj);
        }

        /// <summary>
        /// Hashes the wrapped object so that equal wrappers hash alike, in step with Equals; falls
        /// back to the wrapper's own hash only when nothing is wrapped.
        /// </summary>
        public override int GetHashCode() {
            if (!(wrapped is null))
                return wrapped.GetHashCode();
            return base.GetHashCode();
        }

        public override string ToString() {
            return wrapped.ToString();
        }
    }
}
