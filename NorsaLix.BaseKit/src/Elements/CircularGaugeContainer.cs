/*
 * Describes a circular gauge in JSON. The container holds the Syncfusion gauge settings, a header
 * and a scale. The scale in turn holds the colored ranges, the pointer and the label and rim
 * settings. Colors arrive as strings, and most scale values as whole numbers.
 */
using Newtonsoft.Json;
using Syncfusion.SfGauge.XForms;
using System;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Elements
{
    public class CircularGaugeContainer : ContainerDataAware
    {
        public override Size DefaultSize => DefaultSizes.CircularGauge;
        /// <summary>
        /// Deserialized straight into a Syncfusion SfCircularGauge object from the settings key.
        /// </summary>
        [JsonProperty("settings")]
        public Syncfusion.SfGauge.XForms.SfCircularGauge Gauge { get; set; }
        [JsonProperty("header")]
        public Header Header { get; set; }
        [JsonProperty("scale")]
        public Scale Scale { get; set; }
    }

    /// <summary>
    /// The start value, end value and interval are ints. A scale from 0 to 100 in steps of 10 can
    /// be expressed, but a fractional step such as 0.5 cannot.
    /// </summary>
    public class Scale
    {
        [JsonProperty("start-value")]
        public int StartValue { get; set; }
        [JsonProperty("end-value")]
        public int EndValue { get; set; }
        [JsonProperty("autointerval")]
        public bool AutoInterval { get; set; }
        [JsonProperty("interval")]
        public int Interval { get; set; }
        [JsonProperty("start-angle")]
        public int StartAngle { get; set; }
        [JsonProperty("sweep-angle")]
        public int SweepAngle { get; set; }
        [JsonProperty("anticlockwise")]
        public bool AntiClockwise { get; set; }
        [JsonProperty("show-ticks")]
        public bool ShowTicks { get; set; }
        [JsonProperty("ticks-per-interval")]
        public int TicksPerInterval { get; set; }
        [JsonProperty("label-color")]
        public string LabelColor { get; set; }
        [JsonProperty("font-attributes")]
        public Xamarin.Forms.FontAttributes FontAttributes { get; set; }
        [JsonProperty("font-family")]
        public string FontFamily { get; set; }
        [JsonProperty("label-font-size")]
        public int LabelFontSize { get; set; }
        [JsonProperty("number-of-digits")]
        public int NumberOfDecimalDigits { get; set; }
        [JsonProperty("label-postfix")]
        public string LabelPostfix { get; set; }
        [JsonProperty("label-prefix")]
        public string LabelPrefix { get; set; }
        /// <summary>
        /// The three label switches default to true, so labels show unless the JSON turns them off.
        /// </summary>
        [JsonProperty("show-labels")]
        public bool ShowLables { get; set; } = true;
        [JsonProperty("show-first-label")]
        public bool ShowFirstLabel { get; set; } = true;
        [JsonProperty("show-last-label")]
        public bool ShowLastLabel { get; set; } = true;
        [JsonProperty("show-rim")]
        public bool ShowRim { get; set; }
        [JsonProperty("rim-color")]
        public string RimColor { get; set; }
        [JsonProperty("rim-thickness")]
        public int RimThickness { get; set; }
        /// <summary>
        /// Stays null when the JSON has no ranges key, since no list is created here.
        /// </summary>
        [JsonProperty("ranges")]
        public List<Range> Ranges { get; set; }
        [JsonProperty("pointer")]
        public Pointer Pointer { get; set; }
        [JsonProperty("pointer-type")]
        public Syncfusion.SfGauge.XForms.PointerType PointerType { get; set; }
    }

    /// <summary>
    /// Unlike the scale bounds, range bounds are doubles, so a band can start or end between whole
    /// scale values, such as 33.5.
    /// </summary>
    public class Range
    {
        [JsonProperty("show-range")]
        public bool ShowRange { get; set; }
        [JsonProperty("start-value")]
        public double StartValue { get; set; }
        [JsonProperty("end-value")]
        public double EndValue { get; set; }
        [JsonProperty("thickness")]
        public int Thickness { get; set; }
        [JsonProperty("color")]
        public string Color { get; set; }
    }

    /// <summary>
    /// Reuses ViewStyle for its look and adds a show switch and its text. Show is false unless the
    /// JSON sets it.
    /// </summary>
    public class Header : ViewStyle
    {
        [JsonProperty("show")]
        public bool Show { get; set; }
        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
