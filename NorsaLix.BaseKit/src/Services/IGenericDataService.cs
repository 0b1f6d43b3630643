/*
 * Fetches typed response lists from relative URLs, builds query parameters from routes, devices
 * and features, offers a reset and exposes a settable client.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DTOs.MapOptions;
using NorsaLix.BaseKit.Services.Impl.Responses;

namespace NorsaLix.BaseKit.Services
{
    public interface IGenericDataService
    {
        /// <summary>
        /// Defaults: no query parameters and cached true; ResponseType needs a parameterless
        /// constructor.
        /// </summary>
        Task<List<ResponseType>> GetData<ResponseType>(string relativeUrl, DataQueryParameters dataQueryParameters = null, bool cached = true) where ResponseType : AbstractResponse, new();
        DataQueryParameters GetDataQueryParameters(string callbackUrl, List<GenericReportingRoute> routes, List<DeviceDto> devices, List<string> dataFeatures, bool useCache);
        void ResetAll();

        ITMatixClient NorsaLixClient { get; set; }
    }
}
