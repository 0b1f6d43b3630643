/*
 * Value converter that renders a string as a FormattedString span. Text shaped like an email
 * address gets an underlined DefaultColors.MultiMediaLabelEmail span whose tap opens mailto:.
 * Anything else gets a plain DefaultColors.MultiMediaLabel span. ConvertBack throws
 * NotImplementedException.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Utils.Converters
{
    public class MultiMediaLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var formattedString = new FormattedString();

            if (value == null)
            {
                return false;
            }

            bool isEmail = false;

            var text = (string)value;

            if (text.StartsWith("\t"))
            {
                text = text.Remove(0, 1);
            }

            if (!string.IsNullOrEmpty(text))
            {
                isEmail = Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }

            if (isEmail)
            {
                var emailSpan = new Span
                {
                    Text = text,
                    ForegroundColor = Color.FromHex(DefaultColors.MultiMediaLabelEmail),
                    TextDecorations = TextDecorations.Underline
                };

                TapGestureRecognizer recognizer = new TapGestureRecognizer();
                recognizer.Tapped += Tap_Tapped;

                emailSpan.GestureRecognizers.Add(recognizer);
                formattedString.Spans.Add(emailSpan);
            }
            else
            {
                // Non-email text, including empty text, still gets exactly one span.
                formattedString.Spans.Add(new Span { Text = text, ForegroundColor = Color.FromHex(DefaultColors.MultiMediaLabel) });
            }
            return formattedString;
        }


        /// <summary>
        /// Unlike Convert, this uses the first span's text as it is, with no tab stripping and no
        /// empty check.
        /// </summary>
        void Tap_Tapped(object sender, EventArgs e)
        {
            var label = (sender as Label);
            Device.OpenUri(new Uri("mailto:" + label.FormattedText.Spans[0].Text));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
