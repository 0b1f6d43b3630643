/*
 * Supplies a unique identifier for the current device.
 */
namespace NorsaLix.BaseKit.Services
{
    public interface IDeviceInfosService
    {
        string GetUniqueDeviceId();
    }
}
