/*
 * Reads panorama position files of versions 1.0 to 1.4 into header fields and a _Pictures array of
 * PictureMeta records, and writes them back, as version 1.3 by default. The array then feeds the
 * exporters: one .meta file per picture listing nearby pictures and sun angles, point and line
 * shapefiles, and an XYZ text file whose edited lines UpdateFromTrabbiXYZ applies back in the same
 * picture order. ConnectNeighbours rebuilds the prev/next links by file name and by proximity.
 * GetPanoramaSphere and GetWorldMatrix dispatch on the loaded sphere type to build a split,
 * textured sphere mesh and a picture's world matrix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using MelnoNo.BasicRuntime.Overlays;
using Pos = Shared.Classes.GeoTransformation;
using Shared.Classes;
using Microsoft.Xna.Framework.Graphics;
using Vector3 = SlimMath.Vector3;
using Matrix = Microsoft.Xna.Framework.Matrix;
using XnaVector3 = Microsoft.Xna.Framework.Vector3;
using XnaVector2 = Microsoft.Xna.Framework.Vector2;

namespace MelnoNo.BasicRuntime.Panorama
{
    /// <summary>
    /// Each picture's Index and every stored neighbour index refer to a position in _Pictures, so
    /// the array order must not change between loading, linking and saving.
    /// </summary>
    public class PanoramaMetaData
    {
        #region File format magic numbers
        private const float SAVE_VERSION = 1.3f;

        /// <summary>
        /// Every tag must keep the same length, because Load reads exactly MagicNumber1_0.Length
        /// characters, nine here, before it switches on the text.
        /// </summary>
        public const string MagicNumber1_0 = "PANPOS1.0";
        public const string MagicNumber1_1 = "PANPOS1.1";
        public const string MagicNumber1_2 = "PANPOS1.2";
        public const string MagicNumber1_3 = "PANPOS1.3";
        public const string MagicNumber1_4 = "PANPOS1.4";
        
        /// <summary>
        /// Holds the raw tag read by Load, for example "PANPOS1.3".
        /// </summary>
        public string MagicNumberString;
        #endregion

        /// <summary>
        /// Filled by Load from the tag's numeric part, so "PANPOS1.2" becomes 1.2f.
        /// </summary>
        public float MagicNumber;
        /// <summary>
        /// Load reads this count from the file. Every Save_* method resets it to _Pictures.Length
        /// before writing, so the array length wins if the two differ.
        /// </summary>
        public uint _PictureCount;
        public float TrajectoryLength;

        /// <summary>
        /// Selects the sphere builder and the world matrix builder. Type_1 to Type_3 are handled,
        /// and Full and CubeBox make both GetPanoramaSphere and GetWorldMatrix throw
        /// NotImplementedException.
        /// </summary>
        public enum SphereType
        {
            Type_1,
            Type_2,
            Type_3,
            Full,
            CubeBox
        }
        /// <summary>
        /// Cast straight from the file's Int32 with no range check, so an unknown value only fails
        /// later, when a builder switches on it.
        /// </summary>
        public SphereType _SphereType;

        /// <summary>
        /// EPSG
        /// </summary>
        public int SRID = -1;

        /// <summary>
        /// OriginalWidth, TileSize and ZoomLevels are only read from 1.3 and 1.4 files and only
        /// written by Save_1_3. They stay 0 after loading older versions.
        /// </summary>
        public int OriginalWidth;
        public int TileSize;
        public int ZoomLevels;

        /// <summary>
        /// Set to the time of construction and never written to or read from any file.
        /// </summary>
        public DateTime ConversionDate;

        /// <summary>
        /// Stored in 1.1 and later files. SavePictureMetadata takes its own height parameter and
        /// does not use this field.
        /// </summary>
        public float CameraHeightAboveGround;

        /// <summary>
        /// Neighbour links are object references after Load. The writers turn them back into
        /// indices through each neighbour's Index.
        /// </summary>
        public PictureMeta[] _Pictures;

        /// <summary>
        /// The three offsets are added to every picture's angles, both by GetWorldMatrixType_1 and
        /// by the Save_* writers. Load never reads them, so a loaded instance starts at zero and
        /// the stored angles already include any offsets that were saved.
        /// </summary>
        public float YawOffset;
        public float PitchOffset;
        public float RollOffset;


        /// <summary>
        /// Writes one binary .meta file next to each picture, under strPath plus the picture's
        /// relative file name. For every picture all others are scanned, so the cost grows with the
        /// square of the picture count.
        /// </summary>
        public static void SavePictureMetadata(PanoramaMetaData metadata, string strPath, double dCameraHeightAboveGround)
        {
            foreach (var picture in metadata._Pictures)
            {
                int iLeftIndex = -1;
                int iRightIndex = -1;
                List<PictureMeta> pictures = new List<PictureMeta>();

                // The second and third components are swapped, giving a vector whose Y is the
                // stored Z. Only the distance is used here, and the swap leaves distances
                // unchanged.
                Vector3 picPos = new Vector3((float)picture.PositionX, (float)picture.PositionZ, (float)picture.PositionY);


                foreach (var comparePictures in metadata._Pictures)
                {
                    // The picture itself is at distance 0, so it always appears in its own list. A
                    // prev or next neighbour further than 100 units away is not found, and its
                    // index is then written as -1.
                    if ((new Vector3((float)comparePictures.PositionX, (float)comparePictures.PositionZ, (float)comparePictures.PositionY) - picPos).Length <= 100)
                    {
                        if (picture.PrevNeighbour != null && comparePictures.Index == picture.PrevNeighbour.Index)
                        {
                            iLeftIndex = comparePictures.Index;
                        }
                        if (picture.NextNeighbour != null && comparePictures.Index == picture.NextNeighbour.Index)
                        {
                            iRightIndex = comparePictures.Index;
                        }
                        pictures.Add(comparePictures);
                    }
                }


                // The ".meta" name replaces everything after the last dot of the combined path.
                // For example "route1/img_0005.jpg" becomes "route1/img_0005.meta". A path with no
                // dot makes LastIndexOf return -1, and Substring then throws
                // ArgumentOutOfRangeException.
                string strTargetPath = Path.Combine(strPath, picture.FileName);

                strTargetPath = strTargetPath.Substring(0, strTargetPath.LastIndexOf(@".")) + ".meta";

                string strDir = Path.GetDirectoryName(strTargetPath);
                // The subfolder of each picture is created on demand, because the file name may
                // contain a route directory that does not exist yet under strPath.
                if (!Directory.Exists(strDir))
                {
                    Directory.CreateDirectory(strDir);
                }

                using (var file = new FileStream(strTargetPath, FileMode.Create, FileAccess.Write))
                {
                    // With ASCII encoding each character takes one byte. Strings written with
                    // Write(string) get BinaryWriter's 7-bit length prefix, which is the same form
                    // ReadStringImpl reads.
                    using (var w = new BinaryWriter(file, Encoding.ASCII))
                    {
                        // The header is written as raw characters with no length prefix, so a
                        // reader must know its ten-character length.
                        w.Write(@"IMGDATA1.2".ToCharArray());
                        w.Write(Convert.ToInt32(metadata._SphereType));
                        w.Write(metadata.SRID);
                        w.Write(picture.Index);
                        w.Write(Tools.UnixTimeFromDateTime(picture.Date));


                        Pos.LbPos LbPos;
                        // Only SRID 25832 and 31466 have a conversion to latitude and longitude.
                        // Any other SRID, including the default -1, leaves a default-constructed
                        // LbPos, and the sun angles are then computed from that LbPos's Lat and
                        // Lon.
                        switch (metadata.SRID)
                        {
                            case 25832:
                                LbPos = Pos.UtmToLbwGs84(picture.PositionX, picture.PositionY);
                                break;
                            case 31466:
                                LbPos = Pos.GkToLbwGs84(picture.PositionX, picture.PositionY);
                                break;
                            default:
                                LbPos = new Pos.LbPos();
                                break;
                        }

                        double dSunAzimuth, dSunHeight;
                        // The solar calculation needs both the picture date and the position, so a
                        // picture with no real date gets angles for whatever Date holds.
                        MelnoNo.BasicRuntime.Utils.SolarCalculator.GetSolarAngles(picture.Date, LbPos.Lat, LbPos.Lon, out dSunAzimuth, out dSunHeight);

                        w.Write(dSunAzimuth);
                        w.Write(dSunHeight);

                        // Per-picture fields follow in a fixed order: name, X, Y, Z as doubles,
                        // then yaw, pitch and roll as stored, without the instance offsets. Any
                        // reader must follow the same order.
                        w.Write(picture.FileName);
                        w.Write(picture.PositionX);
                        w.Write(picture.PositionY);
                        w.Write(picture.PositionZ);
                        w.Write(picture.Yaw);
                        w.Write(picture.Pitch);
                        w.Write(picture.Roll);
                        // Ground height is the camera Z minus the height argument. For example Z
                        // 312.4 with height 2.5 gives 309.9.
                        w.Write(picture.PositionZ - dCameraHeightAboveGround);
                        // -1 marks a missing neighbour or one that lies outside the 100-unit
                        // radius.
                        w.Write(iLeftIndex);
                        w.Write(iRightIndex);
                        // The count precedes the list, and each entry carries its own index, name,
                        // position and ground height, so a reader can size its array first.
                        w.Write(pictures.Count);

                        foreach (var pic in pictures)
                        {
                            w.Write(pic.Index);
                            w.Write(pic.FileName);
                            w.Write(pic.PositionX);
                            w.Write(pic.PositionY);
                            w.Write(pic.PositionZ);
                            w.Write(pic.PositionZ - dCameraHeightAboveGround);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Writes one 3D point per picture with an attribute row per point. Attribute names and
        /// types come from two parallel arrays that must stay in the same order.
        /// </summary>
        public static void SavePanoramaMetadataAsShape(PanoramaMetaData meta, string strPathShapeFile)
        {
            bool bDetailed = true;

            List<IPoint> shapeGeoms = new List<IPoint>((int)meta._PictureCount);
            List<IList<Triple<Type, string, object>>> shapeAttrs = new List<IList<Triple<Type, string, object>>>((int)meta._PictureCount);

            // The detailed layout has nine columns: index, image, date, time, route, three
            // direction components and yaw. Without the detail it has six.
            int iAttribCount = bDetailed ? 9 : 6;
            int iAttribIndex = 0;
            string[] strAttributeNames = new string[iAttribCount];
            strAttributeNames[iAttribIndex++] = "img_index";
            strAttributeNames[iAttribIndex++] = "image";
            if (bDetailed)
            {
                strAttributeNames[iAttribIndex++] = "date_utc";
                strAttributeNames[iAttribIndex++] = "time_utc";
                strAttributeNames[iAttribIndex++] = "route_nr";
            }
            strAttributeNames[iAttribIndex++] = "dir_x";
            strAttributeNames[iAttribIndex++] = "dir_y";
            strAttributeNames[iAttribIndex++] = "dir_z";
            strAttributeNames[iAttribIndex++] = "yaw";


            // The index is reset so that types are filled in the same slots as the names above.
            iAttribIndex = 0;
            Type[] attribTypes = new Type[iAttribCount];
            attribTypes[iAttribIndex++] = typeof(int);
            attribTypes[iAttribIndex++] = typeof(string);
            if (bDetailed)
            {
                attribTypes[iAttribIndex++] = typeof(DateTime);
                attribTypes[iAttribIndex++] = typeof(string);
                attribTypes[iAttribIndex++] = typeof(int);
            }
            attribTypes[iAttribIndex++] = typeof(float);
            attribTypes[iAttribIndex++] = typeof(float);
            attribTypes[iAttribIndex++] = typeof(float);
            attribTypes[iAttribIndex++] = typeof(float);
            

            // img_index takes this loop counter, which equals PicMeta.Index only while the array
            // order matches the pictures' indices.
            int i = 0;
            foreach (PictureMeta PicMeta in meta._Pictures)
            {
                Point p = new Point(PicMeta.PositionX, PicMeta.PositionY, PicMeta.PositionZ);
                shapeGeoms.Add(p);


                iAttribIndex = 0;
                IList<Triple<Type, string, object>> attr = new List<Triple<Type, string, object>>(iAttribCount);
                // C# evaluates arguments left to right, so attribTypes[iAttribIndex] is read
                // before strAttributeNames[iAttribIndex++] increments the index, and type and name
                // come from the same slot.
                attr.Add(new Triple<Type, string, object>(attribTypes[iAttribIndex], strAttributeNames[iAttribIndex++], i));
                attr.Add(new Triple<Type, string, object>(attribTypes[iAttribIndex], strAttributeNames[iAttribIndex++], PicMeta.FileName));
                Matrix world; Vector3 direction;
                if (bDetailed)
                {
                    attr.Add(new Triple<Type, string, object>(attribTypes[iAttribIndex], strAttributeNames[iAttribIndex++], PicMeta.Date));
                    string strTime = null;
                    // Time is left null when the date falls exactly on midnight. Load reads a null
                    // or empty time as 00:00:00, so midnight round-trips.
                    if (PicMeta.Date.Hour != 0 || PicMeta.Date.Minute != 0 || PicMeta.Date.Second != 0)
                    {
                        strTime = PicMeta.Date.TimeOfDay.ToString();
                    }
                    attr.Add(new Triple<Type, string, object>(attribTypes[iAttribIndex], strAttributeNames[iAttribIndex++], strTime));
                    attr.Add(new Triple<Type, string, object>(attribTypes[iAttribIndex], strAttributeNames[iAttribIndex++], PicMeta.RouteNr));
                }
                // With a zero position the direction is just the picture's rotated X axis. Full
                // and CubeBox sphere types throw here.
                meta.GetWorldMatrix(PicMeta, Vector3.Zero, out world, out direction);
                // The direction comes from a Y-second world, so its Z goes to dir_y and its Y to
                // dir_z, matching the stored X, Y, Z order of the points.
                attr.Add(new Triple<Type, string, object>(attribTypes[iAttribIndex], strAttributeNames[iAttribIndex++], direction.X));
                attr.Add(new Triple<Type, string, object>(attribTypes[iAttribIndex], strAttributeNames[iAttribIndex++], direction.Z));
                attr.Add(new Triple<Type, string, object>(attribTypes[iAttribIndex], strAttributeNames[iAttribIndex++], direction.Y));
                attr.Add(new Triple<Type, string, object>(attribTypes[iAttribIndex], strAttributeNames[iAttribIndex++], PicMeta.Yaw));

                shapeAttrs.Add(attr);

                i++;
            }
            
            // The true argument and the attribute list are passed on to ShapeFile.WritePointShape
            // together with the points.
            ShapeFile.WritePointShape(strPathShapeFile, shapeGeoms, true, shapeAttrs);
        }



        /// <summary>
        /// Writes every prev/next link as a two-point 3D line, with each link written once even
        /// though both pictures refer to it.
        /// </summary>
        public static void SavePanoramaMetadataAsConnectedLineShape(PanoramaMetaData meta, string strPathShapeFile)
        {
            List<ILineString> shapeGeoms = new List<ILineString>();

            // Only the keys matter. Both orders of each pair are added, so when the second picture
            // of a link is visited, its (B, A) pair is already present, as long as Pair keys
            // compare equal for the same two pictures.
            Dictionary<Pair<PictureMeta>, object> processed = new Dictionary<Pair<PictureMeta>, object>();

            

            foreach (PictureMeta PicMeta in meta._Pictures)
            {
                // The Next and Prev blocks below differ only in which neighbour they use. Together
                // they catch links set on only one side.
                if (PicMeta.NextNeighbour != null)
                {
                    Pair<PictureMeta> pair = new Pair<PictureMeta>(PicMeta, PicMeta.NextNeighbour);
                    Pair<PictureMeta> pairInverse = new Pair<PictureMeta>(PicMeta.NextNeighbour, PicMeta);

                    if (!processed.ContainsKey(pair) && !processed.ContainsKey(pairInverse))
                    {
                        Coordinate coord1 = new CoordinateZ(PicMeta.PositionX, PicMeta.PositionY, PicMeta.PositionZ);
                        Coordinate coord2 = new CoordinateZ(PicMeta.NextNeighbour.PositionX, PicMeta.NextNeighbour.PositionY, PicMeta.NextNeighbour.PositionZ);

                        shapeGeoms.Add(new LineString(new[] { coord1, coord2 }));

                        //Solange es insgesamt nur um die LineStrings geht, ersten den Wert auf null setzen!
                        processed.Add(pair, null);
                        processed.Add(pairInverse, null);
                    }
                }

                if (PicMeta.PrevNeighbour != null)
                {
                    Pair<PictureMeta> pair = new Pair<PictureMeta>(PicMeta, PicMeta.PrevNeighbour);
                    Pair<PictureMeta> pairInverse = new Pair<PictureMeta>(PicMeta.PrevNeighbour, PicMeta);

                    if (!processed.ContainsKey(pair) && !processed.ContainsKey(pairInverse))
                    {
                        Coordinate coord1 = new CoordinateZ(PicMeta.PositionX, PicMeta.PositionY, PicMeta.PositionZ);
                        Coordinate coord2 = new CoordinateZ(PicMeta.PrevNeighbour.PositionX, PicMeta.PrevNeighbour.PositionY, PicMeta.PrevNeighbour.PositionZ);

                        shapeGeoms.Add(new LineString(new[] { coord1, coord2 }));

                        //Solange es insgesamt nur um die LineStrings geht, ersten den Wert auf null setzen!
                        processed.Add(pair, null);
                        processed.Add(pairInverse, null);
                    }
                }
            }


            // Only the extension is dropped, so the .shp, .shx and .dbf files go to the folder
            // given in strPathShapeFile.
            strPathShapeFile = Path.Combine(Path.GetDirectoryName(strPathShapeFile), Path.GetFileNameWithoutExtension(strPathShapeFile));


            // All segments go into one multi-line geometry, so the writer emits them as a single
            // collection. Their order in the array sets the record order of the dbf rows written
            // below.
            IMultiLineString multi = new MultiLineString(shapeGeoms.ToArray());
            var shape = new ShapefileWriter(GeometryFactory.Default);
            shape.Write(strPathShapeFile, multi);



            // The dbf is written separately, with one numeric "nr" column. Its record count must
            // equal the number of segments, or the rows would not line up with the shapes.
            DbaseFileWriter att = new DbaseFileWriter(strPathShapeFile + ".dbf");
            DbaseFileHeader header = new DbaseFileHeader();

            header.AddColumn("nr", 'N', 4, 0);
            header.NumRecords = multi.Geometries.Length;


            att.Write(header);
            for (int i = 0; i < multi.Geometries.Length; i++)
            {
                // Each row stores its segment's 0-based position in the multi-line geometry.
                att.Write((double)i, 5, 0);
            }

            att.Close();
        }


        /// <summary>
        /// Writes one "X Y Z" line per picture in _Pictures order, which is the order
        /// UpdateFromTrabbiXYZ expects when reading the file back.
        /// </summary>
        public static void SaveAsTrabbiXYZ(string strPathPanoramaMetadata, string strOutPathXYZ)
        {
            PanoramaMetaData metaData = new PanoramaMetaData();
            metaData.Load(strPathPanoramaMetadata);

            using (FileStream fs = new FileStream(strOutPathXYZ, FileMode.Create))
            {
                StreamWriter writer = new StreamWriter(fs);

                foreach (PictureMeta pm in metaData._Pictures)
                {
                    // InvariantCulture keeps '.' as the decimal separator whatever the machine's
                    // culture, so the space-separated values stay parseable.
                    writer.WriteLine(pm.PositionX.ToString(CultureInfo.InvariantCulture) + " " + pm.PositionY.ToString(CultureInfo.InvariantCulture) + " " + pm.PositionZ.ToString(CultureInfo.InvariantCulture));
                }

                // The StreamWriter buffers its output. Without this flush the text still in its
                // buffer would be lost when the using block closes the FileStream.
                writer.Flush();
            }
        }

        /// <summary>
        /// Replaces every picture's position with the coordinates from an XYZ text file, matched by
        /// order, then saves the metadata in format 1.3 under the same path with the new SRID.
        /// </summary>
        public static void UpdateFromTrabbiXYZ(string strPathPanoramaMetadata, string strInPathXYZ, int newSRID)
        {
            PanoramaMetaData metaData = new PanoramaMetaData();
            metaData.Load(strPathPanoramaMetadata);

            using (FileStream fs = new FileStream(strInPathXYZ, FileMode.Open))
            {
                StreamReader reader = new StreamReader(fs);
                
                int pm = 0;

                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();

                    if (!string.IsNullOrEmpty(line))
                    {
                        decimal[] decimals;
                        // Lines that GetDecimals does not split into exactly three numbers are
                        // skipped without advancing the picture counter.
                        Tools.GetDecimals(line, out decimals);
                        if (decimals.Length == 3)
                        {
                            // Too many lines throw before any out-of-range picture is touched.
                            // Nothing has been saved yet at that point, so the metadata file is
                            // unchanged.
                            if (pm >= metaData._Pictures.Length)
                            {
                                throw new IndexOutOfRangeException("XYZ file contains more lines than panoramas pictures in panorama.metadata");
                            }

                            PictureMeta pic = metaData._Pictures[pm++];
                            pic.PositionX = (double)decimals[0];
                            pic.PositionY = (double)decimals[1];
                            pic.PositionZ = (double)decimals[2];
                        }
                    }
                }

                // Too few lines also throw before Save. For example, 118 coordinate lines for 120
                // pictures gives "(118!=120)".
                if (pm != metaData._Pictures.Length)
                {
                    throw new Exception("Lines in XYZ file and Panorama count do not match (" + pm.ToString() + "!=" + metaData._Pictures.Length.ToString() + ")");
                }

                // Save writes format 1.3 even when the file loaded as an older version.
                metaData.SRID = newSRID;
                metaData.Save(strPathPanoramaMetadata);
            }
        }

        /// <summary>
        /// Only ConversionDate gets a value here. All other fields keep their defaults until Load
        /// or a caller sets them.
        /// </summary>
        public PanoramaMetaData()
        {
            this.ConversionDate = DateTime.Now;
        }
        

        /// <summary>
        /// Lädt die panoram_pos Datei.
        /// </summary>
        public void Load(string file)
        {
            Load(file, null);
        }

        /// <summary>
        /// Lädt die panoram_pos Datei.
        /// </summary>
        public void Load(string file, IEnumerable<string> shapeFilesWithDate)
        {
            // Maps an image name to the date and time found in the shapefiles. Only the 1.0 branch
            // below uses it, because later versions store a date per picture.
            Dictionary<string, Pair<DateTime, TimeSpan>> attributes = new Dictionary<string, Pair<DateTime, TimeSpan>>();
            // Any exception while reading the shapefiles clears the whole map. Dates from files
            // that were read without error are then dropped as well, and the 1.0 pictures keep
            // their default Date.
            if (shapeFilesWithDate != null)
            {
                /***************Ergaenzung zum Einlesen des Datumwertes aus den Shapefiles************/
                try
                {
                    foreach (string shpPath in shapeFilesWithDate)
                    {
                        using (ShapeFile sf = new ShapeFile(shpPath))
                        {
                            // The columns are looked up by the names the point shapefile export
                            // writes: "image", "date_utc" and "time_utc".
                            int iImageName = sf.GetColumnIndex("image");
                            int iDate = sf.GetColumnIndex("date_utc");
                            int iTime = sf.GetColumnIndex("time_utc");
                            for (int i = 0; i < sf.RecordCount; i++)
                            {
                                string name = (string)sf.GetValue(i, iImageName);
                                // The date column must come back as a DateTime. Any other type
                                // throws, which ends in the catch below.
                                DateTime date = (DateTime)sf.GetValue(i, iDate);
                                // Parses the time from its string form, for example "14:05:30",
                                // which is the form the point shapefile export writes.
                                // An empty time, written for midnight, counts as 00:00:00.
                                object timeValue = sf.GetValue(i, iTime);
                                string strTimeValue = timeValue == null ? null : timeValue.ToString();
                                TimeSpan time = string.IsNullOrEmpty(strTimeValue) ? TimeSpan.Zero : TimeSpan.Parse(strTimeValue);

                                // An image name seen twice keeps the last value read.
                                attributes[name] = new Pair<DateTime, TimeSpan>(date, time);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    //Es konnten falsch formatierte daten vorliegen, deshlab dann immer noch ohne zeit lesen je nach dem was uebergeben wurde
                    attributes.Clear();
                }
                
                /***************************************************************************************/
            }


            /**Original Lese-Code mit Ergaenzung, wo noetig**/
            using (FileStream fs = new FileStream(@file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                    var reader = new BinaryReader(fs, Encoding.ASCII);
                    // Reads exactly nine characters. Because of the ASCII encoding these are nine
                    // bytes, so the header fields that follow start right after them.
                    this.MagicNumberString = new string(reader.ReadChars(PanoramaMetaData.MagicNumber1_0.Length));

                    switch (this.MagicNumberString)
                    {
                        // Version 1.0 has no SRID, camera height, trajectory length, dates or
                        // neighbour links. Those fields keep their defaults, and the neighbours
                        // stay unset.
                        case MagicNumber1_0:
                            this._SphereType = (SphereType)reader.ReadInt32();
                            this._PictureCount = ReadPictureCount(reader);
                            this._Pictures = new PictureMeta[this._PictureCount];
                            for (int i = 0; i < this._PictureCount; i++)
                            {
                                PictureMeta p = new PictureMeta(i);
                                p.FileName = ReadStringImpl(reader);
                                p.PositionX = reader.ReadDouble();
                                p.PositionY = reader.ReadDouble();
                                p.PositionZ = reader.ReadDouble();
                                p.Yaw = reader.ReadSingle();
                                p.Pitch = reader.ReadSingle();
                                p.Roll = reader.ReadSingle();

                                Pair<DateTime, TimeSpan> dateAndOrTime;
                                // The shapefile date and time of day are added together, so a date
                                // at midnight plus 09:30:00 gives that day at 09:30.
                                if (attributes.TryGetValue( p.FileName, out dateAndOrTime))
                                {
                                    p.Date = dateAndOrTime.value1 + dateAndOrTime.value2;
                                }

                            // The route number is the first number GetDecimals finds in the
                            // picture's directory name. A picture with no directory, or no number
                            // in it, keeps its default RouteNr.
                            string strRouteDir = Path.GetDirectoryName(p.FileName);
                            if (!string.IsNullOrEmpty(strRouteDir)) //aus den Ordnernamen versuchen die Tour Nr zu holen
                            {
                                decimal[] routeNr;
                                Tools.GetDecimals(strRouteDir, out routeNr);
                                if (routeNr.Length > 0)
                                {
                                    p.RouteNr = (int)routeNr[0];
                                }
                            }

                                this._Pictures[i] = p;
                            }
                            break;

                        // Header fields follow in this order: sphere type, SRID, camera height,
                        // trajectory length, picture count.
                        case MagicNumber1_1:
                            
                            #region Metadaten aus der *.PanoramaMetaData-Datei laden
                            this._SphereType = (SphereType)reader.ReadInt32();
                            this.SRID = reader.ReadInt32();
                            this.CameraHeightAboveGround = reader.ReadSingle();
                            this.TrajectoryLength = reader.ReadSingle();
                            this._PictureCount = ReadPictureCount(reader);

                            this._Pictures = new PictureMeta[this._PictureCount];
                            // Neighbour indices are buffered and only turned into references after
                            // the loop, because a picture's neighbour can be a later picture that
                            // does not exist yet.
                            var neighbours = new Pair<int>[this._PictureCount];
                            for (int i = 0; i < this._PictureCount; i++)
                            {
                                PictureMeta p = new PictureMeta(i);
                                p.Date = Shared.Classes.Tools.DateTimeFromUnixTime(reader.ReadInt32());
                                p.FileName = ReadStringImpl(reader);
                                p.PositionX = reader.ReadDouble();
                                p.PositionY = reader.ReadDouble();
                                p.PositionZ = reader.ReadDouble();
                                p.Yaw = reader.ReadSingle();
                                p.Pitch = reader.ReadSingle();
                                p.Roll = reader.ReadSingle();

                                // The previous index is read first, then the next, matching the
                                // write order in the Save_* methods. Each index is checked to lie
                                // between -1 and count - 1.
                                neighbours[i] = new Pair<int>(ReadNeighbourIndex(reader, this._PictureCount), ReadNeighbourIndex(reader, this._PictureCount));

                                string strRouteDir = Path.GetDirectoryName(p.FileName);
                                if (!string.IsNullOrEmpty(strRouteDir)) //aus den Ordnernamen versuchen die Tour Nr zu holen
                                {
                                    decimal[] routeNr;
                                    Tools.GetDecimals(strRouteDir, out routeNr);
                                    if (routeNr.Length > 0)
                                    {
                                        p.RouteNr = (int)routeNr[0];
                                    }
                                }

                                this._Pictures[i] = p;
                            }

                            // Every index was checked when read, so -1 becomes null and any other
                            // value is a valid array position.
                            for (int i = 0; i < this._PictureCount; i++)
                            {
                                Pair<int> indices = neighbours[i];
                                PictureMeta pPrev = indices.value1 != -1 ? this._Pictures[indices.value1] : null;
                                PictureMeta pNext = indices.value2 != -1 ? this._Pictures[indices.value2] : null;

                                this._Pictures[i].SetNeighbour(pPrev, pNext);
                            }
                            #endregion

                            break;

                        // The 1.2 layout is byte for byte the same as 1.1. Only the tag differs.
                        case MagicNumber1_2:
                            
                            #region Metadaten aus der *.PanoramaMetaData-Datei laden (1.2)
                            this._SphereType = (SphereType)reader.ReadInt32();
                            this.SRID = reader.ReadInt32();
                            this.CameraHeightAboveGround = reader.ReadSingle();
                            this.TrajectoryLength = reader.ReadSingle();

                            this._PictureCount = ReadPictureCount(reader);

                            this._Pictures = new PictureMeta[this._PictureCount];
                            var neighbours2 = new Pair<int>[this._PictureCount];
                            for (int i = 0; i < this._PictureCount; i++)
                            {
                                PictureMeta p = new PictureMeta(i);
                                p.Date = Shared.Classes.Tools.DateTimeFromUnixTime(reader.ReadInt32());
                                p.FileName = ReadStringImpl(reader);
                                p.PositionX = reader.ReadDouble();
                                p.PositionY = reader.ReadDouble();
                                p.PositionZ = reader.ReadDouble();
                                p.Yaw = reader.ReadSingle();
                                p.Pitch = reader.ReadSingle();
                                p.Roll = reader.ReadSingle();

                                neighbours2[i] = new Pair<int>(ReadNeighbourIndex(reader, this._PictureCount), ReadNeighbourIndex(reader, this._PictureCount));

                                string strRouteDir = Path.GetDirectoryName(p.FileName);
                                if (!string.IsNullOrEmpty(strRouteDir)) //aus den Ordnernamen versuchen die Tour Nr zu holen
                                {
                                    decimal[] routeNr;
                                    Tools.GetDecimals(strRouteDir, out routeNr);
                                    if (routeNr.Length > 0)
                                    {
                                        p.RouteNr = (int)routeNr[0];
                                    }
                                }

                                this._Pictures[i] = p;
                            }

                            for (int i = 0; i < this._PictureCount; i++)
                            {
                                Pair<int> indices = neighbours2[i];
                                PictureMeta pPrev = indices.value1 != -1 ? this._Pictures[indices.value1] : null;
                                PictureMeta pNext = indices.value2 != -1 ? this._Pictures[indices.value2] : null;

                                this._Pictures[i].SetNeighbour(pPrev, pNext);
                            }
                            #endregion
                            
                            break;

                        // 1.3 adds OriginalWidth, TileSize and ZoomLevels between the sphere type
                        // and the SRID. The picture records match 1.1 and 1.2.
                        case MagicNumber1_3:
                            
                            #region Metadaten aus der *.PanoramaMetaData-Datei laden (1.3)
                            this._SphereType = (SphereType)reader.ReadInt32();
                            this.OriginalWidth = reader.ReadInt32();
                            this.TileSize = reader.ReadInt32();
                            this.ZoomLevels = reader.ReadInt32();
                            this.SRID = reader.ReadInt32();
                            this.CameraHeightAboveGround = reader.ReadSingle();
                            this.TrajectoryLength = reader.ReadSingle();


                            this._PictureCount = ReadPictureCount(reader);

                            this._Pictures = new PictureMeta[this._PictureCount];
                            var neighbours3 = new Pair<int>[this._PictureCount];
                            for (int i = 0; i < this._PictureCount; i++)
                            {
                                PictureMeta p = new PictureMeta(i);
                                p.Date = Shared.Classes.Tools.DateTimeFromUnixTime(reader.ReadInt32());
                                p.FileName = ReadStringImpl(reader);
                                p.PositionX = reader.ReadDouble();
                                p.PositionY = reader.ReadDouble();
                                p.PositionZ = reader.ReadDouble();
                                p.Yaw = reader.ReadSingle();
                                p.Pitch = reader.ReadSingle();
                                p.Roll = reader.ReadSingle();

                                neighbours3[i] = new Pair<int>(ReadNeighbourIndex(reader, this._PictureCount), ReadNeighbourIndex(reader, this._PictureCount));

                                string strRouteDir = Path.GetDirectoryName(p.FileName);
                                if (!string.IsNullOrEmpty(strRouteDir)) //aus den Ordnernamen versuchen die Tour Nr zu holen
                                {
                                    decimal[] routeNr;
                                    Tools.GetDecimals(strRouteDir, out routeNr);
                                    if (routeNr.Length > 0)
                                    {
                                        p.RouteNr = (int)routeNr[0];
                                    }
                                }

                                this._Pictures[i] = p;
                            }

                            for (int i = 0; i < this._PictureCount; i++)
                            {
                                Pair<int> indices = neighbours3[i];
                                PictureMeta pPrev = indices.value1 != -1 ? this._Pictures[indices.value1] : null;
                                PictureMeta pNext = indices.value2 != -1 ? this._Pictures[indices.value2] : null;

                                this._Pictures[i].SetNeighbour(pPrev, pNext);
                            }
                            #endregion

                            break;
                        // 1.4 stores Timestamp and RouteNr in each record, so the route number is
                        // read here and not taken from the directory name.
                        case MagicNumber1_4:
                            #region Metadaten aus der *.PanoramaMetaData-Datei laden (1.4)
                            
                            this._SphereType = (SphereType)reader.ReadInt32();
                            this.OriginalWidth = reader.ReadInt32();
                            this.TileSize = reader.ReadInt32();
                            this.ZoomLevels = reader.ReadInt32();
                            this.SRID = reader.ReadInt32();
                            this.CameraHeightAboveGround = reader.ReadSingle();
                            this.TrajectoryLength = reader.ReadSingle();


                            this._PictureCount = ReadPictureCount(reader);

                            this._Pictures = new PictureMeta[this._PictureCount];
                            var neighbours4 = new Pair<int>[this._PictureCount];
                            for (int i = 0; i < this._PictureCount; i++)
                            {
                                PictureMeta p = new PictureMeta(i);
                                p.Date = Shared.Classes.Tools.DateTimeFromUnixTime(reader.ReadInt32());
                                p.FileName = ReadStringImpl(reader);
                                p.Timestamp = reader.ReadInt32();
                                p.RouteNr = reader.ReadInt32();
                                p.PositionX = reader.ReadDouble();
                                p.PositionY = reader.ReadDouble();
                                p.PositionZ = reader.ReadDouble();
                                p.Yaw = reader.ReadSingle();
                                p.Pitch = reader.ReadSingle();
                                p.Roll = reader.ReadSingle();

                                neighbours4[i] = new Pair<int>(ReadNeighbourIndex(reader, this._PictureCount), ReadNeighbourIndex(reader, this._PictureCount));

                                this._Pictures[i] = p;
                            }

                            for (int i = 0; i < this._PictureCount; i++)
                            {
                                Pair<int> indices = neighbours4[i];
                                PictureMeta pPrev = indices.value1 != -1 ? this._Pictures[indices.value1] : null;
                                PictureMeta pNext = indices.value2 != -1 ? this._Pictures[indices.value2] : null;

                                this._Pictures[i].SetNeighbour(pPrev, pNext);
                            }
                            #endregion
                            break;
                        // An unknown tag throws. The fields read so far, such as
                        // MagicNumberString, remain set on the instance.
                        default:
                            throw new Exception("Did not find supported magic number. Not supported: " + this.MagicNumberString);
                    }

                    // Strips the "PANPOS" prefix and parses the rest with the invariant culture,
                    // so "1.4" parses the same in cultures that use a decimal comma.
                    this.MagicNumber = float.Parse(this.MagicNumberString.Replace("PANPOS", string.Empty), CultureInfo.InvariantCulture);
                }
        }


        /// <summary>
        /// Renumbers the pictures to their array positions, then fills any missing prev or next
        /// link from pictures within 15 units. All new links are applied together at the end.
        /// </summary>
        public void ConnectNeighbours()
        {
            Dictionary<string, PictureMeta> names = new Dictionary<string, PictureMeta>(this._Pictures.Length);
            Dictionary<string, Pair<int>> oldToNewIndices = new Dictionary<string, Pair<int>>();

            // Each picture is replaced by a shallow copy indexed by its position. names.Add throws
            // if two pictures share a file name, because names is the only way old links are
            // matched to the copies.
            for (int i = 0; i < this._Pictures.Length; i++)
            {
                PictureMeta newPic = this._Pictures[i].ShallowCopy(i);

                this._Pictures[i] = newPic;
                names.Add(newPic.FileName, newPic);
            }

            // Links that already exist are translated by file name into positions in the
            // renumbered array, whichever objects they currently point to.
            foreach (PictureMeta pic in this._Pictures)
            {
                Pair<int> replacements = new Pair<int>(-1, -1);

                PictureMeta nameRep;
                if (pic.PrevNeighbour != null && names.TryGetValue(pic.PrevNeighbour.FileName, out nameRep))
                {
                    replacements.value1 = nameRep.Index;
                }
                PictureMeta nameRep2;
                if (pic.NextNeighbour != null && names.TryGetValue(pic.NextNeighbour.FileName, out nameRep2))
                {
                    replacements.value2 = nameRep2.Index;
                }
           
                //sonstige nicht gesetzt -> suche.
                List<TaggedObject<float, PictureMeta>> neighboursWithinRadius = new List<TaggedObject<float, PictureMeta>>();
                // The proximity search only runs when a side is still empty. Otherwise
                // neighboursWithinRadius stays empty, and the fallbacks below do nothing.
                if (replacements.value1 == -1 || replacements.value2 == -1)
                {
                    Vector3 picPos = new Vector3((float)pic.PositionX, (float)pic.PositionZ, (float)pic.PositionY);
                    foreach (var neighbour in this._Pictures)
                    {
                        if (neighbour != pic)
                        {
                            var distance = new Vector3((float)neighbour.PositionX, (float)neighbour.PositionZ, (float)neighbour.PositionY) - picPos;
                            float dist = distance.Length;
                            // The radius is 15 units in the swapped Y/Z space, which gives the
                            // same distance as the stored coordinates.
                            if (dist <= 15)
                            {
                                neighboursWithinRadius.Add(new TaggedObject<float, PictureMeta>(dist, neighbour));
                            }
                        }
                    }

                    // The list is ordered by TaggedObject's own comparison, and the loops below
                    // take candidates in that order.
                    neighboursWithinRadius.Sort();

                    Matrix mat;
                    Vector3 dir;
                    // The heading is the picture's rotated X axis. It is taken from
                    // GetWorldMatrixType_1 directly, so the result does not depend on the sphere
                    // type.
                    GetWorldMatrixType_1(pic, Vector3.Zero, out mat, out dir);
                    dir.Normalize();

                    foreach (var candidate in neighboursWithinRadius)
                    {
                        var candidateData = candidate.Tag;
                        Vector3 candidateRelativePos = new Vector3((float)candidateData.PositionX, (float)candidateData.PositionZ, (float)candidateData.PositionY) - picPos;
                        candidateRelativePos.Normalize();

                        // Acos of the dot product of two unit vectors is the angle between them.
                        // Above 90 degrees the candidate lies behind the heading. For example,
                        // heading (1,0,0) and candidate direction (-1,0,0) give an angle of pi.
                        bool leftSide = Math.Abs((float)Math.Acos(Vector3.Dot(dir, candidateRelativePos))) > Microsoft.Xna.Framework.MathHelper.PiOver2;

                        // A candidate behind the heading fills value2, which becomes the next
                        // neighbour, and one in front fills value1, the previous neighbour. Each
                        // side takes the first fitting candidate.
                        if (replacements.value2 == -1 && leftSide)
                        {
                            replacements.value2 = names[candidateData.FileName].Index;
                        }
                        else if (replacements.value1 == -1 && !leftSide)
                        {
                            replacements.value1 = names[candidateData.FileName].Index;
                        }

                        if (replacements.value1 != -1 && replacements.value2 != -1)
                        {
                            break;
                        }
                    }
                }
                
                // The same picture must not be both neighbours, so in that case the previous link
                // is dropped and may be refilled below.
                if (replacements.value1 != -1 && replacements.value1 == replacements.value2)
                {
                    replacements.value1 = -1;
                }
                
                // wenn nur einer im radius ist dann nehme diesen. wenn linker oder rechter nicht gefunden kann es sein dass der aktuelle
                // knoten ein end bzw anfangspunkt ist, dann kann ein sonst probably nicht benutzt werden.
                if (replacements.value2 == -1)
                {
                    // Only the first candidate other than the opposite neighbour is considered. If
                    // it is on the same route within 10 indices, the side stays empty, because the
                    // picture is taken as a route end. For example, picture 50 with candidate 55
                    // on its route stays empty, and with candidate 80 it links to 80.
                    foreach (var candidate in neighboursWithinRadius)
                    {
                        if (candidate.Tag.Index != replacements.value1)
                        {
                            //wenn die liste mehr als 10 elemente vor oder zurueck gehend hat lass auch right pointer leer behandeln der aktuelle knoten ist sehr wahrscheinlich ein ziehl oder startpunkt.
                            //solange +- 10 next ist dieser ebenfalls neighbour.
                            if (pic.RouteNr == candidate.Tag.RouteNr && Math.Abs(candidate.Tag.Index - pic.Index) <= 10)
                            {
                                break;
                            }
                            replacements.value2 = candidate.Tag.Index;
                            break;
                        }
                    }
                }
                // Same rule as above for the previous side, checked after the next side has
                // possibly been filled.
                if (replacements.value1 == -1)
                {
                    foreach (var candidate in neighboursWithinRadius)
                    {
                        if (candidate.Tag.Index != replacements.value2)
                        {
                            //wenn die liste mehr als 10 elemente vor oder zurueck gehend hat lass auch left pointer leer behandeln der aktuelle knoten ist sehr wahrscheinlich ein ziehl oder startpunkt.
                            //solange +- 10 next ist dieser ebenfalls neighbour.
                            if (pic.RouteNr == candidate.Tag.RouteNr && Math.Abs(candidate.Tag.Index - pic.Index) <= 10)
                            {
                                break;
                            }
                            replacements.value1 = candidate.Tag.Index;
                            break;
                        }
                    }
                }

                // Results are keyed by file name, which is unique because of the names map.
                oldToNewIndices.Add(pic.FileName, replacements);
            }

            // Links are applied only after every picture's pair has been computed, so the lookups
            // above all see the links as they were on entry.
            foreach (PictureMeta pic in this._Pictures)
            {
                Pair<int> indices = oldToNewIndices[pic.FileName];
                PictureMeta pPrev = indices.value1 != -1 ? this._Pictures[indices.value1] : null;
                PictureMeta pNext = indices.value2 != -1 ? this._Pictures[indices.value2] : null;

                pic.SetNeighbour(pPrev, pNext);
            }
        }
        

        /// <summary>
        /// Always writes the 1.3 layout. The older writers remain callable directly.
        /// </summary>
        public void Save(string file)
        {
            this.Save_1_3(@file);
        }
        /// <summary>
        /// The 1.0 layout has only the sphere type, count and per-picture name, position and
        /// angles, so dates, georeference and neighbours are lost.
        /// </summary>
        public void Save_1_0(string file)//VERALTET
        {
            using (FileStream fs = new FileStream(@file, FileMode.Create, FileAccess.Write))
            {
                BinaryWriter w = new BinaryWriter(fs, Encoding.ASCII);
                w.Write(MagicNumber1_0.ToCharArray());
                w.Write(Convert.ToInt32(this._SphereType));
                // The count is taken from the array, so the header always matches the records that
                // follow.
                this._PictureCount = (uint)this._Pictures.Length;
                w.Write(this._PictureCount);

                foreach (PictureMeta p in this._Pictures)
                {
                    // Backslashes become forward slashes in the stored name. Load's
                    // Path.GetDirectoryName still finds the route folder from either form.
                    w.Write(p.FileName.Replace('\\', '/'));
                    w.Write(p.PositionX);
                    w.Write(p.PositionY);
                    w.Write(p.PositionZ);
                    // Offsets are added to the stored angles, so a file saved with non-zero
                    // offsets holds the adjusted angles.
                    w.Write(p.Yaw + this.YawOffset);
                    w.Write(p.Pitch + this.PitchOffset);
                    w.Write(p.Roll + this.RollOffset);
                }
            }
        }
        /// <summary>
        /// Same field order that Load reads for 1.1: header, count, then date, name, position,
        /// angles and neighbour indices per picture.
        /// </summary>
        public void Save_1_1(string file)//VERALTET
        {
            using (FileStream fs = new FileStream(@file, FileMode.Create, FileAccess.Write))
            {
                BinaryWriter w = new BinaryWriter(fs, Encoding.ASCII);
                w.Write(MagicNumber1_1.ToCharArray());
                w.Write(Convert.ToInt32(this._SphereType));
                w.Write(this.SRID);
                w.Write(this.CameraHeightAboveGround);
                w.Write(this.TrajectoryLength);

                this._PictureCount = (uint)this._Pictures.Length;
                w.Write(this._PictureCount);

                foreach (PictureMeta p in this._Pictures)
                {
                    // Load reads this value back with ReadInt32 and DateTimeFromUnixTime.
                    w.Write(Tools.UnixTimeFromDateTime(p.Date));
                    w.Write(p.FileName.Replace('\\', '/'));
                    w.Write(p.PositionX);
                    w.Write(p.PositionY);
                    w.Write(p.PositionZ);
                    w.Write(p.Yaw + this.YawOffset);
                    w.Write(p.Pitch + this.PitchOffset);
                    w.Write(p.Roll + this.RollOffset);

                    // The neighbour's Index is written, so it must equal its array position. An
                    // index outside -1 to count - 1 makes ReadNeighbourIndex reject the file on
                    // the next load.
                    var prevImgIdx = p.PrevNeighbour != null ? p.PrevNeighbour.Index : -1;
                    var nextImgIdx = p.NextNeighbour != null ? p.NextNeighbour.Index : -1;
                    w.Write(prevImgIdx);
                    w.Write(nextImgIdx);
                }
            }
        }

        /// <summary>
        /// Writes the same bytes as Save_1_1 except for the tag.
        /// </summary>
        public void Save_1_2(string file)//VERALTET
        {
            using (FileStream fs = new FileStream(@file, FileMode.Create, FileAccess.Write))
            {
                BinaryWriter w = new BinaryWriter(fs, Encoding.ASCII);
                w.Write(MagicNumber1_2.ToCharArray());
                w.Write(Convert.ToInt32(this._SphereType));
                w.Write(this.SRID);
                w.Write(this.CameraHeightAboveGround);
                w.Write(this.TrajectoryLength);

                this._PictureCount = (uint)this._Pictures.Length;
                w.Write(this._PictureCount);

                foreach (PictureMeta p in this._Pictures)
                {
                    w.Write(Tools.UnixTimeFromDateTime(p.Date));
                    w.Write(p.FileName.Replace('\\', '/'));
                    w.Write(p.PositionX);
                    w.Write(p.PositionY);
                    w.Write(p.PositionZ);
                    w.Write(p.Yaw + this.YawOffset);
                    w.Write(p.Pitch + this.PitchOffset);
                    w.Write(p.Roll + this.RollOffset);

                    var prevImgIdx = p.PrevNeighbour != null ? p.PrevNeighbour.Index : -1;
                    var nextImgIdx = p.NextNeighbour != null ? p.NextNeighbour.Index : -1;
                    w.Write(prevImgIdx);
                    w.Write(nextImgIdx);
                }
            }
        }
        /// <summary>
        /// Writes the layout Load reads for 1.3, with the texture fields between the sphere type
        /// and the SRID.
        /// </summary>
        public void Save_1_3(string file)
        {
            using (FileStream fs = new FileStream(@file, FileMode.Create, FileAccess.Write))
            {
                BinaryWriter w = new BinaryWriter(fs, Encoding.ASCII);
                w.Write(MagicNumber1_3.ToCharArray());
                w.Write(Convert.ToInt32(this._SphereType));
                // Each of the three fields is written as a 4-byte Int32, in the order Load reads
                // them.
                w.Write(Convert.ToInt32(this.OriginalWidth));
                w.Write(Convert.ToInt32(this.TileSize));
                w.Write(Convert.ToInt32(this.ZoomLevels));
                w.Write(this.SRID);
                w.Write(this.CameraHeightAboveGround);
                w.Write(this.TrajectoryLength);

                // The count is written as an unsigned 4-byte value, which ReadPictureCount reads
                // back.
                this._PictureCount = (uint)this._Pictures.Length;
                w.Write(this._PictureCount);
                foreach (PictureMeta p in this._Pictures)
                {
                    w.Write(Tools.UnixTimeFromDateTime(p.Date));
                    w.Write(p.FileName.Replace('\\', '/'));
                    w.Write(p.PositionX);
                    w.Write(p.PositionY);
                    w.Write(p.PositionZ);
                    w.Write(p.Yaw + this.YawOffset);
                    w.Write(p.Pitch + this.PitchOffset);
                    w.Write(p.Roll + this.RollOffset);

                    // -1 marks a missing neighbour, which Load turns back into null.
                    var prevImgIdx = p.PrevNeighbour != null ? p.PrevNeighbour.Index : -1;
                    var nextImgIdx = p.NextNeighbour != null ? p.NextNeighbour.Index : -1;
                    w.Write(prevImgIdx);
                    w.Write(nextImgIdx);
                }

                w.Flush();
            }
        }

        //Methoden um string aus reader zu lesen

        public string ReadStringImpl(BinaryReader r)
        {
            // Reads a 7-bit length prefix and then that many characters. With the reader's ASCII
            // encoding each character is one byte. For example, a prefix byte 0x05 reads five
            // characters.
            int stringLength = this.Read7BitEncodedInt(r);
            Stream s = r.BaseStream;
            // A negative length, or one longer than the bytes left in the stream, throws
            // FormatException before any characters are read.
            if (stringLength < 0 || stringLength > s.Length - s.Position)
            {
                throw new FormatException("Invalid string length: " + stringLength.ToString());
            }
            return new string(r.ReadChars(stringLength));
        }

        /// <summary>
        /// Reads the unsigned picture count that the writers emit.
        /// </summary>
        private static uint ReadPictureCount(BinaryReader r)
        {
            uint count = r.ReadUInt32();
            Stream s = r.BaseStream;
            // A count larger than the bytes remaining cannot fit, since every record takes several
            // bytes. For example, 200 bytes left and a count of 4,000,000 throws here, before Load
            // sizes any array from it.
            if (count > s.Length - s.Position)
            {
                throw new FormatException("Invalid picture count: " + count.ToString());
            }
            return count;
        }

        /// <summary>
        /// Accepts -1 for no neighbour, or a position from 0 to pictureCount - 1.
        /// </summary>
        private static int ReadNeighbourIndex(BinaryReader r, uint pictureCount)
        {
            int index = r.ReadInt32();
            // The int and uint operands are compared as long, so -1 keeps its sign and is not
            // turned into a huge unsigned value.
            if (index < -1 || index >= pictureCount)
            {
                throw new FormatException("Invalid neighbour index: " + index.ToString());
            }
            return index;
        }
        
        /// <summary>
        /// Decodes the little-endian base-128 integer used as the string length prefix: the low
        /// seven bits of each byte, lowest group first, with the high bit meaning another byte
        /// follows.
        /// </summary>
        private int Read7BitEncodedInt(BinaryReader r)
        {
            int result = 0;
            int position = 0;

            byte byteReadJustNow;

            do
            {
                // After five bytes, 35 bits have been consumed and a sixth byte would overflow an
                // Int32, so the loop throws.
                if (position == 5 * 7)
                {
                    throw new FormatException("Format_Bad7BitInt32");
                }

                byteReadJustNow = r.ReadByte();
                // For example, the bytes 0x96 0x01 give 0x16 plus 1 shifted left by 7, which is 22
                // + 128 = 150.
                result |= (byteReadJustNow & 0x7F) << position;
                position += 7;

            } while ((byteReadJustNow & 0x80) != 0);

            return result;
        }

        /// <summary>
        /// Uses 100 stacks and 200 slices for the full sphere.
        /// </summary>
        public void GetPanoramaSphere(
            int iTextureHeight, int iTextureWidth,
            int iMaxTextureHeight, int iMaxTextureWidth,
            double fRadius, out VertexPositionNormalTexture[] arrVertices, out UInt16[] arrIndices, out PanoramaSphereDrawIndexedPrimitivesParam[] arrDrawParams)
        {
            GetPanoramaSphere(iTextureHeight, iTextureWidth,
                            iMaxTextureHeight, iMaxTextureWidth,
                            fRadius, 100, 200, out arrVertices, out arrIndices, out arrDrawParams);
        }


        /// <summary>
        /// Type_2 and Type_3 use CreateSphereType_2, which currently builds the same mesh as
        /// Type_1.
        /// </summary>
        public void GetPanoramaSphere(
            int iTextureHeight, int iTextureWidth,
            int iMaxTextureHeight, int iMaxTextureWidth,
            double fRadius, int iStacks, int iSlices, out VertexPositionNormalTexture[] arrVertices, out UInt16[] arrIndices, out PanoramaSphereDrawIndexedPrimitivesParam[] arrDrawParams)
        {
            // Full and CubeBox reach the default branch and throw NotImplementedException.
            switch (this._SphereType)
            {
                case SphereType.Type_1:
                    CreateSphereType_1(iTextureHeight, iTextureWidth,
                        iMaxTextureHeight, iMaxTextureWidth,
                        fRadius, iStacks, iSlices, out arrVertices, out arrIndices, out arrDrawParams);
                    break;

                case SphereType.Type_2:
                case SphereType.Type_3:
                    CreateSphereType_2(iTextureHeight, iTextureWidth,
                        iMaxTextureHeight, iMaxTextureWidth,
                        fRadius, iStacks, iSlices, out arrVertices, out arrIndices, out arrDrawParams);
                    break;

                default:
                    throw new NotImplementedException("SphereType: " + this._SphereType.ToString());
            }
            
        }

        /// <summary>
        /// Type_1 and Type_2 use GetWorldMatrixType_1, and Type_3 uses GetWorldMatrixType_2, which
        /// returns the same result.
        /// </summary>
        public void GetWorldMatrix(PictureMeta pic, Vector3 positionWorld, out Matrix world, out Vector3 direction)
        {
            switch (this._SphereType)
            {
                case SphereType.Type_1:
                case SphereType.Type_2:
                    GetWorldMatrixType_1(pic, positionWorld, out world, out direction);
                    break;

                case SphereType.Type_3:
                    GetWorldMatrixType_2(pic, positionWorld, out world, out direction);
                    break;

                default:
                    throw new NotImplementedException("SphereType: " + this._SphereType.ToString());
            }
        }


        /// <summary>
        /// Forwards every argument unchanged to CreateSphereType_1.
        /// </summary>
        private void CreateSphereType_2(
            int iTextureHeight, int iTextureWidth,
            int iMaxTextureHeight, int iMaxTextureWidth,
            double fRadius, int iStacks, int iSlices, out VertexPositionNormalTexture[] arrVertices, out UInt16[] arrIndices, out PanoramaSphereDrawIndexedPrimitivesParam[] arrDrawParams)
        {
            CreateSphereType_1(iTextureHeight, iTextureWidth, iMaxTextureHeight, iMaxTextureWidth, fRadius, iStacks, iSlices, out arrVertices, out arrIndices, out arrDrawParams);
        }

        /// <summary>
        /// Builds one vertex and index buffer for the sphere, split into parts whose texture share
        /// does not exceed the maximum texture size. Each part gets its own draw parameters into
        /// the shared buffers.
        /// </summary>
        private void CreateSphereType_1(
          int iTextureHeight, int iTextureWidth,
          int iMaxTextureHeight, int iMaxTextureWidth,
          double fRadius, int iStacks, int iSlices, out VertexPositionNormalTexture[] arrVertices, out UInt16[] arrIndices, out PanoramaSphereDrawIndexedPrimitivesParam[] arrDrawParams)
        {
            try
            {
                // The number of parts per axis is a ceiling division. For example, height 5000
                // with a maximum of 2048 gives 2 plus 1 for the remainder, so 3 parts. A maximum
                // of 0 with a positive texture size throws DivideByZeroException.
                int iStackStepHeight = iTextureHeight > iMaxTextureHeight ? (iTextureHeight / iMaxTextureHeight + (iTextureHeight % iMaxTextureHeight == 0 ? 0 : 1)) : 1;
                int iSlicesStepWidth = iTextureWidth > iMaxTextureWidth ? (iTextureWidth / iMaxTextureWidth + (iTextureWidth % iMaxTextureWidth == 0 ? 0 : 1)) : 1;

                // One part per texture tile. For example, 3 rows by 3 columns gives 9 draw
                // parameter entries.
                int iTotalSpherePartsCount = iStackStepHeight * iSlicesStepWidth;

                arrDrawParams = new PanoramaSphereDrawIndexedPrimitivesParam[iTotalSpherePartsCount];


                // Angle steps of one stack and one slice. With 100 stacks a stack spans pi/100.
                // The slices cover a full turn, so 200 slices span 2pi/200 each.
                double fStack = Math.PI / (double)iStacks;
                double fSlice = 2.0 * Math.PI / (double)iSlices;


                // Each triple holds a lower bound, an upper bound and their difference. Vertical
                // ranges run from pi at the top down to 0, each part taking a share of pi that
                // matches its pixel rows.
                Triple<double>[] arrStackStep = new Triple<double>[iStackStepHeight];
                int hCounter = 0, iLastStackStepHeight = 0;
                double fStackUpperYawReference = Math.PI;
                for (int i = 0; i < iStackStepHeight; i++)
                {
                    // Each part takes the maximum height, with the last one clamped to the
                    // texture. For height 5000 and maximum 2048 the rows are 2048, 2048 and 904,
                    // giving 0.4096, 0.4096 and 0.1808 of pi.
                    hCounter += iMaxTextureHeight;
                    if (hCounter > iTextureHeight)
                    {
                        hCounter = iTextureHeight;
                    }

                    double fTmpStackPart = (double)(hCounter - iLastStackStepHeight) / (double)iTextureHeight;

                    // Each part's lower bound becomes the next part's upper bound, so adjacent
                    // parts share an edge angle with no gap.
                    double fStackLowerYawReference = fStackUpperYawReference - fTmpStackPart * Math.PI;
                    Triple<double> stackStepLimitPair = new Triple<double>((fStackLowerYawReference), (fStackUpperYawReference), fStackUpperYawReference - (fStackLowerYawReference));
                    

                    iLastStackStepHeight = hCounter;
                    fStackUpperYawReference = fStackLowerYawReference;
                    arrStackStep[i] = stackStepLimitPair;
                }
                //Letzten Wert korrigieren, damit sichergestellt ist, dass angegrenzt wird!!
                arrStackStep[iStackStepHeight - 1].value1 = 0;
                
                
                // Horizontal ranges start at 0 and grow by each column's share of 2pi, in the same
                // way as the vertical ranges.
                Triple<double>[] arrSliceStep = new Triple<double>[iSlicesStepWidth];
                int wCounter = 0, iLastSliceStepHeight = 0;
                double fSliceLowerYawReference = 0;
                for (int i = 0; i < iSlicesStepWidth; i++)
                {
                    wCounter += iMaxTextureWidth;
                    if (wCounter > iTextureWidth)
                    {
                        wCounter = iTextureWidth;
                    }

                    double fTmpStackPart = (double)(wCounter - iLastSliceStepHeight) / (double)iTextureWidth;

                    double fSliceUpperYawReference = fSliceLowerYawReference + fTmpStackPart * 2.0 * Math.PI;
                    Triple<double> sliceStepLimitPair = new Triple<double>((fSliceLowerYawReference), (fSliceUpperYawReference), (fSliceUpperYawReference - fSliceLowerYawReference));


                    iLastSliceStepHeight = wCounter;
                    fSliceLowerYawReference = fSliceUpperYawReference;
                    arrSliceStep[i] = sliceStepLimitPair;
                }



                // The number of stack or slice steps each part needs to cover its range, rounded
                // up. For example, a range of 0.4096pi with steps of pi/100 needs 41 stacks, and a
                // 0.1808pi range needs 19.
                int[] arrStacksPerMatPart = new int[iStackStepHeight];
                int[] arrSlicesPerMatPart = new int[iSlicesStepWidth];
                for (int i = 0; i < iStackStepHeight; i++)
                {
                    int iStackCounter = 0;
                    double fStackStepLowerLimit = arrStackStep[i].value1;
                    double fStackStepUpperLimit = arrStackStep[i].value2;
                    for (double fYaw = fStackStepLowerLimit; fYaw < fStackStepUpperLimit; fYaw += fStack)
                    {
                        if (fYaw > fStackStepUpperLimit)
                        {
                            fYaw = fStackStepUpperLimit;
                        }
                        iStackCounter++;
                    }
                    arrStacksPerMatPart[i] = iStackCounter;
                }
                for (int i = 0; i < iSlicesStepWidth; i++)
                {
                    int iSliceCounter = 0;
                    double fSliceStepLowerLimit = arrSliceStep[i].value1;
                    double fSliceStepUpperLimit = arrSliceStep[i].value2;
                    for (double fRoll = fSliceStepLowerLimit; fRoll < fSliceStepUpperLimit; fRoll += fSlice)
                    {
                        if (fRoll > fSliceStepUpperLimit)
                        {
                            fRoll = fSliceStepUpperLimit;
                        }
                        iSliceCounter++;
                    }
                    arrSlicesPerMatPart[i] = iSliceCounter;
                }

                
                int verticesCount = 0;
                int indicesCount = 0;
                for (int i = 0; i < iStackStepHeight; i++)
                {
                    for (int j = 0; j < iSlicesStepWidth; j++)
                    {
                        // Parts do not share vertices. Each has a grid of (stacks + 1) x (slices +
                        // 1), so seam vertices are duplicated. Each grid cell gives two triangles,
                        // which is six indices.
                        verticesCount += (arrStacksPerMatPart[i] + 1) * (arrSlicesPerMatPart[j] + 1);
                        indicesCount += (arrStacksPerMatPart[i] * arrSlicesPerMatPart[j]) * 3 * 2;
                    }
                }
                
                // Indices are UInt16, so more than 65535 vertices would wrap when cast. With one
                // part and the defaults the grid is 101 x 201 = 20301 vertices, and the split adds
                // seam rows and columns.
                if (verticesCount > 65535)
                {
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        System.Diagnostics.Debugger.Break();
                    }
                    throw new IndexOutOfRangeException("Sphere needs 32 bit indices");
                }
                arrIndices = new UInt16[indicesCount];
                arrVertices = new VertexPositionNormalTexture[verticesCount];



                // Vertices and indices are written into one global buffer, and the vertex counters
                // are never reset between parts. Indices therefore refer to global vertex
                // positions.
                int iVerticesCount = 0, iIndexCounter = 0, iDrawPartActualVerticesCount = 0, iDrawPartCounter = 0;
                double fStackLowerLimit, fStackUpperLimit, fSliceLowerLimit, fSliceUpperLimit;


                for (int i = 0; i < iStackStepHeight; i++)
                {
                     fStackLowerLimit = arrStackStep[i].value1;
                     fStackUpperLimit = arrStackStep[i].value2;

                    for (int j = 0; j < iSlicesStepWidth; j++)
                    {

                        int miIndexParamIndexLimit = iIndexCounter;
                        int iDPVStartVertexBuffer = -1;

                        fSliceLowerLimit = arrSliceStep[j].value1;
                        fSliceUpperLimit = arrSliceStep[j].value2;

                        //Array des aktuellen Sphere-Parts
                        double fStack2;
                        int iStackCounter;
                        // Walks the rows from the part's lower angle upward. The last step is
                        // clamped to the upper bound, so the part edge lands exactly on the range
                        // limit.
                        for (fStack2 = fStackLowerLimit, iStackCounter = 0; iStackCounter < arrStacksPerMatPart[i] + 1; iStackCounter++)
                        {
                            double fStackSin = Math.Sin((double)fStack2);
                            // The sine gives the ring radius and the negated cosine the height.
                            // Angle pi lies at +radius on Y and angle 0 at -radius. The texture V
                            // runs from 1 at the lower bound to 0 at the upper bound, so each part
                            // shows its whole tile.
                            double fStackY = -Math.Cos((double)fStack2);


                            //v_s
                            float fV_s1 = 1f - (float)((fStack2 - fStackLowerLimit) / (fStackUpperLimit - fStackLowerLimit));

                            double fSliceLower;
                            int miMaxTextureWidthArrayIndex;
                            for (fSliceLower = fSliceLowerLimit, miMaxTextureWidthArrayIndex = 0; miMaxTextureWidthArrayIndex < arrSlicesPerMatPart[j] + 1; miMaxTextureWidthArrayIndex++)
                            {
                                // Points around the ring at the current slice angle, scaled by the
                                // sine so the rings shrink toward the poles.
                                double fVert_X = -fStackSin * Math.Cos((double)fSliceLower);
                                double fVert_Z = -fStackSin * Math.Sin((double)fSliceLower);


                                XnaVector3 position = new XnaVector3((float)(fVert_X * fRadius), (float)(fStackY * fRadius), (float)(fVert_Z * fRadius));
                                // Normals point toward the centre, which suits a camera placed
                                // inside the sphere.
                                XnaVector3 normal = -position;
                                normal.Normalize();

                                //v_r - HORIZONTAL!
                                //v_s - VERTIKAL!
                                float fV_r = (float)((fSliceLower - fSliceLowerLimit) / (fSliceUpperLimit - fSliceLowerLimit));
                                // U goes from 0 at the part's first slice to 1 at its last, so
                                // each part maps its full texture tile horizontally.
                                XnaVector2 textureCoordinates = new XnaVector2(fV_r, fV_s1);

                                arrVertices[iDrawPartActualVerticesCount].Position = position;
                                arrVertices[iDrawPartActualVerticesCount].Normal = normal;
                                arrVertices[iDrawPartActualVerticesCount].TextureCoordinate = textureCoordinates;

                                iDrawPartActualVerticesCount++;

                                // Each vertex past the first row and column closes a cell with the
                                // vertex one row back (row width slices + 1) and their left
                                // neighbours. With 3 slices, vertex 5 gives 1, 0 and 4, so the
                                // triangles are (5,1,0) and (4,5,0).
                                if (iStackCounter > 0 && miMaxTextureWidthArrayIndex > 0)
                                {
                                    ushort globv1 = (ushort)iVerticesCount;
                                    ushort globv2 = (ushort)(iVerticesCount - arrSlicesPerMatPart[j] - 1);
                                    ushort globv3 = (ushort)(globv2 - 1);
                                    ushort globv4 = (ushort)(globv1 - 1);

                                    arrIndices[iIndexCounter++] =globv1;
                                    arrIndices[iIndexCounter++] =globv2;
                                    arrIndices[iIndexCounter++] =globv3;
                                    arrIndices[iIndexCounter++] =globv4;

                                    arrIndices[iIndexCounter++] = globv1;
                                    arrIndices[iIndexCounter++] = globv3;

                                    // The first cell's upper-left corner is the part's first
                                    // vertex, which becomes its minimum vertex index.
                                    if (iDPVStartVertexBuffer == -1)
                                    {
                                        iDPVStartVertexBuffer = globv3;
                                    }
                                }
                                

                                

                                iVerticesCount++;


                                // The last column is clamped to the upper slice bound, so adjacent
                                // parts meet on the same angle.
                                fSliceLower += fSlice;
                                if (fSliceLower > fSliceUpperLimit)
                                {
                                    fSliceLower = fSliceUpperLimit;
                                }
                            }

                            fStack2 += fStack;
                            if (fStack2 > fStackUpperLimit)
                            {
                                fStack2 = fStackUpperLimit;
                            }
                        }


                        // Each part draws its own index range. For a part starting at vertex 0
                        // with 2 stacks and 3 slices: start index 0, 36 indices, 12 triangles,
                        // minimum vertex 0, 12 vertices.
                        PanoramaSphereDrawIndexedPrimitivesParam par = new PanoramaSphereDrawIndexedPrimitivesParam();

                        par.iStartIndex = miIndexParamIndexLimit;
                        par.iPrimitiveCount = (iIndexCounter - miIndexParamIndexLimit) / 3;
                        par.iMinVertexIndex = iDPVStartVertexBuffer;
                        // The part's vertices are the last ones written, so the count runs from
                        // its first vertex to the current end.
                        par.iNumVertices = iVerticesCount - iDPVStartVertexBuffer;
                        arrDrawParams[iDrawPartCounter++] = par;
                    }//j
                }//i
                
               
            }
            catch (Exception )
            {
                // A debugger, if attached, stops here, and then the exception is rethrown with its
                // original stack.
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
                throw;
            }
        }




        /// <summary>
        /// Combines the picture's angles and the instance offsets into a rotation, then a
        /// translation to positionWorld, and returns the resulting X axis as the viewing direction.
        /// </summary>
        private void GetWorldMatrixType_1(PictureMeta pic, Vector3 positionWorld, out Matrix world, out Vector3 direction)
        {
            float fYaw = pic.Yaw + this.YawOffset;
            float fPitch = pic.Pitch + this.PitchOffset;
            float fRoll = pic.Roll + this.RollOffset;


            XnaVector3 xAxis = new XnaVector3(1, 0, 0);
            XnaVector3 yAxis = new XnaVector3(0, 1, 0);
            XnaVector3 zAxis = new XnaVector3(0, 0, 1);

            // Yaw turns about Y, then pitch about Z and roll about X, each axis first carried
            // through the rotation built so far.
            Matrix orientation = Matrix.Identity;
            Matrix xRot = Matrix.CreateFromAxisAngle(XnaVector3.Transform(yAxis, orientation), fYaw);
            orientation = orientation * xRot;
            Matrix yRot = Matrix.CreateFromAxisAngle(XnaVector3.Transform(zAxis, orientation), fPitch);
            orientation = orientation * yRot;
            Matrix zRot = Matrix.CreateFromAxisAngle(XnaVector3.Transform(xAxis, orientation), fRoll);
            orientation = orientation * zRot;

            // The translation is applied after the rotation, so the rotation takes place about the
            // origin before the mesh is moved to the position.
            Matrix translation = Matrix.CreateTranslation(MelnoNo.BasicRuntime.Utils.SlimToXna.V(positionWorld));


            world = orientation * translation;

            // Transform treats xAxis as a point, so the translation is included. The calls in this
            // class pass Vector3.Zero, which leaves just the rotated X axis.
            XnaVector3 dir = XnaVector3.Transform(xAxis, world);
            direction = new Vector3(dir.X, dir.Y, dir.Z);
            direction.Normalize();
        }


        /// <summary>
        /// Returns exactly what GetWorldMatrixType_1 computes.
        /// </summary>
        private void GetWorldMatrixType_2(PictureMeta pic, Vector3 positionWorld, out Matrix world, out Vector3 direction)
        {
            GetWorldMatrixType_1(pic, positionWorld, out world, out direction);
        }
    }
}
