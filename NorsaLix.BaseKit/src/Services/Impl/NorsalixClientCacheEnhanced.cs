/*
 * Wraps another ITMatixClient and adds a persistent cache and an offline guard in front of it.
 * Reads of the current user, applications, UI structures, partial UI structures, devices and
 * device groups try the store from DataPersistenceService first, call the wrapped client on a
 * miss, and save results that are not errors. Cache keys combine constant prefixes with hash
 * strings from MD5Core.GetHashString built from the company key, user id, app id or URL. Most
 * network-only calls check IsInternetReachable first and return a NoInternetConnection response
 * instead of calling the wrapped client. SetBaseUrl must run before GetPartialUIStructureAsync,
 * because that method reads BaseUri.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Exceptions;
using NorsaLix.BaseKit.Push;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using Xamarin.Forms;
using XLabs.Ioc;
using LoginResponse = NorsaLix.BaseKit.Services.Impl.Responses.LoginResponse;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class NorsaLixClientCacheEnhanced : ITMatixClient
    {

        /// <summary>
        /// Two ways of building keys are used: this prefix and pathApplicationsInfo are prepended
        /// to an already hashed company key, while the other prefixes are hashed together with the
        /// ids.
        /// </summary>
        public const String cachePathLoginUser = "cached_user_login_";
        public const String pathApplicationsInfo = "applications_info_";
        public const String cachePathUIStructure = "cached_application_structure_";
        public const String cachePathCurrentUser = "cached_user";
        public const String cachePathDevices = "cached_devices_";
        public const String cachePathDeviceGroups = "cached_device_groups_";

        const String cachePathPartialUIStructure = "cached_application_structure_partial_";
        /// <summary>
        /// Backing field for the DataPersistenceService property, which resolves it from the XLabs
        /// Resolver on first access.
        /// </summary>
        IDataPersistenceService dataPersistenceService;

        private ApplicationData GlobalDataObj { get; set; }
        private ITMatixClient Impl { get; set; }
        private Uri BaseUri { get; set; }
        private String CustomerUUID { get; set; }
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
        /// Resolves the network service on each read; any status other than NotReachable counts as
        /// reachable.
        /// </summary>
        private bool IsInternetReachable
        {
            get
            {
                return Resolver.Resolve<XLabs.Platform.Services.INetwork>().InternetConnectionStatus() != XLabs.Platform.Services.NetworkStatus.NotReachable;
            }
        }
        /// <summary>
        /// BaseUri is not set here; only SetBaseUrl assigns it.
        /// </summary>
        public NorsaLixClientCacheEnhanced(ITMatixClient impl, ApplicationData appData)
        {
            Impl = impl;
            GlobalDataObj = appData;
        }

        /// <summary>
        /// Tries three sources in order: the wrapped client's live user, then the cached user, then
        /// a fresh login with the stored credentials. A complete live user refreshes the cache. A
        /// complete cached user is pushed back into the wrapped client.
        /// </summary>
        public User GetCurrentUser()
        {
            String cacheKey = MD5Core.GetHashString(cachePathCurrentUser);
            User user = Impl.GetCurrentUser();
            if (IsUserDTOComplete(user))
            {
                DataPersistenceService.Save(cacheKey, user);
            }
            else
            {
                user = LoadFromCache<User>(cacheKey);
                if (IsUserDTOComplete(user))
                {
                    SetCurrentUser(user);
                }
                else
                {
                    // With no stored credentials there is no way to log in again, so the caller
                    // gets null.
                    if (GlobalDataObj.Credentials == null)
                        return null;
                    // Runs the login on the thread pool and blocks until it completes, so this
                    // synchronous method can re-authenticate.
                    LoginResponse loginResponse = Task.Run(async () => await Impl.LoginAsync(GlobalDataObj.Credentials)).Result;
                    if (!loginResponse.IsError())
                    {
                        user = Impl.GetCurrentUser();
                        if (IsUserDTOComplete(user))
                            DataPersistenceService.Save(cacheKey, user);
                        else
                            throw new NorsaLixException("login needed");
                    }
                }
            }
            // When the login response is an error, this is still the incomplete cached value,
            // which may be null.
            return user;
        }

        public Uri GetBaseUri()
        {
            return Impl.GetBaseUri();
        }

        /// <summary>
        /// Reads a freshly loaded ApplicationData rather than GlobalDataObj. With SSO credentials,
        /// any non-null user passes. Otherwise CsrfToken, UserName and SessionId must all be
        /// non-empty; for example, a user whose SessionId is "" counts as incomplete.
        /// </summary>
        private bool IsUserDTOComplete(User user)
        {
            ApplicationData applicationData = new ApplicationData();
            applicationData.Load();
            if (applicationData.SSOCredentials != null)
                return (user != null);
            else
                return ((user != null) && (!String.IsNullOrEmpty(user.CsrfToken)) && (!String.IsNullOrEmpty(user.UserName)) && (!String.IsNullOrEmpty(user.SessionId)));
        }

        public void SetCurrentUser(User user)
        {
            Impl.SetCurrentUser(user);
        }

        public void SetBaseUrl(String baseUrl)
        {
            // Kept locally because GetPartialUIStructureAsync builds its cache key from
            // BaseUri.AbsolutePath.
            BaseUri = new Uri(baseUrl);
            Impl.SetBaseUrl(baseUrl);
        }

        public async Task<string> GetCurrentCustomerUUID()
        {
            return await Impl.GetCurrentCustomerUUID();
        }

        public async Task FetchCustomerUUID()
        {
            await Impl.FetchCustomerUUID();
        }
        public void LogoutUser()
        {

            // Cached entries are deleted before credentials are cleared. The device key needs
            // GetCurrentUser, which can fall back to the cached user or to credentials only while
            // they still exist.
            DataPersistenceService.Delete(cachePathLoginUser + MD5Core.GetHashString(GlobalDataObj.CurrentCompany.CompanyKey));
            DataPersistenceService.Delete(MD5Core.GetHashString(cachePathDevices + GetCurrentUser().UserId.ToString() + GlobalDataObj.CurrentCompany.CompanyKey));
            DataPersistenceService.Delete(MD5Core.GetHashString(cachePathCurrentUser));
            GlobalDataObj.ClearCredentialsAndApps();

            GlobalDataObj.ClearApplicationsCache();

            // The wrapped client is logged out last, after local state is gone.
            Impl.LogoutUser();
        }


        private ResponseType LoadFromCache<ResponseType>(String path) where ResponseType : class
        {
            return DataPersistenceService.Load<ResponseType>(path);
        }


        public async Task<CompanyResponse> GetCompanyAsync(string companyKey)
        {
            // Company lookups are never cached; offline they return an error response.
            if (IsInternetReachable)
                return await Impl.GetCompanyAsync(companyKey);
            else
                return new CompanyResponse() { Error = ErrorTypes.NoInternetConnection };
        }

        public async Task<LoginResponse> LoginAsync(Credentials credentials)
        {
            return await Impl.LoginAsync(credentials);
        }

        /// <summary>
        /// A cache hit needs a non-null Applications list; StartOptions is copied along with it.
        /// </summary>
        public async Task<ApplicationsResponse> GetApplicationsAsync(bool loadFromCache = true)
        {
            String cacheKey = pathApplicationsInfo + MD5Core.GetHashString(GlobalDataObj.CurrentCompany.CompanyKey);
            ApplicationsResponse response = new ApplicationsResponse();
            if (loadFromCache)
            {
                ApplicationsInfo cachedApplicationsInfo = LoadFromCache<ApplicationsInfo>(cacheKey);
                if (cachedApplicationsInfo != null)
                {
                    response.Applications = cachedApplicationsInfo.Applications;
                    response.StartOptions = cachedApplicationsInfo.StartOptions;
                }
            }
            if (response.Applications == null)
            {
                // On a miss, the caller's loadFromCache flag is passed through unchanged, unlike
                // the other cached reads, which pass false.
                response = await Impl.GetApplicationsAsync(loadFromCache);
                if (!response.IsError())
                {

                    // Only successful responses are stored, so a failed fetch leaves any earlier
                    // entry in place.
                    DataPersistenceService.Save(cacheKey, new ApplicationsInfo()
                    {
                        Applications = response.Applications,
                        StartOptions = response.StartOptions
                    });
                }
            }
            return response;
        }


        /// <summary>
        /// The key is the hash of prefix, appId and company key, so the same app under another
        /// company gets its own entry.
        /// </summary>
        public async Task<UIStructureResponse> GetUIStructureAsync(String appId, bool loadFromCache)
        {
            String cachePath = MD5Core.GetHashString(cachePathUIStructure + appId + GlobalDataObj.CurrentCompany.CompanyKey);
            UIStructureResponse response = new UIStructureResponse();
            if (loadFromCache)
                response.UIBase = LoadFromCache<UIBase>(cachePath);
            if (response.UIBase == null)
            {

                // Passes false so the wrapped client fetches fresh data rather than consulting any
                // cache of its own.
                response = await Impl.GetUIStructureAsync(appId, false);
                if (!response.IsError())
                {
                    DataPersistenceService.Save(cachePath, response.UIBase);
                }
            }
            return response;
        }
        public async Task ForwardPushTokenInfo(PushRegistrationInfos pushInfos)
        {
            // Offline, the token is not forwarded and the task completes without error.
            if (IsInternetReachable)

                await Impl.ForwardPushTokenInfo(pushInfos);
        }

        public async Task<CompanyPingResponse> PingCompanyAsync(string appId)
        {
            return await Impl.PingCompanyAsync(appId);
        }

        public async Task<FileDownloadResponse> DownloadFileAsync(string url, string localFilename)
        {
            return await Impl.DownloadFileAsync(url, localFilename);
        }

        public async Task<ListResponse<DeviceGroup>> GetDevicesAsync(string applicationId, bool loadFromCache = true, bool removeEmptyGroups = true, bool includeDisabledDevices = false)
        {
            // The key includes the user id, so GetCurrentUser may re-login or throw here.
            // removeEmptyGroups and includeDisabledDevices are not part of the key, so calls with
            // different flags share one cached list.
            String cachePath = MD5Core.GetHashString(cachePathDevices + GetCurrentUser().UserId.ToString() + GlobalDataObj.CurrentCompany.CompanyKey + applicationId);
            ListResponse<DeviceGroup> response = new ListResponse<DeviceGroup>();
            if (loadFromCache)
                response.ResultList = DataPersistenceService.Load<List<DeviceGroup>>(cachePath);
            if (response.ResultList == null)
            {

                response = await Impl.GetDevicesAsync(applicationId, false, removeEmptyGroups, includeDisabledDevices);
                if (!response.IsError())
                {
                    DataPersistenceService.Save(cachePath, response.ResultList);
                }
            }
            return response;
        }

        public async Task<ListResponse<DeviceGroup>> GetDeviceGroupsAsync(string applicationId, bool loadFromCache = true)
        {
            // Keyed like GetDevicesAsync but with its own prefix, so device and group lists for
            // the same app are stored apart.
            String cachePath = MD5Core.GetHashString(cachePathDeviceGroups + GetCurrentUser().UserId.ToString() + GlobalDataObj.CurrentCompany.CompanyKey + applicationId);
            ListResponse<DeviceGroup> response = new ListResponse<DeviceGroup>();
            if (loadFromCache)
                response.ResultList = DataPersistenceService.Load<List<DeviceGroup>>(cachePath);
            if (response.ResultList == null)
            {

                response = await Impl.GetDeviceGroupsAsync(applicationId, false);
                if (!response.IsError())
                {
                    DataPersistenceService.Save(cachePath, response.ResultList);
                }
            }
            return response;
        }

        public async Task<ImageResponse> UploadImageFileAsync(string relativeUrl, byte[] image, string fileName)
        {
            if (IsInternetReachable)
            {
                return await Impl.UploadImageFileAsync(relativeUrl, image, fileName);
            }
            return new ImageResponse() { Error = ErrorTypes.NoInternetConnection };
        }

        /// <summary>
        /// The new() constraint lets an empty response of the requested type carry the
        /// NoInternetConnection error when offline.
        /// </summary>
        public async Task<ResponseType> GetDataAsync<ResponseType>(string relativeUrl, DataQueryParameters dataQueryParameters = null, string portalUUID = null) where ResponseType : AbstractResponse, new()
        {
            if (IsInternetReachable)
            {
                return await Impl.GetDataAsync<ResponseType>(relativeUrl, dataQueryParameters, portalUUID);
            }
            ResponseType response = new ResponseType();
            response.Error = ErrorTypes.NoInternetConnection;
            return response;
        }

        /// <summary>
        /// Posts are never cached or queued; offline they return an error response without
        /// contacting the server.
        /// </summary>
        public async Task<ResponseType> PostDataAsync<RequestType, ResponseType>(string relativeUrl, RequestType requestData, string portalUUID = null)
            where RequestType : AbstractRequest
            where ResponseType : AbstractResponse, new()
        {
            if (IsInternetReachable)
            {
                return await Impl.PostDataAsync<RequestType, ResponseType>(relativeUrl, requestData, portalUUID);
            }
            ResponseType response = new ResponseType();
            response.Error = ErrorTypes.NoInternetConnection;
            return response;
        }

        /// <summary>
        /// Behaves like PostDataAsync: the offline check runs first and no cache is involved.
        /// </summary>
        public async Task<ResponseType> PutDataAsync<RequestType, ResponseType>(string relativeUrl, RequestType requestData, string portalUUID = null)
            where RequestType : AbstractRequest
            where ResponseType : AbstractResponse, new()
        {
            if (IsInternetReachable)
            {
                return await Impl.PutDataAsync<RequestType, ResponseType>(relativeUrl, requestData, portalUUID);
            }
            ResponseType response = new ResponseType();
            response.Error = ErrorTypes.NoInternetConnection;
            return response;
        }

        /// <summary>
        /// Placeholders are replaced before hashing, so the key reflects the resolved URL. There is
        /// no loadFromCache flag and no offline check, so the cache is always read first.
        /// </summary>
        public async Task<ViewContainer> GetPartialUIStructureAsync(string relativeUrl)
        {
            relativeUrl = PatternMatcher.ReplaceValues(relativeUrl);
            String cachePath = MD5Core.GetHashString(cachePathPartialUIStructure + BaseUri.AbsolutePath + relativeUrl);
            ViewContainer viewContainer = LoadFromCache<ViewContainer>(cachePath);

            if (viewContainer == null)
            {
                viewContainer = await Impl.GetPartialUIStructureAsync(relativeUrl);

                // Uses the field directly; it is already set because LoadFromCache above went
                // through the DataPersistenceService property. Whatever the wrapped client returns
                // is saved.
                dataPersistenceService.Save(cachePath, viewContainer);
            }
            return viewContainer;
        }

        public async Task<ReverseGeocodeResponse> GetReverseGeocodeAsync(double Latitude, double Longitude, bool thumbMaps = false)
        {
            // Offline, this returns an empty response with no error set, unlike the other guarded
            // calls.
            if (IsInternetReachable)

                return await Impl.GetReverseGeocodeAsync(Latitude, Longitude, thumbMaps);

            return new ReverseGeocodeResponse();
        }
        /// <summary>
        /// Same offline pattern as GetDataAsync: a new ResponseType with the NoInternetConnection
        /// error.
        /// </summary>
        public async Task<ResponseType> DeleteAsync<ResponseType>(string relativeUrl) where ResponseType : AbstractResponse, new()
        {
            if (IsInternetReachable)
            {
                return await Impl.DeleteAsync<ResponseType>(relativeUrl);
            }
            ResponseType response = new ResponseType();
            response.Error = ErrorTypes.NoInternetConnection;
            return response;
        }
        /// <summary>
        /// This and the two reporting requests below pass straight through with no offline check
        /// and no caching.
        /// </summary>
        public async Task CheckVisibility(ViewContainer container)
        {
            await Impl.CheckVisibility(container);
        }
        public async Task<ResponseType> PerformReportingRequestPost<ResponseType>(String url, object payload) where ResponseType : AbstractResponse, new()
        {
            return await Impl.PerformReportingRequestPost<ResponseType>(url, payload);
        }
        public async Task<ResponseType> PerformReportingRequestGet<ResponseType>(String url) where ResponseType : AbstractResponse, new()
        {
            return await Impl.PerformReportingRequestGet<ResponseType>(url);
        }
    }
}
