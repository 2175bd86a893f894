/*
 * Tests the model cache in a folder of its own. The constructor creates a unique temporary folder,
 * points the machine-wide cache path at it, then creates the cache manager and connects its
 * database. Dispose closes the manager, puts the earlier cache path back, saves it and deletes the
 * folder. One test adds a model, finds it by uuid and by address, then removes it. The other
 * lowers the thresholds so that one added file forces eviction, and checks that a model which
 * still has a file is kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelnoNo.BasicRuntime.Cache;
using MelnoNo.BasicRuntime.Streaming;
using Shared.CCF3;
using MelnoNo.BasicRuntime.XML;
using Xunit;

namespace Tests.MelnoNoBasicRuntime
{
    /// <summary>
    /// The model cache: what the streaming manager stores about a downloaded model is found again
    /// by its uuid, in the cache database in the cache folder.
    /// </summary>
    public class CacheManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "p001-cache-" + Guid.NewGuid().ToString("N"));
        private readonly CacheManager _cache;
        /// <summary>
        /// Read when the field is initialised, before the constructor overwrites the path, so
        /// Dispose can restore the caller's value.
        /// </summary>
        private readonly string _strCachePathBefore = CacheSettings.GetInstance().CurrentCachePath;

        public CacheManagerTests()
        {
            Directory.CreateDirectory(_dir);
            // The cache path is stored with a trailing separator.
            CacheSettings.GetInstance().CurrentCachePath = _dir + Path.DirectorySeparatorChar;
            _cache = new CacheManager();
            _cache.ConnectDb();
        }

        public void Dispose()
        {
            _cache.Dispose();
            // the cache settings are saved for the whole machine: the test leaves them as found
            CacheSettings.GetInstance().CurrentCachePath = _strCachePathBefore;
            CacheSettings.GetInstance().Save();
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void CachedModelIsFoundByUuidUntilRemoved()
        {
            // The 1234 passed here comes back as CcmSize below.
            _cache.AddModel("uuid-1", "Town", _dir, "model.ccm", "model.ccf", "0123", "http://127.0.0.1/town/model.ccf", 1234, false);

            var model = _cache.GetModel("uuid-1", false);
            Assert.NotNull(model);
            Assert.Equal("Town", model.ModelName);
            Assert.Equal(1234, model.CcmSize);
            Assert.Equal("uuid-1", _cache.GetModelByUrl("http://127.0.0.1/town/model.ccf").Uuid);
            // The model was added with a final false, and asking with true for the same uuid gives
            // null.
            Assert.Null(_cache.GetModel("uuid-1", true));

            _cache.RemoveModel("uuid-1");
            Assert.Null(_cache.GetModel("uuid-1", false));
        }

        [Fact]
        public void EvictionKeepsAModelThatStillHasFiles()
        {
            var urls = new Dictionary<string, ModelUrl>();
            // Kept so the finally block can restore the thresholds even when an assert fails.
            long lLow = CacheSettings.GetInstance().CacheThresholdLow, lHigh = CacheSettings.GetInstance().CacheThresholdHigh;
            _cache.AddModel("uuid-a", "Old town", Path.Combine(_dir, "a") + Path.DirectorySeparatorChar, "model.ccm", "model.ccf", "0123", "http://127.0.0.1/a/model.ccf", 0, false);
            _cache.AddModel("uuid-b", "New town", Path.Combine(_dir, "b") + Path.DirectorySeparatorChar, "model.ccm", "model.ccf", "4567", "http://127.0.0.1/b/model.ccf", 0, false);
            // Two 100-byte files for uuid-a make the usage 200 before the thresholds are lowered.
            _cache.AddFile("1_1.ccg", "uuid-a", urls, "h1", 100, 100, 1, 1, StreamingManager.CCFFileType.CCG, false);
            _cache.AddFile("1_2.ccg", "uuid-a", urls, "h2", 100, 100, 1, 2, StreamingManager.CCFFileType.CCG, false);
            try
            {
                // usage 210 passes the high mark 200; removing the oldest file brings it to 110
                _cache.SetThresholds(150, 200);
                _cache.AddFile("1_1.ccg", "uuid-b", urls, "h3", 10, 10, 1, 1, StreamingManager.CCFFileType.CCG, false);

                // 110 is below the low mark 150, so eviction stops after 1_1.ccg and uuid-a still
                // has 1_2.ccg.
                Assert.NotNull(_cache.GetModel("uuid-a", false));
                Assert.NotNull(_cache.GetFile("1_2.ccg", "uuid-a", false));
            }
            finally
            {
                _cache.SetThresholds(lLow, lHigh);
            }
        }
    }
}
