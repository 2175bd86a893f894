using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Properties;
using MelnoNo.BasicRuntime.Text;
using MelnoNo.BasicRuntime.XML;
using CityViewer.XML.Tools;
using log4net;
using Shared.Classes;
using Shared.XML;
using ModelPermission = Shared.XML.CompactCityFeature.ModelPermission;
using Shared.XML.CompactCityFeature;

namespace MelnoNo.BasicRuntime.Services
{
	/// <summary>
	/// Manages the availability of high level services for a model.
	/// </summary>
	public class ServiceManager
	{
		#region Event
		/// <summary>
		/// Event to request username and password for service activation
		/// </summary>
		internal event EventHandler<ServiceAccessArgs> PasswordRequest;
		#endregion

		#region Variables
		private const string PasswordEncryptionKey = "<PASSWORD_ENCRYPTION_KEY>";
		private const string MasterUsername = "servicemaster";
		private const string MasterPassword = "<MASTER_PASSWORD>";

		private readonly string _strApplicationId;
		private readonly List<string> _listModelApplicationIds;
		private readonly List<Type> _RefusedServices;
		private ApplicationFeatureRecord _selectedApplicationRecord;
		private IDictionary<string, UserFeatureRecord> _dicUserRecords;
		private CityModel _model;
		private readonly BasicRuntime _runtime;

		/// <summary>
		/// The permissions granted to the application for the loaded model.
		/// </summary>
		public IList<ModelPermission> Permissions { get; private set; }

		/// <summary>
		/// The expiration date of the loaded model.
		/// </summary>
		public DateTime ExpirationDate { get; private set; }

		/// <summary>
		/// The message to be shown when the model is opened.
		/// </summary>
		public string OpenMessage { get; private set; }

		/// <summary>
		/// Flag is true if the model requires a global access key.
		/// </summary>
		public bool GlobalKeyRequired { get; private set; }

		/// <summary>
		/// Flag is true if the model requires a user authentication.
		/// </summary>
		public bool UserKeyRequired { get; private set; }

		/// <summary>
		/// The services that are currently active.
		/// </summary>
		public IList<FeaturedService> ActiveServices { get; private set; }

		internal string ApplicationId { get { return _strApplicationId; } }

		protected BasicRuntime Runtime { get { return _runtime; } }

		protected CityModel Model { get { return _model; } }
		#endregion

		#region  Constructors
		/// <summary>
		/// listModelApplicationIds lists the application ids whose records in a model file grant
		/// this runtime access.
		/// </summary>
		protected internal ServiceManager(string strApplicationId, List<string> listModelApplicationIds, BasicRuntime runtime)
		{
			_strApplicationId = strApplicationId;
			_listModelApplicationIds = listModelApplicationIds;
			_runtime = runtime;
			_RefusedServices = new List<Type>();
		}
		#endregion

