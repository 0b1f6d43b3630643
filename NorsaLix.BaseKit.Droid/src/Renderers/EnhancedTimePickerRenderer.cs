/*
 * Applies an EnhancedTimePicker's FontFamily to the native Android time picker when the element is
 * attached.
 */
using System;

using NorsaLix.BaseKit.Droid.Services;
using NorsaLix.BaseKit.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(EnhancedTimePicker), typeof(NorsaLix.BaseKit.Droid.Renderers.EnhancedTimePickerRenderer))]
namespace NorsaLix.BaseKit.Droid.Renderers
{
    public class EnhancedTimePickerRenderer : TimePickerRenderer
    {
        public EnhancedTimePickerRenderer(Android.Content.Context context) : base(context)
        {
        }



        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);


            var element = e.NewElement as EnhancedTimePicker;

            // Plain TimePickers and a null FontFamily keep the platform font.
            if (element != null && element.FontFamily != null)
            {
                // A typeface that fails to load is ignored, leaving the default font.
                try
                {
                    Control.Typeface = AndroidFontService.GetTypeface(element.FontFamily);
                }
                catch (Exception)
                {
                }
            }


        }
    }
}
