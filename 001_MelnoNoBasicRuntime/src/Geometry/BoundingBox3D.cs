/*
 * Represents an axis-aligned 3D box by two stored corners, a lower-left-front minimum and a
 * right-upper-back maximum, and derives the other six corners, centre and sizes from them. Which
 * stored component counts as height or depth depends on the static Location.UpAxis, so corner
 * names and sizes swap Y and Z when Z is up. Transforms and rotations move all eight corners and
 * then rebuild the smallest axis-aligned box around them, so the box can grow. Emptiness is
 * encoded by NaN in any corner component; intersection, union, ray and containment tests check it
 * first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using MelnoNo.BasicRuntime.Utils;
using Shared.Classes;
using SlimMath;
using Matrix = SlimMath.Matrix;
using Vector2 = SlimMath.Vector2;
using Vector3 = SlimMath.Vector3;
using Vector4 = SlimMath.Vector4;
using XnaMatrix = Microsoft.Xna.Framework.Matrix;
using XnaVector3 = Microsoft.Xna.Framework.Vector3;

namespace MelnoNo.BasicRuntime.Geometry {
    /// <summary>
    /// Mutable box whose only state is the two corner fields; every setter and operation rewrites
    /// one or both of them in place.
    /// </summary>
    public class BoundingBox3D {
        /// <summary>
        /// Minimum corner; with a non-empty box each component is at most the matching component of
        /// the maximum corner.
        /// </summary>
        private Vector3 _vecLeftLowerFront;
        /// <summary>
        /// Maximum corner; a NaN in any component of either field marks the box as empty for
        /// IsEmpty.
        /// </summary>
        private Vector3 _vecRightUpperBack;

        /// <summary>
        /// Builds a new all-NaN box on each access, so callers can modify the result without
        /// affecting later uses.
        /// </summary>
        public static BoundingBox3D Empty => new BoundingBox3D(
            new Vector3(float.NaN, float.NaN, float.NaN),
            new Vector3(float.NaN, float.NaN, float.NaN));

        /// <summary>
        /// Returns the largest value in the array; NaN entries never compare greater and are passed
        /// over, and an empty array yields float.MinValue.
        /// </summary>
        private static float Max(float[] arr) {
            float result = float.MinValue;
            foreach (float f in arr) {
                if (f > result)
				 result = f;
			}

            return result;
        }

        /// <summary>
        /// Returns the smallest value; NaN entries are passed over, and an empty array yields
        /// float.MaxValue.
        /// </summary>
        private static float Min(float[] arr) {
            float result = float.MaxValue;
            foreach (float f in arr) {
                if (f < result)
				 result = f;
			}

            return result;
        }

        /// <summary>
        /// Gives the same corner as RightLowerFront: X from the maximum corner, Y and Z from the
        /// minimum.
        /// </summary>
        internal Location LocationLowerFrontRight => new Location(vecRightLowerFront);

        /// <summary>
        /// Setting the centre moves the box without changing its size; see vecCenter.
        /// </summary>
        public Location Center {
            get { return new Location(vecCenter); }
            set { vecCenter = value.Model; }
        }

        internal Vector3 CenterVector => vecCenter;

        public Location LeftUpperBack => new Location(vecLeftUpperBack);

        public Location LeftUpperFront => new Location(vecLeftUpperFront);

        public Location LeftLowerBack => new Location(vecLeftLowerBack);

        /// <summary>
        /// Setter replaces only the minimum corner, so the box changes size and its centre moves.
        /// </summary>
        public Location LeftLowerFront {
            get { return new Location(vecLeftLowerFront); }
            set { vecLeftLowerFront = value.Model; }
        }

        public Location RightUpperBack {
            get { return new Location(vecRightUpperBack); }
            set { vecRightUpperBack = value.Model; }
        }

        public Location RightUpperFront => new Location(vecRightUpperFront);

        public Location RightLowerBack => new Location(vecRightLowerBack);

        public Location RightLowerFront => new Location(vecRightLowerFront);

        /// <summary>
        /// Builds a new list of the eight derived corners on each call; its order is minimum X
        /// before maximum X, then lower before upper.
        /// </summary>
        internal List<Vector3> Vertices => new List<Vector3> {vecLeftLowerFront, vecRightLowerFront, vecLeftLowerBack, vecRightLowerBack, vecLeftUpperFront, vecRightUpperFront, vecLeftUpperBack, vecRightUpperBack};

        /// <summary>
        /// Height is the extent along the up axis: Y when UpAxis is Y, otherwise Z.
        /// </summary>
        public float Height {
            get {
                if (Location.UpAxis == CoordinateSystemAxis.Y)
					return Math.Abs((vecLeftLowerFront - vecRightUpperBack).Y);

				return Math.Abs((vecLeftLowerFront - vecRightUpperBack).Z);
            }
            // Keeps the centre on the up axis and sets both bounds symmetrically; e.g. Y-up,
            // bounds 0..4 (centre 2), Height = 10 gives -3..7.
            set {
                Vector3 vecCenter = this.vecCenter;
                if (Location.UpAxis == CoordinateSystemAxis.Y) {
                    _vecLeftLowerFront.Y = vecCenter.Y - value / 2;
                    _vecRightUpperBack.Y = vecCenter.Y + value / 2;
                } else {
                    _vecLeftLowerFront.Z = vecCenter.Z - value / 2;
                    _vecRightUpperBack.Z = vecCenter.Z + value / 2;
                }
            }
        }

        /// <summary>
        /// Width is always the X extent, whatever the up axis.
        /// </summary>
        public float Width {
            get { return Math.Abs((vecLeftLowerFront - vecRightUpperBack).X); }
            // Reads the centre before writing so that both new X bounds sit symmetrically around
            // the old centre X.
            set {
                Vector3 vecCenter = this.vecCenter;
                _vecLeftLowerFront.X = vecCenter.X - value / 2;
                _vecRightUpperBack.X = vecCenter.X + value / 2;
            }
        }

        /// <summary>
        /// Depth is the extent along the axis that is neither X nor up: Z when Y is up, otherwise
        /// Y.
        /// </summary>
        public float Depth {
            get {
                if (Location.UpAxis == CoordinateSystemAxis.Y)
					return Math.Abs((vecLeftLowerFront - vecRightUpperBack).Z);

				return Math.Abs((vecLeftLowerFront - vecRightUpperBack).Y);
            }
            set {
                Vector3 vecCenter = this.vecCenter;
                if (Location.UpAxis == CoordinateSystemAxis.Y) {
                    _vecLeftLowerFront.Z = vecCenter.Z - value / 2;
                    _vecRightUpperBack.Z = vecCenter.Z + value / 2;
                } else {
                    _vecLeftLowerFront.Y = vecCenter.Y - value / 2;
                    _vecRightUpperBack.Y = vecCenter.Y + value / 2;
                }
            }
        }

        /// <summary>
        /// Half the space diagonal, which is the radius of the sphere through all eight corners; a
        /// 2×4×4 box gives sqrt(1+4+4) = 3.
        /// </summary>
        public float SphereRadius => (vecCenter - vecRightUpperBack).Length;

        #region vector helper functions

        /// <summary>
        /// Centre is the midpoint of the two stored corners; e.g. corners (0,0,0) and (2,4,6) give
        /// (1,2,3).
        /// </summary>
        internal Vector3 vecCenter {
            get { return vecLeftLowerFront + Vector3.Multiply(vecRightUpperBack - vecLeftLowerFront, 0.5f); }
            // Offsets of both corners from the current centre are captured before either corner is
            // written, then re-added to the new centre; moving the box above to centre (10,10,10)
            // gives corners (9,8,7) and (11,12,13).
            set {
                Vector3 leftUpper = vecLeftLowerFront - vecCenter;
                Vector3 rightLower = vecRightUpperBack - vecCenter;
                vecLeftLowerFront = leftUpper + value;
                vecRightUpperBack = rightLower + value;
            }
        }

        internal Vector3 vecLeftLowerFront {
            get { return _vecLeftLowerFront; }
            set { _vecLeftLowerFront = value; }
        }

        /// <summary>
        /// X comes from the maximum corner, Y and Z from the minimum, the same under either up
        /// axis.
        /// </summary>
        internal Vector3 vecRightLowerFront => new Vector3(vecRightUpperBack.X, vecLeftLowerFront.Y, vecLeftLowerFront.Z);

        /// <summary>
        /// Under Y-up the back face is at maximum Z; under Z-up the back face is at maximum Y and
        /// lower means minimum Z.
        /// </summary>
        internal Vector3 vecLeftLowerBack {
            get {
                if (Location.UpAxis == CoordinateSystemAxis.Y)
					return new Vector3(vecLeftLowerFront.X, vecLeftLowerFront.Y, vecRightUpperBack.Z);

				return new Vector3(vecLeftLowerFront.X, vecRightUpperBack.Y, vecLeftLowerFront.Z);
            }
        }

        internal Vector3 vecRightLowerBack {
            get {
                if (Location.UpAxis == CoordinateSystemAxis.Y)
					return new Vector3(vecRightUpperBack.X, vecLeftLowerFront.Y, vecRightUpperBack.Z);

				return new Vector3(vecRightUpperBack.X, vecRightUpperBack.Y, vecLeftLowerFront.Z);
            }
        }

        internal Vector3 vecLeftUpperFront {
            get {
                if (Location.UpAxis == CoordinateSystemAxis.Y)
					return new Vector3(vecLeftLowerFront.X, vecRightUpperBack.Y, vecLeftLowerFront.Z);

				return new Vector3(vecLeftLowerFront.X, vecLeftLowerFront.Y, vecRightUpperBack.Z);
            }
        }

        internal Vector3 vecRightUpperFront {
            get {
                if (Location.UpAxis == CoordinateSystemAxis.Y)
					return new Vector3(vecRightUpperBack.X, vecRightUpperBack.Y, vecLeftLowerFront.Z);

				return new Vector3(vecRightUpperBack.X, vecLeftLowerFront.Y, vecRightUpperBack.Z);
            }
        }

        /// <summary>
        /// Both Y and Z come from the maximum corner, so this corner is the same under either up
        /// axis.
        /// </summary>
        internal Vector3 vecLeftUpperBack => new Vector3(vecLeftLowerFront.X, vecRightUpperBack.Y, vecRightUpperBack.Z);

        internal Vector3 vecRightUpperBack {
            get { return _vecRightUpperBack; }
            set { _vecRightUpperBack = value; }
        }

        #endregion

        /// <summary>
        /// Copies both corners; the new box is independent of the source because the fields are
        /// value-type vectors.
        /// </summary>
        public BoundingBox3D(BoundingBox3D b) {
            vecRightUpperBack = b.vecRightUpperBack;
            vecLeftLowerFront = b.vecLeftLowerFront;
        }

        /// <summary>
        /// Expects exactly six numbers from the string: the first three become the minimum corner,
        /// the last three the maximum, each passed through a Location; any other count throws
        /// ArgumentException.
        /// </summary>
        public BoundingBox3D(string strBox) {
		 Tools.GetDecimals(strBox, out decimal[] dres);
            if (dres.Length != 6)
				 throw new ArgumentException("Invalid box corners: " + strBox);


            this.vecLeftLowerFront   = new Location(dres[0], dres[1], dres[2]).Model;
            this.vecRightUpperBack = new Location(dres[3], dres[4], dres[5]).Model;
        }

        /// <summary>
        /// Both corners at the origin, giving a zero-size box that IsEmpty reports as not empty.
        /// </summary>
        internal BoundingBox3D() {
            vecLeftLowerFront = new Vector3();
            vecRightUpperBack = new Vector3();
        }

        /// <summary>
        /// Any axis on which the minimum exceeds the maximum sets that component of the maximum
        /// corner to NaN, which makes the whole box empty; the static Intersect relies on this to
        /// report non-overlapping boxes.
        /// </summary>
        public BoundingBox3D(Vector3 LeftLowerFront, Vector3 RightUpperBack) {
            vecRightUpperBack = RightUpperBack;
            vecLeftLowerFront = LeftLowerFront;

            if (vecLeftLowerFront.X > vecRightUpperBack.X)
			 _vecRightUpperBack.X = float.NaN;

            if (vecLeftLowerFront.Y > vecRightUpperBack.Y)
			 _vecRightUpperBack.Y = float.NaN;

            if (vecLeftLowerFront.Z > vecRightUpperBack.Z)
			 _vecRightUpperBack.Z = float.NaN;
        }

        /// <summary>
        /// Places the box around the centre with half-sizes on each side; Height goes on Y or Z
        /// depending on the up axis. With centre (0,0,0), W=2, H=4, D=6: Y-up gives
        /// (-1,-2,-3)..(1,2,3), Z-up gives (-1,-3,-2)..(1,3,2).
        /// </summary>
        public BoundingBox3D(Vector3 center, float fWidth, float fHeight, float fDepth) {
            if (Location.UpAxis == CoordinateSystemAxis.Y) {
                vecLeftLowerFront = center - new Vector3(fWidth / 2, fHeight / 2, fDepth / 2);
                // Subtracting the negated half-sizes equals adding them, so this is the maximum
                // corner.
                vecRightUpperBack = center - new Vector3(-fWidth / 2, -fHeight / 2, -fDepth / 2);
            } else {
                vecLeftLowerFront = center - new Vector3(fWidth / 2, fDepth / 2, fHeight / 2);
                vecRightUpperBack = center - new Vector3(-fWidth / 2, -fDepth / 2, -fHeight / 2);
            }
        }

        /// <summary>
        /// Same layout as the vector constructor, but the three centre coordinates are parsed from
        /// a string and taken through a Location first.
        /// </summary>
        internal BoundingBox3D(string strCenter, float fWidth, float fHeight, float fDepth) {
		 Tools.GetFloats(strCenter, out float x, out float y, out float z);
            Location l = new Location(new Vector3(x, y, z));

            if (Location.UpAxis == CoordinateSystemAxis.Y) {
                vecLeftLowerFront = l.Model - new Vector3(fWidth / 2, fHeight / 2, fDepth / 2);
                vecRightUpperBack = l.Model - new Vector3(-fWidth / 2, -fHeight / 2, -fDepth / 2);
            } else {
                vecLeftLowerFront = l.Model - new Vector3(fWidth / 2, fDepth / 2, fHeight / 2);
                vecRightUpperBack = l.Model - new Vector3(-fWidth / 2, -fDepth / 2, -fHeight / 2);
            }
        }

        #region transform commands

        /// <summary>
        /// Transforms all eight corners by the matrix, not only the two stored ones, so rotations
        /// are covered, then keeps the per-axis minimum and maximum of the results as the new
        /// corners. Only X, Y and Z of each transformed result are used.
        /// </summary>
        internal void Transform(Matrix m) {
            Vector4 llf = Vector3.Transform(vecLeftLowerFront, m);
            Vector4 llb = Vector3.Transform(vecLeftLowerBack, m);
            Vector4 luf = Vector3.Transform(vecLeftUpperFront, m);
            Vector4 lub = Vector3.Transform(vecLeftUpperBack, m);
            Vector4 rlf = Vector3.Transform(vecRightLowerFront, m);
            Vector4 rlb = Vector3.Transform(vecRightLowerBack, m);
            Vector4 ruf = Vector3.Transform(vecRightUpperFront, m);
            Vector4 rub = Vector3.Transform(vecRightUpperBack, m);

            // Corners are all computed above before either field is written, because every derived
            // corner reads both fields.
            _vecLeftLowerFront.X = Min(new[] {llf.X, llb.X, luf.X, lub.X, rlf.X, rlb.X, ruf.X, rub.X});
            _vecLeftLowerFront.Y = Min(new[] {llf.Y, llb.Y, luf.Y, lub.Y, rlf.Y, rlb.Y, ruf.Y, rub.Y});
            _vecLeftLowerFront.Z = Min(new[] {llf.Z, llb.Z, luf.Z, lub.Z, rlf.Z, rlb.Z, ruf.Z, rub.Z});

            _vecRightUpperBack.X = Max(new[] {llf.X, llb.X, luf.X, lub.X, rlf.X, rlb.X, ruf.X, rub.X});
            _vecRightUpperBack.Y = Max(new[] {llf.Y, llb.Y, luf.Y, lub.Y, rlf.Y, rlb.Y, ruf.Y, rub.Y});
            _vecRightUpperBack.Z = Max(new[] {llf.Z, llb.Z, luf.Z, lub.Z, rlf.Z, rlb.Z, ruf.Z, rub.Z});
        }

        #endregion

        /// <summary>
        /// Projects the box onto a coordinate plane as a 2D rectangle; an empty box returns
        /// BoundingBox2D.EMTPY rather than a NaN rectangle.
        /// </summary>
        public BoundingBox2D GetRectangle(CoordinateSystemPlane p) {
		 if (IsEmpty())
			 return BoundingBox2D.EMTPY;

		 BoundingBox2D b = new BoundingBox2D();
            // Left and top come from the minimum corner's components in the chosen plane; the
            // sizes come from the box's extent properties as assigned in each case, taken as
            // absolute values.
            switch (p) {
            case CoordinateSystemPlane.XY:
                b.left = vecLeftLowerFront.X;
                b.top = vecLeftLowerFront.Y;
                b.Height = Math.Abs(Depth);
                b.Width = Math.Abs(Width);
                break;
            case CoordinateSystemPlane.XZ:
                b.left = vecLeftLowerFront.X;
                b.top = vecLeftLowerFront.Z;
                b.Height = Math.Abs(Depth);
                b.Width = Math.Abs(Width);
                break;
            case CoordinateSystemPlane.YZ:
                // When a debugger is attached this pauses execution on the YZ case; without one it
                // has no effect and the projection continues.
                if (Debugger.IsAttached)
					 Debugger.Break();


                b.left = vecLeftLowerFront.Y;
                b.top = vecLeftLowerFront.Z;
                b.Height = Math.Abs(Depth);
                b.Width = Math.Abs(Height);
                break;
            }

            return b;
        }

        /// <summary>
        /// Forwards the three angles as one vector: X is yaw, Y pitch, Z roll.
        /// </summary>
        public void Rotate(float yaw, float pitch, float roll) {
            Rotate(new Vector3(yaw, pitch, roll));
        }

        /// <summary>
        /// Rotates about the box centre and then replaces the box with the axis-aligned box around
        /// the rotated corners. A 45° turn of a 2×2×2 cube widens it to about 2.83 on the two axes
        /// crossing the rotation axis.
        /// </summary>
        public void Rotate(Vector3 rotation) {
		 Matrix.RotationYawPitchRoll(rotation.X, rotation.Y, rotation.Z, out Matrix mRotation);
            // TransformNormal ignores translation, so each corner's offset from the centre is
            // rotated and then added back to the centre, pivoting about the centre rather than the
            // origin.
            Vector3 vecLLF = vecCenter + Vector3.TransformNormal(vecLeftLowerFront - vecCenter, mRotation);
            Vector3 vecLLB = vecCenter + Vector3.TransformNormal(vecLeftLowerBack - vecCenter, mRotation);
            Vector3 vecLUF = vecCenter + Vector3.TransformNormal(vecLeftUpperFront - vecCenter, mRotation);
            Vector3 vecLUB = vecCenter + Vector3.TransformNormal(vecLeftUpperBack - vecCenter, mRotation);
            Vector3 vecRLF = vecCenter + Vector3.TransformNormal(vecRightLowerFront - vecCenter, mRotation);
            Vector3 vecRLB = vecCenter + Vector3.TransformNormal(vecRightLowerBack - vecCenter, mRotation);
            Vector3 vecRUF = vecCenter + Vector3.TransformNormal(vecRightUpperFront - vecCenter, mRotation);
            Vector3 vecRUB = vecCenter + Vector3.TransformNormal(vecRightUpperBack - vecCenter, mRotation);
            // All eight rotated corners exist before any field changes; writing earlier would
            // shift vecCenter and the derived corners mid-way.
            _vecLeftLowerFront.X = Min(new[] {vecLLF.X, vecLLB.X, vecLUF.X, vecLUB.X, vecRLF.X, vecRLB.X, vecRUF.X, vecRUB.X});
            _vecLeftLowerFront.Y = Min(new[] {vecLLF.Y, vecLLB.Y, vecLUF.Y, vecLUB.Y, vecRLF.Y, vecRLB.Y, vecRUF.Y, vecRUB.Y});
            _vecLeftLowerFront.Z = Min(new[] {vecLLF.Z, vecLLB.Z, vecLUF.Z, vecLUB.Z, vecRLF.Z, vecRLB.Z, vecRUF.Z, vecRUB.Z});
            _vecRightUpperBack.X = Max(new[] {vecLLF.X, vecLLB.X, vecLUF.X, vecLUB.X, vecRLF.X, vecRLB.X, vecRUF.X, vecRUB.X});
            _vecRightUpperBack.Y = Max(new[] {vecLLF.Y, vecLLB.Y, vecLUF.Y, vecLUB.Y, vecRLF.Y, vecRLB.Y, vecRUF.Y, vecRUB.Y});
            _vecRightUpperBack.Z = Max(new[] {vecLLF.Z, vecLLB.Z, vecLUF.Z, vecLUB.Z, vecRLF.Z, vecRLB.Z, vecRUF.Z, vecRUB.Z});
        }

        /// <summary>
        /// Shrinks this box in place to its overlap with the other; an empty box stays empty, and
        /// intersecting with an empty box makes this one empty.
        /// </summary>
        public void Intersect(BoundingBox3D box) {
		 if (IsEmpty())
			 return;

		 if (box.IsEmpty()) {
                vecLeftLowerFront = Empty.vecLeftLowerFront;
                vecRightUpperBack = Empty.vecRightUpperBack;
                return;
            }

            BoundingBox3D a = this;
            Vector3 aLF;
            aLF = new Vector3();
            Vector3 aRB;
            aRB = new Vector3();

            // Per axis the overlap starts at the larger minimum and ends at the smaller maximum;
            // e.g. X ranges 0..4 and 2..6 give 2..4.
            aLF.X = box.vecLeftLowerFront.X > a.vecLeftLowerFront.X ? box.vecLeftLowerFront.X : a.vecLeftLowerFront.X;
            aRB.X = box.vecRightUpperBack.X < a.vecRightUpperBack.X ? box.vecRightUpperBack.X : a.vecRightUpperBack.X;

            aLF.Y = box.vecLeftLowerFront.Y > a.vecLeftLowerFront.Y ? box.vecLeftLowerFront.Y : a.vecLeftLowerFront.Y;
            aRB.Y = box.vecRightUpperBack.Y < a.vecRightUpperBack.Y ? box.vecRightUpperBack.Y : a.vecRightUpperBack.Y;

            aLF.Z = box.vecLeftLowerFront.Z > a.vecLeftLowerFront.Z ? box.vecLeftLowerFront.Z : a.vecLeftLowerFront.Z;
            aRB.Z = box.vecRightUpperBack.Z < a.vecRightUpperBack.Z ? box.vecRightUpperBack.Z : a.vecRightUpperBack.Z;

		 // On an axis without overlap NaN is written into the corners, so IsEmpty reports true for
		 // the result; touching ranges such as 0..2 and 2..5 keep a zero-width overlap and stay
		 // non-empty.
		 if (aLF.X > aRB.X)
			 aRB.X = aLF.X = float.NaN;

		 if (aLF.Y > aRB.Y)
			 aRB.X = aLF.X = float.NaN;

		 if (aLF.Z > aRB.Z)
			 aRB.X = aLF.X = float.NaN;

		 vecLeftLowerFront = aLF;
            vecRightUpperBack = aRB;
        }

        /// <summary>
        /// Grows this box in place to enclose the other; an empty argument changes nothing, and an
        /// empty box simply copies the argument's corners.
        /// </summary>
        public void Union(BoundingBox3D box) {
		 if (box.IsEmpty())
			 return;

		 if (IsEmpty()) {
                vecLeftLowerFront = box.vecLeftLowerFront;
                vecRightUpperBack = box.vecRightUpperBack;
                return;
            }

            BoundingBox3D a = this;
            Vector3 aLF;
            aLF = new Vector3();
            Vector3 aRB;
            aRB = new Vector3();

            // Per axis takes the smaller minimum and the larger maximum; e.g. X ranges 0..2 and
            // 1..5 give 0..5.
            aLF.X = box.vecLeftLowerFront.X < a.vecLeftLowerFront.X ? box.vecLeftLowerFront.X : a.vecLeftLowerFront.X;
            aRB.X = box.vecRightUpperBack.X > a.vecRightUpperBack.X ? box.vecRightUpperBack.X : a.vecRightUpperBack.X;

            aLF.Y = box.vecLeftLowerFront.Y < a.vecLeftLowerFront.Y ? box.vecLeftLowerFront.Y : a.vecLeftLowerFront.Y;
            aRB.Y = box.vecRightUpperBack.Y > a.vecRightUpperBack.Y ? box.vecRightUpperBack.Y : a.vecRightUpperBack.Y;

            aLF.Z = box.vecLeftLowerFront.Z < a.vecLeftLowerFront.Z ? box.vecLeftLowerFront.Z : a.vecLeftLowerFront.Z;
            aRB.Z = box.vecRightUpperBack.Z > a.vecRightUpperBack.Z ? box.vecRightUpperBack.Z : a.vecRightUpperBack.Z;

            vecLeftLowerFront = aLF;
            vecRightUpperBack = aRB;
        }

        /// <summary>
        /// Grows the box just enough to contain the point; an empty box becomes a zero-size box at
        /// that point.
        /// </summary>
        public void Union(Location loc) {
		 if (IsEmpty()) {
                vecLeftLowerFront = loc.Model;
                vecRightUpperBack = loc.Model;
                return;
            }

            BoundingBox3D a = this;
            Vector3 aLF;
            aLF = new Vector3();
            Vector3 aRB;
            aRB = new Vector3();

            aLF.X = loc.Model.X < a.vecLeftLowerFront.X ? loc.Model.X : a.vecLeftLowerFront.X;
            aRB.X = loc.Model.X > a.vecRightUpperBack.X ? loc.Model.X : a.vecRightUpperBack.X;

            aLF.Y = loc.Model.Y < a.vecLeftLowerFront.Y ? loc.Model.Y : a.vecLeftLowerFront.Y;
            aRB.Y = loc.Model.Y > a.vecRightUpperBack.Y ? loc.Model.Y : a.vecRightUpperBack.Y;

            aLF.Z = loc.Model.Z < a.vecLeftLowerFront.Z ? loc.Model.Z : a.vecLeftLowerFront.Z;
            aRB.Z = loc.Model.Z > a.vecRightUpperBack.Z ? loc.Model.Z : a.vecRightUpperBack.Z;

            vecLeftLowerFront = aLF;
            vecRightUpperBack = aRB;
        }

        /// <summary>
        /// Builds the overlap with the static Intersect and tests it for emptiness; boxes that only
        /// share a face produce a zero-width overlap and count as intersecting.
        /// </summary>
        public bool Intersects(BoundingBox3D box) {
		 if (Intersect(this, box).IsEmpty())
			 return false;

		 return true;
        }

        /// <summary>
        /// Shifts both corners by the same offset, so size is unchanged.
        /// </summary>
        public void Move(Vector3 vec) {
            vecRightUpperBack += vec;
            vecLeftLowerFront += vec;
        }

        /// <summary>
        /// Reports empty when any of the six corner components is NaN.
        /// </summary>
        public bool IsEmpty() {
		 // float.Equals is used because it treats NaN as equal to NaN, whereas the == operator is
		 // always false for NaN.
		 if (vecLeftLowerFront.X.Equals(float.NaN))
			 return true;

		 if (vecLeftLowerFront.Y.Equals(float.NaN))
			 return true;

		 if (vecLeftLowerFront.Z.Equals(float.NaN))
			 return true;

		 if (vecRightUpperBack.X.Equals(float.NaN))
			 return true;

		 if (vecRightUpperBack.Y.Equals(float.NaN))
			 return true;

		 if (vecRightUpperBack.Z.Equals(float.NaN))
			 return true;

		 return false;
        }

        /// <summary>
        /// Scales the box about its centre: corners become offsets from the centre, are scaled, and
        /// are shifted back. X range 0..4 scaled by 0.5 becomes 1..3.
        /// </summary>
        public void Scale(float X, float Y, float Z) {
            Vector3 c = vecCenter;
            Vector3 vecLLF = vecLeftLowerFront - c;
            Vector3 vecRUB = vecRightUpperBack - c;

		 Matrix.Scaling(X, Y, Z, out Matrix m);
            // The transform yields a Vector4; the cast keeps X, Y and Z.
            vecLLF = (Vector3) Vector3.Transform(vecLLF, m);
            vecRUB = (Vector3) Vector3.Transform(vecRUB, m);
            vecLeftLowerFront = vecLLF + c;
            vecRightUpperBack = vecRUB + c;
        }

        public void Scale(Vector3 scale) {
            Scale(scale.X, scale.Y, scale.Z);
        }

        /// <summary>
        /// Bounds are inclusive, so a point on a face or corner counts as inside.
        /// </summary>
        public bool IsInBox(Vector3 vecPos) {
		 if (vecPos.X < vecLeftLowerFront.X ||
			 vecPos.Y < vecLeftLowerFront.Y ||
			 vecPos.Z < vecLeftLowerFront.Z ||
			 vecPos.X > vecRightUpperBack.X ||
			 vecPos.Y > vecRightUpperBack.Y ||
			 vecPos.Z > vecRightUpperBack.Z)
			 return false;

		 return true;
        }

        /// <summary>
        /// Tests a 2D point against the box projected onto a plane: the point fills the two
        /// in-plane components and the third is taken from the box centre.
        /// </summary>
        public bool IsInBox(Vector2 vecPos, CoordinateSystemPlane p) {
		 // Starting from the centre guarantees the out-of-plane component lies inside the box, so
		 // only the two in-plane components decide the result.
		 Vector3 vec = vecCenter;

		 switch (p) {
            case CoordinateSystemPlane.XY:
                vec.X = vecPos.X;
                vec.Y = vecPos.Y;
                break;
            case CoordinateSystemPlane.XZ:
                vec.X = vecPos.X;
                vec.Z = vecPos.Y;
                break;
            case CoordinateSystemPlane.YZ:
                vec.Y = vecPos.X;
                vec.Z = vecPos.Y;
                break;
            }

            return IsInBox(vec);
        }

        /// <summary>
        /// Packs start and direction into a Ray and reuses the Ray overload; an empty box never
        /// reports a hit.
        /// </summary>
        public bool RayIntersects(Vector3 start, Vector3 dir) {
		 if (IsEmpty())
			 return false;

		 Ray r;
            r.Position = start;
            r.Direction = dir;
            return RayIntersects(r);
        }

        /// <summary>
        /// Delegates the slab test to the math library's BoundingBox built from the two stored
        /// corners.
        /// </summary>
        public bool RayIntersects(Ray ray) {
		 if (IsEmpty())
			 return false;

		 BoundingBox b = new BoundingBox(vecLeftLowerFront, vecRightUpperBack);
            b.Contains(ref ray.Position);
            return b.Intersects(ref ray);
        }

        /// <summary>
        /// Same corner-enclosing transform as the instance method, applied to a copy so the input
        /// box is not changed.
        /// </summary>
        internal static BoundingBox3D Transform(BoundingBox3D box, Matrix m) {
            BoundingBox3D res = new BoundingBox3D(box);
            Vector4 llf = Vector3.Transform(res.vecLeftLowerFront, m);
            Vector4 llb = Vector3.Transform(res.vecLeftLowerBack, m);
            Vector4 luf = Vector3.Transform(res.vecLeftUpperFront, m);
            Vector4 lub = Vector3.Transform(res.vecLeftUpperBack, m);
            Vector4 rlf = Vector3.Transform(res.vecRightLowerFront, m);
            Vector4 rlb = Vector3.Transform(res.vecRightLowerBack, m);
            Vector4 ruf = Vector3.Transform(res.vecRightUpperFront, m);
            Vector4 rub = Vector3.Transform(res.vecRightUpperBack, m);

            res._vecLeftLowerFront.X = Min(new[] {llf.X, llb.X, luf.X, lub.X, rlf.X, rlb.X, ruf.X, rub.X});
            res._vecLeftLowerFront.Y = Min(new[] {llf.Y, llb.Y, luf.Y, lub.Y, rlf.Y, rlb.Y, ruf.Y, rub.Y});
            res._vecLeftLowerFront.Z = Min(new[] {llf.Z, llb.Z, luf.Z, lub.Z, rlf.Z, rlb.Z, ruf.Z, rub.Z});

            res._vecRightUpperBack.X = Max(new[] {llf.X, llb.X, luf.X, lub.X, rlf.X, rlb.X, ruf.X, rub.X});
            res._vecRightUpperBack.Y = Max(new[] {llf.Y, llb.Y, luf.Y, lub.Y, rlf.Y, rlb.Y, ruf.Y, rub.Y});
            res._vecRightUpperBack.Z = Max(new[] {llf.Z, llb.Z, luf.Z, lub.Z, rlf.Z, rlb.Z, ruf.Z, rub.Z});

            return res;
        }

        /// <summary>
        /// Overlap of two boxes per axis; the constructor turns any axis where the start exceeds
        /// the end into NaN. X ranges 0..2 and 3..5 give 3..2, so the result is empty.
        /// </summary>
        public static BoundingBox3D Intersect(BoundingBox3D a, BoundingBox3D b) {
            Vector3 llf;
            llf = new Vector3();
            Vector3 rub;
            rub = new Vector3();

            llf.X = a.vecLeftLowerFront.X > b.vecLeftLowerFront.X ? a.vecLeftLowerFront.X : b.vecLeftLowerFront.X;
            rub.X = a.vecRightUpperBack.X < b.vecRightUpperBack.X ? a.vecRightUpperBack.X : b.vecRightUpperBack.X;

            llf.Y = a.vecLeftLowerFront.Y > b.vecLeftLowerFront.Y ? a.vecLeftLowerFront.Y : b.vecLeftLowerFront.Y;
            rub.Y = a.vecRightUpperBack.Y < b.vecRightUpperBack.Y ? a.vecRightUpperBack.Y : b.vecRightUpperBack.Y;

            llf.Z = a.vecLeftLowerFront.Z > b.vecLeftLowerFront.Z ? a.vecLeftLowerFront.Z : b.vecLeftLowerFront.Z;
            rub.Z = a.vecRightUpperBack.Z < b.vecRightUpperBack.Z ? a.vecRightUpperBack.Z : b.vecRightUpperBack.Z;

            // Routing through the two-corner constructor is what applies the reversed-axis check.
            return new BoundingBox3D(llf, rub);
        }

        /// <summary>
        /// Smallest box enclosing both inputs, built per axis from the smaller minimum and the
        /// larger maximum.
        /// </summary>
        public static BoundingBox3D Union(BoundingBox3D a, BoundingBox3D b) {
            Vector3 llf;
            llf = new Vector3();
            Vector3 rub;
            rub = new Vector3();

            llf.X = a.vecLeftLowerFront.X < b.vecLeftLowerFront.X ? a.vecLeftLowerFront.X : b.vecLeftLowerFront.X;
            rub.X = a.vecRightUpperBack.X > b.vecRightUpperBack.X ? a.vecRightUpperBack.X : b.vecRightUpperBack.X;

            llf.Y = a.vecLeftLowerFront.Y < b.vecLeftLowerFront.Y ? a.vecLeftLowerFront.Y : b.vecLeftLowerFront.Y;
            rub.Y = a.vecRightUpperBack.Y > b.vecRightUpperBack.Y ? a.vecRightUpperBack.Y : b.vecRightUpperBack.Y;

            llf.Z = a.vecLeftLowerFront.Z < b.vecLeftLowerFront.Z ? a.vecLeftLowerFront.Z : b.vecLeftLowerFront.Z;
            rub.Z = a.vecRightUpperBack.Z > b.vecRightUpperBack.Z ? a.vecRightUpperBack.Z : b.vecRightUpperBack.Z;

            return new BoundingBox3D(llf, rub);
        }

        /// <summary>
        /// Boxes are equal when each corner of one lies within 0.001 units of the matching corner
        /// of the other; corners off by (0.0005, 0, 0) still compare equal.
        /// </summary>
        public override bool Equals(object obj) {
		 if (!(obj is BoundingBox3D))
			 return false;

		 if ((vecLeftLowerFront - ((BoundingBox3D) obj).vecLeftLowerFront).Length > 0.001f)
			 return false;

		 if ((vecRightUpperBack - ((BoundingBox3D) obj).vecRightUpperBack).Length > 0.001f)
			 return false;

		 return true;
        }

        /// <summary>
        /// Combines the two corner hash codes by multiplication.
        /// </summary>
        public override int GetHashCode() {
            return vecLeftLowerFront.GetHashCode() * vecRightUpperBack.GetHashCode();
        }

        /// <summary>
        /// Shows the minimum corner and the three sizes; Height and Depth follow the current up
        /// axis.
        /// </summary>
        public override string ToString() {
            return "BoundingBox3D: [X: " + vecLeftLowerFront.X + " Y: " + vecLeftLowerFront.Y + " Z: " + vecLeftLowerFront.Z + "],[Width: " + Width + " Height: " + Height + " Depth: " + Depth + "]";
        }

        /// <summary>
        /// Writes the minimum corner's Geo text, a space, then the maximum corner's Geo text.
        /// </summary>
        public string ToSerializeString() {
            return LeftLowerFront.Geo + " " + RightUpperBack.Geo;
        }

        /// <summary>
        /// Returns a new box built by the copy constructor, so later changes to either box don't
        /// affect the other.
        /// </summary>
        public virtual object Clone() {
            return new BoundingBox3D(this);
        }

        /// <summary>
        /// Has no body; the box holds only two value-type vectors.
        /// </summary>
        public void Dispose() {
        }

        #region XNA transforms

        /// <summary>
        /// XNA-matrix version of the corner-enclosing transform: each corner goes through
        /// SlimToXna.V and XnaVector3.Transform, then per-axis min and max become the new corners.
        /// </summary>
        internal void Transform(XnaMatrix m) {
		 XnaVector3 llf = XnaVector3.Transform(SlimToXna.V(vecLeftLowerFront), m);
            XnaVector3 llb = XnaVector3.Transform(SlimToXna.V(vecLeftLowerBack), m);
            XnaVector3 luf = XnaVector3.Transform(SlimToXna.V(vecLeftUpperFront), m);
            XnaVector3 lub = XnaVector3.Transform(SlimToXna.V(vecLeftUpperBack), m);
            XnaVector3 rlf = XnaVector3.Transform(SlimToXna.V(vecRightLowerFront), m);
            XnaVector3 rlb = XnaVector3.Transform(SlimToXna.V(vecRightLowerBack), m);
            XnaVector3 ruf = XnaVector3.Transform(SlimToXna.V(vecRightUpperFront), m);
            XnaVector3 rub = XnaVector3.Transform(SlimToXna.V(vecRightUpperBack), m);

            _vecLeftLowerFront.X = Min(new[] {llf.X, llb.X, luf.X, lub.X, rlf.X, rlb.X, ruf.X, rub.X});
            _vecLeftLowerFront.Y = Min(new[] {llf.Y, llb.Y, luf.Y, lub.Y, rlf.Y, rlb.Y, ruf.Y, rub.Y});
            _vecLeftLowerFront.Z = Min(new[] {llf.Z, llb.Z, luf.Z, lub.Z, rlf.Z, rlb.Z, ruf.Z, rub.Z});

            _vecRightUpperBack.X = Max(new[] {llf.X, llb.X, luf.X, lub.X, rlf.X, rlb.X, ruf.X, rub.X});
            _vecRightUpperBack.Y = Max(new[] {llf.Y, llb.Y, luf.Y, lub.Y, rlf.Y, rlb.Y, ruf.Y, rub.Y});
            _vecRightUpperBack.Z = Max(new[] {llf.Z, llb.Z, luf.Z, lub.Z, rlf.Z, rlb.Z, ruf.Z, rub.Z});
        }

        /// <summary>
        /// Copies the box and applies the XNA-matrix corner-enclosing transform to the copy,
        /// leaving the input unchanged.
        /// </summary>
        internal static BoundingBox3D Transform(BoundingBox3D box, XnaMatrix m) {
            BoundingBox3D res = new BoundingBox3D(box);
            XnaVector3 llf = XnaVector3.Transform(SlimToXna.V(res.vecLeftLowerFront), m);
            XnaVector3 llb = XnaVector3.Transform(SlimToXna.V(res.vecLeftLowerBack), m);
            XnaVector3 luf = XnaVector3.Transform(SlimToXna.V(res.vecLeftUpperFront), m);
            XnaVector3 lub = XnaVector3.Transform(SlimToXna.V(res.vecLeftUpperBack), m);
            XnaVector3 rlf = XnaVector3.Transform(SlimToXna.V(res.vecRightLowerFront), m);
            XnaVector3 rlb = XnaVector3.Transform(SlimToXna.V(res.vecRightLowerBack), m);
            XnaVector3 ruf = XnaVector3.Transform(SlimToXna.V(res.vecRightUpperFront), m);
            XnaVector3 rub = XnaVector3.Transform(SlimToXna.V(res.vecRightUpperBack), m);

            res._vecLeftLowerFront.X = Min(new[] {llf.X, llb.X, luf.X, lub.X, rlf.X, rlb.X, ruf.X, rub.X});
            res._vecLeftLowerFront.Y = Min(new[] {llf.Y, llb.Y, luf.Y, lub.Y, rlf.Y, rlb.Y, ruf.Y, rub.Y});
            res._vecLeftLowerFront.Z = Min(new[] {llf.Z, llb.Z, luf.Z, lub.Z, rlf.Z, rlb.Z, ruf.Z, rub.Z});

            res._vecRightUpperBack.X = Max(new[] {llf.X, llb.X, luf.X, lub.X, rlf.X, rlb.X, ruf.X, rub.X});
            res._vecRightUpperBack.Y = Max(new[] {llf.Y, llb.Y, luf.Y, lub.Y, rlf.Y, rlb.Y, ruf.Y, rub.Y});
            res._vecRightUpperBack.Z = Max(new[] {llf.Z, llb.Z, luf.Z, lub.Z, rlf.Z, rlb.Z, ruf.Z, rub.Z});

            return res;
        }

        #endregion
    }
}
