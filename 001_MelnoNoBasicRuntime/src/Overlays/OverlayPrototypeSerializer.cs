/*
 * Converts an OverlayPrototype to and from one compressed archive stream by staging its contents
 * as files in a temporary directory. Serialize writes texture copies with key=value sidecars, a
 * binary material pool, one directory per geometry buffer (text metadata plus raw vertex and index
 * bytes) and one directory per part list, then compresses that directory into the stream.
 * Deserialize extracts the archive, or reuses an earlier extraction whose MD5 marker file matches
 * the stream. InitProt then sorts the extracted entries into instance fields, and Deserialize
 * rebuilds buffers, materials, textures and parts in that order. Those fields are overwritten by
 * every deserialization, so calls on one instance share them.
 */
using CityViewer.XML.Tools;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared;
using Shared.Classes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace MelnoNo.BasicRuntime.Overlays
{
    /// <summary>
    /// Writes overlay prototypes into a temporary folder layout that is then compressed, and reads
    /// that layout back into GPU buffers, materials, textures and geometry parts.
    /// </summary>
    public class OverlayPrototypeSerializer
    {
        #region Constants

        public const string EXTENSION = ".prot";

        /// <summary>
        /// Names of archive entries. InitProt matches top-level entries with StartsWith on
        /// BUFFERID, PART and TEXTURE and with EndsWith on MATERIALPOOL and PROTOTYPEMETADATA, so
        /// these names must stay distinguishable from each other.
        /// </summary>
        protected const string MATERIALPOOL = "materialpool";
        protected const string BUFFERID = "bufferid";
        protected const string PART = "part";
        protected const string PARTINDEX = "partindex";
        protected const string TEXTURE = "texture";
        /// <summary>
        /// Appended to the full texture file name, so texture_3.png gets the sidecar
        /// texture_3.png.meta.txt.
        /// </summary>
        protected const string TEXTUREMETADATA = ".meta.txt";
        protected const string METADATA = "metadata.txt";
        protected const string VERTEXBUFFER = "vertexbuffer.buf";
        protected const string INDEXBUFFER = "indexbuffer.buf";
        protected const string PROTOTYPEMETADATA = "prototype.txt";

        /// <summary>
        /// Keys written as Key=value lines into each buffer's metadata.txt and matched exactly by
        /// GetGeomFromMetadataFile.
        /// </summary>
        protected const string META_TRANSFORMATION = "Transformation";
        protected const string META_VERTEXCOUNT = "Vertexcount";
        protected const string META_INDEXCOUNT = "Indexcount";
        protected const string META_VERTEXFORMAT = "Vertexformat";
        protected const string META_UPDIRECTION = "UpDirection";
		/// <summary>
		/// Keys of the per-texture sidecar, written by WriteMetadataForTexture and read by
		/// GetTextureInfoFromMetadataFile.
		/// </summary>
		protected const string TEXMETA_ORIGINALFILENAME = "OriginalFilename";
		protected const string TEXMETA_HEIGHT = "Height";
		protected const string TEXMETA_WIDTH = "Width"; 
		protected const string TEXMETA_HASALPHA = "HasAlpha";
		protected const string TEXMETA_HASONLYALPHATESTPIXEL = "HasOnlyAlphaTestPixel";
		/// <summary>
		/// Key inside prototype.txt. This class only reads that file; Serialize never writes it.
		/// </summary>
		protected const string POI_ISPOIPROTOTYPE = "POIPrototype";

        public const bool bIGNORE_BALANCE_POINT = true;

        #endregion

        #region Fields
        /// <summary>
        /// Collects the DeleteFile and DeletePath handles that the Write methods return during
        /// Serialize, one per material file, buffer directory and part directory.
        /// </summary>
        protected readonly List<IDisposable> _listDisposables;
        /// <summary>
        /// Null when the protected constructor is used; GetGeomFromMetadataFile then builds buffers
        /// without a VertexDeclaration.
        /// </summary>
        protected readonly GraphicsDevice _dxDevice;
        /// <summary>
        /// Filled by InitProt: maps a buffer directory name such as "bufferid_12" to the IdxBuf
        /// parsed from the number after its first underscore.
        /// </summary>
        protected Dictionary<string, OverlayPrototype.IdxBuf> _dicBufferids;
        /// <summary>
        /// Filled by InitProt the same way as _dicBufferids, but for "part_&lt;index&gt;"
        /// directories.
        /// </summary>
        protected Dictionary<string, OverlayPrototype.IdxBuf> _dicParts;
        /// <summary>
        /// Maps each buffer or part directory name to the full paths of the files directly inside
        /// it.
        /// </summary>
        protected Dictionary<string, string[]> _dicPaths;
        /// <summary>
        /// Full paths of extracted texture files. Deserialize may replace this list with one that
        /// has null entries at missing indices.
        /// </summary>
        protected List<string> _listTextureFiles;
        /// <summary>
        /// Only sidecars that actually exist are added, so this list can be shorter than
        /// _listTextureFiles.
        /// </summary>
        protected List<string> _listTextureMetaFiles;
        /// <summary>
        /// Path of the extracted material pool file, or null when the archive has none.
        /// </summary>
        protected string _strMaterialPool;
        /// <summary>
        /// Path of prototype.txt, or null when absent; it only controls the POI tag.
        /// </summary>
        protected string _strPrototypeMetadata;
        #endregion

        #region Constructor
        /// <summary>
        /// Leaves _dxDevice null, so no GPU objects that need a device can be created through this
        /// path.
        /// </summary>
        protected OverlayPrototypeSerializer()
        {
            _listDisposables = new List<IDisposable>();
        }

        public OverlayPrototypeSerializer(GraphicsDevice dxDevice)
            : this()
        {
            _dxDevice = dxDevice;
        }
        #endregion

        protected string GetTempPath()
        {
            return GetTempPath(null);
        }
        /// <summary>
        /// Returns a directory path that does not exist at the time of the call; the directory is
        /// not created here. The base defaults to RuntimeConstants.ProductTempPath. The first
        /// candidate is &lt;base&gt;\OverlayGeometrySerializerTemp; while that exists, a random
        /// non-negative int is appended, e.g. OverlayGeometrySerializerTemp184467, until an unused
        /// name turns up.
        /// </summary>
        protected static string GetTempPath(string basePath)
        {
            if (basePath == null)
                basePath = RuntimeConstants.ProductTempPath;
            string initial = System.IO.Path.Combine( basePath,"OverlayGeometrySerializerTemp");
            string s = initial;
            Random rnd = null;
            while (Directory.Exists(s))
            {
                // The Random is created only once the first candidate is already taken, seeded
                // with the clock ticks truncated to int.
                if (rnd == null)
                    rnd = new Random((int)DateTime.Now.Ticks);

                s = initial + rnd.Next();
            }

            return s;
        }

		/// <summary>
		/// Parses exactly 16 invariant-culture floats separated by single spaces, in row order
		/// M11..M44. Any other count throws, and so does a doubled space, because Split(' ') then
		/// yields an empty entry that changes the count.
		/// </summary>
		protected static Matrix StringToMatrix(string s)
		{
			string[] values = s.Split(' ');
			
			int i = 0;
			if (values.Length != 16)
				throw new Exception("Can not parse Matrix: " + s);
			Matrix m = new Matrix();
			m.M11 = Single.Parse(values[i++], CultureInfo.InvariantCulture);
			m.M12 = Single.Parse(values[i++], CultureInfo.InvariantCulture);
			m.M13 = Single.Parse(values[i++], CultureInfo.InvariantCulture);
			m.M14 = Single.Parse(values[i++], CultureInfo.InvariantCulture);

			m.M21 = Single.Parse(values[i++], CultureInfo.InvariantCulture);
			m.M22 = Single.Parse(values[i++], CultureInfo.InvariantCulture);
			m.M23 = Single.Parse(values[i++], CultureInfo.InvariantCulture);
			m.M24 = Single.Parse(values[i++], CultureInfo.InvariantCulture);

			m.M31 = Single.Parse(values[i++], CultureInfo.InvariantCulture);
			m.M32 = Single.Parse(values[i++], CultureInfo.InvariantCulture);
			m.M33 = Single.Parse(values[i++], CultureInfo.InvariantCulture);
			m.M34 = Single.Parse(values[i++], CultureInfo.InvariantCulture);

			m.M41 = Single.Parse(values[i++], CultureInfo.InvariantCulture);
			m.M42 = Single.Parse(values[i++], CultureInfo.InvariantCulture);
			m.M43 = Single.Parse(values[i++], CultureInfo.InvariantCulture);
			m.M44 = Single.Parse(values[i++], CultureInfo.InvariantCulture);

			// This permutation swaps the second and third axes and is its own inverse, so P*m*P
			// swaps rows 2 and 3 and columns 2 and 3. For example, a stored translation M41..M43
			// of (1,2,3) becomes (1,3,2).
			Matrix invXNAtoWGS = new Matrix(1, 0, 0, 0, 0, 0, 1, 0, 0, 1, 0, 0, 0, 0, 0, 1);

			return invXNAtoWGS * m * invXNAtoWGS;
		}

		/// <summary>
		/// Inverse of StringToMatrix. It applies the same Y/Z swap before printing, and since P*P
		/// is the identity, StringToMatrix(MatrixToString(m)) gives m back apart from float-to-text
		/// rounding.
		/// </summary>
		protected static string MatrixToString(Matrix m)
		{
			Matrix invXNAtoWGS = new Matrix(1, 0, 0, 0, 0, 0, 1, 0, 0, 1, 0, 0, 0, 0, 0, 1);
			m = invXNAtoWGS * m * invXNAtoWGS;

			StringBuilder sb = new StringBuilder();
			sb.Append(m.M11.ToString(CultureInfo.InvariantCulture)).Append(' ');
			sb.Append(m.M12.ToString(CultureInfo.InvariantCulture)).Append(' ');
			sb.Append(m.M13.ToString(CultureInfo.InvariantCulture)).Append(' ');
			sb.Append(m.M14.ToString(CultureInfo.InvariantCulture)).Append(' ');

			sb.Append(m.M21.ToString(CultureInfo.InvariantCulture)).Append(' ');
			sb.Append(m.M22.ToString(CultureInfo.InvariantCulture)).Append(' ');
			sb.Append(m.M23.ToString(CultureInfo.InvariantCulture)).Append(' ');
			sb.Append(m.M24.ToString(CultureInfo.InvariantCulture)).Append(' ');

			sb.Append(m.M31.ToString(CultureInfo.InvariantCulture)).Append(' ');
			sb.Append(m.M32.ToString(CultureInfo.InvariantCulture)).Append(' ');
			sb.Append(m.M33.ToString(CultureInfo.InvariantCulture)).Append(' ');
			sb.Append(m.M34.ToString(CultureInfo.InvariantCulture)).Append(' ');

			sb.Append(m.M41.ToString(CultureInfo.InvariantCulture)).Append(' ');
			sb.Append(m.M42.ToString(CultureInfo.InvariantCulture)).Append(' ');
			sb.Append(m.M43.ToString(CultureInfo.InvariantCulture)).Append(' ');
			sb.Append(m.M44.ToString(CultureInfo.InvariantCulture));

			return sb.ToString();
		}

		#region Serialization
		/// <summary>
		/// Creates or overwrites the file and returns whatever the stream overload returns.
		/// </summary>
		public string Serialize(OverlayPrototype op, string strFilename, bool bDeleteTemp = true)
		{
			using (var fs = new FileStream(strFilename, FileMode.Create, FileAccess.Write, FileShare.None))
				return Serialize(op, fs, bDeleteTemp);
		}

        /// <summary>
        /// Stages the prototype in a fresh temp directory in the order textures, materials,
        /// buffers, parts, and then compresses it. It returns null when the temp directory is
        /// deleted; otherwise it returns that directory's path, which the caller then owns. With
        /// bDeleteTemp set, the directory is also deleted when any step throws.
        /// </summary>
        public string Serialize(OverlayPrototype op, Stream stream, bool bDeleteTemp = true)
        {
            string strPath = GetTempPath();
            if (!Directory.Exists(strPath))
                Directory.CreateDirectory(strPath);

            try
            {
                WriteTextures(strPath, op.TexturePool);
                _listDisposables.Add(WriteMaterials(strPath, op.MaterialPool));

                foreach (OverlayGeometryBuffer gb in op.Buffers.Values)
                    _listDisposables.Add(WriteBuffer(strPath, gb));

                foreach (KeyValuePair<OverlayPrototype.IdxBuf, List<OverlayGeometryPart>> pair in op.Parts)
                    _listDisposables.Add(WriteParts(strPath, pair.Key, pair.Value));

                // This must come last, because it packs whatever is in the directory at that
                // moment.
                FinishArchive(stream, strPath);
            }
            finally
            {
                if (bDeleteTemp)
                    Directory.Delete(strPath,true);
            }

            if (bDeleteTemp)
                return null;

            return strPath;
        }

        /// <summary>
        /// Counterpart of DeflateProt. Both wrap the stream in MasqueradedZipStream unless it
        /// already is one and pass the same named key, so the two have to change together.
        /// </summary>
        protected static void FinishArchive(Stream stream, string strTempPath)
        {
            if (!(stream is MasqueradedZipStream))
                stream = new MasqueradedZipStream(stream);

            CompressionHelper.CompressDirectory(true, strTempPath, stream, OurSecretKeyProvider.getSecretKeyString("PROTOTYPE_ARCHIVE_KEY_PLACEHOLDER"), true);
        }

        /// <summary>
        /// Builds "texture_" + pool index + the source's extension; index 4 with a source of a.jpg
        /// gives texture_4.jpg.
        /// </summary>
        private static string GetTextureFileNameForSerialization(OverlayTexturePool.LoadedTexture textureInfo)
        {
            return "texture_" + textureInfo.Index.ToString() + Path.GetExtension(textureInfo.PathSerialize);
        }
        /// <summary>
        /// Inverse of GetTextureFileNameForSerialization: texture_4.jpg gives 4. A name whose
        /// remainder is not an integer gives -1.
        /// </summary>
        private static int GetTextureIndexForDeserialization(string strTextureFileName)
        {
            int ret;
            if (int.TryParse(Path.GetFileNameWithoutExtension(strTextureFileName).Replace("texture_", ""), out ret))
                return ret;

            return -1;
        }
		/// <summary>
		/// Walks pool indices 0..TextureCount-1 and skips null entries and those without
		/// PathSerialize. Skipped indices leave gaps in the file numbers, which Deserialize handles
		/// by reordering. File.Copy throws if the target name already exists.
		/// </summary>
		internal static void WriteTextures(string tempPath, OverlayTexturePool textures)
		{
			for (int i = 0; i < textures.TextureCount; i++)
			{
				OverlayTexturePool.LoadedTexture ti = textures.GetTextureInfo(i);
				if ((ti != null) && (ti.PathSerialize != null))
				{
                    string filepath = Path.Combine(tempPath, GetTextureFileNameForSerialization( ti));
                    if (!Directory.Exists(Path.GetDirectoryName(filepath)))
                        Directory.CreateDirectory( Path.GetDirectoryName(filepath));
					File.Copy(ti.PathSerialize, filepath);

					// The sidecar sits next to the copied texture, e.g. texture_4.jpg.meta.txt.
					WriteMetadataForTexture(filepath, ti.OriginalFilename, ti.Height, ti.Width, ti.HasAlpha, ti.HasTextureOnlyAlphaTest);
				}
			}
		}
		/// <summary>
		/// A null or empty original name and a height or width of 0 are left out, and the reader
		/// then keeps its defaults (null, 0). Both alpha flags are always written, as True or
		/// False, which bool.TryParse reads back.
		/// </summary>
		protected static void WriteMetadataForTexture(string pathTexture, string originalFilename, int heigth, int width, bool bHasAlphaPixel, bool bHasOnlyAlphaTestPixel)
		{
			using (var fs = new FileStream(pathTexture + TEXTUREMETADATA, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				StreamWriter sw = new StreamWriter(fs);

				if (!string.IsNullOrEmpty(originalFilename))
				{
					string l = TEXMETA_ORIGINALFILENAME + "=" + originalFilename;
					sw.WriteLine(l);
				}
				if (heigth != 0)
				{
					string l = TEXMETA_HEIGHT + "=" + heigth.ToString();
					sw.WriteLine(l);
				}
				if (width != 0)
				{
					string l = TEXMETA_WIDTH + "=" + width.ToString();
					sw.WriteLine(l);
				}

				string x = TEXMETA_HASALPHA + "=" + bHasAlphaPixel.ToString();
				sw.WriteLine(x);
				string y = TEXMETA_HASONLYALPHATESTPIXEL + "=" + bHasOnlyAlphaTestPixel.ToString();
				sw.WriteLine(y);

				// Closing the writer flushes its buffered text into the file before the using
				// block disposes the stream.
				sw.Close();
				fs.Close();
			}
		}
        /// <summary>
        /// Writes a binary file holding an Int32 count followed by each material's own
        /// serialization. GetMaterialsFromFile reads that same count and then that many materials,
        /// so MaterialCount must equal the number of materials the pool enumerates.
        /// </summary>
        protected static IDisposable WriteMaterials(string strTempPath, OverlayMaterialPool matPool)
        {
            string filename = Path.Combine(strTempPath, MATERIALPOOL);
            using (var fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var bw = new BinaryWriter(fs))
            {
                bw.Write(matPool.MaterialCount);
                foreach (OverlayMaterial mat in matPool)
                    mat.Serialize(bw);
            }

            return new DeleteFile( filename);
        }
        /// <summary>
        /// Creates directory "part_&lt;index&gt;" and writes one file per part named
        /// "bufferid&lt;bufferId&gt;_partindex_&lt;partIndex&gt;" (no underscore after "bufferid").
        /// InitProt parses the text after the first underscore of the directory name with
        /// int.Parse, so index must print as a plain integer.
        /// </summary>
        private static IDisposable WriteParts(string strTempPath, OverlayPrototype.IdxBuf index, List<OverlayGeometryPart> parts)
        {
            string p = Path.Combine(strTempPath, PART + "_" + index);
            Directory.CreateDirectory(p);

            foreach (OverlayGeometryPart gp in parts)
            {
                string filename = Path.Combine(p, new StringBuilder().Append(BUFFERID).Append(gp.Buffer.Id).Append("_").Append(PARTINDEX).Append("_").Append(gp.Index).ToString());
                using (var fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
                    gp.Serialize(fs);
            }

            return new DeletePath(p);
        }
        /// <summary>
        /// Creates "bufferid_&lt;Id&gt;" with metadata.txt and, when the GPU buffers exist, their
        /// raw bytes. UpDirection records Location.UpAxis at write time, and
        /// GetGeomFromMetadataFile rejects a prototype whose value differs from the reader's
        /// current axis.
        /// </summary>
        private static IDisposable WriteBuffer(string strTempPath, OverlayGeometryBuffer buffer)
        {
            string strDirectory = Path.Combine(strTempPath, "" + BUFFERID + "_" + buffer.Id.ToString());
            Directory.CreateDirectory(strDirectory);

            using (var fs = new FileStream(Path.Combine(strDirectory, METADATA), FileMode.Create, FileAccess.Write, FileShare.None))
            using (var sw = new StreamWriter(fs))
            {
                string l = META_TRANSFORMATION + "=" + MatrixToString(buffer.Transformation);
                sw.WriteLine(l);
                l = META_VERTEXCOUNT + "=" + buffer.VertexCount.ToString();
                sw.WriteLine(l);
                l = META_INDEXCOUNT + "=" + buffer.IndexCount.ToString();
                sw.WriteLine(l);
                l = META_VERTEXFORMAT + "=" + buffer.VertexBufferType.Name;
                sw.WriteLine(l);
                l = META_UPDIRECTION + "=" + Location.UpAxis.ToString();
                sw.WriteLine(l);
            }

            if (buffer.Vertices != null)
            {
                // Copies SizeInBytes bytes back from the GPU buffer; the file holds no header,
                // only those bytes.
                var data = new byte[buffer.Vertices.SizeInBytes];
                buffer.Vertices.GetData(data);
                using (var fs = new FileStream(Path.Combine(strDirectory, VERTEXBUFFER), FileMode.Create, FileAccess.Write, FileShare.None))
                    fs.Write(data, 0, data.Length);
            }

            if (buffer.Indices != null)
            {
                var data = new byte[buffer.Indices.SizeInBytes];
                buffer.Indices.GetData(data);
                using (var fs = new FileStream(Path.Combine(strDirectory, INDEXBUFFER), FileMode.Create, FileAccess.Write, FileShare.None))
                    fs.Write(data, 0, data.Length);
            }

            return new DeletePath(strDirectory);
        }
        /// <summary>
        /// Deletes a directory recursively on the first Dispose. The path is then cleared, so later
        /// calls do nothing.
        /// </summary>
        protected class DeletePath : IDisposable
        {
            private string _strPath;

            public DeletePath(string strPath)
            {
                _strPath = strPath;
            }

            #region IDisposable Members

            public void Dispose()
            {
                if (!string.IsNullOrEmpty(_strPath))
                {
                    Directory.Delete(_strPath, true);
                    _strPath = null;
                }
            }

            #endregion
        }
        /// <summary>
        /// Same one-shot pattern as DeletePath, for a single file.
        /// </summary>
        protected class DeleteFile : IDisposable
        {
            private string _strFile;

            public DeleteFile(string strFile)
            {
                _strFile = strFile;
            }

            #region IDisposable Members

            public void Dispose()
            {
                if (!string.IsNullOrEmpty(_strFile))
                {
                    File.Delete(_strFile);
                    _strFile = null;
                }
            }

            #endregion
        }

        #endregion

        #region Deserialization
        /// <summary>
        /// Uses the file name without its extension as the prototype name.
        /// </summary>
        public OverlayPrototype Deserialize(string strFilename)
        {
			using (var fs = new FileStream(strFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
				return Deserialize(fs, Path.GetFileNameWithoutExtension(strFilename));
		}

		public OverlayPrototype Deserialize(string strFilename, string name)
        {
			using (var fs = new FileStream(strFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
				return Deserialize(fs, name);
		}

		/// <summary>
		/// Gets a fresh temp path, removes anything there, and runs the full overload with deletion
		/// enabled, so no extraction cache survives this call.
		/// </summary>
		public OverlayPrototype Deserialize(Stream stream, string name)
        {
            string tempPath = GetTempPath();
            if (Directory.Exists(tempPath))
                Directory.Delete(tempPath, true);

            Directory.CreateDirectory(tempPath);
            return Deserialize(stream, name, tempPath, true);
        }
        /// <summary>
        /// Extracts or reuses an extraction in tempPath, indexes it with InitProt, and then
        /// rebuilds the prototype. Buffers are read first because their vertex format decides the
        /// render type. Textures go through two phases around the part loop, because the second
        /// phase needs per-texture area sums from the parts. Any failure is logged and rethrown.
        /// </summary>
        public OverlayPrototype Deserialize(Stream stream, string name, string tempPath, bool bDeleteTempPath)
        {
            try
            {
                bool bDoDeflate = true;
                // Hashing reads the stream, so the position is restored so extraction starts at
                // the same offset; this needs a seekable stream.
                long tempPosition = stream.Position;
                string md5filename = Tools.GetMD5HashAsString(stream);
                stream.Position = tempPosition;

                #region Check Extraction
                // Cache check: when tempPath already holds a top-level file whose name without
                // extension equals the stream's MD5, the earlier extraction is reused. Otherwise
                // the directory is wiped and extracted again.
                if (Directory.Exists(tempPath))
                {
                    string[] filesWithMd5 = Directory.GetFiles(tempPath);
                    bool bDontDelete = false;
                    foreach (string s in filesWithMd5)
                    {
                        if (Path.GetFileNameWithoutExtension(s) == md5filename)
                        {
                            bDontDelete = true;
                            break;
                        }
                    }
                    if (bDontDelete)
                    {
                        bDoDeflate = false;
                    }
                    else
                    {
                        Tools.SaveDeleteDirectory(tempPath, true, false, true);
                    }


                }

                if (bDoDeflate)
                {
                    bool bSuccess = false;
                    try
                    {
                        Directory.CreateDirectory(tempPath);
                        DeflateProt(tempPath, stream);
                        // The empty <md5>.md5 marker is written only after extraction succeeded.
                        // After a failure the directory is removed, so a partial extraction is
                        // never picked up as a cache hit.
                        using (FileStream fs = new FileStream(Path.Combine(tempPath, md5filename + ".md5"), FileMode.Create)) { }
                        bSuccess = true;
                    }
                    finally
                    {
                        if (!bSuccess)
                        {
                            Directory.Delete(tempPath, true);
                        }
                    }
                }

                #endregion


                // Must run before anything below, which reads only the fields InitProt fills.
                InitProt(tempPath);

                // The tag stays null unless prototype.txt exists and contains POIPrototype=true.
                object tag = null;
                if (!String.IsNullOrEmpty(_strPrototypeMetadata))
                {
                    bool bIsPoi;
                    ParsePrototypeMetadata(_strPrototypeMetadata, out bIsPoi);
                    if (bIsPoi)
                        tag = new MelnoNo.BasicRuntime.Services.OverlayPrototypePoiServiceTag() { IsPoiPrototype = true };
                }

                #region read Buffers & create OverlayGeometryBuffers
                // Starts as Textured and switches to Colored as soon as any buffer uses
                // VertexPositionColor. Later buffers never switch it back.
                Overlay.OverlayRenderType type = Overlay.OverlayRenderType.Textured;
                List<OverlayGeometryBuffer> buffers = new List<OverlayGeometryBuffer>();

                foreach (KeyValuePair<string, OverlayPrototype.IdxBuf> kvp in _dicBufferids)
                {
                    OverlayGeometryBuffer buffer = null;

                    // The metadata file is looked for first, because creating the vertex and index
                    // buffers needs the vertex type and counts it supplies.
                    foreach (string p in _dicPaths[kvp.Key])
                    {
                        string file = Path.GetFileName(p);
                        if (file.StartsWith(METADATA))
                        {
                            VertexElement[] vertexElements;
                            CoordinateSystemAxis upDirection;
                            buffer = GetGeomFromMetadataFile(p, kvp.Value, out vertexElements, out upDirection);
                            break;
                        }
                    }

                    if (buffer == null)
                        throw new Exception("Failed to read metadata.txt");

                    if (buffer.VertexBufferType == typeof(VertexPositionColor))
                        type = Overlay.OverlayRenderType.Colored;
                    foreach (string p in _dicPaths[kvp.Key])
                    {
                        string file = Path.GetFileName(p);
                        if (file.StartsWith(VERTEXBUFFER))
                            buffer.Vertices = GetVertexBufferFromFile( buffer, p);
                        else if (file.StartsWith(INDEXBUFFER))
                            buffer.Indices = GetIndexBufferFromFile( buffer, p);
                    }

                    buffers.Add(buffer);
                }
                #endregion

                #region Read MaterialPool
                // The prototype is created only now, because the constructor needs the render type
                // found in the buffer loop.
                OverlayPrototype op = new OverlayPrototype(name, type);
                op.Tag = tag;

                foreach (OverlayGeometryBuffer b in buffers)
                    op.Buffers.Add(b.Id, b);

                if (!string.IsNullOrEmpty(_strMaterialPool))
                    GetMaterialsFromFile(_strMaterialPool, op.MaterialPool);
                #endregion

                // Textures load only when there are texture files and every one of them has a
                // sidecar. If the counts differ, no texture is passed to the pool.
                if (_listTextureFiles.Count > 0)
                {
                    // Both lists go through the same comparer. Each sidecar name is its texture's
                    // name plus the same suffix, so position i in one list is meant to match
                    // position i in the other.
                    _listTextureFiles.Sort(new NaturalComparer());
                    _listTextureMetaFiles.Sort(new NaturalComparer());

					string[] originalFilenames = null;
					bool[] hasTextureAlphaPixel = null;
					bool[] hasTextureOnlyAlphaTestPixel = null;
					int[] widths = null;
					int[] heights = null;

					if (_listTextureMetaFiles.Count == _listTextureFiles.Count)
					{
						// If the last sorted texture's index equals count-1, positions already
						// match pool indices. Otherwise each file is placed at its parsed index in
						// arrays of length lastIndex+1. For example, texture_0, texture_2 and
						// texture_5 give arrays of 6 with nulls at 1, 3 and 4. This relies on the
						// last sorted name carrying the highest index.
						int matchingLast = GetTextureIndexForDeserialization(_listTextureFiles[_listTextureFiles.Count-1]);
						if (matchingLast != _listTextureFiles.Count -1)
						{
							//Default Filenames ordnen wie in Serializierung
							string[] originalFileNamesArray = _listTextureFiles.ToArray();
							string[] originalMetaFileNamesArray = _listTextureMetaFiles.ToArray();

							string[] ordered = new string[matchingLast + 1];
							string[] orderedMeta = new string[matchingLast + 1];

							for (int i = 0; i < originalFileNamesArray.Length; ++i)
							{
								int currindex = GetTextureIndexForDeserialization(originalFileNamesArray[i]);
								if (currindex >= 0 && currindex <= matchingLast)
								{
									ordered[currindex] = originalFileNamesArray[i];
									orderedMeta[currindex] = originalMetaFileNamesArray[i];
								}
							}
							//may contain null
							_listTextureFiles = new List<string>(ordered);
							_listTextureMetaFiles = new List<string>(orderedMeta);
						}

						// Null sidecar entries are skipped by GetTextureInfoFromMetadataFile,
						// which leaves defaults at those positions, so all arrays stay aligned
						// with _listTextureFiles.
						GetTextureInfoFromMetadataFile(_listTextureMetaFiles, out originalFilenames, out hasTextureAlphaPixel, out hasTextureOnlyAlphaTestPixel, out widths, out heights);
						op.TexturePool.SetTextures_1(_dxDevice, _listTextureFiles, bDeleteTempPath, originalFilenames, hasTextureAlphaPixel, hasTextureOnlyAlphaTestPixel, widths, heights);
					}
                }


                #region read Parts
                // Sums Area_qcm per texture index across every part of every buffer; two parts on
                // texture 3 with areas 1.5 and 2.0 give dicArea_qcm[3] = 3.5.
                Dictionary<int, float> dicArea_qcm = new Dictionary<int, float>();
                foreach (KeyValuePair<string, OverlayPrototype.IdxBuf> kvp in _dicParts)
                {
                    OverlayPrototype.IdxBuf index = kvp.Value;
                    // The indexer throws if a part directory refers to a buffer that was not read,
                    // and the ID comparison guards against a buffer stored under a different ID.
                    OverlayGeometryBuffer buffer = op.Buffers[index];
                    if (!index.Equals(buffer.Id))
                        throw new Exception("Error in deserializing Overlay: Wrong IDs");

                    string[] files = _dicPaths[kvp.Key];
                    // The list is pre-filled with one null per file so parts can be placed by
                    // their value2 index. An index at or beyond the file count throws, and an
                    // index with no file stays null.
                    List<OverlayGeometryPart> parts = new List<OverlayGeometryPart>(files.Length);
                    foreach (string s in files)
                        parts.Add(null);

                    foreach (string file in files)
                    {
                        OverlayGeometryPart part = GetGeometryPartFromFile(file, buffer, op.TexturePool);
                        float area_qcm;
                        dicArea_qcm.TryGetValue(part.TextureIndex, out area_qcm);
                        area_qcm += part.Area_qcm;
                        dicArea_qcm[part.TextureIndex] = area_qcm;

                        parts[part.Index.value2] = part;
                    }

                    op.Parts.Add(buffer.Id, parts);
                }
                #endregion

                // Second texture phase, run only after all part areas have been summed.
                if (_listTextureFiles.Count > 0)
                    op.TexturePool.SetTextures_2(_dxDevice, dicArea_qcm);


                return op;
            }
            catch (Exception exp)
            {
                // Logs and rethrows with throw; so the original exception and stack trace reach
                // the caller.
                LogManager.GetLogger(GetType()).Warn("(rethrow) Deserialize failed", exp);
                throw;
            }
            finally
            {
                // With bDeleteTempPath set, this deletes even a directory that was reused from the
                // MD5 cache check.
                if (bDeleteTempPath)
                    Directory.Delete(tempPath,true);
            }
        }

        /// <summary>
        /// Reads Key=value lines and recognises only POIPrototype; the last occurrence wins. Lines
        /// without exactly one '=' are ignored, but a value that is not True or False makes
        /// bool.Parse throw.
        /// </summary>
        protected void ParsePrototypeMetadata(string strFile, out bool bIsPoiPrototype)
        {
            //Init-Werte
            bIsPoiPrototype = false;

            using (var fs = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                StreamReader sr = new StreamReader(fs);
                while (!sr.EndOfStream)
                {
                    string l = sr.ReadLine();
                    if (!String.IsNullOrEmpty(l))
                    {
                        string[] pair = l.Split('=');
                        if (pair.Length == 2)
                        {
                            switch (pair[0])
                            {
                                case POI_ISPOIPROTOTYPE:
                                    bIsPoiPrototype = bool.Parse(pair[1]);
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of FinishArchive, with the same stream wrapping and the same named key.
        /// </summary>
        protected void DeflateProt(string tempPath, Stream stream)
        {
            if (!(stream is MasqueradedZipStream))
                stream = new MasqueradedZipStream(stream);

            CompressionHelper.Extract( stream, tempPath, OurSecretKeyProvider.getSecretKeyString("PROTOTYPE_ARCHIVE_KEY_PLACEHOLDER"), true, tempPath);
        }
        /// <summary>
        /// Resets every field, so nothing carries over from an earlier call. It then classifies
        /// each top-level entry in this order: bufferid directories, part directories, textures
        /// (not sidecars), names ending in materialpool, names ending in prototype.txt. Anything
        /// else, such as the MD5 marker or texture sidecars, is ignored here.
        /// </summary>
        protected void InitProt(string tempPath)
        {
            string[] files = Directory.GetFileSystemEntries(tempPath);

            // Adding the backslash makes Remove also strip the separator, so "C:\tmp\bufferid_3"
            // becomes "bufferid_3". This assumes entries come back with a backslash separator.
            if (!tempPath.EndsWith("\\"))
                tempPath = tempPath + "\\";
            _dicBufferids = new Dictionary<string, OverlayPrototype.IdxBuf>();
            _dicParts = new Dictionary<string, OverlayPrototype.IdxBuf>();
            _dicPaths = new Dictionary<string, string[]>();

            _listTextureFiles = new List<string>();
            _listTextureMetaFiles = new List<string>();
            _strMaterialPool = null;
            _strPrototypeMetadata = null;

            for (int i = 0; i < files.Length; i++)
            {
                string t = files[i].Remove(0, tempPath.Length);
                if (t.StartsWith(BUFFERID))
                {
                    // int.Parse of the text after the first underscore: "bufferid_12" gives 12,
                    // and a name without a number there throws.
                    _dicBufferids.Add(t, new OverlayPrototype.IdxBuf(int.Parse(t.Split('_')[1])));
                    _dicPaths.Add(t, Directory.GetFiles(files[i]));
                    continue;
                }
                if (t.StartsWith(PART))
                {
                    _dicParts.Add(t, new OverlayPrototype.IdxBuf(int.Parse(t.Split('_')[1])));
                    _dicPaths.Add(t, Directory.GetFiles(files[i]));
                    continue;
                }
                // The sidecar is looked up by appending the suffix to the texture's own path; a
                // missing sidecar only makes _listTextureMetaFiles shorter.
                if (t.StartsWith(TEXTURE) && !t.EndsWith(TEXTUREMETADATA))
                {
                    _listTextureFiles.Add(files[i]);
                    string metadataFile = (files[i] + TEXTUREMETADATA);
                    if (File.Exists(metadataFile))
                        _listTextureMetaFiles.Add(metadataFile);

                    continue;
                }
                if (t.EndsWith(MATERIALPOOL))
                {
                    _strMaterialPool = files[i];
                    continue;
                }
                if (t.EndsWith(PROTOTYPEMETADATA))
                {
                    _strPrototypeMetadata = files[i];
                    continue;
                }
            }
        }
        /// <summary>
        /// Reads the Int32 count written by WriteMaterials and then that many materials; a count of
        /// 0 or below gives an empty list.
        /// </summary>
        protected List<OverlayMaterial> GetMaterialsFromFile(string strFile)
        {
            List<OverlayMaterial> mats = new List<OverlayMaterial>();

            using (var fs = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var br = new BinaryReader(fs))
            {
                int materialCount = br.ReadInt32();

                for (int i = 0; i < materialCount; i++)
                {
                    OverlayMaterial om = new OverlayMaterial();
                    om.Deserialize(br);
                    mats.Add(om);
                }
            }

            return mats;
        }

        /// <summary>
        /// Adds the materials to the pool in file order, which is the order WriteMaterials wrote
        /// them in.
        /// </summary>
        protected void GetMaterialsFromFile(string strFile, OverlayMaterialPool matPool)
        {
            var materialsFromFile = GetMaterialsFromFile(strFile);
            foreach ( OverlayMaterial om in materialsFromFile)
                matPool.AddMaterial(om);
        }

        /// <summary>
        /// Builds a part from its file and checks that the file name ends with the part's value2
        /// index; for example, a name ending "partindex_7" passes when value2 is 7.
        /// </summary>
        protected virtual OverlayGeometryPart GetGeometryPartFromFile( string file, OverlayGeometryBuffer geometryBuffer, OverlayTexturePool texPool)
        {
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                OverlayGeometryPart part = new OverlayGeometryPart( geometryBuffer, fs, texPool);
                if (!file.EndsWith(part.Index.value2.ToString()))
                    throw new Exception("Problem with GeometryPartIndex");
                return part;
            }
        }

		/// <summary>
		/// Output arrays have one slot per entry in files, and i advances for every entry,
		/// including null or empty ones, so slot i always belongs to texture i. Keys that are
		/// missing or fail to parse leave the defaults null, 0 or false.
		/// </summary>
		protected void GetTextureInfoFromMetadataFile(IList<string> files, out string[] originalFilenames, out bool[] hasAlpha, out bool[] hasOnlyAlphaTest, out int[] widths, out int[] heights)
		{
			int i = 0;
			originalFilenames = new string[files.Count];
			hasAlpha = new bool[files.Count];
			hasOnlyAlphaTest = new bool[files.Count];
			heights = new int[files.Count];
			widths = new int[files.Count];

			foreach (string s in files)
			{
				if (!string.IsNullOrEmpty(s))
				{
					int h = 0;
					int w = 0;
					bool x = false, y = false;
					using (var fs = new FileStream(s, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						StreamReader sr = new StreamReader(fs);
						while (!sr.EndOfStream)
						{
							string l = sr.ReadLine();
							if (!string.IsNullOrEmpty(l))
							{
								string[] pair = l.Split('=');
								if (pair.Length == 2)
								{
									switch (pair[0])
									{
										case TEXMETA_ORIGINALFILENAME:
											originalFilenames[i] = pair[1];
											break;
										case TEXMETA_HEIGHT:
											// This continue applies to the while loop, so the
											// unparseable line is skipped and the next one is
											// read.
											if (!int.TryParse(pair[1], out h))
												continue;
											heights[i] = h;
											break;
										case TEXMETA_WIDTH:
											if (!int.TryParse(pair[1], out w))
												continue;
											widths[i] = w;
											break;
										case TEXMETA_HASALPHA:
											if (!bool.TryParse(pair[1], out x))
												continue;
											hasAlpha[i] = x;
											break;
										case TEXMETA_HASONLYALPHATESTPIXEL:
											if (bool.TryParse(pair[1], out y))
												hasOnlyAlphaTest[i] = y;
											break;
									}
								}
							}
						}
					}
				}

				i++;
			}
		}
		/// <summary>
		/// Transformation, Vertexcount, Indexcount and Vertexformat are required, and a missing one
		/// throws. UpDirection defaults to Z_Up when absent and must equal Location.UpAxis. A count
		/// that fails int.TryParse becomes 0 rather than -1, so it passes the presence check.
		/// </summary>
		protected OverlayGeometryBuffer GetGeomFromMetadataFile(string strFile, OverlayPrototype.IdxBuf id, out VertexElement[] vertexElements, out CoordinateSystemAxis upDirection)
        {
            Matrix? trafo = null;
            int vertexCount = -1, indexCount = -1;
            string type = null;
            upDirection = CoordinateSystemAxis.Z_Up;

			using (var fs = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
                StreamReader sr = new StreamReader(fs);
                while (!sr.EndOfStream)
                {
                    string l = sr.ReadLine();
                    if (!string.IsNullOrEmpty(l))
                    {
                        // A value containing another '=' splits into more than two pieces and the
                        // line is ignored.
                        string[] pair = l.Split('=');
                        if (pair.Length == 2)
                        {
                            switch (pair[0])
                            {
                                case META_TRANSFORMATION:
                                    trafo = StringToMatrix(pair[1]);
                                    break;
                                case META_VERTEXCOUNT:
                                    int.TryParse(pair[1], out vertexCount);
                                    break;
                                case META_INDEXCOUNT:
                                    int.TryParse(pair[1], out indexCount);
                                    break;
                                case META_VERTEXFORMAT:
                                    type = pair[1];
                                    break;
                                case META_UPDIRECTION:
                                    upDirection = (CoordinateSystemAxis)Enum.Parse(typeof(CoordinateSystemAxis), pair[1]);
                                    break;
                            }
                        }
                    }
                }
            }

			if (!trafo.HasValue || vertexCount == -1 || indexCount == -1 || type == null)
				throw new Exception("Coult not read GeometryBuffer from Overlay");

			if (upDirection != Location.UpAxis)
				throw new Exception("Incompatible UpDirections: CCF Model has " + Location.UpAxis + " Prototype has " + upDirection);

			Type vertexType = null;
			VertexDeclaration vertexDeclaration = null;

			// Only these three names are accepted; they match the Type.Name that WriteBuffer
			// stores, and any other name throws.
			switch (type)
			{
				case "VertexPositionColor":
					vertexType = typeof(VertexPositionColor);
					vertexElements = VertexPositionColor.VertexElements;
					break;
				case "VertexPositionNormalTexture":
                    vertexType = typeof(VertexPositionNormalTexture);
                    vertexElements = VertexPositionNormalTexture.VertexElements;
					break;
				case "VertexTextureNormalPosition":
                    vertexType = typeof(VertexTextureNormalPosition);
                    vertexElements = VertexTextureNormalPosition.VertexElements;
					break;
				default:
					throw new Exception("Coult not read GeometryBuffer from Overlay");
			}

			// Without a device, the buffer gets no declaration, but the vertex elements are still
			// returned through the out parameter.
			if (_dxDevice != null)
				vertexDeclaration = new VertexDeclaration(_dxDevice, vertexElements);

			// Only the shape is set here. The caller fills Vertices and Indices afterwards from
			// the raw buffer files.
			return new OverlayGeometryBuffer(vertexType, vertexCount, indexCount)
			{
				Transformation = trafo.Value,
				Id = id,
				VertexDeclaration = vertexDeclaration
			};
		}
		/// <summary>
		/// Reads the whole file into an array sized to its length; buffer files have no header.
		/// </summary>
		protected byte[] GetBufferBytesFromFile( string file)
        {
            byte[] ret;
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                ret = new byte[fs.Length];
                fs.Read(ret, 0, ret.Length);
            }

            return ret;
        }
        /// <summary>
        /// Creates a buffer sized by the vertex type and count from metadata and copies the raw
        /// file bytes into it.
        /// </summary>
        protected VertexBuffer GetVertexBufferFromFile(OverlayGeometryBuffer geomBuf, string strFile)
        {
            VertexBuffer buffer = new VertexBuffer(_dxDevice, geomBuf.VertexBufferType, geomBuf.VertexCount, BufferUsage.None);
            buffer.SetData(GetBufferBytesFromFile(strFile));
            return buffer;
        }

        /// <summary>
        /// Uses 16-bit indices when the vertex count is below 65535, otherwise 32-bit; 70000
        /// vertices gives int and 4 bytes per index. The file holds raw bytes with no size marker,
        /// so this choice has to match the element size of the buffer that was written.
        /// </summary>
        private IndexBuffer GetIndexBufferFromFile(OverlayGeometryBuffer geomBuf, string strFile)
        {
            Type type;
            if (geomBuf.VertexCount < 65535)
                type = typeof(ushort);
            else
                type = typeof(int);


            IndexBuffer buffer = new IndexBuffer(_dxDevice, type, geomBuf.IndexCount, BufferUsage.None);
            buffer.SetData(GetBufferBytesFromFile(strFile));
            return buffer;
        }

        #endregion

    }
}
