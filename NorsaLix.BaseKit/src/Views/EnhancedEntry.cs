/*
 * Adds a vertical text alignment setting to a text entry, held as a plain property.
 */
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class EnhancedEntry : Entry
    {
        public TextAlignment VerticalTextAlignment { get; set; }
    }
}