		#region Methods
		/// <summary>
		/// Initializes the service manager. Is usually internally called by the runtime when a model is loaded to initialize
		/// all services the model provides.
		/// </summary>
		/// <param name="strCcfFile">The melnono model that is loaded.</param>
		/// <param name="model">The scene graph of the loaded model</param>
		internal void Initialize(string strCcfFile, CityModel model)
		{
			_model = model;

			// ActiveServices should not be null in any case
			ActiveServices = new List<FeaturedService>().AsReadOnly();

			// load model file into memory
			XmlSerializer xml = CompactCityFeature.GetSerializer();
			CompactCityFeature ccf;
			using (Stream reader = new FileStream(strCcfFile, FileMode.Open, FileAccess.Read, FileShare.Read))
				ccf = (CompactCityFeature) xml.Deserialize(reader);
			
			// read features from .ccf file
			ExpirationDate = ccf.ModelFeatureRecord.ExpirationDate;
			OpenMessage = ccf.ModelFeatureRecord.OpenMsg;
			GlobalKeyRequired = !String.IsNullOrEmpty(ccf.ModelFeatureRecord.AccessKey);

			// get applicationrecord that is in use
			List<string> applicationIds = new List<string>();
			// The loop stops at the first record whose id is accepted. Ids of the records before
			// it are collected only for the error message below.
			foreach (ApplicationFeatureRecord applicationRecord in ccf.ApplicationRecords)
			{
				// no more than one authorization record should be matched
				if (_listModelApplicationIds.Contains(applicationRecord.Id))
				{
					// at this point, authorization is valid. Read all other features from .ccf file
					_selectedApplicationRecord = applicationRecord;

					// get the permissions granted to the .Stream
					Permissions = new List<ModelPermission>();
					foreach (string permission in _selectedApplicationRecord.Grant)
					{
						// try to parse this permission. It might not be availabel in this version of the runtime.
						// if so continue with other service permissions
						try
						{
							// Enum.Parse here is case-sensitive. If every grant name is unknown,
							// Permissions is empty but not null.
							object temp = Enum.Parse(typeof(ModelPermission), permission);
							Permissions.Add((ModelPermission)temp);
						}
						catch (Exception)
						{
						}
					}

					// read individual access limitations
					UserKeyRequired = applicationRecord.UserAuth;
					if (applicationRecord.UserAuth)
					{
						_dicUserRecords = new Dictionary<string, UserFeatureRecord>();
						foreach (UserFeatureRecord uR in ccf.UserRecords)
						{
							// User records without an AppId apply to every application, and
							// records for other applications are left out. A duplicate Name makes
							// Dictionary.Add throw ArgumentException and aborts Initialize.
							if (String.IsNullOrEmpty(uR.AppId) || (!String.IsNullOrEmpty(uR.AppId) && _listModelApplicationIds.Contains(uR.AppId)))
							_dicUserRecords.Add(uR.Name, uR);
						}
					}
					break;
				}
				applicationIds.Add(applicationRecord.Id);
			}

			// check expiration date
			if (ExpirationDate != DateTime.MinValue)
			{
				// The reference time is the latest of the local clock, internet time and every
				// creation or write time in the cache and settings folders, so a clock set back
				// does not extend the expiry. GetFileSystemEntries throws if either folder is
				// missing.
				DateTime dtemp = DateTime.Now;
				string refdir1 = CacheSettings.GetInstance().CurrentCachePath;
				string refdir2 = RuntimeConstants.GlobalSettingsPath;
				// get all folders and files in writing locations to find date of last write/change
				List<string> lsDateCheck = new List<string>(Directory.GetFileSystemEntries(refdir1));
				lsDateCheck.AddRange(Directory.GetFileSystemEntries(refdir2));

				// check internet
				DateTime dtInternetTime = Tools.GetInternetTime();
				if (dtInternetTime > dtemp)
					dtemp = dtInternetTime;

				// search through all files
				foreach (string strFile in lsDateCheck)
				{
					try
					{
						FileSystemInfo info;
						// Path.HasExtension decides between file and folder, so a file without an
						// extension is read through DirectoryInfo. Errors for single entries are
						// ignored.
						if (Path.HasExtension(strFile))
							info = new FileInfo(strFile);
						else
							info = new DirectoryInfo(strFile);

						DateTime dtMax = info.CreationTime > info.LastWriteTime ? info.CreationTime : info.LastWriteTime;
						if (dtMax > dtemp)
							dtemp = dtMax;
					}
					catch (Exception)
					{
					}
				}

				// Expiry is checked before authorization, so an expired model reports expiry even
				// to an application without clearance.
				if (ExpirationDate < dtemp)
					throw new ModelExpiredException(Resources.strModelExpired);
			}

			if (_selectedApplicationRecord == null)
			{
				// no application record matching (no authorization)
				StringBuilder authorizations = new StringBuilder();
				foreach (string application in applicationIds)
					authorizations.AppendLine("- " + application);
				// With no match the loop ran to its end, so every application id in the file is
				// listed as a "- id" line. The resource text carries literal \n sequences that
				// become real line breaks.
				throw new ServiceException(
					String.Format(Resources.strNoClearance, _strApplicationId, authorizations.ToString().Trim()).Replace("\\n", Environment.NewLine));
			}

			if (!string.IsNullOrEmpty(ccf.ModelFeatureRecord.AccessKey) && !_selectedApplicationRecord.UserAuth)
			{
				// access key required
				if (PasswordRequest != null)
				{
					ServiceAccessArgs args = new ServiceAccessArgs(false, true);
					PasswordRequest(this, args);
					// && binds tighter than ||. The password is rejected when it is empty, or when
					// it neither encrypts to the access key nor equals MasterPassword.
					if (String.IsNullOrEmpty(args.Password)
						|| (!PasswordEncryption.EncryptPassword(PasswordEncryptionKey, args.Password).Equals(ccf.ModelFeatureRecord.AccessKey))
						&& args.Password != MasterPassword)
						throw new ServiceException(Resources.strInvalidUsernameOrPassword);
				}
				else
					throw new ServiceException(Resources.strAccessKeyRequired);
			}

			if ((_selectedApplicationRecord != null) && _selectedApplicationRecord.UserAuth && String.IsNullOrEmpty(ccf.ModelFeatureRecord.AccessKey))
			{
				// user access required
				if (PasswordRequest != null)
				{
					ServiceAccessArgs args = new ServiceAccessArgs(true, true);
					PasswordRequest(this, args);
					// check authentification
					if (String.IsNullOrEmpty(args.Password) || string.IsNullOrEmpty(args.Username))
						throw new ServiceException(Resources.strInvalidUsernameOrPassword);
					// A matching master pair returns before the user lookup and the validity
					// period check.
					if (args.Username == MasterUsername && args.Password == MasterPassword) return;

					UserFeatureRecord uR;
					// _dicUserRecords exists here because UserAuth built it above, and Username
					// was checked for null or empty, so TryGetValue cannot throw.
					_dicUserRecords.TryGetValue(args.Username, out uR);
					if (uR == null)
						throw new ServiceException(Resources.strInvalidUsernameOrPassword);

					// check if the period of validity of this UserRecord is ok
					if (uR.Begin != DateTime.MinValue && uR.End != DateTime.MinValue)
						if (uR.Begin > DateTime.Now || uR.End < DateTime.Now)
							throw new ServiceException(Resources.strInvalidUsernameOrPassword);

					// Passwords are compared in encrypted form against the value stored in the
					// record.
					if (!PasswordEncryption.EncryptPassword(PasswordEncryptionKey, args.Password).Equals(uR.Password))
						throw new ServiceException(Resources.strInvalidUsernameOrPassword);

				}
				else
					throw new ServiceException(Resources.strAccessKeyRequired);
			}
		}

