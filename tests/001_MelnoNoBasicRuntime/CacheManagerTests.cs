using System;
using System.IO;
using MelnoNo.BasicRuntime.Cache;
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
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "p001-cache-" + Guid.NewGuid().ToString("N"));
        private readonly CacheManager _cache;
        private readonly string _strCachePathBefore = CacheSettings.GetInstance().CurrentCachePath;

        public CacheManagerTests()
        {
            Directory.CreateDirectory(_dir);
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
            _cache.AddModel("uuid-1", "Town", _dir, "model.ccm", "model.ccf", "0123", "http://127.0.0.1/town/model.ccf", 1234, false);

            var model = _cache.GetModel("uuid-1", false);
            Assert.NotNull(model);
            Assert.Equal("Town", model.ModelName);
            Assert.Equal(1234, model.CcmSize);
            Assert.Equal("uuid-1", _cache.GetModelByUrl("http://127.0.0.1/town/model.ccf").Uuid);
            Assert.Null(_cache.GetModel("uuid-1", true));

            _cache.RemoveModel("uuid-1");
            Assert.Null(_cache.GetModel("uuid-1", false));
        }
    }
}
