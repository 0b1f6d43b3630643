/*
 * Posts a JSON payload to a TMDC endpoint over HTTP and reports the outcome as a TMDCResponse
 * instead of throwing. SendDataHttp builds the URI from the configured scheme and path plus the
 * given host and port, creates a fresh HttpClient with the configured timeout, and disposes it
 * after the call. Only 201 Created counts as success; other statuses and any exception become
 * failures carrying the status name or the exception message.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Logging;
using NorsaLix.BaseKit.Services.Impl.Responses;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class TMDCClient : ITMDCClient
    {
        #region Constructor
        #endregion

        #region public methods
        public async Task<TMDCResponse> SendDataHttp(string hostname, int port, object payload, string auth)
        {
            var response = new HttpResponseMessage();

            try
            {
                var relativePath = DefaultSettings.TmdcRelativeUri;
                var builder = new UriBuilder(DefaultSettings.TmdcScheme, hostname, port, relativePath);

                using (var httpClient = CreateHttpClient())
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, builder.Uri);

                    var data = JsonConvert.SerializeObject(payload);
                    request.Content = new StringContent(data, Encoding.UTF8, "application/json");
                    // auth is sent unchanged after the Basic prefix, so the caller must pass
                    // credentials already in their encoded form.
                    request.Headers.Add("Authorization", "Basic " + auth);

                    response = await httpClient.SendAsync(request);

                    // Any other status, 200 OK included, reports IsSuccessful false; a 201 gives
                    // IsSuccessful true with Message set to Created.
                    if (response.StatusCode == System.Net.HttpStatusCode.Created)
                    {
                        return new TMDCResponse() { IsSuccessful = true, Message = response.StatusCode.ToString() };

                    }
                    return new TMDCResponse() { IsSuccessful = false, Message = response.StatusCode.ToString() };
                }

            }
            catch (Exception e)
            {
                // Timeouts, DNS and connection errors all land here, so callers never see an
                // exception from this method.
                return new TMDCResponse() { IsSuccessful = false, Message = e.Message };
            }
        }

        public async Task SendDataTcp(string hostname, int port, object payload, string auth)
        {
        }

        #endregion


        #region Private methods
        private HttpClient CreateHttpClient(HttpClientHandler handler = null)
        {
            HttpClient httpClient;

            if (handler != null)
                httpClient = new HttpClient(handler);
            else
                httpClient = new HttpClient();

            httpClient.Timeout = TimeSpan.FromSeconds(DefaultSettings.HttpRequestTimeoutSeconds);
            return httpClient;
        }

        #endregion

    }

}
