/*
 * Fetches an AR container's database from two URLs, yielding a string.
 */
using System.Threading.Tasks;

namespace NorsaLix.BaseKit.Services
{
    public interface IARImageTargetService
    {
        Task<string> DownloadDatabaseAsync(string arContainerId, string dataUrlXml, string dataUrlDat);
    }
}
