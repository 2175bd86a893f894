/*
 * Turns one row of the basic database into a QueryResult. It reads the row's min and max corner
 * columns as decimals and pads the box outward by a fixed margin. Both corners become Locations,
 * and the result stores the pkid, the box built from the corners' model coordinates, and that
 * box's center.
 */
using System;
using System.Data.SQLite;
using Shared.Classes;
using Shared.CCF3;
using Shared.Interfaces;
using MelnoNo.BasicRuntime.Geometry;

using decimal_t = System.Decimal;

namespace MelnoNo.BasicRuntime.Semantic.Databases
{
    class BasicDatabase : Database
    {
        #region Methods

        internal BasicDatabase( string strFilename, ModelUrl url, EventHandler evDisposed )
            : base( strFilename, url, DatabaseType.Basic, evDisposed )
        {

        }

        #endregion

        #region Members

        /// <summary>
        /// Margin added on each side of every axis, so each box is 0.02 wider per axis than the
        /// stored extents.
        /// </summary>
        private const decimal_t BoundingBoxEpsilon = 0.01M;

        #endregion

        #region Database Members

        protected override QueryResult PrepareQueryResult(SQLiteDataReader reader)
        {
            var result = new QueryResult();

            GeoVector3 min = new GeoVector3(), max = new GeoVector3();
            // Example: minX 5 and maxX 10 become 4.99 and 10.01; the casts require the columns to
            // hold decimal values.
            min.X = ( decimal_t )reader[ "minX" ] - BoundingBoxEpsilon;
            min.Y = ( decimal_t )reader[ "minY" ] - BoundingBoxEpsilon;
            min.Z = ( decimal_t )reader[ "minZ" ] - BoundingBoxEpsilon;
            max.X = ( decimal_t )reader[ "maxX" ] + BoundingBoxEpsilon;
            max.Y = ( decimal_t )reader[ "maxY" ] + BoundingBoxEpsilon;
            max.Z = ( decimal_t )reader[ "maxZ" ] + BoundingBoxEpsilon;

            Location minL = new Location( min ), maxL = new Location( max );
            // With the XfromYZ up axis, the model X values of the two corners are exchanged before
            // the box is built.
            if (Location.UpAxis == CoordinateSystemAxis.XfromYZ)
            {
                var tmpX = minL.ModelX;
                minL.ModelX = maxL.ModelX;
                maxL.ModelX = tmpX;
            }

            result.Id = reader[ "pkid" ].ToString( );
            result.BoundingBox = new BoundingBox3D( minL.Model, maxL.Model);
            // The location is derived from the padded box, so the padding does not shift it.
            result.Location = result.BoundingBox.Center;
            return result;
        }

        #endregion
    }
}
