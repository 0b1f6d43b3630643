/*
 * Authenticates a company by key, a user by name and password, or a session by bearer token, and
 * persists each outcome in ApplicationData. Every method loads a fresh ApplicationData, changes it
 * and saves it, so changes from different calls never share an in-memory instance. Company
 * authentication resets the stored credentials to just the company key, so it must run before user
 * login fills in the user name and password. Token authentication builds its URL from the saved
 * CurrentCompany, so it also depends on a prior company authentication.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Core;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Exceptions;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Tools;
using XLabs.Ioc;
using LoginResponse = NorsaLix.BaseKit.Services.Impl.Responses.LoginResponse;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class NorsaLixAuthenticationService : IAuthenticationService
    {
        private IUserInformationService _userService;
        private HttpClient _portalClient;
        protected ErrorMessageService ErrorMessageService;

        /// <summary>
        /// Dependencies come from the XLabs Resolver, so both services must be registered before
        /// this class is constructed.
        /// </summary>
        public NorsaLixAuthenticationService()
        {
            this._userService = Resolver.Resolve<IUserInformationService>();
            this.ErrorMessageService = Resolver.Resolve<ErrorMessageService>();
        }

        public async Task<string> AuthenticationState()
        {
             try
            {
                // The status is also stored in the shared StatusMessages.CurrentState; if the
                // lookup throws, CurrentState keeps its previous value and an empty string is
                // returned.
                StatusMessages.CurrentState = await (_userService.GetEmailVerificationStatus());
                return StatusMessages.CurrentState;
            }
            catch (Exception)
            {
                return "";
            }
        }

        public async Task<AbstractResponse> AuthenticateCompanyAsync(string companyKey, Action onSuccess)
        {
            // A no-op failure callback is supplied, so callers of this overload learn about errors
            // only through the returned response.
            return await AuthenticateCompanyAsync(companyKey, onSuccess, (obj) => { });
        }

        public async Task<AbstractResponse> AuthenticateCompanyAsync(string companyKey, Action onSuccess, Action<string> onFailure)
        {
            CompanyResponse data = await Resolver.Resolve<ITMatixClient>().GetCompanyAsync(companyKey);
            // The null check on Company guards SaveApplicationData, which dereferences it; saving
            // before onSuccess lets the callback read the persisted company.
            if (!data.IsError() && data.Company != null)
            {
                SaveApplicationData(data);
                onSuccess();
            }
            else
            {
                onFailure(data.GetErrorMessage());
            }

            return data;
        }

        public HttpClient PortalClient
        {
            get { return _portalClient; }
            set { _portalClient = value; }
        }
 
        public async Task<AbstractResponse> AuthenticateUser(string user, string password, Action onSuccess)
        {
            LoginResponse loginResponse = null;
            try
            {
                ITMatixClient client = Resolver.Resolve<ITMatixClient>();
                ApplicationData appContext = new ApplicationData();
                appContext.Load();
                // Credentials can be null after Load, for example when no company has been saved
                // yet.
                if (appContext.Credentials == null)
                {
                    appContext.Credentials = new Credentials();
                }
                appContext.Credentials.UserName = user;
                appContext.Credentials.Password = password;

                IKeyValueStoreService keyValueStore = Resolver.Resolve<IKeyValueStoreService>();
                // The user name is stored under the placeholder key only when ApplicationData
                // reports the credentials as available.
                if (appContext.IsCredentialsAvailable)
                {
                    keyValueStore.Save(DefaultSettings.UrlPlaceholderUserName, appContext.Credentials.UserName);
                }
                loginResponse = await client.LoginAsync(appContext.Credentials);
                if (!loginResponse.IsError())
                {
                    AppCenter.SetUserId(appContext.Credentials.UserName);
                    onSuccess();
                }


                // UserId and the credentials set above are saved whether or not the login
                // succeeded.
                appContext.UserId = loginResponse.UserId.ToString();
                appContext.Save();

            }
            catch (Exception exception)
            {
                // A network failure maps to ServerNotReachable and anything else to Unknown. An
                // exception thrown by onSuccess or Save also lands here, after onSuccess may
                // already have run.
                return new LoginResponse { Error = exception is HttpRequestException ? ErrorTypes.ServerNotReachable : ErrorTypes.Unknown };
            }
            return loginResponse;
        }

        private void SaveApplicationData(CompanyResponse companyResponse)
        {
            ApplicationData ctx = new ApplicationData();
            ctx.Load();
            ctx.CurrentCompany = companyResponse.Company;
            // Replacing Credentials discards any stored user name and password and keeps only the
            // new company key.
            ctx.Credentials = new Credentials
            {
                CompanyKey = companyResponse.Company.CompanyKey,
                UserName = string.Empty,
                Password = string.Empty
            };

            ctx.Save();
        }

        public async Task AuthenticateUserByAuthToken(string token, Action onSucess)
        {

            // The URL and response body are added as they become known, so the crash report in the
            // catch holds whatever was gathered before the failure.
            var errorReport = new Dictionary<string, string>();
            try
            {
                HttpClient webService = HttpTools.CreateHttpClient(null);
                webService.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                ApplicationData appContext = new ApplicationData();
                appContext.Load();
                // If CurrentCompany is null, this throws and the catch handles it.
                var aatRequest = appContext.CurrentCompany.CompanyBaseUrl + appContext.CurrentCompany.PortalTokenUrl;

                errorReport.Add("aatAcquisitionUrl", aatRequest);

                var aat = await webService.PostAsync(aatRequest, null);

                // A non-success status is only logged here; execution continues and still parses
                // the body.
                if (!aat.IsSuccessStatusCode)
                {
                    Crashes.TrackError(new Exception("AAT token error"), new Dictionary<string, string>
                    {
                        {"StatusCode", aat.StatusCode.ToString()},
                        {"ReasonPhrase", aat.ReasonPhrase},
                        {"Headers", aat.Headers.ToString()},
                        {"RequestMessage", aat.RequestMessage.ToString() },
                    });

                    Analytics.TrackEvent("AAT token error", new Dictionary<string, string>
                    {
                        {"StatusCode", aat.StatusCode.ToString()},
                        {"ReasonPhrase", aat.ReasonPhrase},
                        {"Headers", aat.Headers.ToString()},
                        {"RequestMessage", aat.RequestMessage.ToString() },
                    });
                }

                var aatContentJson = await aat.Content.ReadAsStringAsync();

                errorReport.Add("aatContent", aatContentJson);

                AAT accessToken = JsonConvert.DeserializeObject<AAT>(await aat.Content.ReadAsStringAsync());

                // The CSRF token is taken from the response's Set-Cookie values by cookie name.
                var csrfToken = HttpTools.GetCookie(aat.Headers.SingleOrDefault(header => header.Key == "Set-Cookie").Value, DefaultSettings.CookieCSRFToken);

                appContext.SSOCredentials = new SSOCredentials
                {
                    AuthToken = accessToken
                };

                // The ITMatixClient session uses the user and session IDs from the token with an
                // empty user name.
                Resolver.Resolve<ITMatixClient>().SetCurrentUser(new User
                {
                    UserId = accessToken.UserId,
                    SessionId = accessToken.SessionId,
                    UserName = "",
                    CsrfToken = csrfToken
                });

                // Saving happens before onSucess, so the callback sees the stored SSO credentials.
                appContext.Save();
                onSucess();
            }
            catch (Exception aatErr)
            {
                Crashes.TrackError(aatErr, errorReport);


                // Errors are not rethrown; the user sees a generic message with a 4000 duration
                // argument while the details go to Crashes.
                await this.ErrorMessageService.ShowErrorMessage("There was an error authenticating with token. The error was automatically logged. Contact support if the problem persists.", 4000);

                await Task.Yield();
            }
        }
    }
}
