/*
 * Sends a payload serialized as JSON to a host, picking the transport by scheme: an HTTP(S) POST
 * to api/v1/data, or raw UTF-8 bytes over a TCP socket. The HTTP path returns true only for 201
 * Created; any other status is logged and gives false. The TCP path returns true once the bytes
 * are written, and an unknown scheme gives false.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NorsaLix.BaseKit.Exceptions;
using NorsaLix.BaseKit.Logging;
using NorsaLix.BaseKit.Services;

namespace NorsaLix.BaseKit.Droid.Services
{
    public class TcpClientAndroidImpl : ITcpClient
    {
        public async Task<bool> SendData(string scheme, string hostname, int port, object payload)
        {
            // The scheme is compared case-insensitively by lowering it; a null scheme throws here.
            if (scheme.ToLower() == "https" || scheme.ToLower() == "http")
            {
                var uriBuilder = new UriBuilder(scheme.ToLower(), hostname, port, "api/v1/data");
                var responseMessage = new HttpResponseMessage();
                try
                {
                    using (HttpClient httpClient = CreateHttpClient())
                    {
                        var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uriBuilder.Uri);
                        string json = JsonConvert.SerializeObject(payload);
                        
                        httpRequestMessage.Content = new StringContent(
                            json, encoding: Encoding.UTF8, mediaType: "application/json");

                        responseMessage = await httpClient.SendAsync(httpRequestMessage);

                        // Only 201 Created counts as success, so even 200 OK takes the failure
                        // path.
                        if (responseMessage.StatusCode == System.Net.HttpStatusCode.Created)
                        {
                            return true;
                        }
                        else
                        {
                            throw new NorsaLixException("Bad server response");
                        } 
                    }
                }
                catch (NorsaLixException ex)
                {
                    // Only the exception thrown for a non-201 status is caught here; network
                    // failures from SendAsync reach the caller.
                    LoggingInformations.Instance.SendAppCenterError(ex, responseMessage);
                    return false;
                }
            }
            else if (scheme.ToLower() == "tcp")
            {
                // No delimiter or length prefix is written, so the receiver can find the end of
                // the message only when the connection closes. Connection and write errors are not
                // caught and propagate to the caller.
                using (System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient())
                {
                    await client.ConnectAsync(hostname, port);

                    string jsonmsg = JsonConvert.SerializeObject(payload);
                    Byte[] data = System.Text.Encoding.UTF8.GetBytes(jsonmsg);

                    var stream = client.GetStream();
                    await stream.WriteAsync(data, 0, data.Length);
                    stream.Close();
                    client.Close();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The optional handler allows a custom HttpClientHandler; SendData always calls this
        /// without one.
        /// </summary>
        private HttpClient CreateHttpClient(HttpClientHandler handler = null)
        {
            HttpClient client = handler != null ? new HttpClient(handler) : new HttpClient();
            // When this timeout expires, SendAsync throws an exception the NorsaLixException catch
            // does not handle, so it reaches the caller.
            client.Timeout = TimeSpan.FromSeconds(DefaultSettings.HttpRequestTimeoutSeconds);
            return client;
        }
    }
}
