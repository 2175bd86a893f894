using System;
using System.Collections.Generic;
using System.IO;
using CityViewer.XML.Projects;
using CityViewer.XML.Settings;
using CityViewer.XML.Tools;
using Shared.Classes;
using Xunit;

namespace Tests.SharedClasses
{
    public class LocationTests
    {
        [Fact]
        public void ModelCoordinatesFollowTheOriginAndUpAxis()
        {
            CoordinateSystemAxis oldAxis = Location.UpAxis;
            GeoVector3 oldOrigin = Location.Transformation;
            try
            {
                Location.SetTransformation(25832, new GeoVector3(1000m, 2000m, 100m));

                Location.UpAxis = CoordinateSystemAxis.PositiveZ;
                Location z = new Location(1003m, 2004m, 105m);
                Assert.Equal(new SlimMath.Vector3(3, 4, 5), z.Model);

                // Y up: geo offset (3, 4, 5) is model (-3, 5, 4), and back again.
                Location.UpAxis = CoordinateSystemAxis.PositiveY;
                Location y = new Location(1003m, 2004m, 105m);
                Assert.Equal(new SlimMath.Vector3(-3, 5, 4), y.Model);
                Assert.Equal(new GeoVector3(1003m, 2004m, 105m), new Location(y.Model).Geo);

                y.ModelY = 15;
                Assert.Equal(115m, y.Geo.Z);
                Assert.Equal(new GeoVector3(0m, 0m, 10m), (GeoVector3)(y - z.Geo));
            }
            finally
            {
                Location.UpAxis = oldAxis;
                Location.SetTransformation(-1, oldOrigin);
            }
        }

        [Theory]
        [InlineData(356560.927, 5645288.460, 50.941357, 6.958307)]
        [InlineData(32356560.927, 5645288.460, 50.941357, 6.958307)]
        public void UtmTurnsIntoLatitudeAndLongitude(double easting, double northing, double lat, double lon)
        {
            GeoTransformation.LbPos pos = GeoTransformation.UtmToLbwGs84(easting, northing);

            Assert.Equal(lat, pos.Lat, 5);
            Assert.Equal(lon, pos.Lon, 5);
            Assert.True(pos.IsValid);
        }
    }

    public class NumberTextTests
    {
        [Theory]
        [InlineData("148614.800,543036.600,-100", true, new[] { 148614.8, 543036.6, -100 })]
        [InlineData("10,20&target=1,2,3", true, new[] { 10.0, 20 })]
        [InlineData("D:/tours/Tour12/pic", true, new[] { 12.0 })]
        [InlineData("Street 12", false, new double[0])]
        public void DecimalsAreReadFromTheNumberListOfATextOnly(string text, bool bSkipLeadingText, double[] expected)
        {
            decimal[] values;
            Tools.GetDecimals(text, out values, bSkipLeadingText);

            Assert.Equal(Array.ConvertAll(expected, d => (decimal)d), values);
        }
    }

    public class GenericTupleTests
    {
        [Fact]
        public void PairsAreEqualByValueAndReadBackTheirText()
        {
            var dic = new Dictionary<Pair<string, int>, string> { { new Pair<string, int>("a", 1), "x" } };
            Assert.True(dic.ContainsKey(new Pair<string, int>("a", 1)));
            Assert.False(dic.ContainsKey(new Pair<string, int>("a", 2)));

            Pair<int> p = Pair<int>.TryParse(new Pair<int>(3, -7).ToString());
            Assert.Equal(new Pair<int>(3, -7), p);

            var t = new Triple<string, bool, int>("roads, main", true, 12);
            Assert.Equal(t, Triple<string, bool, int>.TryParse(t.ToString()));
            Assert.Null(Triple<string, bool, int>.TryParse("(x, notabool, 1)"));
        }

        [Fact]
        public void TaggedObjectsSortByTheirObject()
        {
            var list = new List<TaggedObject<float, string>>
            {
                new TaggedObject<float, string>(3f, "far"),
                new TaggedObject<float, string>(1f, "near"),
            };
            list.Sort(list[0]);
            Assert.Equal("near", list[0].Tag);
        }
    }

