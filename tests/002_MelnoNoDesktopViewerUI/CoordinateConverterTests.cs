using DotSpatial.Projections;
using MelnoNo.DesktopViewer.Utils;
using Xunit;

namespace Tests.DesktopViewer
{
    /// <summary>The map tool's conversion between the map (Web Mercator) and the model's system.</summary>
    public class CoordinateConverterTests
    {
        [Fact]
        public void ModelPointsGoToTheMapAndBackWithTheGaussKruegerOffset()
        {
            var converter = new CoordinateConverter(3857, 31467);
            double[] map = converter.TransformToMap(3500000, 5400000, 0);
            double[] model = converter.TransformToModel(map[0], map[1]);
            // within 5 cm: the DHDN datum shift (7 parameters) is not exactly invertible
            Assert.Equal(3500000, model[0], 1);
            Assert.Equal(5400000, model[1], 1);

            // Zone 3 is shifted by (70, 117) model units against the plain reprojection.
            double[] plain = { map[0], map[1] };
            Reproject.ReprojectPoints(plain, null, KnownCoordinateSystems.Projected.World.WebMercator, ProjectionInfo.FromEpsgCode(31467), 0, 1);
            Assert.Equal(plain[0] + 70, model[0], 2);
            Assert.Equal(plain[1] + 117, model[1], 2);

            // Other systems get no offset.
            var utm = new CoordinateConverter(3857, 32632);
            double[] back = utm.TransformToModel(utm.TransformToMap(500000, 5300000, 0)[0], utm.TransformToMap(500000, 5300000, 0)[1]);
            Assert.Equal(500000, back[0], 2);
        }
    }
}
