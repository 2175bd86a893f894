namespace MelnoNo.BasicRuntime.Overlays
{
	/// <summary>
	/// Values are explicit and may be stored, so existing numbers must not be renumbered.
	/// </summary>
	public enum OverlayPrototypeType
	{
		Default		= 0,
		Complex		= 1,
		Cylinder	= 2,
		Sphere		= 3,
		Circle		= 4,
		Point		= 5,
		Line		= 6,
		Polygon		= 7,
		// the names that the desktop runtime's feature layers use
		SPHERE		= Sphere,
		CIRCLE		= Circle
	}
}
