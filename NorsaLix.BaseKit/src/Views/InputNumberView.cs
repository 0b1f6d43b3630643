/*
 * Wraps a numeric text entry whose limits come from the container's DataType. Min falls back to 0
 * and Max to double.MaxValue when either is missing or unparsable. Streamed values pass through
 * ValidateInput, which clamps and rounds them. GetValue reads the entry text back while guessing
 * the decimal separator, and GetFormValue re-emits the number with "." for submission.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Tools;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    /// <summary>
    /// View holding a view to contain a number
    /// </summary>
    public class InputNumberView : AbstractInputEntryView<double>, IViewLifecycle
    {
        protected Services.Impl.ErrorMessageService ErrorMessageService;

        protected override Keyboard Keyboard => Keyboard.Numeric;

        protected override bool IsValidatedOnChange => false;

        public InputNumberView(InputContainer container) : base(container)
        {
            ErrorMessageService = XLabs.Ioc.Resolver.Resolve<Services.Impl.ErrorMessageService>();
        }

        /// <summary>
        /// Clamps and rounds the value. With Min "0", Max "10" and two decimal places, in a culture
        /// using ".", "12.5" becomes "10" and "3.14159" becomes "3.14". Text that fails to parse
        /// becomes 0 before clamping, so "abc" with Min "5" gives "5". Parsing and the output
        /// string both use the current culture.
        /// </summary>
        protected override string ValidateInput(string value)
        {
            if (value != null && Container.DataType != null)
            {
                var numericValue = GetMin();
                double.TryParse(value, out numericValue);
                if (numericValue < GetMin())
                {
                    numericValue = GetMin();
                }
                else if (numericValue > GetMax())
                {
                    numericValue = GetMax();
                }

                // -1 means no rounding. AwayFromZero rounds a midpoint outward, so 0.5 with zero
                // places becomes 1, not 0.
                if (Container.DataType.MaxDecimalPlaces != -1)
                {
                    numericValue = Math.Round(numericValue, Container.DataType.MaxDecimalPlaces, MidpointRounding.AwayFromZero);
                }

                value = numericValue.ToString();
            }
            return value;
        }

        /// <summary>
        /// Empty text returns GetMin(). Text with a comma is parsed with "," as the decimal
        /// separator ("3,5" gives 3.5), and text with a dot is parsed with "." ("3.5" gives 3.5).
        /// Any other text uses the current culture. A failed parse gives 0, not the minimum.
        /// </summary>
        public override double GetValue()
        {
            var numericValue = GetMin();
            CultureInfo customCulture = CultureInfo.InvariantCulture.Clone() as CultureInfo;
            if (!string.IsNullOrEmpty(Entry.Text))
            {
                if (Entry.Text.Contains(","))
                {
                    customCulture.NumberFormat.NumberDecimalSeparator = ",";
                    double.TryParse(Entry.Text, NumberStyles.Float, customCulture, out numericValue);
                }
                else if (Entry.Text.Contains("."))
                {
                    customCulture.NumberFormat.NumberDecimalSeparator = ".";
                    double.TryParse(Entry.Text, NumberStyles.Float, customCulture, out numericValue);
                }
                else
                {
                    double.TryParse(Entry.Text, out numericValue);
                }
            }
            return numericValue;
        }

        /// <summary>
        /// TryParse sets min to 0 on failure, so a null or non-numeric Min means 0.
        /// </summary>
        private double GetMin()
        {
            var min = 0.0;
            double.TryParse(Container.DataType.Min, out min);
            return min;
        }

        private double GetMax()
        {
            var max = double.MaxValue;
            if (!double.TryParse(Container.DataType.Max, out max))
            {
                max = double.MaxValue;
            }
            return max;
        }

        /// <summary>
        /// 3.5 always becomes "3.5", whatever the device culture.
        /// </summary>
        public override string GetFormValue()
        {
            var value = GetValue();
            var customCulture = CultureInfo.InvariantCulture.Clone() as CultureInfo;
            customCulture.NumberFormat.NumberDecimalSeparator = ".";
            return value.ToString(customCulture);
        }

        protected override async Task OnDataReloaded(InputResponse<double> data)
        {
            Entry.Text = data.Value.ToString();
            await Task.Yield();
        }

        protected override async Task OnClientDataReloaded(ClientDataInputResponse<double> data)
        {
            if (data.HasResult())
            {
                Entry.Text = data.getFirstResult().Value.ToString();
                ClientDataRowId = data.getFirstResult().rowId;
                ClientDataColumnId = data.getFirstResult().columnId;
            }
            await Task.Yield();
        }

        public override async Task ProcessStreamData(Dictionary<string, List<DTOs.Reporting.FeatureValue>> devicesWithFeatures)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var (exists, firstValue) = DataViewTools.CheckIfStreamingFirstValueExistsAndReturnIt(devicesWithFeatures);
                if (exists)
                {
                    Entry.Text = ValidateInput(firstValue.ToString());
                }
                else
                {
                    Entry.Text = string.Empty;
                }
            });
            await Task.Yield();
        }

        /// <summary>
        /// Checked only when Formcheck is enabled. The text must be empty or parse as a number,
        /// Nonempty rejects empty text, and Notzero rejects a parsed 0. Empty text leaves
        /// doubleValue at double.MinValue, so Notzero alone does not reject it.
        /// </summary>
        public override async Task<bool> IsInputValid()
        {
            return await Task.Run(() =>
            {
                var valid = true;
                if (Container.Formcheck != null && Container.Formcheck.Enabled)
                {
                    double doubleValue = double.MinValue;
                    valid = string.IsNullOrEmpty(Entry.Text) || double.TryParse(Entry.Text, out doubleValue);

                    if (valid && Container.Formcheck.Nonempty)
                    {
                        valid = !string.IsNullOrEmpty(Entry.Text);
                    }

                    if (valid && Container.Formcheck.Notzero)
                    {
                        valid = Math.Abs(doubleValue) >= double.Epsilon;
                    }
                }
                return valid;
            });
        }

        /// <summary>
        /// Clears the entry each time the page appears.
        /// </summary>
        public void OnAppearing()
        {
            Entry.Text = string.Empty;
        }

        public void OnDisappearing()
        {
        }
    }
}
