using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using Syncfusion.SfGauge.XForms;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services.Impl.Responses;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Header = Syncfusion.SfGauge.XForms.Header;
using Scale = Syncfusion.SfGauge.XForms.Scale;
using Range = Syncfusion.SfGauge.XForms.Range;

namespace NorsaLix.BaseKit.Views
{
    public class CircularGaugeViewLegacy : AbstractDataView<CircularGaugeContainerLegacy, KpiResponse, ClientDataGenericResponse>
    {
        private RelativeLayout MainLayout { get; set; }
        private SfCircularGauge Gauge { get; set; }
        private NeedlePointer Pointer { get; set; }

        private double Value { get; set; }

        private Header GaugeValueHeader { get; set; }

        public CircularGaugeViewLegacy(CircularGaugeContainerLegacy container) : base(container) { }

        protected override View OnCreateUIStructure(CircularGaugeContainerLegacy container)
        {
            MainLayout = new RelativeLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            Device.BeginInvokeOnMainThread(async () => await BuildContent());

            return MainLayout;
        }

        private async Task BuildContent()
        {
            MainLayout.Children.Clear();

            var range = Math.Abs(Container.Max - Container.Min);

            Gauge = new SfCircularGauge
            {
                Scales = new ObservableCollection<Scale>()
            };

            await Task.Yield();

            var scale = new Scale
            {
                StartValue = Container.Min,
                EndValue = Container.Max,
                Interval = range / 5,
                StartAngle = 135,
                SweepAngle = 270,
                MinorTicksPerInterval = 1,
                MinorTickSettings = new TickSettings()
                {
                    Color = Color.FromHex(Container.TextColor),
                    Offset = 0.01
                },
                MajorTickSettings = new TickSettings()
                {
                    Color = Color.FromHex(Container.TextColor),
                    Offset = 0.01
                },
                LabelColor = Color.FromHex(Container.TextColor),
                ShowRim = true,
                RimColor = Color.Black,
                RimThickness = 10
            };

            if (!String.IsNullOrWhiteSpace(Container.BaseColor))
            {
                var compareRange = new Range
                {
                    StartValue = Container.Min,
                    EndValue = Container.Threshold ?? Container.Max,
                    Color = Color.FromHex(Container.BaseColor),
                    Thickness = 10,
                    Offset = 0.01
                };
                scale.Ranges.Add(compareRange);
            }

            if (Container.Threshold != null)
            {
                var compareRange = new Range
                {
                    StartValue = (double)Container.Threshold,
                    EndValue = Container.Max,
                    Color = Color.FromHex(Container.HighColor),
                    Thickness = 10,
                    Offset = 0.01
                };
                scale.Ranges.Add(compareRange);
            }

            Pointer = new NeedlePointer
            {
                Value = Value,
                Color = Color.FromHex(Container.TextColor),
                KnobColor = Color.FromHex(Container.TextColor),
                Thickness = 5,
                KnobRadius = 20,
                LengthFactor = 0.8
            };

            scale.Pointers.Add(Pointer);
            Gauge.Scales.Add(scale);

            GaugeValueHeader = new Header
            {
                Text = Math.Round(Value, 2).ToString() ?? "",
                TextSize = 20,
                ForegroundColor = Color.FromHex(Container.TextColor)
            };
            Gauge.Headers.Add(GaugeValueHeader);

            MainLayout.Children.Add(Gauge,
                Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; })
            );
        }

        protected override void OnDataErrorAsync(string message) { }

        protected async override Task OnDataReloaded(KpiResponse data)
        {
            if (Double.TryParse(data.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double parsedValue))
            {
                Value = parsedValue.Clamp(Container.Min, Container.Max);
                RefreshIndicator();
            }

            await Task.Yield();
        }

        protected async override Task OnClientDataReloaded(ClientDataGenericResponse data)
        {

        }

        private void RefreshIndicator()
        {
            // The pointer exists only once BuildContent has run; until then that build takes the
            // stored Value.
            if (Pointer == null)
                return;
            Pointer.Value = Value;
            GaugeValueHeader.Text = Math.Round(Value, 2).ToString() ?? "";
        }
    }

}
