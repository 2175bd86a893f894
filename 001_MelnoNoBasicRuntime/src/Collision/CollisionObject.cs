/*
 * Holds one triangle mesh as positions plus a 16-bit or 32-bit index list and answers geometric
 * queries against it. Init copies positions out of raw vertex bytes and rebases the indices, and
 * every other member reads or rewrites those same three arrays. Collision tests a ray against
 * every triangle, or against a triangle octree that a thread-pool worker builds in the background
 * once the mesh has more than 10000 faces. Hide and Restore methods overwrite index ranges in
 * place, and GetBoundingBox and GetBuildingBuffer read index ranges given as start and count
 * pairs. IntersectionComparer orders hit results by distance.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Collision.Octree;
using SlimMath;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.BasicRuntime.Loader;
using log4net;
using Shared.Classes;
using Shared.Interfaces;

namespace MelnoNo.BasicRuntime.Collision {
    #region CollisionObject
    /// <summary>
    /// Stellt eine Basis zum testen von auf Schnitt beliebiger Primitiven gegen dieses Collisionsobjekt bereit.
    /// </summary>
    internal class CollisionObject : ICollisionObject, IDisposable {

        #region Fields

        /// <summary>
        /// Byte width of a float, also used as the byte width of an Int32 index when copying and
        /// converting index buffers.
        /// </summary>
        private const int FloatSize = 4;
        /// <summary>
        /// Owner that turns a hit triangle into the IObjectId returned by Collision.
        /// </summary>
        private readonly AbstractRaster _Parent;
        /// <summary>
        /// After Init at most one of the two index arrays is non-null, and every method checks the
        /// 16-bit one first.
        /// </summary>
        private ushort[] _arrIndexBuffer16;
        private int[] _arrIndexBuffer32;
        private Vector3[] _arrVertexBuffer;
        private BoundingBox3D _boundingBox;
        /// <summary>
        /// Static, so this lock and the flag below are shared by all instances and only one octree
        /// build is queued at a time across the whole process.
        /// </summary>
        private static object _objLockBuildOctree = new object();
        /// <summary>
        /// Written by a thread-pool worker and read by Collision without a lock, so it stays null
        /// until a finished tree is assigned in one step.
        /// </summary>
        private TriangleOctree _triangleOctree;
        private static bool _bCurrentlyBuildingOctree;

        #endregion

        #region CollisionObject () - Construktor

        /// <summary>
        /// Buffers stay empty until Init is called, so the counts report 0 and BoundingBox returns
        /// null.
        /// </summary>
        public CollisionObject (AbstractRaster parent) {
            _Parent = parent;
        }

        #endregion

        #region GetVertex (iIndex) -
        /// <summary>
        /// iIndex is a position in the index list, not a vertex number, so three consecutive
        /// positions give one triangle's corners.
        /// </summary>
        internal Vector3 GetVertex (int iIndex) {
            if (_arrIndexBuffer16 != null) {
                return _arrVertexBuffer[_arrIndexBuffer16[iIndex]];
            }
            return _arrVertexBuffer[_arrIndexBuffer32[iIndex]];
        }
        #endregion

        #region Init () -
        /// <summary>
        /// initialisiert das Kollisionsobjekt aus arrVb und arrIb.
        /// </summary>
        internal void Init (
            byte[] arrVb, int arrVbLength,
            byte[] arrIb, int arrIbLength,
            int iVBstartByte, int iVertexCount, int iVertexSize,
            int iIBstartByte, int iFaceCount, int iIndexSize, int iMinIndex) {

            // Once positions exist, later calls do nothing, so a mesh is loaded at most once
            // unless Dispose has cleared it.
            if (_arrVertexBuffer != null) {
                return;
            }

            _arrVertexBuffer = new Vector3[iVertexCount];
            // Only positions are kept; other vertex attributes in the source bytes are skipped.
            CopyBufferFrom_FVF_VertexTextureNormalPosition(arrVb, iVBstartByte, _arrVertexBuffer, iVertexCount, iVertexSize);

            if (iIndexSize == 4) {
                _arrIndexBuffer32 = new int[iFaceCount * 3];
                // Each 32-bit index is 4 bytes wide, so iFaceCount * 3 indices take Length * 4
                // bytes starting at iIBstartByte.
                Buffer.BlockCopy(arrIb, iIBstartByte, _arrIndexBuffer32, 0, _arrIndexBuffer32.Length * FloatSize);
                // Subtracting the minimum index makes indices point into this object's own vertex
                // array, which starts at the mesh's first used vertex. For example, with iMinIndex
                // 100 a stored index 103 becomes 3.
                if (iMinIndex != 0) {
                    for (Int32 i = 0; i < _arrIndexBuffer32.Length; i++) {
                        _arrIndexBuffer32[i] -= iMinIndex;
                    }
                }
                // When every rebased index fits in 16 bits, the list is narrowed to ushort and the
                // 32-bit copy is dropped, halving its memory.
                if (iVertexCount < 65535) {
                    _arrIndexBuffer16 = new ushort[_arrIndexBuffer32.Length];
                    CopyIntToUshort(_arrIndexBuffer32, _arrIndexBuffer16);
                    _arrIndexBuffer32 = null;
                }
            }
            else {
                // Any index size other than 4 is read as 16-bit. The subtraction below is done in
                // ushort arithmetic and wraps instead of throwing.
                ushort uiMinIndex = (ushort)iMinIndex;
                _arrIndexBuffer16 = new ushort[iFaceCount * 3];
                Buffer.BlockCopy(arrIb, iIBstartByte, _arrIndexBuffer16, 0, _arrIndexBuffer16.Length * 2);
                if (uiMinIndex != 0) {
                    for (Int32 i = 0; i < _arrIndexBuffer16.Length; i++) {
                        _arrIndexBuffer16[i] -= uiMinIndex;
                    }
                }
            }
        }
        #endregion

        #region CopyDeepFrom_FVF_VertexTextureNormalPosition () -
        /// <summary>
        /// Reads the position from the end of each vertex. The loop first skips iVertexSize - 12
        /// leading bytes and then reads three floats. With a 32-byte vertex, vertex i's position
        /// starts at iSrcIdx + i * 32 + 20.
        /// </summary>
        internal static void CopyBufferFrom_FVF_VertexTextureNormalPosition (byte[] arrSrc, int iSrcIdx, Vector3[] arrDest, int iVertexCount, int iVertexSize) {
            // The last vertex is read to its final byte, so it must fit completely, which is why
            // the full vertex size is passed as the trailing length.
            CheckVertexRange(arrSrc, iSrcIdx, iVertexCount, iVertexSize, iVertexSize);
            unsafe {
                fixed (byte* pSrc = arrSrc) {

                    // Bytes before the position in each vertex.
                    Int32 iSrcIdxStep = iVertexSize - 12;
                    for (int i = 0; i < iVertexCount; i++) {
                        iSrcIdx += iSrcIdxStep;

                        arrDest[i].X = *(Single*)(pSrc + iSrcIdx);
                        arrDest[i].Y = *(Single*)(pSrc + iSrcIdx + FloatSize);
                        arrDest[i].Z = *(Single*)(pSrc + iSrcIdx + FloatSize + FloatSize);

                        iSrcIdx += 12; // size of vertex position 
                    }
                }
            }
        }
        #endregion

        #region CopyBufferFrom_FVF_VertexPositionColor () -
        /// <summary>
        /// Reads the position from the start of each vertex and fills arrDest with new Vector3f
        /// objects. It then skips the rest of the vertex, so the last vertex only needs its first
        /// 12 bytes inside the buffer.
        /// </summary>
        internal static void CopyBufferFrom_FVF_VertexPositionColor (byte[] arrSrc, int iSrcIdx, IVector3[] arrDest, int iVertexCount, int iVertexSize) {
            CheckVertexRange(arrSrc, iSrcIdx, iVertexCount, iVertexSize, 12);
            unsafe {
                fixed (byte* pSrc = arrSrc) {

                    Int32 iSrcIdxStep = iVertexSize - 12;
                    for (int i = 0; i < iVertexCount; i++) {

                        arrDest[i] = new Shared.Classes.Vector3f();
                        arrDest[i].X = *(Single*)(pSrc + iSrcIdx);
                        arrDest[i].Y = *(Single*)(pSrc + iSrcIdx + FloatSize);
                        arrDest[i].Z = *(Single*)(pSrc + iSrcIdx + FloatSize + FloatSize);

                        iSrcIdx += 12;
                        iSrcIdx += iSrcIdxStep; // size of vertex 
                    }
                }
            }
        }
        #endregion

        #region CheckVertexRange () -
        /// <summary>
        /// The end offset is computed in long so large counts or sizes cannot wrap around to a
        /// small value. Example: start 0, 3 vertices of 32 bytes, 12 trailing bytes gives 0 + 2 *
        /// 32 + 12 = 76, which must not exceed arrSrc.Length. A count of zero or less passes
        /// without checks beyond the null test.
        /// </summary>
        private static void CheckVertexRange (byte[] arrSrc, int iSrcIdx, int iVertexCount, int iVertexSize, int iLastVertexBytes) {
            if (arrSrc == null) {
                throw new ArgumentNullException("arrSrc");
            }
            if (iVertexCount <= 0) {
                return;
            }
            // A vertex size under 12 cannot hold the three-float position that both copy routines
            // read.
            if (iSrcIdx < 0 || iVertexSize < 12 ||
                (long)iSrcIdx + (long)(iVertexCount - 1) * iVertexSize + iLastVertexBytes > arrSrc.Length) {
                throw new ArgumentOutOfRangeException("iVertexCount", "Vertex data exceeds the source buffer");
            }
        }
        #endregion

        #region CopyIntToUshort () -
        /// <summary>
        /// arrDest must be at least as long as arrSrc.
        /// </summary>
        internal static void CopyIntToUshort (Int32[] arrSrc, ushort[] arrDest) {
            Int32 step = 0;

            // kopiert nur den Index -> Index werden in x32 Werten gespeichert
            unsafe {
                fixed (Int32* arr32p = arrSrc) {
                    byte* pSrcIdx = (byte*)arr32p;

                    for (Int32 i = 0; i < arrSrc.Length; ++i) {

                        // Reads the first two bytes of each 4-byte int. On a little-endian
                        // platform these are the low 16 bits, which hold the whole value for
                        // indices below 65536.
                        UInt32 t = *(ushort*)(pSrcIdx + step);
                        arrDest[i] = (ushort)t;

                        step += FloatSize;
                    }
                }
            }
        }
        #endregion

        #region VertexCount {get;}
        /// <summary>
        /// Reports 0 before Init and after Dispose.
        /// </summary>
        public Int32 VertexCount {
            get {
                if (_arrVertexBuffer == null) {
                    return 0;
                }

                return _arrVertexBuffer.Length;
            }
        }
        #endregion

        #region FaceCount {get;}
        /// <summary>
        /// The index list holds three entries per triangle, so its length divided by 3 is the face
        /// count. Hidden triangles still count.
        /// </summary>
        public Int32 FaceCount {
            get {
                if (_arrIndexBuffer16 != null) {
                    return _arrIndexBuffer16.Length / 3;
                }
                if (_arrIndexBuffer32 != null) {
                    return _arrIndexBuffer32.Length / 3;
                }
                return 0;
            }
        }
        #endregion

        #region BoundingBox {get;}
        /// <summary>
        /// Computed once from all vertices and cached. Hiding triangles does not change it, because
        /// vertices are never removed. Example: vertices (0,0,0) and (2,-1,5) give min (0,-1,0) and
        /// max (2,0,5).
        /// </summary>
        public BoundingBox3D BoundingBox {
            get {
                // Checked before the cache, so after Dispose this returns null even though a box
                // was cached.
                if (_arrVertexBuffer == null || _arrVertexBuffer.Length == 0) {
                    return null;
                }

                if (_boundingBox == null) {
                    // calculate BoundingBox

                    Vector3 min = new Vector3(
                        Single.MaxValue, Single.MaxValue, Single.MaxValue );
                    Vector3 max = new Vector3(
                        Single.MinValue, Single.MinValue, Single.MinValue );

                    foreach (Vector3 v in _arrVertexBuffer) {
                        if (v.X < min.X) { min.X = v.X; }
                        if (v.Y < min.Y) { min.Y = v.Y; }
                        if (v.Z < min.Z) { min.Z = v.Z; }
                        if (v.X > max.X) { max.X = v.X; }
                        if (v.Y > max.Y) { max.Y = v.Y; }
                        if (v.Z > max.Z) { max.Z = v.Z; }
                    }

                    _boundingBox = new BoundingBox3D(min, max);
                }
                return _boundingBox;
            }
        }
        #endregion

        #region KollisionObject.Collision (Ray ray) -
        /// <summary>
        /// Returns the object id of the nearest triangle hit by the ray, or null on a miss or
        /// error. outInfo carries its distance and the index-list position of its first corner.
        /// </summary>
        public IObjectId Collision (Ray ray, ref IntersectInformation outInfo) {

            // Single.MaxValue marks "no hit yet". A hit only replaces outInfo when it is closer.
            outInfo.Distance = Single.MaxValue;

            try {
                IntersectInformation curInfo;

                int minTriForOctree = 10000;

                // Small meshes never get an octree. Larger ones queue a build on first use and use
                // the linear scan below until the tree is assigned.
                if (_triangleOctree == null && FaceCount > minTriForOctree) {
                    lock (_objLockBuildOctree) {

                        // Checked under the lock so that, of several callers arriving together,
                        // only one queues a build.
                        if (!_bCurrentlyBuildingOctree) {
                            _bCurrentlyBuildingOctree = true;
                            ThreadPool.QueueUserWorkItem(obj => {
                                // Another worker may already have built this object's tree while
                                // the item waited in the queue.
                                if (_triangleOctree == null) {
                                    try {
                                        TriangleOctree te = new TriangleOctree(_arrVertexBuffer, _arrIndexBuffer16, _arrIndexBuffer32);
                                        te.BuildOctree(1f, 8);
                                        // The tree is published only after BuildOctree completes,
                                        // so other threads never query a half-built tree.
                                        _triangleOctree = te;
                                        lock (_objLockBuildOctree) {
                                            _bCurrentlyBuildingOctree = false;
                                        }
                                    }
                                    catch (Exception exc) {
                                        // A failed build leaves _triangleOctree null, so Collision
                                        // keeps using the linear scan.
                                        LogManager.GetLogger(GetType()).Warn("Building octree failed", exc);
                                    }
                                }
                            } );
                        }
                    }
                }

                if (_triangleOctree != null) {
                    // An octree result is accepted only when it reports a distance below
                    // Single.MaxValue.
                    IntersectInformation i = _triangleOctree.Collision(ray);
                    if (i.Distance != Single.MaxValue) {
                        outInfo = i;
                    }
                }
                else if (_arrIndexBuffer16 != null) {
                    int i = 0;
                    while (i < _arrIndexBuffer16.Length) {
                        // C# evaluates the arguments left to right, so the three i++ read the
                        // corners in order and leave i at the next triangle. For the second
                        // triangle, i runs 3, 4, 5 and ends at 6, so Index becomes 6 - 3 = 3.
                        if (RayTriangleCollisionDetection.CheckRayTriangleIntersection(ray,
                            ref _arrVertexBuffer[_arrIndexBuffer16[i++]],
                            ref _arrVertexBuffer[_arrIndexBuffer16[i++]],
                            ref _arrVertexBuffer[_arrIndexBuffer16[i++]],
                            out curInfo
                        )) {
                            if (curInfo.Distance < outInfo.Distance) {
                                outInfo = curInfo;
                                outInfo.Index = i - 3;
                            }
                        }
                    }
                }
                else if (_arrIndexBuffer32 != null) {
                    int i = 0;
                    while (i < _arrIndexBuffer32.Length) {
                        if (RayTriangleCollisionDetection.CheckRayTriangleIntersection(ray,
                            ref _arrVertexBuffer[_arrIndexBuffer32[i++]],
                            ref _arrVertexBuffer[_arrIndexBuffer32[i++]],
                            ref _arrVertexBuffer[_arrIndexBuffer32[i++]],
                            out curInfo
                        )) {
                            if (curInfo.Distance < outInfo.Distance) {
                                outInfo = curInfo;
                                outInfo.Index = i - 3;
                            }
                        }
                    }
                }

                // Looks up the three corners of the hit triangle from the stored index-list
                // position, using whichever index array is present.
                if (outInfo.Distance != Single.MaxValue) {
                    Vector3 v0 = _arrVertexBuffer[_arrIndexBuffer16 != null ? _arrIndexBuffer16[outInfo.Index] : _arrIndexBuffer32[outInfo.Index]];
                    Vector3 v1 = _arrVertexBuffer[_arrIndexBuffer16 != null ? _arrIndexBuffer16[outInfo.Index + 1] : _arrIndexBuffer32[outInfo.Index + 1]];
                    Vector3 v2 = _arrVertexBuffer[_arrIndexBuffer16 != null ? _arrIndexBuffer16[outInfo.Index + 2] : _arrIndexBuffer32[outInfo.Index + 2]];
                    return _Parent.GetIObjectIdInstance(outInfo.Index, new Location(v0), new Location(v1), new Location(v2));
                }
            }
            catch (Exception exc) {
                // Any exception is logged and the method returns null, the same result as a miss.
                LogManager.GetLogger(GetType()).Warn("Collision failed", exc);
            }

            return null;
        }
        #endregion

        #region Methoden für MultiCollisionSidecar

        #region KollisionObject.IsGeometryInSphere () -
        /// <summary>
        /// Test, ob die Geometrie innerhalb einer Kugel liegt.
        /// Wird benötigt um MultiCollision festzustellen, ob das Objekt kollidiert.
        /// </summary>
        public bool IsGeometryInSphere (Vector3 vecCenter, float fRadius, out float fDist, out Vector3? vecMinHitDir) {

            bool bColliding = false;

            vecMinHitDir = null;
            fDist = Single.MaxValue;

            BoundingSphere bs = new BoundingSphere(vecCenter, fRadius);

            Triangle X;

            if (_arrIndexBuffer16 != null) {
                int i = 0;
                while (i < _arrIndexBuffer16.Length) {
                    // The same left-to-right i++ pattern as in Collision reads one triangle per
                    // loop pass.
                    X = new Triangle(_arrVertexBuffer[_arrIndexBuffer16[i++]], _arrVertexBuffer[_arrIndexBuffer16[i++]], _arrVertexBuffer[_arrIndexBuffer16[i++]]);
                    if (TriangleSphereCollisionDetection.SphereTriangleCollision(ref bs, ref X)) {
                        return true;
                    }
                }
            }
            else if (_arrIndexBuffer32 != null) {
                int i = 0;
                while (i < _arrIndexBuffer32.Length) {
                    X = new Triangle(_arrVertexBuffer[_arrIndexBuffer32[i++]], _arrVertexBuffer[_arrIndexBuffer32[i++]], _arrVertexBuffer[_arrIndexBuffer32[i++]]);
                    if (TriangleSphereCollisionDetection.SphereTriangleCollision(ref bs, ref X)) {
                        return true;
                    }
                }
            }
            return bColliding;
        }
        #endregion

        #region KollisionObject.GetTriangle () -
        /// <summary>
        /// iIndex is the index-list position of the first corner, as stored in
        /// IntersectInformation.Index.
        /// </summary>
        internal void GetTriangle (int iIndex, out Vector3 v0, out Vector3 v1, out Vector3 v2) {
            v0 = GetVertex(iIndex);
            v1 = GetVertex(iIndex + 1);
            v2 = GetVertex(iIndex + 2);
        }

        #endregion

        #region KollisionObject.HideTriangle () -
        /// <summary>
        /// Setting all three indices to 0 collapses the triangle onto vertex 0, giving it zero area
        /// while keeping the face count and positions unchanged. iIndex is the index-list position
        /// of the first corner.
        /// </summary>
        public void HideTriangle (int iIndex) {

            if (_arrIndexBuffer16 != null) {
                _arrIndexBuffer16[iIndex] = 0;
                _arrIndexBuffer16[iIndex + 1] = 0;
                _arrIndexBuffer16[iIndex + 2] = 0;
            }
            else if (_arrIndexBuffer32 != null) {
                _arrIndexBuffer32[iIndex] = 0;
                _arrIndexBuffer32[iIndex + 1] = 0;
                _arrIndexBuffer32[iIndex + 2] = 0;
            }
            else {
                throw new Exception("Kollision nicht initialisiert");
            }
        }
        /// <summary>
        /// Each pair is a start position and an entry count in the index list, and every entry in
        /// that range is set to 0. The null check runs per entry, so an empty list never throws.
        /// </summary>
        public void HideBuilding (List<Pair<int>> parts) {

            foreach (Pair<int> p in parts) {
                for (int i = p.value1; i < p.value1 + p.value2; i++) {
                    if (_arrIndexBuffer16 != null) {
                        _arrIndexBuffer16[i] = 0;
                    }
                    else if (_arrIndexBuffer32 != null) {
                        _arrIndexBuffer32[i] = 0;
                    }
                    else {
                        throw new Exception("Kollision nicht initialisiert");
                    }
                }
            }
        }
        #endregion

        #region KollisionObject.GetBoundingBox () -
        /// <summary>
        /// Builds a box around the vertices referenced by the given index ranges and returns null
        /// when every referenced index is 0 or no entries are given. Example: a range whose indices
        /// are all 0 after HideBuilding yields null.
        /// </summary>
        public void GetBoundingBox (List<Pair<int>> parts, out BoundingBox3D box) {

            box = null;
            try {
                Vector3 iXYZmin = new Vector3(Single.MaxValue);
                Vector3 iXYZmax = new Vector3(Single.MinValue);

                bool emptyBox = true;

                foreach (Pair<int> p in parts) {
                    for (int i = p.value1; i < p.value1 + p.value2; i++) {
                        int index;

                        // A position past the end of both arrays falls through to the exception,
                        // which is logged and rethrown.
                        if (_arrIndexBuffer16 != null && _arrIndexBuffer16.GetLength(0) > i) {
                            index = _arrIndexBuffer16[i];
                        }
                        else if (_arrIndexBuffer32 != null && _arrIndexBuffer32.GetLength(0) > i) {
                            index = _arrIndexBuffer32[i];
                        }
                        else {
                            throw new Exception("Kollision nicht initialisiert");
                        }

                        if (index != 0) {
                            emptyBox = false;
                        }

                        // Vertex 0 is still included whenever it is referenced, so a partly hidden
                        // range extends the box to vertex 0.
                        iXYZmin = Vector3.Min(iXYZmin, _arrVertexBuffer[index]);
                        iXYZmax = Vector3.Max(iXYZmax, _arrVertexBuffer[index]);
                    }
                }
                if (emptyBox) { box = null; }
                else box = new BoundingBox3D(iXYZmin, iXYZmax);
            }
            catch (Exception exc) {
                LogManager.GetLogger(GetType()).Warn("(rethrow) GetBoundingBox failed", exc);
                throw;
            }
        }
        #endregion

        #region KollisionObject.GetBuildingBuffer () -
        /// <summary>
        /// Copies the triangles in the given ranges into a compact, self-contained mesh as XNA
        /// vectors. Only referenced vertices are kept, in first-use order. All three outputs stay
        /// null when the ranges hold more than maxTriangles triangles, for example 30003 entries
        /// give 10001 triangles, which exceeds a limit of 10000.
        /// </summary>
        public void GetBuildingBuffer (List<Pair<int>> parts, int maxTriangles, out ushort[] arrIB16, out int[] arrIB32, out Microsoft.Xna.Framework.Vector3[] arrVB) {
            try {
                int total = 0;
                foreach (Pair<int> p in parts) {
                    total += p.value2;
                }

                arrIB16 = null;
                arrIB32 = null;
                arrVB = null;

                if (total / 3 > maxTriangles)
                    return;

                // Maps an original vertex number to its new position, with -1 meaning not yet
                // copied, so a vertex shared by several triangles is copied once. Example: indices
                // 5, 7, 5 give vertices [v5, v7] and indices 0, 1, 0.
                int[] arrConvert = new int[_arrVertexBuffer.Length]; // Original Vertex Index - -> Index im neuen Array
                int ii, i0, i1;
                for (i0 = 0; i0 < arrConvert.Length; i0++) {
                    arrConvert[i0] = -1;
                }

                // Only a starting capacity; the list grows as needed.
                List<Microsoft.Xna.Framework.Vector3> vertexbuffer32 = new List<Microsoft.Xna.Framework.Vector3>(Math.Min(3 * total / 4, _arrVertexBuffer.Length));
                // New vertex numbers never exceed the number of entries, so fewer than 65535
                // entries guarantees every new index fits in 16 bits.
                if (total < 65535) {
                    arrIB16 = new ushort[total];
                    arrIB32 = null;

                    int ii1 = 0;
                    i1 = 0;
                    foreach (Pair<int> p in parts) {
                        for (ii = p.value1; ii < p.value1 + p.value2; ii++) {
                            if (_arrIndexBuffer16 != null) {
                                i0 = _arrIndexBuffer16[ii];
                            }
                            else if (_arrIndexBuffer32 != null) {
                                i0 = _arrIndexBuffer32[ii];
                            }
                            else {
                                throw new Exception("Kollision nicht initialisiert");
                            }

                            int iConverted = arrConvert[i0];
                            if (iConverted == -1) {
                                vertexbuffer32.Add(SlimToXna.V(_arrVertexBuffer[i0]));
                                iConverted = i1++;
                                arrConvert[i0] = iConverted;
                            }
                            // checked makes an out-of-range value throw instead of silently
                            // wrapping.
                            arrIB16[ii1++] = checked((ushort)iConverted);
                        }
                    }
                }
                else {
                    arrIB16 = null;
                    arrIB32 = new int[total];

                    i0 = 0;
                    i1 = 0;
                    foreach (Pair<int> p in parts) {
                        for (int i = p.value1; i < p.value1 + p.value2; i++) {
                            int index;
                            if (_arrIndexBuffer16 != null) {
                                index = _arrIndexBuffer16[i];
                            }
                            else if (_arrIndexBuffer32 != null) {
                                index = _arrIndexBuffer32[i];
                            }
                            else {
                                throw new Exception("Kollision nicht initialisiert");
                            }

                            int iConverted = arrConvert[index];
                            if (iConverted == -1) {
                                vertexbuffer32.Add(SlimToXna.V(_arrVertexBuffer[index]));
                                iConverted = i1++;
                                arrConvert[index] = iConverted;
                            }
                            arrIB32[i0++] = iConverted;
                        }
                    }
                }
                arrVB = vertexbuffer32.ToArray();
            }
            catch (Exception exc) {
                LogManager.GetLogger(GetType()).Warn("(rethrow) GetBuildingBuffer failed", exc);
                throw;
            }
        }
        #endregion

        #region KollisionObject.RestoreTriangle () -
        /// <summary>
        /// Writes three saved indices back at iIndex after subtracting iOffset. This undoes
        /// HideTriangle when the saved values are the original indices plus that offset. The 16-bit
        /// path truncates results to ushort.
        /// </summary>
        public void RestoreTriangle (int iIndex, int[] arrSaveIb, int iOffset) {
            if (_arrIndexBuffer16 != null) {
                _arrIndexBuffer16[iIndex] = (ushort)(arrSaveIb[0] - iOffset);
                _arrIndexBuffer16[iIndex + 1] = (ushort)(arrSaveIb[1] - iOffset);
                _arrIndexBuffer16[iIndex + 2] = (ushort)(arrSaveIb[2] - iOffset);
            }
            else if (_arrIndexBuffer32 != null) {
                _arrIndexBuffer32[iIndex] = arrSaveIb[0] - iOffset;
                _arrIndexBuffer32[iIndex + 1] = arrSaveIb[1] - iOffset;
                _arrIndexBuffer32[iIndex + 2] = arrSaveIb[2] - iOffset;
            }
            else {
                throw new Exception("Kollision nicht initialiert");
            }
        }
        #endregion

        #region KollisionObject.RestoreBuilding () -
        /// <summary>
        /// Each pair holds a start position in the index list and the saved indices to write from
        /// there, each reduced by iOffset as in RestoreTriangle.
        /// </summary>
        public void RestoreBuilding (List<Pair<int, int[]>> parts, int iOffset) {
            foreach (Pair<int, int[]> p in parts) {
                int iStart = p.value1;
                int[] arrBackup = p.value2;

                if (_arrIndexBuffer16 != null) {
                    for (int j = 0; j < arrBackup.Length; j++) {
                        _arrIndexBuffer16[iStart + j] = (ushort)(arrBackup[j] - iOffset);
                    }
                }
                else if (_arrIndexBuffer32 != null) {
                    for (int j = 0; j < arrBackup.Length; j++) {
                        _arrIndexBuffer32[iStart + j] = arrBackup[j] - iOffset;
                    }
                }
                else {
                    throw new Exception("Kollision nicht initialiert");
                }
            }
        }
        #endregion

        #endregion

        #region KollisionObject.Dispose () -
        /// <summary>
        /// Releases the octree and clears all buffers, so the counts drop to 0, BoundingBox returns
        /// null, and Init can load data again.
        /// </summary>
        public void Dispose () {
            if (_triangleOctree != null) {
                _triangleOctree.Dispose();
            }
            _triangleOctree = null;
            _arrIndexBuffer16 = null;
            _arrIndexBuffer32 = null;
            _arrVertexBuffer = null;
        }
        #endregion

    }
    #endregion
    #region IntersectInformation (struct)
    /// <summary>
    /// Distance is Single.MaxValue when nothing was hit. Index is the index-list position of the
    /// hit triangle's first corner.
    /// </summary>
    public struct IntersectInformation {
        internal Int32 Index { get; set; }
        internal Single Distance { get; set; }
    }
    #endregion
    #region IntersectionComparer
    /// <summary>
    /// Sorts hit pairs by ascending distance, so the nearest hit comes first.
    /// </summary>
    class IntersectionComparer : IComparer<Pair<Shared.CCF3.ModelUrl, IntersectInformation>> {
        public Int32 Compare (Pair<Shared.CCF3.ModelUrl, IntersectInformation> x, Pair<Shared.CCF3.ModelUrl, IntersectInformation> y) {
            return x.value2.Distance.CompareTo(y.value2.Distance);
        }
    }
    #endregion

}
