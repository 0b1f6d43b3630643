/*
 * Downloads a URL's content as a byte array with a new HttpClient per call. Any failure is logged
 * as an error together with the URL and yields null instead of an exception.
 */
using System;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Logging;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class DownloadServiceImpl : IDownloadService
    {
        public async Task<byte[]> GetDataFromUrl(string url)
        {
            System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
            try
            {
                var data = await httpClient.GetByteArrayAsync(url).ConfigureAwait(false);
                return data;
            }
            catch (Exception ex)
            {
                LoggingInformations.Instance.SendAppCenterError(ex, $"Url:\n{url}");
                return null;
            }
        }
    }
}
