/*
 * Adds a FontFamily string to the date picker, held as a plain property.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace NorsaLix.BaseKit.Views
{
    public class EnhancedDatePicker : DatePicker
    {
        public string FontFamily { get; set; }
    }
}
