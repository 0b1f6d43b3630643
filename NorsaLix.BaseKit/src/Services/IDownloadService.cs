/*
 * Fetches a URL's content as a byte array asynchronously.
 */
using System.Threading.Tasks;

namespace NorsaLix.BaseKit.Services
{
    public interface IDownloadService
    {
        Task<byte[]> GetDataFromUrl(string url);
    }
}
