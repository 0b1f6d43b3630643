/*
 * Renders Forms buttons on Android so their text keeps the case it was given. When a font family
 * is set, it also applies the element's font family and attributes through AndroidFontService.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using NorsaLix.BaseKit.Droid.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace NorsaLix.BaseKit.Droid.Renderers
{
    public class CustomButtonRenderer : ButtonRenderer
    {
        public CustomButtonRenderer(Context context) : base(context)
        {
        }


        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            var native = Control;
            // Turns off the Android default that shows button text in upper case.
            native.SetAllCaps(false);

            if (e.NewElement != null)
            {
                // Buttons with no font family keep the platform default typeface.
                if (e.NewElement.FontFamily != null)
                {
                    try
                    {
                        // If the font lookup throws, the exception is swallowed and the button
                        // keeps its default typeface.
                        Control.Typeface =
                            AndroidFontService.GetTypeface(e.NewElement.FontFamily, e.NewElement.FontAttributes);
                    }
                    catch (Exception ex)
                    {
                        // do nothing, will render unstyled. Developer should check for assets not being copied or included
                    }
                }
            }
        }
    }
}
