using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using NorsaLix.BaseKit.DAL;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Notifications;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Views.OnBoarding;
using XLabs.Ioc;
using NorsaLix.BaseKit.Services.Impl.Requests;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Services.Impl
{
	/// <summary>
	/// Keeps device records, tokens, replacement records and the location tree in a local SQLite
	/// file, and routes config and setup loads to the online or offline repository by the current
	/// transfer mode.
	/// </summary>
	public class OnBoardingComponentService : IOnBoardingComponentService, ISynchService
	{
		IoTDeviceCommunicationHandler _iotDevice;
		OnBoardingConfig _config;

		SQLiteConnection conn;

		ITMatixClient _norsaLixClient;
		ICertificateService _certService;

		IRepository _offlineRepo;
		IRepository _onlineRepo;
		DataTransferMode _transferMode;
		public IDeviceCommunication Device => _iotDevice ?? (_iotDevice = new IoTDeviceCommunicationHandler(_config));

		private ITMatixClient Client => _norsaLixClient ?? (_norsaLixClient = Resolver.Resolve<ITMatixClient>());

		private ICertificateService CertificatService => _certService ?? (_certService = new WebCertificateService());

		// Choose the repository that will be used to execute the CRUD transactions
		private IRepository CurrentDataRepo => _transferMode == DataTransferMode.Online ? _onlineRepo : _offlineRepo;


		public OnBoardingComponentService()
		{
			
		}

		/// <summary>
		/// Must run before any method that touches conn; the fallbacks in SaveEntry, LoadEntry and
		/// SynchLocations call it again, so it only opens the connection and repositories once.
		/// </summary>
		public void InitComponent()
		{
			var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			if (conn == null)
			{
				conn = new SQLiteConnection(Path.Combine(documentsPath, "data.db"),
					SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false);
			}
			conn.CreateTable<ExtendedDeviceGroup>();
			conn.Table<ExtendedDeviceGroup>().Count(); //We need to access the created SQLite table.

			if (_offlineRepo == null)
				_offlineRepo = new FileRepo();
			if (_onlineRepo == null)
				_onlineRepo = new PortalRepo();

			// Every call resets the mode to offline, including the recovery calls from SaveEntry,
			// LoadEntry and SynchLocations.
			_transferMode = DataTransferMode.Offline;

			conn.CreateTable<Token>();
			conn.CreateTable<DeviceRecord>();
			conn.CreateTable<ReplacementRecord>();
			conn.CreateTable<ExtendedDeviceGroup>();
		}

		public void SwitchOnlineMode(bool mode)
		{
			_transferMode = mode ? DataTransferMode.Online : DataTransferMode.Offline;
		}

		public Token GenerateToken()
		{
			return new Token() {Generated = DateTime.Now, Value = Guid.NewGuid()};
		}

		public async Task<OnBoardingConfig> LoadConfig(string key)
		{
			_config = await CurrentDataRepo.Load<OnBoardingConfig>(key);
			Device.Config = _config;
			return _config;
		}

		public async Task<DeviceSetup> LoadDeviceSetup(string deviceSetup)
		{
			return await CurrentDataRepo.Load<DeviceSetup>(deviceSetup);
		}

		/// <summary>
		/// If the insert throws, the table is created and the insert is tried once more; a second
		/// failure propagates.
		/// </summary>
		public int SaveTokensToDb(IEnumerable<Token> tokens)
		{
			try
			{
				return conn.InsertAll(tokens);
			}
			catch (Exception e)
			{
				conn.CreateTable<Token>();
				return conn.InsertAll(tokens);
			}

		}

		public IEnumerable LoadToken()
		{
			return conn.Table<Token>().ToList();
		}

		public async Task<List<Certificate>> LoadCertificates(bool reload)
		{
			List<Certificate> certs = new List<Certificate>();
			// Throws if no configuration was loaded, since _config is dereferenced without a
			// check.
			foreach (var cert in _config.Device.CertificatsUrl)
			{
				Certificate certificate = await CurrentDataRepo.Load<Certificate>(cert.Key);
				certs.Add(certificate);
			}

			return certs;
		}

		/// <summary>
		/// Only checks that the offline repository has an item under the key, not that it matches
		/// the backend.
		/// </summary>
		public async Task<bool> IsUp2Date<T>(string key = "default") where T : class
		{
			var item = await _offlineRepo.Load<T>(key);
			return item == null ? false : true;
		}

		public async Task<UpdateInfo<List<T>>> SyncDataToTheServer<T>()
			where T : BaseRecord, new()
		{

			var data = conn.Table<DeviceRecord>().ToList();
			List<DeviceRecord> successfulTransfered = new List<DeviceRecord>();

			int transferedDeviceRecords = 0;
			try
			{
				// The "default" certificate's Id becomes the Ecosystem of every device; if it is
				// missing, the loop throws on the first record and all records are kept.
				var cert = await _offlineRepo.Load<Certificate>("default");
				for (int i = 0; i < data.Count; ++i)
				{
					FinishedDevice fd = new FinishedDevice
					{
						AccessToken = data[i].Token1.ToString("N"),
						CertificatePassword = data[i].Token2.ToString("N"),
						Name = data[i].ID,
						Ecosystem = cert.Id
					};
					await CertificatService.SaveDevice(fd);

					// This is a URL fix. At backend is the ID from device_group, instead of the name
					if (data[i].SensorName != null)
					{
						var deviceGroup = await _onlineRepo.Load<ExtendedDeviceGroup>(x => x.Name == data[i].SensorName);
						if (deviceGroup != null)
						{
							data[i].SensorId = deviceGroup.Id;
						}
					}

					// A record leaves the local table only after the backend save returns a
					// positive result, so failed records are retried on the next sync.
					var result = await _onlineRepo.Save<DeviceRecord>(data[i].ID, data[i]);
					if (result > 0)
					{
						conn.Delete(data[i]);
						successfulTransfered.Add(data[i]);
					}

					transferedDeviceRecords++;
				}

				// Data is null unless T is DeviceRecord, because the "as" cast fails for other
				// types.
				return new UpdateInfo<List<T>>
				{
					State = UpdateState.OK,
					Message = String.Empty,
					Data = successfulTransfered as List<T>
				};
			}
			catch (HttpRequestException httpEx)
			{
				return new UpdateInfo<List<T>>
				{
					State = UpdateState.Abort,
					Message = httpEx.Message
				};
			}
			catch (Exception ex)
			{
				return new UpdateInfo<List<T>>
				{
					Message = ex.Message,
					State = UpdateState.Abort
				};
			}
		}

		public Task<bool> Data2Send()
		{
			List<DeviceRecord> records = conn.Table<DeviceRecord>().ToList();
			if (records.Count > 0)
			{
				// Only records with a LocationId other than zero count as data to send.
				var neededTransferDataWithLocation = records.Where(x => x.LocationId != 0).Count();
				if (neededTransferDataWithLocation > 0)
				{
					return Task.Run(() => true);
				}
			}

			return Task.Run(() => false);
		}

		public async Task<UpdateInfo<int>> SynchCertifiactes()
		{
			return await Sync<Certificate>();
		}

		private async Task<UpdateInfo<int>> Sync<T>()
		{
			try
			{
				await ProcessSync<T>();
				return new UpdateInfo<int>() { State = UpdateState.OK, Message = string.Empty };
			}
			catch (HttpRequestException httpEx)
			{
				return new UpdateInfo<int>() { State = UpdateState.Abort, Message = httpEx.Message };
			}
			catch (Exception ex)
			{
				return new UpdateInfo<int>() { State = UpdateState.Abort, Message = ex.Message };
			}
		}

		/// <summary>
		/// Dispatches on the runtime type; any other type does nothing and still reports OK.
		/// </summary>
		private async Task ProcessSync<T>()
		{
			Type t = typeof(T);
			if (t == typeof(DeviceSetup))
			{
				var setup = await _onlineRepo.Load<DeviceSetup>("default");
				if (setup != null)
					await _offlineRepo.Save<DeviceSetup>("default", setup);
			}
			else if (t == typeof(OnBoardingConfig))
			{
				var config = await _onlineRepo.Load<OnBoardingConfig>("default");
				if (config != null)
				{
					await _offlineRepo.Save<OnBoardingConfig>("default", config);
					_config = config;
				}
				else
				{
					// If the backend gives no configuration, the cached copy is used so
					// certificate sync can still run.
					_config = await _offlineRepo.Load<OnBoardingConfig>("default");
				}
			}
			else if (t == typeof(Certificate))
			{
				if (_config == null)
				{
					throw new Exception("Configuration not loaded");
				}
				
				foreach (KeyValuePair<string, string> item in _config.Device.CertificatsUrl)
				{
					Certificate cert = await _onlineRepo.Load<Certificate>(item.Key);
					if (cert != null)
						await _offlineRepo.Save<Certificate>(item.Key, cert);
				}
			}
			else if (t == typeof(ServiceMapping))
			{
				// The mapping hast to be synchronized from the portal, therefore we load a available mapping from the dto for the synchronization process.
				var backEndMapping = await _offlineRepo.Load<ServiceMapping>("default");
				// The cached mapping is handed to the portal first, because loading the mapping
				// itself needs the service URLs.
				if (_onlineRepo is PortalRepo)
					(_onlineRepo as PortalRepo).WebServiceMapping = backEndMapping;
				var mapping = await _onlineRepo.Load<ServiceMapping>("default");
				if (mapping != null)
				{
					//At this point the online repo contains all required tags
					await _offlineRepo.Save<ServiceMapping>("default", mapping);
					if (_onlineRepo is PortalRepo)
						(_onlineRepo as PortalRepo).WebServiceMapping = mapping;
				}
			}
			
		}

		public async Task<UpdateInfo<int>> SynchBackURLs()
		{
			return await Sync<ServiceMapping>();
		}

		public async Task<UpdateInfo<int>> SynchConfiguration()
		{
			return await Sync<OnBoardingConfig>();
		}

		public async Task<UpdateInfo<int>> SynchDeviceSetup()
		{ 
			return await Sync<DeviceSetup>();
		}

		public async Task SaveDeviceSetup(DeviceSetup setup, string key = "default")
		{
			await CurrentDataRepo.Save<DeviceSetup>(key, setup);
		}

		public int SaveEntry(DeviceRecord device)
		{
			try
			{
				return conn.InsertOrReplace(device);
			}
			catch (SQLiteException e)
			{
				//This should never be happen, but if it happens we can be prepared. 
				if (e.Message.StartsWith("no such table"))
				{
					InitComponent();
					return conn.InsertOrReplace(device);
				}
				return -1;
			}
		}

		public DeviceRecord LoadEntry(string ssid)
		{
			try
			{
				return conn.Find<DeviceRecord>(ssid);
			}
			catch (SQLiteException)
			{
				//This should never be happen, but if it happens we can be prepared. 
				InitComponent();
				return conn.Find<DeviceRecord>(ssid);
			}
		}

		public List<DeviceRecord> LoadAllDevices()
		{
			return conn.Table<DeviceRecord>().ToList();
		}

		public async Task<int> SaveDeviceGroup(ExtendedDeviceGroup deviceGroup)
		{
			int id = 0;
			// Offline groups get negative ids counting down: with -1 and -3 stored, the next new
			// group gets -4.
			if (_transferMode == DataTransferMode.Offline)
			{
				//There is no communication with the backend needed. Save data in the local DB and do the communication later
				if (deviceGroup.Id == 0)
				{
					var maxIdQuery = conn.Table<ExtendedDeviceGroup>().Where(group => group.Id < 0);
					if (maxIdQuery != null && maxIdQuery.Any())
						deviceGroup.Id = maxIdQuery.Min(group => group.Id) - 1; //Give every offline-DeviceGroup a new ID
					else
						deviceGroup.Id = -1;
				}
				else
				{
					// Marks an existing group so SynchLocations sends it even though it already
					// has an online id.
					deviceGroup.ContentChanged = true;
				}

				//Rules for deleting and renaming only offline added elements:
				deviceGroup.CanUIDeleteOffline = true;
				deviceGroup.CanUIRenameOffline = true;

				//ParentUUID is for internal uses. This provides the possibility to save an deviceGroup without the
				//changed ParentID. The ParentID can changed in this code. So we use the ParentUUID to get the parent
				//DeviceGroup, independent if the ParentId is already synchronized with the backend or not
				var parentExtendedDevice = conn.Table<ExtendedDeviceGroup>().Where(group => group.Id == deviceGroup.ParentId).FirstOrDefault();
				if (parentExtendedDevice != null)
				{
					deviceGroup.TemporaryParentUUID = parentExtendedDevice.UUID;
				}

				conn.InsertOrReplace(deviceGroup);

				id = (int)deviceGroup.Id;
			}
			else if (_transferMode == DataTransferMode.Online)
			{
				id = await _onlineRepo.Save<ExtendedDeviceGroup>(deviceGroup.Name, deviceGroup);

				if (id > 0)
				{
					deviceGroup.Id = id;
					conn.InsertOrReplace(deviceGroup);
				}
				else
				{
					//Use no online connection with the same device group as before
					SwitchOnlineMode(false);
					// A failed online save switches to offline and retries once, so the group is
					// stored locally with a negative id.
					return await SaveDeviceGroup(deviceGroup);
				}
			}

			//Return the id of the saved device group
			return id;
		}

		public async Task<List<ExtendedDeviceGroup>> LoadDeviceGroups()
		{
			if (_transferMode == DataTransferMode.Offline)
			{
				return await Task.Run(() =>
				{
					return conn.Table<ExtendedDeviceGroup>().ToList();
				});
			}
			else
			{
				return await _onlineRepo.LoadAll<ExtendedDeviceGroup>();
			}
		}

		/*
		 * Recursive function that returns the whole DeviceGroup subtree
		 * Only to use in offline-mode
		 * Null if no element was found
		 */
		private ExtendedDeviceGroup LoadDeviceGroupsFromSQLite(long id)
		{
			ExtendedDeviceGroup group = null;
			try
			{
				group = conn.Table<ExtendedDeviceGroup>().Where(x => x.Id == id).FirstOrDefault();
				if (group != null)
				{
					group.Children = new List<ExtendedDeviceGroup>();
					var children = conn.Table<ExtendedDeviceGroup>().Where(x => x.ParentId == id).ToList();
					if (children != null && children.Any())
					{
						foreach (var child in children)
						{
							group.Children.Add(LoadDeviceGroupsFromSQLite(child.Id));
						}
					}
				}
			}
			catch (Exception e)
			{
				group.Children = new List<ExtendedDeviceGroup>();
			}

			return group;
		}

		/*
		 * Synchonize the Locations and send offline locations to the backend
		 */
		public async Task<ExtendedDeviceGroup> SynchLocations(int id)
		{
			var onlineGroups = await _onlineRepo.Load<ExtendedDeviceGroup>(id.ToString());

			if (onlineGroups != null && onlineGroups.Id != 0)
			{
				//Online Location are present
				SwitchOnlineMode(true);

				bool synched = false;

				//1. Send all device groups that are not synchronized with the backend (Id < 0)
				var newLocalGroups = conn.Table<ExtendedDeviceGroup>().Where(dg => dg.Id < 0).
											OrderByDescending(dg => dg.Id).ToDictionary(dg => dg.Id);
				if (newLocalGroups != null && newLocalGroups.Any())
				{
					foreach (var localGroup in newLocalGroups.Values)
					{
						if (localGroup.ParentId != null && localGroup.ParentId < 0)
						{
							//Parent has not an online id, we have to set the id to the new online id
							localGroup.ParentId = newLocalGroups[(long)localGroup.ParentId].Id;
						}
						var newGroupDeviceId = await SaveDeviceGroup(localGroup);
						localGroup.Id = newGroupDeviceId;
					}

					synched = true;
				}

				//2. Send all device groups that are changed, although they have an online id
				var changedOnlineDeviceGroups = conn.Table<ExtendedDeviceGroup>().Where(dg => dg.ContentChanged == true);
				if (changedOnlineDeviceGroups != null && changedOnlineDeviceGroups.Any())
				{
					foreach (var deviceGroup in changedOnlineDeviceGroups)
					{
						await SaveDeviceGroup(deviceGroup);
					}
					synched = true;
				}

				//Load online-state again (new ids got assigned because of the inserts)
				if (synched)
				{
					// Reloads the tree so the local copy takes the ids the backend assigned.
					onlineGroups = await _onlineRepo.Load<ExtendedDeviceGroup>(id.ToString());
				}

				//A failed save switched to offline mode, so keep the local groups that were not sent
				if (_transferMode == DataTransferMode.Offline)
					return LoadDeviceGroupsFromSQLite(id);

				//3. First the unsynchronized groups (id < 0) were sent, then the (out of synch) DeviceGroups with an online ID.
				//   Afterwards the local DeviceGroups are replaced by the online DeviceGroups.
				try
				{
					// Every local change was sent above, so the local groups are replaced by the
					// backend tree.
					conn.DeleteAll<ExtendedDeviceGroup>();
				}
				catch (SQLiteException)
				{
					//Necessary for hotfix installations that already have an initialized server tag but no loaded SQLite tables
					InitComponent();
					conn.DeleteAll<ExtendedDeviceGroup>();
				}

				await SaveDeviceGroupTreeToSQLite(onlineGroups);
			}
			else
			{
				SwitchOnlineMode(false);
			}

			// In offline mode this returns the local subtree, which may still hold negative ids.
			return LoadDeviceGroupsFromSQLite(id);
		}

		//Save a unsynchronized tree structure of device groups to the local DB
		private async Task SaveDeviceGroupTreeToSQLite(ExtendedDeviceGroup group)
		{
			if (group != null)
			{
				if (group.Children != null)
				{
					foreach (var child in group.Children)
					{
						// Children are written before their parent; each row is stored by
						// InsertOrReplace.
						await SaveDeviceGroupTreeToSQLite(child);
					}
				}

				conn.InsertOrReplace(group);
			}
		}

		public async Task<bool> DeleteDeviceGroup(ExtendedDeviceGroup group)
		{
			bool result = false;
			// Groups with a negative id were never sent, so they are only removed locally.
			if (group.Id >= 0)
				result = await _onlineRepo.Delete<ExtendedDeviceGroup>(group);
			else
				result = true;

			if (result == true)
				conn.Delete<ExtendedDeviceGroup>(group.UUID);

			return result;
		}

		/*
		 * Load the DeviceReplacement with the given oldDevice and newDevice ids from the SQLite DB
		 */
		public ReplacementRecord LoadReplacementRecord(string oldDevice, string newDevice)
		{
			var devices = conn.Table<ReplacementRecord>()
							.Where(x => x.OldDeviceId == oldDevice && x.NewDeviceId == newDevice).ToList();

			if (devices != null && devices.Count > 0)
			{
				return devices.First();
			}

			return null;
	    }

		/*
		 * Save the ReplacementRecord. This is necessary when one of the two devices is "unavailable".
		 * The replacement will be executed, when the device comes available.
		 */
		public void SaveReplacement(ReplacementRecord record)
		{
			conn.InsertOrReplace(record);
		}

		/*
		 * Is used when the new device is already on-boarded and a new, replacing device is created. This will not
		 * be executed when the new IoT-Tag/Name is already in the device list.
		 */
		public async Task<int> CreateNewDeviceForReplacement(DeviceRecord device, string oldDeviceName)
		{
			//First dependency on VTiger naming mechanisms (Timekeeper = IoT-ID)

			//Get the old device (Timekeeper) from the backend
			var deviceURL = DefaultSettings.DevicesUrl + $"?name={oldDeviceName}";
			var responseDevice = await Client.GetDataAsync<ListResponse<DeviceDto>>(deviceURL);

			// Throws if the backend returns no device with the old name.
			var oldId = responseDevice.ResultList[0].Id;

			//Second dependency on VTiger logic: new Device does not need FeatureGroups or most of the properties
			string url = DefaultSettings.DevicesUrl + $"{oldId}/";
			await Client.GetDataAsync<DeviceDetailResponse>(url);
			long[] featureGroups = new long[] { };

			DeviceCreationRequest requestItem = new DeviceCreationRequest()
			{
				Id = device.ID,
				TcuOnboardID = device.ID,
				Enabled = true,
				TcuType = 7,
				Interval = 1,
				FeatureGroups = featureGroups,
				Groups = new List<DeviceCreationRequest.DeviceGroup>()
			};


			var response = await Client.PostDataAsync<DeviceCreationRequest, AbstractResponse>(DefaultSettings.DeviceGroupCreation, requestItem);

			// Returns 0 on a single error or an error list, after sending a "Notify" message, and
			// 1 otherwise.
			if (response.Error != null)
			{
				//Send info message, because this is a potential error
				MessagingCenter.Send<InformationMessage>(new InformationMessage() { Title = requestItem.TcuOnboardID, Data = response.Error.ErrorDescription }, "Notify");

				return 0;
			}
			else if (response.Errors != null && response.Errors.Count() > 0)
			{
				//Send info message, because this is a potential error
				MessagingCenter.Send<InformationMessage>(new InformationMessage() { Title = requestItem.TcuOnboardID, Data = response.Errors[0].Message }, "Notify");

				return 0;
			}

			return 1;
		}

		public int DeleteEntry<T>(T entry)
			where T : BaseRecord
		{
			int result = 0;
			// Deletes only in offline mode; in online mode nothing is removed and 0 is returned.
			if (_transferMode == DataTransferMode.Offline)
			{
				result = conn.Delete(entry);
			}
			return result;
		}

		public async Task<AbstractResponse> SendReplacementToBackend(string url)
		{
			return await Client.PostDataAsync<EmptyRequest, AbstractResponse>(url, new EmptyRequest());
		}
	}
}
