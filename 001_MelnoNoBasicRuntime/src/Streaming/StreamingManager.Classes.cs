/*
 * Supports downloading model files in byte-range segments. FileData holds per-file bookkeeping
 * such as segment limits, slot usage and priority. FileDataComparer orders files by the camera
 * distance of the block parsed from the file name. StreamingTransportService starts one background
 * thread per requested range, which reads the range from a local file or an HTTP range request.
 * That thread reports the bytes through SegmentCompleted, or the error status through
 * SegmentFailed, together with the url, hash, range and its own thread so the listener can match
 * the result to the request.
 */
using System;
using System.Collections.Generic;
using System.Threading;


using Shared.CCF3;
using Shared.Interfaces;

using TransferQueue = System.Collections.Generic.Queue<MelnoNo.BasicRuntime.Streaming.TransferredData>;

namespace MelnoNo.BasicRuntime.Streaming
{
  /// <summary>
  /// Plain holder for one transferred byte range with its source, hash, bounds and the thread that
  /// produced it.
  /// </summary>
  internal class TransferredData
  {
    public TransferredData()
    {
    }
    public byte[] Data { get; set; }
    public string Hash { get; set; }
    public string Url { get; set; }
    public int From { get; set; }
    public int To { get; set; }
    public Thread FinishedThread { get; set; }
  }

  /// <summary>
  /// Dient zum Cachen von inhalten einer  Datei
  /// </summary>
  internal class FileData
  {
    /// <summary>
    /// Starts with every counter at zero, no data or segment tables, an empty thread list and the
    /// CCF file type.
    /// </summary>
    public FileData(string name, string hash, ModelUrl url)
    {
      CompletedSegments = 0;
      Data = null;
      DownloadCount = 0;
      FileSize = 0;
      Hash = hash;
      MaxSlots = 0;
      Name = name;
      Url = url;
      NumSegments = 0;
      PendingSegments = 0;
      Priority = 0;
      SegmentDownloadCount = null;
      SegmentLimits = null;
      SlotsInUse = 0;
      Threads = new List<Thread>();
      FileType = StreamingManager.CCFFileType.CCF;
    }

    /// <summary>
    /// Completed segments
    /// </summary>
    public int CompletedSegments { get; set; }

    /// <summary>
    /// Total downloaded data
    /// </summary>
    public byte[] Data { get; set; }

    /// <summary>
    /// Download-Zähler
    /// </summary>
    public int DownloadCount { get; set; }

    /// <summary>
    /// Dateigröße
    /// </summary>
    public int FileSize { get; set; }

    /// <summary>
    /// Datei-Hash
    /// </summary>
    public string Hash { get; set; }

    /// <summary>
    /// Maximale Anzahl Downloadslots
    /// </summary>
    public int MaxSlots { get; set; }

    /// <summary>
    /// Datei Name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Anzahl Segmente
    /// </summary>
    public int NumSegments { get; set; }

    /// <summary>
    /// Pending segments
    /// </summary>
    public int PendingSegments { get; set; }

    /// <summary>
    /// Download-Priorität
    /// </summary>
    public float Priority { get; set; }

    /// <summary>
    /// Statistikinformation, welche die Segmente auswerted, damit idle segmente deren Zeit regelmäßiger verlieren die Segmente aber die oft geladen werden bevorzugt werden
    /// </summary>
    public int[] SegmentDownloadCount { get; set; }

    /// <summary>
    /// Segmentgrenzen
    /// </summary>
    public int[][] SegmentLimits { get; set; }

    /// <summary>
    /// Slots in benutzung
    /// </summary>
    public int SlotsInUse { get; set; }

    /// <summary>
    /// Opened threads
    /// </summary>
    public List<Thread> Threads { get; set; }

    /// <summary>
    /// Url of file
    /// </summary>
    public ModelUrl Url { get; private set; }

    /// <summary>
    /// Type of file
    /// </summary>
    public StreamingManager.CCFFileType FileType { get; set; }

    public override string ToString()
    {
      return FileType + " " + Priority + " " + Name;
    }