		protected MelnoNo.BasicRuntime.Overlays.IOverlayFactory GetOverlayFactory()
		{
			return _model.OverlayManager;
		}

		protected TextRenderingManager GetTextManager()
		{
			return _model.TextManager;
		}

		/// <summary>
		/// Activates the service and returns a reference to it. The user and therefore the calling 3D application must remember
		/// the service reference in order to deactivate it. Please note that this method may only be called after a model has been loaded.
		/// Otherwise a ServiceException will be thrown.
		/// If the service is not allowed to be used, a null reference will be returned.
		/// </summary>
		/// <typeparam name="T">Type of the service to be activated.</typeparam>
		/// <returns>An instance of the requested Service type.</returns>
		public T TryActivateService<T>() where T : FeaturedService
		{
			return GetService<T>(false);
		}

		/// <summary>
		/// Activates the service and returns a reference to it. The user and therefore the calling 3D application must remember
		/// the service reference in order to deactivate it. Please note that this method may only be called after a model has been loaded.
		/// Otherwise a ServiceException will be thrown.
		/// If the service is not allowed to be used, an exception will be thrown.
		/// </summary>
		/// <typeparam name="T">Type of the service to be activated.</typeparam>
		/// <returns>An instance of the requested Service type.</returns>
		public T ActivateService<T>() where T : FeaturedService
		{
			return GetService<T>(true);
		}

