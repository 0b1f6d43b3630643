/*
 * Draws a row of star images, one Grid per star, each holding an outline image under a selected
 * image. The selected image's visibility is bound to that star's StarBehavior IsStarred flag. The
 * number of stars comes from DataType.Max, defaulting to 5. The value is the count of consecutive
 * starred stars from the first one, and GetValue, GetFormValue and IsInputValid all read it.
 * Server, client-data and streaming reloads are accepted but change nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Behaviors;
using NorsaLix.BaseKit.DTOs.Reporting;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Views.Builders;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    /// <summary>
    /// View holding a star rating
    /// </summary>
    public class InputRatingView : AbstractInputView<int>
    {
        private const long DEFAULT_MAX_STARS = 5;

        /// <summary>
        /// Counts from the first star and stops at the first unstarred one, so states [on, on, off,
        /// on] give 2.
        /// </summary>
        private int CurrentNrStars
        {
            get
            {
                var count = 0;
                foreach (var starBehavior in StarBehaviors)
                {
                    if (starBehavior.IsStarred)
                    {
                        count++;
                    }
                    else
                    {
                        break;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Filled by CreateStar in display order, which CurrentNrStars relies on.
        /// </summary>
        private List<StarBehavior> StarBehaviors { get; set; }

        public InputRatingView(InputContainer container) : base(container)
        {
        }

        protected override View OnCreateUIStructure(InputContainer container)
        {
            // The built-in images are loaded into static properties shared by every rating view.
            // Each is loaded only once, and only when the container gives no custom URL.
            if (string.IsNullOrWhiteSpace(container.StarOutline) && ImageSourceOutline == null)
            {
                ImageSourceOutline = ImageSource.FromResource("NorsaLix.BaseKit.Resources.star_outline.png", typeof(InputRatingView).GetTypeInfo().Assembly);
            }
            if (string.IsNullOrWhiteSpace(container.StarSelected) && ImageSourceSelected == null)
            {
                ImageSourceSelected = ImageSource.FromResource("NorsaLix.BaseKit.Resources.star_selected.png", typeof(InputRatingView).GetTypeInfo().Assembly);
            }

            // The total width is split evenly, so 200 units wide with 5 stars gives 40 per star,
            // each at full height.
            var maxStarsLong = GetMaxStars();
            var sizeAbsolute = UITools.CalculateAbsoluteSize(container.Size, true);
            var starSize = new Elements.Size(sizeAbsolute.Width / maxStarsLong, sizeAbsolute.Height);
            var starsLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                WidthRequest = sizeAbsolute.Width,
                HeightRequest = sizeAbsolute.Height,
                Padding = new Thickness(0),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };

            StarBehaviors = new List<StarBehavior>();
            for (var i = 0L; i < maxStarsLong; i++)
            {
                starsLayout.Children.Add(CreateStar(container.Id, starSize, container.StarOutline, container.StarSelected));
            }

            return starsLayout;
        }

        /// <summary>
        /// A missing or non-numeric Max falls back to DEFAULT_MAX_STARS, because TryParse leaves 0
        /// on failure.
        /// </summary>
        private long GetMaxStars()
        {
            long maxStars = DEFAULT_MAX_STARS;
            if (!long.TryParse(Container.DataType.Max, out maxStars))
            {
                maxStars = DEFAULT_MAX_STARS;
            }
            return maxStars;
        }

        /// <summary>
        /// Every star of one view gets the container id as its GroupName. The outline image is
        /// added first and the selected image second, so the selected one draws on top whenever
        /// IsStarred makes it visible. A custom URL replaces the shared embedded image for that
        /// layer.
        /// </summary>
        private Grid CreateStar(string groupName, Elements.Size size, string imageUrlRatingStarOutline, string imageUrlRatingStarSelected)
        {
            var starLayout = new Grid();

            var starBehavior = new StarBehavior { GroupName = groupName };
            StarBehaviors.Add(starBehavior);
            starLayout.Behaviors.Add(starBehavior);

            if (!string.IsNullOrWhiteSpace(imageUrlRatingStarOutline))
            {
                ImageViewBuilder.GetImageType(imageUrlRatingStarOutline);
            }
            var imageFirst = new ImageViewBuilder(string.IsNullOrWhiteSpace(imageUrlRatingStarOutline) ? ImageSourceOutline : UITools.GetImageUri(imageUrlRatingStarOutline))
            {
                FadeAnimationEnabled = false,
                DownsampleWidth = size.Width
            }.Build();
            imageFirst.WidthRequest = size.Width;
            imageFirst.HeightRequest = size.Height;

            if (!string.IsNullOrWhiteSpace(imageUrlRatingStarSelected))
            {
                ImageViewBuilder.GetImageType(imageUrlRatingStarSelected);
            }
            var imageSecond = new ImageViewBuilder(string.IsNullOrWhiteSpace(imageUrlRatingStarSelected) ? ImageSourceSelected : UITools.GetImageUri(imageUrlRatingStarSelected))
            {
                FadeAnimationEnabled = false,
                DownsampleWidth = size.Width
            }.Build();
            imageSecond.WidthRequest = size.Width;
            imageSecond.HeightRequest = size.Height;

            // The binding context is the behavior itself, so toggling IsStarred shows or hides the
            // selected layer without any code here.
            imageSecond.SetBinding(VisualElement.IsVisibleProperty, "IsStarred");
            imageSecond.BindingContext = starBehavior;

            starLayout.Children.Add(imageFirst);
            starLayout.Children.Add(imageSecond);

            starBehavior.Rating = 0;

            return starLayout;
        }

        protected override async Task OnDataReloaded(InputResponse<int> data)
        {
            await Task.Yield();
        }

        protected override async Task OnClientDataReloaded(ClientDataInputResponse<int> data)
        {
            await Task.Yield();
        }

        public override async Task ProcessStreamData(Dictionary<string, List<FeatureValue>> devicesWithFeatures)
        {
            await Task.Yield();
        }

        public override string GetFormValue()
        {
            return CurrentNrStars.ToString();
        }

        /// <summary>
        /// Unstars every star, which brings the value back to 0.
        /// </summary>
        public override void ResetFormValue()
        {
            foreach (var starBehavior in StarBehaviors)
            {
                starBehavior.IsStarred = false;
            }
        }

        /// <summary>
        /// With Formcheck enabled, at least the first star must be starred; a starred second star
        /// alone still counts as 0.
        /// </summary>
        public override async Task<bool> IsInputValid()
        {
            return await Task.Run(() =>
            {
                return Container.Formcheck.Enabled ?
                    CurrentNrStars > 0 : true;
            });
        }

        public override int GetValue()
        {
            return CurrentNrStars;
        }

        /// <summary>
        /// Static, so it is shared by all instances and set at most once by OnCreateUIStructure.
        /// </summary>
        private static ImageSource ImageSourceOutline { get; set; }

        private static ImageSource ImageSourceSelected { get; set; }
    }
}
