/*
 * Copies text with a title to the platform clipboard.
 */
namespace NorsaLix.BaseKit.Services
{
    public interface IClipboardService
    {
        void CopyToClipboard(string title, string text);
    }
}
