/*
 * Persists the screen-saver setting by saving and reloading this object itself under the
 * "settings" key through IDataPersistenceService. Load fills the existing instance with Populate
 * instead of returning a new one, so references held elsewhere keep working. Setting
 * AllowScreenSaver stores the flag and immediately passes it to IDeviceSettingsService; both
 * services are resolved lazily from the XLabs Resolver on first use.
 */
using NorsaLix.BaseKit.Services;
using XLabs.Ioc;

namespace NorsaLix.BaseKit
{
    public class ApplicationSettings
    {
        private const string pathSettings = "settings";        

        private IDataPersistenceService dataPersistenceService;
        private IDeviceSettingsService deviceSettingsService;

        /// <summary>
        /// Defaults to true until Load or the setter changes it.
        /// </summary>
        private bool allowScreenSaver = true;

        public bool AllowScreenSaver
        {
            get
            {
                return allowScreenSaver;
            }
            set
            {
                allowScreenSaver = value;
                // Every assignment reaches the device service, even when the value is unchanged.
                DeviceSettingsService.SetScreenSaverAllowed(value);
            }
        }  
        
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

        private IDeviceSettingsService DeviceSettingsService
        {
            get
            {
                if (deviceSettingsService == null)
                {
                    deviceSettingsService = Resolver.Resolve<IDeviceSettingsService>();
                }

                return deviceSettingsService;
            }
        }

        public void Load()
        {
            DataPersistenceService.Populate<ApplicationSettings>(pathSettings, this);
        }        

        public void Save()
        {            
            DataPersistenceService.Save(pathSettings, this);
        }
    }
}
