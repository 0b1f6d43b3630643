/*
 * Shows one text value in a styled Label and fills it from three sources: reloaded report data,
 * client data and streamed device features. Report and streamed values pass through
 * TextDataTypeConverter, which formats them by the container's TextType, while client data is
 * shown as received. Every text update is posted with Device.BeginInvokeOnMainThread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs.Reporting;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Tools;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class TextDataView : AbstractDataView<TextDataContainer, TextDataResponse, ClientDataTextDataResponse>, IViewLifecycle
    {
        private Label Label { get; set; }

        /// <summary>
        /// Resolved from the XLabs IoC container when the view is constructed.
        /// </summary>
        protected ErrorMessageService ErrorMessageService;
        
        private string textType;

        public TextDataView(TextDataContainer container)
            : base(container)
        {
            this.ErrorMessageService = XLabs.Ioc.Resolver.Resolve<ErrorMessageService>();
        }

        protected override View OnCreateUIStructure(TextDataContainer container)
        {
            // Kept for the converter, which reads it on every update.
            this.textType = container.TextType;


            // Font size is an offset from the default size and never goes below
            // DefaultFonts.MinimumSize.
            var label = new Label
            {
                TextColor = Color.FromHex(container.TextColor),
                FontSize = Math.Max(DefaultFonts.Size + container.FontSize, DefaultFonts.MinimumSize)
            };

            label.BackgroundColor = Color.FromHex(container.BackgroundColor);

            label.HorizontalTextAlignment = container.TextAlignmentX;

            label.VerticalTextAlignment = container.TextAlignmentY;

            label.FontFamily = FontService.GetNative(Container.FontFamily);

            this.Label = label;

            if (container.IsBold)
            {
                Label.FontAttributes = FontAttributes.Bold;
            }
            // Italic is OR-ed in, so a bold italic container gets both attributes.
            if (container.IsItalic)
            {
                Label.FontAttributes |= FontAttributes.Italic;
            }
            
            return Label;
        }

        protected async override Task OnDataReloaded(TextDataResponse data)
        {
            Device.BeginInvokeOnMainThread(() =>
            { 
                Label.Text = TextDataTypeConverter(data.Text, textType);
            });  
            await Task.Yield();
        }

        /// <summary>
        /// Only the first result is shown, without type formatting; with no result the label keeps
        /// its previous text.
        /// </summary>
        protected async override Task OnClientDataReloaded(ClientDataTextDataResponse data)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (data.HasResult())
                {
                    this.Label.Text = data.getFirstResult().Value;
                }
            });
            await Task.Yield();
        }

        /// <summary>
        /// Shows the first streamed value if one exists and clears the label otherwise.
        /// </summary>
        public async override Task ProcessStreamData(Dictionary<string, List<FeatureValue>> devicesWithFeatures)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var result = DataViewTools.CheckIfStreamingFirstValueExistsAndReturnIt(devicesWithFeatures);
                if (result.Item1)
                {
                    Label.Text = TextDataTypeConverter(result.Item2.ToString(), textType);
                    
                }
                else
                {
                    Label.Text = string.Empty;
                }
            });
            await Task.Yield();
        }
        /// <summary>
        /// Formats by type name with exact, case-sensitive matching; a null or unknown type returns
        /// the value unchanged. For "date", a positive Unix timestamp becomes local date and time
        /// in the current culture's short "g" pattern. Unparsable text (parsed as 0) and
        /// non-positive values are returned as given.
        /// </summary>
        private string TextDataTypeConverter(string value, string datatype)
        {
            if (datatype != null)
            {
                if (datatype.Equals("date"))
                {
                    long longValue;

                    long.TryParse(value, out longValue);
                    if (longValue > 0) // temp solution for invalid value
                    {
                        return longValue.UnixTimeStampToLocalDateTime().ToString("g", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    return value;
                }
                else if (datatype.Equals("number"))
                {
                    // A MaxDecimalPlaces of -1 leaves the number untouched. Otherwise the text is
                    // parsed with the invariant culture, rounded away from zero and printed in the
                    // current culture; e.g. "3.14159" with 2 places becomes 3.14, and text that
                    // fails to parse becomes 0.
                    if (Container.MaxDecimalPlaces != -1)
                    {
                        double temp;
                        double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out temp);
                        return Math.Round(temp, Container.MaxDecimalPlaces, MidpointRounding.AwayFromZero).ToString();
                    }
                }
                return value;
            }
            return value;
        }

        /// <summary>
        /// Clearing on appearing leaves the label blank until the next reload or stream update.
        /// </summary>
        public void OnAppearing()
        {
            Label.Text = string.Empty;
        }

        public void OnDisappearing()
        {
           
            
        }
    }
}
