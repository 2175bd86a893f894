/*
 * Describes the fields that make up each vertex of a point cloud, and turns a list of these
 * descriptions into bytes and back. Factory methods build descriptions with fixed byte sizes.
 * GetBytes writes each one as a 32-bit type code, a one-byte size, a 32-bit count of extra bytes
 * and then those bytes. GetMetas reads that same layout back until the buffer ends. Two
 * descriptions are equal when their Type matches, whatever their sizes or extra bytes.
 */
using System.Collections.Generic;
using System.IO;

namespace MelnoNo.BasicRuntime.Pointcloud {

    public class VertexFieldDescription {
        public static VertexFieldDescription BGRAType() {
            return new VertexFieldDescription() { Type = VertexFieldType.BGRA, FieldSizeInBytes = 4 };
        }

        public static VertexFieldDescription BGRType() {
            return new VertexFieldDescription() { Type = VertexFieldType.BGR, FieldSizeInBytes = 3 };//rgb
        }

        public static VertexFieldDescription Intensity_scaledType() {
            //Intensity_scaled
            return new VertexFieldDescription() { Type = VertexFieldType.Intensity_scaled, FieldSizeInBytes = 1 };
        }

        public static VertexFieldDescription Intensity_unscaled4Type(AdditionalIntensity_unscaled4Bytes additional) {
            //Intensity_unscaled4
            VertexFieldDescription mn = new VertexFieldDescription() { Type = VertexFieldType.Intensity_unscaled4, FieldSizeInBytes = 4, AdditionalBytes = additional.GetBytes() };
            // The length is copied from the array so that GetBytes writes exactly as many extra
            // bytes as the record header says, which GetMetas relies on to find where the next
            // record starts.
            mn.AdditionalBytesLength = mn.AdditionalBytes.Length;
            return mn;
        }

        public static VertexFieldDescription Timestamp24Type() {
            //Timestamp 3 bytes
            return new VertexFieldDescription() { Type = VertexFieldType.Timestamp24, FieldSizeInBytes = 3 };
        }

        public static VertexFieldDescription Timestamp32Type() {
            //Timestamp float
            return new VertexFieldDescription() { Type = VertexFieldType.TimestampSingle, FieldSizeInBytes = 4 };
        }

        public static List<VertexFieldDescription> GetMetas(byte[] bytes) {
            List<VertexFieldDescription> returnValues = new List<VertexFieldDescription>();

            MemoryStream memorystream = new MemoryStream(bytes);
            BinaryReader reader = new BinaryReader(memorystream);

            // Records are read back to back with no count in front, so reading stops only at the
            // end of the buffer; a buffer cut short in the middle of a header makes BinaryReader
            // throw EndOfStreamException.
            while (memorystream.Position < memorystream.Length) {
                VertexFieldDescription nextField = new VertexFieldDescription();
                nextField.Type = (VertexFieldType)reader.ReadInt32();
                nextField.FieldSizeInBytes = reader.ReadByte();
                nextField.AdditionalBytesLength = reader.ReadInt32();
                // With a length of zero or less, nothing is read and AdditionalBytes keeps the
                // empty array from the constructor.
                if (nextField.AdditionalBytesLength > 0) {
                    nextField.AdditionalBytes = reader.ReadBytes(nextField.AdditionalBytesLength);
                }
                returnValues.Add(nextField);
                if (nextField.Type == VertexFieldType.Intensity_unscaled4) {
                    throw new System.NotImplementedException();
                }
            }
            return returnValues;
        }

        public static byte[] GetBytes(List<VertexFieldDescription> listMetas) {
            if (listMetas == null || listMetas.Count == 0) {
                // An empty result round-trips: GetMetas on an empty array returns an empty list.
                return new byte[] { };
            }
            MemoryStream memorystream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memorystream);
            foreach (VertexFieldDescription vfd in listMetas) {
                // Each record is 9 header bytes plus its extra bytes; for example, a BGRA
                // description with no extra bytes is written as 4 + 1 + 4 = 9 bytes.
                writer.Write((int)vfd.Type);
                writer.Write(vfd.FieldSizeInBytes);
                writer.Write(vfd.AdditionalBytesLength);
                if (vfd.AdditionalBytesLength > 0) {
                    writer.Write(vfd.AdditionalBytes);
                }
            }
            #region crappyCount
            // GetBuffer returns the stream's whole internal buffer, which can be larger than the
            // written data, so only the first Length bytes are copied out.
            byte[] returnValues = new byte[memorystream.Length];
            System.Array.Copy(memorystream.GetBuffer(), returnValues, memorystream.Length);
            #endregion
            return returnValues;
        }

        private VertexFieldDescription() {
            // Setting an empty array here means AdditionalBytes is never null for instances made
            // by the factories or by GetMetas.
            this.AdditionalBytes = new byte[0];
        }

        public VertexFieldType Type {
            get;
            private set;
        }

        public byte FieldSizeInBytes {
            get;
            private set;
        }

        public int AdditionalBytesLength {
            get;
            private set;
        }

        public byte[] AdditionalBytes {
            get;
            private set;
        }

        public override bool Equals(object obj) {
            return this.Equals(obj as VertexFieldDescription);
        }

        public bool Equals(VertexFieldDescription other) {
            if (other == null) {
                return false;
            }
            if (this == other) {
                return true;
            }

            // Only Type is compared, so GetHashCode also hashes only Type to keep equal objects in
            // the same hash bucket.
            return other.Type.Equals(this.Type);
        }

        public override int GetHashCode() {
            return this.Type.GetHashCode();
        }

        public class AdditionalIntensity_unscaled4Bytes {
            public float MinValue;
            public float MaxValue;
            public float MinOccur;
            public float MaxOccur;
            public int HistogramLength;
            public float[] Histogram = new float[0];

            public byte[] GetBytes() {
                // The length is four floats plus one int plus one float per histogram entry; with
                // HistogramLength 8 that is 16 + 4 + 32 = 52 bytes.
                return new byte[(sizeof(float) * 4) + sizeof(int) + (HistogramLength * sizeof(float))];
            }
        }
    }
}
