/*
 * Builds a styled label for a text container, wrapped in a ContentView, with bold, italic and
 * tap-to-email options.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Utils.Miscellaneous;

namespace NorsaLix.BaseKit.Views.Builders
{
    internal class TextContainerViewBuilder : ViewBuilder<TextContainer>
    {
        public TextContainerViewBuilder(TextContainer container) : base(container)
        {
        }

        public override View Build()
        {
            // The container's FontSize is an offset from the default size, clamped from below:
            // with a default of 14 and an offset of -10, the sum 4 is raised to the minimum size
            // whenever that is larger.
            var label = new Label
            {
                Text = PatternMatcher.ReplaceValues(Container.Text),
                TextColor = Color.FromHex(Container.TextColor),
                FontSize = System.Math.Max(DefaultFonts.Size + Container.FontSize, DefaultFonts.MinimumSize),
                BackgroundColor = Color.FromHex(Container.BackgroundColor),
                HorizontalTextAlignment = Container.TextAlignmentX,
                VerticalTextAlignment = Container.TextAlignmentY,
                FontFamily = FontService.GetNative(Container.FontFamily)
            };

            if (Container.IsBold)
            {
                label.FontAttributes = FontAttributes.Bold;
            }

            if (Container.IsItalic)
            {
                // OR-ed so a bold and italic label keeps both; bold must be assigned first, since
                // its plain assignment would otherwise drop Italic.
                label.FontAttributes |= FontAttributes.Italic;
            }

            if (Container.IsEmail)
            {
                var emailLink = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                emailLink.Tapped += (sender, e) =>
                {
                    var label0 = sender as Label;
                    // Uses the tapped label's current text as the mail address.
                    Device.OpenUri(new Uri(string.Format("mailto:{0}", label0.Text)));
                };
                label.GestureRecognizers.Add(emailLink);
            }

            return new ContentView
            {
                Content = label
            };
        }
    }
}
