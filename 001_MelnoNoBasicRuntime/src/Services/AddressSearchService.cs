/*
 * Fetches a basic and a semantic database for each model URL through the semantic manager and
 * caches them. It also caches the metadata entries that identify features and hold street, house
 * number, city and zip values. Searches build a parameterized query from the given fields and run
 * it against the cached semantic database, either synchronously or with a callback. PrepareResults
 * then copies the Id and bounding box from the basic database onto each hit before wrapping it as
 * an AddressSearchResult. The shared dictionaries are guarded by lock(this).
 */
using System;
using System.Collections.Generic;
using System.Data;
using MapTools;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Properties;
using MelnoNo.BasicRuntime.Semantic;
using MelnoNo.BasicRuntime.Semantic.Databases;
using Shared.CCF3;
using Shared.Classes;
using Shared.Semantic;
using Shared.XML.CompactCityFeature;

namespace MelnoNo.BasicRuntime.Services {
	public sealed class AddressSearchService : FeaturedService {
		/// <summary>
		/// A URL with any entry here is skipped by FetchData. FetchFailed reports a failure only
		/// when the stored type is nonzero.
		/// </summary>
		internal readonly Dictionary<ModelUrl, DatabaseType> _dicFetchFailed;
		private SemanticManager _semanticManager;
		/// <summary>
		/// Counts outstanding GetDatabase requests per URL. Each FetchData call adds up to two, and
		/// OnDatabaseFetched removes one per callback.
		/// </summary>
		private readonly Dictionary<ModelUrl, int> _iPendingFetches;
		private readonly Dictionary<ModelUrl, SemanticDatabase> _dicSemantic;
		private readonly Dictionary<ModelUrl, BasicDatabase> _dicBasic;
		private readonly Dictionary<ModelUrl, SemanticMetadata> _smdBasicId;
		private readonly Dictionary<ModelUrl, SemanticMetadata> _smdStreet;
		private readonly Dictionary<ModelUrl, SemanticMetadata> _smdNumber;
		private readonly Dictionary<ModelUrl, SemanticMetadata> _smdCity;
		private readonly Dictionary<ModelUrl, SemanticMetadata> _smdZipCode;
		/// <summary>
		/// These two maps mirror each other, so each handler has at most one outstanding query and
		/// each query id has exactly one handler to notify.
		/// </summary>
		private IDictionary<EventHandler<EventArgs<IList<AddressSearchResult>>>, int> _dicQueriesByHandlers;
		private IDictionary<int, EventHandler<EventArgs<IList<AddressSearchResult>>>> _dicHandlersByQueries;

		public event EventHandler<EventArgs<Pair<ModelUrl, Exception>>> DataFetched;

		public ModelUrl CurrentUrl {
			get { return _semanticManager.CurrentUrl; }
		}

		public bool DataAvailable(ModelUrl url) {
			// Checks the same conditions as CheckPrequisites, so a true result means the search
			// methods will not throw DataException for this URL.
			return _dicSemantic.ContainsKey(url) && HasStreet(url) && HasNumber(url);
		}
		public bool FetchFailed(ModelUrl url) {
			// When the URL is missing, TryGetValue leaves dtFailed at its default of zero, so the
			// method returns false.
			_dicFetchFailed.TryGetValue(url, out DatabaseType dtFailed);
			return dtFailed != 0;
		}
		public bool HasStreet(ModelUrl url) {
			return _smdStreet.ContainsKey(url);
		}
		public bool HasNumber(ModelUrl url) {
			return _smdNumber.ContainsKey(url);
		}
		public bool HasCity(ModelUrl url) {
			return _smdCity.ContainsKey(url);
		}
		public bool HasZip(ModelUrl url) {
			return _smdZipCode.ContainsKey(url);
		}

