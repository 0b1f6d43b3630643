/*
 * Supplies the GIF MIME type so the base web image builder embeds the image as image/gif data.
 */
using NorsaLix.BaseKit.Utils.Tools;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Builders
{
    public class GifImageViewBuilder : BaseWebImageViewBuilder
    {
        public GifImageViewBuilder(ImageViewBuilder imageViewBuilder) : base(imageViewBuilder)
        {
        }

        public override string GetContentType()
        {
            return "image/gif";
        }
    }
}
