using System.Collections;
using MelnoNo.BasicRuntime.Loader;

namespace MelnoNo.BasicRuntime.CCF
{
    /// <summary>
    /// Operative representation variant of a block
    /// </summary>
    internal class BlockGeometryVariant
    {
        /// <summary>
        /// Buffer id of a variant that is not yet loaded
        /// </summary>
        public const int Unloaded = -1;

        /// <summary>
        /// These GPU buffers are stored here only. Nothing in this class creates or disposes them.
        /// </summary>
        internal Microsoft.Xna.Framework.Graphics.IndexBuffer _bufIndices;
        internal Microsoft.Xna.Framework.Graphics.VertexBuffer _bufVertices;
        /// <summary>
        /// Buffer id; -1 == not yet loaded
        /// </summary>
        internal int _iBufferId = Unloaded;
        /// <summary>
        /// Memory size of the index buffer
        /// </summary>
        internal int _iIndexBufferSize;
        /// <summary>
        /// Data for segments (only available for kLOD0); Grid specifies the different geometry depending on location
        /// </summary>
        internal Segment[,] _arrSegments { get; set; }
        /// <summary>
        /// is available for role = TIN defines role definitions equal to segments buildings may become TINTile types
        /// </summary>
        internal TINTile[,] _arrTINTiles { get; set; }
        /// <summary>
        /// 16 or 32 bit index buffer
        /// </summary>
        internal Microsoft.Xna.Framework.Graphics.IndexElementSize _indexSize;
        /// <summary>
        /// enumerator for segments
        /// </summary>
        internal IEnumerable SegmentsEnumerable
        {
            // The 2D grid is enumerated element by element across both dimensions. The result is
            // null when there are no segments.
            get { return this._arrSegments; }
        }

        /// <summary>
        /// index number size 2 or 4 bytes
        /// </summary>
        internal int IndexSizeBytes
        {
            // Any value other than SixteenBits is treated as 4-byte indices.
            get { return this._indexSize == Microsoft.Xna.Framework.Graphics.IndexElementSize.SixteenBits ? 2 : 4; }
        }

        // TinTiles LOD2
        /// <summary>
        /// enumerator for TIN tiles
        /// </summary>
        internal IEnumerable TINTileEnumerable
        {
            // The result is null when no TIN tiles have been set.
            get { return this._arrTINTiles; }
        }
        /// <summary>
        /// Memory size of the vertex buffer
        /// </summary>
        internal int _iVertexBufferSize;
    }
}
