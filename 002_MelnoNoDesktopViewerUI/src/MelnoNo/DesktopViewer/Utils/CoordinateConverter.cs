/*
 * Converts 2D points between a map projection and a model projection, both given as EPSG codes,
 * using DotSpatial reprojection. When the map is Web Mercator (3857) and the model is 31466 or
 * 31467, fixed offsets are added after map-to-model and subtracted before model-to-map, so the two
 * directions stay inverse.
 */
#region Using

using DotSpatial.Projections;

#endregion

namespace MelnoNo.DesktopViewer.Utils
{
	#region Classes

	internal class CoordinateConverter
	{
		#region Variables

		private readonly ProjectionInfo _piModel;
		private readonly ProjectionInfo _piMap;

		private readonly bool _bUseOffsetHack;
		private readonly int _iModelSrid;

		#endregion

		#region Properties

		/// <summary>
		/// This is the x offset, which is 0 unless the offset case applies. With model 31466, a
		/// reprojected x of 1000 becomes 1050, and y gains 145.
		/// </summary>
		private int HackX
		{
			get
			{
				if (_bUseOffsetHack)
				{
					switch (_iModelSrid)
					{
						case 31466:
							return 50;
						case 31467:
							return 70;
					}
				}
				return 0;
			}
		}

		private int HackY
		{
			get
			{
				if (_bUseOffsetHack)
				{
					switch (_iModelSrid)
					{
						case 31466:
							return 145;
						case 31467:
							return 117;
					}
				}
				return 0;
			}
		}

		#endregion

		#region Constructors and Destructors

		public CoordinateConverter(int iMapSrid, int iModelSrid)
		{
			if (iMapSrid == 3857)
			{
				_piMap = KnownCoordinateSystems.Projected.World.WebMercator;
			}
			else
			{
				_piMap = ProjectionInfo.FromEpsgCode(iMapSrid);
			}
			_iModelSrid = iModelSrid;
			_bUseOffsetHack = iMapSrid == 3857 && (iModelSrid == 31466 || iModelSrid == 31467);

			//create model information
			_piModel = ProjectionInfo.FromEpsgCode(iModelSrid);
		}

		#endregion

		#region Methods

		public double[] TransformToModel(double dX, double dY)
		{
			double[] pt = new[] {dX, dY};
			Reproject.ReprojectPoints(pt, null, _piMap, _piModel, 0, 1);

			if (_bUseOffsetHack)
			{
				//apply hack
				return new[] {pt[0] + HackX, pt[1] + HackY};
			}
			return pt;
		}

		public double[] TransformToMap(double dX, double dY, double dZ)
		{
			// The z value is passed to the reprojection but not returned; the result holds only x
			// and y.
			double[] pt = _bUseOffsetHack ? new[] {dX - HackX, dY - HackY} : new[] {dX, dY};
			double[] z = new[] {dZ};
			Reproject.ReprojectPoints(pt, z, _piModel, _piMap, 0, 1);
			return pt;
		}

		#endregion
	}

	#endregion
}
