using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorsaLix.BaseKit.Core;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Exceptions;
using NorsaLix.BaseKit.Push;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Converters;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using NorsaLix.BaseKit.Views.Builders;
using XLabs.Ioc;
using LoginResponse = NorsaLix.BaseKit.Services.Impl.Responses.LoginResponse;

namespace NorsaLix.BaseKit.Services.Impl
{
    /// <summary>
    /// Talks to the portal over HTTP. Relative URLs get their ___key___ placeholders filled from
    /// the key-value store and are joined to the company's base URL; the session of the logged-in
    /// user goes along as cookies and headers. Failures come back as responses whose IsError() is
    /// true: no answer as ServerNotReachable or RequestTimeout, an HTTP error status as the
    /// matching ErrorTypes entry with the server's message kept.
    /// </summary>
    public class NorsaLixHttpClient : ITMatixClient
    {
        private const string CustomerUrl = "/m_portalmanager/api/v1/customer/";
        private const string DeviceGroupsDevicesUrl = "m_controldata/api/v1/devicegroupsdevices/";
        private const string DeviceGroupsUrl = "m_controldata/api/v1/devicegroups/";
        private const string CustomerUUIDHeader = "customer-uuid";

        private readonly HttpClient _http;
        private readonly JsonSerializerSettings _settings;
        private Uri _baseUri;
        private User _user;
        private string _customerUUID;

        public NorsaLixHttpClient() : this(new HttpClientHandler { UseCookies = false })
        {
        }

        public NorsaLixHttpClient(HttpMessageHandler handler)
        {
            _http = HttpTools.CreateHttpClient(handler);
            _settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            _settings.Converters.Add(new JsonStringToContainerTypeConverter());
        }

        public async Task<CompanyResponse> GetCompanyAsync(string companyKey)
        {
            var response = await SendAsync<CompanyResponse>(HttpMethod.Post, DefaultSettings.CompanyLoginUrl, new CompanyRequest { CompanyKey = companyKey });
            if (!response.IsError() && response.Company != null)
            {
                SetBaseUrl(response.Company.CompanyBaseUrl);
            }
            return response;
        }

        public async Task<LoginResponse> LoginAsync(Credentials credentials)
        {
            var (status, text, headers) = await SendRawAsync(HttpMethod.Post, DefaultSettings.UserLoginUrl, credentials, null);
            var response = Read<LoginResponse>(status, text);
            if (!response.IsError())
            {
                headers.TryGetValues("Set-Cookie", out IEnumerable<string> cookies);
                _user = new User
                {
                    UserId = response.UserId,
                    UserName = credentials.UserName,
                    SessionId = HttpTools.GetCookie(cookies, DefaultSettings.CookieSessionId),
                    CsrfToken = HttpTools.GetCookie(cookies, DefaultSettings.CookieCSRFToken)
                };
            }
            return response;
        }

        public async Task ForwardPushTokenInfo(PushRegistrationInfos pushInfos)
        {
            await SendAsync<AbstractResponse>(HttpMethod.Post, DefaultSettings.PushRegisterUrl, pushInfos);
        }

        public Task<ApplicationsResponse> GetApplicationsAsync(bool loadFromCache = true)
        {
            return SendAsync<ApplicationsResponse>(HttpMethod.Get, DefaultSettings.ListApplicationsUrl);
        }

        public Task<UIStructureResponse> GetUIStructureAsync(string appId, bool loadFromCache)
        {
            ComponentRegistrationOffice.InitializeTheOffice();
            return SendAsync<UIStructureResponse>(HttpMethod.Get, DefaultSettings.UIStructureUrl + appId + "/");
        }

        public Task<CompanyPingResponse> PingCompanyAsync(string appId)
        {
            return SendAsync<CompanyPingResponse>(HttpMethod.Get, DefaultSettings.CompanyPingUrl + appId + "/");
        }

