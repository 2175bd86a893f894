/*
 * Turns NetTopologySuite line strings into colored GPU vertex and index buffers and wraps them in
 * line feature overlays, loads raw point-list files and creates raster overlays. It also keeps a
 * dictionary of overlay grid cells keyed by GlobalGridIdx, together with per-variant overlay
 * counters in which the last array slot stands for NoVariant. Cells are created on demand under a
 * lock on _dicGrid. A normal insert widens the block manager's grid index boundary and refreshes
 * the raster at once. Between BeginBulkGridInsert and EndBulkGridInsert that work is deferred, and
 * the boundary is rebuilt once from every grid key. BeginRefreshRaster holds the _dicGrid monitor
 * until EndRefreshRaster, which hides and unloads the grids left in the previous revisable
 * dictionary and runs lazy loading after releasing the lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.BasicRuntime.Loader;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.BasicRuntime.Utils;
using CityViewer;


using NetTopologySuite.Geometries;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Shared;
using Shared.CCF3;
using CityViewer.XML.Types;
using Shared.Classes;
using Shared.Interfaces;
using Location = Shared.Classes.Location;

namespace MelnoNo.BasicRuntime.Overlays
{
    partial class OverlayManager : IOverlayManager, IMemoryUsageManager, IOverlayFactory, IOverlayGridManager, IOverlayRenderManager
    {
        /// <summary>
        /// Builds the buffers with BuildBuffersFromLines and registers a line prototype holding one
        /// geometry buffer with one part. It then returns a LineFeatureOverlay placed at the offset
        /// the buffers were built relative to. The vertices are colored white, and the requested
        /// color goes into the material instead, with alpha taken from color.A; for example A = 128
        /// gives 128 / 255 ≈ 0.502.
        /// </summary>
        private SimpleFeatureOverlay InitFeatureOverlay(string strPrefix, string appName, IEnumerable<ILineString> strings, Color color, bool bSetToGround, Overlay.OverlayKind kind, SimpleFeatureStyle style, float fLineWidth)
        {
            var diffuse = Color.White;
            var ambient = color;
            VertexBuffer vb;
            IndexBuffer ib;
            int iVertices, iIndices;
            // A zero offset lets BuildBuffersFromLines pick the reference point itself. Vertices
            // are stored relative to it, and the overlay Position is set to it, so the geometry
            // ends up back at world coordinates while the float vertex values stay small.
            var vecOuterOffset = new Vector3double(0, 0, 0);
            PrimitiveType enPrimitiveType; int iPrimitives;

            this.BuildBuffersFromLines(strings, diffuse, style, fLineWidth, bSetToGround, out vb, out ib, out iVertices, out iIndices, ref vecOuterOffset, out enPrimitiveType, out iPrimitives);

            // The name is the prefix plus appName, or plus the stock counter when appName is null
            // or empty. With prefix "L_" and counter 7 this gives "L_7", and the counter becomes
            // 8.
            string strPrefixName = strPrefix + (!string.IsNullOrEmpty(appName) ? appName : (_iStockOverlayCounter++).ToString());

            var featureProt = new FeatureOverlayPrototype(OverlayPrototypeType.Line, strPrefixName, Overlay.OverlayRenderType.Colored);
            this.ManageOverlayPrototype(featureProt);

            var geom = new OverlayGeometryBuffer(typeof(VertexPositionColor), iVertices, iIndices)
            {
                Id = new OverlayPrototype.IdxBuf(0),
                Vertices = vb,
                Indices = ib,
                Transformation = Matrix.Identity,
                VertexDeclaration = new VertexDeclaration(Runtime.Device, VertexPositionColor.VertexElements)
            };
            // The buffer and its part list share the same IdxBuf(0) key, which is how the part is
            // found for the buffer.
            featureProt.Buffers.Add(geom.Id, geom);
            var list = new List<OverlayGeometryPart>(1);
            var part = new OverlayGeometryPart(geom, enPrimitiveType, iVertices, iPrimitives, new OverlayPrototype.IdxPart(geom.Id, 0));
            list.Add(part);
            featureProt.Parts.Add(geom.Id, list);

            // The prototype passed here is the one just filled, so the overlay draws the single
            // LineList or TriangleList part built above.
            var ov = new LineFeatureOverlay(style, strPrefixName, this /* IOverlayGridManager */, featureProt, OnOverlayDisposed, kind)
            {
                Position = new Location(new GeoVector3(vecOuterOffset.X, vecOuterOffset.Y, vecOuterOffset.Z))
            };

            var um = new OverlayMaterial()
            {
                Alpha = color.A / 255.0f,
                AmbientMaterial = ambient,
                SpecularMaterial = ambient,
                DiffuseMaterial = ambient,
                EmissiveColor = System.Drawing.Color.Black
            };
            // Only the part stores the material index, so the pool and the part must stay paired
            // on this prototype.
            part.MaterialIndex = featureProt.MaterialPool.AddMaterial(um);
            return ov;
        }

        /// <summary>
        /// Works in two passes over strings. The first pass looks only at the first line string to
        /// fix the reference point and the ground elevation. The second pass emits vertices and
        /// 16-bit indices for every line string with at least two coordinates. The style flags
        /// choose plain lines, a one-quad ribbon (Arrow) or a two-quad cross-shaped ribbon
        /// (CenterWidthLine); CenterWidthLine wins when both flags are set.
        /// </summary>
        private void BuildBuffersFromLines(IEnumerable<ILineString> strings, Color color, SimpleFeatureStyle style, float fWidth, bool bSetToGround, out VertexBuffer vb, out IndexBuffer ib, out int iVertices, out int iIndices, ref Vector3double vecOuterOffset, out PrimitiveType pt, out int iPrimitives)
        {
            int iVerticesPerSegment = (style & SimpleFeatureStyle.CenterWidthLine) != 0 ? 4 : 2;

            ArrayList alIndices = new ArrayList();
            List<VertexPositionColor> listVertices = new List<VertexPositionColor>();

            // float.MinValue marks that no elevation was found yet.
            float fMaxGroundElevation = float.MinValue;
            Vector3double v = new Vector3double();

            foreach (var l in strings)
            {
                // A degenerate line can yield a NaN centroid, so the first coordinate is used in
                // that case.
                var c = l.Centroid.Coordinate;

                // Prohibit NaN in Centroid
                if (double.IsNaN(c.X) || double.IsNaN(c.Y))
                    c = l.Coordinate;
                v = new Vector3double(c.X, c.Y, c.Z);

                // A missing Z falls back to the first coordinate's Z, or to 0 if that is NaN too.
                if (double.IsNaN(v.Z))
                    v.Z = double.IsNaN(l.Coordinate.Z) ? 0 : l.Coordinate.Z;

                // When set to ground, the maximum terrain height under all coordinates of this
                // first line string is taken. Points where GetTerrainHeight returns no value are
                // skipped.
                if (bSetToGround)
                {
                    foreach (var cS in l.Coordinates)
                    {
                        var fH = GeometryService.GetTerrainHeight(_blockManager.ModelLoader.Model, new Location(cS.X, cS.Y, cS.Z));
                        if (fH.HasValue)
                            fMaxGroundElevation = Math.Max(fMaxGroundElevation, fH.Value);
                    }
                    // Both branches break, so only the first line string ever decides the
                    // reference point and the elevation.
                    break;
                }
                else
                {
                    fMaxGroundElevation = (float)v.Z;
                    break;
                }

            }
            // Lifts the ground elevation by half a unit and uses it as the reference height; for
            // example a maximum terrain height of 12.3 gives 12.8. If nothing was found (empty
            // strings, or no terrain hit), the elevation becomes 0, but v keeps its centroid Z.
            if (bSetToGround && fMaxGroundElevation != float.MinValue)
            {
                fMaxGroundElevation += 0.50f;
                v.Z = fMaxGroundElevation;
            }
            else if (fMaxGroundElevation == float.MinValue)
                fMaxGroundElevation = 0;

            // A non-zero offset passed in by the caller is kept as is; only a zero offset is
            // replaced by the computed reference point.
            if (vecOuterOffset.IsZero())
                vecOuterOffset = v;

            // Records which style branch produced the geometry, so the primitive type can be
            // chosen after the loop.
            SimpleFeatureStyle idxStyle = 0;
            foreach (var l in strings)
            {
                // A line string with one coordinate or none can form no segment and is skipped
                // entirely.
                if (l.Coordinates.Length <= 1)
                    continue;

                // iVertex starts at the current vertex count, so plain-line indices stay correct
                // when several line strings share one buffer.
                int iVertex = listVertices.Count;

                bool bFirst = true;
                Vector3 vLastPos = new Vector3();

                for (int iCoord = 0; iCoord < l.CoordinateSequence.Count; iCoord++)
                {
                    var cpos = l.CoordinateSequence.GetCoordinate(iCoord);

                    Vector3 vpos;
                    // For the XfromYZ up axis, X is negated, the height goes into Y and the map Y
                    // goes into Z. Otherwise the axes are kept. The height is the ground elevation
                    // when set to ground, else the coordinate Z (NaN becomes 0), minus the
                    // offset's Z.
                    if (Location.UpAxis == CoordinateSystemAxis.XfromYZ)
                    {
                        vpos = new Vector3((float)-(cpos.X - vecOuterOffset.X), (float)((bSetToGround ? fMaxGroundElevation : (double.IsNaN(cpos.Z) ? 0 : cpos.Z)) - vecOuterOffset.Z), (float)(cpos.Y - vecOuterOffset.Y));
                    }
                    else
                    {
                        vpos = new Vector3((float)(cpos.X - vecOuterOffset.X), (float)(cpos.Y - vecOuterOffset.Y), (float)((bSetToGround ? fMaxGroundElevation : (double.IsNaN(cpos.Z) ? 0 : cpos.Z)) - vecOuterOffset.Z));
                    }

                    Vector3 dir, right, fwdby2, up;
                    if (!bFirst)
                    {
                        // dir points from the current coordinate back to the previous one. The
                        // helper axis switches to X when dir is nearly parallel to Z, so the cross
                        // product cannot collapse. For example, dir (1,0,0) with helper (0,0,1)
                        // gives fwdby2 (0,-1,0) and up (0,0,-1), both perpendicular to dir.
                        dir = vLastPos - vpos;
                        dir.Normalize();

                        if (Math.Abs(dir.Z) > 0.98f)
                            right = new Vector3(1, 0, 0);
                        else
                            right = new Vector3(0, 0, 1);

                        Vector3.Cross(ref dir, ref right, out fwdby2);
                        fwdby2.Normalize();
                        Vector3.Cross(ref dir, ref fwdby2, out up);
                        up.Normalize();
                    }
                    else
                        right = fwdby2 = up = dir = new Vector3();

                    // Base index for the segment ending at this coordinate: the vertex count
                    // before its corners are added. For the first coordinate this is unused,
                    // because nothing is emitted while bFirst is set.
                    int iVertexPerSegment = listVertices.Count;
                    // Each segment gets two quads, one spread along fwdby2 and one along up, each
                    // fWidth wide: 8 vertices and 12 indices. The corners run previous-minus,
                    // current-minus, current-plus, previous-plus, so triangles (0,1,2) and (2,3,0)
                    // cover one quad.
                    if ((style & SimpleFeatureStyle.CenterWidthLine) != 0)
                    {
                        idxStyle = SimpleFeatureStyle.CenterWidthLine;

                        if (!bFirst)
                        {
                            var pos = vLastPos - fwdby2 * (fWidth / 2);
                            listVertices.Add(new VertexPositionColor(pos, color));
                            pos = vpos - fwdby2 * (fWidth / 2);
                            listVertices.Add(new VertexPositionColor(pos, color));
                            pos = vpos + fwdby2 * (fWidth / 2);
                            listVertices.Add(new VertexPositionColor(pos, color));
                            pos = vLastPos + fwdby2 * (fWidth / 2);
                            listVertices.Add(new VertexPositionColor(pos, color));

                            alIndices.Add(iVertexPerSegment + 0);
                            alIndices.Add(iVertexPerSegment + 1);
                            alIndices.Add(iVertexPerSegment + 2);
                            alIndices.Add(iVertexPerSegment + 2);
                            alIndices.Add(iVertexPerSegment + 3);
                            alIndices.Add(iVertexPerSegment + 0);

                            // The second quad starts at offset 4 from the same base, as its four
                            // vertices follow the first quad's four.
                            pos = vLastPos - up * (fWidth / 2);
                            listVertices.Add(new VertexPositionColor(pos, color));
                            pos = vpos - up * (fWidth / 2);
                            listVertices.Add(new VertexPositionColor(pos, color));
                            pos = vpos + up * (fWidth / 2);
                            listVertices.Add(new VertexPositionColor(pos, color));
                            pos = vLastPos + up * (fWidth / 2);
                            listVertices.Add(new VertexPositionColor(pos, color));

                            alIndices.Add(iVertexPerSegment + 4);
                            alIndices.Add(iVertexPerSegment + 5);
                            alIndices.Add(iVertexPerSegment + 6);
                            alIndices.Add(iVertexPerSegment + 6);
                            alIndices.Add(iVertexPerSegment + 7);
                            alIndices.Add(iVertexPerSegment + 4);
                        }

                    }
                    else if ((style & SimpleFeatureStyle.Arrow) != 0)
                    {
                        // Arrow emits a single quad spread along up per segment: 4 vertices and
                        // triangles (0,1,2) and (2,3,0).
                        idxStyle = SimpleFeatureStyle.Arrow;

                        if (!bFirst)
                        {
                            var pos = vLastPos - up * (fWidth / 2);
                            listVertices.Add(new VertexPositionColor(pos, color));
                            pos = vpos - up * (fWidth / 2);
                            listVertices.Add(new VertexPositionColor(pos, color));
                            pos = vpos + up * (fWidth / 2);
                            listVertices.Add(new VertexPositionColor(pos, color));
                            pos = vLastPos + up * (fWidth / 2);
                            listVertices.Add(new VertexPositionColor(pos, color));

                            alIndices.Add(iVertexPerSegment + 0);
                            alIndices.Add(iVertexPerSegment + 1);
                            alIndices.Add(iVertexPerSegment + 2);
                            alIndices.Add(iVertexPerSegment + 2);
                            alIndices.Add(iVertexPerSegment + 3);
                            alIndices.Add(iVertexPerSegment + 0);
                        }
                    }
                    else
                    {
                        // Plain lines add one vertex per coordinate and, from the second
                        // coordinate on, the index pair (previous, current). Three coordinates
                        // starting at count 0 give vertices 0, 1, 2 and indices 0,1,1,2, which is
                        // two lines.
                        idxStyle = SimpleFeatureStyle.Line;

                        listVertices.Add(new VertexPositionColor(vpos, color));

                        if (!bFirst)
                        {
                            alIndices.Add(iVertex - 1);
                            alIndices.Add(iVertex);
                        }
                    }

                    vLastPos = vpos;

                    bFirst = false;
                    // iVertex advances once per coordinate; it matches the vertex indices only in
                    // the plain-line branch, which is the only one that reads it.
                    iVertex++;
                }

            }
            // Indices are stored as ushort, so the vertex count must stay at or below 65534. An
            // empty vertex list is rejected because no buffers of size zero are created.
            if (listVertices.Count >= ushort.MaxValue)
                throw new RuntimeException("LineString with more than 2^16 points are not supported!");
            if (listVertices.Count == 0)
                throw new RuntimeException("LineString has no vertices!");

            iIndices = alIndices.Count;
            iVertices = listVertices.Count;

            // Populate directly instead of having to invoke GetData on OverlayGeometryBuffer's reflection type
            ib = new IndexBuffer(Runtime.Device, alIndices.Count * 2, BufferUsage.None, IndexElementSize.SixteenBits);
            vb = new VertexBuffer(Runtime.Device, VertexPositionColor.SizeInBytes * listVertices.Count, BufferUsage.None);

            ushort[] arrIndices = new ushort[alIndices.Count];
            for (int i = 0; i < alIndices.Count; i++)
                arrIndices[i] = (ushort)(int)alIndices[i];
            ib.SetData(arrIndices);
            vb.SetData(listVertices.ToArray());

            // Both ribbon styles emit triangle lists, with three indices per triangle. For
            // example, CenterWidthLine over three coordinates gives 2 segments × 12 = 24 indices,
            // which is 8 triangles over 16 vertices. Plain lines use two indices per line.
            switch (idxStyle)
            {
                case SimpleFeatureStyle.Arrow:
                case SimpleFeatureStyle.CenterWidthLine:
                    iPrimitives = iIndices / 3;
                    pt = PrimitiveType.TriangleList;
                    break;
                default:
                    iPrimitives = iIndices / 2;
                    pt = PrimitiveType.LineList;
                    break;
            }
        }

        /// <summary>
        /// Looks up a prototype in _dicGeometryPool by file name. If none is found, it reads the
        /// entire file as raw VertexPositionColor data and builds an unindexed point-list prototype
        /// with one point per vertex. The overlay is named after the file name without its
        /// extension, gets a white material, ignores the balance point, and is added to the
        /// manager.
        /// </summary>
        [Obsolete]
        public Overlay LoadCPCOverlay(string strFileName)
        {
            OverlayPrototype oProt;
            _dicGeometryPool.TryGetValue(strFileName, out oProt);

            Overlay o;
            if (oProt == null)
            {
                byte[] bytes;
                using (var fsCPCOverlay = new FileStream(strFileName, FileMode.Open, FileAccess.Read))
                {
                    bytes = new byte[fsCPCOverlay.Length];
                    fsCPCOverlay.Read(bytes, 0, (int)fsCPCOverlay.Length);
                }
                // bytes byte [] -> to VertexBuffer

                int iVertices = bytes.Length / VertexPositionColor.SizeInBytes;
                int iPrimitives = iVertices;
                oProt = new OverlayPrototype(strFileName, Overlay.OverlayRenderType.Colored);
                this.ManageOverlayPrototype(oProt);
                var front = new OverlayGeometryBuffer(typeof(VertexPositionColor), iVertices, iPrimitives);
                var crashCarVertexBuffer = new VertexBuffer(Runtime.Device, bytes.Length, BufferUsage.None);
                crashCarVertexBuffer.SetData(bytes);
                front.Id = new OverlayPrototype.IdxBuf(0);
                front.Vertices = crashCarVertexBuffer;
                // No index buffer is set; the part is drawn straight from the vertex buffer as a
                // PointList.
                front.Indices = null;
                front.Transformation = Matrix.Identity;
                front.VertexDeclaration = new VertexDeclaration(Runtime.Device, VertexPositionColor.VertexElements);
                oProt.Buffers.Add(front.Id, front);
                var l = new List<OverlayGeometryPart>(1);
                var p = new OverlayGeometryPart(front, PrimitiveType.PointList, iVertices, iPrimitives, new OverlayPrototype.IdxPart(front.Id, 0));
                l.Add(p);
                oProt.Parts.Add(front.Id, l);
                ManageOverlayPrototype(oProt);
            }

            o = new Overlay(System.IO.Path.GetFileNameWithoutExtension(strFileName), this /* IOverlayGridManager */, oProt, OnOverlayDisposed, Overlay.OverlayKind.Dynamic);
            var um = new OverlayMaterial()
            {
                Alpha = 1,
                AmbientColor = System.Drawing.Color.White,
                SpecularColor = System.Drawing.Color.White,
                DiffuseColor = System.Drawing.Color.White,
                EmissiveColor = System.Drawing.Color.Black
            };
            o.SetPartMaterial(0, um);
            o.IgnoreBalancePoint = true;
            Add(o);
            return o;
        }

        #region Loading / Adding

        /// <summary>
        /// Creates the raster overlay from its corners and unit counts and adds it straight to the
        /// manager.
        /// </summary>
        public RasterOverlay CreateRasterOverlay(Location lowerLeft, Location upperRight, int unitsNorth, int unitsEast, string strName, System.Drawing.Color color, float alpha)
        {
            var overlay = new RasterOverlay(lowerLeft, upperRight, unitsNorth, unitsEast, strName, color, alpha, this, OnOverlayDisposed);
            Add(overlay);
            return overlay;
        }

        /// <summary>
        /// Same as the overload above, but the raster is built from vertex and index bytes passed
        /// in, with the given index size in bytes.
        /// </summary>
        public RasterOverlay CreateRasterOverlay(Location lowerLeft, Location upperRight, int unitsNorth, int unitsEast, string strName, System.Drawing.Color color, float alpha, byte[] bytesVertexBuffer, byte[] bytesIndexbuffer, int iIndexSizeInBytes)
        {
            var overlay = new RasterOverlay(lowerLeft, upperRight, unitsNorth, unitsEast, strName, color, alpha, bytesVertexBuffer, bytesIndexbuffer, iIndexSizeInBytes, this, OnOverlayDisposed);
            Add(overlay);
            return overlay;
        }

        #endregion

        int IMemoryUsageManager.Priority { get { return 1; /* High */ } }

        public bool VariantHasOverlays(int iVariant)
        {
            // NoVariant has their own variant storage in last variant entry of the array
            if (iVariant == GlobalGridIdx.NoVariant)
                return _arrOverlaysOnVariant[_arrOverlaysOnVariant.Length - 1] > 0;
            // Any other variant value is used directly as an array index.
            return _arrOverlaysOnVariant[iVariant] > 0;
        }

        public bool VariantHasLazys(int iVariant)
        {
            // NoVariant has their own variant storage in last variant entry of the array
            if (iVariant == GlobalGridIdx.NoVariant)
                return _arrLazysOnVariant[_arrLazysOnVariant.Length - 1] > 0;
            return _arrLazysOnVariant[iVariant] > 0;
        }

        /// <summary>
        /// Delegates to the block manager, which maps a position and variant to a grid cell.
        /// </summary>
        public GlobalGridIdx GetGridIdx(SlimMath.Vector3 pos, int iVariant)
        {
            return _blockManager.GetGridIdx(pos, iVariant);
        }

        /// <summary>
        /// Returns false without locking when a refresh is already running. Otherwise it enters the
        /// _dicGrid monitor and keeps it until EndRefreshRaster, so both calls must happen on the
        /// same thread, and GetGrid or InsertInGrid calls from other threads wait meanwhile. The
        /// current revisable grids are kept aside as the old set, and a fresh dictionary is
        /// started.
        /// </summary>
        public bool BeginRefreshRaster()
        {
            if (_bInRefreshRasterData)
                return false;
            Monitor.Enter(_dicGrid);
            _bInRefreshRasterData = true;
            _dicOldRevisablesGrid = _dicRevisableGrid; int iCapacity;
            // The capacity is the camera's grid bound area; for example X 10..20 and Z 5..15 give
            // 100. A negative area, or one above 0x3FFF (16383), falls back to the old set's size.
            if ((iCapacity = (_camera.MaxXBound - _camera.MinXBound) * (_camera.MaxZBound - _camera.MinZBound)) < 0 || iCapacity > 0x3FFF)
                iCapacity = _dicOldRevisablesGrid.Count;
            _dicRevisableGrid = new Dictionary<OverlayGrid, OverlayGrid>(iCapacity);
            return true;
        }

        /// <summary>
        /// Call only after BeginRefreshRaster returned true, on the same thread, since this exits
        /// the monitor that call entered. Grids still in the old set are hidden and queued for
        /// unloading, and the set is cleared. The monitor is released before any lazy loading or
        /// unloading runs.
        /// </summary>
        public void EndRefreshRaster(List<OverlayGrid> listLoadLazys)
        {
            _bInRefreshRasterData = false;
            List<OverlayGrid> listUnloadLazys = null;
            if (_dicOldRevisablesGrid != null && _dicOldRevisablesGrid.Count > 0)
            {
                listUnloadLazys = new List<OverlayGrid>(_dicOldRevisablesGrid.Count);
                foreach (var g in _dicOldRevisablesGrid.Values)
                {
                    g.Visible = false;
                    listUnloadLazys.Add(g);
                }
                _dicOldRevisablesGrid.Clear();
            }
            Monitor.Exit(_dicGrid);

            ILazyManager lazyManager = null;
            if (listLoadLazys != null && listLoadLazys.Count > 0)
            {
                // The lazy manager of the first grid in the list is used to bracket the whole
                // batch. The try/finally makes sure OnEndLoadLazy follows OnBeginLoadLazy even if
                // a load throws.
                lazyManager = listLoadLazys[0].GetLazyManagers();

                if (lazyManager != null)
                    lazyManager.OnBeginLoadLazy();
                try
                {
                    foreach (var g in listLoadLazys)
                        g.LoadLazy();
                }
                finally
                {
                    if (lazyManager != null)
                        lazyManager.OnEndLoadLazy();
                }
            }

            if (listUnloadLazys != null && listUnloadLazys.Count > 0)
            {
                // The manager found for loading is reused for unloading; only when no load list
                // was given is it taken from the first grid to unload.
                if (lazyManager == null)
                    lazyManager = listUnloadLazys[0].GetLazyManagers();

                if (lazyManager != null)
                    lazyManager.OnBeginUnloadLazy();
                foreach (var g in listUnloadLazys)
                    g.UnloadLazy();
                if (lazyManager != null)
                    lazyManager.OnEndUnloadLazy();
            }
        }

        /// <summary>
        /// Returns the cell for idx, creating and storing an empty grid if it does not exist yet,
        /// so the result is never null.
        /// </summary>
        public OverlayGrid GetGrid(GlobalGridIdx idx)
        {
            OverlayGrid g;
            lock (_dicGrid)
                if (!_dicGrid.TryGetValue(idx, out g))
                    _dicGrid.Add(idx, g = new OverlayGrid(idx, this));
            return g;
        }

        /// <summary>
        /// Like GetGrid(idx), but returns null instead of creating a cell when bCreateIfNotExist is
        /// false.
        /// </summary>
        public OverlayGrid GetGrid(GlobalGridIdx idx, bool bCreateIfNotExist)
        {
            OverlayGrid g;
            lock (_dicGrid)
                if (!_dicGrid.TryGetValue(idx, out g))
                {
                    if (!bCreateIfNotExist)
                        return null;
                    _dicGrid.Add(idx, g = new OverlayGrid(idx, this));
                }
            return g;
        }

        /// <remarks>
        /// Does not support lazy overlays, yet. Ignores lazyness.
        /// </remarks>
        public void AddImplicitOverlays(IList<ImplicitOverlayParameters> listOverlayParams, IDictionary<string, OverlayPrototype> dicPrototypesByName)
        {
            // The whole batch runs as a bulk insert, so the grid boundary and the raster are
            // refreshed once in EndBulkGridInsert, even if an exception is thrown. Prototypes are
            // merged by name, and an existing entry wins over a new one with the same name. The
            // parameters are grouped by the grid cell of their translation and variant. Each group
            // bumps the variant's overlay counter by its size before being handed to its grid.
            BeginBulkGridInsert();
            try
            {
                foreach (var kvp in dicPrototypesByName)
                    if (!_dicImplicitPrototypes.ContainsKey(kvp.Key))
                        _dicImplicitPrototypes.Add(kvp.Key, kvp.Value);

                IDictionary<GlobalGridIdx, IList<ImplicitOverlayParameters>> dicByGridIdx = new Dictionary<GlobalGridIdx, IList<ImplicitOverlayParameters>>();
                foreach (var oparm in listOverlayParams)
                {
                    var gridIdx = this.GetGridIdx(oparm.Transformation.Translation.V(), oparm.Variant);
                    IList<ImplicitOverlayParameters> listAtGridIdx;
                    if (dicByGridIdx.ContainsKey(gridIdx))
                        listAtGridIdx = dicByGridIdx[gridIdx];
                    else
                    {
                        listAtGridIdx = new List<ImplicitOverlayParameters>();
                        dicByGridIdx.Add(gridIdx, listAtGridIdx);
                    }
                    listAtGridIdx.Add(oparm);
                }

                lock (_dicGrid)
                    foreach (var kvp in dicByGridIdx)
                    {
                        // ignore erroneous / corrupt files
                        if (File.Exists(_strOverlayTempPath + "\\" + kvp.Key.X + "_" + kvp.Key.Y + ".cio"))
                            continue;

                        OverlayGrid g;
                        if (_dicGrid.ContainsKey(kvp.Key))
                            g = _dicGrid[kvp.Key];
                        else
                            _dicGrid.Add(kvp.Key, g = new OverlayGrid(kvp.Key, this));

                        if (kvp.Key.IsNoVariant)
                            _arrOverlaysOnVariant[_arrOverlaysOnVariant.Length - 1] += kvp.Value.Count;
                        else
                            _arrOverlaysOnVariant[kvp.Key.Variant] += kvp.Value.Count;

                        // The grid gets the caller's prototype dictionary, not the merged
                        // _dicImplicitPrototypes.
                        g.AddImplicitOverlays(kvp.Value, dicPrototypesByName, _blockManager);
                    }
            }
            finally
            {
                EndBulkGridInsert();
            }
        }

        /// <summary>
        /// Probes the cell at (iX, iY) for each variant that the model has enabled; NoVariant uses
        /// the first enabled flag. Each TryGetValue overwrites g, so after the loop it holds only
        /// the result for the last enabled variant probed. That single grid is loaded outside the
        /// _dicGrid lock.
        /// </summary>
        public void LoadImplicitOverlays(int iX, int iY, GraphicsDevice dxDevice)
        {
            OverlayGrid g = null;
            lock (_dicGrid)
            {
                if (_dicGrid.Count == 0)
                    return;
                var p = _blockManager.ModelLoader.Model.EnabledVariants;
                for (int v = GlobalGridIdx.NoVariant; v < VariantCount - 1; v++) // exclude NoVariant
                {
                    bool bPresent = false;
                    if (v == GlobalGridIdx.NoVariant)
                        bPresent = p[0];
                    else
                        bPresent = p[v];

                    if (bPresent)
                        _dicGrid.TryGetValue(new GlobalGridIdx(iX, iY, v), out g);
                }
                
            }
            if (g != null)
                g.LoadImplicitOverlays(dxDevice);
        }

        /// <summary>
        /// Disposes the implicit overlays of the cell at (iX, iY) for every variant value from
        /// NoVariant up to VariantCount - 1.
        /// </summary>
        public void UnloadImplicitOverlays(int iX, int iY)
        {
            lock (_dicGrid)
                for (int v = GlobalGridIdx.NoVariant; v < VariantCount; v++)
                {
                    OverlayGrid g;
                    var idx = new GlobalGridIdx(iX, iY, v);
                    if (_dicGrid.TryGetValue(idx, out g))
                        g.DisposeImplicitOverlays();
                }
        }


        /// <summary>
        /// The cell is created and the variant counter increased under the _dicGrid lock. The
        /// overlay itself is added under the cell's own lock, so other cells stay reachable
        /// meanwhile. Outside a bulk insert, the block manager's grid boundary is widened to
        /// include this cell, and the raster is refreshed after every single insert.
        /// </summary>
        public OverlayGrid InsertInGrid(Overlay ov, GlobalGridIdx gridIdx)
        {
            OverlayGrid g;
            lock (_dicGrid)
            {
                if (!_dicGrid.TryGetValue(gridIdx, out g))
                    _dicGrid.Add(gridIdx, g = new OverlayGrid(gridIdx, this));
                if (gridIdx.IsNoVariant)
                    _arrOverlaysOnVariant[_arrOverlaysOnVariant.Length - 1]++;
                else
                    _arrOverlaysOnVariant[gridIdx.Variant]++;
            }
            lock (g)
                g.AddOverlay(ov, _blockManager, _bDoingBulkInsertInGrid);

            if (!_bDoingBulkInsertInGrid)
            {
                _blockManager._GridIndexBoundary.MinX = Math.Min(_blockManager._GridIndexBoundary.MinX, gridIdx.X);
                _blockManager._GridIndexBoundary.MinY = Math.Min(_blockManager._GridIndexBoundary.MinY, gridIdx.Y);
                _blockManager._GridIndexBoundary.MaxX = Math.Max(_blockManager._GridIndexBoundary.MaxX, gridIdx.X);
                _blockManager._GridIndexBoundary.MaxY = Math.Max(_blockManager._GridIndexBoundary.MaxY, gridIdx.Y);

                RefreshRasterData();
            }

            return g;
        }



        /// <summary>
        /// Holds _lockObjBulkInsert until EndBulkGridInsert, so both must be called on the same
        /// thread. While the flag is set, InsertInGrid skips the boundary and raster work and
        /// passes the flag on to the grid.
        /// </summary>
        public void BeginBulkGridInsert()
        {
            Monitor.Enter(_lockObjBulkInsert);
            _bDoingBulkInsertInGrid = true;
        }

        public void EndBulkGridInsert()
        {
            // The boundary is rebuilt from every grid key rather than widened, so cells added
            // during the bulk are included. For example, keys (2,3) and (5,-1) give Min (2,-1) and
            // Max (5,3).
            Monitor.Exit(_lockObjBulkInsert);
            _bDoingBulkInsertInGrid = false;

            // Update GridIndexBoundary since grids may not have been tracked in this case
            if (_dicGrid.Count > 0)
            {
                _blockManager._GridIndexBoundary.MinX = _blockManager._GridIndexBoundary.MinY = int.MaxValue;
                _blockManager._GridIndexBoundary.MaxX = _blockManager._GridIndexBoundary.MaxY = int.MinValue;
                lock (_dicGrid)
                    foreach (var key in _dicGrid.Keys)
                    {
                        _blockManager._GridIndexBoundary.MinX = Math.Min(_blockManager._GridIndexBoundary.MinX, key.X);
                        _blockManager._GridIndexBoundary.MinY = Math.Min(_blockManager._GridIndexBoundary.MinY, key.Y);
                        _blockManager._GridIndexBoundary.MaxX = Math.Max(_blockManager._GridIndexBoundary.MaxX, key.X);
                        _blockManager._GridIndexBoundary.MaxY = Math.Max(_blockManager._GridIndexBoundary.MaxY, key.Y);
                    }
            }
            else // A dummy to avoid making raster assumptions
            {
                _blockManager._GridIndexBoundary.MinX = _blockManager._GridIndexBoundary.MinY = -1;
                _blockManager._GridIndexBoundary.MaxX = _blockManager._GridIndexBoundary.MaxY = 1;
            }

            // A single raster refresh covers every insert made during the bulk.
            RefreshRasterData();
        }

        #region Bulk Grid Manipulation

        /// <summary>
        /// Starts collecting changes, with a fresh per-grid list of (overlay, grid index, flag)
        /// triples and a cleared removal marker. These are applied only in EndBulkGridManipulation.
        /// </summary>
        public void BeginBulkGridManipulation()
        {
            _bDoingBulkManipulation = true;
            _dicBulkManipulated = new Dictionary<OverlayGrid, List<Triple<Overlay, GlobalGridIdx, bool>>>();
            _bOverlayRemovedInBulkUpdate = false;
        }

        /// <summary>
        /// The flag is cleared before BulkUpdateGrids runs. The collected dictionary stays in place
        /// during that call and is dropped only afterwards, together with the removal marker.
        /// </summary>
        public void EndBulkGridManipulation()
        {
            _bDoingBulkManipulation = false;
            this.BulkUpdateGrids();
            _dicBulkManipulated = null;

            _bOverlayRemovedInBulkUpdate = false;
        }

        #endregion
    }
}
