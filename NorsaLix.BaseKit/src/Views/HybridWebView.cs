/*
 * Builds a view that hosts a HybridWebViewer pointed at a page address taken from the container,
 * with placeholders filled in by PatternMatcher, or at a fixed fallback address when none is set.
 * Data and client-data reloads complete at once without touching the view. HybridWebViewer itself
 * only carries the address as a bindable property and holds one string callback that can be
 * registered, invoked and cleared.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using NorsaLix.BaseKit.Views.Builders;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    class HybridWebView : AbstractDataView<HybridContainer, HybridResponse, ClientDataGenericResponse>
    {
        public HybridWebView(HybridContainer container, AbstractContainerViewBuilderParams builderParams) : base(container)
        {

        }

        /// <summary>
        /// OnCreateUIStructure
        /// </summary>
        protected override View OnCreateUIStructure(HybridContainer container)
        {
            View content = new ScrollView();
            content.VerticalOptions = LayoutOptions.FillAndExpand;
            content.HorizontalOptions = LayoutOptions.FillAndExpand;

            string uri;

            // Null and empty WebPage values both fall through to the fixed address below.
            if (container.WebPage != null && !String.IsNullOrEmpty(container.WebPage))
            {
                uri = PatternMatcher.ReplaceValues(container.WebPage);
            }
            else
            {
                uri = "https://www.vendor.example/";
            }

            var webview = new HybridWebViewer()
            {
                Uri = uri,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };


            // The same viewer instance is set as Content and is also added to the StackLayout that
            // is returned as the structure.
            Content = webview;

            StackLayout stackLayout = new StackLayout();
            stackLayout.Children.Add(webview);

            return stackLayout;
        }

        protected override Task OnDataReloaded(HybridResponse data)
        {
            return Task.CompletedTask;
        }

        protected override Task OnClientDataReloaded(ClientDataGenericResponse data)
        {
            return Task.CompletedTask;
        }
    }

    public class HybridWebViewer : View
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            propertyName: "Uri",
            returnType: typeof(string),
            declaringType: typeof(HybridWebViewer),
            defaultValue: default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        /// <summary>
        /// Holds a single callback; registering again replaces the previous one rather than adding
        /// to it.
        /// </summary>
        Action<string> action;

        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        public void Cleanup()
        {
            action = null;
        }

        /// <summary>
        /// Does nothing when no callback is registered, after Cleanup, or when data is null, so
        /// callers need not check these cases themselves.
        /// </summary>
        public void InvokeAction(string data)
        {
            if (action == null || data == null)
            {
                return;
            }
            action.Invoke(data);
        }
    }

}
