/*
 * Holds three integer indices and an integer material value.
 */
namespace MelnoNo.DesktopRuntime.Overlays.Import
{
	internal class ReaderFace
	{
		internal int Index1;
		internal int Index2;
		internal int Index3;
		internal int Material;
	}
}
