/*
 * Reads a LAS point-cloud file: it checks the header signature, parses the fixed header fields and
 * the variable length record headers, then decodes point records one at a time from the point data
 * section. LasFile owns the stream and reader, and LasHeader.Read leaves the stream at the first
 * point record. LasFile records that position, so Reset can rewind to it. Read must run before
 * Reset or ReadRecords, because those rely on the stream, the reader and Header. Records come back
 * as PointDataRecord or a derived type chosen by the header's point data format ID, with
 * coordinates already scaled and offset into real-world values.
 */
using System;
using System.Linq;
using System.IO;
using System.Globalization;

namespace MelnoNo.BasicRuntime.PointCloud.InputFileFormats
{
    public class LasFile : IDisposable
    {
        private FileStream _stream;
        /// <summary>
        /// Byte offset of the first point record, taken right after the header parse; Reset seeks
        /// back to it.
        /// </summary>
        private long _streamPointDataBegin;
        private BinaryReader _Reader;

        // wird durch Read gefüllt
        public LasHeader Header { get; private set; }
        /// <summary>
        /// Counts the records already returned by ReadRecords since the last Read or Reset; it is a
        /// record index, not a byte offset.
        /// </summary>
        public long CurRecordPosition { get; private set; }

        public long TotalRecordCount => Header.NumberOfPointRecords;

        public void Dispose()
        {
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
        }

        /// <summary>
        /// Opening a new file disposes any previous stream first, so one LasFile can be reused for
        /// several files in sequence; all record state is then rebuilt from the new header.
        /// </summary>
        public void Read(string fileName)
        {
            if (_stream != null)
            {
                _stream.Dispose();
            }

            _stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            _Reader = new BinaryReader(_stream);
            Header = new LasHeader();
            // read header signature -- if it's wrong, this might not be a LAS file and we'll get an exception
            Header.Read(_Reader);
            CurRecordPosition = 0;
            // LasHeader.Read ends by seeking to OffsetToPointData, so this captures the start of
            // the point data, not the end of the header bytes.
            _streamPointDataBegin = _stream.Position;
        }

        /// <summary>
        /// Only valid after Read; rewinds both the stream and the record counter so the next
        /// ReadRecords starts again at record zero.
        /// </summary>
        public void Reset()
        {
            _stream.Position = _streamPointDataBegin;
            CurRecordPosition = 0;
        }

        public PointDataRecord[] ReadRecords(int maxCount)
        {
            return ReadRecords<PointDataRecord>(maxCount);
        }

        public T[] ReadRecords<T>(int maxCount) where T : PointDataRecord
        {
            // Clamps the batch to the records left, e.g. 1,000 total, 900 already read and
            // maxCount 500 gives count 100; once all are read, count is 0 and an empty array comes
            // back.
            long count = CurRecordPosition + maxCount > Header.NumberOfPointRecords ? Header.NumberOfPointRecords - CurRecordPosition : maxCount;

            T[] records = new T[count];
            for(int i = 0; i<count; i++)
            {
                // The cast throws if T does not match the record type the header's format ID
                // produces, e.g. asking for PointDataRecordFormat2 from a format 1 file.
                records[i] = (T)GetPointRecord();
            }
            // The counter advances by the whole batch only after every record in it has been read.
            CurRecordPosition += count;
            return records;
        }

