/*
 * Holds the signed-in user's session state: credentials, company, contact details, applications
 * info, current app, language and device selections. Each value is persisted under a fixed key
 * through IDataPersistenceService, which is resolved lazily from the XLabs Resolver. Save writes
 * the values, Load reads them back and guarantees Credentials is non-null, and Clear,
 * ClearCredentialsAndApps and ClearApplicationsCache each delete a different subset. The
 * applications info key is derived from CurrentCompany.CompanyKey, so a company must be set before
 * that value is saved or loaded. Device selections sit in one static dictionary shared by all
 * instances, and each selection is also copied into the key-value store.
 */
using System;
using System.Collections.Generic;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using XLabs.Caching;
using XLabs.Ioc;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using System.IO;

namespace NorsaLix.BaseKit
{
    public class ApplicationData
    {
        /// <summary>
        /// Path of the serialized <see cref="Credentials" />.
        /// </summary>
        private const string pathCredentials = "credentials";

        /// <summary>
        /// Key for SSOCredentials; Save writes it, Load reads it, and both Clear and
        /// ClearCredentialsAndApps delete it.
        /// </summary>
        private const string pathSSOCredentials = "sso_credentials";

        /// <summary>
        /// Path of the serialized <see cref="Company" />.
        /// </summary>
        private const string pathCompany = "company";

        /// <summary>
        /// Path of the serialized Customer UUID.
        /// </summary>
        private const string customeruuid = "customer_uuid";

        /// <summary>
        /// Path of the serialized User Email.
        /// </summary>
        private const string pathUserEmail = "user_email";        

        /// <summary>
        /// Path of the serialized Phone.
        /// </summary>
        private const string pathUserPhone = "user_phone";
        
        /// <summary>
        /// Path of the serialized Id.
        /// </summary>
        private const string pathUserId = "user_id"; 
        
        /// <summary>
        /// Prefix of the serialized <see cref="ApplicationsInfo" />.
        /// </summary>
        public const string pathApplicationsInfo = "applications_info_";

        /// <summary>
        /// Key for the static device-selection dictionary; SelectDevice and Save write it and Load
        /// reads it. No clear method here deletes it, and its name matches none of the
        /// ClearApplicationsCache rules, so selections survive Clear.
        /// </summary>
        public const string pathActiveDevices = "active_devices";

        /// <summary>
        /// Path of the serialized <see cref="CurrentApp" />.
        /// </summary>
        public const string pathCurrentApp = "current_app";

        /// <summary>
        /// Key for UserLanguage; Clear deletes it, while ClearCredentialsAndApps keeps it.
        /// </summary>
        public const string pathAppLanguage = "app_language";            

        /// <summary>
        /// Backing field for the lazily resolved service; null until the matching property is first
        /// read.
        /// </summary>
        private IDataPersistenceService dataPersistenceService;
        private IKeyValueStoreService keyValueStoreService;      

		/// <summary>
		/// Assigned only inside ClearApplicationsCache, so it is null until that method has run
		/// once.
		/// </summary>
		protected IAsyncSimpleCache Cache { get; private set; }

		/// <summary>
        /// Gets or sets the <see cref="DTOs.Credentials" />.
        /// </summary>
        /// <value>The user's login credentials.</value>
        public Credentials Credentials { get; set; }

        /// <summary>
        /// Persisted under its own key, separately from Credentials, and restored by Load without
        /// any null fallback.
        /// </summary>
        public SSOCredentials SSOCredentials { get; set; }
        /// <summary>
        /// Gets or sets the selected <see cref="Company" />.
        /// </summary>
        /// <value>The <see cref="Company" /> to log in to.</value>
        public Company CurrentCompany { get; set; }

        /// <summary>
        /// Gets or sets the user's email.
        /// </summary>
        /// <value>The user's email.</value>
        public string UserEmail { get; set; }                

        /// <summary>
        /// Gets or sets the user's phone.
        /// </summary>
        /// <value>The user's phone.</value>
        public string UserPhone { get; set; }

