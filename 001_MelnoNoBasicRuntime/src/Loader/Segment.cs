/*
 * Holds one grid segment of model geometry, filled from a loaded tile record by either Init_2 or
 * Init_3. Both loaders set the geometry box in the same way. It comes from the stored data or, for
 * a segment with no geometry, from the block manager's region flattened to a thin slab. Both then
 * collect the segments listed as overlapping this one and derive the grid cells the box touches
 * through CreateOverlappedList. They also record the ID start indices and the distinct IDs. Init_3
 * keeps the primitive list in _ReInitParts, so SetFilter and GetPartsByMaterial can later build
 * GeometryPart sets restricted by an object-type filter.
 */
using System;
using System.Collections.Generic;
using Shared.XML;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;

using MelnoNo.BasicRuntime.Utils;
using MelnoNo.BasicRuntime.CCF;
using SlimMath;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Geometry;


using Shared.CCF3;
using Shared.CCF3.CCG;

namespace MelnoNo.BasicRuntime.Loader
{
	/// <summary>
	/// Holds vertex and index data for a model part.
	/// </summary>
	internal class Segment : AbstractRaster<LocalSegmentIdx, GlobalSegmentIdx>
    {
	    /// <summary>
	    /// Set once in the constructor. Its LocalIdx is what the base raster receives as the local
	    /// index.
	    /// </summary>
	    public BlockSegmentIdx BlockSegmentIdx { get; private set; }
	    /// <summary>
	    /// Stays null until Init_2 or Init_3 runs, and CreateOverlappedList handles that null case.
	    /// </summary>
	    private BoundingBox3D _GeometryBox;

        /// <summary>
        /// Holds indices of the segments referenced as overlapping this segment
        /// </summary>
        internal List<BlockSegmentIdx> OverlappingSegments { get; set; }

        /// <summary>
        /// all global Segment-indices which touch the BoundingBox
        /// </summary>
        internal List<BlockSegmentIdx> OverlappedSegments { get; set; }

        /// <summary>
        /// Holds indices and offsets of IDs
        /// </summary>
        public IList<Pair<int, string>> BindingsIBidx2Id { get; protected set; }

        /// <summary>
        /// Holds IDs of this segment
        /// </summary>
        public IList<string> BuildingIDs { get; protected set; }

        /// <summary>
        /// Only Init_3 assigns this. After Init_2 it stays null, and SetFilter then does nothing
        /// beyond storing the filter.
        /// </summary>
        private List<Shared.CCF3.CCG.SegmentListElement.PrimitiveListElement> _ReInitParts;
        /// <summary>
        /// Stored by SetFilter even when no parts are rebuilt, so GetPartsByMaterial always uses
        /// the latest filter.
        /// </summary>
        private ObjectTypeFilter _curFilter;

        /// <summary>
        /// Builds new GeometryPart objects on each call from the stored primitives under the
        /// current filter. It passes false as the last argument where Init_3 passes true.
        /// </summary>
        internal override IEnumerable<GeometryPart> GetPartsByMaterial()
        {
            var materialPartsSorted = Shared.CCF3.CCG.SegmentListElement.GetPrimitiveList(_ReInitParts, _curFilter, false);
            var materialPartsMain = new List<GeometryPart>(materialPartsSorted.Count);
            foreach (var part in materialPartsSorted)
            {
                var geom = new GeometryPart(this);
                geom.Init_3(part);
                materialPartsMain.Add(geom);
            }
            return materialPartsMain;
        }

	    /// <summary>
	    /// Returns null until one of the Init methods has run.
	    /// </summary>
	    public override BoundingBox3D GeometryBox { get { return _GeometryBox; } }
		
		/// <summary>
		/// Constructor
		/// </summary>
        internal Segment(ModelUrl url, int iVariant, BlockSegmentIdx blockIdx, GlobalSegmentIdx globalIdx, BlockGeometry parent) : base(url, iVariant, blockIdx.LocalIdx, globalIdx, parent)
        {
            BlockSegmentIdx = blockIdx;
        }

        /// <summary>
        /// Runs the base cleanup first and then drops the ID lists. The overlap lists are left as
        /// they are.
        /// </summary>
        internal override void Dispose(ITextureCache textureCache)
		{
            base.Dispose(textureCache);
            BindingsIBidx2Id = null;
		    BuildingIDs = null;
		}