        public async Task<FileDownloadResponse> DownloadFileAsync(string url, string filename)
        {
            try
            {
                using (var response = await _http.SendAsync(CreateRequest(HttpMethod.Get, url, null, null)).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return Read<FileDownloadResponse>(response.StatusCode, await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                    }
                    var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                    string path = await Resolver.Resolve<IDataPersistenceService>().SaveFileFromStreamAsync(stream, filename);
                    return new FileDownloadResponse { Filapath = path };
                }
            }
            catch (Exception exception)
            {
                return Failure<FileDownloadResponse>(exception);
            }
        }

        /// <summary>
        /// Disabled devices are left out unless asked for; groups left without devices are
        /// removed when removeEmptyGroups is set.
        /// </summary>
        public async Task<ListResponse<DeviceGroup>> GetDevicesAsync(string applicationId, bool loadFromCache = true, bool removeEmptyGroups = true, bool includeDisabledDevices = false)
        {
            var response = await SendAsync<ListResponse<DeviceGroup>>(HttpMethod.Get, DeviceGroupsDevicesUrl);
            if (!response.IsError() && response.ResultList != null)
            {
                foreach (var group in response.ResultList)
                {
                    if (!includeDisabledDevices)
                    {
                        group.Devices.RemoveAll(device => !device.Enabled);
                    }
                }
                if (removeEmptyGroups)
                {
                    response.ResultList.RemoveAll(group => group.Devices.Count == 0);
                }
            }
            return response;
        }

        public Task<ListResponse<DeviceGroup>> GetDeviceGroupsAsync(string applicationId, bool loadFromCache = true)
        {
            return SendAsync<ListResponse<DeviceGroup>>(HttpMethod.Get, DeviceGroupsUrl);
        }

        public async Task<ImageResponse> UploadImageFileAsync(string relativeUrl, byte[] image, string fileName)
        {
            var content = new MultipartFormDataContent();
            content.Add(new ByteArrayContent(image), "file", fileName);
            var (status, text, _) = await SendRawAsync(HttpMethod.Post, relativeUrl, content, null);
            return Read<ImageResponse>(status, text);
        }

        public Task<ResponseType> GetDataAsync<ResponseType>(string relativeUrl, DataQueryParameters dataQueryParameters = null, string portalUUID = null) where ResponseType : AbstractResponse, new()
        {
            return SendAsync<ResponseType>(HttpMethod.Get, relativeUrl + dataQueryParameters?.GetRelativeUrl(), null, PortalHeaders(portalUUID));
        }

        public Task<ResponseType> PostDataAsync<RequestType, ResponseType>(string relativeUrl, RequestType requestData, string portalUUID = null) where RequestType : AbstractRequest where ResponseType : AbstractResponse, new()
        {
            return SendAsync<ResponseType>(HttpMethod.Post, relativeUrl, requestData, PortalHeaders(portalUUID));
        }

        public Task<ResponseType> PutDataAsync<RequestType, ResponseType>(string relativeUrl, RequestType requestData, string portalUUID = null) where RequestType : AbstractRequest where ResponseType : AbstractResponse, new()
        {
            return SendAsync<ResponseType>(HttpMethod.Put, relativeUrl, requestData, PortalHeaders(portalUUID));
        }

        public Task<ResponseType> DeleteAsync<ResponseType>(string relativeUrl) where ResponseType : AbstractResponse, new()
        {
            return SendAsync<ResponseType>(HttpMethod.Delete, relativeUrl);
        }

        public async Task<ResponseType> PerformReportingRequestPost<ResponseType>(string url, object payload) where ResponseType : AbstractResponse, new()
        {
            return await SendAsync<ResponseType>(HttpMethod.Post, url, payload, PortalHeaders(await GetCurrentCustomerUUID()));
        }

        public async Task<ResponseType> PerformReportingRequestGet<ResponseType>(string url) where ResponseType : AbstractResponse, new()
        {
            return await SendAsync<ResponseType>(HttpMethod.Get, url, null, PortalHeaders(await GetCurrentCustomerUUID()));
        }

