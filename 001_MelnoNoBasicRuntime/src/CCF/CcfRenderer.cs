/*
 * Draws the loaded city model's terrain tiles and segments through a graphics device and a custom
 * effect, and keeps per-variant object-type filters that decide which geometry is drawn.
 * RenderTextured works in passes over rasters grouped by index buffer. It draws opaque parts first
 * and retries any rasters whose monitor was busy. Parts that need blending are collected by buffer
 * id, sorted farthest first, and drawn twice: once without depth writes and once with them. A
 * MaterialManager per model URL remembers the last material index and alpha it applied, so effect
 * commits happen only when something changes. String filter flags are pushed into every loaded
 * segment under a lock on the loader's block table. Busy buffers, rasters and textures are taken
 * with Monitor.TryEnter and are skipped rather than waited on.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using MelnoNo.BasicRuntime.Effects;
using MelnoNo.BasicRuntime.Loader;
using Shared.CCF3;
using Shared.Xna.CCF3;
using System.IO;
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.BasicRuntime.Utils;
using Shared.Classes;
using Effect = MelnoNo.BasicRuntime.Effects.Effect;
using Vector3 = SlimMath.Vector3;


namespace MelnoNo.BasicRuntime.CCF
{
    /// <summary>
    /// Passes itself into every ObjectTypeFilter and StringFilterManager it creates. Each of those
    /// therefore holds a reference back to this renderer.
    /// </summary>
    class CcfRenderer : IObjectTypeEnabledProvider
    {
        /// <summary>
        /// The manager for ModelUrl.MainURL. It is used to set and restore the default material
        /// before and after a frame. The constructor throws if the URL list does not yield it.
        /// </summary>
        private readonly MaterialManager _materialManagerMaster;
        /// <summary>
        /// One manager per streaming URL. It is looked up by each raster's Url when that raster is
        /// drawn.
        /// </summary>
        private readonly Dictionary<ModelUrl, MaterialManager> _dicMaterialManager;
        /// <summary>
        /// The manager that last wrote to the effect. Switching to a different manager clears that
        /// manager's cached index, so its first material write cannot be skipped.
        /// </summary>
        private MaterialManager _lastUsedMaterialManager;
        private readonly GraphicsDevice _dxDevice;
        private readonly BasicRuntime _runtime;
        private readonly Loader.ModelLoader _modelLoader;
        /// <summary>
        /// Taken from the model. It is null for models without variant types, and then no string
        /// filter managers exist.
        /// </summary>
        private readonly VariantType[] _variantTypes;
        /// <summary>
        /// One filter per geometry variant, indexed by the variant number stored on tiles and
        /// segments.
        /// </summary>
        private readonly ObjectTypeFilter[] _arrTypeRenderingFilter;
        /// <summary>
        /// Stays null when the model has no variant types. The string-based filter methods index
        /// into it, so they need a model that has them.
        /// </summary>
        private readonly StringFilterManager[] _arrStringFilterManagers;
        /// <summary>
        /// Filled during the opaque pass and keyed by the raster's BufferId. Every part needing
        /// blending from rasters that share a buffer id lands in one entry.
        /// </summary>
        private readonly Dictionary<int, AlphaBlendParam> _dicPartsWithAlpha;
        /// <summary>
        /// Rebuilt from the dictionary values just before the blended passes, then sorted farthest
        /// first.
        /// </summary>
        private readonly ListAlphaBlendParam _listPartsWithAlpha;
        /// <summary>
        /// The texture last bound to sampler slot 0 by RenderPart. Binding is skipped when the next
        /// part uses the same texture.
        /// </summary>
        private Texture _texLastLocked;

        /// <summary>
        /// The cull mode saved by SetRenderingStatesAlphablending1. ResetRenderStatesAlphablending
        /// restores it when the cull-none option is on.
        /// </summary>
        private CullMode _oldCullMode;
        /// <summary>
        /// True while the effect holds the segment lighting and false while it holds the terrain
        /// lighting. RenderPart rewrites the light colours only when a part of the other kind comes
        /// up.
        /// </summary>
        private bool _bRenderedSegment;

        /// <summary>
        /// BeginRender and EndRender bracket each frame. RenderRasterUnit marks it after each
        /// raster it processes, and HasRecentlyRenderedSegmentsOrTerrain reads it.
        /// </summary>
        private readonly RecentlyRenderedSomething _recentlyRenderedSomething;

        #region class ListAlphaBlendParam
        /// <summary>
        /// A list of per-buffer blend groups that can sort itself by passing itself as the
        /// comparer.
        /// </summary>
        private class ListAlphaBlendParam : List<AlphaBlendParam>, IComparer<AlphaBlendParam>
        {
            public void SortByDistance()
            {
                Sort(this);
            }

            public int Compare(AlphaBlendParam a, AlphaBlendParam b)
            {
                // The comparison is negated, so the sort runs in descending order of MinDist. For
                // example, MinDist values 5, 20 and 12 end up as 20, 12, 5, which puts the
                // farthest group first for back-to-front blending.
                return -Comparer<float>.Default.Compare(a.MinDist, b.MinDist);
            }
        }
        #endregion

        #region class AlphaBlendParam
        /// <summary>
        /// Collects the blended parts that share one buffer id. The buffers are taken from the
        /// parent raster of the first part added.
        /// </summary>
        private class AlphaBlendParam : IComparer<GeometryPart>
        {
            public readonly AbstractRaster parent;
            public List<GeometryPart> Parts;
            /// <summary>
            /// The smallest CameraDistance among the parents of all added parts. It is used as the
            /// group's sort key.
            /// </summary>
            public float MinDist;

            public AlphaBlendParam(GeometryPart part)
            {
                parent = part.Parent;
                Parts = new List<GeometryPart>() { part };
                MinDist = part.Parent.CameraDistance;
            }

            public int bufferId { get { return parent.BufferId; } }

            public IndexBuffer IndexBuffer { get { return parent.Indices; } }

            public VertexBuffer VertexBuffer { get { return parent.Vertices; } }

            public void AddPart(GeometryPart part)
            {
                // Only lowers MinDist. Adding parts at distances 30 then 10 to a group created at
                // 25 leaves MinDist at 10.
                if (part.Parent.CameraDistance < MinDist) MinDist = part.Parent.CameraDistance;
                Parts.Add(part);
            }

            public void SortByDistance()
            {
                Parts.Sort(this);
            }

            public int Compare(GeometryPart a, GeometryPart b)
            {
                // Sorts the group's parts in descending order of their parent's camera distance,
                // so far parts are drawn before near ones.
                return -Comparer<float>.Default.Compare(a.Parent.CameraDistance, b.Parent.CameraDistance);
            }

            public override string ToString()
            {
                return "Dist " + MinDist.ToString() + " (" + Parts.Count.ToString() + " parts, bufferId " + bufferId.ToString() + ")";
            }
        }
        #endregion

        // we oblige to set the properties after the initialization
        #region properties
        internal bool RenderModelTextures { get; set; }
        /// <summary>
        /// The constructor sets these four flags to true. RenderAlphaPartsWithCullModeNone keeps
        /// its default of false until it is set.
        /// </summary>
        internal bool RenderModelMaterials { get; set; }
        internal bool RenderTerrain { get; set; }
        internal bool RenderSegments { get; set; }
        
        /// <summary>
        /// When true, blended parts are drawn with culling off. The previous cull mode is restored
        /// afterwards.
        /// </summary>
        internal bool RenderAlphaPartsWithCullModeNone { get; set; }
        #endregion

        public CcfRenderer(BasicRuntime runtime, GraphicsDevice dxDevice, Loader.ModelLoader modelLoader, CityModel model)
        {
            // The initial capacity is the URL count, one manager per URL.
            _dicMaterialManager = new Dictionary<ModelUrl, MaterialManager>(runtime.StreamingManager.URLsCount);
            // CCF3 models load each URL's material table from "materials.bmp" in that URL's model
            // folder. Other models use the managers built without a path.
            if (model.IsCcf3)
            {
                foreach (ModelUrl url in runtime.StreamingManager.URLs)
                {
                    MaterialManager manager = new MaterialManager(runtime,
                        Path.Combine(runtime.StreamingManager.CurrentModelPath(url), "materials.bmp"), url);
                    if (url == ModelUrl.MainURL) _materialManagerMaster = manager;
                    _dicMaterialManager.Add(url, manager);
                }
            }
            else
            {
                foreach (ModelUrl url in runtime.StreamingManager.URLs)
                {
                    MaterialManager manager = new MaterialManager(runtime, url);
                    if (url == ModelUrl.MainURL) _materialManagerMaster = manager;
                    _dicMaterialManager.Add(url, manager);
                }
            }
            // Every render pass falls back to the master manager, so construction fails when no
            // URL equal to MainURL was listed.
            if (_materialManagerMaster == null)
                throw new RuntimeException("Empty Url is missing. Coult not find MaterialManager");
            _dicPartsWithAlpha = new Dictionary<int, AlphaBlendParam>();
            _listPartsWithAlpha = new ListAlphaBlendParam();
            _modelLoader = modelLoader;
            _dxDevice = dxDevice;
            _runtime = runtime;

            // Each variant starts with a filter built as (this, i, true).
            _arrTypeRenderingFilter = new ObjectTypeFilter[model.GeometryVariantCount];
            for (int i = 0; i < _arrTypeRenderingFilter.Length; i++)
            {
                _arrTypeRenderingFilter[i] = new ObjectTypeFilter(this, i, true);
            }

            _variantTypes = model.VariantTypes;
            if (_variantTypes != null)
            {
                _arrStringFilterManagers = new StringFilterManager[model.GeometryVariantCount];
                // The array is sized by GeometryVariantCount but filled for _variantTypes.Length
                // entries. Each manager starts with all its flags set to
                // model.IsVariantEnabled(i).
                for (int i = 0; i < _variantTypes.Length; i++)
                {
                    StringFilterManager filter = new StringFilterManager(this, i, _variantTypes[i], model.IsVariantEnabled(i));
                    _arrStringFilterManagers[i] = filter;
                }
            }

            _recentlyRenderedSomething = new RecentlyRenderedSomething();

            RenderModelTextures = true;
            RenderModelMaterials = true;
            RenderTerrain = true;
            RenderSegments = true;
        }

        public bool IsGroupIndexEnabled(int iVariant, int groupIdx, int subGroupIdx)
        {
            // The group flag is checked first. The subgroup flag is read only when the group is
            // enabled.
            return _arrStringFilterManagers[iVariant].IsGroupIndexEnabled(groupIdx, subGroupIdx);
        }

        public ObjectTypeFilter GetTypeRenderingFilter(int iVariant)
        {
            // Returns a copy, so changes made by the caller do not touch the stored filter until
            // they are passed back through SetTypeRenderingFilter.
            return new ObjectTypeFilter(_arrTypeRenderingFilter[iVariant]);
        }

        public void SetTypeRenderingFilter(int iVariant, string strGroup, bool bEnabled)
        {
            _arrStringFilterManagers[iVariant].SetTypeRenderingFilter(strGroup, bEnabled);
        }

        public bool IsTypeRenderingFilterSet(int iVariant, string strGroup)
        {
            return _arrStringFilterManagers[iVariant].IsTypeRenderingFilterSet(strGroup);
        }

        public void SetTypeRenderingFilter(int iVariant, string strGroup, string strSubGroup, bool bEnabled)
        {
            _arrStringFilterManagers[iVariant].SetTypeRenderingFilter(strGroup, strSubGroup, bEnabled);
        }

        public bool IsTypeRenderingFilterSet(int iVariant, string strGroup, string strSubGroup)
        {
            return _arrStringFilterManagers[iVariant].IsTypeRenderingFilterSet(strGroup, strSubGroup);
        }

        /// <summary>
        /// Returns true only when the variant's filter is string-indexed and its manager reports at
        /// least one disabled group or subgroup. Null filters, typed filters and any other kind
        /// return false.
        /// </summary>
        private bool IsAnyFilterSet(int iVariant)
        {
            ObjectTypeFilter filter = _arrTypeRenderingFilter[iVariant];

            if (filter == null)
            {
                return false;
            }
            if (filter.IsTyped)
            {
                return false;
            }
                
            if (filter.IsStringIndex)
            {
                StringFilterManager manager = _arrStringFilterManagers[iVariant];
                return manager.IsAnyFilterSet();
            }
            
            //unknown (neither typed nor untyped objtypefilter)
            return false;
        }

        /// <summary>
        /// A non-negative iVariant replaces one variant's filter. A negative iVariant replaces the
        /// filter of every variant with copies of newType. The result is then pushed to every
        /// segment of the affected variants in all loaded blocks.
        /// </summary>
        public void SetTypeRenderingFilter(ObjectTypeFilter newType, int iVariant)
        {
            if (iVariant >= 0)
            {
                // A string-indexed filter is never skipped here. A different filter equal to the
                // stored one returns without touching segments.
                if (!newType.IsStringIndex && newType.Equals(_arrTypeRenderingFilter[iVariant])) return;
                _arrTypeRenderingFilter[iVariant] = new ObjectTypeFilter(newType);
            }
            else
            {
                // Stays true only if every stored filter already equals the incoming type. In that
                // case the segments are left alone.
                bool bWasNoChange = true;
                for (int i = 0; i < _arrTypeRenderingFilter.Length; i++)
                {
                    ObjectType currentFilter = new ObjectType(newType);
                    if (!_arrTypeRenderingFilter[i].Equals(currentFilter)) bWasNoChange = false;
                    _arrTypeRenderingFilter[i] = new ObjectTypeFilter(newType);
                }
                if (bWasNoChange) return;
            }

            //Test and reset variant type if the type filter turned out empty
            if (iVariant >= 0 && !IsAnyFilterSet(iVariant))
            {
                _arrTypeRenderingFilter[iVariant] = newType = new ObjectTypeFilter(true);
            }

            // The loader's block table is locked for the whole walk, so blocks cannot be added or
            // removed while segments receive the new filter.
            lock (_modelLoader.LoadedBlocksByIndex)
            {
                foreach (BlockGeometry block in _modelLoader.LoadedBlocksByIndex.Values)
                {
                    int iVariantStart = 0;
                    // Without a specific variant, every geometry variant of every block is
                    // refreshed. With one, the range is just [iVariant, iVariant + 1).
                    int iVariantEnd = _modelLoader.Model.GeometryVariantCount;
                    if (iVariant >= 0)
                    {
                        iVariantStart = iVariant;
                        iVariantEnd = iVariant + 1;
                    }
                    for (int var = iVariantStart; var < iVariantEnd; var++)
                    {
                        IEnumerable enumerable = block.GetSegmentEnumerable(var);
                        if (enumerable != null)
                        {
                            foreach (Segment segment in enumerable)
                            {
                                if (segment != null)
                                {
                                    // Each segment gets the filter now stored for its variant,
                                    // which may be the fallback set above, together with the
                                    // loader's texture cache.
                                    segment.SetFilter(_modelLoader._TextureCache, _arrTypeRenderingFilter[var]);
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool HasRecentlyRenderedSegmentsOrTerrain { get { return _recentlyRenderedSomething.HasRecentlyRenderedSomething; } }

        /// <summary>
        /// Called with the plain or offset view matrix, not the view-projection, each time
        /// SetRasterEffectState switches the view.
        /// </summary>
        public static FuncIn<Matrix> OnNewMatrix;

        /// <summary>
        /// The object type that terrain tiles are tested against in their variant's filter.
        /// </summary>
        private static ObjectType _TerrainObjectType = new ObjectType((ObjectTypeBits) NestedObjType.Terrain);

        /// <summary>
        /// Used as the lock target in RenderPart when a part has no texture.
        /// </summary>
        private readonly object _dummyLock = new object();

        /// <summary>
        /// dicRaster maps each index buffer to a pair: value1 holds the terrain tiles and value2
        /// the segments that use that buffer. bRenderTextures gates texturing for both. The flags
        /// RenderTerrain and RenderSegments decide which of the two lists are drawn.
        /// </summary>
        public void RenderTextured(IDictionary<IndexBuffer, Pair<IList<AbstractRaster>>> dicRaster, bool bRenderTextures, Effect effect)
        {
            _recentlyRenderedSomething.BeginRender();
            if (!RenderSegments && !RenderTerrain)
            {
                _recentlyRenderedSomething.EndRender();
                return;
            } 
            
            // -1 matches no raster buffer id, so the first raster drawn always binds its buffers.
            // These three locals are passed by ref through every draw so that bindings and view
            // matrices persist across rasters.
            int iCurrentBufferId = -1;
            Vector3 vLastTranslation = Vector3.Zero;
            bool bRenderedLocalBlock = false;

            // Tiles and segments whose own monitor was busy are recorded here per index buffer and
            // retried once after the main loop.
            IDictionary<IndexBuffer, IList<TINTile>> dicTilesLocked = new Dictionary<IndexBuffer, IList<TINTile>>();
            IDictionary<IndexBuffer, IList<Segment>> dicSegmentsLocked = new Dictionary<IndexBuffer, IList<Segment>>();

            try
            {
                VertexDeclaration declVertices = _runtime.Model.VertexDeclaration;
                if (declVertices == null) return;

                // RenderRasterUnit appends to the dictionary during the opaque pass, so both
                // collections must start the frame empty.
                _dicPartsWithAlpha.Clear();
                _listPartsWithAlpha.Clear();

                
                //set default material
                effect.World = Matrix.Identity;
                // Passing true also clears the shared default-material flag. ResetToDefault
                // therefore writes the default colours again and commits them.
                _materialManagerMaster.ClearState(true);
                effect.AmbientLightColor = _runtime.EnvironmentManager.CurrentEnvironment.AmbientLightColor;
                effect.DirectionalLightDiffuseColor = _runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightDiffuseColor;
                effect.HeadLightDiffuseColor = _runtime.CameraLightEnabled ? _runtime._colHeadLight : Color.Black;
                // Starting with the segment lighting means the first terrain part drawn switches
                // the effect to the terrain light colours in RenderPart.
                _bRenderedSegment = true;

                _materialManagerMaster.ResetToDefault(true, effect, 1.0f);
                
                SetRenderStates();

                foreach (KeyValuePair<IndexBuffer, Pair<IList<AbstractRaster>>> kv in dicRaster)
                {
                    //kv.Value (distance sorted) bufferId -> rasterunits -> all parts in right order to render all bufferIds in right order
                    //render
                    //      opaque parts
                    //      sorted alpha parts
                    IndexBuffer ibuff = kv.Key;
                    Pair<IList<AbstractRaster>> lstRasters = kv.Value;

                    // If another thread holds the buffer, all its rasters are skipped this frame.
                    // The retry pass below covers only rasters recorded as busy, not whole
                    // buffers.
                    if (System.Threading.Monitor.TryEnter(ibuff))
                    {
                        try
                        {
                            SetRenderingStatesTiles();
                            // The manager is resolved from the first tile or segment drawn for
                            // this buffer. It is then reused for the rest of the buffer.
                            MaterialManager lastManager = null;

                            // RENDER PARTS WITHOUT ALPHA
                            if (lstRasters.value1 != null && RenderTerrain)
                            {
                                foreach (TINTile tin in lstRasters.value1)
                                {
                                    // A terrain tile is drawn only when its variant's filter
                                    // accepts the terrain object type.
                                    if (_arrTypeRenderingFilter[tin.Variant].MatchesThisFilter(_TerrainObjectType))
                                    {
                                        // prepare material manager
                                        if (lastManager == null)
                                        {
                                            lastManager = _dicMaterialManager[tin.Url];
                                            // Switching managers clears the new one's cached
                                            // material index. The effect was last written by
                                            // another manager, and a stale cache could otherwise
                                            // skip a needed write.
                                            if (lastManager != _lastUsedMaterialManager)
                                            {
                                                lastManager.ClearState();
                                                _lastUsedMaterialManager = lastManager;
                                            }
                                        }

                                        if (System.Threading.Monitor.TryEnter(tin))
                                        {
                                            try
                                            {
                                                // Tiles are drawn with textures as requested by the
                                                // caller and with materials off.
                                                RenderRasterUnit(lastManager, tin, _dxDevice, bRenderTextures, false, ref vLastTranslation,
                                        ref iCurrentBufferId, ref bRenderedLocalBlock, effect, _runtime.Model.VertexDeclaration);

                                            }
                                            finally
                                            {
                                                Monitor.Exit(tin);
                                            }
                                        }
                                        else // locked
                                        {
                                            // Tiles are remembered under their buffer so the retry
                                            // pass can attempt them once more.
                                            if (!dicTilesLocked.ContainsKey(ibuff)) dicTilesLocked.Add(ibuff, new List<TINTile>());
                                            dicTilesLocked[ibuff].Add(tin);

                                        }
                                    }
                                }
                            }

                            // Segments use wrapping texture addressing and tiles use clamping. The
                            // state is switched between the two lists.
                            SetRenderingStatesSegments();
                            if (lstRasters.value2 != null && RenderSegments)
                            {
                                foreach (Segment segment in lstRasters.value2)
                                {
                                    // prepare material manager
                                    if (lastManager == null)
                                    {
                                        lastManager = _dicMaterialManager[segment.Url];
                                        if (lastManager != _lastUsedMaterialManager)
                                        {
                                            lastManager.ClearState();
                                            _lastUsedMaterialManager = lastManager;
                                        }
                                    }

                                    if (System.Threading.Monitor.TryEnter(segment))
                                    {
                                        try
                                        {
                                            // Segment textures need both the renderer's own flag
                                            // and the caller's flag.
                                            RenderRasterUnit(lastManager, segment, _dxDevice, RenderModelTextures && bRenderTextures, RenderModelMaterials, ref vLastTranslation,
                                            ref iCurrentBufferId, ref bRenderedLocalBlock, effect, _runtime.Model.VertexDeclaration);
                                        }
                                        finally
                                        {
                                            Monitor.Exit(segment);
                                        }
                                    }
                                    else // locked
                                    {
                                        if (!dicSegmentsLocked.ContainsKey(ibuff)) dicSegmentsLocked.Add(ibuff, new List<Segment>());
                                        dicSegmentsLocked[ibuff].Add(segment);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            System.Threading.Monitor.Exit(ibuff);
                        }
                    }
                }

                // Forces the retry pass to bind buffers again, since the last bound buffer may
                // belong to any buffer from the loop above.
                iCurrentBufferId = -1;

                if (dicTilesLocked.Count > 0 || dicSegmentsLocked.Count > 0)
                {
                    // Every buffer from the input is visited, but only its recorded tiles and
                    // segments are drawn. Any whose monitor is still busy is dropped for this
                    // frame.
                    foreach (IndexBuffer ibuff in dicRaster.Keys)
                    {
                        MaterialManager lastManager = null; //because materialmanagers are never set to null, but save it

                        if (Monitor.TryEnter(ibuff))
                        {

                        try
                        {
                            IList<TINTile> lstTilesLocked;
                            IList<Segment> lstSegmentsLocked;

                            if (RenderTerrain && dicTilesLocked.TryGetValue(ibuff, out lstTilesLocked))
                            {
                                SetRenderingStatesTiles();
                                foreach (TINTile tin in lstTilesLocked)
                                {
                                    // prepare material manager
                                    if (lastManager == null)
                                    {
                                        lastManager = _dicMaterialManager[tin.Url];
                                        if (lastManager != _lastUsedMaterialManager)
                                        {
                                            lastManager.ClearState();
                                            _lastUsedMaterialManager = lastManager;
                                        }
                                    }

                                    if (System.Threading.Monitor.TryEnter(tin))
                                    {
                                        try
                                        {
                                            // Retried tiles request textures and leave materials
                                            // off.
                                            RenderRasterUnit(lastManager, tin, _dxDevice, true, false, ref vLastTranslation,
                                            ref iCurrentBufferId, ref bRenderedLocalBlock, effect, _runtime.Model.VertexDeclaration);
                                        }
                                        finally
                                        {
                                            System.Threading.Monitor.Exit(tin);
                                        }
                                    }
                                }
                            }
                            if (RenderSegments && dicSegmentsLocked.TryGetValue(ibuff, out lstSegmentsLocked))
                            {
                                SetRenderingStatesSegments();
                                foreach (Segment segment in lstSegmentsLocked)
                                {
                                    // prepare material manager
                                    if (lastManager == null)
                                    {
                                        lastManager = _dicMaterialManager[segment.Url];
                                        if (lastManager != _lastUsedMaterialManager)
                                        {
                                            lastManager.ClearState();
                                            _lastUsedMaterialManager = lastManager;
                                        }
                                    }

                                    if (System.Threading.Monitor.TryEnter(segment))
                                    {
                                        try
                                        {
                                            // Retried segments follow the renderer's texture and
                                            // material flags.
                                            RenderRasterUnit(lastManager, segment, _dxDevice, RenderModelTextures, RenderModelMaterials, ref vLastTranslation,
                                            ref iCurrentBufferId, ref bRenderedLocalBlock, effect, _runtime.Model.VertexDeclaration);
                                        }
                                        finally
                                        {
                                            System.Threading.Monitor.Exit(segment);
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            System.Threading.Monitor.Exit(ibuff);
                        }
                        }
                    }
                }

                //RENDER PARTS WITH ALPHA
                if (_dicPartsWithAlpha.Count > 0)
                {
                    //using part list from now on
                    if (_dicPartsWithAlpha.Count > 0)
                    {
                        // The buffer-id groups collected by RenderRasterUnit are copied into the
                        // list so that they can be sorted.
                        foreach (AlphaBlendParam abp in _dicPartsWithAlpha.Values)
                        {
                            _listPartsWithAlpha.Add(abp);
                        }
                    }
                    // Farthest group first, which gives back-to-front order across buffers.
                    _listPartsWithAlpha.SortByDistance();

                    
                    // The first blended pass runs with blending on and depth writes off. It also
                    // turns culling off if the option is set.
                    SetRenderingStatesAlphablending1();

                    MaterialManager lastManager = null;
                    // These three carry over from group to group and into the second pass. A
                    // manager, URL or sampler state is therefore set only when it actually
                    // changes.
                    ModelUrl urlLastSetManager = null;
                    AbstractRaster lastRaster = null;
                    foreach (AlphaBlendParam ap in _listPartsWithAlpha)
                    {
                        IndexBuffer ibuff = ap.IndexBuffer;
                        if (ibuff != null)
                        {
                            // Within a group, the parts are ordered farthest first as well.
                            ap.SortByDistance(); // sorts the .Parts List
                            if (Monitor.TryEnter(ibuff))
                            {
                                try
                                {
                                    // Re-checked after taking the lock. Continue still runs the
                                    // finally block, so the buffer monitor is released.
                                    if (ap.IndexBuffer == null) continue;

                                    //Prevent old bufferids from being used because of changes during vbo marking
                                    //might be better to unlock the raster and lock with release
                                    if (ap.bufferId != iCurrentBufferId)
                                    {
                                        // Binds the group's buffers only when its buffer id
                                        // differs from the one bound now.
                                        _dxDevice.Vertices[0].SetSource(ap.VertexBuffer, 0, declVertices.GetVertexStrideSize(0));
                                        _dxDevice.VertexDeclaration = declVertices;
                                        _dxDevice.Indices = ap.IndexBuffer;
                                        iCurrentBufferId = ap.bufferId;
                                    }

                                    //make sure world and view matrices are set
                                    //true if translation is different or it toggle local/non-local 
                                    bool bForceCommit = SetRasterEffectState(ap.parent.Parent.IsTransformedToLocal, ref vLastTranslation, ap.parent.Parent.Translation,
                                                    _runtime.Camera, effect, ref bRenderedLocalBlock);

                                    foreach (GeometryPart currentParts in ap.Parts)
                                    {
                                        //AVOID TOGGELING RENDER STATES TOO OFTEN
                                        if (lastRaster == null || lastRaster.GetType() != currentParts.Parent.GetType())
                                        {
                                            if (currentParts.Parent is Segment)
                                            {
                                                SetRenderingStatesSegments();
                                            }
                                            else
                                            {
                                                SetRenderingStatesTiles();
                                            }
                                        }
                                        lastRaster = currentParts.Parent;
                                        
                                        //prepare material manager
                                        if (!currentParts.Parent.Url.Equals(urlLastSetManager) || lastManager == null) //check manager
                                        {
                                            urlLastSetManager = currentParts.Parent.Url;
                                            lastManager = _dicMaterialManager[urlLastSetManager];
                                            if (lastManager != _lastUsedMaterialManager)
                                            {
                                                lastManager.ClearState();
                                                _lastUsedMaterialManager = lastManager;
                                            }
                                        }

                                        if (Monitor.TryEnter(currentParts.Parent))
                                        {
                                            bool bHoldLock = false;
                                            try
                                            {
                                                // If the raster's texture lock cannot be taken, the
                                                // part is still drawn but without its texture.
                                                bHoldLock = currentParts.Parent.TryGetTextureLock();
                                                // A part alpha below 1 is halved. For example, 0.8
                                                // becomes 0.4, while 1 stays 1.
                                                float alpha = currentParts.Alpha == 1f ? 1f : currentParts.Alpha/2f; //use half of the user setting
                                                // With blending enabled, segments take the runtime
                                                // alpha and tiles take the terrain alpha. With
                                                // blending disabled the value is 1.
                                                float runtimeAlpha = _runtime.AlphaBlendingEnabled ? (currentParts.Parent is Loader.Segment ? _runtime.Alpha : _runtime.AlphaTerrain) : 1f;
                                                RenderPart(lastManager, currentParts, alpha, runtimeAlpha, _dxDevice, effect, 
                                                    RenderModelTextures && bHoldLock, RenderModelMaterials, true, 
                                                    ref bForceCommit);
                                            }
                                            finally
                                            {
                                                if (bHoldLock) currentParts.Parent.ReleaseTextureLock();
                                                Monitor.Exit(currentParts.Parent);
                                            }
                                        }
                                    }
                                }
                                finally
                                {
                                    Monitor.Exit(ibuff);
                                }
                            }
                        }
                    }

                    // The second pass draws the same sorted groups again with depth writes back
                    // on, so the blended surfaces end up in the depth buffer.
                    SetRenderingStatesAlphablending2();
                    foreach (AlphaBlendParam ap in _listPartsWithAlpha)
                    {
                        IndexBuffer ibuff = ap.IndexBuffer;
                        if (ibuff != null && Monitor.TryEnter(ibuff))
                        {
                            try
                            {
                                if (ap.IndexBuffer == null) continue;

                                //Prevent old bufferids from being used because of changes during vbo marking
                                //might be better to unlock the raster and lock with release
                                if (ap.bufferId != iCurrentBufferId)
                                {
                                    _dxDevice.Vertices[0].SetSource(ap.VertexBuffer, 0, declVertices.GetVertexStrideSize(0));
                                    _dxDevice.VertexDeclaration = declVertices;
                                    _dxDevice.Indices = ap.IndexBuffer;
                                    iCurrentBufferId = ap.bufferId;
                                }

                                //make sure world and view matrices are set
                                //true if translation is different or it toggle local/non-local 
                                bool bForceCommit = SetRasterEffectState(ap.parent.Parent.IsTransformedToLocal, ref vLastTranslation, ap.parent.Parent.Translation,
                                                _runtime.Camera, effect, ref bRenderedLocalBlock);

                                foreach (GeometryPart currentParts in ap.Parts)
                                {
                                    //AVOID TOGGELING RENDER STATES TOO OFTEN
                                    if (lastRaster == null || lastRaster.GetType() != currentParts.Parent.GetType())
                                    {
                                        if (currentParts.Parent is Segment)
                                        {
                                            SetRenderingStatesSegments();
                                        }
                                        else
                                        {
                                            SetRenderingStatesTiles();
                                        }
                                    }
                                    lastRaster = currentParts.Parent;

                                    //prepare material manager
                                    if (currentParts.Parent.Url != urlLastSetManager || lastManager == null) //check manager
                                    {
                                        urlLastSetManager = currentParts.Parent.Url;
                                        lastManager = _dicMaterialManager[urlLastSetManager];
                                        if (lastManager != _lastUsedMaterialManager)
                                        {
                                            lastManager.ClearState();
                                            _lastUsedMaterialManager = lastManager;
                                        }
                                    }

                                    if (Monitor.TryEnter(currentParts.Parent))
                                    {
                                        bool bHoldLock = false;
                                        try
                                        {
                                            bHoldLock = currentParts.Parent.TryGetTextureLock();
                                            float alpha = currentParts.Alpha == 1f ? 1f : currentParts.Alpha/2f; //use half of the user setting
                                            float runtimeAlpha = _runtime.AlphaBlendingEnabled ? (currentParts.Parent is Loader.Segment ? _runtime.Alpha : _runtime.AlphaTerrain) : 1f;
                                            RenderPart(lastManager, currentParts, alpha, runtimeAlpha, _dxDevice, effect, 
                                                RenderModelTextures && bHoldLock, RenderModelMaterials, true, 
                                                ref bForceCommit);
                                        }
                                        finally
                                        {
                                            if (bHoldLock) currentParts.Parent.ReleaseTextureLock();
                                            Monitor.Exit(currentParts.Parent);
                                        }
                                    }

                                }
                            }
                            finally
                            {
                                Monitor.Exit(ibuff);
                            }
                        }
                    }
                }
                // The blend collections are emptied so that no part references outlive the frame.
                _dicPartsWithAlpha.Clear();
                _listPartsWithAlpha.Clear();
                // Returns the device to alpha testing at the runtime threshold and turns depth
                // writes back on. It also restores the saved cull mode if the option is on.
                ResetRenderStatesAlphablending();
                
                //reset default material
                if (_materialManagerMaster != _lastUsedMaterialManager) _materialManagerMaster.ClearState(true);
                // The master manager's default material is reapplied without a commit here; the
                // effect is committed a few lines below.
                _materialManagerMaster.ResetToDefault(false, effect, 1.0f);
                // Unbinds the vertex buffer, index buffer and texture, so the device keeps no
                // references to buffers that may be disposed before the next frame.
                _dxDevice.Vertices[0].SetSource(null, 0, 0);
                _dxDevice.Indices = null;
                _dxDevice.Textures[0] = null;

                effect.AmbientLightColor = _runtime.EnvironmentManager.CurrentEnvironment.AmbientLightColor;
                effect.DirectionalLightDiffuseColor = _runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightDiffuseColor;
                effect.HeadLightDiffuseColor = _runtime.CameraLightEnabled ? _runtime._colHeadLight : Color.Black;
                // The effect leaves with the plain camera view and position, whatever block offset
                // the last raster used.
                effect.ViewProjection = Matrix.Multiply(_runtime.Camera.View, _runtime.Camera.Projection);
                effect.Position = _runtime.Camera.PositionVector.V();
                effect.CommitChanges();
                // Clearing it means the first textured part of the next frame binds its texture
                // again.
                _texLastLocked = null;
            }
            catch (Exception)
            {
                throw;
            }
            _recentlyRenderedSomething.EndRender();
        }

        
        /// <summary>
        /// Tracks the material index and alpha this instance last wrote to the effect. This lets
        /// repeated requests for the same values skip effect changes. DefaulMaterialIsSet is
        /// static, so it is shared by every manager.
        /// </summary>
        class MaterialManager : MaterialManagerXna
        {
            readonly BasicRuntime _runtime;

            /// <summary>
            /// ClearState, run from both constructors, replaces this with int.MinValue.
            /// </summary>
            int _iLastMaterialIndex = 0;
            /// <summary>
            /// Starts at 0, so the first ResetToDefault with alpha 1 sees a change and writes the
            /// alpha.
            /// </summary>
            float _fLastAlpha = 0f;

            public readonly ModelUrl Url;

            /// <summary>
            /// True while the effect is known to hold the default colours. It is set by
            /// ResetToDefault and cleared when a real material is applied or ClearState(true) runs.
            /// </summary>
            static bool DefaulMaterialIsSet = false;

            public MaterialManager(BasicRuntime runtime, ModelUrl url)
            {
                _runtime = runtime;
                ClearState(false);
                Url = url;
            }

            public MaterialManager(BasicRuntime runtime, string path, ModelUrl url)
                : base(path)
            {
                _runtime = runtime;
                ClearState(false);
                Url = url;
            }

            ///<returns>true if effect commit</returns>
            public bool ResetToDefault (bool bCommit, Effect effect, float fDefaultAlpha)
            {
                // Returns true when the effect was changed but not yet committed. When bCommit is
                // true, the changes are committed here and false is returned.
                if(effect == null) return false; //device may be lost

                bool bChange = false;
                bool bAlphaChanged = Math.Abs(fDefaultAlpha - _fLastAlpha) > float.Epsilon;

                // Non-short-circuit ORs. The block runs when a material was last applied, when the
                // alpha differs by more than float.Epsilon, or when a commit is requested.
                if ((_iLastMaterialIndex != GeometryPart.NoMaterialIndex) | bAlphaChanged | bCommit)
                {
                    _iLastMaterialIndex = GeometryPart.NoMaterialIndex;
                    // The default colours are written only when no manager has marked them as
                    // already set. They include white diffuse, black emissive, white specular and
                    // a specular power of 16.
                    if (!DefaulMaterialIsSet)
                    {
                        effect.DiffuseColor = Color.White;
                        effect.EmissiveColor = Color.Black;
                        effect.SpecularColor = Color.White;
                        effect.SpecularPower = 16f;
                        if (effect.UntexturedColor != _runtime.UntexturedSurfaceColor)
                            effect.UntexturedColor = _runtime.UntexturedSurfaceColor;
                        DefaulMaterialIsSet = true;
                        bChange = true;
                    }
                    if (bAlphaChanged | bCommit)
                    {
                        effect.Alpha = fDefaultAlpha;
                        _fLastAlpha = fDefaultAlpha;
                        bChange = true;
                    }
                    if(bCommit && bChange) 
                    {
                        effect.CommitChanges();
                        bChange = false;
                    } 
                }
                return bChange; //has to be committed
            }

            ///<returns>true if effect commit....the order for application of alpha values is important for performance reasons, since commitchanges is pretty time consuming</returns>
            public bool SetDeviceMaterial(int iMaterialIndex, float alpha, float runtimeAlphaBlend, Effect effect)
            {
                // Material use is turned on exactly when a real material index is requested. The
                // texture argument is passed as null.
                bool bChange = effect.SetUseTextureUseMaterial(null, (iMaterialIndex != GeometryPart.NoMaterialIndex));

                // m_bInitiated comes from the base class. Until it is true, only the flag above is
                // changed.
                if (m_bInitiated)
                {
                    //reduce alpha by transparent points
                    float alphaMultiplied = _runtime.AlphaBlendingEnabled ? Math.Max(0f, runtimeAlphaBlend - (1- alpha)) : alpha;

                    bool bAlphachanged = _fLastAlpha != alphaMultiplied;
                    
                    // do not reset the material index if it did not change (major performance upgrade)
                    if ((iMaterialIndex != _iLastMaterialIndex) | bAlphachanged)
                        //it is very important to pass here even if the materialindex == lastmatindex and alpha != lastalpha + reset!, the state must not change to any
                        //not passing here because of matind == lastindex delays the passing pass of a transparent model and flicker results
                    {
                        //performance heavy (effectchange)
                        bool bNecessaryForScaling = (iMaterialIndex != GeometryPart.NoMaterialIndex) | bAlphachanged | (alpha != 1) | (_fLastAlpha != 1);
                        // When the index is NoMaterialIndex and both the old and new alpha are 1,
                        // only the default material is restored.
                        if (bNecessaryForScaling)
                        {
                            // set new material if it is different from the current one
                            if (iMaterialIndex != GeometryPart.NoMaterialIndex)
                            {
                                // Valid entries copy four colour values from the base class tables
                                // into the effect and clear the shared default flag.
                                if (IsMaterialValid(iMaterialIndex))
                                {
                                    effect.DiffuseColor = m_ColorsDiffuse[iMaterialIndex];
                                    effect.EmissiveColor = m_ColorsEmissive[iMaterialIndex];
                                    effect.SpecularColor = m_ColorsSpecular[iMaterialIndex];
                                    effect.SpecularPower = m_ColorsSpecularPower[iMaterialIndex];

                                    bChange = true;
                                    DefaulMaterialIsSet = false;
                                    _iLastMaterialIndex = iMaterialIndex;
                            }
                            else // not a valid material
                            {
                                    // An invalid index falls back to the default colours and turns
                                    // material use off again.
                                    bChange |= this.ResetToDefault(false, effect, runtimeAlphaBlend);
                                    bChange |= effect.SetUseTextureUseMaterial(null, false);

                                }
                            }
                            else // no material index
                            {
                                    // ResetToDefault may store the runtime alpha here. The alpha
                                    // block below then overwrites it with the multiplied value, so
                                    // the part's own alpha is what remains in the effect.
                                    bChange |= this.ResetToDefault(false, effect, runtimeAlphaBlend);
                            }

                            if (bAlphachanged)
                            {
                                effect.Alpha = alphaMultiplied;
                                _fLastAlpha = alphaMultiplied;
                                bChange = true;
                            }
                            //end of scalingnecessary
                        }
                        else
                        {
                            bChange |= this.ResetToDefault(false, effect, runtimeAlphaBlend);
                        }

                    }//end of index2 != index || alpha changed
                }
                return bChange;
            }

            /// <summary>
            /// int.MinValue matches no material index, so the next SetDeviceMaterial call always
            /// takes its write path.
            /// </summary>
            public void ClearState(bool bResetToDefault = false)
            {
                //reset last idx
                _iLastMaterialIndex = int.MinValue;
                if(bResetToDefault) DefaulMaterialIsSet = false;
            }

        }

        /// <summary>
        /// Holds enabled flags for one variant's object groups and subgroups. They are indexed by
        /// position in the variant's ObjTypes and SubTypes, with dictionaries mapping names to
        /// those positions.
        /// </summary>
        class StringFilterManager
        {
            private readonly CcfRenderer _parent;
            private readonly int _iVariant;

            private readonly bool[] _arrEnabledGroups;
            private readonly bool[][] _arrEnabledSubGroups;
            private readonly Dictionary<string, int> _dicGroupIndex;
            /// <summary>
            /// Keyed by the pair (group name, subgroup name), with the subgroup's position within
            /// its group as the value.
            /// </summary>
            private readonly Dictionary<Pair<string>, int> _dicSubGroupIndex;

            public StringFilterManager(CcfRenderer parent, int iVariant, VariantType type, bool bEnabled)
            {
                _parent = parent;
                _iVariant = iVariant;
                // Without object types, the arrays and dictionaries stay null.
                if (type.ObjTypes == null) return;

                int iLengthType = type.ObjTypes.Length;
                _arrEnabledGroups = new bool[iLengthType];
                _arrEnabledSubGroups = new bool[iLengthType][];
                _dicGroupIndex = new Dictionary<string, int>(iLengthType);
                // The capacity of ten subgroups per group is only an initial size. The dictionary
                // grows as needed.
                _dicSubGroupIndex = new Dictionary<Pair<string>, int>(iLengthType * 10);

                for (int i = 0; i < iLengthType; i++)
                {
                    ObjType typeGroup = type.ObjTypes[i];

                    int iLengthSubType = 0;
                    if (typeGroup != null && typeGroup.SubTypes != null) iLengthSubType = typeGroup.SubTypes.Length;

                    _arrEnabledGroups[i] = bEnabled;
                    _arrEnabledSubGroups[i] = new bool[iLengthSubType];
                    for (int j = 0; j < iLengthSubType; j++)
                    {
                        ObjType typeSubGroup = typeGroup.SubTypes[j];
                        _arrEnabledSubGroups[i][j] = bEnabled;
                        // Dictionary.Add throws ArgumentException on a repeated group and subgroup
                        // name pair.
                        _dicSubGroupIndex.Add(new Pair<string>(typeGroup.name, typeSubGroup.name), j);
                    }

                    // A repeated group name also throws here.
                    _dicGroupIndex.Add(typeGroup.name, i);
                }
            }

            public bool IsGroupIndexEnabled(int groupIdx, int subGroupIdx)
            {
                // Indices are not range-checked, so out-of-range values throw
                // IndexOutOfRangeException.
                if(!_arrEnabledGroups[groupIdx]) return false;
                return _arrEnabledSubGroups[groupIdx][subGroupIdx];
            }

            public void SetTypeRenderingFilter(string strGroup, bool bEnabled)
            {
                int iIndexGroup;
                // Unknown group names and settings that match the current flag are ignored, so no
                // filter is rebuilt.
                if (_dicGroupIndex.TryGetValue(strGroup, out iIndexGroup) && _arrEnabledGroups[iIndexGroup] != bEnabled)
                {
                    _arrEnabledGroups[iIndexGroup] = bEnabled;
                    //now load filter from params
                    ObjectTypeFilter newType = new ObjectTypeFilter(_parent, _iVariant, iIndexGroup);
                    // The filter is rebuilt from this manager's state through the parent and then
                    // pushed to the segments.
                    _parent.SetTypeRenderingFilter(newType, _iVariant);
                }
            }

            public bool IsTypeRenderingFilterSet(string strGroup)
            {
                int iIndexGroup;
                return _dicGroupIndex.TryGetValue(strGroup, out iIndexGroup) && _arrEnabledGroups[iIndexGroup];
            }
            
            public void SetTypeRenderingFilter(string strGroup, string strSubGroup, bool bEnabled)
            {
                int iIndexGroup;
                if(_dicGroupIndex.TryGetValue(strGroup, out iIndexGroup))
                {
                    bool isSetGroupAlready = false;
                    // Enabling a subgroup inside a disabled group enables the group too. The push
                    // below then runs even if the subgroup flag already had this value. Disabling
                    // a subgroup never changes its group.
                    if (bEnabled && !_arrEnabledGroups[iIndexGroup])
                    {
                        _arrEnabledGroups[iIndexGroup] = true;
                        isSetGroupAlready = true;
                        
                    }

                    int iIndexSubGroup;
                    // Nothing happens when the subgroup name is unknown, or when its flag already
                    // matches and the group was not just enabled.
                    if (_dicSubGroupIndex.TryGetValue(new Pair<string>(strGroup, strSubGroup), out iIndexSubGroup) && (_arrEnabledSubGroups[iIndexGroup][iIndexSubGroup] != bEnabled || isSetGroupAlready))
                    {
                        _arrEnabledSubGroups[iIndexGroup][iIndexSubGroup] = bEnabled;

                        //now load filter from params
                        ObjectTypeFilter newType = new ObjectTypeFilter(_parent, _iVariant, iIndexGroup, iIndexSubGroup);
                        _parent.SetTypeRenderingFilter(newType, _iVariant);
                    }
                }
            }
            
            public bool IsTypeRenderingFilterSet(string strGroup, string strSubGroup)
            {
                int iIndexGroup;
                int iIndexSubGroup;
                // A known group with an unknown subgroup reports false.
                return _dicGroupIndex.TryGetValue(strGroup, out iIndexGroup) && _dicSubGroupIndex.TryGetValue(new Pair<string>(strGroup, strSubGroup), out iIndexSubGroup) && _arrEnabledSubGroups[iIndexGroup][iIndexSubGroup];
            }

            /// <summary>
            /// Returns true as soon as any group or subgroup flag is false. It returns false only
            /// when every flag is true. For example, groups {true, true} with subgroups {true,
            /// false} return true.
            /// </summary>
            public bool IsAnyFilterSet()
            {
                bool bIsEverythingFalse = true;
                for (int i = 0; i < _arrEnabledGroups.Length; i++)
                {
                    if (!_arrEnabledGroups[i])
                    {
                        bIsEverythingFalse = false;
                        break;
                    }
                }
                
                if (bIsEverythingFalse)
                {
                    for (int i = 0; i < _arrEnabledSubGroups.Length; i++)
                    {
                        bool[] arrEnabledItems = _arrEnabledSubGroups[i];
                        for(int j = 0; j < arrEnabledItems.Length; j++)
                        {
                            if (!arrEnabledItems[j])
                            {
                                bIsEverythingFalse = false;
                                break;
                            }
                        }
                    }
                }

                if (bIsEverythingFalse)
                {
                    return false; //nothing enabled
                }
                else
                {
                    return true; //some are enabled
                }
            }
        }

        #region SetStates
        /// <summary>
        /// Chooses blending or alpha testing from the runtime setting and enables depth testing and
        /// writing. Each state is written only when it differs from the device's current value.
        /// </summary>
        protected void SetRenderStates()
        {
            if (_runtime.AlphaBlendingEnabled)
            {
                if (!_dxDevice.RenderState.AlphaBlendEnable)
                    _dxDevice.RenderState.AlphaBlendEnable = true;
                if (_dxDevice.RenderState.AlphaTestEnable)
                    _dxDevice.RenderState.AlphaTestEnable = false;
                if (_dxDevice.RenderState.SourceBlend != Blend.SourceAlpha)
                    _dxDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                if (_dxDevice.RenderState.DestinationBlend != Blend.InverseSourceAlpha)
                    _dxDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            }
            else
            {
                // Without blending, pixels pass only when their alpha is at least the runtime
                // threshold.
                if (!_dxDevice.RenderState.AlphaTestEnable)
                    _dxDevice.RenderState.AlphaTestEnable = true;
                if (_dxDevice.RenderState.AlphaBlendEnable)
                    _dxDevice.RenderState.AlphaBlendEnable = false;
                if (_dxDevice.RenderState.ReferenceAlpha != _runtime.AlphaThreshold)
                    _dxDevice.RenderState.ReferenceAlpha = _runtime.AlphaThreshold;
                if (_dxDevice.RenderState.AlphaFunction != CompareFunction.GreaterEqual)
                    _dxDevice.RenderState.AlphaFunction = CompareFunction.GreaterEqual;
            }

            if (!_dxDevice.RenderState.DepthBufferEnable) _dxDevice.RenderState.DepthBufferEnable = true;
            if (!_dxDevice.RenderState.DepthBufferWriteEnable) _dxDevice.RenderState.DepthBufferWriteEnable = true;
        }

        /// <summary>
        /// Terrain textures are clamped at their edges.
        /// </summary>
        protected void SetRenderingStatesTiles()
        {
            if (_dxDevice.SamplerStates[0].AddressU != TextureAddressMode.Clamp)
                _dxDevice.SamplerStates[0].AddressU = TextureAddressMode.Clamp;
            if (_dxDevice.SamplerStates[0].AddressV != TextureAddressMode.Clamp)
                _dxDevice.SamplerStates[0].AddressV = TextureAddressMode.Clamp;
        }

        /// <summary>
        /// Segment textures repeat across texture coordinates outside 0 to 1.
        /// </summary>
        protected void SetRenderingStatesSegments()
        {
            if (_dxDevice.SamplerStates[0].AddressU != TextureAddressMode.Wrap)
                _dxDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            if (_dxDevice.SamplerStates[0].AddressV != TextureAddressMode.Wrap)
                _dxDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
        }

        protected void SetRenderingStatesAlphablending1()
        {
            if (!_dxDevice.RenderState.AlphaBlendEnable)
                _dxDevice.RenderState.AlphaBlendEnable = true;
            if (_dxDevice.RenderState.AlphaTestEnable)
                _dxDevice.RenderState.AlphaTestEnable = false;
            if (_dxDevice.RenderState.SourceBlend != Blend.SourceAlpha)
                _dxDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            if (_dxDevice.RenderState.DestinationBlend != Blend.InverseSourceAlpha)
                _dxDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            // Depth writes are turned off while blended parts are drawn far to near, so they do
            // not hide each other through the depth test.
            if (_dxDevice.RenderState.DepthBufferWriteEnable)
                _dxDevice.RenderState.DepthBufferWriteEnable = false;
            if (RenderAlphaPartsWithCullModeNone)
            {
                // The cull mode is saved here so that ResetRenderStatesAlphablending can put it
                // back.
                _oldCullMode = _dxDevice.RenderState.CullMode;
                if(_dxDevice.RenderState.CullMode != CullMode.None)
                    _dxDevice.RenderState.CullMode = CullMode.None;
            }
        }

        protected void SetRenderingStatesAlphablending2()
        {
            // Written unconditionally, unlike the other state setters.
            _dxDevice.RenderState.DepthBufferWriteEnable = true;
        }

        /// <summary>
        /// Leaves the device in alpha-test mode at the end of every frame, even when blending is
        /// enabled. SetRenderStates switches the mode again at the start of the next frame.
        /// </summary>
        protected void ResetRenderStatesAlphablending()
        {
            if (!_dxDevice.RenderState.AlphaTestEnable)
                _dxDevice.RenderState.AlphaTestEnable = true;
            if (_dxDevice.RenderState.AlphaBlendEnable)
                _dxDevice.RenderState.AlphaBlendEnable = false;
            if (_dxDevice.RenderState.ReferenceAlpha != _runtime.AlphaThreshold)
                _dxDevice.RenderState.ReferenceAlpha = _runtime.AlphaThreshold;
            if (_dxDevice.RenderState.AlphaFunction != CompareFunction.GreaterEqual)
                _dxDevice.RenderState.AlphaFunction = CompareFunction.GreaterEqual;
            if (RenderAlphaPartsWithCullModeNone && _dxDevice.RenderState.CullMode != _oldCullMode)
            {
                _dxDevice.RenderState.CullMode = _oldCullMode;
            }
            if (!_dxDevice.RenderState.DepthBufferWriteEnable)
                _dxDevice.RenderState.DepthBufferWriteEnable = true;
        }
        #endregion
        
        ///<param name="lastTranslation">Global position of the most recently rendered block</param>
        ///<param name="translation">Global position of the raster's block</param>
        ///<returns>true if effect commit</returns>
        private bool SetRasterEffectState (bool bIsTransformedToLocal, ref Vector3 lastTranslation, Vector3 translation,
            Camera camera, Effect effect, ref bool bRenderedLocalBlock)
        {
            // Returns true when the view or the camera position in the effect was changed, so the
            // caller must commit. lastTranslation and bRenderedLocalBlock carry the state from the
            // previous raster.
            bool bForceCommit = false;
            // The effect is left unchanged for a local block with the same translation as the last
            // one, or for a non-local block after a non-local one. For example, translation
            // (100,0,50) followed again by (100,0,50) is no change, while a following (200,0,50)
            // re-sets the view.
            if(!(bIsTransformedToLocal && lastTranslation != translation 
                || bIsTransformedToLocal != bRenderedLocalBlock)) //else: There was no change
            {
                return false;
            }

            if (bIsTransformedToLocal)
            {
                lastTranslation = translation;
                // Local blocks are drawn with the camera moved by the block's translation, using
                // the camera's offset view and a relative camera position.
                effect.Position = (camera.PositionVector - translation).V();
                Matrix viewWithOffset = camera.ViewWithOffset(translation);
                effect.ViewProjection = Matrix.Multiply(viewWithOffset, camera.Projection);
                if (OnNewMatrix != null)
                {
                    OnNewMatrix(viewWithOffset);
                }
                bForceCommit = true;
                bRenderedLocalBlock = true;
            }
            else if(bRenderedLocalBlock)
            {
                // Going back to a non-local block restores the plain camera view and resets the
                // stored translation.
                lastTranslation = Vector3.Zero;
                effect.Position = camera.PositionVector.V();
                Matrix view = camera.View;
                effect.ViewProjection = Matrix.Multiply(view, camera.Projection);
                if (OnNewMatrix != null)
                {
                    OnNewMatrix(view);
                }
                bForceCommit = true;
                bRenderedLocalBlock = false;
            }
            return bForceCommit;
        }

        private void RenderRasterUnit(MaterialManager materialManager, AbstractRaster raster, GraphicsDevice dxDevice, bool bShowTextures, bool bShowMaterials, 
            ref Vector3 lastTranslation, ref int iCurrentBufferId, ref bool bRenderedLocalBlock, Effect effect, VertexDeclaration declVertices)
        {
            // Rasters that are empty or being disposed are skipped before any device state is
            // touched.
            if (raster.IsEmpty || raster.Disposing) return; // empty block
            if (declVertices == null) return; //maybe device lost

            try
            {
                int bufferId = raster.BufferId;
                // A raster without a buffer id has nothing to bind.
                if (bufferId == -1) return; // empty block //or block that has been loaded by a different thread in the mean time

                //Prevent old bufferids from being used because of changes during vbo marking
                //might be better to unlock the raster and lock with release
                if (bufferId != iCurrentBufferId && raster.Vertices != null && raster.Indices != null)
                {
                    // Buffers are rebound only when the buffer id changes and the raster still has
                    // both buffers.
                    dxDevice.Vertices[0].SetSource(
                        raster.Vertices, 0, declVertices.GetVertexStrideSize(0));
                    dxDevice.VertexDeclaration = declVertices;
                    dxDevice.Indices = raster.Indices;
                    iCurrentBufferId = raster.BufferId;
                }
            }
            catch (NullReferenceException)
            {
                //catch - error in threadpool? No stack? => because of marked for deletion? => return
                if (!raster.Disposed) throw;
                else return;
            }

            //make sure world and view matrices are set
            //true if translation is different or it toggle local/non-local 
            bool bForceCommit = SetRasterEffectState(raster.Parent.IsTransformedToLocal, ref lastTranslation, raster.Parent.Translation,
                                                _runtime.Camera, effect, ref bRenderedLocalBlock);

            bool bHoldLock = false;
            try
            {
                float runtimeAlpha = _runtime.AlphaBlendingEnabled ? (raster is Loader.Segment ? _runtime.Alpha : _runtime.AlphaTerrain) : 1f;

                if (_runtime.Model.IsCcf3)
                {
                    // A raster counts as textured when it has a texture file name.
                    bool bHasTextureTechnique = !string.IsNullOrEmpty(raster.TextureFilename);
                    bool bForceMaterial = false;
                    // Material-only drawing applies when materials are wanted without textures or
                    // when the raster has no texture. The material-grouped part list is built once
                    // and cached on the raster.
                    if ((RenderModelMaterials && !RenderModelTextures) || !bHasTextureTechnique)
                    {
                        bForceMaterial = true;
                        if (raster.GeometryPartsOnlyMaterials == null)
                            raster.GeometryPartsOnlyMaterials = raster.GetPartsByMaterial();
                    }
                    // When textures are back in use, the cached material list is dropped. The
                    // master manager's default material is then reapplied with the raster's
                    // runtime alpha.
                    if (!bForceMaterial && raster.GeometryPartsOnlyMaterials != null)
                    {
                        raster.GeometryPartsOnlyMaterials = null;
                        if (_materialManagerMaster != _lastUsedMaterialManager) _materialManagerMaster.ClearState();
                        bForceCommit |= _materialManagerMaster.ResetToDefault(false, effect, runtimeAlpha);
                    }
                }

                IEnumerable<GeometryPart> parts = null;
                // A filtered part list takes priority over the material-only list, which takes
                // priority over the main list.
                if (raster.GeometryPartsFiltered != null)
                {
                    parts = raster.GeometryPartsFiltered; //if the user has set a filter, use that
                }
                else if (raster.GeometryPartsOnlyMaterials != null)
                {
                    parts = raster.GeometryPartsOnlyMaterials; //only render material colors
                }
                else
                {
                    parts = raster.GeometryPartsMain; //use all the parts
                }

                if(parts != null)
                {
                    // The raster's texture lock is held across all its parts and released in the
                    // finally block. Without it, parts are drawn untextured.
                    bHoldLock = raster.TryGetTextureLock();
                    foreach (GeometryPart currentParts in parts)
                    {
                        // A part goes straight to the opaque draw only when both alphas are 1 and
                        // its texture has no alpha, uses alpha testing only, or is not loaded.
                        // Everything else is queued for the blended passes.
                        if (runtimeAlpha == 1f && currentParts.Alpha == 1f && (!currentParts.TexturedHasAlpha || currentParts.TexturedOnlyAlphaTest || !currentParts.TextureLoaded))
                        {
                            //ALPHA BLEND PASS DOES NOT RUN
                            //feed it into normal pipeline

                            RenderPart(materialManager, currentParts, 1f, runtimeAlpha, dxDevice, effect,
                                bShowTextures & bHoldLock, bShowMaterials, false/*alpha test = opaque part*/,
                                ref bForceCommit);
                        }
                        else
                        {
                            //ALPHA BLEND PASS NEEDED
                            //render in alpha channel, buffered

                            AlphaBlendParam parameters;
                            // Parts are grouped by the raster's buffer id. The first part creates
                            // the group and supplies its buffers.
                            if(!_dicPartsWithAlpha.TryGetValue(raster.BufferId, out parameters))
                            {
                                parameters = new AlphaBlendParam(currentParts);
                                _dicPartsWithAlpha.Add(raster.BufferId, parameters);
                            }
                            else
                            {
                                parameters.AddPart(currentParts);
                            }
                        }

                    }
                }
            }
            finally
            {
                if (bHoldLock) raster.ReleaseTextureLock();
            }
            // This is reached after every raster that got past the early checks, even one whose
            // part list was null.
            _recentlyRenderedSomething.SetHasRenderedSomething();
        }

        /// <param name="alpha">Alpha value of the part or model</param>
        /// <param name="runtimeAlphaBlend">Additional runtime alpha blending param</param>
        /// <param name="bAlphablendingPass">true if this is the second renderpass for alpha blended parts</param>
        private void RenderPart(MaterialManager materialManager, GeometryPart part, float alpha, float runtimeAlphaBlend, GraphicsDevice dxDevice, Effect effect, bool bShowTextures, bool bShowMaterials, bool bAlphablendingPass, ref bool bForceEffectCommit)  //bShowTextures = Textured2, bShowMaterials = Colored2
        {
            // Parts with no vertices are skipped entirely.
            if (part.NumVertices > 0)
            {
                Texture texToUse = null;
                object checkedOutLock = null;
                try
                {
                    if (bShowTextures)
                    {
                        // Returns a lock token and the texture. A null token means the texture
                        // could not be checked out.
                        checkedOutLock = part.TryGetLockedTexture(out texToUse, GeometryPart.LockReason.Rendering); //not default because TryGet</Load> can take abit time
                        if (part.TextureLoaded && checkedOutLock == null && texToUse == null) //busy loading the texture
                        {
                            GeometryPart.LockReason reason = part.LockedReason;
                            // If the texture is loaded but held for a mip level or an undefined
                            // reason, the check-out is retried up to ten times with short spin
                            // waits before the part is drawn without it.
                            if (reason == GeometryPart.LockReason.MIP1 || reason == GeometryPart.LockReason.MIP2 || reason == GeometryPart.LockReason.Undefined)
                            {
                                int iSpinWaits = 10;
                                while (iSpinWaits-- > 0)
                                {
                                    System.Threading.Thread.SpinWait(2);
                                    checkedOutLock = part.TryGetLockedTexture(out texToUse, GeometryPart.LockReason.Rendering);
                                    if (checkedOutLock != null) break;
                                }
                            }
                        }
                        // A texture disposed in the meantime is treated as missing.
                        if (texToUse != null && texToUse.IsDisposed)
                        {
                            texToUse = null;
                        }
                        if (part.Textured && part.TexturedHasAlpha && part.Alpha == 1f && texToUse == null)
                        {
                            return; //block is busy loading or thegeometry just needs transparency
                        }
                    }

                    bool isWithTexture = texToUse != null;

                    // The incoming force flag is merged in and then cleared through ref. Only the
                    // first part drawn after a view change forces the commit.
                    bool bForceEffectCommit2 = effect.SetUseTextureUseMaterial(isWithTexture)
                                | bForceEffectCommit; //returns true = needs commit
                    if (bForceEffectCommit) bForceEffectCommit = false;

                    // Segments and terrain use different light colours, and these are rewritten
                    // only when the part kind differs from the last one drawn.
                    if (part.Parent is Segment)
                    {
                        if (!_bRenderedSegment)
                        {
                            effect.AmbientLightColor = _runtime.EnvironmentManager.CurrentEnvironment.AmbientLightColor;
                            effect.DirectionalLightDiffuseColor = _runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightDiffuseColor;
                            effect.HeadLightDiffuseColor = _runtime.CameraLightEnabled ? _runtime._colHeadLight : Color.Black;
                            _bRenderedSegment = true;
                            bForceEffectCommit2 = true; //something always changes
                        }
                    }
                    else if (_bRenderedSegment)
                    {
                        effect.AmbientLightColor = _runtime.EnvironmentManager.CurrentEnvironment.AmbientLightColorTerrain;
                        Color dirDiffuse = _runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightDiffuseColorTerrain;
                        // if the camera light is enabled, make the terrain brighter... but a bit less influenced than the buildings
                        if (_runtime.CameraLightEnabled)  // some hardcoded value
                        {
                            // The head light adds a third of each channel, capped at 255. For
                            // example, a diffuse red of 200 with head light red 150 gives 250,
                            // while 230 with 270 would give 320 and is capped at 255.
                            dirDiffuse.R = (byte)Math.Min(255, dirDiffuse.R + _runtime._colHeadLight.R / 3);
                            dirDiffuse.G = (byte)Math.Min(255, dirDiffuse.G + _runtime._colHeadLight.G / 3);
                            dirDiffuse.B = (byte)Math.Min(255, dirDiffuse.B + _runtime._colHeadLight.B / 3);
                        }
                        effect.HeadLightDiffuseColor = Color.Black;
                        effect.DirectionalLightDiffuseColor = dirDiffuse;
                        _bRenderedSegment = false;
                        bForceEffectCommit2 = true; //something always changes
                    }

                    //SET ALPHA AND MATERIAL
                    if (bShowMaterials)
                    {
                        // The part's own material is used only for untextured parts. Textured
                        // parts and material-off drawing use NoMaterialIndex, which still applies
                        // the alpha.
                        if (!isWithTexture)
                        {
                            bForceEffectCommit2 |= materialManager.SetDeviceMaterial(part.MaterialIndex, alpha, runtimeAlphaBlend, effect);
                        }
                        else
                        {
                            //model show textures so use default material
                            //material will be unset after the loop
                            //using material color for untextured raster 
                            bForceEffectCommit2 |= materialManager.SetDeviceMaterial(GeometryPart.NoMaterialIndex, alpha, runtimeAlphaBlend, effect);
                        }
                    }
                    else
                    {
                        //don't want material (only textures)
                        bForceEffectCommit2 |= materialManager.SetDeviceMaterial(GeometryPart.NoMaterialIndex, alpha, runtimeAlphaBlend, effect);
                    }

                    // All effect changes for this part are committed at once.
                    if (bForceEffectCommit2) effect.CommitChanges();

                    //using DummyLock as fallback: lock(variable) not allowed with a null value
                    lock (texToUse ?? _dummyLock)
                    {
                        // The texture object is held as a monitor while it is checked, bound and
                        // drawn. A part without a texture uses the shared dummy object, because
                        // lock cannot take null.
                        if (texToUse != null && texToUse.IsDisposed)
                        {
                            return;
                        }
                        // The texture is bound only when it differs from the last one bound. When
                        // it is the same and textures are off or it is null, the slot is cleared
                        // instead.
                        if (texToUse != _texLastLocked)
                        {
                            _texLastLocked = texToUse;
                            dxDevice.Textures[0] = texToUse;
                        }
                        else if (!bShowTextures || texToUse == null)
                        {
                            //reset if there is no need to change the current texture or the currect texture is null
                            if (dxDevice.Textures[0] != null) dxDevice.Textures[0] = null;
                        }
                        if (texToUse != null && texToUse.IsDisposed) // bugfix (the texture is disposed after the first if statement), not so nice workaround, but safe
                        {
                            return;
                        }

                        //DRAW
                        dxDevice.DrawIndexedPrimitives(
                            part.PrimitiveType, 0, part.MinIndex, part.NumVertices, part.StartIndex, part.FaceCount);
                    }
                }
                catch (InvalidOperationException) // because of disable - just throw it on
                {
                    throw;
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    // A texture checked out above is always handed back, including on the early
                    // returns.
                    if (checkedOutLock != null) part.ReleaseTextureLock(checkedOutLock);
                }
            }
        }
    }
}
