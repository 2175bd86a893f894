using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared;
using Shared.Classes;
using Shared.CCF3;
using MelnoNo.BasicRuntime.Overlays;
using SlimMath;
using Vector3 = Microsoft.Xna.Framework.Vector3;

#pragma warning disable 1591

namespace MelnoNo.BasicRuntime.Pointcloud
{
	/// <summary>
	/// Values are explicit because they describe the layout of stored vertex fields. Obsolete
	/// entries keep their numbers so old data can still be read.
	/// </summary>
	public enum VertexFieldType
	{
		BGRA				= 0,
		[Obsolete]
		BGR					= 1,
		Intensity_scaled		= 2,
		Intensity_unscaled4	= 3,
		[Obsolete]
		Timestamp24			= 4,
		TimestampSingle		= 5,
		// position only, read by the point cloud manager as the stock position-and-colour layout
		XYZ					= 6
	}

	/// <summary>
	/// Unknown is the first member and therefore the default value, 0.
	/// </summary>
	public enum ColorMode
	{
		Unknown,
		Flat,
		Intensity,
		Natural

	}
}
#pragma warning restore 1591
