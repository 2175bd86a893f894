/* Stand-in for the native SkpExporter.dll, which writes lines into the SketchUp host's closed model
 * format. That format cannot be written here: TestAvailability reports that the host application is
 * missing (-4), so SkpExporter.ExportPolylines reports that it cannot write the file. The line calls
 * keep nothing and write nothing. Built into bin/ as libSkpExporter.so (see MelnoNo.DesktopViewer.csproj). */
int TestAvailability(void)
{
    return -4;
}

int LineNew(const char *strName)
{
    return -4;
}

int LineAddPoint(double dX, double dY, double dZ)
{
    return -4;
}

int LineSaveFile(const char *strFilename)
{
    return -4;
}

int LineCleanUp(void)
{
    return 0;
}
