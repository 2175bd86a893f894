using System.Collections.Generic;
using System.IO;
using Shared.Classes;

namespace Shared.CCF3.CCG
{
    /// <summary>
    /// A segment (a cell of objects) of a block geometry.
    /// Layout: int32 SegmentIndexX, int32 SegmentIndexY, the box (6 floats: lower front left
    /// x, y, z, upper back right x, y, z), int32 SegmentPrimitiveCount and the primitives, int32
    /// OverlapsOwnCount and that many (int32 x, int32 y) segments of this block, int32
    /// OverlapsOtherCount and that many (int32 block x, block y, segment x, segment y) segments
    /// of other blocks that its objects reach into, int32 IDMarkerCount and that many (int32
    /// start index, int32 string index) object id markers.
    /// </summary>
    public class SegmentListElement
    {
        public int SegmentIndexX { get; private set; }
        public int SegmentIndexY { get; private set; }
        public BoundingBox SegmentBoundingBox { get; private set; }

        public int SegmentPrimitiveCount { get; private set; }
        public List<PrimitiveListElement> PrimitiveList { get; private set; }

        public int OverlapsOwnCount { get; private set; }
        public List<OwnOverlap> OwnOverlapsList { get; private set; }

        public int OverlapsOtherCount { get; private set; }
        public List<OtherOverlap> OtherOverlapsList { get; private set; }

        public int IDMarkerCount { get; private set; }
        public List<IDMarker> IDMarkerList { get; set; }

        /// <summary>
        /// Box of the segment's geometry in model coordinates.
        /// </summary>
        public class BoundingBox
        {
            public float LowerFrontLeft_X { get; internal set; }
            public float LowerFrontLeft_Y { get; internal set; }
            public float LowerFrontLeft_Z { get; internal set; }
            public float UpperBackRight_X { get; internal set; }
            public float UpperBackRight_Y { get; internal set; }
            public float UpperBackRight_Z { get; internal set; }
        }

        public class OwnOverlap
        {
            public int OwnOverlapSegmentIndexX { get; internal set; }
            public int OwnOverlapSegmentIndexY { get; internal set; }
        }

        public class OtherOverlap
        {
            public int OtherOverlapBlockIndexX { get; internal set; }
            public int OtherOverlapBlockIndexY { get; internal set; }
            public int OtherOverlapSegmentIndexX { get; internal set; }
            public int OtherOverlapSegmentIndexY { get; internal set; }
        }

        /// <summary>
        /// The object (building) whose triangles start at MarkerStartIndex; its id is entry
        /// StringIndex of the block's string table.
        /// </summary>
        public class IDMarker
        {
            private readonly CCG _ccg;

            public int MarkerStartIndex { get; internal set; }
            public int StringIndex { get; internal set; }

            internal IDMarker(CCG ccg)
            {
                _ccg = ccg;
            }

            public string GetIDFromStringTable()
            {
                return _ccg.StringTable[StringIndex];
            }
        }

        /// <summary>
        /// A draw range of the segment: its object kinds (PrimitiveType) and object type group,
        /// what it holds (PrimitiveBitMask), its texture, material and opacity, and where it lies
        /// in the block's buffers.
        /// Layout: int64 PrimitiveType, int32 PrimitiveBitMask, int32 texture index (-1: none),
        /// int32 material index (-1: none), float opacity (below 0: none), int32 StartIndex,
        /// int32 PrimitiveCount, int32 MinIndex, int32 NumVertices, int32 GroupIndex, int32
        /// SubGroupIndex (-1: none).
        /// </summary>
        public class PrimitiveListElement
        {
            private PrimitiveBitMask _mask;

            public ObjectTypeBits PrimitiveType { get; private set; }

            public Tools.Enum<PrimitiveBitMask> PrimitiveBitMask
            {
                get { return new Tools.Enum<PrimitiveBitMask>(_mask); }
            }

