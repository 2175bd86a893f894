/*
 * Holds the arguments of one indexed draw call for the panorama sphere. The primitive type
 * (triangle list) and the base vertex (zero) are constants, and the index and vertex ranges change
 * per call.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using SlimMath;
using Shared.Classes;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace MelnoNo.BasicRuntime.Panorama
{
	public struct PanoramaSphereDrawIndexedPrimitivesParam
	{
		public const PrimitiveType	TypePrimitive		= PrimitiveType.TriangleList;
		public const int			BaseVertex			= 0;
		
		public int	iMinVertexIndex;
		public int	iNumVertices;
		public int	iStartIndex;
		public int	iPrimitiveCount;
	}
}
