using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services
{
    /// <summary>
    /// this is the central service for on boarding
    /// </summary>
    public interface IOnBoardingComponentService
    {
        /// <summary>
        /// initialize all that is needed for the component
        /// </summary>
        void InitComponent();
        /// <summary>
        /// Switch the mode of the service
        /// </summary>
        /// <param name="mode"><c>true</c> for switching to online mode <c>false</c> for offline mode</param>
        void SwitchOnlineMode(bool mode);
        /// <summary>
        /// load the configuration stored with key <paramref name="key"/>
        /// </summary>
        /// <param name="key">the key of the configuration that should be loaded</param>
        /// <returns>an on boarding configuration stored under <paramref name="key"/></returns>
        Task<OnBoardingConfig> LoadConfig(string key);
        /// <summary>
        /// load all certificates
        /// </summary>
        /// <param name="reload">flag if certificate should be reloaded</param>
        /// <returns>a list with all certificates</returns>
        Task<List<Certificate>> LoadCertificates(bool reload);

        /// <summary>
        /// Takes only a string, while SaveDeviceSetup takes the setup plus a key that defaults to
        /// "default", the same default ISynchService.IsUp2Date uses. Keep the keys in step so a
        /// saved setup can be found again.
        /// </summary>
        Task<DeviceSetup> LoadDeviceSetup(string deviceSetup);
        /// <summary>
        /// Synchronous; the old device comes first and the new one second. Both are strings, so the
        /// compiler will not catch swapped arguments.
        /// </summary>
        ReplacementRecord LoadReplacementRecord(string oldDevicem, string newDevice);
        /// <summary>
        /// Synchronous and returns a list of DeviceRecord, while device groups load asynchronously
        /// through LoadDeviceGroups.
        /// </summary>
        List<DeviceRecord> LoadAllDevices();
        /// <summary>
        /// Returns ExtendedDeviceGroup entries, the same type that SaveDeviceGroup and
        /// DeleteDeviceGroup take.
        /// </summary>
        Task<List<ExtendedDeviceGroup>> LoadDeviceGroups();
        /// <summary>
        /// Deletes a device group entry in the database.
        /// </summary>
        /// <param name="group">The entry that should be deleted.</param>
        /// <returns><c>true</c> if deletion worked, else <c>false</c>.</returns>
        Task<bool> DeleteDeviceGroup(ExtendedDeviceGroup group);
        /// <summary>
        /// Saves an device group entry in the database.
        /// </summary>
        /// <param name="deviceGroup">The entry that should be saved.</param>
        /// <returns>Returns the amount of changed rows in the database.</returns>
        Task<int> SaveDeviceGroup(ExtendedDeviceGroup deviceGroup);
        /// <summary>
        /// Saves an device entry in the database.
        /// </summary>
        /// <param name="device">The entry that should be saved.</param>
        /// <returns>Returns the amount of changed rows in the database.</returns>
        int SaveEntry(DeviceRecord device);        
        /// <summary>
        /// Deletes an entry in the database.
        /// </summary>
        /// <typeparam name="T">The type of the entry that should be deleted (e.g. a DeviceRecord, DeviceGroupRecord etc)</typeparam>
        /// <param name="entry">The entry that should be deleted</param>
        /// <returns>Returns the amount of changed rows in the database.</returns>
        int DeleteEntry<T>(T entry) where T : BaseRecord;

        /// <summary>
        /// loads a device entry from the database
        /// </summary>
        /// <param name="ssid">the ssid of the device record that should be loaded</param>
        /// <returns>The corresponding device record if it exists, else <c>null</c></returns>
        DeviceRecord LoadEntry(string ssid);


        /// <summary>
        /// Saves a device setup in the database.
        /// </summary>
        /// <param name="setup">The device setup that should be saved.</param>
        /// <param name="key"></param>
        Task SaveDeviceSetup(DeviceSetup setup, string key = "default");

        /// <summary>
        /// the device of the service, this is used by all onboarding processes, so must be set
        /// </summary>
        IDeviceCommunication Device { get; }
        /// <summary>
        /// Generates a new Token
        /// </summary>
        /// <returns>The new token</returns>
        Token GenerateToken();
        /// <summary>
        /// Saves tokens to db
        /// </summary>
        /// <param name="tokens"></param>
        int SaveTokensToDb(System.Collections.Generic.IEnumerable<Token> tokens);
        /// <summary>
        /// Loads all tokens from the db.
        /// </summary>
        /// <returns>All tokens currently stored in the db.</returns>
        System.Collections.IEnumerable LoadToken();
        /// <summary>
        /// Syncs already taken points (from db) with the backend.
        /// </summary>
        /// <param name="id">The id of the corresponding device group.</param>
        /// <returns>Returns <c>null</c> when synchronization failed, else the device group containing the synchronized points.</returns>
        Task<ExtendedDeviceGroup> SynchLocations(int id);
        /// <summary>
        /// Saves a replacement in the database.
        /// </summary>
        /// <param name="record"></param>
        void SaveReplacement(ReplacementRecord record);
        /// <summary>
        /// Sends a replacement to the backend and updates registration status on success. Removes old device and saves new one for it.
        /// </summary>
        /// <param name="url"></param>
        Task<AbstractResponse> SendReplacementToBackend(string url);

        /// <summary>
        /// Takes the new record and the old device's id as a string; the int comes back through a
        /// task, so await it before reading it.
        /// </summary>
        Task<int> CreateNewDeviceForReplacement(DeviceRecord device, string oldDeviceID);
    }
}
