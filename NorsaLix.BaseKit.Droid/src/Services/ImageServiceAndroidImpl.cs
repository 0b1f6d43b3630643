/*
 * Provides Android image helpers. It downloads an image and scales it down to fit a box, reads
 * files as base64 or as bytes shrunk below a byte budget, and captures a rendered Forms view as
 * PNG bytes. Downloads go through GetDataFromUrl, which returns null instead of throwing. The
 * resizing paths decode to a Bitmap, scale it with CreateScaledBitmap and re-encode it as JPEG.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Graphics;
using NorsaLix.BaseKit.Logging;
using NorsaLix.BaseKit.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

namespace NorsaLix.BaseKit.Droid.Services
{
    public class ImageServiceAndroidImpl : IImageService
    {
        private Bitmap googleSnapshot;

        public async Task<ImageSource> GetImageFromUrlResizeIfNeededAsync(string imageUrl, int maxWidth,
            int maxHeight)
        {
            // A null result from a failed or cancelled download skips straight to returning null.
            if (await GetDataFromUrl(imageUrl) is { } data)
            {
                var bitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);
                if (bitmap.Width > maxWidth || bitmap.Height > maxHeight)
                {
                    // Fits the image inside maxWidth by maxHeight while keeping its aspect ratio.
                    // For example, 2000x1000 into 800x600 first tries width 800, which gives
                    // height 400 and fits. 1000x2000 into the same box gives height 1600, which is
                    // over 600, so height becomes 600 and width 300.
                    float width = maxWidth;
                    var height = (width / bitmap.Width) * bitmap.Height;

                    if (height > maxHeight)
                    {
                        height = maxHeight;
                        width = (height / bitmap.Height) * bitmap.Width;
                    }

                    // Sizes are truncated to whole pixels; the last argument turns off bilinear
                    // filtering.
                    var resizedImage = Bitmap.CreateScaledBitmap(bitmap, (int)width, (int)height, false);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                        // Each call of the factory makes a new MemoryStream over the encoded
                        // bytes, so every read gets a fresh stream; MemoryStream.ToArray still
                        // works after ms is disposed.
                        return ImageSource.FromStream(() => new MemoryStream(ms.ToArray()));
                    }
                }
                else
                {
                    // Images already within the box are still re-encoded as JPEG at quality 100,
                    // which drops any transparency.
                    using (MemoryStream ms = new MemoryStream())
                    {
                        bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                        return ImageSource.FromStream(() => new MemoryStream(ms.ToArray()));
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Reads the whole file and returns it as base64. A missing file makes OpenRead throw, and
        /// the null result is reached only if the stream cannot be read.
        /// </summary>
        public async Task<string> ConvertFileToBase64Async(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                if (stream.CanRead)
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        await stream.CopyToAsync(memoryStream);
                        if (memoryStream.ToArray() is { } image)
                        {
                            return Convert.ToBase64String(image);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Runs synchronously. It returns the file's bytes unchanged when the decoded bitmap's
        /// in-memory size is within maxSize, which defaults to ten million bytes; otherwise it
        /// returns a downscaled JPEG. The comparison uses the uncompressed ByteCount, not the file
        /// length.
        /// </summary>
        public byte[] ConvertFileToByteArrayAsync(string path, double maxSize = 10000000)
        {
            var imageBytes = File.ReadAllBytes(path);
            BitmapFactory.Options options = new BitmapFactory.Options { InPurgeable = true };

            var bitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length, options);

            if (bitmap.ByteCount > maxSize)
            {
                return GetCompressedImageDimensions(maxSize, bitmap);
            }

            return imageBytes ;
        }

        /// <summary>
        /// Scales the bitmap so its uncompressed size comes to about maxImageSize bytes while
        /// keeping its aspect ratio, then returns it as JPEG at quality 100.
        /// </summary>
        private byte[] GetCompressedImageDimensions(double maxImageSize, Bitmap originalImage)
        {
            var height = originalImage.Height;
            var width = originalImage.Width;

            var imageSize = originalImage.ByteCount;
            var bytesPerPixel = (double)imageSize / (height * width);

            // stepX is the new height and stepY the new width. For example, 4000x3000 at 4 bytes
            // per pixel is 48,000,000 bytes; with the default 10,000,000 the new height is the
            // square root of 10,000,000 times 3000 over 16000, about 1369, and the width is about
            // 1825, which comes to roughly 10 million bytes.
            var stepX = Math.Sqrt(maxImageSize * height / (width * bytesPerPixel));
            var stepY = (stepX * width) / height;

            var compressedImage =
                Bitmap.CreateScaledBitmap(originalImage, (int)stepY, (int)stepX, true);
            using (MemoryStream quaterstream = new MemoryStream())
            {
                compressedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, quaterstream);
                // Only the scaled bitmap is recycled here; originalImage is not.
                compressedImage.Recycle();
                return quaterstream.ToArray();
            }
        }

        /// <summary>
        /// Makes a new HttpClient on each call. A cancelled or timed-out request returns null
        /// without logging. Any other failure, such as a bad URL or a non-success status, is passed
        /// to SendAppCenterError with the URL and also returns null.
        /// </summary>
        private async Task<byte[]> GetDataFromUrl(string url)
        {
            var httpClient = new HttpClient();

            try
            {
                var data = await httpClient.GetByteArrayAsync(url);

                return data;
            }
            catch (TaskCanceledException ex)
            {
                return null;
            }
            catch (Exception ex)
            {
                LoggingInformations.Instance.SendAppCenterError(ex, $"Url:\n{url}");
                return null;
            }
        }

        /// <summary>
        /// Draws the view's native counterpart through the drawing cache and encodes it as PNG, so
        /// the view must already have a renderer. The quality value 0 has no effect for PNG, which
        /// is lossless.
        /// </summary>
        public byte[] ConvertViewToByteArray(Xamarin.Forms.View view)
        {
            var nativeView = view.GetRenderer().View;
            // The previous cache setting is saved so it can be restored after the capture, leaving
            // the view as it was.
            var drawingCacheEnabled = nativeView.DrawingCacheEnabled;

            nativeView.DrawingCacheEnabled = true;
            nativeView.BuildDrawingCache(false);

            // Taking screen shot for android is different 
            var cachedBitmap = nativeView.GetDrawingCache(false);

            byte[] bitmapData;
            using (var stream = new MemoryStream())
            {
                cachedBitmap.Compress(Bitmap.CompressFormat.Png, 0, stream);
                bitmapData = stream.ToArray();
            }

            nativeView.DrawingCacheEnabled = drawingCacheEnabled;

            return bitmapData;
        }
    }
}
