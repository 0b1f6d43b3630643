// Stand-in for the Syncfusion gauges (Syncfusion.SfGauge.XForms: SfCircularGauge, SfLinearGauge), not served by any registry here: only the members this project calls. The gauge shows its headers and pointer values as text.
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfGauge.XForms
{
    public enum PointerType { Default, Bar, Triangle, Rectangle }
    public enum ScaleDirection { Clockwise, AntiClockwise }
    public enum MarkerShape { Triangle }

    public class TickSettings
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public class Header : BindableObject
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Header), null);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public double TextSize { get; set; } = 14;
        public Color ForegroundColor { get; set; } = Color.Black;
        public string FontFamily { get; set; }
    }

    public class Range
    {
        public double StartValue { get; set; }
        public double EndValue { get; set; }
        public Color Color { get; set; }
        public double Thickness { get; set; }
        public double Offset { get; set; }
    }

    public abstract class Pointer : BindableObject
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(Pointer), 0d);

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public Color Color { get; set; }
        public double Thickness { get; set; }
    }

    public class NeedlePointer : Pointer
    {
        public PointerType Type { get; set; }
        public Color KnobColor { get; set; }
        public double KnobRadius { get; set; }
        public double LengthFactor { get; set; }
    }

    public class MarkerPointer : Pointer
    {
        public MarkerShape MarkerShape { get; set; }
    }

    public class BarPointer : Pointer
    {
    }

    public class Scale
    {
        public double StartValue { get; set; }
        public double EndValue { get; set; } = 100;
        public bool EnableAutoInterval { get; set; }
        public double StartAngle { get; set; }
        public double SweepAngle { get; set; }
        public double Interval { get; set; }
        public ScaleDirection Direction { get; set; }
        public bool ShowTicks { get; set; } = true;
        public double MinorTicksPerInterval { get; set; }
        public TickSettings MinorTickSettings { get; set; } = new TickSettings();
        public TickSettings MajorTickSettings { get; set; } = new TickSettings();
        public bool ShowLabels { get; set; } = true;
        public bool ShowFirstLabel { get; set; } = true;
        public bool ShowLastLabel { get; set; } = true;
        public Color LabelColor { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public string FontFamily { get; set; }
        public double LabelFontSize { get; set; }
        public string LabelPostfix { get; set; }
        public string LabelPrefix { get; set; }
        public int NumberOfDecimalDigits { get; set; }
        public bool ShowRim { get; set; }
        public Color RimColor { get; set; }
        public double RimThickness { get; set; }
        public double RadiusFactor { get; set; }
        public ObservableCollection<Range> Ranges { get; } = new ObservableCollection<Range>();
        public ObservableCollection<Pointer> Pointers { get; } = new ObservableCollection<Pointer>();
    }

    public class SfCircularGauge : ContentView
    {
        private readonly StackLayout _lines = new StackLayout();
        private ObservableCollection<Scale> _scales;

        public SfCircularGauge()
        {
            // The lines become the content once there is something to show, so a fresh gauge has no
            // child pointing back at it (the app serializes one).
            Scales = new ObservableCollection<Scale>();
            Headers.CollectionChanged += (s, e) => Refresh();
        }

        public ObservableCollection<Header> Headers { get; } = new ObservableCollection<Header>();

        public ObservableCollection<Scale> Scales
        {
            get => _scales;
            set
            {
                _scales = value;
                _scales.CollectionChanged += (s, e) => Refresh();
                Refresh();
            }
        }

        private void Refresh()
        {
            _lines.Children.Clear();
            foreach (var header in Headers)
            {
                var label = new Label { BindingContext = header, FontSize = header.TextSize, TextColor = header.ForegroundColor, FontFamily = header.FontFamily };
                label.SetBinding(Label.TextProperty, nameof(Header.Text));
                _lines.Children.Add(label);
            }
            foreach (var scale in Scales)
            {
                foreach (var pointer in scale.Pointers)
                {
                    var label = new Label { BindingContext = pointer };
                    label.SetBinding(Label.TextProperty, new Binding(nameof(Pointer.Value), stringFormat: scale.LabelPrefix + "{0}" + scale.LabelPostfix + " (" + scale.StartValue + " - " + scale.EndValue + ")"));
                    _lines.Children.Add(label);
                }
            }
            if (_lines.Children.Count > 0)
            {
                Content = _lines;
            }
        }
    }

    public class SfLinearGauge : ContentView
    {
    }
}
