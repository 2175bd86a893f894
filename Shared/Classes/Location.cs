using System;
using Shared.Interfaces;
using SlimMath;

namespace Shared.Classes
{
    /// <summary>
    /// A position, both in geo coordinates (decimal: easting, northing, height in the model's
    /// SRID) and in model coordinates (float, relative to the model origin). One transformation,
    /// set with <see cref="SetTransformation(int, IVertex)"/> when a model is opened, holds for all
    /// locations: model = geo - origin when Z is up; when Y is up, model = (-(x - ox), z - oz, y - oy).
    /// A location keeps its geo coordinates; its model coordinates are computed from them.
    /// </summary>
    [Serializable]
    public class Location
    {
        public enum CoordinateFormat
        {
            ModelDesc = 0,
            Geo,
        }

        private static GeoVector3 _origin = new GeoVector3();
        private static int _srid = -1;

        /// <summary>The model's up axis: Y (the geo height is model Y) or Z.</summary>
        public static CoordinateSystemAxis UpAxis { get; set; } = CoordinateSystemAxis.Z;

        public static CoordinateFormat Format { get; set; } = CoordinateFormat.ModelDesc;

        /// <summary>The SRID of the geo coordinates; -1 while unknown.</summary>
        public static int SRID
        {
            get { return _srid; }
        }

        /// <summary>Whether the SRID is a UTM one (ETRS89 or WGS84 UTM zones).</summary>
        public static bool IsUTM
        {
            get
            {
                int s = _srid;
                return (s >= 25828 && s <= 25838) || (s >= 32601 && s <= 32660) || (s >= 32701 && s <= 32760)
                    || (s >= 3044 && s <= 3051);
            }
        }

        /// <summary>The geo origin of the model coordinates.</summary>
        public static GeoVector3 Transformation
        {
            get { return _origin.Clone(); }
        }

        /// <summary>
        /// Installs the model-to-geo transformation for all locations. A negative SRID keeps the
        /// SRID that is set.
        /// </summary>
        public static void SetTransformation(int srid, IVertex origin)
        {
            if (srid >= 0)
                _srid = srid;
            _origin = origin == null ? new GeoVector3() : new GeoVector3(origin);
        }

        public static void SetTransformation(GeoTransformationType type, GeoVector3 origin)
        {
            SetTransformation(-1, origin);
        }

        public static Vector3 GeoToModel(IVertex geo)
        {
            decimal dx = geo.X - _origin.X;
            decimal dy = geo.Y - _origin.Y;
            decimal dz = geo.Z - _origin.Z;
            if (UpAxis == CoordinateSystemAxis.Y)
                return new Vector3((float)-dx, (float)dz, (float)dy);
            return new Vector3((float)dx, (float)dy, (float)dz);
        }

        public static GeoVector3 ModelToGeo(Vector3 model)
        {
            decimal mx = (decimal)model.X;
            decimal my = (decimal)model.Y;
            decimal mz = (decimal)model.Z;
            if (UpAxis == CoordinateSystemAxis.Y)
                return new GeoVector3(_origin.X - mx, _origin.Y + mz, _origin.Z + my);
            return new GeoVector3(_origin.X + mx, _origin.Y + my, _origin.Z + mz);
        }

        private GeoVector3 _geo;

        public Location()
        {
            _geo = new GeoVector3();
        }

        public Location(Location other)
        {
            _geo = other == null ? new GeoVector3() : other._geo.Clone();
        }

        /// <summary>A location at model coordinates.</summary>
        public Location(Vector3 model)
        {
            _geo = ModelToGeo(model);
        }

        /// <summary>A location at geo coordinates.</summary>
        public Location(IVertex geo)
        {
            _geo = new GeoVector3(geo);
        }

        public Location(GeoVector3 geo)
            : this((IVertex)geo)
        {
        }

        public Location(decimal x, decimal y, decimal z)
        {
            _geo = new GeoVector3(x, y, z);
        }

        public Location(double x, double y, double z)
        {
            _geo = new GeoVector3(x, y, z);
        }

        /// <summary>The geo coordinates (a copy: changing it leaves the location as it is).</summary>
        public GeoVector3 Geo
        {
            get { return _geo.Clone(); }
            set { _geo = value == null ? new GeoVector3() : value.Clone(); }
        }

        /// <summary>The model coordinates.</summary>
        public Vector3 Model
        {
            get { return GeoToModel(_geo); }
            set { _geo = ModelToGeo(value); }
        }

        public float ModelX
        {
            get { return Model.X; }
            set { Vector3 m = Model; m.X = value; Model = m; }
        }

        public float ModelY
        {
            get { return Model.Y; }
            set { Vector3 m = Model; m.Y = value; Model = m; }
        }

        public float ModelZ
        {
            get { return Model.Z; }
            set { Vector3 m = Model; m.Z = value; Model = m; }
        }

        public Location Clone()
        {
            return new Location(this);
        }

        /// <summary>The location moved by a model-space offset.</summary>
        public static Location operator +(Location loc, Vector3 offset)
        {
            return new Location(loc.Model + offset);
        }

        public static Location operator -(Location loc, Vector3 offset)
        {
            return new Location(loc.Model - offset);
        }

        /// <summary>The geo offset between two locations.</summary>
        public static GeoVector3 operator -(Location a, Location b)
        {
            return a._geo - b._geo;
        }

        /// <summary>The location moved by a geo offset.</summary>
        public static Location operator +(Location a, GeoVector3 offset)
        {
            return new Location(a._geo + offset);
        }

        /// <summary>The location moved back by a geo offset.</summary>
        public static Location operator -(Location a, GeoVector3 offset)
        {
            return new Location(a._geo - offset);
        }

        /// <summary>The geo sum of two locations (a location used as a geo offset).</summary>
        public static Location operator +(Location a, Location offset)
        {
            return new Location(a._geo + offset._geo);
        }

        public static explicit operator GeoVector3(Location loc)
        {
            return loc == null ? null : loc.Geo;
        }

        public override bool Equals(object obj)
        {
            Location other = obj as Location;
            return other != null && other._geo == _geo;
        }

        public override int GetHashCode()
        {
            return _geo.GetHashCode();
        }

        public override string ToString()
        {
            return _geo.ToString();
        }
    }
}
