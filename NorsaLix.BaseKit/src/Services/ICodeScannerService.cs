/*
 * Scans a QR code and returns the result as a string.
 */
using System.Threading.Tasks;

namespace NorsaLix.BaseKit.Services
{
    public interface ICodeScannerService
    {
        Task<string> ScanQRCodeAsync();
    }
}