            public int? TextureIndex { get; private set; }
            public int? MaterialIndex { get; private set; }
            public float? Opacity { get; private set; }
            public int StartIndex { get; private set; }
            public int PrimitiveCount { get; private set; }
            public int MinIndex { get; private set; }
            public int NumVertices { get; private set; }
            public int GroupIndex { get; private set; }
            public int SubGroupIndex { get; private set; }

            internal static PrimitiveListElement Read(BinaryReader br)
            {
                PrimitiveListElement p = new PrimitiveListElement();
                p.PrimitiveType = (ObjectTypeBits)br.ReadInt64();
                p._mask = (PrimitiveBitMask)br.ReadInt32();
                int iTexture = br.ReadInt32();
                p.TextureIndex = iTexture < 0 ? (int?)null : iTexture;
                int iMaterial = br.ReadInt32();
                p.MaterialIndex = iMaterial < 0 ? (int?)null : iMaterial;
                float fOpacity = br.ReadSingle();
                p.Opacity = fOpacity < 0 ? (float?)null : fOpacity;
                p.StartIndex = br.ReadInt32();
                p.PrimitiveCount = br.ReadInt32();
                p.MinIndex = br.ReadInt32();
                p.NumVertices = br.ReadInt32();
                p.GroupIndex = br.ReadInt32();
                p.SubGroupIndex = br.ReadInt32();
                return p;
            }

            /// <summary>
            /// True when other draws the same way (kinds, mask, texture, material, opacity).
            /// </summary>
            internal bool DrawsLike(PrimitiveListElement other)
            {
                return PrimitiveType == other.PrimitiveType && _mask == other._mask && TextureIndex == other.TextureIndex
                       && MaterialIndex == other.MaterialIndex && Opacity == other.Opacity;
            }

            /// <summary>
            /// True when other is a triangle list that starts in the index buffer where this one
            /// ends, so that both can be drawn as one range.
            /// </summary>
            internal bool IsFollowedBy(PrimitiveListElement other)
            {
                return (_mask & CCF3.PrimitiveBitMask.Triangle) != 0 && (other._mask & CCF3.PrimitiveBitMask.Triangle) != 0
                       && StartIndex + 3 * PrimitiveCount == other.StartIndex;
            }

            internal PrimitiveListElement MergedWith(PrimitiveListElement other)
            {
                PrimitiveListElement p = (PrimitiveListElement)MemberwiseClone();
                int iEnd = System.Math.Max(MinIndex + NumVertices, other.MinIndex + other.NumVertices);
                p.MinIndex = System.Math.Min(MinIndex, other.MinIndex);
                p.NumVertices = iEnd - p.MinIndex;
                p.PrimitiveCount = PrimitiveCount + other.PrimitiveCount;
                if (GroupIndex != other.GroupIndex)
                    p.GroupIndex = -1;
                if (SubGroupIndex != other.SubGroupIndex)
                    p.SubGroupIndex = -1;
                return p;
            }
        }

