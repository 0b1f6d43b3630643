/*
 * Value converter mapping a Syncfusion ListView SelectionMode to an embedded image: Multiple gives
 * unselectlist.png, and every other mode gives selectlist.png. Preserve keeps its members from
 * being removed by the linker.
 */
using System;
using System.Globalization;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using SelectionMode = Syncfusion.ListView.XForms.SelectionMode;

namespace NorsaLix.BaseKit.Utils.Converters
{
    [Preserve(AllMembers = true)]
    public class SelectionToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed SelectionMode; any other type throws InvalidCastException.
            if ((SelectionMode)value == SelectionMode.Multiple)
                return ImageSource.FromResource("NorsaLix.BaseKit.Resources.unselectlist.png", (System.Reflection.Assembly)null);
            return ImageSource.FromResource("NorsaLix.BaseKit.Resources.selectlist.png", (System.Reflection.Assembly)null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
