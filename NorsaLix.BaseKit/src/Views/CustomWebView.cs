/*
 * Builds the view for a web container. For a webshop container it makes two blocking HTTP GET
 * requests whose JSON replies are parsed into WebshopTokenResponse, opens the final webshop
 * address outside the app, and then pops the current page. For any other container it points an
 * embedded WebView at the configured page or a fixed default. In both cases OnCreateUIStructure
 * returns the same full-size WebView. The data reload hooks and navigation handlers do nothing.
 */
using Xamarin.Forms;
using System;
using NorsaLix.BaseKit.Elements;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services.Impl.Responses;
using System.Net;
using Newtonsoft.Json;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using WebResponse = NorsaLix.BaseKit.Services.Impl.Responses.WebResponse;

namespace NorsaLix.BaseKit.Views
{
    public class CustomWebView : AbstractDataView<WebContainer, WebResponse, ClientDataGenericResponse>
    {
        /// <summary>
        /// Static, so every instance shares it; each webshop build replaces it with a freshly
        /// loaded ApplicationData that supplies the user fields for the second request.
        /// </summary>
        private static ApplicationData _appData;
        private WebView _webView;

        /// <summary>
        /// The builder parameters are accepted but never used; only the container reaches the base
        /// constructor.
        /// </summary>
        public CustomWebView(WebContainer container, Builders.AbstractContainerViewBuilderParams landaRia) : base(container)
        {

        }

        protected override View OnCreateUIStructure(WebContainer container)
        {
            // Created for both branches, so in the webshop branch an empty WebView is returned and
            // shown until the page is popped.
            this._webView = new WebView();
            if (container.IsWebshop)
            {
                 _appData = new ApplicationData();
                _appData.Load();
                if (_appData != null)
                {
                    // Each of the three login values falls back to its own fixed default when
                    // there is no auth object or when that single field is null; an empty string
                    // from the container is kept, since only null is checked.
                    String ALIAS = "";
                    String LOGIN_EMAIL = "";
                    String PASSWORD = "";

                    //webshopAuth container checker element'te tanımlanmış ise web containerdan gelen bilgiler esas alınsın, tanımlanmamış ise default değerleri atayarak ilerlensin.
                    if (container.WebShopAuth != null)
                    {
                        if (container.WebShopAuth.WebShopAlias != null)
                        {
                            ALIAS = container.WebShopAuth.WebShopAlias;
                        }
                        else
                        {
                            ALIAS = "29100";
                        }

                        if (container.WebShopAuth.WebShopEmail != null)
                        {
                            LOGIN_EMAIL = container.WebShopAuth.WebShopEmail;
                        }
                        else
                        {
                            LOGIN_EMAIL = "iot.connector@company.example";
                        }

                        if (container.WebShopAuth.WebShopPassword != null)
                        {
                            PASSWORD = container.WebShopAuth.WebShopPassword;
                        }
                        else
                        {
                            PASSWORD = "<WEBSHOP_PASSWORD>";
                        }
                    }
                    else
                    {
                        ALIAS = "29100";
                        LOGIN_EMAIL = "iot.connector@company.example";
                        PASSWORD = "<WEBSHOP_PASSWORD>";
                    }
                    // Uri.EscapeDataString keeps characters such as & or @ in the values from
                    // splitting the query string, and MODE=JSON matches the JSON deserialization
                    // that follows.
                    String url = $"https://webshop.example/d2p/d2p?ALIAS={Uri.EscapeDataString(ALIAS)}&LOGIN_EMAIL={Uri.EscapeDataString(LOGIN_EMAIL)}&LOGIN_PASSWORD={Uri.EscapeDataString(PASSWORD)}&MODE=JSON";
                    // DownloadString blocks the calling thread until the reply arrives, and a
                    // failed request surfaces as an exception out of OnCreateUIStructure.
                    string TOKEN = new WebClient().DownloadString(url);
                    WebshopTokenResponse baseResult = JsonConvert.DeserializeObject<WebshopTokenResponse>(TOKEN);
                    // The second request runs only when the first reply carries a token; otherwise
                    // the method falls through and returns the empty WebView.
                    if (baseResult.innerToken.token != null)
                    {
                        // Trades the first token for a second one and sends the stored user name,
                        // phone and email, with null turned into an empty string before escaping;
                        // the token is inserted as received.
                        String securityTokenUrl = $@"https://webshop.example/d2p/d2p?ALIAS=29101&TOKEN={baseResult.innerToken.token}&USER_NAME={Uri.EscapeDataString(_appData.Credentials.UserName ?? "")}&USER_PHONE={Uri.EscapeDataString(_appData.UserPhone ?? "")}&USER_EMAIL={Uri.EscapeDataString(_appData.UserEmail ?? "")}&MODE=JSON";
                        WebshopTokenResponse securityBaseResult = JsonConvert.DeserializeObject<WebshopTokenResponse>(new WebClient().DownloadString(securityTokenUrl));


                        //webshop dil parametresi 29102 isteğe parametre olarak gönderilmelidir. Parameter: LANGUAGE

                        String webShopLanguage = "EN";
                        // Only the exact, case-sensitive value "DE" selects German; null, "de" or
                        // any other value yields "EN".
                        if (container.WebLanguage != null && container.WebLanguage.Equals("DE"))
                        {
                            webShopLanguage = "DE";
                        }
                        else//default language
                        {
                            webShopLanguage = "EN";
                        }

                        // On iOS and Android the final address opens outside the app and the pop
                        // is queued on the main thread; on any other platform nothing opens and
                        // the page stays.
                        if (Device.RuntimePlatform == "iOS")
                        {
                            Device.OpenUri(new Uri($@"https://webshop.example/d2p/d2p?ALIAS=29102&TOKEN={securityBaseResult.innerToken.token}&LANGUAGE={webShopLanguage}"));
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await this.Navigation.PopAsync();
                            });


                        }
                        else if (Device.RuntimePlatform == "Android")
                        {
                            Device.OpenUri(new Uri($@"https://webshop.example/d2p/d2p?ALIAS=29102&TOKEN={securityBaseResult.innerToken.token}&LANGUAGE={webShopLanguage}"));
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await this.Navigation.PopAsync();
                            });
                        }

                    }
                }

            }
            else
            {
                // Both a null and an empty WebPage lead to the fixed default address.
                if (container.WebPage != null && !string.IsNullOrEmpty(container.WebPage))
                {
                    // The configured address goes through PatternMatcher.ReplaceValues before it
                    // becomes the source.
                    this._webView.Source = PatternMatcher.ReplaceValues(container.WebPage);
                }
                else
                {
                    this._webView.Source = "https://www.company.example/";
                }
            }


            // Fill-and-expand lets the WebView take all the space its parent offers.
            this._webView.HorizontalOptions = LayoutOptions.FillAndExpand;
            this._webView.VerticalOptions = LayoutOptions.FillAndExpand;
            // Both handlers are empty, so these subscriptions do not change how navigation
            // behaves.
            this._webView.Navigating += WebView_Navigating;
            this._webView.Navigated += WebView_Navigated;

            return this._webView;
        }

        private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
        }

        private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
        }

        /// <summary>
        /// Reloaded data is ignored; the content is fixed when the structure is created.
        /// </summary>
        protected override async Task OnDataReloaded(WebResponse data)
        {
        }

        protected override async Task OnClientDataReloaded(ClientDataGenericResponse data)
        {
        }
    }


}
