/*
 * Maps a semantic-database row to a QueryResult that holds only a Location built from the refX,
 * refY and refZ columns, or no Location at all when any of them is empty.
 */
using System;
using System.Data.SQLite;
using Shared.Auth;
using Shared.CCF3;
using Shared.Classes;
using Shared.Semantic;
using MelnoNo.BasicRuntime.Utils;
using SevenZip;


using decimal_t = System.Decimal;

namespace MelnoNo.BasicRuntime.Semantic.Databases
{
    class SemanticDatabase : Database
    {
        #region Methods

        internal SemanticDatabase( string strFilename, ModelUrl url, EventHandler evDisposed )
            : base( strFilename, url, DatabaseType.Semantic, evDisposed )
        {
            
        }

        #endregion
        #region Database Members

        protected override QueryResult PrepareQueryResult(SQLiteDataReader reader)
        {
            QueryResult result = new QueryResult();
            GeoVector3 vector=new GeoVector3();

            // The columns are checked in X, Y, Z order, and the first empty one returns the result
            // with Location still unset. Id and BoundingBox are never set by this override.
            if (String.IsNullOrEmpty(reader["refX"].ToString()))
                return result;

            vector.X = ( decimal_t ) reader[ "refX" ];
            if (String.IsNullOrEmpty(reader["refY"].ToString()))
                return result;

            vector.Y = ( decimal_t ) reader[ "refY" ];
            if (String.IsNullOrEmpty(reader["refZ"].ToString()))
                return result;

            vector.Z = ( decimal_t ) reader[ "refZ" ];
            // Reached only when all three columns have values.
            result.Location = new Shared.Classes.Location( vector );

            return result;
        }



        #endregion
    }
}
