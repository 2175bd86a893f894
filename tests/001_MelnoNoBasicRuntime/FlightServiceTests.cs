using System;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.BasicRuntime.Utils;
using Shared.Classes;
using SlimMath;
using Tests.MelnoNoBasicRuntime.Model;
using Xunit;
using Runtime = MelnoNo.BasicRuntime.BasicRuntime;

namespace Tests.MelnoNoBasicRuntime
{
    /// <summary>
    /// Navigation: the flight service brings the camera of the opened model to a place, at once
    /// or as a flight that ends there and reports its end.
    /// </summary>
    public class FlightServiceTests : ModelFolderTest
    {
        [Fact]
        public void JumpAndFlightEndAtTheDestination()
        {
            var jumpTo = new Location(new Vector3(5, 30, 5));
            var flyTo = new Location(new Vector3(50, 40, 60));
            var direction = Vector3.Normalize(new Vector3(0, -1, 1));
            Location afterJump = null;
            bool bStopped = false;
            FlightService flight = null;
            Exception failure;
            Runtime runtime = OpenedModel.Open(SmallModelWriter.Write(_dir), r =>
            {
                if (flight == null)
                {
                    flight = r.Model.ServiceManager.TryActivateService<FlightService>();
                    flight.NavigateTo(jumpTo, direction, true);
                    afterJump = r.Camera.Position;
                    flight.NavigateTo(flyTo, direction, false, () => bStopped = true, 0.3f);
                }
                return bStopped;
            }, out failure);
            try
            {
                Assert.Null(failure);
                Assert.True(bStopped);
                Assert.Equal(RouteManager.RouteStatus.Deactive, flight.Status);
                AssertNear(jumpTo.Model, afterJump.Model);
                AssertNear(flyTo.Model, runtime.Camera.Position.Model);
                AssertNear(direction, runtime.Camera.Direction);
            }
            finally
            {
                if (runtime != null)
                    runtime.Dispose();
            }
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).Length < 1e-3f, "expected " + expected + ", got " + actual);
        }
    }
}
