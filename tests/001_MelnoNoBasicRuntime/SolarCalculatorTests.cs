using System;
using MelnoNo.BasicRuntime.Utils;
using Xunit;

namespace Tests.MelnoNoBasicRuntime
{
    // The shadow simulation's sun: elevation at the sample model (UTM 32N 350000/5600000 =
    // 50.5327° N, 6.8834° E) on 2026-03-05 13:00 CET (12:00 UTC, no daylight saving), against the
    // NOAA solar calculator formulas worked out by hand: 33.45° including refraction.
    public class SolarCalculatorTests
    {
        [Fact]
        public void SunElevationAgreesWithNoaa()
        {
            double theta, phi;
            SolarCalculator.GetSolarAngles(new DateTime(2026, 3, 5, 13, 0, 0), 50.5327, 6.8834, out theta, out phi);
            Assert.InRange(phi * 180 / Math.PI, 33.45 - 0.5, 33.45 + 0.5);
        }
    }
}
