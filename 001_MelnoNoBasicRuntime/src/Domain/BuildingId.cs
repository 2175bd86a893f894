/*
 * Identifies a building by a string Id tied to the triangle it was found through. Variant, model
 * URL and position all come from the parent SegmentTriangleId. Equality and hashing combine the Id
 * with the parent's variant and URL.
 */
using MelnoNo.BasicRuntime.Loader;

using Shared.Classes;
using Shared.CCF3;

namespace MelnoNo.BasicRuntime.Domain
{
    public class BuildingId : IObjectId
    {
        internal SegmentTriangleId ParentId { get; private set; }

        /// <summary>
        /// The constructor takes only the parent, so Id is assigned afterwards. Equality and
        /// hashing both read it, so it must be set before the object goes into a set or dictionary.
        /// </summary>
        internal string Id { get; set; }

        internal BuildingId(SegmentTriangleId parent)
        {
            ParentId = parent;
        }

        public override string ToString()
        {
            return Id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IObjectId);
        }

        public override int GetHashCode()
        {
            int hash = Id.GetHashCode();
            hash = hash*23 + ParentId.Variant.GetHashCode();
            if (ParentId.Url != null) hash = hash * 23 + ParentId.Url.GetHashCode();
            return hash;
        }

        public bool Equals(IObjectId other)
        {
            BuildingId id = other as BuildingId;
            if (id == null) return false;
            return id.Id == Id && id.ParentId.Variant == ParentId.Variant && id.Url == Url;
        }

        public ObjectIdType Type
        {
            get { return ObjectIdType.Building; }
        }

        public Location Position
        {
            get { return ParentId.Position; }
            // Writes through to the parent triangle ID, so the parent's position changes as well.
            internal set { ParentId.Position = value; }
        }

        public ModelUrl Url
        {
            get { return ParentId.Url; }
        }
    }
}