    /// <summary>
    /// Returns the bookkeeping fields as text, one name=value pair per line; Data, Url and the
    /// thread list are not included.
    /// </summary>
    public string Dump()
    {
      var dump = new System.Text.StringBuilder();

      dump.AppendLine("Name             =" + Name);
      dump.AppendLine("Hash             =" + Hash);
      dump.AppendLine("FileSize         =" + FileSize);
      dump.AppendLine("SegmentLimits    =" + SegmentLimits);
      dump.AppendLine("NumSegments      =" + NumSegments);
      dump.AppendLine("Priority         =" + Priority);
      dump.AppendLine("MaxSlots         =" + MaxSlots);
      dump.AppendLine("SlotsInUse       =" + SlotsInUse);
      dump.AppendLine("CompletedSegments=" + CompletedSegments);
      dump.AppendLine("PendingSegments  =" + PendingSegments);
      dump.AppendLine("DownloadCount    =" + DownloadCount);
      dump.AppendLine("FileType         =" + FileType);

      return dump.ToString();
    }
  }

  internal class FileDataComparer : IComparer<FileData>
  {
    #region Private Fields

    private readonly ICamera _camera;

    #endregion Private Fields

    public FileDataComparer(ICamera camera)
    {
      _camera = camera;
    }

    /// <summary>
    /// Only the four block-based file types get a BlockIdx parsed from the name. Other types stay
    /// null and count as distance 0, so they sort ahead of any block with a positive distance. A
    /// negative result means x is nearer.
    /// </summary>
    public int Compare(FileData x, FileData y)
    {
      var distX = 0.0f;
      var distY = 0.0f;
      BlockIdx bx = null;
      BlockIdx by = null;

      switch (x.FileType)
      {
        case StreamingManager.CCFFileType.CCF:
        case StreamingManager.CCFFileType.CCFBlock:
        case StreamingManager.CCFFileType.CCFRaster:
        case StreamingManager.CCFFileType.CCTTile:
          bx = new BlockIdx(x.Name);
          break;
      }

      switch (y.FileType)
      {
        case StreamingManager.CCFFileType.CCF:
        case StreamingManager.CCFFileType.CCFBlock:
        case StreamingManager.CCFFileType.CCFRaster:
        case StreamingManager.CCFFileType.CCTTile:
          by = new BlockIdx(y.Name);
          break;
      }

      // When both indices are null, or compare equal, the two files are treated as equal.
      if (bx != by)
      {
        if (bx != null)
        {
          distX = _camera.GetDistanceToCam(bx);
        }

        if (by != null)
        {
          distY = _camera.GetDistanceToCam(by);
        }

        return Comparer<float>.Default.Compare(distX, distY);
      }

      return 0;
    }
  }

  /// <summary>
  /// Diese Klasse organisiert das Einlesen der .ccf Daten
  /// </summary>
  internal class StreamingTransportService
  {

    #region Internal Events

    //data nach dem download
    public event SegmentCompletedHandler SegmentCompleted;

    public event SegmentFailedHandler SegmentFailed;

    #endregion Internal Events

    #region Private Fields

    private readonly System.Collections.Generic.Queue<DownloadStatusInformation> _quDownloadInformation =
        new System.Collections.Generic.Queue<DownloadStatusInformation>(20);

    private readonly StreamingQueue _parentQueue;
    #endregion Private Fields

    #region Internal Constructors

    internal StreamingTransportService(StreamingQueue parent)
    {
      _parentQueue = parent;
      try
      {
        // Raises the process-wide HTTP connection limit per host to 50 so many segment threads can
        // download in parallel; if this fails it is only logged and the default stays.
        System.Net.ServicePointManager.DefaultConnectionLimit = 50;
      }
      catch (Exception ex)
      {
        log4net.LogManager.GetLogger(GetType()).Warn("Could not set ServicePointManager.DefaultConnectionLimit", ex);
      }
    }

    #endregion Internal Constructors
    internal void ClearSegmentDuration()
    {
      _quDownloadInformation.Clear();
    }
    #region Internal Methods

    //herunterladen eines Segments
    internal Thread Download(string strUrl, string strHash, int iFrom, int iTo, int iSize, bool bOpenLocal)
    {
      //falls der buffer oder automatisch die festplatten ressourcen belastet werden idlen wir vorher bis wieder volle fallkapazität da ist
      while (_parentQueue.IsUnzippingQueueFull)
      {
        // Blocks the calling thread, checking every 100 ms, until the parent's unzipping queue has
        // room again.
        Thread.Sleep(100);
      }

      // The order must match the indices LoadSegment reads: url, hash, from, to, size, local flag.
      object[] oParams = {
                   strUrl,
                   strHash,
                   iFrom,
                   iTo,
                   iSize,
                   bOpenLocal
                 };
      // As a background thread it never keeps the process alive; its name carries the id of the
      // thread that requested the download.
      var thread = new Thread(new ParameterizedThreadStart(LoadSegment))
      {
        Name = "ModelDataDownloader (" + Thread.CurrentThread.ManagedThreadId + ")",
        IsBackground = true,
        Priority = ThreadPriority.Lowest
      };
      thread.Start(oParams);

      return thread;
    }

