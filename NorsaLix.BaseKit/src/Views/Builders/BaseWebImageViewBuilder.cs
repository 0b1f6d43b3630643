/*
 * Shows an image through a WebImageView by embedding its bytes in a small HTML page. Build reads
 * the image bytes for the wrapped builder's Source, base64-encodes them into a data URI whose MIME
 * type comes from the subclass, and sets it as a centered, non-repeating CSS background; the
 * viewport tag turns off zooming.
 */
using System;
using Xamarin.Forms;
using NorsaLix.BaseKit.Utils.Tools;

namespace NorsaLix.BaseKit.Views.Builders
{
    public abstract class BaseWebImageViewBuilder : IViewBuilder
    {
        private ImageViewBuilder ImageViewBuilder { get; set; }

        public BaseWebImageViewBuilder(ImageViewBuilder imageViewBuilder)
        {
            this.ImageViewBuilder = imageViewBuilder;
        }

        public abstract string GetContentType();

        public View Build()
        {
            var imageBytes = ImageTools.GetImageBytes(this.ImageViewBuilder.Source).Result;

            string html = "<html><head><meta name='viewport' content ='width=device-width, initial-scale=1.0, maximum-scale=1.0, user-scalable=no'/></head><body style='background: url(data:" + GetContentType() + ";base64," + Convert.ToBase64String(imageBytes) + ");background-repeat:no-repeat;background-size: " + GetHtmlBackgroundSize() + ";background-position: center;'></body ></html>";

            var imageView = new WebImageView
            {
                Source = new HtmlWebViewSource
                {
                    Html = html
                },
                BackgroundColor = Color.FromHex(DefaultColors.TabUnfocusedBackground)
            };

            return imageView;
        }

        private string GetHtmlBackgroundSize()
        {
            // Maps the image aspect to CSS background-size: Fill stretches to 100% 100%,
            // AspectFill uses cover, and AspectFit or any other value uses contain.
            if (ImageViewBuilder.Aspect == Aspect.Fill)
	            return "100% 100%";
            else if (ImageViewBuilder.Aspect == Aspect.AspectFill)
	            return "cover";
            else
	            return "contain";
        }
    }
}
