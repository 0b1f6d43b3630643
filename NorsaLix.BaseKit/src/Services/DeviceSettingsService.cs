/*
 * Abstracts platform device settings: screen-saver control, permission requests and checks for
 * location, camera and storage, and console output. RequestPermissions takes a batch of
 * CrossPermission values.
 */
namespace NorsaLix.BaseKit.Services
{
    public enum CrossPermission
    {
        Location,
        Camera,
        Storage
    }

    public interface IDeviceSettingsService
    {
        void SetScreenSaverAllowed(bool allowed);
        void RequestPermissionForUserLocation();
        void RequestPermissionForCamera();
        bool HasPermissionForCamera();
        bool HasPermissionForStorage();
        void WriteToConsole(string message);   
        void RequestPermissions(CrossPermission[] permissions);
    }
}
