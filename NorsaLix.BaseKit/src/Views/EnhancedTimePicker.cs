/*
 * Adds a FontFamily string to the time picker, held as a plain property.
 */
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class EnhancedTimePicker : TimePicker
    {
        public string FontFamily { get; set; }
    }
}
