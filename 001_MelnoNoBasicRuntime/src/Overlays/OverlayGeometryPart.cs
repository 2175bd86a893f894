/*
 * Describes one drawable range of an overlay geometry buffer: its primitive type,
 * per-level-of-detail draw parameters and texture and material indices. When the part is built or
 * read from a stream, it picks a triangle builder that matches the primitive type and index width,
 * then reads the triangles at once to sum their area. The bounding box is derived from those same
 * triangles, and ray picking tests the box first and then each triangle. Line lists become thin
 * crossed bands so they can be picked, and point lists become degenerate triangles. Texture
 * resolution is computed on request from positions and texture coordinates while the buffer is
 * locked, and Serialize writes fields in the order the stream constructor reads them.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Collision;
using SlimMath;
using log4net;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using Shared.Interfaces;
using Triangle = MelnoNo.BasicRuntime.Geometry.Triangle;

namespace MelnoNo.BasicRuntime.Overlays
{
    /// <summary>
    /// a piece of overlay geometry
    /// </summary>
    public class OverlayGeometryPart:IDisposable
    {
        #region constants

        /// <summary>
        /// Half-width of the pick bands built around each line segment; each band spans 2 × 0.05 =
        /// 0.1 units across the line.
        /// </summary>
        private const float LineDelta = .05f;

        /// <summary>
        /// Marks "no texture" and "no material"; the alpha flags are queried from the texture pool
        /// only when TextureIndex differs from it. Because its value equals MinVertexIndexNotSet,
        /// the short constructors also use it to leave the minimum vertex index unset.
        /// </summary>
        public const int NoTextureOrMaterial = -1;

        /// <summary>
        /// When lod 0 holds this value, the triangle builders scan the fetched indices for their
        /// smallest entry and store that minimum. DrawPrimitives draws with 0 instead of this
        /// value.
        /// </summary>
        protected internal const int MinVertexIndexNotSet = -1;

        #endregion

        #region private fields

        /// <summary>
        /// the PrimitiveType
        /// </summary>
        private PrimitiveType _pType;

        /// <summary>
        /// the geometry buffer
        /// </summary>
        private OverlayGeometryBuffer _geomBuffer;

        /// <summary>
        /// the boundingbox
        /// </summary>
        private BufferedType<BoundingBox3D> _btBox;

        /// <summary>
        /// all triangles (if geometry is triangular)
        /// </summary>
        private BufferedType<Triangle[]> _btTriangles;

        /// <summary>
        /// Only value2 of this is serialized; the stream constructor rebuilds the whole object from
        /// the buffer's Id plus that stored value.
        /// </summary>
        private OverlayPrototype.IdxPart _idxPart;

        /// <summary>
        /// estimated area of this surface in m²/100
        /// </summary>
        private readonly float _Area_qcm;

        /// <summary>
        /// calculated texture resolution of this surface.
        /// </summary>
        private float _textureResolution;

        #endregion

        #region public properties

        public OverlayGeometryBuffer Buffer => _geomBuffer;

        /// <summary>
        /// Reports lod 0 only; vertex counts stored by AddLod are read only by DrawPrimitives.
        /// </summary>
        public int VertexCount => _iNumVertices;

        public OverlayPrototype.IdxPart Index => _idxPart;

        /// <summary>
        /// The box is derived from the triangle list, so reading it also needs the triangles.
        /// </summary>
        internal BoundingBox3D BoundingBox => _btBox.Value;

        public PrimitiveType Type => _pType;

        /// <summary>
        /// true, if this geometrydata have a texture from overlayoptions, and this texture has an alpha channel.
        /// </summary>
        internal bool TextureHasAlpha { get; private set; }

        /// <summary>
        /// true, if this geometrydata have a texture from overlayoptions, and this texture has an alpha channel, but
        /// doesnt use transparency except alphatest.
        /// </summary>
        internal bool TextureHasOnlyAlphaTest { get; private set; }

        /// <summary>
        /// the parent material from overlayoptions
        /// </summary>
        public int TextureIndex { get; private set; }

        /// <summary>
        /// Unlike TextureIndex this has a public setter, and it is written by Serialize.
        /// </summary>
        public int MaterialIndex { get; set; }

        /// <summary>
        /// the number of primitives (triangles) to draw
        /// </summary>
        public int PrimitiveCount => _iPrimitiveCount;

        /// <summary>
        /// index of the first index (iStartIndex * vertexDeclaration.VertexStride) to start drawing
        /// </summary>
        public int StartIndex => _iStartIndex;

        /// <summary>
        /// estimated area of this surface in m²/100
        /// </summary>
        internal float Area_qcm => _Area_qcm;

        /// <summary>
        /// calculated texture resolution of this surface.
        /// </summary>
        internal float TextureResolution => _textureResolution;

        /// <summary>
        /// Holds positions in the buffer's coordinates; the base vertex is never applied when they
        /// are built.
        /// </summary>
        internal Triangle[] Triangles => _btTriangles.Value;

        #endregion

        /// <summary>
        /// [lod][0]_iBaseVertex == A constant added to each index before accessing the vertex buffer.<br />
        /// [lod][1]_iMinVertexIndex == Minimum vertex index for vertices used during this call. This is a zero based index relative to BaseVertex.<br />
        /// [lod][2]_iNumVertices == Number of vertices used during this call.<br />
        /// [lod][3]_iStartIndex == The location in the index buffer to start reading vertices.<br />
        /// [lod][4]_iPrimitiveCount == The number of primitives to render. The number of vertices used is a function of the primitive count and the primitive type.
        /// </summary>
        int[][] DrawPrimitivesParams;
        /// <summary>
        /// These accessors read slot 0 only, so the triangle builders, the texture resolution code
        /// and Serialize always work on the lod 0 range.
        /// </summary>
        private int _iBaseVertex { get { return DrawPrimitivesParams[0][0]; }  }
        /// <summary>
        /// The setter lets the builders replace the "not set" marker with the scanned minimum; that
        /// value stays in lod 0 for every later draw and rebuild.
        /// </summary>
        private int _iMinVertexIndex { get { return DrawPrimitivesParams[0][1]; } set { DrawPrimitivesParams[0][1] = value; } }
        private int _iNumVertices { get { return DrawPrimitivesParams[0][2]; } }
        private int _iStartIndex { get { return DrawPrimitivesParams[0][3]; } }
        private int _iPrimitiveCount { get { return DrawPrimitivesParams[0][4]; } }

        /// <summary>
        /// Writes the five values in the slot order given in the summary above, allocating the
        /// slot's array on first use. iLod must already be within the outer array, so callers size
        /// the array before calling this.
        /// </summary>
        private void SetDrawPrimitivesParams(int iLod, int iBaseVertex, int iMinVertexIndex, int iNumVertices, int iStartIndex, int iPrimitiveCount)
        {
            if (DrawPrimitivesParams[iLod] == null)
            {
                DrawPrimitivesParams[iLod] = new int[5];
            }
            int[] arr = DrawPrimitivesParams[iLod];
            arr[0] = iBaseVertex;
            arr[1] = iMinVertexIndex;
            arr[2] = iNumVertices;
            arr[3] = iStartIndex;
            arr[4] = iPrimitiveCount;
        }

        /// <summary>
        /// Grows the outer array by one, copies the existing slot references, and fills the new
        /// last slot. For example, after construction there is one slot, so the first call writes
        /// lod 1 and the second call writes lod 2.
        /// </summary>
        public void AddLod(int iBaseVertex, int iMinVertexIndex, int iNumVertices, int iStartIndex, int iPrimitiveCount)
        {
            int[][] geolst = DrawPrimitivesParams;
            DrawPrimitivesParams = new int[geolst.Length + 1][];
            int lodidx;
            for (lodidx = 0; lodidx < geolst.Length; lodidx++)
            {
                DrawPrimitivesParams[lodidx] = geolst[lodidx];
            }
            // After the copy loop lodidx equals the old length, which is the index of the new
            // slot.
            SetDrawPrimitivesParams(lodidx, iBaseVertex, iMinVertexIndex, iNumVertices, iStartIndex, iPrimitiveCount);
        }

        /// <param name="buffer">the parent GeometryDataBuffer</param>
        /// <param name="type">the PrimitiveType</param>
        /// <param name="iNumVertices">the number of vertices</param>
        /// <param name="iPrimitiveCount">the number of primitives (triangles) to draw</param>
        /// <param name="iIndex">an index</param>
        public OverlayGeometryPart(OverlayGeometryBuffer buffer, PrimitiveType type,
            int iNumVertices, int iPrimitiveCount, OverlayPrototype.IdxPart iIndex)
            : this(buffer, type, 0, 0, NoTextureOrMaterial, iNumVertices, iPrimitiveCount, NoTextureOrMaterial, iIndex, NoTextureOrMaterial, null)
        { }


        /// <summary>
        /// Both short constructors pass NoTextureOrMaterial as the minimum vertex index; because it
        /// equals MinVertexIndexNotSet, the triangle builders compute the real minimum from the
        /// index data.
        /// </summary>
        public OverlayGeometryPart(OverlayGeometryBuffer buffer, PrimitiveType type, int iBaseVertex, int iStartIndex,
            int iNumVertices, int iPrimitiveCount, OverlayPrototype.IdxPart iIndex)
            : this(buffer, type, iBaseVertex, iStartIndex, NoTextureOrMaterial, iNumVertices, iPrimitiveCount, NoTextureOrMaterial, iIndex, NoTextureOrMaterial, null)
        { }

        /// <param name="buffer">the parent GeometryDataBuffer</param>
        /// <param name="type">the PrimitiveType</param>
        /// <param name="iNumVertices">the number of vertices</param>
        /// <param name="iPrimitiveCount">the number of primitives (triangles) to draw</param>
        /// <param name="iIndex">an index</param>
        public OverlayGeometryPart(OverlayGeometryBuffer buffer, PrimitiveType type,
            int iNumVertices, int iPrimitiveCount, int iTextureIndex, OverlayPrototype.IdxPart iIndex,
            OverlayTexturePool texPool)
            : this(buffer, type, 0, 0, NoTextureOrMaterial, iNumVertices, iPrimitiveCount, iTextureIndex, iIndex, NoTextureOrMaterial, texPool)
        { }


        /// <summary>
        /// The lod 0 parameters must be set before InitializeTriangles runs, because the builders
        /// read the start index, counts and minimum from that slot. The buffer's vertex and index
        /// data must already be filled, since they are read here.
        /// </summary>
        public OverlayGeometryPart(OverlayGeometryBuffer buffer, PrimitiveType type, int iBaseVertex, int iStartIndex, int iMinVertexIndex,
            int iNumVertices, int iPrimitiveCount, int iTextureIndex, OverlayPrototype.IdxPart idxPart, int iMaterialIndex, OverlayTexturePool texPool)
        {
            _geomBuffer = buffer;
            _pType = type;
            _idxPart = idxPart;
            DrawPrimitivesParams = new int[1][];
            SetDrawPrimitivesParams(0, iBaseVertex, iMinVertexIndex, iNumVertices, iStartIndex, iPrimitiveCount);

            TextureIndex = iTextureIndex;
            MaterialIndex = iMaterialIndex;

            // The alpha flags keep their default false when there is no texture or no pool.
            if (TextureIndex != NoTextureOrMaterial && texPool != null)
            {
                TextureHasAlpha = texPool.HasAlpha(TextureIndex);
                TextureHasOnlyAlphaTest= texPool.HasTextureOnlyAlphaTest(TextureIndex);
            }

            // The readonly area can be assigned only here, from the sum that InitializeTriangles
            // returns.
            _Area_qcm = InitializeTriangles();
        }


        /// <summary>
        /// Reads the fields in the exact order that Serialize writes them: type, index value,
        /// vertex count, primitive count, base vertex, start index, texture, then material.
        /// Disposing the BinaryReader also closes the given stream.
        /// </summary>
        protected internal OverlayGeometryPart(OverlayGeometryBuffer buffer, Stream streamDeserialize, OverlayTexturePool texPool)
        {
            _geomBuffer = buffer;

            using (BinaryReader br = new BinaryReader(streamDeserialize))
            {
                _pType = (PrimitiveType)br.ReadInt32();
                // The buffer's Id is combined with the stored value instead of being read from the
                // stream.
                _idxPart = new OverlayPrototype.IdxPart(buffer.Id, br.ReadInt32());
                int iNumVertices = br.ReadInt32();
                int iPrimitiveCount = br.ReadInt32();
                int iBaseVertex = br.ReadInt32();
                int iStartIndex = br.ReadInt32();
                // The minimum vertex index is not stored; the parts are built with 0 (or with indices
                // from 0 on), and the stored vertex count counts from there.
                int iMinVertexIndex = 0;
                DrawPrimitivesParams = new int[1][];
                // Because 0 differs from MinVertexIndexNotSet, deserialized parts skip the
                // minimum-index scan that the short constructors trigger.
                SetDrawPrimitivesParams(0, iBaseVertex, iMinVertexIndex, iNumVertices, iStartIndex, iPrimitiveCount);

                TextureIndex = br.ReadInt32();
                if (TextureIndex != NoTextureOrMaterial && texPool != null)
                {
                    TextureHasAlpha = texPool.HasAlpha(TextureIndex);
                    TextureHasOnlyAlphaTest = texPool.HasTextureOnlyAlphaTest(TextureIndex);
                }
                MaterialIndex = br.ReadInt32();

                // As in the main constructor, this reads the buffer's data at once to get the
                // area.
                _Area_qcm = InitializeTriangles();
            }
        }


        /// <summary>
        /// removes generated triangle list to save memory.
        /// </summary>
        internal void ClearTriangles()
        {
            // Only the triangle holder is cleared; the bounding box holder keeps its own callback,
            // which reads the triangles again when needed.
            _btTriangles.Clear();
        }

        /// <summary>
        /// initialize all triangles from DirectX-buffered data
        /// </summary>
        /// <returns>the estimated area in m^2/100</returns>
        protected virtual float InitializeTriangles()
        {
            // During construction _Area_qcm is still 0 at this point, so a part without a buffer
            // reports zero area and gets no bounding box or triangle holder.
            if (_geomBuffer == null)
            {
                return _Area_qcm; //cannot update
            }

            // The box callback reads _btTriangles, so only the order in which the values are read
            // matters, not the order in which they are created.
            _btBox = new BufferedType<BoundingBox3D>(OnUpdateBoundingBox);
            if (_geomBuffer.Indices != null)
            {
                // The index width picks T, which sizes each index read; with 16-bit indices a
                // start index of 30 becomes a byte offset of 30 × 2 = 60.
                if (_geomBuffer.Indices.IndexElementSize == IndexElementSize.SixteenBits)
                    switch (_pType)
                    {
                        case PrimitiveType.LineList:
                            _btTriangles = new BufferedType<Triangle[]>(OnGetTriangleListFromLine<ushort>);
                            break;
                        case PrimitiveType.TriangleList:
                            _btTriangles = new BufferedType<Triangle[]>(OnGetTriangleList<ushort>);
                            break;
                        case PrimitiveType.TriangleFan:
                            _btTriangles = new BufferedType<Triangle[]>(OnGetTriangleFan<ushort>);
                            break;
                        case PrimitiveType.PointList:
                            _btTriangles = new BufferedType<Triangle[]>(OnGetTriangleListFromPoint<ushort>);
                            break;
                    }
                else
                    switch (_pType)
                    {
                        case PrimitiveType.LineList:
                            _btTriangles = new BufferedType<Triangle[]>(OnGetTriangleListFromLine<int>);
                            break;
                        case PrimitiveType.TriangleList:
                            _btTriangles = new BufferedType<Triangle[]>(OnGetTriangleList<int>);
                            break;
                        case PrimitiveType.TriangleFan:
                            _btTriangles = new BufferedType<Triangle[]>(OnGetTriangleFan<int>);
                            break;
                        case PrimitiveType.PointList:
                            _btTriangles = new BufferedType<Triangle[]>(OnGetTriangleListFromPoint<int>);
                            break;
                    }
            }
            else
            {
                // Without an index buffer only point lists are accepted, and every other listed
                // type throws. The point builder reads vertices directly and never uses T, so both
                // branches build the same triangles.
                if (PrimitiveCount <= 65535)
                {
                    if (_pType == PrimitiveType.LineList)
                    {
                        throw new NotImplementedException("_pType == PrimitiveType.LineList and no indexbuffer");
                    }
                    else if (_pType == PrimitiveType.TriangleList)
                    {
                        throw new NotImplementedException("_pType == PrimitiveType.TriangleList and no indexbuffer");
                    }
                    else if (_pType == PrimitiveType.TriangleFan)
                    {
                        throw new NotImplementedException("_pType == PrimitiveType.TriangleFan and no indexbuffer");
                    }
                    else
                    {
                        _btTriangles = new BufferedType<Triangle[]>(OnGetTriangleListFromPoint<ushort>);
                    }
                }
                else
                {
                    if (_pType == PrimitiveType.LineList)
                    {
                        throw new NotImplementedException("_pType == PrimitiveType.LineList and no indexbuffer");
                    }
                    else if (_pType == PrimitiveType.TriangleList)
                    {
                        throw new NotImplementedException("_pType == PrimitiveType.TriangleList and no indexbuffer");
                    }
                    else if (_pType == PrimitiveType.TriangleFan)
                    {
                        throw new NotImplementedException("_pType == PrimitiveType.TriangleFan and no indexbuffer");
                    }
                    else
                    {
                        _btTriangles = new BufferedType<Triangle[]>(OnGetTriangleListFromPoint<int>);
                    }
                }
            }

            // Sums triangle areas as decimals; for example, two triangles of area 0.5 and 1.5 give
            // 2.0. Triangles whose area computation throws are counted and left out of the sum.
            decimal texel = 0;
            {
                int _illegaltrins = 0;
                // Reading Value here needs the triangles immediately, so the chosen builder runs
                // during construction.
                foreach (Triangle tri in _btTriangles.Value)
                {
                    try
                    {
                        // Point triangles reach this check too; they add zero area, because all
                        // three corners are the same point.
                        if (float.IsNaN(tri.P1.X))
                        {
                            continue; //skip, this is not real geometry, just a aid for address resolution or something.
                        }
                        decimal area = Tools.GetTriangleArea(tri.P1, tri.P2, tri.P3);
                        texel += area;
                        continue;
                    }
                    catch (Exception)
                    {
                        _illegaltrins++;
                        continue;
                    }
                }
                // The total is narrowed to float for the readonly area field.
                return (float)texel;
            }
        }

        /// <summary>
        /// initializes triangles from GeometryDataBuffer - implementation for LineList
        /// </summary>
        void OnGetTriangleListFromLine<T>(object sender, EventArgs<Triangle[]> eventArgs)
            where T : struct, IConvertible
        {
            // The stride is in bytes and vertices are handled as floats, so a 24-byte stride gives
            // 24 / 4 = 6 floats per vertex.
            int iVertexStride = _geomBuffer.VertexDeclaration.GetVertexStrideSize(0);
            // Each line primitive uses two indices.
            T[] indexList = new T[_iPrimitiveCount * 2];
            float[] vertices = new float[_iNumVertices * iVertexStride / 4];

            int vertexIndex = 0;

            // Each line yields four triangles, two per band, so the length is primitive count × 2
            // × 2.
            Triangle[] trianglelist = new Triangle[indexList.Length * 2];

            // The start index is converted to a byte offset with the size of T (2 bytes for
            // ushort, 4 for int).
            _geomBuffer.Indices.GetData(_iStartIndex * Marshal.SizeOf(typeof(T)), indexList, 0, indexList.Length);
            // Finds the smallest referenced vertex, so the vertex read below can start there
            // instead of at zero.
            if (_iMinVertexIndex == MinVertexIndexNotSet)
            {
                _iMinVertexIndex = int.MaxValue;
                foreach (T index in indexList)
                {
                    var curr0 = Convert.ToInt32(index);
                    if (curr0 < _iMinVertexIndex)
                    {
                        _iMinVertexIndex = curr0;
                    }
                }
            }
            // Reads _iNumVertices vertices starting at the minimum vertex, so every index must be
            // rebased by subtracting that minimum. For example, indices 10 to 13 with a minimum of
            // 10 become local vertices 0 to 3.
            _geomBuffer.Vertices.GetData(_iMinVertexIndex * iVertexStride, vertices, 0, vertices.Length, 4);

            // Turns the Position element's byte offset into a float offset. If no element has
            // Position usage, the last element's offset is used.
            foreach (VertexElement element in _geomBuffer.VertexDeclaration.GetVertexElements())
            {
                vertexIndex = element.Offset / 4;
                if (element.VertexElementUsage == VertexElementUsage.Position)
                {
                    break;
                }
            }

            int tricounter = 0;
            for (int i = 0; i < _iPrimitiveCount; i++)
            {
                // Rebases both ends of line i into the local vertex array that was read above.
                int iIndex1 = Convert.ToInt32(indexList[2 * i]) - _iMinVertexIndex;
                int iIndex2 = Convert.ToInt32(indexList[2 * i + 1]) - _iMinVertexIndex;
                float vertexA_X = vertices[iIndex1 * iVertexStride / 4 + vertexIndex];
                float vertexA_Y = vertices[iIndex1 * iVertexStride / 4 + vertexIndex + 1];
                float vertexA_Z = vertices[iIndex1 * iVertexStride / 4 + vertexIndex + 2];
                float vertexB_X = vertices[iIndex2 * iVertexStride / 4 + vertexIndex];
                float vertexB_Y = vertices[iIndex2 * iVertexStride / 4 + vertexIndex + 1];
                float vertexB_Z = vertices[iIndex2 * iVertexStride / 4 + vertexIndex + 2];
                Vector3 vertexA = new Vector3(vertexA_X, vertexA_Y, vertexA_Z);
                Vector3 vertexB = new Vector3(vertexB_X, vertexB_Y, vertexB_Z);

                // a flat band perpendicular to the line, then a standing band along the up vector
                Vector3 side = Vector3.Cross(vertexB - vertexA, Vector3.Up);
                // The side vector is horizontal and perpendicular to the segment. For example,
                // A=(0,0,0), B=(1,0,0) and Up=(0,1,0) give side (0,0,1), so a1=(0,0,0.05) and
                // a2=(0,0,-0.05).
                side.Normalize();
                Vector3 a1 = vertexA + (side * LineDelta);
                Vector3 a2 = vertexA - (side * LineDelta);
                Vector3 a3 = vertexB + (side * LineDelta);
                Vector3 a4 = vertexB - (side * LineDelta);
                // The triangles (a1,a3,a2) and (a2,a3,a4) together cover the flat quad between the
                // two offset edges.
                trianglelist[tricounter].P1 = a1;
                trianglelist[tricounter].P2 = a3;
                trianglelist[tricounter++].P3 = a2;
                trianglelist[tricounter].P1 = a2;
                trianglelist[tricounter].P2 = a3;
                trianglelist[tricounter++].P3 = a4;

                // The second band is offset along Up, so the same segment can be hit by rays
                // coming from the side as well as from above.
                a1 = vertexA + (Vector3.Up * LineDelta);
                a2 = vertexA - (Vector3.Up * LineDelta);
                a3 = vertexB + (Vector3.Up * LineDelta);
                a4 = vertexB - (Vector3.Up * LineDelta);
                trianglelist[tricounter].P1 = a1; //A()Up
                trianglelist[tricounter].P2 = a3; //B()Up
                trianglelist[tricounter++].P3 = a2; //ADown
                trianglelist[tricounter].P1 = a2; //ADown
                trianglelist[tricounter].P2 = a3; //B()Up
                trianglelist[tricounter++].P3 = a4; //BDown
            }
            eventArgs.Value = trianglelist;
        }

        /// <summary>
        /// initializes triangles from GeometryDataBuffer - implementation for PointList
        /// </summary>
        void OnGetTriangleListFromPoint<T>(object sender, EventArgs<Triangle[]> eventArgs) where T : struct, IConvertible
        {
            // Point lists use no index buffer; the start index is used as a vertex offset, and the
            // vertex array holds _iNumVertices vertices. The loop below reads one vertex per
            // primitive, so the primitive count must not exceed the vertex count.
            int iVertexStride = _geomBuffer.VertexDeclaration.GetVertexStrideSize(0);
            float[] vertices = new float[_iNumVertices * iVertexStride / 4];

            int vertexIndex = 0;

            Triangle[] trianglelist = new Triangle[_iPrimitiveCount];

            _geomBuffer.Vertices.GetData(_iStartIndex * iVertexStride, vertices, 0, vertices.Length, 4);
            foreach (VertexElement element in _geomBuffer.VertexDeclaration.GetVertexElements())
            {
                vertexIndex = element.Offset / 4;
                if (element.VertexElementUsage == VertexElementUsage.Position)
                {
                    break;
                }
            }

            for (int i = 0; i < _iPrimitiveCount; i++)
            {
                int iIndex = i;
                float vertexA_X = vertices[iIndex * iVertexStride / 4 + vertexIndex];
                float vertexA_Y = vertices[iIndex * iVertexStride / 4 + vertexIndex + 1];
                float vertexA_Z = vertices[iIndex * iVertexStride / 4 + vertexIndex + 2];
                // Each point becomes a zero-area triangle with all corners equal, so the bounding
                // box still covers every point.
                trianglelist[i].P1 = trianglelist[i].P2 = trianglelist[i].P3 = new Vector3(vertexA_X, vertexA_Y, vertexA_Z);
            }
            eventArgs.Value = trianglelist;
        }

        /// <summary>
        /// helper function which calculate increments and ranges for given geometry.
        /// </summary>
        /// <param name="indexList">index list with i*3 tuples for triangles.</param>
        /// <param name="vertices">pos/col2/uv vertices</param>
        /// <param name="iVertexStride">byte count of vertices</param>
        void GetIbAndVB<T>(out T[] indexList, out float[] vertices, out int iVertexStride)
            where T : struct, IConvertible
        {
            // Shared by the triangle list builder and the texture resolution code: it fetches
            // three indices per triangle, finds the minimum vertex when it is unset, and reads the
            // vertices from that minimum on. Any scanned minimum is written back into lod 0.
            indexList = new T[_iPrimitiveCount * 3];
            vertices = new float[_iNumVertices * _geomBuffer.VertexDeclaration.GetVertexStrideSize(0) / 4];
            iVertexStride = _geomBuffer.VertexDeclaration.GetVertexStrideSize(0);
            _geomBuffer.Indices.GetData(_iStartIndex * Marshal.SizeOf(typeof(T)), indexList, 0, indexList.Length);
            if (_iMinVertexIndex == MinVertexIndexNotSet)
            {
                _iMinVertexIndex = int.MaxValue;
                foreach (T index in indexList)
                {
                    var curr0 = Convert.ToInt32(index);
                    if (curr0 < _iMinVertexIndex)
                    {
                        _iMinVertexIndex = curr0;
                    }
                }
            }
            _geomBuffer.Vertices.GetData(_iMinVertexIndex * iVertexStride, vertices, 0, vertices.Length, 4);
        }

        /// <summary>
        /// Dispatches on index width in the same way as InitializeTriangles; the index buffer must
        /// exist, because its width is read without a null check.
        /// </summary>
        internal void CalculateTextureResolution(float texture_width, float texture_height, out Pair<float> uvMin, out Pair<float> uvMax)
        {
            if (_geomBuffer.Indices.IndexElementSize == IndexElementSize.SixteenBits)
                CalculateTextureResolution_private<ushort>(texture_width, texture_height, out uvMin, out uvMax);
            else
                CalculateTextureResolution_private<int>(texture_width, texture_height, out uvMin, out uvMax);
        }
        /// <summary>
        /// Produces a length-weighted average of world length per texel (×100) over the triangle
        /// edges, plus the UV range that the corners cover. Only triangle lists are handled; any
        /// other type leaves the resolution at 0 and both UV outputs null.
        /// </summary>
        internal void CalculateTextureResolution_private<T>(float texture_width, float texture_height, out Pair<float> uvMin, out Pair<float> uvMax)
            where T : struct, IConvertible
        {
            _textureResolution = 0;
            uvMin = uvMax = null;
            if (Type != PrimitiveType.TriangleList)
            {
                return; //dynamicaly not possible
            }
            T[] indexList;
            float[] vertices;
            int iVertexStride;

            //get vertex constitution
            int vertexIndexOffset_Position = 0, vertexIndexOffset_uv = 0;
            // The buffer is locked only while index and vertex data are fetched, and it is
            // unlocked in finally even if the fetch throws.
            Buffer.Lock();
            try
            {
                GetIbAndVB(out indexList, out vertices, out iVertexStride);
            }
            finally
            {
                Buffer.Unlock();
            }
            // Float offset of the position; as in the builders, the last element's offset is used
            // if none has Position usage.
            foreach (VertexElement element in Buffer.VertexDeclaration.GetVertexElements())
            {
                vertexIndexOffset_Position = element.Offset / 4;
                if (element.VertexElementUsage == VertexElementUsage.Position)
                {
                    break;
                }
            }
            // Float offset of the first texture coordinate, used for both U and V.
            foreach (VertexElement element in Buffer.VertexDeclaration.GetVertexElements())
            {
                vertexIndexOffset_uv = element.Offset / 4;
                if (element.VertexElementUsage == VertexElementUsage.TextureCoordinate)
                {
                    break;
                }
            }


            // The local copy is derived from the fetched index count, which was sized from the lod
            // 0 primitive count, so it has the same value.
            int _iPrimitiveCount = indexList.Length / 3;
            int arrlen = _iPrimitiveCount * 3;
            double avg_world_dist = 0;
            int avg_world_distCount = 0;
            double[] arr_word_dist_raw = new double[arrlen];
            double[] arr_uv_dist_raw = new double[arrlen];
            double[] texel_each_triangle_side_abc = new double[arrlen];
            double[] arr_res_m_texel100 = new double[arrlen];
            double sumWorldDist = 0;

            float _minU = float.MaxValue, _minV = _minU;
            float _maxU = float.MinValue, _maxV = _maxU;

            int c3offset = 0;
            for (int i = 0; i < _iPrimitiveCount * 3; i += 3)
            {
                // Walks the three edges of each triangle. Corner j is paired with the next
                // corner, and the last corner wraps around to the first.
                for (int j = 0; j < 3; j++)
                {
                    int iIndex = Convert.ToInt32(indexList[i + j]) - _iMinVertexIndex;
                    int iIndex2 = Convert.ToInt32(indexList[i + (j == 2 ? 0 : (j + 1))]) - _iMinVertexIndex;

                    // Marks the slot as having no resolution; the weighting loop below skips NaN
                    // entries.
                    arr_res_m_texel100[c3offset] = double.NaN;

                    Vector3f vertexA, vertexB;
                    VertexTextureCoordinate uvTexA;
                    try
                    {
                        vertexA = new Vector3f(
                            vertices[iIndex * iVertexStride / 4 + vertexIndexOffset_Position],
                            vertices[iIndex * iVertexStride / 4 + vertexIndexOffset_Position + 1],
                            vertices[iIndex * iVertexStride / 4 + vertexIndexOffset_Position + 2]);
                        uvTexA = new VertexTextureCoordinate(
                            vertices[iIndex * iVertexStride / 4 + vertexIndexOffset_uv + 0],
                            vertices[iIndex * iVertexStride / 4 + vertexIndexOffset_uv + 1]);
                    }
                    catch (Exception ex)
                    {
                        throw;
                    }
                    // The UV bounds grow with every corner visited, both start and end of each
                    // edge.
                    _minU = Math.Min(_minU, uvTexA.t1);
                    _maxU = Math.Max(_maxU, uvTexA.t1);
                    _minV = Math.Min(_minV, uvTexA.t2);
                    _maxV = Math.Max(_maxV, uvTexA.t2);

                    vertexB = new Vector3f(
                        vertices[iIndex2 * iVertexStride / 4 + vertexIndexOffset_Position],
                        vertices[iIndex2 * iVertexStride / 4 + vertexIndexOffset_Position + 1],
                        vertices[iIndex2 * iVertexStride / 4 + vertexIndexOffset_Position + 2]);
                    VertexTextureCoordinate uvTexB = new VertexTextureCoordinate(
                        vertices[iIndex2 * iVertexStride / 4 + vertexIndexOffset_uv + 0],
                        vertices[iIndex2 * iVertexStride / 4 + vertexIndexOffset_uv + 1]);

                    _minU = Math.Min(_minU, uvTexB.t1);
                    _maxU = Math.Max(_maxU, uvTexB.t1);
                    _minV = Math.Min(_minV, uvTexB.t2);
                    _maxV = Math.Max(_maxV, uvTexB.t2);

                    //Distance in range -/+xxx Meter
                    double dist = Vector3f.Dist(vertexA, vertexB);
                    // Each slot is written at c3offset before the zero-texel check, so a skipped
                    // edge's values are overwritten by the next edge.
                    arr_word_dist_raw[c3offset] = dist;
                    sumWorldDist += dist;

                    // The per-axis UV differences are scaled by the texture size below to get
                    // lengths in texels.
                    float uvDistA = Math.Abs(uvTexA.t1 - uvTexB.t1);
                    float uvDistB = Math.Abs(uvTexA.t2 - uvTexB.t2);
                    arr_uv_dist_raw[c3offset] = Math.Sqrt(uvDistA * uvDistA + uvDistB * uvDistB);

                    float dist_uv_0 = texture_width * uvDistA;
                    float dist_uv_1 = texture_height * uvDistB;
                    // Edges whose texture coordinates coincide have no texel length and are left
                    // out, which avoids dividing by zero.
                    if ((dist_uv_0 != 0) || (dist_uv_1 != 0))
                    {
                        double ar2 = Math.Sqrt(dist_uv_0 * dist_uv_0 + dist_uv_1 * dist_uv_1);
                        texel_each_triangle_side_abc[c3offset] = dist / ar2;
                        // For example, a 2 m edge with a UV change of (0.5, 0) on a 256×256
                        // texture spans 128 texels, so dist/ar2 = 0.015625 m per texel, stored as
                        // 1.5625.
                        double res_m_texel100 = 100 * dist / ar2;
                        arr_res_m_texel100[c3offset] = res_m_texel100;
                        avg_world_dist += res_m_texel100;
                        avg_world_distCount++;
                        // The offset advances only for kept edges, so kept values are packed at
                        // the front. The slots after the last kept edge keep NaN in
                        // arr_res_m_texel100.
                        c3offset++;
                    }
                }
            }


            // The UV range is returned even when the resolution ends up as 0.
            uvMin = new Pair<float>(_minU, _minV);
            uvMax = new Pair<float>(_maxU, _maxV);

            float correcture = 0;
            {
                float repeatU = 1;
                {

                    float repeatV = 1;

                    // A UV span above 1 counts as tiling, and the repeat grows to the span. For
                    // example, U from 0 to 3 gives repeatU = 3; with V spanning 0.5, correcture
                    // becomes 3.
                    if ((_maxU - _minU) > 1)
                    {
                        repeatU += (_maxU - _minU) - 1;
                    }
                    if ((_maxV - _minV) > 1)
                    {
                        repeatV += (_maxV - _minV) - 1;
                    }
                    if ((repeatU != 1) || (repeatV != 1))
                    {
                        correcture += repeatU * repeatV;
                    }

                    // The average edge length is taken over all edges, kept or not.
                    double avg_arr_world_dist = sumWorldDist / (_iPrimitiveCount * 3);
                    // With no positive edge length or no kept edges, the code falls through and
                    // the resolution is set to 0.
                    if ((sumWorldDist > 0) && (avg_world_distCount > 0))
                    {
                        double avg_resolution = (avg_world_dist / avg_world_distCount);
                        avg_world_distCount = 0;
                        double[] reses_m_texel_each_meter_i = new double[arr_res_m_texel100.Length];
                        double[] reses_m_texel_each_meter_i_every_iteration = new double[arr_res_m_texel100.Length];

                        double sum_res2_m_texel_each_iteration = 0;
                        double sum_res3_m_texel_each_iteration = 0;
                        double sum_triangle_areas_each_iteration = 0;
                        for (int qc = 0; qc < _iPrimitiveCount * 3; qc++)
                        {
                            double res_m_texel100 = arr_res_m_texel100[qc];
                            if (double.IsNaN(res_m_texel100))
                                continue;

                            double dist = arr_word_dist_raw[qc];
                            // The first weight is this edge's share of the total edge length.
                            double dist_error0 = dist / sumWorldDist;

                            double res2_m_texel_each_iteration = dist_error0 * res_m_texel100;
                            reses_m_texel_each_meter_i[qc] = res2_m_texel_each_iteration;
                            sum_res2_m_texel_each_iteration += res2_m_texel_each_iteration;
                            
                            // The second weight is share × length / average length, so each edge
                            // is weighted by its squared length. For example, edges of length 1
                            // and 3 with resolutions 2 and 4 give (1·2 + 9·4) / (1 + 9) = 3.8.
                            double res_texel_each_meter_i_every_iteration = dist_error0 * dist/avg_arr_world_dist;
                            double res3_m_texel_each_iteration = res_texel_each_meter_i_every_iteration * res_m_texel100;
                            reses_m_texel_each_meter_i_every_iteration[qc] = res3_m_texel_each_iteration;
                            sum_res3_m_texel_each_iteration += res3_m_texel_each_iteration;
                            sum_triangle_areas_each_iteration += res_texel_each_meter_i_every_iteration;
                            avg_world_distCount++;
                        }
                        
                        // Dividing by the summed second weights turns the weighted sum into a
                        // weighted average.
                        sum_res3_m_texel_each_iteration = sum_res3_m_texel_each_iteration / sum_triangle_areas_each_iteration;
                        double final = sum_res3_m_texel_each_iteration;

                        // When the UV repeat product exceeds 2, the result becomes negative with
                        // unchanged magnitude, because the square root is replaced by 1 before the
                        // multiply.
                        if (correcture > 2)
                        {
                            double rootSquared = Math.Sqrt(correcture);
                            //temp mute check
                            rootSquared = 1;
                            final = final * -rootSquared;
                        }
                        this._textureResolution = (float)final;
                        return;
                    }
                    this._textureResolution = 0;
                }
            }
        }




        /// <summary>
        /// initializes triangles from GeometryDataBuffer - implementation for TriangleList
        /// </summary>
        void OnGetTriangleList<T>(object sender, EventArgs<Triangle[]> eventArgs) where T : struct, IConvertible
        {
            // Builds one triangle per index triple: the indices are rebased by the minimum vertex
            // and the positions are read at the Position offset.
            try
            {
                int i = 0;
                int gonCounter = 0;

                T[] indexList;
                float[] vertices;
                int iVertexStride;
                GetIbAndVB(out indexList, out vertices, out iVertexStride);

                // The array length is the index count / 3, which equals the primitive count.
                Triangle[] trianglelist = new Triangle[indexList.Length / 3];


                int vertexIndex = 0;
                foreach (VertexElement element in _geomBuffer.VertexDeclaration.GetVertexElements())
                {
                    vertexIndex = element.Offset / 4;
                    if (element.VertexElementUsage == VertexElementUsage.Position)
                    {
                        break;
                    }
                }
                // Steps through the index list three at a time; gonCounter is the matching
                // triangle slot.
                for (i = 0; i < 3 * _iPrimitiveCount; i += 3)
                {
                    int iIndex = Convert.ToInt32(indexList[i + 0]) - _iMinVertexIndex;
                    int iIndex2 = Convert.ToInt32(indexList[i + 1]) - _iMinVertexIndex;
                    int iIndex3 = Convert.ToInt32(indexList[i + 2]) - _iMinVertexIndex;
                    trianglelist[gonCounter].P1.X = vertices[iIndex * iVertexStride / 4 + vertexIndex];
                    trianglelist[gonCounter].P1.Y = vertices[iIndex * iVertexStride / 4 + vertexIndex + 1];
                    trianglelist[gonCounter].P1.Z = vertices[iIndex * iVertexStride / 4 + vertexIndex + 2];
                    trianglelist[gonCounter].P2.X = vertices[iIndex2 * iVertexStride / 4 + vertexIndex];
                    trianglelist[gonCounter].P2.Y = vertices[iIndex2 * iVertexStride / 4 + vertexIndex + 1];
                    trianglelist[gonCounter].P2.Z = vertices[iIndex2 * iVertexStride / 4 + vertexIndex + 2];
                    trianglelist[gonCounter].P3.X = vertices[iIndex3 * iVertexStride / 4 + vertexIndex];
                    trianglelist[gonCounter].P3.Y = vertices[iIndex3 * iVertexStride / 4 + vertexIndex + 1];
                    trianglelist[gonCounter].P3.Z = vertices[iIndex3 * iVertexStride / 4 + vertexIndex + 2];

                    gonCounter++;
                }

                eventArgs.Value = trianglelist;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// initializes triangles from GeometryDataBuffer - implementation for TriangleFan
        /// </summary>
        void OnGetTriangleFan<T>(object sender, EventArgs<Triangle[]> eventArgs) where T : struct, IConvertible
        {
            // A fan of n triangles uses n + 2 indices, and the first index is shared by all of
            // them. For example, indices 5,6,7,8 give triangles (5,6,7) and (5,7,8).
            int i = 0;
            int gonCounter = 0;
            T[] indexList = new T[_iPrimitiveCount + 2];
            float[] vertices = new float[_iNumVertices * _geomBuffer.VertexDeclaration.GetVertexStrideSize(0) / 4];

            // The array length is the index count − 2, which equals the primitive count.
            Triangle[] trianglelist = new Triangle[indexList.Length - 2];

            int iVertexStride = _geomBuffer.VertexDeclaration.GetVertexStrideSize(0);
            _geomBuffer.Indices.GetData(_iStartIndex * Marshal.SizeOf(typeof(T)), indexList, 0, indexList.Length);
            // Finds the minimum vertex over all fan indices, in the same way as the other indexed
            // builders.
            if (_iMinVertexIndex == MinVertexIndexNotSet)
            {
                _iMinVertexIndex = int.MaxValue;
                foreach (T index in indexList)
                {
                    var curr0 = Convert.ToInt32(index);
                    if (curr0 < _iMinVertexIndex)
                    {
                        _iMinVertexIndex = curr0;
                    }
                }
            }
            _geomBuffer.Vertices.GetData(_iMinVertexIndex * iVertexStride, vertices, 0, vertices.Length, 4);

            int vertexIndex = 0;
            foreach (VertexElement element in _geomBuffer.VertexDeclaration.GetVertexElements())
            {
                vertexIndex = element.Offset / 4;
                if (element.VertexElementUsage == VertexElementUsage.Position)
                {
                    break;
                }
            }

            // The hub vertex is rebased once and reused as P1 of every triangle.
            int iIndex = Convert.ToInt32(indexList[0]) - _iMinVertexIndex;
            for (i = 2; i < (_iPrimitiveCount + 2); i++)
            {
                int iIndex2 = Convert.ToInt32(indexList[i - 1]) - _iMinVertexIndex;
                int iIndex3 = Convert.ToInt32(indexList[i]) - _iMinVertexIndex;
                trianglelist[gonCounter].P1.X = vertices[iIndex * iVertexStride / 4 + vertexIndex];
                trianglelist[gonCounter].P1.Y = vertices[iIndex * iVertexStride / 4 + vertexIndex + 1];
                trianglelist[gonCounter].P1.Z = vertices[iIndex * iVertexStride / 4 + vertexIndex + 2];
                trianglelist[gonCounter].P2.X = vertices[iIndex2 * iVertexStride / 4 + vertexIndex];
                trianglelist[gonCounter].P2.Y = vertices[iIndex2 * iVertexStride / 4 + vertexIndex + 1];
                trianglelist[gonCounter].P2.Z = vertices[iIndex2 * iVertexStride / 4 + vertexIndex + 2];
                trianglelist[gonCounter].P3.X = vertices[iIndex3 * iVertexStride / 4 + vertexIndex];
                trianglelist[gonCounter].P3.Y = vertices[iIndex3 * iVertexStride / 4 + vertexIndex + 1];
                trianglelist[gonCounter].P3.Z = vertices[iIndex3 * iVertexStride / 4 + vertexIndex + 2];
                gonCounter++;
            }

            eventArgs.Value = trianglelist;
        }

        /// <summary>
        /// Starts with a distance of float.MaxValue and keeps the nearest triangle hit, testing the
        /// bounding box first to rule out misses cheaply.
        /// </summary>
        internal bool Collision(Ray ray, out IntersectInformation info)
        {
            info = new IntersectInformation {Distance = float.MaxValue
            };
            // Triangle types and line lists (through their pick bands) are hit-tested, so point
            // parts never report a hit, even though they have triangles.
            if (_pType == PrimitiveType.LineList ||
                _pType == PrimitiveType.TriangleList ||
                _pType == PrimitiveType.TriangleFan ||
                _pType == PrimitiveType.TriangleStrip)
            {
                if (_btBox.Value.RayIntersects(ray))
                {
                    foreach (Triangle tri in _btTriangles.Value)
                    {
                        IntersectInformation intR;
                        if (tri.Collision(ray, out intR))
                        {
                            if (intR.Distance < info.Distance)
                            {
                                info.Distance = intR.Distance;
                            }
                        }
                    }
                }
            }
            // Returns true only when some hit lowered the distance below float.MaxValue;
            // info.Distance then holds the nearest hit.
            return Math.Abs(info.Distance - float.MaxValue) > float.Epsilon;
        }

        /// <summary>
        /// iLod picks the slot filled by the constructor or by AddLod. An iLod with no slot raises
        /// an exception that reaches the general catch and is only logged.
        /// </summary>
        internal void DrawPrimitives(GraphicsDevice dxDevice, bool bDrawIndexed, int iLod = 0)
        {
            try
            {
                int iBaseVertex = DrawPrimitivesParams[iLod][0];
                int iMinVertexIndex = DrawPrimitivesParams[iLod][1];
                int iNumVertices = DrawPrimitivesParams[iLod][2];
                int iStartIndex = DrawPrimitivesParams[iLod][3];
                int iPrimitiveCount = DrawPrimitivesParams[iLod][4];

                if (bDrawIndexed)
                {
                    // A minimum vertex index still at the "not set" marker is drawn as 0.
                    dxDevice.DrawIndexedPrimitives(
                        _pType,
                        iBaseVertex,
                        iMinVertexIndex != MinVertexIndexNotSet ? iMinVertexIndex : 0,
                        iNumVertices,
                        iStartIndex,
                        iPrimitiveCount);
                }
                else
                {
                    // In non-indexed drawing the stored start index is used as the start vertex.
                    dxDevice.DrawPrimitives(
                        _pType,
                        iStartIndex,
                        iPrimitiveCount);
                }
            }
            catch (InvalidOperationException)
            {
                // InvalidOperationException is passed on to the caller; any other failure is
                // logged as a warning and drawing continues.
                throw;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn("DrawPrimitives failed", ex);
            }
        }

        /// <summary>
        /// Takes the per-axis minimum and maximum over every triangle's Min and Max. With no
        /// triangles, the box is left inverted, from float.MaxValue to float.MinValue.
        /// </summary>
        private void OnUpdateBoundingBox(object sender, EventArgs<BoundingBox3D> eventArgs)
        {
            Vector3 vecMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 vecMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            foreach(Triangle tri in _btTriangles.Value)
            {
                Vector3 triMin = tri.Min;
                Vector3 triMax = tri.Max;
                if (vecMin.X > triMin.X)
                {
                    vecMin.X = triMin.X;
                }
                if (vecMin.Y > triMin.Y)
                {
                    vecMin.Y = triMin.Y;
                }
                if (vecMin.Z > triMin.Z)
                {
                    vecMin.Z = triMin.Z;
                }

                if (vecMax.X < triMax.X)
                {
                    vecMax.X = triMax.X;
                }
                if (vecMax.Y < triMax.Y)
                {
                    vecMax.Y = triMax.Y;
                }
                if (vecMax.Z < triMax.Z)
                {
                    vecMax.Z = triMax.Z;
                }
            }
            eventArgs.Value = new BoundingBox3D(vecMin, vecMax);
        }

        /// <summary>
        /// Writes lod 0 only and omits the minimum vertex index, so a part read back has a single
        /// lod and a minimum of 0. Disposing the BinaryWriter also closes s.
        /// </summary>
        public void Serialize(Stream s)
        {
            using (BinaryWriter bw = new BinaryWriter(s))
            {
                bw.Write((int)_pType);
                bw.Write(_idxPart.value2);
                bw.Write(_iNumVertices);
                bw.Write(_iPrimitiveCount);
                bw.Write(_iBaseVertex);
                bw.Write(_iStartIndex);
                bw.Write(TextureIndex);
                bw.Write(MaterialIndex);
            }
        }

        /// <summary>
        /// Only drops references; the buffer is not disposed here. Later reads of the triangles,
        /// the bounding box or the index then fail on the null fields.
        /// </summary>
        public void Dispose()
        {
            _geomBuffer = null;
            _btTriangles = null;
            _btBox = null;
            _idxPart = null;
        }
    }
}
