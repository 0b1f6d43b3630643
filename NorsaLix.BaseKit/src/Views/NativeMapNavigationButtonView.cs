/*
 * Renders a container-styled SfButton that, when tapped, fetches a "latitude,longitude" string
 * from the container's DataUrl and opens the device map at that point. The constructor resolves
 * the client from the XLabs IoC resolver and builds the button. While the request runs, the click
 * handler disables the button and shows the pressed image, then restores both in a finally block.
 * An empty or "-" value, or any exception, is reported through a localized alert on the current
 * page.
 */
using System;
using System.Globalization;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Tools;
using Newtonsoft.Json;
using Xamarin.Forms;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Location = Xamarin.Essentials.Location;

namespace NorsaLix.BaseKit.Views
{
    public class NativeMapNavigationButtonView : BaseView
    {
        private string FontFamily { get; set; }


        private ButtonContainer Container;

        private ITMatixClient NorsaLixClient;

        private ILocaService LocaService;

        private ApplicationData appData;

        private SfButton Button;

        private ImageSource defaultButtonImage;

        private ImageSource pressedButtonImage;

        public NativeMapNavigationButtonView(ButtonContainer container, LandaRialication landaRia)
        {
            Container = container;
            // Resolved from the XLabs IoC container; Btn_Clicked uses this client for the location
            // request.
            NorsaLixClient = (ITMatixClient)XLabs.Ioc.Resolver.Resolve(typeof(ITMatixClient));
            LocaService = (ILocaService)XLabs.Ioc.Resolver.Resolve(typeof(ILocaService));
            appData = new ApplicationData();
            appData.Load();
            // The view's whole content is this single button, styled from the container's colours,
            // text, font and images.
            Content = (View)CreateNativeStyleButton();
        }

        private View CreateNativeStyleButton()
        {
            Button = new SfButton();
            // Colours come from the container as hex strings; an empty one falls back to a white
            // background or black text.
            if (!string.IsNullOrEmpty(Container.BackgroundColor))
            {
                Button.BackgroundColor = Color.FromHex(Container.BackgroundColor);
            }
            else
            {
                Button.BackgroundColor = Color.FromHex("#ffffff");
            }
            if (!string.IsNullOrEmpty(Container.TextColor))
            {
                Button.TextColor = Color.FromHex(Container.TextColor);
            }
            else
            {
                Button.TextColor = Color.Black;
            }
            SfButton button = Button;
            button.Text = Container.TextInfo.Text;
            Button.BorderWidth = 1.0;
            // The container's FontSize is an offset on the default size, clamped from below by the
            // minimum; for instance an offset of -4 on a base of 14 gives 10, unless MinimumSize
            // is higher.
            Button.FontSize = Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize);
            // When the FontFamily property is empty, the container's font name is mapped through
            // FontService.GetNative; otherwise the family is set to an empty string.
            Button.FontFamily = (string.IsNullOrEmpty(FontFamily) ? FontService.GetNative(Container.FontFamily) : string.Empty);
            Button.FontAttributes = FontAttributes.None;
            // Must run before the check below, since this call is what fills defaultButtonImage
            // and pressedButtonImage.
            GetButtonImages();
            if (defaultButtonImage != null)
            {
                Button.BackgroundImage = defaultButtonImage;
            }
            Button.Clicked += Btn_Clicked;
            return Button;
        }

        private async void Btn_Clicked(object sender, EventArgs e)
        {
            // Disabling before the await keeps further taps from starting a second request while
            // this one is pending.
            SetButtonDisabled();
            try
            {
                // A failing request lands in the catch below, and the finally re-enables the button.
                InputResponse<string> inputResult = await NorsaLixClient.GetDataAsync<InputResponse<string>>(Container.DataUrl);
                // A value of "48.2,16.3" yields latitude 48.2 and longitude 16.3; with no comma
                // array[1] throws, and the generic error alert is shown instead.
                if (!string.IsNullOrEmpty(inputResult.Value) && inputResult.Value != "-")
                {
                    string[] array = inputResult.Value.Split(',');
                    // double.Parse uses the invariant culture, so a value like "48.2" parses the
                    // same under every device culture.
                    double latitude = double.Parse(array[0], CultureInfo.InvariantCulture);
                    double longitude = double.Parse(array[1], CultureInfo.InvariantCulture);
                    await Map.OpenAsync(new Location(latitude, longitude));
                }
                else
                {
                    await ((Page)BaseContentPage.Current).DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText("LOCATION_FEATURE_INVALID"), Language.Language.Instance.GetText("OK"));
                }
            }
            catch (Exception)
            {
                await ((Page)BaseContentPage.Current).DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText("SOMETHING_WENT_WRONG"), Language.Language.Instance.GetText("OK"));
            }
            finally
            {
                SetButtonEnabled();
            }
        }

        private void SetButtonEnabled()
        {
            if (defaultButtonImage != null)
            {
                Button.BackgroundImage = defaultButtonImage;
            }
            Button.IsEnabled = true;
        }

        private void SetButtonDisabled()
        {
            if (pressedButtonImage != null)
            {
                Button.BackgroundImage = pressedButtonImage;
            }
            Button.IsEnabled = false;
        }

        /// <summary>
        /// Each image is set only when its name is non-empty, so with no pressed image the button
        /// keeps its current background while disabled.
        /// </summary>
        private void GetButtonImages()
        {
            if (Container.Images != null)
            {
                if (!string.IsNullOrEmpty(Container.Images.Default))
                {
                    defaultButtonImage = ImageSource.FromUri(UITools.GetImageUri(Container.Images.Default));
                }
                if (!string.IsNullOrEmpty(Container.Images.Pressed))
                {
                    pressedButtonImage = ImageSource.FromUri(UITools.GetImageUri(Container.Images.Pressed));
                }
            }
        }
    }
}
