/*
 * Defines the value objects that describe cache database entries and the changes queued against
 * them. DbAction names six operations. FileSyncAction pairs one action with its payload, casting
 * the payload to the type that action needs and setting only that one property. The Db*Data
 * classes are plain holders with private setters, so their values are fixed at construction.
 */
namespace MelnoNo.BasicRuntime.Cache
{
    using System;

    using log4net;

    using Shared.CCF3;
    using Shared.Classes;
    using Streaming;
    using Utils;

    enum DbAction
    {
        InsertModel,
        InsertFile,
        RemoveModel,
        RemoveFile,
        TouchModel,
        TouchFiles
    }

    /// <summary>
    /// Usage and both thresholds are 64-bit, unlike the int sizes on the file and model records.
    /// </summary>
    class DbCacheData
    {
        internal int Id { get; private set; }
        internal string CachePath { get; private set; }
        internal Int64 CacheThresholdLow { get; private set; }
        internal Int64 CacheThresholdHigh { get; private set; }
        internal Int64 CacheUsage { get; private set; }

        internal DbCacheData(int id, string cachePath, Int64 cacheThresholdLow, Int64 cacheThresholdHigh, Int64 cacheUsage)
        {
            this.Id = id;
            this.CachePath = cachePath;
            this.CacheThresholdLow = cacheThresholdLow;
            this.CacheThresholdHigh = cacheThresholdHigh;
            this.CacheUsage = cacheUsage;
        }
    }

    /// <summary>
    /// Minimal file record holding just the name and the block index it belongs to.
    /// </summary>
    class DbFileDataLite
    {
        internal string FileName { get; private set; }
        internal BlockIdx BlockIdx { get; private set; }

        internal DbFileDataLite(string strFilename, BlockIdx blockIdx)
        {
            this.FileName = strFilename;
            this.BlockIdx = blockIdx;
        }
    }

    class DbFileData
    {
        internal string FileName { get; private set; }
        internal string ModelUuid { get; private set; }
        internal string Hash { get; private set; }
        internal int ZipSize { get; private set; }
        internal int UnzipSize { get; private set; }
        internal int BlockIndexX { get; private set; }
        internal int BlockIndexZ { get; private set; }
        internal int TimeStamp { get; private set; }
        internal StreamingManager.CCFFileType FileType { get; private set; }
        internal bool IsLocal { get; private set; }
        /// <summary>
        /// Name-only form: Hash is null, the sizes, block indices and timestamp are zero, and
        /// IsLocal is false; FileType is not assigned and keeps the enum's default value.
        /// </summary>
        internal DbFileData(string strFilename, string strModelUuid)
        {
            this.FileName = strFilename;
            this.ModelUuid = strModelUuid;
            this.Hash = null;
            this.ZipSize = 0;
            this.UnzipSize = 0;
            this.BlockIndexX = 0;
            this.BlockIndexZ = 0;
            this.TimeStamp = 0;
            this.IsLocal = false;
        }
        /// <summary>
        /// Full form carrying every column, with the block position split into separate X and Z
        /// ints.
        /// </summary>
        internal DbFileData(string strFilename, string strModelUuid, string strHash, int iZipSize, int iUnzipSize, int iBlockIndexX, int iBlockIndexZ, int iTimeStamp, StreamingManager.CCFFileType fileType, bool bIsLocal)
        {
            this.FileName = strFilename;
            this.ModelUuid = strModelUuid;
            this.Hash = strHash;
            this.ZipSize = iZipSize;
            this.UnzipSize = iUnzipSize;
            this.BlockIndexX = iBlockIndexX;
            this.BlockIndexZ = iBlockIndexZ;
            this.TimeStamp = iTimeStamp;
            this.FileType = fileType;
            this.IsLocal = bIsLocal;
        }
    }

    class DbModelData
    {
        internal string Uuid { get; private set; }
        internal string ModelName { get; private set; }
        internal string ModelPath { get; private set; }
        internal string CcmName { get; private set; }
        internal string CcfName { get; private set; }
        internal string Hash { get; private set; }
        internal string Url { get; private set; }
        internal int CcmSize { get; private set; }
        internal int Timestamp { get; private set; }
        internal bool IsLocal { get; private set; }

        /// <summary>
        /// Uuid-only form: every other property keeps or gets its default, null for strings and
        /// zero for CcmSize and Timestamp, and IsLocal is false.
        /// </summary>
        internal DbModelData(string strUuid)
        {
            this.Uuid = strUuid;
            this.ModelName = null;
            this.Hash = null;
            this.Url = null;
            this.Timestamp = 0;
            this.IsLocal = false;
        }

