/*
 * Creates the program's nested CityViewer host through reflection and hands each argument list to
 * its private ProcessCommandlineArgs. The results are then read from its private fields by name.
 * Several tests call Process more than once on the same host, and one checks that a later call
 * starts from a cleared state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Shared.Classes;
using Xunit;

namespace Tests.DesktopViewer
{
    /// <summary>
    /// The command line as the program's single-instance host reads it (Program.CityViewer's
    /// ProcessCommandlineArgs): model path or URL, cityviewer: URIs, pos/target/dir, jumptoID,
    /// highlightID and the -switches.
    /// </summary>
    public class CommandLineTests
    {
        private readonly object _host;

        public CommandLineTests()
        {
            // The "+" is the reflection syntax for a nested type, and true makes a missing type
            // throw.
            var type = typeof(MelnoNo.DesktopViewer.UI.General.CityViewerForm).Assembly.GetType("MelnoNo.DesktopViewer.Program+CityViewer", true);
            // true allows a non-public parameterless constructor.
            _host = Activator.CreateInstance(type, true);
        }

        private void Process(params string[] args)
        {
            Ui.Call(_host, "ProcessCommandlineArgs", new ReadOnlyCollection<string>(args));
        }

        private string Model { get { return Ui.Get<string>(_host, "_strModel"); } }
        private Location Start { get { return Ui.Get<Location>(_host, "_locStart"); } }
        private Location Target { get { return Ui.Get<Location>(_host, "_locStartLookAtTarget"); } }

        private static void AssertGeo(Location loc, decimal x, decimal y, decimal z)
        {
            Assert.NotNull(loc);
            // Comparing as one array checks all three axes in a single assertion; decimal keeps
            // 10.5 exact.
            Assert.Equal(new[] { x, y, z }, new[] { loc.Geo.X, loc.Geo.Y, loc.Geo.Z });
        }

        [Fact]
        public void PathSplitAtBlanksIsJoinedAndPositionAndTargetAreRead()
        {
            // The two arguments are joined by a blank, and the query after "?" is taken off the
            // model path.
            Process("/data/city", "model.cco?pos=10.5,20,30&target=11,21,31");

            Assert.Equal("/data/city model.cco", Model);
            AssertGeo(Start, 10.5m, 20m, 30m);
            AssertGeo(Target, 11m, 21m, 31m);
        }

        [Fact]
        public void CityViewerUriOpensTheWebModelWithDirectionAndIds()
        {
            Process("cityviewer:www.example.com/models/town.cco?jumptoID=obj%2042&highlightID=h1&pos=100,200");

            Assert.Equal("http://www.example.com/models/town.cco", Model);
            // Two coordinates put the camera 50 below zero; dir is not given, so no target.
            AssertGeo(Start, 100m, 200m, -50m);
            Assert.Null(Target);
            Assert.Equal("obj 42", Ui.Get<string>(_host, "_strJumptoId"));
            Assert.Equal("h1", Ui.Get<string>(_host, "_strHighlightId"));

            Process("cityviewer:http://host/m.cco?pos=1,2,3&dir=1,0,-1");
            Assert.Equal("http://host/m.cco", Model);
            // pos 1,2,3 plus dir 1,0,-1 gives the target 2,2,2.
            AssertGeo(Target, 2m, 2m, 2m);
        }

        [Fact]
        public void SwitchesAreKeptLowercaseWithoutTheDash()
        {
            Process("-Debug", "/m.cco", "-MemoryMapping");

            var switches = Ui.Get<Dictionary<string, bool>>(_host, "_dicArgs");
            Assert.True(switches.ContainsKey("debug"));
            Assert.True(switches.ContainsKey("memorymapping"));
            // Trim allows for a blank left over from joining the arguments around the switches.
            Assert.Equal("/m.cco", Model.Trim());
        }

        [Fact]
        public void ASwitchBeforeTheModelAddsNoBlank()
        {
            Process("-Debug", "cityviewer:http://host/m.cco");
            Assert.Equal("http://host/m.cco", Model);
        }

        [Fact]
        public void EachLaunchStartsFromNothingAndOtherSchemesAreRefused()
        {
            Process("/a.cco?pos=1,2,3&highlightID=x");
            Assert.NotNull(Start);

            Process("/b.cco");
            Assert.Equal("/b.cco", Model);
            Assert.Null(Start);
            Assert.Null(Ui.Get<string>(_host, "_strHighlightId"));

            // Only file paths, http addresses and cityviewer: URIs give a model, so the model
            // stays null.
            Process("ftp://host/c.cco");
            Assert.Null(Model);
        }
    }
}