		#region constructor/destructor
		internal AddressSearchService(CityModel model)
			: base(ModelPermission.AddressSearch, model) {
			this._semanticManager = model.SemanticManager;
			_iPendingFetches = new Dictionary<ModelUrl, int>();
			_dicFetchFailed = new Dictionary<ModelUrl, DatabaseType>();
			_dicSemantic = new Dictionary<ModelUrl, SemanticDatabase>();
			_dicBasic = new Dictionary<ModelUrl, BasicDatabase>();
			_smdBasicId = new Dictionary<ModelUrl, SemanticMetadata>();
			_smdStreet = new Dictionary<ModelUrl, SemanticMetadata>();
			_smdNumber = new Dictionary<ModelUrl, SemanticMetadata>();
			_smdCity = new Dictionary<ModelUrl, SemanticMetadata>();
			_smdZipCode = new Dictionary<ModelUrl, SemanticMetadata>();
			_dicHandlersByQueries = new Dictionary<int, EventHandler<EventArgs<IList<AddressSearchResult>>>>();
			_dicQueriesByHandlers = new Dictionary<EventHandler<EventArgs<IList<AddressSearchResult>>>, int>();
		}
		protected internal override void Dispose() {
			base.Dispose();
			lock (this) {
				// Setting the handler maps to null makes OnQueryResult drop any query results that
				// arrive after disposal.
				if (this._dicQueriesByHandlers != null) {
					this._dicQueriesByHandlers.Clear();
					this._dicQueriesByHandlers = null;
				}
				if (this._dicHandlersByQueries != null) {
					this._dicHandlersByQueries.Clear();
					this._dicHandlersByQueries = null;
				}
				_dicBasic.Clear();
				_dicSemantic.Clear();
				_smdBasicId.Clear();
				_smdStreet.Clear();
				_smdNumber.Clear();
				_smdCity.Clear();
				_smdZipCode.Clear();
				_semanticManager = null;
			}
		}
		#endregion

		#region fetching
		/// <summary>
		/// Only databases that are not yet cached are requested. A repeated call before the
		/// callbacks arrive issues the requests again and raises the count further. For example,
		/// the first call on an empty cache sets the count to 2, and DataFetched fires when both
		/// callbacks have brought it back to 0.
		/// </summary>
		public void FetchData(ModelUrl url) {
			lock (this) {
				if (!_dicBasic.ContainsKey(url) && !_dicFetchFailed.ContainsKey(url)) {
					if(!_iPendingFetches.TryGetValue(url, out int iPendingFetches)) {
						iPendingFetches = 0;
					}
					_iPendingFetches[url] = ++iPendingFetches;
					_semanticManager.GetDatabase("basic.ccq", url, DatabaseType.Basic, OnBasicDatabaseFetched);
				}
				if (!_dicSemantic.ContainsKey(url) && !_dicFetchFailed.ContainsKey(url)) {
					if (!_iPendingFetches.TryGetValue(url, out int iPendingFetches)) {
						iPendingFetches = 0;
					}
					_iPendingFetches[url] = ++iPendingFetches;
					_semanticManager.GetDatabase("semantic.ccq", url, DatabaseType.Semantic, OnSemanticDatabaseFetched);
				}
			}
		}
		private void OnSemanticDatabaseFetched(object sender, EventArgs<Triple<Database, Exception, ModelUrl>> e) {
			OnDatabaseFetched(DatabaseType.Semantic, e);
		}

		private void OnBasicDatabaseFetched(object sender, EventArgs<Triple<Database, Exception, ModelUrl>> e) {
			OnDatabaseFetched(DatabaseType.Basic, e);
		}
		private void OnDatabaseFetched(DatabaseType type, EventArgs<Triple<Database, Exception, ModelUrl>> e) {
			ModelUrl url = e.Value.value3;
			lock (this) {
				// If the URL has no counter, iPendingFetches stays 0, so the entry removal and the
				// DataFetched event below still happen.
				if(_iPendingFetches.TryGetValue(url, out int iPendingFetches)) {
					_iPendingFetches[url] = --iPendingFetches;
				}
				if (iPendingFetches <= 0) {
					_iPendingFetches.Remove(url);
				}
				// Only a database delivered without an exception is cached. A failed fetch still
				// counts down the pending requests above.
				if (e.Value.value1 != null && e.Value.value2 == null) {
					switch (type) {
					case DatabaseType.Basic:
						_dicBasic[url] = (BasicDatabase)e.Value.value1;
						// If several metadata entries have the Identifies function, the last one
						// replaces the earlier ones.
						foreach (SemanticMetadata metadata in e.Value.value1.Metadata) {
							if (metadata.Function == SemanticFunction.Identifies) {
								_smdBasicId[url] = metadata;
							}
						}
						break;
					case DatabaseType.Semantic:
						_dicSemantic[url] = (SemanticDatabase)e.Value.value1;
						foreach (SemanticMetadata metadata in e.Value.value1.Metadata) {
							switch (metadata.Function) {
							case SemanticFunction.Street:
								_smdStreet[url] = metadata;
								break;
							case SemanticFunction.Housenumber:
								_smdNumber[url] = metadata;
								break;
							case SemanticFunction.City:
								_smdCity[url] = metadata;
								break;
							case SemanticFunction.ZipCode:
								_smdZipCode[url] = metadata;
								break;
							}
						}
						break;
					}
				}
				// The event is raised inside the lock and only when no requests remain. It carries
				// the exception from the callback that brought the count to zero.
				if (iPendingFetches <= 0) {
					Exception ex = e.Value.value2;
					if (DataFetched != null) {
						DataFetched(this, new EventArgs<Pair<ModelUrl, Exception>>(new Pair<ModelUrl, Exception>(url, ex)));
					}
				}
			}
		}
		#endregion

