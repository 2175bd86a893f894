// Stand-in for VIBlend.Utilities.VIBLEND_THEME (not served): the theme names; the stand-in controls draw
// with the system look whatever the theme.
namespace VIBlend.Utilities
{
    public enum VIBLEND_THEME
    {
        OFFICEBLUE,
        OFFICESILVER,
        OFFICEBLACK,
        VISTABLUE,
        OFFICE2010BLUE,
        OFFICE2010SILVER,
        OFFICE2010BLACK,
        METROBLUE,
        OFFICE2013
    }
}
