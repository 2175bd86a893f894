namespace CityViewer.XML.Types
{
    /// <summary>
    /// Where a screen element (logo, background image) is placed; r* for overlays, bg* for
    /// backgrounds.
    /// </summary>
    public enum ElementPosition
    {
        None = 0,
        rNONE = None,
        rTOP_RIGHT,
        rBOTTOM_RIGHT,
        bgTOP_LEFT,
        bgBOTTOM_LEFT,
        bgENTIRE_SCREEN,
        TopRight = rTOP_RIGHT,
        BottomRight = rBOTTOM_RIGHT,
        BottomLeft = bgBOTTOM_LEFT,
    }
}
