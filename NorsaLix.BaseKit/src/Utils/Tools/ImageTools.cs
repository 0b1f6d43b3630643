using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Utils.Tools
{
    /// <summary>
    /// Loads the raw bytes of an image source, keeping downloaded images in memory by absolute
    /// URI until RemoveCachEntry drops them.
    /// </summary>
    public static class ImageTools
    {
        private static readonly ConcurrentDictionary<string, byte[]> Cache = new ConcurrentDictionary<string, byte[]>();
        private static readonly Lazy<HttpClient> Client = new Lazy<HttpClient>(() => new HttpClient { Timeout = TimeSpan.FromSeconds(DefaultSettings.HttpRequestTimeoutSeconds) });

        /// <summary>
        /// Supports URI, stream and file sources; any other source, or a missing file, gives an
        /// empty array. Callers may block on the result, so no continuation needs the caller's
        /// thread.
        /// </summary>
        public static async Task<byte[]> GetImageBytes(ImageSource source)
        {
            switch (source)
            {
                case UriImageSource uriSource when uriSource.Uri != null:
                    string key = uriSource.Uri.AbsoluteUri;
                    if (Cache.TryGetValue(key, out byte[] cached))
                    {
                        return cached;
                    }
                    byte[] downloaded = await Client.Value.GetByteArrayAsync(uriSource.Uri).ConfigureAwait(false);
                    if (uriSource.CachingEnabled)
                    {
                        Cache[key] = downloaded;
                    }
                    return downloaded;

                case StreamImageSource streamSource when streamSource.Stream != null:
                    using (Stream stream = await streamSource.Stream(CancellationToken.None).ConfigureAwait(false))
                    using (var memory = new MemoryStream())
                    {
                        if (stream == null)
                        {
                            return new byte[0];
                        }
                        await stream.CopyToAsync(memory).ConfigureAwait(false);
                        return memory.ToArray();
                    }

                case FileImageSource fileSource when File.Exists(fileSource.File):
                    return File.ReadAllBytes(fileSource.File);

                default:
                    return new byte[0];
            }
        }

        /// <summary>
        /// Forgets the cached image of this absolute URI, so the next load fetches it again.
        /// </summary>
        public static void RemoveCachEntry(string absoluteUri)
        {
            if (absoluteUri != null)
            {
                Cache.TryRemove(absoluteUri, out _);
            }
        }
    }
}
