using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Utils.Converters
{
    /// <summary>
    /// Turns a group's expanded flag into the arrow shown in its header: down when expanded, right
    /// when collapsed.
    /// </summary>
    public class ExpandedIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool expanded && expanded ? "\u25BC" : "\u25B6";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
