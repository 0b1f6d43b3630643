// Stand-in for Plugin.Media, not served by any registry here: only the members this project calls. The default has no camera and no gallery (every pick gives null, as a cancel does); a host may set CrossMedia.Current.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice
    {
        Rear
    }

    public class StoreCameraMediaOptions
    {
        public bool SaveToAlbum { get; set; }

        public CameraDevice DefaultCamera { get; set; }
    }

    /// <summary>
    /// A photo stored as a file at Path.
    /// </summary>
    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        Task<bool> Initialize();

        Task<MediaFile> PickPhotoAsync();

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; set; } = new NoMedia();
    }

    public class NoMedia : IMedia
    {
        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public Task<MediaFile> PickPhotoAsync()
        {
            return Task.FromResult<MediaFile>(null);
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult<MediaFile>(null);
        }
    }
}
