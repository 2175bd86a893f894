/*
 * Reads a compact city model header, either handed in by the caller or loaded from the model
 * folder beside the given file, checks that its format version lies in range, and builds the one
 * live CityModel that wires block, overlay, point cloud, panorama, text, line, billboard, stereo,
 * shadow and service managers around it. A static instance field holds that model: Load refuses to
 * run while it is set, both constructors set it first and clear it on failure, and Dispose clears
 * it. Once loaded, the model answers height queries, pick rays, collisions, object id text round
 * trips, hide and restore requests, variant switches and load callbacks, mostly by delegating to
 * BlockManager, its loader and its collision manager. Members branch on IsCcf3 to serve the 3.x or
 * the 2.x header layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Threading;

using SlimMath;
using Microsoft.Xna.Framework.Graphics;

using log4net;

using MelnoNo.BasicRuntime.Geometry;
using Shared.Classes;
using Shared.XML;
using Shared.Interfaces;
using Shared.CCF3;
using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.BasicRuntime.Collision;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.BasicRuntime.Semantic;
using MelnoNo.BasicRuntime.Loader;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Extras;
using Shared.ProxyClient;
using MelnoNo.BasicRuntime.PointCloud;
using MelnoNo.BasicRuntime.Panorama;
using CityViewer.XML.Types;
using MelnoNo.BasicRuntime.Streaming;
using MelnoNo.BasicRuntime.Stereo;
using MelnoNo.BasicRuntime.Billboards;
using MelnoNo.BasicRuntime.Lines;
using Shared.FeedbackClient;
using Shared.UI.Forms;

using MelnoNo.BasicRuntime.Text;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Services;
using System.Net.NetworkInformation;

using P = MelnoNo.BasicRuntime.Properties;
using Shared.Auth.XML;
using GeoVert = Shared.Classes.GeoVector3;
using CompactCityModel = Shared.CCF3.CompactCityModel;
using CompactCityModel_2 = Shared.XML.CompactCityModel;
using MelnoNo.BasicRuntime.Shadows;
using Shared.XML.CompactCityFeature;


namespace MelnoNo.BasicRuntime.CCF
{
    public class CityModel : IDisposable
    {
        /// <summary>
        /// Subfolder, relative to the directory of the given file, where the model header is looked
        /// for; it carries its own trailing backslash, so strPath + ModelDataFolder + CcmFilename
        /// forms a full file path.
        /// </summary>
        private const string ModelDataFolder = "model\\";
        private const string CcmFilename = "model.ccm";
        /// <summary>
        /// The single loaded model. Load throws while this is non-null, so Dispose must run before
        /// a second model can load; the static DataPath reads its path.
        /// </summary>
        static private CityModel s_Instance;
        /// <summary>
        /// Assigned only by the 2.x constructor, so it stays null for a 3.x model.
        /// </summary>
        readonly private CompactCityModel_2 m_CompactModel_2;
        /// <summary>
        /// Model data folder ending in a backslash; DataPath returns it and SaveModel writes the
        /// header file into it.
        /// </summary>
        string _strModelPath;
        BoundingBox3D m_BoundingBox;
        GraphicsDevice _dxDevice;
        Camera _camera;
        /// <summary>
        /// Origin passed to Location.SetTransformation; 2.x takes it from BlockOrigin, 3.x from the
        /// model transformation's origin translation.
        /// </summary>
        IVertex m_Origin;
        string _strCcfFilename;
        VertexDeclaration m_declVertices;
        /// <summary>
        /// Both constructors set this to whichever header they received, so format-neutral members
        /// such as ModelName, UUID and the start location read it without checking IsCcf3.
        /// </summary>
        readonly ICompactCityModel _compactModel;
        /// <summary>
        /// Non-null exactly for a 3.x model; IsCcf3 tests this field.
        /// </summary>
        readonly Shared.CCF3.CompactCityModel _compactModel3;
        readonly internal BasicRuntime _runtime;
        /// <summary>
        /// Maps each model URL to its header. Per-URL headers other than MainURL are added first,
        /// then MainURL receives the main header, so MainURL is always present once a constructor
        /// has got this far.
        /// </summary>
        readonly internal Dictionary<ModelUrl, ICompactCityModel> _dicDCCMs;
        /// <summary>
        /// Bounding box per URL as written by ConstructBoundingBox; a per-URL header without a box
        /// maps to null.
        /// </summary>
        readonly internal Dictionary<ModelUrl, BoundingBox3D> _dicDCCMBBoxes;

        /// <summary>
        /// Fetch context handed to Load; supplies Url and the jump-to and highlight ids read by
        /// RequestSemanticOnLoad.
        /// </summary>
        internal readonly FetchModelContext _Context;

        /// <summary>
        /// Picks the header source, checks its version, then runs the constructor matching the
        /// header's runtime type; the result is read back from s_Instance, which that constructor
        /// sets. Example: for strCcfFile data\city.ccf, strPath becomes data\model\, the header
        /// file is read from there, and strCcfFilename is city.ccf.
        /// </summary>
        internal static CityModel Load(BasicRuntime runtime, GraphicsDevice dxDevice, Camera cam, ServiceManager serviceManager, StreamingManager streamingManager,
            string strCcfFile, Pair<string, ICompactCityModel> ccmFile, List<Triple<string, ModelUrl, ICompactCityModel>> ccmFiles, FetchModelContext context)
        {
            // Only one model can be open at a time; the previous one has to be disposed first.
            if ((s_Instance != null))
            {
                throw new RuntimeException(P.Resources.strAlreadyLoaded);
            }

            // Declared outside the try so the finally block can close it; it stays null when the
            // caller supplies the header.
            FileStream fs = null;
            // The directory gets a backslash before the model folder name is appended, so the two
            // parts join into one path.
            string strPath = Path.GetDirectoryName(strCcfFile) + "\\";
            string strFilename = Path.GetFileName(strCcfFile);
            string strCcfFilename = strFilename;

            strPath += ModelDataFolder;
            strFilename = CcmFilename;
            try
            {
                // NaN marks a version not found yet.
                float fCcmVersion = float.NaN;
                // Holds the deserialization failure so that, if a version can still be read, an
                // out-of-range version is reported first and the parse error is rethrown only
                // otherwise.
                Exception ccmLoadException = null;
                ICompactCityModel compactModel = null;
                // A header already parsed by the caller is used as is; no file is opened.
                if (ccmFile.value2 != null)
                {
                    compactModel = ccmFile.value2;
                    // The version text is parsed with the invariant culture, so "3.1" reads as 3.1
                    // whatever the system locale.
                    fCcmVersion = Convert.ToSingle(compactModel.Version, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    // Opened read-only with FileShare.Read, so other readers of the header file
                    // are not blocked.
                    using (fs = new FileStream(strPath + strFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        try
                        {
                            XmlSerializer serializer;
                            try
                            {
                                // CCF 3.x model header
                                serializer = CompactCityModel.GetSerializer();
                                // The 3.x serializer is tried first; any exception from it,
                                // including a failed cast, falls through to the 2.x attempt.
                                compactModel = (CompactCityModel) serializer.Deserialize(fs);
                                fCcmVersion = Convert.ToSingle(compactModel.Version, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            catch (Exception)
                            {
                                // Rewinds the stream, since the failed attempt has already
                                // consumed part of it and the 2.x serializer must start at the
                                // beginning.
                                fs.Position = 0;
                                // CCF 2.x model header
                                serializer = CompactCityModel_2.GetSerializer();
                                // If this attempt also fails, its exception, not the 3.x one, is
                                // the one caught below and kept as ccmLoadException.
                                compactModel = (Shared.XML.CompactCityModel) serializer.Deserialize(fs);
                                fCcmVersion = Convert.ToSingle(compactModel.Version, System.Globalization.CultureInfo.InvariantCulture);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Both serializers failed; the code now tries to recover only the
                            // version number so that a version mismatch can be reported instead of
                            // the parse error.
                            ccmLoadException = ex;
                            try
                            {
                                // Try to read the version from the header
                                fs.Position = 0;
                                StreamReader sr = new StreamReader(fs);
                                // The first line must start with an XML declaration; the second
                                // line is split on spaces and the first token starting with
                                // Version= is handed to Converter.StringToFloat.
                                if (sr.ReadLine().StartsWith("<?xml"))
                                {
                                    foreach (string s in sr.ReadLine().Split(' '))
                                    {
                                        if (s.StartsWith("Version="))
                                        {
                                            fCcmVersion = Converter.StringToFloat(s);
                                            break;
                                        }
                                    }
                                    // No usable version found: the rethrow is caught by the inner
                                    // catch, which throws ccmLoadException instead, so the caller
                                    // always sees the parse failure here.
                                    if (float.IsNaN(fCcmVersion)) throw;
                                }
                                else
                                {
                                    throw;
                                }
                            }
                            catch (Exception)
                            {
                                // Throw the original exception to blame the right cause.
                                throw ccmLoadException;
                            }
                        }
                    }
                }


                // Accepted versions run from 2 to 3.1 inclusive. Example: 3.0 passes, while 1.5 or
                // 3.2 raise ModelVersionException with ExpectedVersion "2 - 3.1" and the found
                // value as text.
                if (fCcmVersion < 2f || fCcmVersion > 3.1f)
                {
                    ModelVersionException err = new ModelVersionException();
                    err.ExpectedVersion = 2f.ToString(System.Globalization.CultureInfo.InvariantCulture) + " - "
                        + 3.1f.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    err.FoundVersion = fCcmVersion.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    throw err;
                }

                // Reached only when the version came from the raw header text and lies in range;
                // the original parse failure is then the real cause and is thrown.
                if (ccmLoadException != null)
                {
                    // We did found the version, but not expected to be the source of the exception.
                    // Throw the original exception to blame the right cause.
                    throw ccmLoadException;
                }

                // Copies the per-URL header list into a new list of new triples with the same
                // three values; a null input stays null and is passed on as null.
                List<Triple<string, ModelUrl, ICompactCityModel>> ccmHeaps = null;
                if (ccmFiles != null)
                {
                    ccmHeaps = new List<Triple<string, ModelUrl, ICompactCityModel>>(ccmFiles.Count);

                    foreach (Triple<string, ModelUrl, ICompactCityModel> m in ccmFiles)
                    {
                        string ccfFilename = m.value1;
                        ModelUrl url = m.value2;
                        ccmHeaps.Add(new Triple<string, ModelUrl, ICompactCityModel>(ccfFilename, url, m.value3));
                    }
                }
                // The header's runtime type picks the constructor. The new object is not kept in a
                // local because each constructor stores itself in s_Instance.
                if (compactModel is CompactCityModel)
                {
                    new CityModel(runtime, dxDevice, cam, serviceManager, streamingManager, strCcfFile, strPath, (CompactCityModel) compactModel, ccmHeaps,
                        strCcfFilename, context);
                }
                else if (compactModel is Shared.XML.CompactCityModel)
                {
                    new CityModel(runtime, dxDevice, cam, serviceManager, streamingManager, strCcfFile, strPath, (CompactCityModel_2) compactModel, ccmHeaps,
                        strCcfFilename, context);
                }
                else
                {
                    throw new NotImplementedException("Unknown CompactCityModel");
                }

                // A model whose headers, distributed ones included, yield no bounding box is
                // treated as empty: the instance is dropped and ModelEmptyException is thrown,
                // after which the finally block clears runtime.Model.
                if (s_Instance.BoundingBox == null)
                {
                    s_Instance = null;
                    throw new ModelEmptyException(P.Resources.strModelEmpty);
                }
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (RuntimeException)
            {
                throw;
            }
            catch (ModelVersionException)
            {
                throw;
            }
            catch (ModelEmptyException)
            {
                throw;
            }
            catch (ModelExpiredException)
            {
                throw;
            }
            finally
            {
                // When loading ends without an instance, the runtime's Model reference, which the
                // constructor set early, is cleared.
                if (s_Instance == null) runtime.Model = null;
                // Closing again after the using block has disposed the stream is harmless.
                if (fs != null) fs.Close();
            }
            return s_Instance;
        }

        /// <summary>
        /// Static access to the model data folder of the loaded model, or null when no model is
        /// loaded.
        /// </summary>
        internal static string DataPath
        {
            get
            {
                if (s_Instance == null)
                {
                    return null;
                }
                return s_Instance._strModelPath;
            }
        }

        /// <summary>
        /// Raised first thing in Dispose, with null event args, while every manager still exists.
        /// </summary>
        internal event EventHandler ModelClosing;

        /// <summary>
        /// A model counts as streaming when its Url is not a file URI or its extension is .zcf. A
        /// Url that Uri cannot parse is logged as a warning and counts as not streaming.
        /// </summary>
        public bool IsStreamingModel
        {
            get
            {
                try
                {
                    Uri uri = new Uri(this.Url);
                    return ((!uri.IsFile) || System.IO.Path.GetExtension(this.Url) == ".zcf");
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(this.GetType()).Warn(null, ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Liefert die Quelle des geöffneten Modells. Das kann entweder eine URL für .zcf sein, oder ein einfacher Dateipfad für .ccf.
        /// </summary>
        public string Url
        {
            // Forwards the source recorded in the fetch context given to Load.
            get { return _Context.Url; }
        }

        internal ExtraManager ExtraManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Passed in by Load rather than created here, so Dispose neither disposes nor clears it.
        /// </summary>
        internal StreamingManager StreamingManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Created last but one in both constructors from the runtime, device, BlockManager's
        /// ModelLoader and this model; Dispose leaves it set.
        /// </summary>
        internal CcfRenderer ModelRenderer
        {
            get;
            private set;
        }

        /// <summary>
        /// Liefert den SemanticManager des Blocks.
        /// </summary>
        internal SemanticManager SemanticManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Liefert den OverlayManager des Blocks.
        /// </summary>
        internal OverlayManager OverlayManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Created with the directory of the given file; its data is loaded later on a background
        /// thread by LoadPanoramaAndPointcloud.
        /// </summary>
        internal PointCloudManager PointCloudManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Created after OverlayManager, which it receives along with this model; loaded later by
        /// LoadPanoramaAndPointcloud.
        /// </summary>
        internal PanoramaManager PanoramaManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Receives the PoiService that ServiceManager.TryActivateService returns; HideObject,
        /// RestoreObject and IsObjectHidden route OverlayStub ids through it.
        /// </summary>
        internal CcoManager CcoManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Passed in by Load and initialized by the constructor with the file path; Dispose calls
        /// Reset on it rather than Dispose.
        /// </summary>
        public ServiceManager ServiceManager
        {
            get;
            private set;
        }

        public TextRenderingManager TextManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Liefert den BlockManager des aktuellen Modells.
        /// </summary>
        internal BlockManager BlockManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Liefert den LineManager des aktuellen Models.
        /// </summary>
        internal LineManager LineManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Liefert den Render-Manager für Stereo-Bilder zurück.
        /// </summary>
        internal StereoRenderer StereoRenderer
        {
            get;
            private set;
        }

        internal BillboardManager BillboardManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Used to draw the global shadows.
        /// </summary>
        internal ShadowManager ShadowManager
        {
            // Created in both constructors; Dispose leaves it set.
            get;
            private set;
        }

        /// <summary>
        /// Liefert den Pfad zum Verzeichnis in welchem die ModelDaten liegen.
        /// </summary>
        internal string ModelPath
        {
            // Reads the static DataPath, so it returns the current instance's folder, and null
            // once Dispose has cleared the instance.
            get { return DataPath; }
        }

        /// <summary>
        /// Union of the main header's box and all per-URL boxes that exist, built by
        /// ConstructBoundingBox; null here makes Load reject the model as empty.
        /// </summary>
        public BoundingBox3D BoundingBox
        {
            get { return m_BoundingBox; }
        }

        /// <summary>
        /// A non-empty open message from the ServiceManager takes precedence; otherwise a 3.x model
        /// yields null and a 2.x model yields its header's licence agreement.
        /// </summary>
        public string LegalNotice
        {
            get
            {
                if (ServiceManager != null)
                {
                    string msg = ServiceManager.OpenMessage;
                    if (!String.IsNullOrEmpty(msg)) return msg;
                }
                if (IsCcf3) return null;
                return m_CompactModel_2.LicenceAgreement;
            }
        }

        public string ModelName
        {
            get { return _compactModel.CityModelName; }
        }

        public string ModelDescription
        {
            get { return _compactModel.CityModelDescription; }
        }

        internal IVertex Origin
        {
            get { return m_Origin; }
        }

        /// <summary>
        /// For 3.x, the block edge divided by segments per block, e.g. 1000 / 4 = 250. The division
        /// is done in decimal, so zero segments per block throws DivideByZeroException. A 2.x
        /// header returns its tile size directly.
        /// </summary>
        internal float SegmentDimension
        {
            get
            {
                if (IsCcf3)
                {
                    return (float)(_compactModel3.BlockDimension / _compactModel3.SegmentsPerBlock);
                }
                return m_CompactModel_2.TileSize;
            }
        }

        /// <summary>
        /// Same division with tiles per block for 3.x; 2.x headers have no tiles and give 0.
        /// </summary>
        internal float TileDimension
        {
            get
            {
                if (IsCcf3)
                {
                    return (float)(_compactModel3.BlockDimension / _compactModel3.TilesPerBlock);
                }
                return 0.0f;
            }
        }

        /// <summary>
        /// A 2.x block is BlockSize tiles wide, so its edge is BlockSize times TileSize, e.g. 8 ×
        /// 125 = 1000, converted to decimal.
        /// </summary>
        internal decimal BlockDimension
        {
            get
            {
                if (IsCcf3)
                {
                    return _compactModel3.BlockDimension;
                }
                return (decimal)(m_CompactModel_2.BlockSize * m_CompactModel_2.TileSize);
            }
        }

        /// <summary>
        /// For 2.x, BlockSize is the count of tiles along a block edge, which pairs with
        /// SegmentDimension returning the tile size.
        /// </summary>
        internal int SegmentsPerBlock
        {
            get
            {
                if (IsCcf3)
                {
                    return _compactModel3.SegmentsPerBlock;
                }
                return m_CompactModel_2.BlockSize;
            }
        }

        /// <summary>
        /// 2.x headers have no tile subdivision, so 0.
        /// </summary>
        internal int TilesPerBlock
        {
            get
            {
                if (IsCcf3)
                {
                    return _compactModel3.TilesPerBlock;
                }
                return 0;
            }
        }

        /// <summary>
        /// null when the header has no start location; StartDirection and StartLookAtTarget follow
        /// the same test.
        /// </summary>
        internal Location StartPosition
        {
            get
            {
                if (!_compactModel.HasStartLocation()) return null;
                return _compactModel.GetStartPosition();
            }
        }

        /// <summary>
        /// Zero vector when there is no start location, matching StartPosition returning null.
        /// </summary>
        internal Vector3 StartDirection
        {
            get
            {
                if (!_compactModel.HasStartLocation()) return Vector3.Zero;
                return _compactModel.GetStartDirection();
            }
        }

        /// <summary>
        /// The start position moved by one start-direction vector in model coordinates; e.g.
        /// position (10,0,5) with direction (0,0,1) gives (10,0,6). null without a start location.
        /// </summary>
        internal Location StartLookAtTarget
        {
            get
            {
                Location locPos = StartPosition;
                if (locPos == null) return null;
                return new Location(locPos.Model + StartDirection);
            }
        }

        /// <summary>
        /// Created by the constructors with the VertexTextureNormalPosition layout and disposed by
        /// Dispose.
        /// </summary>
        internal VertexDeclaration VertexDeclaration
        {
            get
            {
                return m_declVertices;
            }
        }

        /// <summary>
        /// Root path that the StreamingManager reports for the main URL.
        /// </summary>
        internal string WorkingDirectory
        {
            get
            {
                return StreamingManager.RootModelPath(ModelUrl.MainURL);
            }
        }

        /// <summary>
        /// Builds a model from a 2.x header. s_Instance and runtime.Model are set before the try;
        /// any exception inside clears s_Instance again and rethrows, and Load's finally then
        /// clears runtime.Model.
        /// </summary>
        internal CityModel(BasicRuntime runtime, GraphicsDevice dxDevice, Camera cam,
            ServiceManager serviceManager, StreamingManager streamingManager, string strCcfFile, string strPath,
            CompactCityModel_2 compactModel2, List<Triple<string, ModelUrl, ICompactCityModel>> ccmHeaps,
            string strCcfFilename, FetchModelContext context)
        {
            // 1. store static reference
            s_Instance = this;

            // 2. save all arguments
            _Context = context;
            _runtime = runtime;
            runtime.Model = this;
            try
            {
                _strCcfFilename = strCcfFilename;
                _compactModel = m_CompactModel_2 = compactModel2;
                // The 2.x header has a texture flag but no material flag, so materials start as
                // absent.
                HasObjectTextures = m_CompactModel_2.Textured;
                HasObjectMaterials = false;

                // A 2.x model has exactly one geometry variant, enabled; GeometryVariantCount
                // returns 1 to match.
                EnabledVariants = new bool[] { true };

                _strModelPath = strPath;
                _dxDevice = dxDevice;
                _camera = cam;
                _camera.ClearRect();

                ServiceManager = serviceManager;

                // May throw exception
                m_Origin = new GeoVert(compactModel2.BlockOrigin);
                // SRID -1 is passed for 2.x, and SRID is then read back from Location after the
                // transformation is set.
                Location.SetTransformation(-1, m_Origin);
                SRID = Location.SRID;
                Location.Format = Location.CoordinateFormat.ModelDesc;
                // 2.x models are always Y-up; the camera's up vector is set to match.
                Location.UpAxis = CoordinateSystemAxis.PositiveY;
                cam.Up = new Vector3(0, 1, 0);

                m_declVertices = new VertexDeclaration(dxDevice, VertexTextureNormalPosition.VertexElements);
                _dicDCCMs = new Dictionary<ModelUrl, ICompactCityModel>();
                _dicDCCMBBoxes = new Dictionary<ModelUrl, BoundingBox3D>();
                // ConstructBoundingBox writes into _dicDCCMBBoxes, so both dictionaries must exist
                // before this call.
                ConstructBoundingBox(ccmHeaps);

                #region DistributedCCF
                // Per-URL headers are stored through the indexer, so a duplicate URL keeps the
                // last header; MainURL entries are skipped here and the main header is added below
                // instead.
                if (ccmHeaps != null)
                {
                    foreach (var _tuple in ccmHeaps)
                    {
                        if (_tuple.value2 != ModelUrl.MainURL)
                        {
                            _dicDCCMs[_tuple.value2] = _tuple.value3;
                        }
                    }
                }

                if (!_dicDCCMs.ContainsKey(ModelUrl.MainURL))
                    _dicDCCMs.Add(ModelUrl.MainURL, compactModel2);

                #endregion DistributedCCF
                string strCcfPath = Path.GetDirectoryName(strCcfFile);

                StreamingManager = streamingManager;

                StereoRenderer = new StereoRenderer(dxDevice);

                BillboardManager = new BillboardManager(dxDevice);
                LineManager = new LineManager(dxDevice);
                TextManager = new TextRenderingManager(_runtime, dxDevice);

                // ServiceManager is initialized with the file path and this model before
                // BlockManager and the other model managers are created.
                ServiceManager.Initialize(strCcfFile, this);

                // BlockManager receives the 2.x header; its ModelLoader and CollisionManager are
                // linked to the overlay, point cloud and panorama managers further down.
                BlockManager = new BlockManager(this, compactModel2, runtime, dxDevice, cam, streamingManager);
                SemanticManager = new SemanticManager(streamingManager, runtime.Camera, this);
                ExtraManager = new ExtraManager(streamingManager);

                // Init special managers
                OverlayManager = new OverlayManager(runtime, BlockManager, cam, GeometryVariantCount);
                PointCloudManager = new PointCloudManager(strCcfPath, runtime, cam);
                PanoramaManager = new PanoramaManager(strCcfPath, runtime, _dxDevice, OverlayManager, this);

                // Initialize the renderer
                ModelRenderer = new CcfRenderer(runtime, dxDevice, BlockManager.ModelLoader, this);

                // Init the shadow manager
                ShadowManager = new ShadowManager(dxDevice, runtime);

                // The streaming manager gets the new BlockManager, then the loader and collision
                // manager get the overlay, point cloud and panorama managers.
                streamingManager.BlockManager = BlockManager;
                BlockManager.ModelLoader.SetOverlayManager(OverlayManager);
                BlockManager.ModelLoader.SetPointCloudManager(PointCloudManager);

                #region Texture ScaleFactor
                // Needed for legacy CCFs
                BlockManager.ModelLoader.TextureScaleFactor = runtime.TextureScaleFactor;
                #endregion

                BlockManager.CollisionManager.SetOverlayManager(OverlayManager);
                BlockManager.CollisionManager.SetPointCloudPanoramaManager(PointCloudManager, PanoramaManager);

                // In the 2.x path CcoManager is created last, after all loader and collision
                // hookups.
                CcoManager = new CcoManager(strCcfPath, runtime, _dxDevice, OverlayManager, streamingManager, ServiceManager.TryActivateService<Services.PoiService>());
            }
            catch (Exception)
            {
                // Clearing the static instance on any failure lets a later Load run; runtime.Model
                // is left for Load's finally to clear.
                s_Instance = null;
                throw;
            }
        }

        /// <summary>
        /// Builds a model from a 3.x header and edits that header object in place: it makes sure a
        /// COMMON geometry variant exists, makes sure a terrain texture variant list exists, and
        /// for a distributed model reduces the terrain list to a single COMMON entry. Static
        /// instance handling matches the 2.x constructor.
        /// </summary>
        internal CityModel(BasicRuntime runtime, GraphicsDevice dxDevice, Camera cam,
            ServiceManager serviceManager, StreamingManager streamingManager, string strCcfFile, string strPath,
            CompactCityModel compactModel3, List<Triple<string, ModelUrl, ICompactCityModel>> ccmHeaps,
            string strCcfFilename, FetchModelContext context)
        {
            // 1. store static reference
            s_Instance = this;

            // 2. save all arguments
            _Context = context;
            _runtime = runtime;
            runtime.Model = this;
            try
            {
                _strCcfFilename = strCcfFilename;
                _compactModel = _compactModel3 = compactModel3;

                // Make sure the COMMON geometry variant exists
                if (_compactModel3.GeometryVariants == null || streamingManager.URLsCount != 1)
                {
                    _compactModel3.GeometryVariants = new CompactCityModelModelVariant();
                    _compactModel3.GeometryVariants.Add(new CompactCityModelModelVariant.Variant() { Name = "COMMON" });
                }
                else
                {
                    // Otherwise COMMON is looked up by exact name; if missing, it is inserted at
                    // index 0 and flagged as empty. An existing COMMON entry stays wherever it
                    // already is.
                    bool bHasCommon = false;
                    foreach (CompactCityModelModelVariant.Variant variant in _compactModel3.GeometryVariants)
                    {
                        if (variant.Name == "COMMON")
                        {
                            bHasCommon = true;
                            break;
                        }
                    }
                    if (!bHasCommon)
                    {
                        _compactModel3.GeometryVariants.Insert(0, new CompactCityModelModelVariant.Variant() { Name = "COMMON" });
                        GeometryVariantCommonIsEmpty = true;
                    }
                }
                // A missing terrain list becomes an empty one, so TerrainTextureVariantCount reads
                // 0 instead of failing.
                if (_compactModel3.TerrainTextureVariants == null)
                {
                    _compactModel3.TerrainTextureVariants = new CompactCityModelModelVariant();
                }

                #region DistributedCCF
                // For a distributed model, each per-URL header is cast to the 3.x type. The first
                // one with terrain texture variants replaces the main list with a single COMMON
                // entry, and the texture and material flags are ORed across all of them; e.g.
                // HasTextures false then true gives HasObjectTextures true.
                if (streamingManager.URLsCount != 1)
                {
                    bool bTerrainCommonAdded = false;
                    foreach (Triple<string, ModelUrl, ICompactCityModel> _tuple in ccmHeaps)
                    {
                        CompactCityModel m = (CompactCityModel) _tuple.value3;
                        if (!bTerrainCommonAdded && m.TerrainTextureVariants != null && m.TerrainTextureVariants.Count > 0)
                        {
                            _compactModel3.TerrainTextureVariants = new CompactCityModelModelVariant();
                            _compactModel3.TerrainTextureVariants.Add(new CompactCityModelModelVariant.Variant() { Name = "COMMON" });
                            bTerrainCommonAdded = true;
                        }
                        HasObjectTextures |= m.HasTextures;
                        HasObjectMaterials |= m.HasMaterials;
                    }
                }

                // Unlike the 2.x constructor, Add is used here, so two per-URL headers with the
                // same URL throw ArgumentException, which clears s_Instance.
                _dicDCCMs = new Dictionary<ModelUrl, ICompactCityModel>();
                _dicDCCMBBoxes = new Dictionary<ModelUrl, BoundingBox3D>();
                if (ccmHeaps != null)
                {
                    foreach (var _tuple in ccmHeaps)
                    {
                        if (_tuple.value2 != ModelUrl.MainURL)
                        {
                            _dicDCCMs.Add(_tuple.value2, _tuple.value3);
                        }
                    }
                }

                if (!_dicDCCMs.ContainsKey(ModelUrl.MainURL))
                    _dicDCCMs.Add(ModelUrl.MainURL, compactModel3);
                #endregion DistributedCCF

                // One flag per geometry variant: variant 0 and, when present, variant 1 start
                // enabled, the rest disabled. Example: three variants give {true, true, false}.
                EnabledVariants = new bool[GeometryVariantCount];
                // The main header's flags are ORed onto any set from the per-URL headers above.
                HasObjectTextures |= _compactModel3.HasTextures;
                HasObjectMaterials |= _compactModel3.HasMaterials;
                EnabledVariants[0] = true;
                if (GeometryVariantCount > 1)
                    EnabledVariants[1] = true;
                // Terrain variant 1 is selected when the list is non-empty, otherwise 0.
                SelectedTerrainTextureVariant = TerrainTextureVariantCount > 0 ? 1 : 0;

                // ObjectTypes holds, for each geometry variant index, the object types that
                // variant uses.
                VariantTypes = _compactModel3.VariantTypes;
                ObjectTypes = new ObjectType[_compactModel3.GeometryVariants.Count];
                for (int i = 0; i < _compactModel3.GeometryVariants.Count; i++)
                {
                    ObjectTypes[i] = _compactModel3.GeometryVariants[i].UsedObjectTypesEnum;
                }
                // Each variant type's object type tree receives its variant index and parent links
                // through InitializeObjType, starting with no parent at the top level.
                if (VariantTypes != null)
                {
                    foreach (VariantType vt in VariantTypes)
                    {
                        foreach (ObjType ot in vt.ObjTypes)
                        {
                            InitializeObjType(vt, ot, null);
                        }
                    }
                }

                _strModelPath = strPath;
                _dxDevice = dxDevice;
                _camera = cam;
                _camera.ClearRect();

                ServiceManager = serviceManager;

                // May throw exception
                m_Origin = new GeoVert(_compactModel3.ModelTransformation.OriginTranslation);
                Location.SetTransformation(_compactModel3.SRID, m_Origin);
                SRID = _compactModel3.SRID;
                Location.Format = Location.CoordinateFormat.ModelDesc;

                // The up direction is compared with (0,0,1) and (0,1,0); a match sets Location's
                // up axis and the camera's up vector, and any other value throws RuntimeException,
                // which clears s_Instance.
                GeoVert upDirection = new GeoVert(_compactModel3.ModelTransformation.UpDirection);
                if (upDirection == new GeoVert(0m, 0m, 1m))
                {
                    Location.UpAxis = CoordinateSystemAxis.PositiveZ;
                    cam.Up = new Vector3(0, 0, 1);
                }
                else if (upDirection == new GeoVert(0m, 1m, 0m))
                {
                    Location.UpAxis = CoordinateSystemAxis.PositiveY;
                    cam.Up = new Vector3(0, 1, 0);
                }
                else
                {
                    throw new RuntimeException("Wrong up-direction: " + upDirection.ToString());
                }

                // The box is built only after the per-URL dictionaries are ready and the
                // coordinate transformation is set.
                ConstructBoundingBox(ccmHeaps);

                string[] arrCcgFiles = Directory.GetFiles(strPath, "*.ccg");
                IDictionary<string, string> dicCcgFiles = new Dictionary<string, string>();
                foreach (string strCcgFile in arrCcgFiles)
                {
                    string strName = Path.GetFileName(strCcgFile);
                    dicCcgFiles.Add(strName, strName);
                }

                m_declVertices = new VertexDeclaration(dxDevice, VertexTextureNormalPosition.VertexElements);

                string strCcfPath = Path.GetDirectoryName(strCcfFile);

                StreamingManager = streamingManager;

                StereoRenderer = new StereoRenderer(dxDevice);

                BillboardManager = new BillboardManager(dxDevice);
                LineManager = new LineManager(dxDevice);
                TextManager = new TextRenderingManager(_runtime, dxDevice);

                ServiceManager.Initialize(strCcfFile, this);

                // From here on, setup follows the 2.x constructor, except that CcoManager is
                // created before the loader and collision hookups and no texture scale factor is
                // set on the loader.
                BlockManager = new BlockManager(this, compactModel3, runtime, dxDevice, cam, streamingManager);
                SemanticManager = new SemanticManager(streamingManager, cam, this);
                ExtraManager = new ExtraManager(streamingManager);

                // Init special managers
                OverlayManager = new OverlayManager(runtime, BlockManager, cam, GeometryVariantCount);
                PointCloudManager = new PointCloudManager(strCcfPath, runtime, cam);
                PanoramaManager = new PanoramaManager(strCcfPath, runtime, _dxDevice, OverlayManager, this);

                // Initialize the renderer
                ModelRenderer = new CcfRenderer(runtime, dxDevice, BlockManager.ModelLoader, this);

                // Init the shadow manager
                ShadowManager = new ShadowManager(_dxDevice, runtime);

                // The streaming manager gets the new BlockManager before CcoManager, which also
                // receives the streaming manager, is created.
                streamingManager.BlockManager = BlockManager;

                CcoManager = new CcoManager(strCcfPath, runtime, _dxDevice, OverlayManager, streamingManager, ServiceManager.TryActivateService<Services.PoiService>());

                BlockManager.ModelLoader.SetOverlayManager(OverlayManager);
                BlockManager.ModelLoader.SetPointCloudManager(PointCloudManager);

                BlockManager.CollisionManager.SetOverlayManager(OverlayManager);
                BlockManager.CollisionManager.SetPointCloudPanoramaManager(PointCloudManager, PanoramaManager);
            }
            catch (Exception)
            {
                // Same failure handling as the 2.x constructor.
                s_Instance = null;
                throw;
            }
        }

        /// <summary>
        /// Called by the runtime to dispose the CityModel.
        /// </summary>
        public void Dispose()
        {
            // Listeners run before any teardown, while all managers are still available.
            if (ModelClosing != null)
                ModelClosing(this, null);

            // HACK: Mache OverlayManager kaputt sodass er sich nicht mehr einklinken kann
            if (OverlayManager != null)
                OverlayManager.BeginDisposing();

            // Each resource below is disposed and its reference set to null, so a second Dispose
            // call skips it.
            if (m_declVertices != null)
            {
                m_declVertices.Dispose();
                m_declVertices = null;
            }
            if (LineManager != null)
            {
                LineManager.Dispose();
                LineManager = null;
            }
            if (TextManager != null)
            {
                TextManager.Dispose();
                TextManager = null;
            }
            if (BlockManager != null)
            {
                BlockManager.Dispose();
                BlockManager = null;
            }
            // ServiceManager was passed in rather than created, and is reset rather than disposed.
            if (ServiceManager != null)
            {
                ServiceManager.Reset();
                ServiceManager = null;
            }
            if (SemanticManager != null)
            {
                SemanticManager.Dispose();
                SemanticManager = null;
            }
            if (ExtraManager != null)
            {
                ExtraManager.Dispose();
                ExtraManager = null;
            }
            if (StereoRenderer != null)
            {
                StereoRenderer.Dispose();
                StereoRenderer = null;
            }
            if (BillboardManager != null)
            {
                BillboardManager.Dispose();
                BillboardManager = null;
            }
            if (CcoManager != null)
            {
                CcoManager.Dispose();
                CcoManager = null;
            }
            if (PointCloudManager != null)
            {
                PointCloudManager.Dispose();
                PointCloudManager = null;
            }
            if (PanoramaManager != null)
            {
                PanoramaManager.Dispose();
                PanoramaManager = null;
            }

            // LAST Manager -> OverlayManager
            // Otherwise ::Dispose() of overlays might fail.
            if (OverlayManager != null)
            {
                OverlayManager.Dispose();
                OverlayManager = null;
            }

            // Clearing s_Instance lets Load open another model; DataPath returns null from here
            // on.
            _strModelPath = null;
            m_BoundingBox = null;
            _dxDevice = null;
            _camera = null;
            m_Origin = null;
            _strCcfFilename = null;
            s_Instance = null;

            LogManager.GetLogger(GetType()).Info("Model closed");
            GC.Collect();
        }

        /// <summary>
        /// Starts from the main header's box, or null, then folds in each per-URL header's box with
        /// BoundingBox3D.Union and records every per-URL box, null included, in _dicDCCMBBoxes.
        /// Sizes are parsed with the invariant culture and handed to BoundingBox3D as width,
        /// height, depth. Example: a main header without a box and one per-URL box B leaves B as
        /// the model box.
        /// </summary>
        private void ConstructBoundingBox(List<Triple<string, ModelUrl, ICompactCityModel>> ccmHeaps)
        {
            if (IsCcf3)
            {
                if (_compactModel3.BoundingBox != null)
                {
                    float width = Convert.ToSingle(_compactModel3.BoundingBox.Width, System.Globalization.CultureInfo.InvariantCulture);
                    float depth = Convert.ToSingle(_compactModel3.BoundingBox.Depth, System.Globalization.CultureInfo.InvariantCulture);
                    float height = Convert.ToSingle(_compactModel3.BoundingBox.Height, System.Globalization.CultureInfo.InvariantCulture);
                    m_BoundingBox = new BoundingBox3D(_compactModel3.BoundingBox.CenterPoint, width, height, depth);
                }
                else
                {
                    m_BoundingBox = null;
                }
            }
            else
            {
                if (m_CompactModel_2.BoundingBox != null)
                {
                    float width = Convert.ToSingle(m_CompactModel_2.BoundingBox.Width, System.Globalization.CultureInfo.InvariantCulture);
                    float depth = Convert.ToSingle(m_CompactModel_2.BoundingBox.Depth, System.Globalization.CultureInfo.InvariantCulture);
                    float height = Convert.ToSingle(m_CompactModel_2.BoundingBox.Height, System.Globalization.CultureInfo.InvariantCulture);
                    m_BoundingBox = new BoundingBox3D(m_CompactModel_2.BoundingBox.CenterPoint, width, height, depth);
                }
                else
                {
                    m_BoundingBox = null;
                }
            }
            if (ccmHeaps != null)
            {
                foreach (Triple<string, ModelUrl, ICompactCityModel> _mfile in ccmHeaps)
                {
                    BoundingBox3D bbox = null;
                    if (IsCcf3)
                    {
                        // Each per-URL header is cast to the same format as the main header, so a
                        // mixed list throws InvalidCastException.
                        CompactCityModel m = (CompactCityModel) _mfile.value3;
                        if (m.BoundingBox != null)
                        {
                            float width = Convert.ToSingle(m.BoundingBox.Width, System.Globalization.CultureInfo.InvariantCulture);
                            float depth = Convert.ToSingle(m.BoundingBox.Depth, System.Globalization.CultureInfo.InvariantCulture);
                            float height = Convert.ToSingle(m.BoundingBox.Height, System.Globalization.CultureInfo.InvariantCulture);
                            bbox = new BoundingBox3D(m.BoundingBox.CenterPoint, width, height, depth);
                        }
                    }
                    else
                    {
                        CompactCityModel_2 c = (CompactCityModel_2) _mfile.value3;
                        if (c.BoundingBox != null)
                        {
                            float width = Convert.ToSingle(c.BoundingBox.Width, System.Globalization.CultureInfo.InvariantCulture);
                            float depth = Convert.ToSingle(c.BoundingBox.Depth, System.Globalization.CultureInfo.InvariantCulture);
                            float height = Convert.ToSingle(c.BoundingBox.Height, System.Globalization.CultureInfo.InvariantCulture);
                            bbox = new BoundingBox3D(c.BoundingBox.CenterPoint, width, height, depth);
                        }
                    }

                    // The first non-null box seeds m_BoundingBox when the main header had none;
                    // later boxes are unioned in.
                    if (bbox != null)
                    {
                        if (m_BoundingBox == null)
                        {
                            m_BoundingBox = bbox;
                        }
                        else
                        {
                            BoundingBox3D _boundingBox = BoundingBox3D.Union(m_BoundingBox, bbox);
                            m_BoundingBox = _boundingBox;
                        }
                    }
                    // Store also the BBox
                    _dicDCCMBBoxes[_mfile.value2] = bbox;
                }
            }
        }

        /// <summary>
        /// Get Altitude above Sea level, calls the universal overload with the highest possible quality.
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public float GetLevelAboveMeanSea(Location pos, FuncIn<object, BlockIdx, object> callback = null, object callbackTag = null)
        {
            // Queries at the default quality limit and discards the reported quality; a supplied
            // callback is queued only if the last stage finds no loaded block.
            HeightReturnQuality iHeight;
            return GetLevelAboveMeanSea(pos, out iHeight, callback, callbackTag);
        }

        /// <summary>
        /// Calculate the altitude value above sea level.
        /// <para>Normally I<paramref name="iMaxHeightType"/>=<see cref="HeightReturnQuality.NONE"/> that means, the highest possible altitude is returned.</para>
        /// <para>By limiting the possible quality you can process a callback. This is useful for runtime loading.</para>
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="iHeightType"></param>
        /// <param name="iMaxHeightType"></param>
        /// <param name="blockReadyCallback">Callback to test if runtime loading is done. When the block was loaded <paramref name="blockReadyCallback"/> is called, which should call this method again.</param>
        /// <param name="callbackTag">Some tag object to identify the called object.</param>
        /// <returns></returns>
        public float GetLevelAboveMeanSea(Location pos, out HeightReturnQuality iHeightType, FuncIn<object, BlockIdx, object> blockReadyCallback = null, object callbackTag = null, HeightReturnQuality iMaxHeightType = HeightReturnQuality.NONE)
        {
            // Tries up to three sources and returns at the first value found. For 3.x, the TIN
            // tiles at the position in each URL; then, if iMaxHeightType is at least
            // FIRST_SEGMENT, segment box bottoms; then, if it is at least BLOCK_BBOX and the block
            // is loaded, the block box bottom. iHeightType tells which source answered; with none,
            // 0 is returned with iHeightType NONE.
            iHeightType = HeightReturnQuality.NONE;
            if (IsCcf3)
            {
                // Test higest detail (=1), and search within all available URLs
                GlobalTileIdx tileidx = BlockManager.GetGlobalTileIdx(pos.Model);
                // URLs are scanned in the streaming manager's order, and the first URL whose tile
                // index is valid and produces a value wins.
                foreach (var url in StreamingManager.URLs)
                {
                    if (BlockManager.IsTileIndexValid(tileidx,url))
                    {
                        // Every geometry variant index is tested, whether its flag is set or not,
                        // and the largest value among them is kept.
                        bool[] arrVariants = EnabledVariants;
                        var high = float.MinValue;
                        for (int x = 0; x < arrVariants.Length; x++)
                        {
                            TINTile t = BlockManager.GetTINTile(x, tileidx, url);
                            if (t != null && t.GeometryBox != null)
                            {
                                // stop starts true only when iMaxHeightType is above 0; a ray hit
                                // resets it, so the box value below is added only for tiles where
                                // the ray missed.
                                var stop = iMaxHeightType > 0;
                                if (t.CollisionObject != null)
                                {
                                    // A ray from the position dropped to Y = 0, pointing along +Y,
                                    // tests the tile's collision object, so the hit distance is
                                    // the surface's Y coordinate. Example: position (100, 57, 30)
                                    // casts from (100, 0, 30), and a hit at distance 42 gives 42.
                                    Vector3 v = pos.Model;
                                    v.Y = 0;
                                    IntersectInformation info = new IntersectInformation();
                                    if (t.CollisionObject.Collision(new Ray(v, new Vector3(0, 1, 0)), ref info) != null)
                                    {
                                        high = Math.Max(high, info.Distance);
                                        stop = false;
                                        iHeightType = HeightReturnQuality.EXACT_VALUE;
                                    }
                                }
                                if (stop)
                                {
                                    // If the position normalized to Y=0 line is not within the bounding box
                                    // and there is only one bounding box which is returned (multiple variants have no common box)
                                    // so we get the max height value possible, which is the top.
                                    high = Math.Max(high,
                                        Location.UpAxis == CoordinateSystemAxis.PositiveY ?
                                            t.GeometryBox.LeftLowerBack.ModelY :
                                            t.GeometryBox.LeftLowerBack.ModelZ
                                    );
                                    // The LeftLowerBack corner's Y or Z, chosen by the up axis, is
                                    // taken as the value and reported as EXACT_BBOX_VALUE.
                                    iHeightType = HeightReturnQuality.EXACT_BBOX_VALUE;
                                }
                            }
                        }
                        // float.MinValue means no variant produced a value for this URL, so the
                        // next URL is tried.
                        if (high != float.MinValue) return high;
                    }
                }
            }

            // Search for high detail segment (when the tile was not loaded)
            if (iMaxHeightType >= HeightReturnQuality.FIRST_SEGMENT)
            {
                // This stage uses only segment bounding boxes, with no ray test, and also scans
                // the URLs in order.
                GlobalSegmentIdx segmentidx = BlockManager.GetGlobalSegmentIdx(pos.Model);
                foreach (var url in StreamingManager.URLs)
                {
                    if (BlockManager.IsSegmentIndexValid(segmentidx, url))
                    {
                        bool[] arrVariants = EnabledVariants;
                        var high = float.MinValue;
                        for (int x = 0; x < arrVariants.Length; x++)
                        {
                            Segment t = BlockManager.GetSegment(x, segmentidx, url);
                            // Add the segment bounding backside (easy and fast)
                            if (t != null && t.GeometryBox != null)
                            {
                                // The lower corner's coordinate along the up axis: Y for Y-up
                                // models, otherwise Z.
                                high = Math.Max(high,
                                    Location.UpAxis == CoordinateSystemAxis.PositiveY ?
                                        t.GeometryBox.LeftLowerBack.ModelY :
                                        t.GeometryBox.LeftLowerBack.ModelZ
                                );
                            }
                        }
                        if (high != float.MinValue)
                        {
                            iHeightType = HeightReturnQuality.FIRST_SEGMENT;
                            return high;
                        }
                    }
                }
            }

            // Check if block is loaded for the given position
            // 3. Fallback - the bounding box of the block
            BlockIdx tile = BlockManager.GetBlockIdx(pos.Model);
            IBlock t_block;
            // The block box's LowerLeft corner gives Z for a model that is not Y-up and Y
            // otherwise.
            if (iMaxHeightType >= HeightReturnQuality.BLOCK_BBOX && BlockManager.Blocks.TryGetValue(tile, out t_block))
            {
                iHeightType = HeightReturnQuality.BLOCK_BBOX;
                return Location.UpAxis != CoordinateSystemAxis.PositiveY ?
                        t_block.Box.LowerLeft.Z :
                        t_block.Box.LowerLeft.Y;
            }
            else
            {
                // The callback is queued on BlockManager.BlockReady for this block with
                // callbackTag; per the doc comment above, it should call this method again once
                // the block is ready.
                if (blockReadyCallback != null)
                    BlockManager.BlockReady.RegisterCallbackWithTag(tile, blockReadyCallback, callbackTag);
                return 0;
            }
        }

        /// <summary>
        /// Calculate the highest altitude for multiple locations, which has the highest <b>quality</b>.
        /// <para>Empty locations are ignored, if there is no such data 0 is returned.</para>
        /// </summary>
        public float GetBestLevelAboveMeanSea(IEnumerable<Location> poslist, bool bMinOrMax = true)
        {
            // Queries each location at the default limit and keeps only answers whose quality is
            // not NONE; after sorting, only entries up to the first one with a greater quality
            // than the first are combined, by max when bMinOrMax is true and min otherwise.
            float height = bMinOrMax ? float.MinValue : float.MaxValue;
            List<TaggedObject<HeightReturnQuality, float>> lh = new List<TaggedObject<HeightReturnQuality, float>>();
            foreach (var pos in poslist)
            {
                HeightReturnQuality o;
                float cheight = GetLevelAboveMeanSea(pos, out o, null, null);
                if (o != HeightReturnQuality.NONE)
                    lh.Add(new TaggedObject<HeightReturnQuality, float>(o, cheight));
            }
            // Sorted by TaggedObject's own ordering; the loop below relies on entries of the first
            // quality coming first.
            lh.Sort();
            if (lh.Count > 0)
            {
                HeightReturnQuality q = lh[0].Obj;
                foreach (var so in lh)
                {
                    // Example: sorted entries (q1, 12), (q1, 15), (q2, 30) with q1 below q2 and
                    // bMinOrMax true give 15; the q2 entry stops the loop.
                    if (so.Obj > q) break;
                    if (bMinOrMax)
                        height = Math.Max(height, so.Tag);
                    else
                        height = Math.Min(height, so.Tag);
                }
            }
            else
            {
                // No location produced a value, which includes an empty list, so 0 is returned.
                return 0;
            }
            return height;
        }

        public IObjectId Collision(Location locStart, Vector3 vecDir, CollisionParam param, out float fDist)
        {
            // The ray starts at the location's model coordinates; the collision manager fills
            // fDist.
            Ray ray = new Ray(locStart.Model, vecDir);
            return BlockManager.CollisionManager.Collision(ray, param, out fDist);
        }

        /// <summary>
        /// Do collision with a given starting point and direction
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="vecDir"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public IObjectId Collision(Vector3 pos, Vector3 vecDir, CollisionParam param, out float fDist)
        {
            // Same ray collision, starting from a raw model-space point.
            Ray ray = new Ray(pos, vecDir);
            var x = BlockManager.CollisionManager.Collision(ray, param, out fDist);

            if (x != null)
            {
                if (param.SnapLine != 0 || param.SnapLine != 0)
                {
                    if (Debugger.IsAttached) Debugger.Break();
                }
            }

            return x;
        }

        internal bool IsGeometryInSphere(Int32 iVariant, Location locPoint, float fRadius, out float dist, out Vector3? minHitDir)
        {
            // Checks the given variant's geometry within fRadius of the location's model point;
            // dist and minHitDir are filled by the collision manager.
            return BlockManager.CollisionManager.IsGeometryInSphere(iVariant, locPoint.Model, fRadius, out dist, out minHitDir);
        }

        /// <summary>
        /// Gibt den Punkt am Boden für die übergebene Pixelkooridante und die Entfernung
        /// dazu zurück.
        /// </summary>
        /// <param name="iX"></param>
        /// <param name="iY"></param>
        /// <param name="fDistance"></param>
        /// <returns></returns>
        public IObjectId TestCollision(int iX, int iY, CollisionParam param, out float fDistance)
        {
            Vector3 vecCollision;
            // Discards the hit point and keeps only the distance.
            return TestCollision(iX, iY, param, out vecCollision, out fDistance);
        }

        /// <summary>
        /// Gibt den Punkt am Boden für die übergebene Pixelkooridante und die Entfernung
        /// dazu zurück.
        /// </summary>
        /// <param name="iX"></param>
        /// <param name="iY"></param>
        /// <param name="vecCollision"></param>
        /// <param name="fDistance"></param>
        public IObjectId TestCollision(int iX, int iY, CollisionParam param, out Vector3 vecCollision, out float fDistance)
        {
            // Turns a pixel into a pick ray, collides it with the scene and returns the object
            // hit, its hit point and its distance; when snapping is requested the point may be
            // moved onto a triangle corner or edge. Any exception is logged and gives null with
            // zeroed outputs.
            try
            {
                // Abbruch wenn wir keine Graphics-Device haben
                if ((_dxDevice.GraphicsDeviceStatus != GraphicsDeviceStatus.Normal))
                {
                    // A device not in Normal status gives no hit.
                    fDistance = 0;
                    vecCollision = Vector3.Zero;
                    return null;
                }

                Location locStart;
                Vector3 vecDirection;
                GetPickRay(iX, iY, out locStart, out vecDirection);

                // Mache eine Kollision auf Basis des Strahls
                IObjectId oid = this.Collision(locStart, vecDirection, param, out fDistance);
                if (oid != null)
                {
                    // A point cloud hit uses the point's own position; other hits use start +
                    // distance × direction, e.g. start (0,10,0), direction (0,-1,0) and distance 4
                    // give (0,6,0).
                    if (oid is PointOnPoindCloudId)
                    {
                        vecCollision = oid.Position.Model;
                    }
                    else
                    {
                        vecCollision = locStart.Model + fDistance * vecDirection;
                    }

                    #region Snap to closest line/point

                    if (param.SnapPoint != 0.0F || param.SnapLine != 0.0F)
                    {
                        // Overlays can provide their own snapping
                        Overlay overlay = oid as Overlay;
                        // An overlay whose Tag implements ISnapper may adjust point and distance
                        // itself; the triangle snapping below still runs afterwards for triangle
                        // ids.
                        if (overlay != null && overlay.Tag is ISnapper)
                        {
                            ISnapper snapper = (ISnapper)overlay.Tag;
                            snapper.SnapDistance(param.SnapPoint, param.SnapLine, locStart, vecDirection, ref vecCollision, ref fDistance);
                        }

                        // A building id is unwrapped to its parent triangle; snapping needs all
                        // three corner locations.
                        var v = (oid as SegmentTriangleId);
                        if (oid is BuildingId)
                            v = (oid as BuildingId).ParentId;
                        if (v != null && v._locPos1 != null && v._locPos2 != null && v._locPos3 != null)
                        {
                            // Distances from the hit point to each corner decide whether corner
                            // snapping applies.
                            float d1 = (vecCollision - v._locPos1.Model).Length;
                            float d2 = (vecCollision - v._locPos2.Model).Length;
                            float d3 = (vecCollision - v._locPos3.Model).Length;

                            #region MostCloseToPoint
                            // The nearest corner replaces the hit point. Example: d1 = 0.3, d2 =
                            // 0.5, d3 = 0.2 picks corner 3, since d1 < d2 leads to comparing d1
                            // with d3.
                            if ((param.SnapPoint != 0 && d1 < param.SnapPoint) || d2 < param.SnapPoint || d3 < param.SnapPoint)
                            {
                                if (d1 < d2)
                                {
                                    if (d1 < d3)
                                        vecCollision = v._locPos1.Model;
                                    else
                                        vecCollision = v._locPos3.Model;
                                }
                                else
                                {
                                    if (d2 < d3)
                                        vecCollision = v._locPos2.Model;
                                    else
                                        vecCollision = v._locPos3.Model;
                                }
                            }
                            #endregion

                            #region MostCloseToLine
                            else if (param.SnapLine != 0)
                            {
                                // Edges 1–2, 2–3 and 3–1 are each tested.
                                Pair<Location>[] listlines = {new Pair<Location>(v._locPos1, v._locPos2),
                                new Pair<Location>(v._locPos2, v._locPos3),
                                new Pair<Location>(v._locPos3, v._locPos1)};
                                List<TaggedObject<float, Vector3>> lhits = new List<TaggedObject<float, Vector3>>();
                                foreach (var o in listlines)
                                {
                                    Vector3 locA = o.value1.Model;
                                    Vector3 locB = o.value2.Model;
                                    Vector3 pointC = vecCollision;
                                    Vector3 ab = locB - locA;
                                    Vector3 ac = pointC - locA;
                                    // ad is the part of ac perpendicular to the edge, so locD = C
                                    // − ad is the foot of the perpendicular on the line through A
                                    // and B, possibly outside the edge itself. Example: A (0,0,0),
                                    // B (10,0,0), C (3,2,0) give ab·ac = 30, |ab|² = 100, ad =
                                    // (0,2,0), locD = (3,0,0) and distance 2.
                                    Vector3 ad = ac - Vector3.Multiply(ab, Vector3.Dot(ac, ab) / ab.LengthSquared);
                                    Vector3 locD = pointC - ad;

                                    float distCD = (locD - vecCollision).Length;
                                    // Only feet closer than SnapLine become candidates; when there
                                    // are several, they are sorted by TaggedObject's ordering and
                                    // the first becomes the hit point.
                                    if (distCD < param.SnapLine)
                                    {
                                        lhits.Add(new TaggedObject<float, Vector3>(distCD, locD));
                                    }
                                }
                                if (lhits.Count > 0)
                                {
                                    if (lhits.Count > 1)
                                        lhits.Sort();
                                    vecCollision = lhits[0].Tag;
                                }
                            }
                            #endregion
                        }



                    }

                    #endregion

                    return oid;
                }
            }
            catch (Exception e)
            {
                // Failures are logged as warnings; the outputs are zeroed and null is returned
                // below.
                LogManager.GetLogger(GetType()).Warn("TestCollision failed", e);
                fDistance = 0;
            }

            vecCollision = Vector3.Zero;
            return null;
        }

        /// <summary>
        /// Calculate a 3D-ray from the current mouse position.
        /// </summary>
        /// <param name="iMouseX"></param>
        /// <param name="iMouseY"></param>
        /// <returns>A 3D-ray on the calculated position.</returns>
        public Ray GetPickRay(int iMouseX, int iMouseY)
        {
            // Builds a Ray from the start location and unit direction computed by the out
            // overload.
            Location locStart;
            Vector3 vecDirection;

            GetPickRay(iMouseX, iMouseY, out locStart, out vecDirection);
            return new Ray(locStart.Model, vecDirection);
        }

        public void GetPickRay(int iMouseX, int iMouseY, out Location locStart, out Vector3 vecDirection)
        {
            // Clamps the pixel to 0 through the viewport size inclusive, e.g. x = −5 becomes 0 and
            // x = 2000 on a 1920-wide viewport becomes 1920.
            if (iMouseX < 0) iMouseX = 0;
            if (iMouseY < 0) iMouseY = 0;
            if (iMouseX > _dxDevice.Viewport.Width) iMouseX = _dxDevice.Viewport.Width;
            if (iMouseY > _dxDevice.Viewport.Height) iMouseY = _dxDevice.Viewport.Height;

            // Calculate near and far crossing point
            Microsoft.Xna.Framework.Vector3 vecNear = new Microsoft.Xna.Framework.Vector3(iMouseX, iMouseY, 0f);
            // Depth 0 and depth 1 are unprojected through the camera's projection, view and world
            // matrices to points on the near and far planes; their normalized difference is the
            // ray direction.
            Microsoft.Xna.Framework.Vector3 vecDir = new Microsoft.Xna.Framework.Vector3(iMouseX, iMouseY, 1.0f);

            vecNear = _dxDevice.Viewport.Unproject(vecNear, _camera.Projection, _camera.View, _camera.World);
            vecDir = _dxDevice.Viewport.Unproject(vecDir, _camera.Projection, _camera.View, _camera.World);

            // Calculate direction vector
            locStart = new Location(SlimToXna.V(vecNear));
            vecDirection = SlimToXna.V(vecDir - vecNear);
            vecDirection.Normalize();
        }

        /// <summary>
        /// Only points inside the view frustum are projected, with an identity world matrix;
        /// outside, both pixels are −1 and false is returned.
        /// </summary>
        public bool GetScreenCoordinates(Location loc, out int iPixelX, out int iPixelY)
        {
            if (_camera.IsPointInViewFrustum(loc.Model))
            {
                Microsoft.Xna.Framework.Vector3 vecScreen = _dxDevice.Viewport.Project(
                    SlimToXna.V(loc.Model),
                    _camera.Projection, _camera.View, Microsoft.Xna.Framework.Matrix.Identity);
                // Math.Round rounds halves to even by default, so 412.5 becomes 412 and 413.5
                // becomes 414.
                iPixelX = (int)System.Math.Round(vecScreen.X);
                iPixelY = (int)System.Math.Round(vecScreen.Y);
                return true;
            }
            iPixelX = iPixelY = -1;
            return false;
        }

        /// <summary>
        /// Parses the '|'-separated text that SerializeIObjectId writes. The first field is the
        /// numeric ObjectIdType; buildings and building triangles need six fields (type, index,
        /// variant, position, URL, segment index), overlays four (type, prototype, name, URL).
        /// Wrong field counts or other types give null, and a non-numeric number field throws
        /// FormatException from Int32.Parse.
        /// </summary>
        internal IObjectId DeserializeIObjectId(string id, string serializationInfo)
        {
            // Preserve Old functionality (when nothing else is given)
            if (String.IsNullOrEmpty(serializationInfo))
            {
                // Empty serialization info yields a building id wrapping an empty triangle on
                // MainURL that carries only the given id.
                return new BuildingId(new SegmentTriangleId(0, 0, null, null, null, ModelUrl.MainURL, null)) { Id = id };
            }
            string[] arr = serializationInfo.Split('|');
            if (arr.Length == 0) return null;

            ObjectIdType type = (ObjectIdType)Int32.Parse(arr[0]);
            ModelUrl url = null;
            switch (type)
            {
                case ObjectIdType.Building:
                case ObjectIdType.BuildingTriangle:
                    if (arr.Length != 6) return null;
                    // Both Building and BuildingTriangle come back as a BuildingId wrapping a
                    // SegmentTriangleId.
                    int pox = Int32.Parse(arr[1]);
                    int x = Int32.Parse(arr[2]);
                    decimal[] arrd;
                    // The position text must split into exactly three decimals, otherwise null is
                    // returned.
                    Tools.GetDecimals(arr[3], out arrd);
                    if (arrd.Length != 3) return null;
                    Location l = new Location(arrd[0], arrd[1], arrd[2]);
                    // The URL text is compared with each known model URL through Equals; with no
                    // match url stays null, and with several matches the last one wins.
                    foreach (var _url in ModelURLs) if (_url.Equals(arr[4])) url = _url;
                    GlobalSegmentIdx xsegmentIdx = new GlobalSegmentIdx(arr[5]);
                    return new BuildingId(new SegmentTriangleId(pox, x, l, null, null, url, xsegmentIdx)) { Id = id };
                case ObjectIdType.Overlay:
                    if (arr.Length != 4)
                        return null;
                    foreach (var _url in ModelURLs) if (_url.Equals(arr[3])) url = _url;
                    // Overlays come back as an OverlayStub holding prototype name, overlay name
                    // and URL, not as a live Overlay.
                    return new OverlayStub(arr[1], arr[2], url);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes the layout DeserializeIObjectId reads: type|index|variant|position|URL|segment
        /// for triangles and buildings, type|prototype|name|URL for overlays; positionOverwrite,
        /// when given, replaces the stored position. Any other id type gives null.
        /// </summary>
        internal string SerializeIObjectId(IObjectId oId, Location positionOverwrite = null)
        {
            if (oId.Type == ObjectIdType.Building)
            {
                // For a building, the type written is that of its parent triangle, which
                // DeserializeIObjectId turns back into a BuildingId anyway.
                BuildingId bi = (BuildingId)oId;
                SegmentTriangleId x = bi.ParentId;
                return ((int)x.Type) + "|" + x.Index + "|" + x.Variant + "|" + (positionOverwrite != null ? positionOverwrite.Geo : x.Position.Geo) + "|" + x.Url.Url +
                    "|" + x.ParentSegmentIndex;
            }
            else if (oId.Type == ObjectIdType.BuildingTriangle)
            {

                SegmentTriangleId x = (SegmentTriangleId)oId;
                return ((int)oId.Type) + "|" + x.Index + "|" + x.Variant + "|" + (positionOverwrite != null ? positionOverwrite.Geo : x.Position.Geo) + "|" + x.Url.Url + "|" + x.ParentSegmentIndex;
            }
            else if (oId.Type == ObjectIdType.Overlay)
            {
                Overlay o = oId as Overlay;

                string serializationInfo;
                // The prototype name has the _static_CCO_Prototype42 text removed before writing;
                // a live Overlay and an OverlayStub produce the same layout.
                if (o != null)
                    serializationInfo = ((int) oId.Type) + "|" + o.Prototype.Name.Replace("_static_CCO_Prototype42", "") + "|" + o.Name + "|" + o.Url.Url;
                else
                {
                    OverlayStub stub = (OverlayStub) oId;
                    serializationInfo = ((int) oId.Type) + "|" + stub.PrototypeName.Replace("_static_CCO_Prototype42", "") + "|" + stub.OverlayName + "|" + stub.Url.Url;
                }
                return serializationInfo;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Dispatches on the id's runtime type: buildings go to the collision manager, stubs to
        /// CcoManager and live overlays are made invisible, all ignoring the two flags; only the
        /// remaining ids pass the flags on.
        /// </summary>
        internal void HideObject(IObjectId oId, bool bHideInCollision, bool bHideInRendering)
        {
            // Im Prinzip sagen wir dem CollisionManager er soll das Objekt ignorieren
            if (oId is BuildingId)
            {
                BlockManager.CollisionManager.HideBuilding(oId as BuildingId);
                return;
            }
            if (oId is OverlayStub)
            {
                CcoManager.HideOverlay(oId as OverlayStub);
                return;
            }

            if (oId is Overlay)
            {
                ((Overlay)oId).Visible = false;
                return;
            }

            // Gilt nur für Objekte
            BlockManager.CollisionManager.HideObject(oId, bHideInCollision, bHideInRendering);

        }

        /// <summary>
        /// Mirrors HideObject branch by branch, so an id is restored through the same route it was
        /// hidden by.
        /// </summary>
        internal void RestoreObject(IObjectId oId)
        {
            if (oId is BuildingId)
            {
                BlockManager.CollisionManager.RestoreBuilding(oId as BuildingId);
                return;
            }
            if (oId is OverlayStub)
            {
                CcoManager.RestoreOverlay(oId as OverlayStub);
                return;
            }

            if (oId is Overlay)
            {
                ((Overlay)oId).Visible = true;
                return;
            }
            // Gilt nur für Objekte
            BlockManager.CollisionManager.RestoreObject(oId);
        }

        /// <summary>
        /// Overlays read their Visible flag, stubs ask CcoManager and buildings ask the collision
        /// manager; any other id reports false.
        /// </summary>
        internal bool IsObjectHidden(IObjectId oId)
        {
            if (oId is Overlay)
            {
                return !((Overlay)oId).Visible;
            }
            if (oId is OverlayStub)
            {
                return CcoManager.IsOverlayHidden(oId as OverlayStub);
            }

            return oId is BuildingId &&
                BlockManager.CollisionManager.IsBuildingHidden((BuildingId)oId);
        }

        /// <summary>
        /// Returns the normal vector for the suspended triangle of the given ID.
        /// </summary>
        /// <param name="id">Segment Triangle ID of parrent</param>
        /// <returns></returns>
        internal Vector3 GetObjectNormal(TriangleIdBase id)
        {
            // The id has to be linked to its parent triangle, otherwise RuntimeException is
            // thrown.
            if (!id.IsParentSet) throw new RuntimeException("SegmentTriangleId ist ungültig");
            return BlockManager.CollisionManager.GetObjectNormal(id);
        }

        internal BuildingId GetBuildingIdentifier(BuildingStringOnVariant id)
        {
            return BlockManager.CollisionManager.GetBuildingIdentifier(id);
        }

        internal BuildingStringOnVariant GetSemanticGroupId(IObjectId iid)
        {
            // A building id is unwrapped to its parent triangle first; anything that is not a
            // SegmentTriangleId, or one without its parent set, throws.
            if (iid is BuildingId) iid = ((BuildingId)iid).ParentId;

            if (!(iid is SegmentTriangleId))
                throw new RuntimeException("Can only get semantic from SegmentTriangle");

            SegmentTriangleId id = (SegmentTriangleId)iid;

            if (!id.IsParentSet) throw new RuntimeException("SegmentTriangleId ist ungültig");
            return BlockManager.CollisionManager.GetSemanticGroupId(id);
        }

        #region Some overlay methods
        internal void AddOverlay(CompactCityModelFile file)
        {
            // The name is cut to the bare file name with a .zco extension, e.g. sub\park.cco
            // becomes park.zco, and this rename happens even when a 3.x model then throws.
            file.name = Path.GetFileNameWithoutExtension(file.name) + ".zco";

            if (IsCcf3)
            {
                throw new NotImplementedException("CCF3");
            }
            // Added to the 2.x overlay list only when the list does not already contain it.
            if (!m_CompactModel_2.FileList.CompactOverlayFiles.Contains(file))
                m_CompactModel_2.FileList.CompactOverlayFiles.Add(file);
        }

        /// <summary>
        /// This and the following overlay helpers change only the in-memory 2.x overlay list; 3.x
        /// models throw NotImplementedException.
        /// </summary>
        [Obsolete]
        internal void RemoveOverlay(CompactCityModelFile file)
        {
            if (IsCcf3)
            {
                throw new NotImplementedException("CCF3");
            }
            m_CompactModel_2.FileList.CompactOverlayFiles.Remove(file);
        }

        [Obsolete]
        internal IList<CompactCityModelFile> GetOverlays()
        {
            if (IsCcf3)
            {
                throw new NotImplementedException("CCF3");
            }
            return m_CompactModel_2.FileList.CompactOverlayFiles;
        }

        [Obsolete]
        internal void ClearOverlays()
        {
            if (IsCcf3)
            {
                throw new NotImplementedException("CCF3");
            }
            m_CompactModel_2.FileList.CompactOverlayFiles.Clear();
        }

        /// <summary>
        /// Nimmt den CCM-Header und schreibt ihn zurück in die Platte.
        /// </summary>
        [Obsolete]
        internal void SaveModel()
        {
            // 2.x only: writes the in-memory header back to the model folder as UTF-8, hashes the
            // written file with MD5, stores the hash in the feature file named at load time and
            // rewrites that file through XmlAuthenticater.
            if (IsCcf3)
            {
                throw new NotImplementedException("CCF3");
            }
            string strFile = Path.Combine(_strModelPath, CcmFilename);

            var xmlSer = CompactCityModel_2.GetSerializer();

            //create the fstream object
            XmlTextWriter ccmFile = new XmlTextWriter(strFile, System.Text.Encoding.UTF8);

            // The writer is closed before hashing, so the hash is computed over the finished file.
            xmlSer.Serialize(ccmFile, m_CompactModel_2);
            ccmFile.Close();

            string strCcmHash;
            using (Stream sCcm = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                // BitConverter renders the hash as hyphen-separated hex pairs, e.g. bytes 0x9F
                // 0x2A give 9F-2A.
                strCcmHash = BitConverter.ToString(md5.ComputeHash(sCcm));
            }

            // Load CCF Header
            string strCcfFile = Path.Combine(_strModelPath, "..") + "\\" + _strCcfFilename;
            CompactCityFeature compactCFeature;

            // The feature file lies in the parent of the model folder, under the file name Load
            // recorded.
            using (Stream sCcf = new FileStream(strCcfFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                compactCFeature = (CompactCityFeature)CompactCityFeature.GetSerializer().Deserialize(sCcf);
            }
            compactCFeature.CCMHash = strCcmHash;

            var authenticater = new XmlAuthenticater("<XML_AUTHENTICATION_KEY>");
            // FileMode.Create truncates the feature file before the authenticated header is
            // written.
            using (Stream sCcf = new FileStream(strCcfFile, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                authenticater.SaveAndAuthenticate(sCcf, compactCFeature);
            }
        }
        #endregion


        public Boolean IsCcf3
        {
            get { return _compactModel3 != null; }
        }

        #region DistributedCCF

        public string UUID
        {
            get { return _compactModel.UUID; }
        }

        /// <summary>
        /// Liefert <see langword="true"/>, wenn es sich um eine DistributedCCF handelt und <see langword="false"/> wenn es ein normale CCF ist.
        /// </summary>
        public bool IsDistributedCCF
        {
            // MainURL always has an entry, so more than one entry means at least one further URL.
            get { return _dicDCCMs.Count > 1; }
        }

        /// <summary>
        /// Includes MainURL; DeserializeIObjectId matches serialized URL text against these keys.
        /// </summary>
        public IEnumerable<ModelUrl> ModelURLs
        {
            get { return _dicDCCMs.Keys; }
        }

        public IGeometry ModelBoundary
        {
            get { return BlockManager._ModelBoundary; }
        }
        public IGeometry ModelBoundaryHole
        {
            get { return BlockManager._ModelBoundaryHole; }
        }
        #endregion

        #region Rendering options

        // ===================================== Rendering Options Section ======================================
        // Toggle <b>internal</b> rendering options: Object textures, object materials, overlay materials

        /// <summary>
        /// Whether the segment data buffer has any object textures loaded.
        /// </summary>
        public bool HasObjectTextures { get; private set; }

        /// <summary>
        /// Whether the segment data buffer has any object materials loaded.
        /// </summary>
        public bool HasObjectMaterials { get; private set; }

        /// <summary>
        /// Whether the overaly data buffer has any overlay materials loaded.
        /// </summary>
        public bool HasOverlayMaterials
        {
            get
            {
                return OverlayManager.HasOverlayMaterials;
            }
        }

        /// <summary>
        /// Whether the tile data buffer has any terrain textures loaded.
        /// </summary>
        public bool HasTerrainTextures
        {
            get
            {
                // A 2.x model never reports terrain textures, although TerrainTextureVariantCount
                // returns 1 for it.
                return IsCcf3 && TerrainTextureVariantCount > 0;
            }
        }

        

        /// <summary>
        /// Whether the overlay data buffer has any overlay textures loaded.
        /// </summary>
        public bool HasOverlayTextures
        {
            get
            {
                return OverlayManager.HasOverlayTextures;
            }
        }

        /// <summary>
        /// Whether any textures are loaded at all.
        /// </summary>
        public bool HasTextures { get { return HasObjectTextures || HasTerrainTextures || HasOverlayTextures; } }

        /// <summary>
        /// Whether any materials are loaded at all.
        /// </summary>
        public bool HasMaterials { get { return HasObjectMaterials || HasOverlayMaterials; } }

        /// <summary>
        /// Set to true or false to enable or disable the rendering of any textures for any loaded buildings.
        /// This does not affect overlays!
        /// </summary>
        public bool ShowModelTextures
        {
            get { return ModelRenderer.RenderModelTextures; }
            set { ModelRenderer.RenderModelTextures = value; }
        }

        /// <summary>
        /// Set to true or false to enable or disable the rendering of materials for any loaded buildings.
        /// This does not affect overlays!
        /// </summary>
        public bool ShowModelMaterials
        {
            get { return ModelRenderer.RenderModelMaterials; }
            set { ModelRenderer.RenderModelMaterials = value; }
        }

        /// <summary>
        /// Set to true or false to enable or disable the rendering of any textures for any loaded overlays.
        /// This does not affect models!
        /// </summary>
        public bool ShowOverlayTextures
        {
            get { return OverlayManager.RenderOverlayTextures; }
            set { OverlayManager.RenderOverlayTextures = value; }
        }

        /// <summary>
        /// Set to true or false to enable or disable the rendering of materials for any loaded overlays.
        /// This does not affect models!
        /// </summary>
        public bool ShowOverlayMaterials
        {
            get { return OverlayManager.RenderOverlayMaterials; }
            set { OverlayManager.RenderOverlayMaterials = value; }
        }
        #endregion

        // ===================================== Setting Properties ======================================

        /// <summary>
        /// Whether semantic data should be requested while loading the model.
        /// </summary>
        internal bool RequestSemanticOnLoad
        {
            get
            {
                // True when the fetch context asks to jump to or highlight an id, or when a 3.x
                // header requests semantic data itself.
                return !String.IsNullOrEmpty(_Context.JumptoId) || !String.IsNullOrEmpty(_Context.HighlightId)
                    || (_compactModel3 != null && _compactModel3.RequestSemanticOnLoad);
            }
        }

        internal ObjectType[] ObjectTypes { get; set; }

        internal VariantType[] VariantTypes { get; set; }
        
        public int SRID
        {
            get; internal set;
        }



        #region Interface: ICityModel
        public float BlockSize
        {
            // Read from BlockManager, while BlockDimension is read from the header.
            get { return BlockManager.BlockDimension; }
        }

        public decimal AreaKM2
        {
            // Number of blocks in BlockManager times the block area in square kilometres; e.g. 12
            // blocks of 500 m give 12 × 0.5 × 0.5 = 3.
            get { return Convert.ToDecimal(BlockManager.Blocks.Count) * (BlockDimension / 1000m) * (BlockDimension / 1000m); }
        }

        public float MaxLoadedDistance
        {
            get
            {
                // Takes the largest CameraDistance among the visible rasters and returns its
                // square root, e.g. 2500 gives 50; with no visible rasters the result is 0.
                float d = 0.0f;
                foreach (AbstractRaster abstractRaster in BlockManager.ModelLoader.VisibleRaster)
                {
                    d = Math.Max(d, abstractRaster.CameraDistance);
                }
                d = (float)Math.Sqrt(d);
                return d;
            }
        }

        #endregion


        /// <summary>
        /// Calculates a bounding area for all loaded blocks.
        /// </summary>
        /// <param name="minX"></param>
        /// <param name="minY"></param>
        /// <param name="maxX"></param>
        /// <param name="maxY"></param>
        public void GetVisibleBoundingBox(out double minX, out double minY, out double maxX, out double maxY)
        {
            // With visible rasters, the X/Y extent of the union of their geometry boxes; without
            // any, the extent of the camera frustum's corners. Both are given in geo coordinates.
            IList<AbstractRaster> abstractRasters = BlockManager.ModelLoader.VisibleRaster;
            if (abstractRasters.Count == 0)
            {
                Microsoft.Xna.Framework.Vector3[] corners = _runtime.Camera.BoundingFrustum.GetCorners();
                // v1 collects the per-axis maximum and v2 the minimum over the frustum corners,
                // starting from opposite extremes; after conversion to geo coordinates, min and
                // max are taken again per axis.
                Microsoft.Xna.Framework.Vector3 v1 = new Microsoft.Xna.Framework.Vector3(float.MinValue);
                Microsoft.Xna.Framework.Vector3 v2 = new Microsoft.Xna.Framework.Vector3(float.MaxValue);
                foreach (Microsoft.Xna.Framework.Vector3 corner in corners)
                {
                    v1 = Microsoft.Xna.Framework.Vector3.Max(v1, corner);
                    v2 = Microsoft.Xna.Framework.Vector3.Min(v2, corner);
                }
                Location loc1 = new Location(SlimToXna.V(v1));
                Location loc2 = new Location(SlimToXna.V(v2));
                minX = (double)Math.Min(loc1.Geo.X, loc2.Geo.X);
                minY = (double)Math.Min(loc1.Geo.Y, loc2.Geo.Y);
                maxX = (double)Math.Max(loc1.Geo.X, loc2.Geo.X);
                maxY = (double)Math.Max(loc1.Geo.Y, loc2.Geo.Y);
                return;
            }
            else
            {
                BoundingBox3D bbox = BoundingBox3D.Empty;
                foreach (AbstractRaster abstractRaster in abstractRasters)
                {
                    // The first raster's box seeds the union, and the following ones are merged
                    // into it.
                    if (bbox.IsEmpty())
                    {
                        bbox = abstractRaster.GeometryBox;
                    }
                    else
                    {
                        bbox = BoundingBox3D.Union(bbox, abstractRaster.GeometryBox);
                    }
                }
                // The corner names of the box are used as they come; for X, min and max are taken
                // as the smaller and larger of the two corners.
                minX = (double)Math.Min(bbox.RightUpperBack.Geo.X, bbox.LeftLowerFront.Geo.X);
                maxX = (double)Math.Max(bbox.RightUpperBack.Geo.X, bbox.LeftLowerFront.Geo.X);
                // Y is taken directly from the corners, LeftLowerFront for the minimum and
                // RightUpperBack for the maximum.
                minY = (double)bbox.LeftLowerFront.Geo.Y;
                maxY = (double)bbox.RightUpperBack.Geo.Y;
            }
        }

        internal void LoadPanoramaAndPointcloud()
        {
            // Loads point clouds and panoramas on one background thread, each only when the
            // service permissions include it; with neither permission no thread starts. Point
            // clouds load before panoramas, and an exception in either is logged, shown in a
            // dialog and passed to LastChanceExceptionHandler, which ends that thread's remaining
            // work.
            bool bLoadPointcloud = ServiceManager.Permissions.Contains(ModelPermission.EnableColoredPointcloud);
            bool bLoadPanorama = ServiceManager.Permissions.Contains(ModelPermission.EnablePanorama);
            if (bLoadPanorama | bLoadPointcloud)
            {
                Thread worker = new Thread(() =>
                {
                    try
                    {
                        if (bLoadPointcloud)
                        {
                            PointCloudManager.LoadPointCloud();
                        }
                        if (bLoadPanorama)
                        {
                            PanoramaManager.LoadPanoramas();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                        TemplateMessageBox.ShowDialog(null, "Exception in " + Thread.CurrentThread.Name, ex, true); LastChanceExceptionHandler.ProcessException(ex);
                    }
                });
                // The thread name carries the calling thread's managed id; IsBackground means the
                // thread does not keep the process alive.
                worker.Name = "LoadPanoramaPointcloud (" + Thread.CurrentThread.ManagedThreadId + ")";
                worker.IsBackground = true;
                worker.Start();
            }
        }

        /// <summary>
        /// Recursively stamps the variant index onto the object type and all its subtypes and links
        /// each one to its parent; a top-level type gets null as parent.
        /// </summary>
        private void InitializeObjType(VariantType vt, ObjType ot, ObjType otParent)
        {

            ot.variant = vt.index;
            ot.parent = otParent;

            if (ot.SubTypes != null)
            {
                foreach (ObjType x in ot.SubTypes)
                {
                    InitializeObjType(vt, x, ot);
                }
            }
        }

        // ===================================== Model Rendering Section ======================================

        internal void SetTypeRenderingFilter(int iVariant, string strGroup, bool bEnabled)
        {
            ModelRenderer.SetTypeRenderingFilter(iVariant, strGroup, bEnabled);
        }

        internal bool IsTypeRenderingFilterSet(int iVariant, string strGroup)
        {
            // A disabled variant always reports its filter as unset, whatever the renderer holds.
            if(!IsVariantEnabled(iVariant)) return false;
            return ModelRenderer.IsTypeRenderingFilterSet(iVariant, strGroup);
        }

        internal void SetTypeRenderingFilter(int iVariant, string strGroup, string strSubGroup, bool bEnabled)
        {

            ModelRenderer.SetTypeRenderingFilter(iVariant, strGroup, strSubGroup, bEnabled);
        }

        internal bool IsTypeRenderingFilterSet(int iVariant, string strGroup, string strSubGroup)
        {
            if(!IsVariantEnabled(iVariant)) return false;
            return ModelRenderer.IsTypeRenderingFilterSet(iVariant, strGroup, strSubGroup);
        }

        internal void SetTypeRenderingFilter(ObjectTypeFilter newType, int iVariant)
        {
            // String-index filters must go through the group and subgroup overloads; this overload
            // throws for them.
            if (newType.IsStringIndex)
            {
                throw new Exception("Set INTERPRET_STRINGINDEX filter via other method overloads");
            }
            ModelRenderer.SetTypeRenderingFilter(newType, iVariant);
        }

        public bool RenderTerrain 
        {
            get
            {
                return ModelRenderer.RenderTerrain;
            }
            set
            {
                // The loader's geometry loop is signalled only when terrain is switched on while
                // both terrain and houses were off; e.g. houses off with terrain going from off to
                // on signals, while the same change with houses on does not.
                bool signalWorkLoad = value && !ModelRenderer.RenderTerrain && !ModelRenderer.RenderSegments;
                ModelRenderer.RenderTerrain = value;
                if (signalWorkLoad)
                    BlockManager.ModelLoader.SignalWorkLoadGeometryLoop(true, false);
            }
        }
        public bool RenderHouses
        {
            get
            {
                return ModelRenderer.RenderSegments;
            }
            set
            {
                // Same rule as RenderTerrain: only the first of the two layers to be switched on
                // signals the loader.
                bool signalWorkLoad = value && !ModelRenderer.RenderTerrain && !ModelRenderer.RenderSegments;
                ModelRenderer.RenderSegments = value;
                if (signalWorkLoad)
                    BlockManager.ModelLoader.SignalWorkLoadGeometryLoop(true, false);
            }
        }

        internal ObjectTypeFilter GetTypeRenderingFilter(int iVariant)
        {
            return ModelRenderer.GetTypeRenderingFilter(iVariant);
        }


        #region Geometry/Texture variants
        public Boolean IsAnyVariantEnabled
        {
            get
            {
                // CCF2 support
                if (!IsCcf3 ) return true;
                // For 3.x, true as soon as one variant flag is set.
                foreach(bool variant in EnabledVariants){
                    if (variant == true) return true;
                }
                return false;
            }
        }
        public int GeometryVariantCount
        {
            get
            {
                // A 2.x model counts as one geometry variant.
                if (!IsCcf3)
                    return 1;
                return _compactModel3.GeometryVariants.Count;
            }
        }

        /// <summary>
        /// Whether COMMON is empty (has ObjectTypesBits=0) or does not exist.
        /// </summary>
        public Boolean GeometryVariantCommonIsEmpty { get; private set; }

        public int TerrainTextureVariantCount
        {
            get
            {
                // A 2.x model reports one terrain variant, while HasTerrainTextures stays false
                // for it.
                if (!IsCcf3)
                    return 1;
                return _compactModel3.TerrainTextureVariants.Count;
            }
        }

        internal bool[] EnabledVariants { get; private set; }
        public int SelectedTerrainTextureVariant { get; private set; }

        /// <summary>
        /// 2.x has no variant definitions, so it reports all object type bits.
        /// </summary>
        internal ObjectType GetGeometryVariantType(int iVariant)
        {
            if (IsCcf3)
                return _compactModel3.GeometryVariants[iVariant].UsedObjectTypesEnum;
            return new ObjectType(ObjectTypeBits.ALL);
        }
        public bool IsVariantEnabled(int iVariant)
        {
            // The index goes straight into the array, so a value outside it throws
            // IndexOutOfRangeException.
            return EnabledVariants[iVariant];
        }
        public void EnableGeometryVariant(int iVariant, bool bEnable)
        {
            // The raster is reprocessed only on an actual change; enabling an already enabled
            // variant does nothing more.
            bool oldVariant = EnabledVariants[iVariant];
            EnabledVariants[iVariant] = bEnable;
            if(oldVariant!=bEnable)
                BlockManager.ProcessRaster(true);
        }

        public void SelectTerrainTextureVariant(int iTerrainTextureVariant)
        {
            // oldVariant is true when the index is already selected. Values up to and including
            // TerrainTextureVariantCount are taken, e.g. with 2 variants 2 is accepted and 3
            // ignored, and the raster is reprocessed only when the selection changes.
            bool oldVariant = SelectedTerrainTextureVariant==iTerrainTextureVariant;
            if (iTerrainTextureVariant <= TerrainTextureVariantCount)
            {
                SelectedTerrainTextureVariant = iTerrainTextureVariant;
                if (!oldVariant)
                    BlockManager.ProcessRaster(true);
            }
        }

        public string GetGeometryVariantName(int iVariant)
        {
            // A 2.x model answers with the fixed name CCF2 for every index.
            if (!IsCcf3)
                return "CCF2";

            // −1 asks for the first variant's name, or null when there are none; any other index
            // at or past the list end also gives null.
            if (iVariant == -1)
            {
                if(_compactModel3.GeometryVariants == null || _compactModel3.GeometryVariants.Count==0)
                    return null;
                return _compactModel3.GeometryVariants[0].Name;    
            }

            if (_compactModel3.GeometryVariants == null || iVariant >= _compactModel3.GeometryVariants.Count)
                return null;
            return _compactModel3.GeometryVariants[iVariant].Name;
        }
        public string GetTerrainTextureVariantName(int iVariant)
        {
            if(!IsCcf3)
                return "CCF2";
            // The index goes straight into the terrain list, with no range check.
            return _compactModel3.TerrainTextureVariants[iVariant].Name;
        }


        /// <summary>
        /// Returns a ObjectType Instance, retrieved from the defined ObjectTypesBits Value in the CCM file. 
        /// </summary>
        /// <param name="iVariant">Index of the geometry variant.</param>
        /// <returns>The object types used by the variant, or an empty set.</returns>
        public ObjectType GetVariantObjectTypes(int iVariant)
        {
            // Indexes past the list end and 2.x models give an empty type set (bits 0), whereas
            // GetGeometryVariantType gives all bits for 2.x.
            if (IsCcf3 && iVariant < _compactModel3.GeometryVariants.Count)
                return _compactModel3.GeometryVariants[iVariant].UsedObjectTypesEnum;
            else
                return new ObjectType((ObjectTypeBits)0);
        }

        /// <summary>
        /// Returns the variant name of the given object id variant value.
        /// </summary>
        /// <param name="oId"></param>
        /// <returns></returns>
        public string GetVariantNameFromObjectId(IObjectId oId)
        {
            // Only overlays and buildings carry a variant here; a building uses its parent
            // triangle's variant, and other id types give null.
            switch(oId.Type){
                case ObjectIdType.Overlay:
                    Overlay o = (Overlay) oId;
                    return GetGeometryVariantName(o.Variant);
                case ObjectIdType.Building:
                    BuildingId b = (BuildingId) oId;
                    return GetGeometryVariantName(b.ParentId.Variant);
                default:
                    return null;
            }
        }

        #endregion


        
        #region Loader Callbacks for Geometry and Collision

        // =================================================================================================
        // ======================== Callbacks for geometry and collision managment =========================
        // =================================================================================================

        /// <summary>
        /// Registers a callback method that is called as soon as the block is loaded (geometry) as well as after collision was loaded.
        /// </summary>
        /// <param name="locXyCoordinates">Location for which the callback should be called</param>
        /// <param name="callback">Callback-Method that should be called once block was loaded</param>
        public void RegisterGeometryLoadedCallback(Location locXyCoordinates, FuncIn<object, BlockIdx, object> callback, object tag)
        {
            // Looks up the block at the position under a lock on BlocksLoaded. When its geometry
            // and collision are both loaded, the callback runs at once on the calling thread;
            // otherwise it is queued with its tag on the loader's BlockReady list for that block.
            BlockIdx _iIdx = BlockManager.GetBlockIdx(locXyCoordinates.Model);
            BlockGeometry bg;
            lock (BlockManager.BlocksLoaded)
                BlockManager.BlocksLoaded.TryGetValue(_iIdx, out bg);
            // Geometry is loaded at this position -> Execute callback immediately
            if (bg != null && bg.CollisionLoaded)
            {
                callback(this, _iIdx, tag);
            }
            else
            {
                // Not loaded, create index for block
                BlockManager.ModelLoader.BlockReady.RegisterCallbackWithTag(_iIdx, callback, tag);
            }
        }


        /// <summary>
        /// Runs at once as soon as the block's geometry is present, without checking collision;
        /// when queued, the callback and a clone of the location travel together as the tag.
        /// </summary>
        public void RegisterGeometryLoadedCallback(Location locXyCoordinates, FuncIn<Location> callback)
        {
            BlockIdx _iIdx = BlockManager.GetBlockIdx(locXyCoordinates.Model);
            BlockGeometry bg;
            lock (BlockManager.BlocksLoaded)
                BlockManager.BlocksLoaded.TryGetValue(_iIdx, out bg);
            // Geometry is loaded at this position -> Execute callback immediately
            if (bg != null)
            {
                callback(locXyCoordinates);
            }
            else
            {
                // Not loaded, create index for block
                BlockManager.ModelLoader.BlockReady.RegisterCallbackWithTag(_iIdx,
                    delegate(object sender, BlockIdx value1, object tag)
                    {
                        // Unpacks the Pair stored as tag and calls the original callback with the
                        // stored location.
                        Pair<FuncIn<Location>, Location> v = (Pair<FuncIn<Location>, Location>)tag;
                        v.value1(v.value2);
                    }, new Pair<FuncIn<Location>, Location>(callback, locXyCoordinates.Clone()));
            }
        }

        public void RegisterCollisionLoadframeCallbacks(
            EventHandler<EventArgs<BlockIdx>> onBeginCallingCollisionLoadedCallbacks,
            EventHandler<EventArgs<BlockIdx>> onEndCallingCollisionLoadedCallbacks)
        {
            // Null handlers are skipped; given ones are added to the CollisionReady events, with
            // no matching removal in this class.
            if (onBeginCallingCollisionLoadedCallbacks != null)
                BlockManager.ModelLoader.CollisionReady.BeginCallingCallbacks += onBeginCallingCollisionLoadedCallbacks;
            if (onEndCallingCollisionLoadedCallbacks != null)
                BlockManager.ModelLoader.CollisionReady.EndCallingCallbacks += onEndCallingCollisionLoadedCallbacks;
        }

        /// <summary>
        /// Same test as RegisterGeometryLoadedCallback, but when the block is not ready it is
        /// queued on CollisionReady instead of BlockReady.
        /// </summary>
        public void RegisterCollisionLoadedCallback(Location locXyCoordinates, FuncIn<object, BlockIdx, object> callback, object tag)
        {
            BlockIdx _iIdx = BlockManager.GetBlockIdx(locXyCoordinates.Model);
            BlockGeometry bg;
            lock (BlockManager.BlocksLoaded)
                BlockManager.BlocksLoaded.TryGetValue(_iIdx, out bg);
            // Geometry is loaded at this position -> Execute callback immediately
            if (bg != null && bg.CollisionLoaded)
            {
                callback(this, _iIdx, tag);
            }
            else
            {
                // Not loaded, create index for block
                BlockManager.ModelLoader.CollisionReady.RegisterCallbackWithTag(_iIdx, callback, tag);
            }
        }

        /// <summary>
        /// Location-only form that runs at once only when collision is loaded, and otherwise queues
        /// on CollisionReady with the callback and a clone of the location as tag.
        /// </summary>
        public void RegisterCollisionLoadedCallback(Location locXyCoordinates, FuncIn<Location> callback)
        {
            BlockIdx _iIdx = BlockManager.GetBlockIdx(locXyCoordinates.Model);
            BlockGeometry bg;
            lock (BlockManager.BlocksLoaded)
                BlockManager.BlocksLoaded.TryGetValue(_iIdx, out bg);
            // Geometry is loaded at this position -> Execute callback immediately
            if (bg != null && bg.CollisionLoaded)
            {
                callback(locXyCoordinates);
            }
            else
            {
                // Not loaded, create index for block
                BlockManager.ModelLoader.CollisionReady.RegisterCallbackWithTag(_iIdx,
                    delegate(object sender, BlockIdx value1, object tag)
                    {
                        Pair<FuncIn<Location>, Location> v = (Pair<FuncIn<Location>, Location>)tag;
                        v.value1(v.value2);
                    }, new Pair<FuncIn<Location>, Location>(callback, locXyCoordinates.Clone()));
            }
        }
        #endregion

    }
}
