using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Reflection.Emit;


namespace MelnoNo.BasicRuntime.PointCloud
{
	/// <summary>
	/// Natural uses the stored point colour, while Height colours points by their elevation.
	/// </summary>
	public enum PointcloudRenderMode
	{
		Natural	= 0,
		Height	= 1,
		// the name that the desktop viewer's point cloud options use (p002)
		HeightCodedGaussAlpha = Height
	}
}
