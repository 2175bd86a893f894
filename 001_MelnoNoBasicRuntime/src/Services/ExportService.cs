/*
 * Copies an overlay's prototype geometry out of its graphics buffers into plain arrays for export.
 * GetGeometry(IObjectId) hands overlays to GetGeometry(Overlay). That method reads each prototype
 * buffer between Lock and Unlock, moves positions and normals into world space using the overlay's
 * world matrix and the camera's world matrix, and rebuilds each triangle-list part with its own
 * compact vertex list. The parts are packed into an ExportGeometry whose Textures and Materials
 * arrays come from the prototype's pools, so each RenderPart's indices point into them. Any
 * exception is logged as a warning and rethrown.
 */
using System;
using System.Linq;
using MelnoNo.BasicRuntime.Domain;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.CCF;
using Shared.XML.CompactCityFeature;
using System.Collections.Generic;
using MelnoNo.BasicRuntime.Geometry;


namespace MelnoNo.BasicRuntime.Services
{
    /// <summary>
    /// Provides export functionality.
    /// </summary>
    public sealed class ExportService : FeaturedService
    {
        #region Fields

        /// <summary>
        /// Camera whose World matrix is applied after the overlay's world matrix in every vertex
        /// transform of GetGeometry(Overlay).
        /// </summary>
        private readonly Camera _camera;

        #endregion
        #region Subclasses

        /// <summary>
        /// Base class for geometry
        /// </summary>
        public class ExportGeometry
        {
            internal ExportGeometry()
            {
                // Starts Materials and Textures as empty arrays so they are non-null when the
                // prototype has no pool; Parts stays null until GetGeometry assigns it.
                Materials = new OverlayMaterial[] { };
                Textures = new string[] { };
            }
            /// <summary>
            /// Material array, see RenderPart.MaterialIndex
            /// </summary>
            public OverlayMaterial[] Materials { get; internal set; }
            /// <summary>
            /// Texture path array, see RenderPart.TextureIndex
            /// </summary>
            public string[] Textures { get; internal set; }
            /// <summary>
            /// Geometry. Must be triangle lists (PrimitiveType.TriangleList).
            /// </summary>
            public RenderPart[] Parts { get; internal set; }

        }
        /// <summary>
        /// A single draw object.
        /// </summary>
        public class RenderPart
        {
            internal RenderPart()
            {
                // -1 means the part has no material or texture; GetGeometry overwrites both with
                // the prototype part's indices.
                MaterialIndex = TextureIndex = -1; 
            }
            /// <summary>
            /// Triangle index buffer.
            /// </summary>
            public int[] Indexbuffer { get; internal set; }
            /// <summary>
            /// Vertex buffer.
            /// </summary>
            public VertexTextureNormalPosition[] Vertexbuffer { get; internal set; }
            /// <summary>
            /// Material index, or -1 if not applicable.
            /// </summary>
            public int MaterialIndex { get; internal set; }
            /// <summary>
            /// Texture index, or -1 if not applicable.
            /// </summary>
            public int TextureIndex { get; internal set; }
        }

        #endregion
        #region Ctors

