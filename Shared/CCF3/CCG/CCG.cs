using System;
using System.Collections.Generic;
using System.IO;
using Shared.Classes;

namespace Shared.CCF3.CCG
{
    /// <summary>
    /// The geometry description of one variant of a block (a stream of a .ccg container): which
    /// tiles (terrain) and segments (objects) it has, where their primitives lie in the block's
    /// buffers (.ccb), their boxes, overlaps and object ids.
    /// Layout (little endian, BinaryReader types): "CCG3", int32 BlockBitMask, int32 string count
    /// and the strings of the id table, int32 tile count and the tiles, int32 segment count and
    /// the segments (see TileListElement and SegmentListElement).
    /// </summary>
    public class CCG
    {
        public const string Magic = "CCG3";

        public BlockIdx BlockIdx { get; private set; }

        public Tools.Enum<BlockBitMask> BlockBitMask { get; private set; }

        internal List<string> StringTable { get; private set; }

        public List<TileListElement> TileList { get; private set; }

        public List<SegmentListElement> SegmentList { get; private set; }

        public CCG(BlockIdx blockIdx)
        {
            BlockIdx = blockIdx;
        }

        public void Read(BinaryReader br)
        {
            string magic = new string(br.ReadChars(4));
            if (magic != Magic)
                throw new InvalidDataException("Not a block geometry of block " + BlockIdx);
            BlockBitMask = new Tools.Enum<BlockBitMask>((BlockBitMask)br.ReadInt32());

            int iStrings = ReadCount(br);
            StringTable = new List<string>(iStrings);
            for (int i = 0; i < iStrings; i++)
                StringTable.Add(br.ReadString());

            int iTiles = ReadCount(br);
            if (iTiles > 0)
            {
                TileList = new List<TileListElement>(iTiles);
                for (int i = 0; i < iTiles; i++)
                    TileList.Add(TileListElement.Read(br));
            }

            int iSegments = ReadCount(br);
            if (iSegments > 0)
            {
                SegmentList = new List<SegmentListElement>(iSegments);
                for (int i = 0; i < iSegments; i++)
                    SegmentList.Add(SegmentListElement.Read(br, this));
            }
        }

        internal static int ReadCount(BinaryReader br)
        {
            int iCount = br.ReadInt32();
            if (iCount < 0)
                throw new InvalidDataException("Negative count in block geometry");
            return iCount;
        }

        /// <summary>
        /// Throws when the description contradicts itself: ranges with negative start or count,
        /// markers naming strings the table does not hold, list lengths that differ from their
        /// counts.
        /// </summary>
        public void ConsistencyCheck()
        {
            if (TileList != null)
            {
                foreach (TileListElement tile in TileList)
                {
                    if (tile.StartIndex < 0 || tile.PrimitiveCount < 0 || tile.MinIndex < 0 || tile.NumVertices < 0)
                        throw new Exception("Block " + BlockIdx + ": tile " + tile.TileIndexX + "_" + tile.TileIndexY + " has a bad range");
                    if (tile.MinHeight > tile.MaxHeight)
                        throw new Exception("Block " + BlockIdx + ": tile " + tile.TileIndexX + "_" + tile.TileIndexY + " has min height above max height");
                }
            }
            if (SegmentList != null)
            {
                foreach (SegmentListElement segment in SegmentList)
                {
                    string strSegment = "Block " + BlockIdx + ": segment " + segment.SegmentIndexX + "_" + segment.SegmentIndexY;
                    if (segment.PrimitiveList == null || segment.PrimitiveList.Count != segment.SegmentPrimitiveCount)
                        throw new Exception(strSegment + " has " + segment.SegmentPrimitiveCount + " primitives but lists another number");
                    foreach (SegmentListElement.PrimitiveListElement p in segment.PrimitiveList)
                    {
                        if (p.StartIndex < 0 || p.PrimitiveCount < 0 || p.MinIndex < 0 || p.NumVertices < 0)
                            throw new Exception(strSegment + " has a primitive with a bad range");
                    }
                    if (segment.IDMarkerList != null)
                    {
                        foreach (SegmentListElement.IDMarker marker in segment.IDMarkerList)
                        {
                            if (marker.StringIndex < 0 || marker.StringIndex >= StringTable.Count)
                                throw new Exception(strSegment + " names id " + marker.StringIndex + " that the string table does not hold");
                        }
                    }
                }
            }
        }
    }
}
