/*
 * Image helpers: load from a URL resized within width and height limits, convert a file to Base64
 * or bytes (maxSize default 10000000), and render a view to bytes.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Services
{
    public interface IImageService
    {
        Task<ImageSource> GetImageFromUrlResizeIfNeededAsync(string imageUrl, int maxWidth, int maxHeight);
        Task<string> ConvertFileToBase64Async(string path);
        byte[] ConvertFileToByteArrayAsync(string path, double maxSize = 10000000);
        byte[] ConvertViewToByteArray(Xamarin.Forms.View view);
    }
}
