/*
 * Keeps the overlay registry: overlays sorted by kind, dynamic ones looked up by a (prototype
 * name, overlay name) pair, and lazily loaded objects attached to spatial grid cells. Overlays and
 * lazy objects sit in OverlayGrid cells in _dicGrid, keyed by grid index and variant. Moves and
 * removals either change the cells at once or, in bulk mode, are queued in _dicBulkManipulated and
 * applied later by BulkUpdateGrids. After cells change, the block manager's _GridIndexBoundary is
 * either widened or rebuilt from every key. RefreshRasterData collects the cells around the
 * camera, and RefreshVisibleRaster culls them and publishes a nearest-first list under
 * VisibleRasterRenderLock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.BasicRuntime.Loader;
using MelnoNo.BasicRuntime.Utils;
using log4net;
using Microsoft.Xna.Framework.Graphics;
using Shared;
using Shared.Auth;
using Shared.CCF3;
using Shared.Classes;
using SlimMath;
using System.Collections;

namespace MelnoNo.BasicRuntime.Overlays
{
    internal partial class OverlayManager : IOverlayManager, IMemoryUsageManager, IOverlayFactory, IOverlayGridManager, IOverlayRenderManager
    {
        //
        // BEGIN: Anwendersichtbares Interface (IOverlayManager)
        //

        public int TotalOverlayCount
        {
            // Add stores Vector overlays in _listStockOverlays, so they count here and in
            // StockOverlayCount. Lazy objects are not counted at all.
            get { return _dicDynamicOverlaysByName.Count + _listStockOverlays.Count + _listStaticOverlays.Count; }
        }
        public int DynamicOverlayCount
        {
            get { return _dicDynamicOverlaysByName.Count; }
        }
        public int StockOverlayCount
        {
            get { return _listStockOverlays.Count; }
        }
        public int StaticOverlayCount
        {
            get { return _listStaticOverlays.Count; }
        }
        /// <summary>
        /// Add only turns this on, by OR-ing in the prototype's flag for Static and Dynamic
        /// overlays. Stock and Vector overlays never affect it.
        /// </summary>
        public bool HasOverlayTextures { get; private set; }
        public bool HasOverlayMaterials { get; private set; }

        public bool RenderOverlayTextures { get; set; }
        public bool RenderOverlayMaterials { get; set; }

        public bool HasRecentlyRenderedOverlays
        {
            get { return _recentlyRenderedSomething.HasRecentlyRenderedSomething; }
        }

        /// <summary>
        /// Finds the grid the object was attached to by AddLazy and removes it there, returning
        /// that grid's result. It returns false if the object was never added or no lazy object was
        /// ever added.
        /// </summary>
        public bool RemoveLazy(object o)
        {
            OverlayGrid gridParent;
            if (_dicGridWithLazy != null && _dicGridWithLazy.TryGetValue(o, out gridParent))
            {
                bool b = gridParent.RemoveLazy(o);
                _dicGridWithLazy.Remove(o);
                // AddLazy always uses the NoVariant grid, and the last slot of
                // _arrOverlaysOnVariant counts no-variant entries, so this undoes the increment
                // AddLazy made.
                _arrOverlaysOnVariant[_arrOverlaysOnVariant.Length - 1]--;
                return b;
            }
            return false;
        }
        /// <summary>
        /// Lazy objects always go into the no-variant cell for the position's model coordinate. The
        /// cell is created on demand. Locks are taken in order: this, then _dicGrid (released
        /// again), then the cell.
        /// </summary>
        public void AddLazy(ILazyManager manager, Location position, object o, LoadLazy delLoad, UnloadLazy delUnload)
        {
            lock (this)
            {
                var grididx = GetGridIdx(position.Model, GlobalGridIdx.NoVariant);

                OverlayGrid gridParent;
                lock (_dicGrid)
                {
                    if (!_dicGrid.TryGetValue(grididx, out gridParent))
                    {
                        gridParent = new OverlayGrid(grididx, this);
                        _dicGrid.Add(grididx, gridParent);
                    }
                }
                lock (gridParent)
                {
                    if (_dicGridWithLazy == null)
                        _dicGridWithLazy = new Dictionary<object, OverlayGrid>();
                    gridParent.AddLazy(manager, o, delLoad, delUnload);
                    _arrOverlaysOnVariant[_arrOverlaysOnVariant.Length - 1]++;
                    _dicGridWithLazy.Add(o, gridParent);
                }

                // Outside bulk insertion the boundary is widened to include the new cell. For
                // example, MinX -3 and MaxX 2 with grididx.X 5 gives MaxX 5. The raster is then
                // refreshed so the new cell can become visible.
                if (!_bDoingBulkInsertInGrid)
                {
                    _blockManager._GridIndexBoundary.MinX = Math.Min(_blockManager._GridIndexBoundary.MinX, grididx.X);
                    _blockManager._GridIndexBoundary.MinY = Math.Min(_blockManager._GridIndexBoundary.MinY, grididx.Y);
                    _blockManager._GridIndexBoundary.MaxX = Math.Max(_blockManager._GridIndexBoundary.MaxX, grididx.X);
                    _blockManager._GridIndexBoundary.MaxY = Math.Max(_blockManager._GridIndexBoundary.MaxY, grididx.Y);
                    RefreshRasterData();
                }
            }
        }
        public void Add(Overlay o)
        {
            // The overlay places itself in the grid first; the kind-specific registration below
            // only fills the lookup lists.
            o.RegisterEventsAndInsertGrid();
            switch (o.Kind)
            {
                case Overlay.OverlayKind.Static:
                    _listStaticOverlays.Add(o);

                    HasOverlayTextures |= o.Prototype.HasTextures;
                    HasOverlayMaterials |= o.Prototype.HasMaterials;
                    break;

                case Overlay.OverlayKind.Dynamic:
                    // Dynamic overlays are unique per prototype name plus overlay name. On a clash
                    // the suffix is added to the original name and counted up. For example, if "A"
                    // and "A (#1)" both exist, the new one becomes "A (#2)".
                    var pr = new Pair<string>(o.Prototype.Name, o.Name);
                    if (_dicDynamicOverlaysByName.ContainsKey(pr))
                    {
                        int i = 1;
                        string name = pr.value2;
                        while (_dicDynamicOverlaysByName.ContainsKey(pr))
                            pr.value2 = name + " (#" + (i++).ToString() + ")";
                        o.Name = pr.value2;
                    }
                    _dicDynamicOverlaysByName.Add(pr, o);
                    // The handler is attached only after the entry is stored under its final name.
                    o.NameChanged += OnDynamicOverlayNameChanged;

                    HasOverlayTextures |= o.Prototype.HasTextures;
                    HasOverlayMaterials |= o.Prototype.HasMaterials;
                    break;

                case Overlay.OverlayKind.Stock:
                    _listStockOverlays.Add(o);
                    break;

                // Vector overlays share the stock list.
                case Overlay.OverlayKind.Vector:
                    _listStockOverlays.Add(o);
                    break;
            }
        }
        /// <summary>
        /// Removal goes through the overlay's own Dispose. While the manager itself is disposing,
        /// the call is ignored.
        /// </summary>
        public void Remove(Overlay o)
        {
            if (_bDisposing)
                return;
            o.Dispose();
        }

        /// <summary>
        /// The triple holds the prototype name, the old name and the new name, as used below. The
        /// clash check runs before anything is removed, so on DoubleNameException the dictionary is
        /// left unchanged.
        /// </summary>
        void OnDynamicOverlayNameChanged(object sender, EventArgs<Triple<string>> e)
        {
            var ov = (Overlay)sender;
            var pr1 = new Pair<string>(e.Value.value1, e.Value.value3);
            if (_dicDynamicOverlaysByName.ContainsKey(pr1))
                throw new DoubleNameException();
            var pr2 = new Pair<string>(e.Value.value1, e.Value.value2);
            _dicDynamicOverlaysByName.Remove(pr2);
            _dicDynamicOverlaysByName.Add(pr1, ov);
        }

        //
        // END: Anwendersichtbares Interface (IOverlayManager)
        //

        public void RemoveFromGrid(Overlay ov)
        {
            // Takes the overlay out of its cell and prunes cells that end up with no overlays, no
            // lazy objects and no overlap links. The boundary is rebuilt only if a pruned cell lay
            // on its edge.
            if (_bDisposing)
                return;
            bool bRemoved = false;
            bool bRefreshBlockManager = false;
            // Set even outside bulk mode. BulkUpdateGrids reads it to decide whether boxes and the
            // boundary must be recomputed.
            _bOverlayRemovedInBulkUpdate = true;
            if (ov.GridIndex != null)
            {
                lock (_dicGrid)
                {
                    OverlayGrid parentGrid;
                    _dicGrid.TryGetValue(ov.GridIndex, out parentGrid);
                    if (parentGrid != null)
                    {
                        // In bulk mode the removal is recorded with value3 false. BulkUpdateGrids
                        // moves nothing for such entries, but the grid becomes a key whose box
                        // gets recalculated there.
                        if (_bDoingBulkManipulation)
                        {
                            List<Triple<Overlay, GlobalGridIdx, bool>> l;
                            if (!_dicBulkManipulated.TryGetValue(parentGrid, out l))
                            {
                                l = new List<Triple<Overlay, GlobalGridIdx, bool>>
                                {
                                    new Triple<Overlay, GlobalGridIdx, bool>(ov, parentGrid.Idx, false)
                                };
                                _dicBulkManipulated.Add(parentGrid, l);
                            }
                            else
                                l.Add(new Triple<Overlay, GlobalGridIdx, bool>(ov, parentGrid.Idx, false));
                        }

                        lock (parentGrid)
                        {
                            if (parentGrid.RemoveOverlay(ov, _blockManager, _bDoingBulkManipulation))
                            {
                                if (parentGrid.OverlayCount == 0 && parentGrid.LazyCount == 0)
                                {
                                    // Each grid listed in OverlappedGrids holds this cell in its
                                    // OverlappingGrids. Those back-links are dropped because this
                                    // cell is now empty.
                                    var overlappedGrids = parentGrid.OverlappedGrids;
                                    foreach (var act3 in overlappedGrids)
                                    {
                                        lock (act3)
                                        {
                                            act3.OverlappingGrids.Remove(parentGrid);
                                            // A neighbour left with no content and no links of its
                                            // own leaves _dicGrid only if nothing overlaps it any
                                            // more. bRemoved is set either way, and it triggers
                                            // the ghost sweep below.
                                            if (act3.OverlappedGrids.Count == 0 && act3.OverlayCount == 0 && act3.LazyCount == 0)
                                            {
                                                if (act3.OverlappingGrids.Count == 0)
                                                {
                                                    _dicGrid.Remove(act3.Idx);
                                                    // Removing a cell inside the boundary can't shrink
                                                    // it, so only a cell on one of the four edges forces
                                                    // a rebuild.
                                                    if (act3.Idx.X == _blockManager._GridIndexBoundary.MinX ||
                                                        act3.Idx.X == _blockManager._GridIndexBoundary.MaxX ||
                                                        act3.Idx.Y == _blockManager._GridIndexBoundary.MinY ||
                                                        act3.Idx.Y == _blockManager._GridIndexBoundary.MaxY)
                                                        bRefreshBlockManager = true;
                                                }
                                                bRemoved = true;
                                            }
                                        }
                                    }
                                    overlappedGrids.Clear();
                                    // A cell still overlapped by other cells stays in _dicGrid and
                                    // is parked in _listGhostGrids, so a later sweep can drop it
                                    // once those links are gone.
                                    if (parentGrid.OverlappingGrids.Count == 0)
                                    {
                                        _dicGrid.Remove(parentGrid.Idx);
                                        if (parentGrid.Idx.X == _blockManager._GridIndexBoundary.MinX ||
                                            parentGrid.Idx.X == _blockManager._GridIndexBoundary.MaxX ||
                                            parentGrid.Idx.Y == _blockManager._GridIndexBoundary.MinY ||
                                            parentGrid.Idx.Y == _blockManager._GridIndexBoundary.MaxY)
                                            bRefreshBlockManager = true;
                                    }
                                    else
                                        _listGhostGrids.Add(parentGrid);
                                }
                            }
                        }
                    }

                    // Matching ghosts are gathered first and removed afterwards, because a List
                    // can't be changed while foreach walks it. The nested lock on _dicGrid is
                    // re-entrant, since this thread already holds it.
                    if (bRemoved && _listGhostGrids.Count > 0)
                    {
                        List<OverlayGrid> remove = new List<OverlayGrid>();
                        foreach (var act3 in _listGhostGrids)
                            if (act3.OverlayCount == 0 && act3.OverlappedGrids.Count == 0 && act3.OverlappingGrids.Count == 0 && act3.LazyCount == 0)
                            {
                                lock (_dicGrid)
                                    _dicGrid.Remove(act3.Idx);
                                remove.Add(act3);
                                if (act3.Idx.X == _blockManager._GridIndexBoundary.MinX ||
                                    act3.Idx.X == _blockManager._GridIndexBoundary.MaxX ||
                                    act3.Idx.Y == _blockManager._GridIndexBoundary.MinY ||
                                    act3.Idx.Y == _blockManager._GridIndexBoundary.MaxY)
                                    bRefreshBlockManager = true;
                            }
                        foreach (var act3 in remove)
                            _listGhostGrids.Remove(act3);
                    }

                    // Per-variant counter; no-variant cells use the last slot, the same as the
                    // lazy bookkeeping.
                    if (ov.GridIndex.IsNoVariant)
                        _arrOverlaysOnVariant[_arrOverlaysOnVariant.Length - 1]--;
                    else
                        _arrOverlaysOnVariant[ov.GridIndex.Variant]--;
                }
            }
            // Rebuilds the boundary from every remaining key. For example, keys with X in {-2, 1,
            // 4} and Y in {-1, 3} give MinX -2, MaxX 4, MinY -1 and MaxY 3.
            if (bRefreshBlockManager)
            {
                if (_dicGrid.Count > 0)
                {
                    _blockManager._GridIndexBoundary.MinX = _blockManager._GridIndexBoundary.MinY = int.MaxValue;
                    _blockManager._GridIndexBoundary.MaxX = _blockManager._GridIndexBoundary.MaxY = int.MinValue;
                    lock (_dicGrid)
                        foreach (var act3 in _dicGrid.Keys)
                        {
                            _blockManager._GridIndexBoundary.MinX = Math.Min(_blockManager._GridIndexBoundary.MinX, act3.X);
                            _blockManager._GridIndexBoundary.MinY = Math.Min(_blockManager._GridIndexBoundary.MinY, act3.Y);
                            _blockManager._GridIndexBoundary.MaxX = Math.Max(_blockManager._GridIndexBoundary.MaxX, act3.X);
                            _blockManager._GridIndexBoundary.MaxY = Math.Max(_blockManager._GridIndexBoundary.MaxY, act3.Y);
                        }
                }
                else
                {
                    // With no cells left, the boundary falls back to the fixed range -1..1 on both
                    // axes.
                    _blockManager._GridIndexBoundary.MinX = _blockManager._GridIndexBoundary.MinY = -1;
                    _blockManager._GridIndexBoundary.MaxX = _blockManager._GridIndexBoundary.MaxY = 1;
                }
            }
        }
        /// <summary>
        /// Called after an overlay's position changed, with _vecPosition already holding the new
        /// value and oldPos the previous one.
        /// </summary>
        public void InternalUpdateParentGrid(Overlay ov, Vector3 oldPos)
        {
            if (ov._vecPosition == oldPos)
                return; //nothing to do

            // If only the height changed and the new Y still lies inside the parent's geometry
            // box, neither the cell nor the box needs updating. A zero oldPos never takes this
            // shortcut.
            if (oldPos != Vector3.Zero &&
                ov._vecPosition.X == oldPos.X &&
                ov._vecPosition.Z == oldPos.Z &&
                ov._vecPosition.Y >= ov._gridParent.GeometryBox.vecLeftLowerFront.Y &&
                ov._vecPosition.Y <= ov._gridParent.GeometryBox.vecRightUpperBack.Y)
                return; //nothing to do

            lock (this)
            {
                // Overlays without a prototype are never placed in a cell.
                if (ov.Prototype == null)
                    return;

                // The target cell comes from the bounding box centre and the overlay's variant,
                // not from _vecPosition.
                var newIdx = GetGridIdx(ov.BoundingBox.Center.Model, ov.Variant);

                if (ov._gridParent != null)
                {
                    // Same cell: outside bulk mode only the box is recalculated. In bulk mode a
                    // value3-false entry is recorded, so BulkUpdateGrids recalculates that box
                    // once at the end.
                    if (ov._gridParent.Idx == newIdx)
                    {
                        if(!_bDoingBulkManipulation)
                        {
                            ov._gridParent.RecalulateGridbox();
                            return;
                        }
                        if (!_dicBulkManipulated.TryGetValue(ov.GridParent, out var li))
                        {
                            li = new List<Triple<Overlay, GlobalGridIdx, bool>>();
                            _dicBulkManipulated.Add(ov.GridParent, li);
                        }
                        li.Add(new Triple<Overlay, GlobalGridIdx, bool>(ov, newIdx, false));
                        return;
                    }
                    else if (!_bDoingBulkManipulation)
                        RemoveFromGrid(ov);
                }

                // Outside bulk mode the overlay was removed from its old cell just above, so it is
                // inserted directly. In bulk mode the old parent is kept, and a value3-true entry
                // carrying newIdx is queued under it for BulkUpdateGrids.
                if (!_bDoingBulkManipulation)
                    ov._gridParent = InsertInGrid(ov, newIdx);
                else
                {
                    // An overlay with no parent is inserted right away even in bulk mode, so
                    // ov.GridParent is not null when used as a dictionary key below.
                    if (ov._gridParent == null)
                        ov._gridParent = InsertInGrid(ov, newIdx);

                    if (!_dicBulkManipulated.TryGetValue(ov.GridParent, out var li))
                    {
                        li = new List<Triple<Overlay, GlobalGridIdx, bool>>();
                        _dicBulkManipulated.Add(ov.GridParent, li);
                    }
                    li.Add(new Triple<Overlay, GlobalGridIdx, bool>(ov, newIdx, true));
                }
            }
        }

        void BulkUpdateGrids()
        {
            // Starts from _bOverlayRemovedInBulkUpdate, so removals made during bulk mode force a
            // recompute even when nothing moved.
            var bRefreshBlockManager = _bOverlayRemovedInBulkUpdate;
            if (_dicBulkManipulated != null)
            {
                // Only entries with value3 true whose target differs from the grid they were
                // queued under are moved. Every such removal runs before any insertion.
                foreach (var act in _dicBulkManipulated)
                {
                    var li = act.Value;
                    foreach (var actTrip in li)
                        if (actTrip.value3 && act.Key.Idx != actTrip.value2 && actTrip.value1.GridIndex != null)
                        {
                            RemoveFromGrid(actTrip.value1);
                            bRefreshBlockManager = true;
                        }
                }
                foreach (var act in _dicBulkManipulated)
                {
                    var li = act.Value;
                    foreach (var actTrip in li)
                        if (actTrip.value3 && act.Key.Idx != actTrip.value2)
                        {
                            actTrip.value1._gridParent = InsertInGrid(actTrip.value1, actTrip.value2);
                            bRefreshBlockManager = true;
                        }
                }
            }
            if (bRefreshBlockManager)
            {
                // Every grid touched during bulk mode gets its box recalculated, including grids
                // whose entries only had value3 false. The boundary is then rebuilt from scratch,
                // as in RemoveFromGrid.
                if (_dicBulkManipulated != null)
                    foreach (var act in _dicBulkManipulated)
                        act.Key.RecalulateGridbox();

                if (_dicGrid.Count > 0)
                {
                    _blockManager._GridIndexBoundary.MinX = _blockManager._GridIndexBoundary.MinY = int.MaxValue;
                    _blockManager._GridIndexBoundary.MaxX = _blockManager._GridIndexBoundary.MaxY = int.MinValue;
                    lock (_dicGrid)
                        foreach (var act3 in _dicGrid.Keys)
                        {
                            _blockManager._GridIndexBoundary.MinX = Math.Min(_blockManager._GridIndexBoundary.MinX, act3.X);
                            _blockManager._GridIndexBoundary.MinY = Math.Min(_blockManager._GridIndexBoundary.MinY, act3.Y);
                            _blockManager._GridIndexBoundary.MaxX = Math.Max(_blockManager._GridIndexBoundary.MaxX, act3.X);
                            _blockManager._GridIndexBoundary.MaxY = Math.Max(_blockManager._GridIndexBoundary.MaxY, act3.Y);
                        }
                }
                else
                {
                    _blockManager._GridIndexBoundary.MinX = _blockManager._GridIndexBoundary.MinY = -1;
                    _blockManager._GridIndexBoundary.MaxX = _blockManager._GridIndexBoundary.MaxY = 1;
                }
            }
        }

        void RefreshRasterData()
        {
            // If BeginRefreshRaster declines, nothing is refreshed. EndRefreshRaster runs in the
            // finally block only after a successful begin.
            if (!BeginRefreshRaster())
                return;
            List<OverlayGrid> _listMainDisplayResetGrids = new List<OverlayGrid>();
            try
            {
                // Index 0 is skipped on both axes. For example, bounds -2..2 visit -2, -1, 1 and
                // 2. Every cell inside the bounds is collected first.
                for (int i = _camera.MinXBound; i <= _camera.MaxXBound; i++)
                    if (i != 0)
                        for (int k = _camera.MinZBound; k <= _camera.MaxZBound; k++)
                            if (k != 0)
                                FillRevisibles(i, k, _listMainDisplayResetGrids);
                // The four border rows and columns then also pull in cells that overlap into them
                // from outside the bounds.
                for (int i = _camera.MinXBound; i <= _camera.MaxXBound; i++)
                    if (i != 0)
                        FillRevisiblesOverlaps(i, _camera.MinZBound, _listMainDisplayResetGrids);
                for (int i = _camera.MinXBound; i <= _camera.MaxXBound; i++)
                    if (i != 0)
                        FillRevisiblesOverlaps(i, _camera.MaxZBound, _listMainDisplayResetGrids);
                for (int i = _camera.MinZBound; i <= _camera.MaxZBound; i++)
                    if (i != 0)
                        FillRevisiblesOverlaps(_camera.MinXBound, i, _listMainDisplayResetGrids);
                for (int i = _camera.MinZBound; i <= _camera.MaxZBound; i++)
                    if (i != 0)
                        FillRevisiblesOverlaps(_camera.MaxXBound, i, _listMainDisplayResetGrids);

                RefreshVisibleRaster();
            }
            catch (ThreadAbortException)
            {
                // On thread abort a null list is handed to EndRefreshRaster; the runtime rethrows
                // ThreadAbortException after this catch.
                _listMainDisplayResetGrids = null;
            }
            finally
            {
                EndRefreshRaster(_listMainDisplayResetGrids);
            }
        }

        public void FillRevisibles(int x, int y, List<OverlayGrid> listAppend)
        {
            // _bFillingRevisibles blocks nested calls. FillRevisiblesOverlaps also returns at once
            // while it is set.
            if (_bFillingRevisibles)
                return;
            _bFillingRevisibles = true;

            bool[] enabledVariants = _blockManager.ModelLoader.Model.EnabledVariants;

            // Variants without overlays or lazy objects are skipped. The NoVariant test comes
            // first so enabledVariants is never indexed with NoVariant.
            for (int m = GlobalGridIdx.NoVariant; m < VariantCount; m++)
                if (VariantHasOverlays(m) || VariantHasLazys(m))
                    if (m == GlobalGridIdx.NoVariant || enabledVariants[m])
                        lock (_dicGrid)
                        {
                            OverlayGrid parentGrid;
                            var idxGrid = new GlobalGridIdx(x, y, m);
                            if (_dicGrid.TryGetValue(idxGrid, out parentGrid))
                            {
                                // Each found cell is marked revisable and taken out of
                                // _dicOldRevisablesGrid, so that map keeps only grids not reached
                                // in this pass. Cells with lazy objects also go to listAppend.
                                _dicRevisableGrid[parentGrid] = parentGrid;
                                if (parentGrid.HasLazy())
                                    listAppend.Add(parentGrid);
                                if(_dicOldRevisablesGrid!=null)
                                    _dicOldRevisablesGrid.Remove(parentGrid);
                            }
                        }

            _bFillingRevisibles = false;
        }

        public void FillRevisiblesOverlaps(int x, int y, List<OverlayGrid> listAppend)
        {
            if (_bFillingRevisibles)
                return;

            bool[] enabledVariants = _blockManager.ModelLoader.Model.EnabledVariants;

            for (int n = GlobalGridIdx.NoVariant; n < VariantCount; n++)
                if (VariantHasOverlays(n) || VariantHasLazys(n))
                    if (n == GlobalGridIdx.NoVariant || enabledVariants[n])
                    {
                        OverlayGrid parentGrid;
                        // Monitor is used by hand so _dicGrid can be released as soon as the cell
                        // is found, before OverlappingGrids is locked. lockWasTaken tells finally
                        // whether an exit is still owed.
                        var lockWasTaken = true;
                        try
                        {
                            var idxGrid = new GlobalGridIdx(x, y, n);

                            Monitor.Enter(_dicGrid);
                            if (_dicGrid.TryGetValue(idxGrid, out parentGrid))
                            {
                                lockWasTaken = false;
                                Monitor.Exit(_dicGrid);

                                if (parentGrid.OverlappingGrids != null)
                                {
                                    lock (parentGrid.OverlappingGrids)
                                        foreach (var actGrid in parentGrid.OverlappingGrids)
                                            if (!_dicRevisableGrid.ContainsKey(actGrid))
                                            {
                                                _dicRevisableGrid.Add(actGrid, actGrid);
                                                if (actGrid.HasLazy())
                                                    listAppend.Add(actGrid);
                                                if (_dicOldRevisablesGrid != null)
                                                    _dicOldRevisablesGrid.Remove(actGrid);
                                            }
                                }
                            }
                        }
                        finally
                        {
                            if (lockWasTaken)
                                Monitor.Exit(_dicGrid);
                        }
                    }
        }

        public void RefreshVisibleRaster()
        {
            // Capacity is guessed from the previous result. For example, 10 visible cells give 1 +
            // 15 = 16.
            List<OverlayGrid> list = new List<OverlayGrid>(1 + (int)(1.5f * _listVisibleRaster.Count));
            Vector3 posCam = _camera.PositionVector;

            lock (_dicGrid)
                foreach (var act in _dicRevisableGrid.Values)
                {
                    if (act.IsEmpty)
                        continue;

                    Vector3 center = act.GeometryBox.CenterVector;
                    // Squared distance is enough here, because it keeps the same order as the real
                    // distance without a square root.
                    act.CameraDistance = (posCam - center).LengthSquared;

                    float distanceCenter = 0;
                    float radius = act.GeometryBox.SphereRadius;
                    distanceCenter = radius;

                    // A cell is visible when the camera is inside its box or its bounding sphere
                    // (centre, radius) touches the view frustum.
                    if (act.GeometryBox.IsInBox(posCam) ||
                        _camera.IsSphereInViewFrustum(center, distanceCenter))
                    {
                        act.Visible = true;
                        AddToSortedGridList(list, act);
                    }
                    else
                        act.Visible = false;
                }
            // A new list is built and swapped in under the render lock, so readers get either the
            // old list or the new one, never a half-built list.
            lock (VisibleRasterRenderLock)
                _listVisibleRaster = list;
        }

        /// <summary>
        /// Linear insertion sort by ascending CameraDistance, nearest first. Ties go after equal
        /// entries. For example, inserting 9 into [4, 9, 9, 16] lands at index 3.
        /// </summary>
        static void AddToSortedGridList(IList<OverlayGrid> list, OverlayGrid grid)
        {
            for (int i = 0; i < list.Count; i++)
                if (list[i].CameraDistance > grid.CameraDistance)
                {
                    list.Insert(i, grid);
                    return;
                }
            list.Add(grid);
        }

        private void SetRenderStatesNoAlphaBlend(GraphicsDevice dxDevice)
        {
            // Each state is written only when it differs, so unchanged device state is not set
            // again. This path uses alpha testing instead of blending; the blend factors are still
            // set for later switches.
            if (dxDevice.RenderState.AlphaBlendEnable)
                dxDevice.RenderState.AlphaBlendEnable = false;
            if (!dxDevice.RenderState.AlphaTestEnable)
                dxDevice.RenderState.AlphaTestEnable = true;
            if (dxDevice.RenderState.SourceBlend != Blend.SourceAlpha)
                dxDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            if (dxDevice.RenderState.DestinationBlend != Blend.InverseSourceAlpha)
                dxDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            if (Runtime.Device.SamplerStates[0].AddressU != TextureAddressMode.Wrap)
                Runtime.Device.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            if (Runtime.Device.SamplerStates[0].AddressV != TextureAddressMode.Wrap)
                Runtime.Device.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
        }

        private void SetRenderStatesAlphaBlend(GraphicsDevice dxDevice)
        {
            // The reverse of SetRenderStatesNoAlphaBlend: blending on, alpha test off, with the
            // same blend factors and wrap addressing on sampler 0 of Runtime.Device.
            if (!dxDevice.RenderState.AlphaBlendEnable)
                dxDevice.RenderState.AlphaBlendEnable = true;
            if (dxDevice.RenderState.AlphaTestEnable)
                dxDevice.RenderState.AlphaTestEnable = false;
            if (dxDevice.RenderState.SourceBlend != Blend.SourceAlpha)
                dxDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            if (dxDevice.RenderState.DestinationBlend != Blend.InverseSourceAlpha)
                dxDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            if (Runtime.Device.SamplerStates[0].AddressU != TextureAddressMode.Wrap)
                Runtime.Device.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            if (Runtime.Device.SamplerStates[0].AddressV != TextureAddressMode.Wrap)
                Runtime.Device.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
        }
    }
}
