/*
 * Loads a city model and streams its files. The model consists of a CCF descriptor, a main CCM and
 * per-block geometry, raster, tile, segment, overlay, semantic and point-cloud files.
 * LoadModelHeader starts a thread that runs SetCurrentModel, which normalizes the URL, reads the
 * model from a local folder or over the network, checks the CCM hashes and fills the missing-file
 * dictionaries and the cache database. StreamingQueue downloads the files, and its completion and
 * failure callbacks update the missing sets, record files with CacheManager and raise FileReady or
 * FileFailed. A background priority thread keeps ranking missing files by camera distance and
 * refilling the queue. The shared dictionaries _dicMissingFiles and _dicMissingCcos are locked in
 * that order.
 */
namespace MelnoNo.BasicRuntime.Streaming
{
    #region Using Directives

    using MelnoNo.BasicRuntime.Cache;
    using MelnoNo.BasicRuntime.Exceptions;
    using MelnoNo.BasicRuntime.Geometry;
    using MelnoNo.BasicRuntime.Loader;
    using MelnoNo.BasicRuntime.PointCloud;
    using log4net;
    using SevenZip;
    using Shared;
    using Shared.Assembly;
    using Shared.Auth;
    using Shared.Auth.Exceptions;
    using Shared.Auth.XML;
    using Shared.CCF3;
    using Shared.Classes;
    using Shared.FeedbackClient;
    using Shared.Interfaces;
    using Shared.ProxyClient.XML;
    using XML = Shared.XML;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    #endregion

    /// <summary>
    /// Serves as IPathProvider through CurrentModelPath and RootModelPath, both of which resolve
    /// against the unzip folder that _Queue keeps for each model source.
    /// </summary>
    public class StreamingManager : IPathProvider
    {
        #region Properties

        private static readonly ILog log = LogManager.GetLogger(typeof(StreamingManager));
        /// <summary>
        /// The counter is static, so every instance shares it and nothing here resets it. Once it
        /// exceeds 2 in DownloadFailedCallback, segmentation is switched off in the saved proxy
        /// settings and the queue is told about the change.
        /// </summary>
        private static int _occuredUnzipErrors;
        private readonly CacheManager _cacheManager;
        private readonly ICamera _camera;
        /// <summary>
        /// AddMissingFile sets this whenever a file becomes missing, and CalculatePriority clears
        /// it when it raises DownloadingFinished. The event therefore fires once per batch of
        /// additions, not on every idle pass of the priority loop.
        /// </summary>
        private bool _bCallDownloadFinished;
        /// <summary>
        /// Holds the heap keys whose CCM ProcessCcmHeapReady has processed. Together with
        /// _dicRequestedCcmHeaps it keeps CheckDownloadCCMHeap from requesting the same heap twice.
        /// All three heap dictionaries are guarded by locking _dicAvailableCcmHeaps.
        /// </summary>
        private Dictionary<CCMKey, object> _dicLoadedCcmHeaps;
        /// <summary>
        /// Maps every heap that the loaded CCMs announce to its expected hash; the local and
        /// streaming processing methods fill it. They use Dictionary.Add, so a heap key announced
        /// twice throws.
        /// </summary>
        private Dictionary<CCMKey, string> _dicAvailableCcmHeaps;
        /// <summary>
        /// Holds the heaps handed to RequestCcmHeap that are not yet processed; ProcessCcmHeapReady
        /// moves each key from here to _dicLoadedCcmHeaps.
        /// </summary>
        private Dictionary<CCMKey, object> _dicRequestedCcmHeaps;
        /// <summary>
        /// The per-user application data folder with a trailing backslash. Only ProcessCCM uses it,
        /// to delete a stale model.ccm below ModelCache.
        /// </summary>
        private readonly string _strExecutionPath;
        /// <summary>
        /// The main CCM of the current model, set by SetModelMember. ModelUuid() and the Blocks*
        /// properties read and write through it, so they fail until a model header has been loaded.
        /// </summary>
        private ICompactCityModel _Ccm;
        /// <summary>
        /// Listeners are keyed by file type, so each subscribes only to the kinds of file it
        /// consumes. InvokeFileReady fires it with the description, the absolute path and the
        /// requested name.
        /// </summary>
        internal KeyEventHandler<CCFFileType, Triple<CcfFileDescription, string, string>> FileReady;
        /// <summary>
        /// Segments and tiles along each block side, taken from the main CCM. GetDistances loops
        /// over each count squared per block, and ProcessDCCM rejects sub-models whose counts
        /// differ. A value of zero turns the matching loop off.
        /// </summary>
        private int SegmentsPerBlock;
        private int TilesPerBlock;
        public SemanticProgressDelegate SemanticProgress;
        /// <summary>
        /// Set when a download ends with status Timeout. CalculatePriority consumes it at most once
        /// every 15 seconds and then lowers the slot count.
        /// </summary>
        private bool _bTimeoutOccurred;
        /// <summary>
        /// The current block rectangle of interest; copies and reads go through
        /// _objRectOfInterestLocker. SetCurrentModel resets it to all zeros, and SetRectOfInterest
        /// skips heap lookup until none of its bounds is zero.
        /// </summary>
        private RectangleBlockGrid _rectROI;
        /// <summary>
        /// The rectangle that GetCachedFiles last served, so that a differential call returns only
        /// blocks that have come into view since.
        /// </summary>
        private RectangleBlockGrid _rectROILast;
        private RectangleSquare _rectROICPC;
        /// <summary>
        /// The total size of all streamed entries and, together with _lTransferedDataAmount, the
        /// base for Progress. ProcessCCM subtracts entries that the cache already holds.
        /// </summary>
        private long _lCompleteModelSize;
        /// <summary>
        /// The background copier thread and its work queue. They write one downloaded file's
        /// content to every other entry with the same hash. DownloadCompletedCallback creates the
        /// queue on first use, and the queue object also serves as its own lock.
        /// </summary>
        private Thread _threadFileCopier;
        private Queue<CopyFiles> _queueFilesToCopy;
        /// <summary>
        /// The stop request and sleep indicator of the priority thread. ClosePriorityCalcThread
        /// aborts the thread only while it sleeps; otherwise it waits for the loop to see the abort
        /// flag.
        /// </summary>
        private bool _bPriorityCalcThreadAbort;
        private bool _bPriorityCalcThreadSleeping;
        private Thread _threadPriorityCalc;
        /// <summary>
        /// The download queue. It is built in the constructor with this instance as its path
        /// provider, and Dispose stops, disposes and nulls it.
        /// </summary>
        internal StreamingQueue _Queue;
        /// <summary>
        /// CopyDuplicateFiles checks this between files and returns when it is set.
        /// ClearAllDownloads sets it and StartStreaming clears it.
        /// </summary>
        private bool _bStopFileCopying;
        private long _lTransferedDataAmount;
        /// <summary>
        /// zuVielgeladen counts completions after which the missing sets did not shrink; it is only
        /// incremented, alongside a debug log entry.
        /// </summary>
        private int zuVielgeladen;
        /// <summary>
        /// The add and remove accessors forward to _Queue, so subscriptions live on the queue
        /// object and need it to exist.
        /// </summary>
        internal event EventHandler DownloadingStarted
        {
            add { _Queue.DownloadingStarted += value; }
            remove { _Queue.DownloadingStarted -= value; }
        }

        internal event EventHandler DownloadingFinished
        {
            add { _Queue.DownloadingFinished += value; }
            remove { _Queue.DownloadingFinished -= value; }
        }

        /// <summary>
        /// Raised by DownloadFailedCallback when a download fails with HTTP 401.
        /// </summary>
        internal event EventHandler AuthenticationFailed;

        /// <summary>
        /// Raised by DownloadFailedCallback when a download fails with HTTP 407.
        /// </summary>
        internal event EventHandler ProxyRequired;

        /// <summary>
        /// Raised through InvokeFileFailed for failed semantic, quality and unknown downloads, and
        /// for requested local files that do not exist.
        /// </summary>
        internal event FileFailedHandler FileFailed;

        /// <summary>
        /// Raised by FetchCcfCcm once SetCurrentModel succeeds, unless StopLoadModelHeader has
        /// cleared the fetch thread in the meantime.
        /// </summary>
        internal event ModelHeaderFetchedDelegate ModelHeaderFetched;

        /// <summary>
        /// Raised with the context and the exception when loading fails. StopLoadModelHeader raises
        /// it with two nulls when it cancels a fetch.
        /// </summary>
        internal event ModelHeaderFetchFailedDelegate ModelHeaderFetchFailed;

        public delegate void CacheOperationFinishedHandler();

        public delegate void CacheOperationStartedHandler();

        internal delegate void ErrorOccuredHandler(string strMessage, StreamingException.ErrorStatus status);

        internal delegate void FileFailedHandler(CcfFileDescription descr, string strName, StreamingStatus status, Exception ex);

        internal delegate void FileReadyHandler(CcfFileDescription descr, string strAbsolutePath, string strName);

        internal delegate void ModelHeaderFetchFailedDelegate(FetchModelContext context, Exception ex);

        internal delegate void ModelHeaderFetchedDelegate(FetchModelContext context, string strCcfFile, Pair<string, ICompactCityModel> ccmFile, List<Triple<string, ModelUrl, ICompactCityModel>> ccmFiles, bool bFromCache);

        public delegate void SemanticProgressDelegate(string strFileName, int iPartsCompleted, int iTotalParts);

        /// <summary>
        /// The kinds of model file. GetCcfFileTypeFromName accepts both the zipped and the unzipped
        /// extension of each kind, and tells the two .cct kinds apart by a second extension.
        /// </summary>
        public enum CCFFileType
        {
            CCF,
            CCM,
            CCG,
            CCB,
            CCTSegment,
            CCO,
            CCL,
            CCQ,
            CCTTile,
            Unknown,
            CPC,
            // the names that the download comparer uses for block geometry and block raster files
            CCFBlock = CCG,
            CCFRaster = CCB,
        }

        /// <summary>
        /// Milliseconds the priority thread sleeps between passes. RecalculatePriority interrupts
        /// the sleep so that the next pass starts at once.
        /// </summary>
        private int _recalculationTime = 2000;
        /// <summary>
        /// The lowest priority a visible tile or segment can get. InsertFiles maps the farthest one
        /// to 100 - 60 = 40 and the nearest one to 70.
        /// </summary>
        private int _iMinPriorityInRect = 40;

        /// <summary>
        /// Set by GetCCMImplementation from the CCM version. It chooses between the CCF3 object
        /// model and the older XML model in every later branch.
        /// </summary>
        internal bool IsCCF3 { get; set; }

        /// <summary>
        /// False only for a local file URL whose extension is not .zcf. In that case files are read
        /// in place and nothing is downloaded or copied into the cache.
        /// </summary>
        internal bool StreamingRequired { get; private set; }

        /// <summary>
        /// True when the model URL is a file path. For a .zcf file streaming still happens, but the
        /// CCF and the CCMs are read from disk instead of over HTTP.
        /// </summary>
        private bool OpenFilesLocal { get; set; }

        public IBlockManager BlockManager { get; set; }

        /// <summary>
        /// Adds the point-cloud pass to CalculatePriority. StartCPCStreaming sets it and
        /// ClearAllDownloads clears it.
        /// </summary>
        private bool _bStreamCPC;
        private PointCloudManager _manager;

        /// <summary>
        /// The URL must already have an unzip path registered with _Queue.AddUnzipPath; for the
        /// main source that happens during SetCurrentModel.
        /// </summary>
        public string CurrentModelPath(ModelUrl url)
        {
            return _Queue.UnzipPath(url) + "model\\";
        }

        public string RootModelPath(ModelUrl url)
        {
            return _Queue.UnzipPath(url);
        }

        public int RecalculationTime
        {
            get { return _recalculationTime; }
            set { _recalculationTime = value; }
        }

        public int MinSlotsPerSecond { get; set; }

        public int MaxSlotsPerSecond { get; set; }

        /// <summary>
        /// Gives an integer percentage of the streamed bytes; for example, 250 of 1000 gives 25.
        /// When either amount is still zero it reports 100, so both a model with nothing to stream
        /// and one where nothing has arrived yet read as complete.
        /// </summary>
        public int Progress
        {
            get
            {
                lock (_objProgressLocker)
                {
                    if (_lTransferedDataAmount > 0 && _lCompleteModelSize > 0)
                    { return (int)(100 * _lTransferedDataAmount / _lCompleteModelSize); }
                }

                return 100;
            }
        }

        #region Data members

        /// <summary>
        /// A two-way mapping between model sources and model UUIDs. SetModelMember registers the
        /// main source and ProcessDCCM adds one pair for each accepted sub-model. SetCurrentModel
        /// clears both for every new model.
        /// </summary>
        private readonly Dictionary<ModelUrl, string> _dicUUIDs = new Dictionary<ModelUrl, string>();
        private readonly Dictionary<string, ModelUrl> _dicURLs = new Dictionary<string, ModelUrl>();

        public string ModelUrl { get; private set; }

        /// <summary>
        /// Every loaded model source. InsertFiles and CheckDownloadCCMHeap look up each block once
        /// per source.
        /// </summary>
        public IEnumerable<ModelUrl> URLs
        {
            get { return _dicURLs.Values; }
        }

        public int URLsCount { get { return _dicURLs.Count; } }

        /// <summary>
        /// Maps a content hash to every entry that shares it. After one of them has downloaded,
        /// DownloadCompletedCallback copies the data to the others instead of downloading them
        /// again.
        /// </summary>
        private Dictionary<string, List<IMissingFile>> _dicDuplicateHashes = new Dictionary<string, List<IMissingFile>>();
        /// <summary>
        /// Missing overlay files, keyed by zipped file name alone and stored with their source.
        /// InsertFiles queues them separately from block files and at a fixed priority.
        /// </summary>
        private Dictionary<string, Pair<IMissingFile, ModelUrl>> _dicMissingCcos = new Dictionary<string, Pair<IMissingFile, ModelUrl>>();
        /// <summary>
        /// Missing files, keyed by zipped name and source, such as 3_5.zcg together with its
        /// ModelUrl. The dictionary is also used as a lock, and code that takes both locks takes
        /// this one before _dicMissingCcos.
        /// </summary>
        private Dictionary<Pair<string, ModelUrl>, IMissingFile> _dicMissingFiles = new Dictionary<Pair<string, ModelUrl>, IMissingFile>();
        private readonly object _objRectOfInterestLocker = new object();
        private readonly object _objProgressLocker = new object();

        private string ModelUuid()
        {
            return _Ccm.UUID;
        }

        /// <summary>
        /// The main source resolves through the CCM. Any other source must have been registered by
        /// ProcessDCCM, otherwise an exception is thrown.
        /// </summary>
        private string ModelUuid(ModelUrl url)
        {
            if (url == Shared.CCF3.ModelUrl.MainURL) return ModelUuid();
            string strUuid;
            if (!_dicUUIDs.TryGetValue(url, out strUuid))
            {
                throw new ArgumentNullException("url");
            }
            return strUuid;
        }

        /// <summary>
        /// The block bounds are stored on the loaded CCM itself, so these setters change that
        /// object. The grid's Y axis maps to the model's Z fields.
        /// </summary>
        private int BlocksMaxX
        {
            get { return _Ccm.BlocksMaxX; }
            set { _Ccm.BlocksMaxX = value; }
        }

        private int BlocksMaxY
        {
            get { return _Ccm.BlocksMaxZ; }
            set { _Ccm.BlocksMaxZ = value; }
        }

        private int BlocksMinX
        {
            get { return _Ccm.BlocksMinX; }
            set { _Ccm.BlocksMinX = value; }
        }

        private int BlocksMinY
        {
            get { return _Ccm.BlocksMinZ; }
            set { _Ccm.BlocksMinZ = value; }
        }

        #endregion

        #endregion

        /// <summary>
        /// Subscribes to the queue's completion and failure callbacks before any download can
        /// start. The missing-file dictionaries come from their field initialisers.
        /// </summary>
        internal StreamingManager(ICamera camera, CacheManager cacheManager)
        {
            _camera = camera;
            _Queue = new StreamingQueue(this, camera);
            _strExecutionPath = Application.UserAppDataPath + @"\";
            _cacheManager = cacheManager;
            FileReady = new KeyEventHandler<CCFFileType, Triple<CcfFileDescription, string, string>>();
            _dicAvailableCcmHeaps = new Dictionary<CCMKey, string>();
            _dicLoadedCcmHeaps = new Dictionary<CCMKey, object>();
            _dicRequestedCcmHeaps = new Dictionary<CCMKey, object>();

            _Queue.DownloadCompleted += DownloadCompletedCallback;
            _Queue.DownloadFailed += DownloadFailedCallback;
        }

        /// <summary>
        /// Clears the thread field first, so a FetchCcfCcm that finishes meanwhile sees null and
        /// does not raise ModelHeaderFetched. It waits up to 2 seconds, then aborts the thread and
        /// waits again, and errors from joining or aborting are swallowed.
        /// ModelHeaderFetchFailed(null, null) is raised whenever a fetch thread existed, whether it
        /// finished or was aborted.
        /// </summary>
        internal void StopLoadModelHeader()
        {
            Thread thread = _threadCcfCcmFetcher;
            _threadCcfCcmFetcher = null;
            if (thread != null)
            {
                try
                {
                    if (!thread.Join(2000))
                    {
                        log.Debug("Calling" + thread.Name + ".Abort() in StreamingManager.StopLoadModelHeader()");
                        thread.Abort();
                    }
                    thread.Join();
                }
                catch (Exception) { }
                if (ModelHeaderFetchFailed != null)
                {
                    ModelHeaderFetchFailed(null, null);
                }
            }
        }

        /// <summary>
        /// Stops the fetch thread and the priority thread before clearing and nulling the shared
        /// dictionaries. It then stops and disposes the queue and finally disposes the cache
        /// manager given to the constructor.
        /// </summary>
        internal void Dispose()
        {
            StopLoadModelHeader();
            ClosePriorityCalcThread();

            if (_dicAvailableCcmHeaps != null)
            {
                _dicAvailableCcmHeaps.Clear();
                _dicAvailableCcmHeaps = null;
            }
            if (_dicDuplicateHashes != null)
            {
                _dicDuplicateHashes.Clear();
                _dicDuplicateHashes = null;
            }
            if (_dicMissingCcos != null)
            {
                _dicMissingCcos.Clear();
                _dicMissingCcos = null;
            }
            if (_dicMissingFiles != null)
            {
                lock (_dicMissingFiles)
                {
                    if (_dicMissingFiles != null)
                    {
                        _dicMissingFiles.Clear();
                        _dicMissingFiles = null;
                    }
                }
            }
            if (_dicLoadedCcmHeaps != null)
            {
                _dicLoadedCcmHeaps.Clear();
                _dicLoadedCcmHeaps = null;
            }
            if (_dicRequestedCcmHeaps != null)
            {
                _dicRequestedCcmHeaps.Clear();
                _dicRequestedCcmHeaps = null;
            }
            if (_Queue != null)
            {
                _Queue.StopStreaming();
                _Queue.Dispose();
                _Queue = null;
            }

            if (_cacheManager != null)
                _cacheManager.Dispose();
        }

