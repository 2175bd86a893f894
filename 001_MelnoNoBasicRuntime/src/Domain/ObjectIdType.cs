namespace MelnoNo.BasicRuntime.Domain
{
    /// <summary>
    /// Kind of object an IObjectId refers to. The order sets the underlying numbers, so new members
    /// belong at the end.
    /// </summary>
    public enum ObjectIdType
    {
        /// <summary>
        /// A building base triangle
        /// </summary>
        BuildingTriangle,

        /// <summary>
        /// A terrain triangle
        /// </summary>
        TerrainTriangle,

        /// <summary>
        /// An overlay triangle
        /// </summary>
        Overlay,

        /// <summary>
        /// A lod2 triangle
        /// </summary>
        Building,

        /// <summary>
        /// A point on a pointcloud
        /// </summary>
        PointOnPointCloud,

        // the names that the desktop viewer's object tools use (p002)
        BUILDING_ID = Building,
        OVERLAY_ID = Overlay,
        LodX = Building,
        InstancedLodX = Building,

        // the names that the browser control's object tools use (p009)
        GML = Building,
        CityObject = Building,
        Attribute = BuildingTriangle,
        SurfaceId = BuildingTriangle,
        Terrain = TerrainTriangle
    }
}
