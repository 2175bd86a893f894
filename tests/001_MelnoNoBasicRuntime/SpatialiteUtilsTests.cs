/*
 * Checks that SpatialiteUtils.CreateConnection opens a SQLite file that has the SpatiaLite
 * functions by default and lacks them when false is passed. Each test uses a new file name in the
 * temporary folder, and Dispose removes the file.
 */
using System;
using System.IO;
using MelnoNo.BasicRuntime.Utils;
using Xunit;

namespace Tests.MelnoNoBasicRuntime
{
    /// <summary>
    /// Vector data sources are SpatiaLite databases: a connection from SpatialiteUtils has the
    /// spatial functions loaded, one that asks for no SpatiaLite has not.
    /// </summary>
    public class SpatialiteUtilsTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "p001-spatialite-" + Guid.NewGuid().ToString("N") + ".sqlite");

        public void Dispose()
        {
            // File.Delete does not throw when the file was never created.
            File.Delete(_file);
        }

        [Fact]
        public void ConnectionComputesWithSpatialFunctions()
        {
            using (var conn = SpatialiteUtils.CreateConnection("Data Source=" + _file))
            using (var cmd = conn.CreateCommand())
            {
                // The 4 by 3 rectangle has an area of 12.
                cmd.CommandText = "SELECT ST_Area(GeomFromText('POLYGON((0 0, 4 0, 4 3, 0 3, 0 0))'))";
                Assert.Equal(12.0, Convert.ToDouble(cmd.ExecuteScalar()), 6);
            }
        }

        [Fact]
        public void ConnectionWithoutSpatialiteLacksSpatialFunctions()
        {
            using (var conn = SpatialiteUtils.CreateConnection("Data Source=" + _file, false))
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT ST_Area(GeomFromText('POINT(0 0)'))";
                // ThrowsAny accepts any exception type for the unknown SQL function.
                Assert.ThrowsAny<Exception>(() => cmd.ExecuteScalar());
            }
        }
    }
}
