using System;
using NorsaLix.BaseKit.Elements;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Utils.Tools
{
    /// <summary>
    /// Screen metrics of the current page and the conversions the views build on: relative sizes
    /// (fractions of the layout) to absolute units, font offsets to font sizes, and image paths
    /// relative to the company server to absolute URIs.
    /// </summary>
    public static class UITools
    {
        /// <summary>
        /// Set by BaseContentPage.OnSizeAllocated on every size pass.
        /// </summary>
        public static double LayoutWidth { get; set; }
        public static double LayoutHeight { get; set; }

        /// <summary>
        /// Orientation the current app's UI structure was designed for (UIBase.IsPortrait).
        /// </summary>
        public static bool IsLayoutOrientationPortrait { get; set; } = true;

        /// <summary>
        /// While true, views drop cached images before loading them.
        /// </summary>
        public static bool InvalidateImageCache { get; set; }

        /// <summary>
        /// False until a page has been given a real size.
        /// </summary>
        public static bool IsLayoutValid => LayoutWidth > 0 && LayoutHeight > 0;

        public static bool IsDeviceOrientationPortrait => LayoutHeight >= LayoutWidth;

        /// <summary>
        /// Converts a relative size into absolute units of the current layout; a size flagged as
        /// absolute is returned as it is. With useLayoutOrientation the layout is measured in the
        /// app's designed orientation, so on a rotated device a portrait app keeps its short side
        /// as width. For example (0.5, 0.1) on a 400 × 800 portrait layout gives 200 × 80.
        /// </summary>
        public static Size CalculateAbsoluteSize(Size size, bool useLayoutOrientation = true)
        {
            var result = new Size { isUsingAbsoluteValues = true };
            if (size.isUsingAbsoluteValues)
            {
                result.Width = size.Width;
                result.Height = size.Height;
                return result;
            }

            double width = LayoutWidth;
            double height = LayoutHeight;
            if (useLayoutOrientation && IsLayoutOrientationPortrait != IsDeviceOrientationPortrait)
            {
                width = LayoutHeight;
                height = LayoutWidth;
            }

            result.Width = Math.Max(0, size.Width * width);
            result.Height = Math.Max(0, size.Height * height);
            return result;
        }

        /// <summary>
        /// The container's font size is an offset on DefaultFonts.Size, floored at
        /// DefaultFonts.MinimumSize.
        /// </summary>
        public static double CalculateFontSize(ViewContainer container)
        {
            return Math.Max(DefaultFonts.Size + container.FontSize, DefaultFonts.MinimumSize);
        }

        /// <summary>
        /// Absolute URLs are kept; a path is taken relative to the current company's base URL
        /// (the master server before a company is chosen). Null or blank gives null.
        /// </summary>
        public static Uri GetImageUri(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            url = url.Trim();
            // On Unix "/media/a.png" parses as an absolute file URI, so a leading slash always
            // means a server path.
            if (!url.StartsWith("/") && Uri.TryCreate(url, UriKind.Absolute, out Uri absolute))
            {
                return absolute;
            }

            string baseUrl = Resolver.Resolve<ApplicationData>()?.CurrentCompany?.CompanyBaseUrl;
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                baseUrl = DefaultSettings.MasterServerUrl;
            }

            return new Uri(baseUrl.TrimEnd('/') + "/" + url.TrimStart('/'));
        }

        public static string GetImageUrl(string url)
        {
            return GetImageUri(url)?.AbsoluteUri ?? url;
        }
    }
}
