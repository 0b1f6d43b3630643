// Stand-in for FFImageLoading.Forms CachedImage, not served by any registry here: only the members this project calls. It loads like a Xamarin.Forms Image.
namespace FFImageLoading.Forms
{
    public class CachedImage : Xamarin.Forms.Image
    {
        public bool FadeAnimationEnabled { get; set; } = true;

        /// <summary>
        /// Width in device-independent units to decode the image at; 0 keeps the full size.
        /// </summary>
        public double DownsampleWidth { get; set; }

        /// <summary>
        /// Loads the current Source again.
        /// </summary>
        public void ReloadImage()
        {
            var source = Source;
            Source = null;
            Source = source;
        }
    }
}
