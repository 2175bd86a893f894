// Stand-in for netDxf.Header.DxfVersion (not served). The stand-in writes every version in the plain
// AC1009 group-code layout that all DXF readers take; see ../Vector3.cs.
namespace netDxf.Header
{
    public enum DxfVersion
    {
        Unknown,
        AutoCad12,
        AutoCad2000,
        AutoCad2004,
        AutoCad2007,
        AutoCad2010,
        AutoCad2013
    }
}
