using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Utils.Converters
{
    /// <summary>
    /// Turns the value of a device state check into its icon: "OK" gives the OK icon, any other
    /// value the NOK icon.
    /// </summary>
    public class StateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string file = value as string == "OK" ? "state_ok.png" : "state_nok.png";
            return Device.RuntimePlatform == Device.Android ? ImageSource.FromFile(file) : ImageSource.FromFile("Images/" + file);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
