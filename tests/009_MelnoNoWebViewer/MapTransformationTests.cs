/*
 * Checks that CoordinateTransformationWrapper.FromSrid builds transforms from UTM zone 32N (SRIDs
 * 32632 and 25832) to Web Mercator (3857) and to longitude/latitude (4326), comparing one point's
 * result with expected values to the given number of decimals.
 */
using MelnoNo.WebViewer.Utils;
using Xunit;

namespace Tests.MelnoNoWebViewer
{
    /// <summary>The map tool's transformation of model layers from the model's UTM system to the map's.</summary>
    public class MapTransformationTests
    {
        [Fact]
        public void UtmModelPointsTransformToWebMercatorAndLongitudeLatitude()
        {
            double[] mercator = CoordinateTransformationWrapper.FromSrid(32632, 3857).MathTransform.Transform(new[] { 350100.0, 5600000.0 });
            Assert.Equal(766415.67, mercator[0], 1);
            Assert.Equal(6539049.63, mercator[1], 1);

            double[] lonLat = CoordinateTransformationWrapper.FromSrid(25832, 4326).MathTransform.Transform(new[] { 350100.0, 5600000.0 });
            Assert.Equal(6.884829, lonLat[0], 5);
            Assert.Equal(50.532719, lonLat[1], 5);
        }
    }
}
