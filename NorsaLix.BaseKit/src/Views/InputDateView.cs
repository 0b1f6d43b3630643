/*
 * Wraps a Xamarin.Forms DatePicker as a form input whose values travel as invariant "yyyy-MM-dd
 * HH:mm:ss" strings. OnCreateUIStructure applies bounds from the container's DataType, trying a
 * "yyyy-MM-dd" string first and a numeric timestamp second. It also sets an initial date and posts
 * each selection through PostData. Server, client-data and streaming updates write into the same
 * picker and disable it when no value arrives. GetMinDate, GetMaxDate and GetDefaultDate serve
 * creation, reset and validation alike.
 */
using System;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    /// <summary>
    /// View holding a date picker
    /// </summary>
    public class InputDateView : AbstractInputView<string>, IViewLifecycle
    {
        /// <summary>
        /// Used for posting, reading and parsing values. Parsing is exact, so "2021-03-04 05:06:07"
        /// is accepted but "2021-03-04" is not.
        /// </summary>
        private const string FULL_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

        private const string PARSING_DATE_FORMAT = "yyyy-MM-dd";

        private DatePicker DatePicker { get; set; }

        protected Services.Impl.ErrorMessageService ErrorMessageService;

        public InputDateView(InputContainer container) : base(container)
        {
            ErrorMessageService = XLabs.Ioc.Resolver.Resolve<Services.Impl.ErrorMessageService>();
        }

        protected override View OnCreateUIStructure(InputContainer container)
        {
            DatePicker = new EnhancedDatePicker
            {
                FontFamily = Services.FontService.GetNative(container.FontFamily)
            };
            DatePicker.TextColor = Color.FromHex(container.TextColor);
            DatePicker.BackgroundColor = Color.FromHex(container.BackgroundColor);
            DatePicker.FontSize = Math.Max(DefaultFonts.Size + container.FontSize, DefaultFonts.MinimumSize);
            DatePicker.IsEnabled = !container.IsReadOnly;

            // Bounds are set before the initial date is chosen, so IsTodayInMinMaxRange compares
            // today against the configured limits rather than the picker's defaults.
            if (HasMinDate())
            {
                DatePicker.MinimumDate = GetMinDate();
            }
            if (HasMaxDate())
            {
                DatePicker.MaximumDate = GetMaxDate();
            }
            // A DefaultValue wins. Otherwise today is preselected only when it lies inside the
            // bounds, and if neither applies the picker keeps its starting date.
            var defaultDate = GetDefaultDate();
            if (defaultDate != null)
            {
                DatePicker.Date = defaultDate.Value;
            }
            else if (IsTodayInMinMaxRange())
            {
                DatePicker.Date = DateTime.UtcNow;
            }

            // A selected date of 4 March 2021 at midnight is posted as "2021-03-04 00:00:00".
            DatePicker.DateSelected += async (sender, args) =>
            {
                await PostData(new Services.Impl.Requests.InputRequest<string>
                {
                    Id = Container.Id,
                    Value = args.NewDate.ToString(FULL_DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture)
                });
            };

            return DatePicker;
        }

        /// <summary>
        /// DefaultValue is read as a Windows file time, which counts 100-nanosecond intervals since
        /// 1601-01-01 UTC. Blank or non-numeric text gives null. A negative number makes
        /// FromFileTimeUtc throw, and nothing here catches it.
        /// </summary>
        private DateTime? GetDefaultDate()
        {
            DateTime? defaultDate = null;
            if (!string.IsNullOrWhiteSpace(Container.DataType.DefaultValue))
            {
                var valueFromProps = long.TryParse(Container.DataType.DefaultValue, out long parseResult);
                if (valueFromProps)
                {
                    defaultDate = DateTime.FromFileTimeUtc(parseResult);
                }
            }
            return defaultDate;
        }

        /// <summary>
        /// Requires the whole current UTC day to lie strictly inside the bounds. A MinimumDate
        /// equal to today's midnight fails the first comparison, so today is not preselected.
        /// </summary>
        private bool IsTodayInMinMaxRange()
        {
            var currentDayStart = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 0, 0, 0);
            var currentDayEnd = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 23, 59, 59);
            return DatePicker.MinimumDate < currentDayStart && currentDayEnd < DatePicker.MaximumDate;
        }

        private bool HasMinDate()
        {
            return !string.IsNullOrEmpty(Container.DataType.MinDate) || !string.IsNullOrEmpty(Container.DataType.Min);
        }

        private bool HasMaxDate()
        {
            return !string.IsNullOrEmpty(Container.DataType.MaxDate) || !string.IsNullOrEmpty(Container.DataType.Max);
        }

        /// <summary>
        /// Tries MinDate as an exact "yyyy-MM-dd" string first. If MinDate is empty or fails to
        /// parse, it tries Min as a number, and finally returns UnixTimeStampToDateTime(0).
        /// IsInputValid calls this even when no min is configured, so that last fallback then acts
        /// as the lower limit.
        /// </summary>
        private DateTime GetMinDate()
        {
            if (!string.IsNullOrEmpty(Container.DataType.MinDate))
            {
                try
                {
                    return DateTime.ParseExact(Container.DataType.MinDate, PARSING_DATE_FORMAT,
                        System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }
            }

            if (!string.IsNullOrEmpty(Container.DataType.Min))
            {
                try
                {
                    // A non-numeric Min leaves result at 0, which gives the same date as the final
                    // fallback.
                    long.TryParse(Container.DataType.Min, out long result);
                    return NorsaLix.BaseKit.Utils.Tools.DateTimeTools.UnixTimeStampToDateTime(result);
                }
                catch (Exception)
                {
                }
            }

            return NorsaLix.BaseKit.Utils.Tools.DateTimeTools.UnixTimeStampToDateTime(0);
        }

        private DateTime GetMaxDate()
        {
            if (!string.IsNullOrEmpty(Container.DataType.MaxDate))
            {
                try
                {
                    return DateTime.ParseExact(Container.DataType.MaxDate, PARSING_DATE_FORMAT,
                        System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }
            }

            if (!string.IsNullOrEmpty(Container.DataType.Max))
            {
                try
                {
                    long.TryParse(Container.DataType.Max, out long result);
                    return NorsaLix.BaseKit.Utils.Tools.DateTimeTools.UnixTimeStampToDateTime(result);
                }
                catch (Exception)
                {
                }
            }

            return NorsaLix.BaseKit.Utils.Tools.DateTimeTools.UnixTimeStampToDateTime(0);
        }

        /// <summary>
        /// data.Value must match FULL_DATE_FORMAT, or ParseExact throws and nothing here catches
        /// it. A null response disables the picker even for an editable container.
        /// </summary>
        protected override async Task OnDataReloaded(Services.Impl.Responses.InputResponse<string> data)
        {
            DatePicker.IsEnabled = !Container.IsReadOnly;
            if (data != null)
            {
                DatePicker.Date = DateTime.ParseExact(data.Value, FULL_DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                DatePicker.IsEnabled = false;
            }

            await Task.Yield();
        }

        /// <summary>
        /// Only the first result is used, and its row and column ids are stored in ClientDataRowId
        /// and ClientDataColumnId.
        /// </summary>
        protected override async Task OnClientDataReloaded(Services.Impl.Responses.ClientDataInputResponse<string> data)
        {
            if (data.HasResult())
            {
                DatePicker.IsEnabled = !Container.IsReadOnly;
                DatePicker.Date = DateTime.ParseExact(data.getFirstResult().Value, FULL_DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
                ClientDataRowId = data.getFirstResult().rowId;
                ClientDataColumnId = data.getFirstResult().columnId;
            }
            else
            {
                DatePicker.IsEnabled = false;
            }

            await Task.Yield();
        }

        /// <summary>
        /// The update is queued on the UI thread and not awaited, so the returned task can finish
        /// before the picker changes.
        /// </summary>
        public override async Task ProcessStreamData(
            System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DTOs.Reporting.FeatureValue>>
                devicesWithFeatures)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var (exists, firstValue) = NorsaLix.BaseKit.Utils.Tools.DataViewTools.CheckIfStreamingFirstValueExistsAndReturnIt(devicesWithFeatures);
                if (exists)
                {
                    DatePicker.IsEnabled = !Container.IsReadOnly;
                    var stringValue = firstValue.ToString();
                    // Unlike the reload paths, a streamed value in another format is ignored and
                    // the picker keeps its current date.
                    try
                    {
                        DatePicker.Date = DateTime.ParseExact(stringValue, FULL_DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
                else
                {
                    DatePicker.IsEnabled = false;
                }
            });

            await Task.Yield();
        }

        public override string GetFormValue()
        {
            return DatePicker.Date.ToString(FULL_DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Repeats the initial-date choice. A DefaultValue that is set but non-numeric leaves the
        /// current date unchanged.
        /// </summary>
        public override void ResetFormValue()
        {
            if (!string.IsNullOrWhiteSpace(Container.DataType.DefaultValue))
            {
                var valueFromProps = long.TryParse(Container.DataType.DefaultValue, out long parseResult);
                if (valueFromProps)
                {
                    DatePicker.Date = DateTime.FromFileTimeUtc(parseResult);
                }
            }
            else if (IsTodayInMinMaxRange())
            {
                DatePicker.Date = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Checked only when Formcheck is enabled. The date must be strictly after GetMinDate and,
        /// when a max exists, strictly before GetMaxDate; with MinDate "2021-03-04", a date of
        /// 2021-03-04 00:00:00 fails. Notdefault additionally requires a parsable DefaultValue that
        /// differs from the picked date.
        /// </summary>
        public override async Task<bool> IsInputValid()
        {
            return await Task.Run(() =>
            {
                bool valid = true;
                if (Container.Formcheck != null && Container.Formcheck.Enabled)
                {
                    valid = DatePicker.Date > GetMinDate() && (!HasMaxDate() || DatePicker.Date < GetMaxDate());
                    if (valid && Container.Formcheck.Notdefault)
                    {
                        var defaultDate = GetDefaultDate();
                        valid = defaultDate != null && DatePicker.Date != defaultDate.Value;
                    }
                }

                return valid;
            });
        }

        public override string GetValue()
        {
            var defaultDate = GetDefaultDate();
            return defaultDate.ToString();
        }

        /// <summary>
        /// Disables the picker each time the page appears. A later reload or stream value
        /// re-enables it unless the container is read-only.
        /// </summary>
        public void OnAppearing()
        {
            DatePicker.IsEnabled = false;
        }

        public void OnDisappearing()
        {
        }
    }
}