		/// <summary>
		/// Creates a <seealso cref="FeaturedService"/> of the specified type.
		/// </summary>
		/// <param name="bThrowNotSupportedException">Specifies whether an exception is to be thrown, should the service being
		/// unsupported by the this runtime library.</param>
		/// <typeparam name="T">Type of the service to be started.</typeparam>
		/// <returns>Returns instance or <code> null</code> if permission is missing and <code>bThrowNotSupportedException
		/// </code> is set to <code>false</code>.</returns>
		/// <exception cref="System.NotSupportedException">Thrown, if the specified service type is not permitted for use.</exception>
		protected virtual T GetService<T>(bool bThrowNotSupportedException) where T : FeaturedService
		{
			FeaturedService service = null;

			// Both are set only by a successful Initialize and nulled by Reset, so calls before
			// Initialize or after Reset throw here.
			if (ActiveServices == null || Permissions == null)
				throw new Exception(Resources.strServiceManagerNotInitialized);//#7013: ServiceExceptions->Exceptions

			Type requestedServiceType = typeof(T);

			// check if service is already active
			foreach (FeaturedService activeService in ActiveServices)
				if (requestedServiceType == activeService.GetType())
					return (T)activeService;
				
			// check permissions which enable to start the requested service
			if (typeof(T) == typeof(WebAddressSearchService) && Permissions.Contains(ModelPermission.ADDRESSSEARCH))
				service = new WebAddressSearchService(_model);
			else if (typeof(T) == typeof(OsmAddressInfoService) && Permissions.Contains(ModelPermission.WFSQUERY))
				service = new OsmAddressInfoService(_model, 0d, 0d);
			else if (typeof(T) == typeof(ObjectSearchService) && Permissions.Contains(ModelPermission.OBJECTSEARCH))
				service = new ObjectSearchService(_model);
			else if (typeof(T) == typeof(MeasuringService) && Permissions.Contains(ModelPermission.MEASURING))
				service = new MeasuringService(_model, _runtime);
			else if (typeof(T) == typeof(ObjectIdService) && Permissions.Contains(ModelPermission.INFO))
				service = new ObjectIdService(_model);
			else if (typeof(T) == typeof(ObjectConcealmentService) && Permissions.Contains(ModelPermission.CONCEALMENT))
				service = new ObjectConcealmentService(_model);
			else if (typeof(T) == typeof(AddressSearchService) && Permissions.Contains(ModelPermission.ADDRESSSEARCH))
				service = new AddressSearchService(_model);
			else if (typeof(T) == typeof(ObjectPropertyService) && Permissions.Contains(ModelPermission.ATTRIBUTES))
				service = new ObjectPropertyService(_model);
			else if (typeof(T) == typeof(PoiService) && Permissions.Contains(ModelPermission.POISEARCH))
				service = new PoiService(_model);
			else if (typeof(T) == typeof(StereoService) && Permissions.Contains(ModelPermission.STEREO))
				service = new StereoService(_model);
			else if (typeof(T) == typeof(HighlightingService))
				service = new HighlightingService(_model);
			else if (typeof(T) == typeof(ShadowSimulationService) && Permissions.Contains(ModelPermission.SHADOW))
				service = new ShadowSimulationService(_model, _runtime);
			else if (typeof(T) == typeof(DisplayFilterService) && Permissions.Contains(ModelPermission.DISPLAYFILTER))
				service = new DisplayFilterService(_model);
			else if (typeof(T) == typeof(FlightService))
				service = new FlightService(_model, _runtime);
			else if (typeof(T) == typeof(GeometryService) && Permissions.Contains(ModelPermission.MEASURING))
				service = new GeometryService(_model);
			else if (typeof(T) == typeof(PanoramaService) && Permissions.Contains(ModelPermission.PANORAMA))
				service = new PanoramaService(_model, _model.PanoramaManager);
			else if (typeof(T) == typeof(PointcloudService) && Permissions.Contains(ModelPermission.POINTCLOUD))
				service = new PointcloudService(_model, _model.PointCloudManager);
			else if (typeof(T) == typeof(ExportService) && Permissions.Contains(ModelPermission.ATTRIBUTES))
				service = new ExportService(_runtime.Camera, _model);
			else if (typeof(T) == typeof(OverlayService) && Permissions.Contains(ModelPermission.OVERLAY))
				service = new OverlayService(_model);
			
			// if we haven't found a matching Service by now, there isn't any2
			if (service == null)
				ThrowNotSupportedException(bThrowNotSupportedException, requestedServiceType);
			else
				AddService(service);

			return (T)service;
		}

		protected virtual void ThrowNotSupportedException(bool bThrowNotSupportedException, Type type)
		{
			// Each refused type is logged once per ServiceManager. Reset does not clear this list.
			if (!_RefusedServices.Contains(type))
			{
				// Write to log that the service is not allowed
				LogManager.GetLogger(GetType()).Info(Resources.strServiceNotAllowed + ": " + type);
				_RefusedServices.Add(type);
			}
			if (bThrowNotSupportedException)
				throw new NotSupportedException(Resources.strServiceNotAllowed);
		}

		protected void AddService(FeaturedService service)
		{
			// Copy-on-write: a new read-only list is published, so code enumerating the previous
			// ActiveServices is not affected.
			List<FeaturedService> list = new List<FeaturedService>(ActiveServices);
			list.Add(service);
			ActiveServices = list.AsReadOnly();
		}
		#endregion

		#region Resetting
		/// <summary>
		/// Deactivates all Services.
		/// </summary>
		internal void Reset()
		{
			// dereference reset service permissions
			if (Permissions != null)
			{
				Permissions.Clear();
				Permissions = null;
			}

			if (_dicUserRecords != null)
			{
				_dicUserRecords.Clear();
				_dicUserRecords = null;
			}

			// destroy instantiated services
			if (ActiveServices != null)
			{
				foreach (FeaturedService service in ActiveServices)
				{
					service.Dispose();
				}
				ActiveServices = null;
			}
			
			// set further properties back to default
			ExpirationDate = DateTime.MinValue;
			GlobalKeyRequired = false;
			UserKeyRequired = false;
			_selectedApplicationRecord = null;
			// After Reset, GetService throws until Initialize runs again.
			_model = null;
		}

		/// <summary>
		/// Disposes this instance
		/// </summary>
		internal void Dispose()
		{
			Reset();
		}
		#endregion
	}
}