    //leere anfragen abfeuern damit das thread pool schneller befüllt wird
    internal void BlankoRequest()
    {
      if (SegmentCompleted != null)
      {
        // Locking the current delegate instance makes concurrent raises through the same
        // subscriber list run one at a time.
        lock (SegmentCompleted)
        {
          // Raises the event with empty data, empty url and hash, range 0 to 0 and no thread, so
          // every handler must accept such a call.
          SegmentCompleted(new byte[0x00], "", "", 0, 0, null);
        }
      }
    }

    #endregion Internal Methods
    internal delegate void SegmentCompletedHandler(byte[] arrData, string strUrl, string strHash, int iFrom, int iTo, Thread threadFinished);

    internal delegate void SegmentFailedHandler(string url, string hash, int from, int to, Thread finishedThread, StreamingStatus status, Exception exception);
    #region Private Methods

    /// <summary>
    /// Diese Funktion lädt die Daten
    /// </summary>
    /// <param name="param">arbitrary params containing url hash integer fom to and a flag if the data is in disk cache</param>
    private void LoadSegment(object param)
    {
      var status = StreamingStatus.Unknown;
      var strUrl = (string)((object[])param)[0x00];
      var strHash = (string)((object[])param)[0x01];
      var iFrom = (int)((object[])param)[0x02];
      int iTo = (int)((object[])param)[0x03];
      var iSize = (int)((object[])param)[0x04];
      var bOpenLocal = (bool)((object[])param)[0x05];
      // The range is inclusive: From 100 and To 199 give 100 bytes.
      var iAt = iTo - iFrom + 0x01;
      var iRead = 0x00;
      var hasError = true;
      Byte[] arrData = null;
      System.Net.HttpWebResponse webResponse = null;
      System.IO.Stream stmResponse = null;
      Exception e = null;
      // Only a positive length below this limit gets a buffer allocated in advance. Otherwise the
      // local branch sizes the buffer by file length and the HTTP branch reads the whole response.
      var rangeOk = (iAt < 2147483637) && (iAt > 0);
      try
      {
        if (rangeOk)
        {
          arrData = new Byte[iAt];
        }

        if (bOpenLocal)
        {
          var sw = new System.Diagnostics.Stopwatch();
          sw.Start();
          //cache is not in UserDataPath but in model path
          string filename = strUrl;
          if (!System.IO.Path.IsPathRooted(filename))
          {
            // Relative cache paths are resolved against the manager's ModelUrl.
            filename = System.IO.Path.Combine(_parentQueue._manager.ModelUrl, filename);
          }

          using (var fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
          {
            fs.Position = iFrom;
            if (arrData == null || !rangeOk) // fixes a bug when ub-chunks are requested (idx) but it says error to infinite
            {
              // Without a usable range, the buffer is sized to the whole file length and iTo is
              // reported as that length, while reading still starts at iFrom.
              iAt = (int)fs.Length;
              arrData = new byte[iAt];
              iTo = iAt;
            }

            int readLocal;
            while (iRead < iAt && (readLocal = fs.Read(arrData, iRead, iAt - iRead)) > 0)
            {
              iRead += readLocal;
            }
          }

          sw.Stop();
          // Limits local reads to at most 5 MiB per second: 1 MiB read in 50 ms gives
          // 1000*1048576/5242880 - 50 = 150 ms of sleep.
          var msSleep = (int)(1000L * iAt / (5*1024*1024) - sw.ElapsedMilliseconds);
          if (msSleep > 0)
          {
            Thread.Sleep(msSleep);
          }
          // Success needs exactly the expected byte count; a short read reports ReadError with no
          // exception attached.
          if (iRead == iAt)
          {
            status = StreamingStatus.Success;
            hasError = false;
          }
          else
          {
            status = StreamingStatus.ReadError;
            hasError = true;
          }
        }
        else
        {
          var req = Shared.ProxyClient.XML.ProxySettings.GetInstance().GetWebRequest(strUrl);
          // HTTP Range bounds are inclusive, which matches how iAt is counted.
          req.AddRange(iFrom, iTo);
          webResponse = (System.Net.HttpWebResponse)req.GetResponse();
          //webResponse.ContentLength (-1)  wenn bytes oder stream leer
          stmResponse = webResponse.GetResponseStream();
          var tmp = 0x01;
          if (stmResponse != null)
          {
            if (rangeOk)
            {
              // Reads until the stream returns 0, which also happens once the buffer is full
              // because the requested count becomes 0.
              while (tmp != 0x00)
              {
                tmp = stmResponse.Read(arrData, iRead, iAt - iRead);
                iRead += tmp;
              }
            }
            else
            {
              // With no usable range, the whole body is buffered in memory and the segment is
              // reported as running from 0 to its length.
              using (var ms = new System.IO.MemoryStream())
              {
                Shared.Classes.Tools.CopyStream(stmResponse, ms);
                arrData = new byte[ms.Length];
                ms.Position = 0;
                System.Array.Copy(ms.GetBuffer(), 0, arrData, 0, arrData.Length);
                iRead = arrData.Length;
                iAt = arrData.Length;
                iFrom = 0;
                iTo = arrData.Length;
              }
            }
          }
          if (iRead == iAt)
          {
            status = StreamingStatus.Success;
            hasError = false;
          }
          else
          {
            status = StreamingStatus.ReadError;
            hasError = true;
          }
        }
      }

      catch (System.Threading.ThreadAbortException exc)
      {
        // The runtime raises ThreadAbortException again at the end of this catch block, so the
        // reporting code after finally never runs; SegmentFailed is therefore raised here.
        hasError = true;
        e = exc;
        status = StreamingStatus.Aborted;
        if (SegmentFailed != null)
        {
          SegmentFailed(strUrl, strHash, iFrom, iTo, Thread.CurrentThread, StreamingStatus.Aborted, exc);
        }
      }

      catch (System.Net.WebException exc)
      {
        e = exc;
        // Timeouts and connection failures get their own statuses, and any other web error becomes
        // WebError.
        if (exc.Status == System.Net.WebExceptionStatus.Timeout)
        {
          status = StreamingStatus.Timeout;
        }
        else if (exc.Status == System.Net.WebExceptionStatus.ConnectFailure)
        {
          // Check if there is a network problem
          if (!InternetConnection.CheckInternetConnection())
          {
            status = StreamingStatus.ConnectionError;
          }
          else
          {
            status = StreamingStatus.ConnectionError;
          }
        }
        else
        {
          status = StreamingStatus.WebError;
        }
        hasError = true;
      }
      catch (System.IO.FileNotFoundException exc)
      {
        // A missing local file is wrapped in a WebException and given the FileNotFound status.
        e = new System.Net.WebException(exc.Message, exc);
        status = StreamingStatus.FileNotFound;
        hasError = true;
      }
      catch (Exception exc)
      {
        // Unexpected errors are logged together with the url and range before Unknown is reported.
        log4net.LogManager.GetLogger(GetType()).Error(exc.Message + "(" + strUrl + " From=" + iFrom + " To=" + iTo + ")", exc);
        e = exc;
        hasError = true;
        status = StreamingStatus.Unknown;
      }
      finally
      {
        //close resources
        if (stmResponse != null)
        {
          // The response stream and the response are closed on every path, whether the read
          // succeeded or failed.
          stmResponse.Close();
          stmResponse.Dispose();
          stmResponse = null;
        }
        if (webResponse != null)
        {
          webResponse.Close();
          webResponse = null;
        }
      }

      // Apart from the abort case, exactly one event is raised per segment: SegmentFailed with the
      // status and exception, or SegmentCompleted with the filled buffer.
      if (hasError)
      {
        if (SegmentFailed != null)
        {
          lock (SegmentFailed)
          {
            SegmentFailed(strUrl, strHash, iFrom, iTo, Thread.CurrentThread, status, e);
          }
        }
      }
      else
      {
        //Segment Completed event
        if (SegmentCompleted != null)
        {
          lock (SegmentCompleted)
          {
            SegmentCompleted(arrData, strUrl, strHash, iFrom, iTo, Thread.CurrentThread);
          }
        }
      }
    }

    #endregion Private Methods

  } // class StreamingTransportService
}
