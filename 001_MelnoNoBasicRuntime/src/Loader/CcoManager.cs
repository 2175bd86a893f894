/*
 * Loads, tracks and saves CCO overlay archives for the runtime. A background thread drains a queue
 * of archive paths. The streaming manager's CCO file event and the user-overlay load calls fill
 * that queue. Each archive is unpacked into a temp folder, which is reused when its MD5 marker
 * matches; its prototype files are deserialized into the shared name-to-prototype map; its
 * shapefiles become either dynamic overlays grouped per prototype or static overlays in numbered
 * buckets. Both overlay maps follow overlay disposal through the Disposed event, and user
 * prototypes are written back as archives using a backup-and-restore scheme. Hide requests for
 * static overlays not yet loaded are parked and applied when those overlays are created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.BasicRuntime.Streaming;
using MelnoNo.BasicRuntime.Utils;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NetTopologySuite.Geometries;
using Shared.CCF3;
using Shared.Classes;
using Shared.Interfaces;
using SlimMath;
using Location = Shared.Classes.Location;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Point = NetTopologySuite.Geometries.Point;
using Vector3 = SlimMath.Vector3;
using XnaVector3 = Microsoft.Xna.Framework.Vector3;


namespace MelnoNo.BasicRuntime.Loader
{
    /// <summary>
    /// Serialize, Deserialize, EXTENSION, GetTempPath and StringToMatrix are used unqualified here
    /// and come from the base class chain. The manager owns a background loader thread and every
    /// overlay it creates, so Dispose must run to stop the thread and release those overlays.
    /// </summary>
    public class CcoManager : OverlayPrototypeSerializer, IDisposable
    {
        /// <summary>
        /// Appended to a prototype name when its archive is loaded as static, so an archive name
        /// can exist in _dicPrototypes once as a dynamic and once as a static prototype. For
        /// example, archive "tree" is registered as "tree" plus this suffix. The hide, restore and
        /// hidden-check code strips the suffix again before comparing with stub names.
        /// </summary>
        internal const string StaticPrototypeSuffix = "_static_CCO_Prototype42";

        private readonly StreamingManager _streamingManager;
        private readonly IOverlayFactory _overlayFactory;
        private readonly IOverlayGridManager _overlayGrid;
        private readonly IOverlayRenderManager _overlayRenderer;
        /// <summary>
        /// Maps a prototype name (suffixed for static loads) to the prototype and its identity
        /// bounding box. The loaders read it by indexer, so a shapefile that names an unregistered
        /// prototype throws KeyNotFoundException and aborts that archive. Entries are added when an
        /// archive's prototype is deserialized or a dynamic overlay first uses a prototype. They
        /// are re-keyed on NameChanged and dropped when a disposed overlay leaves its prototype's
        /// RefCount at zero or below.
        /// </summary>
        private readonly IDictionary<string, Pair<OverlayPrototype, BoundingBox3D>> _dicPrototypes;
        private readonly PoiService _poiService;

        /// <summary>
        /// Folder of user-editable archives. LoadAllUserCcos queues them as dynamic overlays and
        /// SaveAllUserCco rewrites the folder from the dynamic map.
        /// </summary>
        private readonly string _strOverlayUserPath;
        /// <summary>
        /// Archives located directly in this folder unpack into its Temp subfolder, which LoadCco
        /// keeps between loads.
        /// </summary>
        private readonly string _strOverlayPath;

        // The dynamic dictionary is sorted by prototype: for each prototype it contains a list of its overlays.
        private readonly IDictionary<OverlayPrototype, List<Overlay>> _dicStaticPrototypeOverlays;
        /// <summary>
        /// Guarded by locking the dictionary itself. ManageDynamicOverlay_private assumes its
        /// caller already holds this lock.
        /// </summary>
        private readonly IDictionary<OverlayPrototype, List<Overlay>> _dicDynamicPrototypeOverlays;
        private readonly BasicRuntime _runtime;

        private Thread _threadLoading;
        /// <summary>
        /// Set only by StopLoading; the loader loop tests it before each pass and again after
        /// waking from WaitForWork.
        /// </summary>
        private bool _bTerminateLoading;
        /// <summary>
        /// Pending archives as (path, value passed to LoadCco as bShow, value passed as
        /// bLoadAsDynamicOverlay). Streaming files enqueue (path, true, false) and user loads
        /// enqueue (path, true, true). Access is guarded by locking the list. StartLoading creates
        /// it and StopLoading sets it to null.
        /// </summary>
        private List<Triple<string, bool, bool>> _queFiles2Load;
        /// <summary>
        /// Producers call SignalWork on it after enqueuing; the loader thread blocks in WaitForWork
        /// on it whenever the queue is empty.
        /// </summary>
        private EconomicResetEvent _evtLoading;

        /// <summary>
        /// Raised after dynamic overlays are added in bulk or one is disposed. It is raised on
        /// whatever thread did the work, often the loader thread.
        /// </summary>
        public event EventHandler DynamicOverlaysUpdated;
        public event EventHandler StaticOverlaysUpdated;

        /// <summary>
        /// Raised on the loader thread before the first archive after an idle period. It is raised
        /// again whenever the third queue flag differs from the previous archive's, and its
        /// argument carries that flag.
        /// </summary>
        internal event EventHandler<EventArgs<bool?>> CCOLoadingStarted;
        /// <summary>
        /// Raised on the loader thread when the queue drains after at least one Started event. It
        /// is also raised when the thread ends with such an announcement still open.
        /// </summary>
        internal event EventHandler CCOLoadingFinished;

        /// <summary>
        /// Exposes the same overlays_user path under the model folder that the save and load
        /// methods use.
        /// </summary>
        public string UserOverlayFolderPath { get { return _strOverlayUserPath; } }

        public ReadOnlyDictionary<OverlayPrototype, IList<Overlay>> DynamicPrototypeOverlays
        {
            get
            {
                // Builds a snapshot under the lock, copying each list and wrapping it read-only.
                // Callers can then enumerate it while the loader thread keeps adding overlays,
                // without getting a modified-collection exception. The Count read before the lock
                // only sizes the new dictionary.
                Dictionary<OverlayPrototype, IList<Overlay>> dic = new Dictionary<OverlayPrototype, IList<Overlay>>(_dicDynamicPrototypeOverlays.Count);

                lock (_dicDynamicPrototypeOverlays)
                {
                    foreach (KeyValuePair<OverlayPrototype, List<Overlay>> pair in _dicDynamicPrototypeOverlays)
                        dic.Add(pair.Key, new List<Overlay>(pair.Value).AsReadOnly());
                }

                // Return the dynamic overlay dictionary
                return new ReadOnlyDictionary<OverlayPrototype, IList<Overlay>>(dic);
            }
        }

        public ReadOnlyDictionary<OverlayPrototype, List<Overlay>> StaticPrototypeOverlays
        {
            get
            {
                // Same snapshot as the dynamic one, but the copied lists stay writable. Changing
                // them does not affect the manager's own lists.
                IDictionary<OverlayPrototype, List<Overlay>> dic = new Dictionary<OverlayPrototype, List<Overlay>>(_dicStaticPrototypeOverlays.Count);

                lock (_dicStaticPrototypeOverlays)
                {
                    foreach (KeyValuePair<OverlayPrototype, List<Overlay>> pair in _dicStaticPrototypeOverlays)
                        dic.Add(pair.Key, new List<Overlay>(pair.Value));
                }

                // Return the static overlay dictionary
                return new ReadOnlyDictionary<OverlayPrototype, List<Overlay>>(dic);
            }
        }
    
        /// <summary>
        /// The single overlay manager serves as factory, grid and renderer. The CCO file event is
        /// hooked and the loader thread is started before the constructor returns, so archives
        /// start loading as soon as the manager exists.
        /// </summary>
        internal CcoManager(string modelPath, BasicRuntime runtime, GraphicsDevice dxDevice, OverlayManager overlayManager, StreamingManager streamingManager, PoiService poiService)
            : base(dxDevice)
        {
            // Example: model path C:\m gives C:\m\overlays_user and C:\m\overlays. LoadCco
            // compares archive folders with these strings exactly.
            _strOverlayUserPath = Path.Combine(modelPath, "overlays_user");
            _strOverlayPath = Path.Combine(modelPath, "overlays");
            _runtime = runtime;

            _overlayFactory = overlayManager;
            _overlayGrid = overlayManager;
            _overlayRenderer = overlayManager;

            _streamingManager = streamingManager;
            // OnFileReady is unhooked in Dispose with the same key.
            _streamingManager.FileReady[StreamingManager.CCFFileType.CCO] += OnFileReady;

            _dicPrototypes = new Dictionary<string, Pair<OverlayPrototype, BoundingBox3D>>();

            _dicStaticPrototypeOverlays = new Dictionary<OverlayPrototype, List<Overlay>>();
            _dicDynamicPrototypeOverlays = new Dictionary<OverlayPrototype, List<Overlay>>();

            _poiService = poiService;

            StartLoading();
        }

        /// <summary>
        /// Pending hide requests for static overlays that are not loaded yet. The key is (prototype
        /// name without StaticPrototypeSuffix, overlay name, URL). LoadStaticCco consumes a
        /// matching entry: it binds the new overlay to the stub and creates the overlay hidden.
        /// </summary>
        private readonly Dictionary<Triple<string, string, ModelUrl>, OverlayStub> _dicHidden = new Dictionary<Triple<string, string, ModelUrl>, OverlayStub> ();

        /// <summary>
        /// Creates the queue, the event and the loader thread only when no thread exists, so
        /// repeated calls do nothing. Locking this serializes the method with StopLoading. The
        /// thread is a background thread, so it does not keep the process alive.
        /// </summary>
        public void StartLoading()
        {
            lock (this)
            {
                if (_threadLoading == null)
                {
                    _bTerminateLoading = false;
                    _evtLoading = new EconomicResetEvent(false);
                    _queFiles2Load = new List<Triple<string, bool, bool>>();
                    // The thread name carries the id of the creating thread, which helps tell
                    // loaders apart in a debugger.
                    _threadLoading = new Thread(CcoLoadingMethod)
                    {
                        IsBackground = true,
                        Name = "CcoLoadingMethod (" + Thread.CurrentThread.ManagedThreadId + ")"
                    };
                    _threadLoading.Start();
                }
            }
        }

        private void StopLoading()
        {
            lock (this)
            {
                if (_threadLoading != null)
                {
                    try
                    {
                        // The flag is raised before signalling, so the woken thread sees it at the
                        // check after WaitForWork and leaves its loop.
                        _bTerminateLoading = true;
                        EconomicResetEvent.SignalWork(_evtLoading);
                        // Allows two seconds for a normal exit, for example while an archive is
                        // still being unpacked. Only after that is the event signalled again and
                        // the thread aborted.
                        if (!_threadLoading.Join(2000))
                        {
                            EconomicResetEvent.SignalWork(_evtLoading);
                            // The abort surfaces as ThreadAbortException in CcoLoadingMethod,
                            // which catches it without logging.
                            _threadLoading.Abort();
                        }

                        // Waits without a timeout until the thread has really ended, before the
                        // finally block disposes the event and queue it uses.
                        _threadLoading.Join();
                    }
                    catch (Exception x)
                    {
                        // Failures while stopping are logged as fatal and not rethrown. The
                        // finally block below still resets the loader state.
                        LogManager.GetLogger(GetType()).Fatal("StopLoading failed", x);
                    }
                    finally
                    {
                        // Clears all loader state whatever happened above, so a later StartLoading
                        // builds a fresh thread, event and queue.
                        if (_evtLoading != null)
                        {
                            _evtLoading.Dispose();
                            _evtLoading = null;
                        }
                        if (_queFiles2Load != null)
                        {
                            _queFiles2Load.Clear();
                            _queFiles2Load = null;
                        }
                        _threadLoading = null;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the loader first, so no new overlays are created while the maps are being emptied.
        /// </summary>
        public void Dispose()
        {
            StopLoading();

            // Unhooked after the thread has stopped, so no further CCO files reach the cleared
            // queue.
            _streamingManager.FileReady[StreamingManager.CCFFileType.CCO] -= OnFileReady;

            if (_dicStaticPrototypeOverlays != null)
            {
                foreach (List<Overlay> list in _dicStaticPrototypeOverlays.Values)
                {
                    foreach (Overlay ov in list)
                    {
                        // Unhooks before disposing. Otherwise OnOverlayDisposed would remove the
                        // overlay from the list being enumerated, and the foreach would throw.
                        ov.Disposed -= OnOverlayDisposed;
                        ov.Dispose();
                    }
                }
                _dicStaticPrototypeOverlays.Clear();
            }

            // The dynamic map is emptied under its lock, matching the locking used by
            // ManageDynamicOverlay and the snapshot property.
            lock (_dicDynamicPrototypeOverlays)
            {
                foreach (List<Overlay> list in _dicDynamicPrototypeOverlays.Values)
                {
                    foreach (Overlay ov in list)
                    {
                        ov.Disposed -= OnOverlayDisposed;        
                        ov.Dispose();
                    }
                }
                _dicDynamicPrototypeOverlays.Clear();
            }

            // Prototypes are only forgotten here, not disposed.
            _dicPrototypes.Clear();
        }

        /// <summary>
        /// Adapts the streaming manager's event signature. The triple carries the file description,
        /// the absolute path and the file name.
        /// </summary>
        private void OnFileReady(object sender, StreamingManager.CCFFileType key, Triple<StreamingManager.CcfFileDescription, string, string> args)
        {
            OnFileReady(args.value1, args.value2, args.value3);
        }

        private void OnFileReady(StreamingManager.CcfFileDescription descr, string strAbsolutePath, string strName)
        {
            // Only CCO files are queued. The entry (path, true, false) makes the loader thread
            // load the archive as static overlays.
            if (descr.Type == StreamingManager.CCFFileType.CCO)
            {
                lock (_queFiles2Load)
                {
                    _queFiles2Load.Add(new Triple<string, bool, bool>(strAbsolutePath, true, false));
                }

                // Wakes the loader thread if it is waiting on an empty queue.
                EconomicResetEvent.SignalWork(_evtLoading);
            }
        }

        #region managing Overlays
        //managing Overlays

        private void FireOverlaysUpdated(bool bRender, bool bDynamic)
        {
            // bRender forces a render before the event is raised. bDynamic selects which of the
            // two events fires, exactly one per call. No subscriber means no event.
            if (bRender)
            {
                _runtime.Render();   // Force a render
            }
            if (bDynamic)
            {
                if (DynamicOverlaysUpdated != null)
                {
                    DynamicOverlaysUpdated.Invoke(this, EventArgs.Empty);   // Send the event
                }
            }
            else
            {
                if (StaticOverlaysUpdated != null)
                {
                    StaticOverlaysUpdated.Invoke(this, EventArgs.Empty);   // Send the event
                }
            }
        }

        /// <summary>
        /// Registers one overlay under the dynamic lock. Callers that add many overlays pass false
        /// and raise the update once themselves, as LoadDynamicCco does after its last file.
        /// </summary>
        public void ManageDynamicOverlay(Overlay ov, bool bFireUpdated = true)
        {
            lock (_dicDynamicPrototypeOverlays)
            {
                ManageDynamicOverlay_private(ov);
            }

            // The event is raised outside the lock, so subscribers may read
            // DynamicPrototypeOverlays without blocking on this thread.
            if (bFireUpdated)
            {
                FireOverlaysUpdated(false, true);
            }
        }

        /// <summary>
        /// The list overloads take the lock once for the whole batch and raise at most one
        /// DynamicOverlaysUpdated, however many overlays are passed. An empty list still raises it
        /// when bFireUpdated is true.
        /// </summary>
        public void ManageDynamicOverlay(IList<Overlay> listOv, bool bFireUpdated = true)
        {
            lock (_dicDynamicPrototypeOverlays)
            {
                foreach (Overlay ov in listOv)
                {
                    ManageDynamicOverlay_private(ov);
                }
            }

            if (bFireUpdated)
            {
                FireOverlaysUpdated(false, true);
            }
        }

        public void ManageDynamicOverlays(IList<SimpleFeatureOverlay> listOv, bool bFireUpdated = true)
        {
            lock (_dicDynamicPrototypeOverlays)
            {
                foreach (SimpleFeatureOverlay ov in listOv)
                {
                    ManageDynamicOverlay_private(ov);
                }
            }

            if (bFireUpdated)
            {
                FireOverlaysUpdated(false, true);
            }
        }

        public void ManageDynamicOverlays(IList<Overlay> listOv, bool bFireUpdated = true)
        {
            lock (_dicDynamicPrototypeOverlays)
            {
                foreach (Overlay ov in listOv)
                {
                    ManageDynamicOverlay_private(ov);
                }
            }

            if (bFireUpdated)
            {
                FireOverlaysUpdated(false, true);   // Send the event
            }
        }

        /// <summary>
        /// The caller must hold the _dicDynamicPrototypeOverlays lock. The first overlay of a
        /// prototype creates that prototype's list and subscribes to its name changes. If no
        /// prototype of that name is known yet, the prototype is also registered in _dicPrototypes
        /// with its identity bounding box, which SaveCco and SaveShape read. Adding the same
        /// overlay twice lists it twice and subscribes its Disposed event twice.
        /// </summary>
        private void ManageDynamicOverlay_private(Overlay ov)
        {
            List<Overlay> list;
            if (!_dicDynamicPrototypeOverlays.TryGetValue(ov.Prototype, out list))
            {
                list = new List<Overlay>();

                ov.Prototype.NameChanged += PrototypeOnNameChanged;

                _dicDynamicPrototypeOverlays.Add(ov.Prototype, list);

                // A static prototype with the same base name does not collide here, because static
                // names carry StaticPrototypeSuffix.
                if (!_dicPrototypes.ContainsKey(ov.Prototype.Name))
                    _dicPrototypes.Add(ov.Prototype.Name, new Pair<OverlayPrototype, BoundingBox3D>(ov.Prototype, ov.Prototype.GetBoundingBoxIdentity()));
            }

            list.Add(ov);
            // Lets OnOverlayDisposed take the overlay out of this list once it is disposed
            // elsewhere.
            ov.Disposed += OnOverlayDisposed;
        }

        /// <summary>
        /// Keeps _dicPrototypes keyed by the current name, so later saves and lookups by
        /// prototype.Name still find the entry. An old name with no entry is ignored; Add throws if
        /// the new name is already a key.
        /// </summary>
        private void PrototypeOnNameChanged(object sender, EventArgs<Pair<string>> eventArgs)
        {
            OverlayPrototype proto = (OverlayPrototype)sender;
            string oldName = eventArgs.Value.value1;
            string newName = eventArgs.Value.value2;
            Pair<OverlayPrototype, BoundingBox3D> p;

            if (_dicPrototypes.TryGetValue(oldName, out p))
            {
                _dicPrototypes.Remove(oldName);
                _dicPrototypes.Add(newName, p);
            }
        }

        /// <summary>
        /// Queues every archive in the user folder for dynamic loading. Nothing is queued when the
        /// folder does not exist.
        /// </summary>
        public void LoadAllUserCcos()
        {
            if (Directory.Exists(_strOverlayUserPath))   // prevent exception if the root directory itself does not exist
            {
                //Iterate through all CCos and rename old backuped files
                string[] backup = Directory.GetFiles(_strOverlayUserPath, "*.cco.bak");
                foreach (string file in backup)
                {
                    // Example: a.cco.bak gives a.cco after cutting the four-character .bak suffix.
                    string origFile = file.Substring(0, file.Length - ".bak".Length);
                    // The backup is moved back only when a.cco is missing, as happens when
                    // SaveAllUserCco renamed the files but did not finish writing. An existing
                    // a.cco wins and the backup stays.
                    if (!File.Exists(origFile))
                    {
                        File.Move(file, origFile);
                    }
                }

                // Load all CCO in the overlay_user folder
                string[] userCCos = Directory.GetFiles(_strOverlayUserPath, "*.cco");
                // All paths are enqueued under one lock. The loader thread is then signalled once
                // for the whole batch.
                lock (_queFiles2Load)
                {

                    foreach (string strPath in userCCos)
                    {
                        // The third flag set to true makes LoadCco load these archives as dynamic
                        // overlays.
                        _queFiles2Load.Add(new Triple<string, bool, bool>(strPath, true, true));
                    }
                }
                EconomicResetEvent.SignalWork(_evtLoading);

            }
        }

        /// <summary>
        /// Appends one archive to the end of the queue, flagged for dynamic loading, and wakes the
        /// loader thread.
        /// </summary>
        public void LoadUserCco(string strCcoPath)
        {
            lock (_queFiles2Load)
            {
                int startIndex = 0;
                string path;
                while (startIndex < _queFiles2Load.Count )
                {
                    path = Path.GetFileName(Path.GetDirectoryName(_queFiles2Load[startIndex].value1));
                    if ( path == null)
                        break;
                    if (path != "overlays_user")
                        break;
                    startIndex++;
                }

                _queFiles2Load.Add(new Triple<string, bool, bool>(strCcoPath, true, true));
            }
            EconomicResetEvent.SignalWork(_evtLoading);
        }

        /// <summary>
        /// Throws KeyNotFoundException if the prototype has no dynamic overlays. Passing true makes
        /// SaveCco serialize with that flag and leave no unpacked copy under the target's Temp
        /// folder.
        /// </summary>
        public void SaveUserCco(OverlayPrototype prototype, string path)
        {
            lock (_dicDynamicPrototypeOverlays)
            {
                List<Overlay> overlays = _dicDynamicPrototypeOverlays[prototype];
                SaveCco(prototype, overlays, path, true);
            }
        }

        /// <summary>
        /// Rewrites the user folder with one archive per dynamic prototype. Existing files are
        /// first renamed to .bak, and the backups are deleted only after every archive has been
        /// written. On any exception the backups are moved back over whatever was written and the
        /// exception is rethrown, so the folder returns to its earlier files.
        /// </summary>
        public void SaveAllUserCco()
        {
            string[] saveToNewLocation=null;
            try
            {
                //Rename the old CCOs to a backup name
                if (Directory.Exists(_strOverlayUserPath))   // prevent exception if the root directory itself does not exist
                {
                     // Lists files only, not subfolders, so the Temp folder is left in place
                     // during the rename.
                     saveToNewLocation = Directory.GetFiles(_strOverlayUserPath);
                    

                    //Iterate through all CCos and rename them to backup files
                    for (int i = 0; i < saveToNewLocation.Length; i++)
                    {
                        // Example: x.cco becomes x.cco.bak, replacing an older x.cco.bak. The
                        // array entry is switched to the backup path for the later delete or
                        // restore.
                        string file = saveToNewLocation[i] + ".bak";
                        if (File.Exists(file))
                        {
                            File.Delete(file);
                        }
                        File.Move(saveToNewLocation[i], file);
                        saveToNewLocation[i] = file;

                    }
                }

                lock (_dicDynamicPrototypeOverlays)
                {
                    // With no dynamic prototypes nothing is written, and the folder is removed
                    // further below.
                    if (_dicDynamicPrototypeOverlays.Count > 0)
                    {
                        if (!Directory.Exists(_strOverlayUserPath))
                            Directory.CreateDirectory(_strOverlayUserPath);

                        foreach (KeyValuePair<OverlayPrototype, List<Overlay>> dicPair in _dicDynamicPrototypeOverlays)
                        {
                            OverlayPrototype prototype = dicPair.Key;
                            // Archive names follow prototype names; for example, prototype "roads"
                            // is saved as roads.cco. Passing false also keeps an unpacked copy
                            // under Temp/roads.
                            string path = Path.Combine(_strOverlayUserPath, prototype.Name + ".cco");
                            SaveCco(prototype, dicPair.Value, path, false);
                        }
                    }
                }

                //delete the renamed CCOs
                if (saveToNewLocation != null)
                {
                    // Runs only after every archive has been written, so an exception above still
                    // finds the backups for the restore.
                    foreach (string file in saveToNewLocation)
                    {
                        File.Delete(file);
                    }
                }


                //Delete files in the Temp folder that was not overwritten by user
                string tempPath = Path.Combine(_strOverlayUserPath, "Temp");

                lock (_dicDynamicPrototypeOverlays)
                {
                    if (_dicDynamicPrototypeOverlays.Count == 0)
                    {
                        // With no dynamic prototypes left, the whole user folder is removed,
                        // including its Temp subfolder.
                        Tools.SaveDeleteDirectory(_strOverlayUserPath, true, false, true);
                    }
                }


                // Unpacked folders under Temp whose name is no longer a key in _dicPrototypes are
                // removed. Names still in use, such as those just written by SaveCco, are kept.
                if (Directory.Exists(tempPath))
                {
                    foreach (string tempPrototypePath in Directory.GetDirectories(tempPath))
                    {
                        //Find the prototypename and remove everything else
                        string name = Path.GetFileName(tempPrototypePath);
                        if (name != null  && !_dicPrototypes.ContainsKey(name))
                        {
                            Tools.SaveDeleteDirectory(tempPrototypePath, true, false, true);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // The exception is logged at info level because it is rethrown below for the
                // caller to handle.
                LogManager.GetLogger(GetType()).Info("(rethrow) SaveAllUserCco failed. Restoring old files", e);

                //Error while writing the CCOs. Restore old CCOs
                if (saveToNewLocation != null)
                {
                    foreach (string file in saveToNewLocation)
                    {
                        // Example: x.cco.bak is restored to x.cco, after deleting any partly
                        // written x.cco.
                        if (Path.GetExtension(file) == ".bak" && File.Exists(file))
                        {
                            string dirName = Path.GetDirectoryName(file);
                            if (dirName != null)
                            {
                                string origFile = Path.Combine(dirName, Path.GetFileNameWithoutExtension(file));
                                if (File.Exists(origFile))
                                {
                                    File.Delete(origFile);
                                }
                                File.Move(file, origFile);
                            }
                        }
                    }
                }

                // Rethrows with the original stack once the earlier files are back.
                throw;
            }

        }

        /// <summary>
        /// Turns each point record of the archive's shapefiles into a dynamic overlay. Grid inserts
        /// are batched between BeginBulkGridInsert and EndBulkGridInsert, with the end call in
        /// finally so a failing record still closes the batch. Overlays are registered without
        /// events, and DynamicOverlaysUpdated fires once after all files. If a record throws, the
        /// overlays created so far stay registered and no event fires.
        /// </summary>
        private void LoadDynamicCco(IList<string> listShapeFiles, bool bShow)
        {

            if (listShapeFiles.Count > 0)
            {
                _overlayFactory.BeginBulkGridInsert();
                try
                {
                    foreach (string shapeFileName in listShapeFiles)
                    {
                        // The shapefile is disposed after its records are read, even when a record
                        // throws.
                        using (ShapeFile shp = new ShapeFile(shapeFileName))
                        {
                            int numberOfRecords = shp.RecordCount;
                            int numberOfColumns = shp.FieldCount;

                            for (int rec = 0; rec < numberOfRecords; rec++)
                            {
                                double[] x, y, z;
                                int[] pntIndex;

                                // Only the first point (index 0) of each record is used as the
                                // overlay's position.
                                shp.GetGeomCoordinates(rec, out x, out y, out z, out pntIndex);

                                //Default Values (in case some dbf columns are missing...)!
                                string strName = null;
                                string strOverlayName = null;
                                string strPrototypeName = null;
                                string strTransform = null;
                                // Columns missing from the file keep these defaults: unit size, no
                                // rotation, no offset and NoScale.
                                double dWidth = 1.0d;
                                double dHeight = 1.0d;
                                double dDepth = 1.0d;
                                double dRotX = 0.0d;
                                double dRotY = 0.0d;
                                double dRotZ = 0.0d;
                                double dOfsX = 0.0d;
                                double dOfsY = 0.0d;
                                double dOfsZ = 0.0d;
                                ImplicitGeometryScaleType implScaleType = ImplicitGeometryScaleType.NoScale;

                                // Columns are matched by position, not by name: 0 name, 1
                                // prototype, 2 width, 3 depth, 4 height, 5 to 7 rotations in
                                // degrees, 8 to 10 offsets, 11 transformation text, 13 older
                                // overlay name and 15 scale type. Any other column is skipped.
                                for (int col = 0; col < numberOfColumns; col++)
                                {
                                    //Read the values from the dbf into object values
                                    object shpValue = shp.GetValue(rec, col);

                                    switch (col)
                                    {
                                        case 0: // Overlay Name
                                            // The as cast gives null for a non-string value
                                            // instead of throwing.
                                            strName = shpValue as string;
                                            break;

                                        case 1: //Overlayprototype => 2 
                                        {
                                            strPrototypeName = shpValue as string;
                                            break;
                                        }

                                        case 2: //width => 3 
                                            {
                                                // Columns 2 to 10 must hold boxed doubles. Any other
                                                // value, including null, makes the unboxing cast
                                                // throw and ends the load of the whole list.
                                                dWidth = (double)shpValue;
                                            }
                                            break;
                                        case 3: //depth => 4
                                            {
                                                dDepth = (double)shpValue;
                                            }
                                            break;
                                        case 4: //height => 5 
                                            {
                                                dHeight = (double)shpValue;
                                            }
                                            break;
                                        case 5: //rot_x => 6 
                                            {
                                                dRotX = (double)shpValue;
                                            }
                                            break;
                                        case 6: //rot_y => 7 
                                            {
                                                dRotY = (double)shpValue;
                                            }
                                            break;
                                        case 7: //rot_z => 8 
                                            {
                                                dRotZ = (double)shpValue;
                                            }
                                            break;
                                        case 8: //ofs_x => 9 
                                            {
                                                dOfsX = (double)shpValue;
                                            }
                                            break;
                                        case 9: //ofs_y => 10
                                            {
                                                dOfsY = (double)shpValue;
                                            }
                                            break;
                                        case 10: //ofs_z => 11
                                            { 
                                                dOfsZ = (double)shpValue;
                                            }
                                            break;

                                        case 11: //transformation => 12
                                            {
                                                // Any non-null value is kept as text and parsed into
                                                // a matrix further down.
                                                strTransform = shpValue != null ? shpValue.ToString() : null;
                                                break;
                                            }

                                        // Following cases serve to implement backwards compatibility with old shapefiles:
                                        case 13:
                                            // Stored as the overlay's Tag below.
                                            strOverlayName = shpValue as string;  // Overlay Name used to be here: => 14 (Now 0)
                                            break;

                                        case 15: //ImplicitGeometryType => 16 (Now: 15)
                                            // Unboxes directly to the enum, so this column must
                                            // hold a boxed value of the enum's underlying type.
                                            implScaleType = (ImplicitGeometryScaleType)shpValue;
                                            break;

                                        // Ignore all other columns. We don't need to know about them:
                                        // YOU SHOULD PROBABLY NOT ADD A DEFAULT STATEMENT HERE. ONLY THOSE COLUMNS THAT ARE ACTUALLY USED SHOULD BE CONVERTED.
                                    }
                                }

                                if (strPrototypeName == null)
                                {
                                    // A record without a prototype name falls back to this fixed
                                    // name. That name must itself be a key in _dicPrototypes, or
                                    // the lookup below throws.
                                    strPrototypeName = "Error: Overlay is empty";
                                }

                                //Try get the Prototype from the Dictionary (BEWARE: _dicPrototypes is NOT equal to _dicDynamicPrototypeOverlays!)
                                string strNormalizedPrototypeName = strPrototypeName;
                                // Dynamic prototypes are keyed by the bare archive name, as
                                // LoadCco registered them. An unknown name throws
                                // KeyNotFoundException.
                                OverlayPrototype prototype = this._dicPrototypes[strNormalizedPrototypeName].value1;

                                // Supplies the prototype's own size for the ratio-based scale
                                // types below.
                                BoundingBox3D boundingBox = this._dicPrototypes[strNormalizedPrototypeName].value2;

                                Vector3 scale = new Vector3(1f, 1f, 1f);
                                // Stays identity unless column 11 holds text.
                                Matrix offset = Matrix.Identity;

                                //We build with following scalling if not SOT_GeoToZUpLocalToYUp
                                if (Location.UpAxis == CoordinateSystemAxis.Y)
                                {
                                    // For a Y-up model the Z offset is added to y and the Y offset
                                    // to z. For example, point (10, 20, 5) with offsets (1, 2, 3)
                                    // gives (11, 23, 7).
                                    Location loc = new Location(new GeoVector3(x[0] + dOfsX, y[0] + dOfsZ, z[0] + dOfsY));

                                    //Y is up
                                    // Calculate a proper scale
                                    switch (implScaleType)
                                    {
                                        case ImplicitGeometryScaleType.NoScale:
                                            // For Y-up, NoScale ignores the size columns and keeps
                                            // unit scale.
                                            scale = new Vector3(1.0f, 1.0f, 1.0f);
                                            break;
                                        case ImplicitGeometryScaleType.NoScaleXY_ScaleZ:
                                            // Width, height and depth are used as raw factors, in
                                            // that order, to match the Y-up axes.
                                            scale = new Vector3((float)dWidth, (float)dHeight, (float)dDepth);
                                            break;
                                        case ImplicitGeometryScaleType.ScaleWidthAndHeight:
                                            {
                                                // Ratio of requested size to prototype size, or 1
                                                // when the prototype has no extent on that axis. For
                                                // example, width 4 on a 2-wide box gives sx 2. A
                                                // NaN, such as from a NaN column, also falls back to
                                                // 1.
                                                double sx = boundingBox.Width != 0 ? dWidth / boundingBox.Width : 1;
                                                double sy = boundingBox.Depth != 0 ? dDepth / boundingBox.Depth : 1;
                                                double sz = boundingBox.Height != 0 ? dHeight / boundingBox.Height : 1;
                                                if (double.IsNaN(sx))
                                                {
                                                    sx = 1;
                                                }
                                                if (double.IsNaN(sy))
                                                {
                                                    sy = 1;
                                                }
                                                if (double.IsNaN(sz))
                                                {
                                                    sz = 1;
                                                }
                                                // The components are ordered (sx, sz, sy) to match
                                                // the swapped height and depth axes in this branch.
                                                // The Z-up branch keeps the order (sx, sy, sz).
                                                scale = new Vector3((float)sx, (float)sz, (float)sy);
                                            }
                                            break;
                                        case ImplicitGeometryScaleType.ScaleHeightOnly:
                                            {
                                                // ScaleHeightOnly scales uniformly by the height
                                                // ratio: height 6 on a 3-high box gives (2, 2, 2).
                                                double sz = boundingBox.Height != 0 ? dHeight / boundingBox.Height : 1;
                                                if (double.IsNaN(sz))
                                                {
                                                    sz = 1;
                                                }
                                                scale = new Vector3((float)sz, (float)sz, (float)sz);
                                            }
                                            break;
                                    }

                                    //Build the rotation vector (BEACHTE z wird zu y..war falsch in OverlayPrototypesManager)                                  
                                    Vector3 rotation = new Vector3(
                                        (float)(dRotX * Math.PI / 180),
                                         (float)(dRotZ * Math.PI / 180),
                                        (float)(dRotY * Math.PI / 180));
 
                                    //add the new Overlay to our dynamic dictionary

                                    if (!String.IsNullOrEmpty(strTransform))
                                    {
                                        // Non-empty column 11 text is parsed into the offset
                                        // matrix that is passed to CreateOverlay.
                                        offset = StringToMatrix(strTransform);
                                    }

                                    // The rotation handed in is in radians with its Y and Z
                                    // swapped for the Y-up frame. For example, rot_z 90 becomes
                                    // the Y component, about 1.571.
                                    Overlay nO = _overlayFactory.CreateOverlay(strName, prototype, Overlay.OverlayKind.Dynamic, loc, rotation, scale, true, offset);
  
                                    nO.Tag = strOverlayName;

                                    // Registered without an event. The single
                                    // DynamicOverlaysUpdated for the whole load is raised after
                                    // the last file.
                                    ManageDynamicOverlay(nO, false);        //As SimpleOverlay dont manage themselves via GetInstance() we have to do it

                                    // Visibility is set after registration. InformPoiService may
                                    // still hide the overlay when its prototype carries a POI tag
                                    // and no service exists.
                                    nO.Visible = bShow;
     
                                    // Rendering starts only after the overlay is fully set up and
                                    // registered.
                                    this._overlayRenderer.Add(nO);
                                    InformPoiService(nO);

                                    continue;
                                }
                                else
                                {
                                    // GeoToModel is Identity (right handed coord system z up),
                                    Location loc = new Location(new GeoVector3(x[0] + dOfsX, y[0] + dOfsY, z[0] + dOfsZ));

                                    //calc our scaling (see WorldObjectFactory.cs   LL:1654 for ImplicitGeometry
                                    // Calculate a proper scale
                                    switch (implScaleType)
                                    {
                                        // For Z-up, NoScale and NoScaleXY_ScaleZ both use width,
                                        // depth and height as raw factors, so a record without
                                        // size columns gets (1, 1, 1) from the defaults.
                                        case ImplicitGeometryScaleType.NoScale:
                                        case ImplicitGeometryScaleType.NoScaleXY_ScaleZ:
                                            scale = new Vector3((float)dWidth, (float)dDepth, (float)dHeight);
                                            break;

                                        case ImplicitGeometryScaleType.ScaleWidthAndHeight:
                                            {
                                                double sx = boundingBox.Width != 0 ? dWidth / boundingBox.Width : 1;
                                                double sy = boundingBox.Depth != 0 ? dDepth / boundingBox.Depth : 1;
                                                double sz = boundingBox.Height != 0 ? dHeight / boundingBox.Height : 1;
                                                if (double.IsNaN(sx))
                                                {
                                                    sx = 1;
                                                }
                                                if (double.IsNaN(sy))
                                                {
                                                    sy = 1;
                                                }
                                                if (double.IsNaN(sz))
                                                {
                                                    sz = 1;
                                                }
                                                // Ratios keep the natural axis order here. Width 4
                                                // on 2, depth 3 on 3 and height 10 on 5 give (2, 1,
                                                // 2).
                                                scale = new Vector3((float)sx, (float)sy, (float)sz);
                                            }
                                            break;

                                        case ImplicitGeometryScaleType.ScaleHeightOnly:
                                            {
                                                double sz = boundingBox.Height != 0 ? dHeight / boundingBox.Height : 1;
                                                if (double.IsNaN(sz))
                                                {
                                                    sz = 1;
                                                }
                                                scale = new Vector3((float)sz, (float)sz, (float)sz);
                                            }
                                            break;
                                    }

                                    //Build the rotation vector
                                    Vector3 rotation = new Vector3(
                                        (float)(dRotX * Math.PI / 180),
                                         (float)(dRotY * Math.PI / 180),
                                        (float)(dRotZ * Math.PI / 180));

                                    //add the new Overlay to our dynamic dictionary
                                    if (!String.IsNullOrEmpty(strTransform))
                                    {
                                        offset = StringToMatrix(strTransform);
                                    }

                                    Overlay nO = _overlayFactory.CreateOverlay(strName, prototype, Overlay.OverlayKind.Dynamic, loc, rotation, scale, true, offset);
  
                                    nO.Tag = strOverlayName;

                                    // Same registration as in the Y-up branch, which skips this
                                    // code with continue.
                                    ManageDynamicOverlay(nO, false);        //As SimpleOverlay dont manage themselves via GetInstance() we have to do it

                                    nO.Visible = bShow;

                                    this._overlayRenderer.Add(nO);
                                    InformPoiService(nO);
                                }
                            }

                        }

                    }
                    // Reached only when every record of every file loaded without an exception.
                    FireOverlaysUpdated(false, true);   // Send the event
                }
                finally
                {
                    // Closes the bulk grid insert whether or not a record threw.
                    _overlayFactory.EndBulkGridInsert();
                }
            }
        }  
        
        /// <summary>
        /// Creates static overlays, placing each file's records in the bucket numbered by the
        /// shapefile name and registering them in _dicStaticPrototypeOverlays. strPrototype names
        /// the prototype for all records. When it is empty, the first record's column 1 is used,
        /// and because the parameter itself is overwritten, that name is kept for the rest of the
        /// call. A render is forced every 500 records, and StaticOverlaysUpdated fires once at the
        /// end.
        /// </summary>
        private void LoadStaticCco(IList<string> listShapeFiles, string strPrototype, bool bShow)
        {

            if (listShapeFiles.Count > 0)
            {
                _overlayFactory.BeginBulkGridInsert();

                try
                {
                    foreach (string strShapeFileName in listShapeFiles)
                    {
                        // The bucket comes from the second-to-last name part. roads.3.shp gives
                        // name roads.3, extension .3 and bucket 3. roads.shp, or a non-numeric
                        // part, leaves bucket 0.
                        int bucketId = 0;
                        string name = Path.GetFileNameWithoutExtension(strShapeFileName);
                        if (!String.IsNullOrEmpty(name))
                        {
                            name = Path.GetExtension(name);
                            if (!String.IsNullOrEmpty(name))
                            {
                                name = name.Substring(1);
                                int.TryParse(name, out bucketId);
                            }
                        }

                        // Each shapefile is disposed after its records are read.
                        using (ShapeFile shp = new ShapeFile(strShapeFileName))
                        {
                            int numberOfRecords = shp.RecordCount;
                            int numberOfColumns = shp.FieldCount;

                            for (int rec = 0; rec < numberOfRecords; rec++)
                            {
                                double[] x, y, z;
                                int[] pntIndex;

                                shp.GetGeomCoordinates(rec, out x, out y, out z, out pntIndex);

                                //Default Values (in case some dbf columns are missing...)!
                                string strOverlayName = null;
                                string strPrototypeName = null;
                                string strTransform = null;

                                double dWidth = 1.0d;
                                double dHeight = 1.0d;
                                double dDepth = 1.0d;

                                double dRotX = 0.0d;
                                double dRotY = 0.0d;
                                double dRotZ = 0.0d;

                                double dOfsX = 0.0d;
                                double dOfsY = 0.0d;
                                double dOfsZ = 0.0d;

                                ImplicitGeometryScaleType implScaleType = ImplicitGeometryScaleType.NoScale;

                                for (int col = 0; col < numberOfColumns; col++)
                                {

                                    //Read the values from the dbf into object values
                                    object shpValue = shp.GetValue(rec, col);

                                    switch (col)
                                    {
                                        case 0: //Name => 1
                                            {
                                                // Columns 0 and 1 call ToString, so a null value
                                                // throws here and aborts the load.
                                                strOverlayName = shpValue.ToString();
                                                break;
                                            }
                                        case 1: //Overlayprototype => 
                                            {
                                                strPrototypeName = shpValue.ToString();
                                                break;
                                            }
                              
                                        case 2: //width => 3 
                                            {
                                                dWidth = (double)shpValue;
                                            }
                                            break;

                                        case 3: //depth => 4
                                            {
                                                dDepth = (double)shpValue;
                                            }
                                            break;

                                        case 4: //height => 5 
                                            {
                                                dHeight = (double)shpValue;
                                            }
                                            break;

                                        case 5: //rot_x => 6 
                                            {
                                                dRotX = (double)shpValue;
                                            }
                                            break;

                                        case 6: //rot_y => 7 
                                            {
                                                dRotY = (double)shpValue;
                                            }
                                            break;

                                        case 7: //rot_z => 8 
                                            {
                                                dRotZ = (double)shpValue;
                                            }
                                            break;

                                        case 8: //ofs_x => 9 
                                            {
                                                dOfsX = (double)shpValue;
                                            }
                                            break;

                                        case 9: //ofs_y => 10
                                            {
                                                dOfsY = (double)shpValue;
                                            }
                                            break;

                                        case 10: //ofs_z => 11
                                            {
                                                dOfsZ = (double)shpValue;
                                            }
                                            break;

                                        case 11: //transformation => 12
                                            {
                                                // The transformation text is handled the same way as
                                                // in the dynamic loader.
                                                strTransform = shpValue != null ? shpValue.ToString() : null;
                                                break;
                                            }

                                        case 15: //ImplicitGeometryType => 16 (Now: 15)
                                            {
                                                implScaleType = (ImplicitGeometryScaleType)shpValue;
                                                break;
                                            }
                                    }
                                }

                                if (String.IsNullOrEmpty(strPrototype))
                                {
                                    // Only replaces the prototype name when the caller passed
                                    // none; LoadCco always passes the archive name.
                                    strPrototype = strPrototypeName;
                                }

                                //Try get the Prototype from the Dictionary (BEWARE: _dicPrototypes is NOT equal to _dicDynamicPrototypeOverlays!)
                                string strNormalizedPrototypeName = strPrototype + StaticPrototypeSuffix;
                                // Static prototypes are keyed with the suffix, matching how
                                // LoadCco registered them. An unknown name throws
                                // KeyNotFoundException.
                                OverlayPrototype prototype = this._dicPrototypes[strNormalizedPrototypeName].value1;

                                BoundingBox3D boundingBox = this._dicPrototypes[strNormalizedPrototypeName].value2;

                                Vector3 scale = new Vector3(1f, 1f, 1f);
                                Matrix offset = Matrix.Identity;

                                //We build with following scalling if not SOT_GeoToZUpLocalToYUp
                                if (Location.UpAxis == CoordinateSystemAxis.Y)
                                {
                                    // Unlike the dynamic loader, the Y-up branch adds the offsets
                                    // without swapping them.
                                    Location loc = new Location(new GeoVector3(x[0] + dOfsX, y[0] + dOfsY, z[0] + dOfsZ));

                                    // Calculate a proper scale
                                    switch (implScaleType)
                                    {
                                        case ImplicitGeometryScaleType.NoScale:
                                            scale = new Vector3(1.0f, 1.0f, 1.0f);
                                            break;
                                        case ImplicitGeometryScaleType.NoScaleXY_ScaleZ:
                                            scale = new Vector3((float)dWidth, (float)dHeight, (float)dDepth);
                                            break;
                                        case ImplicitGeometryScaleType.ScaleWidthAndHeight:
                                            {
                                                double sx = boundingBox.Width != 0 ? dWidth / boundingBox.Width : 1;
                                                double sy = boundingBox.Depth != 0 ? dDepth / boundingBox.Depth : 1;
                                                double sz = boundingBox.Height != 0 ? dHeight / boundingBox.Height : 1;
                                                if (double.IsNaN(sx))
                                                {
                                                    sx = 1;
                                                }
                                                if (double.IsNaN(sy))
                                                {
                                                    sy = 1;
                                                }
                                                if (double.IsNaN(sz))
                                                {
                                                    sz = 1;
                                                }
                                                scale = new Vector3((float)sx, (float)sz, (float)sy);
                                            }
                                            break;
                                        case ImplicitGeometryScaleType.ScaleHeightOnly:
                                            {
                                                double sz = boundingBox.Height != 0 ? dHeight / boundingBox.Height : 1;
                                                if (double.IsNaN(sz))
                                                {
                                                    sz = 1;
                                                }
                                                scale = new Vector3((float)sz, (float)sz, (float)sz);
                                            }
                                            break;
                                    }

                                    //Build the rotation vector (BEACHTE z wird zu y..war falsch in OverlayPrototypesManager)                                  
                                    Vector3 rotation = new Vector3(
                                        (float)(dRotX * Math.PI / 180),
                                         (float)(dRotZ * Math.PI / 180),
                                        (float)(dRotY * Math.PI / 180));

                                    if (!String.IsNullOrEmpty(strTransform))
                                    {
                                        offset = StringToMatrix(strTransform);
                                    }

                                    // CreateStaticOverlay also takes the bucket id. The Tag set
                                    // next holds the prototype name without the suffix.
                                    Overlay nO = _overlayFactory.CreateStaticOverlay(strOverlayName, prototype, bucketId, loc, rotation, scale, true, offset);
  
                                    nO.Tag = strPrototype;

                                    List<Overlay> overlays;
                                    // Registered under the static lock. Disposal later removes the
                                    // overlay again through OnOverlayDisposed.
                                    lock (_dicStaticPrototypeOverlays)
                                    {
                                        if (!_dicStaticPrototypeOverlays.TryGetValue(prototype, out overlays))
                                        {
                                            overlays = new List<Overlay>();
                                            _dicStaticPrototypeOverlays.Add(prototype, overlays);
                                        }

                                        overlays.Add(nO);

                                        nO.Disposed += OnOverlayDisposed;
                                    }

                                    bool bVisible = bShow;
                                    // A hide request made before this overlay existed is looked up
                                    // by prototype name without suffix, overlay name and URL. A
                                    // match binds the stub to the overlay, removes the request and
                                    // creates only this overlay hidden.
                                    lock (_dicHidden)
                                    {
                                        Triple<string, string, ModelUrl> ident = new Triple<string, string, ModelUrl> (nO.PrototypeName.Replace (StaticPrototypeSuffix, ""), nO.Name, nO.Url);
                                        OverlayStub s;
                                        if (_dicHidden.TryGetValue (ident, out s))
                                        {
                                            s._overlay = nO;
                                            _dicHidden.Remove (ident);
                                            // Only this overlay starts invisible; later records
                                            // and shapefiles keep the requested visibility.
                                            bVisible = false;
                                        }
                                    }

                                    // Set before the renderer gets the overlay, so a hidden
                                    // overlay is never drawn visible. InformPoiService may still
                                    // hide it.
                                    nO.Visible = bVisible;

                                    this._overlayRenderer.Add(nO);
                                    InformPoiService(nO);

                                    // Renders at records 0, 500, 1000 and so on of each file, so
                                    // progress shows during long loads.
                                    if (rec % 500 == 0)
                                        _runtime.Render();   // Force a render

                                    continue;
                                }
                                else
                                {
                                    // GeoToModel is Identity (right handed coord system z up),
                                    Location loc = new Location(new GeoVector3(x[0] + dOfsX, y[0] + dOfsY, z[0] + dOfsZ));

                                    //calc our scaling (see WorldObjectFactory.cs   LL:1654 for ImplicitGeometry
                                    // Calculate a proper scale
                                    switch (implScaleType)
                                    {
                                        // The Z-up scale rules are the same as in the dynamic
                                        // loader's Z-up branch.
                                        case ImplicitGeometryScaleType.NoScale:
                                        case ImplicitGeometryScaleType.NoScaleXY_ScaleZ:
                                            scale = new Vector3((float)dWidth, (float)dDepth, (float)dHeight);
                                            break;
                                        case ImplicitGeometryScaleType.ScaleWidthAndHeight:
                                            {
                                                double sx = boundingBox.Width != 0 ? dWidth / boundingBox.Width : 1;
                                                double sy = boundingBox.Depth != 0 ? dDepth / boundingBox.Depth : 1;
                                                double sz = boundingBox.Height != 0 ? dHeight / boundingBox.Height : 1;
                                                if (double.IsNaN(sx))
                                                {
                                                    sx = 1;
                                                }
                                                if (double.IsNaN(sy))
                                                {
                                                    sy = 1;
                                                }
                                                if (double.IsNaN(sz))
                                                {
                                                    sz = 1;
                                                }
                                                scale = new Vector3((float)sx, (float)sy, (float)sz);
                                            }
                                            break;
                                        case ImplicitGeometryScaleType.ScaleHeightOnly:
                                            {
                                                double sz = boundingBox.Height != 0 ? dHeight / boundingBox.Height : 1;
                                                if (double.IsNaN(sz))
                                                {
                                                    sz = 1;
                                                }
                                                scale = new Vector3((float)sz, (float)sz, (float)sz);
                                            }
                                            break;
                                    }

                                    //Build the rotation vector
                                    Vector3 rotation = new Vector3(
                                        (float)(dRotX * Math.PI / 180),
                                         (float)(dRotY * Math.PI / 180),
                                        (float)(dRotZ * Math.PI / 180));

                                    if (!String.IsNullOrEmpty(strTransform))
                                    {
                                        offset = StringToMatrix(strTransform);
                                    }

                                    Overlay nO = _overlayFactory.CreateStaticOverlay(strOverlayName, prototype, bucketId, loc, rotation, scale, true, offset);
  
                                    // Tag and the hidden-request check work as in the Y-up branch,
                                    // which skips this code with continue.
                                    nO.Tag = strPrototype;

                                    List<Overlay> overlays;
                                    lock (_dicStaticPrototypeOverlays)
                                    {
                                        if (!_dicStaticPrototypeOverlays.TryGetValue(prototype, out overlays))
                                        {
                                            overlays = new List<Overlay>();
                                            _dicStaticPrototypeOverlays.Add(prototype, overlays);
                                        }

                                        overlays.Add(nO);

                                        nO.Disposed += OnOverlayDisposed;
                                    }

                                    bool bVisible = bShow;
                                    lock (_dicHidden)
                                    {
                                        Triple<string, string, ModelUrl> ident = new Triple<string, string, ModelUrl>(nO.PrototypeName.Replace(StaticPrototypeSuffix, ""), nO.Name, nO.Url);
                                        OverlayStub s;
                                        if (_dicHidden.TryGetValue(ident, out s))
                                        {
                                            s._overlay = nO;
                                            _dicHidden.Remove(ident);
                                            bVisible = false;
                                        }
                                    }

                                    nO.Visible = bVisible;

                                    this._overlayRenderer.Add(nO);
                                    InformPoiService(nO);

                                    // Same periodic render as in the Y-up branch: at record 0 and
                                    // every 500th record.
                                    if (rec % 500 == 0)
                                        _runtime.Render();   // Force a render
                                }
                            }

                        }
                    }
                    // Raised once per call, and only when no record threw.
                    FireOverlaysUpdated(false, false);   // Send the event
                }
                finally
                {
                    _overlayFactory.EndBulkGridInsert();
                }
            }
        }

        /// <summary>
        /// Reads shapefiles into transformation records without creating overlays. Each record
        /// takes its prototype from column 1 plus StaticPrototypeSuffix, looked up in
        /// _dicPrototypes and cached in dicPrototypesByName. Its world matrix is built from
        /// rotation, scale, offset, an optional column 11 matrix and the position. An empty list,
        /// or files without records, give an empty result.
        /// </summary>
        private IList<ImplicitOverlayParameters> LoadImplicitCco(IList<string> listShapeFiles, IDictionary<string, OverlayPrototype> dicPrototypesByName)
        {
            IList<ImplicitOverlayParameters> result = new List<ImplicitOverlayParameters>();

            if (listShapeFiles.Count > 0)
            {
                foreach (string shapeFileName in listShapeFiles)
                {
                    // The variant comes from the name part before .shp and is made zero-based:
                    // trees.2.shp gives 1. Without a numeric part it stays -1.
                    int variant = -1;

                    string name = Path.GetExtension(Path.GetFileNameWithoutExtension(shapeFileName));
                    int tmpVariant;
                    if (!String.IsNullOrEmpty(name) && int.TryParse(name.Remove(0, 1), out tmpVariant))
                    {
                        variant = tmpVariant - 1; // -1 because the worker shifted it to 1-based indexes
                    }

                    using (ShapeFile shp = new ShapeFile(shapeFileName))
                    {
                        XnaVector3 rotation = XnaVector3.Zero;
                        XnaVector3 offset = XnaVector3.Zero;
                        XnaVector3 scale = XnaVector3.Zero;
                        ImplicitGeometryScaleType implScaleType = ImplicitGeometryScaleType.NoScale;

                        int numberOfRecords = shp.RecordCount;
                        int numberOfColumns = shp.FieldCount;

                        for (int record = 0; record < numberOfRecords; record++)
                        {
                            /// <summary>
                            /// The variant is shared by all records of this file.
                            /// </summary>
                            ImplicitOverlayParameters current = new ImplicitOverlayParameters { Variant = variant };

                            double[] x, y, z;
                            int[] pntIndex;
                            shp.GetGeomCoordinates(record, out x, out y, out z, out pntIndex);

                            /// <summary>
                            /// Becomes true only when column 11 holds a matrix, so an empty text
                            /// does not add an identity factor.
                            /// </summary>
                            bool bUseCoV = false;

                            for (int column = 0; column < numberOfColumns; column++)
                            {
                                //Read the values from the dbf into object values
                                object shpValue = shp.GetValue(record, column);

                                switch (column)
                                {
                                    case 0: //Name => 1
                                    {
                                        // ToString throws on null, so column 0 must be filled.
                                        current.Id = shpValue.ToString();
                                        break;
                                    }
                                    case 1: //Overlayprototype => 
                                    {
                                        // Prototype keys for implicit records always carry the
                                        // static suffix. A null column gives just the suffix,
                                        // which then fails the lookup.
                                        current.Overlay = shpValue + StaticPrototypeSuffix;
                                        break;
                                    }
                                    case 2: //width => 3 
                                    {
                                        // Columns 2 to 4 are stored raw as width, depth and
                                        // height; the switch below turns them into the final
                                        // scale.
                                        scale.X = Convert.ToSingle((double)shpValue);
                                        break;
                                    }
                                    case 3: //depth => 4
                                    {
                                        scale.Y = Convert.ToSingle((double)shpValue);
                                        break;
                                    }
                                    case 4: //height => 5 
                                    {
                                        scale.Z = Convert.ToSingle((double)shpValue);
                                        break;
                                    }
                                    case 5: //rot_x => 6 
                                    {
                                        // The rotation columns are read in degrees here, with X
                                        // negated and the Y and Z columns swapped. They are
                                        // converted to radians once, when the transformation is built.
                                        rotation.X = -Convert.ToSingle((double)shpValue);
                                        break;
                                    }
                                    case 6: //rot_y => 7 
                                    {
                                        rotation.Z = Convert.ToSingle((double)shpValue);
                                        break;
                                    }
                                    case 7: //rot_z => 8 
                                    {
                                        rotation.Y = Convert.ToSingle((double)shpValue);
                                        break;
                                    }
                                    case 8: //ofs_x => 9 
                                    {
                                        offset.X = Convert.ToSingle((double)shpValue);
                                        break;
                                    }
                                    case 9: //ofs_y => 10
                                    {
                                        offset.Y = Convert.ToSingle((double)shpValue);
                                        break;
                                    }
                                    case 10: //ofs_z => 11
                                    {
                                        offset.Z = Convert.ToSingle((double)shpValue);
                                        break;
                                    }
                                    case 11: //transformation => 12
                                    {
                                        // A non-empty matrix text is parsed, stored and marked for
                                        // use. It is multiplied in after the offset.
                                        string strCoVo = shpValue != null ? shpValue.ToString() : null;
                                        if (!String.IsNullOrEmpty(strCoVo))
                                        {
                                            current.Transformation = StringToMatrix(strCoVo);
                                            bUseCoV = true;
                                        }
                                        break;
                                    }
                                    case 13: //Tag
                                    {
                                        // Column 13 is taken as the record's tag here, rather than
                                        // as the older overlay name the dynamic loader reads from
                                        // it.
                                        current.Tag = shpValue as string;
                                        break;
                                    }

                                    case 15: //ImplicitGeometryScaleType => 16 (Now: 15)
                                    {
                                        // Unboxes directly to the enum, as in the other loaders.
                                        implScaleType = (ImplicitGeometryScaleType)shpValue;
                                        break;
                                    }
                                }
                            }

                            //Try get the Prototype from the Dictionary (BEWARE: _dicPrototypes is NOT equal to _dicStaticPrototypeOverlays!)
                            BoundingBox3D boundingBox = _dicPrototypes[current.Overlay].value2;

                            /// <summary>
                            /// The caller's cache is filled from _dicPrototypes on the first use of
                            /// a name. The bounding box lookup above has already thrown for an
                            /// unknown name.
                            /// </summary>
                            OverlayPrototype prototype;
                            if (!dicPrototypesByName.TryGetValue(current.Overlay, out prototype))
                            {
                                prototype = _dicPrototypes[current.Overlay].value1;
                                dicPrototypesByName.Add(current.Overlay, prototype);
                            }

                            /// <summary>
                            /// Position comes from the first point, converted to model space
                            /// through Location and then to an XNA vector.
                            /// </summary>
                            Location loc = new Location(x[0], y[0], z[0]);
                            XnaVector3 position = SlimToXna.V(loc.Model);

                            // Calculate a proper scale (no up axis needed. We just assume that the ImplicitOverlay is designed for our own up-axis.)
                            switch (implScaleType)
                            {
                                case ImplicitGeometryScaleType.NoScale:
                                    // NoScale drops the size columns; the scale step is skipped
                                    // entirely below.
                                    scale = XnaVector3.One;
                                    break;

                                case ImplicitGeometryScaleType.NoScaleXY_ScaleZ:
                                    // Depth and height are swapped for the model's up axis: raw
                                    // (2, 3, 4) becomes (2, 4, 3).
                                    scale = new XnaVector3(scale.X, scale.Z, scale.Y);
                                    break;

                                case ImplicitGeometryScaleType.ScaleWidthAndHeight:
                                    // Same ratio rule as the other loaders, with 1 for a flat
                                    // axis. The result is stored as (sx, sz, sy).
                                    float sx = boundingBox.Width != 0 ? scale.X / boundingBox.Width : 1;
                                    float sy = boundingBox.Depth != 0 ? scale.Y / boundingBox.Depth : 1;
                                    float sz = boundingBox.Height != 0 ? scale.Z / boundingBox.Height : 1;
                                    if (Double.IsNaN(sx))
                                    {
                                        sx = 1;
                                    }
                                    if (Double.IsNaN(sy))
                                    {
                                        sy = 1;
                                    }
                                    if (Double.IsNaN(sz))
                                    {
                                        sz = 1;
                                    }
                                    scale = new XnaVector3(sx, sz, sy);
                                    break;

                                case ImplicitGeometryScaleType.ScaleHeightOnly:
                                    // A uniform scale from the height ratio alone; height 6 on a
                                    // 3-high box gives (2, 2, 2).
                                    float sh = boundingBox.Height != 0 ? scale.Z / boundingBox.Height : 1;
                                    if (Double.IsNaN(sh))
                                    {
                                        sh = 1;
                                    }
                                    scale = new XnaVector3(sh);
                                    break;
                            }

                            Matrix transformation = Matrix.Identity;

                            /// <summary>
                            /// Degrees become radians only here, and only when some rotation is
                            /// set. Yaw takes the negated rot_x column, pitch the rot_y column and
                            /// roll the rot_z column, given how columns 5 to 7 were stored.
                            /// </summary>
                            if (rotation != XnaVector3.Zero)
                            {
                                rotation = new XnaVector3((float)(rotation.X * (Math.PI / 180)), (float)(rotation.Y * (Math.PI / 180)), (float)(rotation.Z * (Math.PI / 180)));
                                transformation = Matrix.CreateFromYawPitchRoll(rotation.X, rotation.Z, rotation.Y);
                            }

                            if (implScaleType != ImplicitGeometryScaleType.NoScale)
                            {
                                // XNA multiplies row vectors, so this product applies the rotation
                                // first and then the scale, offset, column 11 matrix and finally
                                // the translation to the position.
                                transformation = Matrix.Multiply(transformation, Matrix.CreateScale(scale));
                            }

                            if (offset != XnaVector3.Zero)
                            {
                                transformation = Matrix.Multiply(transformation, Matrix.CreateTranslation(offset));
                            }

                            if (bUseCoV)
                            {
                                transformation = Matrix.Multiply(transformation, current.Transformation);
                            }

                            /// <summary>
                            /// The translation to the record's position is always applied last.
                            /// </summary>
                            transformation = Matrix.Multiply(transformation, Matrix.CreateTranslation(position));

                            // Store the created transformation in the result record
                            current.Transformation = transformation;
                            /// <summary>
                            /// Stores the final world matrix in Transformation, replacing any
                            /// column 11 matrix held there.
                            /// </summary>
                            current.Prototype = prototype;

                            result.Add(current);
                        }
                    }

                }
            }

            // The records are returned in file order, and the records of each file are kept in
            // their shapefile order.
            return result;
        }

        /// <summary>
        /// Unpacks one archive and hands its shapefiles to the dynamic or the static loader.
        /// Archives in the global overlay folder, or in any folder whose path ends in
        /// overlays_user, unpack into that folder's Temp/&lt;archive name&gt;, which is kept and
        /// reused. Any other archive unpacks into a fresh temp folder that is deleted in finally.
        /// </summary>
        private void LoadCco(string ccoFileName, bool bShow, bool bLoadAsDynamicOverlay)
        {
            bool bUseExistingDirectory;
            string tempPath;

            // Decide if the CCO needs to be unpacked:
            // If we got an ccoFileName which resides in our global "overlay" directory, unpack it into our global Temp directory
            // If we got an ccoFileName which resides in our global "overlay_user" directory (or its local "overlay_user" folder on network shares is loaded), unpack it into our global Temp directory
            // Unpack all other cco into immediately into User Temp
            string dirname = Path.GetDirectoryName(ccoFileName);
            if (dirname == _strOverlayPath)
            {
                // Example: overlays/roads.cco unpacks to overlays/Temp/roads.
                string tmp = Path.Combine(_strOverlayPath, "Temp");

                if (!Directory.Exists(tmp))
                {
                    Directory.CreateDirectory(tmp);
                }

                tempPath = Path.Combine(tmp, Path.GetFileNameWithoutExtension(ccoFileName));

                bUseExistingDirectory = true; // Set to true to preserve existing unpacked directory files.
                              // Although this is pretty standard now, keep this flag. It helps debugging.
            }
            else if (dirname == _strOverlayUserPath || dirname.EndsWith ("overlays_user"))
            {
                // Uses the archive's own folder, so an overlays_user folder outside the model path
                // gets its own Temp.
                string tmp = Path.Combine(dirname, "Temp");

                if (!Directory.Exists(tmp))
                {
                    Directory.CreateDirectory(tmp);
                }

                tempPath = Path.Combine(tmp, Path.GetFileNameWithoutExtension(ccoFileName));

                bUseExistingDirectory = true; // Set to true to preserve existing unpacked directory files.
                                              // Although this is pretty standard now, keep this flag. It helps debugging.
            }
            else
            {
                // A fresh scratch folder. bUseExistingDirectory false makes the finally delete it
                // and makes Deserialize receive true for its last argument.
                tempPath = GetTempPath();
                bUseExistingDirectory = false;
            }

            try
            {
                //Unpack the CCO
                string strMd5Hash = null;

                bool bUnpack = true;
                // The whole archive is hashed first, and the stream is closed before any unpacking
                // starts.
                using (FileStream inputFile = new FileStream(ccoFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    strMd5Hash = Tools.GetMD5HashAsString(inputFile);
                }

                // A file named after this hash in the unpack folder means the folder already holds
                // this exact archive, so its files are reused. Otherwise all top-level files there
                // are deleted and the archive is unpacked again.
                if (Directory.Exists(tempPath))
                {
                    string[] files = Directory.GetFiles(tempPath);
                    bool bFound = false;
                    foreach (string file in files)
                    {
                        //we can compare with file hash name or file size or file date..
                        if (Path.GetFileNameWithoutExtension(file) == strMd5Hash)       //Some other Thread is already Unpacking this CCO!
                        {
                            bFound = true;
                            break;
                        }
                    }
                    if (bFound)
                    {
                        //Don't unpack the cco, but use existing files
                        bUnpack = false;
                    }
                    else
                    {
                        // Clear up the directory
                        foreach (string file in files)
                        {
                            File.Delete(file);
                        }
                    }
                }

                if (bUnpack)
                {
                    // Unpack CCO
                    bool bExtractionFinished = false;
                    try
                    {
                        // An existing folder is removed and recreated, so subfolders left from
                        // another archive version do not remain.
                        if (Directory.Exists(tempPath))
                        {
                            //Windows Explorer may select some folders from our overlay/Temp directory
                            //Therefore Directory.Delete(...,true); throws an exception
                            Tools.SaveDeleteDirectory(tempPath, true, false, true);
                            Directory.CreateDirectory(tempPath);
                        }
                        else
                        {
                            Directory.CreateDirectory(tempPath);
                        }

                        //Create Hashcode file as lock
                        using (FileStream file = new FileStream(Path.Combine(tempPath, strMd5Hash + ".md5"), FileMode.Create)) { }

                        // The marker is written before extraction. If extraction fails, the
                        // finally below deletes the folder, so a half-filled folder is never taken
                        // for a finished one.
                        using (FileStream inputFile = new FileStream(ccoFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // The archive is reopened with shared read, because the hash pass
                            // consumed the first stream.
                            CompressionHelper.Extract(new MasqueradedZipStream(inputFile), tempPath, OurSecretKeyProvider.getSecretKeyString("<CCO_ARCHIVE_KEY>"), false, tempPath);
                        }
                        bExtractionFinished = true;
                    }
                    finally
                    {
                        if (!bExtractionFinished)
                        {
                            Directory.Delete(tempPath, true);
                        }
                    }
                }

                #region unpackExistingCcofile
                //Unpack from existing temp folder
                List<String> listShapeFiles = new List<string>();
                // Only the folder's top-level files are considered here.
                string[] files2Unpack = Directory.GetFiles(tempPath);
                // The archive file name without .cco doubles as the prototype name; roads.cco
                // gives roads.
                string strNameHash = Path.GetFileNameWithoutExtension(ccoFileName);
                string strPrototypeName = null;

                Dictionary<string, string> prototypChanges = new Dictionary<string, string>();
                foreach(string unfile in files2Unpack)
                {
                    string stClean = Tools.GetFileNameWithoutAnyExtension(unfile);
                    if (stClean != strNameHash)
                    {
                        prototypChanges[stClean] = strNameHash;
                    }
                }

                foreach (string strFile in files2Unpack)
                {
                    string extension = Path.GetExtension(strFile);
                    // Each prototype file registers the archive name as a prototype (suffixed for
                    // static loads) only once. Later archives with the same name reuse the
                    // registered prototype and skip deserialization.
                    if (extension == EXTENSION)
                    {
                        if (!bLoadAsDynamicOverlay)
                        {
                            strPrototypeName = strNameHash + StaticPrototypeSuffix;        // static overlays have another suffix
                        }
                        else
                        {
                           strPrototypeName = strNameHash; 
                        }
   
                        if (!_dicPrototypes.ContainsKey(strPrototypeName))
                        {
                            string cacheDir = Path.Combine(tempPath, Path.GetFileNameWithoutExtension(strFile) + EXTENSION.Replace('.', '_'));       //sorry for this - we have to Support foo.cco.prototype.xml and bar.cco.prototype.xml

                            OverlayPrototype prototype;
                            using (FileStream fileStream = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                prototype = Deserialize(fileStream, strPrototypeName, cacheDir, bUseExistingDirectory == false);      // Dump PBFs when CCO has been unpacked (bUseExistingDirectory == false)
                            }

                            // The factory is told about the prototype before the loaders create
                            // overlays from it.
                            _overlayFactory.ManageOverlayPrototype(prototype);

                            // The identity bounding box stored here feeds the ratio-based scale
                            // types in the loaders.
                            _dicPrototypes.Add(strPrototypeName, new Pair<OverlayPrototype, BoundingBox3D>(prototype, prototype.GetBoundingBoxIdentity()));
                        }
                    }
                    else if (extension.ToLower() == ".shp")
                    {
                        // The shapefile extension test ignores case. Other files, such as .txt or
                        // .bak, are skipped.
                        listShapeFiles.Add(strFile);
                    }

                    //else - (*.txt; *.bak => do nothing)
                }

                //load the shape files
                if (bLoadAsDynamicOverlay)
                {
                    // Static loads always show their overlays and use the archive name as the
                    // prototype for every record. The bShow argument is used only for dynamic
                    // loads.
                    LoadDynamicCco(listShapeFiles, bShow);
                }
                else
                {
                    LoadStaticCco(listShapeFiles, strNameHash, true);
                }
               
                #endregion
            }
            finally
            {
                // Reused unpack folders stay for the next load; only a scratch folder is deleted.
                if (!bUseExistingDirectory && Directory.Exists(tempPath))
                {
                    Directory.Delete(tempPath, true);
                }
            }
        }

        #endregion
        
        /// <summary>
        /// Keeps the overlay maps in step when an overlay is disposed. The overlay is removed from
        /// its prototype's list, an emptied list drops the prototype key, and a dynamic removal
        /// raises DynamicOverlaysUpdated. When the prototype's RefCount is zero or below, its name
        /// leaves _dicPrototypes, so a later archive with that name is deserialized again. The
        /// handler then unhooks itself.
        /// </summary>
        private void OnOverlayDisposed (object sender, EventArgs eventArgs)
        {
            Overlay ov = (Overlay)sender;
            List<Overlay> list = null;

            switch (ov.Kind)
            {
                case Overlay.OverlayKind.Static:
                    // A static removal raises no event; only a dynamic removal raises
                    // DynamicOverlaysUpdated.
                    _dicStaticPrototypeOverlays.TryGetValue(ov.Prototype, out list);
                    if (list != null)
                    {
                        if (list.Remove(ov))
                        {
                            if (list.Count == 0)
                                _dicStaticPrototypeOverlays.Remove(ov.Prototype);
                        }
                    }
                    break;

                case Overlay.OverlayKind.Dynamic:

                    lock (_dicDynamicPrototypeOverlays)
                    {
                        _dicDynamicPrototypeOverlays.TryGetValue(ov.Prototype, out list);
                        if (list != null)
                        {
                            if (list.Remove(ov))
                            {
                                if (list.Count == 0)
                                    _dicDynamicPrototypeOverlays.Remove(ov.Prototype);
                            }
                        }
                    }

                    // Raised even when the overlay was not found in the dynamic list.
                    FireOverlaysUpdated(false, true);   // Send the event
                    break;
            }

            // The name-based removal also affects a dynamic prototype that shares the name.
            if (ov.Prototype.RefCount <= 0)
            {
                this._dicPrototypes.Remove(ov.Prototype.Name);
            }

            // Unhooking here prevents a second call if the overlay raises Disposed again.
            ov.Disposed -= OnOverlayDisposed;
        }

        /// <summary>
        /// Writes one prototype and its overlays as an archive at path. The prototype is serialized
        /// into a scratch folder, a point shapefile named after the prototype records each
        /// overlay's geographic position and attributes, and all scratch files are packed. With
        /// bDeleteTempPath false, the packed files are also moved to &lt;target
        /// folder&gt;/Temp/&lt;prototype name&gt;, where LoadCco unpacks a user archive of that
        /// name; failures there are only logged.
        /// </summary>
        private void SaveCco(OverlayPrototype prototype, List<Overlay> list, string path, bool bDeleteTempPath)
        {

            string tempPath = GetTempPath();
            string modelTexturesPath = null;

            try
            {
                //Add our prototype
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }
                // Throws KeyNotFoundException if the prototype's name is not registered. The box
                // is passed to GetShapeData with each overlay.
                BoundingBox3D bboxPrototype = _dicPrototypes[prototype.Name].value2;
                string modelFile = Path.Combine(tempPath, prototype.Name + EXTENSION);
                // Serialize returns the path of the prototype's texture folder, or null. That
                // folder is either moved below or deleted in finally.
                modelTexturesPath = Serialize(prototype, modelFile, bDeleteTempPath);

                //Prepare the SHP File
                List<IPoint> geom = new List<IPoint>(list.Count);
                List<IList<Triple<Type, string, object>>> attributes = new List<IList<Triple<Type, string, object>>>(list.Count);
                foreach (Overlay ov in list)
                {
                    // Each overlay becomes a point at its geographic position, and attribute rows
                    // follow the same order, one per point.
                    geom.Add(new Point((double)ov.Position.Geo.X, (double)ov.Position.Geo.Y, (double)ov.Position.Geo.Z));
                    attributes.Add(ov.GetShapeData(CcoHelper.DBFtypes, CcoHelper.DBFcolumnNames, bboxPrototype));
                }

                //write the SHP File
                CcoHelper.WriteShape(Path.Combine(tempPath, prototype.Name), geom, attributes);

                //pack our modified prototype to a CCO
                string[] list2Pack = Directory.GetFiles(tempPath);
                // Every file in the scratch folder goes into the archive, so the folder must hold
                // only this prototype's output.
                CcoHelper.FinishCcoArchive(path, list2Pack);


                if(!bDeleteTempPath)
                {
                    try
                    {
                        // Example: saving to users/roads.cco keeps the unpacked files in
                        // users/Temp/roads.
                        string saveTo = Path.Combine(Path.GetDirectoryName(path),Path.Combine("Temp", prototype.Name));
                        if (!Directory.Exists(saveTo))
                        {
                            Directory.CreateDirectory(saveTo);
                        }

                        string saveToFile = null;
                        foreach (string sourceFile in list2Pack)
                        {
                            // Files are joined with a backslash, and an existing file of the same
                            // name is replaced.
                            string destFile = saveTo + "\\" + Path.GetFileName(sourceFile);
                            if (File.Exists(destFile))
                            {
                                File.Delete(destFile);
                            }
                            File.Move(sourceFile, destFile);
                            // The moved prototype file determines where its texture folder is
                            // placed.
                            if (sourceFile.ToLower().EndsWith(EXTENSION))
                            {
                                saveToFile = destFile;
                            }
                        }

                        if (modelTexturesPath != null && saveToFile != null )
                        {
                            // The texture folder path is the moved prototype file's path with
                            // every dot turned into an underscore. It replaces any folder already
                            // at that path.
                            string modelTexturesPathNew = saveToFile.Replace('.', '_');
                            if (Directory.Exists(modelTexturesPathNew))
                            {
                                Directory.Delete(modelTexturesPathNew, true);
                            }

                            Tools.MoveDirectory(modelTexturesPath, modelTexturesPathNew,true);
                        }
                    }
                    catch(Exception e)
                    {
                        // Only the unpacked copy failed at this point; the archive itself was
                        // already written, so the error is logged and not rethrown.
                        LogManager.GetLogger(GetType()).Error("SaveCco failed", e);
                    }
                }
            }
            finally
            {
                //Cleanup temp ccoOut
                if (tempPath != null && Directory.Exists(tempPath))
                {
                    // If the textures were moved above, modelTexturesPath no longer exists and
                    // only the scratch folder is deleted.
                    Directory.Delete(tempPath, true);
                }
                if (modelTexturesPath != null && Directory.Exists(modelTexturesPath))
                {
                    Directory.Delete(modelTexturesPath, true);
                }
            }

        }

        /// <summary>
        /// Writes only the shapefile part of SaveCco for a dynamic prototype, without taking the
        /// dynamic lock. A prototype without dynamic overlays, or with an unregistered name, throws
        /// KeyNotFoundException.
        /// </summary>
        public void SaveShape(OverlayPrototype prototype, string strFilename)
        {
            BoundingBox3D bboxPrototype = _dicPrototypes[prototype.Name].value2;
            List<Overlay> list = _dicDynamicPrototypeOverlays[prototype];

            //Prepare the SHP File
            List<IPoint> geom = new System.Collections.Generic.List<IPoint>(list.Count);
            List<IList<Triple<Type, string, object>>> attributes = new List<IList<Triple<Type, string, object>>>(list.Count);
            foreach (Overlay ov in list)
            {
                geom.Add(new Point((double)ov.Position.Geo.X, (double)ov.Position.Geo.Y, (double)ov.Position.Geo.Z));
                attributes.Add(ov.GetShapeData(CcoHelper.DBFtypes, CcoHelper.DBFcolumnNames, bboxPrototype));
            }

            //write the SHP File
            CcoHelper.WriteShape(strFilename, geom, attributes);
        }

        /// <summary>
        /// Body of the loader thread. It takes one queue entry at a time from the front, loads it
        /// and forces a render, and it sleeps on the event while the queue is empty. Errors from
        /// one archive are logged and the loop continues. Only StopLoading, a thread abort or an
        /// error outside the per-file block end it.
        /// </summary>
        private void CcoLoadingMethod(object objParams)
        {
            // This flag is true if there is something to announce in case loading finishes.
            bool bSomethingToAnnounce = false;

            try
            {
                bool? bCurrentlyLoadingShowHidden = null;           // nullable bool. if it is null, nothing has been loaded yet.
                while (!this._bTerminateLoading)
                {
                    int iCount;
                    lock (_queFiles2Load)
                    {
                        // The count is read under one lock and the entry is taken under a second
                        // one. A take that finds the queue empty just loops again.
                        iCount = this._queFiles2Load.Count;
                    }

                    // When the count is zero, we can let our background thread sleep..
                    if (iCount == 0)
                    {
                        // Send the event, if it was defined, and if we did anything previously.
                        if (CCOLoadingFinished != null)
                        {
                            // Finished fires only when something was started since the last idle
                            // period.
                            if (bSomethingToAnnounce)
                            {
                                CCOLoadingFinished.Invoke(this, EventArgs.Empty);
                            }
                        }

                        bSomethingToAnnounce = false;

                        // Blocks until a producer or StopLoading signals the event.
                        _evtLoading.WaitForWork();
                    }

                    // Exit if one parallel thread has called StopLoading()...
                    if (_bTerminateLoading)
                        break;

                    Triple<string, bool, bool> filedescr = null;
                    lock (_queFiles2Load)
                    {
                        if (_queFiles2Load.Count > 0)
                        {
                            // First in, first out: the oldest entry is loaded first.
                            filedescr = _queFiles2Load[0];
                            _queFiles2Load.RemoveAt(0);
                        }
                    }

                    if (filedescr != null)
                    {
                        try
                        {
                            bool bShow = filedescr.value3;

                            // The local named bShow holds the third queue flag, which selects
                            // dynamic versus static loading. A change of this flag from the
                            // previous archive raises CCOLoadingStarted again; for example,
                            // static, static, dynamic raises it for the first and third entries
                            // only.
                            bool bGui = (bCurrentlyLoadingShowHidden != null && bCurrentlyLoadingShowHidden.Value != bShow);      // Fire Gui event if the old queue holds opposite loading states

                            if (!bSomethingToAnnounce || bGui)            // Invoke enabling method BEFORE loading CCO, always on first run, and if the queue contains different (loaded vs. unloaded) states
                            {
                                try
                                {
                                    if (CCOLoadingStarted != null)
                                    {
                                        CCOLoadingStarted.Invoke(this, new EventArgs<bool?>(bShow));     // Send the event
                                    }
                                }
                                catch (Exception exc)
                                {
                                    // A failing subscriber is logged as a warning, so it cannot
                                    // stop the load.
                                    LogManager.GetLogger(GetType()).Warn(null, exc);
                                }

                                bSomethingToAnnounce = true;
                            }

                            bCurrentlyLoadingShowHidden = bShow;

                            // The second queue flag becomes LoadCco's bShow and the third becomes
                            // its bLoadAsDynamicOverlay.
                            LoadCco(filedescr.value1, filedescr.value2, bShow);

                            // Renders after each archive so its overlays appear without waiting
                            // for the next frame request.
                            _runtime.Render();   // Force a render
                        }

                        catch (Exception x)
                        {
                            // Errors during shutdown are expected and are not logged.
                            if (!_bTerminateLoading)
                            {
                                LogManager.GetLogger(GetType()).Error("CcoLoadingMethod failed", x);
                            }
                        }
                    }
                }
                // Normal exit once the stop flag is set; the finally block below still runs.
                return;
            }
            catch (ThreadAbortException)
            {
                // Do nothing
            }
            catch (Exception x)
            {
                if (!_bTerminateLoading)
                {
                    // Reached only for errors outside the per-file block, for example from the
                    // event wait or from a Finished subscriber.
                    LogManager.GetLogger(GetType()).Error("CcoLoadingMethod loop stopped", x);
                }
            }
            finally
            {
                // Announces Finished if the thread ends in the middle of a batch, so listeners are
                // not left waiting after a Started event.
                if (bSomethingToAnnounce)
                {
                    if (CCOLoadingFinished != null)
                    {
                        CCOLoadingFinished.Invoke(this, EventArgs.Empty);
                    }    
                }
            }
        }

        /// <summary>
        /// Prototypes tagged for the POI service have their overlays registered with it. When no
        /// service exists, such overlays are hidden instead.
        /// </summary>
        private void InformPoiService(Overlay ov)
        {
            if (ov.Prototype.Tag is OverlayPrototypePoiServiceTag)
            {
                if (_poiService != null)
                {
                    _poiService.AddPoiOverlay(ov);
                }
                else
                {
                    ov.Visible = false;
                }
            }
        }

        /// <summary>
        /// Hides a static overlay named by the stub. It tries the overlay already bound to the stub
        /// first, then searches the static lists by prototype name without suffix and by overlay
        /// name, binding the stub on success. If no such overlay is loaded yet, the request is
        /// parked in _dicHidden for LoadStaticCco, replacing any earlier entry with the same key.
        /// </summary>
        internal void HideOverlay (OverlayStub s)
        {
            if (s._overlay != null)
            {
                s._overlay.Visible = false;
                return;
            }
            lock (_dicStaticPrototypeOverlays)
            {
                foreach (KeyValuePair<OverlayPrototype, List<Overlay>> pair in _dicStaticPrototypeOverlays)
                {
                    if (pair.Key.Name.Replace (StaticPrototypeSuffix, "") == s.PrototypeName)
                    {
                        foreach (Overlay ov in pair.Value)
                        {
                            if (ov.Name == s.OverlayName)
                            {
                                s._overlay = ov;
                                ov.Visible = false;
                                return;
                            }
                        }
                    }
                }
            }
            lock (_dicHidden)
            {
                // The parked key uses the same (prototype, name, URL) form that LoadStaticCco
                // builds from each new overlay.
                _dicHidden[new Triple<string, string, ModelUrl>(s.PrototypeName, s.OverlayName, s.Url)] = s;
            }
        }

        /// <summary>
        /// Makes the overlay visible. It searches the static lists again even when one is bound and
        /// binds the first name match. The parked hide request is removed in every case, so an
        /// overlay loaded later starts with the loader's visibility.
        /// </summary>
        internal void RestoreOverlay (OverlayStub s)
        {
            if (s._overlay != null)
            {
                s._overlay.Visible = true;
            }
            lock (_dicStaticPrototypeOverlays)
            {
                bool bFound = false;
                foreach (KeyValuePair<OverlayPrototype, List<Overlay>> pair in _dicStaticPrototypeOverlays)
                {
                    // Prototype names are compared without StaticPrototypeSuffix, because stubs
                    // carry the bare name.
                    if (pair.Key.Name.Replace(StaticPrototypeSuffix, "") != s.PrototypeName)
                        continue;
                    foreach (Overlay ov in pair.Value)
                    {
                        if (ov.Name == s.OverlayName)
                        {
                            s._overlay = ov;
                            ov.Visible = true;
                            bFound = true;
                            break;
                        }
                    }
                    if (bFound)
                        break;
                }
            }
            lock(_dicHidden)
            {
                _dicHidden.Remove (new Triple<string, string, ModelUrl> (s.PrototypeName, s.OverlayName, s.Url));
            }
        }


        /// <summary>
        /// For a bound overlay, hidden means its Visible flag is false. Otherwise the static lists
        /// are searched and a match is bound. For an overlay that is not loaded, the result says
        /// whether a hide request is parked.
        /// </summary>
        internal bool IsOverlayHidden(OverlayStub s)
        {
            if (s._overlay != null)
            {
                return !s._overlay.Visible;
            }
            lock (_dicStaticPrototypeOverlays)
            {
                foreach (KeyValuePair<OverlayPrototype, List<Overlay>> pair in _dicStaticPrototypeOverlays)
                {
                    if (pair.Key.Name.Replace(StaticPrototypeSuffix, "") != s.PrototypeName)
                        break;
                    foreach (Overlay ov in pair.Value)
                    {
                        if (ov.Name == s.OverlayName)
                        {
                            s._overlay = ov;
                            return !ov.Visible;
                        }
                    }
                }
            }
            lock (_dicHidden)
            {
                // Checked under the same lock that HideOverlay, RestoreOverlay and LoadStaticCco
                // use for the parked requests.
                return _dicHidden.ContainsKey(new Triple<string, string, ModelUrl>(s.PrototypeName, s.OverlayName, s.Url));
            }
        }
    }
}
