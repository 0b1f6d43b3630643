/*
 * Builds an image container's view: resolves the image URL, optionally evicts it from the image
 * cache, and shows it aspect-fit over the container's background color inside a relative layout
 * that fills its parent. A URL of the form {Binding Name} is not used literally but read from the
 * property called Name on the device currently selected for the application.
 */
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Views.Builders;
using NorsaLix.BaseKit.DTOs;
using System;
using System.Reflection;
using System.Linq;
using NorsaLix.BaseKit.Language;
using Xamarin.Forms;
using System.Text.RegularExpressions;
using NorsaLix.BaseKit.Utils.Miscellaneous;

namespace NorsaLix.BaseKit.Views.Builders
{
	internal class ImageContainerViewBuilder : ViewBuilder<ImageContainer>
	{
		private AbstractContainerViewBuilderParams _params;

        private string _regexPattern = @"{+Binding(.)+}+";
        private string _string2removeStart = "{Binding ";
        private string _string2removeEnd = "}";


        public ImageContainerViewBuilder(ImageContainer container, AbstractContainerViewBuilderParams parameter) : base(container)
		{
			_params = parameter;
		}

		public override View Build()
		{
			var wrapLayout = new RelativeLayout();
			wrapLayout.BackgroundColor = Color.FromHex(Container.BackgroundColor);

			var url = string.Empty;

            // Example: "{Binding ImageUrl}" loses its braces and the "Binding " prefix, leaving
            // the property name "ImageUrl".
            if (Regex.Match(Container.Url, _regexPattern).Success)
            {
                var prop = Container.Url.TrimStart('{');
                prop = prop.TrimEnd('}');
                prop = prop.Remove(0, "Binding ".Length);

                ApplicationData app = new ApplicationData();
                app.Load();
                var device = app.GetSelectedDevice(_params.LandaRialication.Id);

                // If there is no selected device, no property with that exact name, or its value
                // is null, url stays empty.
                if (device != null)
                {
                    if (device.GetType().GetRuntimeProperties().Count(x => x.Name.CompareTo(prop) == 0) > 0)
                    {
                        var propertyObject = device.GetType().GetRuntimeProperties().FirstOrDefault(x => x.Name.CompareTo(prop) == 0).GetValue(device);
                        if (propertyObject != null)
                        {
                            url = propertyObject.ToString();
                        }
                    }
                }
            } else {
                url = Container.Url;
            }
			var imageURI = UITools.GetImageUri(PatternMatcher.ReplaceValues(url));

			if (UITools.InvalidateImageCache)
			{
				ImageTools.RemoveCachEntry(imageURI.AbsoluteUri);
			}

			var image = new ImageViewBuilder(Xamarin.Forms.ImageSource.FromUri(imageURI))
			{
				Aspect = Aspect.AspectFit
			}.Build();

			// Pinned at the origin with the parent's full width and height, so the image covers
			// the whole layout area.
			wrapLayout.Children.Add(image,
									Constraint.Constant(0),
									Constraint.Constant(0),
									Constraint.RelativeToParent(parent => parent.Width),
									Constraint.RelativeToParent(parent => parent.Height));

			var contentView = new ContentView();
			contentView.Content = wrapLayout;
			return contentView;
		}
	}
}
