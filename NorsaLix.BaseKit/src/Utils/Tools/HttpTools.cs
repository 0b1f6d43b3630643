using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace NorsaLix.BaseKit.Core
{
    public static class HttpTools
    {
        /// <summary>
        /// A client with the app's default request timeout, over the given handler or a default
        /// one.
        /// </summary>
        public static HttpClient CreateHttpClient(HttpMessageHandler handler)
        {
            var client = handler != null ? new HttpClient(handler) : new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(DefaultSettings.HttpRequestTimeoutSeconds);
            return client;
        }

        /// <summary>
        /// The value of the named cookie in Set-Cookie header values, also when several cookies
        /// share one header line; null when it is not set.
        /// </summary>
        public static string GetCookie(IEnumerable<string> setCookieHeaders, string name)
        {
            if (setCookieHeaders == null || string.IsNullOrEmpty(name))
            {
                return null;
            }

            var pattern = new Regex(@"(?:^|[;,])\s*" + Regex.Escape(name) + @"=([^;,]*)");
            foreach (var header in setCookieHeaders)
            {
                var match = header == null ? null : pattern.Match(header);
                if (match != null && match.Success)
                {
                    return match.Groups[1].Value.Trim().Trim('"');
                }
            }

            return null;
        }
    }
}
