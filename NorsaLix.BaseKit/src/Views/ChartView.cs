/*
 * Renders time-series report data as a Syncfusion chart with a date-time horizontal axis and a
 * numeric vertical axis. OnCreateUIStructure first fills the column id→title and id→color maps,
 * then builds the chart and axes, which read those maps. DoLoadData sets the from/to query
 * parameters before the base loader runs. OnDataReloaded then clears the series, sets the
 * horizontal range from the response and trims the device list, and CreateFeatureBasedChart turns
 * each device's payload into time-sorted point lists that the subclass draws through
 * AddSeriesToChart. The axis label handler and the reload path share previousLabel, and the reload
 * path resets it before each redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.SfChart.XForms;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.DTOs;
using Xamarin.Forms;
using NorsaLix.BaseKit.Utils.Converters;
using NorsaLix.BaseKit.Views.GenericReporting;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Views
{
    /// <summary>
    /// Subclasses decide how each series is drawn by implementing AddSeriesToChart; this class
    /// builds the chart, loads the data and prepares the points.
    /// </summary>
    public abstract class ChartView : ReportView<string>
    {
        protected GenericReportingConfig _genericReportingConfig;
        /// <summary>
        /// Holds the last date-time the horizontal label handler formatted. It is set ten years
        /// back so that the first label after a reset never shares its date and gets the
        /// day-and-month format.
        /// </summary>
        private DateTime previousLabel;
        protected ErrorMessageService ErrorMessageService;
        /// <summary>
        /// Receives the legend text, the points in ascending time order and the column's color
        /// string taken from columnColors.
        /// </summary>
        protected abstract void AddSeriesToChart(string legend, List<ChartDataPoint> data, string columnColor);

        protected SfChart Chart { get; set; }

        /// <summary>
        /// Maps each column id to its title. Every key except Container.OrderBy, which holds the
        /// row times, becomes a value series.
        /// </summary>
        protected Dictionary<string, string> columns = new Dictionary<string, string>();
        protected Dictionary<string, string> columnColors = new Dictionary<string, string>();

        public ChartView(TableContainer container, LandaRialication landaRia)
            : base(container, landaRia)
        {
        }

        protected override View OnCreateUIStructure(TableContainer container)
        {
            previousLabel = DateTime.UtcNow.AddYears(-10);

            foreach (var c in Container.Columns)
            {
                // Dictionary.Add throws on a repeated key, so column ids must be unique.
                columns.Add(c.Id, c.Title);
                if (c.Color != null)
                {
                    columnColors.Add(c.Id, c.Color);
                }
                else
                {
                    // Columns without a color get the string "00000000", which is passed on
                    // unchanged to AddSeriesToChart.
                    columnColors.Add(c.Id, "00000000");
                }
            }
            // This must run after the maps are filled, because GetHorizontalAxis reads
            // columns[Container.OrderBy] and throws if OrderBy is not a column id.
            Chart = CreateChart() as SfChart;
            return Chart;
        }

        private View CreateChart()
        {
            // Resolved here so that OnDataReloaded can show the device-limit message.
            ErrorMessageService = Resolver.Resolve<ErrorMessageService>();
            var chart = new SfChart { BackgroundColor = Color.FromHex(DefaultColors.ChartBackground) };
            chart.Legend = new ChartLegend();
            chart.Legend.LabelStyle.TextColor = Color.FromHex(Container.GridLineColor);
            chart.Legend.LabelStyle.Margin = 5;
            // Font sizes throughout are offsets from DefaultFonts.Size by Container.FontSize.
            chart.Legend.LabelStyle.FontSize = DefaultFonts.Size + Container.FontSize;
            if (Container.FontFamily != null)
            {
                chart.Legend.LabelStyle.FontFamily = Container.FontFamily;
            }
            chart.Legend.IconHeight = 20;
            chart.Legend.IconWidth = 20;
            chart.Legend.IsIconVisible = true;
            // Enables the series visibility can be changed based on tap gesture on legend
            chart.Legend.ToggleSeriesVisibility = true;
            chart.PrimaryAxis = GetHorizontalAxis();
            if (Container.FontFamily != null)
            {
                chart.Legend.LabelStyle.FontFamily = Container.FontFamily;
            }
            chart.SecondaryAxis = GetVerticalAxis();
            if (Container.FontFamily != null)
            {
                chart.Legend.LabelStyle.FontFamily = Container.FontFamily;
            }
            return chart;
        }

        /// <summary>
        /// The time range comes from the generic reporting config when the container names one and
        /// Controller returns it. Otherwise it comes from the container's own codes. Config
        /// timestamps are written as their ToString value, while container codes are converted to a
        /// Unix timestamp first.
        /// </summary>
        protected override async Task<CandyStoreResponse<string>> DoLoadData()
        {
            if (Container.GenericReportingContainerId != null)
            {
                // The stored config is also used later by CreateFeatureBasedChart to take legend
                // names from its Devices list.
                _genericReportingConfig = Controller.GetConfig(Container.GenericReportingContainerId);
                if (_genericReportingConfig != null)
                {
                    DataQueryParameters.Parameters[PARAM_FROM] = _genericReportingConfig.FromTimeStamp.ToString();
                    DataQueryParameters.Parameters[PARAM_TO] = _genericReportingConfig.UntilTimeStamp.ToString();
                }
                else
                {
                    SetDefaultValues();
                }
            }
            else
            {
                SetDefaultValues();
            }

            return await base.DoLoadData();
        }

        /// <summary>
        /// Each code is turned into a DateTime by DateTimeCodeConverter, converted to UTC and
        /// written as a Unix timestamp string.
        /// </summary>
        protected void SetDefaultValues()
        {
            DataQueryParameters.Parameters[PARAM_FROM] = DateTimeCodeConverter.CodeToDateTime(Container.FromTimeStamp).ToUniversalTime().DateTimeToUnixTimeStamp().ToString();
            DataQueryParameters.Parameters[PARAM_TO] = DateTimeCodeConverter.CodeToDateTime(Container.LastTimeStamp).ToUniversalTime().DateTimeToUnixTimeStamp().ToString();
        }

        protected override async Task OnDataReloaded(CandyStoreResponse<string> response)
        {
            Chart.Series.Clear();
            previousLabel = DateTime.UtcNow.AddYears(-10);

            // Starting at 100 and 0 means the tracked range always spans at least 0..100. For
            // example, data from 150 to 300 yields limits of 100..300, and data from -5 to 40
            // yields -5..100.
            double lowerLimit = 100;
            double upperLimit = 0;
            // Shifting the epoch by the local UTC offset, rounded to whole seconds, makes the
            // from/to seconds land on local wall-clock time. At UTC+2 the start becomes 02:00 on 1
            // January 1970. int.Parse throws if From or To is not an integer within int range.
            var unixStart = new DateTime(1970, 1, 1, 00, 00, 00, DateTimeKind.Local);
            unixStart = unixStart.AddSeconds(Math.Round((DateTime.Now - DateTime.UtcNow).TotalSeconds));
            ((DateTimeAxis)Chart.PrimaryAxis).Minimum = unixStart.AddSeconds(int.Parse(response.From));
            ((DateTimeAxis)Chart.PrimaryAxis).Maximum = unixStart.AddSeconds(int.Parse(response.To));

            // With more than 10 devices, only devices whose payload has at least one entry are
            // kept. For example, 12 selected devices with 8 that have data leave 8 and no message.
            // If more than 10 remain, Container.LimitText is shown for 3000 ms, but all of them
            // are still kept. With 10 or fewer devices, those without data stay in the list and
            // are skipped later.
            if (DeviceIds.Count > 10)
            {
                List<long> DeviceIdsToAdd = new List<long>();
                foreach (long id in DeviceIds)
                {
                    if (response.Payload.ContainsKey(id.ToString()) && response.Payload[id.ToString()].Count > 0)
                    {
                        DeviceIdsToAdd.Add(id);
                    }
                }
                if (DeviceIdsToAdd.Count > 10)
                {
                    await ErrorMessageService.ShowErrorMessage(Container.LimitText, 3000);
                }
                DeviceIds = DeviceIdsToAdd;
            }

            // The limits are passed by ref so that every parsed value can widen them.
            CreateFeatureBasedChart(response, ref lowerLimit, ref upperLimit);

            // Without ZoomIn, the vertical axis keeps the bounds set in GetVerticalAxis, or the
            // chart's automatic range.
            if (Container.ZoomIn)
            {
                // Zoom pads the data range by 2% each way, e.g. 50..200 becomes 49..204. Padding
                // uses each limit's magnitude, so a lower limit of -10 becomes -10.2.
                upperLimit += Math.Abs(upperLimit) * 0.02;
                lowerLimit -= Math.Abs(lowerLimit) * 0.02;
                ((NumericalAxis)Chart.SecondaryAxis).Minimum = lowerLimit;
                ((NumericalAxis)Chart.SecondaryAxis).Maximum = upperLimit;
            }
        }

        /// <summary>
        /// For each device present in the payload, the OrderBy column maps row keys to times. Each
        /// other column's values at those row keys become points in one series per column.
        /// </summary>
        private void CreateFeatureBasedChart(CandyStoreResponse<string> response, ref double lowerLimit, ref double upperLimit)
        {
            foreach (long device in DeviceIds)
            {
                if (response.Payload.ContainsKey(device.ToString()))
                {
                    var series = new Dictionary<string, SortedDictionary<DateTime, ChartDataPoint>>();
                    // Rows whose OrderBy value does not match "dd.MM.yyyy HH:mm" never enter
                    // times, so their values in every column are skipped.
                    var times = new Dictionary<string, DateTime>();

                    if (response.Payload[device.ToString()].ContainsKey(Container.OrderBy))
                    {
                        foreach (var orderBy in response.Payload[device.ToString()][Container.OrderBy])
                        {
                            DateTime value;
                            if (DateTime.TryParseExact(orderBy.Value, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out value))
                            {
                                times.Add(orderBy.Key, value);
                            }
                        }
                    }

                    List<string> columnKeys = columns.Keys.ToList();
                    if (columnKeys.Contains(Container.OrderBy))
                    {
                        columnKeys.Remove(Container.OrderBy);
                    }
                    foreach (var column in columnKeys)
                    {
                        if (response.Payload[device.ToString()].ContainsKey(column))
                        {
                            var seriesData = new SortedDictionary<DateTime, ChartDataPoint>();
                            foreach (var responsePayloadKey in times.Keys)
                            {
                                // When two rows parse to the same time, the first one in times
                                // order is kept and later ones are ignored.
                                if (response.Payload[device.ToString()][column].ContainsKey(responsePayloadKey) && !seriesData.ContainsKey(times[responsePayloadKey]))
                                {
                                    double val;
                                    // Only a decimal point and a leading sign are allowed, so
                                    // "12.5" and "-3" parse but "1,000" or "1e3" do not. Such
                                    // values are skipped and leave the limits unchanged.
                                    if (double.TryParse(response.Payload[device.ToString()][column][responsePayloadKey],
                                        System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign,
                                        System.Globalization.NumberFormatInfo.InvariantInfo, out val))
                                    {
                                        if (val < lowerLimit)
                                        {
                                            lowerLimit = val;
                                        }
                                        if (val > upperLimit)
                                        {
                                            upperLimit = val;
                                        }

                                        // Adds the local UTC offset, matching the shift applied to
                                        // the axis minimum and maximum. At UTC+2 a row time of
                                        // 14:30 is plotted at 16:30.
                                        var timestamp = times[responsePayloadKey] + (DateTime.Now - DateTime.UtcNow);
                                        // SortedDictionary keeps the points in ascending time
                                        // order for AddSeriesToChart.
                                        seriesData[timestamp] = new ChartDataPoint(timestamp, val);
                                    }
                                }
                            }
                            // A column that is present but has no parsable values still produces
                            // an empty series.
                            series[column] = seriesData;
                        }
                    }
                    foreach (var keyMetric in series.Keys)
                    {
                        // With a config loaded, the legend is the device's name from the config,
                        // so all columns of one device share that label. The name is null when the
                        // device is not in Devices. Without a config, the legend is the column
                        // title.
                        if (DeviceIds.Count >= 1 && _genericReportingConfig != null)
                        {
                            var deviceobj = _genericReportingConfig.Devices.FirstOrDefault(x => x.Id == device);
                            AddSeriesToChart(deviceobj?.Name, series[keyMetric].Values.ToList(), columnColors[keyMetric]);
                        }
                        else
                        {
                            AddSeriesToChart(columns[keyMetric], series[keyMetric].Values.ToList(), columnColors[keyMetric]);
                        }
                    }
                }
            }
        }

        protected override async Task OnClientDataReloaded(ClientDataGenericResponse data)
        {
        }

        /// <summary>
        /// The caller lowercases the setting, so "Hours" also matches. Any unknown text falls back
        /// to Days.
        /// </summary>
        private DateTimeIntervalType GetAxisIntervalType(string interval)
        {
            switch (interval)
            {
                case "seconds":
                    return DateTimeIntervalType.Seconds;
                case "minutes":
                    return DateTimeIntervalType.Minutes;
                case "hours":
                    return DateTimeIntervalType.Hours;
                case "days":
                    return DateTimeIntervalType.Days;
                case "months":
                    return DateTimeIntervalType.Months;
                case "years":
                    return DateTimeIntervalType.Years;
                default:
                    return DateTimeIntervalType.Days;
            }
        }

        protected ChartAxis GetHorizontalAxis()
        {
            var axis = new DateTimeAxis
            {
                Interval = Container.XAxis.LabelInterval,
                RangePadding = DateTimeRangePadding.None,
                IntervalType = GetAxisIntervalType(Container.XAxis.IntervalType.ToLower()),
                ShowMinorGridLines = true,
                MinorTicksPerInterval = Container.XAxis.TickInterval,
                ShowMajorGridLines = true,
                Title = { Text = columns[Container.OrderBy], TextColor = Color.FromHex(Container.GridLineColor), FontSize = DefaultFonts.Size + Container.FontSize },
                LabelStyle = { TextColor = Color.FromHex(Container.GridLineColor), LabelsPosition = Container.XAxis.LabelPosition.ToLower() == "inside" ? AxisElementPosition.Inside : AxisElementPosition.Outside, FontSize = DefaultFonts.Size + Container.FontSize },
            };
            // Formats each label relative to the one before it. A new day shows the hour and
            // day.month on two lines, a new hour on the same day shows the hour only, and the same
            // hour shows HH:mm. For example, 23:00, then 00:00 on the next day, then 00:30 show
            // "23h" with its date, "00h" with its date, and "00:30". This relies on labels
            // arriving in ascending order after previousLabel has been reset.
            axis.LabelCreated += (sender, e) =>
            {
                // Labels that cannot be parsed as dates under the current culture keep the axis's
                // default style.
                if (DateTime.TryParse(e.LabelContent, out DateTime d))
                {
                    if (d.Date != previousLabel.Date)
                    {
                        e.LabelStyle = new ChartAxisLabelStyle() { LabelFormat = "HH'h\n'dd.MM." };
                    }
                    else if (d.Hour == previousLabel.Hour)
                    {
                        e.LabelStyle = new ChartAxisLabelStyle() { LabelFormat = "HH:mm" };
                    }
                    else
                    {
                        e.LabelStyle = new ChartAxisLabelStyle() { LabelFormat = "HH'h\n'" };
                    }
                    e.LabelStyle.TextColor = Color.FromHex(Container.GridLineColor);
                    previousLabel = d;
                }
            };
            return axis;
        }

        /// <summary>
        /// Fixed bounds are used only when the container strings parse with the current culture.
        /// Empty or invalid strings leave that bound automatic. With ZoomIn, OnDataReloaded
        /// overwrites both bounds.
        /// </summary>
        protected NumericalAxis GetVerticalAxis()
        {
            var axis = new NumericalAxis
            {
                Interval = Container.YAxis.LabelInterval,
                ShowMinorGridLines = true,
                MinorTicksPerInterval = Container.YAxis.TicksPerInterval,
                ShowMajorGridLines = true,
            };
            if (!string.IsNullOrEmpty(Container.VerticalAxisMaximumValue) && double.TryParse(Container.VerticalAxisMaximumValue, out double max))
            {
                axis.Maximum = max;
            }
            if (!string.IsNullOrEmpty(Container.VerticalAxisMinimumValue) && double.TryParse(Container.VerticalAxisMinimumValue, out double min))
            {
                axis.Minimum = min;
            }
            axis.Title.Text = Container.Name;
            axis.Title.TextColor = Color.FromHex(Container.GridLineColor);
            axis.LabelStyle.TextColor = Color.FromHex(Container.GridLineColor);
            axis.LabelStyle.LabelsPosition = Container.YAxis.LabelPosition.ToLower() == "inside" ? AxisElementPosition.Inside : AxisElementPosition.Outside;
            // Labels are drawn 4 points smaller than the title.
            axis.LabelStyle.FontSize = DefaultFonts.Size + Container.FontSize - 4;
            axis.EdgeLabelsVisibilityMode = EdgeLabelsVisibilityMode.Hide;
            axis.Title.FontSize = DefaultFonts.Size + Container.FontSize;
            return axis;
        }
    }
}
