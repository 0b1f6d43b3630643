/*
 * Shows a single KPI value on a Syncfusion circular gauge built from the container's header and
 * scale settings. OnCreateUIStructure creates _gauge, adds an optional header, then adds one scale
 * with its ranges and exactly one pointer. OnDataReloaded, ProcessStreamData and OnAppearing all
 * write to Scales[0].Pointers[0], so they rely on that single scale and pointer and must run after
 * OnCreateUIStructure. Streamed values are applied on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Syncfusion.SfGauge.XForms;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Services.Impl.Responses;
using XLabs.Ioc;
using NorsaLix.BaseKit.Utils.Tools;
using Xamarin.Forms;
using Range = NorsaLix.BaseKit.Elements.Range;
using Header = Syncfusion.SfGauge.XForms.Header;
using Scale = Syncfusion.SfGauge.XForms.Scale;

namespace NorsaLix.BaseKit.Views
{
    public class CircularGaugeView : AbstractDataView<CircularGaugeContainer, KpiResponse, ClientDataGenericResponse>, IViewLifecycle
    {
        private SfCircularGauge _gauge;
        private CircularGaugeContainer _container;
        protected ErrorMessageService ErrorMessageService;
        /// <summary>
        /// container.Gauge gets its own SfCircularGauge, separate from the _gauge instance that
        /// OnCreateUIStructure returns for display.
        /// </summary>
        public CircularGaugeView(CircularGaugeContainer container) : base(container)
        {
            container.Gauge = new SfCircularGauge();
            var x = JsonConvert.SerializeObject(container.Gauge);
            ErrorMessageService = Resolver.Resolve<ErrorMessageService>();
        }

        protected override async Task OnClientDataReloaded(ClientDataGenericResponse data)
        {
            await Task.Yield();
        }

        protected override View OnCreateUIStructure(CircularGaugeContainer container)
        {
            // This must be set before SetHeader, which reads _container.Header.Show. The other
            // settings are read through Container.
            _container = container;
            _gauge = new SfCircularGauge();
            SetHeader(_gauge);
            SetStyle(_gauge);
            BindData(_gauge);

            return _gauge;
        }

        private void BindData(SfCircularGauge gauge)
        {
        }

        private void SetHeader(SfCircularGauge gauge)
        {
            // Each header setting keeps the gauge default when its configured value is empty or
            // zero.
            if (_container.Header.Show)
            {
                Header header = new Header
                {
                    Text = string.IsNullOrEmpty(Container.Header.Text) ? string.Empty : Container.Header.Text
                };
                header.ForegroundColor = string.IsNullOrEmpty(Container.Header.ContextColor) ? header.ForegroundColor : Color.FromHex(Container.Header.ContextColor);
                header.Text = string.IsNullOrEmpty(Container.Header.Text) ? string.Empty : Container.Header.Text;
                header.TextSize = Container.Header.FontSize == 0 ? header.TextSize : Container.Header.FontSize;
                header.FontFamily = string.IsNullOrEmpty(Container.Header.FontFamily) ? header.FontFamily : FontService.GetNative(Container.Header.FontFamily);
                gauge.Headers.Add(header);
            }
        }

        private void SetStyle(SfCircularGauge gauge)
        {
            Scale scale = new Scale();
            scale.StartValue = Container.Scale.StartValue;
            scale.EndValue = Container.Scale.EndValue;
            scale.EnableAutoInterval = Container.Scale.AutoInterval; //auto
            // A configured 0 falls back to a start angle of 130 and a sweep of 280 degrees, so the
            // arc ends at 410, which is 50 degrees. A zero start or sweep therefore cannot be
            // configured.
            scale.StartAngle = Container.Scale.StartAngle == 0 ? 130 : Container.Scale.StartAngle;
            scale.SweepAngle = Container.Scale.SweepAngle == 0 ? 280 : Container.Scale.SweepAngle;
            // For the interval, ticks, font size, decimal digits and rim thickness, zero means the
            // gauge default is kept.
            scale.Interval = Container.Scale.Interval == 0 ? scale.Interval : Container.Scale.Interval;
            scale.Direction = Container.Scale.AntiClockwise ? ScaleDirection.AntiClockwise : ScaleDirection.Clockwise;
            scale.ShowTicks = Container.Scale.ShowTicks;
            scale.MinorTicksPerInterval = Container.Scale.TicksPerInterval == 0 ? scale.MinorTicksPerInterval : Container.Scale.TicksPerInterval;
            scale.ShowLabels = Container.Scale.ShowLables;
            scale.ShowFirstLabel = Container.Scale.ShowFirstLabel;
            scale.ShowLastLabel = Container.Scale.ShowLastLabel;
            scale.LabelColor = string.IsNullOrEmpty(Container.Scale.LabelColor) ? scale.LabelColor : Color.FromHex(Container.Scale.LabelColor);
            scale.FontAttributes = Container.Scale.FontAttributes.HasFlag(Container.Scale.FontAttributes) ? Container.Scale.FontAttributes : scale.FontAttributes;
            scale.FontFamily = string.IsNullOrEmpty(Container.Scale.FontFamily) ? scale.FontFamily : FontService.GetNative(Container.Scale.FontFamily);
            scale.LabelFontSize = Container.Scale.LabelFontSize == 0 ? scale.LabelFontSize : Container.Scale.LabelFontSize;
            scale.LabelPostfix = string.IsNullOrEmpty(Container.Scale.LabelPostfix) ? scale.LabelPostfix : Container.Scale.LabelPostfix;
            scale.LabelPrefix = string.IsNullOrEmpty(Container.Scale.LabelPrefix) ? scale.LabelPrefix : Container.Scale.LabelPrefix;
            scale.NumberOfDecimalDigits = Container.Scale.NumberOfDecimalDigits == 0 ? scale.NumberOfDecimalDigits : Container.Scale.NumberOfDecimalDigits;
            scale.ShowRim = Container.Scale.ShowRim;
            scale.RimColor = string.IsNullOrEmpty(Container.Scale.RimColor) ? scale.RimColor : Color.FromHex(Container.Scale.RimColor);
            scale.RimThickness = Container.Scale.RimThickness == 0 ? scale.RimThickness : Container.Scale.RimThickness;
            scale.RadiusFactor = 1.0;
            // Only ranges with ShowRange are drawn. Each range's Color must be a hex string that
            // Color.FromHex accepts.
            foreach (Range r in Container.Scale.Ranges)
            {
                if (r.ShowRange)
                {
                    Syncfusion.SfGauge.XForms.Range range = new Syncfusion.SfGauge.XForms.Range
                    {
                        StartValue = r.StartValue,
                        EndValue = r.EndValue,
                        Thickness = r.Thickness,
                        Color = Color.FromHex(r.Color),
                        Offset = 0.7
                    };
                    scale.Ranges.Add(range);
                }
            }
            // Any other pointer kind falls back to a needle, so Pointers[0] always exists.
            switch (Container.Scale.Pointer)
            {
                case Elements.Pointer.Needle:
                default:
                    var needlePointer = new NeedlePointer();
                    // PointerType is applied only to the needle. The marker always uses a triangle
                    // shape.
                    needlePointer.Type = Container.Scale.PointerType;
                    scale.Pointers.Add(needlePointer);
                    break;
                case Elements.Pointer.Marker:
                    var markerPointer = new MarkerPointer();
                    markerPointer.MarkerShape = MarkerShape.Triangle;
                    scale.Pointers.Add(markerPointer);
                    break;
            }

            gauge.Scales.Add(scale);
        }

        /// <summary>
        /// Null or "-" resets the pointer to 0. Any other value is parsed with the invariant
        /// culture, so "12.5" gives 12.5, and text that is not a number makes Parse throw.
        /// </summary>
        protected override async Task OnDataReloaded(KpiResponse data)
        {
            await Task.Yield();
            if (data.Value != null && !data.Value.Equals("-"))
            {
                _gauge.Scales[0].Pointers[0].Value= Double.Parse(data.Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                _gauge.Scales[0].Pointers[0].Value = 0;
            }
        }

        public override async Task ProcessStreamData(Dictionary<string, List<NorsaLix.BaseKit.DTOs.Reporting.FeatureValue>> devicesWithFeatures)
        {

            // The pointer moves only when DataViewTools reports a first streamed value. That value
            // is converted through ToString and parsed with the invariant culture. The returned
            // task does not wait for this main-thread update.
            Device.BeginInvokeOnMainThread(() =>
                {
                    (bool success, object value) = DataViewTools.CheckIfStreamingFirstValueExistsAndReturnIt(devicesWithFeatures);
                    if (success)
                    {
                        _gauge.Scales[0].Pointers[0].Value = Double.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    }

                });
            await Task.Yield();
        }
        public void OnAppearing()
        {
            // Every time the view appears the pointer returns to 0 and stays there until the next
            // reload or streamed value.
            _gauge.Scales[0].Pointers[0].Value = 0;
        }

        public void OnDisappearing()
        {
        }
    }
}
