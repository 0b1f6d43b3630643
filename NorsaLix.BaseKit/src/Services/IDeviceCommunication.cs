using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services
{
    /// <summary>
    /// This encapsulates the communication with the devices.
    /// The structure of the communication is defined by the DTO objects in NorsaLix.BaseKit.DTOs.
    /// </summary>
    public interface IDeviceCommunication
    {
        /// <summary>
        /// Unlike ErrorKey, the configuration can be replaced through this interface.
        /// </summary>
        OnBoardingConfig Config { get; set; }
        /// <summary>
        /// Delploys a given Setup to the Device, needed is only the mac address and the SSIDs as well as a password
        /// </summary>
        /// <param name="setup"></param>
        Task DeploySetup(DeviceSetup setup);
        /// <summary>
        /// Any IEnumerable may be enumerated lazily; pass a materialized list if the source can
        /// change.
        /// </summary>
        Task DeployTokens(System.Collections.Generic.IEnumerable<Token> tokens);
        /// <summary>
        /// Retrieve the current State of the device
        /// </summary>
        Task<DeviceState> GetState();
        /// <summary>
        /// Get all attached devices
        /// </summary>
        Task<System.Collections.Generic.List<string>> GetAttachedDevices();
        /// <summary>
        /// Triggers a reboot of the device
        /// </summary>
        void Reboot();
        /// <summary>
        /// Sends Certificates to device gateway
        /// </summary>
        /// <param name="certs"></param>
        Task DeployCertificates(System.Collections.Generic.List<Certificate> certs);
        /// <summary>
        /// Read-only here; only the implementing class assigns it.
        /// </summary>
        string ErrorKey { get; }
    }
}
