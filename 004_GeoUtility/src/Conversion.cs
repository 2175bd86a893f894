using System;
using GeoUtility;
using GeoUtility.GeoSystem;
using GeoUtility.GeoSystem.Helper;

namespace GeoUtility
{
    /// <summary>
    /// class to convert between geo systems
    /// </summary>
    public class Conversion
    {
        /// <summary>
        /// Holds no state, so one instance can serve any number of conversions.
        /// </summary>
        public Conversion()
        {

        }

        /// <summary>
        /// Dispatches on the exact static types S and T, so a subclass of a listed system, or S
        /// equal to T, matches no branch and the method returns default(T), which is null for these
        /// reference types.
        /// </summary>
        public T Convert<S, T>(S source) 
            where S : GeoSystem.Base.BaseSystem 
            where T : GeoSystem.Base.BaseSystem
        {
            // Each branch uses a conversion operator declared on the source or target type; the
            // cast to that concrete type picks the operator at compile time.
            if(typeof(S) == typeof(GeoSystem.UTM))
            {
                if (typeof(T) == typeof(GeoSystem.MGRS))
                {

                    // source is UTM but target is Mgrs
                    GeoSystem.UTM h_utm = source as GeoSystem.UTM;
                    // Casting through object is required because the compiler cannot convert a
                    // concrete system type straight to the open type parameter T.
                    return (T)(object)(GeoSystem.MGRS)h_utm;
                }
                else if (typeof(T) == typeof (GeoSystem.Geographic))
                {
                    // source is UTM but target is Geo
                    GeoSystem.UTM h_utm = source as GeoSystem.UTM;
                    return (T)(object)(GeoSystem.Geographic) h_utm;
                }
                else if (typeof (T) == typeof (GeoSystem.GaussKrueger))
                {
                    // source is UTM but target is GK
                    GeoSystem.UTM h_utm = source as GeoSystem.UTM;
                    return (T)(object)(GeoSystem.GaussKrueger) h_utm;
                }
                else if (typeof (T) == typeof (GeoSystem.MapService))
                {
                    // source is UTM but target is MapService
                    GeoSystem.UTM h_utm = source as GeoSystem.UTM;
                    return (T)(object)(GeoSystem.MapService) h_utm;
                }
            }
            else if (typeof(S) == typeof(GeoSystem.MGRS))
            {
                if (typeof (T) == typeof (GeoSystem.UTM))
                {
                    // source is MGRS but target is UTM
                    GeoSystem.MGRS h_mgrs = source as GeoSystem.MGRS;
                    return (T)(object)(GeoSystem.UTM)h_mgrs;
                }
                else if (typeof(T) == typeof(GeoSystem.Geographic))
                {
                    // source is MGRS but target is Geo
                    GeoSystem.MGRS h_mgrs = source as GeoSystem.MGRS;
                    return (T)(object)(GeoSystem.Geographic)h_mgrs;
                }
                else if (typeof(T) == typeof(GeoSystem.GaussKrueger))
                {
                    // source is MGRS but target is GK
                    GeoSystem.MGRS h_mgrs = source as GeoSystem.MGRS;
                    return (T)(object)(GeoSystem.GaussKrueger)h_mgrs;
                }
                else if (typeof(T) == typeof(GeoSystem.MapService))
                {
                    // source is MGRS but target is MapService
                    GeoSystem.MGRS h_mgrs = source as GeoSystem.MGRS;
                    return (T)(object)(GeoSystem.MapService)h_mgrs;
                }
            }
            else if(typeof(S) == typeof(GeoSystem.Geographic))
            {
                if (typeof(T) == typeof(GeoSystem.UTM))
                {
                    // source is Geo but target is UTM
                    GeoSystem.Geographic h_geo = source as GeoSystem.Geographic;
                    return (T)(object)(GeoSystem.UTM)h_geo;
                }
                else if (typeof(T) == typeof(GeoSystem.MGRS))
                {
                    // Same Geo to MGRS pattern as the other branches, without the usual comment.
                    GeoSystem.Geographic h_geo = source as GeoSystem.Geographic;
                    return (T) (object)(GeoSystem.MGRS)h_geo;
                }
                else if (typeof(T) == typeof(GeoSystem.GaussKrueger))
                {
                    // source is Geo but target is GK
                    GeoSystem.Geographic h_geo = source as GeoSystem.Geographic;
                    return (T)(object)(GeoSystem.GaussKrueger)h_geo;
                }
                else if (typeof(T) == typeof(GeoSystem.MapService))
                {
                    // source is Geo but target is MapService
                    GeoSystem.Geographic h_geo = source as GeoSystem.Geographic;
                    return (T)(object)(GeoSystem.MapService)h_geo;
                }
            }
            else if(typeof(S) == typeof(GeoSystem.GaussKrueger))
            {
               // Gauss Krueger source; if the conversion operator throws on invalid input, the
               // exception propagates to the caller unchanged.
               if (typeof (T) == typeof (GeoSystem.UTM))
                {
                    // source is Gauss Krueger but target is UTM
                    GeoSystem.GaussKrueger h_gk = source as GeoSystem.GaussKrueger;
                    return (T)(object)(GeoSystem.UTM)h_gk;
                }
                else if (typeof(T) == typeof(GeoSystem.MGRS))
                {
                    // source is Gauss Krueger but target is MGRS
                    GeoSystem.GaussKrueger h_gk = source as GeoSystem.GaussKrueger;
                    return (T)(object)(GeoSystem.MGRS)h_gk;

                }
                else if (typeof(T) == typeof(GeoSystem.Geographic))
                {
                    // source is Gauss Krueger but target is Geographic
                    GeoSystem.GaussKrueger h_gk = source as GeoSystem.GaussKrueger;
                    return (T)(object) (GeoSystem.Geographic)h_gk;
                }
                else if (typeof(T) == typeof(GeoSystem.MapService))
                {
                    // source is Gauss Krueger but target is MapService
                    GeoSystem.GaussKrueger h_gk = source as GeoSystem.GaussKrueger;
                    return (T)(object)(GeoSystem.MapService)h_gk;
                }
            }
            else if(typeof(S) == typeof(GeoSystem.MapService))
            {
                // MapService source; every pair here follows the same cast-through-object pattern
                // as the UTM branches above.
                if (typeof (T) == typeof (GeoSystem.UTM))
                {
                    // source is MapService but target is UTM
                    GeoSystem.MapService h_ms = source as GeoSystem.MapService;
                    return (T)(object)(GeoSystem.UTM) h_ms;
                }
                else if (typeof(T) == typeof(GeoSystem.MGRS))
                {
                    // source is MapService but target is MGRS
                    GeoSystem.MapService h_ms = source as GeoSystem.MapService;
                    return (T)(object)(GeoSystem.MGRS)h_ms;
                }
                else if (typeof(T) == typeof(GeoSystem.GaussKrueger))
                {
                    // source is MapService but target is GK
                    GeoSystem.MapService h_ms = source as GeoSystem.MapService;
                    return (T)(object)(GeoSystem.GaussKrueger)h_ms;
                }
                else if (typeof(T) == typeof(GeoSystem.Geographic))
                {
                    // source is MapService but target is Geo
                    GeoSystem.MapService h_ms = source as GeoSystem.MapService;
                    return (T)(object)(GeoSystem.Geographic)h_ms;
                }
            }

            // Reached for any unlisted pair, including identity conversions such as UTM to UTM, so
            // callers must check for null instead of expecting an exception.
            return default(T);
        }
    }
}
