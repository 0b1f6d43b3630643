/*
 * Shows a cockpit web page in a WebView that fills the view. The address is the stored current
 * company's base URL joined to a fixed cockpit path. Session and CSRF cookies come from the
 * current user of the resolved client and are loaded before the page, so it opens in that user's
 * session. A failed navigation swaps the page for a blank one.
 */
using System;
using System.Net;
using Xamarin.Forms;
using NorsaLix.BaseKit.Services;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Views
{
    public class CockpitView : ContentView
    {
        private WebView _webView;
        private Action action;

        public CockpitView()
        {
            Content = OnCreateUIStructure();
        }

        private View OnCreateUIStructure()
        {
            _webView = new WebView();

            var applicationData = new ApplicationData();

            applicationData.Load();

            // This is plain string concatenation and adds no separator. The Uri constructor throws
            // if the joined text is not an absolute URI.
            var cockpitUri = new Uri(applicationData.CurrentCompany.CompanyBaseUrl + DefaultSettings.CockpitUrl);

            _webView.Source = cockpitUri;

            var container = new CookieContainer();

            var user = Resolver.Resolve<ITMatixClient>().GetCurrentUser();

            // Both cookies carry the cockpit host as domain and "/" as path, so they go with every
            // request to that host.
            var sessionCookie = new Cookie(DefaultSettings.CookieSessionId, user.SessionId, path: "/", domain: cockpitUri.Host);
            var csrfCookie = new Cookie(DefaultSettings.CookieCSRFToken, user.CsrfToken, path: "/", domain: cockpitUri.Host);

            container.Add(cockpitUri, sessionCookie);
            container.Add(cockpitUri, csrfCookie);


            _webView.Cookies = container;

            _webView.HorizontalOptions = LayoutOptions.FillAndExpand;
            _webView.VerticalOptions = LayoutOptions.FillAndExpand;

            _webView.Navigated += OnWebViewNavigated;

            return _webView;
        }

        private void OnWebViewNavigated(object sender, WebNavigatedEventArgs e)
        {


            if (e.Result == WebNavigationResult.Failure)
            {
                // Setting a new source starts a fresh navigation, which leaves the failed page
                // behind.
                _webView.Source = "about:blank";
            }
        }



        public void Cleanup()
        {
            action = null;
        }
    }
}
