/*
 * Backend client contract. Most calls are asynchronous and return typed responses; the generic
 * ones let the caller pick the response type, which must derive from AbstractResponse and have a
 * parameterless constructor. The client also holds session state (current user, base URL and
 * customer UUID), read and written through the accessors declared here.
 */
using System;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services.Impl.Responses;
using LoginResponse = NorsaLix.BaseKit.Services.Impl.Responses.LoginResponse;

namespace NorsaLix.BaseKit.Services
{
    public interface ITMatixClient
    {
        Task<CompanyResponse> GetCompanyAsync(string companyKey);
        Task<LoginResponse> LoginAsync(Credentials credentials);
        Task ForwardPushTokenInfo(Push.PushRegistrationInfos pushInfos);
        /// <summary>
        /// Defaults to cached data; GetUIStructureAsync below must be told explicitly.
        /// </summary>
        Task<ApplicationsResponse> GetApplicationsAsync(bool loadFromCache = true);
        Task<UIStructureResponse> GetUIStructureAsync(string appId, bool loadFromCache);
        Task<CompanyPingResponse> PingCompanyAsync(string appId);
        Task<FileDownloadResponse> DownloadFileAsync(string url, string filename);
        /// <summary>
        /// Defaults: cached data, empty groups removed, disabled devices left out.
        /// </summary>
        Task<ListResponse<DeviceGroup>> GetDevicesAsync(string applicationId, bool loadFromCache = true, bool removeEmptyGroups = true, bool includeDisabledDevices = false);
        Task<ListResponse<DeviceGroup>> GetDeviceGroupsAsync(string applicationId, bool loadFromCache = true);

        Task<ImageResponse> UploadImageFileAsync(string relativeUrl, byte[] image, string fileName);
        /// <summary>
        /// GET, POST and PUT accept an optional portal UUID defaulting to null; POST and PUT also
        /// need an AbstractRequest body.
        /// </summary>
        Task<ResponseType> GetDataAsync<ResponseType>(string relativeUrl, DataQueryParameters dataQueryParameters = null, string portalUUID = null) where ResponseType : AbstractResponse, new();
        Task<ResponseType> PostDataAsync<RequestType, ResponseType>(string relativeUrl, RequestType requestData, string portalUUID = null) where RequestType : AbstractRequest where ResponseType : AbstractResponse, new();
        Task<ResponseType> PutDataAsync<RequestType, ResponseType>(string relativeUrl, RequestType requestData, string portalUUID = null) where RequestType : AbstractRequest where ResponseType : AbstractResponse, new();
        Task<ResponseType> DeleteAsync<ResponseType>(string relativeUrl) where ResponseType : AbstractResponse, new();
        /// <summary>
        /// Reporting variants: POST with an untyped payload, and GET without a body.
        /// </summary>
        Task<ResponseType> PerformReportingRequestPost<ResponseType>(string url, object payload) where ResponseType : AbstractResponse, new();
        Task<ResponseType> PerformReportingRequestGet<ResponseType>(string url) where ResponseType : AbstractResponse, new();
        Task<ViewContainer> GetPartialUIStructureAsync(string relativeUrl);
        User GetCurrentUser();
        Uri GetBaseUri();
        void SetCurrentUser(User user);
        void SetBaseUrl(string baseUrl);
        Task FetchCustomerUUID();
        Task<string> GetCurrentCustomerUUID();
        void LogoutUser();
        Task CheckVisibility(ViewContainer container);
        /// <summary>
        /// thumbMaps defaults to false.
        /// </summary>
        Task<ReverseGeocodeResponse> GetReverseGeocodeAsync(double Latitude, double Longitude, bool thumbMaps = false);
    }
}
