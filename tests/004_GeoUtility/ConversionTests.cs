/*
 * Runs the generic Conversion.Convert between geographic coordinates, UTM, MGRS, Gauss-Krüger and
 * map tiles, and compares the results with fixed reference values. Several checks convert back to
 * latitude and longitude and require the start values again. The last test covers a pair with no
 * conversion and input out of range. xUnit makes a new class instance, and with it a new
 * Conversion, for each test.
 */
using System;
using GeoUtility;
using GeoUtility.GeoSystem;
using Xunit;

namespace Tests.GeoUtility
{
    // Reference values: the MGRS example of GeographicLib's GeoConvert manual (38SMB4488); UTM and
    // MGRS of the landmarks from GeoConvert; Gauss-Krüger from PROJ's cs2cs (Bessel, DHDN towgs84
    // 598.1,73.7,418.2,0.202,0.045,-2.455,6.7); tiles from PROJ's EPSG:3857.
    public class ConversionTests
    {
        private readonly Conversion conversion = new Conversion();

        [Fact]
        public void MgrsConvertsToUtmAndGeographic()
        {
            // Zone 38, band S, 100 km square MB, and 44500 east and 88500 north inside that
            // square.
            MGRS mgrs = new MGRS(38, "S", "MB", 44500, 88500);

            UTM utm = conversion.Convert<MGRS, UTM>(mgrs);
            Geographic geo = conversion.Convert<MGRS, Geographic>(mgrs);

            // The offsets inside the square come back as the last five digits of the full easting
            // 444500 and northing 3688500.
            Assert.Equal("38S 444500 3688500", utm.ToString());
            Assert.Equal(33.33424, geo.Latitude, 5);
            Assert.Equal(44.40363, geo.Longitude, 5);
        }

        // Cologne Cathedral; Sydney Opera House (south); Bergen (zone 32V widened); Longyearbyen (33X)
        [Theory]
        [InlineData(50.941357, 6.958307, 32, "U", 356560.927, 5645288.460, "LB")]
        [InlineData(-33.856784, 151.215297, 56, "H", 334900.261, 6252290.522, "LH")]
        [InlineData(60.39, 5.32, 32, "V", 297230.220, 6700510.175, "KN")]
        [InlineData(78.2, 15.6, 33, "X", 513696.945, 8680760.053, "WG")]
        public void GeographicConvertsToUtmAndMgrsAndBack(double lat, double lon, int zone, string band, double east, double north, string digraph)
        {
            // Geographic takes the longitude first and the latitude second.
            Geographic geo = new Geographic(lon, lat);

            UTM utm = conversion.Convert<Geographic, UTM>(geo);
            MGRS mgrs = conversion.Convert<Geographic, MGRS>(geo);
            Geographic back = conversion.Convert<MGRS, Geographic>(mgrs);

            // Zone and band are compared as one string, for example 32 and "U" as "32U".
            Assert.Equal(zone + band, utm.Zone + utm.Band);
            Assert.Equal(east, utm.East, 3);
            Assert.Equal(north, utm.North, 3);
            Assert.Equal(digraph, mgrs.Digraph);
            // MGRS keeps only the position inside the 100 km square: for Cologne, 356560.927 %
            // 100000 = 56560.927 and 5645288.460 % 100000 = 45288.460.
            Assert.Equal(east % 100000, mgrs.East, 3);
            Assert.Equal(north % 100000, mgrs.North, 3);
            // The round trip through MGRS must agree to seven decimal places of a degree, so the
            // MGRS values keep their fractional metres.
            Assert.Equal(lat, back.Latitude, 7);
            Assert.Equal(lon, back.Longitude, 7);
        }

        [Fact]
        public void GeographicConvertsToGaussKruegerAndBack()
        {
            // Cologne Cathedral: strip 2 (6° E)
            GaussKrueger gk = conversion.Convert<Geographic, GaussKrueger>(new Geographic(6.958307, 50.941357));
            // Munich, Marienplatz: strip 4 (12° E)
            GaussKrueger munich = conversion.Convert<Geographic, GaussKrueger>(new Geographic(11.5755, 48.1374));
            // Both conversions start from the Cologne result, so the UTM values must match those
            // of the geographic UTM test for Cologne.
            Geographic back = conversion.Convert<GaussKrueger, Geographic>(gk);
            UTM utm = conversion.Convert<GaussKrueger, UTM>(gk);

            // The leading digit of each easting is the strip number, 2 for Cologne and 4 for
            // Munich.
            Assert.Equal(2567397.152, gk.East, 2);
            Assert.Equal(5645560.506, gk.North, 2);
            Assert.Equal(4468513.486, munich.East, 2);
            Assert.Equal(5333350.268, munich.North, 2);
            Assert.Equal(50.941357, back.Latitude, 7);
            Assert.Equal(6.958307, back.Longitude, 7);
            Assert.Equal(356560.927, utm.East, 2);
            Assert.Equal(5645288.460, utm.North, 2);
        }

        [Fact]
        public void MapServiceTileHoldsThePosition()
        {
            MapService tile = conversion.Convert<Geographic, MapService>(new Geographic(6.958307, 50.941357));
            Geographic centre = conversion.Convert<MapService, Geographic>(tile);
            Geographic quarter = conversion.Convert<MapService, Geographic>(new MapService(1, 0, 0));

            // The tile text is the level, x and y: level 23, column 4356444, row 2810487.
            Assert.Equal("23/4356444/2810487", tile.ToString());
            // Four decimals allow for the tile centre lying up to half a tile, a few metres at
            // level 23, away from the point.
            Assert.Equal(50.941357, centre.Latitude, 4);
            Assert.Equal(6.958307, centre.Longitude, 4);
            // Tile (1, 0, 0) is the north-western quarter. Its centre longitude lies midway
            // between -180 and 0, and its latitude of 66.51326 is the Mercator midpoint, not a
            // plain average of degrees.
            Assert.Equal(-90, quarter.Longitude, 9);
            Assert.Equal(66.51326, quarter.Latitude, 5);
        }

        [Fact]
        public void UnlistedPairsAndInvalidInput()
        {
            UTM utm = new UTM(32, "U", 356560.927, 5645288.460);

            // A pair with no listed conversion returns null rather than throwing, even a type to
            // itself.
            Assert.Null(conversion.Convert<UTM, UTM>(utm));
            // Latitude 85, the second argument, lies north of the range that UTM accepts.
            Assert.Throws<ArgumentOutOfRangeException>(() => conversion.Convert<Geographic, UTM>(new Geographic(10, 85)));
            // column letter A belongs to zones 1, 4, 7, ..., not to zone 38
            Assert.Throws<ArgumentException>(() => conversion.Convert<MGRS, UTM>(new MGRS(38, "S", "AB", 0, 0)));
        }
    }
}
