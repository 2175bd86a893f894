/* Stand-in for the native SkpReader_C.dll, which wraps the SketchUp host's closed model format.
 * That format cannot be read here: Read and GetGeoReference report failure (0), so
 * SketchUpReader reports that it cannot read the file. Built into bin/ as libSkpReader_C.so. */
int Read(const char *strFile, const char *strTempPath, const char *strSkpLibraryPath, const char *strBinPath, int bReadLines)
{
    return 0;
}

void CleanUp(void)
{
}

int GetGeoReference(const char *strFilename, const char *strLibraryPath, char *sbOffset)
{
    return 0;
}
