// Stand-in for GeoAPI (not served for .NET 4.8 beside NetTopologySuite 2): its types are
// NetTopologySuite 2.6 / ProjNET 2.0 types under other names, joined here by global using aliases.
// Linked into each project that uses them (excluded from Stubs.csproj):
//   <Compile Include="../stubs/GeoAPI/GeoApiAliases.cs" Link="GeoApiAliases.cs" />
// The first-commit lines `using GeoAPI.*;` are deleted; a fully qualified `GeoAPI.Geometries.X`
// is written `X` (an alias cannot hold dots).
global using Coordinate = NetTopologySuite.Geometries.Coordinate;
global using ICoordinate = NetTopologySuite.Geometries.Coordinate;
global using Envelope = NetTopologySuite.Geometries.Envelope;
global using IEnvelope = NetTopologySuite.Geometries.Envelope;
global using Dimension = NetTopologySuite.Geometries.Dimension;
global using Ordinate = NetTopologySuite.Geometries.Ordinate;
global using Ordinates = NetTopologySuite.Geometries.Ordinates;
global using OgcGeometryType = NetTopologySuite.Geometries.OgcGeometryType;
global using ICoordinateSequence = NetTopologySuite.Geometries.CoordinateSequence;
global using ICoordinateSequenceFactory = NetTopologySuite.Geometries.CoordinateSequenceFactory;
global using IGeometry = NetTopologySuite.Geometries.Geometry;
global using IPoint = NetTopologySuite.Geometries.Point;
global using ILineString = NetTopologySuite.Geometries.LineString;
global using ILinearRing = NetTopologySuite.Geometries.LinearRing;
global using IPolygon = NetTopologySuite.Geometries.Polygon;
global using IMultiPoint = NetTopologySuite.Geometries.MultiPoint;
global using IMultiLineString = NetTopologySuite.Geometries.MultiLineString;
global using IMultiPolygon = NetTopologySuite.Geometries.MultiPolygon;
global using IGeometryCollection = NetTopologySuite.Geometries.GeometryCollection;
global using IPolygonal = NetTopologySuite.Geometries.IPolygonal;
global using ILineal = NetTopologySuite.Geometries.ILineal;
global using IPuntal = NetTopologySuite.Geometries.IPuntal;
global using IGeometryFactory = NetTopologySuite.Geometries.GeometryFactory;
global using IPrecisionModel = NetTopologySuite.Geometries.PrecisionModel;
global using GeometryServiceProvider = NetTopologySuite.NtsGeometryServices;
global using ICoordinateSystem = ProjNet.CoordinateSystems.CoordinateSystem;
global using IProjectedCoordinateSystem = ProjNet.CoordinateSystems.ProjectedCoordinateSystem;
global using IGeographicCoordinateSystem = ProjNet.CoordinateSystems.GeographicCoordinateSystem;
global using ICoordinateSystemFactory = ProjNet.CoordinateSystems.CoordinateSystemFactory;
global using ICoordinateTransformation = ProjNet.CoordinateSystems.Transformations.ICoordinateTransformation;
global using ICoordinateTransformationFactory = ProjNet.CoordinateSystems.Transformations.CoordinateTransformationFactory;
global using IMathTransform = ProjNet.CoordinateSystems.Transformations.MathTransform;
// GeoAPI's Coordinate held Z; NTS 2 keeps it in the subclass, so `new Coordinate(x, y, z)` is written
// `new CoordinateZ(x, y, z)`:
global using CoordinateZ = NetTopologySuite.Geometries.CoordinateZ;
