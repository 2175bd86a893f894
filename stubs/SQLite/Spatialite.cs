// Stand-in for the SpatiaLite start/stop calls of the System.Data.SQLite build that the project used.
// Debian's mod_spatialite needs no process-wide start: each connection loads it with
// "SELECT load_extension('mod_spatialite')" (SQLiteConnection.Open allows extension loading),
// so Init and Cleanup have nothing to do here.
namespace System.Data.SQLite
{
    public static class Spatialite
    {
        public static void Init(int verbose) { }

        public static void Cleanup() { }
    }
}
