namespace WebViewer
{
    /// <summary>
    /// Static container that only groups the layer enums.
    /// </summary>
    public static class LAYER
    {
        /// <summary>
        /// Big categories.
        /// </summary>
        public enum TYPE { LAYER_BASIC, LAYER_GEOMETRY, LAYER_TERRAINTEXTURE };
        /// <summary>
        /// Names for layers in LAYER_BASIC
        /// </summary>
        public enum BASIC { LAYER_BASIC_TERRAIN = 0, LAYER_BASIC_OBJECTS = 1, LAYER_BASIC_OBJECTTEXTURES = 2, LAYER_BASIC_OBJECTMATERIALS = 3, LAYER_BASIC_POINTCLOUD = 4, LAYER_BASIC_PANORAMA = 5 };
    }
}
