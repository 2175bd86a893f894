/*
 * Loads and manages the geometry of one city-model block in several variants, each holding a 2D
 * grid of segments and, for the CCF3 format, a grid of TIN tiles. Init reads the block description
 * (a container with one stream per variant, or an XML compact geometry for the older format),
 * creates the segments and tiles, accumulates the block bounds and sizes the vertex and index
 * buffers. CreateBuffers must run after Init: it reads the raw buffer data, optionally feeds
 * collision, shifts positions to local coordinates, uploads GPU buffers and hands them to every
 * non-empty segment and tile. Geometry of the same block loaded from other URLs can be attached
 * with AddInner, and most queries, loading and disposal calls then recurse into those attached
 * instances. A variant's _iBufferId of -1 marks it as having no GPU buffers; CreateBuffers_3 and
 * CheckVariantsLoadedState test it and Dispose restores it.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.BasicRuntime.Loader;
using MelnoNo.BasicRuntime.Serialization;
using MelnoNo.BasicRuntime.Streaming;


using SlimMath;
using System.Diagnostics.CodeAnalysis;

using System.Collections.ObjectModel;
using System.Xml.Serialization;

using Shared.XML;
using Shared.Interfaces;
using Shared.Xml.CompactCityGeometry;
using Shared.CCF3;
using Shared.CCF3.CCG;
using System.Collections;
using System.Drawing.Imaging;


namespace MelnoNo.BasicRuntime.CCF
{
    /// <summary>
    /// An instance either stands alone or owns other instances in _listOtherURLBlocks; an attached
    /// instance can have attached instances of its own, since the recursive methods call themselves
    /// on each entry of that list.
    /// </summary>
    internal class BlockGeometry
    {
        /// <summary>
        /// Flags stored as the Tag of every vertex buffer created by CreateBuffers_3 and
        /// CreateBuffers_2.
        /// </summary>
        private const VertexFormats VertexFormat = VertexFormats.Normal | VertexFormats.Texture;

        // URL indicating from where the geometry was loaded
        public readonly ModelUrl Url;
        // Block containing 'Url,GeometryBlock' reference
        public readonly IBlock Block;

        /// <summary>
        /// Set by Init only when a variant counted at least one vertex. Unlike HasGeometry it is
        /// not widened by AddInner, so CreateBuffers uses it to decide whether this instance needs
        /// buffers of its own.
        /// </summary>
        private bool _bHasOwnGeometry;

        /// <summary>
        /// Fixed by Init; selects the CCF3 or the older code path in CreateBuffers and
        /// LoadCollision.
        /// </summary>
        private bool _bIsCCF3;

        /// <summary>
        /// One flag for the whole instance, not per variant. CreateBuffers and LoadCollision set
        /// it, Dispose, DisposeTextures and DisposeCollision clear it, and LoadCollision_2 and
        /// LoadCollision_3 return false without work while it is true.
        /// </summary>
        private bool _bCollisionLoaded;


        // Geometry in the usual (non-virtual, not high) variant - NEVER null
        internal readonly BlockGeometryVariant[] _Variant;

        /// <summary>
        /// True for a variant index whose container stream was non-empty during the CCF3 Init; only
        /// such variants are loaded, unloaded and compared in CheckVariantsLoadedState. The
        /// older-format Init never sets it, so slot 0 of such a block stays false.
        /// </summary>
        internal readonly bool[] _VariantAvailable;


        // if this geometry includes geometry of other urls, these get listed here
        private IList<BlockGeometry> _listOtherURLBlocks;


        /// <summary>
        /// Only Init reads it, to widen the parent's LowerLeft and UpperRight with this block's
        /// CCF3 bounds.
        /// </summary>
        private readonly BlockGeometry _Parent;


        // If the Location is Geographic 4246, then cgb Vertex and Block Coordinates are absolute
        // If there were too many vertices in the block to allow loss of precision, the resulting
        // geometry needs to be modified to allow local processing at the expense of map coordinates.
        public bool IsTransformedToLocal { get; private set; }
        /// <summary>
        /// Offset subtracted from every vertex position when IsTransformedToLocal; computed in Init
        /// and otherwise left at the zero vector.
        /// </summary>
        public Vector3 Translation { get; private set; }



        // We need this information when we call 'SetBlockDataAvailability' and only know the url for the change, so we need to be able to look it up
        public ReadOnlyCollection<ModelUrl> Urls { get; private set; }

        /// <summary>
        /// True when this instance or any attached instance counted vertices; AddInner ORs in the
        /// attached instance's value, and CreateBuffers uses it to skip attached instances without
        /// geometry.
        /// </summary>
        internal bool HasGeometry { get; private set; }


        /// <summary>
        /// Returns one entry per segment grid rather than per segment, so callers iterate twice:
        /// over the grids, then over each 2D array, whose cells may be null. A null urlFilter
        /// includes every grid; otherwise own grids are added only when ModelUrl.MatchesFilter
        /// accepts Url.
        /// </summary>
        internal List<IEnumerable> SegmentsEnumerableEnumerable(string urlFilter = null)
        {
            List<IEnumerable> list = new List<IEnumerable>(_Variant.Length);

            if (urlFilter == null || ModelUrl.MatchesFilter(urlFilter, Url))
            {
                // Not-virtual, not-high variant
                foreach (BlockGeometryVariant variant in _Variant)
                {
                    if (variant != null && variant._arrSegments != null)
                    {
                        list.Add(variant._arrSegments);
                    }
                }
            }

            // Attached instances are tested against the filter here and again inside the recursive
            // call, which checks its own Url the same way before adding its grids.
            if (_listOtherURLBlocks != null)
            {
                foreach (BlockGeometry other in _listOtherURLBlocks)
                {
                    if (urlFilter == null || ModelUrl.MatchesFilter(urlFilter, other.Url))
                    {
                        list.AddRange(other.SegmentsEnumerableEnumerable(urlFilter));
                    }
                }
            }

            return list;
        }


        /// <summary>
        /// Same walk as SegmentsEnumerableEnumerable but collecting the TIN tile grids;
        /// older-format variants have a null tile grid and add nothing.
        /// </summary>
        internal List<IEnumerable> TilesEnumerableEnumerable(string urlFilter = null)
        {
            List<IEnumerable> list = new List<IEnumerable>(_Variant.Length);


            if (urlFilter == null || ModelUrl.MatchesFilter(urlFilter, Url))
            {
                // Not-virtual, not-high variant
                foreach (BlockGeometryVariant variant in _Variant)
                {
                    if (variant != null && variant._arrTINTiles != null)
                    {
                        list.Add(variant._arrTINTiles);
                    }
                }
            }

            if (_listOtherURLBlocks != null)
            {
                foreach (BlockGeometry other in _listOtherURLBlocks)
                {
                    if (urlFilter == null || ModelUrl.MatchesFilter(urlFilter, other.Url))
                    {
                        list.AddRange(other.TilesEnumerableEnumerable(urlFilter));
                    }
                }
            }

            return list;
        }


        /// <summary>
        /// Like SegmentsEnumerableEnumerable without a URL filter, but limited to variants whose
        /// flag in enabledVariants is true. The same mask is passed to every attached instance, so
        /// each of them must have the same variant count or its own check throws.
        /// </summary>
        internal List<IEnumerable> GetSegmentsEnumerableEnumerable(bool[] enabledVariants)
        {
            // The mask is indexed by variant position, so a length mismatch is rejected before any
            // lookup.
            if (enabledVariants.Length != _Variant.Length)
            {
                throw new Exception("Unexpected VariantCount");
            }

            List<IEnumerable> list = new List<IEnumerable>(_Variant.Length);

            for (int i = 0; i < _Variant.Length; i++)
            {
                if (enabledVariants[i])
                {
                    var variant = _Variant[i];
                    if (variant != null && variant._arrSegments != null)
                    {
                        list.Add(variant._arrSegments);
                    }
                }
            }

            if (_listOtherURLBlocks != null)
            {
                foreach (BlockGeometry other in _listOtherURLBlocks)
                {
                    list.AddRange(other.GetSegmentsEnumerableEnumerable(enabledVariants));
                }
            }
            return list;
        }

        /// <summary>
        /// Tile counterpart of GetSegmentsEnumerableEnumerable, with the same mask and the same
        /// length rule for attached instances.
        /// </summary>
        internal List<IEnumerable> GetTilesEnumerableEnumerable(bool[] enabledVariants)
        {
            if (enabledVariants.Length != _Variant.Length)
            {
                throw new Exception("Unexpected VariantCount");
            }

            List<IEnumerable> list = new List<IEnumerable>(_Variant.Length);

            for (int i = 0; i < _Variant.Length; i++)
            {
                if (enabledVariants[i])
                {
                    var variant = _Variant[i];
                    if (variant != null && variant._arrTINTiles != null)
                    {
                        list.Add(variant._arrTINTiles);
                    }
                }
            }

            if (_listOtherURLBlocks != null)
            {
                foreach (BlockGeometry other in _listOtherURLBlocks)
                {
                    list.AddRange(other.GetTilesEnumerableEnumerable(enabledVariants));
                }
            }

            return list;
        }


        /// <summary>
        /// Delegates to the owning block, which lets Init build block-local and global tile and
        /// segment indices from it.
        /// </summary>
        public BlockIdx BlockIdx
        {
            get { return Block.BlockIdx; }
        }


        /// <summary>
        /// Assigned by Init from tile regions, tile heights and segment geometry boxes; a child
        /// created with this instance as parent widens it again during its own CCF3 Init.
        /// </summary>
        public Vector3 LowerLeft { get; set; }

        public Vector3 UpperRight { get; set; }

        public bool CollisionLoaded
        {
            get { return _bCollisionLoaded; }
        }

        /// <summary>
        /// Only sizes the per-variant arrays; every slot starts null and unavailable until Init
        /// fills it, and geometryVariants must match the variant count of the files Init and
        /// CreateBuffers read.
        /// </summary>
        public BlockGeometry(int geometryVariants, ModelUrl url, IBlock block, BlockGeometry parent)
        {
            _Parent = parent;
            Block = block;
            _Variant = new BlockGeometryVariant[geometryVariants];
            _VariantAvailable = new bool[geometryVariants];

            Url = url;

            // Starts with just this instance's Url; AddInner replaces the whole collection when it
            // attaches geometry.
            Urls = new ReadOnlyCollection<ModelUrl>(new[] { Url });
        }

        /// <summary>
        /// Reads the block description named by strFilename and builds segments and tiles, but no
        /// GPU buffers. For CCF3 each non-empty variant stream is parsed into a CCG, whose tile
        /// lists and segment lists become TINTile and Segment objects placed in that variant's
        /// grids, and the vertex and face counts give the buffer sizes CreateBuffers later
        /// allocates. The older format deserialises one XML geometry into variant 0. blockManager
        /// supplies grid sizes and global indices; modelLoader supplies the texture cache and
        /// rendering filter for CCF3 segments.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "fs", Justification = "Microsoft Bug in StreamReader"), SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void Init(string strFilename, BlockManager blockManager, ModelLoader modelLoader, bool bCCF3)
        {
            _bIsCCF3 = bCCF3;

            // pushing coordinates over 20000 lead to rendering problems and collision resolution problems (in case of large block size)
            // This here happens ONLY IF the Block Distance from the origin is more than 15km - which is unlikely in real UTM coordinates, but may happen with
            // dumps if the model is moved up into the sky
            if (Math.Max(Math.Max(Math.Abs(Block.Box.LowerLeft.X), Math.Abs(Block.Box.LowerLeft.Y)), Math.Abs(Block.Box.LowerLeft.Z)) > 15000)
            {
                // The translation snaps the lower-left corner to a 15000-unit cell and moves to
                // that cell's centre, with the float-to-int cast truncating toward zero. Example:
                // X = 32000 gives r15kx = 2 and tx = 37500, so that corner ends up at -5500; Y =
                // -20000 gives r15ky = -1 and ty = -22500; Z = 100 gives 0. Every block whose
                // corner lies in the same cell gets the same translation. Only LowerLeft is
                // tested, and the shift itself is applied later in CreateBuffers.
                Vector3 translate = Block.Box.LowerLeft;

                int r15kx = (int)(translate.X / 15000f);
                int r15ky = (int)(translate.Y / 15000f);
                int r15kz = (int)(translate.Z / 15000f);
                float tx = 15000f * r15kx + (r15kx > 0 ? 7500f : r15kx < 0 ? -7500f : 0);
                float ty = 15000f * r15ky + (r15ky > 0 ? 7500f : r15ky < 0 ? -7500f : 0); ;
                float tz = 15000f * r15kz + (r15kz > 0 ? 7500f : r15kz < 0 ? -7500f : 0); ;

                Translation = new Vector3(tx, ty, tz);
                IsTransformedToLocal = true;
            }


            if (bCCF3)
            {
                // Start values make the first Vector3.Min and Vector3.Max take the real
                // coordinates; the empty check after the loop keeps them from ever reaching
                // LowerLeft and UpperRight.
                Vector3 lowerLeft = new Vector3(float.MaxValue), upperRight = new Vector3(float.MinValue);
                // Declared outside the variant loop, so the height range merges the tile lists of
                // all variants read so far.
                float minTileHeight = float.MaxValue, maxTileHeight = float.MinValue;

                bool bAnySegments = false;
                using (Container container = new Container(strFilename))
                {
                    // The loop below asks the container for VariantCount + 1 streams, indices 0
                    // through VariantCount, so the array length set by the constructor must match
                    // exactly.
                    if (container.VariantCount + 1 != _Variant.Length)
                    {
                        throw new Exception("Unexpected VariantCount");
                    }

                    // Variant 0 => hi res
                    // Variant 1 => standard
                    // Variant 2 => low 1
                    // Variant 3 => low 2
                    for (int i = 0; i < _Variant.Length; i++)
                    {
                        Stream s = container.GetVariantStream(i);
                        // An empty stream leaves the slot null and the variant unavailable; later
                        // methods test the slot for null before using it.
                        if (s.Length > 0)
                        {
                            BinaryReader br = new BinaryReader(s);

                            CCG ccg = new CCG(BlockIdx);
                            ccg.Read(br);

                            // The consistency check only runs with a debugger attached, so other
                            // runs parse without it.
                            if (Debugger.IsAttached)
                            {
                                ccg.ConsistencyCheck();
                            }

                            // The variant is stored before any tile or segment is created, because
                            // SetTINTile and SetSegment throw on an empty slot.
                            var theVariant = new BlockGeometryVariant();
                            _Variant[i] = theVariant;
                            _VariantAvailable[i] = true;

                            // Both grids are allocated for every CCF3 variant, even one holding
                            // only tiles or only segments, sized by the block manager's per-block
                            // counts.
                            theVariant._arrSegments = new Segment[blockManager.SegmentsPerBlock, blockManager.SegmentsPerBlock];
                            theVariant._arrTINTiles = new TINTile[blockManager.TilesPerBlock, blockManager.TilesPerBlock];

                            int vertexCount = 0;
                            int tricount = 0;

                            if (ccg.TileList != null)
                            {
                                foreach (var tileList in ccg.TileList)
                                {
                                    BlockTileIdx blockTileIdx = new BlockTileIdx(BlockIdx, tileList.TileIndexX, tileList.TileIndexY);
                                    GlobalTileIdx globalTileIdx = blockManager.GetGlobalTileIdx(blockTileIdx);

                                    var tile = new TINTile(Url, i, blockTileIdx, globalTileIdx, this);
                                    // The tile is placed at its own local index before Init_3
                                    // fills it with the tile list's data.
                                    SetTINTile(i, tile.IdxLocal, tile);

                                    tile.Init_3(tileList, BlockIdx, blockManager);

                                    vertexCount += tile.VertexCount;
                                    tricount += tile.FaceCount;

                                    Vector3 llf, urb;
                                    // The tile region supplies the horizontal extent; its up
                                    // component is replaced just below.
                                    blockManager.GetTileRegion(globalTileIdx, out llf, out urb);
                                    lowerLeft = Vector3.Min(lowerLeft, llf);
                                    upperRight = Vector3.Max(upperRight, urb);

                                    // Height bounds are set from the merged Min and Max height of
                                    // all tile lists seen so far. Segment boxes processed below can
                                    // still widen them.
                                    minTileHeight = Math.Min(minTileHeight, tileList.MinHeight);
                                    maxTileHeight = Math.Max(maxTileHeight, tileList.MaxHeight);
                                    // The up component of the bounds is overwritten, not merged,
                                    // with the running tile height range, so after the tile loop
                                    // it equals the lowest and highest tile-list heights seen so
                                    // far. Location.UpAxis decides whether Y or Z is that
                                    // component.
                                    if (Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.Y)
                                    {
                                        lowerLeft.Y = minTileHeight;
                                        upperRight.Y = maxTileHeight;
                                    }
                                    else
                                    {
                                        lowerLeft.Z = minTileHeight;
                                        upperRight.Z = maxTileHeight;
                                    }
                                    // A block counts as non-empty when it has tiles, segments or
                                    // both, even if they hold no vertices.
                                    bAnySegments = true;
                                }
                            }

                            if (ccg.SegmentList != null)
                            {
                                foreach (var segmentList in ccg.SegmentList)
                                {
                                    BlockSegmentIdx blockIdx = new BlockSegmentIdx(BlockIdx, segmentList.SegmentIndexX, segmentList.SegmentIndexY);
                                    GlobalSegmentIdx globalIdx = blockManager.GetGlobalSegmentIdx(blockIdx);

                                    // Created with the variant index i, so the same local position
                                    // can hold a different Segment in each variant.
                                    var segment = new Segment(Url, i, blockIdx, globalIdx, this);
                                    SetSegment(i, segment.IdxLocal, segment);

                                    segment.Init_3(segmentList, BlockIdx, blockManager);

                                    // Uses the rendering filter for this segment's variant, so
                                    // filtering is chosen per variant.
                                    segment.SetFilter(modelLoader._TextureCache, modelLoader.Model.ModelRenderer.GetTypeRenderingFilter(segment.Variant));

                                    // Segments without a geometry box still add to the vertex and
                                    // face counts but do not move the bounds.
                                    if (segment.GeometryBox != null)
                                    {
                                        lowerLeft = Vector3.Min(lowerLeft, segment.GeometryBox.LeftLowerFront.Model);
                                        upperRight = Vector3.Max(upperRight, segment.GeometryBox.RightUpperBack.Model);
                                    }
                                    vertexCount += segment.VertexCount;
                                    tricount += segment.FaceCount;
                                    bAnySegments = true;
                                }
                            }

                            // formats are always uncompressed !
                            int vertexSizeInBytes = 12; // position
                            vertexSizeInBytes += 12; // normal
                            vertexSizeInBytes += 8; // texel

                            // Each vertex takes 32 bytes: position, normal and texel. Example:
                            // 1000 vertices across all tiles and segments of the variant give a
                            // 32000-byte vertex buffer.
                            theVariant._iVertexBufferSize = vertexCount * vertexSizeInBytes;

                            // The block's bit mask decides the index width for the whole variant.
                            // Example: 500 triangles with 16-bit indices need 3 × 500 × 2 = 3000
                            // bytes; with 32-bit indices, 6000.
                            int indexSize = ccg.BlockBitMask.IsTypeSet(BlockBitMask.Use32BitIndices) ? 4 : 2;
                            theVariant._iIndexBufferSize = 3 * tricount * indexSize;
                            theVariant._indexSize = ccg.BlockBitMask.IsTypeSet(BlockBitMask.Use32BitIndices) ? IndexElementSize.ThirtyTwoBits : IndexElementSize.SixteenBits; ;

                            // The flags cover the whole instance: one variant with vertices is
                            // enough for CreateBuffers to build buffers for every enabled,
                            // available variant.
                            if (vertexCount > 0)
                            {
                                _bHasOwnGeometry = HasGeometry = true;
                            }
                        }
                    }
                }

                // Raised before the bounds are assigned, so an empty block never publishes its
                // float.MaxValue or float.MinValue start values.
                if (!bAnySegments)
                {
                    throw new Exception("Block has no tiles and no segments");
                }

                LowerLeft = lowerLeft;
                UpperRight = upperRight;


                // The parent's bounds only grow here; a child can widen them but never shrink
                // them.
                if (_Parent != null)
                {
                    _Parent.LowerLeft = Vector3.Min(
                        _Parent.LowerLeft, LowerLeft);
                    _Parent.UpperRight = Vector3.Max(_Parent.UpperRight, UpperRight);
                }

            }
            else
            {
                // The older format has one variant and no TIN tiles; the whole XML document is
                // deserialised into memory before any segment is built.
                CompactCityGeometrySerializer serializer = new CompactCityGeometrySerializer();
                Shared.XML.CompactCityGeometry cg;

                using (FileStream fs = new FileStream(strFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // open and read the file contents into CompactCityGeometry; memory load!
                    cg = (Shared.XML.CompactCityGeometry)serializer.Deserialize(fs);
                }

                // Only slot 0 is filled in this branch, and _VariantAvailable[0] stays false.
                BlockGeometryVariant theVariant = new BlockGeometryVariant();
                _Variant[0] = theVariant;

                // The grid is BlockSize by BlockSize, and IndexX and IndexZ are used directly as
                // its two indices, so an index outside that range throws IndexOutOfRangeException;
                // segments go straight into the grid instead of through SetSegment.
                theVariant._arrSegments = new Segment[cg.TileList.BlockSize, cg.TileList.BlockSize];
                theVariant._arrTINTiles = null;

                int vertexCount = 0;
                int tricount = 0;

                Vector3 lowerLeft = new Vector3(float.MaxValue);
                Vector3 upperRight = new Vector3(float.MinValue);

                foreach (var file in cg.TileList.CCGTile)
                {
                    BlockSegmentIdx localidx = new BlockSegmentIdx(BlockIdx, file.IndexX, file.IndexZ);
                    GlobalSegmentIdx idx = blockManager.GetGlobalSegmentIdx(localidx);

                    Segment s = new Segment(this.Url, 0, localidx, idx, this);
                    theVariant._arrSegments[file.IndexX, file.IndexZ] = s;

                    s.Init_2(file, BlockIdx, blockManager);
                    if (s.GeometryBox != null)
                    {
                        lowerLeft = Vector3.Min(lowerLeft, s.GeometryBox.LeftLowerFront.Model);
                        upperRight = Vector3.Max(upperRight, s.GeometryBox.RightUpperBack.Model);
                    }
                    vertexCount += s.VertexCount;
                    tricount += s.FaceCount;
                }
                // This branch has no empty check, so a tile list with no entries leaves the bounds
                // at their start values.
                LowerLeft = lowerLeft;
                UpperRight = upperRight;

                // formats are always uncompressed !
                int vertexSizeInBytes = 12; // position
                vertexSizeInBytes += 12; // normal
                vertexSizeInBytes += 8; // texel

                // Same 32-byte vertex layout as the CCF3 branch.
                theVariant._iVertexBufferSize = vertexCount * vertexSizeInBytes;

                if (vertexCount > 0)
                {
                    _bHasOwnGeometry = HasGeometry = true;
                }

                // The index width comes from the document's use32BitIndices flag instead of a bit
                // mask.
                int indexSize = cg.use32BitIndices ? 4 : 2;
                theVariant._iIndexBufferSize = 3 * tricount * indexSize;
                theVariant._indexSize = cg.use32BitIndices ? IndexElementSize.ThirtyTwoBits : IndexElementSize.SixteenBits;
            }
        }


        /// <summary>
        /// Without attached instances it returns the variant's 2D segment array itself, or null
        /// when the slot is empty. With attached instances it returns a new flat
        /// List&lt;Segment&gt; holding this grid's cells followed by each attached instance's cells
        /// for the same variant, null cells included, since Cast keeps nulls. iVariant must be a
        /// valid index for this and every attached instance.
        /// </summary>
        public IEnumerable GetSegmentEnumerable(int iVariant)
        {
            IEnumerable enumerable = null;

            if (_Variant[iVariant] != null)
            {
                enumerable = _Variant[iVariant]._arrSegments;
            }


            if (_listOtherURLBlocks != null)
            {
                List<Segment> list = enumerable != null ? new List<Segment>(enumerable.Cast<Segment>()) : new List<Segment>();
                foreach (BlockGeometry other in _listOtherURLBlocks)
                {
                    IEnumerable elist = other.GetSegmentEnumerable(iVariant);
                    if (elist != null)
                    {
                        list.AddRange(elist.Cast<Segment>());
                    }
                }
                enumerable = list;
            }

            return enumerable;
        }



        /// <summary>
        /// Looks in this instance's grid only when url equals Url; otherwise, or when that cell is
        /// null, the attached instances whose Url equals url are asked in list order and the first
        /// non-null result wins. Returns null when nothing matches.
        /// </summary>
        public Segment GetSegment(int iVariant, LocalSegmentIdx idx, ModelUrl url)
        {
            Segment seg = null;

            if (_Variant[iVariant] != null && url == this.Url)
            {
                seg = _Variant[iVariant]._arrSegments[idx.X, idx.Y];
            }

            if (_listOtherURLBlocks != null && seg == null)
            {
                foreach (BlockGeometry other in _listOtherURLBlocks)
                {
                    // we ask underlying blocks to check their own url, which is a bit more expensive but does not require the loader to
                    // contain a complete per-block-url list for its blocks
                    if (url == other.Url)
                    {
                        seg = other.GetSegment(iVariant, idx, url);
                        if (seg != null)
                        {
                            break;
                        }
                    }
                }
            }

            return seg;
        }

        /// <summary>
        /// Used only by the CCF3 Init, which stores the variant before calling it; an empty slot
        /// raises an exception instead of dropping the segment.
        /// </summary>
        private void SetSegment(int iVariant, LocalSegmentIdx idx, Segment segment)
        {
            if (_Variant[iVariant] != null)
            {
                _Variant[iVariant]._arrSegments[idx.X, idx.Y] = segment;
            }
            else
            {
                throw new Exception("Trying to set a segment in an empty variant");
            }
        }


        /// <summary>
        /// Tile counterpart of GetSegment, with the same URL matching and search order.
        /// </summary>
        public TINTile GetTINTile(int iVariant, LocalTileIdx idx, ModelUrl url)
        {
            TINTile tile = null;

            if (_Variant[iVariant] != null && url == this.Url)
            {
                tile = _Variant[iVariant]._arrTINTiles[idx.X, idx.Y];
            }

            if (_listOtherURLBlocks != null && tile == null)
            {
                foreach (BlockGeometry other in _listOtherURLBlocks)
                {
                    // we ask underlying blocks to check their own url, which is a bit more expensive but does not require the loader to
                    // contain a complete per-block-url list for its blocks
                    if (url == other.Url)
                    {
                        tile = other.GetTINTile(iVariant, idx, url);
                        if (tile != null)
                        {
                            break;
                        }
                    }
                }
            }

            return tile;
        }

        /// <summary>
        /// Tile counterpart of SetSegment, also used only by the CCF3 Init.
        /// </summary>
        private void SetTINTile(int iVariant, LocalTileIdx idx, TINTile tile)
        {
            if (_Variant[iVariant] != null)
            {
                _Variant[iVariant]._arrTINTiles[idx.X, idx.Y] = tile;
            }
            else
            {
                throw new Exception("Trying to set a tile in an empty variant");
            }
        }


        // Load all block geometry into buffers
        internal bool CreateBuffers(string strFilename, ref int iBufferId, GraphicsDevice dxDevice, bool bInitCollision, bool[] enabledVariants, ref int iUnloaded)
        {
            // WARNING: The ref int iBufferId isn't TS safe

            bool bLoadedMem = false;

            // Attached instances are handled first, then this instance's own buffers; the result
            // is true when any of them created new buffers. Each attached instance receives the
            // same strFilename, iBufferId keeps counting across all of them so every created
            // buffer pair gets the next id, and iUnloaded accumulates the variants unloaded by
            // CreateBuffers_3.
            if (_listOtherURLBlocks != null)
            {
                // Self geometry is included in this list
                foreach (BlockGeometry other in _listOtherURLBlocks)
                {
                    if (other.HasGeometry)
                    {
                        bLoadedMem |= other.CreateBuffers(strFilename, ref iBufferId, dxDevice, bInitCollision, enabledVariants, ref iUnloaded);
                    }
                }
            }

            if (_bHasOwnGeometry)
            {
                // The older-format path takes no variant mask and no unload counter; it always
                // builds variant 0.
                if (_bIsCCF3)
                {
                    bLoadedMem |= CreateBuffers_3(strFilename, ref iBufferId, dxDevice, bInitCollision, enabledVariants, ref iUnloaded);
                }
                else
                {
                    bLoadedMem |= CreateBuffers_2(strFilename, ref iBufferId, dxDevice, bInitCollision);
                }
            }

            return bLoadedMem;
        }


        /// <summary>
        /// Brings each available variant's GPU buffers in line with enabledVariants: a disabled
        /// variant that has buffers loses them, an enabled variant without buffers gets them, and
        /// an enabled variant that already has buffers is left alone. Returns true only when at
        /// least one variant was newly loaded; unloading alone returns false. The container must
        /// hold the same number of variant streams that Init saw.
        /// </summary>
        private bool CreateBuffers_3(string strFilename, ref int iBufferId, GraphicsDevice dxDevice, bool bInitCollision, bool[] enabledVariants, ref int iUnloaded)
        {
            bool bLoadedMem = false;

            int vertexSize = Shared.Classes.VertexTextureNormalPosition.SizeInBytes;
            Type vertextype = typeof(Shared.Classes.VertexTextureNormalPosition);
            using (Container container = new Container(strFilename))
            {
                if (container.VariantCount + 1 != _Variant.Length)
                {
                    throw new Exception("Unexpected VariantCount");
                }

                // Variant 0 => hi res
                // Variant 1 => standard
                // Variant 2 => low 1
                // Variant 3 => low 2
                for (int i = 0; i < _Variant.Length; i++)
                {
                    // enabledVariants is indexed by i, so it needs at least as many entries as
                    // _Variant.
                    if (_VariantAvailable[i])
                    {
                        // Disable an unneeded variant
                        if (!enabledVariants[i])
                        {
                            // we can only delete fully loaded variants!
                            // it is perfectly valid that we are in a state with !enabledVariants[i] && _Variant[i]._iBufferId == -1
                            if (_Variant[i]._iBufferId != -1)
                            {
                                // Takes the index buffer object as lock, the same one Dispose
                                // locks, so the two cannot release this variant's buffers at the
                                // same time; resetting _iBufferId to -1 lets a later call load the
                                // variant again.
                                BlockGeometryVariant bgVariant = _Variant[i];
                                IndexBuffer obj = bgVariant._bufIndices;
                                if (obj != null)
                                {
                                    lock (obj)
                                    {
                                        if (bgVariant._bufVertices != null)
                                        {
                                            bgVariant._bufVertices.Dispose();
                                            bgVariant._bufVertices = null;
                                        }

                                        obj.Dispose();
                                        bgVariant._bufIndices = null;
                                        bgVariant._iBufferId = -1;
                                    }

                                    // Counted only when an index buffer existed, that is, when
                                    // something was actually released.
                                    ++iUnloaded;
                                }

                            }
                            continue;
                        }

                        // Why should we override existing segments ?
                        else if (_Variant[i]._iBufferId == -1)
                        {
                            // Reached only for an enabled variant whose _iBufferId is -1.
                            Stream s = container.GetVariantStream(i);
                            if (s.Length > 0)
                            {
                                try
                                {
                                    // The element count is the byte size from Init divided by
                                    // vertexSize; if vertexSize is 32, a 32000-byte size gives
                                    // 1000 vertices.
                                    lock (BasicRuntime.ResetDeviceLock)
                                    {
                                        _Variant[i]._bufVertices =
                                            new VertexBuffer(dxDevice, vertextype,
                                                _Variant[i]._iVertexBufferSize / vertexSize,
                                                BufferUsage.WriteOnly);
                                    }
                                }
                                catch (OutOfMemoryException)
                                {
                                    throw;
                                }
                                catch (Exception e)
                                {
                                    // Any other failure while the device status is Normal is
                                    // rethrown as OutOfMemoryException carrying the caught
                                    // exception as inner exception; with the device in any other
                                    // state the exception passes through unchanged.
                                    if (dxDevice.GraphicsDeviceStatus == GraphicsDeviceStatus.Normal)
                                    {
                                        throw new OutOfMemoryException(e.Message, e);
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }

                                // The CCB reader yields the vertex and index bytes together with
                                // their valid lengths; those lengths, not the array lengths, are
                                // passed to collision setup and SetData.
                                var ccb = new CCB(s);

                                byte[] vertexData;
                                int vertexDataLength;
                                byte[] indexData;
                                int indexDataLength;

                                ccb.GetRawBufferArrays(out vertexData, out vertexDataLength, out indexData, out indexDataLength);



                                // Collision setup runs before the in-place translation further
                                // down, so InitCollision is called while the array still holds the
                                // positions as read from the stream. Both the tile grid and the
                                // segment grid are walked, skipping null and empty entries.
                                if (bInitCollision)
                                    {
                                        var data = _Variant[i]._arrTINTiles;
                                        int iUpperX = data.GetUpperBound(0);
                                        int iUpperY = data.GetUpperBound(1);
                                        for (int x0 = data.GetLowerBound(0); x0 <= iUpperX; x0++)
                                        {
                                            for (int y0 = data.GetLowerBound(1); y0 <= iUpperY; y0++)
                                            {
                                                var segment = data[x0, y0];
                                                if (segment != null && !segment.IsEmpty)
                                                {
                                                    segment.InitCollision(vertexSize,
                                                        _Variant[i].IndexSizeBytes,
                                                        vertexData, vertexDataLength,
                                                        indexData, indexDataLength);
                                                }
                                            }
                                        }

                                        var data1 = _Variant[i]._arrSegments;
                                        iUpperX = data1.GetUpperBound(0);
                                        iUpperY = data1.GetUpperBound(1);
                                        for (int x0 = data1.GetLowerBound(0); x0 <= iUpperX; x0++)
                                        {
                                            for (int y0 = data1.GetLowerBound(1); y0 <= iUpperY; y0++)
                                            {
                                                Segment segment = data1[x0, y0];
                                                if (segment != null && !segment.IsEmpty)
                                                {
                                                    segment.InitCollision(vertexSize,
                                                        _Variant[i].IndexSizeBytes,
                                                        vertexData, vertexDataLength,
                                                        indexData, indexDataLength);
                                                }
                                            }
                                        }
                                    }
                                    // Assigned for every newly loaded variant, so after this call
                                    // it holds the bInitCollision value of the last variant
                                    // loaded.
                                    _bCollisionLoaded = bInitCollision;


                                    // Translates the byte array in place, after collision setup
                                    // and before upload.
                                    if (IsTransformedToLocal)
                                    {
                                        TransformBlockToLocalCoordinateSystem_unsafe(vertexData, vertexDataLength, Translation.X, Translation.Y, Translation.Z);
                                    }

                                    // Only the first vertexDataLength bytes are uploaded.
                                    _Variant[i]._bufVertices.SetData(vertexData, 0, vertexDataLength);
                                    _Variant[i]._bufVertices.Tag = VertexFormat;


                                    // setting the Tag so that we know which vertex buffers to convert when resetting the GPU devices


                                    try
                                    {
                                        // for some reason the XNA call to setup Index buffers isn't thread-safe, so lock it by
                                        // locking the shared GraphicsDevice
                                        lock (dxDevice)
                                        {
                                            // Created under the device lock, whereas the vertex
                                            // buffer above is created under ResetDeviceLock.
                                            _Variant[i]._bufIndices =
                                                new IndexBuffer(dxDevice, _Variant[i]._iIndexBufferSize, BufferUsage.None, _Variant[i]._indexSize);
                                        }
                                    }
                                    catch (OutOfMemoryException)
                                    {
                                        throw;
                                    }
                                    catch (Exception e)
                                    {
                                        if (dxDevice.GraphicsDeviceStatus == GraphicsDeviceStatus.Normal)
                                        {
                                            throw new OutOfMemoryException(e.Message, e);
                                        }
                                        else
                                        {
                                            throw;
                                        }
                                    }


                                    _Variant[i]._bufIndices.SetData(indexData, 0, indexDataLength);



                                    // The id is read before the increment: with iBufferId at 7
                                    // this variant gets 7 and the caller sees 8 afterwards.
                                    _Variant[i]._iBufferId = iBufferId++;

                                    {
                                        // Every non-empty tile and segment of the variant receives
                                        // the same vertex buffer, index buffer and id, so they
                                        // share one buffer pair per variant.
                                        var data = _Variant[i]._arrTINTiles;
                                        int iUpperX = data.GetUpperBound(0);
                                        int iUpperY = data.GetUpperBound(1);
                                        for (int x = data.GetLowerBound(0); x <= iUpperX; x++)
                                        {
                                            for (int y = data.GetLowerBound(1); y <= iUpperY; y++)
                                            {
                                                var segment = data[x, y];
                                                if (segment != null && !segment.IsEmpty)
                                                {
                                                    segment.SetBuffers(_Variant[i]._bufVertices, _Variant[i]._bufIndices,
                                                        _Variant[i]._iBufferId);
                                                }
                                            }
                                        }

                                        var data2 = _Variant[i]._arrSegments;
                                        iUpperX = data2.GetUpperBound(0);
                                        iUpperY = data2.GetUpperBound(1);
                                        for (int x = data2.GetLowerBound(0); x <= iUpperX; x++)
                                        {
                                            for (int y = data2.GetLowerBound(1); y <= iUpperY; y++)
                                            {
                                                Segment segment = data2[x, y];
                                                if (segment != null && !segment.IsEmpty)
                                                {
                                                    segment.SetBuffers(_Variant[i]._bufVertices, _Variant[i]._bufIndices,
                                                        _Variant[i]._iBufferId);
                                                }
                                            }
                                        }
                                    }
                                    // Set only on this load path, which is why unloading alone
                                    // returns false.
                                    bLoadedMem = true;
                            }
                        }

                    }
                }
            }

            return bLoadedMem;
        }



        /// <summary>
        /// Subtracts the translation from each vertex position directly in the pinned byte array,
        /// reading it as floats, eight per vertex, with the position in floats 5 to 7. The vertex
        /// count is arrVbLength divided by VertexTextureNormalPosition.SizeInBytes, so trailing
        /// bytes shorter than one vertex are left untouched.
        /// </summary>
        internal static unsafe void TransformBlockToLocalCoordinateSystem_unsafe(byte[] arrVb, int arrVbLength, float transX, float transY, float transZ)
        {
            // Theory: It may hurt to work with large floats in the collision, if the collision calculation is not double.
            //         -32.123 has larger float[] distances than 1.233
            // Approach:subtract the translate from each vertex BEFORE setting the buffers in DirectX,
            // to make the calculation consistent.

            fixed (byte* pArrVb = arrVb)
            {
                float* pfArrVb = (float*)pArrVb;
                int vbSizeInVertices = arrVbLength / Shared.Classes.VertexTextureNormalPosition.SizeInBytes;

                // you have 8 floats per VertexDeclaration, skip the first 5 floats
                int i = 5;
                // i starts at 5, the loop writes floats 5, 6 and 7, then moves i from 7 to 13, the
                // position of vertex 1. Vertex j thus uses floats 8j+5 to 8j+7, for example 21 to
                // 23 when j = 2.
                for (int j = 0; j < vbSizeInVertices; j++)
                {
                    pfArrVb[i++] -= transX;
                    pfArrVb[i++] -= transY;
                    pfArrVb[i] -= transZ;
                    i += 6;
                }
            }
        }

        /// <summary>
        /// Managed counterpart of TransformBlockToLocalCoordinateSystem_unsafe over the whole
        /// array, using a reader and a writer on one MemoryStream.
        /// </summary>
        private static void TransformBlockToLocalCoordinateSystem(byte[] arrvb, float transX, float transY, float transZ)
        {
            // Theory: It may hurt to work with large floats in the collision, if the collision calculation is not double.
            //         -32.123 has larger float[] distances than 1.233
            // Approach:subtract the translate from each vertex BEFORE setting the buffers in DirectX,
            // to make the calculation consistent.

            int vbSizeInVertices = arrvb.Length / Shared.Classes.VertexTextureNormalPosition.SizeInBytes;

            MemoryStream ms = new MemoryStream(arrvb);
            BinaryReader rdr = new BinaryReader(ms);
            BinaryWriter wrt = new BinaryWriter(ms);

            // Per vertex the stream skips 20 bytes, reads 12, steps back 12 and writes 12, ending
            // 32 bytes past where the vertex began, which is the next vertex's start with a
            // 32-byte layout.
            for (int j = 0; j < vbSizeInVertices; j++)
            {
                // vertex coordinate follows texture and normal in the vertex stream
                ms.Position += 5 * 4; // 5 floats ahead
                float vx = rdr.ReadSingle();
                float vy = rdr.ReadSingle();
                float vz = rdr.ReadSingle();

                // transform
                vx -= transX;
                vy -= transY;
                vz -= transZ;

                ms.Position -= 3 * 4; // rewind ms before writing new data
                wrt.Write(vx);
                wrt.Write(vy);
                wrt.Write(vz);
                wrt.Flush();
            }
        }


        /// <summary>
        /// Builds the single older-format variant: allocates both GPU buffers under
        /// ResetDeviceLock, then reads strFilename as one byte sequence whose first
        /// _iVertexBufferSize bytes are vertices and whose next _iIndexBufferSize bytes are
        /// indices. Example: with a 32000-byte vertex part and a 3000-byte index part, the indices
        /// are read from offset 32000. Collision, translation, upload and handing buffers to
        /// segments follow the same order as in CreateBuffers_3. Always returns true.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "br2", Justification = "Microsoft Bug in BinaryReader")]
        private bool CreateBuffers_2(string strFilename, ref int iBufferId, GraphicsDevice dxDevice, bool bInitCollision)
        {
            int vertexSize = Shared.Classes.VertexTextureNormalPosition.SizeInBytes;
            Type vertextype = typeof(Shared.Classes.VertexTextureNormalPosition);

            lock (BasicRuntime.ResetDeviceLock)
            {
                _Variant[0]._bufVertices = new VertexBuffer(dxDevice, vertextype, _Variant[0]._iVertexBufferSize / vertexSize, BufferUsage.WriteOnly);

                // for some reason the XNA call to setup Index buffers isn't thread-safe, so lock it by
                // locking the shared GraphicsDevice
                _Variant[0]._bufIndices = new IndexBuffer(dxDevice, _Variant[0]._iIndexBufferSize, BufferUsage.None, _Variant[0]._indexSize);
            }

            using (var crds = new BinaryBuffer(strFilename))
            {
                byte[] vertexData = new byte[_Variant[0]._iVertexBufferSize];
                crds.CopyToBuffer(0, vertexData);

                byte[] indexData = new byte[_Variant[0]._iIndexBufferSize];
                crds.CopyToBuffer(_Variant[0]._iVertexBufferSize, indexData);

                Segment[,] data;
                int iUpperX, iUpperY;

                // As in CreateBuffers_3, collision setup comes before the translation, and only
                // non-null, non-empty segments take part.
                if (bInitCollision)
                {
                    data = _Variant[0]._arrSegments;
                    iUpperX = data.GetUpperBound(0);
                    iUpperY = data.GetUpperBound(1);
                    for (int x = data.GetLowerBound(0); x <= iUpperX; x++)
                    {
                        for (int y = data.GetLowerBound(1); y <= iUpperY; y++)
                        {
                            var segment = data[x, y];
                            if (segment != null && !segment.IsEmpty)
                            {
                                segment.InitCollision(vertexSize, _Variant[0].IndexSizeBytes, vertexData, vertexData.Length, indexData, indexData.Length);
                            }
                        }
                    }
                }
                _bCollisionLoaded = bInitCollision;

                if (IsTransformedToLocal)
                {
                    TransformBlockToLocalCoordinateSystem_unsafe(vertexData, vertexData.Length, Translation.X, Translation.Y, Translation.Z);
                }

                _Variant[0]._bufVertices.SetData(vertexData);
                _Variant[0]._bufVertices.Tag = VertexFormat;

                // setting the Tag so that we know wich vertex buffers to convert when resetting the GPU devices
                _Variant[0]._bufIndices.SetData(indexData);
                // Same id rule as CreateBuffers_3: this buffer pair takes the current value, then
                // the counter moves on.
                _Variant[0]._iBufferId = iBufferId++;

                data = _Variant[0]._arrSegments;
                iUpperX = data.GetUpperBound(0);
                iUpperY = data.GetUpperBound(1);
                for (int x = data.GetLowerBound(0); x <= iUpperX; x++)
                {
                    for (int y = data.GetLowerBound(1); y <= iUpperY; y++)
                    {
                        Segment segment = data[x, y];
                        if (segment != null && !segment.IsEmpty)
                        {
                            segment.SetBuffers(_Variant[0]._bufVertices, _Variant[0]._bufIndices, _Variant[0]._iBufferId);
                        }
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Loads collision for this instance through the path matching its format, then for every
        /// attached instance; returns true when any of them loaded collision during this call.
        /// </summary>
        internal bool LoadCollision(IPathProvider pathProvider)
        {
            bool b;
            if (_bIsCCF3)
            {
                b = LoadCollision_3(pathProvider);
            }
            else
            {
                b = LoadCollision_2(pathProvider);
            }

            if (_listOtherURLBlocks != null)
            {
                foreach (BlockGeometry other in _listOtherURLBlocks)
                {
                    b |= other.LoadCollision(pathProvider);
                }
            }
            return b;
        }


        /// <summary>
        /// Reads the block's .ccb file, located by appending the block index and extension to
        /// CurrentModelPath(Url), and initialises collision for every non-null segment of variant
        /// 0, empty ones included, without any translation. Returns false when collision is already
        /// loaded, when the segment grid is missing, or when any exception occurs; in that last
        /// case the flag stays false, so a later call tries again.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "br")]
        private bool LoadCollision_2(IPathProvider pathProvider)
        {
            try
            {
                if (!_bCollisionLoaded && _Variant[0]._arrSegments != null)
                {
                    using (var crds = new BinaryBuffer(pathProvider.CurrentModelPath(Url) + BlockIdx + ".ccb"))
                    {
                        int vertexSize = Shared.Classes.VertexTextureNormalPosition.SizeInBytes;
                        byte[] vertexData = new byte[_Variant[0]._iVertexBufferSize];
                        crds.CopyToBuffer(0, vertexData);

                        byte[] indexData = new byte[_Variant[0]._iIndexBufferSize];
                        crds.CopyToBuffer(_Variant[0]._iVertexBufferSize, indexData);

                        var data = _Variant[0]._arrSegments;
                        int iUpperX = data.GetUpperBound(0);
                        int iUpperY = data.GetUpperBound(1);
                        for (int x = data.GetLowerBound(0); x <= iUpperX; x++)
                        {
                            for (int y = data.GetLowerBound(1); y <= iUpperY; y++)
                            {
                                Segment segment = data[x, y];
                                if (segment != null)
                                {
                                    segment.InitCollision(vertexSize, _Variant[0].IndexSizeBytes, vertexData, vertexData.Length, indexData, indexData.Length);
                                }
                            }
                        }
                    }
                    _bCollisionLoaded = true;
                    return true;
                }
            }
            catch (Exception)
            {
                // Ignore for Pick; Pick might have been started before Collision Data was loaded
            }
            return false;
        }

        /// <summary>
        /// For every stored variant with a segment or tile grid, reads that variant's stream from
        /// the block's .ccb container and initialises collision for all non-null segments and
        /// tiles, whether or not the variant is currently enabled for rendering. A variant count
        /// mismatch throws inside the try, is swallowed, and yields false. The flag becomes true
        /// once the loop ends, even if no variant had data.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "br")]
        private bool LoadCollision_3(IPathProvider pathProvider)
        {
            try
            {
                if (!_bCollisionLoaded)
                {
                    using (Container container = new Container(pathProvider.CurrentModelPath(Url) + BlockIdx + ".ccb"))
                    {
                        if (container.VariantCount + 1 != _Variant.Length)
                        {
                            throw new Exception("Unexpected VariantCount");
                        }

                        // Variant 0 => hi res
                        // Variant 1 => standard
                        // Variant 2 => low 1
                        // Variant 3 => low 2
                        for (int i = 0; i < _Variant.Length; i++)
                        {
                            var variant = _Variant[i];
                            if (variant != null)
                            {
                                if (variant._arrSegments != null || variant._arrTINTiles != null)
                                {
                                    Stream s = container.GetVariantStream(i);
                                    if (s.Length > 0)
                                    {
                                        var ccb = new CCB(s);

                                        byte[] vertexData;
                                        int vertexDataLength;
                                        byte[] indexData;
                                        int indexDataLength;
                                        ccb.GetRawBufferArrays(out vertexData, out vertexDataLength, out indexData, out indexDataLength);


                                        if (variant._arrSegments != null)
                                        {
                                            var data = variant._arrSegments;
                                            int iUpperX = data.GetUpperBound(0);
                                            int iUpperY = data.GetUpperBound(1);
                                            for (int x0 = data.GetLowerBound(0); x0 <= iUpperX; x0++)
                                            {
                                                for (int y0 = data.GetLowerBound(1); y0 <= iUpperY; y0++)
                                                {
                                                    var segment = data[x0, y0];
                                                    if (segment != null)
                                                    {
                                                        segment.InitCollision(Shared.Classes.VertexTextureNormalPosition.SizeInBytes,
                                                            variant.IndexSizeBytes,
                                                            vertexData, vertexDataLength,
                                                            indexData, indexDataLength);
                                                    }
                                                }
                                            }
                                        }

                                        if (variant._arrTINTiles != null)
                                        {
                                            var data = variant._arrTINTiles;
                                            int iUpperX = data.GetUpperBound(0);
                                            int iUpperY = data.GetUpperBound(1);
                                            for (int x0 = data.GetLowerBound(0); x0 <= iUpperX; x0++)
                                            {
                                                for (int y0 = data.GetLowerBound(1); y0 <= iUpperY; y0++)
                                                {
                                                    var segment = data[x0, y0];
                                                    if (segment != null)
                                                    {
                                                        segment.InitCollision(Shared.Classes.VertexTextureNormalPosition.SizeInBytes,
                                                            variant.IndexSizeBytes,
                                                            vertexData, vertexDataLength,
                                                            indexData, indexDataLength);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    _bCollisionLoaded = true;
                    return true;
                }
            }
            catch (Exception)
            {
                // Ignore for Pick; Pick might have been started before Collision Data was loaded
            }
            return false;
        }


        /// <summary>
        /// Releases what this instance and its attached instances hold: each variant slot is
        /// cleared first, then, under the index buffer's lock, its segments and tiles are disposed
        /// and both GPU buffers released. Segments and tiles are disposed only inside the
        /// index-buffer branch, so a variant that never got buffers is just removed from its slot.
        /// Attached instances are disposed and the list dropped; Urls is left as it is.
        /// </summary>
        public void Dispose(ITextureCache textureCache)
        {
            for (int i = 0; i < _Variant.Length; i++)
            {
                BlockGeometryVariant bgv = _Variant[i];
                if (bgv != null)
                {
                    // The slot is emptied before anything is released, so methods that test the
                    // slot for null stop seeing this variant right away.
                    _Variant[i] = null;
                    IndexBuffer obj = bgv._bufIndices;
                    if (obj != null)
                    {
                        // Same lock object as the unload step in CreateBuffers_3.
                        lock (obj)
                        {
                            if (bgv._arrSegments != null)
                            {
                                var data = bgv._arrSegments;
                                int iUpperX = data.GetUpperBound(0);
                                int iUpperY = data.GetUpperBound(1);
                                for (int x = data.GetLowerBound(0); x <= iUpperX; x++)
                                {
                                    for (int y = data.GetLowerBound(1); y <= iUpperY; y++)
                                    {
                                        Segment segment = data[x, y];
                                        if (segment != null)
                                        {
                                            segment.Dispose(textureCache);
                                        }
                                    }
                                }

                                bgv._arrSegments = null;
                            }



                            if (bgv._arrTINTiles != null)
                            {
                                var data = bgv._arrTINTiles;
                                int iUpperX = data.GetUpperBound(0);
                                int iUpperY = data.GetUpperBound(1);
                                for (int x = data.GetLowerBound(0); x <= iUpperX; x++)
                                {
                                    for (int y = data.GetLowerBound(1); y <= iUpperY; y++)
                                    {
                                        TINTile segment = data[x, y];
                                        if (segment != null)
                                        {
                                            segment.Dispose(textureCache);
                                        }
                                    }
                                }
                                bgv._arrTINTiles = null;
                            }

                            _bCollisionLoaded = false;

                            if (bgv._bufVertices != null)
                            {
                                bgv._bufVertices.Dispose();
                                bgv._bufVertices = null;
                            }

                            obj.Dispose();
                            bgv._bufIndices = null;
                            bgv._iBufferId = -1;
                        }
                    }
                }
            }

            if (_listOtherURLBlocks != null)
            {
                foreach (BlockGeometry other in _listOtherURLBlocks)
                {
                    other.Dispose(textureCache);
                }
                _listOtherURLBlocks = null;
            }
        }

        /// <summary>
        /// Asks segments, tiles or both, as chosen by the two flags, to release their textures
        /// through textureCache while keeping collision data; bKeepZeroReferencedTexturesAlive is
        /// passed through unchanged. Attached instances get the same call.
        /// </summary>
        public void DisposeTextures(bool bDisposeSegments, bool bDisposeTIN, bool bKeepZeroReferencedTexturesAlive, ITextureCache textureCache)
        {
            for (int i = 0; i < _Variant.Length; i++)
            {
                BlockGeometryVariant bgv = _Variant[i];
                if (bgv != null)
                {
                    if (bgv._arrSegments != null && bDisposeSegments)
                    {
                        var data = bgv._arrSegments;
                        int iUpperX = data.GetUpperBound(0);
                        int iUpperY = data.GetUpperBound(1);
                        for (int x = data.GetLowerBound(0); x <= iUpperX; x++)
                        {
                            for (int y = data.GetLowerBound(1); y <= iUpperY; y++)
                            {
                                Segment segment = data[x, y];
                                if (segment != null)
                                {
                                    segment.DisposeTextures(textureCache, bKeepZeroReferencedTexturesAlive, false); // textures, but not collision!
                                }
                            }
                        }
                    }

                    if (bgv._arrTINTiles != null && bDisposeTIN)
                    {
                        var data = bgv._arrTINTiles;
                        int iUpperX = data.GetUpperBound(0);
                        int iUpperY = data.GetUpperBound(1);
                        for (int x = data.GetLowerBound(0); x <= iUpperX; x++)
                        {
                            for (int y = data.GetLowerBound(1); y <= iUpperY; y++)
                            {
                                TINTile segment = data[x, y];
                                if (segment != null)
                                {
                                    segment.DisposeTextures(textureCache, bKeepZeroReferencedTexturesAlive, false); // textures, but not collision!
                                }
                            }
                        }
                    }
                }
            }
            // Cleared although segment and tile collision is kept, so the next LoadCollision call
            // reads collision data again.
            _bCollisionLoaded = false;


            if (_listOtherURLBlocks != null)
            {
                foreach (BlockGeometry other in _listOtherURLBlocks)
                {
                    other.DisposeTextures(bDisposeSegments, bDisposeTIN, bKeepZeroReferencedTexturesAlive, textureCache);
                }
            }
        }


        /// <summary>
        /// Drops the collision data of every segment and tile in every variant, here and in
        /// attached instances, and clears the flag so LoadCollision can rebuild it.
        /// </summary>
        internal void DisposeCollision()
        {
            for (int i = 0; i < _Variant.Length; i++)
            {
                BlockGeometryVariant bgv = _Variant[i];
                if (bgv != null)
                {
                    if (bgv._arrSegments != null)
                    {
                        var data = bgv._arrSegments;
                        int iUpperX = data.GetUpperBound(0);
                        int iUpperY = data.GetUpperBound(1);
                        for (int x = data.GetLowerBound(0); x <= iUpperX; x++)
                        {
                            for (int y = data.GetLowerBound(1); y <= iUpperY; y++)
                            {
                                Segment segment = data[x, y];
                                if (segment != null)
                                {
                                    segment.DisposeCollision();
                                }
                            }
                        }
                    }
                    if (bgv._arrTINTiles != null)
                    {
                        var data = bgv._arrTINTiles;
                        int iUpperX = data.GetUpperBound(0);
                        int iUpperY = data.GetUpperBound(1);
                        for (int x = data.GetLowerBound(0); x <= iUpperX; x++)
                        {
                            for (int y = data.GetLowerBound(1); y <= iUpperY; y++)
                            {
                                TINTile segment = data[x, y];
                                if (segment != null)
                                {
                                    segment.DisposeCollision();
                                }
                            }
                        }
                    }
                }
            }
            _bCollisionLoaded = false;

            if (_listOtherURLBlocks != null)
            {
                foreach (BlockGeometry other in _listOtherURLBlocks)
                {
                    other.DisposeCollision();
                }
            }
        }


        /// <summary>
        /// When url is this instance's Url, sets texture data on the segment at localSegmentIdx in
        /// every variant that has one and returns whether any was found, without consulting
        /// attached instances. Otherwise the first attached instance with that Url handles the call
        /// and its result is returned, or false when none matches. Example: a segment present at
        /// (3,4) in variants 1 and 2 gets texture data twice and the result is true.
        /// </summary>
        internal bool SetSegmentTextureNames(ModelUrl url, string strPathTexture, LocalSegmentIdx localSegmentIdx, ITextureCache textureCache, bool bIsCCF3)
        {
            if (url == this.Url)
            {
                // IMPORTANT: there may be more then one segment with a name, depending on the variant
                bool b = false;

                foreach (var variant in _Variant)
                {
                    if (variant != null && variant._arrSegments != null)
                    {
                        var seg = variant._arrSegments[localSegmentIdx.X, localSegmentIdx.Y];
                        if (seg != null)
                        {
                            b = true;
                            seg.SetTextureData(url, strPathTexture, textureCache, bIsCCF3);
                        }
                    }
                }
                return b;
            }
            if (_listOtherURLBlocks != null)
            {
                foreach (BlockGeometry other in _listOtherURLBlocks)
                {
                    if (url == other.Url)
                    {
                        return other.SetSegmentTextureNames(url, strPathTexture, localSegmentIdx, textureCache, bIsCCF3);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike SetSegmentTextureNames there is no URL check: the tiles at localTileIdx in every
        /// variant of this instance and of each attached instance are updated. For own tiles the
        /// SetTextureData results are OR-ed; each attached instance's result is then assigned to b,
        /// so with attached instances the value returned is the result of the last one in the list.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Lazyness")]
        internal bool SetTileTextureNames(ModelUrl url, string strPathTexture, LocalTileIdx localTileIdx, ITextureCache textureCache, bool bIsCCF3)
        {
            bool b = false;

            // IMPORTANT: there may be more then one segment with a name, depending on the variant
            {
                foreach (var variant in _Variant)
                {
                    if (variant != null && variant._arrTINTiles != null)
                    {
                        var seg = variant._arrTINTiles[localTileIdx.X, localTileIdx.Y];
                        if (seg != null)
                        {
                            b |= seg.SetTextureData(url, strPathTexture, textureCache, bIsCCF3);
                        }
                    }
                }
            }
            if (_listOtherURLBlocks != null)
            {
                foreach (BlockGeometry other in _listOtherURLBlocks)
                {
                    // Tiles in external blocks '_listOtherURLBlocks' need to be updated
                    {
                        b = other.SetTileTextureNames(url, strPathTexture, localTileIdx, textureCache, bIsCCF3);
                    }
                }
            }
            return b;
        }



        /// <summary>
        /// Attaches cgInner, geometry of the same block from another URL, after sharing tile
        /// textures in both directions. First every textured tile of this instance and its attached
        /// instances passes its texture file to the untextured tile at the same block tile index
        /// and variant in cgInner; then every textured tile of cgInner does the same for untextured
        /// tiles here and in the attached instances. Both passes hand this instance's Url to
        /// SetTextureData, and variant indices beyond either side's count are skipped.
        /// </summary>
        public void AddInner(ModelLoader loader, BlockGeometry cgInner)
        {
            // Working list of this instance plus the instances already attached; cgInner is not
            // part of it yet.
            List<BlockGeometry> outer = new List<BlockGeometry>(1 + (_listOtherURLBlocks != null ? _listOtherURLBlocks.Count : 0));
            outer.Add(this);
            if (_listOtherURLBlocks != null)
            {
                outer.AddRange(_listOtherURLBlocks);
            }
            foreach (var item in outer)
            {
                for (int iVariant = 0; iVariant < item._Variant.Length; iVariant++)
                {
                    var variant = item._Variant[iVariant];
                    if (variant != null && variant._arrTINTiles != null)
                    {
                        var data = variant._arrTINTiles;
                        int iUpperX = data.GetUpperBound(0);
                        int iUpperY = data.GetUpperBound(1);
                        for (int x = data.GetLowerBound(0); x <= iUpperX; x++)
                        {
                            for (int y = data.GetLowerBound(1); y <= iUpperY; y++)
                            {
                                TINTile thisVariantThisTile = data[x, y];

                                // Only textured tiles pass a texture on, and only to tiles that
                                // have none, so a tile that already has a texture keeps it.
                                if (thisVariantThisTile != null && thisVariantThisTile.Textured && iVariant < cgInner._Variant.Length)
                                {
                                    var inner = cgInner._Variant[iVariant];
                                    if (inner != null &&
                                        inner._arrTINTiles != null)
                                    {
                                        // Looked up by BlockTileIdx, the tile's block-local index,
                                        // so tiles at the same position in both instances are
                                        // paired.
                                        TINTile innerVariantInnerTile =
                                            inner._arrTINTiles[thisVariantThisTile.BlockTileIdx.X,
                                                thisVariantThisTile.BlockTileIdx.Y];

                                        if (innerVariantInnerTile != null && !innerVariantInnerTile.Textured)
                                        {
                                            innerVariantInnerTile.SetTextureData(Url,
                                                thisVariantThisTile.TextureFilename,
                                                loader._TextureCache,
                                                loader.Model.IsCcf3);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Copy the inner textures
            for (int iVariant = 0; iVariant < cgInner._Variant.Length; iVariant++)
            {
                // Second pass: this variable holds cgInner's variant, whose textured tiles now act
                // as the sources.
                var outerVariant = cgInner._Variant[iVariant];
                if (outerVariant != null &&
                outerVariant._arrTINTiles != null)
                {
                    var data = outerVariant._arrTINTiles;
                    int iUpperX = data.GetUpperBound(0);
                    int iUpperY = data.GetUpperBound(1);
                    for (int x = data.GetLowerBound(0); x <= iUpperX; x++)
                    {
                        for (int y = data.GetLowerBound(1); y <= iUpperY; y++)
                        {
                            TINTile thisTile = data[x, y];
                            if (thisTile != null && thisTile.Textured)
                            {
                                foreach (var innerVariant in outer)
                                {

                                    if (iVariant < innerVariant._Variant.Length)
                                    {
                                        var theVariant = innerVariant._Variant[iVariant];
                                        if (theVariant != null &&
                                            theVariant._arrTINTiles != null)
                                        {
                                            TINTile innerTile =
                                                theVariant._arrTINTiles[thisTile.BlockTileIdx.X,
                                                    thisTile.BlockTileIdx.Y];

                                            if (innerTile != null && !innerTile.Textured)
                                            {
                                                innerTile.SetTextureData(Url,
                                                    thisTile.TextureFilename,
                                                    loader._TextureCache,
                                                    loader.Model.IsCcf3);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // With no attached instances yet the list becomes a one-element array and no duplicate
            // check is made; otherwise cgInner is rejected when an attached instance already has
            // its Url.
            if (_listOtherURLBlocks == null)
            {
                _listOtherURLBlocks = new[] { cgInner };
                Urls = new ReadOnlyCollection<ModelUrl>(new[] { Url, cgInner.Url });
            }
            else
            {
                foreach (BlockGeometry cg in _listOtherURLBlocks)
                {
                    if (cg.Url == cgInner.Url)
                    {
                        if (Debugger.IsAttached) Debugger.Break();
                        // Breaks into an attached debugger before throwing.
                        throw new RuntimeException("Multiple Blocks on same URL");
                    }
                }
                // A new list and URL collection are built and swapped in instead of changing the
                // current ones, so code already holding the previous list or Urls keeps iterating
                // an unchanged collection.
                List<BlockGeometry> newList = new List<BlockGeometry>(_listOtherURLBlocks.Count + 1);
                newList.AddRange(_listOtherURLBlocks);
                newList.Add(cgInner);
                List<ModelUrl> newurl = new List<ModelUrl>(Urls.Count + 1);
                newurl.AddRange(Urls);
                newurl.Add(cgInner.Url);
                _listOtherURLBlocks = newList;
                Urls = newurl.AsReadOnly();
            }

            // Attaching geometry can only turn HasGeometry on, never off.
            HasGeometry |= cgInner.HasGeometry;
        }


        /// <summary>
        /// True when url is this instance's Url or any attached instance, at any depth, reports it
        /// loaded.
        /// </summary>
        public bool HasURLLoaded(ModelUrl url)
        {
            if (url == Url)
            {
                return true;
            }

            if (_listOtherURLBlocks != null)
            {
                foreach (BlockGeometry item in _listOtherURLBlocks)
                {
                    if (item.HasURLLoaded(url))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when, for every available variant here and in every attached instance, having
        /// buffers (_iBufferId not -1) matches the enabled flag; unavailable variants are ignored.
        /// Example: enabled {false, true, false, false} with variants 0 and 1 available and ids
        /// {-1, 5} gives true; if variant 0 still held id 3 it gives false.
        /// </summary>
        public bool CheckVariantsLoadedState(bool[] enabledVariants)
        {
            // Attached instances are checked first, and the first mismatch anywhere ends the check
            // with false.
            if (_listOtherURLBlocks != null)
            {
                foreach (BlockGeometry item in _listOtherURLBlocks)
                {
                    if (!item.CheckVariantsLoadedState(enabledVariants))
                    {
                        return false;
                    }
                }
            }

            for (int i = 0; i < _Variant.Length; i++)
            {
                if (_VariantAvailable[i])
                {
                    bool yes = enabledVariants[i];
                    bool loaded = _Variant[i]._iBufferId != -1;
                    if (yes != loaded)
                    {
                        return false;
                    }
                }
            }


            return true;
        }
    }
}
