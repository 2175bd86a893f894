/*
 * Marker type: StaticOverlays leaves out any prototype whose Tag is an instance of this class.
 */
namespace MelnoNo.BasicRuntime.Services
{
	internal class OverlayPrototypePoiServiceTag
	{
		public bool IsPoiPrototype;
	}
}