        /// <summary>
        /// Only a changed rectangle touches cache entries, and it is copied so the caller's object
        /// is not shared with _rectROI. Heap lookup runs on every call in which none of the four
        /// bounds is zero.
        /// </summary>
        public void SetRectOfInterest(RectangleBlockGrid rect)
        {
            bool changed;

            lock (_objRectOfInterestLocker)
            {
                changed = !_rectROI.Equals(rect);
            }
            if (changed)
            {
                _rectROI = new RectangleBlockGrid(rect);
                foreach (string uuid in _dicUUIDs.Values)
                {
                    // Marks each model's cached files inside the rectangle as in use. The last
                    // argument is true for models opened in place.
                    _cacheManager.TouchFiles(uuid, _rectROI.MinX, _rectROI.MaxX, _rectROI.MinY, _rectROI.MaxY, !StreamingRequired);
                }
            }
            if (_rectROI.MinX != 0 && _rectROI.MaxX != 0 && _rectROI.MinY != 0 && _rectROI.MaxY != 0)
            {
                CheckDownloadCCMHeap();
            }
        }

        /// <summary>
        /// Has an effect only when streaming. A changed point-cloud rectangle marks the cached CPC
        /// files of every model over the current block rectangle _rectROI.
        /// </summary>
        public void SetRectOfInterestCPC(RectangleSquare rect)
        {
            if (StreamingRequired)
            {
                if (!rect.Equals(_rectROICPC))
                {
                    _rectROICPC = new RectangleSquare(rect);
                    foreach (var uuid in _dicUUIDs.Values)
                    {
                        _cacheManager.TouchFiles(uuid, this._rectROI.MinX, this._rectROI.MaxX, this._rectROI.MinY, this._rectROI.MaxY, false, CCFFileType.CPC);
                    }
                }
            }
        }

        /// <summary>
        /// Samples the rectangle of interest, widened by 5 blocks on each side, at every tenth
        /// block. For each sampled block it requests the heap from every source that announces it
        /// and has not loaded or requested it yet. For MinX=3 and MaxX=22 the X samples are -2, 8
        /// and 18, because 28 exceeds 22+5. As in GetDistances, index 0 is skipped.
        /// </summary>
        private void CheckDownloadCCMHeap()
        {
            // Returns at once when no heaps are announced or when every announced heap is already
            // loaded.
            if (_dicAvailableCcmHeaps.Count <= 0 || _dicAvailableCcmHeaps.Count == _dicLoadedCcmHeaps.Count) return;

            List<BlockIdx> listBlocks = new List<BlockIdx>();

            lock (_objRectOfInterestLocker)
            {
                for (int k = _rectROI.MinX - 5; k <= _rectROI.MaxX + 5; k += 10)
                {
                    if (k == 0) continue;
                    for (int l = _rectROI.MinY - 5; l <= _rectROI.MaxY + 5; l += 10)
                    {
                        if (l == 0) continue;
                        listBlocks.Add(new BlockIdx(k, l));
                    }
                }
            }
            List<Triple<string, string, ModelUrl>> list = new List<Triple<string, string, ModelUrl>>();
            // A key is marked as requested inside the lock, so a concurrent call cannot pick it
            // again. The requests themselves are issued after the lock is released.
            lock (_dicAvailableCcmHeaps)
            {
                foreach (BlockIdx idx in listBlocks)
                {
                    var fileName = MelnoNo.BasicRuntime.Loader.BlockManager.GetCcmHeapKey(idx);
                    foreach (ModelUrl url in URLs)
                    {
                        CCMKey key = new CCMKey(fileName, url);
                        if (!_dicLoadedCcmHeaps.ContainsKey(key) && !_dicRequestedCcmHeaps.ContainsKey(key))
                        {
                            string hash;
                            if (_dicAvailableCcmHeaps.TryGetValue(key, out hash))
                            {
                                _dicRequestedCcmHeaps.Add(key, null);
                                // Streaming requests the zipped .zcm heap; a model opened in place
                                // asks for the .ccm file next to it.
                                list.Add(new Triple<string, string, ModelUrl>(Path.GetFileNameWithoutExtension(fileName) + (StreamingRequired ? ".zcm" : ".ccm"), hash, url));
                            }
                        }
                    }
                }
            }
            if (list.Count > 0)
            {
                foreach (Triple<string, string, ModelUrl> triple in list)
                    RequestCcmHeap(triple.value1, triple.value2, triple.value3);
            }
        }

