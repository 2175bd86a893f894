/*
 * Reads and writes a binary grid-metadata file for a point cloud. A 9-character ASCII tag selects
 * the layout, followed by a header (origin, square length, index bounds and height range, plus,
 * from 1.1 on, SRID, point total, color mode and bytes per vertex) and then one record per grid
 * square. Load dispatches on the tag to one reader per layout, and each reader overwrites the
 * public fields it finds. Save recomputes SquareCount and TotalPointCount from Squares and always
 * writes the 1.2 layout. Square holds one cell's record, and OctreeInfo reads and writes a
 * separate octree header with per-node records.
 */
using NetTopologySuite.Geometries;
using Shared;
using Shared.Classes;
using Shared.Interfaces;
using Shared.MemoryMapping;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace MelnoNo.BasicRuntime.Pointcloud
{
    public class PointCloudMetaData
    {
        /// <summary>
        /// Starting value of CPCBytesPerVertexTotal in the constructor. It is static and not const,
        /// so changing it affects every instance created afterwards.
        /// </summary>
        public static int CPCBytesPerVertexPos = 12;

        private const double SaveVersion = 1.2;

        /// <summary>
        /// Every tag below has exactly 9 characters, the count Load reads. A tag of another length
        /// could never match in the switch.
        /// </summary>
        public const int MagicNumberLength = 9;
        public const string MagicNumber_1_0 = "PCGRID1.0";
        public const string MagicNumber_1_1 = "PCGRID1.1";
        public const string MagicNumber_1_2 = "PCGRID1.2";
        public const string MagicNumber_1_3 = "PCGRID1.3";

        public const string MagicNumber_1_4 = "PCGRID1.4";

        /// <summary>
        /// Set by the 1.1 and later readers and recomputed by Save as the sum of all square
        /// PointCounts. It stays 0 after a 1.0 load into a fresh instance.
        /// </summary>
        public ulong TotalPointCount { get; private set; }

        /// <summary>
        /// Starts at CPCBytesPerVertexPos and grows with each AddVertexMetadata call. The 1.1 and
        /// later readers replace it outright with the stored value, discarding any earlier
        /// additions.
        /// </summary>
        public int CPCBytesPerVertexTotal { get; private set; }

        /// <summary>
        /// Zero for the default empty array, so Save_1_1 then writes a zero length and no header
        /// bytes.
        /// </summary>
        public int CPCVertexMetadataDescriptionHeaderLength
        {
            get
            {
                return CPCVertexMetadataDescriptionHeaderBytes.Length;
            }
        }

        /// <summary>
        /// Loads a metadata file, takes each square's center as a point and writes a point shape
        /// file. Each point gets a single int attribute "nr" holding its position in Squares, so
        /// the first square is 0 and the third is 2.
        /// </summary>
        public static void SavePointShape(string pathPointcloudMetadata, string pathOutShapeFile)
        {
            PointCloudMetaData m = new PointCloudMetaData();
            m.Load(pathPointcloudMetadata);
            List<IPoint> geometry = new List<IPoint>();
            foreach (var sqr in m.Squares)
            {
                IPoint p = new Point(sqr.PositionCenterX, sqr.PositionCenterY);
                geometry.Add(p);
            }
            List<IList<Triple<Type, string, object>>> metaPerGeom = 
                new List<IList<Triple<Type, string, object>>>(geometry.Count);

            // The post-increment hands out 0 to the first point before counting up.
            int i = 0;
            foreach (var g in geometry)
            {
                metaPerGeom.Add(new List<Triple<Type, string, object>> {
                    new Triple<Type, string, object>(typeof(int), "nr", i++)
                });
            }

            Overlays.ShapeFile.WritePointShape(pathOutShapeFile, geometry, false, metaPerGeom);
        }

        /// <summary>
        /// Grid placement, stored as doubles in the same order (OriginX, OriginY, SquareLength) in
        /// every layout.
        /// </summary>
        public double OriginX, OriginY, 
            SquareLength;

        /// <summary>
        /// Square index bounds, read and written as four Int32 values in the order MinX, MinY,
        /// MaxX, MaxY.
        /// </summary>
        public int MinIndexX, MinIndexY, MaxIndexX, MaxIndexY;

        public double MinHeight, 
            MaxHeight;

        /// <summary>
        /// Stays -1 after loading a 1.0 file, because that layout carries no SRID.
        /// </summary>
        public int SRID = -1;

        public float BalancePointOptimizationBoxSize, AvgPointsPerSquareMeter;

        public ColorMode ColorMode;

        /// <summary>
        /// Empty rather than null, so the length property works before any load. It is replaced by
        /// the 1.1 and 1.4 readers when the stored length is positive, and by Save from _listMeta.
        /// </summary>
        public byte[] CPCVertexMetadataDescriptionHeaderBytes = new byte[] {};

        /// <summary>
        /// Null until Load or the caller fills it. The Save_1_x writers index it from 0 to
        /// SquareCount, so SquareCount must not exceed its length.
        /// </summary>
        public Square[] Squares;

        /// <summary>
        /// Set only by the readers and by Save, which takes Squares.Length.
        /// </summary>
        public int SquareCount { get; private set; }

        /// <summary>
        /// Descriptions of per-vertex fields beyond the position. Items added to it directly skip
        /// the byte-size bookkeeping done by AddVertexMetadata.
        /// </summary>
        public List<VertexFieldDescription> _listMeta = new List<VertexFieldDescription>();

        public PointCloudMetaData()
        {
            CPCBytesPerVertexTotal = CPCBytesPerVertexPos;
        }

        /// <summary>
        /// Keeps the list and the vertex size in step. For example, a fresh instance at 12 bytes
        /// plus a 4-byte field gives 16.
        /// </summary>
        public void AddVertexMetadata(VertexFieldDescription meta)
        {
            _listMeta.Add(meta);
            CPCBytesPerVertexTotal += meta.FieldSizeInBytes;
        }

        /// <summary>
        /// Reads the tag and runs the matching reader; an unknown tag throws. Fields a layout does
        /// not contain keep their current values. The 1.2 and 1.3 readers append to _listMeta
        /// instead of replacing it, so loading twice on one instance leaves two entries.
        /// </summary>
        public void Load(string file)
        {
            // NOTE: FileShare.Read Doesn't allow us to overwrite or delete the file.
            using (Stream s = FileStreamFactory.GetNewFileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The reader is not disposed on its own; the using block closes the stream. With
                // ASCII, each character read takes one byte.
                BinaryReader r = new BinaryReader(s, Encoding.ASCII);

                // Reads 9 bytes as 9 characters. A file shorter than that gives a shorter string,
                // which falls through to the default case.
                string strMagic = new string(r.ReadChars(MagicNumberLength));
                switch (strMagic)
                {
                    case MagicNumber_1_0:
                        Load_1_0(r);
                        break;
                    case MagicNumber_1_1:
                        Load_1_1(r);
                        break;
                    case MagicNumber_1_2:
                        Load_1_2(r, strMagic);
                        break;
                    case MagicNumber_1_3:
                        Load_1_3(r, strMagic);
                        break;
                    case MagicNumber_1_4:
                        Load_1_4(r, strMagic);
                        break;
                    default:
                        throw new Exception(
                            "Could not read pointcloud.metadata (found magic number: " + strMagic);
                }
            }
        }

        /// <summary>
        /// 1.0 layout: three doubles, four ints, two doubles and the square count, then per square
        /// two ints, two doubles, one int and two floats, which is 4+4+8+8+4+4+4 = 36 bytes.
        /// </summary>
        private void Load_1_0(BinaryReader r)
        {
            OriginX = r.ReadDouble();
            OriginY = r.ReadDouble();
            SquareLength = r.ReadDouble();

            MinIndexX = r.ReadInt32();
            MinIndexY = r.ReadInt32();
            MaxIndexX = r.ReadInt32();
            MaxIndexY = r.ReadInt32();

            MinHeight = r.ReadDouble();
            MaxHeight = r.ReadDouble();

            SquareCount = r.ReadInt32();
            Squares = new Square[SquareCount];
            for (int i = 0; i < SquareCount; i++)
            {
                Square s = new Square();
                s.IndexX = r.ReadInt32();
                s.IndexY = r.ReadInt32();
                s.PositionCenterX = r.ReadDouble();
                s.PositionCenterY = r.ReadDouble();
                s.PointCount = r.ReadInt32();
                s.MinHeight = r.ReadSingle();
                s.MaxHeight = r.ReadSingle();

                Squares[i] = s;
            }
        }

        /// <summary>
        /// 1.1 puts a block before the 1.0 content: SRID, a ulong total, two floats, the color mode
        /// and bytes per vertex as ints, then a header length followed by that many header bytes.
        /// Square records are the same 36 bytes as in 1.0.
        /// </summary>
        private void Load_1_1(BinaryReader r)
        {
            SRID = r.ReadInt32();
            TotalPointCount = r.ReadUInt64();
            BalancePointOptimizationBoxSize = r.ReadSingle();
            AvgPointsPerSquareMeter = r.ReadSingle();
            ColorMode = (ColorMode)r.ReadInt32();

            CPCBytesPerVertexTotal = r.ReadInt32();
            int vertexInformationHeaderLength = r.ReadInt32();
            // A length of 0 or less reads no bytes and leaves the header bytes and _listMeta as
            // they were.
            if (vertexInformationHeaderLength > 0)
            {
                CPCVertexMetadataDescriptionHeaderBytes = r.ReadBytes(vertexInformationHeaderLength);
                _listMeta = VertexFieldDescription.GetMetas(CPCVertexMetadataDescriptionHeaderBytes);
            }

            OriginX = r.ReadDouble();
            OriginY = r.ReadDouble();
            SquareLength = r.ReadDouble();

            MinIndexX = r.ReadInt32();
            MinIndexY = r.ReadInt32();
            MaxIndexX = r.ReadInt32();
            MaxIndexY = r.ReadInt32();

            MinHeight = r.ReadDouble();
            MaxHeight = r.ReadDouble();

            SquareCount = r.ReadInt32();
            Squares = new Square[SquareCount];
            for (int i = 0; i < SquareCount; i++)
            {
                Square s = new Square();
                s.IndexX = r.ReadInt32();
                s.IndexY = r.ReadInt32();
                s.PositionCenterX = r.ReadDouble();
                s.PositionCenterY = r.ReadDouble();
                s.PointCount = r.ReadInt32();
                s.MinHeight = r.ReadSingle();
                s.MaxHeight = r.ReadSingle();

                Squares[i] = s;
            }
        }

        /// <summary>
        /// Added Square member: TerrainLevel
        /// </summary>
        private void Load_1_2(BinaryReader r, string strMagic)
        {
            // The header fields are the same as in 1.1 up to the header length.
            SRID = r.ReadInt32();
            TotalPointCount = r.ReadUInt64();
            BalancePointOptimizationBoxSize = r.ReadSingle();
            AvgPointsPerSquareMeter = r.ReadSingle();
            ColorMode = (ColorMode)r.ReadInt32();
            CPCBytesPerVertexTotal = r.ReadInt32();
            // The header length is read and discarded, and no header bytes are consumed. The
            // following fields line up only when the stored length is 0, which is what Save_1_2
            // writes.
            r.ReadInt32();

            // This layout stores no vertex description, so one BGRA entry is assumed and appended.
            _listMeta.Add(VertexFieldDescription.BGRAType());

            OriginX = r.ReadDouble();
            OriginY = r.ReadDouble();
            SquareLength = r.ReadDouble();

            MinIndexX = r.ReadInt32();
            MinIndexY = r.ReadInt32();
            MaxIndexX = r.ReadInt32();
            MaxIndexY = r.ReadInt32();

            MinHeight = r.ReadDouble();
            MaxHeight = r.ReadDouble();

            SquareCount = r.ReadInt32();
            Squares = new Square[SquareCount];
            for (int i = 0; i < SquareCount; i++)
            {
                Square s = new Square();
                s.IndexX = r.ReadInt32();
                s.IndexY = r.ReadInt32();
                s.PositionCenterX = r.ReadDouble();
                s.PositionCenterY = r.ReadDouble();
                s.PointCount = r.ReadInt32();
                s.MinHeight = r.ReadSingle();
                s.MaxHeight = r.ReadSingle();
                // TerrainLevel extends each square record to 40 bytes.
                s.TerrainLevel = r.ReadSingle();

                Squares[i] = s;
            }
        }

        /// <summary>
        /// Same as 1.2, except that each square record also carries OffsetX and OffsetY, for 48
        /// bytes per square.
        /// </summary>
        private void Load_1_3(BinaryReader r, string strMagic)
        {
            SRID = r.ReadInt32();
            TotalPointCount = r.ReadUInt64();
            BalancePointOptimizationBoxSize = r.ReadSingle();
            AvgPointsPerSquareMeter = r.ReadSingle();
            ColorMode = (ColorMode)r.ReadInt32();
            CPCBytesPerVertexTotal = r.ReadInt32();
            r.ReadInt32();

            _listMeta.Add(VertexFieldDescription.BGRAType());

            OriginX = r.ReadDouble();
            OriginY = r.ReadDouble();
            SquareLength = r.ReadDouble();

            MinIndexX = r.ReadInt32();
            MinIndexY = r.ReadInt32();
            MaxIndexX = r.ReadInt32();
            MaxIndexY = r.ReadInt32();

            MinHeight = r.ReadDouble();
            MaxHeight = r.ReadDouble();

            SquareCount = r.ReadInt32();
            Squares = new Square[SquareCount];
            for (int i = 0; i < SquareCount; i++)
            {
                Square s = new Square();
                s.IndexX = r.ReadInt32();
                s.IndexY = r.ReadInt32();
                s.PositionCenterX = r.ReadDouble();
                s.PositionCenterY = r.ReadDouble();
                s.PointCount = r.ReadInt32();
                s.MinHeight = r.ReadSingle();
                s.MaxHeight = r.ReadSingle();
                s.TerrainLevel = r.ReadSingle();
                s.OffsetX = r.ReadInt32();
                s.OffsetY = r.ReadInt32();

                Squares[i] = s;
            }
        }

        /// <summary>
        /// Reads the header the way 1.1 does, including the stored description bytes, and the
        /// square records the way 1.3 does.
        /// </summary>
        private void Load_1_4(BinaryReader r, string strMagic)
        {
            SRID = r.ReadInt32();
            TotalPointCount = r.ReadUInt64();
            BalancePointOptimizationBoxSize = r.ReadSingle();
            AvgPointsPerSquareMeter = r.ReadSingle();
            ColorMode = (ColorMode)r.ReadInt32();
            CPCBytesPerVertexTotal = r.ReadInt32();

            int vertexInformationHeaderLength = r.ReadInt32();
            if (vertexInformationHeaderLength > 0)
            {
                CPCVertexMetadataDescriptionHeaderBytes = r.ReadBytes(vertexInformationHeaderLength);
                _listMeta = VertexFieldDescription.GetMetas(CPCVertexMetadataDescriptionHeaderBytes);
            }
            else
            {
                if (strMagic == MagicNumber_1_3)
                {
                    _listMeta.Add(VertexFieldDescription.BGRAType());
                }
            }

            OriginX = r.ReadDouble();
            OriginY = r.ReadDouble();
            SquareLength = r.ReadDouble();

            MinIndexX = r.ReadInt32();
            MinIndexY = r.ReadInt32();
            MaxIndexX = r.ReadInt32();
            MaxIndexY = r.ReadInt32();

            MinHeight = r.ReadDouble();
            MaxHeight = r.ReadDouble();

            SquareCount = r.ReadInt32();
            Squares = new Square[SquareCount];
            for (int i = 0; i < SquareCount; i++)
            {
                Square s = new Square();
                s.IndexX = r.ReadInt32();
                s.IndexY = r.ReadInt32();
                s.PositionCenterX = r.ReadDouble();
                s.PositionCenterY = r.ReadDouble();
                s.PointCount = r.ReadInt32();
                s.MinHeight = r.ReadSingle();
                s.MaxHeight = r.ReadSingle();
                s.TerrainLevel = r.ReadSingle();
                s.OffsetX = r.ReadInt32();
                s.OffsetY = r.ReadInt32();

                Squares[i] = s;
            }
        }

        /// <summary>
        /// Whatever version was loaded, the file is always written in the 1.2 layout.
        /// </summary>
        public void Save(string file)
        {
            // Header bytes are rebuilt only when there are descriptions; otherwise the existing
            // bytes stay. Save_1_2 writes just a zero length, so these bytes reach a file only
            // through Save_1_1.
            if (_listMeta.Count > 0)
            {
                CPCVertexMetadataDescriptionHeaderBytes = VertexFieldDescription.GetBytes(_listMeta);
            }
            // Write 1.2

            using (FileStream s = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                // For example, three squares with 10, 20 and 5 points give SquareCount 3 and
                // TotalPointCount 35. When Squares is null, both keep their current values, and a
                // SquareCount above 0 then makes Save_1_2 throw while indexing Squares.
                if (Squares != null)
                {
                    SquareCount = Squares.Length;
                    TotalPointCount = 0;
                    foreach (Square sq in Squares)
                    {
                        TotalPointCount += (ulong)sq.PointCount;
                    }
                }

                BinaryWriter w = new BinaryWriter(s, Encoding.ASCII);
                
                Save_1_2(w);
            }
        }

        /// <summary>
        /// Mirrors Load_1_0 field by field. Like the other public writers, it flushes the caller's
        /// writer but does not close it.
        /// </summary>
        public void Save_1_0(BinaryWriter w)
        {
            w.Write(MagicNumber_1_0.ToCharArray());

            w.Write(OriginX);
            w.Write(OriginY);
            w.Write(SquareLength);

            w.Write(MinIndexX);
            w.Write(MinIndexY);
            w.Write(MaxIndexX);
            w.Write(MaxIndexY);

            w.Write(MinHeight);
            w.Write(MaxHeight);

            w.Write(SquareCount);
            for (int i = 0; i < SquareCount; i++)
            {
                Square s = Squares[i];
                w.Write(s.IndexX);
                w.Write(s.IndexY);
                w.Write(s.PositionCenterX);
                w.Write(s.PositionCenterY);
                w.Write(s.PointCount);
                w.Write(s.MinHeight);
                w.Write(s.MaxHeight);
            }
            w.Flush();
        }

        public void Save_1_1(BinaryWriter w)
        {
            w.Write(MagicNumber_1_1.ToCharArray());
            w.Write(SRID);
            w.Write(TotalPointCount);
            w.Write(BalancePointOptimizationBoxSize);
            w.Write(AvgPointsPerSquareMeter);
            w.Write(Convert.ToInt32(ColorMode));
            w.Write(CPCBytesPerVertexTotal);
            // The length is written before the bytes so that Load_1_1 knows how many bytes to read
            // back.
            w.Write(CPCVertexMetadataDescriptionHeaderLength);
            if (CPCVertexMetadataDescriptionHeaderLength > 0)
            {
                w.Write(CPCVertexMetadataDescriptionHeaderBytes);
            }


            w.Write(OriginX);
            w.Write(OriginY);
            w.Write(SquareLength);
            w.Write(MinIndexX);
            w.Write(MinIndexY);
            w.Write(MaxIndexX);
            w.Write(MaxIndexY);
            w.Write(MinHeight);
            w.Write(MaxHeight);


            w.Write(SquareCount);

            for (int i = 0; i < SquareCount; i++)
            {
                Square s = Squares[i];
                w.Write(s.IndexX);
                w.Write(s.IndexY);
                w.Write(s.PositionCenterX);
                w.Write(s.PositionCenterY);
                w.Write(s.PointCount);
                w.Write(s.MinHeight);
                w.Write(s.MaxHeight);
            }
            w.Flush();
        }

        /// <summary>
        /// Additional member: TerrainLevel
        /// </summary>
        public void Save_1_2(BinaryWriter w)
        {
            w.Write(MagicNumber_1_2.ToCharArray());
            w.Write(SRID);
            w.Write(TotalPointCount);
            w.Write(BalancePointOptimizationBoxSize);
            w.Write(AvgPointsPerSquareMeter);
            w.Write(Convert.ToInt32(ColorMode));
            w.Write(CPCBytesPerVertexTotal);

            // 1.2 cannot hold vertex descriptions, so only an empty list or a single BGR entry is
            // accepted. Any other list throws after the fixed header fields have already gone to
            // w.
            if (CPCVertexMetadataDescriptionHeaderLength > 0 || _listMeta.Count > 0)
            {
                if (_listMeta.Count == 1)
                {
                    if (_listMeta[0].Type != VertexFieldType.BGR)
                    {
                        throw new Exception("Can not save as pointcloud.metadata version 1.2");
                    }
                }
                else if(_listMeta.Count > 1)
                {
                    throw new Exception("Can not save as pointcloud.metadata version 1.2");
                }
            }
            // A zero header length, matching the int that Load_1_2 reads and discards.
            w.Write(0);

            w.Write(OriginX);
            w.Write(OriginY);
            w.Write(SquareLength);
            w.Write(MinIndexX);
            w.Write(MinIndexY);
            w.Write(MaxIndexX);
            w.Write(MaxIndexY);
            w.Write(MinHeight);
            w.Write(MaxHeight);


            w.Write(SquareCount);

            for (int i = 0; i < SquareCount; i++)
            {
                Square s = Squares[i];
                w.Write(s.IndexX);
                w.Write(s.IndexY);
                w.Write(s.PositionCenterX);
                w.Write(s.PositionCenterY);
                w.Write(s.PointCount);
                w.Write(s.MinHeight);
                w.Write(s.MaxHeight);
                // A null TerrainLevel falls back to the square's MinHeight. For example, null with
                // MinHeight 12.5 writes 12.5.
                w.Write((float)(s.TerrainLevel != null ? s.TerrainLevel.Value : s.MinHeight));
            }
            w.Flush();
        }

        /// <summary>
        /// Same layout and checks as Save_1_2, with OffsetX and OffsetY added at the end of each
        /// square record to match Load_1_3.
        /// </summary>
        public void Save_1_3(BinaryWriter w)
        {
            w.Write(MagicNumber_1_3.ToCharArray());
            w.Write(SRID);
            w.Write(TotalPointCount);
            w.Write(BalancePointOptimizationBoxSize);
            w.Write(AvgPointsPerSquareMeter);
            w.Write(Convert.ToInt32(ColorMode));
            w.Write(CPCBytesPerVertexTotal);

            if (CPCVertexMetadataDescriptionHeaderLength > 0 || _listMeta.Count > 0)
            {
                if (_listMeta.Count == 1)
                {
                    if (_listMeta[0].Type != VertexFieldType.BGR)
                    {
                        throw new Exception("Can not save as pointcloud.metadata version 1.3");
                    }
                }
                else if (_listMeta.Count > 1)
                {
                    throw new Exception("Can not save as pointcloud.metadata version 1.3");
                }
            }
            w.Write(0);

            w.Write(OriginX);
            w.Write(OriginY);
            w.Write(SquareLength);
            w.Write(MinIndexX);
            w.Write(MinIndexY);
            w.Write(MaxIndexX);
            w.Write(MaxIndexY);
            w.Write(MinHeight);
            w.Write(MaxHeight);


            w.Write(SquareCount);

            for (int i = 0; i < SquareCount; i++)
            {
                Square s = Squares[i];
                w.Write(s.IndexX);
                w.Write(s.IndexY);
                w.Write(s.PositionCenterX);
                w.Write(s.PositionCenterY);
                w.Write(s.PointCount);
                w.Write(s.MinHeight);
                w.Write(s.MaxHeight);
                w.Write((float)(s.TerrainLevel != null ? s.TerrainLevel.Value : s.MinHeight));
                w.Write(s.OffsetX);
                w.Write(s.OffsetY);
            }
            w.Flush();
        }

        public void Save_1_4(BinaryWriter w)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }
    }

    /// <summary>
    /// One grid cell as stored in the metadata file; which members are filled depends on the layout
    /// version it was read from.
    /// </summary>
    public class Square
    {
        public int IndexX, IndexY;

        public double PositionCenterX, PositionCenterY;

        public int PointCount;

        public float MinHeight, MaxHeight;

        /// <summary>
        /// Nullable, so squares read from 1.0 or 1.1 files have no value. The writers substitute
        /// MinHeight in that case.
        /// </summary>
        public float? TerrainLevel;

        public int OffsetX, OffsetY;

        /// <summary>
        /// Stores the integer offset of vecCenter from the raster origin, but only when either axis
        /// differs by more than 5000; otherwise the offsets are left unchanged (0 on a new Square).
        /// For example, X 12000.7 against origin 2000 gives 10000.7, so OffsetX becomes 10000, and
        /// OffsetY is stored as well even if it is small.
        /// </summary>
        public static void WriteOffsetValues(Square square, IVertex vecCenter, Shared.CCF3.Rastering.SquareRasteringHelper rasteringRaster)
        {
            decimal offsetX = vecCenter.X - rasteringRaster.origin.X;
            decimal offsetY = vecCenter.Y - rasteringRaster.origin.Y;
            if (Math.Abs(offsetX) > 5000 || Math.Abs(offsetY) > 5000)
            {
                // The explicit decimal-to-int cast truncates toward zero and throws
                // OverflowException outside the int range.
                square.OffsetX = (int)offsetX;
                square.OffsetY = (int)offsetY;
            }
        }
    }

    /// <summary>
    /// Octree header: tag size, root size, bounding box, and a count-prefixed list of node records.
    /// </summary>
    public class OctreeInfo
    {
        public int TagSize;

        public float RootSize;

        public float OctBoxMinX, OctBoxMinY, OctBoxMinZ,
            OctBoxMaxX, OctBoxMaxY, OctBoxMaxZ;

        #region Nodes
        public class NodeInfo
        {
            public byte ChildBits;
            public int PointCount;
        }
        public int NodeCount;

        public NodeInfo[] Nodes;
        #endregion

        /// <summary>
        /// Reads an int, seven floats and a node count, then 5 bytes per node (a byte and an int).
        /// The order must match Write exactly.
        /// </summary>
        public void Load(BinaryReader r)
        {
            TagSize = r.ReadInt32();
            RootSize = r.ReadSingle();
            OctBoxMinX = r.ReadSingle();
            OctBoxMinY = r.ReadSingle();
            OctBoxMinZ = r.ReadSingle();

            OctBoxMaxX = r.ReadSingle();
            OctBoxMaxY = r.ReadSingle();
            OctBoxMaxZ = r.ReadSingle();

            NodeCount = r.ReadInt32();
            Nodes = new NodeInfo[NodeCount];
            for (int i = 0; i < NodeCount; i++)
            {
                NodeInfo ni = new NodeInfo();
                ni.ChildBits = r.ReadByte();
                ni.PointCount = r.ReadInt32();
                Nodes[i] = ni;
            }
        }

        /// <summary>
        /// NodeCount is written, but the loop runs over Nodes, so the two must agree or Load will
        /// misread the file. A null Nodes throws here.
        /// </summary>
        public void Write(System.IO.BinaryWriter w)
        {
            w.Write(TagSize);
            w.Write(RootSize);
            w.Write(OctBoxMinX);
            w.Write(OctBoxMinY);
            w.Write(OctBoxMinZ);
            w.Write(OctBoxMaxX);
            w.Write(OctBoxMaxY);
            w.Write(OctBoxMaxZ);

            w.Write(NodeCount);
            foreach (NodeInfo ni in Nodes)
            {
                w.Write(ni.ChildBits);
                w.Write(ni.PointCount);
            }
        }
    }
}
