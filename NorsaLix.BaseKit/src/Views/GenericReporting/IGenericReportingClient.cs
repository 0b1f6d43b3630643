/*
 * Reacts asynchronously to a changed reporting configuration and exposes a client id.
 */
using System.Threading.Tasks;

namespace NorsaLix.BaseKit.Views.GenericReporting
{
    public interface IGenericReportingClient
    {
        Task OnConfigChanged(GenericReportingConfig config);

        string ClientId { get; }

    }
}
