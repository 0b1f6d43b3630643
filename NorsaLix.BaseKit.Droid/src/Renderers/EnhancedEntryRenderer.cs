/*
 * Renders text entries on Android. For an EnhancedEntry it places the text vertically by its
 * VerticalTextAlignment, and for any entry with a font family set it applies a font from
 * AndroidFontService. The gravity step runs only for EnhancedEntry elements, while the font step
 * runs for any Entry, and the two steps are independent.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using NorsaLix.BaseKit.Droid.Services;
using NorsaLix.BaseKit.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace NorsaLix.BaseKit.Droid.Renderers
{
    public class EnhancedEntryRenderer : EntryRenderer
    {
        public EnhancedEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // Plain Entry elements keep the native gravity untouched.
                if (e.NewElement is EnhancedEntry)
                {
                    var entry = e.NewElement as EnhancedEntry;
                    // Keeps the horizontal gravity flags and replaces the vertical ones.
                    Control.Gravity = (Control.Gravity & GravityFlags.RelativeHorizontalGravityMask) | TransformAlignement(entry.VerticalTextAlignment);

                }
            }

            if (e.NewElement != null)
            {
                // Entries with no font family keep the platform default typeface.
                if (e.NewElement.FontFamily != null)
                {
                    try
                    {
                        // A failing font lookup is swallowed, leaving the default typeface in
                        // place.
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

        /// <summary>
        /// Maps a Forms alignment to a single vertical gravity flag: Center gives CenterVertical
        /// and End gives Bottom. Start, and any other value, falls through to Top, so an unaligned
        /// entry sits at the top of its box.
        /// </summary>
        private GravityFlags TransformAlignement(TextAlignment textAlignment)
        {
            switch (textAlignment)
            {
                case TextAlignment.Center:
                    return GravityFlags.CenterVertical;
                case TextAlignment.End:
                    return GravityFlags.Bottom;
                default:
                    return GravityFlags.Top;
            }
        }
    }
}
