// Stand-in for the phone's web view (what the Forms WebView renderer and Android's browser engine do):
// a web view showing an address on this machine loads it with its cookies; each redirect it is
// answered with raises Navigating with the new address (the page's handler may cancel it or change
// the source), then Navigated; the view's source becomes where it ended up, and the screen notes it.
// Addresses elsewhere are not loaded.
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Host
{
    public sealed class WebViews
    {
        private readonly Screen _screen;
        private readonly ConditionalWeakTable<WebView, object> _watched = new ConditionalWeakTable<WebView, object>();
        private bool _settingSource;

        /// <summary>
        /// A web view starts loading once it is on a page of the app, and again when its source changes.
        /// </summary>
        public WebViews(Application app, Screen screen)
        {
            _screen = screen;
            app.DescendantAdded += (sender, e) =>
            {
                if (e.Element is WebView view && !_watched.TryGetValue(view, out _))
                {
                    _watched.Add(view, null);
                    view.PropertyChanged += (s, args) =>
                    {
                        if (args.PropertyName == WebView.SourceProperty.PropertyName && !_settingSource)
                        {
                            Device.BeginInvokeOnMainThread(() => Load(view));
                        }
                    };
                    Device.BeginInvokeOnMainThread(() => Load(view));
                }
            };
        }

        private async void Load(WebView view)
        {
            var source = view.Source as UrlWebViewSource;
            if (source == null || !Uri.TryCreate(source.Url, UriKind.Absolute, out Uri uri) || !uri.IsLoopback || !uri.Scheme.StartsWith("http"))
            {
                return;
            }
            string url = source.Url;
            var result = WebNavigationResult.Success;
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = view.Cookies ?? new CookieContainer() }))
            {
                for (int redirects = 0; ; redirects++)
                {
                    try
                    {
                        using (var response = await client.GetAsync(uri))
                        {
                            if (response.Headers.Location == null || redirects == 10)
                            {
                                _screen.Note("web view at " + url + " (" + (int)response.StatusCode + ")");
                                break;
                            }
                            uri = new Uri(uri, response.Headers.Location);
                            url = uri.AbsoluteUri;
                        }
                    }
                    catch (HttpRequestException)
                    {
                        result = WebNavigationResult.Failure;
                        break;
                    }
                    var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
                    ((IWebViewController)view).SendNavigating(navigating);
                    if (navigating.Cancel || view.Source != source)
                    {
                        return;
                    }
                }
            }
            if (url != source.Url)
            {
                _settingSource = true;
                view.Source = new UrlWebViewSource { Url = url };
                _settingSource = false;
            }
            ((IWebViewController)view).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, view.Source, url, result));
        }
    }
}