        /// <summary>
        /// VertexCount is taken directly from the tile's vertex count, while FaceCount is added up
        /// from the parts it builds.
        /// </summary>
        internal void Init_2(CCGTile ccgCcg, BlockIdx blockIdx, BlockManager blockManager)
        {
            TextureFilename = null;
            OverlappingSegments = new List<BlockSegmentIdx>();

            VertexCount = ccgCcg.VerticeCount;
            // With no vertices, no parts are created, and the box is derived from the segment's
            // grid region instead.
            if (VertexCount > 0)
            {
                _GeometryBox = new BoundingBox3D(ccgCcg.GeometryBox.CenterPoint, (float)ccgCcg.GeometryBox.Width, (float)ccgCcg.GeometryBox.Height, (float)ccgCcg.GeometryBox.Depth);
                GeometryPartsMain = new List<GeometryPart>(ccgCcg.GeometryPartList.Count);
                foreach (var part in ccgCcg.GeometryPartList.CCGGeometryPart)
                {
                    var t = new GeometryPart(this);
                    t.Init_2(part);
                    FaceCount += t.FaceCount;
                    GeometryPartsMain.Add(t);
                }
            }
            else
            {
                Vector3 llf;
                Vector3 ruh;
                // Keeps the segment's footprint but sets the up axis to the range -1..0. For
                // example, with Y up, a region (10,5,20)-(30,8,40) becomes (10,-1,20)-(30,0,40),
                // so the overlap computation still has a box.
                blockManager.GetSegmentRegion(IdxGlobal, out llf, out ruh);
                if (Location.UpAxis == CoordinateSystemAxis.Y)
                {
                    llf.Y = -1;
                    ruh.Y = 0;
                }
                else
                {
                    llf.Z = -1;
                    ruh.Z = 0;
                }
                _GeometryBox = new BoundingBox3D(llf, ruh);
            }

            // TileReference entries point to segments in this same block (blockIdx).
            // BlockReference entries carry their own block indices.
            if (ccgCcg.OverlappingGeometryBoxes != null)
            {
                if (ccgCcg.OverlappingGeometryBoxes.TileReference != null)
                {
                    foreach (var circumrect in ccgCcg.OverlappingGeometryBoxes.TileReference)
                    {
                        OverlappingSegments.Add(new BlockSegmentIdx(blockIdx, circumrect.IndexX, circumrect.IndexZ));
                    }
                }
                if (ccgCcg.OverlappingGeometryBoxes.BlockReference != null)
                {
                    foreach (var circumrect in ccgCcg.OverlappingGeometryBoxes.BlockReference)
                    {
                        OverlappingSegments.Add(new BlockSegmentIdx(
                            new BlockIdx(circumrect.BlockIndexX, circumrect.BlockIndexZ),
                            circumrect.TileReference.IndexX, circumrect.TileReference.IndexZ));
                    }
                }
            }


            // Must run after _GeometryBox is set, because the touched cells are derived from that
            // box.
            CreateOverlappedList(blockManager);

            // Each non-null BuildingID is deciphered with one shared Blowfish instance. Bindings
            // with a null ID are skipped.
            if (ccgCcg.IDBindings != null && ccgCcg.IDBindings.Count > 0)
            {
                Blowfish blowfish = new Blowfish("<blowfish-key>");

                var listIDStarts = new List<Pair<int, string>>(ccgCcg.IDBindings.Count);
                var mapIDNames = new Dictionary<string, object>();
                foreach (IDBinding binding in ccgCcg.IDBindings)
                {
                    if (binding.BuildingID != null)
                    {
                        string decipheredId = binding.BuildingID;
                        blowfish.Decipher(ref decipheredId);
                        listIDStarts.Add(new Pair<int, string>(binding.StartIndex, decipheredId));
                        // The dictionary serves as a set, so an ID bound at several start indices
                        // appears once in BuildingIDs but once per binding in BindingsIBidx2Id.
                        mapIDNames[decipheredId] = null;
                    }
                }
                // The capacity was the full binding count, and skipped null IDs can leave it
                // larger than needed.
                listIDStarts.TrimExcess();
                BindingsIBidx2Id = listIDStarts.AsReadOnly();
                BuildingIDs = new List<string>(mapIDNames.Keys).AsReadOnly();
            }
        }


