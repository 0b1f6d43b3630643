/*
 * Puts a view on top of a background image by stacking both in a RelativeLayout that stretches
 * each to full size, then wraps the layout in a ContentView carrying the view's size requests. The
 * constructors only gather the image source, aspect, alignment and image type; Build does all the
 * layout work. The BackgroundPictureInfo constructor derives aspect and alignment from the picture
 * mode, while the other two center the image with an aspect chosen by the caller.
 */
using System;
using Xamarin.Forms;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Elements;

namespace NorsaLix.BaseKit.Views.Builders
{
    class BackgroundImageViewBuilder : IViewBuilder
    {
        private View View { get; set; }
        private ImageSource Source { get; set; }
        private Aspect Aspect { get; set; }
        private ImageType Type { get; set; }
        private LayoutOptions VerticalOption { get; set; }
        private LayoutOptions HorizontalOption { get; set; }

        public BackgroundImageViewBuilder(View view, BackgroundPictureInfo backgroundPictureInfo)
        {
            this.View = view;

            this.Aspect = this.GetAspect(backgroundPictureInfo);
            this.VerticalOption = this.GetLayoutOption(backgroundPictureInfo);
            this.HorizontalOption = this.GetLayoutOption(backgroundPictureInfo);

            // The Url goes through UITools.GetImageUri for loading, while the raw Url decides the
            // image type.
            this.Source = ImageSource.FromUri(UITools.GetImageUri(backgroundPictureInfo.Url));

            this.Type = ImageViewBuilder.GetImageType(backgroundPictureInfo.Url);
        }

        public BackgroundImageViewBuilder(View view, ImageSource source, Aspect aspect = Aspect.AspectFit)
        {
            this.View = view;

            this.Aspect = aspect;
            this.VerticalOption = LayoutOptions.Center;
            this.HorizontalOption = LayoutOptions.Center;

            this.Source = source;

            // Image type comes from the URI or file name when the source has one; other source
            // kinds fall back to Normal.
            if (source is UriImageSource)
            {
                this.Type = ImageViewBuilder.GetImageType((source as UriImageSource).Uri.AbsoluteUri);
            }
            else if(source is FileImageSource)
            {
                this.Type = ImageViewBuilder.GetImageType((source as FileImageSource).File);
            }
            else
            {
                this.Type = ImageType.Normal;
            }
        }

        public BackgroundImageViewBuilder(View view, string resourcesIdentifier, Aspect aspect = Aspect.AspectFit)
        {
            this.View = view;

            this.Aspect = aspect;
            this.VerticalOption = LayoutOptions.Center;
            this.HorizontalOption = LayoutOptions.Center;

            this.Source = ImageSource.FromResource(resourcesIdentifier);

            this.Type = ImageViewBuilder.GetImageType(resourcesIdentifier);
        }

        public View Build()
        {
            RelativeLayout relativeLayout = new RelativeLayout();

            // The color moves from the view to the layout; otherwise the opaque view would hide
            // the image beneath it.
            relativeLayout.BackgroundColor = View.BackgroundColor;
            View.BackgroundColor = Color.Transparent;

            var imageView = new ImageViewBuilder(this.Source, this.Type) { Aspect = this.Aspect }.Build();
            imageView.VerticalOptions = this.VerticalOption;
            imageView.HorizontalOptions = this.HorizontalOption;

            // Added first, the image is drawn beneath the view; both start at the origin and fill
            // the layout.
            relativeLayout.Children.Add(imageView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height;
                }));

            relativeLayout.Children.Add(View,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width;
                    }),
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height;
                    }));

            var contentView = new ContentView { Content = relativeLayout };
            // Copying the requests keeps the wrapper at the size that was computed for the inner
            // view.
            contentView.WidthRequest = View.WidthRequest;
            contentView.HeightRequest = View.HeightRequest;

            return contentView;
        }

        private Aspect GetAspect(BackgroundPictureInfo backgroundPictureInfo)
        {
            // CenterFar fills and crops (AspectFill), Stretch distorts to fill (Fill), and any
            // other mode fits inside the bounds (AspectFit).
            switch(backgroundPictureInfo.Mode)
            {
                case BackgroundPictureInfo.BackgroundPictureMode.CenterFar: return Aspect.AspectFill;
                case BackgroundPictureInfo.BackgroundPictureMode.Stretch: return Aspect.Fill;
                default: return Aspect.AspectFit;
            }
        }

        private LayoutOptions GetLayoutOption(BackgroundPictureInfo backgroundPictureInfo)
        {
            // The filling modes let the image expand over the layout, while fit mode centers it;
            // the same option is used for both axes.
            switch (backgroundPictureInfo.Mode)
            {
                case BackgroundPictureInfo.BackgroundPictureMode.CenterFar: return LayoutOptions.FillAndExpand;
                case BackgroundPictureInfo.BackgroundPictureMode.Stretch: return LayoutOptions.FillAndExpand;
                default: return LayoutOptions.Center;
            }
        }
    }
}