        /// <summary>
        /// Null when the portal gives no container.
        /// </summary>
        public async Task<ViewContainer> GetPartialUIStructureAsync(string relativeUrl)
        {
            ComponentRegistrationOffice.InitializeTheOffice();
            var (status, text, _) = await SendRawAsync(HttpMethod.Get, relativeUrl, null, null);
            if ((int)status < 200 || (int)status > 299)
            {
                return null;
            }
            try
            {
                return (JObject.Parse(text)["container"] as JObject)?.ToObject<ViewContainer>(JsonSerializer.Create(_settings));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public User GetCurrentUser()
        {
            return _user;
        }

        public void SetCurrentUser(User user)
        {
            _user = user;
        }

        public Uri GetBaseUri()
        {
            return _baseUri;
        }

        public void SetBaseUrl(string baseUrl)
        {
            _baseUri = string.IsNullOrEmpty(baseUrl) ? null : new Uri(baseUrl.TrimEnd('/') + "/");
        }

        public async Task FetchCustomerUUID()
        {
            var response = await SendAsync<CustomerUUIDResponse>(HttpMethod.Get, CustomerUrl);
            if (!response.IsError())
            {
                _customerUUID = response.CustomerUUID;
            }
        }

        public async Task<string> GetCurrentCustomerUUID()
        {
            if (string.IsNullOrEmpty(_customerUUID))
            {
                await FetchCustomerUUID();
            }
            return _customerUUID;
        }

        public void LogoutUser()
        {
            _user = null;
            _customerUUID = null;
        }

        /// <summary>
        /// Asks the container's visibility callback; a container without one keeps its visibility.
        /// </summary>
        public async Task CheckVisibility(ViewContainer container)
        {
            if (!string.IsNullOrEmpty(container.VisibilityCallback))
            {
                var response = await SendAsync<VisibilityResponse>(HttpMethod.Get, container.VisibilityCallback);
                if (!response.IsError())
                {
                    container.IsVisible = response.IsVisible;
                }
            }
        }

        /// <summary>
        /// An empty answer when the geocoder cannot be reached or answers with an error.
        /// </summary>
        public async Task<ReverseGeocodeResponse> GetReverseGeocodeAsync(double Latitude, double Longitude, bool thumbMaps = false)
        {
            string url = string.Format(System.Globalization.CultureInfo.InvariantCulture, DefaultSettings.ReverseGeocodeUrl, DefaultSettings.ReverseGeocodeKey, Latitude, Longitude, thumbMaps.ToString().ToLower());
            try
            {
                var (status, text, _) = await SendRawAsync(HttpMethod.Get, url, null, new Dictionary<string, string> { { DefaultSettings.ReverseGeocodeHeaderLanguage, DefaultSettings.ReverseGeocodeLanguageGB } });
                return (int)status >= 200 && (int)status <= 299 ? JsonConvert.DeserializeObject<ReverseGeocodeResponse>(text, _settings) : new ReverseGeocodeResponse();
            }
            catch (Exception)
            {
                return new ReverseGeocodeResponse();
            }
        }

        private static Dictionary<string, string> PortalHeaders(string customerUUID)
        {
            return string.IsNullOrEmpty(customerUUID) ? null : new Dictionary<string, string> { { CustomerUUIDHeader, customerUUID } };
        }

        private async Task<T> SendAsync<T>(HttpMethod method, string url, object body = null, Dictionary<string, string> headers = null) where T : AbstractResponse, new()
        {
            try
            {
                var (status, text, _) = await SendRawAsync(method, url, body, headers);
                return Read<T>(status, text);
            }
            catch (Exception exception)
            {
                return Failure<T>(exception);
            }
        }

        private async Task<(HttpStatusCode, string, HttpResponseHeaders)> SendRawAsync(HttpMethod method, string url, object body, Dictionary<string, string> headers)
        {
            using (var response = await _http.SendAsync(CreateRequest(method, url, body, headers)).ConfigureAwait(false))
            {
                string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return (response.StatusCode, text, response.Headers);
            }
        }

        private HttpRequestMessage CreateRequest(HttpMethod method, string url, object body, Dictionary<string, string> headers)
        {
            var uri = ToUri(url);
            var request = new HttpRequestMessage(method, uri);
            if (_user != null && _baseUri != null && uri.Authority == _baseUri.Authority)
            {
                request.Headers.Add("Cookie", DefaultSettings.CookieSessionId + "=" + _user.SessionId + "; " + DefaultSettings.CookieCSRFToken + "=" + _user.CsrfToken);
                request.Headers.Add(DefaultSettings.HeaderSessionId, _user.SessionId);
                request.Headers.Add(DefaultSettings.HeaderCSRFToken, _user.CsrfToken);
            }
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            if (body is HttpContent content)
            {
                request.Content = content;
            }
            else if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body, _settings), Encoding.UTF8, "application/json");
            }
            return request;
        }

