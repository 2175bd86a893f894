using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Domain;
using CityViewer.XML.Types;
using Shared.CCF3;
using Shared.Classes;
using Shared.Interfaces;
using SlimMath;
using ModelPermission = Shared.XML.CompactCityFeature.ModelPermission;

namespace MelnoNo.BasicRuntime.Services
{
    /// <summary>
    /// Geometric queries on the loaded model: terrain height under a place and the first object
    /// a ray hits.
    /// </summary>
    public sealed class GeometryService : FeaturedService
    {
        internal GeometryService(CityModel model) : base(ModelPermission.MEASURING, model)
        {
        }

        /// <summary>The altitude of the model's terrain at the location, or null where no loaded
        /// data gives one.</summary>
        public static float? GetTerrainHeight(CityModel model, Location location)
        {
            HeightReturnQuality quality;
            float height = model.GetLevelAboveMeanSea(location, out quality, null, null);
            return quality == HeightReturnQuality.NONE ? (float?)null : height;
        }

        /// <summary>The first building or terrain that the ray hits, or null.</summary>
        public IObjectId Collision(Location start, Vector3 direction, out float fDistance)
        {
            return Model.Collision(start, direction, new CollisionParam(true, true, false, null), out fDistance);
        }

        /// <summary>The first building that the ray hits, or null; fHeight is the geo height of the hit.</summary>
        public IObjectId CollisionBuilding(Location start, Vector3 direction, out float fHeight)
        {
            float fDistance;
            IObjectId id = Model.Collision(start, direction, new CollisionParam(true, false, false, null), out fDistance);
            fHeight = float.NaN;
            if (id != null)
                fHeight = (float)new Location(start.Model + Vector3.Normalize(direction) * fDistance).Geo.Z;
            return id;
        }
    }
}
