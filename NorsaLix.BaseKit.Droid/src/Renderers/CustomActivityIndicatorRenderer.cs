/*
 * Renders the Forms activity indicator on Android with a CustomProgressBar instead of the default
 * ProgressBar, always in indeterminate mode.
 */
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace NorsaLix.BaseKit.Droid.Renderers
{
    public class CustomActivityIndicatorRenderer : ActivityIndicatorRenderer
    {
        public CustomActivityIndicatorRenderer(Context context) : base(context)
        {
        }

        protected override ProgressBar CreateNativeControl()
        {
            return new CustomProgressBar(Context) {Indeterminate = true};
        }
    }
}