        /// <summary>
        /// Absolute URLs are used as they are; relative ones are joined to the base URL with one
        /// slash.
        /// </summary>
        private Uri ToUri(string url)
        {
            url = PatternMatcher.ReplaceValues(url);
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri absolute) && (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps))
            {
                return absolute;
            }
            if (_baseUri == null)
            {
                throw new InvalidOperationException("No base URL set for " + url);
            }
            return new Uri(_baseUri.AbsoluteUri + url.TrimStart('/'));
        }

        private T Read<T>(HttpStatusCode status, string text) where T : AbstractResponse, new()
        {
            T response = null;
            try
            {
                response = Deserialize<T>(text);
            }
            catch (JsonException)
            {
            }
            bool success = (int)status >= 200 && (int)status <= 299;
            if (success)
            {
                return response ?? (string.IsNullOrWhiteSpace(text) ? new T() : Failure<T>(ErrorTypes.ServerCommunicationError));
            }
            response = response ?? new T();
            response.Error = ErrorFor(status);
            return response;
        }

        /// <summary>
        /// Bare JSON arrays fill the list property of list responses; self-parsing response types
        /// read the text themselves.
        /// </summary>
        private T Deserialize<T>(string text) where T : AbstractResponse, new()
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            var result = new T();
            if (result is IDeserializationSpezialist specialist)
            {
                return specialist.SelfServiceDeserialization(text, _settings) as T;
            }
            var token = JToken.Parse(text);
            var serializer = JsonSerializer.Create(_settings);
            if (token is JArray array)
            {
                var listProperty = typeof(T).GetProperties().FirstOrDefault(p => typeof(IList).IsAssignableFrom(p.PropertyType) && p.PropertyType.IsGenericType && p.GetCustomAttributes(typeof(JsonPropertyAttribute), true).Length == 0);
                listProperty?.SetValue(result, array.ToObject(listProperty.PropertyType, serializer));
                return result;
            }
            return token is JObject ? token.ToObject<T>(serializer) : result;
        }

        private static Error ErrorFor(HttpStatusCode status)
        {
            switch ((int)status)
            {
                case 401: return ErrorTypes.Unauthorized;
                case 403: return ErrorTypes.Forbidden;
                case 408:
                case 504: return ErrorTypes.RequestTimeout;
                case 500: return ErrorTypes.InternalServerError;
                case 502: return ErrorTypes.BadGateway;
                case 503: return ErrorTypes.ServiceUnavailable;
                default: return (int)status >= 400 && (int)status < 500 ? ErrorTypes.DeniedRequest : ErrorTypes.ServerCommunicationError;
            }
        }

        private static T Failure<T>(Error error) where T : AbstractResponse, new()
        {
            return new T { Error = error };
        }

        private static T Failure<T>(Exception exception) where T : AbstractResponse, new()
        {
            return Failure<T>(exception is TaskCanceledException ? ErrorTypes.RequestTimeout : exception is HttpRequestException ? ErrorTypes.ServerNotReachable : ErrorTypes.Unknown);
        }
    }
}
