// Stand-in for the SpatiaLite start/stop calls of the System.Data.SQLite build that the project used.
// That build made SpatiaLite's functions available to every connection once Init was called (the
// feature layers open their connections without loading it themselves). Here Debian's
// mod_spatialite is loaded by SQLiteConnection.Open into each connection opened between Init and
// Cleanup; other callers load it with "SELECT load_extension('mod_spatialite')".
namespace System.Data.SQLite
{
    public static class Spatialite
    {
        internal static bool Initialized { get; private set; }

        public static void Init(int verbose) { Initialized = true; }

        public static void Cleanup() { Initialized = false; }
    }
}
