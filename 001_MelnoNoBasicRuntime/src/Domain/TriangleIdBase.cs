/*
 * Identifies a triangle of a building segment or of a terrain tile by its index, variant, first
 * corner position and model URL, with an optional global parent index typed per subclass. The
 * non-generic base does the shared equality and hashing. The generic layer adds the parent index
 * to both, and the two concrete classes fix the reported object type.
 */
using SlimMath;
using Shared.CCF3;
using Shared.Classes;

namespace MelnoNo.BasicRuntime.Domain
{
    public abstract class TriangleIdBase : IObjectId
    {
        public abstract ObjectIdType Type { get; }

        internal int Index { get; set; }
        internal int Variant { get; private set; }
        internal Location _locPos1 { get; private set; }
        internal Location _locPos2 { get; private set; }
        internal Location _locPos3 { get; private set; }

        /// <summary>
        /// Corners are stored through Clone(), and a null corner stays null.
        /// </summary>
        protected TriangleIdBase(int iIndex, int iVariant, ModelUrl url, Location pos1 , Location pos2, Location pos3)
        {
            Index = iIndex;
            Variant = iVariant;
            _locPos1 = pos1 != null ? pos1.Clone() : null;
            _locPos2 = pos2 != null ? pos2.Clone() : null;
            _locPos3 = pos3 != null ? pos3.Clone() : null;
            Url = url;
        }

        internal abstract bool IsParentSet { get; }

        /// <summary>
        /// Position is the first corner. Setting it replaces that corner and so changes the hash
        /// code, so an ID should not be moved while it sits in a hash-based collection.
        /// </summary>
        public Location Position { get { return _locPos1; } internal set { _locPos1 = value; } }
        public ModelUrl Url { get; private set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as IObjectId);
        }

        /// <summary>
        /// Index is left out of the hash but checked in Equals, which still keeps equal IDs hashing
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = _locPos1.GetHashCode();
            hash = hash * 23 + Variant.GetHashCode();
            hash = hash * 23 + Type.GetHashCode();
            if (Url != null) hash = hash * 23 + Url.GetHashCode();
            return hash;
        }

        /// <summary>
        /// This overload ignores the parent segment index; only the generic subclass's
        /// Equals(object) compares it.
        /// </summary>
        public bool Equals(IObjectId other)
        {
            TriangleIdBase id = other as TriangleIdBase;
            if (id == null) return false;
            return id.Type == Type && id.Index == Index && id._locPos1 == _locPos1 && id.Variant == Variant && Url == id.Url;
        }
    }

    public abstract class TriangleIdBase<T> : TriangleIdBase where T : GlobalIdxBase<T>
    {
        internal T ParentSegmentIndex { get; private set; }

        internal override bool IsParentSet { get { return ParentSegmentIndex != null; } }

        internal TriangleIdBase(int iIndex, int iVariant, Location pos1, Location pos2, Location pos3, ModelUrl url, T globalSegmentIdx)
            : base(iIndex, iVariant, url, pos1, pos2, pos3)
        {
            SetParentIdx(globalSegmentIdx);
        }

        public override bool Equals(object obj)
        {
            TriangleIdBase<T> id = obj as TriangleIdBase<T>;
            if (id == null) return false;
            // Once the base fields match, the parents must match too. A set parent on the other ID
            // is compared with ours, and when the other has none, ours must be null as well.
            if (base.Equals(obj))
            {
                if(id.ParentSegmentIndex != null) return id.ParentSegmentIndex.Equals(ParentSegmentIndex);
                if (ParentSegmentIndex == null) return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            if (ParentSegmentIndex != null) hash = hash * 23 + ParentSegmentIndex.GetHashCode();
            return hash;
        }

        protected void SetParentIdx(T globalSegmentIdx)
        {
            if(globalSegmentIdx != null && globalSegmentIdx.X == 0 ) {/*ok, its a global index*/}
            ParentSegmentIndex = globalSegmentIdx;
        }
    }

    public class SegmentTriangleId : TriangleIdBase<GlobalSegmentIdx>
    {
        public SegmentTriangleId(int iIndex, int iVariant, Location pos1, Location pos2, Location pos3, ModelUrl url, GlobalSegmentIdx globalSegmentIdx)
            : base(iIndex, iVariant, pos1, pos2, pos3, url, globalSegmentIdx)
        {
        }

        /// <summary>
        /// Exposes the protected setter inside the assembly, so a segment triangle's parent can be
        /// attached after construction.
        /// </summary>
        internal void SetParentIdx(GlobalSegmentIdx idx)
        {
            base.SetParentIdx(idx);
        }

        public override ObjectIdType Type
        {
            get { return ObjectIdType.BuildingTriangle; }
        }
    }

    public class TINTriangleId : TriangleIdBase<GlobalTileIdx>
    {
        public TINTriangleId(int iIndex, int iVariant, Location pos1, Location pos2, Location pos3, ModelUrl url, GlobalTileIdx globalIdx)
            : base(iIndex, iVariant, pos1, pos2, pos3, url, globalIdx)
        {
        }

        public override ObjectIdType Type
        {
            get { return ObjectIdType.TerrainTriangle; }
        }
    }
}
