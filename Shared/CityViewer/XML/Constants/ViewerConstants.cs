using System.Drawing;

namespace CityViewer.XML.Constants
{
    /// <summary>
    /// Colours the viewer's tools use for highlighted objects and lists.
    /// </summary>
    public static class ViewerConstants
    {
        /// <summary>Colour of the active (selected) object's box.</summary>
        public static readonly Color BoundingBoxActiveColor = Color.FromArgb(255, 255, 128, 0);

        /// <summary>Colour of the other found objects' boxes.</summary>
        public static readonly Color BoundingBoxInactiveColor = Color.FromArgb(255, 0, 128, 255);
    }
}
