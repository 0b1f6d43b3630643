/*
 * Shows Forms WebViews on Android with a transparent background, so the page's empty areas show
 * the layout behind them instead of a solid fill.
 */
using Android.Graphics;

using android = Android;
using Android.Content;



using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using ui = Xamarin.Forms.Platform.Android;



namespace NorsaLix.BaseKit.Droid.Renderers
{
    public class WebImageViewRenderer : WebViewRenderer
    {
        public WebImageViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            // This runs after the base has created Control, and it runs again on every element
            // change.
            Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
        }
    }
}
