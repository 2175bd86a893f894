using System;
using Vector3 = SlimMath.Vector3;

namespace MelnoNo.BasicRuntime.Utils
{
    /// <summary>
    /// Approximates sun angles from date, time and geographic position; results are in radians.
    /// </summary>
    internal static class SolarCalculator
    {
        private static double DgrToRad(double dDgr)
        {
            // The 180.0f literal is widened to double, so the result is a normal double
            // conversion.
            return dDgr * Math.PI / 180.0f;
        }
        
        private static double RadToDgr(double dRad)
        {
            return dRad * 180f / Math.PI;
        }

        /// <summary>
        /// Calculates the position of the sun for the given time and geographic position
        /// </summary>
        /// <param name="dtNow"></param>
        /// <param name="lat"></param>
        /// <param name="lon"></param>
        /// <param name="dTheta"></param>
        /// <param name="dPhi"></param>
        internal static void GetSolarAngles(DateTime dtNow, double lat, double lon, out double dTheta, out double dPhi)
        {            
            double pi = 2 * Math.PI;
            double year,modyear,hour,d,lc1,mt1,l;
            double ob;
            double ra, rob;
            double st1, lap;
            double rd, rlat;
            double ddec, rdCorrected;

            // Hour offset taken off local time: 2 during daylight saving, otherwise 1, which
            // assumes a UTC+1 zone.
            int DST = dtNow.IsDaylightSavingTime() ? 2 : 1;
            year = dtNow.Year - 1980;
            modyear = Math.Truncate(year / 4);
            hour = dtNow.Hour + (1.0f * (dtNow.Minute + dtNow.Second / 60.0f)) / 60 - DST; // Uhrzeit abzgl. Sommerzeit
            // Days since 1980 counting leap years: the year count plus one day per full 4-year
            // cycle (Delphi's year div 4), plus the day of the year.
            d = ((year * 365) + modyear + dtNow.DayOfYear - 1 + (hour / 24));  // Ganzes Jahr und Zeit nach schnaltjaaren, in tagen                        
            if ((year == (modyear * 4)))
                d = d - 1;
            if ((year < 0 && year != (modyear * 4)))
                d = d - 1; //modulo does not work like in delphi for negative numbers
            lc1 = DgrToRad(360.0f * d / 365.25);
            mt1 = -0.031271 - 0.000000453963 * d + lc1;
            l = 4.900968 + 0.000000367474 * d + (0.033434 - 0.0000000023 * d) * Math.Sin(mt1) + 0.000349 * Math.Sin(2 * mt1) + lc1;
            ob = 0.40914 - 0.0000000062149 * d;

            ra = Math.Atan2(Math.Sin(l) * Math.Cos(ob), Math.Cos(l));

            // Right ascension is brought into 0 to 2π; note that pi here holds 2π.
            if (ra < 0)
                ra = ra + pi;
            rob = Math.Asin(Math.Sin(l) * Math.Sin(ob));

            st1 = 1.759335 + (pi * ((d / 365.25) - year)) + 0.0000003694 * d;
            if (st1 > pi)
                st1 = st1 - pi; //Normalization
            st1 = st1 + DgrToRad(((hour * 15) + lon));
            if (st1 > pi)
                st1 = st1 - pi; //Normalization
            lap = ra - st1;
            
            rlat = DgrToRad(lat);
            
            double cosz = Math.Sin(rlat) * Math.Sin(rob) +
                Math.Cos(rlat) * Math.Cos(rob) * Math.Cos(lap);

            // Clamped to [-1, 1] so that Asin does not return NaN because of rounding.
            if (cosz > 1)
                cosz = 1;
            if (cosz < -1)
                cosz = -1;

            rd = RadToDgr(Math.Asin(cosz));
            // Refraction correction added to the elevation angle in degrees.
            ddec = 3.51561 * (0.1594 + 0.0196 * rd + 0.00002 * rd * rd) / (1 + 0.505 * rd + 0.0845 * rd * rd);
            rdCorrected = rd + ddec;

            double sina = Math.Cos(rob) * Math.Sin(lap) / Math.Cos(DgrToRad(rd));
            if (sina > 1)
                sina = 1;
            if (sina < -1)
                sina = -1;

            double sat = RadToDgr(Math.Asin(sina));
            // Chooses the half of the sky for the azimuth, since Asin alone only covers -90 to 90
            // degrees.
            if (Math.Sin(DgrToRad(rdCorrected)) <= Math.Sin(rob) / Math.Sin(rlat))
            {
                if (sat < 0)
                    sat = sat + 360;
                sat = 180 - sat;
            }         

            // Values are converted through float, so the output has single precision.
            dTheta = Convert.ToSingle(DgrToRad(180 - sat));
            dPhi = Convert.ToSingle(DgrToRad(rdCorrected));
        }
    }
}
