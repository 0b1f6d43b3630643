/*
 * Fetches certificates from a configured server over HTTP and posts finished-device records back
 * to it. Load goes through LoadCertificate, which finds the key's path in the config's URL
 * mapping, sends a GET through one lazily created HttpClient, and passes successful responses to
 * ParseResponse. ParseResponse picks the JSON shape to read from the key. SaveDevice serializes a
 * device to JSON and POSTs it to the path mapped under "device".
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Logging;
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class WebCertificateService : ICertificateService
    {
        #region private fields

        /// <summary>
        /// Built in the constructor; supplies the server base, the key-to-path mapping and the
        /// certificate name header.
        /// </summary>
        private CertificateConfig _config;
        private HttpClient _client;
        private HttpClient Client
        {
            get
            {
                if (null == _client)
                {
                    // Redirects are not followed, so a redirect is returned as the
                    // response itself. The client is created once and reused.
                    _client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }, false);
                }

                return _client;
            }
        }

        #endregion

        public WebCertificateService()
        {
            _config = new CertificateConfig();
        }

        public async Task<Certificate> Load(string key)
        {
            var cert = new Certificate();
            return await LoadCertificate(key);
        }

        private async Task<Certificate> LoadCertificate(string key)
        {
            var msg = new HttpResponseMessage();
            try
            {
                // An unmapped key returns null without any request.
                if (!_config.UrlMapping.ContainsKey(key))
                {
                    return null;
                }

                // The URL is plain concatenation with no separator added, so the server value and
                // mapped path must join correctly on their own.
                var request = new HttpRequestMessage(new HttpMethod("GET"), new Uri(_config.Server + _config.UrlMapping[key]));

                // Only the "default" key sends the name header.
                if (key.CompareTo("default") == 0)
                {
                    request.Headers.Add("name", _config.EcosystemCertificateName);    // EcosystemCertificateName
                }

                msg = await Client.SendAsync(request);
                // Any non-success status, including a redirect since redirects are not followed,
                // gives null rather than an exception.
                if (!msg.IsSuccessStatusCode)
                {
                    return null;
                }
                return await ParseResponse(key, msg);
            }
            catch (HttpRequestException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                LoggingInformations.Instance.SendAppCenterError(e, msg);
            }
            return null;
        }

        private async Task<Certificate> ParseResponse(string key, HttpResponseMessage msg)
        {
            // Transform to certificate type
            Certificate cert = new Certificate();

            if (key.CompareTo("private") == 0)
            {
            }
            else if (key.CompareTo("default") == 0)
            {
                // The "default" endpoint returns a wrapper list and the first entry is used; an
                // empty list makes First throw, and a null list makes the next line throw, both
                // ending in the logged null result.
                cert = JsonConvert.DeserializeObject<CertificatesDto>(await msg.Content.ReadAsStringAsync()).Certificates?.First();
                cert.Key = key;
            }
            else if (key.CompareTo("ca") == 0)
            {
                cert = JsonConvert.DeserializeObject<Certificate>(await msg.Content.ReadAsStringAsync());
                // Blanked for the ca and carootcert keys, so those results never carry private key
                // text.
                cert.PrivateKey = string.Empty;
                cert.Key = key;
            }
            else if (key.CompareTo("carootcert") == 0)
            {
                cert = JsonConvert.DeserializeObject<Certificate>(await msg.Content.ReadAsStringAsync());
                cert.PrivateKey = string.Empty;
                cert.Key = key;
            }
            // A key matching no branch returns a new, unfilled Certificate.
            return cert;
        }

        public void Save(Certificate cert)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Network errors and an error status are passed to the caller; other failures are logged
        /// and passed on as well.
        /// </summary>
        public async Task SaveDevice(FinishedDevice device)
        {
            var msg = new HttpResponseMessage();
            try
            {

                var request = new HttpRequestMessage(new HttpMethod("POST"), new Uri(_config.Server + _config.UrlMapping["device"]));
                var data = JsonConvert.SerializeObject(device);
                request.Content = new StringContent(data, Encoding.UTF8, DefaultSettings.ContentType);
                msg = await Client.SendAsync(request);
                msg.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                LoggingInformations.Instance.SendAppCenterError(e, msg);
                throw;
            }
        }
    }
}