        /// <summary>
        /// Reads one record at the current stream position: 20 common bytes, then 8 more for format
        /// 1, 6 for format 2 and 14 for format 3, in exactly this field order.
        /// </summary>
        private PointDataRecord GetPointRecord()
        {
            PointDataRecord r = null;
            var f1 = (PointDataRecordFormat1)null;
            var f2 = (PointDataRecordFormat2)null;
            var f3 = (PointDataRecordFormat3)null;
            // construct correct type of data record; all record types derive
            // from PointDataRecord
            switch (Header.PointDataFormatID)
            {
                case 0:
                    r = new PointDataRecord();
                    break;
                case 1:
                    r = f1 = new PointDataRecordFormat1();
                    break;
                case 2:
                    r = f2 = new PointDataRecordFormat2();
                    break;
                case 3:
                    r = f3 = new PointDataRecordFormat3();
                    break;
                default:
                    throw new Exception("Unsupported point data format " + Header.PointDataFormatID);
            }

            // Coordinates are stored as scaled integers and must be converted through the header's
            // scale and offset.
            int x = _Reader.ReadInt32();
            int y = _Reader.ReadInt32();
            int z = _Reader.ReadInt32();
            // For example, raw x 123456 with ScaleFactorX 0.01 and OffsetX 500000 gives X =
            // 501234.56.
            r.X = x * Header.ScaleFactorX + Header.OffsetX;
            r.Y = y * Header.ScaleFactorY + Header.OffsetY;
            r.Z = z * Header.ScaleFactorZ + Header.OffsetZ;
            r.Intensity = _Reader.ReadUInt16();
            r.Bits = _Reader.ReadByte();
            r.Classification = _Reader.ReadSByte();
            r.ScanAngleRank = _Reader.ReadByte();
            r.UserData = _Reader.ReadSByte();
            r.PointSourceID = _Reader.ReadUInt16();

            // The second switch fills the format-specific fields through the typed locals set in
            // the first switch; only one of f1, f2 or f3 is non-null for a given format.
            switch (Header.PointDataFormatID)
            {
                case 1:
                    f1.GPSTime = _Reader.ReadDouble();
                    break;
                case 2:
                    f2.Red = _Reader.ReadUInt16();
                    f2.Green = _Reader.ReadUInt16();
                    f2.Blue = _Reader.ReadUInt16();
                    break;
                case 3:
                    f3.GPSTime = _Reader.ReadDouble();
                    f3.Red = _Reader.ReadUInt16();
                    f3.Green = _Reader.ReadUInt16();
                    f3.Blue = _Reader.ReadUInt16();
                    break;
                case 0:
                    break;
            }

            return r;
        }
    }

    /// <summary>
    /// Base record shared by every supported format; X, Y and Z hold the already scaled world
    /// coordinates, not the raw integers.
    /// </summary>
    public class PointDataRecord
    {
        public double X, Y, Z;
        public UInt16 Intensity;
        public byte Bits;
        public sbyte Classification;
        public byte ScanAngleRank;
        public sbyte UserData;
        public UInt16 PointSourceID;

