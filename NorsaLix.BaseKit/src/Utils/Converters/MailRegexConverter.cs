/*
 * Xamarin.Forms value converter that shows a string as one underlined span in
 * DefaultColors.GridColumnEmail. The span carries a tap recognizer that opens a mailto: URI.
 * Conversion is one-way, since ConvertBack throws NotImplementedException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Utils.Converters
{
    public class MailRegexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var formattedString = new FormattedString();

            if (value == null)
            {
                // A null value returns false instead of a FormattedString.
                return false;
            }

            var text = (string)value;

            // Only one leading tab is removed, so "\t\tx" keeps one tab.
            if (text.StartsWith("\t"))
            {
                text = text.Remove(0, 1);
            }

            // Text that is empty after the tab removal gives an empty FormattedString with no span
            // and no recognizer.
            if (!string.IsNullOrEmpty(text))
            {
                var emailSpan = new Span
                {
                    Text = text,
                    ForegroundColor = Color.FromHex(DefaultColors.GridColumnEmail),
                    TextDecorations = TextDecorations.Underline
                };

                TapGestureRecognizer recognizer = new TapGestureRecognizer();
                recognizer.Tapped += Tap_Tapped;

                emailSpan.GestureRecognizers.Add(recognizer);
                formattedString.Spans.Add(emailSpan);
            }
            return formattedString;
        }


        /// <summary>
        /// Treats the sender as a Label and takes its first span's text. It strips a leading tab
        /// again and skips empty text before opening mailto:.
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
                Device.OpenUri(new Uri(string.Format("mailto:{0}", text)));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