        /// <summary>
        /// Unlike Init_2, VertexCount is reset to 0 and added up from the parts built from the
        /// primitive list.
        /// </summary>
        internal void Init_3(Shared.CCF3.CCG.SegmentListElement ccgCcgSegment, BlockIdx blockIdx, BlockManager blockManager)
        {
            TextureFilename = null;
            OverlappingSegments = new List<BlockSegmentIdx>();

            VertexCount = 0;


            // if there are Geometry-Parts, get values from them
            if (ccgCcgSegment.SegmentPrimitiveCount > 0)
            {
                // The box comes straight from the two stored corner points.
                Vector3 floatFrontLeftLower = new Vector3(ccgCcgSegment.SegmentBoundingBox.LowerFrontLeft_X, ccgCcgSegment.SegmentBoundingBox.LowerFrontLeft_Y, ccgCcgSegment.SegmentBoundingBox.LowerFrontLeft_Z);
                Vector3 floatBackRightUpper = new Vector3(ccgCcgSegment.SegmentBoundingBox.UpperBackRight_X, ccgCcgSegment.SegmentBoundingBox.UpperBackRight_Y, ccgCcgSegment.SegmentBoundingBox.UpperBackRight_Z);
                _GeometryBox = new BoundingBox3D(floatFrontLeftLower, floatBackRightUpper);

                // Kept so that SetFilter and GetPartsByMaterial can rebuild parts later.
                _ReInitParts = ccgCcgSegment.PrimitiveList;
                // A null filter gives the unfiltered set that makes up GeometryPartsMain.
                var materialPartsSorted = Shared.CCF3.CCG.SegmentListElement.GetPrimitiveList(_ReInitParts, null, true);
                GeometryPartsMain = new List<GeometryPart>(materialPartsSorted.Count);
                foreach (var part in materialPartsSorted)
                {
                    var geom = new GeometryPart(this);
                    geom.Init_3(part);
                    FaceCount += geom.FaceCount;
                    VertexCount += geom.NumVertices;
                    GeometryPartsMain.Add(geom);
                }
            }
            else // use values from blocks
            {
                Vector3 llf;
                Vector3 ruh;
                // Same empty-segment handling as Init_2: the footprint comes from the grid region,
                // and the up axis is set to -1..0.
                blockManager.GetSegmentRegion(IdxGlobal, out llf, out ruh);
                if (Location.UpAxis == CoordinateSystemAxis.Y)
                {
                    llf.Y = -1;
                    ruh.Y = 0;
                }
                else
                {
                    llf.Z = -1;
                    ruh.Z = 0;
                }

                _GeometryBox = new BoundingBox3D(llf, ruh);
            }

            // Own overlaps reuse this segment's blockIdx. Other overlaps supply their own block
            // index, and the *Y fields serve as the second grid coordinate.
            if (ccgCcgSegment.OverlapsOtherCount>0 ||ccgCcgSegment.OverlapsOwnCount>0 )
            {
                if (ccgCcgSegment.OverlapsOwnCount > 0)
                {
                    foreach (var circumrect in ccgCcgSegment.OwnOverlapsList)
                    {
                        OverlappingSegments.Add(new BlockSegmentIdx( blockIdx, circumrect.OwnOverlapSegmentIndexX, circumrect.OwnOverlapSegmentIndexY));
                    }  
                }
                if (ccgCcgSegment.OverlapsOtherCount > 0)
                {
                    foreach (var circumrect in ccgCcgSegment.OtherOverlapsList)
                    {
                        OverlappingSegments.Add(new BlockSegmentIdx( new BlockIdx(circumrect.OtherOverlapBlockIndexX, circumrect.OtherOverlapBlockIndexY), circumrect.OtherOverlapSegmentIndexX, circumrect.OtherOverlapSegmentIndexY));
                    }  
                }
            }


            CreateOverlappedList(blockManager);


            // Here IDs are looked up in a string table with no null check. Duplicates again
            // collapse in BuildingIDs.
            if (ccgCcgSegment.IDMarkerCount > 0)
            {
                var listIDStarts = new List<Pair<int, string>>(ccgCcgSegment.IDMarkerCount);
                var mapIDNames = new Dictionary<string, object>();
                foreach (var marker in ccgCcgSegment.IDMarkerList)
                {
                    string id = marker.GetIDFromStringTable();
                    listIDStarts.Add(new Pair<int, string>(marker.MarkerStartIndex, id));
                    mapIDNames[id] = null;
                }
                listIDStarts.TrimExcess();
                BindingsIBidx2Id = listIDStarts.AsReadOnly();
                BuildingIDs = new List<string>(mapIDNames.Keys).AsReadOnly();

                // Clears the marker list on the source element once its entries have been copied
                // into this segment.
                ccgCcgSegment.IDMarkerList = null;
            }
        }
        /// <summary>
        /// Lists every grid segment touched by the geometry box. Ranges include both corners and
        /// index 0 on either axis is left out. Example: corner indices (2,3) and (4,5) give x 2..4
        /// and z 3..5, which is 9 entries.
        /// </summary>
        private void CreateOverlappedList(BlockManager blockManager)
        {
            if (_GeometryBox != null)
            {
                // The box corners are mapped to global segment indices. Each index's Y component
                // is used as the z range of the loops below.
                var globalIdxRUB = blockManager.GetGlobalSegmentIdx(_GeometryBox.LeftLowerFront.Model);
                var globalIdxRBF = blockManager.GetGlobalSegmentIdx(_GeometryBox.RightUpperBack.Model);

                // The capacity counts the whole rectangle, including any column or row at index 0.
                // For example, x -1..1 and z 2..3 reserve 6 slots, but only 4 entries are added
                // because x = 0 is skipped.
                OverlappedSegments = new List<BlockSegmentIdx>((globalIdxRBF.X - globalIdxRUB.X + 1) * (globalIdxRBF.Y - globalIdxRUB.Y + 1));

                for (int x = globalIdxRUB.X; x <= globalIdxRBF.X; x++)
	            {
                    if (x == 0) // skip position zero
                        continue;
                    for (int z = globalIdxRUB.Y; z <= globalIdxRBF.Y; z++)
                    {
                        if (z == 0)
                            continue;

                        var blockTileIdx = blockManager.GetBlockSegmentIdx(new GlobalSegmentIdx(x, z));
                        OverlappedSegments.Add(blockTileIdx);
                    }
                }
            }
            else
            {
                OverlappedSegments = new List<BlockSegmentIdx>(0);
            }
        }