        /// <summary>
        /// Uses the invariant culture so the decimal separator is always a period, keeping the
        /// space-separated output independent of the machine's locale.
        /// </summary>
        public override string ToString()
        {
            return
                X.ToString(CultureInfo.InvariantCulture) + " " +
                Y.ToString(CultureInfo.InvariantCulture) + " " +
                Z.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class PointDataRecordFormat1 : PointDataRecord
    {
        public double GPSTime;
    }

    public class PointDataRecordFormat2 : PointDataRecord
    {
        public UInt16 Red, Green, Blue;
    }

    /// <summary>
    /// Derives from the format 2 type, so a format 3 record is also a PointDataRecordFormat2 and
    /// carries the RGB fields plus its own GPSTime.
    /// </summary>
    public class PointDataRecordFormat3 : PointDataRecordFormat2
    {
        public double GPSTime;
    }

    public class LasHeader
    {
        public string FileSignature;
        public UInt16 FileSourceID;
        public UInt16 GlobalEncoding;
        public UInt32 ProjectID_GUID_data1;
        public UInt16 ProjectID_GUID_data2;
        public UInt16 ProjectID_GUID_data3;
        public byte[] ProjectID_GUID_data4;
        public sbyte VersionMajor;
        public sbyte VersionMinor;
        public string SystemIdentifier;
        public string GeneratingSoftware;
        public UInt16 FileCreationDayOfYear;
        public UInt16 FileCreationYear;
        public UInt16 HeaderSize;
        public UInt32 OffsetToPointData;
        public UInt32 NumberOfVariableLengthRecords;
        public sbyte PointDataFormatID;
        public UInt16 PointDataRecordLength;
        public UInt32 NumberOfPointRecords;
        public UInt32[] NumberOfPointsByReturn;
        public double ScaleFactorX, ScaleFactorY, ScaleFactorZ;
        public double OffsetX, OffsetY, OffsetZ;
        public double MaxX, MinX;
        public double MaxY, MinY;
        public double MaxZ, MinZ;
        public VariableLengthRecordHeader[] VariableLengthRecordHeaders;

        /// <summary>
        /// Reads the header fields in file order, so the sequence of reads must not be changed; it
        /// throws as soon as the first four characters are not the expected signature.
        /// </summary>
        public void Read(BinaryReader r)
        {
            char[] sig = r.ReadChars(4);
            FileSignature = new string(sig);
            if (FileSignature != "LASF")
            {
                throw new Exception("Could not read magic string \"LASF\"");
            }

            FileSourceID = r.ReadUInt16();
            GlobalEncoding = r.ReadUInt16();
            ProjectID_GUID_data1 = r.ReadUInt32();
            ProjectID_GUID_data2 = r.ReadUInt16();
            ProjectID_GUID_data3 = r.ReadUInt16();
            ProjectID_GUID_data4 = r.ReadBytes(8);
            VersionMajor = r.ReadSByte();
            VersionMinor = r.ReadSByte();
            // The fixed 32-byte text fields are decoded byte by byte into chars and cut at the
            // first zero byte, e.g. a name followed by zero padding yields just the name.
            byte[] sysIDbuffer = r.ReadBytes(32);
            char[] sysID = new char[32];
            int len = 0;
            for (len = 0; (len < sysID.Length) && (len < sysIDbuffer.Length) && (sysIDbuffer[len] != 0); len++)
                sysID[len] = (char)sysIDbuffer[len];
            SystemIdentifier = new string(sysID, 0, len);
            sysIDbuffer = r.ReadBytes(32);
            char[] genSoftw = new char[32];
            for (len = 0; (len < genSoftw.Length) && (len < sysIDbuffer.Length) && (sysIDbuffer[len] != 0); len++)
                genSoftw[len] = (char)sysIDbuffer[len];
            GeneratingSoftware = new string(genSoftw, 0, len);
            FileCreationDayOfYear = r.ReadUInt16();
            FileCreationYear = r.ReadUInt16();
            HeaderSize = r.ReadUInt16();
            OffsetToPointData = r.ReadUInt32();
            NumberOfVariableLengthRecords = r.ReadUInt32();
            PointDataFormatID = r.ReadSByte();
            PointDataRecordLength = r.ReadUInt16();
            NumberOfPointRecords = r.ReadUInt32();
            NumberOfPointsByReturn = new uint[5];
            for (len = 0; len < 5; len++)
                NumberOfPointsByReturn[len] = r.ReadUInt32();
            ScaleFactorX = r.ReadDouble();
            ScaleFactorY = r.ReadDouble();
            ScaleFactorZ = r.ReadDouble();
            OffsetX = r.ReadDouble();
            OffsetY = r.ReadDouble();
            OffsetZ = r.ReadDouble();
            MaxX = r.ReadDouble();
            MinX = r.ReadDouble();
            MaxY = r.ReadDouble();
            MinY = r.ReadDouble();
            MaxZ = r.ReadDouble();
            MinZ = r.ReadDouble();

            // Each variable length record header takes at least MinimumSize bytes, so 10 records
            // need at least 540 remaining bytes; a larger count is rejected before the array is
            // allocated.
            long remainingBytes = r.BaseStream.Length - r.BaseStream.Position;
            if ((long)NumberOfVariableLengthRecords * VariableLengthRecordHeader.MinimumSize > remainingBytes)
            {
                throw new Exception("Number of variable length records exceeds file size");
            }
            VariableLengthRecordHeaders = new VariableLengthRecordHeader[NumberOfVariableLengthRecords];
            for (var i = 0; i < NumberOfVariableLengthRecords; i++)
            {
                VariableLengthRecordHeaders[i] = new VariableLengthRecordHeader();
                VariableLengthRecordHeaders[i].Read(r);
            }
            // Jumps to the declared start of the point data, skipping any bytes between the last
            // variable length record and the points.
            r.BaseStream.Position = OffsetToPointData;
        }


        public class VariableLengthRecordHeader
        {
            /// <summary>
            /// 2 reserved + 16 user ID + 2 record ID + 2 length + 32 description bytes, the fixed
            /// part before the variable data.
            /// </summary>
            internal const int MinimumSize = 54;

            public byte[] Reserved;
            public string UserID;
            public UInt16 RecordID;
            public UInt16 RecordLengthAfterHeader;
            public string Description;
            public byte[] VariableData;

            public void Read(BinaryReader r)
            {
                Reserved = r.ReadBytes(2);
                var byteBuf = r.ReadBytes(16);
                var userIDBuf = new char[16];
                var len = 0;
                for (len = 0; (len < userIDBuf.Length) && (len < byteBuf.Length) && (byteBuf[len] != 0); len++)
                    userIDBuf[len] = (char)byteBuf[len];
                UserID = new string(userIDBuf, 0, len);
                RecordID = r.ReadUInt16();
                RecordLengthAfterHeader = r.ReadUInt16();
                var descBytes = r.ReadBytes(32);
                var descBuff = new char[32];
                for (len = 0; (len < descBuff.Length) && (len < descBytes.Length) && (descBytes[len] != 0); len++)
                    descBuff[len] = (char)descBytes[len];
                Description = new string(descBuff, 0, len);
                // Reads the payload whose size the header just declared, leaving the stream at the
                // start of the next record header.
                VariableData = r.ReadBytes(RecordLengthAfterHeader);
            }
        }

    }
}
