/*
 * Models one placed copy of a shared OverlayPrototype. It holds the copy's name, position,
 * orientation, scaling, optional world matrix and per-part material overrides, and from these it
 * builds a cached world matrix and bounding box. Each setter that moves or reshapes the overlay
 * marks both caches invalid. It then tells the grid manager through UpdateParentGrid before
 * raising its own event, so the grid can re-file the overlay before listeners run. The constructor
 * raises the prototype's RefCount and, for most kinds, its OverlayInstanceCount; Dispose lowers
 * RefCount and takes the overlay out of its grid. Rendering calls SetRenderStates and
 * RenderThisPart for each part, and picking goes through Collision, which tries the cached box
 * before the prototype's exact test.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Xna.Framework.Graphics;
using MelnoNo.BasicRuntime.Collision;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Utils;
using SlimMath;

using Shared.CCF3;
using Shared.Classes;
using Shared.Interfaces;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Plane = SlimMath.Plane;
using Vector3 = SlimMath.Vector3;

namespace MelnoNo.BasicRuntime.Overlays
{
    public class Overlay : ICollisionObject, IDisposable, IObjectId
    {
        /// <summary>
        /// Hashes the whole file with MD5 and returns the digest as BitConverter text: 16 bytes
        /// become 16 uppercase hex pairs joined by hyphens, 47 characters in all. The file is
        /// opened read-only with FileShare.Read, so other readers can keep it open; a missing file
        /// throws from the FileStream constructor.
        /// </summary>
        public static string GetFileHashCode(string strFilename)
        {
            string strFilenameHashCode;

            HashAlgorithm md5 = HashAlgorithm.Create("MD5");
            using (Stream stream = new FileStream(strFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                byte[] sum = md5.ComputeHash(stream);
                // BitConverter.ToString writes bytes in array order, so the digest bytes 0x1A and
                // 0x2B come out as "1A-2B".
                strFilenameHashCode = BitConverter.ToString(sum);
            }
            return strFilenameHashCode;
        }

        #region Non-public

        public enum OverlayKind
        {
            Stock,
            Static,
            Dynamic,
            Vector,
            // an overlay drawn like Vector ones, with materials and textures
            Solid,
            // the flag that the overlay service adds to Stock for clickable overlays; every Stock
            // overlay can be picked, so it adds nothing to the kind
            Clickable = Stock,
            // the names that the desktop runtime's readers and feature layers use; a feature
            // layer's overlays are made at run time with no model variant, as Stock ones are
            STATIC = Stock,
            DELAUNY = Dynamic,
            // the names that the desktop viewer's tools use (p002): the user's own overlays, and the
            // model's pickable footprints
            User = Dynamic,
            FOOTPRINT = Stock
        }

        public enum OverlayRenderType
        {
            Colored,
            Textured,
            // the cylinder render types that the overlay service asks for
            TriangleStrip = Colored,
            TriangleStripWithNormals = Textured,
            // the names that the desktop runtime's readers use (AbstractReader.CreatePrototype
            // makes every imported prototype textured whatever it is given)
            BASIC = Colored,
            ALL = Textured,
            OrthoImage = Textured
        }

        #region Parenting

        internal event EventHandler PrototypeChanged;
        internal event EventHandler<EventArgs<Vector3>> PositionChanged;
        internal event EventHandler MatrixChanged;
        internal event EventHandler<EventArgs<Triple<string>>> NameChanged;
        internal event EventHandler VisibleChanged;
        internal event EventHandler Disposed;

        /// <summary>
        /// Set only by the constructor. The constructor requires a real variant for Static overlays
        /// and GlobalGridIdx.NoVariant for every other kind.
        /// </summary>
        internal int Variant { get; private set; }

        public string PrototypeName
        {
            get { return _prototype.Name; }
        }

        /// <summary>
        /// Null while the overlay sits in no grid cell, for example before
        /// RegisterEventsAndInsertGrid or after Dispose.
        /// </summary>
        internal GlobalGridIdx GridIndex
        {
            get
            {
                if (_gridParent == null)
                {
                    return null;
                }
                return _gridParent.Idx;
            }
        }

        internal OverlayGrid GridParent
        {
            get { return _gridParent; }
        }

        public Overlay.OverlayKind Kind { get; private set; }

        internal OverlayRenderType RenderType
        {
            get { return _prototype.RenderType; }
        }

        /// <summary>
        /// Always 0 at this level; it is virtual so derived overlays can report their own level.
        /// </summary>
        internal virtual int LOD
        {
            get { return 0; }
        }

        #endregion

        private readonly IOverlayGridManager _overlayManager;
        /// <summary>
        /// The grid cell that currently holds this overlay. Dispose uses it as a lock and then sets
        /// it back to null.
        /// </summary>
        internal OverlayGrid _gridParent;

        #endregion

        #region Public Properties

        private string _strName;
        private OverlayPrototype _prototype;

        /// <summary>
        /// Material overrides keyed by prototype part. Parts missing from this map fall back to the
        /// prototype's MaterialPool. Dispose sets the map to null.
        /// </summary>
        internal IDictionary<OverlayGeometryPart, OverlayMaterial> _dicCustomMaterials;

        /// <summary>
        /// Position in model coordinates, taken from Location.Model; Position wraps it back into a
        /// new Location on each read.
        /// </summary>
        protected internal Vector3 _vecPosition;
        protected Vector3 _vecOrientation;
        protected Vector3 _vecScaling;
        private bool _visible;

        /// <summary>
        /// Extents of the prototype's identity bounding box, before scaling. Width, Depth and
        /// Height multiply these by Scaling.
        /// </summary>
        protected float _fWidth;
        protected float _fHeight;
        protected float _fDepth;

        private bool _bIgnoreBalancePoint;

        /// <summary>
        /// Lazily computed world matrix and bounding box, built through OnCalculateMatrix and
        /// OnCalculateBoundingBox. Every setter that changes placement calls MarkInvalid on both.
        /// </summary>
        protected BufferedType<Matrix> _btTransformation;
        protected BufferedType<BoundingBox3D> _btBoundingBox;

        protected bool _bTransformationMatrixSet;
        /// <summary>
        /// Only used when _bTransformationMatrixSet is true, which means a non-identity matrix was
        /// assigned through World or the constructor.
        /// </summary>
        protected Matrix _matTransformation;

        public bool AlwaysOnTop { get; set; }

        public bool Visible
        {
            get { return _visible; }
            // VisibleChanged fires only on a real change, and unlike the placement setters this
            // one does not notify the grid manager.
            set
            { 
                bool bReallyChanged = _visible != value;
        
                _visible = value;

                if (bReallyChanged)
                    FireVisibleChanged();
            }
        }

        public object Tag { get; set; }

        public bool IgnoreBalancePoint
        {
            get { return _bIgnoreBalancePoint; }
            // The balance point changes both the matrix and the box, so both caches are dropped.
            // Assigning the same value does nothing.
            set
            {
                if (_bIgnoreBalancePoint == value)
                    return;

                _bIgnoreBalancePoint = value;

                _btBoundingBox.MarkInvalid();
                _btTransformation.MarkInvalid();
            }
        }

        public BoundingBox3D BoundingBox
        {
            get
            { return _btBoundingBox.Value; }
        }

        public int VertexCount
        {
            get
            { return _prototype.VertexCount; }
        }

        public string Name
        {
            get
            { return _strName; }
            // Null or empty names are rejected. A NameChanged handler receives the prototype name,
            // the old name and the new name, and may throw DoubleNameException; the old name is
            // then restored before the exception is passed on.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("Overlay.Name");
                }

                if (_strName == value)
                {
                    return;
                }

                string strOldName = _strName;
                // The name is switched before the handlers run, so they already see the new value
                // through Name.
                _strName = value;
                try
                {
                    if (NameChanged != null)
                    {
                        NameChanged(this, new EventArgs<Triple<string>>(
                                              new Triple<string>(Prototype.Name, strOldName, value)));
                    }
                }
                catch (DoubleNameException)
                {
                    _strName = strOldName;
                    throw;
                }
            }
        }

        public virtual int PartCount
        {
            get
            { return Prototype == null ? 0 : Prototype.PartCount; }
        }

        public float X
        {
            get { return _vecPosition.X; }
            // The event carries the old position so the grid manager can find the cell the overlay
            // is leaving. The event is raised outside the lock.
            set
            {
                if (value == _vecPosition.X)
                    return;

                Vector3 vecOldPos = _vecPosition;
                // The write and the cache invalidation happen together under the instance lock. A
                // reader holding the same lock never sees a moved position with a stale matrix.
                lock (this)
                {
                    _vecPosition.X = value;
                    _btTransformation.MarkInvalid();
                    _btBoundingBox.MarkInvalid();
                }
                FireEvent(PositionChanged, new EventArgs<Vector3>(vecOldPos));
            }
        }

        public float Y
        {
            get { return _vecPosition.Y; }
            set
            {
                if (value == _vecPosition.Y)
                    return;

                Vector3 vecOldPos = _vecPosition;
                lock (this)
                {
                    _vecPosition.Y = value;
                    _btTransformation.MarkInvalid();
                    _btBoundingBox.MarkInvalid();
                }
                FireEvent(PositionChanged, new EventArgs<Vector3>(vecOldPos));
            }
        }

        public float Z
        {
            get { return _vecPosition.Z; }
            set
            {
                if (value == _vecPosition.Z)
                    return;

                Vector3 vecOldPos = _vecPosition;
                lock (this)
                {
                    _vecPosition.Z = value;
                    _btTransformation.MarkInvalid();
                    _btBoundingBox.MarkInvalid();
                }
                FireEvent(PositionChanged, new EventArgs<Vector3>(vecOldPos));
            }
        }

        public OverlayPrototype Prototype
        {
            get { return _prototype; }
            // Takes on the new prototype's identity extents and drops the cached matrix and box.
            // Only OverlayInstanceCount on the new prototype is raised, and only for kinds other
            // than Stock and Vector; RefCount is not touched here.
            protected internal set
            {
                if (_prototype != value)
                {
                    _prototype = value;

                    if (Kind != OverlayKind.Stock && Kind != OverlayKind.Vector)
                        _prototype.OverlayInstanceCount++;

                    BoundingBox3D bbIdentity = _prototype.GetBoundingBoxIdentity();
                    _fWidth = bbIdentity.Width;
                    _fDepth = bbIdentity.Depth;
                    _fHeight = bbIdentity.Height;

                    _btTransformation.MarkInvalid();
                    _btBoundingBox.MarkInvalid();

                    FireEvent(PrototypeChanged, new EventArgs());
                }
            }
        }

        public ReadOnlyCollection<ITriangle> Triangles
        {
            // Builds a new list on every read and skips line and point primitives. Each vertex is
            // shifted by the position only, without scaling, rotation or balance point, and is
            // then converted through Location to its Geo form.
            get
            {
                List<ITriangle> list = new List<ITriangle>();

                if (_prototype.Parts != null)
                {
                    foreach (List<OverlayGeometryPart> parts in _prototype.Parts.Values)
                    {
                        foreach (var part in parts)
                        {
                            if (part.Type != PrimitiveType.LineList && part.Type != PrimitiveType.LineStrip && 
                                part.Type != PrimitiveType.PointList)
                            {
                                foreach (MelnoNo.BasicRuntime.Geometry.Triangle t in part.Triangles)
                                {
                                    Geometry.Triangle tNew = new Geometry.Triangle(
                                        t.P1 + _vecPosition, t.P2 + _vecPosition, t.P3 + _vecPosition);

                                    Shared.Classes.Location p1 = new Location(tNew.P1);
                                    Shared.Classes.Location p2 = new Location(tNew.P2);
                                    Shared.Classes.Location p3 = new Location(tNew.P3);
                                    Shared.Classes.Triangle tr = new Shared.Classes.Triangle(p1.Geo, p2.Geo, p3.Geo);
                                    list.Add(tr);
                                }
                            }
                        }
                    }
                }

                return list.AsReadOnly();
            }
        }


        public Location Position
        {
            get { return new Location(_vecPosition); }
            // Compares in model coordinates, so a Location with the same Model vector counts as no
            // change and raises no event.
            set
            {
                if (value.Model == _vecPosition)
                    return;

                Vector3 vecOldPos = _vecPosition;
                lock (this)
                {
                    _vecPosition = value.Model;
                    _btTransformation.MarkInvalid();
                    _btBoundingBox.MarkInvalid();
                }
                FireEvent(PositionChanged, new EventArgs<Vector3>(vecOldPos));
            }
        }


        public ModelUrl Url
        {
            get { return ModelUrl.MainURL; }
        }

        #endregion

        public override bool Equals(object obj)
        {
            // Equality is by reference: the overloads below end in this == other, and Overlay
            // defines no == operator of its own.
            return Equals(obj as Overlay);
        }

        public override int GetHashCode()
        {
            // Mixes kind, name and prototype with a multiplier of 23. Null name or prototype terms
            // are skipped, so an overlay with neither hashes to Kind alone.
            int hash = Kind.GetHashCode();
            if (_strName != null)
            {
                hash = (hash * 23) + _strName.GetHashCode();
            }
            if (Prototype != null)
            {
                hash = (hash * 23) + Prototype.GetHashCode();
            }
            return hash;
        }

        public bool Equals(IObjectId other)
        {
            return Equals(other as Overlay);
        }

        public bool Equals(Overlay other)
        {
            if (other == null)
            {
                return false;
            }
            return this == other;
        }

        #region Scaling, Orientation, Ground(y==0) shifts

        public virtual Vector3 Scaling
        {
            get { return _vecScaling; }
            // The equality test and the write happen under the same lock, and the return inside
            // the lock skips the event when nothing changed.
            set
            {
                lock (this)
                {
                    if (value == _vecScaling)
                        return;

                    _vecScaling = value;
                    _btTransformation.MarkInvalid();
                    _btBoundingBox.MarkInvalid();
                }

                FireEvent(MatrixChanged, new EventArgs());
            }
        }

        public Vector3 Orientation
        {
            get { return _vecOrientation; }
            set
            {
                // Each angle is reduced modulo 2π, and C#'s % keeps the sign of the dividend. For
                // example 7 becomes about 0.717 and -7 becomes about -0.717. The reduced values
                // are what get compared and stored.
                float x = value.X%(2 * MathHelper.Math.PIfloat);
                float y = value.Y%(2 * MathHelper.Math.PIfloat);
                float z = value.Z%(2 * MathHelper.Math.PIfloat);

                if (x == _vecOrientation.X && y == _vecOrientation.Y && z == _vecOrientation.Z)
                    return;

                lock (this)
                {
                    _vecOrientation.X = value.X % (2 * MathHelper.Math.PIfloat);
                    _vecOrientation.Y = value.Y % (2 * MathHelper.Math.PIfloat);
                    _vecOrientation.Z = value.Z % (2 * MathHelper.Math.PIfloat);

                    _btBoundingBox.MarkInvalid();
                    _btTransformation.MarkInvalid();
                }

                FireEvent(MatrixChanged, new EventArgs());
            }
        }

        public Location DeepestPoint
        {
            // X and Y come from the box centre and Z from RightLowerFront, all read in Geo
            // coordinates. The box is read three times, and the lock keeps a setter on another
            // thread from changing it between reads.
            get
            {
                lock (this)
                {
                    return new Location(BoundingBox.Center.Geo.X, BoundingBox.Center.Geo.Y,
                                        BoundingBox.RightLowerFront.Geo.Z);
                }
            }
        }

        internal bool HasCustomMaterials
        {
            get
            {
                if(_dicCustomMaterials!=null&&_dicCustomMaterials.Count>0)
                {
                    return true;
                }
                return false;
            }
        }

        internal bool CustomDisableTextures { get; set; }
        #endregion

        #region World transformation

        public Matrix World
        {
            get
            { return _btTransformation.Value; }
            // Assigning Matrix.Identity clears _bTransformationMatrixSet, so OnCalculateMatrix
            // then builds from identity as if no matrix had been set.
            set
            {
                if (_matTransformation == value)
                    return;

                _matTransformation = value;
                _bTransformationMatrixSet = Matrix.Identity != value;

                _btBoundingBox.MarkInvalid();
                _btTransformation.MarkInvalid();

                FireEvent(MatrixChanged, new EventArgs());
            }
        }

        /// <summary>
        /// Copies the two fields and drops the cached matrix and box. MatrixChanged does not fire.
        /// </summary>
        public void SetWorldMatrixFromOtherOverlay(Overlay other)
        {
            // Copies only the raw matrix and its flag. Balance point, scaling, orientation and
            // position are still applied on top of it by OnCalculateMatrix.
            _bTransformationMatrixSet = other._bTransformationMatrixSet;
            _matTransformation = other._matTransformation;
            _btTransformation.MarkInvalid();
            _btBoundingBox.MarkInvalid();
        }
        #endregion


        internal IDictionary<OverlayGeometryPart, OverlayMaterial> CustomMaterials
        {
            get { return _dicCustomMaterials; }
        }

        /// <summary>
        /// Identity box extent times the matching scale. Width uses X, Depth uses Z and Height uses
        /// Y; for example a width of 2 with Scaling.X of 3 gives 6.
        /// </summary>
        public float Width
        {
            get { return _fWidth*Scaling.X; }
        }

        public float Depth
        {
            get { return _fDepth*Scaling.Z; }
        }

        public float Height
        {
            get { return _fHeight*Scaling.Y; }
        }

        public float OriginalWidth
        {
            get { return _fWidth; }
        }

        public float OriginalDepth
        {
            get { return _fDepth; }
        }

        public float OriginalHeight
        {
            get { return _fHeight; }
        }


        internal void FireVisibleChanged()
        {
            if (VisibleChanged != null)
                VisibleChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Checks the public index against PartCount, looks up the part and returns the effective
        /// material for it.
        /// </summary>
        public virtual OverlayMaterial GetPartMaterial(int iPartIndex)
        {
            if (iPartIndex < 0 || iPartIndex > (PartCount - 1))
            {
                throw new IndexOutOfRangeException("Index of Overlaypath was out of range");
            }

            if (Prototype == null)
            {
                throw new ObjectDisposedException("Object disposed");
            }
            OverlayGeometryPart part = Prototype.GetPart(iPartIndex);
            return GetPartMaterial(part);
        }

        /// <summary>
        /// A custom override wins over the prototype's pooled material. Both are returned as
        /// clones, so editing the result changes neither the override nor the pool.
        /// </summary>
        internal virtual OverlayMaterial GetPartMaterial(OverlayGeometryPart part)
        {
            if (_dicCustomMaterials.ContainsKey(part))
            {
                return (OverlayMaterial) _dicCustomMaterials[part].Clone();
            }
            return (OverlayMaterial) Prototype.MaterialPool[part.MaterialIndex].Clone();
        }

        /// <summary>
        /// Stores the given material instance as the override for that part, replacing any earlier
        /// one; the instance is not cloned. Requires a prototype and a valid part index for
        /// GetPart.
        /// </summary>
        public virtual void SetPartMaterial(int iPartIndex, OverlayMaterial material)
        {
            OverlayGeometryPart part = Prototype.GetPart(iPartIndex);
            if (_dicCustomMaterials.ContainsKey(part))
            {
                _dicCustomMaterials[part] = material;
            }
            else
            {
                _dicCustomMaterials.Add(part, material);
            }
        }

        internal virtual void SetRenderStates(GraphicsDevice dxDevice, bool bEnableDepthBufferWriteEnable)
        {
            // The current device states are read first so each state is written only when it
            // actually has to change.
            bool bOldDepthBufferEnable = dxDevice.RenderState.DepthBufferEnable;
            bool bOldDepthBufferWriteEnable = dxDevice.RenderState.DepthBufferWriteEnable;

            // Always-on-top overlays turn off both the depth test and depth writes. All other
            // overlays turn the depth test on and set depth writes to the caller's choice.
            if (AlwaysOnTop)
            {
                if (bOldDepthBufferEnable)
                {
                    dxDevice.RenderState.DepthBufferEnable = false;
                }
                if (bOldDepthBufferWriteEnable)
                {
                    dxDevice.RenderState.DepthBufferWriteEnable = false;
                }
            }
            else
            {
                if (!bOldDepthBufferEnable)
                {
                    dxDevice.RenderState.DepthBufferEnable = true;
                }
                if (bOldDepthBufferWriteEnable != bEnableDepthBufferWriteEnable)
                {
                    dxDevice.RenderState.DepthBufferWriteEnable = bEnableDepthBufferWriteEnable;
                }
            }
        }

        /// <summary>
        /// Does nothing at this level; SetRenderStates saves no state for it to restore.
        /// </summary>
        internal virtual void ResetRenderStates(GraphicsDevice dxDevice)
        {
        }

        public override string ToString()
        {
            return Name;
        }

        #region GetShapeData

        /// <summary>
        /// Returns one (type, column name, value) triple per entry of types, filled by column
        /// position 0 to 15; more than 16 types throws. columnNames must be at least as long as
        /// types. box supplies the unscaled extents that are multiplied by the scaling.
        /// </summary>
        internal List<Triple<Type, string, object>> GetShapeData(Type[] types, string[] columnNames, BoundingBox3D box)
        {
            List<Triple<Type, string, object>> data = new List<Triple<Type, string, object>>();
            double xScale;
            double yScale;
            double zScale;
            double xRot;
            double yRot;
            double zRot;
            ImplicitGeometryScaleType geometryScale = ImplicitGeometryScaleType.Normal;

            // With Y as the up axis, Y and Z are swapped on output: yScale takes Scaling.Z times
            // Depth, zScale takes Scaling.Y times Height, and the Y and Z rotations swap the same
            // way.
            if (Location.UpAxis == CoordinateSystemAxis.Y)
            {
                xScale = _vecScaling.X*box.Width;
                yScale = _vecScaling.Z*box.Depth;
                zScale = _vecScaling.Y*box.Height;

                // Radians are turned into degrees; for example an orientation of π/2 is written as
                // 90.
                xRot = Orientation.X*180/Math.PI;
                yRot = Orientation.Z*180/Math.PI;
                zRot = Orientation.Y*180/Math.PI;
            }
            else
            {
                xScale = _vecScaling.X*box.Width;
                yScale = _vecScaling.Y*box.Depth;
                zScale = _vecScaling.Z*box.Height;

                xRot = Orientation.X*180/Math.PI;
                yRot = Orientation.Y*180/Math.PI;
                zRot = Orientation.Z*180/Math.PI;
            }

            // Shifts and the relative reference are always written as zero and null.
            double xShift = 0;
            double zShift = 0;
            double yShift = 0;

            string strRelativReference = null;
            for (int i = 0; i < types.Length; i++)
            {
                object obj;
                switch (i)
                {
                    case 0:
                        obj = Name;
                        break;
                    case 1:
                        obj = Prototype.Name;
                        break;
                    case 2:
                        obj = xScale;
                        break;
                    case 3:
                        obj = yScale;
                        break;
                    case 4:
                        obj = zScale;
                        break;
                    case 5:
                        obj = xRot;
                        break;
                    case 6:
                        obj = yRot;
                        break;
                    case 7:
                        obj = zRot;
                        break;
                    case 8:
                        obj = xShift;
                        break;
                    case 9:
                        obj = yShift;
                        break;
                    case 10:
                        obj = zShift;
                        break;
                    case 11:
                        obj = strRelativReference;
                        break;
                    case 12:
                        obj = -1;
                        break;
                    case 13:
                        obj = null;
                        break;
                    case 14:
                        obj = Convert.ToInt32(ImplicitGeometryType.OverlayInstance);
                        break;
                    case 15:
                        obj = Convert.ToInt32(geometryScale);
                        break;
                    default:
                        throw new Exception("GetShapeData wrong column count");
                }
                Triple<Type, string, object> singleData = new Triple<Type, string, object>(types[i], columnNames[i], obj);
                data.Add(singleData);
            }
            return data;
        }

        #endregion

        internal Overlay(string strName, IOverlayGridManager overlayManager, OverlayPrototype prototype,
                         EventHandler evDisposed, OverlayKind kind)
            : this(strName, overlayManager, prototype, evDisposed, kind, GlobalGridIdx.NoVariant,
                   new Shared.Classes.Location(new Vector3()), new Vector3(0, 0, 0), new Vector3(1, 1, 1), false,
                   Matrix.Identity)
        {
        }

        internal Overlay(string strName, IOverlayGridManager overlayManager, OverlayPrototype prototype,
                         EventHandler evDisposed, OverlayKind kind, int iVariant, Location position, Vector3 orientation,
                         Vector3 scaling, bool ignoreBalancePoint, Matrix world)
        {
            // Static overlays must carry a grid variant and every other kind must carry NoVariant.
            // Any mismatch throws before any counter is touched.
            if (kind == OverlayKind.Static && iVariant == GlobalGridIdx.NoVariant)
            {
                throw new Exception("Wrong usage: kind == OverlayKind.Dynamic && iVariant == GlobalGridIdx.NoVariant");
            }

            if (kind != OverlayKind.Static && iVariant != GlobalGridIdx.NoVariant)
            {
                throw new Exception("Wrong usage: kind != OverlayKind.Dynamic && iVariant != GlobalGridIdx.NoVariant");
            }

            _overlayManager = overlayManager;
            _prototype = prototype;
            if (_prototype != null)
            {
                // Name defaulting and counting happen under the prototype lock. With RefCount at
                // 3, an unnamed overlay of a prototype named Tree becomes "Tree (NoId #3)" before
                // RefCount rises to 4.
                lock (Prototype)
                {
                    if (strName == null)
                    {
                        strName = _prototype.Name + " (NoId #" + prototype.RefCount + ")";
                    }
                    // Stock and Vector overlays only add to RefCount. Every other kind also adds
                    // to OverlayInstanceCount.
                    switch (kind)
                    {
                        case OverlayKind.Stock:
                            break;

                        case OverlayKind.Vector:
                            break;

                        default:
                            _prototype.OverlayInstanceCount++;
                            break;
                    }
                    _prototype.RefCount++;
                }
            }

            Disposed += evDisposed;

            Kind = kind;
            _strName = strName;
            // No handler other than evDisposed is attached yet, and the setter raises
            // VisibleChanged only, so the caches created below are not needed at this point.
            Visible = true;
            Variant = iVariant;

            // The caches are created only after the setters used above, because the placement
            // setters call MarkInvalid on them.
            _btTransformation = new BufferedType<Matrix>(OnCalculateMatrix);
            _btBoundingBox = new BufferedType<BoundingBox3D>(OnCalculateBoundingBox);

            _dicCustomMaterials = new Dictionary<OverlayGeometryPart, OverlayMaterial>();

            _vecScaling = scaling;
            _vecPosition = position.Model;
            _vecOrientation = orientation;

            _bIgnoreBalancePoint = ignoreBalancePoint;
            _matTransformation = world;
            // Same rule as the World setter: an identity matrix counts as not set.
            _bTransformationMatrixSet = Matrix.Identity != world;
            _btTransformation.MarkInvalid();

            // With a null prototype the extents stay 0, so Width, Depth and Height all read 0.
            if (_prototype != null)
            {
                BoundingBox3D bbIdentity = _prototype.GetBoundingBoxIdentity();
                _fWidth = bbIdentity.Width;
                _fDepth = bbIdentity.Depth;
                _fHeight = bbIdentity.Height;
            }
        }

        internal virtual Overlay CreateNewInstance(string strName, IOverlayGridManager overlayManager,
                                                   OverlayPrototype prototype, EventHandler evDisposed, OverlayKind kind)
        {
            // Virtual so that a derived overlay can produce a copy of its own type, with the short
            // constructor's defaults of no variant, zero placement and unit scaling.
            return new Overlay(strName, overlayManager, prototype, evDisposed, kind);
        }

        /// <summary>
        /// Copies placement through the public setters, so the position, scaling and orientation
        /// events fire and the grid is updated. The world matrix is copied silently.
        /// </summary>
        protected internal virtual void CloneValuesFromOtherOverlay(Overlay ov)
        {
            Position = ov.Position;

            Scaling = ov.Scaling;
            Orientation = ov.Orientation;
            SetWorldMatrixFromOtherOverlay(ov);

            // When the source has any override, each part's effective material is copied, pooled
            // ones included, so every part ends up with an override. This overlay's prototype must
            // have at least ov.PartCount parts.
            if (ov.HasCustomMaterials)
            {
                int partCount = ov.PartCount;
                for (int i = 0; i < partCount; i++)
                {
                    SetPartMaterial(i, ov.GetPartMaterial(i));
                }
            }

            CustomDisableTextures = ov.CustomDisableTextures;

            Visible = ov.Visible;

            AlwaysOnTop = ov.AlwaysOnTop;
            IgnoreBalancePoint = ov.IgnoreBalancePoint;

            Tag = ov.Tag;
        }

        public virtual void Dispose()
        {
            // Removal from the grid happens under the grid cell's lock, and _gridParent is cleared
            // so a second Dispose skips this step.
            if (_gridParent != null)
            {
                lock (_gridParent)
                {
                    _overlayManager.RemoveFromGrid(this);
                }
                _gridParent = null;
            }

            if (Prototype != null)
            lock (Prototype)
            {
                Prototype.RefCount--;
            }

            if (_dicCustomMaterials != null)
            {
                _dicCustomMaterials.Clear();
                _dicCustomMaterials = null;
            }

            // The caches are cleared last, and Disposed fires with null event arguments.
            _btTransformation.Clear();
            _btBoundingBox.Clear();

            if (Disposed != null)
                Disposed(this, null);
        }

        internal virtual bool RenderThisPart(OverlayGeometryPart p)
        {
            return RenderThisPart(p, false, 0.0f, null);
        }

        /// <summary>
        /// Parts are culled only when the distance test is asked for, the part has more than 200
        /// primitives and the camera is more than 200 away. A NaN sphere radius culls the part.
        /// </summary>
        internal virtual bool RenderThisPart(OverlayGeometryPart p, bool bDoDistanceTest, float fCameraDistance, Overlay ov)
        {
            if (bDoDistanceTest && p.PrimitiveCount > 200)
            {
                if (fCameraDistance > 200)
                {
                    BoundingBox3D bbTransformed = (BoundingBox3D) p.BoundingBox.Clone();
                    bbTransformed.Transform(ov.World);
                    float fSphereRadius = p.BoundingBox.SphereRadius;

                    if (float.IsNaN(fSphereRadius))
                        return false;

                    // 1000 × radius ÷ distance must be at least 1. For example, radius 0.5 at
                    // distance 600 gives about 0.83 and is culled, while radius 1 at distance 600
                    // gives about 1.67 and is drawn.
                    float fDistanceMax = 1000.0f * fSphereRadius / (1.0f * fCameraDistance);

                    if (fDistanceMax < 1.0f)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The grid manager is updated before any listener runs, with Vector3.Zero as the old
        /// position for events that carry none.
        /// </summary>
        private void FireEvent(EventHandler handler, EventArgs e)
        {
            UpdateParentGrid(this, e);

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Passes the old position on to the grid manager so it can find the cell the overlay is
        /// leaving.
        /// </summary>
        private void FireEvent(EventHandler<EventArgs<Vector3>> handler, EventArgs<Vector3> e)
        {
            UpdateParentGrid(this, e);

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Inserts the overlay into its grid the first time, using Vector3.Zero as the old
        /// position.
        /// </summary>
        internal void RegisterEventsAndInsertGrid()
        {
            _overlayManager.InternalUpdateParentGrid(this, Vector3.Zero);
        }

        #region ICollisionObject Members

        public ObjectIdType Type
        {
            get
            { return ObjectIdType.Overlay; }
        }

        /// <summary>
        /// The steps are ordered from cheap to expensive: visibility, prototype presence, the
        /// Collisionable flag, the ray against the cached box, and only then the prototype's exact
        /// test with the cached world matrix. Returns this overlay on a hit, otherwise null.
        /// </summary>
        public IObjectId Collision(Ray ray, ref IntersectInformation info)
        {
            if (!Visible)
                return null;

            if (Prototype == null)
                return null;

            if (Prototype != null && !Prototype.Collisionable)
                return null;

            if (_btBoundingBox.Value.RayIntersects(ray) &&
                Prototype.Collision(this, ray, _btTransformation.Value, ref info))
                return this;

            return null;
        }

        bool ICollisionObject.IsGeometryInSphere(Vector3 vecCenter, float radius, out float dist, out Vector3? minHitDir)
        {
            throw new NotSupportedException();
        }

        private void UpdateParentGrid(object sender, EventArgs<Vector3> eventArgs)
        {
            _overlayManager.InternalUpdateParentGrid(this, eventArgs.Value);
        }

        private void UpdateParentGrid(object sender, EventArgs eventArgs)
        {
            _overlayManager.InternalUpdateParentGrid(this, Vector3.Zero);
        }

        /// <summary>
        /// Matrices multiply left to right, so a vertex goes through the assigned World matrix,
        /// then a move that puts the balance point at the origin, then scale, then yaw/pitch/roll,
        /// then a move to position plus balance point. With balance point (1,0,0), position
        /// (10,0,0) and unit scale, the vertex (1,0,0) ends at (11,0,0).
        /// </summary>
        protected virtual void OnCalculateMatrix(object sender, EventArgs<Matrix> eventArgs)
        {
            Matrix mtxWorld;
            if (_bTransformationMatrixSet)
            {
                mtxWorld = _matTransformation;
            }
            else
            {
                mtxWorld = Matrix.Identity;
            }

            Microsoft.Xna.Framework.Vector3 vecDesiredBalancePointTranslationVector;
            vecDesiredBalancePointTranslationVector = new Microsoft.Xna.Framework.Vector3();
            if (!IgnoreBalancePoint)
            {
                Vector3 vecBalancePoint = Prototype.BalancePoint;
                vecDesiredBalancePointTranslationVector = -new Microsoft.Xna.Framework.Vector3(vecBalancePoint.X, vecBalancePoint.Y,
                                                                       vecBalancePoint.Z);

                mtxWorld *= Matrix.CreateTranslation(vecDesiredBalancePointTranslationVector);
            }

            // Both branches apply the same scale; only the balance-point moves above and below
            // depend on IgnoreBalancePoint.
            if(IgnoreBalancePoint)
            {
                mtxWorld *= Matrix.CreateScale(SlimToXna.V(Scaling));
            }
            else
            {
                mtxWorld *= Matrix.CreateScale(SlimToXna.V(Scaling));
            }

            // X is used as yaw, Y as pitch and Z as roll.
            mtxWorld *= Matrix.CreateFromYawPitchRoll(Orientation.X, Orientation.Y, Orientation.Z);
            // Adding back the balance point puts it at the position. With IgnoreBalancePoint the
            // vector is zero, so the model origin lands at the position.
            mtxWorld *= Matrix.CreateTranslation(SlimToXna.V(_vecPosition) - vecDesiredBalancePointTranslationVector);

            // The bounding box depends on this matrix, so it is marked stale each time the matrix
            // is rebuilt.
            _btBoundingBox.MarkInvalid();

            eventArgs.Value = mtxWorld;
        }

        protected virtual void OnCalculateBoundingBox(object sender, EventArgs<BoundingBox3D> eventArgs)
        {
            if (Prototype == null)
            {
                eventArgs.Value = BoundingBox3D.Empty;
                return;
            }

            // Reading _btTransformation.Value here rebuilds the matrix first if it is stale, so
            // the box always uses the current placement.
            eventArgs.Value = Prototype.GetBoundingBox(this, _btTransformation.Value);
        }

        #endregion
    }
}
