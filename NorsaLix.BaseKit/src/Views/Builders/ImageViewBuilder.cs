/*
 * Chooses how to display an image source: GIF and SVG sources go to web-view builders, everything
 * else to a cached image view. The type is given explicitly or derived from the source's file
 * extension, and the GIF and SVG builders read Source and Aspect back from this builder.
 */
using System;
using System.IO;
using NorsaLix.BaseKit.Utils.Tools;
using Xamarin.Forms;
using Image = Xamarin.Forms.Image;

namespace NorsaLix.BaseKit.Views.Builders
{
    public class ImageViewBuilder : IViewBuilder
    {
        /// <summary>
        /// Only the normal cached image honors FadeAnimationEnabled and DownsampleWidth; the
        /// web-based GIF and SVG views ignore them.
        /// </summary>
        public bool FadeAnimationEnabled { get; set; } = true;

        public Aspect Aspect { get; set; }

        public ImageSource Source { get; private set; }

        public double? DownsampleWidth { get; set; }

        private ImageType Type { get; set; }

        public ImageViewBuilder(ImageSource source) : this(source, null)
        {

        }

        public ImageViewBuilder(ImageSource source, ImageType? type)
        {
            Source = source;

            // Without an explicit type the extension decides: a URI uses its path without the
            // query, so .../logo.gif?v=2 counts as GIF, a file source uses its file name, and any
            // other source gives an empty id and so Normal.
            if (type == null)
            {
                string id = "";
                if (source is UriImageSource)
                {
                    id = (source as UriImageSource).Uri.AbsolutePath;
                }
                else if (source is FileImageSource)
                {
                    id = (source as FileImageSource).File;
                }

                Type = GetImageType(id);

            }
            else
            {
                Type = (ImageType)type;
            }
        }

        public View Build()
        {
            View imageView = null;

            // Any value other than Gif or Svg builds a normal image.
            switch (Type)
            {
                case ImageType.Normal:
                    imageView = BuildNormal();
                    break;
                case ImageType.Gif:
                    imageView = new GifImageViewBuilder(this).Build();
                    break;
                case ImageType.Svg:
                    imageView = new SvgImageViewBuilder(this).Build();
                    break;
                default:
                    imageView = BuildNormal();
                    break;
            }

            return imageView;
        }

        private View BuildNormal()
        {
            var image = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect,
                Source = Source,
                FadeAnimationEnabled = FadeAnimationEnabled
            };

            if (DownsampleWidth != null)
            {
                image.DownsampleWidth = (double) DownsampleWidth;
            }

            return image;
        }

        /// <summary>
        /// GIF is checked before SVG and case is ignored, so "ICON.SVG" gives Svg and "photo.png"
        /// gives Normal.
        /// </summary>
        public static ImageType GetImageType(string id)
        {
            if (IsGif(id))
            {
                return ImageType.Gif;
            }
            else if (IsSvg(id))
            {
                return ImageType.Svg;
            }
            return ImageType.Normal;
        }

        private static bool IsGif(string id)
        {
            return id.ToLower().EndsWith(".gif");
        }

        private static bool IsSvg(string id)
        {
            return id.ToLower().EndsWith(".svg");
        }
    }
}
