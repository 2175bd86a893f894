/*
 * Maps world positions to the city model's block, segment, tile and grid raster indices and back,
 * keeps the table of known blocks, and owns the loader and collision manager that work on them. No
 * index takes the value 0. Positive cells count from 1 upward from the origin and negative cells
 * count from -1 downward, so each conversion strips the sign, works on the magnitude and then
 * restores the sign. The constructor derives sizes and per-URL index bounds from the model and
 * registers the blocks of each model part through ProcessBlockReady. Only after that does it
 * create ModelLoader and CollisionManager, which receive this instance. ProcessBlockReady also
 * grows the merged model footprint and serves callers waiting on BlockReady for the indices it
 * handled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using log4net;
using Microsoft.Xna.Framework.Graphics;
using static Map3d.Tools;
using NetTopologySuite.Simplify;
using Shared;
using Shared.CCF3;
using Shared.CCF3.Rastering;
using Shared.Classes;
using Shared.Interfaces;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Collision;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Streaming;

namespace MelnoNo.BasicRuntime.Loader
{
    /// <summary>
    /// When Location.UpAxis is Y the ground plane is X/Z, otherwise it is X/Y. In either case the Y
    /// of a BlockIdx or raster index names the second ground axis.
    /// </summary>
    internal class BlockManager : IBlockManager
    {
        public float SegmentDimension { get; private set; }

        /// <summary>
        /// Half the diagonal of a square segment, sqrt(2·(SegmentDimension/2)²), set once in the
        /// constructor.
        /// </summary>
        internal float SegmentRadius { get; private set; }

        public float TileDimension { get; private set; }

        /// <summary>
        /// Half the diagonal of a square tile, computed like SegmentRadius.
        /// </summary>
        internal float TileRadius { get; private set; }

        /// <summary>
        /// Set equal to BlockDimension in the constructor, so grid cells coincide with blocks.
        /// </summary>
        public float GridDimension { get; private set; }

        internal float GridRadius { get; private set; }

        /// <summary>
        /// Half the diagonal of a block. With BlockDimension 100 this is sqrt(2·50·50) ≈ 70.71.
        /// </summary>
        internal float BlockRadius { get; private set; }

        /// <summary>
        /// Half the block edge, used as the intermediate value for BlockRadius.
        /// </summary>
        internal float BlockLength2 { get; private set; }

        public float BlockDimension { get; private set; }

        public int SegmentsPerBlock { get; private set; }

        public int TilesPerBlock { get; private set; }

        /// <summary>
        /// The model's block index bounds are read on each access from the compact city model given
        /// to the constructor.
        /// </summary>
        public int BlocksMaxX
        {
            get { return _cityModel.BlocksMaxX; }
        }

        public int BlocksMinX
        {
            get { return _cityModel.BlocksMinX; }
        }

        public int BlocksMaxZ
        {
            get { return _cityModel.BlocksMaxZ; }
        }

        public int BlocksMinZ
        {
            get { return _cityModel.BlocksMinZ; }
        }

        /// <summary>
        /// Geometry of the blocks the loader currently holds. The lookups in this class lock this
        /// dictionary before reading it.
        /// </summary>
        internal IDictionary<BlockIdx, BlockGeometry> BlocksLoaded
        {
            get { return this.ModelLoader.LoadedBlocksByIndex; }
        }

        private readonly CCF.CityModel _model;
        private readonly ICompactCityModel _cityModel;

        /// <summary>
        /// Every registered block by index, whether loaded or not. ProcessBlockReady replaces the
        /// whole dictionary instead of changing it in place.
        /// </summary>
        internal Dictionary<BlockIdx, IBlock> Blocks { get; private set; }

        internal ModelLoader ModelLoader { get; private set; }

        private readonly StreamingManager _streamingManager;
        /// <summary>
        /// Per-URL bounds of the global segment indices, built from the block bounds of that URL's
        /// model part. IsSegmentIndexValid reads them.
        /// </summary>
        internal readonly Dictionary<ModelUrl, RasterIndexBoundary> _dicSegmentIndexBoundaries;
        /// <summary>
        /// Per-URL bounds of the global tile indices, built the same way with TilesPerBlock.
        /// </summary>
        internal readonly Dictionary<ModelUrl, RasterIndexBoundary> _dicTileIndexBoundaries;
        /// <summary>
        /// Grid bounds over the whole model with raster size 1, so they equal the model's block
        /// bounds.
        /// </summary>
        internal readonly RasterIndexBoundary _GridIndexBoundary;

        /// <summary>
        /// Pending BLOCK_READY requests keyed by block index. ProcessBlockReady triggers them for
        /// the blocks it registers.
        /// </summary>
        internal readonly KeyEventTagHandler<BlockIdx, object> BlockReady;

        /// <summary>
        /// Merged and simplified ground footprint of the registered blocks in geo coordinates. It
        /// stays null until a block with a valid height range arrives.
        /// </summary>
        internal IGeometry _ModelBoundary;
        /// <summary>
        /// The area around the footprint: a buffered envelope with the footprint cut out.
        /// </summary>
        internal IGeometry _ModelBoundaryHole;

        internal CollisionManager CollisionManager { get; private set; }

        /// <summary>
        /// The order of steps matters. Each URL in streaming.URLs must be a key of model._dicDCCMs,
        /// or the lookup below throws. Blocks must exist before ProcessBlockReady copies it.
        /// ModelLoader and CollisionManager come last, so they receive this instance with its
        /// blocks already registered.
        /// </summary>
        internal BlockManager(CityModel model, ICompactCityModel cityModel, BasicRuntime runtime, GraphicsDevice dxDevice, Camera camera, StreamingManager streaming)
        {
            _model = model;
            _cityModel = cityModel;
            this._streamingManager = streaming;
            this.BlockReady = new KeyEventTagHandler<BlockIdx, object>();

            SegmentDimension = model.SegmentDimension;
            TileDimension = model.TileDimension;
            BlockDimension = (float)model.BlockDimension;
            SegmentsPerBlock = model.SegmentsPerBlock;
            TilesPerBlock = model.TilesPerBlock;

            this._dicSegmentIndexBoundaries = new Dictionary<ModelUrl, RasterIndexBoundary>(streaming.URLsCount);
            this._dicTileIndexBoundaries = new Dictionary<ModelUrl, RasterIndexBoundary>(streaming.URLsCount);

            foreach (ModelUrl modelUrl in streaming.URLs)
            {
                ICompactCityModel cityModelPart = model._dicDCCMs[modelUrl];

                RasterIndexBoundary idxSegment = new RasterIndexBoundary(cityModelPart.BlocksMaxX, cityModelPart.BlocksMinX, cityModelPart.BlocksMaxZ, cityModelPart.BlocksMinZ, model.SegmentsPerBlock);
                this._dicSegmentIndexBoundaries.Add(modelUrl, idxSegment);

                RasterIndexBoundary idxTile = new RasterIndexBoundary(cityModelPart.BlocksMaxX, cityModelPart.BlocksMinX, cityModelPart.BlocksMaxZ, cityModelPart.BlocksMinZ, model.TilesPerBlock);
                this._dicTileIndexBoundaries.Add(modelUrl, idxTile);
            }

            // Each radius is half the diagonal of a square cell, sqrt(2·(d/2)²). For d = 100 this
            // gives about 70.71.
            BlockLength2 = BlockDimension / 2;
            BlockRadius = (float)Math.Sqrt(2 * BlockLength2 * BlockLength2);

            float SegmentLength2 = SegmentDimension / 2;
            SegmentRadius = (float)Math.Sqrt(2 * SegmentLength2 * SegmentLength2);

            float TileLength2 = TileDimension / 2;
            TileRadius = (float)Math.Sqrt(2 * TileLength2 * TileLength2);

            // The grid reuses the block size, and its index bounds use raster size 1.
            GridDimension = BlockDimension;
            GridRadius = BlockRadius;
            this._GridIndexBoundary = new RasterIndexBoundary(BlocksMaxX, BlocksMinX, BlocksMaxZ, BlocksMinZ, 1);

            Blocks = new Dictionary<BlockIdx, IBlock>();

            foreach (KeyValuePair<ModelUrl, ICompactCityModel> kvp in model._dicDCCMs)
            {
                ModelUrl url = kvp.Key;
                ICompactCityModel ccmPart = kvp.Value;

                // Only these two part types provide a Blocks enumeration here. A part of any other
                // type adds no blocks.
                if (ccmPart is CompactCityModel)
                    ProcessBlockReady(((CompactCityModel)ccmPart).Blocks, url);
                else if (ccmPart is Shared.XML.CompactCityModel)
                    ProcessBlockReady(((Shared.XML.CompactCityModel)ccmPart).Blocks, url);
            }

            // The loader gets this manager and the streaming manager; the collision manager needs
            // the loader, so it is created after it.
            ModelLoader = new ModelLoader(dxDevice, runtime, model, camera, this, this._streamingManager);
            CollisionManager = new CollisionManager(this, ModelLoader);
        }

        /// <summary>
        /// Releases the loader before the collision manager and nulls each reference. A second call
        /// does nothing, and later ProcessRaster, OnLostDevice and OnResetDevice calls become
        /// no-ops.
        /// </summary>
        internal void Dispose()
        {
            if (ModelLoader != null)
            {
                ModelLoader.Dispose();
                ModelLoader = null;
            }
            if (CollisionManager != null)
            {
                CollisionManager.Dispose();
                CollisionManager = null;
            }
            if (Blocks != null)
                Blocks = null;
        }

        /// <summary>
        /// Forwards to the loader and does nothing once Dispose has run.
        /// </summary>
        internal void ProcessRaster(bool bForceRasterProcessing)
        {
            if (ModelLoader != null)
                ModelLoader.ProcessRaster(bForceRasterProcessing);
        }

        /// <summary>
        /// Stops loading while the graphics device is lost. OnResetDevice starts it again.
        /// </summary>
        internal void OnLostDevice()
        {
            if (ModelLoader != null)
                ModelLoader.StopLoading();
        }

        internal void OnResetDevice()
        {
            if (ModelLoader != null)
                ModelLoader.StartLoading();
        }

        /// <summary>
        /// Registers the blocks of one model part. It builds a box per block, grows the model
        /// footprint, swaps in the new block table and then serves pending BLOCK_READY requests for
        /// these indices. A null enumeration is ignored. The enumeration is walked twice, so it
        /// must yield the same items both times.
        /// </summary>
        internal void ProcessBlockReady(System.Collections.IEnumerable blocks, ModelUrl url)
        {
            if (blocks == null)
                return;

            // Works on a copy that is assigned to Blocks at the end, so a reader of Blocks sees
            // either the old table or the complete new one.
            Dictionary<BlockIdx, IBlock> blockDic = new Dictionary<BlockIdx, IBlock>(this.Blocks);

            List<IGeometry> polygons = new List<IGeometry>();

            foreach (ICompactCityModelBlock block in blocks)
            {
                // The new entry holds only this URL. An entry already present for the same index
                // is replaced further down, not merged.
                IModelBlock currentBlock = new IModelBlock();
                if(url!=null)
                    currentBlock.Urls.Add(url);
                
                currentBlock.BlockIdx = new BlockIdx(block.IndexX, block.IndexY);
                // Sets the block's ground extent. The full-float vertical placeholder is then
                // overwritten with the model block's own height range.
                GetBlockRegionInOriginalCoordinatesystem(currentBlock.BlockIdx, currentBlock);

                if (Location.UpAxis == CoordinateSystemAxis.Y)
                {
                    currentBlock.LowerLeft = new SlimMath.Vector3(currentBlock.LowerLeft.X, block.BlockMinY, currentBlock.LowerLeft.Z);
                    currentBlock.UpperRight = new SlimMath.Vector3(currentBlock.UpperRight.X, block.BlockMaxY, currentBlock.UpperRight.Z);
                }
                else
                {
                    currentBlock.LowerLeft = new SlimMath.Vector3(currentBlock.LowerLeft.X, currentBlock.LowerLeft.Y, block.BlockMinY);
                    currentBlock.UpperRight = new SlimMath.Vector3(currentBlock.UpperRight.X, currentBlock.UpperRight.Y, block.BlockMaxY);
                }


                // BlockMinY at float.MaxValue or BlockMaxY at float.MinValue marks a block with no
                // height range. Such a block is still stored but adds no footprint. A block
                // already known from an earlier call, or from earlier in this loop, adds no
                // footprint either.
                if (block.BlockMinY != float.MaxValue && block.BlockMaxY != float.MinValue)
                    if (!Blocks.ContainsKey(currentBlock.BlockIdx) && !blockDic.ContainsKey(currentBlock.BlockIdx))
                    {
                        // The corners are converted to geo coordinates and rounded to whole units
                        // before the 2D rectangle is formed.
                        GeoVector3 ll = new Location(currentBlock.LowerLeft).Geo;
                        GeoVector3 ur = new Location(currentBlock.UpperRight).Geo;
                        polygons.Add(Map3d.Tools.Geometry.GetPolygon2D((IVertex)new GeoVector3(Math.Round(ll.X), Math.Round(ll.Y), Math.Round(ll.Z)), (IVertex)new GeoVector3(Math.Round(ur.X), Math.Round(ur.Y), Math.Round(ur.Z))));
                    }

                // Stored whatever the height check gave. A later block with the same index in this
                // enumeration overwrites this one.
                blockDic[currentBlock.BlockIdx] = currentBlock;

            }

            
            try
            {
                // The existing boundary goes first, so the union grows it instead of replacing it.
                if (polygons.Count > 0)
                {
                    if(this._ModelBoundary!=null)
                        polygons.Insert(0, this._ModelBoundary);
                    IGeometry geo = Map3d.Tools.Geometry.UnionRobust((IEnumerable<IGeometry>)polygons, Map3d.Tools.Geometry.Fixed3);

                    if (geo != null)
                        if (!geo.IsEmpty)
                        {
                            // The first pass uses the simplifier's default tolerance. If the
                            // result still has more than 200 coordinates, the raw union is
                            // simplified again with tolerance t²/sqrt(2t²) = t/√2, where t is
                            // BlockDimension. With BlockDimension 100 that is about 70.71.
                            IGeometry resultGeo = new DouglasPeuckerSimplifier(geo).GetResultGeometry();

                            if (resultGeo.Coordinates.Length > 200)
                            {
                                DouglasPeuckerSimplifier simplifier = new DouglasPeuckerSimplifier(geo);
                                float tolerate = BlockDimension;
                                simplifier.DistanceTolerance = ((tolerate * tolerate) / Math.Sqrt(2 * (tolerate*tolerate)));
                                resultGeo = simplifier.GetResultGeometry();
                            }

                            if (resultGeo != null)
                                if (!resultGeo.IsEmpty)
                                {
                                    this._ModelBoundary = resultGeo;
                                    Envelope env = this._ModelBoundary.EnvelopeInternal;
                                    // The envelope is buffered by 10000 units, or by its width or
                                    // height if that is larger, and the footprint is then cut out.
                                    // For example, a 30000 by 500 envelope is buffered by 30000.
                                    IGeometry hole = this._ModelBoundary.Envelope.Buffer(Math.Max(10000, Math.Max(env.Width, env.Height))); 
                                    this._ModelBoundaryHole = hole.Difference(resultGeo);
                                    // Listeners get the boundary and the hole as a pair, and only
                                    // when a non-empty result was produced.
                                    this._model._runtime.FireModelBoundaryChangedEvent(new Pair<IGeometry>(this._ModelBoundary, this._ModelBoundaryHole));
                                }
                        }
                }
            }
            catch (Exception ex)
            {
                // A geometry failure breaks into an attached debugger and is logged. The block
                // table is still updated below.
                if (Debugger.IsAttached)
                    Debugger.Break();
                LogManager.GetLogger(GetType()).Error(ex);
            }

            // The new table is in place before the camera's InitStartPos is called, which happens
            // once per call of this method.
            Blocks = blockDic;
            MelnoNo.BasicRuntime.BasicRuntime.Instance.Camera.InitStartPos();

            // The second pass is skipped when no BLOCK_READY request is pending. Inside the loop
            // it stops as soon as the last request has been served.
            if (BlockReady.Count > 0)
            {
                foreach (ICompactCityModelBlock block in blocks)
                {
                    BlockIdx idx = new BlockIdx(block.IndexX, block.IndexY);

                    // ignore if result = false, CCMs of other block indicies may get the result true
                    BlockReady.TryCall(this, idx, true);

                    if (BlockReady.Count == 0) //All BLOCK_READY requests are handled
                        return;
                }
            }
        }

        /// <summary>
        /// Index 0 does not exist on either axis and is rejected. A valid index with no registered
        /// block returns null.
        /// </summary>
        public IBlock GetBlock(BlockIdx blockIdx)
        {
            if (blockIdx.X == 0 || blockIdx.Y == 0)
                throw new ArgumentException("x and z must be != 0");

            IBlock block;
            Blocks.TryGetValue(blockIdx, out block);
            return block;
        }


        /// <summary>
        /// Uses the stored box when the block is known. Otherwise it computes the block's ground
        /// extent with an unbounded vertical range. Unlike GetBlock, this does not reject index 0;
        /// it yields the same extent as block 1.
        /// </summary>
        public IModelBox GetBlockBox(BlockIdx blockIdx)
        {
            IBlock block;
            if (Blocks.TryGetValue(blockIdx, out block))
                return block.Box;

            IModelBox currentBlock = new IModelBlock();
            GetBlockRegionInOriginalCoordinatesystem(blockIdx, currentBlock);
            return currentBlock;
        }

        /// <summary>
        /// Returns null when the block's geometry is not loaded. Otherwise it returns the tile
        /// enumerations that BlockGeometry gives for the model's current EnabledVariants flags.
        /// </summary>
        internal List<IEnumerable> GetSelectedVariantTilesFromBlock(BlockIdx idx)
        {
            BlockGeometry blockGeo;
            // Only the lookup runs under the lock. The BlockGeometry found is used after the lock
            // is released.
            lock (ModelLoader.LoadedBlocksByIndex)
                ModelLoader.LoadedBlocksByIndex.TryGetValue(idx, out blockGeo);

            if (blockGeo != null)
            {
                bool[] enabledVariant = _model.EnabledVariants;
                return blockGeo.GetTilesEnumerableEnumerable(enabledVariant);
            }

            return null;
        }

        /// <summary>
        /// Same as the tile version, but for segments.
        /// </summary>
        internal List<IEnumerable> GetSelectedVariantSegmentsFromBlock(BlockIdx idx)
        {
            BlockGeometry blockGeo;
            lock (ModelLoader.LoadedBlocksByIndex)
                ModelLoader.LoadedBlocksByIndex.TryGetValue(idx, out blockGeo);

            if (blockGeo != null)
            {
                bool[] enabledVariant = _model.EnabledVariants;
                return blockGeo.GetSegmentsEnumerableEnumerable(enabledVariant);
            }

            return null;
        }


        /// <summary>
        /// Splits the global index into block and local parts and continues with the block-based
        /// overload. The result is null if that block is not loaded.
        /// </summary>
        internal Segment GetSegment(int iVariant, GlobalSegmentIdx globalSegmentIdx, ModelUrl url)
        {
            if (globalSegmentIdx.X == 0 || globalSegmentIdx.Y == 0)
                throw new ArgumentException("CCF does not define Segmentindex 0. Just skip 0");

            BlockSegmentIdx blockSegmentIdx = GetBlockSegmentIdx(globalSegmentIdx);
            return GetSegment(iVariant, blockSegmentIdx, url);
        }

        /// <summary>
        /// Looks up the loaded block under the lock and asks it for the segment at the local index.
        /// The result is null if the block is not loaded.
        /// </summary>
        internal Segment GetSegment(int iVariant, BlockSegmentIdx blockSegmentIdx, ModelUrl url)
        {
            BlockGeometry blockGeo;
            lock (ModelLoader.LoadedBlocksByIndex)
                ModelLoader.LoadedBlocksByIndex.TryGetValue(blockSegmentIdx.Block, out blockGeo);

            if (blockGeo != null)
                return blockGeo.GetSegment(iVariant, blockSegmentIdx.LocalIdx, url);

            return null;
        }

        /// <summary>
        /// Same path as GetSegment, using tile indices and TilesPerBlock.
        /// </summary>
        internal TINTile GetTINTile(int iVariant, GlobalTileIdx globalTileIdx, ModelUrl url)
        {
            if (globalTileIdx.X == 0 || globalTileIdx.Y == 0)
                throw new ArgumentException("CCF does not define Tileindex 0. Just skip 0");

            BlockTileIdx blockTileIdx = GetBlockTileIdx(globalTileIdx);
            return GetTINTile(iVariant, blockTileIdx, url);
        }

        internal TINTile GetTINTile(int iVariant, BlockTileIdx blockTileIdx, ModelUrl url)
        {
            BlockGeometry blockGeo;
            lock (ModelLoader.LoadedBlocksByIndex)
                ModelLoader.LoadedBlocksByIndex.TryGetValue(blockTileIdx.Block, out blockGeo);

            if (blockGeo != null)
                return blockGeo.GetTINTile(iVariant, blockTileIdx.LocalIdx, url);

            return null;
        }

        /// <summary>
        /// Builds the key from the CCM index that CCMRasteringHelper gives the block, prefixed with
        /// "model_".
        /// </summary>
        internal static string GetCcmHeapKey(BlockIdx blockIdx)
        {
            return "model_" + CCMRasteringHelper.GetCCMIdx(blockIdx).ToString();
        }

        /// <summary>
        /// Each axis is split on its own by GetBlockAndRasterFromGlobal. For example, with 4
        /// segments per block, global (7, -7) becomes block (2, -2) with local (2, 1).
        /// </summary>
        public BlockSegmentIdx GetBlockSegmentIdx(GlobalSegmentIdx globalSegmentIdx)
        {
            int iBlockX, iLocalX, iBlockY, iLocalY;
            GetBlockAndRasterFromGlobal(SegmentsPerBlock, globalSegmentIdx.X, out iBlockX, out iLocalX);
            GetBlockAndRasterFromGlobal(SegmentsPerBlock, globalSegmentIdx.Y, out iBlockY, out iLocalY);
            return new BlockSegmentIdx(new BlockIdx(iBlockX, iBlockY), new LocalSegmentIdx(iLocalX, iLocalY));
        }

        /// <summary>
        /// Same split as GetBlockSegmentIdx, with TilesPerBlock as the block size.
        /// </summary>
        public BlockTileIdx GetBlockTileIdx(GlobalTileIdx globalTileIdx)
        {
            int iBlockX, iLocalX, iBlockY, iLocalY;
            GetBlockAndRasterFromGlobal(TilesPerBlock, globalTileIdx.X, out iBlockX, out iLocalX);
            GetBlockAndRasterFromGlobal(TilesPerBlock, globalTileIdx.Y, out iBlockY, out iLocalY);
            return new BlockTileIdx(new BlockIdx(iBlockX, iBlockY), new LocalTileIdx(iLocalX, iLocalY));
        }

        /// <summary>
        /// Each ground coordinate first becomes a global segment index, which is then split into
        /// block and local parts. The second ground axis is Z when Y is up, otherwise Y.
        /// </summary>
        internal BlockSegmentIdx GetBlockSegmentIdx(SlimMath.Vector3 vec)
        {
            int iBlockX, iLocalX, iBlockY, iLocalY;
            int iGlobalX = GetGlobalSegmentFromPos(vec.X);
            GetBlockAndRasterFromGlobal(SegmentsPerBlock, iGlobalX, out iBlockX, out iLocalX);

            int iGlobalY;
            if (Location.UpAxis == CoordinateSystemAxis.Y)
                iGlobalY = GetGlobalSegmentFromPos(vec.Z);
            else
                iGlobalY = GetGlobalSegmentFromPos(vec.Y);

            GetBlockAndRasterFromGlobal(SegmentsPerBlock, iGlobalY, out iBlockY, out iLocalY);
            return new BlockSegmentIdx(new BlockIdx(iBlockX, iBlockY), iLocalX, iLocalY);
        }

        /// <summary>
        /// Same path as the segment version, using TileDimension and TilesPerBlock.
        /// </summary>
        internal BlockTileIdx GetBlockTileIdx(SlimMath.Vector3 vec)
        {
            int iBlockX, iLocalX, iBlockY, iLocalY;
            int iGlobalX = GetGlobalTileFromPos(vec.X);
            GetBlockAndRasterFromGlobal(TilesPerBlock, iGlobalX, out iBlockX, out iLocalX);

            int iGlobalY;
            if (Location.UpAxis == CoordinateSystemAxis.Y)
                iGlobalY = GetGlobalTileFromPos(vec.Z);
            else
                iGlobalY = GetGlobalTileFromPos(vec.Y);

            GetBlockAndRasterFromGlobal(TilesPerBlock, iGlobalY, out iBlockY, out iLocalY);
            return new BlockTileIdx(new BlockIdx(iBlockX, iBlockY), iLocalX, iLocalY);
        }

        /// <summary>
        /// For example, with BlockDimension 100, X = 250 gives block 3 and X = -0.5 gives block -1.
        /// Position 0 falls in block 1.
        /// </summary>
        internal BlockIdx GetBlockIdx(SlimMath.Vector3 vec)
        {
            int iBlockX = GetBlockFromPos(vec.X);

            int iBlockY;
            if (Location.UpAxis == CoordinateSystemAxis.Y)
                iBlockY = GetBlockFromPos(vec.Z);
            else
                iBlockY = GetBlockFromPos(vec.Y);

            return new BlockIdx(iBlockX, iBlockY);
        }


        /// <summary>
        /// Inverse of GetBlockSegmentIdx. With 4 segments per block, block -2 with local 1 maps
        /// back to global -7.
        /// </summary>
        public GlobalSegmentIdx GetGlobalSegmentIdx(BlockSegmentIdx blockSegmentIdx)
        {
            int iX = GetGlobalSegmentIdx(SegmentsPerBlock, (int)blockSegmentIdx.Block.X, blockSegmentIdx.X);
            int iY = GetGlobalSegmentIdx(SegmentsPerBlock, (int)blockSegmentIdx.Block.Y, blockSegmentIdx.Y);
            return new GlobalSegmentIdx(iX, iY);
        }

        /// <summary>
        /// Tiles use the segment conversion helper, with TilesPerBlock as the block size.
        /// </summary>
        public GlobalTileIdx GetGlobalTileIdx(BlockTileIdx blockSegmentIdx)
        {
            int iX = GetGlobalSegmentIdx(TilesPerBlock, (int)blockSegmentIdx.Block.X, blockSegmentIdx.X);
            int iY = GetGlobalSegmentIdx(TilesPerBlock, (int)blockSegmentIdx.Block.Y, blockSegmentIdx.Y);
            return new GlobalTileIdx(iX, iY);
        }

        /// <summary>
        /// Converts each ground coordinate with GetGlobalSegmentFromPos; the height coordinate is
        /// ignored.
        /// </summary>
        internal GlobalSegmentIdx GetGlobalSegmentIdx(SlimMath.Vector3 vecPos)
        {
            int iX = GetGlobalSegmentFromPos(vecPos.X);

            int iY;
            if (Location.UpAxis == CoordinateSystemAxis.Y)
                iY = GetGlobalSegmentFromPos(vecPos.Z);
            else
                iY = GetGlobalSegmentFromPos(vecPos.Y);

            return new GlobalSegmentIdx(iX, iY);
        }

        internal GlobalTileIdx GetGlobalTileIdx(SlimMath.Vector3 vecPos)
        {
            int iX = GetGlobalTileFromPos(vecPos.X);

            int iY;
            if (Location.UpAxis == CoordinateSystemAxis.Y)
                iY = GetGlobalTileFromPos(vecPos.Z);
            else
                iY = GetGlobalTileFromPos(vecPos.Y);

            return new GlobalTileIdx(iX, iY);
        }

        /// <summary>
        /// The 2D vector is taken as ground coordinates and placed on the matching axes. The height
        /// component is 0 and does not affect the result.
        /// </summary>
        internal GlobalSegmentIdx GetGlobalSegmentIdx(SlimMath.Vector2 vecPos)
        {
            if (Location.UpAxis == CoordinateSystemAxis.Y)
                return GetGlobalSegmentIdx(new SlimMath.Vector3(vecPos.X, 0, vecPos.Y));
            else
                return GetGlobalSegmentIdx(new SlimMath.Vector3(vecPos.X, vecPos.Y, 0));
        }

        /// <summary>
        /// Like the segment overload, the 2D vector is placed on the ground axes for the current up
        /// axis.
        /// </summary>
        internal GlobalGridIdx GetGridIdx(SlimMath.Vector2 vecPos, int iVariant)
        {
            if (Location.UpAxis == CoordinateSystemAxis.Y)
                return GetGridIdx(new SlimMath.Vector3(vecPos.X, 0, vecPos.Y), iVariant);
            else
                return GetGridIdx(new SlimMath.Vector3(vecPos.X, vecPos.Y, 0), iVariant);
        }

        /// <summary>
        /// Grid cells are BlockDimension wide, so the X and Y values equal the block index of the
        /// position. The variant is passed through unchanged.
        /// </summary>
        internal GlobalGridIdx GetGridIdx(SlimMath.Vector3 vecPos, int iVariant)
        {
            int iX = GetGlobalGridFromPos(vecPos.X);

            int iY;
            if (Location.UpAxis == CoordinateSystemAxis.Y)
                iY = GetGlobalGridFromPos(vecPos.Z);
            else
                iY = GetGlobalGridFromPos(vecPos.Y);

            return new GlobalGridIdx(iX, iY, iVariant);
        }


        /// <summary>
        /// The ground extent comes from GetBlockRegionHelper. The vertical range spans the model's
        /// whole bounding box, not the block's own heights.
        /// </summary>
        internal void GetRegion(BlockIdx blockIdx, out SlimMath.Vector3 min, out SlimMath.Vector3 max)
        {
            if (Location.UpAxis == CoordinateSystemAxis.Y)
            {
                min.X = GetBlockRegionHelper(blockIdx.X);
                min.Y = _model.BoundingBox.LeftLowerBack.ModelY;
                min.Z = GetBlockRegionHelper(blockIdx.Y);
                max.X = min.X + BlockDimension;
                max.Y = _model.BoundingBox.LeftUpperBack.ModelY;
                max.Z = min.Z + BlockDimension;
            }
            else
            {
                min.X = GetBlockRegionHelper(blockIdx.X);
                min.Y = GetBlockRegionHelper(blockIdx.Y);
                min.Z = _model.BoundingBox.LeftLowerBack.ModelZ;
                max.X = min.X + BlockDimension;
                max.Y = min.Y + BlockDimension;
                max.Z = _model.BoundingBox.LeftUpperBack.ModelZ;
            }
        }

        /// <summary>
        /// Gives the tile's ground extent with the full float range as height. For example,
        /// TileDimension 10 and X index -2 give min.X -20 and max.X -10.
        /// </summary>
        internal void GetTileRegion(GlobalTileIdx idx, out SlimMath.Vector3 min, out SlimMath.Vector3 max)
        {
            if (Location.UpAxis == CoordinateSystemAxis.Y)
            {
                min.X = GetTileRegionHelper(idx.X);
                min.Y = float.MinValue;
                min.Z = GetTileRegionHelper(idx.Y);
                max.X = min.X + TileDimension;
                max.Y = float.MaxValue;
                max.Z = min.Z + TileDimension;
            }
            else
            {
                min.X = GetTileRegionHelper(idx.X);
                min.Y = GetTileRegionHelper(idx.Y);
                min.Z = float.MinValue;
                max.X = min.X + TileDimension;
                max.Y = min.Y + TileDimension;
                max.Z = float.MaxValue;
            }
        }

        /// <summary>
        /// Gives the segment's ground extent with the full float range as height. For example,
        /// SegmentDimension 10 and X index 3 give min.X 20 and max.X 30.
        /// </summary>
        internal void GetSegmentRegion(GlobalSegmentIdx idx, out SlimMath.Vector3 min, out SlimMath.Vector3 max)
        {
            if (Location.UpAxis == CoordinateSystemAxis.Y)
            {
                min.X = GetSegmentRegionHelper(idx.X);
                min.Y = float.MinValue;
                min.Z = GetSegmentRegionHelper(idx.Y);
                max.X = min.X + SegmentDimension;
                max.Y = float.MaxValue;
                max.Z = min.Z + SegmentDimension;
            }
            else
            {
                min.X = GetSegmentRegionHelper(idx.X);
                min.Y = GetSegmentRegionHelper(idx.Y);
                min.Z = float.MinValue;
                max.X = min.X + SegmentDimension;
                max.Y = min.Y + SegmentDimension;
                max.Z = float.MaxValue;
            }
        }


        /// <summary>
        /// The origin is the block of the minimum segment. The width and height are the plain
        /// differences of the two block indices; blocks 2 to 5 give 3.
        /// </summary>
        internal RectangleBlockGrid GetRectangle(GlobalSegmentIdx globalSegmentIdxMin, GlobalSegmentIdx globalSegmentIdxMax)
        {
            BlockSegmentIdx blockSegmentIdxMin = GetBlockSegmentIdx(globalSegmentIdxMin);
            BlockSegmentIdx blockSegmentIdxMax = GetBlockSegmentIdx(globalSegmentIdxMax);

            int iX = blockSegmentIdxMin.Block.X, iY = blockSegmentIdxMin.Block.Y, iBlocksX = blockSegmentIdxMax.Block.X - iX, iBlocksY = blockSegmentIdxMax.Block.Y - iY;
            return new RectangleBlockGrid(iX, iY, iBlocksX, iBlocksY);
        }


        /// <summary>
        /// Index 0 throws, and a URL not among the constructor's streaming URLs makes the
        /// dictionary lookup throw. Otherwise the result is true when both axes lie within that
        /// URL's inclusive bounds.
        /// </summary>
        internal bool IsSegmentIndexValid(GlobalSegmentIdx globalSegmentIdx, ModelUrl url)
        {
            if (globalSegmentIdx.X == 0 || globalSegmentIdx.Y == 0)
                throw new ArgumentException("Bugreport: index 0 is not valid, even worse: it's not allowed");

            RasterIndexBoundary segmentIdx = this._dicSegmentIndexBoundaries[url];

            if (globalSegmentIdx.X < segmentIdx.MinX || globalSegmentIdx.Y < segmentIdx.MinY || globalSegmentIdx.X > segmentIdx.MaxX || globalSegmentIdx.Y > segmentIdx.MaxY)
                return false;

            return true;
        }

        /// <summary>
        /// Same checks as IsSegmentIndexValid, made against the tile bounds of the URL.
        /// </summary>
        internal bool IsTileIndexValid(GlobalTileIdx globalTileIdx, ModelUrl url)
        {
            if (globalTileIdx.X == 0 || globalTileIdx.Y == 0)
                throw new ArgumentException("Bugreport: index 0 is not valid, even worse: it's not allowed");

            RasterIndexBoundary tileIdx = this._dicTileIndexBoundaries[url];

            if (globalTileIdx.X < tileIdx.MinX || globalTileIdx.Y < tileIdx.MinY || globalTileIdx.X > tileIdx.MaxX || globalTileIdx.Y > tileIdx.MaxY)
                return false;

            return true;
        }

        /// <summary>
        /// Same inclusive check against the model-wide grid bounds, with no URL involved.
        /// </summary>
        internal bool IsGridIndexValid(GlobalGridIdx globalGridIdx)
        {
            if (globalGridIdx.X == 0 || globalGridIdx.Y == 0)
                throw new ArgumentException("Bugreport: index 0 is not valid, even worse: it's not allowed");

            if (globalGridIdx.X < this._GridIndexBoundary.MinX || globalGridIdx.Y < this._GridIndexBoundary.MinY || globalGridIdx.X > this._GridIndexBoundary.MaxX || globalGridIdx.Y > this._GridIndexBoundary.MaxY)
                return false;

            return true;
        }

        /// <summary>
        /// Clamps to the model's block bounds. The second index is checked against the Z bounds
        /// because it names the second ground axis.
        /// </summary>
        internal void TrimBlockIndex(ref int iBlockX, ref int iBlockY)
        {
            if (iBlockX < BlocksMinX)
                iBlockX = BlocksMinX;

            if (iBlockY < BlocksMinZ)
                iBlockY = BlocksMinZ;

            if (iBlockX > BlocksMaxX)
                iBlockX = BlocksMaxX;

            if (iBlockY > BlocksMaxZ)
                iBlockY = BlocksMaxZ;
        }

        /// <summary>
        /// Clamps to the model-wide grid bounds, which equal the block bounds.
        /// </summary>
        internal void TrimGridIndex(ref int iGridX, ref int iGridY)
        {
            if (iGridX < this._GridIndexBoundary.MinX)
                iGridX = this._GridIndexBoundary.MinX;

            if (iGridY < this._GridIndexBoundary.MinY)
                iGridY = this._GridIndexBoundary.MinY;

            if (iGridX > this._GridIndexBoundary.MaxX)
                iGridX = this._GridIndexBoundary.MaxX;

            if (iGridY > this._GridIndexBoundary.MaxY)
                iGridY = this._GridIndexBoundary.MaxY;
        }


        /// <summary>
        /// Inclusive bounds of the global raster indices for a block range, scaled by the number of
        /// raster cells along a block edge.
        /// </summary>
        internal class RasterIndexBoundary
        {
            public RasterIndexBoundary(int blocksMaxX, int blocksMinX, int blocksMaxY, int blocksMinY, int rasterSize)
            {
                // Before scaling, a maximum at or below 0 moves up one block and a minimum at or
                // above 0 moves down one block. For example, blocks -3 to 3 with 4 cells per block
                // give MinX -12 and MaxX 12.
                if (rasterSize > 1)
                {
                    this.MaxX = (blocksMaxX + (blocksMaxX > 0 ? 0 : 1)) * rasterSize;
                    this.MinX = (blocksMinX - (blocksMinX < 0 ? 0 : 1)) * rasterSize;
                    this.MaxY = (blocksMaxY + (blocksMaxY > 0 ? 0 : 1)) * rasterSize;
                    this.MinY = (blocksMinY - (blocksMinY < 0 ? 0 : 1)) * rasterSize;

                    // A result of 0 is not a valid index, so it becomes -1 for a maximum and 1 for
                    // a minimum. For example, blocksMaxX -1 gives (-1 + 1)·4 = 0, which is stored
                    // as -1.
                    if (this.MaxX == 0)
                        this.MaxX = -1;
                    if (this.MaxY == 0)
                        this.MaxY = -1;
                    if (this.MinX == 0)
                        this.MinX = 1;
                    if (this.MinY == 0)
                        this.MinY = 1;
                }
                else
                {
                    // With raster size 1 the cells are the blocks themselves, so the block bounds
                    // are used as they are.
                    this.MaxX = blocksMaxX;
                    this.MinX = blocksMinX;
                    this.MaxY = blocksMaxY;
                    this.MinY = blocksMinY;
                }
            }

            public int MaxX { get; set; }
            public int MinX { get; set; }
            public int MaxY { get; set; }
            public int MinY { get; set; }
        }


        /// <summary>
        /// Turns a block index and a 0-based local index into a global index. On the negative side
        /// the local index is mirrored to iBlockSize - 1 - iSegment and the result is negated. For
        /// example, size 4, block 3 and local 1 give 2·4 + 1 + 1 = 10.
        /// </summary>
        private static int GetGlobalSegmentIdx(int iBlockSize, int iBlock, int iSegment)
        {
            bool bNeg = false;
            if (iBlock < 0)
            {
                bNeg = true;
                iBlock = -iBlock;
                iSegment = iBlockSize - 1 - iSegment;
            }

            int iRet = (iBlock - 1) * iBlockSize + iSegment + 1;
            if (bNeg)
                iRet = -iRet;
            return iRet;
        }

        /// <summary>
        /// Index 1 covers positions from 0 up to SegmentDimension and index -1 covers the negative
        /// positions just below 0. For example, with size 10, 25 gives 3 and -25 gives -3.
        /// </summary>
        private int GetGlobalSegmentFromPos(float fPos)
        {
            bool bNeg = false;
            if (fPos < 0)
            {
                bNeg = true;
                fPos = -fPos;
            }

            float fSegSize = SegmentDimension;
            int iPos = 1 + (int)(fPos / fSegSize);
            if (bNeg)
                return -iPos;
            return iPos;
        }

        /// <summary>
        /// Same scheme as GetGlobalSegmentFromPos, with TileDimension as the cell size.
        /// </summary>
        private int GetGlobalTileFromPos(float fPos)
        {
            bool bNeg = false;
            if (fPos < 0)
            {
                bNeg = true;
                fPos = -fPos;
            }

            float fSegSize = this.TileDimension;
            int iPos = 1 + (int)(fPos / fSegSize);
            if (bNeg)
                return -iPos;
            return iPos;
        }

        /// <summary>
        /// Same scheme, with GridDimension as the cell size.
        /// </summary>
        private int GetGlobalGridFromPos(float fPos)
        {
            bool bNeg = false;
            if (fPos < 0)
            {
                bNeg = true;
                fPos = -fPos;
            }

            float fSegSize = this.GridDimension;
            int iPos = 1 + (int)(fPos / fSegSize);
            if (bNeg)
                return -iPos;
            return iPos;
        }

        /// <summary>
        /// Same scheme, with BlockDimension as the cell size.
        /// </summary>
        private int GetBlockFromPos(float fPos)
        {
            bool bNeg = false;
            if (fPos < 0)
            {
                bNeg = true;
                fPos = -fPos;
            }

            float fSegSize = BlockDimension;
            int iPos = 1 + (int)(fPos / fSegSize);
            if (bNeg)
                return -iPos;
            return iPos;
        }

        /// <summary>
        /// Splits a global raster index into a block index and a 0-based local index. Local indices
        /// rise with the coordinate on both sides of the origin, so they are mirrored on the
        /// negative side. For example, with 4 per block, -1 gives block -1 local 3, and -4 gives
        /// block -1 local 0.
        /// </summary>
        private static void GetBlockAndRasterFromGlobal(int rasterPerBlock, int iGlobalSegment, out int iBlock, out int iLocalIndex)
        {
            bool bNeg = false;
            if (iGlobalSegment < 0)
            {
                bNeg = true;
                iGlobalSegment = -iGlobalSegment;
            }

            iBlock = (iGlobalSegment - 1) / rasterPerBlock;
            iBlock++;
            if (bNeg)
                iBlock = -iBlock;

            iLocalIndex = (iGlobalSegment - 1) % rasterPerBlock;
            if (bNeg)
                iLocalIndex = rasterPerBlock - 1 - iLocalIndex;
        }

        /// <summary>
        /// Writes the block's ground extent into box, padded by float.Epsilon on each side, with
        /// the full float range as height. For example, with BlockDimension 100, block 2 spans 100
        /// to 200 and block -1 spans -100 to 0.
        /// </summary>
        private void GetBlockRegionInOriginalCoordinatesystem(BlockIdx blockIdx, IModelBox box)
        {
            float xminus = (blockIdx.X - (blockIdx.X > 0 ? 1 : 0)) * BlockDimension;
            float zminus = (blockIdx.Y - (blockIdx.Y > 0 ? 1 : 0)) * BlockDimension;

            xminus -= float.Epsilon;
            zminus -= float.Epsilon;
            float xplus = xminus + BlockDimension;
            float zplus = zminus + BlockDimension;

            xplus += float.Epsilon;
            zplus += float.Epsilon;

            if (Location.UpAxis == CoordinateSystemAxis.Y)
            {
                box.LowerLeft = new SlimMath.Vector3(xminus, float.MinValue, zminus);
                box.UpperRight = new SlimMath.Vector3(xplus, float.MaxValue, zplus);
            }
            else
            {
                box.LowerLeft = new SlimMath.Vector3(xminus, zminus, float.MinValue);
                box.UpperRight = new SlimMath.Vector3(xplus, zplus, float.MaxValue);
            }
        }

        /// <summary>
        /// Returns the lower edge of a segment on one axis: (i - 1)·size for a positive index and
        /// i·size for a negative one. Index 0 throws.
        /// </summary>
        private float GetSegmentRegionHelper(int iGlobalIdx)
        {
            if (iGlobalIdx > 0)
                return (iGlobalIdx - 1) * SegmentDimension;

            if (iGlobalIdx < 0)
                return iGlobalIdx * SegmentDimension;

            throw new Exception("Error in Segment Indices: 0 noch allowed");
        }

        /// <summary>
        /// Same rule as GetSegmentRegionHelper, with TileDimension as the size.
        /// </summary>
        private float GetTileRegionHelper(int iGlobalIdx)
        {
            if (iGlobalIdx > 0)
                return (iGlobalIdx - 1) * TileDimension;

            if (iGlobalIdx < 0)
                return iGlobalIdx * TileDimension;

            throw new Exception("Error in Segment Indices: 0 noch allowed");
        }

        /// <summary>
        /// Same rule, with BlockDimension as the size. Block 1 starts at 0 and block -1 starts at
        /// -BlockDimension.
        /// </summary>
        private float GetBlockRegionHelper(int iBlockIdx)
        {
            if (iBlockIdx > 0)
                return (iBlockIdx - 1) * BlockDimension;

            if (iBlockIdx < 0)
                return iBlockIdx * BlockDimension;

            throw new Exception("Error in Segment Indices: 0 noch allowed");
        }
    }
}
