/*
 * Time-of-day input backed by a TimePicker, holding a TimeSpan that is clamped between a
 * configured minimum and maximum number of seconds. The picker starts at the data type's default
 * number of seconds. When the user changes the time after focusing the picker, the value is
 * clamped, written back and posted to the server as an InputRequest. Server data, client data rows
 * and device streams set the picker without posting. The form value, the typed value and the
 * validity check all read the clamped picker time. Each time the view appears the picker is
 * disabled, and a data reload or a streamed value enables it again.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DTOs.Reporting;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Tools;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class InputTimeView : AbstractInputView<TimeSpan>, IViewLifecycle
    {

        /// <summary>
        /// MinTime and MaxTime are read in 24-hour "HH:mm" form, so "08:30" means 30600 seconds.
        /// </summary>
        private const string PARSING_TIME_FORMAT = "HH:mm";
        private const long MINIMUM_SECONDS = 0;
        /// <summary>
        /// 86400 seconds, one full day, used as the upper bound when no positive maximum is
        /// configured.
        /// </summary>
        private const long MAXIMUM_SECONDS = 24 * 60 * 60;

        private TimePicker TimePicker { get; set; }

        /// <summary>
        /// Set on focus and cleared once a change is handled, so only time changes that follow a
        /// focus are posted.
        /// </summary>
        private bool IsTimePickerFocused { get; set; }

        protected ErrorMessageService ErrorMessageService;

        public InputTimeView(InputContainer container) : base(container)
        {
            ErrorMessageService = XLabs.Ioc.Resolver.Resolve<ErrorMessageService>();
        }

        protected override View OnCreateUIStructure(InputContainer container)
        {
            TimePicker = new EnhancedTimePicker
            {
                FontFamily = FontService.GetNative(container.FontFamily)
            };
            TimePicker.Time = GetDefaultValue();

            TimePicker.PropertyChanged += async (sender, e) =>
            {
                // The flag is cleared before the clamped time is written back, so the
                // PropertyChanged that write causes does not post a second time, and neither do
                // changes from data reloads.
                if (e.PropertyName == TimePicker.TimeProperty.PropertyName && IsTimePickerFocused)
                {
                    IsTimePickerFocused = false;

                    TimeSpan validatedDate = Validate(TimePicker.Time);
                    TimePicker.Time = validatedDate;


                    var me = new InputRequest<TimeSpan>()
                    {
                        Id = Container.Id,
                        Value = validatedDate
                    };

                    await this.PostData<InputRequest<TimeSpan>>(me);
                }
            };

            TimePicker.Focused += (sender, args) =>
            {
                IsTimePickerFocused = true;
            };

            TimePicker.IsEnabled = !container.IsReadOnly;

            return TimePicker;
        }

        private TimeSpan GetDefaultValue()
        {
            // The default is read as seconds, so "3600" gives one hour; an empty, unparsable or
            // out-of-range value gives zero.
            double defaultValue = 0;
            if (!string.IsNullOrEmpty(Container.DataType.DefaultValue))
            {
                double.TryParse(Container.DataType.DefaultValue, out defaultValue);
            }
            return defaultValue < TimeSpan.MaxValue.TotalSeconds && defaultValue > TimeSpan.MinValue.TotalSeconds ? TimeSpan.FromSeconds(defaultValue) : TimeSpan.FromSeconds(0);
        }

        /// <summary>
        /// Clamps to the range from GetMinSeconds to GetMaxSeconds: with MinTime "08:30", a picked
        /// 07:00 becomes 08:30. If the conversion overflows, the input is returned unchanged.
        /// </summary>
        private TimeSpan Validate(TimeSpan timeSpan)
        {
            try
            {
                double seconds = timeSpan.TotalSeconds;

                if (seconds < GetMinSeconds())
                {
                    seconds = GetMinSeconds();
                }
                else if (seconds > GetMaxSeconds())
                {
                    seconds = GetMaxSeconds();
                }

                return TimeSpan.FromSeconds(seconds);
            }
            catch (OverflowException)
            {
                return timeSpan;
            }
        }

        /// <summary>
        /// MinTime takes precedence over Min, and Min is a plain count of seconds. An unparsable
        /// MinTime keeps 0, and an unparsable Min also gives 0 because TryParse writes 0 on
        /// failure.
        /// </summary>
        private long GetMinSeconds()
        {
            long minSeconds = MINIMUM_SECONDS;
            if (!string.IsNullOrEmpty(Container.DataType.MinTime))
            {
                try
                {
                    minSeconds = Convert.ToInt64(DateTime.ParseExact(Container.DataType.MinTime, PARSING_TIME_FORMAT, CultureInfo.InvariantCulture).TimeOfDay.TotalSeconds);
                }
                catch(Exception ex)
                {
                }
            }
            else if (!string.IsNullOrEmpty(Container.DataType.Min))
            {
                long.TryParse(Container.DataType.Min, out minSeconds);
            }

            return minSeconds;
        }
        private long GetMaxSeconds()
        {
            long maxSeconds = MAXIMUM_SECONDS;
            if (!string.IsNullOrEmpty(Container.DataType.MaxTime))
            {
                try
                {
                    maxSeconds = Convert.ToInt64(DateTime.ParseExact(Container.DataType.MaxTime, PARSING_TIME_FORMAT, CultureInfo.InvariantCulture).TimeOfDay.TotalSeconds);
                }
                catch(Exception ex)
                {
                }
            }
            else if (!string.IsNullOrEmpty(Container.DataType.Max))
            {
                long.TryParse(Container.DataType.Max, out maxSeconds);
            }
            // A zero or negative result, including one from a failed Max parse, falls back to a
            // full day.
            return maxSeconds <= 0 ? MAXIMUM_SECONDS : maxSeconds;
        }

        protected override async Task OnDataReloaded(NorsaLix.BaseKit.Services.Impl.Responses.InputResponse<TimeSpan> data)
        {
            TimePicker.IsEnabled = !Container.IsReadOnly;
            TimePicker.Time = data.Value;
            await Task.Yield();
        }

         protected override async Task OnClientDataReloaded(NorsaLix.BaseKit.Services.Impl.Responses.ClientDataInputResponse<TimeSpan> data)
        {
            TimePicker.IsEnabled = !Container.IsReadOnly;
            if (data.HasResult())
            {
                TimePicker.Time = data.getFirstResult().Value;
                this.ClientDataRowId = data.getFirstResult().rowId;
			    this.ClientDataColumnId = data.getFirstResult().columnId;
            }
            await Task.Yield();
        }

        public override string GetFormValue()
        {
            // Returns the clamped time as TimeSpan text, such as "08:30:00".
            return Validate(TimePicker.Time).ToString();
        }

        public override void ResetFormValue()
        {
            // Follows the same rule as GetDefaultValue: seconds from DefaultValue, or zero when
            // that is missing, unparsable or out of range.
            double defaultValue = 0;
            if (!string.IsNullOrEmpty(Container.DataType.DefaultValue))
            {
                double.TryParse(Container.DataType.DefaultValue, out defaultValue);
            }
            TimePicker.Time = defaultValue < TimeSpan.MaxValue.TotalSeconds && defaultValue > TimeSpan.MinValue.TotalSeconds ? TimeSpan.FromSeconds(defaultValue) : TimeSpan.FromSeconds(0);
        }

        public override async Task ProcessStreamData(System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<FeatureValue>> devicesWithFeatures)
        {
            Device.BeginInvokeOnMainThread(() =>{
                var (exists, firstDeviceWithFeatures) = DataViewTools.CheckIfStreamingFirstValueExistsAndReturnIt(devicesWithFeatures);
                if (exists)
                {

                    this.TimePicker.IsEnabled = !Container.IsReadOnly;

                    // When parsing fails, validatedDate is TimeSpan.Zero, which Validate then
                    // raises to the configured minimum.
                    var parsed = TimeSpan.TryParse(firstDeviceWithFeatures.ToString(), CultureInfo.InvariantCulture, out TimeSpan validatedDate);
                    try
                    {
                        this.TimePicker.Time = Validate(validatedDate);   
                    }
                    catch {}  
                }
                else{
                    // Without a streamed value the picker is disabled, but it keeps its current
                    // time.
                    this.TimePicker.IsEnabled = false;
                }
                
            });

            await Task.Yield();
        }

        public override async Task<bool> IsInputValid()
        {
            // Returns true when Formcheck is null or disabled and false when the picker has not
            // been built. Otherwise it fails on a zero time under Notzero, or on a time equal to
            // the default under Notdefault.
            return await Task.Run(() =>
            {
                bool returnValue = true;
                if (Container.Formcheck != null)
                {
                    if (Container.Formcheck.Enabled)
                    {
                        if (this.TimePicker == null)
                        {
                            returnValue = false;
                        }
                        else {
                            if (returnValue && Container.Formcheck.Notzero)
                            {
                                returnValue = TimePicker.Time != TimeSpan.Zero;
                            }
                            if (returnValue && Container.Formcheck.Notdefault)
                            {
                                returnValue = TimePicker.Time != GetDefaultValue();
                            }
                        }
                        
                    }
                }

                return returnValue;
            });
        }

        public override TimeSpan GetValue()
        {
            return Validate(TimePicker.Time);
        }

        public void OnAppearing(){
            // Disabled on every appearance; a data reload or a streamed value sets IsEnabled from
            // the read-only flag again.
            this.TimePicker.IsEnabled = false;
        }

        public void OnDisappearing(){
        }
    }
}