        internal ExportService(Camera cam, CityModel model)
            : base(ModelPermission.None, model) 
        {
            _camera = cam;
        }
        #endregion

       
        /// <summary>
        /// Checks an IObjectId and calls the correct
        /// specialized GetGeometry function.
        /// </summary>
        public ExportGeometry GetGeometry(IObjectId ov)
        {
            // Only overlay ids are handled; any other id type falls through to the null return.
            if (ov.Type == ObjectIdType.Overlay) {
                return GetGeometry((Overlay) ov);
            }
            return null;
        }
        /// <summary>
        /// Returns a read-only/clone of the overlay prototype data that is used for rendering.
        /// Only parts with primitive type PrimitiveType.TriangleList are exported;
        /// triangle strips and fans are not supported, all other parts are ommited.
        /// </summary>
        public ExportGeometry GetGeometry(Overlay ov)
        {
            ExportGeometry eg = null;
            try {
                var proto = ov.Prototype;

                //fetch data
                var vertices = new Dictionary<OverlayPrototype.IdxBuf, Triple<VertexPositionNormalTexture[], ushort[], int[]>>();
                // For each prototype buffer, copies the vertex data and the index data into
                // arrays, transforms the vertices, and stores the result under the buffer's Id for
                // the part loop below.
                foreach(var kvp in proto.Buffers) {
                    var buffer = kvp.Value;
                    var vb = new VertexPositionNormalTexture[buffer.VertexCount];
                    // Only the index array that matches the buffer's index element size is
                    // allocated; the other stays null, and the part loop uses that null to pick
                    // the right array.
                    var ib = buffer.Indices.IndexElementSize == IndexElementSize.SixteenBits ? new ushort[buffer.IndexCount] : null;
                    var ib_int = buffer.Indices.IndexElementSize == IndexElementSize.ThirtyTwoBits ? new int[buffer.IndexCount] : null; 
                    // The buffer stays locked only while its data is read; the finally block
                    // unlocks it even if GetData throws.
                    buffer.Lock();
                    try {
                        buffer.Vertices.GetData(vb);
                        if (buffer.Indices.IndexElementSize == IndexElementSize.SixteenBits)
                            buffer.Indices.GetData(ib);
                        else
                            buffer.Indices.GetData(ib_int);
                    } finally {
                        buffer.Unlock();
                    }
                    //transform the vertices
                    var world = ov.World * _camera.World;
                    // With XNA's row-vector matrices, the buffer's own transformation is applied
                    // first, then the overlay world, then the camera world.
                    var transformation = buffer.Transformation * world;
                    for(int i = 0 ; i < vb.Length ; i++) {
                        Vector3.Transform(ref vb[i].Position, ref transformation, out vb[i].Position);
                        // TransformNormal ignores translation; renormalizing afterwards undoes any
                        // length change that scaling in the matrix causes.
                        Vector3.TransformNormal(ref vb[i].Normal, ref transformation, out vb[i].Normal);
                        vb[i].Normal.Normalize();
                    }
                    // Dictionary.Add throws if two buffers share an Id; that error is logged and
                    // rethrown like any other.
                    vertices.Add(buffer.Id, new Triple<VertexPositionNormalTexture[], ushort[], int[]>(vb, ib, ib_int));
                }
                List<RenderPart> lstParts = new List<RenderPart>();
                foreach(var ip in proto.Parts) {
                    foreach(var ptr in ip.Value) {
                        //only triangle list is exported.
                        //The XNA conversion will always triangulate every polygon
                        //this would make the line/point drawn twice.
                        if (ptr.Type == PrimitiveType.TriangleList) {
                            //create a tempory triangle list
                            var lstIndices = new List<int>();
                            //tempory mapping of vertices
                            var tmpMapping = new Dictionary<int, int>(ptr.VertexCount);
                            var lstVertices = new List<VertexPositionNormalTexture>(ptr.VertexCount);
                            //get the vertices/indices associated with the buffer
                            var v = vertices[ptr.Buffer.Id];
                            // Array.GetValue with Convert.ToInt32 reads 16-bit and 32-bit indices
                            // through the same code path.
                            Array iit = v.value2 == null ? (Array)v.value3 : v.value2;
                            // Each triangle takes three consecutive indices starting at
                            // StartIndex; for example, PrimitiveCount 2 with StartIndex 6 reads
                            // indices 6 through 11.
                            for(int i = 0 ; i < ptr.PrimitiveCount * 3 ; i++) {
                                int idx = i + ptr.StartIndex;
                                int vIdx = Convert.ToInt32(iit.GetValue(idx));
                                int newIdx;
                                // A source vertex gets the next compact index the first time it is
                                // seen and reuses it afterwards. For example, source indices
                                // 10,11,12,12,11,13 give vertices [10,11,12,13] and indices
                                // 0,1,2,2,1,3.
                                if (!tmpMapping.TryGetValue(vIdx, out newIdx)) {
                                    var vorig = v.value1[vIdx];
                                    newIdx = tmpMapping.Count;
                                    tmpMapping.Add(vIdx, newIdx);
                                    lstVertices.Add(vorig);
                                }
                                lstIndices.Add(newIdx);
                            }
                            //generate the vertex buffer
                            var rp = new RenderPart();
                            rp.Indexbuffer = lstIndices.ToArray();
                            rp.Vertexbuffer = new VertexTextureNormalPosition[lstVertices.Count];
                            int cnt = 0;
                            // The vertices are copied in order of first appearance, so slot n of
                            // the new vertex buffer matches compact index n.
                            foreach(var vtx in lstVertices) {
                                rp.Vertexbuffer[cnt++] = new VertexTextureNormalPosition(vtx.TextureCoordinate, vtx.Normal, vtx.Position);
                            }
                            rp.TextureIndex = ptr.TextureIndex;
                            rp.MaterialIndex = ptr.MaterialIndex;
                            lstParts.Add(rp);
                        } else if (ptr.Type == PrimitiveType.TriangleFan || ptr.Type == PrimitiveType.TriangleStrip) {
                            //not supported
                            throw new NotImplementedException("(ExportService) PrimitiveType not implemented: " + ptr.Type);
                        }
                    }
                }
                //create output
                if (lstParts.Count > 0) {
                    // The result is built only when at least one triangle-list part exists;
                    // otherwise the method returns null.
                    eg = new ExportGeometry();
                    eg.Parts = lstParts.ToArray();
                    //check if pools are set
                    if (proto.TexturePool != null) {
                        // Sized to the pool's texture count so that TextureIndex stays valid;
                        // slots where GetTextureInfo returns null are left null.
                        eg.Textures = new string[proto.TexturePool.TextureCount];
                        for(int i = 0 ; i < proto.TexturePool.TextureCount ; i++) {
                            var tex = proto.TexturePool.GetTextureInfo(i);
                            if (tex != null) {
                                eg.Textures[i] = tex.PathSerialize;
                            }
                        }
                    }
                    if (proto.MaterialPool != null) {
                        eg.Materials = new OverlayMaterial[proto.MaterialPool.MaterialCount];
                        for(int i = 0 ; i < proto.MaterialPool.MaterialCount ; i++) {
                            var omat = proto.MaterialPool[i];
                            // Each material is cloned, so changes made by the caller never reach
                            // the prototype's pool.
                            eg.Materials[i] = (OverlayMaterial)omat.Clone();
                        }
                    }
                }
            } catch(Exception ex) {
                // The warning is logged before the bare throw, which keeps the original stack
                // trace.
                log4net.LogManager.GetLogger(GetType()).Warn("(rethrow) GetGeometry(Overlay)", ex);
                throw;
            }
            return eg;
        }
    }
}