        /// <summary>
        /// Classifies a failed download. For the remaining types, bRemove decides whether the entry
        /// leaves the missing set, so that it is no longer queued. If classifying the exception
        /// leaves bUnrecoverableError false, the error goes to the last-chance handler and all
        /// downloads are cleared.
        /// </summary>
        private void DownloadFailedCallback(string hash, ModelUrl url, string FileName, int fileSize, CCFFileType fileType, StreamingStatus status, Exception exception)
        {
            // Semantic, quality and unknown files are not retried. They leave the missing set and
            // are reported through FileFailed with the part of the name after the last slash.
            if (fileType == CCFFileType.CCL || fileType == CCFFileType.CCQ || fileType == CCFFileType.Unknown)
            {
                lock (_dicMissingFiles)
                {
                    _dicMissingFiles.Remove(new Pair<string, ModelUrl>(FileName, url));
                }
                InvokeFileFailed(GetCCFDescriptionFromName(FileName, url), FileName.Substring(FileName.LastIndexOf(@"/") + 1), status, exception);
                return;
            }

            bool bUnrecoverableError = false;
            bool bRemove = true;

            // An unzip error keeps the entry and asks for the file again through
            // FileNotOnFilesystem. From the third unzip error on, counted across all instances,
            // segmentation is switched off and saved, and the queue is told to apply the change.
            if (status == StreamingStatus.UnzipError)
            {
                bUnrecoverableError = true;
                bRemove = false;
                _occuredUnzipErrors++;
                if (_occuredUnzipErrors > 2)
                {
                    if (ProxySettings.GetInstance().DontSegment == false)
                    {
                        ProxySettings.GetInstance().DontSegment = true;
                        ProxySettings.GetInstance().Save();
                        _Queue.SetSegmentationDifferences();
                    }
                }
                FileNotOnFilesystem(GetCCFDescriptionFromName(FileName, url), FileName, hash, fileSize);
            }
            else if (status == StreamingStatus.Timeout)
            {
                // A timeout keeps the entry so the file is tried again, and it lets
                // CalculatePriority reduce the number of parallel slots.
                _bTimeoutOccurred = true;
                bRemove = false;
            }
            if (!bUnrecoverableError && exception != null)
            {
                try
                {
                    // Rethrowing lets the catch clauses below dispatch on the exception's runtime
                    // type.
                    throw exception;
                }
                catch (WebException wEx)
                {
                    // A FileNotFoundException inside the web error marks the file as final and
                    // drops its entry.
                    if (wEx.InnerException is FileNotFoundException)
                    {
                        bUnrecoverableError = true;
                        bRemove = true;
                    }
                    else
                    {
                        switch (wEx.Status)
                        {

                            case WebExceptionStatus.ProtocolError:
                                // Decides by HTTP status code. 401 and 407 only raise their events
                                // and leave the flag false. 404 and every other 4xx or 5xx code
                                // set the flag and drop the entry. 408 sets the flag and leaves
                                // bRemove as it was, so a Timeout status still keeps the entry.
                                int code = (int)((HttpWebResponse)wEx.Response).StatusCode;
                                switch (code)
                                {
                                    case 401:
                                        if (AuthenticationFailed != null)
                                        {
                                            AuthenticationFailed(this, EventArgs.Empty);
                                        }
                                        break;
                                    case 404:
                                        bUnrecoverableError = true;
                                        bRemove = true;
                                        break;
                                    case 407:
                                        if (ProxyRequired != null)
                                        {
                                            ProxyRequired(this, EventArgs.Empty);
                                        }
                                        break;
                                    case 408:
                                        bUnrecoverableError = true;
                                        break;
                                    default:
                                        if ((code >= 400 && code <= 499) || (code >= 500 && code <= 599))
                                        {
                                            bUnrecoverableError = true;
                                            bRemove = true;
                                        }
                                        break;
                                }
                                break;
                            // Connection failures and web timeouts set the flag. Whether the entry
                            // is removed depends on the status checks made earlier.
                            case WebExceptionStatus.ConnectFailure:
                                bUnrecoverableError = true;
                                break;
                            case WebExceptionStatus.Timeout:
                                bUnrecoverableError = true;
                                break;
                            default:
                                break;
                        }
                    }
                }
                catch (OutOfMemoryException)
                {
                    bUnrecoverableError = true;
                }
                catch (Exception)
                {
                    // Any other exception type counts as recoverable unless the reported status is
                    // UnzipError or FileNotFound.
                    if (status == StreamingStatus.UnzipError || status == StreamingStatus.FileNotFound)
                        bUnrecoverableError = true;
                    else
                        bUnrecoverableError = false;
                }

                // A flag that is still false at this point stops all streaming, as after a 401, a
                // 407 or an unlisted WebException status. The exception goes to the last-chance
                // handler and ClearAllDownloads runs.
                if (!bUnrecoverableError)
                {
                    LastChanceExceptionHandler.ProcessException("Fatal error. Streaming stopped", exception, false);
                    ClearAllDownloads();
                }
            }
            // The locks are taken in the class-wide order. A name that is not a pending block file
            // is removed from the missing overlays instead.
            if (bRemove)
            {
                lock (_dicMissingFiles)
                {
                    lock (_dicMissingCcos)
                    {
                        if (!RemoveMissingFile(new Pair<string, ModelUrl>(FileName, url)))
                        {
                            _dicMissingCcos.Remove(FileName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts at most one priority thread. The abort flag is reset before Start, so the new
        /// loop does not exit at once. As a background thread it does not keep the process alive.
        /// </summary>
        private void StartPriorityCalcThread()
        {
            if (_threadPriorityCalc == null)
            {
                _threadPriorityCalc = new Thread(CalculatePriority);
                _threadPriorityCalc.IsBackground = true;
                _threadPriorityCalc.Name = "PriorityCalcThread (" + Thread.CurrentThread.ManagedThreadId + ")";
                _bPriorityCalcThreadAbort = false;
                _threadPriorityCalc.Start();
            }
        }

        /// <summary>
        /// Stops the queue, then asks the loop to finish. A sleeping thread is aborted so it does
        /// not finish its sleep first; otherwise Join waits until the running pass ends and the
        /// loop sees the flag.
        /// </summary>
        private void ClosePriorityCalcThread()
        {
            if (_threadPriorityCalc != null)
            {
                _Queue.StopStreaming();

                _bPriorityCalcThreadAbort = true;

                if (_bPriorityCalcThreadSleeping)
                {
                    log.Debug("Calling" + _threadPriorityCalc.Name + ".Abort() in StreamingManager.ClosePriorityCalcThread()");
                    _threadPriorityCalc.Abort();
                }
                if (_threadPriorityCalc != null)
                {
                    _threadPriorityCalc.Join();
                }
                _threadPriorityCalc = null;
            }
        }

        /// <summary>
        /// Runs on the copier thread that DownloadCompletedCallback starts. It gathers every
        /// destination of every queued CopyFiles and sorts them so that files of blocks nearest the
        /// camera go first. It then writes them in slices of about two seconds, taking new work and
        /// re-sorting between slices. Errors on a single file are logged and skipped; any other
        /// failure ends the thread with a fatal log entry.
        /// </summary>
        private void CopyDuplicateFiles()
        {

            try
            {
                var comparer = new CopyDuplicateFilesComparer(_camera, BlockManager);

                int iNumberOfCopyFiles = 0;
                var allFilesToCopy = new List<Pair<IMissingFile, CopyFiles>>();
                // Locks the queue while draining it, because DownloadCompletedCallback enqueues
                // from another thread.
                lock (_queueFilesToCopy)
                {
                    while (_queueFilesToCopy.Count > 0)
                    {
                        CopyFiles curFilesToCopy = _queueFilesToCopy.Dequeue();
                        foreach (IMissingFile destFile in curFilesToCopy.DestinationFiles)
                        {
                            allFilesToCopy.Add(new Pair<IMissingFile, CopyFiles>(destFile, curFilesToCopy));
                        }
                    }
                }

                // Runs while work is pending or new batches were seen. Each pass takes at most one
                // new batch; the others wait for later passes.
                while (allFilesToCopy.Count > 0 || iNumberOfCopyFiles > 0)
                {
                    if (_bStopFileCopying) { return; }
                    lock (_queueFilesToCopy)
                    {
                        if (_queueFilesToCopy.Count > 0)
                        {
                            CopyFiles fileToCopy = _queueFilesToCopy.Dequeue();
                            foreach (IMissingFile destFile in fileToCopy.DestinationFiles)
                            {
                                allFilesToCopy.Add(new Pair<IMissingFile, CopyFiles>(destFile, fileToCopy));
                            }
                        }
                    }

                    // Sorting by current camera distance means that files near the viewer are
                    // written first.
                    allFilesToCopy.Sort(comparer);

                    double dTime = DateTime.Now.TimeOfDay.TotalMilliseconds;

                    while (allFilesToCopy.Count > 0)
                    {
                        // After 2000 ms the slice ends, so the next sort uses current camera
                        // distances and picks up newly queued batches.
                        if (DateTime.Now.TimeOfDay.TotalMilliseconds - dTime > 2000)
                        {
                            break;
                        }

                        if (_bStopFileCopying) return;
                        Pair<IMissingFile, CopyFiles> pairFilesToCopy = allFilesToCopy[0];
                        allFilesToCopy.RemoveAt(0);
                        CopyFiles toCopy = pairFilesToCopy.value2;
                        IMissingFile destFile = pairFilesToCopy.value1;
                        string strFileNameMatchingHash = toCopy.SourceFileName.Replace(".zc", ".cc");
                        if (_bStopFileCopying) return;

                        // Skips the entry that is the downloaded source itself, compared by
                        // unzipped name and by source.
                        if (strFileNameMatchingHash == destFile.name.Replace(".zc", ".cc") && toCopy.SourceUrl == destFile.Url)
                        {
                            continue;
                        }

                        CcfFileDescription descr = GetCCFDescriptionFromName(destFile.name, destFile.Url);

                        try
                        {

                            // An existing destination is not overwritten, but FileReady is still
                            // raised for it below.
                            if (!File.Exists(CurrentModelPath(destFile.Url) + destFile.name.Replace(".zc", ".cc")))
                            {
                                //Extract if file is a cct
                                string path = CurrentModelPath(destFile.Url) + destFile.name.Replace(".zc", ".cc");
                                bool realZip = true;
                                int realSize = toCopy.UnzippedSize;
                                // Other files get a byte copy. The memory stream is rewound before
                                // and after the copy because all destinations of a CopyFiles share
                                // it.
                                if (!path.EndsWith(".cct"))
                                {
                                    using (FileStream destStream = new FileStream(path, FileMode.CreateNew,
                                                                                  FileAccess.Write, FileShare.None))
                                    {
                                        toCopy.SourceFileData.Position = 0;
                                        Tools.CopyStream(toCopy.SourceFileData, destStream);
                                        toCopy.SourceFileData.Position = 0;
                                    }
                                }
                                else
                                {
                                    // .cct files are not copied. A shell link to the source is
                                    // saved and registered with the cache, and the database
                                    // records a size of 1024 with no permission change.
                                    _cacheManager.AddShortCutTarget(toCopy.SourceFileName, path + ".lnk");
                                    if (!File.Exists(path + ".lnk"))
                                    {
                                        ShellLink.SaveLink(path + ".lnk", toCopy.SourceFileName);
                                    }
                                    realZip = false;
                                    realSize = 1024;
                                }

                                // Records the copy in the cache database under the destination's
                                // own model UUID, block indices and catalogued zipped size.
                                AddFile(destFile.name.Replace(".zc", ".cc"), ModelUuid(destFile.Url), toCopy.Hash,
                                        (int)destFile.size, realSize, descr.BlockIndexX, descr.BlockIndexZ, descr.Type, false);
                                if (realZip)
                                {
                                    Paths.SetFullFilePermissions(path);
                                }

                            }

                            InvokeFileReady(descr, destFile.name, destFile.cchash, (int)destFile.size);
                        }
                        catch (Exception ex)
                        {
                            log.Error("CopyDuplicateFiles failed", ex);
                        }
                        // Leaves the inner loop when more than one batch is waiting, so the outer
                        // loop merges and re-sorts them before it continues.
                        iNumberOfCopyFiles = _queueFilesToCopy.Count;

                        if (iNumberOfCopyFiles > 1)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception exBig)
            {
                log.Fatal("CopyDuplicateFiles loop stopped", exBig);
            }
        }

        /// <summary>
        /// Loads a heap CCM once it is on disk; if it is missing, it is requested again through
        /// FileNotOnFilesystem and nothing else happens. The parsed model is cached in descr.Tag,
        /// which is why descr is passed by ref, so later calls reuse it. When streaming, its
        /// entries join the missing sets under both locks; when the model is opened in place, they
        /// go into the database. Finally the key moves from requested to loaded and streaming is
        /// started.
        /// </summary>
        private void ProcessCcmHeapReady(ref CcfFileDescription descr, string name)
        {
            string strAbsolutPath = CurrentModelPath(descr.Url) + name;
            if (!File.Exists(strAbsolutPath))
            {
                FileNotOnFilesystem(descr, name);
                return;
            }
            ICompactCityModel ccm;
            if (IsCCF3)
            {
                // CCF3 heaps use the CCF3 reader; older models deserialize the XML format.
                CompactCityModel ccf_3_ccm = descr.Tag as CompactCityModel;
                if (ccf_3_ccm == null)
                {
                    using (FileStream fsCcm = new FileStream(strAbsolutPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        ccf_3_ccm = CompactCityModel.GetInstance(fsCcm);
                    }
                    descr.Tag = ccf_3_ccm;
                }
                ccm = ccf_3_ccm;
                if (StreamingRequired)
                {
                    lock (_dicMissingFiles)
                    {
                        lock (_dicMissingCcos)
                        {
                            ProcessCcmFileDataStreaming_3(descr.Url, ccf_3_ccm, ccf_3_ccm, null);
                        }
                    }
                }
            }
            else
            {
                XML.CompactCityModel ccf_2_ccm = descr.Tag as XML.CompactCityModel;
                if (ccf_2_ccm == null)
                {
                    XmlSerializer serializer = XML.CompactCityModel.GetSerializer();
                    using (FileStream fsCcm = new FileStream(strAbsolutPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        ccf_2_ccm = (XML.CompactCityModel)serializer.Deserialize(fsCcm);
                    }
                    descr.Tag = ccf_2_ccm;
                }
                ccm = ccf_2_ccm;

                if (StreamingRequired)
                {
                    lock (_dicMissingFiles)
                    {
                        lock (_dicMissingCcos)
                        {
                            ProcessCcmFileDataStreaming_2(ccf_2_ccm.FileList, ccf_2_ccm.CCMHashes);
                        }
                    }
                }
            }

            var key = new CCMKey(Path.GetFileNameWithoutExtension(name), descr.Url);
            lock (_dicAvailableCcmHeaps)
            {
                // Add throws if this heap is already marked as loaded, so each heap may reach this
                // point only once.
                _dicLoadedCcmHeaps.Add(key, null);
                _dicRequestedCcmHeaps.Remove(key);
            }
            // Only models opened in place record their files here; streamed ones record them when
            // each download completes.
            if (!StreamingRequired)
            {
                ProcessCcmFileDataLocal(ccm);
            }
            StartStreaming();
        }

        /// <summary>
        /// Works out the absolute path from the file type and raises FileReady only when the file
        /// is usable. If the file is absent, it is requested again through FileNotOnFilesystem.
        /// Overlays and unknown files are reported ready in any case. Listener exceptions are
        /// logged and not passed on.
        /// </summary>
        private void InvokeFileReady(CcfFileDescription descr, string name, string hash = null, int iZippedSize = 0)
        {
            try
            {
                bool bFileReady = false;
                string strAbsolutePath;
                switch (descr.Type)
                {
                    case CCFFileType.CCL:
                    case CCFFileType.CCQ:


                        // Semantic and quality files live under semantic\ of the source's unzip
                        // folder.
                        strAbsolutePath = _Queue.UnzipPath(descr.Url) + "semantic\\" + name;
                        if (!File.Exists(strAbsolutePath))
                        {
                            FileNotOnFilesystem(descr, name, hash, iZippedSize);
                        }
                        else
                        {
                            bFileReady = true;
                        }

                        break;
                    case CCFFileType.CCO:

                        // Overlays are reported ready even when FileNotOnFilesystem has just
                        // requested them again.
                        strAbsolutePath = _Queue.UnzipPath(descr.Url) + "overlays\\" + name;
                        if (!File.Exists(strAbsolutePath))
                        {
                            FileNotOnFilesystem(descr, name, hash, iZippedSize);
                        }
                        bFileReady = true;
                        break;
                    case CCFFileType.Unknown:
                        strAbsolutePath = _Queue.UnzipPath(descr.Url) + name;
                        if (!File.Exists(strAbsolutePath))
                        {
                            FileNotOnFilesystem(descr, name, hash, iZippedSize);
                        }
                        bFileReady = true;
                        break;
                    case CCFFileType.CCM:

                        strAbsolutePath = _Queue.UnzipPath(descr.Url) + "model\\" + name;
                        if (!File.Exists(strAbsolutePath))
                        {
                            FileNotOnFilesystem(descr, name, hash, iZippedSize);
                        }
                        else
                        {
                            bFileReady = true;
                        }

                        break;
                    case CCFFileType.CCG:
                    case CCFFileType.CCB:
                    case CCFFileType.CCTSegment:
                    case CCFFileType.CCTTile:

                        // Every ".z" becomes ".c", so 3_5.zcg becomes 3_5.ccg and 3_5_1_2.tile.zct
                        // becomes 3_5_1_2.tile.cct.
                        string replacedName = name.Replace(".z", ".c");
                        strAbsolutePath = _Queue.UnzipPath(descr.Url) + "model\\" + replacedName;
                        if (!File.Exists(strAbsolutePath))
                        {
                            // A .cct that CopyDuplicateFiles stored as a shortcut counts as
                            // present through its .lnk file.
                            if (strAbsolutePath.EndsWith(".cct") && File.Exists(strAbsolutePath + ".lnk"))
                            {
                                bFileReady = true;
                            }
                            else
                            {
                                FileNotOnFilesystem(descr, name, hash, iZippedSize);
                            }
                        }
                        else
                        {
                            bFileReady = true;
                        }

                        break;
                    case CCFFileType.CPC:
                        replacedName = name.Replace(".z", ".c");
                        strAbsolutePath = _Queue.UnzipPath(descr.Url) + CCF3Helper.PointCloudPath + @"\" + replacedName;
                        if (!File.Exists(strAbsolutePath))
                        {
                            FileNotOnFilesystem(descr, name, hash, iZippedSize);
                        }
                        else
                        {
                            bFileReady = true;
                        }
                        break;
                    case CCFFileType.CCF:
                        replacedName = name.Replace(".z", ".c");
                        strAbsolutePath = _Queue.UnzipPath(descr.Url) + "model\\" + replacedName;
                        if (!File.Exists(strAbsolutePath))
                        {
                            FileNotOnFilesystem(descr, name, hash, iZippedSize);
                        }
                        else
                        {
                            bFileReady = true;
                        }

                        break;
                    default:
                        throw new NotImplementedException(descr.Type.ToString());
                }

				// The triple passes the description, the resolved absolute path and the name
				// exactly as it was requested.
				if (bFileReady)
                {
                    Triple<CcfFileDescription, string, string> triple = new Triple<CcfFileDescription, string, string>(descr, strAbsolutePath, name);

	                FileReady.TryInvoke(descr.Type, this, triple);
                }


            }
            catch (Exception ex)
            {
                log.Error("FileReady failed", ex);
            }
        }

        /// <summary>
        /// Failures of the optional extras in this list are not logged; every failure still reaches
        /// the FileFailed subscribers.
        /// </summary>
        private void InvokeFileFailed(CcfFileDescription descr, string strFilename, StreamingStatus status, Exception ex)
        {
            List<string> list = new List<string>(new[]
                {@"extras\legend.png", @"extras\compass.png", @"pointcloud\pointcloud.metadata", @"panorama\panorama.metadata", @"pointcloud\pointcloud.zmetadata", @"panorama\panorama.zmetadata"});
            if (!list.Contains(strFilename))
            {
                log.Debug("File failed (" + strFilename + ", " + status + ")");
            }
            if (FileFailed != null)
            {
                FileFailed(descr, strFilename, status, ex);
            }
        }

        /// <summary>
        /// Runs for each finished download. It removes the entry from the missing sets and adds its
        /// catalogued size to the progress total. If the content hash is shared, the other entries
        /// are dropped too and handed to the copier thread. Then the zipped extension becomes the
        /// unzipped one, the file is recorded in the cache database, FileReady is raised unless
        /// downloading is stopped, and a heap CCM is processed at once.
        /// </summary>
        private void DownloadCompletedCallback(string strHash, ModelUrl url, string strFilename, int iZippedSize, int iUnzippedSize)
        {
            // The combined count before removal. If it has not dropped afterwards, the file was
            // not pending and counts as loaded twice.
            int iMissingFilesOld = _dicMissingFiles.Count + _dicMissingCcos.Count;
            int iSize = 0;
            lock (_dicMissingFiles)
            {
                lock (_dicMissingCcos)
                {
                    Pair<string, ModelUrl> pair = new Pair<string, ModelUrl>(strFilename, url);
                    IMissingFile entry;
                    if (_dicMissingFiles.TryGetValue(pair, out entry))
                    {
                        iSize = (int)entry.size;
                        RemoveMissingFile(pair);
                    }
                    else
                    {
                        _dicMissingCcos.Remove(strFilename);
                    }
                }
            }
            // Only entries found among the block files carry a size; overlays add nothing to the
            // progress total.
            if (iSize > 0)
            {
                lock (_objProgressLocker)
                {
                    _lTransferedDataAmount += iSize;
                }
            }

            if (_dicMissingFiles.Count + _dicMissingCcos.Count >= iMissingFilesOld)
            {
                log.Debug("Downloaded twice: " + strFilename);
                zuVielgeladen++;
            }

            CcfFileDescription descr = GetCCFDescriptionFromName(strFilename, url);

            List<IMissingFile> equalHashes;
            // Copying is needed only when at least two entries share the hash. The list includes
            // the downloaded file itself, which CopyDuplicateFiles skips.
            if (_dicDuplicateHashes.TryGetValue(strHash, out equalHashes) && equalHashes.Count > 1)
            {
                lock (_dicMissingFiles)
                {
                    foreach (IMissingFile duplicates in equalHashes)
                    {
                        // Duplicates are looked up under the downloaded file's source, so entries
                        // from other sources with the same hash stay missing.
                        RemoveMissingFile(new Pair<string, ModelUrl>(duplicates.name.Replace(".cc", ".zc"), url));
                    }
                }

                string strAbsolutePath = CurrentModelPath(url) + strFilename.Replace(".zc", ".cc");
                MemoryStream memCopy;
                // The whole unzipped file is read into memory, so the copier can write it many
                // times without keeping the source file open.
                using (FileStream fsCopy = new FileStream(strAbsolutePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    memCopy = new MemoryStream((int)fsCopy.Length);
                    Tools.CopyStream(fsCopy, memCopy);
                }

                CopyFiles copyFiles = new CopyFiles(strAbsolutePath, url, memCopy, _dicDuplicateHashes[strHash], strHash, iUnzippedSize, iZippedSize);
                // Created on first use; later models reuse the same queue.
                if (_queueFilesToCopy == null)
                {
                    _queueFilesToCopy = new Queue<CopyFiles>();
                }
                lock (_queueFilesToCopy)
                {
                    _queueFilesToCopy.Enqueue(copyFiles);
                }
                // A new copier starts only when none is alive; a running copier takes the new
                // batch from the queue.
                if (_threadFileCopier == null || !_threadFileCopier.IsAlive)
                {
                    _threadFileCopier = new Thread(CopyDuplicateFiles);
                    _threadFileCopier.Name = "DuplicateFileCopier (" + Thread.CurrentThread.ManagedThreadId + ")";
                    _threadFileCopier.Priority = ThreadPriority.BelowNormal;
                    _threadFileCopier.IsBackground = true;
                    _threadFileCopier.Start();
                }
            }
            // Point clouds switch from .zp to .cp and other types from .zc to .cc. Only CCL and
            // unknown names keep their extension.
            if (descr.Type == CCFFileType.CPC)
            {
                strFilename = strFilename.Replace(".zp", ".cp");
            }
            else if (descr.Type != CCFFileType.CCL && descr.Type != CCFFileType.Unknown)
            {
                strFilename = strFilename.Replace(".zc", ".cc");
            }
            // Every branch passes the same arguments except the overlay branch, which has no block
            // position and records 0, 0.
            switch (descr.Type)
            {
                case CCFFileType.CCO:
                    AddFile(strFilename, ModelUuid(url), strHash, iZippedSize, iUnzippedSize, 0, 0, descr.Type, false);
                    break;
                case CCFFileType.CCM:
                    AddFile(strFilename, ModelUuid(url), strHash, iZippedSize, iUnzippedSize, descr.BlockIndexX, descr.BlockIndexZ, descr.Type, false);
                    break;
                case CCFFileType.CPC:
                    AddFile(strFilename, ModelUuid(url), strHash, iZippedSize, iUnzippedSize, descr.BlockIndexX, descr.BlockIndexZ, descr.Type, false);
                    break;
                default:
                    AddFile(strFilename, ModelUuid(url), strHash, iZippedSize, iUnzippedSize, descr.BlockIndexX, descr.BlockIndexZ, descr.Type, false);
                    break;
            }
            // While the queue is stopped, no FileReady is raised, but the file has already been
            // recorded above.
            if (!_Queue.StopDownloading)
            {
                InvokeFileReady(descr, strFilename, strHash, iZippedSize);
            }
            // A completed heap CCM is parsed here at once, which can add more missing files.
            if (descr.Type == CCFFileType.CCM)
            {
                ProcessCcmHeapReady(ref descr, strFilename);
            }
        }

        /// <summary>
        /// Records a file in the cache database. The cache answers with the files it wants
        /// downloaded. For a streamed file, those that belong to this model UUID and are not yet
        /// pending become missing under their zipped name. _dicURLs must contain the UUID, or the
        /// lookup throws.
        /// </summary>
        private void AddFile(string fileName, string modelUuid, string hash, int zippedSize, int unzippedSize, int blockX, int BlockZ, StreamingManager.CCFFileType fileType, bool isLocal)
        {
            List<DbFileData> filesToDownload = _cacheManager.AddFile(fileName, modelUuid, _dicURLs, hash, zippedSize, unzippedSize, blockX, BlockZ, fileType, isLocal);
            if (!isLocal && filesToDownload.Count > 0)
            {
                ModelUrl modelURl = _dicURLs[modelUuid];
                if (_dicMissingFiles != null)
                {
                    lock (_dicMissingFiles)
                    {
                        foreach (DbFileData ffile in filesToDownload)
                        {
                            // Entries in the answer that belong to other model UUIDs are ignored.
                            if (ffile.ModelUuid == modelUuid)
                            {
                                Pair<string, ModelUrl> name_url = new Pair<string, ModelUrl>(ffile.FileName.Replace(".cc", ".zc"), modelURl);
                                if (!_dicMissingFiles.ContainsKey(name_url))
                                {
                                    AddMissingFile(name_url, DbFileDataToCompactCityModelFile(ffile, modelURl));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every new missing file re-arms the DownloadingFinished notification. Callers hold the
        /// _dicMissingFiles lock, and Add throws on a duplicate key, so most call sites check
        /// ContainsKey first.
        /// </summary>
        private void AddMissingFile(Pair<string, ModelUrl> name_url, IMissingFile entry)
        {
            _dicMissingFiles.Add(name_url, entry);
            _bCallDownloadFinished = true;
        }

        private bool RemoveMissingFile(Pair<string, ModelUrl> name_url)
        {
            return _dicMissingFiles.Remove(name_url);
        }

        /// <summary>
        /// Lower-cases the extension, so names such as 3_5.ZCG are also recognized.
        /// </summary>
        public static CCFFileType GetCcfFileTypeFromName(string name)
        {
            string strExtension = Path.GetExtension(name).ToLower();
            switch (strExtension)
            {
                case ".zco":
                case ".cco":
                    return CCFFileType.CCO;
                case ".zcf":
                case ".ccf":
                    return CCFFileType.CCF;
                case ".zcm":
                case ".ccm":
                    return CCFFileType.CCM;
                case ".zcg":
                case ".ccg":
                    return CCFFileType.CCG;
                case ".zcb":
                case ".ccb":
                    return CCFFileType.CCB;
                case ".zct":
                case ".cct":
                    // .cct names carry a second extension. 3_5_1_2.segment.zct gives CCTSegment,
                    // 3_5_1_2.tile.zct gives CCTTile, and 3_5_1_2.zct, with no second extension,
                    // also gives CCTSegment. Any other second extension throws.
                    string subFileType = Path.GetExtension(Path.GetFileNameWithoutExtension(name));
                    if (string.IsNullOrEmpty(subFileType))
                        return CCFFileType.CCTSegment;
                    if (subFileType == ".segment")
                        return CCFFileType.CCTSegment;
                    if (subFileType == ".tile")
                        return CCFFileType.CCTTile;
                    throw new Exception("Unknown CCF FileExtension in " + name);
                case ".zcl":
                case ".ccl":
                    return CCFFileType.CCL;
                case ".zcq":
                case ".ccq":
                    return CCFFileType.CCQ;
                case ".zpc":
                case ".cpc":
                    return CCFFileType.CPC;
            }
            // Any other extension, such as images or metadata, gives Unknown and is not an error.
            return CCFFileType.Unknown;
        }

        /// <summary>
        /// Parses block indices from the name for the block-based types. For example, 12_-3.zcg
        /// gives block (12, -3), and 4_7_1_2.segment.zct gives block (4, 7) with local index (1,
        /// 2), where the last number ends at the first dot. Names without the expected underscores
        /// throw from Substring or int.Parse. Other types record only their type and source.
        /// </summary>
        private CcfFileDescription GetCCFDescriptionFromName(string name, ModelUrl url)
        {
            int blockIdxX;
            int blockIdxY;
            int indexX;
            int indexY;
            CCFFileType type = GetCcfFileTypeFromName(name);
            CcfFileDescription descr;
            switch (type)
            {
                case CCFFileType.CCF:
                case CCFFileType.CCM:
                case CCFFileType.CCO:
                case CCFFileType.CCL:
                case CCFFileType.CCQ:
                case CCFFileType.Unknown:
                    descr = new CcfFileDescription(type, url);
                    break;
                case CCFFileType.CPC:
                    // Point-cloud names follow the same X_Y pattern as blocks, but they yield a
                    // GlobalSquareIdx.
                    blockIdxX = int.Parse(name.Substring(0, (name.IndexOf("_"))));
                    name = name.Substring(name.IndexOf("_") + 1);
                    blockIdxY = int.Parse(name.Substring(0, (name.IndexOf("."))));
                    descr = new CcfFileDescription(CCFFileType.CPC, new GlobalSquareIdx(blockIdxX, blockIdxY), url);
                    break;
                case CCFFileType.CCG:
                    blockIdxX = int.Parse(name.Substring(0, (name.IndexOf("_"))));
                    name = name.Substring(name.IndexOf("_") + 1);
                    blockIdxY = int.Parse(name.Substring(0, (name.IndexOf("."))));
                    descr = new CcfFileDescription(CCFFileType.CCG, new BlockIdx(blockIdxX, blockIdxY), url);
                    break;
                case CCFFileType.CCB:
                    blockIdxX = int.Parse(name.Substring(0, (name.IndexOf("_"))));
                    name = name.Substring(name.IndexOf("_") + 1);
                    blockIdxY = int.Parse(name.Substring(0, (name.IndexOf("."))));
                    descr = new CcfFileDescription(CCFFileType.CCB, new BlockIdx(blockIdxX, blockIdxY), url);
                    break;
                case CCFFileType.CCTSegment:
                    blockIdxX = int.Parse(name.Substring(0, (name.IndexOf("_"))));
                    name = name.Substring(name.IndexOf("_") + 1);
                    blockIdxY = int.Parse(name.Substring(0, (name.IndexOf("_"))));
                    name = name.Substring(name.IndexOf("_") + 1);
                    indexX = int.Parse(name.Substring(0, (name.IndexOf("_"))));
                    name = name.Substring(name.IndexOf("_") + 1);
                    indexY = int.Parse(name.Substring(0, (name.IndexOf("."))));
                    descr = new CcfFileDescription(CCFFileType.CCTSegment, blockIdxX, blockIdxY, indexX, indexY, url);
                    break;
                case CCFFileType.CCTTile:
                    blockIdxX = int.Parse(name.Substring(0, (name.IndexOf("_"))));
                    name = name.Substring(name.IndexOf("_") + 1);
                    blockIdxY = int.Parse(name.Substring(0, (name.IndexOf("_"))));
                    name = name.Substring(name.IndexOf("_") + 1);
                    indexX = int.Parse(name.Substring(0, (name.IndexOf("_"))));
                    name = name.Substring(name.IndexOf("_") + 1);
                    indexY = int.Parse(name.Substring(0, (name.IndexOf("."))));
                    descr = new CcfFileDescription(CCFFileType.CCTTile, blockIdxX, blockIdxY, indexX, indexY, url);
                    break;
                default:
                    throw new NotImplementedException(type.ToString());
            }
            return descr;
        }

        /// <summary>
        /// Interrupts the priority thread so a new pass starts at once. An interrupt that arrives
        /// during a pass is caught in CalculatePriority and ends that pass early.
        /// </summary>
        public void RecalculatePriority()
        {
            if (_threadPriorityCalc != null)
            {
                _threadPriorityCalc.Interrupt();
            }
        }

        /// <summary>
        /// Records an overlay of a model opened in place. Passing isLocal true means AddFile never
        /// turns the answer into missing files.
        /// </summary>
        private void InsertLocalCcoFileIntoDb(XML.CompactCityModelFile file)
        {
            AddFile(file.name.Replace(".zc", ".cc"), ModelUuid(), file.cchash, 0, 0, 0, 0, CCFFileType.CCO, true);
        }

        private void InsertLocalCcoFileIntoDb(string ccoName)
        {
            AddFile(ccoName, ModelUuid(), null, 0, 0, 0, 0, CCFFileType.CCO, true);
        }

        /// <summary>
        /// Entries without a hash are ignored. The block comes from the name, so 3_5.ccg gives (3,
        /// 5) and 3_5_1_2.cct also gives (3, 5). The type is read from the rest of the name, whose
        /// extension is unchanged.
        /// </summary>
        private void InsertLocalFileIntoDb(IMissingFile file)
        {
            if (file.cchash != null)
            {
                string name = file.name;
                int blockX = int.Parse(name.Substring(0, name.IndexOf("_")));
                name = name.Substring(name.IndexOf("_") + 1);
                int blockY;
                if (name.Contains("_"))
                {
                    blockY = int.Parse(name.Substring(0, name.IndexOf("_")));
                }
                else
                {
                    blockY = int.Parse(name.Substring(0, name.IndexOf(".")));
                }
                CCFFileType fileType = GetCcfFileTypeFromName(name);
                AddFile(file.name.Replace(".zc", ".cc"), ModelUuid(), file.cchash, 0, 0, blockX, blockY, fileType, true);
            }
        }

        private Thread _threadCcfCcmFetcher;

        /// <summary>
        /// The body of the fetch thread. The fetched event is raised only if _threadCcfCcmFetcher
        /// was still set, because StopLoadModelHeader clears it to cancel. An abort is swallowed
        /// without raising anything. The field is cleared in every case, so LoadModelHeader can
        /// start the next fetch.
        /// </summary>
        private void FetchCcfCcm(object parameter)
        {
            FetchModelContext context = (FetchModelContext)parameter;
            try
            {
                string strCcfFile;
                Pair<string, ICompactCityModel> ccmFile;
                List<Triple<string, ModelUrl, ICompactCityModel>> ccmFiles;
                bool bFromCache;
                SetCurrentModel(context, out strCcfFile, out ccmFile, out ccmFiles, out bFromCache);

                bool bIsThreadRunning;
                // Reading and clearing the field under the same lock as LoadModelHeader keeps a
                // cancel or a new start from interleaving with completion.
                lock (this)
                {
                    bIsThreadRunning = _threadCcfCcmFetcher != null;
                    _threadCcfCcmFetcher = null;
                }
                if (bIsThreadRunning && ModelHeaderFetched != null)
                {
                    ModelHeaderFetched(context, strCcfFile, ccmFile, ccmFiles, bFromCache);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                log.Info("Model loading failed", ex);

                if (_threadCcfCcmFetcher != null && ModelHeaderFetchFailed != null)
                {
                    ModelHeaderFetchFailed(context, ex);
                }
            }
            finally
            {
                _threadCcfCcmFetcher = null;
            }
        }

        /// <summary>
        /// Ignores the request while a fetch is already running; the context of such a second call
        /// is dropped.
        /// </summary>
        internal void LoadModelHeader(FetchModelContext context)
        {
            lock (this)
            {
                if (_threadCcfCcmFetcher == null)
                {
                    _threadCcfCcmFetcher = new Thread(new ParameterizedThreadStart(FetchCcfCcm));
                    _threadCcfCcmFetcher.Name = "FetchCcfCcm (" + Thread.CurrentThread.ManagedThreadId + ")";
                    _threadCcfCcmFetcher.Start(context);
                }
            }
        }

        /// <summary>
        /// Parses with the CCF3 reader first and decides by its version. For a version that does
        /// not start with "3", the stream is rewound and read again with the XML serializer. The
        /// returned serializer matches the format, and SetCurrentModel reuses it for heap CCM
        /// files. IsCCF3 is set as a side effect.
        /// </summary>
        private void GetCCMImplementation(Stream stream, out ICompactCityModel ccm, out XmlSerializer ccmSerializer)
        {
            ccm = CompactCityModel.GetInstance(stream);
            IsCCF3 = ccm.Version.StartsWith("3");
            if (!IsCCF3)
            {
                stream.Position = 0;
                ccmSerializer = XML.CompactCityModel.GetSerializer();
                ccm = (XML.CompactCityModel)ccmSerializer.Deserialize(stream);
            }
            else
            {
                ccmSerializer = CompactCityModel.GetSerializer();
            }
        }

	    /// <summary>
	    /// Runs on the fetch thread. It resets the rectangles, waits for pending cache work,
	    /// reconnects the cache database and empties all per-model state. It then normalizes the
	    /// URL and branches: a local path that is not .zcf is read in place, and anything else goes
	    /// to SetCurrentModel_Streaming. Every failure disconnects the database before it
	    /// propagates, and missing files or folders become a StreamingException with FileNotFound.
	    /// </summary>
	    private	void SetCurrentModel(FetchModelContext context, out string strCcfFile, out Pair<string, ICompactCityModel> ccmFile, out List<Triple<string, ModelUrl, ICompactCityModel>> ccmFiles, out bool bFromCache)
        {
            _rectROI = _rectROILast = new RectangleBlockGrid(0, 0, 0, 0);
            _rectROICPC = new RectangleSquare(0,0,0,0);
            bFromCache = false;

            // Pending cache operations finish before the database is reconnected for the new
            // model.
            _cacheManager.JoinAllPendingOperations(0);
            _cacheManager.ConnectDb();

            // The heap and source dictionaries start empty for each model, which lets
            // SetModelMember and the processing methods use Add without clashing with an earlier
            // model.
            _dicDuplicateHashes.Clear();
            _dicLoadedCcmHeaps.Clear();
            _dicRequestedCcmHeaps.Clear();
            _dicAvailableCcmHeaps.Clear();
            _dicUUIDs.Clear();
            _dicURLs.Clear();
            _Queue.Reset();

            XmlAuthenticater auth = new XmlAuthenticater("<XML_AUTHENTICATER_KEY>");
            try
            {
                // The string might end with brackets for no apparent reason; remove them
                string url = context.Url.Trim();
                Uri uri = null;

                try
                {
                    uri = new Uri(url);
                }
                catch (UriFormatException)
                {
                    if (url.StartsWith("<") && url.EndsWith(">"))
                    {
                        url = url.Substring(1, url.Length - 2);
                        try
                        {
                            uri = new Uri(url);
                        }
                        catch (Exception) { }
                    }
                    if (uri == null)
                    {
                        if (!url.ToLower().StartsWith("http://"))
                        {
                            url = "http://" + url;
                            uri = new Uri(url);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }

                // The repaired URL is written back, so later users of the context see the form
                // that parsed.
                context.Url = url;

                OpenFilesLocal = uri.IsFile;
                // A local .zcf file is still streamed: its zipped parts go through the cache
                // folder in the same way as downloaded ones.
                StreamingRequired = !uri.IsFile || Path.GetExtension(url) == ".zcf";
                if (!StreamingRequired)
                {
                    strCcfFile = url;
                    string ccmPath = Path.GetDirectoryName(url) + @"\model\model.ccm";
                    ccmFile = new Pair<string, ICompactCityModel>();
                    ccmFile.value1 = ccmPath;

                    // The CCF is read through the authenticator. If the current format is
                    // rejected, the older format is tried. Either one gives the MD5 that the main
                    // CCM must match.
                    string ccmHash;
                    try
                    {
                        ccmHash = ((XML.CompactCityFeature.CompactCityFeature)auth.LoadFile(strCcfFile, typeof(XML.CompactCityFeature.CompactCityFeature), XML.CompactCityFeature.CompactCityFeature.GetSerializer())).CCMHash;
                    }
                    catch (NotAuthenticException)
                    {
                        ccmHash = ((XML.CompactCityFeature.CompactCityFeatureOld)auth.LoadFile(strCcfFile, typeof(XML.CompactCityFeature.CompactCityFeatureOld))).CCMHash;
                    }

                    ICompactCityModel ccf_3_ccm;
                    XmlSerializer serializer;
                    using (FileStream fsCcm = new FileStream(ccmFile.value1, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        fsCcm.Position = 0;
                        GetCCMImplementation(fsCcm, out ccf_3_ccm, out serializer);
                        ccmFile.value2 = ccf_3_ccm;
                        fsCcm.Position = 0;
                        // A hash mismatch of the main CCM throws NotAuthenticException. It lies
                        // outside the inner try, so it propagates unwrapped.
                        if (StreamingQueue.GetMd5Hash(fsCcm) != ccmHash)
                        {
                            throw new NotAuthenticException();
                        }
                    }
                    try
                    {
                        SetModelMember(Path.GetDirectoryName(strCcfFile), ccmFile.value2);
                        ModelUrl modelUrl = Shared.CCF3.ModelUrl.MainURL;
                        // A model opened in place is read where it lies, so its unzip path is the
                        // CCF's own folder.
                        _Queue.AddUnzipPath(modelUrl, Path.GetDirectoryName(url) + @"\");
                        string strSessionName = ccmFile.value2.CityModelName ?? DateTime.Now.ToString();

                        // Without a model name, the current date and time serve as the session
                        // name in the database.
                        if (!IsModelInDatabase(modelUrl))
                        {
                            _cacheManager.AddModel(ModelUuid(modelUrl), strSessionName, Directory.GetParent(url).FullName + @"\", Path.GetFileName(ccmPath), Path.GetFileName(strCcfFile), ccmHash, "", 0, true);
                        }
                        ProcessCcmFileDataLocal(ccmFile.value2);

                        string filter = "model*.ccm";
                        string path = Path.GetDirectoryName(ccmFile.value1);
                        var files = Directory.GetFiles(path, filter);
                        ccmFiles = new List<Triple<string, ModelUrl, ICompactCityModel>>();
                        if (files.Length == 0)
                            log.Warn("Did not find CCM files. Directory.GetFiles (filter " + filter + ") returned no files for directory " + path);

                        // Each heap CCM next to model.ccm must be listed among the main CCM's
                        // heaps with a matching MD5. An unlisted or altered file throws, and
                        // inside this block that becomes a StreamingException with CcmError.
                        foreach (string strCcmFile in files)
                        {
                            if (strCcmFile.EndsWith("model.ccm"))
                                continue;

                            ICompactCityModel tempCcm;
                            using (FileStream fs = new FileStream(strCcmFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                tempCcm = (ICompactCityModel)serializer.Deserialize(fs);
                                string tempFilename = Path.GetFileNameWithoutExtension(strCcmFile);

                                fs.Position = 0;

                                string sig = StreamingQueue.GetMd5Hash(fs);

                                bool found = false;

                                // The search stops at the first heap with this name; a hash
                                // mismatch there leaves found false.
                                if (ccmFile.value2.HasCCMHeaps())
                                {
                                    foreach (ICCMHash ccmh in ccmFile.value2.GetCCMHeaps())
                                    {
                                        if (ccmh.CCM == tempFilename)
                                        {
                                            if (sig != ccmh.Hash)
                                                break;
                                            found = true;
                                            break;
                                        }
                                    }
                                }
                                if (found == false)
                                    throw new NotAuthenticException();
                            }
                            Triple<string, ModelUrl, ICompactCityModel> triple =
                              new Triple<string, ModelUrl, ICompactCityModel>(strCcmFile, Shared.CCF3.ModelUrl.MainURL,
                                                                              tempCcm);
                            if (!ccmFiles.Contains(triple))
                                ccmFiles.Add(triple);
                        }
                    }
                    catch (Exception exCcm)
                    {
                        throw new StreamingException("Die Datei " + ccmPath + " ist fehlerhaft oder nicht vorhanden", exCcm, StreamingException.ErrorStatus.CcmError);
                    }
                }
                else
                {
                    SetCurrentModel_Streaming(url, out strCcfFile, out ccmFile, out ccmFiles, out bFromCache, uri, auth);
                }
            }
            catch (NotAuthenticException exNotAuthenticException)
            {
                _cacheManager.DisconnectDb();
                throw exNotAuthenticException;
            }
            catch (FileNotFoundException nfEx)
            {
                _cacheManager.DisconnectDb();
                throw new StreamingException(nfEx.Message, nfEx, StreamingException.ErrorStatus.FileNotFound);
            }
            catch (DirectoryNotFoundException dnfEx)
            {
                _cacheManager.DisconnectDb();
                throw new StreamingException(dnfEx.Message, dnfEx, StreamingException.ErrorStatus.FileNotFound);
            }
            catch (WebException)
            {
                _cacheManager.DisconnectDb();
                throw;
            }
            catch (StreamingException)
            {
                _cacheManager.DisconnectDb();
                throw;
            }
            catch (Exception)
            {
                _cacheManager.DisconnectDb();
                throw;
            }
        }

        /// <summary>
        /// Registers the main source. Dictionary.Add throws on repeats, which SetCurrentModel
        /// avoids by clearing first.
        /// </summary>
        private void SetModelMember(string baseUrl, ICompactCityModel ccm)
        {
            _Ccm = ccm;
            this.ModelUrl = baseUrl;
            Shared.CCF3.ModelUrl.GetInstance(null, ccm.CityModelName);
            _dicUUIDs.Add(Shared.CCF3.ModelUrl.MainURL, ModelUuid());
            _dicURLs.Add(ModelUuid(), Shared.CCF3.ModelUrl.MainURL);
            // A zero bound becomes int.MaxValue for minima and int.MinValue for maxima. The
            // Math.Min and Math.Max merge in ProcessDCCM then adopts a sub-model's bounds when the
            // main CCM has none.
            this.BlocksMinX = ccm.BlocksMinX == 0 ? int.MaxValue : ccm.BlocksMinX;
            this.BlocksMaxX = ccm.BlocksMaxX == 0 ? int.MinValue : ccm.BlocksMaxX;
            this.BlocksMinY = ccm.BlocksMinZ == 0 ? int.MaxValue : ccm.BlocksMinZ;
            this.BlocksMaxY = ccm.BlocksMaxZ == 0 ? int.MinValue : ccm.BlocksMaxZ;
        }

        /// <summary>
        /// Fetches the CCF and the zipped main CCM, from disk for a local .zcf or otherwise over
        /// HTTP, and falls back to cached copies when the network fails. It decompresses and parses
        /// the CCM, registers the main source with its cache folder, and collects the missing
        /// files. It also unpacks the CCF, checks the CCM's MD5 against it, writes and reconciles
        /// the CCM, and fetches material bitmaps.
        /// </summary>
        private	void SetCurrentModel_Streaming(string strUrl, out string strCcfFile, out Pair<string, ICompactCityModel> ccmFile, out List<Triple<string, ModelUrl, ICompactCityModel>> ccmFiles, out bool bFromCache, Uri uri, XmlAuthenticater auth)
        {
            bFromCache = false;

            // Get the CCM
            string strCcmFile;
            byte[] abCcf = null;
            byte[] abCcm = null;
            string strUrlBasePath;
            WebClient client = null;

            // For a local .zcf, the zipped CCM is expected at model\model.zcm next to the CCF.
            if (OpenFilesLocal)
            {
                abCcf = File.ReadAllBytes(strUrl);
                strUrlBasePath = Path.GetDirectoryName(strUrl) + @"\";
                abCcm = File.ReadAllBytes(strUrlBasePath + @"model\model.zcm");
            }
            else
            {
                // Allows TLS 1.0 through 1.2 for the whole process before the first request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                client = new WebClient();
                client.Proxy = ProxySettings.GetInstance().GetWebRequest(strUrl).Proxy;
                // The CCF download is retried once with a fresh client and proxy, and a second
                // failure propagates. model.zcm is fetched from model/ next to the CCF's URL.
                try
                {
                    // download the ccf file
                    try
                    {
                        abCcf = client.DownloadData(strUrl);
                    }
                    catch (Exception)
                    {
                        client.Dispose();
                        client = new WebClient();
                        client.Proxy = ProxySettings.GetInstance().GetWebRequest(strUrl).Proxy;
                        abCcf = client.DownloadData(strUrl);
                    }
                    strUrlBasePath = strUrl.Substring(0, strUrl.LastIndexOf(@"/") + 1);
                    abCcm = client.DownloadData(strUrlBasePath + @"model/model.zcm");
                }
                catch (WebException ex)
                {
                    //Postest. kein Netz aber im Cache.
                    DbModelData entrCache = _cacheManager.GetModelByUrl(strUrl);
                    // When the cache holds this URL's CCM and CCF, their paths are returned with
                    // bFromCache set, a null model object and null ccmFiles. The caller then reads
                    // the CCM from disk.
                    if (entrCache != null)
                    {
                        strCcmFile = entrCache.ModelPath + @"model\" + entrCache.CcmName;
                        strCcfFile = entrCache.ModelPath + entrCache.CcfName;
                        if (File.Exists(strCcmFile) && File.Exists(strCcfFile))
                        {
                            ccmFile = new Pair<string, ICompactCityModel>(strCcmFile, null);
                            ccmFiles = null;
                            bFromCache = true;
                            return;
                        }
                    }
                    // The listed HTTP statuses rethrow the WebException unchanged. Other statuses,
                    // and responses without HTTP data, are wrapped with status Unknown.
                    if (ex.Response != null && ex.Response is HttpWebResponse)
                    {
                        switch (((HttpWebResponse)ex.Response).StatusCode)
                        {
                            case HttpStatusCode.UseProxy:
                            case HttpStatusCode.BadRequest:
                            case HttpStatusCode.Unauthorized:
                            case HttpStatusCode.Forbidden:
                            case HttpStatusCode.NotFound:
                            case HttpStatusCode.ProxyAuthenticationRequired:
                            case HttpStatusCode.RequestTimeout:
                            case HttpStatusCode.InternalServerError:
                            case HttpStatusCode.BadGateway:
                                throw;
                            default:
                                throw new StreamingException(ex.Status + ": " + ex.Message, ex, StreamingException.ErrorStatus.Unknown);
                        }
                    }
                    else
                    {
                        throw new StreamingException(ex.Status + ": " + ex.Message, ex, StreamingException.ErrorStatus.Unknown);
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure while downloading is wrapped with status Unknown.
                    throw new StreamingException(ex.Message, ex, StreamingException.ErrorStatus.Unknown);
                }
            }

            // The CCM is decompressed into memory; its MD5 is taken later from this decompressed
            // stream.
            MemoryStream abDecCcm = new MemoryStream();
            Extract(abCcm, abDecCcm, null);
            abDecCcm.Seek(0, SeekOrigin.Begin);

            ICompactCityModel ccm;
            XmlSerializer ccmSerializer;
            GetCCMImplementation(abDecCcm, out ccm, out ccmSerializer);

            // Tells the queue whether the source files are read from disk rather than downloaded.
            _Queue.ModelIsLocal = uri.IsFile;

            SetModelMember(strUrlBasePath, ccm);
            ModelUrl modelUrl = Shared.CCF3.ModelUrl.MainURL;
            // Streamed models unzip into a cache folder named after the model UUID.
            _Queue.AddUnzipPath(modelUrl, _cacheManager.CachePath + ModelUuid(modelUrl) + @"\");

            ccmFiles = new List<Triple<string, ModelUrl, ICompactCityModel>>();

            // Missing entries are collected before ProcessCCM runs, so ProcessCCM can remove the
            // ones an up-to-date cache already holds. Both locks are held here, and
            // ProcessCcmFileDataStreaming_3 may release them while it waits for sub-model threads.
            lock (_dicMissingFiles)
            {
                lock (_dicMissingCcos)
                {
                    if (IsCCF3)
                    {
                        CompactCityModel ccf_3_ccm = (CompactCityModel)ccm;
                        this.SegmentsPerBlock = ccf_3_ccm.SegmentsPerBlock;
                        this.TilesPerBlock = ccf_3_ccm.TilesPerBlock;
                        // The progress counters start again at zero for the new model.
                        this._lTransferedDataAmount = 0;
                        this._lCompleteModelSize = 0;

                        ProcessCcmFileDataStreaming_3(modelUrl, ccf_3_ccm, ccf_3_ccm, ccmFiles);
                    }
                    else
                    {
                        XML.CompactCityModel xml_ccm = (XML.CompactCityModel)ccm;
                        this.SegmentsPerBlock = xml_ccm.BlockSize;
                        this.TilesPerBlock = 0;
                        this._lTransferedDataAmount = 0;
                        this._lCompleteModelSize = 0;

                        ProcessCcmFileDataStreaming_2(xml_ccm.FileList, xml_ccm.CCMHashes);
                    }
                }
            }

            // Unpacks the CCF archive into the main unzip path; the returned entry name gives the
            // CCF's path.
            strCcmFile = CompressionHelper.Extract(
                                    abCcf,
                                    _Queue.UnzipPath());
            strCcfFile = _Queue.UnzipPath() + strCcmFile;

            Paths.SetFullFilePermissions(_Queue.UnzipPath() + strCcmFile);

            XML.CompactCityFeature.CompactCityFeature ccfCcm = null;
            XML.CompactCityFeature.CompactCityFeatureOld ccfCcmOld = null;
            try
            {
                ccfCcm = (XML.CompactCityFeature.CompactCityFeature)auth.LoadFile(strCcfFile, typeof(XML.CompactCityFeature.CompactCityFeature), XML.CompactCityFeature.CompactCityFeature.GetSerializer());
            }
            catch (NotAuthenticException)
            {
                ccfCcmOld = (XML.CompactCityFeature.CompactCityFeatureOld)auth.LoadFile(strCcfFile, typeof(XML.CompactCityFeature.CompactCityFeatureOld));
            }
            // The hash from whichever CCF format loaded must equal the MD5 of the decompressed
            // CCM, or NotAuthenticException is thrown.
            string strCcfCCMHash = ccfCcm != null ? ccfCcm.CCMHash : ccfCcmOld.CCMHash;
            string strDecCcmHash = StreamingQueue.GetMd5Hash(abDecCcm);
            if (strDecCcmHash != strCcfCCMHash)
            {
                throw new NotAuthenticException();
            }

            // GetBuffer returns the stream's whole backing array, so the explicit length limits
            // the write to the actual data.
            strCcmFile = ProcessCCM(abDecCcm.GetBuffer(), (int)abDecCcm.Length, modelUrl, ccm, strDecCcmHash, Path.GetFileName(strCcfFile));
            ccmFile = new Pair<string, ICompactCityModel>(strCcmFile, ccm);
            // Only CCF3 models have material bitmaps.
            if (IsCCF3)
            {
                DownloadMaterialBMP(client, (CompactCityModel)ccm, strUrlBasePath, modelUrl);
            }
        }

        /// <summary>
        /// Replaces materials.bmp only when the CCM declares materials. It copies the bitmap from a
        /// local model folder or downloads it through the given client. Failures are logged and
        /// ignored, so the model still loads without materials.
        /// </summary>
        private void DownloadMaterialBMP(WebClient client, CompactCityModel ccm, string baseUrl, ModelUrl url)
        {
            try
            {
                if (ccm.HasMaterials)
                {
                    string materialPath = _Queue.UnzipPath(url) + @"model\materials.bmp";
                    if (File.Exists(materialPath))
                    {
                        File.Delete(materialPath);
                    }
                    if (OpenFilesLocal)
                    {
                        File.Copy(baseUrl + @"model/materials.bmp", materialPath);
                    }
                    else
                    {
                        byte[] bytes = client.DownloadData(baseUrl + @"model/materials.bmp");
                        using (FileStream fsMaterial = new FileStream(materialPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            Tools.CopyStream(bytes, fsMaterial);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("DownloadMaterialBMP failed", ex);
            }
        }

        /// <summary>
        /// Writes the decompressed CCM to model\model.ccm in the source's unzip path and reconciles
        /// it with the cache database. An unknown model is added. A known model with the same hash
        /// keeps its cache, and the files already cached leave the missing sets and are subtracted
        /// from the total size. A changed hash wipes the model folder, rewrites the CCM and drops
        /// the database entry. Returns the path written.
        /// </summary>
        private string ProcessCCM(byte[] ccmBytes, int ccmBytesLen, ModelUrl url, ICompactCityModel ccm, string ccmHash, string strCcfName)
        {
            url.Name = ccm.CityModelName;
            // Removes a model.ccm left below the execution path's ModelCache folder for this UUID.
            if (File.Exists(_strExecutionPath + "ModelCache\\" + ModelUuid(url) + "\\model\\model.ccm"))
            {
                File.Delete(_strExecutionPath + "ModelCache\\" + ModelUuid(url) + "\\model\\model.ccm");
            }
            if (!Directory.Exists(_Queue.UnzipPath(url) + @"model\"))
            {
                Directory.CreateDirectory(_Queue.UnzipPath(url) + @"model\");
                Paths.SetFullDirectoryPermissions(_Queue.UnzipPath(url) + @"model\");
            }
            else if (!Directory.Exists(_Queue.UnzipPath(url)))
            {
                Directory.CreateDirectory(_Queue.UnzipPath(url));
                Paths.SetFullDirectoryPermissions(_Queue.UnzipPath(url));
            }
            string strCcmFile = _Queue.UnzipPath(url) + "model" + "\\model.ccm";
            using (FileStream fs = new FileStream(strCcmFile, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                fs.Write(ccmBytes, 0, ccmBytesLen);
            }
            Paths.SetFullFilePermissions(strCcmFile);

            if (!IsModelInDatabase(url))
            {
                // The main source is stored with the base URL of the model, and sub-models with
                // their own URL.
                string modelUrl = url == Shared.CCF3.ModelUrl.MainURL ? ModelUrl : url.Url;
                _cacheManager.AddModel(ModelUuid(url), string.IsNullOrEmpty(ccm.CityModelName) ? "" : ccm.CityModelName, _cacheManager.CachePath + ModelUuid(url) + @"\", Path.GetFileName(strCcmFile), strCcfName, ccmHash, modelUrl, ccmBytesLen, false);
            }
            else if (IsModelUpToDate(url, ccmHash))
            {
                // Reconciling is needed only when something is pending. Cached files found in
                // block files leave _dicMissingFiles and reduce the total size; all others are
                // removed from the missing overlays.
                if (_dicMissingFiles.Count > 0 || _dicMissingCcos.Count > 0)
                {
                    Dictionary<BlockIdx, Dictionary<string, DbFileDataLite>> cachedFiles = _cacheManager.GetFiles(ModelUuid(url), BlocksMinX, BlocksMaxX, BlocksMinY, BlocksMaxY, false, false);
                    if (cachedFiles != null && cachedFiles.Count > 0)
                    {
                        lock (_dicMissingFiles)
                        {
                            lock (_dicMissingCcos)
                            {
                                foreach (Dictionary<string, DbFileDataLite> dicFilenameSize in cachedFiles.Values)
                                {
                                    foreach (DbFileDataLite dfd in dicFilenameSize.Values)
                                    {
                                        Pair<string, ModelUrl> name_url = new Pair<string, ModelUrl>(dfd.FileName.Replace(".cc", ".zc"), url);
                                        IMissingFile value;
                                        if (_dicMissingFiles.TryGetValue(name_url, out value))
                                        {
                                            _lCompleteModelSize -= (long)value.size;
                                            _dicMissingFiles.Remove(name_url);
                                        }
                                        else
                                        {
                                            _dicMissingCcos.Remove(dfd.FileName.Replace(".cc", ".zc"));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // ClearModelCache deletes the model folder, so the CCM written above has to be
                // written again afterwards.
                ClearModelCache(url);
                using (FileStream fs = new FileStream(strCcmFile, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    fs.Write(ccmBytes, 0, ccmBytesLen);
                }
                Paths.SetFullFilePermissions(strCcmFile);
                _cacheManager.RemoveModel(ModelUuid(url));
            }

            return strCcmFile;
        }

        /// <summary>
        /// Handles a model opened in place. It records point-cloud, tile, overlay and texture
        /// entries in the database as local files, so nothing is downloaded, and it announces the
        /// heaps with their hashes.
        /// </summary>
        private void ProcessCcmFileDataLocal(ICompactCityModel ccm)
        {
            ModelUrl url = Shared.CCF3.ModelUrl.MainURL;
            if (ccm.Version.StartsWith("3"))
            {
                CompactCityModel ccf_3_ccm = (CompactCityModel)ccm;
                CompactCityModelEntryList entryList = ccf_3_ccm.EntryList;
                if (entryList != null)
                {
                    if (entryList.ZCPList != null)
                    {
                        foreach (CompactCityModelEntry file in entryList.ZCPList)
                        {
                            InsertLocalFileIntoDb(file);
                        }
                    }
                    if (entryList.ZCTList != null)
                    {
                        foreach (CompactCityModelEntry file in entryList.ZCTList)
                        {
                            InsertLocalFileIntoDb(file);
                        }
                    }
                }
                List<string> list = ccf_3_ccm.GetOverlays();
                if (list != null && list.Count > 0)
                {
                    foreach (string str in list)
                    {
                        InsertLocalCcoFileIntoDb(str + ".cco");
                    }
                }
                // Each CCF3 heap is bound to the main source before its key is built, so the key
                // matches what CheckDownloadCCMHeap looks up for that source.
                if (ccf_3_ccm.CCMHashes != null)
                {
                    foreach (CCMHash ccmHash in ccf_3_ccm.CCMHashes)
                    {
                        ccmHash.ModelUrl = url;
                        this._dicAvailableCcmHeaps.Add(new CCMKey(ccmHash), ccmHash.Hash);
                    }
                }
            }
            else
            {
                XML.CompactCityModel ccf_2_ccm = (XML.CompactCityModel)ccm;
                XML.CompactCityModelFileList FileList = ccf_2_ccm.FileList;
                if (FileList != null)
                {
                    if (FileList.CompactBufferFiles != null)
                    {
                        foreach (XML.CompactCityModelFile file in FileList.CompactBufferFiles)
                        {
                            InsertLocalFileIntoDb(file);
                        }
                    }
                    if (FileList.CompactGeometryFiles != null)
                    {
                        foreach (XML.CompactCityModelFile file in FileList.CompactGeometryFiles)
                        {
                            InsertLocalFileIntoDb(file);
                        }
                    }
                    if (FileList.CompactOverlayFiles != null)
                    {
                        foreach (XML.CompactCityModelFile file in FileList.CompactOverlayFiles)
                        {
                            InsertLocalCcoFileIntoDb(file);
                        }
                    }
                    if (FileList.CompactTexturesFiles != null)
                    {
                        foreach (XML.CompactCityModelFile file in FileList.CompactTexturesFiles)
                        {
                            InsertLocalFileIntoDb(file);
                        }
                    }
                }
                if (ccf_2_ccm.CCMHashes != null)
                {
                    foreach (XML.CCMHash ccmHash in ccf_2_ccm.CCMHashes)
                    {
                        this._dicAvailableCcmHeaps.Add(new CCMKey(ccmHash.CCM, url), ccmHash.Hash);
                    }
                }
            }
        }

        /// <summary>
        /// Turns the file lists of an older-format CCM into missing entries and skips entries
        /// without a hash or with size 0. Block buffers, geometry and textures are keyed by zipped
        /// name and counted into the total size. Every kept entry is grouped by hash for duplicate
        /// copying. The cache is not consulted here; ProcessCCM later removes what is already
        /// present.
        /// </summary>
        private void ProcessCcmFileDataStreaming_2(XML.CompactCityModelFileList ccmFileList, List<XML.CCMHash> ccmHashes)
        {
            // Get all missing files
            ModelUrl url = Shared.CCF3.ModelUrl.MainURL;
            if (ccmFileList != null)
            {
                if (ccmFileList.CompactBufferFiles != null)
                {
                    foreach (XML.CompactCityModelFile file in ccmFileList.CompactBufferFiles)
                    {
                        if (file.cchash != null && file.size != 0)
                        {
                            this.AddMissingFile(new Pair<string, ModelUrl>(file.name.Replace(".cc", ".zc"), file.Url), file);
                            if (!_dicDuplicateHashes.ContainsKey(file.cchash))
                            {
                                _dicDuplicateHashes.Add(file.cchash, new List<IMissingFile>(1));
                            }
                            _dicDuplicateHashes[file.cchash].Add(file);
                            _lCompleteModelSize += file.size;
                        }
                    }
                }
                if (ccmFileList.CompactGeometryFiles != null)
                {
                    foreach (XML.CompactCityModelFile file in ccmFileList.CompactGeometryFiles)
                    {
                        if (file.cchash != null && file.size != 0)
                        {
                            this.AddMissingFile(new Pair<string, ModelUrl>(file.name.Replace(".cc", ".zc"), file.Url), file);
                            if (!_dicDuplicateHashes.ContainsKey(file.cchash))
                            {
                                _dicDuplicateHashes.Add(file.cchash, new List<IMissingFile>(1));
                            }
                            _dicDuplicateHashes[file.cchash].Add(file);
                            _lCompleteModelSize += file.size;
                        }
                    }
                }
                if (ccmFileList.CompactTexturesFiles != null)
                {
                    foreach (XML.CompactCityModelFile file in ccmFileList.CompactTexturesFiles)
                    {
                        if (file.cchash != null && file.size != 0)
                        {
                            this.AddMissingFile(new Pair<string, ModelUrl>(file.name.Replace(".cc", ".zc"), file.Url), file);
                            if (!_dicDuplicateHashes.ContainsKey(file.cchash))
                            {
                                _dicDuplicateHashes.Add(file.cchash, new List<IMissingFile>(1));
                            }
                            _dicDuplicateHashes[file.cchash].Add(file);
                            _lCompleteModelSize += file.size;
                        }
                    }
                }
                // Overlays go to _dicMissingCcos and are not counted in the total size.
                if (ccmFileList.CompactOverlayFiles != null)
                {
                    foreach (XML.CompactCityModelFile file in ccmFileList.CompactOverlayFiles)
                    {
                        if (file.cchash != null && file.size != 0)
                        {
                            _dicMissingCcos.Add(file.name.Replace(".cc", ".zc"), new Pair<IMissingFile, ModelUrl>(file, url));
                            if (!_dicDuplicateHashes.ContainsKey(file.cchash))
                            {
                                _dicDuplicateHashes.Add(file.cchash, new List<IMissingFile>(1));
                            }
                            _dicDuplicateHashes[file.cchash].Add(file);
                        }
                    }
                }
            }
            // Heaps of older-format models are always attributed to the main source.
            if (ccmHashes != null)
            {
                lock (_dicAvailableCcmHeaps)
                {
                    foreach (XML.CCMHash ccmHash in ccmHashes)
                    {
                        _dicAvailableCcmHeaps.Add(new CCMKey(ccmHash.CCM, url), ccmHash.Hash);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the missing files of a CCF3 CCM for one source. Entries already cached in their
        /// block are not made missing but reported ready at once. All kept entries still count
        /// toward the total size and the duplicate-hash groups. Overlays become missing overlays
        /// keyed by name. Heaps with a hash are announced; heaps with only a URL are sub-models
        /// that ProcessDCCM loads.
        /// </summary>
        private void ProcessCcmFileDataStreaming_3(ModelUrl url, ICompactCityModel ccmHook, CompactCityModel ccm, List<Triple<string, ModelUrl, ICompactCityModel>> ccmFiles)
        {
            // Get all cache files
            Dictionary<BlockIdx, Dictionary<string, DbFileDataLite>> cachedFiles = _cacheManager.GetFiles(ModelUuid(url), ccm.BlocksMinX, ccm.BlocksMaxX, ccm.BlocksMinZ, ccm.BlocksMaxZ, false, false);
            // Cache entries filed under block (0, 0) are not matched against the entry lists.
            cachedFiles.Remove(new BlockIdx(0, 0));

            // Get all missing files
            CompactCityModelEntryList list = ccm.EntryList;
            if (list != null)
            {
                if (list.ZCPList != null)
                {
                    foreach (CompactCityModelEntry file in list.ZCPList)
                    {
                        if (file.cchash != null && file.size != 0)
                        {
                            file.Url = url;
                            bool bMissing = true;
                            if (cachedFiles.Count > 0)
                            {
                                BlockIdx idx;
                                // The block comes from the entry itself or, if that is absent, is
                                // parsed from its name.
                                if (file.BlockIdx != null)
                                {
                                    idx = file.BlockIdx;
                                }
                                else
                                {
                                    idx = new BlockIdx(file.name);
                                }
                                Dictionary<string, DbFileDataLite> filenameSize;
                                if (cachedFiles.TryGetValue(idx, out filenameSize))
                                {
                                    if (filenameSize.ContainsKey(file.name.Replace(".zc", ".cc")))
                                    {
                                        bMissing = false;
                                    }
                                }
                            }

                            // Only entries not found in the cache become missing, keyed by their
                            // zipped name.
                            if (bMissing)
                            {
                                AddMissingFile(new Pair<string, ModelUrl>(file.name.Replace(".cc", ".zc"), file.Url), file);
                            }
                            if (!_dicDuplicateHashes.ContainsKey(file.cchash))
                            {
                                _dicDuplicateHashes.Add(file.cchash, new List<IMissingFile>(1));
                            }
                            _dicDuplicateHashes[file.cchash].Add(file);
                            // Cached entries count toward the total size as well, although only
                            // downloads add to the transferred amount.
                            _lCompleteModelSize += file.size;
                            // Cached files are reported ready immediately, so listeners can use
                            // them before anything streams.
                            if (!bMissing)
                            {
                                CcfFileDescription ccfFileDescription = GetCCFDescriptionFromName(file.name, file.Url);
                                InvokeFileReady(ccfFileDescription, file.name, file.cchash, (int)file.size);
                            }
                        }
                    }
                }
                if (list.ZCTList != null)
                {
                    foreach (CompactCityModelEntry file in list.ZCTList)
                    {
                        if (file.cchash != null && file.size != 0)
                        {
                            file.Url = url;
                            bool bMissing = true;
                            if (cachedFiles.Count > 0)
                            {
                                BlockIdx idx;
                                if (file.BlockIdx != null)
                                {
                                    idx = file.BlockIdx;
                                }
                                else
                                {
                                    idx = new BlockIdx(file.name);
                                }
                                Dictionary<string, DbFileDataLite> filenameSize;
                                if (cachedFiles.TryGetValue(idx, out filenameSize))
                                {
                                    if (filenameSize.ContainsKey(file.name.Replace(".zc", ".cc")))
                                    {
                                        bMissing = false;
                                    }
                                }
                            }

                            if (bMissing)
                            {
                                AddMissingFile(new Pair<string, ModelUrl>(file.name.Replace(".cc", ".zc"), file.Url), file);
                            }
                            if (!_dicDuplicateHashes.ContainsKey(file.cchash))
                            {
                                _dicDuplicateHashes.Add(file.cchash, new List<IMissingFile>(1));
                            }
                            _dicDuplicateHashes[file.cchash].Add(file);
                            _lCompleteModelSize += file.size;
                            if (!bMissing)
                            {
                                CcfFileDescription ccfFileDescription = GetCCFDescriptionFromName(file.name, file.Url);
                                this.InvokeFileReady(ccfFileDescription, file.name, file.cchash, (int)file.size);
                            }
                        }
                    }
                }
            }
            // Each overlay name gains .cco, and the bare name serves as its hash value.
            List<string> overlays = ccm.GetOverlays();
            if (overlays != null)
            {
                foreach (string str in overlays)
                {
                    CompactCityModelEntry entry = new CompactCityModelEntry();
                    entry.name = str + ".cco";
                    entry.cchash = str;
                    entry.Url = url;
                    _dicMissingCcos.Add(entry.name, new Pair<IMissingFile, ModelUrl>(entry, url));
                }
            }
            List<CCMKey> dccmList = new List<CCMKey>();

            // Heaps with a hash become available heaps, and heaps with only a URL are collected as
            // sub-models. A heap with neither is ignored.
            if (ccm.CCMHashes != null)
            {
                lock (_dicAvailableCcmHeaps)
                {
                    foreach (CCMHash ccmHash in ccm.CCMHashes)
                    {
                        // A heap without a source is bound to the ModelUrl instance for its URL
                        // before its key is built.
                        if (ccmHash.ModelUrl == null)
                        {
                            ccmHash.ModelUrl = Shared.CCF3.ModelUrl.GetInstance(ccmHash.Url);
                        }
                        CCMKey key = new CCMKey(ccmHash);
                        if (!string.IsNullOrEmpty(ccmHash.Hash))
                        {
                            _dicAvailableCcmHeaps.Add(key, ccmHash.Hash);
                        }
                        else if (!string.IsNullOrEmpty(ccmHash.Url))
                        {
                            dccmList.Add(key);
                        }
                    }
                }
            }

			WaitForThreads rdy = null;
	        object lockObj = new object();
            // A single sub-model is processed inline on this thread with rdy null. With more than
            // one, each gets its own thread and rdy counts them.
            if (dccmList.Count > 1)
            {
                rdy = new WaitForThreads(dccmList.Count);
            }
            int i = 0;
            foreach (CCMKey key in dccmList)
            {
                if (rdy != null)
                {
                    Thread t = new Thread(new ParameterizedThreadStart(this.ProcessDCCM_async));
	                t.Name = "ProcessDCCM_" + i + " (" + Thread.CurrentThread.ManagedThreadId + ")";
					// rdy also serves as the decompression lock in Extract, so parallel sub-model
					// threads unpack one at a time. lockObj serializes the registration phase.
					object[] pars = { rdy, lockObj, ccmHook, key, ccmFiles };
                    t.Start(pars);
                }
                else
                {
                    ProcessDCCM(rdy, lockObj, (CompactCityModel)ccmHook, key, ccmFiles);
                }
                ++i;
            }
            if (rdy != null)
            {
                // The caller may hold both missing-file locks. They are released while waiting
                // because the worker threads must take them, exited in reverse order and
                // re-entered in the usual order afterwards. The inline case needs no release,
                // because Monitor locks are re-entrant on the same thread.
                bool bMissingFilesHeld = Monitor.IsEntered(_dicMissingFiles);
                bool bMissingCcosHeld = Monitor.IsEntered(_dicMissingCcos);
                if (bMissingCcosHeld)
                {
                    Monitor.Exit(_dicMissingCcos);
                }
                if (bMissingFilesHeld)
                {
                    Monitor.Exit(_dicMissingFiles);
                }
                try
                {
                    rdy.Wait();
                }
                finally
                {
                    if (bMissingFilesHeld)
                    {
                        Monitor.Enter(_dicMissingFiles);
                    }
                    if (bMissingCcosHeld)
                    {
                        Monitor.Enter(_dicMissingCcos);
                    }
                }
            }
        }

        /// <summary>
        /// Receives the point-cloud entries keyed by square. Entries whose square already has
        /// cached files are removed from the caller's dictionary and reported ready. The rest
        /// become missing under their zipped name, and CalculatePriority then includes the
        /// point-cloud manager's distances. Nothing happens for a model opened in place.
        /// </summary>
        internal void StartCPCStreaming(ModelUrl url, Dictionary<GlobalSquareIdx, IMissingFile> dicStreamingEntrys, PointCloudManager manager)
        {
            this._manager = manager;
            if (StreamingRequired)
            {
                Dictionary<GlobalSquareIdx, Dictionary<string, DbFileDataLite>> cachedFiles = _cacheManager.GetCPCFiles(ModelUuid(url), int.MinValue, int.MaxValue, int.MinValue, int.MaxValue, false, false);
                // Queries the whole index range, so every cached point-cloud file of the model is
                // considered.
                if (cachedFiles != null && cachedFiles.Count > 0)
                {
                    foreach (var keyValuePair in cachedFiles)
                    {
                        GlobalSquareIdx idx = keyValuePair.Key;
                        foreach (var keyValuePair2 in keyValuePair.Value)
                        {
                            // Remove the item from the list so that in the end the list only contains the missing items
                            IMissingFile miss;
                            if (!dicStreamingEntrys.TryGetValue(idx, out miss))
                            {
                                continue;
                            }
                            dicStreamingEntrys.Remove(idx);
                            CcfFileDescription ccfFileDescription = GetCCFDescriptionFromName(miss.name, miss.Url);
                            InvokeFileReady(ccfFileDescription, miss.name, miss.cchash, (int) miss.size);
                        }
                    }
                }

                // Whatever is left in the caller's dictionary at this point is exactly the set of
                // squares without cached files.
                foreach (IMissingFile file in dicStreamingEntrys.Values)
                {
                    this.AddMissingFile(new Pair<string, ModelUrl>(file.name.Replace(".cp", ".zp"), file.Url), file);
                }

                _bStreamCPC = StreamingRequired;
            }
        }

        /// <summary>
        /// The thread entry point. It unpacks the argument array built in
        /// ProcessCcmFileDataStreaming_3. Exceptions are logged here, because an unhandled
        /// exception on this thread would end the process.
        /// </summary>
        private void ProcessDCCM_async(object oo)
        {
            try
            {
                object[] o = (object[])oo;
				WaitForThreads rdy = (WaitForThreads)o[0];
                object lockObj = o[1];
                CompactCityModel ccm = (CompactCityModel)o[2];
                CCMKey key = (CCMKey)o[3];
                List<Triple<string, ModelUrl, ICompactCityModel>> ccmFiles = (List<Triple<string, ModelUrl, ICompactCityModel>>)o[4];
                this.ProcessDCCM(rdy, lockObj, ccm, key, ccmFiles);
            }
            catch (StreamingException ex)
            {
                log.Fatal("ProcessDCCM failed", ex);
            }
            catch (Exception exBig)
            {
                log.Fatal("ProcessDCCM failed", exBig);
            }
        }

        /// <summary>
        /// Loads one sub-model CCM from model\model.zcm next to its local path or from its URL. It
        /// is merged only when its tiles and segments per block match the main model and its origin
        /// translation equals the main one; otherwise it is ignored. A merged sub-model gets its
        /// UUID registered, its own cache folder and widened block bounds, its CCM written and
        /// reconciled, and its files collected by a recursive call. ThreadReady is signalled in
        /// finally, so the waiting caller is released even after a failure.
        /// </summary>
        private void ProcessDCCM(WaitForThreads rdy, object lockObj, CompactCityModel ccmHook, CCMKey key, List<Triple<string, ModelUrl, ICompactCityModel>> ccmFiles)
        {
            try
            {
                // The main source uses the model's base URL; any other source uses its own URL.
                string url = key.Url == Shared.CCF3.ModelUrl.MainURL ? this.ModelUrl : key.Url.Url;
                ModelUrl mUrl = key.Url;

                byte[] ccmBytes = null;
                string urlBasePath;
                WebClient client = null;
                // A relative local path is resolved against the main model's base path.
                if (OpenFilesLocal)
                {
                    urlBasePath = Path.GetDirectoryName(url) + @"\";
                    if (!Path.IsPathRooted(urlBasePath))
                    {
                        urlBasePath = System.IO.Path.Combine(this.ModelUrl, urlBasePath);
                    }
                    ccmBytes = File.ReadAllBytes(urlBasePath + @"model\model.zcm");
                }
                else
                {
                    client = new WebClient();
                    client.Proxy = ProxySettings.GetInstance().GetWebRequest(url).Proxy;
                    urlBasePath = url.Substring(0, mUrl.Url.LastIndexOf(@"/") + 1);
                    try
                    {
                        ccmBytes = client.DownloadData(urlBasePath + @"model/model.zcm");
                    }
                    catch (Exception ex)
                    {
                        throw new StreamingException("Es ist ein Problem beim Streamen aufgetreten.\n\n" + ex.Message, ex, StreamingException.ErrorStatus.Unknown);
                    }
                }

                MemoryStream abDecCcm = new MemoryStream();
                // When rdy is present, it also serves as the decompression lock, so parallel
                // sub-model threads extract one at a time.
                Extract(ccmBytes, abDecCcm, rdy);
                abDecCcm.Seek(0, SeekOrigin.Begin);

                ICompactCityModel subCcm;
                XmlSerializer ccmSerializer;
                GetCCMImplementation(abDecCcm, out subCcm, out ccmSerializer);

                CompactCityModel subCcf_3_ccm = (CompactCityModel)subCcm;

                // Acceptance requires equal tile and segment counts and equal origin translations;
                // otherwise the sub-model is skipped.
                bool blockCountIsEqual = true;
                if (subCcf_3_ccm.TilesPerBlock != this.TilesPerBlock)
                {
                    blockCountIsEqual = false;
                }
                else if (subCcf_3_ccm.SegmentsPerBlock != this.SegmentsPerBlock)
                {
                    blockCountIsEqual = false;
                }
                IVertex dccmOrigin = null;
                if (blockCountIsEqual && subCcf_3_ccm.ModelTransformation != null)
                {
                    dccmOrigin = new GeoVector3(subCcf_3_ccm.ModelTransformation.OriginTranslation);
                }
                IVertex superOrigin = new GeoVector3(ccmHook.ModelTransformation.OriginTranslation);
                if (blockCountIsEqual && !superOrigin.Equals(dccmOrigin))
                {
                    blockCountIsEqual = false;
                }

                if (blockCountIsEqual)
                {
                    if (subCcf_3_ccm.CCMHashes != null)
                    {
                        // Sub-model heaps that point to further URLs are dropped, so the recursive
                        // call below finds no more sub-models and nesting stops after one level.
                        List<CCMHash> remove = new List<CCMHash>();
                        foreach (CCMHash ccmHash in subCcf_3_ccm.CCMHashes)
                        {
                            if (!string.IsNullOrEmpty(ccmHash.Url))
                            {
                                remove.Add(ccmHash);
                            }
                        }
                        foreach (CCMHash ccmHash in remove)
                        {
                            subCcf_3_ccm.CCMHashes.Remove(ccmHash);
                        }
                    }

                    // lockObj serializes the registration of parallel sub-models, because the
                    // dictionaries, the block bounds and ccmFiles are plain collections that are
                    // not thread-safe.
                    if (lockObj != null)
                    {
                        Monitor.Enter(lockObj);
                    }
                    // The waiting caller has released the missing-file locks, so they are taken
                    // here for the entries that ProcessCcmFileDataStreaming_3 adds.
                    Monitor.Enter(_dicMissingFiles);
                    Monitor.Enter(_dicMissingCcos);
                    try
                    {
                        this._dicUUIDs.Add(mUrl, subCcm.UUID);
                        this._dicURLs.Add(subCcm.UUID, mUrl);
                        string ccmHash = StreamingQueue.GetMd5Hash(abDecCcm);
                        this._Queue.AddUnzipPath(mUrl, _cacheManager.CachePath + ModelUuid(mUrl) + @"\");
                        this.BlocksMinX = Math.Min(this.BlocksMinX, subCcm.BlocksMinX);
                        this.BlocksMinY = Math.Min(this.BlocksMinY, subCcm.BlocksMinZ);
                        this.BlocksMaxX = Math.Max(this.BlocksMaxX, subCcm.BlocksMaxX);
                        this.BlocksMaxY = Math.Max(this.BlocksMaxY, subCcm.BlocksMaxZ);
                        // The CCF name recorded for a sub-model is CCF_ followed by the number of
                        // registered sources, so the first sub-model gets CCF_2.
                        string strCcmName = this.ProcessCCM(abDecCcm.GetBuffer(), (int)abDecCcm.Length, mUrl, subCcm, ccmHash, "CCF_" + this._dicURLs.Count);

                        if (ccmFiles != null)
                        {
                            ccmFiles.Add(new Triple<string, ModelUrl, ICompactCityModel>(strCcmName, mUrl, subCcm));
                        }

                        if (subCcf_3_ccm.CCMHashes != null)
                        {
                            foreach (CCMHash ccmh in subCcf_3_ccm.CCMHashes)
                            {
                                ccmh.ModelUrl = mUrl;
                            }
                        }

                        this.ProcessCcmFileDataStreaming_3(mUrl, ccmHook, subCcf_3_ccm, ccmFiles);
                    }
                    finally
                    {
                        Monitor.Exit(_dicMissingCcos);
                        Monitor.Exit(_dicMissingFiles);
                        if (lockObj != null)
                        {
                            Monitor.Exit(lockObj);
                        }
                    }

                    // Materials are fetched outside the locks. For a local model the client is
                    // null, and the copy path does not use it.
                    this.DownloadMaterialBMP(client, subCcf_3_ccm, urlBasePath, mUrl);
                }
            }
            finally
            {
                // Always signalled, so rdy.Wait in ProcessCcmFileDataStreaming_3 returns even when
                // this sub-model failed or was rejected.
                if (rdy != null)
                {
                    rdy.ThreadReady();
                }
            }
        }

        /// <summary>
        /// Deletes the source's model folder and its database entry. If the folder cannot be
        /// deleted as a whole, files are deleted one by one and the ones that fail are logged. The
        /// folder is recreated with full permissions either way, ready for ProcessCCM to write
        /// into.
        /// </summary>
        private void ClearModelCache(ModelUrl url)
        {
            string strUuid = ModelUuid(url);
            string strModelPath = _cacheManager.CacheInfo.CachePath + strUuid + @"\model";
            if (Directory.Exists(strModelPath))
            {
                try
                {
                    _cacheManager.RemoveModel(strUuid);
                    Directory.Delete(strModelPath, true);
                }
                catch (Exception)
                {
                    string[] filesInUse = Directory.GetFiles(strModelPath);
                    for (int i = 0; i < filesInUse.Length; i++)
                    {
                        try
                        {
                            File.Delete(filesInUse[i]);
                        }
                        catch (Exception ex)
                        {
                            log.Warn("Could not delete file", ex);
                        }
                    }
                }
            }
            if (!Directory.Exists(strModelPath))
            {
                Directory.CreateDirectory(strModelPath);
                Paths.SetFullDirectoryPermissions(strModelPath);
            }
        }

        public void ClearCompleteModelCache()
        {
            _cacheManager.Purge();
        }

        /// <summary>
        /// Asks again for a file that was expected on disk but is absent. Overlays are taken from
        /// the database into the missing overlays and their record is removed. Other files become
        /// missing from their database record or from the hash and size the caller gives, and are
        /// then queued at priority 100. The priority thread is started if needed.
        /// </summary>
        internal void FileNotOnFilesystem(CcfFileDescription descr, string name, string hash = null, int size = 0, string strAbsolutPath = null)
        {
            //only do something if possible
            if (StreamingRequired)
            {
                log.Debug("FileNotOnFilesystem" + (strAbsolutPath != null ? " (" + strAbsolutPath + ")" : null));
                // Downloading is turned back on, because this file is needed again even if
                // streaming was stopped.
                this._Queue.StopDownloading = false;

                // The overlay's record is looked up by its path relative to the unzip folder.
                if (name.EndsWith(".zco") || name.EndsWith(".cco"))
                {
                    XML.CompactCityModelFile cco = _cacheManager.GetCcoFile(ModelUuid(descr.Url), name.Replace(_Queue.UnzipPath(descr.Url), ""), false, !StreamingRequired);
                    lock (_dicMissingCcos)
                    {
                        if (!_dicMissingCcos.ContainsKey(cco.name.Replace(".cc", ".zc")))
                            _dicMissingCcos.Add(cco.name.Replace(".cc", ".zc"), new Pair<IMissingFile, ModelUrl>(cco, descr.Url));
                    }
                    _cacheManager.RemoveFile(cco.name, ModelUuid(descr.Url));
                }
                else
                {
                    CCFFileType type = GetCcfFileTypeFromName(name);
                    string strFileName = name.Replace(CurrentModelPath(descr.Url), "");
                    DbFileData file = _cacheManager.GetFile(strFileName, ModelUuid(descr.Url), !StreamingRequired);
                    IMissingFile entry = null;
                    lock (_dicMissingFiles)
                    {
                        // Only a file the database knows and that is not already pending is asked
                        // for again. Its database record is removed so the download records it
                        // afresh.
                        if (file != null && !_dicMissingFiles.ContainsKey(new Pair<string, ModelUrl>(file.FileName.Replace(".cc", ".zc"), descr.Url)))
                        {
                            _cacheManager.RemoveFile(file.FileName, ModelUuid(descr.Url));
                            entry = DbFileDataToCompactCityModelFile(file, descr.Url);
                            AddMissingFile(new Pair<string, ModelUrl>(file.FileName.Replace(".cc", ".zc"), entry.Url), entry);
                        }
                    }
                    // A file unknown to the database but with a hash and a size from the caller is
                    // requested as a MissingExtra that carries its block position.
                    if (entry == null && !string.IsNullOrEmpty(hash) && size != 0)
                    {
                        entry = new MissingExtra { BlockX = descr.BlockIndexX, BlockY = descr.BlockIndexZ, cchash = hash, size = size, Url = descr.Url, name = name.Replace(".cc", ".zc") };
                        if (!_dicMissingFiles.ContainsKey(new Pair<string, ModelUrl>(entry.name, descr.Url)))
                        {
                            AddMissingFile(new Pair<string, ModelUrl>(entry.name, entry.Url), entry);
                        }
                    }

                    // The queue entry is followed by BlankoRequest so that a request for it is
                    // issued.
                    if (entry != null)
                    {
                        _Queue.Insert(entry, entry.Url, 100);
                        _Queue.BlankoRequest();
                    }
                }

                // Starts the priority thread if it is not running, so the file is also ranked in
                // later passes.
                if (_threadPriorityCalc == null)
                {
                    StartPriorityCalcThread();
                }
            }
        }

        /// <summary>
        /// Builds a streaming entry from a database record and switches back to the zipped name and
        /// the zipped size.
        /// </summary>
        private IMissingFile DbFileDataToCompactCityModelFile(DbFileData data, ModelUrl url)
        {
            return new CompactCityModelEntry
            {
                cchash = data.Hash,
                name = data.FileName.Replace(".cc", ".zc"),
                size = data.ZipSize,
                Url = url
            };
        }

        private bool IsModelInDatabase(ModelUrl url)
        {
            return _cacheManager.GetModel(ModelUuid(url), !StreamingRequired) != null;
        }

        /// <summary>
        /// Expects the model to be in the database; the only caller checks IsModelInDatabase first.
        /// </summary>
        private bool IsModelUpToDate(ModelUrl url, string ccmHash)
        {
            return _cacheManager.GetModel(ModelUuid(url), !StreamingRequired).Hash == ccmHash;
        }

        /// <summary>
        /// Starts the queue and the priority thread only when something is missing in a streamed
        /// model. Older-format models and models opened in place then announce their overlays.
        /// </summary>
        public void StartStreaming()
        {
            this._bStopFileCopying = false;
            if (StreamingRequired)
            {
                if (_dicMissingFiles.Count > 0 || _dicMissingCcos.Count > 0)
                {
                    this._Queue.StopDownloading = false;
                    this._Queue.StartStreaming();
                    this.StartPriorityCalcThread();
                }
            }
            // For older-format models and models opened in place, every overlay path the database
            // lists whose file exists is reported ready under the main source.
            if (!IsCCF3 || !StreamingRequired)
            {
                //solang es noch alte ccfs gibt...
                string[] ccos = _cacheManager.GetCcoFiles(ModelUuid(), true, !StreamingRequired).ToArray();
                foreach (string strAbsolutePath in ccos)
                {
                    if (File.Exists(strAbsolutePath))
                    {
                        ModelUrl url = Shared.CCF3.ModelUrl.MainURL;
                        CcfFileDescription descr = new CcfFileDescription(CCFFileType.CCO, url);
                        string name = Path.GetFileName(strAbsolutePath);
                        this.InvokeFileReady(descr, name);
                    }
                }
            }
        }

        /// <summary>
        /// Measures camera distances for every block in the rectangle of interest, or in the whole
        /// model when inRect is false, together with each block's tiles and segments. Items out of
        /// view get float.MaxValue, and minDist and maxDist cover only the measured items. Index 0
        /// is skipped on both axes.
        /// </summary>
        private Dictionary<StreamingManager.CcfFileDescription, float> GetDistances(bool inRect, out float minDist, out float maxDist)
        {
            minDist = float.MaxValue;
            maxDist = float.MinValue;
            var dicDistances1 = new Dictionary<StreamingManager.CcfFileDescription, float>();
            bool first = true;
            float fDist;
            int index1, index3, index2, index4;
            lock (_objRectOfInterestLocker)
            {
                // The bounds are copied under the rectangle lock so that one pass works on a
                // consistent rectangle.
                if (inRect)
                {
                    index1 = _rectROI.MinX;
                    index3 = _rectROI.MaxX;
                    index2 = _rectROI.MinY;
                    index4 = _rectROI.MaxY;
                }
                else
                {
                    index1 = BlocksMinX;
                    index3 = BlocksMaxX;
                    index2 = BlocksMinY;
                    index4 = BlocksMaxY;
                }
            }
            ModelUrl url = null; //only sample block for distance calculation -> model source does not matter.
            for (int i = index1; i <= index3; i++)
            {
                if (i == 0)
                    continue;
                for (int j = index2; j <= index4; j++)
                {
                    if (j == 0)
                        continue;
                    BlockIdx bidx = new BlockIdx((short)i, (short)j);
                    IBlock block = this.BlockManager.GetBlock(bidx);
                    if (block == null)
                        continue;

                    // With inRect false, every block counts as visible, so the whole model gets
                    // real distances.
                    if (!inRect || _camera.IsBlockVisible(block))
                    {
                        fDist = _camera.GetDistanceToCam(block);
                        // The first measured item sets both extremes, and later ones widen them.
                        if (first)
                        {
                            minDist = fDist;
                            maxDist = fDist;
                            first = false;
                        }
                        // Each description is a new object whose class does not override Equals,
                        // so every Add uses a fresh key.
                        dicDistances1.Add(new CcfFileDescription(CCFFileType.CCB, new BlockIdx((short)i, (short)j), url), fDist);
                        if (fDist > maxDist)
                        {
                            maxDist = fDist;
                        }
                        else if (fDist < minDist)
                        {
                            minDist = fDist;
                        }
                        // Per-block loops over a square grid: with 4 tiles per block, a visible
                        // block adds 16 tile entries.
                        if (this.TilesPerBlock != 0)
                        {
                            for (int k = 0; k < this.TilesPerBlock; k++)
                            {
                                for (int l = 0; l < this.TilesPerBlock; l++)
                                {
                                    LocalTileIdx tIdx = new LocalTileIdx((byte)k, (byte)l);
                                    if (!inRect || _camera.IsTileVisible(block, tIdx))
                                    {
                                        fDist = _camera.GetDistanceToCam_streaming(block, tIdx);
                                        dicDistances1.Add(new CcfFileDescription(CCFFileType.CCTTile, i, j, k, l, url), fDist);
                                        if (fDist > maxDist)
                                        {
                                            maxDist = fDist;
                                        }
                                        else if (fDist < minDist)
                                        {
                                            minDist = fDist;
                                        }
                                    }
                                    else
                                    {
                                        // Tiles out of view get float.MaxValue, which InsertFiles
                                        // turns into the fixed priority 30.
                                        dicDistances1.Add(new CcfFileDescription(CCFFileType.CCTTile, i, j, k, l, url), float.MaxValue);
                                    }
                                }
                            }
                        }
                        if (this.SegmentsPerBlock != 0)
                        {
                            for (int k = 0; k < this.SegmentsPerBlock; k++)
                            {
                                for (int l = 0; l < this.SegmentsPerBlock; l++)
                                {
                                    LocalSegmentIdx sIdx = new LocalSegmentIdx((byte)k, (byte)l);
                                    if (!inRect || _camera.IsSegmentVisible(block, sIdx))
                                    {
                                        fDist = _camera.GetDistanceToCam_streaming(block, sIdx);
                                        dicDistances1.Add(new CcfFileDescription(CCFFileType.CCTSegment, i, j, k, l, url), fDist);
                                        if (fDist > maxDist)
                                        {
                                            maxDist = fDist;
                                        }
                                        else if (fDist < minDist)
                                        {
                                            minDist = fDist;
                                        }
                                    }
                                    else
                                    {
                                        dicDistances1.Add(new CcfFileDescription(CCFFileType.CCTSegment, i, j, k, l, url), float.MaxValue);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A block out of view gets only its block entry with float.MaxValue; its
                        // tiles and segments are not listed.
                        dicDistances1.Add(new CcfFileDescription(CCFFileType.CCB, new BlockIdx((short)i, (short)j), url), float.MaxValue);
                    }
                }
            }
            return dicDistances1;
        }

        /// <summary>
        /// Turns distances into queue priorities and inserts each matching missing file once for
        /// every source. Overlays are then checked against the server and either reported ready or
        /// queued at priority 70. Returns the number of inserts, which CalculatePriority uses to
        /// decide how many requests to issue.
        /// </summary>
        private int InsertFiles(Dictionary<StreamingManager.CcfFileDescription, float> dicDistances1, float minDist, float maxDist )
        {
            var p = this._Queue.GetParameter();
            float fDist;
            int num = 0;
            foreach (var item in dicDistances1)
            {
                CcfFileDescription descr = item.Key;
                fDist = item.Value;
                float fPri;
                // Items out of view get 30, and equal extremes give 100, which also avoids
                // dividing by zero in Skalieren. Otherwise, with min 10, max 50 and distance 30, a
                // block gets 100 - 15 = 85 from the 0..30 range, and a tile or segment gets 100 -
                // 45 = 55 from the 30..60 range.
                if (item.Value == float.MaxValue)
                {
                    fPri = 30;
                }
                else if (minDist == maxDist)
                {
                    fPri = 100;
                }
                else if (item.Key.Type == CCFFileType.CCB || item.Key.Type == CCFFileType.CCG || item.Key.Type == CCFFileType.CPC)
                {
                    fPri = 100 - Skalieren(minDist, maxDist, fDist, 0, 30);
                }
                else
                {
                    fPri = 100 - Skalieren(minDist, maxDist, fDist, 30, 100 - _iMinPriorityInRect);
                }
                string name;
                // The block part of the file name, such as 4_7, is the same for point clouds and
                // blocks.
                if (descr.Type != CCFFileType.CPC)
                {
                    name = descr.BlockIndexX + "_" + descr.BlockIndexZ;
                }
                else
                {
                    name = descr.BlockIndexX + "_" + descr.BlockIndexZ;
                }
                lock (_dicMissingFiles)
                {
                    foreach (ModelUrl url in this.URLs)
                    {
                        IMissingFile file;
                        switch (descr.Type)
                        {

                            // A block description queues both its geometry file and its raster
                            // file, weighted by the queue's separate factors.
                            case CCFFileType.CCB:
                            case CCFFileType.CCG:
                                if (_dicMissingFiles.TryGetValue(new Pair<string, ModelUrl>(name + ".zcg", url), out file))
                                {
                                    _Queue.Insert(file, file.Url, fPri * p.Ccgfactor);
                                    num++;
                                }
                                if (_dicMissingFiles.TryGetValue(new Pair<string, ModelUrl>(name + ".zcb", url), out file))
                                {
                                    _Queue.Insert(file, file.Url, fPri * p.Ccbfactor);
                                    num++;
                                }
                                break;
                            case CCFFileType.CCTSegment:
                                string strFileName;
                                // CCF3 segment names carry .segment before .zct and older ones do
                                // not; older models have no tiles.
                                if (this.IsCCF3)
                                {
                                    strFileName = name + "_" + descr.IndexX + "_" + descr.IndexZ + ".segment.zct";
                                }
                                else
                                {
                                    strFileName = name + "_" + descr.IndexX + "_" + descr.IndexZ + ".zct";
                                }
                                if (_dicMissingFiles.TryGetValue(new Pair<string, ModelUrl>(strFileName, url), out file))
                                {
                                    _Queue.Insert(file, file.Url, fPri * p.Cctfactor);
                                    num++;
                                }
                                break;
                            case CCFFileType.CCTTile:
                                if (IsCCF3)
                                {
                                    strFileName = name + "_" + descr.IndexX + "_" + descr.IndexZ + ".tile.zct";
                                    if (_dicMissingFiles.TryGetValue(new Pair<string, ModelUrl>(strFileName, url), out file))
                                    {
                                        _Queue.Insert(file, file.Url, fPri * p.Cctfactor);
                                        num++;
                                    }
                                }
                                break;

                            case CCFFileType.CPC:
                                if (_dicMissingFiles.TryGetValue(new Pair<string, ModelUrl>(name + ".zpc", url), out file))
                                {
                                    _Queue.Insert(file, file.Url, fPri * p.Cpcfactor);
                                    num++;
                                }
                                break;
                        }
                    }
                }
            }

            lock (_dicMissingCcos)
            {
                List<string> list = new List<string>();
                foreach (KeyValuePair<string, Pair<IMissingFile, ModelUrl>> kvp in _dicMissingCcos)
                {
                    IMissingFile file = kvp.Value.value1;
                    ModelUrl url = kvp.Value.value2;
                    string strAbsolutPath = System.IO.Path.Combine(RootModelPath(url), @"overlays\" + file.name);
                    // An overlay already on disk is checked against the size and time that the
                    // queue reports for the server copy.
                    if (File.Exists(strAbsolutPath))
                    {
                        var fi = new System.IO.FileInfo(strAbsolutPath);
                        int lengthF = (int)fi.Length;

                        var writeF = fi.LastWriteTime;


                        DateTime? writeT;
                        int lengthT = _Queue.GetFileSize(file, CCFFileType.CCO, false, out writeT);

                        bool consistent = false;
                        // An overlay on disk counts as current only if the reported size is
                        // positive and equals the local length and the reported time is older than
                        // the local write. It is then reported ready and dropped from the missing
                        // overlays instead of being queued at priority 70.
                        if (lengthT > 0 && writeT.HasValue && writeT < writeF && lengthT == lengthF)
                        {
                            consistent = true;
                        }

                        if (consistent)
                        {
                            CcfFileDescription descr = new CcfFileDescription(CCFFileType.CCO, url);
                            this.InvokeFileReady(descr, file.name, file.cchash, (int)file.size);
                            list.Add(kvp.Key);
                            continue;
                        }
                    }
                    _Queue.Insert(file, url, 70);
                    num++;
                }
                foreach (string key in list)
                {
                    _dicMissingCcos.Remove(key);
                }
            }

            // Restarts the priority thread if it has stopped.
            if (_threadPriorityCalc == null)
            {
                this._Queue.StopDownloading = false;
                StartPriorityCalcThread();
            }
            return num;
        }

        /// <summary>
        /// The loop of the priority thread. Each pass rebuilds the queue inside a transaction from
        /// current camera distances, adjusts the slot count after timeouts, issues requests and
        /// raises DownloadingFinished when nothing is left. It then sleeps for RecalculationTime,
        /// and it runs until _bPriorityCalcThreadAbort is set.
        /// </summary>
        private void CalculatePriority()
        {
            DateTime time = DateTime.Now;
            try
            {
                while (!_bPriorityCalcThreadAbort)
                {
                    var iFilesToDownload = 0;
                    try
                    {
                        // The transaction brackets the whole rebuild, so the queue never serves a
                        // half-filled state from this pass.
                        this._Queue.BeginTransaction();

                        //Downgrade rating of old request non free slots to let streaming abort old parameters
                        this._Queue.Downgrade();
                        this._Queue.Purge();
                        this._Queue.Clear();

                        // Distance work is skipped when nothing is missing.
                        if (_dicMissingFiles.Count > 0 || _dicMissingCcos.Count > 0)
                        {
                            float minDist;
                            float maxDist;
                            var x = this.GetDistances(true, out minDist, out maxDist);
                            iFilesToDownload += this.InsertFiles(x, minDist, maxDist);
                            // The point-cloud manager's distances go through the same priority
                            // mapping as blocks.
                            if (_bStreamCPC)
                            {
                                var y = this._manager.GetDistances(true, out minDist, out maxDist);
                                iFilesToDownload += this.InsertFiles(y, minDist, maxDist);
                            }
                        }
                        var p = this._Queue.GetParameter();

                        // At most once per 15 seconds, a timeout seen since the last check lowers
                        // the slot count by two, but only while it is above 12; for example, 16
                        // becomes 14.
                        if ((DateTime.Now - time).TotalSeconds > 15)
                        {
                            if (_bTimeoutOccurred)
                            {
                                _bTimeoutOccurred = false;
                                if (p.Slots > 12)
                                {
                                    p.Slots--;
                                    p.Slots--;
                                }
                            }
                            time = DateTime.Now;
                        }
                        // Issues one request per inserted file, capped by the slot count; 5 files
                        // and 8 slots give 5 requests.
                        for (int k = 0; k < iFilesToDownload && k < p.Slots; k++)
                        {
                            this._Queue.BlankoRequest();
                        }
                        // DownloadingFinished fires once when nothing is pending and something was
                        // added since the last notification.
                        if (iFilesToDownload == 0 && _dicMissingFiles.Count + _dicMissingCcos.Count == 0)
                        {
                            if (_bCallDownloadFinished)
                            {
                                _bCallDownloadFinished = false;
                                _Queue.InvokeDownloadingFinished();
                            }
                        }
                    }
                    catch (ThreadInterruptedException) { }
                    catch (Exception ex)
                    {
                        log.Error("CalculatePriority failed", ex);
                    }
                    finally
                    {
                        // EndTransaction runs even after an error, so each pass closes the
                        // transaction it opened.
                        this._Queue.EndTransaction();
                    }
                    try
                    {
                        // The sleeping flag lets ClosePriorityCalcThread abort the thread instead
                        // of waiting out the interval. An interrupt from RecalculatePriority only
                        // ends the sleep.
                        _bPriorityCalcThreadSleeping = true;
                        Thread.Sleep(_recalculationTime);
                        _bPriorityCalcThreadSleeping = false;
                    }
                    catch (ThreadInterruptedException) { }
                }
            }
            catch (Exception) { }
            finally
            {
                this._bPriorityCalcThreadAbort = false;
            }
        }

        /// <summary>
        /// Maps value linearly from [min, max] onto [destMin, destMax]. With min 10, max 50, value
        /// 30 and the range 0..30, the result is 20 * 30 / 40 + 0 = 15. Equal min and max would
        /// divide by zero, which InsertFiles handles before calling.
        /// </summary>
        private float Skalieren(float min, float max, float value, float destMin, float destMax)
        {
            return (value - min) * (destMax - destMin) / (max - min) + destMin;
        }

        /// <summary>
        /// Returns the cached files of every source inside the rectangle of interest, grouped by
        /// block and skipping sources with none. The differential form returns only the part not
        /// covered by the previous call. Both forms move the remembered rectangle to the current
        /// one.
        /// </summary>
        internal List<Pair<ModelUrl, Dictionary<BlockIdx, Dictionary<string, DbFileDataLite>>>> GetCachedFiles(bool bDifferential)
        {
            Rectangle<short, BlockIdx> rectTemp;
            RectangleBlockGrid rect;
            lock (_objRectOfInterestLocker)
            {
                rect = new RectangleBlockGrid(_rectROI);
            }
            var list = new List<Pair<ModelUrl, Dictionary<BlockIdx, Dictionary<string, DbFileDataLite>>>>();
            // The full form queries the whole current rectangle for every registered source.
            if (!bDifferential)
            {
                foreach (var pair in this._dicUUIDs)
                {
                    ModelUrl url = pair.Key;
                    string uuid = pair.Value;
                    Dictionary<BlockIdx, Dictionary<string, DbFileDataLite>> dicCached = _cacheManager.GetFiles(uuid, rect.MinX, rect.MaxX, rect.MinY, rect.MaxY, true, !StreamingRequired);
                    if (dicCached != null && dicCached.Count > 0)
                    {
                        list.Add(new Pair<ModelUrl, Dictionary<BlockIdx, Dictionary<string, DbFileDataLite>>>(url, dicCached));
                    }
                }
                lock (_objRectOfInterestLocker)
                {
                    _rectROILast = _rectROI;
                }

                return list;
            }
            // Subtract gives the part of the current rectangle outside the previous one, or null
            // when nothing is new, which yields an empty list.
            var rectTemp2 = new RectangleBlockGrid(_rectROILast);
            rectTemp = RectangleBlockGrid.Subtract(rect, rectTemp2);
            lock (_objRectOfInterestLocker)
            {
                _rectROILast = _rectROI;
            }
            if (rectTemp == null)
            {
                return new List<Pair<ModelUrl, Dictionary<BlockIdx, Dictionary<string, DbFileDataLite>>>>();
            }
            foreach (KeyValuePair<ModelUrl, string> pair in _dicUUIDs)
            {
                ModelUrl url = pair.Key;
                string uuid = pair.Value;
                Dictionary<BlockIdx, Dictionary<string, DbFileDataLite>> dicCached = _cacheManager.GetFiles(uuid, rectTemp.MinX, rectTemp.MaxX, rectTemp.MinY, rectTemp.MaxY, true, !StreamingRequired);
                if (dicCached != null && dicCached.Count > 0)
                {
                    list.Add(new Pair<ModelUrl, Dictionary<BlockIdx, Dictionary<string, DbFileDataLite>>>(url, dicCached));
                }
            }
            return list;
        }

        /// <summary>
        /// Stops everything: the copier at its next check, the point-cloud pass, the priority
        /// thread and the queue inside a transaction. It then disconnects the cache database and
        /// empties the missing and heap dictionaries. Any failure is logged as a warning and not
        /// passed on.
        /// </summary>
        public void ClearAllDownloads()
        {
            try
            {
                this._bStopFileCopying = true;
                this._bStreamCPC = false;
                ClosePriorityCalcThread();
                try
                {
                    _Queue.BeginTransaction();
                    _Queue.StopStreaming();
                }
                finally
                {
                    _Queue.EndTransaction();
                    _cacheManager.DisconnectDb();
                    if (_dicDuplicateHashes != null)
                    {
                        _dicDuplicateHashes.Clear();
                    }
                    if (_dicMissingFiles != null)
                    {
                        _dicMissingFiles.Clear();
                    }
                    if (_dicMissingCcos != null)
                    {
                        _dicMissingCcos.Clear();
                    }
                    if (_dicLoadedCcmHeaps != null)
                    {
                        _dicLoadedCcmHeaps.Clear();
                    }
                    if (_dicRequestedCcmHeaps != null)
                    {
                        _dicRequestedCcmHeaps.Clear();
                    }
                    if (_dicAvailableCcmHeaps != null)
                    {
                        _dicAvailableCcmHeaps.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn("ClearAllDownloads failed", ex);
            }
        }

        /// <summary>
        /// When streaming, a file the database knows is reported ready at once; otherwise it is
        /// queued at priority 100 as a MissingExtra and streaming starts. For a model opened in
        /// place, the file is reported ready if it exists next to the model and failed if it does
        /// not.
        /// </summary>
        public void RequestExtra(string strFilename, ModelUrl url)
        {
            //only do something if possible
            if (StreamingRequired)
            {
                DbFileData file = _cacheManager.GetFile(strFilename, ModelUuid(url), !StreamingRequired);
                if (file != null)
                {
                    CcfFileDescription descr = GetCCFDescriptionFromName(strFilename, url);
                    this.InvokeFileReady(descr, strFilename);
                }
                else
                {
                    try
                    {
                        _Queue.BeginTransaction();
                        MissingExtra entry = new MissingExtra();
                        entry.name = strFilename;
                        // The hash is computed from the file name, and the size stays 0 because
                        // nothing is known about the file.
                        entry.cchash = Tools.GetMD5HashAsString(strFilename);
                        entry.size = 0;
                        entry.Url = url;
                        _Queue.Insert(entry, url, 100);
                        lock (_dicMissingFiles)
                        {
                            AddMissingFile(new Pair<string, ModelUrl>(entry.name, url), entry);
                        }
                        this.StartStreaming();
                        this._Queue.BlankoRequest();
                    }
                    finally
                    {
                        _Queue.EndTransaction();
                    }
                }
            }
            else
            {
                var descr = GetCCFDescriptionFromName(strFilename, url);
                var strAbsolutePath = _Queue.UnzipPath(descr.Url) + strFilename;
                if (File.Exists(strAbsolutePath))
                {
                    this.InvokeFileReady(descr, strFilename);
                }
                else
                {
                    this.InvokeFileFailed(descr, strFilename, StreamingStatus.FileNotFound, new FileNotFoundException(strAbsolutePath));
                }
            }
        }

        /// <summary>
        /// The semantic type selects a subfolder below semantic\. A cached or local file reports
        /// progress as 1 of 1 and raises FileReady. A missing local file raises FileFailed, and a
        /// missing streamed file is queued from a separate thread.
        /// </summary>
        public void RequestSemantic(string strFilename, ModelUrl url, string strHash, SemanticType semanticType, SemanticProgressDelegate dele)
        {
            string semanticSubFilePath = Tools.GetSemanticSubFilePath(semanticType);
            if (StreamingRequired)
            {
                DbFileData file = _cacheManager.GetFile(semanticSubFilePath + strFilename, ModelUuid(url), !StreamingRequired);
                if (file != null)
                {
                    if (dele != null)
                    {
                        dele(_Queue.UnzipPath(url) + "semantic\\" + semanticSubFilePath + strFilename, 1, 1);
                    }
                    CcfFileDescription descr = GetCCFDescriptionFromName(strFilename, url);
                    this.InvokeFileReady(descr, semanticSubFilePath + strFilename);
                }
                else
                {
                    // An uncached file is queued from a separate thread, because its size is
                    // looked up through the queue first; the caller returns at once.
                    Thread t = new Thread(InsertMissingSemantic_async);
					t.Name = "RequestSemantic_" + strFilename + url.Url + " (" + Thread.CurrentThread.ManagedThreadId + ")";
					object o = new object[] { strHash, semanticSubFilePath, strFilename, url, dele };
                    t.Start(o);
                }
            }
            else
            {
                string filePath = _Queue.UnzipPath(url) + "semantic\\" + semanticSubFilePath + strFilename;
                var descr = GetCCFDescriptionFromName(strFilename, url);
                if (File.Exists(filePath))
                {
                    if (dele != null)
                    {
                        dele(filePath, 1, 1);
                    }
                    this.InvokeFileReady(descr, semanticSubFilePath + strFilename);
                }
                else
                {
                    this.InvokeFileFailed(descr, strFilename, StreamingStatus.FileNotFound, new FileNotFoundException(filePath));
                }
            }
        }

        /// <summary>
        /// Builds a quality-type entry for the size lookup. It is queued at priority 100 with the
        /// progress delegate and made missing unless it is already pending; streaming then starts.
        /// </summary>
        private void InsertMissingSemantic_async(object o)
        {
            object[] oo = (object[])o;
            string strHash = (string)oo[0];
            string semanticSubFilePath = (string)oo[1];
            string strFilename = (string)oo[2];
            ModelUrl url = (ModelUrl)oo[3];
            SemanticProgressDelegate dele = (SemanticProgressDelegate)oo[4];

            CompactCityModelEntry entry = new CompactCityModelEntry();
            entry.cchash = strHash;
            entry.name = semanticSubFilePath + strFilename;
            entry.Url = url;
            FileData fileInfo = new FileData(entry.name, entry.cchash, entry.Url);
            fileInfo.FileType = CCFFileType.CCQ;
            // If the size lookup fails, the entry keeps size 0.
            bool result = _Queue.GetFileSize(fileInfo, false);
            if (result)
            {
                entry.size = fileInfo.FileSize;
            }
            else
            {
                entry.size = 0;
            }
            try
            {
                _Queue.BeginTransaction();
                _Queue.Insert(entry, url, 100, dele);
                lock (_dicMissingFiles)
                {
                    Pair<string, ModelUrl> pair = new Pair<string, ModelUrl>(entry.name, entry.Url);
                    if (!_dicMissingFiles.ContainsKey(pair))
                    {
                        AddMissingFile(pair, entry);
                    }
                }
                this.StartStreaming();
                this._Queue.BlankoRequest();
            }
            finally
            {
                this._Queue.EndTransaction();
            }
        }

        /// <summary>
        /// When streaming, a heap already in the database is processed directly. Otherwise it is
        /// queued at priority 100 under its zipped name, and DownloadCompletedCallback processes it
        /// after download. A model opened in place processes the heap file directly.
        /// </summary>
        public void RequestCcmHeap(string fileName, string hash, ModelUrl url)
        {
            if (StreamingRequired)
            {
                DbFileData file = _cacheManager.GetFile(fileName.Replace(".zc", ".cc"), ModelUuid(url), !StreamingRequired);
                if (file != null)
                {
                    BeginInvokeProcessCcmHeapReady(fileName.Replace(".zc", ".cc"), url);
                }
                else
                {
                    try
                    {
                        _Queue.BeginTransaction();
                        XML.CompactCityModelFile entry = new XML.CompactCityModelFile();
                        entry.cchash = hash;
                        entry.name = fileName;
                        entry.size = 0;
                        _Queue.Insert(entry, url, 100);
                        lock (_dicMissingFiles)
                        {
                            AddMissingFile(new Pair<string, ModelUrl>(entry.name, url), entry);
                        }
                        this.StartStreaming();

                        this._Queue.BlankoRequest();
                    }
                    finally
                    {
                        _Queue.EndTransaction();
                    }
                }
            }
            else
            {
                BeginInvokeProcessCcmHeapReady(fileName, url);
            }

        }

        private Thread _threadProcessCcmHeapReady;

        /// <summary>
        /// Processes heaps one at a time: the caller blocks until the previous heap thread has
        /// finished, then starts a new one.
        /// </summary>
        private void BeginInvokeProcessCcmHeapReady(string fileName, ModelUrl url)
        {
            Thread thread = _threadProcessCcmHeapReady;
            if (thread != null)
            {
                thread.Join();
            }
            _threadProcessCcmHeapReady = new Thread(new ParameterizedThreadStart(ProcessCcmHeapReady_asyc));
            _threadProcessCcmHeapReady.Name = "ProcessCcmHeapReady (" + Thread.CurrentThread.ManagedThreadId + ")";
            _threadProcessCcmHeapReady.Start(new Pair<string, ModelUrl>(fileName, url));
        }

        /// <summary>
        /// Raises FileReady for the heap before parsing it. Exceptions are logged, aborts are
        /// ignored, and the thread field is cleared in every case.
        /// </summary>
        private void ProcessCcmHeapReady_asyc(object parameter)
        {
            try
            {
                string name = ((Pair<string, ModelUrl>)parameter).value1;
                ModelUrl url = ((Pair<string, ModelUrl>)parameter).value2;
                CcfFileDescription descr = GetCCFDescriptionFromName(name, url);
                string nameDup = name;
                this.InvokeFileReady(descr, nameDup);
                this.ProcessCcmHeapReady(ref descr, nameDup);
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                log.Warn(null, ex);
            }
            finally
            {
                _threadProcessCcmHeapReady = null;
            }
        }

        /// <summary>
        /// Decompresses every entry of the archive in inData into the stream, one after another,
        /// and returns the sum of the sizes reported as each extraction starts. When a lock object
        /// is given, extraction holds it, so callers that share the object decompress one at a
        /// time.
        /// </summary>
        private static int Extract(byte[] inData, Stream stream, object SevenZipExtractorLock)
        {
            bool bIsArchived = false;
            if (inData.Length > 6)
            {
                byte byte0 = inData[0];
                char char1 = (char)inData[1];
                byte byte2 = inData[2];
                byte byte3 = inData[3];
                byte byte4 = inData[4];
                byte byte5 = inData[5];
                bIsArchived = byte0 == 0x37 && char1 == 'z' && byte2 == 0xBC && byte3 == 0xAF && byte4 == 0x27 && byte5 == 0x1C;
            }
            int ccmSize = -1;
            MemoryStream inStream = new MemoryStream(inData);
            // The lock is taken before the extractor is created and released in finally, so a
            // failed extraction does not leave it held.
            if (SevenZipExtractorLock != null)
            {
                Monitor.Enter(SevenZipExtractorLock);
            }
            try
            {
                SevenZipExtractor extractor = new SevenZipExtractor(inStream);
                ccmSize = 0;
                // Sizes are summed in the start event of each file, so the returned value covers
                // every extracted entry.
                extractor.FileExtractionStarted += delegate(object sender, FileInfoEventArgs e)
                {
                    ccmSize += (int)e.FileInfo.Size;
                };

                for (int i = 0; i < extractor.FilesCount; i++)
                {
                    extractor.ExtractFile(i, stream);
                }
            }
            finally
            {
                if (SevenZipExtractorLock != null)
                {
                    Monitor.Exit(SevenZipExtractorLock);
                }
            }
            return ccmSize;
        }

        /// <summary>
        /// Holds one downloaded file's content in memory together with every entry that shares its
        /// hash. All destinations share the stream, so its position is reset around each write.
        /// </summary>
        private class CopyFiles
        {
            private readonly List<IMissingFile> _destinationFiles;
            private readonly string _hash;
            private readonly MemoryStream _sourceFileData;
            private readonly string _sourceFileName;
            private readonly ModelUrl _sourceUrl;
            private readonly int _unzippedSize;

            public CopyFiles(string sourceFileName, ModelUrl sourceUrl, MemoryStream sourceFileData, List<IMissingFile> destinationFiles, string hash, int unzippedSize, int zippedSize)
            {
                _sourceFileName = sourceFileName;
                _sourceUrl = sourceUrl;
                _sourceFileData = sourceFileData;
                _destinationFiles = destinationFiles;
                _hash = hash;
                _unzippedSize = unzippedSize;
            }

            public string SourceFileName
            {
                get { return _sourceFileName; }
            }

            public ModelUrl SourceUrl
            {
                get { return _sourceUrl; }
            }

            public MemoryStream SourceFileData
            {
                get { return _sourceFileData; }
            }

            public List<IMissingFile> DestinationFiles
            {
                get { return _destinationFiles; }
            }

            public string Hash
            {
                get { return _hash; }
            }

            public int UnzippedSize
            {
                get { return _unzippedSize; }
            }

            public int Compare(Pair<IMissingFile, CopyFiles> x, Pair<IMissingFile, CopyFiles> y)
            {
                return Comparer<long>.Default.Compare(x.value1.size, y.value1.size);
            }
        }

        /// <summary>
        /// Orders copy destinations by the camera distance of the block parsed from each name, so
        /// nearer blocks are written first.
        /// </summary>
        private class CopyDuplicateFilesComparer : IComparer<Pair<IMissingFile, CopyFiles>>
        {
            private readonly ICamera _cam;
            private readonly IBlockManager BlockManager;

            public CopyDuplicateFilesComparer(ICamera cam, IBlockManager blockManager)
            {
                _cam = cam;
                BlockManager = blockManager;
            }

            public int Compare(Pair<IMissingFile, CopyFiles> x, Pair<IMissingFile, CopyFiles> y)
            {
                string strNameX = x.value1.name;
                string strNameY = y.value1.name;
                var idxX = new BlockIdx(strNameX);
                var idxY = new BlockIdx(strNameY);
                // Files of the same block compare as equal, as do pairs where either block is not
                // loaded, which leaves their order to the sort.
                if (idxX == idxY)
                {
                    return 0;
                }
                IBlock bX = BlockManager.GetBlock(idxX);
                IBlock bY = BlockManager.GetBlock(idxY);
                if (bX == null || bY == null)
                {
                    return 0;
                }
                float fDistX = _cam.GetDistanceToCam(bX);
                float fDistY = _cam.GetDistanceToCam(bY);
                return Comparer<float>.Default.Compare(fDistX, fDistY);
            }
        }

        /// <summary>
        /// An IMissingFile for requests that do not come from a CCM entry list, such as extras and
        /// files asked for again with a hash and size from the caller.
        /// </summary>
        private class MissingExtra : IMissingFile
        {
            public int BlockX { get; set; }

            public int BlockY { get; set; }

            public string name { get; set; }

            public long size { get; set; }

            public string cchash { get; set; }

            public ModelUrl Url { get; set; }
        }

        /// <summary>
        /// Identifies a model file by type, source and position. Each constructor accepts only its
        /// own family of types and throws otherwise. The class does not override Equals, so two
        /// descriptions of the same file are distinct dictionary keys.
        /// </summary>
        internal class CcfFileDescription
        {
            private readonly int _iBlockIndexX;
            private readonly int _iBlockIndexZ;
            private readonly int _iIndexX;
            private readonly int _iIndexZ;
            private readonly CCFFileType _type;
            private readonly ModelUrl _Url;
            private object _objTag;

            public CcfFileDescription(CCFFileType type, ModelUrl url)
            {
                if (type != CCFFileType.CCF && type != CCFFileType.CCM && type != CCFFileType.CCO && type != CCFFileType.CCL && type != CCFFileType.CCQ && type != CCFFileType.Unknown)
                {
                    throw new InvalidOperationException("Wrong constructor usage for CcfFileDescription");
                }

                _type = type;
                _iBlockIndexX = 0;
                _iBlockIndexZ = 0;
                // -1 marks the absence of a local tile or segment index; ToString relies on it.
                _iIndexX = -1;
                _iIndexZ = -1;
                _objTag = null;
                _Url = url;
            }

            public CcfFileDescription(CCFFileType type, BlockIdx blockIdx, ModelUrl url)
            {
                if (type != CCFFileType.CCG && type != CCFFileType.CCB)
                {
                    throw new Exception();
                }
                _type = type;
                _iBlockIndexX = blockIdx.X;
                _iBlockIndexZ = blockIdx.Y;
                _iIndexX = -1;
                _iIndexZ = -1;
                _objTag = null;
                _Url = url;
            }

            public CcfFileDescription(CCFFileType type, GlobalSquareIdx idx, ModelUrl url)
            {
                if (type != CCFFileType.CPC)
                {
                    throw new Exception();
                }
                _type = type;
                _iBlockIndexX = idx.X;
                _iBlockIndexZ = idx.Y;
                _iIndexX = -1;
                _iIndexZ = -1;
                _objTag = null;
                _Url = url;
            }

            public CcfFileDescription(CCFFileType type, int blockIndexX, int blockIndexZ, int indexX, int indexZ, ModelUrl url)
            {
                switch (type)
                {
                    case (CCFFileType.CCTSegment):
                        break;
                    case (CCFFileType.CCTTile):
                        break;
                    default:
                        throw new Exception();
                }

                _type = type;
                _iBlockIndexX = blockIndexX;
                _iBlockIndexZ = blockIndexZ;
                _iIndexX = indexX;
                _iIndexZ = indexZ;
                _objTag = null;
                _Url = url;
            }

            /// <summary>
            /// Produces strings such as "CCTTile 4_7_1_2" followed by the source; types without a
            /// local index omit that part, giving for example "CCG 4_7".
            /// </summary>
            public override string ToString()
            {
                return _type + " " + _iBlockIndexX + "_" + _iBlockIndexZ + (_iIndexX != -1 && _iIndexZ != -1 ? "_" + _iIndexX + "_" + _iIndexZ : "") + " " + _Url;
            }

            public ModelUrl Url
            {
                get { return _Url; }
            }

            public CCFFileType Type
            {
                get { return _type; }
            }

            public int BlockIndexX
            {
                get { return _iBlockIndexX; }
            }

            public int BlockIndexZ
            {
                get { return _iBlockIndexZ; }
            }

            public int IndexX
            {
                get { return _iIndexX; }
            }

            public int IndexZ
            {
                get { return _iIndexZ; }
            }

            /// <summary>
            /// Holds the parsed heap CCM once ProcessCcmHeapReady has loaded it, so that later
            /// calls can reuse it.
            /// </summary>
            public object Tag
            {
                get { return _objTag; }
                set { _objTag = value; }
            }
        }
    }
}