		#region searching
		private void CheckPrequisites(ModelUrl url) {
			if (!_dicSemantic.ContainsKey(url) || !_smdStreet.ContainsKey(url) || !_smdNumber.ContainsKey(url)) {
				throw new DataException(Resources.strDataNotFetched);
			}
		}
		private string BuildQuery(ModelUrl url, string strStreet, string strNumber, string strCity, string strZip,
			out List<SemanticMetadata> listMetas, out List<object> listValues) {
			listMetas = new List<SemanticMetadata>();
			listValues = new List<object> { strStreet };
			// A null or empty street throws before any other clause is built, because the street
			// comparison is always the first term.
			if (strStreet == null || strStreet == "") {
				throw new Exception(Resources.strInvalidSearchParameters);
			}
			string strQuery = "$0 like @v0";
			if (_smdStreet.TryGetValue(url, out SemanticMetadata metaStreet)) {
				listMetas.Add(metaStreet);
			}
			int iCurrIndex = 1;
			if (!string.IsNullOrEmpty(strNumber) && _smdNumber.TryGetValue(url, out SemanticMetadata metaNumber)) {
				strQuery += " and $" + iCurrIndex + " = @v" + iCurrIndex;
				listValues.Add(strNumber);
				iCurrIndex++;
				listMetas.Add(metaNumber);
			}
			if (!string.IsNullOrEmpty(strCity) && _smdCity.TryGetValue(url, out SemanticMetadata metaCity)) {
				// Adding "is null" keeps records without a city in the result, so the city only
				// narrows matches that have one. The zip clauses below work the same way.
				strQuery += " and ($" + iCurrIndex + " like @v" + iCurrIndex + " or $" + iCurrIndex + " is null)";
				listValues.Add(strCity);
				iCurrIndex++;
				listMetas.Add(metaCity);
			}
			if (!string.IsNullOrEmpty(strZip) && _smdZipCode.TryGetValue(url, out SemanticMetadata metaZip)) {
				// An integer zip that parses is written into the query as a literal, so no value
				// is added to listValues. Otherwise the zip is matched with like as a parameter.
				if (metaZip.ValueType == SemanticValueType.Integer && long.TryParse(strZip, out long lZip)) {
					strQuery += " and ($" + iCurrIndex + " = " + lZip + " or $" + iCurrIndex + " is null)";
				}
				else {
					strQuery += " and ($" + iCurrIndex + " like @v" + iCurrIndex + " or $" + iCurrIndex + " is null)";
					listValues.Add(strZip);
				}
				listMetas.Add(metaZip);
			}
			return strQuery;
		}
		/// <summary>
		/// Passes null for the number, so only the street, city and zip filters apply.
		/// </summary>
		public void BeginSearchStreet(ModelUrl url, string strStreet, string strCity, string strZip, EventHandler<EventArgs<IList<AddressSearchResult>>> evHandler) {
			CheckPrequisites(url);
			lock (this) {
				var strQuery = this.BuildQuery(url, strStreet, null, strCity, strZip, out var listMetas, out var listValues);
				// A new search from the same handler replaces its earlier one. The old query is
				// not cancelled here, but its result no longer finds a handler and is discarded in
				// OnQueryResult.
				if (_dicQueriesByHandlers.ContainsKey(evHandler)) {
					int iExistingQuery = _dicQueriesByHandlers[evHandler];
					_dicQueriesByHandlers.Remove(evHandler);
					_dicHandlersByQueries.Remove(iExistingQuery);
				}
				int iCurrQueryId = this._dicSemantic[url].BeginQuery(strQuery, listMetas, OnQueryResult, 0, listValues);
				_dicQueriesByHandlers.Add(evHandler, iCurrQueryId);
				_dicHandlersByQueries.Add(iCurrQueryId, evHandler);
			}
		}
		public IList<AddressSearchResult> SearchStreet(ModelUrl url, string strStreet, string strCity, string strZip) {
			CheckPrequisites(url);
			// Runs synchronously without taking the lock and returns the prepared results
			// directly.
			var strQuery = this.BuildQuery(url, strStreet, null, strCity, strZip, out var listMetas, out var listValues);
			var listResults = this._dicSemantic[url].PerformQuery(strQuery, listMetas, 0, listValues);
			return PrepareResults(url, listResults);
		}
		public IList<AddressSearchResult> SearchStreetAndNumber(ModelUrl url, string strStreet, string strNumber, string strCity, string strZip) {
			CheckPrequisites(url);
			var strQuery = this.BuildQuery(url, strStreet, strNumber, strCity, strZip, out var listMetas, out var listValues);
			var listResults = this._dicSemantic[url].PerformQuery(strQuery, listMetas, 0, listValues);
			return PrepareResults(url, listResults);
		}
		public void BeginSearchStreetAndNumber(ModelUrl url, string strStreet, string strNumber, string strCity, string strZip,
			EventHandler<EventArgs<IList<AddressSearchResult>>> evHandler) {
			CheckPrequisites(url);
			lock (this) {
				string strQuery = this.BuildQuery(url, strStreet, strNumber, strCity, strZip, out List<SemanticMetadata> listMetas, out List<object> listValues);
				if (_dicQueriesByHandlers.ContainsKey(evHandler)) {
					int iExistingQuery = _dicQueriesByHandlers[evHandler];
					_dicQueriesByHandlers.Remove(evHandler);
					_dicHandlersByQueries.Remove(iExistingQuery);
				}
				int iCurrQueryId = this._dicSemantic[url].BeginQuery(strQuery, listMetas, OnQueryResult, 0, listValues);
				_dicQueriesByHandlers.Add(evHandler, iCurrQueryId);
				_dicHandlersByQueries.Add(iCurrQueryId, evHandler);
			}
		}
		/// <summary>
		/// Delivers each query result once. The mapping is removed before the handler is invoked,
		/// and the handler runs while the lock is still held. The URL used to prepare results comes
		/// from the sending database.
		/// </summary>
		private void OnQueryResult(object sender, EventArgs<Pair<int, IList<QueryResult>>> e) {
			Database db = (Database)sender;
			lock (this) {
				int iQueryId = e.Value.value1;
				IList<QueryResult> listResults = e.Value.value2;
				if (_dicHandlersByQueries != null && _dicHandlersByQueries.ContainsKey(iQueryId)) {
					EventHandler<EventArgs<IList<AddressSearchResult>>> ev = _dicHandlersByQueries[iQueryId];
					_dicHandlersByQueries.Remove(iQueryId);
					_dicQueriesByHandlers.Remove(ev);
					ev(this, new EventArgs<IList<AddressSearchResult>>(PrepareResults(db.Url, listResults)));
				}
			}
		}
		/// <summary>
		/// For each hit, takes the value of the Identifies column as a string and looks it up in
		/// the basic database. When a match is found, its Id and BoundingBox are written into the
		/// hit itself. Without a basic database or Identifies metadata for the URL, the hits are
		/// wrapped unchanged.
		/// </summary>
		private IList<AddressSearchResult> PrepareResults(ModelUrl url, IList<QueryResult> listResults) {
			IList<AddressSearchResult> listAddResults = new List<AddressSearchResult>();
			foreach (QueryResult result in listResults) {
				if (this._dicBasic.ContainsKey(url) && this._smdBasicId.ContainsKey(url)) {
					string strId = null;
					foreach (Pair<SemanticMetadata, object> pair in result.Values) {
						if (pair.value1.Function == SemanticFunction.Identifies) {
							strId = pair.value2?.ToString();
						}
					}
					if (!string.IsNullOrEmpty(strId)) {
						QueryResult qrResult = this._dicBasic[url].GetDataForId(strId);
						if (qrResult != null) {
							result.Id = qrResult.Id;
							result.BoundingBox = qrResult.BoundingBox;
						}
					}
				}
				listAddResults.Add(new AddressSearchResult(result));
			}
			return listAddResults;
		}
		#endregion

		/// <summary>
		/// Reads the address fields from the result values by their function. Street, house number
		/// and city use an "as string" cast, so non-string values become null. The zip uses
		/// ToString, so an integer zip becomes text.
		/// </summary>
		public class AddressSearchResult : QueryResult {
			public string Street { get; private set; }
			public string HouseNumber { get; private set; }
			public string City { get; private set; }
			public string Zip { get; private set; }

			internal AddressSearchResult(QueryResult result)
				: base(result) {
				foreach (Pair<SemanticMetadata, object> pair in result.Values) {
					switch (pair.value1.Function) {
					case SemanticFunction.Street:
						Street = (pair.value2 as string);
						break;
					case SemanticFunction.Housenumber:
						HouseNumber = (pair.value2 as string);
						break;
					case SemanticFunction.City:
						City = (pair.value2 as string);
						break;
					case SemanticFunction.ZipCode:
						Zip = pair.value2?.ToString();
						break;
					}
				}
			}

			/// <summary>
			/// Returns the Id, which PrepareResults may have replaced with the basic database's Id.
			/// </summary>
			public override string ToString() {
				return Id;
			}
		}
	}
}