        internal static SegmentListElement Read(BinaryReader br, CCG ccg)
        {
            SegmentListElement s = new SegmentListElement();
            s.SegmentIndexX = br.ReadInt32();
            s.SegmentIndexY = br.ReadInt32();
            BoundingBox box = new BoundingBox();
            box.LowerFrontLeft_X = br.ReadSingle();
            box.LowerFrontLeft_Y = br.ReadSingle();
            box.LowerFrontLeft_Z = br.ReadSingle();
            box.UpperBackRight_X = br.ReadSingle();
            box.UpperBackRight_Y = br.ReadSingle();
            box.UpperBackRight_Z = br.ReadSingle();
            s.SegmentBoundingBox = box;

            s.SegmentPrimitiveCount = CCG.ReadCount(br);
            s.PrimitiveList = new List<PrimitiveListElement>(s.SegmentPrimitiveCount);
            for (int i = 0; i < s.SegmentPrimitiveCount; i++)
                s.PrimitiveList.Add(PrimitiveListElement.Read(br));

            s.OverlapsOwnCount = CCG.ReadCount(br);
            s.OwnOverlapsList = new List<OwnOverlap>(s.OverlapsOwnCount);
            for (int i = 0; i < s.OverlapsOwnCount; i++)
                s.OwnOverlapsList.Add(new OwnOverlap { OwnOverlapSegmentIndexX = br.ReadInt32(), OwnOverlapSegmentIndexY = br.ReadInt32() });

            s.OverlapsOtherCount = CCG.ReadCount(br);
            s.OtherOverlapsList = new List<OtherOverlap>(s.OverlapsOtherCount);
            for (int i = 0; i < s.OverlapsOtherCount; i++)
            {
                s.OtherOverlapsList.Add(new OtherOverlap
                {
                    OtherOverlapBlockIndexX = br.ReadInt32(),
                    OtherOverlapBlockIndexY = br.ReadInt32(),
                    OtherOverlapSegmentIndexX = br.ReadInt32(),
                    OtherOverlapSegmentIndexY = br.ReadInt32()
                });
            }

            s.IDMarkerCount = CCG.ReadCount(br);
            s.IDMarkerList = new List<IDMarker>(s.IDMarkerCount);
            for (int i = 0; i < s.IDMarkerCount; i++)
                s.IDMarkerList.Add(new IDMarker(ccg) { MarkerStartIndex = br.ReadInt32(), StringIndex = br.ReadInt32() });
            return s;
        }

        /// <summary>
        /// The primitives that pass filter (all for null), ordered by material and texture; with
        /// bMerge, neighbouring triangle ranges that draw alike are joined into one.
        /// </summary>
        public static List<PrimitiveListElement> GetPrimitiveList(List<PrimitiveListElement> parts, ObjectTypeFilter filter, bool bMerge)
        {
            List<PrimitiveListElement> result = new List<PrimitiveListElement>();
            if (parts == null)
                return result;
            List<PrimitiveListElement> sorted = filter == null ? new List<PrimitiveListElement>(parts) : GetFilteredLeafs(parts, filter);
            // a stable sort: the file order decides among primitives of one material and texture
            List<KeyValuePair<int, PrimitiveListElement>> indexed = new List<KeyValuePair<int, PrimitiveListElement>>(sorted.Count);
            for (int i = 0; i < sorted.Count; i++)
                indexed.Add(new KeyValuePair<int, PrimitiveListElement>(i, sorted[i]));
            indexed.Sort((a, b) =>
            {
                int c = (a.Value.MaterialIndex ?? -1).CompareTo(b.Value.MaterialIndex ?? -1);
                if (c == 0)
                    c = (a.Value.TextureIndex ?? -1).CompareTo(b.Value.TextureIndex ?? -1);
                return c != 0 ? c : a.Key.CompareTo(b.Key);
            });
            foreach (KeyValuePair<int, PrimitiveListElement> kvp in indexed)
            {
                PrimitiveListElement p = kvp.Value;
                if (bMerge && result.Count > 0)
                {
                    PrimitiveListElement last = result[result.Count - 1];
                    if (last.DrawsLike(p) && last.IsFollowedBy(p))
                    {
                        result[result.Count - 1] = last.MergedWith(p);
                        continue;
                    }
                }
                result.Add(p);
            }
            return result;
        }

        /// <summary>
        /// The primitives that pass filter, in file order.
        /// </summary>
        public static List<PrimitiveListElement> GetFilteredLeafs(List<PrimitiveListElement> parts, ObjectTypeFilter filter)
        {
            List<PrimitiveListElement> result = new List<PrimitiveListElement>();
            if (parts == null)
                return result;
            foreach (PrimitiveListElement p in parts)
            {
                if (filter == null || filter.Matches(p.PrimitiveType, p.GroupIndex, p.SubGroupIndex))
                    result.Add(p);
            }
            return result;
        }
    }
}
