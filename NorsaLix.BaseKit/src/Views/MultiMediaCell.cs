/*
 * Builds a grid cell with one label whose formatted text is bound one-way to the property named by
 * mappingName and passed through a phone or mail converter chosen by type.
 */
using System;
using NorsaLix.BaseKit.Utils.Converters;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class MultiMediaCell : ViewCell
    {
        private string _mappingName = string.Empty;
        private string _type = string.Empty;

        public MultiMediaCell(string mappingName, string type)
        {
            this._type = type;
            this._mappingName = mappingName;
            InitCell();
        }

        /// <summary>
        /// Initiates to cell.
        /// </summary>
        private void InitCell()
        {
            var stack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
            };

            var formattedString = new Label();
            // The type test is exact and case-sensitive; any other value, including "Phone",
            // leaves the label unbound, so the cell shows no text.
            if (_type.Equals("phone"))
                formattedString.SetBinding(Label.FormattedTextProperty, new Binding(_mappingName, BindingMode.OneWay, new PhoneRegexConverter()));
            else if (_type.Equals("mail"))
                formattedString.SetBinding(Label.FormattedTextProperty, new Binding(_mappingName, BindingMode.OneWay, new MailRegexConverter()));

            stack.Children.Add(formattedString);
            View = stack;
        }
    }
}
