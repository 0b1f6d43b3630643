/*
 * Renders date pickers on Android and, for EnhancedDatePicker elements with a font family set,
 * swaps in a typeface from AndroidFontService.
 */
using Xamarin.Forms.Platform.Android;
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using NorsaLix.BaseKit.Views;
using Xamarin.Forms;
using NorsaLix.BaseKit.Droid.Services;

namespace NorsaLix.BaseKit.Droid.Renderers
{
    public class EnhancedDatePickerRenderer : DatePickerRenderer
    {
        public EnhancedDatePickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            // The as-cast yields null both for plain DatePicker elements and when no new element
            // is set, so in both cases the font step is skipped.
            var view = e.NewElement as EnhancedDatePicker;

            if (view != null && view.FontFamily != null)
            {
                try
                {
                    // Only the family is passed here, while the button and entry renderers also
                    // pass FontAttributes; a lookup failure leaves the default typeface.
                    Control.Typeface = AndroidFontService.GetTypeface(view.FontFamily);
                }
                catch (Exception ex)
                {
                    // do nothing, will render unstyled. Developer should check for assets not being copied or included
                }
            }
        }
    }
}
