/*
 * Talks to an IoT device during onboarding over plain HTTP, building every URL from the configured
 * device host plus a configured path. It pushes tokens, a form-encoded setup and certificates,
 * reads the device status page and the list of attached devices, and triggers a reboot. Requests
 * share one lazily created HttpClient, except the setup upload, which uses its own client with a
 * short timeout. Failures are reported through MessagingCenter "Notify" messages, except that
 * GetState returns the error inside the state and DeployCertificates also throws.
 */
using NorsaLix.BaseKit.DTOs;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.Http;
using System.Linq;
using System.Text;
using System;
using NorsaLix.BaseKit.Logging;
using NorsaLix.BaseKit.Notifications;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class IoTDeviceCommunicationHandler : IDeviceCommunication
    {
        /// <summary>
        /// Created on first use and reused for every later request.
        /// </summary>
        private HttpClient Client
        {
            get
            {
                if (_client != null)
                {
                    return _client;
                }
                return _client = new HttpClient();
            }
        }
        private OnBoardingConfig _config;

        public OnBoardingConfig Config
        {
            get
            {
                return _config;
            }

            set
            {
                _config = value;
            }
        }

        /// <summary>
        /// Key under which GetState stores an exception message in DeviceState.States.
        /// </summary>
        public string ErrorKey { get { return "internal error"; } }

        private HttpClient _client;

        public IoTDeviceCommunicationHandler(OnBoardingConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// Posts each token to its own URL, numbered from 1. The path is TokenUrl formatted with
        /// that number, and the body is "token&lt;n&gt;=" followed by the value formatted with "N".
        /// So the second token goes to TokenUrl with {0} replaced by 2, and its body starts with
        /// "token2=". The first exception stops the loop and is logged together with the last
        /// response received. It is also announced via MessagingCenter and is not rethrown.
        /// </summary>
        public async Task DeployTokens(IEnumerable<Token> tokens)
        {
            var responseMessage = new HttpResponseMessage();
            try
            {
                var toks = tokens.ToList();
                for (int i = 0; i < toks.Count; i++)
                {
                    HttpRequestMessage msg = new HttpRequestMessage(
                        new HttpMethod("POST"),
                        new Uri("http://" + _config.Device.Host + string.Format(_config.Device.TokenUrl, i+1)));

                    StringBuilder requestBuffer = new StringBuilder("token");
                    requestBuffer.Append(i+1);
                    requestBuffer.Append("=");
                    requestBuffer.Append(toks[i].Value.ToString("N"));
                    var requestString = requestBuffer.ToString();

                    msg.Content = new StringContent(requestString, Encoding.UTF8, DefaultSettings.ContentType);
                    responseMessage = await Client.SendAsync(msg);
                }
            }
            catch (Exception ex)
            {
                LoggingInformations.Instance.SendAppCenterError(ex, responseMessage);
                MessagingCenter.Send<InformationMessage>(new InformationMessage { Data = "Deploy of tokens failed", Title = "Info" }, "Notify");
            }
        }

        /// <summary>
        /// Posts the setup dictionary as form fields to SetupUrl, adding a "submit"="Submit" field
        /// when it is absent. The request uses a separate HttpClient with a four-second timeout,
        /// and that timeout ends the wait with a TaskCanceledException, which is ignored as
        /// explained below.
        /// </summary>
        public async Task DeploySetup(DeviceSetup setup)
        {
            try
            {
                HttpRequestMessage msg = new HttpRequestMessage(
                    new HttpMethod("POST"),
                    new Uri("http://" + _config.Device.Host + _config.Device.SetupUrl)
                );

                if (!setup.Setup.ContainsKey("submit"))
                {
                    setup.Setup.Add("submit", "Submit");
                }
                var formContent = new FormUrlEncodedContent(setup.Setup);
                // After encoding, "submit" is removed from the caller's dictionary, whether it was
                // added above or supplied by the caller.
                setup.Setup.Remove("submit");
                msg.Content = formContent;

                HttpClient setupClient = new HttpClient();
                setupClient.Timeout = new TimeSpan(0, 0, 4);

                HttpResponseMessage response = new HttpResponseMessage();
                response = await setupClient.SendAsync(msg);
            }
            catch (TaskCanceledException)
            {
                // We will a) reboot the device, so we don't care about the answer anymore and will throw a TimeOutException and
                // b) after sending this onboarding setup to the device, it immediately sends the XML response and thus closes the connection.
                // The result is the 'unexpected end of stream' error
            }
            catch (Exception ex)
            {
                LoggingInformations.Instance.SendAppCenterError(ex, "Exception during onboarding: deploying setup to the IoT device failed.");
                MessagingCenter.Send<InformationMessage>(new InformationMessage { Data = "Deploy of Setup failed", Title = "Info" }, "Notify");
            }
        }

        /// <summary>
        /// Never returns null. When the request or the parsing fails, an empty DeviceState is
        /// created and the exception message is stored under ErrorKey. Callers therefore check
        /// States for that key instead of catching, and a successfully parsed state has no such
        /// entry.
        /// </summary>
        public async Task<DeviceState> GetState()
        {
            var errorMessage = string.Empty;
            DeviceState state = null;
            try
            {
                HttpRequestMessage msg = new HttpRequestMessage(
                    new HttpMethod("GET"),
                    new Uri("http://" + _config.Device.Host + _config.Device.StatusUrl)
                );
                var httpResponseMessage = await Client.SendAsync(msg);
                state = await ParseResponse(httpResponseMessage);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }

            if (state == null)
            {
                state = new DeviceState
                {
                    States = new Dictionary<string, string>()
                };
            }

            if (!string.IsNullOrEmpty(errorMessage))
            {
                state.States[ErrorKey] = errorMessage;
            }

            return state;
        }

        /// <summary>
        /// Reads AttachedDevicesUrl and deserializes the body as a JSON array of strings. An empty
        /// body or a failure leaves the empty list, while a body of JSON null makes Json.NET return
        /// null. Failures send a "Get state failed" notification.
        /// </summary>
        public async Task<List<string>> GetAttachedDevices()
        {
            List<string> attachedDevices = new List<string>();
            
            try
            {
                HttpRequestMessage msg = new HttpRequestMessage(
                    new HttpMethod("GET"),
                    new Uri("http://" + _config.Device.Host + _config.Device.AttachedDevicesUrl)
                );
                var httpResponseMessage = await Client.SendAsync(msg);

                if (httpResponseMessage != null && httpResponseMessage.Content != null)
                {
                    string responseContent = await httpResponseMessage.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(responseContent))
                    {
                        attachedDevices = JsonConvert.DeserializeObject<List<string>>(responseContent);
                    }
                }

            }
            catch (Exception ex)
            {
                MessagingCenter.Send<InformationMessage>(new InformationMessage { Data = "Get state failed", Title = "Info" }, "Notify");
            }

            return attachedDevices;
        }

        /// <summary>
        /// Extracts the text between the last &lt;h1&gt; and the last &lt;/h1&gt; of the status
        /// page and expects the form "&lt;name&gt; Status: key:value key:value". For "&lt;h1&gt;Dev
        /// Status: wifi:ok net:up&lt;/h1&gt;", DeviceName is "Dev" and States maps wifi to ok and
        /// net to up. A pair without a colon, or a repeated key, throws, and GetState then returns
        /// its error state.
        /// </summary>
        private async Task<DeviceState> ParseResponse(HttpResponseMessage httpResponseMessage)
        {
            string result = await httpResponseMessage.Content.ReadAsStringAsync();
            string xmlResult = result.Substring(result.LastIndexOf("<h1>") + 4, result.LastIndexOf("</h1>") - result.LastIndexOf("<h1>") - 4);

            var deviceState = new DeviceState();
            deviceState.States = new Dictionary<string, string>();
            deviceState.DeviceName = xmlResult.Substring(0, xmlResult.IndexOf(" Status:"));
            var states = xmlResult.Substring(xmlResult.LastIndexOf("Status: ") + 8, xmlResult.Length - (xmlResult.LastIndexOf("Status: ") + 8)).Split(' ');
            foreach (var state in states)
            {
                var stateArr = state.Split(':');
                // Only the text between the first and second colon becomes the value, so "a:b:c"
                // stores a with value b.
                deviceState.States.Add(stateArr[0], stateArr[1]);
            }
            return deviceState;
        }

        /// <summary>
        /// The send is started without awaiting, so Reboot returns at once and the device's answer
        /// is never read. Only exceptions raised while the request is built reach the catch.
        /// </summary>
        public void Reboot()
        {
            try
            {
                HttpRequestMessage msg = new HttpRequestMessage(
                    new HttpMethod("GET"),
                    new Uri("http://" + _config.Device.Host + _config.Device.ReBootUrl)
                );
                var httpResponseMessage = Client.SendAsync(msg);
            }
            catch (Exception ex)
            {
                MessagingCenter.Send<InformationMessage>(new InformationMessage { Data = "Reboot failed", Title = "Info" }, "Notify");
            }
        }

        /// <summary>
        /// Sends certificates one by one. For each non-null certificate with a value, the value is
        /// posted to the URL configured for its Key, and then any private key is posted to the URL
        /// configured under "private". A certificate with an empty value is skipped, private key
        /// included. The first failure notifies the user and throws an exception naming the last
        /// request URI and the cause, so later certificates are not sent.
        /// </summary>
        public async Task DeployCertificates(List<Certificate> certs)
        {
            foreach (var cert in certs)
            {
                if (cert != null)
                {
                    HttpRequestMessage msg = null;
                    try
                    {
                        if (!string.IsNullOrEmpty(cert.Value))
                        {
                            msg = CreateCertificateRequest(cert.Key, cert.Value);
                            await Client.SendAsync(msg);

                            if (!string.IsNullOrEmpty(cert.PrivateKey))
                            {
                                msg = CreateCertificateRequest("private", cert.PrivateKey);
                                await Client.SendAsync(msg);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessagingCenter.Send<InformationMessage>(new InformationMessage { Data = "Deploy of certificates failed " + cert.Key, Title = "Info" }, "Notify");
                        // msg is null when the failure happened before any request was created,
                        // hence the null-conditional access.
                        throw new Exception(string.Format("Error during certificate deployment:\n{0}\n{1}", msg?.RequestUri, ex.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a POST to the path stored under urlKey in CertificatsUrl, with the payload sent
        /// as text in DefaultSettings.ContentType.
        /// </summary>
        private HttpRequestMessage CreateCertificateRequest(string urlKey, string payload)
        {
            return new HttpRequestMessage(
                new HttpMethod("POST"),
                new Uri("http://" + _config.Device.Host + _config.Device.CertificatsUrl[urlKey])
            )
            { Content = new StringContent(payload, Encoding.UTF8, DefaultSettings.ContentType) };
        }
    }
}
