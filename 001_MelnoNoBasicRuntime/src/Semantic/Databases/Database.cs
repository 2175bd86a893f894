/*
 * Wraps one semantic-attribute database that is stored as a 7-Zip archive, read through
 * MasqueradedZipStream and opened with a key string from OurSecretKeyProvider. The archive is
 * unpacked into a SQLite file under ProductTempPath the first time Connection is read, which the
 * constructor triggers while it loads Metadata. Queries against the semanticattribute table run
 * synchronously through PerformQuery or on a new thread through BeginQuery, and both paths lock on
 * the instance. Rows are turned into QueryResult objects, one value per Metadata entry. Dispose
 * closes the connection, deletes the temp file and raises the disposed callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using System.Globalization;
using Shared.Auth;
using Shared.CCF3;
using Shared.Classes;
using Shared.Semantic;
using MelnoNo.BasicRuntime.Utils;
using SevenZip;

namespace MelnoNo.BasicRuntime.Semantic.Databases
{
	class Database
	{
		#region Methods

        /// <summary>
        /// Maps a metadata value type to the SQL type name used in PerformQuery's CAST expressions:
        /// Double, Integer and Boolean become NUMBER, and Array, String, Rule and any unlisted type
        /// become TEXT. PerformQuery wraps DateTime columns in date() and does not call this for
        /// them.
        /// </summary>
        internal static string GetCastType( SemanticMetadata item )
        {
            switch ( item.ValueType )
            {
                case SemanticValueType.Array:
                    return "TEXT";
                case SemanticValueType.DateTime:
                    return "";
                case SemanticValueType.Double:
                    return "NUMBER";
                case SemanticValueType.Integer:
                    return "NUMBER";
                case SemanticValueType.String:
                    return "TEXT";
                case SemanticValueType.Rule:
                    return "TEXT";
                case SemanticValueType.Boolean:
                    return "NUMBER";
                default:
                    return "TEXT";
            }
        }

     
        /// <summary>
        /// Builds the path the archive is extracted to. For the main URL it is ProductTempPath plus
        /// base name, _try and extension, so "city.db" with _try "_0" gives
        /// ProductTempPath\city_0.db. For any other URL the name also gets "_" plus the URL's hash
        /// code, and any directory part of strFilename is kept below ProductTempPath. Directories
        /// are created only when bCreateDir is true.
        /// </summary>
        private static String GetTempFilePath( string strFilename, ModelUrl url, bool bCreateDir, Database db )
        {
            string strSql3;
            string temp = System.IO.Path.GetDirectoryName( strFilename );
            string strWithoutExctenstion = System.IO.Path.GetFileNameWithoutExtension( strFilename );
            string extension = System.IO.Path.GetExtension( strFilename );
            string extension2 = "";
            
            if ( url == ModelUrl.MainURL )
            {
                if ( bCreateDir && !Directory.Exists( CityViewer.XML.Tools.RuntimeConstants.ProductTempPath ) )
                    Directory.CreateDirectory( CityViewer.XML.Tools.RuntimeConstants.ProductTempPath );
                
                strSql3 = System.IO.Path.Combine( CityViewer.XML.Tools.RuntimeConstants.ProductTempPath, strWithoutExctenstion + db._try + extension2 + extension );
            }
            else     
            {
                // The hash suffix keeps same-named databases from different URLs in separate temp
                // files.
                extension2 = "_" + url.GetHashCode().ToString();

                string path;
                // The class passes Name, a bare file name, so temp is empty in its own calls and
                // the file goes directly into ProductTempPath.
                if ( String.IsNullOrEmpty( temp ) )
                    path = CityViewer.XML.Tools.RuntimeConstants.ProductTempPath;
                else
                    path = System.IO.Path.Combine( CityViewer.XML.Tools.RuntimeConstants.ProductTempPath, temp );
                
                if ( bCreateDir && !Directory.Exists( path ) )
                    Directory.CreateDirectory( path );
                
                strSql3 = System.IO.Path.Combine( path, strWithoutExctenstion + db._try + extension2 + extension );
            }
            
            return strSql3;
		}

		#endregion

		#region Members

		/// <summary>
		/// Shared by all instances; each BeginQuery call takes the next value, starting at 10000.
		/// </summary>
		private static int               _sQueryId = 10000;
		private SQLiteConnection        _sqlConnection;
		private EventHandler            _evDisposed;
		private string                  _strFilename;
        /// <summary>
        /// Suffix added to the temp file name when a leftover file of the current name cannot be
        /// deleted. It is empty until that happens.
        /// </summary>
        private string _try = "";

		#endregion

		#region Properties

        internal DatabaseType Type { get; private set; }
		internal IList< SemanticMetadata > Metadata { get; private set; }
		/// <summary>
		/// Extracts the archive and opens the connection on first access, then returns the cached
		/// connection.
		/// </summary>
		protected SQLiteConnection Connection
		{
			get
			{
				if ( _sqlConnection == null )
				{
                    int ii = 0;

                    // Clears leftover temp files. If a delete throws, the suffix moves to _0, _1
                    // and so on. The loop ends at the first name with no file, either because it
                    // was deleted or because it never existed.
                    while (File.Exists(GetTempFilePath(Name, Url, false, this)))
                    {
                        try
                        {
                            File.Delete(GetTempFilePath(Name, Url, false, this));
                        }
                        catch (Exception)
                        {
                            _try = "_" + ii++;
                        }
                    }

                    // Every entry in the archive is written in order into the same output file.
                    using ( Stream inStr = new MasqueradedZipStream( new FileStream( _strFilename, FileMode.Open, FileAccess.Read, FileShare.Read ) ) )
                    {
                        using ( SevenZipExtractor extractor = new SevenZipExtractor( inStr, OurSecretKeyProvider.getSecretKeyString( "ARCHIVE_KEY_PLACEHOLDER" ) ) )
                            using ( Stream outStr = new FileStream( GetTempFilePath( Name, Url, true, this ), FileMode.Create, FileAccess.Write, FileShare.None ) )
                            {
                                for ( int i = 0; i < extractor.FilesCount; ++i )
                                    extractor.ExtractFile( i, outStr )
                                        ;
                            }
                    }

                    string strTempFilePath = GetTempFilePath(Name, Url, false, this);

                    // The output stream has been closed by its using block by this point, so
                    // SQLite opens a fully written file.
                    _sqlConnection = SpatialiteUtils.CreateConnection("Data Source=" + strTempFilePath, false, true);
                }
				return _sqlConnection;
			}
		}
		internal string Name { get; private set; }
		internal ModelUrl Url { get; private set; }

		#endregion
		
		#region Methods

		protected Database( string strFilename, ModelUrl url, DatabaseType type, EventHandler evDisposed )
		{
			_strFilename = strFilename;
			_evDisposed = evDisposed;
            Type = type;

			Name = System.IO.Path.GetFileName( strFilename );
            Url = url;

            // Reading Connection here is what extracts the archive, so the temp database exists
            // once construction finishes.
            Metadata = SemanticMetadata.FromFile( GetTempFilePath( Name, Url, true, this ), Connection, url, type );
		}

		/// <summary>
		/// The connection is closed before the temp file is deleted so the file is no longer held
		/// open. Each step catches and logs its own exception as a warning, so later steps still
		/// run. The callback is cleared after it is invoked, so a second Dispose does not raise it
		/// again.
		/// </summary>
		internal void Dispose()
		{
			lock ( this )
			{
				try
				{
					if ( _sqlConnection != null )
					{
						_sqlConnection.Close();
						_sqlConnection.Dispose();
						_sqlConnection = null;
					}
				}
				catch ( Exception e )
				{
					log4net.LogManager.GetLogger( GetType() ).Warn( null, e );
				}

                try
                {
                    if ( File.Exists( GetTempFilePath( Name, Url, false, this ) ) )
                        File.Delete(GetTempFilePath(Name, Url, false, this));
                }
                catch (Exception e)
                {
                    log4net.LogManager.GetLogger(GetType()).Warn(null, e);
                }
			
				_strFilename = null;

				try
				{
					if ( _evDisposed != null )
					{
						_evDisposed( this, null );
						_evDisposed = null;
					}
				}
				catch ( Exception e )
				{
					log4net.LogManager.GetLogger( GetType() ).Warn( null, e );
				}
			}
		}

        /// <summary>
        /// Hook for subclasses to supply their own QueryResult, possibly filled from the current
        /// row. GetResult then appends the column values to it.
        /// </summary>
        protected virtual QueryResult PrepareQueryResult(SQLiteDataReader reader)
        {
            return new QueryResult();
        }

		/// <summary>
		/// Returns the id at once. The handler receives the same id together with the results on
		/// the worker thread, so callers can match replies to requests.
		/// </summary>
		internal int BeginQuery( string strFilter, IList< SemanticMetadata > listArgs, EventHandler< EventArgs< Pair< int, IList< QueryResult > > > > evHandler, int iLimit = 0, IList< object > listValues = null )
		{
            Thread t = new Thread(new ParameterizedThreadStart(AsyncQueryMethod));

            t.Name = "AsyncQueryMethod (" + Thread.CurrentThread.ManagedThreadId + ")";       
			
            int id = _sQueryId++;
			t.Start(new object[] { id, strFilter, listArgs, evHandler, iLimit, listValues });

			return id;
		}
		
		/// <summary>
		/// Unpacks the array in the order BeginQuery packed it. If the query throws, the error is
		/// logged and the handler is still called with a null result, so the caller always gets a
		/// reply.
		/// </summary>
		private void AsyncQueryMethod( object param )
		{
            IList<QueryResult> result = null;
            EventHandler<EventArgs<Pair<int, IList<QueryResult>>>> evHandler = null;
            int id = int.MinValue;
            try
            {
                lock (this)
                {
                    object[] objs = ( object[] ) param;
                    id = ( int ) objs[ 0 ];
                    string strFilter = ( string ) objs[ 1 ];
                    IList<SemanticMetadata> listArgs = ( IList<SemanticMetadata> ) objs[ 2 ];
                    evHandler = ( EventHandler<EventArgs<Pair<int, IList<QueryResult>>>> ) objs[ 3 ];
                    int iLimit = (int) objs[4];
                    IList<object> listValues = ( IList<object> ) objs[ 5 ];

                    result = PerformQuery( strFilter , listArgs , iLimit, listValues);
                }
            }
            catch (Exception e)
            {
                log4net.LogManager.GetLogger(GetType()).Error("Query failed", e);
            }

            if ( evHandler != null )
            {
                evHandler(this, new EventArgs<Pair<int, IList<QueryResult>>>(new Pair<int,IList<QueryResult>>(id,result)));
            }
		}
		
		internal IList< QueryResult > PerformQuery( string strFilter, IList< SemanticMetadata > listArgs, int iLimit = 0, IList< object > listValues = null )
		{
            IList<QueryResult> listResults = new List<QueryResult>();
            
			lock ( this )
			{

                String cmdText = "SELECT * FROM semanticattribute WHERE ";
                int i = 0;
                foreach (var item in listArgs)
                {
                    string strType;
                    if (item.ValueType == SemanticValueType.DateTime)
                    {
                        strType = "date ( " + listArgs[i].ColumnNameClean + ")";
                    }

                    else
                    {
                        strType = "CAST ( \"" + listArgs[i].ColumnNameClean + "\" as " + GetCastType(item) + ")";
                    }

                    strFilter = strFilter.Replace( "$" + i, strType );
                    i = i + 1;
                }

                using (SQLiteCommand cmd = Connection.CreateCommand())
                {
                    // Each * in the filter text becomes the SQL LIKE wildcard %. An iLimit of zero
                    // or less adds no LIMIT clause.
                    cmdText += strFilter.Replace("*", "%");
				    if (iLimit > 0)
					    cmdText += " LIMIT " + iLimit;

				    cmd.CommandText = cmdText;
                    // The filter names its values @v0, @v1, ...; they go as parameters, with * as
                    // the wildcard as in the filter.
                    for (int j = 0; listValues != null && j < listValues.Count; j++)
                        cmd.Parameters.AddWithValue("@v" + j, listValues[j] is string strValue ? strValue.Replace("*", "%") : listValues[j]);
                    SQLiteDataReader rdData = cmd.ExecuteReader();
                    while ( rdData.Read() )
					    listResults.Add ( GetResult(rdData) );
                    
                    return listResults;
			    }
            }
		}
        
		/// <summary>
		/// Fetches the row whose pkId equals strId and returns null when there is none. A null id
		/// is bound as an empty string.
		/// </summary>
		internal QueryResult GetDataForId( string strId )
		{
			lock ( this )
			{
				string cmdText = "SELECT * FROM semanticattribute WHERE pkId = @id" ;
				using (SQLiteCommand cmd = Connection.CreateCommand())
                {
					cmd.CommandText = cmdText;
					cmd.Parameters.AddWithValue( "@id", strId ?? "" );
					SQLiteDataReader rdData = cmd.ExecuteReader();

					if ( rdData.Read() )
						return GetResult( rdData );
				}
				return null;
			}
		}

		/// <summary>
		/// Produces one value per Metadata entry for the current row.
		/// </summary>
		private QueryResult GetResult(SQLiteDataReader reader)
        {
            // Ask our subclass to prepare the QueryResult
            QueryResult result = PrepareQueryResult(reader);
			foreach ( SemanticMetadata metadata in Metadata )
			{
				SemanticMetadata mdRealMD = GetMetadataByColumnName( metadata.ColumnName );

                Pair<SemanticMetadata, object> data;
                try
                {
                    // The column is read by its cleaned name first. If the reader throws, the raw
                    // ColumnName is used instead.
                    data = new Pair<SemanticMetadata, object>(mdRealMD, reader[mdRealMD.ColumnNameClean]);
                }
                catch (Exception)
                {
                    data = new Pair<SemanticMetadata, object>(mdRealMD, reader[mdRealMD.ColumnName]);
                }				
				// Values that are not already of the expected type are parsed. If parsing fails,
				// the value is kept as read.
				if ( data. value2 != null )
				{
					switch ( mdRealMD.ValueType )
					{
						case SemanticValueType.DateTime:
							if ( !( data.value2 is DateTime ) )
							{
								DateTime dt;
								if ( DateTime.TryParse( data.value2.ToString(), out dt ) )
									data.value2 = dt;
							}
							break;
						case SemanticValueType.Double:
							if ( !( data.value2 is double ) )
							{
								double d;
                                // Commas become dots and the parse uses the invariant culture, so
                                // "3,5" and "3.5" both become 3.5.
                                if (double.TryParse(data.value2.ToString().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out d))
									data.value2 = d;
							}
							break;
						case SemanticValueType.Integer:
							if ( !( data.value2 is int ) )
							{
								int i;
								if ( int.TryParse( data.value2.ToString(), out i ) )
									data.value2 = i;
							}
							break;
					}
				}
				// Values are added in Metadata order, whether or not they were converted.
				result.Values.Add( data );
			}
			return result;
		}

      
		/// <summary>
		/// Linear search by exact ColumnName that returns the first match, or null when no entry
		/// matches.
		/// </summary>
		private SemanticMetadata GetMetadataByColumnName( string strName )
		{
			foreach ( SemanticMetadata metadata in Metadata )
				if ( metadata.ColumnName == strName )
					return metadata;
			return null;
		}
		
		#endregion
	}
}
