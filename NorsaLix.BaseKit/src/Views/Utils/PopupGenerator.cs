/*
 * Builds an error notification popup that shows a warning icon beside a message. The popup is 80%
 * of the main page width, measured once when the method runs, and every inner size is a fraction
 * of that width, so the content scales with the screen. The content is built lazily through a
 * DataTemplate. The popup hides its header and footer and grows in height to fit the text. The
 * caller gets the configured popup back and must show it.
 */
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Utils
{
    public static class PopupGenerator
    {
        public static SfPopupLayout GenerateErrorPopup(string message)
        {
            SfPopupLayout errorPopup = new SfPopupLayout();
            // A main page must be set. If its width is still 0 before layout, every derived size
            // is 0 too. A 400-unit page gives a 320-unit popup.
            double popupWidth = Xamarin.Forms.Application.Current.MainPage.Width * 0.8;

            DataTemplate errorPopupContentTemplate = new DataTemplate(() =>
            {
                Label messageLbl = new Label
                {
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Text = message,
                    TextColor = Color.Black
                };

                // On Android the bundled image is found by bare file name; other platforms look
                // under an Images folder.
                ImageSource imageSource = Xamarin.Forms.Device.RuntimePlatform == Device.Android
                    ? ImageSource.FromFile("warning.png")
                    : ImageSource.FromFile("Images/warning.png");
                // The icon side is 7.5% of the popup width, so a 320-wide popup gets a 24-unit
                // icon with an 8-unit (2.5%) gap before the message.
                double sizeReq = popupWidth * 0.075;

                StackLayout imageContainerSl = new StackLayout
                {
                    Children =
                   {
                       new Image
                       {
                           Source = imageSource,
                           WidthRequest = sizeReq,
                           HeightRequest = sizeReq,
                           MinimumHeightRequest = sizeReq,
                           MinimumWidthRequest = sizeReq,
                           VerticalOptions = LayoutOptions.Center,
                           HorizontalOptions = LayoutOptions.Center,
                           Aspect = Aspect.AspectFill,
                           Margin = new Thickness(0,0,popupWidth*0.025,0)
                       }
                   }
                };

                // The label is added after the image, so in the horizontal stack the icon sits to
                // the left of the text.
                imageContainerSl.Children.Add(messageLbl);

                imageContainerSl.Padding = new Thickness(popupWidth * 0.03);
                imageContainerSl.Orientation = StackOrientation.Horizontal;
                imageContainerSl.HorizontalOptions = LayoutOptions.FillAndExpand;
                imageContainerSl.BackgroundColor = Color.FromHex(DefaultColors.ErrorPopupBackgroundColorHex);
                return imageContainerSl;
            });

            errorPopup.PopupView.PopupStyle.BorderColor = Color.FromHex(DefaultColors.ErrorPopupBorderColorHex);
            errorPopup.PopupView.PopupStyle.BorderThickness = 3;
            errorPopup.PopupView.WidthRequest = popupWidth;

            errorPopup.PopupView.ContentTemplate = errorPopupContentTemplate;
            errorPopup.PopupView.ShowFooter = false;
            errorPopup.PopupView.ShowHeader = false;
            // Width is fixed by WidthRequest above; only the height follows the content.
            errorPopup.PopupView.AutoSizeMode = AutoSizeMode.Height;

            return errorPopup;
        }
    }
}
