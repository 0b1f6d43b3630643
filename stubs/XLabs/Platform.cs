// Stand-in for the XLabs platform kit (XLabs.Platform and XLabs.Caching), not served by any registry here: only the members this project calls. The platform registers the implementations.
using System;
using System.Threading.Tasks;
using XLabs.Platform.Services;

namespace XLabs.Platform.Device
{
    public interface IDevice
    {
        string Name { get; }

        INetwork Network { get; }
    }
}

namespace XLabs.Platform.Services
{
    public enum NetworkStatus
    {
        NotReachable,
        Reachable
    }

    public interface INetwork
    {
        event Action<NetworkStatus> ReachabilityChanged;

        NetworkStatus InternetConnectionStatus();

        Task<bool> IsReachable(string host, TimeSpan timeout);
    }
}

namespace XLabs.Platform.Services.Email
{
    public interface IEmailService
    {
        bool CanSend { get; }

        void ShowDraft(string subject, string body, bool html, string to);
    }
}

namespace XLabs.Caching
{
    public interface IAsyncSimpleCache
    {
        /// <summary>
        /// Gives default(T) for a missing key.
        /// </summary>
        Task<T> GetAsync<T>(string key);

        Task SetAsync<T>(string key, T value);

        Task FlushAllAsync();
    }
}
