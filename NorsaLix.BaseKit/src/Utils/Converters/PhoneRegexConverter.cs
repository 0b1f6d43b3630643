/*
 * Value converter that shows a string as one span in DefaultColors.GridColumnPhone, without
 * underline. The span's tap recognizer opens a tel: URI built from the text. ConvertBack throws
 * NotImplementedException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Utils.Converters
{
    public class PhoneRegexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var formattedString = new FormattedString();

            if (value == null)
            {
                // A null value returns false rather than a FormattedString.
                return false;
            }

            var text = (string)value;


            if (text.StartsWith("\t"))
            {
                text = text.Remove(0, 1);
            }
            // After one leading tab is removed, empty text yields an empty FormattedString with no
            // recognizer.
            if (!string.IsNullOrEmpty(text))
            {
                var emailSpan = new Span
                {
                    Text = text,
                    ForegroundColor = Color.FromHex(DefaultColors.GridColumnPhone)
                };

                TapGestureRecognizer recognizer = new TapGestureRecognizer();
                recognizer.Tapped += Tap_Tapped;

                emailSpan.GestureRecognizers.Add(recognizer);
                formattedString.Spans.Add(emailSpan);
            }
            return formattedString;
        }


        /// <summary>
        /// Treats the sender as a Label and opens tel: with the first span's text. It again strips
        /// one leading tab and skips empty text, and the text goes into the URI unformatted.
        /// </summary>
        void Tap_Tapped(object sender, EventArgs e)
        {
            var text = (sender as Label).FormattedText.Spans[0].Text;
            if (text.StartsWith("\t"))
            {
                text = text.Remove(0, 1);
            }
            if (!string.IsNullOrEmpty(text))
            {
                Device.OpenUri(new Uri(string.Format("tel:{0}", text)));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