        /// <summary>
        /// Segments loaded by Init_2 only store the filter. Otherwise the textures of the previous
        /// filtered parts are released before those parts are cleared.
        /// </summary>
        internal void SetFilter(ITextureCache textureCache, ObjectTypeFilter filter)
        {
            _curFilter = filter;
            if (_ReInitParts == null)
                return;

            if (GeometryPartsFiltered != null)
            {
                foreach (var geometryPart in GeometryPartsFiltered)
                {
                    geometryPart.DisposeTexture(textureCache);
                }
                GeometryPartsFiltered.Clear();
            }

            // No filter, or an all-inclusive one, means only the main parts are used. Their
            // attached filtered sub-parts are reset.
            if (filter == null || filter.IsEverything)
            {
                GeometryPartsFiltered = null;
                GeometryPartsOnlyMaterials = null;
                foreach (var geomMain in GeometryPartsMain)
                    geomMain.ResetFilteredSubParts(textureCache);
                return;
            }


            // Main parts are keyed by TextureIndex. If two parts share an index, the later one
            // wins.
            var texMap = new Dictionary<int, GeometryPart>(GeometryPartsMain.Count);
            foreach (var geomMain in GeometryPartsMain)
            {
                texMap[geomMain.TextureIndex] = geomMain;
                geomMain.ResetFilteredSubParts(textureCache);
            }


            var filteredParts = Shared.CCF3.CCG.SegmentListElement.GetFilteredLeafs(_ReInitParts, filter);
            GeometryPartsFiltered = new List<GeometryPart>(filteredParts.Count);
            foreach (var part in filteredParts)
            {
                var geomFiltered = new GeometryPart(this);
                geomFiltered.Init_3(part);
                GeometryPartsFiltered.Add(geomFiltered);
                // Each filtered part's TextureIndex must match a main part's index, or the
                // dictionary indexer throws KeyNotFoundException.
                texMap[geomFiltered.TextureIndex].AddFilteredSubPart(geomFiltered, textureCache);
            }
        }


        /// <summary>
        /// The triangle ID carries this segment's variant, URL and global index along with the
        /// three corner locations.
        /// </summary>
        internal override IObjectId GetIObjectIdInstance(int iIndex, Location pos1, Location pos2, Location pos3)
        {
            return new SegmentTriangleId(iIndex, Variant, pos1, pos2, pos3, Url, IdxGlobal);
        }
	    /// <summary>
	    /// Passes every argument through except the texture cache, which the base receives as null.
	    /// </summary>
	    internal override bool SetTextureData(ModelUrl textureUrl, string strPathTexture, ITextureCache textureCache, bool bIsCCF3)
	    {
	        return base.SetTextureData(textureUrl, strPathTexture, null, bIsCCF3);
	    }
	}
}
