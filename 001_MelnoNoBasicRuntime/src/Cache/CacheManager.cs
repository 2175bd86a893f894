/*
 * Keeps a SQLite index of cached models and their files in two databases: a file on disk and an
 * in-memory copy that answers the lookups. Most writes hit the memory database at once and are
 * queued as FileSyncAction items, which FlushDatabase replays onto the file database in one
 * transaction every 10 seconds and again on disconnect; model inserts, thresholds and resets write
 * both databases directly. Each prepared statement exists twice, one per connection, and is used
 * only under that connection's lock, because its parameter values are shared state. Cache size is
 * kept in row 1 of tbl_cache, and after roughly 20 MB of added files the least recently used
 * non-local files are evicted down to the low threshold. Purge, recovery after an unclean close
 * and moving the cache folder run on a single registered worker thread.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using log4net;
using Shared.Assembly;
using Shared.CCF3;
using Shared.Classes;
using MelnoNo.BasicRuntime.Semantic;
using MelnoNo.BasicRuntime.Streaming;
using MelnoNo.BasicRuntime.XML;
using Timer = System.Timers.Timer;

namespace MelnoNo.BasicRuntime.Cache
{
    /// <summary>
    /// Expected lifetime: construct, call ConnectDb, use the read and write methods, then Dispose,
    /// which flushes pending file-database work, closes the file connection and disposes the
    /// prepared commands. Nearly every public and internal method returns early or returns an empty
    /// result while _bConnected is false.
    /// </summary>
    public class CacheManager
    {
        #region consts

        private const string _dropTable = "DROP TABLE IF EXISTS XXXXX";
        private const string _deleteFromTable = "DELETE FROM XXXXX";
        /// <summary>
        /// XXXXX is replaced with a table name by string Replace. A result with any row means the
        /// table exists, which CheckDb and InitDb test through HasRows rather than by reading the
        /// row.
        /// </summary>
        private const string _checkTableExists = "SELECT * FROM sqlite_master WHERE type='table' AND tbl_name = 'XXXXX'";

        //Tables
        private const string _createTableInfo =
            "CREATE TABLE tbl_info (description string, version string)";

        /// <summary>
        /// The queries read and update the row with Id 1. CacheThresholdLow and CacheThresholdHigh
        /// mirror the settings, and CacheUsage is the running byte total that IncreaseCacheUsage
        /// and DecreaseCacheUsage adjust.
        /// </summary>
        private const string _createTableCache =
            "CREATE TABLE tbl_cache (" +
            "Id integer, " +
            "CachePath varcahr," +
            "CacheThresholdLow integer, " +
            "CacheThresholdHigh integer, " +
            "CacheUsage integer, " +
            "PRIMARY KEY(Id)) ";

        /// <summary>
        /// The primary key is uuid plus isLocal, so one model id can have a local row and a
        /// non-local row side by side. lastUse holds the Timestamp.Now integer written on insert
        /// and on every touch.
        /// </summary>
        private const string _createTableModel =
            "CREATE TABLE tbl_model (" +
            "uuid varchar, " +
            "modelName varchar, " +
            "ModelPath varchar, " +
            "ccmName varchar, " +
            "ccfName varchar, " +
            "ccmHash varchar, " +
            "Url varchar, " +
            "ccmSize integer, " +
            "lastUse integer, " +
            "isLocal boolean, " +
            "PRIMARY KEY(uuid, isLocal))";

        /// <summary>
        /// FileName, model_uuid and isLocal form the key, so a file name appears at most once per
        /// model and locality; GetFiles relies on this when it keys its inner dictionaries by
        /// FileName. FileType holds the integer value of StreamingManager.CCFFileType, and
        /// BlockIndexX and BlockIndexZ are 0 for entries that carry no grid position.
        /// </summary>
        private const string _createTableFiles =
            "CREATE TABLE tbl_files (" +
            "FileName varchar, " +
            "model_uuid varchar, " +
            "Hash varchar, " +
            "zipSize integer, " +
            "unzipSize INTEGER, " +
            "BlockIndexX integer, " +
            "BlockIndexZ integer, " +
            "lastUse integer, " +
            "FileType integer, " +
            "isLocal boolean, " +
            "PRIMARY KEY(FileName, model_uuid, isLocal), " +
            "FOREIGN KEY(model_uuid) " +
                "REFERENCES model(uuid))";

        /// <summary>
        /// The rectangle selects name this index in an INDEXED BY clause. SQLite refuses to prepare
        /// such a statement when the named index is missing, so the index has to be created
        /// together with tbl_files, as InitDb does.
        /// </summary>
        private const string _createIndexBlocks =
            "CREATE INDEX BlockIndex on tbl_files(BlockIndexX, BlockIndexX)";

        /// <summary>
        /// Supports the lookups and deletes that filter on FileName.
        /// </summary>
        private const string _createIndexFilename =
            "CREATE INDEX FilenameIndex on tbl_files(FileName)";

        #endregion consts

#pragma warning disable 1591

        /// <summary>
        /// Raised by DoPurgeAsync, DoRecover and DoSetCachePath on their worker thread, so handlers
        /// run on that thread and not on the caller's.
        /// </summary>
        public event EventHandler OperationStarted;
        public event EventHandler OperationFinished;

        #region DbCommands

        //InsertModel
        private static void FillInsertModelCommand(SQLiteCommand command,
            string strUuid, string strModelName, string strModelPath,
            string strCCMName, string strCCFName, string strHash, int iCcmSize, string strUrl,
            int iTimestamp, bool bIsLocal)
        {
            // Only assigns values. The caller picks the file or memory variant of the insert
            // command, sets its Connection and holds the matching lock, because the ten named
            // parameters must already exist on the command from InitSqlCommands.
            command.Parameters["@uuid"].Value = strUuid;
            command.Parameters["@modelName"].Value = strModelName;
            command.Parameters["@ModelPath"].Value = strModelPath;
            command.Parameters["@ccmName"].Value = strCCMName;
            command.Parameters["@ccfName"].Value = strCCFName;
            command.Parameters["@ccmHash"].Value = strHash;
            command.Parameters["@ccmSize"].Value = iCcmSize;
            command.Parameters["@Url"].Value = strUrl;
            command.Parameters["@lastUse"].Value = iTimestamp;
            command.Parameters["@isLocal"].Value = bIsLocal;
        }

        /// <summary>
        /// Each operation has a pair: the plain field is used with _sqlFileConn and the Mem field
        /// with _sqlMemConn. The Connection property is reassigned before each use, and keeping two
        /// objects means the flush thread and memory writers never overwrite each other's parameter
        /// values.
        /// </summary>
        private SQLiteCommand _insertModel;
        private SQLiteCommand _insertModelMem;

        //InsertFile
        private static void FillInsertFileCommand(SQLiteCommand command,
            string strFilename, string strModelUuid, string strHash,
            int iZipSize, int iUnzipSize, int iBlockX, int iBlockZ,
            int iTimestamp, StreamingManager.CCFFileType fileType, bool bIsLocal)
        {
            // FileType is stored as its integer value, the same form the typed queries compare
            // against through integer literals in their SQL text.
            command.Parameters["@FileName"].Value = strFilename;
            command.Parameters["@model_uuid"].Value = strModelUuid;
            command.Parameters["@Hash"].Value = strHash;
            command.Parameters["@zipSize"].Value = iZipSize;
            command.Parameters["@unzipSize"].Value = iUnzipSize;
            command.Parameters["@BlockIndexX"].Value = iBlockX;
            command.Parameters["@BlockIndexZ"].Value = iBlockZ;
            command.Parameters["@lastUse"].Value = iTimestamp;
            command.Parameters["@FileType"].Value = (int)fileType;
            command.Parameters["@isLocal"].Value = bIsLocal;
        }

        private SQLiteCommand _insertFile;
        private SQLiteCommand _insertFileMem;

        //get CacheInfo
        private SQLiteCommand _getCacheInfo;
        private SQLiteCommand _getCacheInfoMem;

        //write CacheInfo
        private SQLiteCommand _writeCacheInfo;
        private SQLiteCommand _writeCacheInfoMem;

        //updateThresholds
        private SQLiteCommand _updateThresholds;
        private SQLiteCommand _updateThresholdsMem;

        //updateCacheUsage
        private SQLiteCommand _updateCacheUsage;
        private SQLiteCommand _updateCacheUsageMem;

        //updateCachePath
        private SQLiteCommand _updateCachePath;

        //selectFile
        private SQLiteCommand _selectFile;
        private SQLiteCommand _selectFileMem;

        //selectOneCCoFile
        private SQLiteCommand _selectOneCcoFile;
        private SQLiteCommand _selectOneCcoFileMem;

        //selectCcoFiles
        private SQLiteCommand _selectCcoFiles;
        private SQLiteCommand _selectCcoFilesMem;

        //selectFilesInRect
        private SQLiteCommand _selectFilesInRect;
        private SQLiteCommand _selectFilesInRectMem;

        //selectCPCFilesInRect
        private SQLiteCommand _selectCPCFilesInRect;
        private SQLiteCommand _selectCPCFilesInRectMem;

        //selectAllFiles
        private SQLiteCommand _selectAllFiles;
        private SQLiteCommand _selectAllFilesMem;

        //selectModel
        private SQLiteCommand _selectModel;
        private SQLiteCommand _selectModelMem;

        //selectModelByUrl
        private SQLiteCommand _selectModelByUrlMem;
        //no DB update needed so no need for _selectModelByUrl

        //SelectAllModels
        private SQLiteCommand _selectAllModels;
        private SQLiteCommand _selectAllModelsMem;

        //selectFilesOrderedByUse
        private SQLiteCommand _selectFilesOrderedByUse;
        private SQLiteCommand _selectFilesOrderedByUseMem;

        //removeModel
        private SQLiteCommand _removeModel;
        private SQLiteCommand _removeModelMem;

        //removeFile
        private SQLiteCommand _removeFile;
        private SQLiteCommand _removeFileMem;

        //removeAllFiles
        private SQLiteCommand _removeAllFile;
        private SQLiteCommand _removeAllFileMem;

        //touchModel
        private SQLiteCommand _touchModel;
        private SQLiteCommand _touchModelMem;

        //touchFiles
        private SQLiteCommand _touchFiles;
        private SQLiteCommand _touchFilesMem;

        //touchFilesCPC
        private SQLiteCommand _touchFilesCPC;
        private SQLiteCommand _touchFilesCPCMem;

        //touchFilesByType
        private SQLiteCommand _touchFilesByType;
        private SQLiteCommand _touchFilesByTypeMem;

        //touchAllFiles
        private SQLiteCommand _touchAllFiles;
        private SQLiteCommand _touchAllFilesMem;

        #endregion DbCommands
#pragma warning restore 1591

        #region members
        /// <summary>
        /// Connection string for the in-memory database; each newly opened connection with it
        /// starts with an empty database, which is why ConnectToDb runs InitDb and CopyDbToRam
        /// after opening it.
        /// </summary>
        private readonly String _connectToMemory;
        /// <summary>
        /// Not readonly because DoSetCachePath rebuilds it when the cache folder moves; only
        /// connections opened after that use the new file.
        /// </summary>
        private string _connectToFile;
        private string _cacheDatabasePath;
        private SQLiteConnection _sqlFileConn;
        /// <summary>
        /// Stays open across DisconnectDb, so its content survives a disconnect; Purge and
        /// ClearAndInit dispose it and set it to null so the next connect rebuilds it from the
        /// file.
        /// </summary>
        private SQLiteConnection _sqlMemConn;

        #region threads
        /// <summary>
        /// Worker for purge, recovery or cache move. It is set before the thread starts and cleared
        /// in the worker's finally block, and IsCacheBusy and the Join calls read it.
        /// </summary>
        private Thread _cacheOperationThread;
        /// <summary>
        /// Set by DisconnectDb when another thread is the active worker; DoRecover and both
        /// CheckFileList overloads test it between items and return early when it is true.
        /// </summary>
        private bool _bStopRecover;
        #endregion threads

        private readonly object _checkCacheFactorLocker = new object();
        /// <summary>
        /// Bytes of unzipped size added since the last cache check, guarded by
        /// _checkCacheFactorLocker. AddFile resets it to 0 when it reaches 20971520 and runs
        /// CheckCacheUsage.
        /// </summary>
        private int _checkCacheUsageBytes;

        /// <summary>
        /// True between ConnectToDb and DisconnectFromDb. Many methods test it both before and
        /// inside their lock because a disconnect can happen between the two checks.
        /// </summary>
        private bool _bConnected;
        /// <summary>
        /// True while DoRecover re-adds every file, so the AddFile calls it makes do not start an
        /// eviction pass in the middle of the rebuild.
        /// </summary>
        private bool _bBulkAction;
        private readonly CacheSettings _cacheSettings;
        private readonly Timer _timerFlush;
        /// <summary>
        /// Pending writes for the file database. It is used as its own lock object, and ConnectToDb
        /// replaces it on each connect.
        /// </summary>
        private Queue<FileSyncAction> _fileSyncQueue;
        /// <summary>
        /// Guards _sqlMemConn and every Mem command. Where both locks are taken the order is file
        /// lock first, then memory lock, as in ConnectDb, DisconnectDb and CopyDbToRam.
        /// </summary>
        private readonly object _memConnectLocker = new object();
        private readonly object _fileConnectLocker = new object();
        /// <summary>
        /// Maps a resolved shortcut target path to the .lnk file pointing at it. CheckCacheUsage
        /// skips any file whose full path is a key here, so linked files are not evicted.
        /// </summary>
        readonly Dictionary<String, String> _dicShortcutTargets = new Dictionary<String, String>();
        /// <summary>
        /// Folder name endings that DeleteDirectoryContent keeps when called with
        /// bWithOtherDirectorys false, for example when ClearAndInit purges with
        /// DoPurgeSync(false).
        /// </summary>
        private static readonly List<String> _listCacheDirectorys = new List<String> { "OSM", "DirectoryService" };
        #endregion members

        #region ctor

        /// <summary>
        /// Prepares paths, connection strings, the flush timer and the commands, but opens no
        /// connection; ConnectDb has to run before any read or write has effect.
        /// </summary>
        internal CacheManager()
        {
            _cacheSettings = CacheSettings.GetInstance();
            // The file name is appended without a separator, so CurrentCachePath must end with
            // one: "D:\\Cache\\" gives "D:\\Cache\\CacheDatabase.db3".
            _cacheDatabasePath = _cacheSettings.CurrentCachePath + "CacheDatabase.db3";
            // Starts a background scan, so the shortcut dictionary can still be filling after the
            // constructor has returned.
            FillShortcutTargets();
            _connectToMemory = "Data Source=:Memory:;";
            // Pooling is off, so each Open makes a new connection to the database file instead of
            // reusing a pooled one.
            _connectToFile = "Data Source=" + _cacheDatabasePath + ";Pooling=False;";

            // Created idle; ConnectToDb sets the interval and starts it only when the memory
            // database is requested.
            _timerFlush = new Timer();
            _timerFlush.Elapsed += FlushTimerEvent;

            InitSqlCommands();
        }

        /// <summary>
        /// Creates each prepared command without a connection and clones a memory twin from it.
        /// Type filters for CCO and CPC are written into the SQL text as integer literals, so that
        /// text is fixed here and only the @ parameters change per call.
        /// </summary>
        private void InitSqlCommands()
        {
            //InsertModel
            _insertModel = new SQLiteCommand(
                "INSERT OR REPLACE INTO " +
                "tbl_model " + "VALUES(@uuid, @modelName, @ModelPath, @ccmName, @ccfName, @ccmHash, @Url, @ccmSize, @lastUse, @isLocal)");
            _insertModel.Parameters.Clear();
            _insertModel.Parameters.Add("@uuid", System.Data.DbType.String);
            _insertModel.Parameters.Add("@modelName", System.Data.DbType.String);
            _insertModel.Parameters.Add("@ModelPath", System.Data.DbType.String);
            _insertModel.Parameters.Add("@ccmName", System.Data.DbType.String);
            _insertModel.Parameters.Add("@ccfName", System.Data.DbType.String);
            _insertModel.Parameters.Add("@ccmHash", System.Data.DbType.String);
            _insertModel.Parameters.Add("@Url", System.Data.DbType.String);
            _insertModel.Parameters.Add("@ccmSize", System.Data.DbType.Int32);
            _insertModel.Parameters.Add("@lastUse", System.Data.DbType.String);
            _insertModel.Parameters.Add("@isLocal", System.Data.DbType.Boolean);
            // The clone carries the same SQL text and parameters, so the file path and the memory
            // path never share one command object.
            _insertModelMem = (SQLiteCommand)_insertModel.Clone();

            //InsertFile
            _insertFile = new SQLiteCommand(
                "INSERT OR REPLACE INTO " +
                "tbl_files " + "VALUES(@FileName, @model_uuid, @Hash, @zipSize, @unzipSize, @BlockIndexX, @BlockIndexZ, @lastUse, @FileType, @isLocal)");
            _insertFile.Parameters.Clear();
            _insertFile.Parameters.Add("@FileName", System.Data.DbType.String);
            _insertFile.Parameters.Add("@model_uuid", System.Data.DbType.String);
            _insertFile.Parameters.Add("@Hash", System.Data.DbType.String);
            _insertFile.Parameters.Add("@zipSize", System.Data.DbType.Int32);
            _insertFile.Parameters.Add("@unzipSize", System.Data.DbType.Int32);
            _insertFile.Parameters.Add("@BlockIndexX", System.Data.DbType.Int32);
            _insertFile.Parameters.Add("@BlockIndexZ", System.Data.DbType.Int32);
            _insertFile.Parameters.Add("@lastUse", System.Data.DbType.String);
            _insertFile.Parameters.Add("@FileType", System.Data.DbType.Int32);
            _insertFile.Parameters.Add("@isLocal", System.Data.DbType.Boolean);
            _insertFileMem = (SQLiteCommand)_insertFile.Clone();

            //get CacheInfo
            _getCacheInfo = new SQLiteCommand("SELECT * FROM tbl_cache WHERE Id = 1");
            // Reads the cache row with Id 1; CacheInfo, CheckCacheUsage and IncreaseCacheUsage
            // take the CacheUsage column from it.
            _getCacheInfoMem = (SQLiteCommand)_getCacheInfo.Clone();

            //write CacheInfo
            _writeCacheInfo = new SQLiteCommand(
                "INSERT OR REPLACE INTO " +
                "tbl_cache " + "VALUES(@Id, @CachePath, @CacheThresholdLow, @CacheThresholdHigh, @CacheUsage)");
            _writeCacheInfo.Parameters.Clear();
            _writeCacheInfo.Parameters.Add("@Id", System.Data.DbType.Int32);
            _writeCacheInfo.Parameters.Add("@CachePath", System.Data.DbType.String);
            _writeCacheInfo.Parameters.Add("@CacheThresholdLow", System.Data.DbType.Int64);
            _writeCacheInfo.Parameters.Add("@CacheThresholdHigh", System.Data.DbType.Int64);
            _writeCacheInfo.Parameters.Add("@CacheUsage", System.Data.DbType.Int64);
            // INSERT OR REPLACE on the Id key: CopyDbToRam uses the memory twin to overwrite the
            // zero-usage row that InitDb created in memory with the row read from the file.
            _writeCacheInfoMem = (SQLiteCommand)_writeCacheInfo.Clone();

            //updateThresholds
            _updateThresholds = new SQLiteCommand("UPDATE tbl_cache " +
                "SET CacheThresholdLow = @CacheThresholdLow, CacheThresholdHigh = @CacheThresholdHigh " +
                "WHERE id = 1");
            _updateThresholds.Parameters.Add("@CacheThresholdLow", System.Data.DbType.Int64);
            _updateThresholds.Parameters.Add("@CacheThresholdHigh", System.Data.DbType.Int64);
            // Called by SetThresholds on both connections so the stored thresholds follow the
            // settings.
            _updateThresholdsMem = (SQLiteCommand)_updateThresholds.Clone();

            //updateCacheUsage
            _updateCacheUsage = new SQLiteCommand("UPDATE tbl_cache SET CacheUsage = @CacheUsage WHERE id = 1");
            _updateCacheUsage.Parameters.Add("@CacheUsage", System.Data.DbType.Int64);
            // Written by IncreaseCacheUsage with a value computed from a prior read of the same
            // row.
            _updateCacheUsageMem = (SQLiteCommand)_updateCacheUsage.Clone();

            //updateCachePath
            _updateCachePath = new SQLiteCommand("UPDATE tbl_model SET ModelPath = @ModelPath WHERE uuid = @Uuid");
            _updateCachePath.Parameters.Add("@ModelPath", System.Data.DbType.String);
            _updateCachePath.Parameters.Add("@Uuid", System.Data.DbType.String);

            //selectFile
            _selectFile = new SQLiteCommand("SELECT * FROM tbl_files WHERE FileName = @FileName AND model_uuid = @model_uuid AND isLocal = @isLocal");
            _selectFile.Parameters.Clear();
            _selectFile.Parameters.Add("@FileName", System.Data.DbType.String);
            _selectFile.Parameters.Add("@model_uuid", System.Data.DbType.String);
            _selectFile.Parameters.Add("@isLocal", System.Data.DbType.Boolean);
            _selectFileMem = (SQLiteCommand)_selectFile.Clone();

            //selectCcoFiles
            _selectCcoFiles =
                new SQLiteCommand(
                    "SELECT * FROM tbl_files WHERE model_uuid = @model_uuid AND fileType = " + (int)StreamingManager.CCFFileType.CCO);
            // Filters on model and CCO type only, not on isLocal, so GetCcoFiles lists CCO rows of
            // both localities for that model.
            _selectCcoFiles.Parameters.Clear();
            _selectCcoFiles.Parameters.Add("@model_uuid", System.Data.DbType.String);
            _selectCcoFilesMem = (SQLiteCommand)_selectCcoFiles.Clone();

            //selectOneCCoFile
            _selectOneCcoFile =
                new SQLiteCommand(
                    "SELECT * FROM tbl_files WHERE model_uuid = @model_uuid AND fileType = " + (int)StreamingManager.CCFFileType.CCO
                    + " AND FileName = @FileName");
            _selectOneCcoFile.Parameters.Clear();
            _selectOneCcoFile.Parameters.Add("@model_uuid", System.Data.DbType.String);
            _selectOneCcoFile.Parameters.Add("@FileName", System.Data.DbType.String);
            // Same as the CCO list query, narrowed to one file name, for GetCcoFile.
            _selectOneCcoFileMem = (SQLiteCommand)_selectOneCcoFile.Clone();

            //selectFilesInRect
            _selectFilesInRect = new SQLiteCommand(
                "SELECT * FROM tbl_files INDEXED BY BlockIndex WHERE model_uuid = @model_uuid " +
                "AND BlockIndexX >= @minBlockX AND BlockIndexX <= @maxBlockX " +
                "AND BlockIndexZ >= @minBlockZ AND BlockIndexZ <= @maxBlockZ " +
                "AND isLocal = @isLocal AND fileType <> " + (int)StreamingManager.CCFFileType.CCO +
                " AND fileType <> " + (int)StreamingManager.CCFFileType.CPC);
            // Bounds are inclusive on both axes, so minBlockX 2 and maxBlockX 4 match X values 2,
            // 3 and 4. CCO and CPC rows are left out; GetCPCFiles uses the CPC-only twin below.
            _selectFilesInRect.Parameters.Clear();
            _selectFilesInRect.Parameters.Add("@model_uuid", System.Data.DbType.String);
            _selectFilesInRect.Parameters.Add("@minBlockX", System.Data.DbType.Int32);
            _selectFilesInRect.Parameters.Add("@maxBlockX", System.Data.DbType.Int32);
            _selectFilesInRect.Parameters.Add("@minBlockZ", System.Data.DbType.Int32);
            _selectFilesInRect.Parameters.Add("@maxBlockZ", System.Data.DbType.Int32);
            _selectFilesInRect.Parameters.Add("@isLocal", System.Data.DbType.Boolean);
            _selectFilesInRectMem = (SQLiteCommand)_selectFilesInRect.Clone();

            //Point Cloud selectFilesInRect
            _selectCPCFilesInRect = new SQLiteCommand(
                "SELECT * FROM tbl_files INDEXED BY BlockIndex WHERE model_uuid = @model_uuid " +
                "AND BlockIndexX >= @minBlockX AND BlockIndexX <= @maxBlockX " +
                "AND BlockIndexZ >= @minBlockZ AND BlockIndexZ <= @maxBlockZ " +
                "AND isLocal = @isLocal AND fileType = " + (int)StreamingManager.CCFFileType.CPC);
            // Same rectangle as above but restricted to CPC rows, read by GetCPCFiles.
            _selectCPCFilesInRect.Parameters.Clear();
            _selectCPCFilesInRect.Parameters.Add("@model_uuid", System.Data.DbType.String);
            _selectCPCFilesInRect.Parameters.Add("@minBlockX", System.Data.DbType.Int32);
            _selectCPCFilesInRect.Parameters.Add("@maxBlockX", System.Data.DbType.Int32);
            _selectCPCFilesInRect.Parameters.Add("@minBlockZ", System.Data.DbType.Int32);
            _selectCPCFilesInRect.Parameters.Add("@maxBlockZ", System.Data.DbType.Int32);
            _selectCPCFilesInRect.Parameters.Add("@isLocal", System.Data.DbType.Boolean);
            _selectCPCFilesInRectMem = (SQLiteCommand)_selectCPCFilesInRect.Clone();

            //selectAllFiles
            _selectAllFiles = new SQLiteCommand("SELECT * FROM tbl_files WHERE model_uuid = @model_uuid AND isLocal = @isLocal" +
                " AND FileType <> " + (int)StreamingManager.CCFFileType.CCO);
            // Leaves CCO rows out. RemoveModelDb sums unzipSize over the rows it returns, and
            // CheckCacheUsage treats a model with no rows here as empty and removes it.
            _selectAllFiles.Parameters.Clear();
            _selectAllFiles.Parameters.Add("@model_uuid", System.Data.DbType.String);
            _selectAllFiles.Parameters.Add("@isLocal", System.Data.DbType.Boolean);
            _selectAllFilesMem = (SQLiteCommand)_selectAllFiles.Clone();

            //selectModel
            _selectModel = new SQLiteCommand("SELECT * FROM tbl_model WHERE uuid = @uuid AND isLocal = @isLocal");
            _selectModel.Parameters.Clear();
            _selectModel.Parameters.Add("@uuid", System.Data.DbType.String);
            _selectModel.Parameters.Add("@isLocal", System.Data.DbType.Boolean);
            // Looks up one model by uuid and locality; used for paths, eviction and GetModel.
            _selectModelMem = (SQLiteCommand)_selectModel.Clone();

            //selectModelByUrl
            _selectModelByUrlMem = new SQLiteCommand("SELECT * FROM tbl_model WHERE url = @url");
            _selectModelByUrlMem.Parameters.Clear();
            // Matches on url alone, so a row of either locality can be returned.
            _selectModelByUrlMem.Parameters.Add("@url", System.Data.DbType.String);

            //selectAllModels
            _selectAllModels = new SQLiteCommand("SELECT * FROM tbl_model WHERE isLocal = @isLocal");
            _selectAllModels.Parameters.Clear();
            _selectAllModels.Parameters.Add("@isLocal", System.Data.DbType.Boolean);
            _selectAllModelsMem = (SQLiteCommand)_selectAllModels.Clone();

            //selectFilesOrderedByUse
            _selectFilesOrderedByUse = new SQLiteCommand("SELECT * FROM tbl_files WHERE isLocal = @isLocal ORDER BY lastUse ASC");
            // Ascending lastUse yields the least recently used files first, which is the order
            // CheckCacheUsage evicts in.
            _selectFilesOrderedByUse.Parameters.Clear();
            _selectFilesOrderedByUse.Parameters.Add("@isLocal", System.Data.DbType.Boolean);
            _selectFilesOrderedByUseMem = (SQLiteCommand)_selectFilesOrderedByUse.Clone();

            //removeModel
            _removeModel = new SQLiteCommand("DELETE FROM tbl_model WHERE uuid = @uuid AND isLocal = @isLocal");
            _removeModel.Parameters.Clear();
            _removeModel.Parameters.Add("@uuid", System.Data.DbType.String);
            _removeModel.Parameters.Add("@isLocal", System.Data.DbType.Boolean);
            // Deletes only the model row; RemoveModelDb deletes the model's file rows separately
            // before this.
            _removeModelMem = (SQLiteCommand)_removeModel.Clone();

            //removeFile
            _removeFile = new SQLiteCommand("DELETE FROM tbl_files WHERE FileName = @FileName " +
                "AND model_uuid = @model_uuid AND isLocal = @isLocal");
            _removeFile.Parameters.Clear();
            _removeFile.Parameters.Add("@FileName", System.Data.DbType.String);
            _removeFile.Parameters.Add("@model_uuid", System.Data.DbType.String);
            _removeFile.Parameters.Add("@isLocal", System.Data.DbType.Boolean);
            _removeFileMem = (SQLiteCommand)_removeFile.Clone();

            //removeAllFiles
            _removeAllFile = new SQLiteCommand("DELETE FROM tbl_files WHERE model_uuid = @model_uuid AND isLocal = @isLocal");
            _removeAllFile.Parameters.Clear();
            _removeAllFile.Parameters.Add("@model_uuid", System.Data.DbType.String);
            _removeAllFile.Parameters.Add("@isLocal", System.Data.DbType.Boolean);
            // Deletes every file row of the model and locality, CCO rows included.
            _removeAllFileMem = (SQLiteCommand)_removeAllFile.Clone();

            //touchModel
            _touchModel = new SQLiteCommand("UPDATE tbl_model SET lastuse = @TimeStamp WHERE uuid = @uuid AND isLocal = @isLocal");
            _touchModel.Parameters.Clear();
            _touchModel.Parameters.Add("@TimeStamp", System.Data.DbType.Int32);
            _touchModel.Parameters.Add("@uuid", System.Data.DbType.String);
            _touchModel.Parameters.Add("@isLocal", System.Data.DbType.Boolean);
            // Updates the model row's lastUse; TouchModelDb pairs it with _touchAllFiles.
            _touchModelMem = (SQLiteCommand)_touchModel.Clone();

            //touchAllFiles
            _touchAllFiles = new SQLiteCommand("UPDATE tbl_files SET lastUse = @TimeStamp WHERE model_uuid = @model_uuid AND isLocal = @isLocal");
            _touchAllFiles.Parameters.Clear();
            _touchAllFiles.Parameters.Add("@TimeStamp", System.Data.DbType.Int32);
            _touchAllFiles.Parameters.Add("@model_uuid", System.Data.DbType.String);
            _touchAllFiles.Parameters.Add("@isLocal", System.Data.DbType.Boolean);
            // Refreshes lastUse for all file rows of a model, including CCO rows and rows at block
            // 0.
            _touchAllFilesMem = (SQLiteCommand)_touchAllFiles.Clone();

            //touchFiles
            _touchFiles = new SQLiteCommand("UPDATE tbl_files " +
                "SET lastUse = @TimeStamp " +
                "WHERE model_uuid = @model_uuid " +
                "AND BlockIndexX >= @minBlockX AND BlockIndexX <= @maxBlockX " +
                "AND BlockIndexZ >= @minBlockZ AND BlockIndexZ <= @maxBlockZ " +
                "AND isLocal = @isLocal AND FileType <> " + (int)StreamingManager.CCFFileType.CPC +
                " AND BlockIndexX <> 0 AND BlockIndexX <> 0 AND BlockIndexZ <> 0 AND BlockIndexZ <> 0");
            // Leaves out CPC rows and any row with block index 0 on X or Z, so entries stored at
            // 0,0 such as CCQ files keep their lastUse; they are refreshed through _touchAllFiles
            // or _touchFilesByType.
            _touchFiles.Parameters.Clear();
            _touchFiles.Parameters.Add("@model_uuid", System.Data.DbType.String);
            _touchFiles.Parameters.Add("@TimeStamp", System.Data.DbType.Int32);
            _touchFiles.Parameters.Add("@minBlockX", System.Data.DbType.Int32);
            _touchFiles.Parameters.Add("@maxBlockX", System.Data.DbType.Int32);
            _touchFiles.Parameters.Add("@minBlockZ", System.Data.DbType.Int32);
            _touchFiles.Parameters.Add("@maxBlockZ", System.Data.DbType.Int32);
            _touchFiles.Parameters.Add("@isLocal", System.Data.DbType.Boolean);
            _touchFilesMem = (SQLiteCommand)_touchFiles.Clone();

            //touchFilesCPC
            _touchFilesCPC = new SQLiteCommand("UPDATE tbl_files " +
                "SET lastUse = @TimeStamp " +
                "WHERE model_uuid = @model_uuid " +
                "AND BlockIndexX >= @minBlockX AND BlockIndexX <= @maxBlockX " +
                "AND BlockIndexZ >= @minBlockZ AND BlockIndexZ <= @maxBlockZ " +
                "AND isLocal = @isLocal AND FileType = " + (int)StreamingManager.CCFFileType.CPC);
            _touchFilesCPC.Parameters.Clear();
            _touchFilesCPC.Parameters.Add("@model_uuid", System.Data.DbType.String);
            _touchFilesCPC.Parameters.Add("@TimeStamp", System.Data.DbType.Int32);
            _touchFilesCPC.Parameters.Add("@minBlockX", System.Data.DbType.Int32);
            _touchFilesCPC.Parameters.Add("@maxBlockX", System.Data.DbType.Int32);
            _touchFilesCPC.Parameters.Add("@minBlockZ", System.Data.DbType.Int32);
            _touchFilesCPC.Parameters.Add("@maxBlockZ", System.Data.DbType.Int32);
            _touchFilesCPC.Parameters.Add("@isLocal", System.Data.DbType.Boolean);
            // The CPC counterpart of the rectangle touch; it has no block-0 exclusion, so CPC rows
            // at 0 are refreshed as well.
            _touchFilesCPCMem = (SQLiteCommand)_touchFilesCPC.Clone();

            // Refreshes a single row chosen by file name and type; GetFile uses it through
            // TouchFiles for files of type Unknown.
            _touchFilesByType = new SQLiteCommand("UPDATE tbl_files " +
                "SET lastUse = @TimeStamp " +
                "WHERE model_uuid = @model_uuid " +
                "AND FileName = @FileName " +
                "AND isLocal = @isLocal AND FileType = @FileType");
            _touchFilesByType.Parameters.Clear();
            _touchFilesByType.Parameters.Add("@model_uuid", System.Data.DbType.String);
            _touchFilesByType.Parameters.Add("@FileName", System.Data.DbType.String);
            _touchFilesByType.Parameters.Add("@TimeStamp", System.Data.DbType.Int32);
            _touchFilesByType.Parameters.Add("@isLocal", System.Data.DbType.Boolean);
            _touchFilesByType.Parameters.Add("@FileType", System.Data.DbType.Int32);
            _touchFilesByTypeMem = (SQLiteCommand)_touchFilesByType.Clone();
        }

        /// <summary>
        /// Disposes each prepared command and its twin. The commands must not be used afterwards,
        /// so Dispose calls this only after DisconnectDb has done its final flush.
        /// </summary>
        private void DisposeSqlCommands()
        {
            _insertModel.Dispose();
            _insertModelMem.Dispose();

            _insertFile.Dispose();
            _insertFileMem.Dispose();

            _getCacheInfo.Dispose();
            _getCacheInfoMem.Dispose();

            _writeCacheInfo.Dispose();
            _writeCacheInfoMem.Dispose();

            _updateThresholds.Dispose();
            _updateThresholdsMem.Dispose();

            _updateCacheUsage.Dispose();
            _updateCacheUsageMem.Dispose();

            _updateCachePath.Dispose();

            _selectFile.Dispose();
            _selectFileMem.Dispose();

            _selectOneCcoFile.Dispose();
            _selectOneCcoFileMem.Dispose();

            _selectCcoFiles.Dispose();
            _selectCcoFilesMem.Dispose();

            _selectFilesInRect.Dispose();
            _selectFilesInRectMem.Dispose();

            _selectCPCFilesInRect.Dispose();
            _selectCPCFilesInRectMem.Dispose();

            _selectAllFiles.Dispose();
            _selectAllFilesMem.Dispose();

            _selectModel.Dispose();
            _selectModelMem.Dispose();

            _selectModelByUrlMem.Dispose();

            _selectAllModels.Dispose();
            _selectAllModelsMem.Dispose();

            _selectFilesOrderedByUse.Dispose();
            _selectFilesOrderedByUseMem.Dispose();

            _removeModel.Dispose();
            _removeModelMem.Dispose();

            _removeFile.Dispose();
            _removeFileMem.Dispose();

            _removeAllFile.Dispose();
            _removeAllFileMem.Dispose();

            _touchModel.Dispose();
            _touchModelMem.Dispose();

            _touchFiles.Dispose();
            _touchFilesMem.Dispose();

            _touchFilesCPC.Dispose();
            _touchFilesCPCMem.Dispose();

            _touchAllFiles.Dispose();
            _touchAllFilesMem.Dispose();

            _touchFilesByType.Dispose();
            _touchFilesByTypeMem.Dispose();
        }
        #endregion ctor

        #region properties

        /// <summary>
        /// Arbeitet ein Cache-Thread, der bis zu seiner beendigung Arbeit verrichten kann
        /// </summary>
        public bool IsCacheBusy
        {
            // True from the moment Purge, RecoverIfNecessary or SetCachePath registers a worker
            // until that worker's finally block clears the field.
            get
            {
                return _cacheOperationThread != null;
            }
        }

        /// <summary>
        /// Der Pfad zum Cacheverzeichnis
        /// </summary>
        public String CachePath
        {
            get
            {
                // Read from the settings on each access, so it reflects a move made by
                // SetCachePath once DoSetCachePath has assigned the new path.
                return _cacheSettings.CurrentCachePath;
            }
        }

        /// <summary>
        /// Der Cacheinfo-Eintrag aus der Datenbank
        /// </summary>
        internal DbCacheData CacheInfo
        {
            // When the manager is connected, usage is read from the memory database. Otherwise the
            // getter opens the file database alone, reads it and closes it again.
            get
            {
                Int64 iCacheUsage = 0;

                // connected records whether this getter opened the database itself, and later
                // decides both which command and lock to use and whether to disconnect.
                bool connected = false;
                if (!_bConnected)
                {
                    // ConnectDb(false) opens only the file connection and starts no flush timer.
                    // It also saves ModelClosedCorrectly as false until the DisconnectDb below
                    // writes it back.
                    ConnectDb(false);
                    connected = true;
                }

                SQLiteDataReader dr = null;
                SQLiteCommand command;
                object locker;
                if (connected)
                {
                    locker = _fileConnectLocker;
                    command = _getCacheInfo;
                    command.Connection = _sqlFileConn;
                }
                else
                {
                    locker = _memConnectLocker;
                    command = _getCacheInfoMem;
                    command.Connection = _sqlMemConn;
                }
                lock (locker)
                {
                    try
                    {
                        dr = command.ExecuteReader();
                        if (dr.Read())
                        {
                            // Only CacheUsage comes from the database; path and thresholds in the
                            // returned object come from the settings. With no row 1, usage stays
                            // 0.
                            iCacheUsage = dr.GetInt64(dr.GetOrdinal("CacheUsage"));
                            dr.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetLogger(GetType()).Error("CacheInfo{get} failed", ex);
                    }
                    finally
                    {
                        if (dr != null)
                        {
                            dr.Close();
                        }
                    }
                }
                if (connected)
                {
                    // Closes what this getter opened. The disconnect also flushes any queued
                    // actions when a memory database exists.
                    DisconnectDb();
                }
                return new DbCacheData(1, _cacheSettings.CurrentCachePath,
                    _cacheSettings.CacheThresholdLow,
                    _cacheSettings.CacheThresholdHigh, 
                    iCacheUsage);
            }
        }

        /// <summary>
        /// Die aktuelle Cachegröße
        /// </summary>
        public Int64 CacheUsage
        {
            get
            {
                // Each read runs the CacheInfo query, and may open and close the file database
                // when not connected.
                return CacheInfo.CacheUsage;
            }
        }

        #endregion properties

        #region public methods

        /// <summary>
        ///     Block on the calling thread until the cache has done its job.
        /// </summary>
        /// <param name="millis">
        ///     Sets the millisecond timeout. For indefinite join, set to -1.
        /// </param>
        public void JoinAllPendingOperations(int millis)
        {
            // Copied to a local because the worker sets the field to null in its finally block
            // while this method runs.
            var thread = _cacheOperationThread;
            if (thread != null)
            {
                LogManager.GetLogger(GetType()).Info("Joining cache operation thread");
                // Any value of 0 or below waits without limit, not only -1. With 500 the call
                // returns after at most half a second whether or not the worker has finished.
                if (millis > 0)
                {
                    thread.Join(millis);
                    return;
                }
                thread.Join();
            }
        }

        #region static helpers

        private static DbModelData FillDbModelData(SQLiteDataReader dr)
        {
            // Columns are fetched by name, so this works with the SELECT * queries regardless of
            // column order.
            String uuid = dr.GetString(dr.GetOrdinal("uuid"));
            String modelName = dr.GetString(dr.GetOrdinal("modelName"));
            String modelPath = dr.GetString(dr.GetOrdinal("ModelPath"));
            String ccmName = dr.GetString(dr.GetOrdinal("ccmName"));
            String ccfName = dr.GetString(dr.GetOrdinal("ccfName"));
            String ccmHash = dr.GetString(dr.GetOrdinal("ccmHash"));
            // Url is read as an object and converted with ToString, so a NULL column becomes an
            // empty string instead of throwing as GetString would.
            var urlVal = dr.GetValue(dr.GetOrdinal("Url"));
            Int32 ccmSize = dr.GetInt32(dr.GetOrdinal("ccmSize"));
            Int32 lastUse = dr.GetInt32(dr.GetOrdinal("lastUse"));
            bool isLocal = dr.GetBoolean(dr.GetOrdinal("isLocal"));
            return new DbModelData(uuid, modelName, modelPath, ccmName, ccfName,
                ccmHash, urlVal.ToString(), ccmSize, lastUse, isLocal);
        }

        private static DbFileData FillDbFileData(SQLiteDataReader dr)
        {
            // Reads one tbl_files row; the stored integer FileType is cast back to the enum.
            return new DbFileData(dr.GetString(dr.GetOrdinal("FileName")),
                              dr.GetString(dr.GetOrdinal("model_uuid")),
                              dr.GetString(dr.GetOrdinal("Hash")),
                              dr.GetInt32(dr.GetOrdinal("zipSize")),
                              dr.GetInt32(dr.GetOrdinal("unzipSize")),
                              dr.GetInt32(dr.GetOrdinal("BlockIndexX")),
                              dr.GetInt32(dr.GetOrdinal("BlockIndexZ")),
                              dr.GetInt32(dr.GetOrdinal("lastUse")),
                              (StreamingManager.CCFFileType)dr.GetInt32(dr.GetOrdinal("FileType")),
                              dr.GetBoolean(dr.GetOrdinal("isLocal")));
        }

        #endregion static helpers

        #region connect, disconnect

        internal void ConnectDb()
        {
            // The entry point for normal use always opens the memory database as well, which also
            // starts the flush timer.
            ConnectDb(true);
        }

        private void ConnectDb(bool bWithRamDb)
        {
            // File lock first, then memory lock. DisconnectDb and CopyDbToRam use the same order;
            // taking them the other way round elsewhere could deadlock against these paths.
            lock (_fileConnectLocker)
            {
                lock (_memConnectLocker)
                {
                    ConnectToDb(bWithRamDb);
                }
            }
        }

        private void ConnectToDb(bool bWithRamDb)
        {
            // Callers normally hold both connection locks here; DoRecover calls this method
            // directly, and CopyDbToRam takes both locks itself.
            if (_bConnected)
            {
                return;
            }
            lock (this)
            {
                // Saved as false before anything opens, so if the process ends while connected the
                // flag stays false and RecoverIfNecessary rebuilds the database on the next start.
                _cacheSettings.ModelClosedCorrectly = false;
                _cacheSettings.Save();

                if (!Directory.Exists(_cacheSettings.CurrentCachePath))
                {
                    Directory.CreateDirectory(_cacheSettings.CurrentCachePath);
                    Paths.SetFullDirectoryPermissions(_cacheSettings.CurrentCachePath);
                }

                Tools.TestFileAccess(_cacheDatabasePath, false);

                _sqlFileConn = new SQLiteConnection(_connectToFile);
                _sqlFileConn.Open();
                Paths.SetFullFilePermissions(_cacheDatabasePath);

                // May delete the cache contents and recreate the tables when tbl_info is missing
                // or holds another version.
                CheckDb(_sqlFileConn);

                // A new queue on each connect drops any action left in the old one, which is why
                // DisconnectFromDb flushes before closing.
                _fileSyncQueue = new Queue<FileSyncAction>();

                if (bWithRamDb)
                {
                    // Skipped when a memory database already exists from an earlier connect,
                    // because DisconnectDb leaves it open; its content then stays as it was and is
                    // not copied again.
                    if (_sqlMemConn == null)
                    {
                        _sqlMemConn = new SQLiteConnection(_connectToMemory);
                        _sqlMemConn.Open();

                        // Tables must exist in memory before CopyDbToRam inserts into them; InitDb
                        // also writes the zero-usage cache row that the copy then replaces.
                        InitDb(_sqlMemConn);

                        CopyDbToRam();
                    }

                    // The flush runs every 10000 ms; FlushTimerEvent pauses the timer while it
                    // works.
                    _timerFlush.Interval = 10000;
                    _timerFlush.Enabled = true;
                    _timerFlush.Start();
                }
                _bConnected = true;
            }
        }

        internal void DisconnectDb()
        {
            // Stays true unless a worker thread other than the caller is running, in which case
            // the close is recorded as unclean.
            var bModelClosedCorrect = true;
            if (_cacheOperationThread != null)
            {
                // Setting _bStopRecover makes a running recovery or file list check return at its
                // next item; the 15 ms sleep gives it a moment to see the flag before the locks
                // are taken. An unclean mark means RecoverIfNecessary runs again on the next
                // start.
                if (Thread.CurrentThread.ManagedThreadId != _cacheOperationThread.ManagedThreadId)
                {
                    _bStopRecover = true;
                    bModelClosedCorrect = false;
                    Thread.Sleep(15);
                }
            }

            lock (_fileConnectLocker)
            {
                lock (_memConnectLocker)
                {
                    DisconnectFromDb(bModelClosedCorrect);
                }
            }
        }

        private void DisconnectFromDb(bool bModelClosedCorrect)
        {
            try
            {
                // Checked once outside lock(this) to avoid the lock and again inside it, because
                // another thread may disconnect between the two checks.
                if (!_bConnected)
                {
                    return;
                }
                lock (this)
                {
                    if (!_bConnected)
                    {
                        return;
                    }

                    _timerFlush.Enabled = false;
                    _timerFlush.Stop();

                    // Must run while _bConnected is still true, since FlushDatabase writes nothing
                    // once it is false.
                    SaveToFile();

                    if (_sqlFileConn != null)
                    {
                        _sqlFileConn.Close();
                        _sqlFileConn.Dispose();
                        _sqlFileConn = null;
                    }

                    // The memory connection is left open here, so a later ConnectDb reuses its
                    // tables.
                    _bConnected = false;

                    // Written last, so the flag becomes true only after the flush and close have
                    // run; a worker that was interrupted leaves it false.
                    _cacheSettings.ModelClosedCorrectly = bModelClosedCorrect;
                    _cacheSettings.Save();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error("DisconnectFromDB failed", ex);
            }
        }

        private void SaveToFile()
        {
            // Flushes only when a memory database exists. Without one no actions are produced,
            // since each write first goes through memory.
            if (_sqlMemConn != null && _sqlMemConn != null)
            {
                FlushDatabase();
            }
        }

        /// <summary>
        /// Rows are copied with the memory insert commands directly instead of AddFileDb or
        /// AddModelDb, so usage is not added again per row; usage comes from the copied tbl_cache
        /// row instead.
        /// </summary>
        private void CopyDbToRam()
        {
            lock (_fileConnectLocker)
            {
                lock (_memConnectLocker)
                {
                    SQLiteDataReader dr;
                    //copy tbl_model
                    using (SQLiteCommand tempCommand = new SQLiteCommand(_sqlFileConn))
                    {
                        tempCommand.CommandText = "SELECT * FROM tbl_model";
                        dr = tempCommand.ExecuteReader();
                        var command = _insertModelMem;
                        command.Connection = _sqlMemConn;
                        while (dr.Read())
                        {
                            var model = FillDbModelData(dr);
                            FillInsertModelCommand(command,
                                model.Uuid, model.ModelName, model.ModelPath,
                                model.CcmName, model.CcfName, model.Hash, model.CcmSize, model.Url,
                                model.Timestamp, model.IsLocal);
                            command.ExecuteNonQuery();
                        }
                        dr.Close();

                        //copy tbl_files
                        tempCommand.CommandText = "SELECT * FROM tbl_files";
                        dr = tempCommand.ExecuteReader();
                        command = _insertFileMem;
                        command.Connection = _sqlMemConn;
                        while (dr.Read())
                        {
                            var file = FillDbFileData(dr);
                            FillInsertFileCommand(command, file.FileName,
                                file.ModelUuid, file.Hash, file.ZipSize, file.UnzipSize,
                                file.BlockIndexX, file.BlockIndexZ, file.TimeStamp,
                                file.FileType, file.IsLocal);
                            command.ExecuteNonQuery();
                        }
                        dr.Close();

                        //copy tbl_cache
                        tempCommand.CommandText = "SELECT * FROM tbl_cache";
                        dr = tempCommand.ExecuteReader();
                        command = _writeCacheInfoMem;
                        command.Connection = _sqlMemConn;
                        // Only the first tbl_cache row is copied; INSERT OR REPLACE on Id
                        // overwrites the row InitDb created.
                        if (dr.Read())
                        {
                            command.Parameters["@Id"].Value = dr.GetInt32(dr.GetOrdinal("Id"));
                            command.Parameters["@CachePath"].Value = dr.GetString(dr.GetOrdinal("CachePath"));
                            command.Parameters["@CacheThresholdLow"].Value = dr.GetInt64(dr.GetOrdinal("CacheThresholdLow"));
                            command.Parameters["@CacheThresholdHigh"].Value = dr.GetInt64(dr.GetOrdinal("CacheThresholdHigh"));
                            command.Parameters["@CacheUsage"].Value = dr.GetInt64(dr.GetOrdinal("CacheUsage"));
                            command.ExecuteNonQuery();
                        }
                        dr.Close();
                    }
                }
            }
        }

        /// <summary>
        /// The lock matches the connection passed in. A missing tbl_info or a version other than
        /// "1.4" triggers ClearAndInit, which deletes the cache folder contents, so a version
        /// change discards all cached data; for example "1.3" is wiped.
        /// </summary>
        private void CheckDb(SQLiteConnection conn)
        {
            object locker;
            if (conn == _sqlMemConn)
            {
                locker = _memConnectLocker;
            }
            else
            {
                locker = _fileConnectLocker;
            }
            lock (locker)
            {
                using (SQLiteCommand command = new SQLiteCommand(conn))
                {
                    command.CommandText = _checkTableExists.Replace("XXXXX", "tbl_info");
                    SQLiteDataReader tempReader = command.ExecuteReader();
                    if (!tempReader.HasRows)
                    {
                        tempReader.Close();
                        ClearAndInit(conn);
                        return;
                    }
                    tempReader.Close();
                    command.CommandText = "SELECT * FROM tbl_info";
                    tempReader = command.ExecuteReader();
                    tempReader.Read();
                    // Index 1 is the second column of the first row, which InitDb fills with the
                    // version text.
                    var version = tempReader[1].ToString();
                    if (version != "1.4")
                    {
                        tempReader.Close();
                        ClearAndInit(conn);
                    }
                    tempReader.Close();
                }
            }
        }

        /// <summary>
        /// The connection is closed first so the database file can be deleted by the purge, then
        /// reopened, which creates a new empty file.
        /// </summary>
        private void ClearAndInit(SQLiteConnection conn)
        {
            conn.Close();

            // false keeps folders ending in OSM or DirectoryService. DoPurge also disposes the
            // memory database and restarts the shortcut scan.
            DoPurgeSync(false);

            conn.Open();
            // CheckDb is called with _sqlFileConn, so this initialises the same connection that
            // was just reopened.
            InitDb(_sqlFileConn);

            // The memory database is disposed so the next ConnectToDb builds it again from the
            // freshly created file.
            if (_sqlMemConn != null)
            {
                _sqlMemConn.Dispose();
                _sqlMemConn = null;
            }
        }

        /// <summary>
        /// Creates each missing table and leaves existing ones untouched, so it can run on a
        /// database that already has some of them.
        /// </summary>
        private void InitDb(SQLiteConnection conn)
        {
            object locker;
            if (conn == _sqlMemConn)
            {
                locker = _memConnectLocker;
            }
            else
            {
                locker = _fileConnectLocker;
            }
            lock (locker)
            {
                using (SQLiteCommand command = new SQLiteCommand(conn))
                {
                    //tbl_info
                    command.CommandText = _checkTableExists.Replace("XXXXX", "tbl_info");

                    SQLiteDataReader dr = command.ExecuteReader();
                    if (!dr.HasRows)
                    {
                        dr.Close();
                        command.CommandText = _createTableInfo;
                        command.ExecuteNonQuery();

                        // tbl_info gets a single row whose second column CheckDb compares on the
                        // next connect.
                        command.CommandText =
                            "insert into tbl_info values('version', '1.4')";
                        command.ExecuteNonQuery();
                    }
                    dr.Close();


                    //tbl_cache
                    command.CommandText = _checkTableExists.Replace("XXXXX", "tbl_cache");

                    dr = command.ExecuteReader();
                    if (!dr.HasRows)
                    {
                        dr.Close();
                        command.CommandText = _createTableCache;
                        command.ExecuteNonQuery();

                        // Thresholds are written into the SQL text as numbers and the path is
                        // bound as a parameter; the parameter is cleared afterwards because the
                        // same command object runs the later statements.
                        command.CommandText =
                            "insert into tbl_cache " +
                            "values(1, @CachePath, " +
                                   _cacheSettings.CacheThresholdLow + ", " +
                                   _cacheSettings.CacheThresholdHigh + ", 0)";
                        command.Parameters.AddWithValue("@CachePath", _cacheSettings.CurrentCachePath);
                        command.ExecuteNonQuery();
                        command.Parameters.Clear();
                    }
                    dr.Close();

                    //tbl_model
                    command.CommandText = _checkTableExists.Replace("XXXXX", "tbl_model");

                    dr = command.ExecuteReader();
                    if (!dr.HasRows)
                    {
                        dr.Close();
                        command.CommandText = _createTableModel;
                        command.ExecuteNonQuery();
                    }
                    dr.Close();

                    //tbl_files
                    command.CommandText = _checkTableExists.Replace("XXXXX", "tbl_files");

                    dr = command.ExecuteReader();
                    if (!dr.HasRows)
                    {
                        dr.Close();
                        command.CommandText = _createTableFiles;
                        command.ExecuteNonQuery();

                        // Both indexes are created only together with a new tbl_files table.
                        command.CommandText = _createIndexBlocks;
                        command.ExecuteNonQuery();

                        command.CommandText = _createIndexFilename;
                        command.ExecuteNonQuery();
                    }
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Replays queued actions onto the file database inside one transaction. The action
        /// handlers each catch and log their own errors, so one failing action does not stop the
        /// rest; an error outside them, such as on commit, is logged here.
        /// </summary>
        private void FlushDatabase()
        {
            try
            {
                int iSize = 0;

                // The count is read under the queue lock, since producers enqueue from other
                // threads.
                lock (_fileSyncQueue)
                {
                    iSize = _fileSyncQueue.Count;
                }

                if (iSize >= 0)
                {
                    // Holds the file lock for the whole replay. Memory writes go on meanwhile
                    // because they use the other lock.
                    lock (_fileConnectLocker)
                    {
                        if (_bConnected)
                        {
                            using (SQLiteCommand command = new SQLiteCommand(_sqlFileConn))
                            {
                                // The command object only carries the transaction; the prepared
                                // commands run on the same connection, and SQLite keeps their
                                // statements in the connection's open transaction until the
                                // commit.
                                command.Transaction = _sqlFileConn.BeginTransaction();
                                while (true)
                                {
                                    FileSyncAction action = null;
                                    // The queue is locked only per dequeue so producers are not
                                    // blocked during SQL work. Actions enqueued before the queue
                                    // runs empty go into this transaction; later ones wait for the
                                    // next flush.
                                    lock (_fileSyncQueue)
                                    {
                                        if (_fileSyncQueue.Count == 0)
                                        {
                                            break;
                                        }

                                        action = _fileSyncQueue.Dequeue();
                                    }
                                    // Each action is replayed with the same Db method used for
                                    // memory, now pointed at _sqlFileConn. AddFileDb and
                                    // AddModelDb skip local data on this connection.
                                    switch (action.Action)
                                    {
                                        case DbAction.InsertFile:
                                            AddFileDb(action.FileData, _sqlFileConn);
                                            break;

                                        case DbAction.InsertModel:
                                            AddModelDb(action.ModelData, _sqlFileConn);
                                            break;

                                        case DbAction.RemoveFile:
                                            RemoveFileDb(action.FileData, _sqlFileConn);
                                            break;

                                        case DbAction.RemoveModel:
                                            RemoveModelDb(action.ModelData, _sqlFileConn);
                                            break;

                                        case DbAction.TouchFiles:
                                            TouchFilesDb(action.TouchFilesData, _sqlFileConn);
                                            break;

                                        case DbAction.TouchModel:
                                            TouchModelDb(action.TouchModelData, _sqlFileConn);
                                            break;


                                        default:
                                            break;
                                    }
                                }

                                command.Transaction.Commit();
                            }

                            // Permissions are set again after each flush, since the file may have
                            // been recreated since connect.
                            Paths.SetFullFilePermissions(_cacheDatabasePath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error("FlushDatabase failed", ex);
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread. Stopping it during the flush keeps
        /// a slow flush from overlapping the next tick, and the 10 second interval counts from the
        /// restart.
        /// </summary>
        private void FlushTimerEvent(object sender, System.EventArgs args)
        {
            _timerFlush.Enabled = false;
            _timerFlush.Stop();

            FlushDatabase();

            _timerFlush.Enabled = true;
            _timerFlush.Start();
        }

        /// <summary>
        /// Runs an eviction pass and returns the files removed for strModelUuid or for uuids in
        /// dicUrls. Database work happens under the memory lock; deleting files and folders on disk
        /// happens after it is released.
        /// </summary>
        private List<DbFileData> CheckCacheUsage(string strModelUuid, Dictionary<string, ModelUrl> dicUrls)
        {
            SQLiteDataReader dr = null;
            SQLiteDataReader tempReader = null;
            List<DbFileData> iRemovedFiles = new List<DbFileData>();
            List<String> fileList = new List<string>();
            List<String> pathList = new List<string>();
            // Skipped during recovery, when DoRecover re-adds every file through AddFile.
            if (_bBulkAction == false)
            {
                lock (_memConnectLocker)
                {
                    if (!_bConnected)
                    {
                        return iRemovedFiles;
                    }
                    try
                    {
                        var getCacheCommand = _getCacheInfoMem;
                        var selectFilesCommand = _selectFilesOrderedByUseMem;
                        var removeFileCommand = _removeFileMem;
                        var selectModelCommand = _selectModelMem;
                        var selectFilesOneModelCommand = _selectAllFilesMem;

                        //get cache info
                        getCacheCommand.Connection = _sqlMemConn;
                        dr = getCacheCommand.ExecuteReader();
                        dr.Read();

                        // Usage comes from the memory database, thresholds from the settings.
                        // Example: usage 1,000, high 900, low 600 means eviction starts because
                        // 1,000 ≥ 900.
                        Int64 iCacheSize = dr.GetInt64(dr.GetOrdinal("CacheUsage"));
                        Int64 iCacheLow = _cacheSettings.CacheThresholdLow;
                        Int64 iCacheHigh = _cacheSettings.CacheThresholdHigh;
                        dr.Close();

                        if (iCacheSize >= iCacheHigh)
                        {
                            LogManager.GetLogger(GetType()).Info("Reached maximum cache size. Cleaning model cache.");
                            // Lowers the priority of the thread that called AddFile for the
                            // cleanup work that follows.
                            Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                            //oldest file
                            selectFilesCommand.Connection = _sqlMemConn;
                            removeFileCommand.Connection = _sqlMemConn;
                            selectModelCommand.Connection = _sqlMemConn;
                            selectFilesOneModelCommand.Connection = _sqlMemConn;

                            // Only non-local rows are candidates, oldest lastUse first.
                            selectFilesCommand.Parameters["@isLocal"].Value = false;
                            dr = selectFilesCommand.ExecuteReader();
                            Dictionary<string, DbModelData> dicModels = new Dictionary<string, DbModelData>();
                            while (dr.Read())
                            {
                                var iUnzipSize = dr.GetInt32(dr.GetOrdinal("unzipSize"));
                                var strModelUuid1 = dr.GetString(dr.GetOrdinal("model_uuid"));
                                var strFileName = dr.GetString(dr.GetOrdinal("FileName"));
                                var fileType = (StreamingManager.CCFFileType)dr.GetInt32(dr.GetOrdinal("FileType"));
                                // Subtracted before the keep or remove decision, so a file kept as
                                // a shortcut target still counts toward the target. With the
                                // example above, files of 150, 200 and 100 bring the total to 850,
                                // 650 and 550, and the loop stops after the third.
                                iCacheSize -= iUnzipSize;

                                //already got the model or get it
                                if (!dicModels.ContainsKey(strModelUuid1))
                                {
                                    selectModelCommand.Connection = _sqlMemConn;
                                    selectModelCommand.Parameters["@uuid"].Value = strModelUuid1;
                                    selectModelCommand.Parameters["@isLocal"].Value = false;
                                    tempReader = selectModelCommand.ExecuteReader();
                                    tempReader.Read();

                                    var dbModel = FillDbModelData(tempReader);
                                    
                                    tempReader.Close();

                                    dicModels.Add(strModelUuid1, dbModel);
                                }

                                String strFilePath;
                                // Builds the on-disk path: Unknown files sit directly under
                                // ModelPath, CPC files under "pointcloud\\" and the other types
                                // under "model\\". Example: ModelPath "D:\\Cache\\m1\\" and
                                // "3_4.ccg" give "D:\\Cache\\m1\\model\\3_4.ccg".
                                switch (fileType)
                                {
                                    case StreamingManager.CCFFileType.Unknown:
                                        strFilePath = "";
                                        break;

                                    case StreamingManager.CCFFileType.CPC:
                                        strFilePath = "pointcloud\\";
                                        break;

                                    default:
                                        strFilePath = "model\\";
                                        break;
                                }

                                var strComplete = dicModels[strModelUuid1].ModelPath + strFilePath + strFileName;
                                bool bRemove = true;
                                // A path that is a shortcut target is neither deleted nor removed
                                // from the database. The background scan holds this lock while it
                                // runs, so this step waits for it.
                                lock (_dicShortcutTargets)
                                {
                                    if (!_dicShortcutTargets.ContainsKey(strComplete))
                                    {
                                        fileList.Add(strComplete);
                                    }
                                    else
                                    {
                                        bRemove = false;
                                    }
                                }

                                if (bRemove)
                                {
                                    // RemoveFile takes the memory lock again, which this thread
                                    // already holds, and queues the removal for the file database.
                                    RemoveFile(strFileName, strModelUuid1);
                                    //only return removed model as we abort dynamic stream with this
                                    if (strModelUuid == strModelUuid1 || dicUrls.ContainsKey(strModelUuid1))
                                    {
                                        // The reader still stands on the removed row, so the row's
                                        // values are available after the delete.
                                        DbFileData newFile = FillDbFileData(dr);
                                        iRemovedFiles.Add(newFile);
                                    }
                                }

                                // Stops as soon as the running total reaches the low threshold, so
                                // the cache is reduced to about the low value rather than just
                                // under the high one.
                                if (iCacheSize <= iCacheLow)
                                {
                                    break;
                                }
                            }
                            dr.Close();

                            //remove models if all files are gone
                            foreach (var dbModelData in dicModels.Values)
                            {
                                // The requesting model and models named in dicUrls are kept even
                                // when empty. Any other model whose non-CCO file rows are all gone
                                // is removed, and its folder is queued for deletion.
                                if (dbModelData.Uuid != strModelUuid && !dicUrls.ContainsKey(dbModelData.Uuid))
                                {
                                    selectFilesOneModelCommand.Parameters["@model_uuid"].Value = dbModelData.Uuid;
                                    selectFilesOneModelCommand.Parameters["@isLocal"].Value = false;
                                    dr = selectFilesOneModelCommand.ExecuteReader();
                                    if (!dr.HasRows)
                                    {
                                        dr.Close();
                                        RemoveModel(dbModelData.Uuid);
                                        pathList.Add(dbModelData.ModelPath);
                                    }
                                    dr.Close();
                                }
                            }
                            dr.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetLogger(GetType()).Warn("CheckCacheUsage failed", ex);
                    }
                    finally
                    {
                        if (dr != null)
                        {
                            dr.Close();
                        }
                        if (tempReader != null)
                        {
                            tempReader.Close();
                        }
                    }
                }

                // File deletion runs outside the lock. With iFileTries starting at 3 and
                // pre-decremented, each file gets two attempts, 100 ms apart after an IOException;
                // any other exception ends that file's attempts.
                int iTries = 20;
                foreach (String strFile in fileList)
                {
                    if (File.Exists(strFile))
                    {
                        int iFileTries = 3;
                        while (--iFileTries > 0)
                        {
                            try
                            {
                                File.Delete(strFile);
                                break;
                            }
                            catch (IOException)
                            {
                                //file in use?
                                Thread.Sleep(100);
                            }
                            catch (Exception ex)
                            {
                                // iTries is shared across all files, so at most 19 ordinary
                                // warnings and one final warning are logged per pass; after that
                                // failures are silent.
                                if (--iTries > 0)
                                {
                                    LogManager.GetLogger(GetType()).Warn("CheckCacheUsage File.Delete failed", ex);
                                }
                                else if (iTries == 0)
                                {
                                    LogManager.GetLogger(GetType()).Warn("CheckCacheUsage File.Delete failed. STOPPED LOGGING THIS NOW", ex);
                                }
                                break;
                            }
                        }
                    }
                }

                // The same logging limit applies to folder deletion, with the counter reset to 20;
                // Directory.Delete with true removes the whole model folder tree.
                iTries = 20;
                foreach (String strPath in pathList)
                {
                    if (Directory.Exists(strPath))
                    {
                        try
                        {
                            Directory.Delete(strPath, true);
                        }
                        catch (Exception ex)
                        {
                            if (--iTries > 0)
                            {
                                LogManager.GetLogger(GetType()).Warn("CheckCacheUsage File.Delete failed", ex);
                            }
                            else if (iTries == 0)
                            {
                                LogManager.GetLogger(GetType()).Warn("CheckCacheUsage File.Delete failed. STOPPED LOGGING THIS NOW", ex);
                            }
                            LogManager.GetLogger(GetType()).Warn("CheckCacheUsage Directory.Delete failed", ex);
                        }
                    }
                }
            }

            return iRemovedFiles;
        }
        #endregion connect, disconnect

        #region write commands
        //-------------------------------------------------------------

        #region file
        internal List<DbFileData> AddFile(
            String strFileName, String strModelUuid,
            Dictionary<string, ModelUrl> dicUrls,
            String strHash,
            Int32 iZipSize, Int32 iUnzipSize, Int32 iBlockIndexX, Int32 iBlockIndexZ,
            StreamingManager.CCFFileType fileType, bool bIsLocal)
        {
            // Returns an empty list when not connected, without touching the size counter.
            if (!_bConnected)
            {
                return new List<DbFileData>();
            }
            try
            {
                Int32 iTimestamp = Timestamp.Now;

                // For types other than CCO, CCL, CCQ and Unknown, every ".z" in the name becomes
                // ".c", so "5_7.zcg" is stored as "5_7.ccg".
                switch (fileType)
                {
                    case StreamingManager.CCFFileType.CCO:
                    case StreamingManager.CCFFileType.CCL:
                    case StreamingManager.CCFFileType.CCQ:
                    case StreamingManager.CCFFileType.Unknown:
                        break;

                    default:
                        strFileName = strFileName.Replace(".z", ".c");
                        break;
                }
                DbFileData data = new DbFileData(strFileName, strModelUuid, strHash,
                                                         iZipSize, iUnzipSize,
                                                         iBlockIndexX, iBlockIndexZ, iTimestamp,
                                                         fileType,
                                                         bIsLocal);
                // Written to memory now and queued for the file database; a reader sees the row
                // before the next flush.
                AddFileDb(data, _sqlMemConn);
                lock (_fileSyncQueue)
                {
                    _fileSyncQueue.Enqueue(new FileSyncAction(DbAction.InsertFile,
                        data
                        ));
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn("AddFile failed", ex);
            }

            // The counter grows even when the insert failed, when the file already existed, and
            // for local files. With files of 5,242,880 bytes, the fourth call reaches 20,971,520
            // and triggers a check.
            bool bGoCheck = false;
            lock (_checkCacheFactorLocker)
            {
                _checkCacheUsageBytes += iUnzipSize;
                if (_checkCacheUsageBytes >= 20971520) //20 MB
                {
                    _checkCacheUsageBytes = 0;
                    bGoCheck = true;
                }
            }
            if (bGoCheck)
            {
                return CheckCacheUsage(strModelUuid, dicUrls);
            }

            return new List<DbFileData>();
        }

        /// <summary>
        /// Inserts a file row when none exists for the name, model and locality, and adds its
        /// unzipped size to usage for non-local files.
        /// </summary>
        private void AddFileDb(DbFileData data, SQLiteConnection conn)
        {
            SQLiteDataReader dr = null;
            object locker;
            if (conn == _sqlMemConn)
            {
                locker = _memConnectLocker;
            }
            else
            {
                locker = _fileConnectLocker;
                // Local rows are not written to the file database; they exist only in memory and
                // are gone after a purge or a process restart.
                if (data.IsLocal)
                {
                    return;
                }
            }
            lock (locker)
            {
                if (!_bConnected)
                {
                    return;
                }
                try
                {
                    SQLiteCommand selectCommand = null;
                    SQLiteCommand insertCommand = null;
                    if (conn == _sqlMemConn)
                    {
                        selectCommand = _selectFileMem;
                        insertCommand = _insertFileMem;
                    }
                    else
                    {
                        selectCommand = _selectFile;
                        insertCommand = _insertFile;
                    }

                    selectCommand.Connection = conn;
                    selectCommand.Parameters["@FileName"].Value = data.FileName;
                    selectCommand.Parameters["@model_uuid"].Value = data.ModelUuid;
                    selectCommand.Parameters["@isLocal"].Value = data.IsLocal;
                    dr = selectCommand.ExecuteReader();

                    // Inserts only when the row is absent, so a repeated AddFile does not count
                    // the size twice; an existing row keeps its old hash, sizes and lastUse.
                    if (!dr.HasRows)
                    {
                        dr.Close();
                        insertCommand.Connection = conn;
                        FillInsertFileCommand(insertCommand, data.FileName, data.ModelUuid, data.Hash,
                                data.ZipSize, data.UnzipSize, data.BlockIndexX,
                                data.BlockIndexZ, data.TimeStamp, data.FileType, data.IsLocal);
                        insertCommand.ExecuteNonQuery();

                        if (!data.IsLocal)
                        {
                            IncreaseCacheUsage(data.UnzipSize, conn);
                        }
                    }
                    dr.Close();
                    return;
                }

                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn("AddFileDb failed", ex);
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Read-modify-write of CacheUsage in row 1, under the connection's lock so two writers
        /// cannot interleave. Example: stored 1,000 and iSize 250 store 1,250; with no row 1
        /// nothing changes.
        /// </summary>
        private void IncreaseCacheUsage(int iSize, SQLiteConnection conn)
        {
            SQLiteDataReader dr = null;
            object locker;
            if (conn == _sqlMemConn)
            {
                locker = _memConnectLocker;
            }
            else
            {
                locker = _fileConnectLocker;
            }
            lock (locker)
            {
                if (!_bConnected)
                {
                    return;
                }
                try
                {

                    SQLiteCommand getCommand = null;
                    SQLiteCommand writeCommand = null;
                    if (conn == _sqlMemConn)
                    {
                        getCommand = _getCacheInfoMem;
                        writeCommand = _updateCacheUsageMem;
                    }
                    else
                    {
                        getCommand = _getCacheInfo;
                        writeCommand = _updateCacheUsage;
                    }
                    getCommand.Connection = conn;
                    writeCommand.Connection = conn;
                    dr = getCommand.ExecuteReader();

                    if (dr.Read())
                    {
                        writeCommand.Parameters["@CacheUsage"].Value
                            = dr.GetInt64(dr.GetOrdinal("CacheUsage")) + iSize;
                        dr.Close();
                        writeCommand.ExecuteNonQuery();
                    }
                    return;
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn("IncreaseCacheUsage failed", ex);
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                    }
                }
            }
        }

        private void DecreaseCacheUsage(int iSize, SQLiteConnection conn)
        {
            // Negates the size and reuses the increase path, so usage 1,250 and iSize 250 give
            // 1,000.
            IncreaseCacheUsage(-iSize, conn);
        }



        #endregion file

        #region model

        /// <summary>
        /// Unlike file changes, a model is written straight into the file database first and then
        /// into memory, without going through the sync queue.
        /// </summary>
        internal void AddModel(String strUuid, String strModelName, String strModelPath,
                                      String strCcmName, String strCcfName, String strHash, String strUrl,
                                      Int32 iCcmSize, bool bIsLocal)
        {
            if (!_bConnected)
            {
                return;
            }
            try
            {
                Int32 iTimestamp = Timestamp.Now;

                DbModelData data = new DbModelData(strUuid, strModelName, strModelPath,
                                                           strCcmName, strCcfName, strHash, strUrl,
                                                           iCcmSize, iTimestamp, bIsLocal);
                for (int i = 0; i < 2; i++)
                {
                    if (i == 0)
                    {
                        AddModelDb(data, _sqlFileConn);
                    }
                    else
                    {
                        AddModelDb(data, _sqlMemConn);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn("AddModel failed", ex);
            }
        }

        private void AddModelDb(DbModelData data, SQLiteConnection conn)
        {
            object locker;
            if (conn == _sqlMemConn)
            {
                locker = _memConnectLocker;
            }
            else
            {
                locker = _fileConnectLocker;
                // Local models are kept in memory only, like local files.
                if (data.IsLocal)
                {
                    return;
                }
            }
            lock (locker)
            {
                if (!_bConnected)
                {
                    return;
                }
                try
                {
                    SQLiteCommand insertCommand = null;
                    if (conn == _sqlMemConn)
                    {
                        insertCommand = _insertModelMem;
                    }
                    else
                    {
                        insertCommand = _insertModel;
                    }

                    insertCommand.Connection = conn;

                    // There is no existence check here: the row is replaced and CcmSize is added
                    // to usage on each call for a non-local model.
                    FillInsertModelCommand(insertCommand,
        data.Uuid, data.ModelName, data.ModelPath, data.CcmName, data.CcfName, data.Hash, data.CcmSize,
        data.Url, data.Timestamp, data.IsLocal);
                    insertCommand.ExecuteNonQuery();
                    if (!data.IsLocal)
                    {
                        IncreaseCacheUsage(data.CcmSize, conn);
                    }
                    return;
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn("AddModelDb failed", ex);
                }
            }
        }

        #endregion model

        #region removal

        internal void RemoveFile(String strFilename, String strUuid)
        {
            if (!_bConnected)
            {
                return;
            }
            try
            {
                // Turns "1_2.zcg" into "1_2.ccg". This replaces ".zc", while AddFile replaces
                // every ".z".
                strFilename = strFilename.Replace(".zc", ".cc");

                DbFileData data = new DbFileData(strFilename, strUuid);
                // Removed from memory at once; the queued action repeats the removal on the file
                // database at the next flush.
                RemoveFileDb(data, _sqlMemConn);

                lock (_fileSyncQueue)
                {
                    _fileSyncQueue.Enqueue(new FileSyncAction(DbAction.RemoveFile,
                        data));
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn("RemoveFile failed", ex);
            }
        }

        /// <summary>
        /// Reads the row's unzipped size before deleting it so usage can be lowered by the same
        /// amount; when no row matches, nothing is deleted and usage stays unchanged.
        /// </summary>
        private void RemoveFileDb(DbFileData data, SQLiteConnection conn)
        {
            object locker;
            if (conn == _sqlMemConn)
            {
                locker = _memConnectLocker;
            }
            else
            {
                locker = _fileConnectLocker;
            }
            lock (locker)
            {
                if (!_bConnected)
                {
                    return;
                }

                SQLiteDataReader dr = null;
                try
                {
                    SQLiteCommand selectCommand = null;
                    SQLiteCommand removeCommand = null;
                    if (conn == _sqlMemConn)
                    {
                        selectCommand = _selectFileMem;
                        removeCommand = _removeFileMem;
                    }
                    else
                    {
                        selectCommand = _selectFile;
                        removeCommand = _removeFile;
                    }

                    selectCommand.Connection = conn;
                    selectCommand.Parameters["@FileName"].Value = data.FileName;
                    selectCommand.Parameters["@model_uuid"].Value = data.ModelUuid;
                    selectCommand.Parameters["@isLocal"].Value = data.IsLocal;
                    dr = selectCommand.ExecuteReader();

                    if (dr.Read())
                    {
                        // The value is parsed from its text form instead of read with GetInt32.
                        int iUnzipSize = int.Parse(dr["unzipSize"].ToString());
                        dr.Close();

                        removeCommand.Connection = conn;
                        removeCommand.Parameters["@FileName"].Value = data.FileName;
                        removeCommand.Parameters["@model_uuid"].Value = data.ModelUuid;
                        removeCommand.Parameters["@isLocal"].Value = data.IsLocal;
                        removeCommand.ExecuteNonQuery();
                        if (!data.IsLocal)
                        {
                            DecreaseCacheUsage(iUnzipSize, conn);
                        }
                    }
                    dr.Close();
                    return;
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn("RemoveFileDb failed", ex);
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                    }
                }
            }
        }

        internal void RemoveModel(String strUuid)
        {
            if (!_bConnected)
            {
                return;
            }

            try
            {
                DbModelData data = new DbModelData(strUuid);
                // The model and all its file rows leave memory now; the file database follows
                // through the queued action.
                RemoveModelDb(data, _sqlMemConn);


                lock (_fileSyncQueue)
                {
                    _fileSyncQueue.Enqueue(new FileSyncAction(DbAction.RemoveModel,
                        data));
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn("RemoveModel failed", ex);
            }
        }

        /// <summary>
        /// Order: read ccmSize, sum unzipSize over the model's non-CCO rows, delete all its file
        /// rows, delete the model row, then lower usage by the sum. Example: ccmSize 300 and files
        /// of 100 and 200 lower usage by 600. Without a model row nothing is deleted, not even
        /// files.
        /// </summary>
        private void RemoveModelDb(DbModelData data, SQLiteConnection conn)
        {
            object locker;
            if (conn == _sqlMemConn)
            {
                locker = _memConnectLocker;
            }
            else
            {
                locker = _fileConnectLocker;
            }
            lock (locker)
            {
                if (!_bConnected)
                {
                    return;
                }
                SQLiteDataReader dr = null;
                try
                {
                    SQLiteCommand selectCommand = null;
                    SQLiteCommand selectFilesCommand = null;
                    SQLiteCommand removeFileCommand = null;
                    SQLiteCommand removeCommand = null;

                    if (conn == _sqlMemConn)
                    {
                        selectCommand = _selectModelMem;
                        selectFilesCommand = _selectAllFilesMem;
                        removeFileCommand = _removeAllFileMem;
                        removeCommand = _removeModelMem;
                    }
                    else
                    {
                        selectCommand = _selectModel;
                        selectFilesCommand = _selectAllFiles;
                        removeFileCommand = _removeAllFile;
                        removeCommand = _removeModel;
                    }

                    selectCommand.Connection = conn;
                    selectCommand.Parameters["@uuid"].Value = data.Uuid;
                    selectCommand.Parameters["@isLocal"].Value = data.IsLocal;
                    dr = selectCommand.ExecuteReader();
                    if (dr.Read())
                    {
                        int iCcmZipSize = dr.GetInt32(dr.GetOrdinal("ccmSize"));
                        dr.Close();

                        selectFilesCommand.Connection = conn;
                        selectFilesCommand.Parameters["@model_uuid"].Value = data.Uuid;
                        selectFilesCommand.Parameters["@isLocal"].Value = data.IsLocal;
                        dr = selectFilesCommand.ExecuteReader();
                        int iTotalUnZipSize = 0;
                        while (dr.Read())
                        {
                            iTotalUnZipSize += dr.GetInt32(dr.GetOrdinal("unzipSize"));
                        }
                        dr.Close();

                        removeFileCommand.Connection = conn;
                        removeFileCommand.Parameters["@model_uuid"].Value = data.Uuid;
                        removeFileCommand.Parameters["@isLocal"].Value = data.IsLocal;
                        removeFileCommand.ExecuteNonQuery();

                        removeCommand.Connection = conn;
                        removeCommand.Parameters["@uuid"].Value = data.Uuid;
                        removeCommand.Parameters["@isLocal"].Value = data.IsLocal;
                        removeCommand.ExecuteNonQuery();

                        if (!data.IsLocal)
                        {
                            DecreaseCacheUsage(iCcmZipSize + iTotalUnZipSize, conn);
                        }

                    }
                    dr.Close();
                    return;
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn("RemoveModelDB failed", ex);
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                    }
                }
            }
        }

        #endregion removal

        #region touch

        /// <summary>
        /// Touches one file by name and type. It updates memory at once and queues the same touch
        /// for the file database.
        /// </summary>
        internal void TouchFiles(String strModelUuid, String strFileName, bool bIsLocal,
            StreamingManager.CCFFileType fileType)
        {
            if (!_bConnected)
            {
                return;
            }
            try
            {
                Int32 iTimestamp = Timestamp.Now;
                DbTouchFilesData data = new DbTouchFilesData(strModelUuid, iTimestamp,
                                                                     bIsLocal, fileType, strFileName);
                TouchFilesDb(data, _sqlMemConn);
                lock (_fileSyncQueue)
                {
                    _fileSyncQueue.Enqueue(new FileSyncAction(DbAction.TouchFiles,
                        data));
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn("TouchFiles failed", ex);
            }
        }

        /// <summary>
        /// Touches the files of a block rectangle. A null fileType touches all non-CPC rows in the
        /// rectangle except those at block 0; a CPC value uses the CPC-only command.
        /// </summary>
        internal void TouchFiles(String strModelUuid,
            Int32 iMinBlockX, Int32 iMaxBlockX, Int32 iMinBlockZ, Int32 iMaxBlockZ,
            bool bIsLocal, StreamingManager.CCFFileType? fileType = null)
        {
            if (!_bConnected)
            {
                return;
            }
            try
            {
                Int32 iTimestamp = Timestamp.Now;
                DbTouchFilesData data = new DbTouchFilesData(strModelUuid, iTimestamp,
                                                                     iMinBlockX, iMaxBlockX, iMinBlockZ, iMaxBlockZ,
                                                                     bIsLocal, fileType);
                TouchFilesDb(data, _sqlMemConn);
                lock (_fileSyncQueue)
                {
                    _fileSyncQueue.Enqueue(new FileSyncAction(DbAction.TouchFiles,
                        data));
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn("TouchFiles failed", ex);
            }
        }

        private void TouchFilesDb(DbTouchFilesData data, SQLiteConnection conn)
        {
            object locker;
            if (conn == _sqlMemConn)
            {
                locker = _memConnectLocker;
            }
            else
            {
                locker = _fileConnectLocker;
            }
            lock (locker)
            {
                if (!_bConnected)
                {
                    return;
                }
                try
                {
                    // Chooses the command: CPC uses the rectangle with the CPC filter, any other
                    // given type uses the name-and-type command, and no type uses the general
                    // rectangle command.
                    if (data.FileType.HasValue)
                    {
                        if (data.FileType.Value == StreamingManager.CCFFileType.CPC)
                        {
                            SQLiteCommand command = null;
                            if (conn == _sqlMemConn)
                            {
                                command = _touchFilesCPCMem;
                            }
                            else
                            {
                                command = _touchFilesCPC;
                            }

                            command.Connection = conn;
                            command.Parameters["@model_uuid"].Value = data.ModelUuid;
                            command.Parameters["@TimeStamp"].Value = data.Timestamp;
                            command.Parameters["@minBlockX"].Value = data.MinBlockX;
                            command.Parameters["@maxBlockX"].Value = data.MaxBlockX;
                            command.Parameters["@minBlockZ"].Value = data.MinBlockZ;
                            command.Parameters["@maxBlockZ"].Value = data.MaxBlockZ;
                            // isLocal is bound to false in all three branches, so only non-local
                            // rows receive the new lastUse here, whatever locality the caller
                            // passed.
                            command.Parameters["@isLocal"].Value = false;
                            command.ExecuteNonQuery();
                        }
                        else
                        {
                            SQLiteCommand command = null;
                            if (conn == _sqlMemConn)
                            {
                                command = _touchFilesByTypeMem;
                            }
                            else
                            {
                                command = _touchFilesByType;
                            }

                            command.Connection = conn;
                            command.Parameters["@model_uuid"].Value = data.ModelUuid;
                            command.Parameters["@FileName"].Value = data.FileName;
                            command.Parameters["@TimeStamp"].Value = data.Timestamp;
                            command.Parameters["@isLocal"].Value = false;
                            command.Parameters["@FileType"].Value = Convert.ToInt32(data.FileType.Value);
                            command.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        SQLiteCommand command = null;
                        if (conn == _sqlMemConn)
                        {
                            command = _touchFilesMem;
                        }
                        else
                        {
                            command = _touchFiles;
                        }

                        command.Connection = conn;
                        command.Parameters["@model_uuid"].Value = data.ModelUuid;
                        command.Parameters["@TimeStamp"].Value = data.Timestamp;
                        command.Parameters["@minBlockX"].Value = data.MinBlockX;
                        command.Parameters["@maxBlockX"].Value = data.MaxBlockX;
                        command.Parameters["@minBlockZ"].Value = data.MinBlockZ;
                        command.Parameters["@maxBlockZ"].Value = data.MaxBlockZ;
                        command.Parameters["@isLocal"].Value = false;
                        command.ExecuteNonQuery();
                    }

                    return;
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn("TouchFilesDB failed", ex);
                    return;
                }
            }
        }

        /// <summary>
        /// No try block here; TouchModelDb catches and logs its own database errors.
        /// </summary>
        internal void TouchModel(String strUuid, bool bIsLocal)
        {
            if (!_bConnected)
            {
                return;
            }
            Int32 iTimestamp = Timestamp.Now;
            DbTouchModelData data = new  DbTouchModelData(strUuid, iTimestamp, bIsLocal);
            TouchModelDb(data, _sqlMemConn);
            lock (_fileSyncQueue)
            {
                _fileSyncQueue.Enqueue(new FileSyncAction(DbAction.TouchModel,
                    data));
            }
        }

        /// <summary>
        /// Updates the model row and then all of its file rows to the same timestamp, including CCO
        /// rows and rows at block 0 that the rectangle touch leaves out.
        /// </summary>
        private void TouchModelDb(DbTouchModelData data, SQLiteConnection conn)
        {
            object locker;
            if (conn == _sqlMemConn)
            {
                locker = _memConnectLocker;
            }
            else
            {
                locker = _fileConnectLocker;
            }
            lock (locker)
            {
                if (!_bConnected)
                {
                    return;
                }
                try
                {
                    SQLiteCommand modelCommand = null;
                    SQLiteCommand filesCommand = null;
                    if (conn == _sqlMemConn)
                    {
                        modelCommand = _touchModelMem;
                        filesCommand = _touchAllFilesMem;
                    }
                    else
                    {
                        modelCommand = _touchModel;
                        filesCommand = _touchAllFiles;
                    }

                    modelCommand.Connection = conn;
                    modelCommand.Parameters["@TimeStamp"].Value = data.Timestamp;
                    modelCommand.Parameters["@uuid"].Value = data.Uuid;
                    modelCommand.Parameters["@isLocal"].Value = data.IsLocal;
                    modelCommand.ExecuteNonQuery();

                    filesCommand.Connection = conn;
                    filesCommand.Parameters["@TimeStamp"].Value = data.Timestamp;
                    filesCommand.Parameters["@model_uuid"].Value = data.Uuid;
                    filesCommand.Parameters["@isLocal"].Value = data.IsLocal;
                    filesCommand.ExecuteNonQuery();
                    return;
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn("TouchModelDB failed", ex);
                    return;
                }
            }
        }
        #endregion touch
        #endregion write commands

        #region purge
        /// <summary>
        /// Waits for any running worker, then starts the purge on a foreground thread, which keeps
        /// the process alive until the purge ends.
        /// </summary>
        public void Purge()
        {
            var t = _cacheOperationThread;
            if (t != null)
            {
                t.Join();
            }
            // The worker clears the field in its finally block before Join returns, so this check
            // fails only if another caller registered a new worker in between.
            if (_cacheOperationThread == null)
            {
                _cacheOperationThread = new Thread(DoPurgeAsync)
                {
                    Name = "CachePurger (" + Thread.CurrentThread.ManagedThreadId + ")",
                    IsBackground = false
                };
                // true makes the purge delete folders ending in OSM and DirectoryService too.
                _cacheOperationThread.Start(true);
            }
        }

        /// <summary>
        /// Runs the purge on the calling thread without raising the events; ClearAndInit and
        /// DoSetCachePath use it.
        /// </summary>
        private void DoPurgeSync(bool bWithDirectoryService)
        {
            DoPurge(bWithDirectoryService);
        }

        /// <summary>
        /// Exceptions from OperationStarted handlers are swallowed so the purge still runs. The
        /// finally block clears the worker field before raising OperationFinished, so handlers see
        /// IsCacheBusy as false.
        /// </summary>
        private void DoPurgeAsync(object obj)
        {
            try
            {
                try
                {
                    if (OperationStarted != null)
                    {
                        OperationStarted(this, null);
                    }
                }
                catch
                {
                }
                DoPurge(obj);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn("DoPurgeAsync failed", ex);
            }
            finally
            {
                _cacheOperationThread = null;
                if (OperationFinished != null)
                {
                    OperationFinished(this, null);
                }
            }
        }

        private void DoPurge(object obj)
        {
            LogManager.GetLogger(GetType()).Info("Cache purge");

            // obj is a boxed bool because Thread.Start passes a single object.
            bool bWithDirectoryService = (bool)obj;

            try
            {
                // The memory database is disposed so the next ConnectToDb builds it from the file
                // database.
                if (_sqlMemConn != null)
                {
                    _sqlMemConn.Dispose();
                    _sqlMemConn = null;
                }

                // Nulling the field makes a running shortcut scan break at its next file.
                _threadFillShortcutTargets = null;

                //remove folders
                DeleteDirectoryContent(_cacheSettings.CurrentCachePath, bWithDirectoryService);
                // Rescans after the folders are deleted, so links that no longer exist drop out of
                // the dictionary.
                FillShortcutTargets();
                try
                {
                    // The database file is deleted at the path returned by
                    // InternetExplorer.GetUnvirtualizedPath. A failure here is logged and the
                    // settings are still saved.
                    string strUnvirtualized = Shared.Classes.InternetExplorer.GetUnvirtualizedPath(_cacheDatabasePath);
                    if (File.Exists(strUnvirtualized))
                    {
                        File.Delete(strUnvirtualized);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn("DoPurge failed", ex);
                }
                _cacheSettings.Save();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn("DoPurge failed", ex);
            }
        }

        /// <summary>
        /// Empties tbl_model and tbl_files and rewrites cache row 1 with the current thresholds and
        /// usage 0, giving the tables the state InitDb would after creating them.
        /// </summary>
        private void ResetDatabase(SQLiteConnection conn)
        {
            object locker;
            if (conn == _sqlMemConn)
            {
                locker = _memConnectLocker;
            }
            else
            {
                locker = _fileConnectLocker;
            }
            lock (locker)
            {
                if (!_bConnected)
                {
                    return;
                }
                //clear tables
                try
                {
                    using (SQLiteCommand command = new SQLiteCommand(conn))
                    {
                        command.CommandText = _deleteFromTable.Replace("XXXXX", "tbl_model");
                        command.ExecuteNonQuery();

                        command.CommandText = _deleteFromTable.Replace("XXXXX", "tbl_files");
                        command.ExecuteNonQuery();

                        command.CommandText = "INSERT OR REPLACE INTO " +
                                       "tbl_cache " +
                                       "values(1, @CachePath, " +
                                       _cacheSettings.CacheThresholdLow + ", " +
                                       _cacheSettings.CacheThresholdHigh + ", 0)";
                        command.Parameters.AddWithValue("@CachePath", _cacheSettings.CurrentCachePath);
                        command.ExecuteNonQuery();
                    }
                    return;
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn("ResetDatabase failed", ex);
                }
            }
        }

        /// <summary>
        /// Rebuilds both databases from what is found on disk. Models named in the old database are
        /// re-added when their folder has model\\model.ccm, and their files are registered from the
        /// file lists inside that model file.
        /// </summary>
        private void DoRecover()
        {
            LogManager.GetLogger(GetType()).Info("Doing Cache recovery");
            try
            {
                if (OperationStarted != null)
                {
                    OperationStarted(this, null);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn(null, ex);
            }
            try
            {
                //a lot of changes
                _bBulkAction = true;
                // Connects only when not yet connected, and disconnects at the end only in that
                // case.
                bool bAlreadyConnected = _bConnected;
                if (!bAlreadyConnected)
                {
                    ConnectToDb(true);
                }

                String[] dirs = Directory.GetDirectories(_cacheSettings.CurrentCachePath);
                // Read from memory before the reset below; it is the only source of the names,
                // paths, hashes and URLs used to re-add each model.
                List<DbModelData> models = GetAllModels(false);

                Dictionary<String, DbModelData> dicModelUuids = new Dictionary<string, DbModelData>();
                foreach (DbModelData data in models)
                {
                    if (_bStopRecover)
                    {
                        return;
                    }
                    dicModelUuids.Add(data.Uuid, data);
                }

                // Both databases are emptied; AddModel and AddFile then fill them again, and usage
                // grows from 0 as rows are re-added.
                ResetDatabase(_sqlMemConn);
                ResetDatabase(_sqlFileConn);

                //run through files
                System.Xml.Serialization.XmlSerializer serializer = null;
                foreach (String strDir in dirs)
                {
                    if (_bStopRecover)
                    {
                        return;
                    }
                    // Removes the parent path and the backslashes, so "D:\\Cache\\abc" yields
                    // "abc", which is then looked up as a model uuid.
                    String strFolderName = strDir.Replace(
                            Directory.GetParent(strDir).FullName, "").Replace("\\", "");
                    
                    String strModelUuid1 = strFolderName;

                    String strModelFile = strDir +
                        "\\model\\model.ccm";

                    // Folders without model\\model.ccm, such as OSM, are left untouched.
                    if (File.Exists(strModelFile))
                    {
                        //check if in database
                        if (dicModelUuids.ContainsKey(strModelUuid1))
                        {
                            DbModelData model = dicModelUuids[strModelUuid1];
                            // AddModel writes both databases directly and stamps a new lastUse.
                            AddModel(model.Uuid, model.ModelName, model.ModelPath,
                                     model.CcmName, model.CcfName, model.Hash, model.Url,
                                     model.CcmSize,
                                     model.IsLocal);
                            var cityModelserializer = Shared.CCF3.CompactCityModel.GetSerializer();

                            try
                            {
                                using (FileStream stream = new FileStream(strModelFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                                {
                                    bool newFormat = false;
                                    try
                                    {
                                        var cityModel = (Shared.CCF3.CompactCityModel)cityModelserializer.Deserialize(stream);

                                        // Parsed with the invariant culture, so "3.1" keeps the
                                        // CCF3 path and reads its entry lists, while "2.5" is
                                        // below 3 and switches to the XML reader.
                                        if (decimal.Parse(cityModel.Version, System.Globalization.CultureInfo.InvariantCulture) < 3)
                                        {
                                            newFormat = true;
                                        }
                                        else
                                        {
                                            if (cityModel.EntryList != null)
                                            {
                                                // Keys are full .lnk paths, which CheckFileList
                                                // compares against the file path plus ".lnk".
                                                var links = Directory.GetFiles(strDir + "\\model\\", "*.lnk");
                                                var dicLinks = new Dictionary<string, string>(links.Length);
                                                foreach (var link in links)
                                                {
                                                    dicLinks.Add(link, link);
                                                }
                                                CheckFileList(cityModel.EntryList.ZCPList, strDir + "\\model\\", model, dicLinks);
                                                CheckFileList(cityModel.EntryList.ZCTList, strDir + "\\model\\", model, dicLinks);
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Any failure while reading the file in the CCF3 format
                                        // also falls back to the XML reader.
                                        newFormat = true;
                                    }

                                    if (newFormat)
                                    {
                                        // The stream is rewound because the first reader has
                                        // already consumed it.
                                        stream.Position = 0;
                                        if (serializer == null)
                                        {
                                            // Created once and reused for later folders.
                                            serializer = Shared.XML.CompactCityModel.GetSerializer();
                                        }
                                        var cityModel = (Shared.XML.CompactCityModel)serializer.Deserialize(stream);

                                        if (cityModel.FileList != null)
                                        {
                                            CheckFileList(cityModel.FileList.CompactBufferFiles, strDir + "\\model\\", model);
                                            CheckFileList(cityModel.FileList.CompactGeometryFiles, strDir + "\\model\\", model);
                                            CheckFileList(cityModel.FileList.CompactOverlayFiles, strDir + "\\model\\", model);
                                            CheckFileList(cityModel.FileList.CompactTexturesFiles, strDir + "\\model\\", model);
                                        }
                                    }

                                    //CCQ
                                    var basicFile = strDir + "\\semantic\\basic.ccq";
                                    var semanticFile = strDir + "\\semantic\\semantic.ccq";

                                    // CCQ files are registered with zip and unzip size both equal
                                    // to the file length and block 0,0.
                                    foreach (String ccqFile in new String[] { basicFile, semanticFile })
                                    {
                                        if (File.Exists(ccqFile))
                                        {
                                            var fileType = StreamingManager.CCFFileType.CCQ;
                                            var strFileName = Path.GetFileName(ccqFile);
                                            var strHash = SemanticManager.GetCCQFileHash(strFileName);
                                            int iSize = (int)new FileInfo(ccqFile).Length;

                                            AddFile(strFileName, model.Uuid, new Dictionary<string, ModelUrl>(),
                                                strHash, iSize, iSize, 0, 0, fileType, model.IsLocal);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogManager.GetLogger(GetType()).Error("DoRecover failed", ex);
                                try
                                {
                                    // A folder whose model file cannot be processed is deleted, so
                                    // its files are not left on disk without database rows.
                                    Directory.Delete(strDir, true);
                                }
                                catch (Exception)
                                {
                                    LogManager.GetLogger(GetType()).Info(null, ex);
                                }
                            }
                        }

                        //remove directory
                        else
                        {
                            try
                            {
                                // A folder that has a model file but no matching model in the old
                                // database is deleted.
                                Directory.Delete(strDir, true);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                _bBulkAction = false;
                if (!bAlreadyConnected)
                {
                    // Skipped when a stop was requested, because DisconnectDb is then already
                    // running on the other thread.
                    if (!_bStopRecover)
                    {
                        DisconnectDb();
                    }
                }

                LogManager.GetLogger(GetType()).Info("Finished Cache recovery");

                return;
            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error("Cache recovery failed", ex);
            }
            finally
            {
                // Runs even on an early return after a stop request, clearing the worker field
                // before OperationFinished is raised.
                _cacheOperationThread = null;
                if (OperationFinished != null)
                {
                    OperationFinished(this, null);
                }
            }
        }

        /// <summary>
        /// Clears the stop flag and, if the last session did not record a clean close, starts a
        /// recovery after any running worker has finished.
        /// </summary>
        public void RecoverIfNecessary()
        {
            _bStopRecover = false;
            if (!_cacheSettings.ModelClosedCorrectly)
            {
                var t = _cacheOperationThread;
                if (t != null)
                {
                    t.Join();
                }
                if (_cacheOperationThread == null)
                {
                    _cacheOperationThread = new Thread(DoRecover)
                    {
                        Name = "CacheDatabaseRecoverer (" + Thread.CurrentThread.ManagedThreadId + ")",
                        IsBackground = false
                    };
                    _cacheOperationThread.Start();
                }
            }
        }

        /// <summary>
        /// Registers each listed file that exists under strPath, or whose .lnk exists in dicLinks.
        /// An unparsable name throws, is logged, and ends the pass over this list.
        /// </summary>
        private void CheckFileList(List<CompactCityModelEntry> listFiles, String strPath,
            DbModelData model, Dictionary<string, string> dicLinks)
        {
            try
            {
                foreach (CompactCityModelEntry file in listFiles)
                {
                    if (_bStopRecover)
                    {
                        return;
                    }

                    // Looks for the name with ".zc" replaced by ".cc", so "3_4.zcg" is found on
                    // disk as "3_4.ccg".
                    var filePath = strPath + file.name.Replace(".zc", ".cc");
                    var fileInfo = new FileInfo(filePath);
                    var hasFile = fileInfo.Exists;
                    bool hasLink = false;
                    int unzipSize = 0;
                    if (!hasFile)
                    {
                        var strLink = filePath + ".lnk";
                        hasLink = dicLinks.ContainsKey(strLink);
                        if (hasLink)
                        {
                            // A file present only as a link is counted with an unzipped size of
                            // 1024.
                            unzipSize = 1024;
                        }
                    }
                    else
                    {
                        unzipSize = (int)fileInfo.Length;
                    }

                    if (hasFile | hasLink)
                    {
                        String strInfo = file.name;
                        int iX;
                        int iZ;
                        // Names ending in ".zco" get block 0,0. Otherwise X is the text before the
                        // first "_" and Z the next part up to "_" or ".", so "12_34.zcg" gives
                        // 12,34 and "12_34_1.zcg" gives 12,34 as well.
                        if (file.name.EndsWith(".zco"))
                        {
                            iX = 0;
                            iZ = 0;
                        }
                        else
                        {
                            iX = int.Parse(strInfo.Substring(0, strInfo.IndexOf("_")));
                            strInfo = strInfo.Substring(strInfo.IndexOf("_") + 1);
                            if (strInfo.Contains("_"))
                            {
                                iZ = int.Parse(strInfo.Substring(0, strInfo.IndexOf("_")));
                            }
                            else
                            {
                                iZ = int.Parse(strInfo.Substring(0, strInfo.IndexOf(".")));
                            }
                        }

                        var fileType = StreamingManager.GetCcfFileTypeFromName(file.name);

                        // AddFile applies its own renaming to the name before storing it.
                        AddFile(file.name, model.Uuid, new Dictionary<string, ModelUrl>(),
                            file.cchash, (int)file.size, unzipSize, iX, iZ, fileType, model.IsLocal);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn("CheckFileList failed", ex);
            }
        }

        /// <summary>
        /// Same as the CCF3 overload for files listed in the XML format, but links are not
        /// considered and the unzipped size is the length of the file on disk.
        /// </summary>
        private void CheckFileList(List<Shared.XML.CompactCityModelFile> listFiles, String strPath,
            DbModelData model)
        {
            try
            {
                foreach (Shared.XML.CompactCityModelFile file in listFiles)
                {
                    if (_bStopRecover)
                    {
                        return;
                    }
                    if (File.Exists(strPath + file.name.Replace(".zc", ".cc")))
                    {
                        String strInfo = file.name;
                        int iX;
                        int iZ;
                        if (file.name.EndsWith(".zco"))
                        {
                            iX = 0;
                            iZ = 0;
                        }
                        else
                        {
                            iX = int.Parse(strInfo.Substring(0, strInfo.IndexOf("_")));
                            strInfo = strInfo.Substring(strInfo.IndexOf("_") + 1);
                            if (strInfo.Contains("_"))
                            {
                                iZ = int.Parse(strInfo.Substring(0, strInfo.IndexOf("_")));
                            }
                            else
                            {
                                iZ = int.Parse(strInfo.Substring(0, strInfo.IndexOf(".")));
                            }
                        }

                        FileInfo fileInfo = new FileInfo(strPath + file.name.Replace(".zc", ".cc"));

                        var fileType = StreamingManager.GetCcfFileTypeFromName(file.name);

                        AddFile(file.name, model.Uuid, new Dictionary<string, ModelUrl>(),
                            file.cchash, (int)file.size, (int)fileInfo.Length, iX, iZ, fileType, model.IsLocal);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn("CheckFileList failed", ex);
            }
        }
        #endregion purge

        #region thresholds
        /// <summary>
        /// Checks run in order: (5, 5) fails the first because low is not below high, and (-5, -1)
        /// passes it but fails the second because a value is negative.
        /// </summary>
        public void SetThresholds(Int64 lCacheThresholdLow, Int64 lCacheThresholdHigh)
        {
            if (lCacheThresholdLow >= lCacheThresholdHigh)
            {
                throw new ArgumentException("CacheThresholdHigh muss größer sein als CacheThresholdLow.");
            }
            if (lCacheThresholdLow < 0 || lCacheThresholdHigh < 0)
            {
                throw new ArgumentException("CacheThresholdHigh und CacheThresholdLow müssen größer als 0 sein.");
            }

            // When connected, row 1 of both databases is updated under the matching lock. The
            // settings are saved in either case, and CheckCacheUsage reads its thresholds from the
            // settings.
            if (_bConnected)
            {
                object locker = new object();
                SQLiteCommand command = null;
                for (int j = 0; j < 2; j++)
                {
                    if (j == 0)
                    {
                        locker = _memConnectLocker;
                        command = _updateThresholdsMem;
                        command.Connection = _sqlMemConn;
                    }
                    else
                    {
                        locker = _fileConnectLocker;
                        command = _updateThresholds;
                        command.Connection = _sqlFileConn;
                    }
                    lock (locker)
                    {
                        if (_bConnected)
                        {
                            command.Parameters["@CacheThresholdLow"].Value = lCacheThresholdLow;
                            command.Parameters["@CacheThresholdHigh"].Value = lCacheThresholdHigh;
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
            _cacheSettings.CacheThresholdHigh = lCacheThresholdHigh;
            _cacheSettings.CacheThresholdLow = lCacheThresholdLow;
            _cacheSettings.Save();

            // 20971521 is above the 20971520 limit, so the next AddFile runs an eviction pass
            // against the new thresholds.
            _checkCacheUsageBytes = 20971521; //check
        }
        #endregion thresholds

        #region internet shortcuts
        /// <summary>
        /// Adds the target only if absent, so the first link recorded for a target wins.
        /// </summary>
        internal void AddShortCutTarget(String strTarget, String value)
        {
            lock (_dicShortcutTargets)
            {
                if (!_dicShortcutTargets.ContainsKey(strTarget))
                {
                    _dicShortcutTargets.Add(strTarget, value);
                }
            }
        }
        private Thread _threadFillShortcutTargets;

        /// <summary>
        /// Stops a running scan by nulling the field and joining it, clears the dictionary, then
        /// starts a new background scan.
        /// </summary>
        private void FillShortcutTargets()
        {
            var t = _threadFillShortcutTargets;
            if (t != null)
            {
                _threadFillShortcutTargets = null;
                t.Join();
            }
            lock (_dicShortcutTargets)
            {
                _dicShortcutTargets.Clear();
            }
            _threadFillShortcutTargets = new Thread(() =>
            {
                try
                {
                    // The dictionary lock is held for the whole scan, so CheckCacheUsage and
                    // AddShortCutTarget wait until it ends.
                    lock (_dicShortcutTargets)
                    {
                        if (Directory.Exists(_cacheSettings.CurrentCachePath))
                        {
                            var files = Directory.GetFiles(_cacheSettings.CurrentCachePath, "*.lnk", SearchOption.AllDirectories);
                            try
                            {
                                foreach (var file in files)
                                {
                                    // Becomes true when FillShortcutTargets, DoPurge or Dispose
                                    // sets the field to null, which ends the scan early.
                                    if (_threadFillShortcutTargets == null) break;
                                    var resolved = ShellLink.ResolveLink(file);

                                    if (resolved != null && !_dicShortcutTargets.ContainsKey(resolved))
                                    {
                                        _dicShortcutTargets.Add(resolved, file);
                                    }
                                }
                            }
                            catch (DirectoryNotFoundException)
                            {
                                // A folder or file vanishing during the scan empties the
                                // dictionary instead of leaving it partly filled.
                                _dicShortcutTargets.Clear();
                            }
                            catch (FileNotFoundException)
                            {
                                _dicShortcutTargets.Clear();
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Error("FillShortcutTargets failed", ex);
                }
                // Clears the field on exit so IsCacheBusy-style checks and the next
                // FillShortcutTargets do not join a finished thread.
                _threadFillShortcutTargets = null;
            });
            _threadFillShortcutTargets.Name = "FillShortcutTargets (" + Thread.CurrentThread.ManagedThreadId + ")";
            _threadFillShortcutTargets.IsBackground = true;
            _threadFillShortcutTargets.Start();
        }
        #endregion internet shortcuts

        #region cache directory
        /// <summary>
        /// Setzt den Cacheordner
        /// </summary>
        private void DoSetCachePath(object obj)
        {
            // Moves the cache to a new folder without copying anything: the old contents are
            // purged and the old folder is deleted before the new path is saved.
            try
            {
                try
                {
                    if (OperationStarted != null)
                    {
                        OperationStarted(this, null);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn(null, ex);
                }
                // obj is the object array built by SetCachePath: index 0 is the default flag,
                // index 1 the path.
                bool bDefaultCache = (bool)((object[])obj)[0];
                String strPath = (String)((object[])obj)[1];

                LogManager.GetLogger(GetType()).Info("Setting cache path to: " + strPath);

                // true also deletes folders ending in OSM and DirectoryService.
                DoPurgeSync(true); //clear all contents of the directory

                //delete cache directory if existing
                if (Directory.Exists(_cacheSettings.CurrentCachePath))
                {
                    try
                    {
                        Directory.Delete(_cacheSettings.CurrentCachePath, true);
                    }
                    catch (Exception)
                    {
                    }
                }

                //assign cache path
                _cacheSettings.CurrentCachePath = strPath;
                // UseDefaultCachePath and the new path are saved together so SetCachePath sees the
                // new state on its next call.
                _cacheSettings.UseDefaultCachePath = bDefaultCache;
                _cacheSettings.Save();
                // As in the constructor, strPath must end with a separator because the file name
                // is appended directly.
                _cacheDatabasePath = strPath + "CacheDatabase.db3";
                FillShortcutTargets();

                // Only the connection string changes; connections that are already open stay on
                // the old file until the next ConnectDb.
                _connectToFile = "Data Source=" + _cacheDatabasePath + ";Pooling=False;";

                if (!Directory.Exists(_cacheSettings.CurrentCachePath))
                {
                    Directory.CreateDirectory(_cacheSettings.CurrentCachePath);
                    Paths.SetFullDirectoryPermissions(_cacheSettings.CurrentCachePath);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn("DoSetCachePath failed", ex);
            }
            finally
            {
                _cacheOperationThread = null;
                try
                {
                    if (OperationFinished != null)
                    {
                        OperationFinished(this, null);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn(null, ex);
                }
            }
        }

        /// <summary>
        /// Setzt den Cacheordner
        /// </summary>
        /// <param name="bDefaultCache">Defaultordner verwenden?</param>
        /// <param name="strPath">Pfad im falle von benutzerdefinierten verzeichnis</param>
        public void SetCachePath(bool bDefaultCache, String strPath)
        {
            // Returns only when the default folder is requested and already in use, whatever
            // strPath holds.
            if (_cacheSettings.UseDefaultCachePath == bDefaultCache & (bDefaultCache == true))
            {
                return;
            }

            // Also returns when the requested path equals the current one.
            if (strPath == _cacheSettings.CurrentCachePath)
            {
                return;
            }

            var t = _cacheOperationThread;
            if (t != null)
            {
                t.Join();
            }

            if (_cacheOperationThread == null)
            {
                _cacheOperationThread = new Thread(DoSetCachePath)
                {
                    Name = "Move Cache (" + Thread.CurrentThread.ManagedThreadId + ")",
                    IsBackground = false
                };
                // The flag and path are packed into one object array because Thread.Start passes a
                // single argument.
                _cacheOperationThread.Start(new object[] { bDefaultCache, strPath });
            }
        }

        /// <summary>
        /// Deletes the files directly in strDir and each subfolder. With bWithOtherDirectorys
        /// false, subfolders whose path ends in a name from _listCacheDirectorys are kept, so
        /// "D:\\Cache\\OSM" survives. Errors are ignored.
        /// </summary>
        private static void DeleteDirectoryContent(String strDir, bool bWithOtherDirectorys)
        {
            if (Directory.Exists(strDir))
            {
                String[] dirs = Directory.GetDirectories(strDir);
                foreach (String strFile in Directory.GetFiles(strDir))
                {
                    try
                    {
                        File.Delete(strFile);
                    }
                    catch (Exception)
                    {
                    }
                }
                //directory with model
                foreach (String dir in dirs)
                {
                    if (!bWithOtherDirectorys)
                    {
                        var isACacheDir = false;
                        foreach (String strCacheDir in _listCacheDirectorys)
                        {
                            if (dir.EndsWith(strCacheDir))
                            {
                                isACacheDir = true;
                            }
                        }
                        if (isACacheDir)
                        {
                            continue;
                        }
                    }
                    try
                    {
                        // If the bulk delete throws, the fallback deletes the folder's files and
                        // recurses into its subfolders with the same flag, leaving the emptied
                        // folders in place.
                        Tools.SaveDeleteDirectory(dir, true, false, true);
                    }
                    catch (Exception)
                    {
                        foreach (String strFile in Directory.GetFiles(dir))
                        {
                            try
                            {
                                File.Delete(strFile);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        foreach (String subDir in Directory.GetDirectories(dir))
                        {
                            DeleteDirectoryContent(subDir, bWithOtherDirectorys);
                        }
                    }

                }
            }
        }
        #endregion

        /// <summary>
        /// Stops the shortcut scan, disconnects, then disposes the prepared commands. The final
        /// flush in DisconnectDb still uses the prepared commands, so they are disposed after it.
        /// </summary>
        internal void Dispose()
        {
            var t = _threadFillShortcutTargets;
            if (t != null)
            {
                // Nulling the field before Join makes the scan loop break at its next file instead
                // of finishing the whole folder.
                _threadFillShortcutTargets = null;
                t.Join();
            }

            DisconnectDb();

            DisposeSqlCommands();
        }
        #endregion public methods
#pragma warning restore 1591

        #region private members

        /// <summary>
        /// Looks up one file in the memory database. Files of type Unknown have their lastUse
        /// refreshed on each read, so they age like touched model files.
        /// </summary>
        internal DbFileData GetFile(String strFilename, String strModelUuid, bool bIsLocal)
        {
            SQLiteDataReader dr = null;
            lock (_memConnectLocker)
            {
                if (!_bConnected)
                {
                    return null;
                }
                try
                {
                    var selectCommand = _selectFileMem;

                    selectCommand.Connection = _sqlMemConn;
                    selectCommand.Parameters["@FileName"].Value = strFilename;
                    selectCommand.Parameters["@model_uuid"].Value = strModelUuid;
                    selectCommand.Parameters["@isLocal"].Value = bIsLocal;
                    dr = selectCommand.ExecuteReader();
                    if (dr.Read())
                    {
                        var file = FillDbFileData(dr);

                        //touch if unknown!!
                        if (file != null && file.FileType == StreamingManager.CCFFileType.Unknown)
                        {
                            // TouchFiles takes the memory lock again, which this thread already
                            // holds, and queues the touch for the file database.
                            TouchFiles(file.ModelUuid, file.FileName, file.IsLocal, file.FileType);
                        }
                        return file;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn("GetFile failed", ex);
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the names of the model's CCO rows, prefixed with ModelPath plus "overlays\\"
        /// when bWithPath is true.
        /// </summary>
        internal List<String> GetCcoFiles(String strModelUuid, bool bWithPath, bool bIsLocal)
        {
            var list = new List<String>();
            SQLiteDataReader dr = null;
            lock (_memConnectLocker)
            {
                if (!_bConnected)
                {
                    return list;
                }
                try
                {
                    String strParentPath = "";

                    //select model
                    SQLiteCommand selectModelCommand = _selectModelMem;
                    var selectCcoCommand = _selectCcoFilesMem;

                    if (bWithPath)
                    {
                        selectModelCommand.Connection = _sqlMemConn;
                        selectModelCommand.Parameters["@uuid"].Value = strModelUuid;
                        selectModelCommand.Parameters["@isLocal"].Value = bIsLocal;
                        dr = selectModelCommand.ExecuteReader();
                        // If no model row matches, Read returns false, GetString throws, and the
                        // catch returns the list still empty.
                        dr.Read();
                        strParentPath = dr.GetString(dr.GetOrdinal("ModelPath")) + "overlays\\";
                        dr.Close();
                    }

                    //select CCO
                    selectCcoCommand.Parameters["@model_uuid"].Value = strModelUuid;
                    selectCcoCommand.Connection = _sqlMemConn;
                    dr = selectCcoCommand.ExecuteReader();

                    while (dr.Read())
                    {
                        list.Add(strParentPath + dr.GetString(dr.GetOrdinal("FileName")));
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn("GetCcoFiles failed", ex);
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns one CCO row as a file entry with name, hash and zip size. The name gets a
        /// ModelPath plus "model\\" prefix when the model exists and bWithPath is true.
        /// </summary>
        internal Shared.XML.CompactCityModelFile GetCcoFile(String strModelUuid, String strCcoName,
            bool bWithPath, bool bIsLocal)
        {
            SQLiteDataReader dr = null;
            lock (_memConnectLocker)
            {
                if (!_bConnected)
                {
                    return null;
                }
                try
                {
                    String strParentPath = "";

                    //select model
                    SQLiteCommand selectModelCommand = _selectModelMem;
                    var selectCcoChild = _selectOneCcoFileMem;

                    if (bWithPath)
                    {
                        selectModelCommand.Connection = _sqlMemConn;
                        selectModelCommand.Parameters["@uuid"].Value = strModelUuid;
                        selectModelCommand.Parameters["@isLocal"].Value = bIsLocal;
                        dr = selectModelCommand.ExecuteReader();
                        if (dr.Read())
                        {
                            strParentPath = dr.GetString(dr.GetOrdinal("ModelPath")) + "model\\";
                        }
                        dr.Close();
                    }

                    //select CCO
                    selectCcoChild.Parameters["@model_uuid"].Value = strModelUuid;
                    selectCcoChild.Parameters["@FileName"].Value = strCcoName;
                    selectCcoChild.Connection = _sqlMemConn;
                    dr = selectCcoChild.ExecuteReader();

                    if (dr.Read())
                    {
                        var file = new Shared.XML.CompactCityModelFile
                        {
                            name = strParentPath + dr.GetString(dr.GetOrdinal("FileName")),
                            cchash = dr.GetString(dr.GetOrdinal("Hash")),
                            size = dr.GetInt32(dr.GetOrdinal("zipSize"))
                        };

                        return file;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn("GetCcoFile failed", ex);
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Groups the rows from the rectangle query by block index; each inner dictionary is keyed
        /// by the bare file name while the entry holds the prefixed path.
        /// </summary>
        internal Dictionary<BlockIdx, Dictionary<String, DbFileDataLite>> GetFiles(
            String modelUuid,
            int minBlockX, int maxBlockX, int minBlockZ, int maxBlockZ,
            bool withPath, bool isLocal)
        {
            var result = new Dictionary<BlockIdx, Dictionary<String, DbFileDataLite>>();
            SQLiteDataReader dr = null;
            int iCount = 0;
            lock (_memConnectLocker)
            {
                if (!_bConnected)
                {
                    return result;
                }
                try
                {
                    String strParentPath = "";

                    //select model
                    SQLiteCommand selectModelCommand = _selectModelMem;
                    var selectFilesCommand = _selectFilesInRectMem;

                    if (withPath)
                    {
                        selectModelCommand.Connection = _sqlMemConn;
                        selectModelCommand.Parameters["@uuid"].Value = modelUuid;
                        selectModelCommand.Parameters["@isLocal"].Value = isLocal;
                        dr = selectModelCommand.ExecuteReader();
                        if (dr.Read())
                        {
                            strParentPath = dr.GetString(dr.GetOrdinal("ModelPath")) + "model\\";
                        }
                        dr.Close();
                    }

                    //select files
                    selectFilesCommand.Connection = _sqlMemConn;
                    selectFilesCommand.Parameters["@model_uuid"].Value = modelUuid;
                    selectFilesCommand.Parameters["@minBlockX"].Value = minBlockX;
                    selectFilesCommand.Parameters["@maxBlockX"].Value = maxBlockX;
                    selectFilesCommand.Parameters["@minBlockZ"].Value = minBlockZ;
                    selectFilesCommand.Parameters["@maxBlockZ"].Value = maxBlockZ;
                    selectFilesCommand.Parameters["@isLocal"].Value = isLocal;
                    dr = selectFilesCommand.ExecuteReader();

                    while (dr.Read())
                    {
                        ++iCount;
                        var fileData = new DbFileDataLite(strParentPath +
                                                  dr.GetString(dr.GetOrdinal("FileName")),
                                                  new BlockIdx(
                                                            dr.GetInt32(dr.GetOrdinal("BlockIndexX")),
                                                            dr.GetInt32(dr.GetOrdinal("BlockIndexZ"))));
                        var index = fileData.BlockIdx;
                        if (!result.ContainsKey(index))
                        {
                            result.Add(index, new Dictionary<string, DbFileDataLite>());
                        }

                        // The table key makes FileName unique per model and locality, so Add does
                        // not meet a duplicate name within one block.
                        result[index].Add(dr.GetString(dr.GetOrdinal("FileName")), fileData);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn("GetFiles failed", ex);
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Like GetFiles for CPC rows, but keyed by GlobalSquareIdx built from the same X and Z
        /// values.
        /// </summary>
        internal Dictionary<GlobalSquareIdx, Dictionary<String, DbFileDataLite>> GetCPCFiles(
            String modelUuid,
            int minBlockX, int maxBlockX, int minBlockZ, int maxBlockZ,
            bool withPath, bool isLocal)
        {
            var result = new Dictionary<GlobalSquareIdx, Dictionary<String, DbFileDataLite>>();
            SQLiteDataReader dr = null;
            int iCount = 0;
            lock (_memConnectLocker)
            {
                if (!_bConnected)
                {
                    return result;
                }
                try
                {
                    String strParentPath = "";

                    //select model
                    SQLiteCommand selectModelCommand = _selectModelMem;
                    var selectFilesCommand = _selectCPCFilesInRectMem;

                    if (withPath)
                    {
                        selectModelCommand.Connection = _sqlMemConn;
                        selectModelCommand.Parameters["@uuid"].Value = modelUuid;
                        selectModelCommand.Parameters["@isLocal"].Value = isLocal;
                        dr = selectModelCommand.ExecuteReader();
                        if (dr.Read())
                        {
                            strParentPath = dr.GetString(dr.GetOrdinal("ModelPath")) + "model\\";
                        }
                        dr.Close();
                    }

                    //select files
                    selectFilesCommand.Connection = _sqlMemConn;
                    selectFilesCommand.Parameters["@model_uuid"].Value = modelUuid;
                    selectFilesCommand.Parameters["@minBlockX"].Value = minBlockX;
                    selectFilesCommand.Parameters["@maxBlockX"].Value = maxBlockX;
                    selectFilesCommand.Parameters["@minBlockZ"].Value = minBlockZ;
                    selectFilesCommand.Parameters["@maxBlockZ"].Value = maxBlockZ;
                    selectFilesCommand.Parameters["@isLocal"].Value = isLocal;
                    dr = selectFilesCommand.ExecuteReader();

                    while (dr.Read())
                    {
                        ++iCount;
                        var fileData = new DbFileDataLite(strParentPath +
                                                  dr.GetString(dr.GetOrdinal("FileName")),
                                                  new BlockIdx(
                                                            dr.GetInt32(dr.GetOrdinal("BlockIndexX")),
                                                            dr.GetInt32(dr.GetOrdinal("BlockIndexZ"))));
                        // BlockIdx was built from BlockIndexX and BlockIndexZ, so its Y carries
                        // the Z index here.
                        var index = new GlobalSquareIdx((int)fileData.BlockIdx.X, (int)fileData.BlockIdx.Y);
                        if (!result.ContainsKey(index))
                        {
                            result.Add(index, new Dictionary<string, DbFileDataLite>());
                        }

                        result[index].Add(dr.GetString(dr.GetOrdinal("FileName")), fileData);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn("GetCPCFiles failed", ex);
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads from the memory database only; DoRecover relies on this list before it resets both
        /// databases.
        /// </summary>
        private List<DbModelData> GetAllModels(bool bIsLocal)
        {
            var list = new List<DbModelData>();
            var dr = default(SQLiteDataReader);
            lock (_memConnectLocker)
            {
                if (!_bConnected)
                {
                    return list;
                }
                try
                {
                    SQLiteCommand command = _selectAllModelsMem;
                    command.Connection = _sqlMemConn;
                    command.Parameters["@isLocal"].Value = bIsLocal;
                    dr = command.ExecuteReader();
                    while (dr.Read())
                    {
                        list.Add(FillDbModelData(dr));
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn("GetAllModels failed", ex);
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns null when not connected, when no row matches, or when the read fails.
        /// </summary>
        internal DbModelData GetModel(String strModelUuid, bool bIsLocal)
        {
            SQLiteDataReader dr = null;
            lock (_memConnectLocker)
            {
                if (!_bConnected)
                {
                    return null;
                }
                try
                {
                    SQLiteCommand command = _selectModelMem;
                    command.Connection = _sqlMemConn;
                    command.Parameters["@uuid"].Value = strModelUuid;
                    command.Parameters["@isLocal"].Value = bIsLocal;
                    dr = command.ExecuteReader();
                    if (dr.Read())
                    {
                        return FillDbModelData(dr);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn("GetModel failed", ex);
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The query ignores locality, so with both a local and a non-local row for one URL
        /// whichever row SQLite returns first is used.
        /// </summary>
        internal DbModelData GetModelByUrl(string strUrl)
        {
            lock (_memConnectLocker)
            {
                if (!_bConnected)
                {
                    return null;
                }
                SQLiteDataReader dr = null;
                try
                {
                    SQLiteCommand command = _selectModelByUrlMem;
                    command.Parameters["@url"].Value = strUrl;
                    command.Connection = _sqlMemConn;
                    dr = command.ExecuteReader();
                    if (dr.Read())
                    {
                        return FillDbModelData(dr);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn("GetModelByUrl failed", ex);
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                    }
                }
            }
            return null;
        }
        #endregion private members
    }
}