    public class KeyEventTests
    {
        [Fact]
        public void TaggedCallbacksRunOnceForTheirKeyBetweenBeginAndEnd()
        {
            var handler = new KeyEventTagHandler<int, string>();
            var calls = new List<string>();
            handler.BeginCallingCallbacks += (s, e) => calls.Add("begin " + e.Value);
            handler.EndCallingCallbacks += (s, e) => calls.Add("end " + e.Value);
            handler.RegisterCallbackWithTag(7, (s, key, tag) => calls.Add(key + ":" + tag), "a");
            handler.RegisterCallbackWithTag(7, (s, key, tag) => calls.Add(key + ":" + tag), "b");
            handler.RegisterCallbackWithTag(8, (s, key, tag) => calls.Add(key + ":" + tag), "c");

            Assert.False(handler.TryCall(this, 9, true));
            Assert.True(handler.TryCall(this, 7, true));
            Assert.False(handler.TryCall(this, 7, true));

            Assert.Equal(new[] { "begin 7", "7:a", "7:b", "end 7" }, calls);
            Assert.Equal(1, handler.Count);
        }

        [Fact]
        public void KeyedHandlersOnlyHearTheirKey()
        {
            var events = new KeyEventHandler<string, object>();
            var heard = new List<string>();
            events["Model.RenderTerrain"] += (s, key, arg) => heard.Add(key);

            Assert.True(events.TryInvoke("Model.RenderTerrain", this));
            Assert.False(events.TryInvoke("Model.RenderHouses", this));
            Assert.Equal(new[] { "Model.RenderTerrain" }, heard);
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void ProjectKeepsToolSettingsAndViewerSettingsThroughItsFile()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cvp");
            try
            {
                var measuring = new MeasuringToolSettings("Tools.MeasuringForm") { LineWidth = 4f };
                measuring.Measurements.Add(new MeasuringToolSettings.Measurement { Name = "m1", WKB = "00" });
                var selector = new LayerSelectorSettings("Tools.LayerSelectorForm")
                {
                    TreeState = new Dictionary<string, bool> { { "Model/Terrain", true } },
                };
                var project = new CityViewerProject { Filename = file, ViewerSettings = new ViewerSettings { Farplane = 1234f } };
                project.ModelContext = new StartLocation("model.ccf", 1m, 2m, 3m, 4m, 5m, 6m);
                project.Settings.Add(measuring);
                project.Settings.Add(selector);
                project.Serialize();

                CityViewerProject read = CityViewerProject.Deserialize(file);

                Assert.Equal(1234f, read.ViewerSettings.Farplane);
                Assert.Equal("1,2,3", read.ModelContext.Location);
                Assert.Equal(measuring, read.Settings[0]);
                Assert.True(((LayerSelectorSettings)read.Settings[1]).TreeState["Model/Terrain"]);

                // A changed copy is no longer equal: the tool window counts as dirty.
                ToolSettings copy = read.Settings[0].Clone();
                Assert.Equal(copy, measuring);
                ((MeasuringToolSettings)copy).LineWidth = 5f;
                Assert.NotEqual(copy, measuring);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    public class ArchiveTests
    {
        [Fact]
        public void DirectoryPacksAndUnpacksThroughTheMaskedStream()
        {
            string src = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string dst = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                Directory.CreateDirectory(Path.Combine(src, "tex"));
                File.WriteAllText(Path.Combine(src, "a.txt"), "alpha");
                File.WriteAllText(Path.Combine(src, "tex", "b.txt"), "beta");

                var archive = new MemoryStream();
                CompressionHelper.CompressDirectory(true, src, new MasqueradedZipStream(archive), null, true);
                archive.Position = 0;
                string first = CompressionHelper.Extract(new MasqueradedZipStream(archive), dst, null, true, dst);

                Assert.Equal("a.txt", first);
                Assert.Equal("beta", File.ReadAllText(Path.Combine(dst, "tex", "b.txt")));
            }
            finally
            {
                Tools.SaveDeleteDirectory(src);
                Tools.SaveDeleteDirectory(dst);
            }
        }
    }
}
