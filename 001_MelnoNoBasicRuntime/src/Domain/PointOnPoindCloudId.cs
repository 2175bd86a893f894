/*
 * Identifies a picked point in the point cloud by its position alone. The URL is always the main
 * model URL, and equality and hashing use the position plus that URL.
 */
using SlimMath;
using Shared.CCF3;
using Shared.Classes;

namespace MelnoNo.BasicRuntime.Domain
{
    public class PointOnPoindCloudId : IObjectId
    {
        /// <summary>
        /// The raw vector is wrapped in a new Location, which then serves as the identity for
        /// equality and hashing.
        /// </summary>
        internal PointOnPoindCloudId(Vector3 pos)
        {
            Position = new Location( pos);
        }
        
        public override bool Equals(object obj)
        {
            return Equals(obj as IObjectId);
        }

        public override int GetHashCode()
        {
            int hash = Position.GetHashCode();
            if (Url != null) hash = hash * 23 + Url.GetHashCode();
            return hash;
        }

        public bool Equals(IObjectId other)
        {
            PointOnPoindCloudId id = other as PointOnPoindCloudId;
            if (id == null) return false;
            return id.Position==Position && Url == id.Url;
        }

        public ObjectIdType Type
        {
            get { return ObjectIdType.PointOnPointCloud; }
        }

        public Location Position { get; protected set; }

        public ModelUrl Url
        {
            get { return ModelUrl.MainURL; }
        }
    }
}
