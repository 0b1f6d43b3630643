/*
 * Loads certificates by key and saves certificates and finished devices; only Save is synchronous.
 */
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services
{
    public interface ICertificateService
    {
        Task<Certificate> Load(string key);
        void Save(Certificate cert);
        Task SaveDevice(FinishedDevice device);
    }
}
