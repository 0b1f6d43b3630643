using NorsaLix.BaseKit.Utils.Tools;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Builders
{
    /// <summary>
    /// Web-view image with the SVG MIME type. ImageViewBuilder picks it for ids ending in ".svg".
    /// </summary>
    public class SvgImageViewBuilder : BaseWebImageViewBuilder
    {
        public SvgImageViewBuilder(ImageViewBuilder imageViewBuilder) : base(imageViewBuilder)
        {
        }

        public override string GetContentType()
        {
            return "image/svg+xml";
        }
    }
}