        internal DbModelData(string strUuid, string strModelName, string strModelPath, string strCcmName, string strCcfName,
                               string strHash, string strUrl, int iCcmSize, int iTimestamp, bool bIsLocal)
        {
            this.Uuid = strUuid;
            this.ModelName = strModelName;
            this.ModelPath = strModelPath;
            this.CcmName = strCcmName;
            this.CcfName = strCcfName;
            this.Hash = strHash;
            this.Url = strUrl;
            this.CcmSize = iCcmSize;
            this.Timestamp = iTimestamp;
            this.IsLocal = bIsLocal;
        }
    }

    /// <summary>
    /// Payload for TouchModel: which model, the timestamp to record and its local flag.
    /// </summary>
    class DbTouchModelData
    {
        internal string Uuid { get; private set; }
        internal int Timestamp { get; private set; }
        internal bool IsLocal { get; private set; }

        internal DbTouchModelData(string strUuid, int iTimestamp, bool bIsLocal)
        {
            this.Uuid = strUuid;
            this.Timestamp = iTimestamp;
            this.IsLocal = bIsLocal;
        }
    }

    /// <summary>
    /// Payload for TouchFiles; FileType is nullable, and the two constructors fill either a block
    /// range or a single file name.
    /// </summary>
    class DbTouchFilesData
    {
        internal string ModelUuid { get; private set; }
        internal string FileName { get; private set; }
        internal int Timestamp { get; private set; }
        internal int MinBlockX { get; private set; }
        internal int MaxBlockX { get; private set; }
        internal int MinBlockZ { get; private set; }
        internal int MaxBlockZ { get; private set; }
        internal bool IsLocal { get; private set; }
        internal StreamingManager.CCFFileType? FileType { get; private set; }

        /// <summary>
        /// Range form: FileName stays null, and the Min/Max X and Z bounds describe the block
        /// range.
        /// </summary>
        internal DbTouchFilesData(string strModelUuid, int iTimestamp, int iMinBlockX, int iMaxBlockX, int iMinBlockZ, int iMaxBlockZ, bool bIsLocal, StreamingManager.CCFFileType? fileType)
        {
            this.ModelUuid = strModelUuid;
            this.Timestamp = iTimestamp;
            this.MinBlockX = iMinBlockX;
            this.MaxBlockX = iMaxBlockX;
            this.MinBlockZ = iMinBlockZ;
            this.MaxBlockZ = iMaxBlockZ;
            this.IsLocal = bIsLocal;
            this.FileType = fileType;
        }

        /// <summary>
        /// Single-file form: all four block bounds are zero and the file name is set.
        /// </summary>
        internal DbTouchFilesData(string strModelUuid, int iTimestamp, bool bIsLocal, StreamingManager.CCFFileType? fileType, string strFileName)
        {
            this.ModelUuid = strModelUuid;
            this.Timestamp = iTimestamp;
            this.MinBlockX = 0;
            this.MaxBlockX = 0;
            this.MinBlockZ = 0;
            this.MaxBlockZ = 0;
            this.IsLocal = bIsLocal;
            this.FileType = fileType;
            this.FileName = strFileName;
        }
    }

	class FileSyncAction
	{
		internal DbModelData ModelData { get; private set; }
		internal DbFileData FileData { get; private set; }
		internal DbTouchFilesData TouchFilesData { get; private set; }
		internal DbTouchModelData TouchModelData { get; private set; }
		internal DbAction Action { get; private set; }

		/// <summary>
		/// The payload type must match the action. InsertFile and RemoveFile take DbFileData,
		/// InsertModel and RemoveModel take DbModelData, TouchFiles takes DbTouchFilesData and
		/// TouchModel takes DbTouchModelData. A mismatched object makes the cast throw
		/// InvalidCastException, while a null payload just leaves the property null.
		/// </summary>
		internal FileSyncAction(DbAction action, object data)
		{
			Action = action;
			switch (action)
			{
				case DbAction.InsertFile:
					FileData = (DbFileData)data;
					break;
				case DbAction.InsertModel:
					ModelData = (DbModelData)data;
					break;
				case DbAction.TouchFiles:
					TouchFilesData = (DbTouchFilesData)data;
					break;
				case DbAction.TouchModel:
					TouchModelData = (DbTouchModelData)data;
					break;
				case DbAction.RemoveFile:
					FileData = (DbFileData)data;
					break;
				case DbAction.RemoveModel:
					ModelData = (DbModelData)data;
					break;
			}
		}

	}
}
