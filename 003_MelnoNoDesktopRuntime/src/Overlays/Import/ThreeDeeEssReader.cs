/*
 * Imports .3ds models through a native Read function that writes blocks into one unmanaged buffer
 * and calls back OnMaterial and OnBuffer. OnMaterial appends a ReaderMaterial. OnBuffer copies
 * vertices, normals or faces out of the buffer, and an index block triggers ProcessMesh.
 * ProcessMesh groups that mesh's faces by material, gives corners their own normals, applies
 * material UV transforms and queues one vertex and face pair per group. After the native call,
 * BuildPrototype packs all queued pairs into one vertex buffer and one index buffer, with one
 * geometry part per pair, and loads textures. Read owns the buffer and all lists and releases them
 * in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Overlays;
using Shared.Classes;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Overlays.Import;
using System.IO;
using System.Collections.ObjectModel;

namespace MelnoNo.DesktopRuntime.Overlays.Import
{
    class ThreeDeeEssReader : AbstractReader
    {
        #region DLL-Import
        /// <summary>
        /// 4 MiB staging buffer. Its size also caps elements per block: 262,144 faces of 16 bytes,
        /// 209,715 vertices of 20 bytes, or 349,525 normals of 12 bytes.
        /// </summary>
        const int BufferSize = 1024 * 1024 * 4;
        /// <summary>
        /// Block type codes that the native reader passes as iType to OnBuffer.
        /// </summary>
        const int VertexBuffer = 0;
        const int IndexBuffer = 1;
        const int NormalBuffer = 2;
        /// <summary>
        /// Callback signature for a filled buffer. In the shown handlers, iLength is only tested
        /// for being positive and iElements drives the copy loop.
        /// </summary>
        delegate void BufferDelegate(Int32 iType, Int32 iLength, Int32 iElements);
        /// <summary>
        /// The pointer and size tell the native code where it may write, and the two delegates are
        /// the callbacks it invokes with block sizes.
        /// </summary>
        [DllImport("ThreeDeeEssReader_C.dll",EntryPoint="Read")]
        static extern void Read(string strFilename, IntPtr ptrBuffer, Int32 nBufferSize, MaterialDelegate delMaterial, BufferDelegate delBuffer);
        #endregion

        #region Private Memeber Variables
        /// <summary>
        /// One entry per material group of each mesh. Face indices are local to the paired vertex
        /// list until BuildPrototype adds running offsets.
        /// </summary>
        IList<Pair<List<VertexPositionNormalTexture>,IList<ReaderFace>>> _listPreparedBuffers;
        /// <summary>
        /// Materials in the order the native reader reports them. A face's Material value is an
        /// index into this list.
        /// </summary>
        IList<ReaderMaterial> _listMaterials;
        /// <summary>
        /// Vertices of the mesh currently being read. ComputeVertexNormalsFromIndexNormals may
        /// append copies to this list.
        /// </summary>
        List<VertexPositionNormalTexture> _listVertices;
        IList<ReaderFace> _listFaces;
        /// <summary>
        /// Per-corner normals, three per face in face order, as ProcessMesh reads them at
        /// 3*face+corner.
        /// </summary>
        IList<Vector3> _listNormals;
        /// <summary>
        /// Non-zero only while Read is running.
        /// </summary>
        IntPtr _ptrBuffer;
        /// <summary>
        /// Import info of the current Read call. BuildPrototype writes counts, prototypes, textures
        /// and errors into it.
        /// </summary>
        OverlayImportInfo _info;
        #endregion

        protected override ReadOnlyCollection<string> SupportedExtensions
        {
            get
            {
                return new ReadOnlyCollection<string>(new List<string>{".3ds"});
            }
        }

        internal ThreeDeeEssReader(CityModel model, BasicRuntime.BasicRuntime runtime)
            : base(model,runtime)
        {
            _ptrBuffer = IntPtr.Zero;
        }

        /// <summary>
        /// Allocates the buffer and the material and pair lists before the native call, because the
        /// callbacks write into them. BuildPrototype then consumes what was collected.
        /// </summary>
        protected override void Read(GraphicsDevice dxDevice, string strFilename, OverlayImportInfo info)
        {
            _info = info;
            try
            {
                // If the allocation throws, _ptrBuffer stays Zero and the finally block skips the
                // free.
                _ptrBuffer = Marshal.AllocHGlobal(BufferSize);
                _listMaterials = new List<ReaderMaterial>();
                _listPreparedBuffers = new List<Pair<List<VertexPositionNormalTexture>, IList<ReaderFace>>>();
                Read(strFilename, _ptrBuffer, BufferSize, OnMaterial, OnBuffer);
                BuildPrototype(dxDevice, strFilename);
            }
            finally
            {
                // Runs on success and on exception. Freeing and zeroing the pointer, then clearing
                // and nulling every list, leaves no state behind for the next Read. By this point
                // BuildPrototype has already copied the data into GPU buffers.
                if (_ptrBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_ptrBuffer);
                    _ptrBuffer = IntPtr.Zero;
                }
                if (_listMaterials != null)
                {
                    _listMaterials.Clear();
                    _listMaterials = null;
                }
                if (_listPreparedBuffers != null)
                {
                    foreach (Pair<List<VertexPositionNormalTexture>, IList<ReaderFace>> pair in _listPreparedBuffers)
                    {
                        pair.value1.Clear();
                        pair.value2.Clear();
                    }
                    _listPreparedBuffers.Clear();
                    _listPreparedBuffers = null;
                }
                if (_listVertices != null)
                {
                    _listVertices.Clear();
                    _listVertices = null;
                }
                if (_listFaces != null)
                {
                    _listFaces.Clear();
                    _listFaces = null;
                }
                if (_listNormals != null)
                {
                    _listNormals.Clear();
                    _listNormals = null;
                }
            }
        }

        /// <summary>
        /// Works in two passes. The first shifts face indices to global positions and totals the
        /// counts needed to size the buffers. The second uploads each pair at running offsets and
        /// registers a geometry part for it.
        /// </summary>
        private void BuildPrototype(GraphicsDevice dxDevice, string strFilename)
        {
            int nStartVertex = 0;
            int nStartIndex = 0;
            int nStartPart = 0;
            foreach (Pair<List<VertexPositionNormalTexture>, IList<ReaderFace>> pair in _listPreparedBuffers)
            {
                foreach (ReaderFace rf in pair.value2)
                {
                    // Example: if the first pair has 10 vertices, a face in the second pair
                    // referring to its local vertex 0 now refers to 10.
                    rf.Index1 += nStartVertex;
                    rf.Index2 += nStartVertex;
                    rf.Index3 += nStartVertex;
                }
                // Counts faces, at three indices each. Pairs with 4 and 6 faces give FaceCount 10
                // and IndexCount 30.
                nStartPart += pair.value2.Count;
                nStartIndex += pair.value2.Count * 3;
                nStartVertex   += pair.value1.Count;
            }
            _info.VertexCount = nStartVertex ;
            _info.IndexCount = nStartIndex;
            _info.FaceCount = nStartPart;
            // UInt16 indices reach 65535, so 65535 or more vertices switch to Int32. Example:
            // 70,000 vertices gives an Int32 index buffer, while 1,000 gives UInt16.
            bool b32Bit = nStartVertex >= 65535;
            // A single index-buffer key shared by every part of this prototype. It is also the key
            // under which the parts are stored in prototype.Parts.
            OverlayPrototype.IdxBuf idxbuf = new OverlayPrototype.IdxBuf((int)OverlayGeometryBuffer.UsageMapping.NORMAL);
            OverlayGeometryBuffer geobuf = new OverlayGeometryBuffer(idxbuf,
                typeof(VertexPositionNormalTexture),
                nStartVertex,
                nStartIndex);
            geobuf.VertexDeclaration = new VertexDeclaration(dxDevice, VertexPositionNormalTexture.VertexElements);
            geobuf.Vertices = new VertexBuffer(dxDevice,
                    typeof(VertexPositionNormalTexture),
                    nStartVertex,
                    BufferUsage.None);
            if (b32Bit)
            {
                geobuf.Indices = new IndexBuffer(
                    dxDevice,
                    typeof(Int32),
                    nStartIndex,
                    BufferUsage.None);
            }
            else
            {
                geobuf.Indices = new IndexBuffer(
                    dxDevice,
                    typeof(UInt16),
                    nStartIndex,
                    BufferUsage.None);
            }

            OverlayPrototype prototype =
                base.CreatePrototype(null, Overlay.OverlayRenderType.ALL, new OverlayGeometryBuffer[] { geobuf });
            _info.Prototypes = new OverlayPrototype[] { prototype };

            int nStartVertex2 = 0;
            int nStartIndex2 = 0;
            int nStartPart2 = 0;

            foreach (Pair<List<VertexPositionNormalTexture>, IList<ReaderFace>> pair in _listPreparedBuffers)
            {
                // The offset is in bytes, i.e. vertices already written times the vertex size.
                // After a first pair of 10 vertices, the next pair starts at byte 10 *
                // SizeInBytes.
                geobuf.Vertices.SetData(
                            nStartVertex2 * VertexPositionNormalTexture.SizeInBytes,
                            pair.value1.ToArray(),
                            0,
                            pair.value1.Count,
                            VertexPositionNormalTexture.SizeInBytes);
                if (b32Bit)
                {
                    Int32[] iIndices = new Int32[pair.value2.Count * 3];
                    int nP = 0;
                    foreach (ReaderFace rf in pair.value2)
                    {
                        iIndices[nP++] = rf.Index1;
                        iIndices[nP++] = rf.Index2;
                        iIndices[nP++] = rf.Index3;
                    }
                    // Index offsets are in bytes: 4 per Int32 index here.
                    geobuf.Indices.SetData(nStartIndex2 * 4, iIndices, 0, pair.value2.Count * 3);
                }
                else
                {
                    UInt16[] uiIndices = new UInt16[pair.value2.Count * 3];
                    int nP = 0;
                    foreach (ReaderFace rf in pair.value2)
                    {
                        // Every global index is below the vertex total, which is at most 65534 in
                        // this branch, so the conversion fits.
                        uiIndices[nP++] = Convert.ToUInt16(rf.Index1);
                        uiIndices[nP++] = Convert.ToUInt16(rf.Index2);
                        uiIndices[nP++] = Convert.ToUInt16(rf.Index3);
                    }
                    // 2 bytes per UInt16 index.
                    geobuf.Indices.SetData(nStartIndex2 * 2, uiIndices, 0, pair.value2.Count * 3);
                }
                {
                    // -1 marks "no texture" and "no material". It remains when the face's material
                    // index is out of range or the texture cannot be read.
                    int nTexIdx = -1;
                    int nMatIdx = -1;
                    // The first face stands for the whole pair because ProcessMesh grouped faces
                    // by material. Every group was created while adding a face, so value2 is never
                    // empty.
                    if ((_listMaterials != null) && (pair.value2[0].Material >= 0) && (pair.value2[0].Material < _listMaterials.Count))
                    {
                        ReaderMaterial rm = _listMaterials[pair.value2[0].Material];
                        OverlayMaterial om;
                        om = new OverlayMaterial();

                        om.Alpha = rm.Alpha;
                        om.AmbientColor = rm.Ambient.ToGdiColor();
                        om.DiffuseColor = rm.Diffuse.ToGdiColor();
                        // The reader provides no emissive colour, so it is fixed to black.
                        om.EmissiveColor = System.Drawing.Color.Black;
                        om.SpecularColor = rm.Specular.ToGdiColor();
                        om.SpecularPower = rm.Shininess;

                        // A pool entry is added for every pair that has a valid material, even
                        // when several pairs use the same ReaderMaterial. MaterialCount counts
                        // these additions.
                        nMatIdx = prototype.MaterialPool.AddMaterial(om);
                        this._info.MaterialCount++;
                        if ((rm.Texture != null) && (rm.Texture.Length > 0))
                        {
                            // Texture names are resolved relative to the directory of the .3ds
                            // file.
                            string strTexture = Path.Combine(Path.GetDirectoryName(strFilename), rm.Texture);
                            try
                            {
                                int nWidth;
                                int nHeight;
                                bool bIsRgba;
                                bool bIsInterlaced;
                                // When the image header cannot be read (false or an exception), an
                                // error is recorded and the part stays untextured.
                                if (Tools.GetImageAlphaInformation(strTexture, out nWidth, out nHeight, out bIsRgba, out bIsInterlaced))
                                {
                                    // Note the argument order: height comes before width.
                                    nTexIdx = prototype.TexturePool.GetNewTextureIndex(strTexture, nHeight, nWidth, bIsRgba, bIsInterlaced);
                                    _info.AddTexture(strTexture);
                                }
                                else
                                {
                                    _info.AddError(MelnoNo.DesktopRuntime.Properties.Resources.strTextureImportFailed + strTexture);
                                }
                            }
                            catch (Exception )
                            {
                                _info.AddError(MelnoNo.DesktopRuntime.Properties.Resources.strTextureImportFailed + strTexture);
                            }
                        }
                    }


                       ////////////// OverlayGeometryPart (im Prototype auf OverlayGeometryBuffer verweisen)
                    OverlayGeometryPart geopart;
                    // The indices uploaded for this part were already shifted by the vertex offset
                    // in the first pass.
                    geopart = new OverlayGeometryPart(
                                geobuf,
                                PrimitiveType.TriangleList,
                                0,
                                nStartIndex2,
                                -1,
                                pair.value1.Count,
                                pair.value2.Count,
                                nTexIdx,
                                new OverlayPrototype.IdxPart(idxbuf, nStartPart2),
                               nMatIdx,
                               prototype.TexturePool);

                    ////////////// Part im Prototype registrieren
                    List<OverlayGeometryPart> listParts;
                    // All parts share the one idxbuf key. The list is created for the first pair
                    // and reused for the rest.
                    prototype.Parts.TryGetValue(idxbuf, out listParts);
                    if (listParts == null)
                    {
                        listParts = new List<OverlayGeometryPart>();
                        prototype.Parts.Add(idxbuf, listParts);
                    }
                    listParts.Add(geopart);
                    // Running offsets advance exactly as totals did in the first pass, so parts
                    // and uploaded data stay aligned.
                    nStartVertex2 += pair.value1.Count;
                    nStartIndex2 += (pair.value2.Count * 3);
                    nStartPart2++;
                }
            }
            // Loads the textures registered in the pool above. Load failures are reported through
            // OnTextureError.
            base.LoadTextures(
                prototype,
                false,
                OnTextureError);
        }

        void OnTextureError(object o)
        {
            // A null object yields just the resource text followed by ": ".
            _info.AddError(
                MelnoNo.DesktopRuntime.Properties.Resources.strTextureImportFailed +
                    ": " +
                    (o != null ? o.ToString() : null));
        }

        /// <summary>
        /// Nothing to release here; the buffer and lists are freed at the end of Read.
        /// </summary>
        public override void Dispose()
        {
        }
 
        /// <summary>
        /// Unknown type codes are ignored. An index block triggers ProcessMesh after it is stored,
        /// so the vertex and normal blocks of a mesh must arrive before its index block.
        /// </summary>
        void OnBuffer(Int32 iType, Int32 iLength, Int32 iElements)
        {
            switch (iType)
            {
                case VertexBuffer:
                    ProcessVertexBuffer(iLength, iElements);
                    break;
                case IndexBuffer:
                    ProcessIndexBuffer(iLength, iElements);
                    break;
                case NormalBuffer:
                    ProcessNormalBuffer(iLength, iElements);
                    break;
            }
            if (iType == IndexBuffer)
            {
                //--- Verarbeitung des Meshes
                //--- Vertices und Normalen auswerten und punktweise zusammenführen                
                ProcessMesh();
            }
        }
        delegate void MaterialDelegate(Int32 iLength);
        /// <summary>
        /// Buffer layout: 15 floats (60 bytes) for ambient, diffuse and specular RGB, then alpha,
        /// shininess, U/V offset and U/V scale, followed by the texture name. Example: iLength 72
        /// leaves 12 bytes of name, while iLength 60 or less sets no texture.
        /// </summary>
        void OnMaterial(Int32 iLength)
        {
            ReaderMaterial rm = new ReaderMaterial();
            // Clamping keeps the name copy inside the 4 MiB buffer.
            iLength = Math.Min(iLength, BufferSize);
            int nO = 0;
            var values = new float[15];
            Marshal.Copy(new IntPtr((_ptrBuffer.ToInt64()+nO)), values, 0, 15);
            rm.Ambient = new ReaderColor(values[0], values[1], values[2]);
            rm.Diffuse = new ReaderColor(values[3], values[4], values[5]);
            rm.Specular = new ReaderColor(values[6], values[7], values[8]);
            rm.Alpha = values[9];
            rm.Shininess = values[10];
            rm.OffsetU = values[11];
            rm.OffsetV = values[12];
            rm.ScaleU = values[13];
            rm.ScaleV = values[14];
            nO+=(15*4);
            if ((iLength - nO) > 0)
            {
                IntPtr ptrT = new IntPtr(_ptrBuffer.ToInt64() + nO);
                byte[] bytT = new byte[iLength - nO];
                Marshal.Copy(ptrT, bytT, 0, iLength - nO);
                // All remaining bytes are decoded as ASCII into the name.
                rm.Texture = new string(Encoding.ASCII.GetChars(bytT));
            }
            _listMaterials.Add(rm);
        }
  
        /// <summary>
        /// Groups the current mesh's faces by material index, copying each face's three normals
        /// alongside it. For every group it then assigns corner normals, picks or builds a vertex
        /// list, transforms UVs and queues the pair.
        /// </summary>
        private void ProcessMesh()
        {
            IDictionary<int, Pair<IList<ReaderFace>, IList<Vector3>>> pairs = new Dictionary<Int32, Pair< IList<ReaderFace>,IList<Vector3>>>();
            Pair<IList<ReaderFace>, IList<Vector3>> pair;
            IList<ReaderFace> listFaces;
            IList<Vector3> listNormals;

            //--- nach den Materialien zusammensortieren
            for (int nFaces=0; nFaces < _listFaces.Count; nFaces++)
            {
                if (!pairs.TryGetValue(_listFaces[nFaces].Material, out pair))
                {
                    listFaces = new List<ReaderFace>();
                    listNormals = new List<Vector3> ();
                    pairs.Add(_listFaces[nFaces].Material, new Pair<IList<ReaderFace>, IList<Vector3>>(listFaces, listNormals));
                }
                else
                {
                    listFaces=pair.value1;
                    listNormals= pair.value2;
                }
                listFaces.Add(_listFaces[nFaces]);
                // Expects exactly three normals per face in _listNormals, at positions 3*face to
                // 3*face+2.
                listNormals.Add(_listNormals[3 * nFaces]);
                listNormals.Add(_listNormals[(3 * nFaces) + 1]);
                listNormals.Add(_listNormals[(3 * nFaces) + 2]);
            }
            //--- Parts nach den Materialien aufbereiten
            foreach (KeyValuePair<int, Pair<IList<ReaderFace>, IList<Vector3>>> pairMat in pairs)
            {
                int nMaterial = pairMat.Key;
                IList<ReaderFace> mat_listFaces = pairMat.Value.value1;
                IList<Vector3> mat_listNormals = pairMat.Value.value2;
                // Mutates the shared _listVertices and rewrites face indices in place. A vertex
                // already given a different normal by an earlier group is therefore duplicated for
                // this group.
                ComputeVertexNormalsFromIndexNormals(_listVertices, mat_listNormals, mat_listFaces);
                List<VertexPositionNormalTexture> lstVertices;
                IList<ReaderFace> mat_lstFaces;
                // With a single group, the whole mesh vertex list is used as-is. With several
                // groups, BuildMeshPart gives each group its own list so indices stay local to
                // that pair.
                if (pairs.Count == 1)
                {
                    mat_lstFaces = mat_listFaces;
                    lstVertices = _listVertices;
                }
                else
                {
                    lstVertices = BuildMeshPart(_listVertices, mat_listFaces);
                    mat_lstFaces = mat_listFaces;
                }
                // The UV transform only applies to valid material indices; otherwise UVs are
                // unchanged. Example: OffsetU 0.5, ScaleU 2, u 0.25 gives 1.0. OffsetV 0, ScaleV
                // 1, v 0.3 gives -0.3 because V is negated.
                if (nMaterial >= 0 && nMaterial < _listMaterials.Count)
                {
                    ReaderMaterial mat = _listMaterials[nMaterial];
                    for (int nVertices = 0; nVertices < lstVertices.Count; nVertices++)
                    {
                        Vector2 vecUv = lstVertices[nVertices].TextureCoordinate;
                        vecUv.X = mat.OffsetU + (mat.ScaleU * vecUv.X);
                        vecUv.Y = -1f*(mat.OffsetV + (mat.ScaleV * vecUv.Y));
                        lstVertices[nVertices] = new VertexPositionNormalTexture(
                                lstVertices[nVertices].Position,
                                lstVertices[nVertices].Normal,
                                vecUv
                            );
                    }
                }
                _listPreparedBuffers.Add(new Pair<List<VertexPositionNormalTexture>, IList<ReaderFace>>(lstVertices, mat_lstFaces));
            }
 
        }

        /// <summary>
        /// Copies three vertices per face with no sharing and renumbers the face to its new
        /// positions. Example: the second face (5,2,9) becomes (3,4,5), and n faces produce 3n
        /// vertices.
        /// </summary>
        private List<VertexPositionNormalTexture> BuildMeshPart(IList<VertexPositionNormalTexture> listVertices, IList<ReaderFace> listFaces)
        {
            List<VertexPositionNormalTexture> lstVertices = new List<VertexPositionNormalTexture>();
            foreach (ReaderFace rfc in listFaces)
            {
                int[] nIndizes = new int[3];
                nIndizes[0] = rfc.Index1;
                nIndizes[1] = rfc.Index2;
                nIndizes[2] = rfc.Index3;
                for (int nIdx = 0; nIdx < 3; nIdx++)
                {
                    VertexPositionNormalTexture v = listVertices[nIndizes[nIdx]];
                    nIndizes[nIdx] = lstVertices.Count;
                    lstVertices.Add(v);
                }
                rfc.Index1 = nIndizes[0];
                rfc.Index2 = nIndizes[1];
                rfc.Index3 = nIndizes[2];
            }
            return lstVertices;
        }

        /// <summary>
        /// Walks corners in the same order the normals were appended, so nI advances once per
        /// corner. A zero normal marks an unassigned vertex, which takes the corner's normal. An
        /// equal normal shares the vertex. A different normal appends a copy with that normal and
        /// repoints the corner to it.
        /// </summary>
        private void ComputeVertexNormalsFromIndexNormals(IList<VertexPositionNormalTexture> listVertices, IList<Vector3> listNormals ,IList<ReaderFace> listFaces)
        {
            int nI = 0;
            for (int nF=0; nF < listFaces.Count; nF++)
            {
                int[] nIdx = new int[3];
                nIdx[0] = listFaces[nF].Index1;
                nIdx[1] = listFaces[nF].Index2;
                nIdx[2] = listFaces[nF].Index3;
                for (int n = 0; n < 3; n++)
                {
                    int nV = nIdx[n];
                    //--- Vertices brauchen unterschiedliche Normalen
                    if (listVertices[nV].Normal == Vector3.Zero)
                    {
                        listVertices[nV] = new VertexPositionNormalTexture(
                                    listVertices[nV].Position,
                                    listNormals[nI],
                                    listVertices[nV].TextureCoordinate
                                );
                    }
                    else if (listVertices[nV].Normal != listNormals[nI])
                    {
                        listVertices.Add(new VertexPositionNormalTexture(
                                    listVertices[nV].Position,
                                    listNormals[nI],
                                    listVertices[nV].TextureCoordinate
                                ));
                        nIdx[n] = listVertices.Count - 1;
                    }
                    nI++;
                }
                listFaces[nF].Index1 = nIdx[0]; 
                listFaces[nF].Index2 = nIdx[1]; 
                listFaces[nF].Index3 = nIdx[2];
            }
        }


        /// <summary>
        /// _listFaces is reset before the empty check, so an empty index block leaves ProcessMesh
        /// with no faces. Each face is 16 bytes: three vertex indices and a material index, as
        /// ints.
        /// </summary>
        private void ProcessIndexBuffer(int iLength, int iElements)
        {
            _listFaces = new List<ReaderFace>();
            if ((iLength <= 0) || (iElements == 0))
            {
                return;
            }
            int[] nValue = new int[4];
            int nElements = Math.Min(iElements, BufferSize / 16);
            for (int nI = 0; nI < nElements; nI++)
            {
                int nP = (nI * 16);
                Marshal.Copy(new IntPtr(_ptrBuffer.ToInt64() + nP), nValue, 0, 4);
                ReaderFace rf = new ReaderFace();
                rf.Index1 = nValue[0];
                rf.Index2 = nValue[1];
                rf.Index3 = nValue[2];
                rf.Material = nValue[3];
                _listFaces.Add(rf);
            }
        }

        /// <summary>
        /// A non-positive length keeps the previous vertex list. Each vertex is 20 bytes: x, y, z,
        /// u, v.
        /// </summary>
        private void ProcessVertexBuffer(int iLength, int iElements)
        {
            if (iLength <= 0)
            {
                return;
            }
            _listVertices = new List<VertexPositionNormalTexture>();
            float[] iValue = new float[5];
            int nElements = Math.Min(iElements, BufferSize / 20);
            for (int nI = 0; nI < nElements; nI++)
            {
                int nP = (nI * 20);
                Marshal.Copy(new IntPtr(_ptrBuffer.ToInt64() + nP), iValue, 0, 5);
                // Axis conversion: X is negated and Y and Z are swapped. Example: (1,2,3) becomes
                // (-1,3,2).
                Vector3 vecV=new Vector3(-iValue[0],iValue[2],iValue[1]);
                Vector2 vecT=new Vector2(iValue[3],iValue[4]);
                // The normal starts at zero, which ComputeVertexNormalsFromIndexNormals treats as
                // "not yet assigned".
                VertexPositionNormalTexture vpn =new VertexPositionNormalTexture (
                            vecV,
                            Vector3.Zero,
                            vecT
                        );
                _listVertices.Add(vpn);
            }
        }

        private void ProcessNormalBuffer(int iLength, int iElements)
        {
            if (iLength <= 0)
            {
                return;
            }
            _listNormals = new List<Vector3>();
            float[] iValue = new float[3];
            int nElements = Math.Min(iElements, BufferSize / 12);
            for (int nI = 0; nI < nElements; nI++)
            {
                int nP = (nI * 12);
                Marshal.Copy(new IntPtr(_ptrBuffer.ToInt64() + nP), iValue, 0, 3);
                // Same axis conversion as the vertex positions, so normals stay consistent with
                // them. Each normal is 12 bytes.
                Vector3 vecN = new Vector3(-iValue[0], iValue[2], iValue[1]);
                _listNormals.Add(vecN);
            }
        }
    }
}