        /// <summary>
        /// Gets or sets the customer UUID.
        /// </summary>
        /// <value>Customer UUID</value>
        public string CustomerUUID { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="DTOs.ApplicationsInfo" />.
        /// </summary>
        /// <value>The <see cref="ApplicationsInfo" /> of the <see cref="Company" />.</value>
        public ApplicationsInfo ApplicationsInfo { get; set; }

        /// <summary>
        /// Gets or sets the user's Id.
        /// </summary>
        /// <value>The user's Id.</value>
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="CurrentApp" />.
        /// </summary>
        /// <value>The current application of the <see cref="Company" />.</value>
        public LandaRialication CurrentApp { get; set; }

        /// <summary>
        /// Static, so every ApplicationData instance shares one set of selections, and Load
        /// replaces it for all of them. Keys are CurrentCompany.CompanyKey + "_" + appId; for
        /// example, company key "C1" and app "7" give "C1_7". After SelectDevice(appId, null) a key
        /// can map to null, so having the key and having a non-null device are separate conditions.
        /// </summary>
        private static Dictionary<string, DeviceDto> ActiveDevices { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="UserLanguage" />This is language selected by the user.
        /// </summary>
        /// <value>Users Selected language</value>
        public string UserLanguage { get; set; }

        /// <summary>
        /// True only when Credentials exists and both UserName and Password contain non-whitespace
        /// text. ClearCredentialsAndApps nulls both fields, which makes this false while keeping
        /// the Credentials object.
        /// </summary>
        public bool IsCredentialsAvailable
        {
            get { return Credentials != null && !string.IsNullOrWhiteSpace(Credentials.Password) && !string.IsNullOrWhiteSpace(Credentials.UserName); }
        }

        /// <summary>
        /// Resolves IDataPersistenceService from the XLabs Resolver on first read and reuses the
        /// cached instance afterwards, so the container must be set up before any persistence
        /// method runs.
        /// </summary>
        private IDataPersistenceService DataPersistenceService
        {
            get
            {
                if (dataPersistenceService == null)
                {
                    dataPersistenceService = Resolver.Resolve<IDataPersistenceService>();
                }

                return dataPersistenceService;
            }
        }

        /// <summary>
        /// Same lazy resolve-once pattern, but public, so other code can reach the key-value store
        /// through this object.
        /// </summary>
        public IKeyValueStoreService KeyValueStoreService
        {
            get
            {
                if (keyValueStoreService == null)
                {
                    keyValueStoreService = Resolver.Resolve<IKeyValueStoreService>();
                }

                return keyValueStoreService;
            }
        }

        /// <summary>
        /// Builds a per-company key: the applications_info_ prefix followed by
        /// MD5Core.GetHashString of the company key. It dereferences CurrentCompany, so it throws
        /// when no company is set; every caller in this class checks CurrentCompany first.
        /// ClearApplicationsCache and ApplicationStartupHandler find these keys by the shared
        /// prefix.
        /// </summary>
        private string GetApplicationsInfoPath()
        {
            return pathApplicationsInfo + MD5Core.GetHashString(CurrentCompany.CompanyKey);
        }

        /// <summary>
        /// Deletes cached files related to companymetadata
        /// </summary>
        public void Clear()
        {
            // Only the current company's applications info is deleted; entries saved for other
            // companies keep their own hashed keys.
            if (CurrentCompany != null)
            {
                DataPersistenceService.Delete(GetApplicationsInfoPath());                
            }            
            
            // User phone, user id and active devices are not deleted here and stay on disk.
            DataPersistenceService.Delete(pathCurrentApp);
            DataPersistenceService.Delete(pathCompany);
            DataPersistenceService.Delete(customeruuid);
            DataPersistenceService.Delete(pathUserEmail);
            DataPersistenceService.Delete(pathCredentials);
            DataPersistenceService.Delete(pathSSOCredentials);
            DataPersistenceService.Delete(pathAppLanguage);

            // Reset to an empty object rather than null, so Credentials stays non-null as it does
            // after Load. UserEmail, CurrentApp and the other in-memory values keep their current
            // contents.
            Credentials = new Credentials();
            CurrentCompany = null;
            ApplicationsInfo = null;
        }

        /// <summary>
        /// Deletes All cached files
        /// </summary>
        public async void ClearApplicationsCache()
		{
			// Resolved again on every call and stored in the Cache property.
			Cache = Resolver.Resolve<IAsyncSimpleCache>();
            // Because the method is async void, control returns to the caller at this await if the
            // flush is still running. The file sweep and the ApplicationsInfo reset then happen
            // later.
            await Cache.FlushAllAsync();            

            // Walks every stored name and deletes only those IsFileToDelete selects; keys such as
            // company, credentials and user_email do not match and stay.
            foreach (string file in DataPersistenceService.GetAllFiles())
            {
                if (IsFileToDelete(file))
                {
                    DataPersistenceService.Delete(file);
                }
            }

            ApplicationsInfo = null;            
        }

        /// <summary>
        /// Selects cached data by name using three rules: the applications_info_ prefix (for any
        /// company), a name of exactly 32 characters made only of A–Z and 0–9, or a name ending in
        /// _pem, _set, _map or _conf. For example, "applications_info_X" and "device_map" match,
        /// while "company" and a 32-character name containing a lowercase letter do not.
        /// </summary>
        private bool IsFileToDelete(string file)
        {
            // The pattern alone also matches the empty string, so the length test is what limits
            // this rule to 32-character names.
            Regex fileToDelteRegx = new Regex("^[A-Z0-9]*$");

            if (file.StartsWith(pathApplicationsInfo))
            {
                return true;
            }
            else if (file != null && fileToDelteRegx.IsMatch(file) && file.Length == 32)
            {
                return true;
            }
            else if (file.EndsWith("_pem") || file.EndsWith("_set") || file.EndsWith("_map") || file.EndsWith("_conf"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Serializes all application data for app resumptions that are hours/days apart, but before the app was killed.
        /// </summary>
        public void Save()
        {
            // Guarded because the applications info key needs CurrentCompany; with no company,
            // ApplicationsInfo is not written at all.
            if (CurrentCompany != null)
            {
                DataPersistenceService.Save(GetApplicationsInfoPath(), ApplicationsInfo);
            }            

            // The remaining values are passed to Save under fixed keys whether or not they are
            // null.
            DataPersistenceService.Save(pathCompany, CurrentCompany);
            DataPersistenceService.Save(pathUserEmail, UserEmail);
            dataPersistenceService.Save(pathUserPhone, UserPhone);
            DataPersistenceService.Save(pathUserId, UserId);
            DataPersistenceService.Save(customeruuid, CustomerUUID);
            DataPersistenceService.Save(pathCredentials, Credentials);
            DataPersistenceService.Save(pathSSOCredentials, SSOCredentials);
            DataPersistenceService.Save(pathActiveDevices, ActiveDevices);
            DataPersistenceService.Save(pathCurrentApp, CurrentApp);
            DataPersistenceService.Save(pathAppLanguage, UserLanguage);
        }

        /// <summary>
        /// Reports whether an entry exists for this company and app, even when that entry holds
        /// null. Returns false while no dictionary has been loaded or created; once one exists,
        /// CurrentCompany must be set.
        /// </summary>
        public bool IsDeviceSelected(string appId)
        {
            if (ActiveDevices == null)
            {
                return false;
            }

            return ActiveDevices.ContainsKey(CurrentCompany.CompanyKey + "_" + appId);
        }

        /// <summary>
        /// Stores or replaces the entry for this company and app, then writes the whole dictionary
        /// at once, so the selection persists without waiting for Save.
        /// </summary>
        public void SelectDevice(string appId, DeviceDto device)
        {
            if (ActiveDevices == null)
            {
                ActiveDevices = new Dictionary<string, DeviceDto>();
            }

            ActiveDevices[CurrentCompany.CompanyKey + "_" + appId] = device;

            DataPersistenceService.Save(pathActiveDevices, ActiveDevices);

            // Copies the chosen device into the key-value store under the placeholder keys; the
            // database Id is written as a string under two different keys. A null device writes
            // null under the same five keys instead of removing them.
            if (device != null)
            {
                KeyValueStoreService.Save(DefaultSettings.UrlPlaceholderDeviceUUID, device.UUID);
                KeyValueStoreService.Save(DefaultSettings.UrlPlaceholderDeviceDBId, device.Id.ToString());
                KeyValueStoreService.Save(DefaultSettings.UrlPlaceholderDeviceName, device.Name);
                KeyValueStoreService.Save(DefaultSettings.UrlPlaceholderDeviceImage, device.Image);
                KeyValueStoreService.Save(DefaultSettings.DefaultPlaceholderDeviceDbId, device.Id.ToString());
            }
            else
            {
                KeyValueStoreService.Save(DefaultSettings.UrlPlaceholderDeviceUUID, null);
                KeyValueStoreService.Save(DefaultSettings.UrlPlaceholderDeviceDBId, null);
                KeyValueStoreService.Save(DefaultSettings.UrlPlaceholderDeviceName, null);
                KeyValueStoreService.Save(DefaultSettings.UrlPlaceholderDeviceImage, null);
                KeyValueStoreService.Save(DefaultSettings.DefaultPlaceholderDeviceDbId, null);
            }
        }

        /// <summary>
        /// Returns the stored device for this company and app, or null when there is no entry or
        /// the entry itself is null.
        /// </summary>
        public DeviceDto GetSelectedDevice(string appId)
        {
            if (ActiveDevices != null && ActiveDevices.ContainsKey(CurrentCompany.CompanyKey + "_" + appId))
            {
                return ActiveDevices[CurrentCompany.CompanyKey + "_" + appId];
            }

            return null;
        }

        /// <summary>
        /// Chooses the device for an app from the given groups. The candidate Id starts as
        /// deviceSelection.DefaultDevice and is replaced by the Id of an existing non-null
        /// selection. If that Id is found in the groups, it is selected; otherwise the first device
        /// of the first non-empty group is. Example: with DefaultDevice 5 and a stored selection Id
        /// 12, the search looks only for 12. If 12 is absent, the fallback picks the first
        /// available device, not 5.
        /// </summary>
        public void InitSelectedDevice(DeviceSelection deviceSelection, string appId, List<DeviceGroup> deviceGroups)
        {
            long selectedDeviceDbId = deviceSelection.DefaultDevice;

            if (IsDeviceSelected(appId))
            {
                if (GetSelectedDevice(appId) != null)
                {
                    selectedDeviceDbId = GetSelectedDevice(appId).Id;
                }
            }
            else
            {
                // With no entry for this app, the placeholder keys are removed outright, unlike
                // SelectDevice with a null device, which writes nulls.
                KeyValueStoreService.Remove(DefaultSettings.UrlPlaceholderDeviceUUID);
                KeyValueStoreService.Remove(DefaultSettings.UrlPlaceholderDeviceDBId);
                KeyValueStoreService.Remove(DefaultSettings.UrlPlaceholderDeviceName);
                KeyValueStoreService.Remove(DefaultSettings.UrlPlaceholderDeviceImage);
                KeyValueStoreService.Remove(DefaultSettings.DefaultPlaceholderDeviceDbId);
            }

            bool foundDevice = false;
            DeviceDto selectedDevice = null;

            // An Id of 0 skips the search and goes straight to the fallback.
            if (selectedDeviceDbId != 0)
            {
                foreach (DeviceGroup group in deviceGroups)
                {
                    // Like the fallback loop, groups with a null Devices list are skipped.
                    if (group.Devices == null)
                    {
                        continue;
                    }

                    foreach (DeviceDto device in group.Devices)
                    {
                        if (device.Id == selectedDeviceDbId)
                        {
                            selectedDevice = device;
                            foundDevice = true;
                            // The first match in group order wins; break ends the inner loop and
                            // foundDevice ends the outer one.
                            break;
                        }
                    }

                    if (foundDevice)
                    {
                        break;
                    }
                }
            }

            if (foundDevice)
            {
                SelectDevice(appId, selectedDevice);
            }
            else
            {
                // Fallback: the first device of the first group whose list is non-null and
                // non-empty. If no group has devices, nothing is selected, and the stored entry
                // and placeholder keys stay as they were.
                foreach (DeviceGroup group in deviceGroups)
                {
                    if (group.Devices != null && group.Devices.Count > 0)
                    {
                        selectedDevice = group.Devices[0];
                        SelectDevice(appId, selectedDevice);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Deserializes all application data for app resumptions that are hours/days apart, but before the app was killed.
        /// </summary>
        public void Load()
        {
            // The company is loaded first because the applications info key is derived from its
            // CompanyKey.
            CurrentCompany = DataPersistenceService.Load<Company>(pathCompany);

            if (CurrentCompany != null)
            {
                ApplicationsInfo = DataPersistenceService.Load<ApplicationsInfo>(GetApplicationsInfoPath());
            }

            UserEmail = DataPersistenceService.Load<string>(pathUserEmail);
            UserPhone = dataPersistenceService.Load<string>(pathUserPhone);
            UserId = DataPersistenceService.Load<string>(pathUserId);
            CustomerUUID = DataPersistenceService.Load<string>(customeruuid);
            Credentials = DataPersistenceService.Load<Credentials>(pathCredentials);
            SSOCredentials = DataPersistenceService.Load<SSOCredentials>(pathSSOCredentials);
            // Replaces the static dictionary, which affects every instance.
            ActiveDevices = DataPersistenceService.Load<Dictionary<string, DeviceDto>>(pathActiveDevices);
            CurrentApp = DataPersistenceService.Load<LandaRialication>(pathCurrentApp);
            UserLanguage = DataPersistenceService.Load<string>(pathAppLanguage);

            // After Load, Credentials is never null; a fresh object takes the loaded company's key
            // when there is one.
            if (Credentials == null)
            {
                Credentials = new Credentials();

                if (CurrentCompany != null)
                {
                    Credentials.CompanyKey = CurrentCompany.CompanyKey;
                }
            }            
        }
        
        /// <summary>
        /// Clears Credentials and applications
        /// </summary>
        public void ClearCredentialsAndApps()
        {
            // Clears the sign-in data but keeps the company. UserName and Password are nulled on
            // the existing object, so its other fields such as CompanyKey survive and
            // IsCredentialsAvailable becomes false. CurrentCompany and its stored key are not
            // touched.
            if (Credentials != null)
            {
                Credentials.UserName = null;
                Credentials.Password = null;
            }
            UserEmail = null;
            ApplicationsInfo = null;
            
            // Deletes the bare prefix key and, when a company is known, the per-company hashed key
            // that Save writes.
            DataPersistenceService.Delete(pathApplicationsInfo);
            if (CurrentCompany != null)
            {
                DataPersistenceService.Delete(GetApplicationsInfoPath());
            }
            DataPersistenceService.Delete(pathCredentials);
            DataPersistenceService.Delete(pathUserEmail);
            DataPersistenceService.Delete(pathSSOCredentials);
        }
    }
}
