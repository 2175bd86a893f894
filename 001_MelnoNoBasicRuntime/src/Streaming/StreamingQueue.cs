/*
 * Schedules, downloads and unpacks the files of a streamed model by priority. Callers Insert files
 * into a wait queue keyed by priority. The ProcessTransferredData thread, woken through
 * _evtProcessData, moves files into a load queue, splits them into byte ranges with
 * CalcSegmentLimits, starts one StreamingTransportService download per range via Case1 and copies
 * each finished range into the file's buffer. A file whose ranges have all arrived moves to
 * _listUnzipping. There the Unzipper thread, woken through _evtUnzipData, decompresses it, checks
 * it and writes it below the folder from UnzipPath, then raises DownloadCompleted or
 * DownloadFailed. The scheduler, SegmentFailed and CancelDownload change the shared priority maps
 * and slot counter only while holding _objQueueLocker; StartStreaming creates both threads, and
 * StopStreaming and Dispose end them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using MelnoNo.BasicRuntime.Utils;
using log4net;
using SevenZip;
using Shared.CCF3;
using Shared.Classes;
using Shared.FeedbackClient;
using Shared.Interfaces;
using Shared.ProxyClient.XML;

namespace MelnoNo.BasicRuntime.Streaming
{
    /// <summary>
    /// Runs a two-stage pipeline: range downloads feed _quTransferredData, and completed files feed
    /// _listUnzipping. A file's hash is its key in every map. Insert looks the hash up in the
    /// loading, waiting and unzipping maps in that order and creates a new entry only when none of
    /// them holds it.
    /// </summary>
    class StreamingQueue
    {
        #region class files

        /// <summary>
        /// Asks the server for the size of url through the proxy-configured request and returns
        /// Content-Length as an int. It returns -1 when the length is missing, or when a
        /// WebException is caught and bThrowError is false. lastModified gets the Last-Modified
        /// header only for HTTP responses and stays null otherwise; exceptions other than
        /// WebException propagate either way.
        /// </summary>
        internal static int GetFileSize(string url, bool bThrowError, out DateTime? lastModified)
        {
            lastModified = null;
            try
            {
                // The response is used only for its headers and is closed right after they are
                // read.
                WebResponse response = ProxySettings.GetInstance().GetWebRequest(url).GetResponse();
                HttpWebResponse httpResponse = response as HttpWebResponse;
                if (httpResponse != null)
                {
                    lastModified = httpResponse.LastModified;
                    // Timestamps from before the year 2012 are discarded, so callers get null
                    // rather than an early date.
                    if (lastModified.Value.Year < 2012) // CCF_VERSION_YEAR
                    {
                        lastModified = null;
                    }
                }
                // ContentLength is -1 when the response carries no length; the check below turns
                // any negative result into exactly -1, which later yields a single open-ended
                // range.
                int fileSize = (int)response.ContentLength;
                response.Close();
                if (fileSize < 0)
                {
                    fileSize = -1;
                }
                return fileSize;
            }
            catch (WebException e)
            {
                if (bThrowError)
                {
                    // The new exception keeps the original as inner exception and copies Status
                    // and Response while adding the url to the message, so GetFileSize(FileData)
                    // can still map Status and the HTTP status code to a StreamingStatus.
                    throw new WebException(e.Message + " (" + url + ")", e, e.Status, e.Response);
                }
            }
            return -1;
        }

        /// <summary>
        /// zippedSize receives FileData.FileSize and unzippedSize the byte count Unzip wrote. For
        /// an overlay archive extracted to disk without CCF3, the unzipped size passed is 0,
        /// because Unzip measures the size only on its other paths.
        /// </summary>
        public delegate void DownloadCompletedHandler(string hash, ModelUrl url,
            string fileName, int zippedSize, int unzippedSize);
        /// <summary>
        /// fileSize is 0 when the failure comes from the size lookup in GetFileSize(FileData), and
        /// the file's known size otherwise.
        /// </summary>
        public delegate void DownloadFailedHandler(string hash, ModelUrl url,
            string fileName, int fileSize, StreamingManager.CCFFileType fileType, StreamingStatus status, Exception exception);

        /// <summary>
        /// Raised each time the scheduler thread wakes from an empty queue while streaming is not
        /// canceled, so handlers can see it many times per model.
        /// </summary>
        public event EventHandler DownloadingStarted;
        /// <summary>
        /// Raised on the Unzipper thread after a file is processed, when the loading, waiting and
        /// unzipping maps are all empty.
        /// </summary>
        public event EventHandler DownloadingFinished;
        public event DownloadCompletedHandler DownloadCompleted;
        public event DownloadFailedHandler DownloadFailed;

        /// <summary>
        /// Monitor behind BeginTransaction and EndTransaction. Monitor is re-entrant, so
        /// SegmentFailed can call CancelDownload while it already holds this lock, and each nested
        /// release undoes one entry.
        /// </summary>
        private readonly object _objQueueLocker = new object();
        /// <summary>
        /// Auto-reset, so each Set releases one WaitOne of the scheduler thread. SegmentCompleted,
        /// BlankoRequest and StopStreaming set it.
        /// </summary>
        private readonly AutoResetEvent _evtProcessData = new AutoResetEvent(false);
        /// <summary>
        /// Wakes the Unzipper. It is set when a finished file is queued and by StopStreaming, so
        /// the loop can notice _bCanceled.
        /// </summary>
        private readonly AutoResetEvent _evtUnzipData = new AutoResetEvent(false);
        /// <summary>
        /// Target folder per model source, filled by AddUnzipPath and resolved by
        /// UnzipPath(ModelUrl).
        /// </summary>
        private readonly Dictionary<ModelUrl, string> _dicUnzipPaths = new CondoningDictionary<ModelUrl, string>();

        private static readonly ILog log = LogManager.GetLogger(typeof(StreamingQueue));

        private StreamingTransportService _downloader;
        internal readonly StreamingManager _manager;
        private readonly ICamera _camera;
        /// <summary>
        /// Finished ranges and empty-hash wake-up entries passed from download callbacks to the
        /// scheduler thread. Every access locks the queue object itself, not _objQueueLocker.
        /// </summary>
        private Queue<TransferredData> _quTransferredData;
        /// <summary>
        /// Complete files waiting for decompression, kept sorted with a FileDataComparer built from
        /// the camera. Index 0 is unpacked next, and the last entry is the one evicted when the
        /// list is full.
        /// </summary>
        private List<FileData> _listUnzipping;
        /// <summary>
        /// Sum of the compressed buffer lengths in _listUnzipping, changed under the list lock;
        /// IsUnzippingQueueFull compares it with MaxUnzipQueueSize.
        /// </summary>
        private int _listUnzippingSizeInbytes;
        /// <summary>
        /// Hash to priority for files between completion and the end of Unzip. Insert skips these
        /// hashes, and the Unzipper needs this map empty before it raises DownloadingFinished.
        /// </summary>
        private CondoningDictionary<string, float> _dicUnzipping;
        /// <summary>
        /// _dicWaiting and _dicLoading map a hash to the priority key of the bucket that holds the
        /// file in _dicWaitQueue or _dicLoadQueue; every move between buckets must update both
        /// sides, or lookups through the index fail.
        /// </summary>
        private CondoningDictionary<string, float> _dicWaiting; // in queue to be downloaded
        private CondoningDictionary<string, float> _dicLoading; // currently downloading
        private string _strMainUnzipPath;
        private CondoningDictionary<string, StreamingManager.SemanticProgressDelegate> _dicSemanticDelegates;
        /// <summary>
        /// Priority buckets of files with at least one range started. The descending comparer makes
        /// key enumeration begin with the highest priority.
        /// </summary>
        private ConcurrentSortedDictionary<float, CondoningDictionary<string, FileData>> _dicLoadQueue;
        /// <summary>
        /// Priority buckets of files not yet started; the scheduler takes the first file of the
        /// first key.
        /// </summary>
        private ConcurrentSortedDictionary<float, CondoningDictionary<string, FileData>> _dicWaitQueue;
        /// <summary>
        /// Read by both worker loops without a lock; StopStreaming sets it to end them and
        /// StartStreaming clears it.
        /// </summary>
        private bool _bCanceled;
        private Thread _threadUnzip;
        private Thread _threadProcessData;
        /// <summary>
        /// Tuning values set in the constructor and partly overwritten by
        /// SetSegmentationDifferences.
        /// </summary>
        private Parameter _param;
        /// <summary>
        /// Range downloads in flight across all files. Case1 adds one, and the scheduler and
        /// SegmentFailed each subtract one per finished or failed range; it is compared with
        /// _param.Slots.
        /// </summary>
        private int _iSlotsInUse;
        /// <summary>
        /// bytesUnzipped and millis accumulate the compressed bytes and elapsed milliseconds of
        /// Unzip calls on the Unzipper thread.
        /// </summary>
        private long bytesUnzipped;
        private long millis;
        /// <summary>
        /// Diagnostic only: the name of the thread that last took _objQueueLocker plus a number for
        /// the call site, with a release marker appended on exit.
        /// </summary>
        private string _strOwner;

        #endregion

        #region class StreamingQueue

        /// <summary>
        /// Sets default tuning and wires the downloader callbacks; no thread starts until
        /// StartStreaming. Segsize and Excess drive CalcSegmentLimits, and Slots and Stretch drive
        /// CalcContingent. Maxload caps how many files load at once. Downgrade, Clearthreshold and
        /// Purgethreshold drive the methods of those names, and the two unzip values drive
        /// IsUnzippingQueueFull.
        /// </summary>
        internal StreamingQueue(StreamingManager parent, ICamera camera)
        {
            _manager = parent;
            _downloader = new StreamingTransportService(this);
            _camera = camera;
            _param.Segsize = 256000; // 256 kB
            _param.Excess = 64000; // 64kB
            _param.Slots = 6;
            _param.Stretch = 1f;
            _param.Maxload = 3;
            _param.Downgrade = 0.75f; // 25%
            _param.Clearthreshold = 5; // 5%
            _param.Purgethreshold = 5; // 5%
            _param.Segmentthreshold = 10; // 10%
            _param.MaxUnzipQueueSize = 10485760; //  10 MB
            _param.MinUnzipQueueLengthBeforeFull = 2;
            _param.Ccgfactor = .99f;
            _param.Ccbfactor = .99f;
            _param.Cctfactor = .65f;
            _param.Cpcfactor = .99f;
            _param.MaxDownloadRetries = 2;
            _quTransferredData = new Queue<TransferredData>();
            _dicSemanticDelegates = new CondoningDictionary<string, StreamingManager.SemanticProgressDelegate>();
            _listUnzipping = new List<FileData>();
            // Both bucket maps sort descending because the scheduler reads the first key as the
            // highest priority.
            _dicWaitQueue = new ConcurrentSortedDictionary<float, CondoningDictionary<string, FileData>>(new DescendingFloatComparer());
            _dicLoadQueue = new ConcurrentSortedDictionary<float, CondoningDictionary<string, FileData>>(new DescendingFloatComparer());
            _dicWaiting = new CondoningDictionary<string, float>();
            _dicLoading = new CondoningDictionary<string, float>();
            _dicUnzipping = new CondoningDictionary<string, float>();
            // Both callbacks run on download threads, so they only enqueue work or take the
            // transaction lock.
            _downloader.SegmentCompleted += SegmentCompleted;
            _downloader.SegmentFailed += SegmentFailed;
        }

        public override string ToString()
        {
            return "StreamingQueue";
        }

        /// <summary>
        /// Forgets the per-source folders but keeps _strMainUnzipPath, so a ModelUrl with a null
        /// Url still resolves.
        /// </summary>
        internal void Reset()
        {
            _dicUnzipPaths.Clear();
        }

        /// <summary>
        /// Cleans up all working data.
        /// </summary>
        internal void Dispose()
        {
            // StopStreaming runs first, so range threads are aborted and both loops are woken with
            // _bCanceled set before the collections they use are released.
            StopStreaming();
            _downloader = null;
            if (_quTransferredData != null)
            {
                lock (_quTransferredData)
                {
                    foreach (TransferredData data in _quTransferredData)
                    {
                        data.Data = null;
                    }
                    _quTransferredData.Clear();
                    _quTransferredData = null;
                }
            }
            if (_dicSemanticDelegates != null)
            {
                lock (_dicSemanticDelegates)
                {
                    _dicSemanticDelegates.Clear();
                    _dicSemanticDelegates = null;
                }
            }
            // _listUnzipping is never set to null, so it is cleared without a null check; the
            // Unzipper also clears it when its loop ends.
            lock (_listUnzipping)
            {
                foreach (FileData data in _listUnzipping)
                {
                    data.Data = null;
                }
                _listUnzipping.Clear();
                _listUnzippingSizeInbytes = 0;
                _dicUnzipping.Clear();
            }
            if (_dicWaitQueue != null)
            {
                lock (_dicWaitQueue)
                {
                    _dicWaitQueue.Clear();
                    _dicWaitQueue = null;
                }
            }
            if (_dicLoadQueue != null)
            {
                lock (_dicLoadQueue)
                {
                    _dicLoadQueue.Clear();
                    _dicLoadQueue = null;
                }
            }
            if (_dicWaiting != null)
            {
                lock (_dicWaiting)
                {
                    _dicWaiting.Clear();
                    _dicWaiting = null;
                }
            }
            if (_dicLoading != null)
            {
                lock (_dicLoading)
                {
                    _dicLoading.Clear();
                    _dicLoading = null;
                }
            }
            if (_dicUnzipping != null)
            {
                lock (_dicUnzipping)
                {
                    _dicUnzipping.Clear();
                    _dicUnzipping = null;
                }
            }


            // The worker threads set these fields to null when they exit, so the references are
            // copied to locals before they are tested and aborted.
            Thread myProcessDataThread = _threadProcessData;
            Thread myUnzipThread = _threadUnzip;
            if (myProcessDataThread != null)
            {
                LogManager.GetLogger(GetType()).Debug("Calling" + myProcessDataThread.Name + ".Abort() in StreamingManager.Dispose()");
                myProcessDataThread.Abort();
                _threadProcessData = null;
            }
            if (myUnzipThread != null)
            {
                LogManager.GetLogger(GetType()).Debug("Calling" + myUnzipThread.Name + ".Abort() in StreamingManager.Dispose()");
                myUnzipThread.Abort();
                _threadUnzip = null;
            }
        }

        #endregion

        #region public members

        /// <summary>
        /// A ModelUrl whose Url is null stands for the main model. Its folder also becomes the
        /// default returned by both UnzipPath overloads.
        /// </summary>
        public void AddUnzipPath(ModelUrl url, string path)
        {
            if (url.Url == null)
            {
                _strMainUnzipPath = path;
            }
            _dicUnzipPaths.Add(url, path);
        }

        public string UnzipPath()
        {
            return _strMainUnzipPath;
        }

        /// <summary>
        /// Unzip and the progress callback append subfolders such as model\ by plain concatenation,
        /// so registered folders need a trailing backslash. An unregistered source with a non-null
        /// Url raises KeyNotFoundException, which Unzip reports as DownloadFailed with UnzipError.
        /// </summary>
        public string UnzipPath(ModelUrl url)
        {
            if (url == null)
            {
                throw new NullReferenceException("url");
            }
            if (url.Url == null)
            {
                return _strMainUnzipPath;
            }
            string path;
            if (!_dicUnzipPaths.TryGetValue(url, out path))
            {
                throw new KeyNotFoundException(url.ToString());
            }
            return path;
        }

        /// <summary>
        /// generate a blanco TransferredData object to make sure the
        /// next data to be downloaded from queue data is loaded 
        /// even if no new data had been downloaded
        /// (an exit occured in perhaps streamingQueueData.ProcessTransferredData())
        /// Free space in queue also allows the main thread to get the
        /// responsibility </summary>
        public void BlankoRequest()
        {
            lock (_quTransferredData)
            {
                // The wake-up entry is added only while the queue holds at most Slots entries,
                // which bounds how many can pile up; the event is set in either case. The
                // scheduler sees the empty Hash, books no segment and goes straight to choosing
                // the next download.
                if (_quTransferredData.Count <= _param.Slots)
                {
                    TransferredData blanko = new TransferredData();
                    blanko.Hash = "";
                    _quTransferredData.Enqueue(blanko);
                }
                _evtProcessData.Set();
            }
        }

        public bool ModelIsLocal
        {
            get;
            set;
        }

        public bool StopDownloading
        {
            get;
            set;
        }

        /// <summary>
        /// Full only when downloading is not stopped, at least MinUnzipQueueLengthBeforeFull files
        /// are queued, and their compressed bytes exceed MaxUnzipQueueSize. With the defaults, two
        /// 6 MB files (12 MB, above 10485760 bytes) count as full, but one 50 MB file alone does
        /// not, so a lone large file is not evicted by this test.
        /// </summary>
        internal bool IsUnzippingQueueFull
        {
            get
            {
                return (!StopDownloading && _listUnzipping.Count >= _param.MinUnzipQueueLengthBeforeFull && _listUnzippingSizeInbytes > _param.MaxUnzipQueueSize);
            }
        }

        /// <summary>
        /// The proxy setting is applied under the transaction lock, and the scheduler reads Segsize
        /// and Slots under the same lock, so it sees both values of one mode. A Segsize of
        /// int.MaxValue makes CalcSegmentLimits issue one open-ended range per file.
        /// </summary>
        public void SetSegmentationDifferences()
        {
            try
            {
                BeginTransaction();
                if (ProxySettings.GetInstance().DontSegment)
                {
                    _param.Segsize = int.MaxValue;
                    _param.Slots = 2;
                }
                else
                {
                    _param.Segsize = 256000; // 256 kB
                    _param.Slots = 6;
                }
            }
            finally
            {
                EndTransaction();
            }
        }

        public void StartStreaming()
        {
            // A thread is created only when its field is null, so a repeated call only resets the
            // flags and segmentation. The slot counter and the unzip byte total are reset only
            // together with a new thread.
            StopDownloading = false;
            _bCanceled = false;
            SetSegmentationDifferences();
            if (_threadProcessData == null)
            {
                _iSlotsInUse = 0;
                _threadProcessData = new Thread(ProcessTransferredData) { IsBackground = true };
                // Thread names carry the creating thread's id and appear in _strOwner and in abort
                // log lines.
                _threadProcessData.Name = "ProcessTransferredData (" + Thread.CurrentThread.ManagedThreadId.ToString() + ")";
                _threadProcessData.Start();
            }
            if (_threadUnzip == null)
            {
                _listUnzippingSizeInbytes = 0;
                _threadUnzip = new Thread(Unzipper) { IsBackground = true };
                _threadUnzip.Name = "Unzip Thread (" + Thread.CurrentThread.ManagedThreadId.ToString() + ")";
                _threadUnzip.Start();
            }
        }

        public void StopStreaming()
        {
            // The flags are set before the lock is taken, so loops waiting on the events exit once
            // the events are set. Range threads of loading files are aborted, and the wait, load
            // and unzipping maps are cleared. Files already in _listUnzipping stay until the
            // Unzipper sees _bCanceled and clears the list on exit.
            StopDownloading = true;
            _bCanceled = true;
            try
            {
                BeginTransaction_private(1);
                _bCanceled = true;
                _evtUnzipData.Set();
                _evtProcessData.Set();
                _dicWaitQueue.Clear();
                _dicWaiting.Clear();
                foreach (KeyValuePair<float, CondoningDictionary<string, FileData>> pair in _dicLoadQueue)
                {
                    foreach (KeyValuePair<string, FileData> pair2 in pair.Value)
                    {
                        foreach (Thread activeThread in pair2.Value.Threads)
                        {
                            if (activeThread != null && activeThread.IsAlive)
                            {
                                LogManager.GetLogger(GetType()).Debug("Calling" + activeThread.Name + ".Abort() in StreamingQueue.StopStreaming()");
                                activeThread.Abort();
                            }
                        }
                    }
                }
                _dicLoadQueue.Clear();
                _dicLoading.Clear();
                _iSlotsInUse = 0;
                _dicUnzipping.Clear();
            }
            finally
            {
                EndTransaction_private();
            }
        }

        #endregion

        #region processing threads

        #region download thread

        private void SegmentFailed(string url, string hash, int from, int to, Thread finishedThread, StreamingStatus status, Exception exception)
        {
            // A timeout that carries an exception only releases the global slot, and the file
            // stays in the load queue. Any other failure releases the slot, cancels the whole file
            // through CancelDownload (re-entering the same lock), drops its progress delegate, and
            // raises DownloadFailed after the lock is released.
            if (exception != null && (status == StreamingStatus.Timeout))
            {
                // thread was aborted after timeout
                try
                {
                    BeginTransaction_private(2);
                    _iSlotsInUse--;
                }
                finally
                {
                    EndTransaction_private();
                }
                return;
            }

            FileData fileData = null;
            try
            {
                BeginTransaction_private(3);
                _iSlotsInUse--;
                // The priority is read from the index first because the load queue is keyed by
                // priority, not by hash.
                float priority = _dicLoading[hash];
                fileData = _dicLoadQueue[priority][hash];
                CancelDownload(hash);
                _dicSemanticDelegates.Remove(hash);
            }
            finally
            {
                EndTransaction_private();
            }
            if (DownloadFailed != null)
            {
                LogManager.GetLogger(GetType()).Warn("SegmentFailed: " + url + " (" + status.ToString() + ", fileData " + ((fileData != null) ? "!= null" : "== null") + ")");
                if (fileData != null)
                {
                    InvokeDownloadFailed(hash, fileData.Url, fileData.Name, fileData.FileSize, fileData.FileType, status, exception);
                }
            }
        }  //   SegmentFailed

        private void SegmentCompleted(byte[] data, string url, string hash, int from,
            int to, Thread finishedThread)
        {
            // Runs on the download thread that fetched bytes from..to, and drops results that
            // arrive after cancelation. Only the queue lock is taken here; all bookkeeping is left
            // to the scheduler thread.
            if (!_bCanceled)
            {
                TransferredData myData = new TransferredData();
                myData.Data = data;
                myData.FinishedThread = finishedThread;
                myData.From = from;
                myData.Hash = hash;
                myData.To = to;
                myData.Url = url;

                lock (_quTransferredData)
                {
                    _quTransferredData.Enqueue(myData);
                    _evtProcessData.Set();
                }
            }
        }  //   SegmentCompleted
        #endregion

        #region unzip thread

        /// <summary>
        /// Single consumer of _listUnzipping. It takes the head entry under the list lock and
        /// subtracts its compressed size from the total. It then unpacks the file outside the lock,
        /// so the scheduler can keep adding, and sleeps on _evtUnzipData when the list is empty.
        /// </summary>
        private void Unzipper()
        {
            FileData data;
            Stopwatch sw;
            int bytesized = 0;

            try
            {
                sw = new Stopwatch();
                // one thread per instance. local thread storage not required
                while (!_bCanceled)
                {
                    if (_listUnzipping.Count > 0)
                    {
                        lock (_listUnzipping)
                        {
                            data = _listUnzipping[0];
                            _listUnzipping.RemoveAt(0);
                            // The size is captured before Unzip, because Unzip may set data.Data
                            // to null to free the compressed buffer early.
                            bytesized = data.Data.Length;
                            _listUnzippingSizeInbytes -= bytesized;
                        }
                        sw.Reset();
                        sw.Start();
                        Unzip(data);
                        sw.Stop();
                        millis += sw.ElapsedMilliseconds;
                        bytesUnzipped += bytesized;
                        data.Data = null;
                        // Unzip has already removed this hash from _dicUnzipping, so the finished
                        // event fires when this was the last file in any stage.
                        if ((_dicLoading.Count == 0) && (_dicWaitQueue.Count == 0) && (_dicUnzipping.Count == 0))
                        {
                            InvokeDownloadingFinished();
                        }
                    }
                    else
                    {
                        _evtUnzipData.WaitOne();
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                LogManager.GetLogger(GetType()).Fatal("Unzipper() loop stopped", e);
            }

            var tmp1 = _listUnzipping;
            if (tmp1 != null)
            {
                lock (tmp1)
                {
                    tmp1.Clear();
                }
            }

            // Clearing the field lets StartStreaming create a new Unzipper.
            _threadUnzip = null;
        }

        internal void InvokeDownloadingStarted()
        {
            if (DownloadingStarted != null)
            {
                DownloadingStarted(this, EventArgs.Empty);
            }
        }

        internal void InvokeDownloadingFinished()
        {
            if (DownloadingFinished != null)
            {
                DownloadingFinished(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Semantic types, unknown files and, for CCF3 models, overlays are written unchanged.
        /// Non-CCF3 overlays are extracted as a whole archive below model\. Every other file is
        /// decompressed into memory and, when it is a model file, has its MD5 compared with
        /// data.Hash. It is then written below model\ or the point cloud folder. Success raises
        /// DownloadCompleted, an exception raises DownloadFailed with UnzipError, and the finally
        /// block drops the hash from _dicUnzipping.
        /// </summary>
        private void Unzip(FileData data)
        {
            bool bCcl = (data.FileType == StreamingManager.CCFFileType.CCL);
            bool bCcq = (data.FileType == StreamingManager.CCFFileType.CCQ);
            bool bCco = (data.FileType == StreamingManager.CCFFileType.CCO);
            bool bUnknown = (data.FileType == StreamingManager.CCFFileType.Unknown);
            bool bCpc = (data.FileType == StreamingManager.CCFFileType.CPC);
            int size = 0;

            SevenZipExtractor ex = null;
            MemoryStream uncompressedStream = null;

            try
            {
                bool bAlreadyDecompressed = false;
                // bAlreadyDecompressed is true when the buffer starts with the six-byte 7z archive
                // signature; buffers of six bytes or fewer are never treated as archives.
                if (data.Data.Length > 6)
                {
                    Byte byteMSB = data.Data[0];
                    char charLSB = (char)data.Data[1];
                    bAlreadyDecompressed = (byteMSB == '7' && charLSB == 'z'
                         && data.Data[2] == 0xBC && data.Data[3] == 0xAF
                         && data.Data[4] == '\'' && data.Data[5] == 0x1C);
                }
                // The same type test later picks the semantic, root or overlay target path, so the
                // two conditions must stay identical.
                if (bCcl || bCcq || bUnknown || (_manager.IsCCF3 && bCco))
                {
                    // semantics are delivered uncompressed
                    uncompressedStream = new MemoryStream(data.Data);
                    size = (int)uncompressedStream.Length;
                }
                else if (bCco)
                {
                    uncompressedStream = new MemoryStream(data.Data);
                    if (bAlreadyDecompressed)
                    {
                        ex = new SevenZipExtractor(uncompressedStream);
                    }
                    else
                    {
                        ex = new SevenZipExtractor(uncompressedStream);
                    }
                }
                else
                {
                    if (bAlreadyDecompressed)
                    {
                        using (MemoryStream compressedStream = new MemoryStream(data.Data))
                        {
                            if (bCpc)
                            {
                                // Point cloud archives are opened with the extractor overload that
                                // also takes a password.
                                ex = new SevenZipExtractor(compressedStream, OurSecretKeyProvider.getSecretKeyString("SECRET_KEY_PLACEHOLDER"));
                            }
                            else
                            {
                                ex = new SevenZipExtractor(compressedStream);
                            }
                            // A single-entry archive lets the output stream be presized to the
                            // entry's uncompressed size. With several entries, all are extracted
                            // back to back into the same stream in entry order.
                            if (ex.FilesCount == 1)
                            {
                                ArchiveFileInfo fi = ex.ArchiveFileData[0];
                                uncompressedStream = new MemoryStream((int)fi.Size);
                            }
                            else
                            {
                                uncompressedStream = new MemoryStream();
                            }
                            for (int i = 0; i < ex.FilesCount; i++)
                            {
                                ex.ExtractFile(i, uncompressedStream);
                            }

                        }
                    }
                    else
                    {
                        using (MemoryStream compressedStream = new MemoryStream(data.Data))
                        {
                            data.Data = null; // compressed data no longer needed, free the memory
                                              // this can be a significant amount of 100+ MB

                            if (bCpc)
                            {
                                ex = new SevenZipExtractor(compressedStream, OurSecretKeyProvider.getSecretKeyString("SECRET_KEY_PLACEHOLDER"));
                            }
                            else
                            {
                                ex = new SevenZipExtractor(compressedStream);
                            }
                            if (ex.FilesCount == 1)
                            {
                                ArchiveFileInfo fi = ex.ArchiveFileData[0];
                                uncompressedStream = new MemoryStream((int)fi.Size);
                            }
                            else
                            {
                                uncompressedStream = new MemoryStream();
                            }
                            for (int i = 0; i < ex.FilesCount; i++)
                            {
                                ex.ExtractFile(i, uncompressedStream);
                            }

                        } // now compressedStream is disposed and the memory is freed

                    }
                }
                // Only model files are checked against data.Hash; semantic, unknown, overlay and
                // point cloud files skip the check. On a mismatch nothing is written and no event
                // is raised; only a warning is logged before the finally block runs.
                uncompressedStream.Position = 0;
                {
                    string hash = uncompressedStream.GetMD5HashAsString();
                    uncompressedStream.Position = 0;
                    if (!bCcl && !bCcq && !bUnknown && !bCco && !bCpc &&
                        hash != data.Hash)
                    {
                        LogManager.GetLogger(GetType()).Warn(data.Name + "has wrong hash: " + hash + " != " + data.Hash);
                        return;
                    }
                    else
                    {
                        // Overlays of non-CCF3 models keep the archive's folder structure. Every
                        // entry name is checked first, and a rooted name or a segment of only dots
                        // and spaces aborts with InvalidDataException. Permissions are then set on
                        // the folder named after the file without its extension;
                        // Directory.GetFiles throws if extraction did not create that folder,
                        // which ends in DownloadFailed.
                        if (bCco && !_manager.IsCCF3)
                        {
                            // Special case: extract onto disk because file access could be needed
                            foreach (ArchiveFileInfo entry in ex.ArchiveFileData)
                            {
                                if (!IsRelativeEntryName(entry.FileName))
                                {
                                    throw new InvalidDataException("Invalid archive entry name: " + entry.FileName);
                                }
                            }
                            if (bAlreadyDecompressed)
                            {
                                ex.ExtractArchive(UnzipPath(data.Url) + @"model\");
                            }
                            else
                            {
                                ex.ExtractArchive(UnzipPath(data.Url) + @"model\");
                            }
                            string folderpath = UnzipPath(data.Url) + @"model\" + Path.GetFileNameWithoutExtension(data.Name);
                            Shared.Assembly.Paths.SetFullDirectoryPermissions(folderpath);
                            foreach (string filepath in Directory.GetFiles(folderpath))
                            {
                                Shared.Assembly.Paths.SetFullFilePermissions(filepath);
                            }
                            if (DownloadCompleted != null)
                            {
                                DownloadCompleted(data.Hash, data.Url, data.Name, data.FileSize, size);
                            }
                        }
                        else
                        {
                            // The file name goes through the same check before it is appended to a
                            // folder.
                            if (!IsRelativeEntryName(data.Name))
                            {
                                throw new InvalidDataException("Invalid file name: " + data.Name);
                            }
                            string filepath = null;
                            // Semantic, root and CCF3 overlay files also drop their progress
                            // delegate here, and their target directory is created when missing;
                            // the point cloud and model branches do not create folders.
                            if (bCcl || bCcq || bUnknown || (_manager.IsCCF3 && bCco))
                            {
                                _dicSemanticDelegates.Remove(data.Hash);
                                if (bUnknown)
                                {
                                    filepath = UnzipPath(data.Url) + data.Name;
                                }
                                else if (!bCco)
                                {
                                    filepath = UnzipPath(data.Url) + @"semantic\" + data.Name;
                                }
                                else
                                {
                                    filepath = UnzipPath(data.Url) + @"overlays\" + data.Name;
                                }
                                if (!Directory.Exists(Path.GetDirectoryName(filepath)))
                                {
                                    Directory.CreateDirectory(Path.GetDirectoryName(filepath));
                                    Shared.Assembly.Paths.SetFullDirectoryPermissions(Path.GetDirectoryName(filepath));
                                }
                                // The slash replacement happens after filepath is built, so it
                                // only changes the name reported through DownloadCompleted.
                                data.Name = data.Name.Replace("/", "\\");
                            }
                            else if (bCpc)
                            {
                                // Replace swaps every occurrence of .z, not only the extension;
                                // for example a.zz.z becomes a.cz.c.
                                filepath = UnzipPath(data.Url) +
                                    CCF3Helper.PointCloudPath + @"\" + data.Name.Replace(".z", ".c");
                            }
                            else
                            {
                                filepath = UnzipPath(data.Url) + @"model\" + data.Name.Replace(".z", ".c");
                            }
                            // Up to three attempts with 100 ms pauses between them. The third
                            // failure is rethrown and reported as UnzipError, and FileMode.Create
                            // truncates any earlier copy of the file.
                            int failCnt = 3;
                            while (true)
                            {
                                try
                                {
                                    using (FileStream fs =
                                        new FileStream(filepath, FileMode.Create, FileAccess.Write, FileShare.None))
                                    {
                                        uncompressedStream.Position = 0;
                                        uncompressedStream.CopyStream(fs);
                                        size = (int)uncompressedStream.Length;
                                    }
                                    break;
                                }
                                catch (Exception)
                                {
                                    if (--failCnt == 0)
                                        throw;
                                    Thread.Sleep(100);
                                }
                            }
                            Shared.Assembly.Paths.SetFullFilePermissions(filepath);
                            if (DownloadCompleted != null)
                            {
                                DownloadCompleted(data.Hash, data.Url, data.Name, data.FileSize, size);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are reported with the FileData's own size and type; the hash leaves
                // _dicUnzipping here and again in finally.
                LogManager.GetLogger(GetType()).Error("Unzip failed", e);
                if (_dicUnzipping != null)
                {
                    lock (_dicUnzipping)
                    {
                        _dicUnzipping.Remove(data.Hash);
                    }
                }
                InvokeDownloadFailed(data.Hash, data.Url, data.Name, data.FileSize, data.FileType, StreamingStatus.UnzipError, e);
            }
            finally
            {
                if (ex != null)
                {
                    ex.Dispose();
                }
                if (uncompressedStream != null)
                {
                    uncompressedStream.Dispose();
                }
                if (_dicUnzipping != null)
                {
                    lock (_dicUnzipping)
                    {
                        _dicUnzipping.Remove(data.Hash);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for rooted names and for names with a segment of two or more characters
        /// made only of dots and spaces, such as .. or ". ."; a single . is allowed. Both slash
        /// kinds split the name, so a/../b and a\..\b are rejected while semantic\x.ccl passes. An
        /// empty or null name counts as relative.
        /// </summary>
        private static bool IsRelativeEntryName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return true;
            }
            if (Path.IsPathRooted(name))
            {
                return false;
            }
            foreach (string part in name.Split('/', '\\'))
            {
                if (part.Length > 1 && part.TrimEnd(' ', '.').Length == 0)
                {
                    return false;
                }
            }
            return true;
        }

        private void InvokeDownloadFailed(string hash, ModelUrl url,
            string fileName, int fileSize, StreamingManager.CCFFileType fileType, StreamingStatus status, Exception exception)
        {
            if (DownloadFailed != null)
            {
                DownloadFailed(hash, url, fileName, fileSize, fileType, status, exception);
            }
        }
        #endregion
        #endregion

        #region static helpers

        /// <summary>
        /// Hashes the whole content from the start of the buffer, whatever Position is, through
        /// GetBuffer. GetBuffer throws UnauthorizedAccessException for a MemoryStream built over an
        /// array without a visible buffer. BitConverter formats the digest as uppercase hex pairs
        /// joined by hyphens.
        /// </summary>
        public static string GetMd5Hash(MemoryStream ms)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5 =
                new System.Security.Cryptography.MD5CryptoServiceProvider();
            return BitConverter.ToString(md5.ComputeHash(ms.GetBuffer(), 0, (int)ms.Length));
        }

        public static string GetMd5Hash(byte[] b)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5 =
                new System.Security.Cryptography.MD5CryptoServiceProvider();
            return BitConverter.ToString(md5.ComputeHash(b, 0, b.Length));
        }

        /// <summary>
        /// Allocates a buffer for the stream's full Length but reads from the current Position.
        /// </summary>
        public static string GetMd5Hash(FileStream ms)
        {
            byte[] b = new byte[ms.Length];
            ms.Read(b, 0, (int)ms.Length);
            return GetMd5Hash(b);
        }

        #endregion

        #region private helper methods

        /// <summary>
        /// Splits the bytes from offset to the end of the file into ranges of Segsize and folds a
        /// short tail into the previous range. With Segsize 256000, Excess 64000 and FileSize
        /// 560000 at offset 0: 560000/256000+1 = 3, but the remainder 48000 is below Excess, so 2
        /// ranges remain, [0,255999] and [256000,559999] after the end is clamped. FileSize 600000
        /// leaves remainder 88000, so it keeps 3 ranges, the last being [512000,599999].
        /// </summary>
        private void CalcSegmentLimits(FileData data, int offset)
        {
            int numSegments = 1;
            if (_param.Segsize < int.MaxValue)
            {
                // A size of zero or less gets one range whose end becomes 2147483646 below; with
                // Segsize at int.MaxValue every file is one range.
                if (data.FileSize > 0)
                {
                    numSegments = (data.FileSize - offset) / _param.Segsize + 1;
                    if (((data.FileSize - offset) > _param.Segsize) && ((data.FileSize - offset) % _param.Segsize < _param.Excess))
                    {
                        numSegments--;
                    }
                }
                else
                {
                    // download in only one segment if we do not know the file size yet
                    numSegments = 1;
                }
            }

            int[][] limitsOld = data.SegmentLimits;
            int oldPending = 0;
            // With offset above zero, the ranges already issued (NumSegments minus
            // PendingSegments) stay at the front and the new ones are appended after them. Case1's
            // index NumSegments - PendingSegments then points at the first new range.
            if (offset > 0)
            {
                oldPending = data.NumSegments-data.PendingSegments;
                data.NumSegments = data.NumSegments-data.PendingSegments + numSegments;
            }
            else
            {
                data.NumSegments = numSegments; // set numSegments only if this is the first init
                                                // -> data.Data contains only results of one file
            }
            data.PendingSegments = numSegments;
            data.SegmentLimits = new int[data.NumSegments][];
            if (offset > 0)
            {
                for (int i = 0; i < oldPending; i++)
                {
                    data.SegmentLimits[i] = new int[2];
                    data.SegmentLimits[i][0] = limitsOld[i][0];
                    data.SegmentLimits[i][1] = limitsOld[i][1];
                }
            }
            for (int i = 0; i < numSegments; i++)
            {
                data.SegmentLimits[oldPending+i] = new int[2];
                if (_param.Segsize == int.MaxValue)
                {
                    data.SegmentLimits[oldPending + i][0] = offset;
                    data.SegmentLimits[oldPending + i][1] = int.MaxValue;
                }
                else
                {
                    // Range i covers i*Segsize+offset through (i+1)*Segsize-1+offset, inclusive at
                    // both ends, which matches the From/To pair handed to the downloader.
                    data.SegmentLimits[oldPending + i][0] = i * _param.Segsize + offset;
                    data.SegmentLimits[oldPending + i][1] = (i + 1) * _param.Segsize - 1 + offset;
                }
            }
            if (data.FileSize > 0)
            {
                data.SegmentLimits[(data.NumSegments) - 1][1] = data.FileSize-1;
            }
            else
            {
                data.SegmentLimits[(data.NumSegments) - 1][1] = 2147483646; // int.MaxValue -1;
            }
            if (data.SegmentLimits[(data.NumSegments) - 1][0] > data.SegmentLimits[(data.NumSegments) - 1][1])
            {
                data.SegmentLimits[(data.NumSegments) - 1][0] = data.SegmentLimits[(data.NumSegments) - 1][0];
            }

            // Per-range counters start at zero for all ranges, including kept ones.
            data.SegmentDownloadCount = new int[data.NumSegments];
        }

        /// <summary>
        /// Scheduler loop. Each pass takes one queue entry, then, holding the transaction lock,
        /// books a finished range into its file and starts at most one new range. It tries, in
        /// order, the same file, a better waiting file, more ranges of the current file, other
        /// loading files, and any waiting file. Every continue or break inside the inner try passes
        /// through finally, so the lock is released once per pass.
        /// </summary>
        private void ProcessTransferredData()
        {
            bool bCaughtException = false;
            TransferredData transferredData = null;
            try
            {
                FileDataComparer comparer = new FileDataComparer(_camera);
                while (!_bCanceled)
                {
                    int cnt;
                    lock (_quTransferredData)
                    {
                        cnt = _quTransferredData.Count;
                    }
                    // The thread blocks until a segment, a wake-up entry or StopStreaming sets the
                    // event; if it then finds the queue still empty, the pass simply repeats.
                    if (cnt == 0)
                    {
                        _evtProcessData.WaitOne();
                        if (!_bCanceled)
                        {
                            InvokeDownloadingStarted();
                        }
                    }

                    if (_bCanceled) break;
                    lock (_quTransferredData)
                    {
                        if (_quTransferredData.Count == 0)
                        {
                            continue;
                        }
                        transferredData = _quTransferredData.Dequeue();
                    }
                    FileData fileData = null;
                    try
                    {
                        BeginTransaction_private(4);
                        if (_bCanceled) break;
                        if (!string.IsNullOrEmpty(transferredData.Hash))
                        {
                            // Every real segment frees one global slot, even when its file was
                            // canceled meanwhile; in that case the hash is no longer loading and
                            // the pass ends.
                            _iSlotsInUse--;
                            if (!_dicLoading.ContainsKey(transferredData.Hash))
                            {
                                continue;
                            }
                            // data.Hash is hash of segment in segmented file
                            float priority = _dicLoading[transferredData.Hash];
                            fileData = _dicLoadQueue[priority][transferredData.Hash];
                            // The finished thread no longer needs to be aborted on cancel, so it
                            // leaves the file's thread list.
                            fileData.Threads.Remove(transferredData.FinishedThread);
                            if (fileData.Data == null || fileData.Data.Length == 0)
                            {
                                // If the size lookup gave no size, the buffer is sized from the
                                // segment's To value.
                                if( fileData.FileSize <= 0) // sometimes head request goes wrong
                                {
                                    fileData.FileSize = transferredData.To;
                                }
                                fileData.Data = new byte[fileData.FileSize];
                            }
                            // Each segment lands at its From offset, so ranges may arrive in any
                            // order.
                            Buffer.BlockCopy(transferredData.Data, 0, fileData.Data, transferredData.From, transferredData.Data.Length);
                            fileData.SlotsInUse--;
                            fileData.CompletedSegments++;
                            StreamingManager.SemanticProgressDelegate del;
                            // The progress callback gets a semantic\ path for any file type, along
                            // with completed and total range counts.
                            if (_dicSemanticDelegates.TryGetValue(fileData.Hash, out del) && del != null)
                            {
                                del(UnzipPath(fileData.Url) + @"semantic\" + fileData.Name, fileData.CompletedSegments, fileData.NumSegments);
                            }
                            // The file is complete once every range set up by CalcSegmentLimits
                            // has arrived.
                            if (fileData.CompletedSegments == fileData.NumSegments)
                            {
                                FileData tmp = null;
                                // _listUnzipping is locked before _dicUnzipping here and in
                                // CancelDownload, which keeps a single lock order.
                                lock (_listUnzipping)
                                {
                                    // the decompressed data does no longer count in the max file size
                                    _listUnzippingSizeInbytes += fileData.Data != null ? fileData.Data.Length : 0;
                                    _listUnzipping.Add(fileData);
                                    _listUnzipping.Sort(comparer);
                                    lock (_dicUnzipping)
                                    {
                                        _dicUnzipping[fileData.Hash]=fileData.Priority;
                                        // When the unzip list is full after this addition, the
                                        // last entry in comparer order is evicted, which may be
                                        // this file or another one. Semantic (CCQ) and overlay
                                        // (CCO) completions never trigger eviction. The evicted
                                        // file is queued again below as a new waiting entry, so it
                                        // is downloaded again from scratch.
                                        if (IsUnzippingQueueFull && fileData.FileType != StreamingManager.CCFFileType.CCQ && fileData.FileType != StreamingManager.CCFFileType.CCO)
                                        {
                                            // do not re-unzip or schedule semantics or overlays, since they don't affect
                                            // the visible rendering, except when user selects them and there's nothing to
                                            // delay their creation otherwise
                                            // kick out the last file
                                            tmp = _listUnzipping[_listUnzipping.Count - 1];
                                            _listUnzipping.RemoveAt(_listUnzipping.Count - 1);
                                            _listUnzippingSizeInbytes -= tmp.Data.Length;
                                            _dicUnzipping.Remove(tmp.Hash);
                                        }
                                    }
                                    _evtUnzipData.Set(); // start decompressing thread
                                }
                                // The file leaves the load maps before Insert runs. If the evicted
                                // file is this one, Insert would otherwise find its hash in
                                // _dicLoading, only reprioritize it, and never queue it again.
                                _dicLoadQueue[fileData.Priority].Remove(fileData.Hash);
                                if (_dicLoadQueue[fileData.Priority].Count == 0)
                                {
                                    _dicLoadQueue.Remove(fileData.Priority);
                                }

                                _dicLoading.Remove(fileData.Hash);
                                if (tmp != null)
                                {
                                    LogManager.GetLogger(GetType()).Info("Unzip queue full: reinserting " + tmp.Name);
                                    Insert(tmp);
                                }
                            }
                        }
                        else
                        {
                            // A wake-up entry gets a placeholder FileData with an empty hash, so
                            // the scheduling below can run without a finished segment.
                            ModelUrl mu = ModelUrl.MainURL;
                            fileData = new FileData("", "", mu);
                        }
                        if (_bCanceled) break;
                        // check download slots
                        if (_iSlotsInUse >= _param.Slots)
                        {
                            // With all global slots busy, the pass stops here unless this file has
                            // ranges left and none in flight; in that case Case1 below still
                            // starts its next range.
                            if (fileData.PendingSegments == 0 || fileData.SlotsInUse > 0 || fileData.Hash == "")
                            {
                                continue;
                            }
                        }
                        // Snapshots of the priority keys; index 0 is the highest priority because
                        // both maps sort descending.
                        float[] prioritiesW = new float[_dicWaitQueue.Count];
                        float[] prioritiesL = new float[_dicLoadQueue.Count];
                        _dicWaitQueue.Keys.CopyTo(prioritiesW, 0);
                        _dicLoadQueue.Keys.CopyTo(prioritiesL, 0);

                        // case 1: Deliver segments which are waiting on behalf of currently active downloads
                        // regardles of priorities.
                        // When a download is finished the slot should be used for a pending download on the
                        // same file instead of starting a new download (the lowest priority of the
                        // data that has been already downloaded is taken to evaluate the data of the downloading file).
                        if (fileData.SlotsInUse == 0 && fileData.PendingSegments > 0)
                        {
                            Case1(fileData);
                            continue;
                        }
                        // A waiting file may start while fewer than Maxload files are loading.
                        // This happens when nothing is loading, or when the top waiting priority
                        // beats the top loading one, and only if the current file cannot use
                        // another slot.
                        if (_dicLoading.Count < _param.Maxload && _dicWaiting.Count > 0)
                        {
                            if (_dicLoading.Count == 0 || (prioritiesW.Length > 0 && prioritiesL.Length > 0 && prioritiesW[0] > prioritiesL[0]))
                            {
                                if (fileData.SlotsInUse >= fileData.MaxSlots || fileData.PendingSegments == 0)
                                {
                                    FileData fileToLoad = null;
                                    // Takes the first file of the top waiting bucket; an empty
                                    // bucket leaves fileToLoad null and ends the pass.
                                    foreach (KeyValuePair<string, FileData> pair in _dicWaitQueue[prioritiesW[0]])
                                    {
                                        fileToLoad = pair.Value;
                                        break;
                                    }
                                    if (fileToLoad == null)
                                    {
                                        continue;
                                    }
                                    // An emptied bucket is removed, so its priority does not
                                    // linger as a key.
                                    _dicWaitQueue[prioritiesW[0]].Remove(fileToLoad.Hash);
                                    if (_dicWaitQueue[prioritiesW[0]].Count == 0)
                                    {
                                        _dicWaitQueue.Remove(prioritiesW[0]);
                                    }
                                    _dicWaiting.Remove(fileToLoad.Hash);
                                    // A file of size 0 is sized first. If that fails, the file has
                                    // already left the wait maps, so it is dropped and a wake-up
                                    // entry keeps the loop going. A size of -1 from the server
                                    // passes and yields one open-ended range.
                                    if (fileToLoad.FileSize == 0 && !GetFileSize(fileToLoad, true))
                                    {
                                        BlankoRequest();
                                        continue;
                                    }
                                    CalcSegmentLimits(fileToLoad, 0);
                                    // A known size gets its full buffer now; an unknown size gets
                                    // an empty array that the first arriving segment replaces.
                                    fileToLoad.Data = fileToLoad.FileSize > 0 ? new byte[fileToLoad.FileSize] : new byte[0];
                                    Case2(fileToLoad);
                                    // The file enters the load maps only after its first range has
                                    // started.
                                    _dicLoading[fileToLoad.Hash] = fileToLoad.Priority;
                                    if (!_dicLoadQueue.ContainsKey(fileToLoad.Priority))
                                    {
                                        _dicLoadQueue.Add(fileToLoad.Priority, new CondoningDictionary<string, FileData>());
                                    }
                                    _dicLoadQueue[fileToLoad.Priority].Add(fileToLoad.Hash, fileToLoad);
                                    continue;
                                }
                            }
                        }
                        // The current file still has ranges left and is below its MaxSlots
                        // contingent.
                        if (fileData.PendingSegments > 0 && fileData.SlotsInUse < fileData.MaxSlots)
                        {
                            Case3(fileData);
                            continue;
                        }
                        // case 2: deliver download which is currently processed but the minimum is reached
                        // check active queue for priority ranking
                        if (_dicLoading.Count > 0)
                        {
                            // Walks the loading files from the highest priority down, and the
                            // first one with pending ranges and a free contingent gets a range
                            // (Case4). If no such file exists, the highest-priority file with
                            // pending ranges gets one anyway (Case5), beyond its contingent.
                            bool broke = false;
                            // float.MinValue marks that no loading file with pending ranges has
                            // been found yet.
                            float tmpPriority = float.MinValue;
                            string tmpHash = "";
                            foreach (float priority in prioritiesL)
                            {
                                foreach (FileData tmpFileData in _dicLoadQueue[priority].Values)
                                {
                                    if (tmpFileData.PendingSegments > 0)
                                    {
                                        if (tmpPriority == float.MinValue)
                                        {
                                            tmpPriority = priority;
                                            tmpHash = tmpFileData.Hash;
                                        }
                                        if (tmpFileData.SlotsInUse < tmpFileData.MaxSlots)
                                        {
                                            Case4(tmpFileData);
                                            broke = true;
                                            break;
                                        }
                                    }
                                }
                                if (broke) break;
                            }
                            if (broke)
                            {
                                continue;
                            }
                            else if (tmpPriority != float.MinValue)
                            {
                                FileData tmpFileData = _dicLoadQueue[tmpPriority][tmpHash];
                                Case5(tmpFileData);
                                continue;
                            }
                        }
                        // case 3: Deliver segments of waiting downloads to slots which become available
                        // by processing the download with the highest priority rate
                        if ((_dicWaiting.Count > 0) && (_iSlotsInUse < _param.Slots))
                        {
                            //  when slot are less than queue, data is not transmitted anymore
                            if (prioritiesW.Length == 0)
                            {
                                // The waiting index still has entries but no bucket remains, so
                                // the index is cleared and a wake-up entry is queued.
                                _dicWaiting.Clear();
                                BlankoRequest();
                                continue;
                            }

                            // Same start-up sequence as the Maxload branch above, ending in Case6,
                            // but gated only by free global slots.
                            FileData fileToLoad = null;
                            foreach (KeyValuePair<string, FileData> pair in _dicWaitQueue[prioritiesW[0]])
                            {
                                fileToLoad = pair.Value;
                                break;
                            }
                            _dicWaitQueue[prioritiesW[0]].Remove(fileToLoad.Hash);
                            if (_dicWaitQueue[prioritiesW[0]].Count == 0)
                            {
                                _dicWaitQueue.Remove(prioritiesW[0]);
                            }
                            _dicWaiting.Remove(fileToLoad.Hash);
                            if (fileToLoad.FileSize == 0 && !GetFileSize(fileToLoad, true))
                            {
                                BlankoRequest();
                                continue;
                            }
                            CalcSegmentLimits(fileToLoad, 0);
                            fileToLoad.Data = fileToLoad.FileSize > 0 ? new byte[fileToLoad.FileSize] : new byte[0];
                            Case6(fileToLoad);
                            _dicLoading[fileToLoad.Hash] = fileToLoad.Priority;
                            if (!_dicLoadQueue.ContainsKey(fileToLoad.Priority))
                            {
                                _dicLoadQueue.Add(fileToLoad.Priority, new CondoningDictionary<string, FileData>());
                            }
                            _dicLoadQueue[fileToLoad.Priority].Add(fileToLoad.Hash, fileToLoad);
                        }
                    }
                    finally
                    {
                        EndTransaction_private();
                    }
                }

            }
            catch (ThreadAbortException)
            {
            }
            catch (OutOfMemoryException e)
            {
                // After running out of memory, the usage mode is lowered and the queue is kept.
                // The entry being processed is put back, and StartStreaming starts a fresh
                // scheduler thread.
                LogManager.GetLogger(GetType()).Fatal("ProcessTransferredData() loop stopped", e);
                bCaughtException = true;
                MemoryModeManager.DecrementUsageMode();
            }
            catch (Exception e)
            {
                LogManager.GetLogger(GetType()).Fatal("ProcessTransferredData() loop stopped", e);
                LastChanceExceptionHandler.ProcessException("Error in ProcessTransferredData", e, false);
            }
            if (!bCaughtException)
            {
                // On any other exit, pending segments are discarded.
                var tmpQueue = _quTransferredData;
                if (tmpQueue != null)
                {
                    lock (tmpQueue)
                    {
                        tmpQueue.Clear();
                    }
                }
            }
            // Cleared before StartStreaming, so that call creates a new thread.
            _threadProcessData = null;
            if (bCaughtException)
            {
                // The dequeued entry goes back to the queue, so the restarted thread processes it
                // again.
                if( transferredData != null)
                   _quTransferredData.Enqueue(transferredData); // prevent earlier removal by clear
                StartStreaming();
            }
        }

        /// <summary>
        /// Fills data.FileSize from the file system or a header request, and returns false only
        /// when that throws. The path is the source URL (or the manager's model URL), then the type
        /// subfolder, then the name. It uses backslashes for local models and slashes otherwise. A
        /// -1 size from the remote lookup is stored and still returns true.
        /// </summary>
        internal bool GetFileSize(FileData data, bool bErrorHandling)
        {
            string getFileSizeUrl = null;
            try
            {
                string urlAddon = "";
                string slash = ModelIsLocal ? @"\" : @"/";
                string url = data.Url.Url ?? _manager.ModelUrl;
                switch (data.FileType)
                {
                    case StreamingManager.CCFFileType.CCL:
                    case StreamingManager.CCFFileType.CCQ:
                        urlAddon = "semantic" + slash;
                        break;
                    case StreamingManager.CCFFileType.CCO:
                        urlAddon = "overlays" + slash;
                        break;
                    case StreamingManager.CCFFileType.Unknown:
                        urlAddon = "";
                        break;
                    case StreamingManager.CCFFileType.CPC:
                        urlAddon = CCF3Helper.PointCloudPath + slash;
                        break;
                    default:
                        urlAddon = "model" + slash;
                        break;
                }
                getFileSizeUrl = url + urlAddon + data.Name;
                DateTime? lastModified;
                if (ModelIsLocal)
                {
                    string fileName = getFileSizeUrl;
                    if (!Path.IsPathRooted(fileName))
                    {
                        fileName = Path.Combine(_manager.ModelUrl, fileName);
                    }
                    data.FileSize = (int)(new FileInfo(fileName).Length);
                }
                else
                {
                    data.FileSize = GetFileSize(getFileSizeUrl, true, out lastModified);
                }
            }
            catch (Exception e)
            {
                if (bErrorHandling)
                {
                    LogManager.GetLogger(GetType()).Warn("GetFileSize failed (" + getFileSizeUrl + ")", e);
                    // HTTP 404 becomes FileNotFound and 408 becomes Timeout, while other HTTP
                    // codes keep Unknown. A transport timeout is Timeout, and other web failures
                    // and other errors are WebError; FileNotFoundException is FileNotFound.
                    StreamingStatus status = StreamingStatus.Unknown;
                    if (e is WebException)
                    {
                        WebException we = (WebException)e;
                        switch (we.Status)
                        {
                            case WebExceptionStatus.ProtocolError:
                                int statusCode = (int)((HttpWebResponse)we.Response).StatusCode;
                                if (statusCode == 404)
                                {
                                    status = StreamingStatus.FileNotFound;
                                }
                                else if (statusCode == 408)
                                {
                                    status = StreamingStatus.Timeout;
                                }
                                break;
                            case WebExceptionStatus.Timeout:
                                status = StreamingStatus.Timeout;
                                break;
                            default:
                                status = StreamingStatus.WebError;
                                break;
                        }
                    }
                    else if (e is FileNotFoundException)
                    {
                        status = StreamingStatus.FileNotFound;
                    }
                    else
                    {
                        status = StreamingStatus.WebError;
                    }

                    try
                    {
                        // Only semantic and unknown-type files report the failure here, with size
                        // 0. Handler exceptions are swallowed so the scheduler thread keeps
                        // running.
                        if (data.FileType == StreamingManager.CCFFileType.CCL || data.FileType == StreamingManager.CCFFileType.CCQ ||
                            data.FileType == StreamingManager.CCFFileType.Unknown)
                        {
                            if (DownloadFailed != null)
                            {
                                DownloadFailed(data.Hash, data.Url, data.Name, 0, data.FileType, status, e);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same path rules as the FileData overload, but the type is passed in and the size is
        /// returned instead of stored. Local files report LastWriteTime, and any exception yields
        /// -1 with a null lastModified.
        /// </summary>
        internal int GetFileSize(IMissingFile data, StreamingManager.CCFFileType fileType, bool bErrorHandling, out DateTime? lastModified)
        {
            string getFileSizeUrl = null;
            try
            { 
                string urlAddon = "";
                string slash = ModelIsLocal ? @"\" : @"/";
                string url = data.Url.Url ?? _manager.ModelUrl;
                switch (fileType)
                {
                    case StreamingManager.CCFFileType.CCL:
                    case StreamingManager.CCFFileType.CCQ:
                        urlAddon = "semantic" + slash;
                        break;
                    case StreamingManager.CCFFileType.CCO:
                        urlAddon = "overlays" + slash;
                        break;
                    case StreamingManager.CCFFileType.Unknown:
                        urlAddon = "";
                        break;
                    case StreamingManager.CCFFileType.CPC:
                        urlAddon = CCF3Helper.PointCloudPath + slash;
                        break;
                    default:
                        urlAddon = "model" + slash;
                        break;
                }
                getFileSizeUrl = url + urlAddon + data.name;
                if (ModelIsLocal)
                {
                    string fileName = getFileSizeUrl;
                    if (!Path.IsPathRooted(fileName))
                    {
                        fileName = Path.Combine(_manager.ModelUrl, fileName);
                    }
                    var fileInfo = new FileInfo(fileName);
                    lastModified = fileInfo.LastWriteTime;
                    return (int)(fileInfo.Length);
                }
                return GetFileSize(getFileSizeUrl, true, out lastModified);
            }
            catch (Exception)
            {
            }

            lastModified = null;
            return -1;
        }
        #endregion

        #region streaming cases
        // CASE 1: current transfer can be continued
        // Requires: filedata.hash.  filedata.segments[] and filedata.waitingsegments have been computed (init=false) 
        // Variables changed: _iSlotsInUse
        private void Case1(FileData fileData)
        {
            // Remote addresses are built by concatenation, so the base URL needs a trailing slash;
            // local paths go through Path.Combine.
            string fileUrl;
            // Build URL
            string modelUrl = fileData.Url.Url ?? _manager.ModelUrl;
            switch (fileData.FileType)
            {
                case StreamingManager.CCFFileType.CCL:
                case StreamingManager.CCFFileType.CCQ:
                    if (ModelIsLocal)
                    {
                        fileUrl = Path.Combine(modelUrl, @"semantic\" + fileData.Name);
                    }
                    else
                    {
                        fileUrl = modelUrl + @"semantic/" + fileData.Name;
                    }
                    break;
                case StreamingManager.CCFFileType.CCO:
                    if (ModelIsLocal)
                    {
                        fileUrl = Path.Combine(modelUrl, @"overlays\" + fileData.Name);
                    }
                    else
                    {
                        fileUrl = modelUrl + @"overlays/" + fileData.Name;
                    }
                    break;
                case StreamingManager.CCFFileType.Unknown:
                    if (ModelIsLocal)
                    {
                        fileUrl = Path.Combine(modelUrl, fileData.Name);
                    }
                    else
                    {
                        fileUrl = modelUrl + fileData.Name;
                    }
                    break;
                case StreamingManager.CCFFileType.CPC:
                    if (ModelIsLocal)
                    {
                        fileUrl = Path.Combine(modelUrl, CCF3Helper.PointCloudPath + @"\" + fileData.Name);
                    }
                    else
                    {
                        fileUrl = modelUrl + CCF3Helper.PointCloudPath + @"/" + fileData.Name;
                    }
                    break;
                default:
                    if (ModelIsLocal)
                    {
                        fileUrl = Path.Combine(modelUrl, @"model\" + fileData.Name);
                    }
                    else
                    {
                        fileUrl = modelUrl + @"model/" + fileData.Name;
                    }
                    break;
            }
            // Ranges are issued in order: with 3 ranges and 3 pending this starts range 0 and
            // leaves 2 pending. The returned thread is kept so CancelDownload, Purge and
            // StopStreaming can abort it.
            int mySegment = fileData.NumSegments - fileData.PendingSegments;
            Thread myThread = _downloader.Download(fileUrl, fileData.Hash, fileData.SegmentLimits[mySegment][0],
                fileData.SegmentLimits[mySegment][1], fileData.FileSize, ModelIsLocal);
            fileData.Threads.Add(myThread);
            fileData.PendingSegments--;
            fileData.SlotsInUse++;
            _iSlotsInUse++;
        }


        // Case 2:
        // Requires: new fileData.hash.  filedata.segments[] and filedata.waitingsegments
        // have been computed (init=true) 
        // Variables changed:_dicLoadQueue and _iSlotsInUse and _dicLoading and _dicWaiting and _dicWaitQueue
        private void Case2(FileData fileData)
        {
            // Forwards to Case1; the caller registers the file in _dicLoading and _dicLoadQueue
            // after this returns, and Case6 works the same way.
            Case1(fileData);
        }

        // Case 3:
        // Requires: fileData.hash is inside threadQueue,
        // data.PendingSegments>0 and fileData.SlotsInUse<fileData.MaxSlots
        // Variables changed: _iSlotsInUse
        private void Case3(FileData fileData)
        {
            Case1(fileData);
        }

        // Case 4:
        // Requires: lowest prio with fileData.PendingSegments>0 and fileData.SlotsInUse<fileData.MaxSlots
        private void Case4(FileData fileData)
        {
            Case1(fileData);
        }

        // Case 5:
        // Requires: lowest prio with fileData.PendingSegments>0
        // fileData.SlotsInUse>=fileData.MaxSlots
        private void Case5(FileData fileData)
        {
            Case1(fileData);
        }


        // Case 6:
        // Requires: new fileData.hash.  filedata.segments[] and filedata.waitingsegments
        // have been computed (init=true) 
        // Variables changed:_dicLoadQueue and _iSlotsInUse and _dicLoading and _dicWaiting and _dicWaitQueue
        private void Case6(FileData fileData)
        {
            Case1(fileData);
        }

        #endregion

        #region streaming queue manipulation methods

        public Parameter GetParameter()
        {
            return _param;
        }

        /// <summary>
        /// A file's share of the global slots is ceil(Stretch * priority * Slots / 100), capped at
        /// Slots. With Stretch 1 and Slots 6, priority 40 gives 2.4, which rounds up to 3. Priority
        /// 50 gives exactly 3, and priority 30 gives 1.8, so 2. A priority of 100 or more gives 6,
        /// and 0 gives 0.
        /// </summary>
        private int CalcContingent(float priority)
        {
            float myFloat = (_param.Stretch * priority * _param.Slots) / 100f;
            if (myFloat - (int)myFloat > 0) myFloat++;
            if (myFloat > _param.Slots)
            {
                return _param.Slots;
            }
            else
            {
                return (int)myFloat;
            }
        }

        /// <summary>
        /// Public entry to the queue lock for callers that group several queue changes. It must be
        /// paired with EndTransaction on the same thread.
        /// </summary>
        public void BeginTransaction()
        {
            Monitor.Enter(_objQueueLocker);
            _strOwner = Thread.CurrentThread.Name + " 0";
        }

        private void BeginTransaction_private(int iMethod)
        {
            Monitor.Enter(_objQueueLocker);
            _strOwner = Thread.CurrentThread.Name + " " + iMethod.ToString();
        }

        /// <summary>
        /// Monitor.Exit throws when the calling thread does not hold the lock, and that exception
        /// is swallowed here.
        /// </summary>
        public void EndTransaction()
        {
            try
            {
                _strOwner += " released_EndTransaction";
                Monitor.Exit(_objQueueLocker);
            }
            catch (Exception)
            { }
        }

        private void EndTransaction_private()
        {
            try
            {
                _strOwner += " released_EndTransaction_private";
                Monitor.Exit(_objQueueLocker);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Registers or replaces the progress delegate for the hash and queues the file, both under
        /// the queue lock. SegmentFailed removes the delegate, and Unzip removes it when it writes
        /// a semantic, root or CCF3 overlay file.
        /// </summary>
        public void Insert(IMissingFile file, ModelUrl url, float priority, StreamingManager.SemanticProgressDelegate dele)
        {
            try
            {
                BeginTransaction();
                _dicSemanticDelegates[file.cchash] = dele;
                Insert(file, url, priority);
            }
            finally
            {
                EndTransaction();
            }
        }

        /// <summary>
        /// Requeues a FileData taken out of the unzip list and runs inside the scheduler's
        /// transaction. A hash still loading or waiting only changes priority. Otherwise a fresh
        /// FileData with the same name, hash, source, size and type is queued, so its range state
        /// starts over.
        /// </summary>
        private void Insert(FileData file)
        {
            float newPriority = file.Priority;
            if (_dicLoading.ContainsKey(file.Hash))
            {
                float oldPriority = _dicLoading[file.Hash];
                if (oldPriority != newPriority)
                {
                    // file currently loading is more important now
                    FileData tmp = _dicLoadQueue[oldPriority][file.Hash];
                    tmp.Priority = newPriority;
                    tmp.MaxSlots = CalcContingent(newPriority);
                    _dicLoadQueue[oldPriority].Remove(file.Hash);
                    if (_dicLoadQueue[oldPriority].Count == 0)
                    {
                        _dicLoadQueue.Remove(oldPriority);
                    }
                    if (!_dicLoadQueue.ContainsKey(newPriority))
                    {
                        _dicLoadQueue.Add(newPriority, new CondoningDictionary<string, FileData>());
                    }
                    _dicLoadQueue[newPriority][file.Hash] = tmp;
                    _dicLoading[file.Hash] = newPriority;
                }
                return;
            }
            else if (_dicWaiting.ContainsKey(file.Hash))
            {
                float priority = _dicWaiting[file.Hash];
                if (priority != newPriority)
                {
                    try
                    {
                        FileData tmp = _dicWaitQueue[priority][file.Hash];
                        tmp.Priority = newPriority;
                        _dicWaitQueue[priority].Remove(file.Hash);
                        if (_dicWaitQueue[priority].Count == 0)
                        {
                            _dicWaitQueue.Remove(priority);
                        }
                        if (!_dicWaitQueue.ContainsKey(newPriority))
                        {
                            _dicWaitQueue[newPriority] = new CondoningDictionary<string, FileData>();
                        }
                        _dicWaitQueue[newPriority][file.Hash] = tmp;
                        _dicWaiting[file.Hash] = newPriority;
                    }
                    catch (KeyNotFoundException)
                    {
                        // The index and buckets are out of step, so the stale index entry is
                        // dropped and the file is not requeued.
                        _dicWaiting.Remove(file.Hash);
                    }
                }
            }
            else
            {
                if (_dicUnzipping.ContainsKey(file.Hash))
                {
                    return;
                }
                FileData tmp = new FileData(file.Name, file.Hash, file.Url);
                tmp.FileSize = file.FileSize;
                tmp.Priority = newPriority;
                tmp.FileType = file.FileType;
                if (!_dicWaitQueue.ContainsKey(newPriority))
                {
                    _dicWaitQueue[newPriority] = new CondoningDictionary<string, FileData>();
                }
                _dicWaitQueue[newPriority][file.Hash] = tmp;
                _dicWaiting[file.Hash] = newPriority;
            }
        }

        /// <summary>
        /// Queues a file by its cchash, or moves it to the new priority when it is already loading
        /// or waiting. A file currently unzipping is ignored, and an equal priority changes
        /// nothing. It takes no lock itself; the delegate overload wraps it in BeginTransaction.
        /// </summary>
        public void Insert(IMissingFile file, ModelUrl url, float priority)
        {
            if (_dicLoading.ContainsKey(file.cchash))
            {
                float oldPriority = _dicLoading[file.cchash];
                if (oldPriority != priority)
                {
                    // file currently loading is more important now
                    FileData tmp = _dicLoadQueue[oldPriority][file.cchash];
                    tmp.Priority = priority;
                    // A loading file also gets a new slot contingent for its new priority.
                    tmp.MaxSlots = CalcContingent(priority);
                    _dicLoadQueue[oldPriority].Remove(file.cchash);
                    if (_dicLoadQueue[oldPriority].Count == 0)
                    {
                        _dicLoadQueue.Remove(oldPriority);
                    }
                    if (!_dicLoadQueue.ContainsKey(priority))
                    {
                        _dicLoadQueue.Add(priority, new CondoningDictionary<string, FileData>());
                    }
                    _dicLoadQueue[priority][file.cchash] = tmp;
                    _dicLoading[file.cchash] = priority;
                }
                return;
            }
            else if (_dicWaiting.ContainsKey(file.cchash))
            {
                float oldPriority = _dicWaiting[file.cchash];
                if (oldPriority != priority)
                {
                    try
                    {
                        FileData tmp = _dicWaitQueue[oldPriority][file.cchash];
                        tmp.Priority = priority;
                        _dicWaitQueue[oldPriority].Remove(file.cchash);
                        if (_dicWaitQueue[oldPriority].Count == 0)
                        {
                            _dicWaitQueue.Remove(oldPriority);
                        }
                        if (!_dicWaitQueue.ContainsKey(priority))
                        {
                            _dicWaitQueue[priority] = new CondoningDictionary<string, FileData>();
                        }
                        _dicWaitQueue[priority][file.cchash] = tmp;
                        _dicWaiting[file.cchash] = priority;
                    }
                    catch (KeyNotFoundException)
                    {
                        _dicWaiting.Remove(file.cchash);
                    }
                }
            }
            else
            {
                if ((_dicUnzipping.ContainsKey(file.cchash)))
                {
                    return;
                }
                FileData tmp = new FileData(file.name, file.cchash, url);
                // The size is cast to int, and the type is derived from the file name.
                tmp.FileSize = (int)file.size;
                tmp.Priority = priority;
                tmp.FileType = StreamingManager.GetCcfFileTypeFromName(file.name);
                if (!_dicWaitQueue.ContainsKey(priority))
                {
                    _dicWaitQueue[priority] = new CondoningDictionary<string, FileData>();
                }
                _dicWaitQueue[priority][file.cchash] = tmp;
                _dicWaiting[file.cchash] = priority;
            }
        }

        // Lowers the priority of all waiting and loading files.
        // Important Files will be stand on the upper part of the queue and will be transmitted more frequently than files with lower priority
        public void Downgrade()
        {
            // Builds new bucket maps in which each key below 100 is multiplied by Downgrade (0.75
            // by default) and each key of 100 or more becomes exactly 100. It updates each file's
            // Priority and hash index, and recomputes MaxSlots for loading files. For example, 40
            // becomes 30, whose contingent with 6 slots is ceil(1.8) = 2; 150 and 100 both become
            // 100.
            ConcurrentSortedDictionary<float, CondoningDictionary<string, FileData>> newDictionaryWait =
                new ConcurrentSortedDictionary<float, CondoningDictionary<string, FileData>>(new DescendingFloatComparer());
            ConcurrentSortedDictionary<float, CondoningDictionary<string, FileData>> newDictionaryLoad =
                new ConcurrentSortedDictionary<float, CondoningDictionary<string, FileData>>(new DescendingFloatComparer());

            foreach (KeyValuePair<float, CondoningDictionary<string, FileData>> pair in _dicWaitQueue)
            {
                float priority;
                if (pair.Key < 100)
                {
                    priority = pair.Key * _param.Downgrade;
                }
                else
                {
                    priority = 100f;
                }

                // Two old keys can map to the same new key, and their files are merged into one
                // bucket. The maps are rebuilt, so the pass must run under the transaction lock.
                if (!newDictionaryWait.ContainsKey(priority))
                {
                    newDictionaryWait[priority] = new CondoningDictionary<string, FileData>();
                }
                foreach (KeyValuePair<string, FileData> pair2 in pair.Value)
                {
                    pair2.Value.Priority = priority;
                    newDictionaryWait[priority][pair2.Key] = pair2.Value;
                    _dicWaiting[pair2.Value.Hash] = priority;
                }
            }
            foreach (KeyValuePair<float, CondoningDictionary<string, FileData>> pair in _dicLoadQueue)
            {
                float priority;
                if (pair.Key < 100)
                {
                    priority = pair.Key * _param.Downgrade;
                }
                else
                {
                    priority = 100f;
                }
                if (!newDictionaryLoad.ContainsKey(priority))
                {
                    newDictionaryLoad[priority] = new CondoningDictionary<string, FileData>();
                }
                foreach (KeyValuePair<string, FileData> pair2 in pair.Value)
                {
                    pair2.Value.Priority = priority;
                    pair2.Value.MaxSlots = CalcContingent(priority);
                    newDictionaryLoad[priority][pair2.Key] = pair2.Value;
                    _dicLoading[pair2.Value.Hash] = priority;
                }
            }
            // Replacing the references swaps both maps as a whole; the hash indexes were already
            // updated in place.
            _dicWaitQueue = newDictionaryWait;
            _dicLoadQueue = newDictionaryLoad;
        }

        // Files below the clear threshold are removed from the buffer (=WaitQueue)
        // If nothing is in the buffer, the Downloader will have nothing to do
        public void Clear()
        {
            // Drops whole wait buckets whose priority is below Clearthreshold, together with their
            // hash index entries; loading files are not touched. With the default of 5, keys 50, 3
            // and 1 leave only the 50 bucket.
            List<float> toRestructure = new List<float>();

            foreach (KeyValuePair<float, CondoningDictionary<string, FileData>> pair in _dicWaitQueue)
            {
                if (pair.Key < _param.Clearthreshold)
                {
                    foreach (KeyValuePair<string, FileData> pair2 in pair.Value)
                    {
                        _dicWaiting.Remove(pair2.Key);
                    }
                    toRestructure.Add(pair.Key);
                }
            }
            // This compares the number of removed priority buckets with the number of buckets in
            // the wait queue.
            if (toRestructure.Count == _dicWaitQueue.Count)
            {
                _dicWaitQueue.Clear();
                return;
            }
            foreach (float i in toRestructure)
            {
                _dicWaitQueue.Remove(i);
            }
        }

        // Files in Download-Slots (=_dicLoadQueue) below the purge threshold are removed out of the Slots
        public void Purge()
        {
            // Aborts the range threads of loading files below Purgethreshold, then removes those
            // files from _dicLoading and their buckets from _dicLoadQueue. When every bucket
            // qualifies, the map is cleared in one call.
            List<float> toRestructure = new List<float>();

            foreach (KeyValuePair<float, CondoningDictionary<string, FileData>> pair in _dicLoadQueue)
            {
                if (pair.Key < _param.Purgethreshold)
                {
                    foreach (KeyValuePair<string, FileData> pair2 in pair.Value)
                    {
                        foreach (Thread thread in pair2.Value.Threads)
                        {
                            if (thread.IsAlive)
                            {
                                LogManager.GetLogger(GetType()).Debug("Calling" + thread.Name + ".Abort() in StreamingQueue.Purge()");
                                thread.Abort();
                            }
                        }
                        _dicLoading.Remove(pair2.Key);
                        pair2.Value.Threads.Clear();
                    }
                    toRestructure.Add(pair.Key);
                }
            }
            if (toRestructure.Count == _dicLoadQueue.Count)
            {
                _dicLoadQueue.Clear();
                return;
            }
            foreach (float i in toRestructure)
            {
                _dicLoadQueue.Remove(i);
            }
        }

        /// <summary>
        /// Removes a hash from the first stage that holds it, checking waiting, then loading, then
        /// the unzip list. Loading files have their range threads aborted except the calling one,
        /// so a download thread can cancel its own file. A file the Unzipper has already taken is
        /// no longer in the list and keeps running.
        /// </summary>
        public void CancelDownload(string hash)
        {
            try
            {
                BeginTransaction_private(5);
                if (_dicWaiting.ContainsKey(hash))
                {
                    float priority = _dicWaiting[hash];
                    _dicWaitQueue[priority].Remove(hash);
                    if (_dicWaitQueue[priority].Count == 0)
                    {
                        _dicWaitQueue.Remove(priority);
                    }
                    _dicWaiting.Remove(hash);
                    return;
                }
                if (_dicLoading.ContainsKey(hash))
                {
                    float priority = _dicLoading[hash];
                    foreach (Thread thread in _dicLoadQueue[priority][hash].Threads)
                    {
                        if (thread != null && thread != Thread.CurrentThread && thread.IsAlive)
                        {
                            LogManager.GetLogger(GetType()).Debug("Calling" + thread.Name + ".Abort() in StreamingQueue.CancelDownload(" + hash + ")");
                            thread.Abort();
                        }
                    }
                    _dicLoadQueue[priority].Remove(hash);
                    if (_dicLoadQueue[priority].Count == 0)
                    {
                        _dicLoadQueue.Remove(priority);
                    }
                    _dicLoading.Remove(hash);
                    return;
                }
                if (_dicUnzipping.ContainsKey(hash))
                {
                    lock (_listUnzipping)
                    {
                        FileData zippedFileToDelete = null;
                        foreach (FileData file in _listUnzipping)
                        {
                            if (file.Hash == hash)
                            {
                                zippedFileToDelete = file;
                                break;
                            }
                        }
                        // Only a file still queued is removed; its compressed bytes leave the size
                        // total and its hash leaves _dicUnzipping.
                        if (zippedFileToDelete != null)
                        {
                            _listUnzipping.Remove(zippedFileToDelete);
                            _listUnzippingSizeInbytes -= zippedFileToDelete.Data != null ? zippedFileToDelete.Data.Length : 0;
                            lock (_dicUnzipping)
                            {
                                _dicUnzipping.Remove(hash);
                            }
                        }
                        return;
                    }
                }
            }
            finally
            {
                EndTransaction_private();
            }
        }
        #endregion
    }
}
