/*
 * Writes a SpatiaLite database with one point table, opens the small model and asks its feature
 * service for two layers, one on that table and one on a table that does not exist. The service
 * reports each outcome through an event, which the test turns into semaphore releases before
 * checking the layer count, index and kept attribute names.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using CityViewer.XML.Tools;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.DesktopRuntime.Services.Feature;
using Shared.Classes;
using Shared.XML.CompactCityFeature;
using Xunit;

namespace Tests.DesktopRuntime
{
    /// <summary>
    /// A vector data layer read from a SpatiaLite database into the opened small model.
    /// </summary>
    public class FeatureServiceTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance, since xUnit builds one per test and calls Dispose
        /// after it; IO failures while deleting are ignored.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "p003-features-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try
            {
                Directory.Delete(_dir, true);
            }
            catch (IOException)
            {
            }
        }

        private string WriteDatabase()
        {
            Directory.CreateDirectory(_dir);
            string path = Path.Combine(_dir, "pois.sqlite");
            using (SQLiteConnection con = SpatialiteUtils.CreateConnection("Data Source=" + path))
            using (SQLiteCommand cmd = con.CreateCommand())
            {
                // Spatial metadata is initialized before AddGeometryColumn registers the point
                // column; the single row is the fountain at (4, 6) with SRID -1.
                foreach (string sql in new[]
                {
                    "SELECT InitSpatialMetadata(1);",
                    "CREATE TABLE pois (PK_UID INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT);",
                    "SELECT AddGeometryColumn('pois', 'geom', -1, 'POINT', 'XY');",
                    "INSERT INTO pois (name, geom) VALUES ('fountain', GeomFromText('POINT(4 6)', -1));",
                })
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
            return path;
        }

        [Fact]
        public void SpatialiteTableBecomesALayerAndAMissingTableFails()
        {
            string db = WriteDatabase();
            // the desktop viewer starts SpatiaLite for every connection once at its start
            Spatialite.Init(0);
            try
            {
                OpenedDesktopModel.Run(_dir, new ModelPermission[0], runtime =>
                {
                    FeatureService svc = runtime.ServiceManager.TryActivateService<FeatureService>();
                    var created = new List<Triple<string, string, int>>();
                    var failed = new List<string>();
                    // Starts at zero; each created or failed event releases it once, so two
                    // successful waits mean both requests were answered.
                    var done = new SemaphoreSlim(0);
                    svc.FeatureLayerCreated += (name, source, index) => { created.Add(new Triple<string, string, int>(name, source, index)); done.Release(); };
                    svc.FeatureLayerCreationFailed += (name, source) => { failed.Add(name); done.Release(); };
                    var attributes = new List<Pair<string, int>> { new Pair<string, int>("PK_UID", 1), new Pair<string, int>("name", 3) };

                    svc.CreateFeatureLayerAsync("pois", db, attributes, "name", "height", null, null, null, null, FEATURE_SOURCE_TYPE.DATABASE, string.Empty, false);
                    // The database has no roads table, so this request is expected to fail.
                    svc.CreateFeatureLayerAsync("roads", db, attributes, "name", null, null, null, null, null, FEATURE_SOURCE_TYPE.DATABASE, string.Empty, false);
                    // The && short-circuits, so a first timeout skips the second wait and fails at
                    // once.
                    Assert.True(done.Wait(20000) && done.Wait(20000));

                    Assert.Equal("pois", Assert.Single(created).value1);
                    Assert.Equal(0, created[0].value3);
                    Assert.Equal(new[] { "roads" }, failed);
                    // The failed request adds no layer, so pois stays the only one, at index 0.
                    Assert.Equal(1, svc.GetFeatureLayerCount());
                    Assert.Equal(0, svc.GetLayerIndex("pois"));
                    // attributes are kept only when the table has such a column
                    Assert.Equal("name", svc.GetFeatureLayerLabelAttributeName(0));
                    Assert.Null(svc.GetFeatureLayerHeightAttributeName(0));
                });
            }
            finally
            {
                // Runs even when the model fails to load or an assertion throws.
                Spatialite.Cleanup();
            }
        }
    }
}
