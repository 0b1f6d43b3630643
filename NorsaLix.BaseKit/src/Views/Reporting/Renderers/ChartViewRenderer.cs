/*
 * Loads paginated time-series rows for a reporting container and draws them as an SfChart, with
 * one series per device and measurement, and a dimming overlay that shows a message when there is
 * nothing to show or too many devices. OnAppearing binds to an optional device selector, then
 * GetTimeSeries works out which devices to request, fetches every page and hands the merged rows
 * to SetTimeSeriesData. SetTimeSeriesData groups rows by device, turns decimal measurements into
 * points and passes each non-empty series to the subclass's AddSeriesToChart. OnConfigChanged
 * repeats the same load when the bound selector changes, and OnDisappearing unbinds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using XLabs.Ioc;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Elements.Reporting.Renderers;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Reporting;
using NorsaLix.BaseKit.Reporting.Utils;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Reporting.Configurations;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Services.Impl.Requests.Reporting;
using NorsaLix.BaseKit.Utils.Tools;
using IKeyValueStoreService = NorsaLix.BaseKit.Services.IKeyValueStoreService;
using Exception = System.Exception;

namespace NorsaLix.BaseKit.Views.Reporting.Renderers
{
    /// <summary>
    /// Abstract base for time-based chart renderers, where subclasses choose the series type
    /// through AddSeriesToChart.
    /// </summary>
    public abstract class ChartViewRenderer : BaseView, IViewLifecycle, IReportingRenderer
    {
        protected ChartReportContainer Container;
        private readonly LandaRialication LandaRialication;
        private readonly ITMatixClient NorsaLixClient;
        private readonly ReportingComponentsMessenger ReportingMessenger;
        /// <summary>
        /// Device selection from a bound selector, set by OnAppearing or OnConfigChanged and read
        /// by PrepareDeviceUUIDsOfInterest; when null or empty, other device sources are used.
        /// </summary>
        private DeviceMapReportingConfiguration DeviceMapReportingConfiguration;
        protected SfChart Chart { get; set; }
        protected Grid OverlayWithErrorMessage { get; set; }
        protected Label ErrorMessage { get; set; }
        /// <summary>
        /// Measurement ids the server reported as evicted, taken from the first result page;
        /// SetTimeSeriesData skips any measurement whose Id is in this list.
        /// </summary>
        public List<string> EvictedFeatureNames { get; set; }

        /// <summary>
        /// Row keys expected in each result dictionary: the device id used for grouping, and the
        /// Unix-millisecond timestamp. DEVICE_NAME is instead a key into
        /// Container.EntityColumnsToSelect.
        /// </summary>
        private readonly string DEVICE_UID = "deviceUid";
        private readonly string DEVICE_NAME = "device-name";
        private readonly string TIMESTAMP = "timestamp";

        /// <summary>
        /// Called once per device and measurement pair that produced at least one point, with the
        /// legend text and a hex color string.
        /// </summary>
        protected abstract void AddSeriesToChart(string legend, List<ChartDataPoint> data, string columnColor);

        public ChartViewRenderer(ChartReportContainer container, LandaRialication landaRia)
        {
            LandaRialication = landaRia;
            Container = container;
            NorsaLixClient = Resolver.Resolve<ITMatixClient>();
            ReportingMessenger = Resolver.Resolve<ReportingComponentsMessenger>();
            // Container must be assigned before this call, because the chart and axis builders
            // read fonts, colors and axis settings from it.
            CreateUI(container);
        }

        /// <summary>
        /// Receives selector updates after OnAppearing has bound this renderer to the messenger.
        /// </summary>
        public void OnConfigChanged(BaseReportingConfiguration config)
        {
            // The selector's new devices are loaded as on appearing.
            DeviceMapReportingConfiguration = config as DeviceMapReportingConfiguration;
            OnAppearing();
        }

        public string RendererId => Container.Id;

        /// <summary>
        /// Chart and overlay share one Grid cell, so the overlay, added second, sits on top of the
        /// chart and covers it when made visible.
        /// </summary>
        private void CreateUI(ChartReportContainer container)
        {
            Chart = CreateChart() as SfChart;
            ErrorMessage = new Label
            {
                TextColor = Color.White,
                Text = Language.Language.Instance.GetText("LINECHART_NO_DATA"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            OverlayWithErrorMessage = new Grid
            {
                Children =
                {
                    new BoxView
                    {
                        // Semi-transparent black box that dims the chart behind the error label.
                        BackgroundColor = Color.Black,
                        Opacity = 0.8,
                    },
                    ErrorMessage,
                },
                IsVisible = false
            };
            Content = new Grid
            {
                Children =
                {
                    Chart,
                    OverlayWithErrorMessage
                }
            };
        }

        private View CreateChart()
        {
            var chart = new SfChart
            {
                BackgroundColor = Color.FromHex(DefaultColors.ChartBackground),
                Legend = new ChartLegend
                {
                    LabelStyle =
                    {
                        TextColor = Color.FromHex(Container.GridLineColor),
                        Margin = 5,
                        FontSize = DefaultFonts.Size + Container.FontSize
                    },
                    IconHeight = 20,
                    IconWidth = 20,
                    IsIconVisible = true,
                    ToggleSeriesVisibility = true
                },
                PrimaryAxis = GetHorizontalAxis(),
                SecondaryAxis = GetVerticalAxis()
            };

            // The legend font family is set only when the container provides one; otherwise the
            // chart's default stays.
            if (Container.FontFamily != null)
            {
                chart.Legend.LabelStyle.FontFamily = Container.FontFamily;
            }

            return chart;
        }

        /// <summary>
        /// Builds a date-time X axis from the container's XAxis settings, using
        /// DefaultSettings.ChartDateTimeFormat as the base label format. An IntervalType the switch
        /// does not know falls back to days.
        /// </summary>
        protected ChartAxis GetHorizontalAxis()
        {
            var chartPrimaryAxis = new DateTimeAxis
            {
                Interval = Container.XAxis.LabelInterval,
                ShowMinorGridLines = true,
                MinorTicksPerInterval = Container.XAxis.TickInterval,
                ShowMajorGridLines = true,
                Title =
                {
                    Text = Container.XAxisLabel,
                    TextColor = Color.FromHex(Container.GridLineColor)
                },
                LabelStyle = new ChartAxisLabelStyle
                {
                    LabelFormat = DefaultSettings.ChartDateTimeFormat
                },
                RangePadding = DateTimeRangePadding.Round,
                IntervalType = GetAxisIntervalType(Container.XAxis.IntervalType.ToLower())
            };

            chartPrimaryAxis.LabelStyle.TextColor = Color.FromHex(Container.GridLineColor);
            // Any LabelPosition other than "inside" (case-insensitive) places labels outside.
            chartPrimaryAxis.LabelStyle.LabelsPosition = Container.XAxis.LabelPosition.ToLower() == "inside" ? AxisElementPosition.Inside : AxisElementPosition.Outside;
            chartPrimaryAxis.LabelStyle.FontSize = DefaultFonts.Size + Container.FontSize;
            chartPrimaryAxis.Title.FontSize = DefaultFonts.Size + Container.FontSize;
            // Shortens each label relative to the label created before it, tracked in
            // previousLabel. Labels that do not parse with the chart format are left as they are.
            // The first label differs in date from the default previousLabel, so it gets the full
            // format. Example on one day after a 10:00 label: 10:30 shares the hour and shows
            // "HH:mm"; 11:00 has a new hour and minute 0, so it shows the hour followed by "h" and
            // a line break; 11:15 after it shows "HH:mm".
            chartPrimaryAxis.LabelCreated += (object sender, ChartAxisLabelEventArgs e) =>
            {
                DateTime newDate;
                if (DateTime.TryParseExact(e.LabelContent, DefaultSettings.ChartDateTimeFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out newDate))
                {
                    if (newDate.Date != previousLabel.Date)
                    {
                        // A new calendar day gets the full date-time format, so each day boundary
                        // on the axis is labeled in full.
                        e.LabelStyle = new ChartAxisLabelStyle { LabelFormat = DefaultSettings.ChartDateTimeFormat };
                    }
                    else if (newDate.Hour == previousLabel.Hour)
                    {
                        e.LabelStyle = new ChartAxisLabelStyle { LabelFormat = "HH:mm" };
                    }
                    else if (newDate.Minute == 0)
                    {
                        e.LabelStyle = new ChartAxisLabelStyle { LabelFormat = "HH'h\n'" };
                    }
                    else
                    {
                        e.LabelStyle = new ChartAxisLabelStyle { LabelFormat = "HH:mm" };
                    }
                    e.LabelStyle.TextColor = Color.FromHex(Container.GridLineColor);
                    // Stored for the next label, so the result depends on the order in which the
                    // chart raises LabelCreated.
                    previousLabel = newDate;
                }
            };
            return chartPrimaryAxis;
        }
        /// <summary>
        /// Last parsed X-axis label, shared across LabelCreated calls; it starts at DateTime's
        /// default value.
        /// </summary>
        private DateTime previousLabel = new DateTime();

        /// <summary>
        /// Builds the numeric Y axis. The container's minimum and maximum strings are applied only
        /// when they parse as doubles, so empty or malformed values leave the chart to compute its
        /// own range.
        /// </summary>
        protected NumericalAxis GetVerticalAxis()
        {
            var chartSecondaryAxis = new NumericalAxis
            {
                Interval = Container.YAxis.LabelInterval,
                ShowMinorGridLines = true,
                MinorTicksPerInterval = Container.YAxis.TicksPerInterval,
                ShowMajorGridLines = true,
            };
            double maxValue;
            if (!string.IsNullOrEmpty(Container.VerticalAxisMaximumValue) && double.TryParse(Container.VerticalAxisMaximumValue, out maxValue))
            {
                chartSecondaryAxis.Maximum = maxValue;
            }

            double minValue;
            if (!string.IsNullOrEmpty(Container.VerticalAxisMinimumValue) && double.TryParse(Container.VerticalAxisMinimumValue, out minValue))
            {
                chartSecondaryAxis.Minimum = minValue;
            }
            chartSecondaryAxis.Title.Text = Container.YAxisLabel;
            chartSecondaryAxis.Title.TextColor = Color.FromHex(Container.GridLineColor);
            // Config secondary axis style and font.
            chartSecondaryAxis.LabelStyle.TextColor = Color.FromHex(Container.GridLineColor);
            chartSecondaryAxis.LabelStyle.LabelsPosition = Container.YAxis.LabelPosition.ToLower() == "inside" ? AxisElementPosition.Inside : AxisElementPosition.Outside;
            // Tick labels are drawn 4 points smaller than the axis title, which uses the full
            // base-plus-container size.
            chartSecondaryAxis.LabelStyle.FontSize = DefaultFonts.Size + Container.FontSize - 4;
            chartSecondaryAxis.EdgeLabelsVisibilityMode = EdgeLabelsVisibilityMode.Visible;
            chartSecondaryAxis.Title.FontSize = DefaultFonts.Size + Container.FontSize;
            return chartSecondaryAxis;
        }

        /// <summary>
        /// Expects a lowercased unit name; any other string, including the singular forms, maps to
        /// Days.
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

        /// <summary>
        /// Matching is case-sensitive on upper-case names, and unknown types become TEXT, which
        /// SetTimeSeriesData never plots.
        /// </summary>
        private TimeSeriesDataType GetTimeSeriesDataType(string type)
        {
            switch (type)
            {
                case "TEXT":
                    return TimeSeriesDataType.TEXT;
                case "DECIMAL":
                    return TimeSeriesDataType.DECIMAL;
                case "TIMESTAMP":
                    return TimeSeriesDataType.TIMESTAMP;
                default:
                    return TimeSeriesDataType.TEXT;
            }
        }

        /// <summary>
        /// Rebuilds the chart from merged rows. The overlay, series and message are reset first, so
        /// a previous error or earlier series does not carry over into this load.
        /// </summary>
        private void SetTimeSeriesData(List<Dictionary<string, string>> resValues, Dictionary<string, string> resTypes)
        {
            OverlayWithErrorMessage.IsVisible = false;
            Chart.Series.Clear();
            ErrorMessage.Text = Language.Language.Instance.GetText("LINECHART_NO_DATA");
            // Device ids are collected in the order of first appearance; rows without a device id
            // are ignored here and in every later step.
            var deviceUids = resValues.Where(dict => dict.ContainsKey(DEVICE_UID)).Select(dict => dict[DEVICE_UID]).Distinct().ToList();
            // If the number of devices in the results exceeds the max, alert the user.
            if (deviceUids.Count > Container.MaxDevices)
            {
                ErrorMessage.Text = Language.Language.Instance.GetText(
                    "LINECHART_NUMBER_OF_DEVICES_ERROR", Container.MaxDevices.ToString());
                OverlayWithErrorMessage.IsVisible = true;
            }
            else
            {
                List<string> chartColors = Container.ChartColors;
                bool defaultChartColors = true;
                int colorIndex = 0;
                if (chartColors == null || chartColors.Count == 0)
                {
                    // When the container has no colors, a globally stored list is tried; if that
                    // is also missing, every series gets the fixed color "00000000".
                    chartColors = (List<string>)Resolver.Resolve<IKeyValueStoreService>().LoadObject(DefaultSettings.GlobalChartColors);
                    if (chartColors == null)
                    {
                        defaultChartColors = false;
                    }
                }
                foreach (var deviceUid in deviceUids)
                {
                    foreach (var measurement in Container.Measurements)
                    {
                        // Each device and measurement pair becomes one candidate series, so 2
                        // devices and 3 non-evicted measurements give up to 6 series.
                        if (!this.EvictedFeatureNames.Contains(measurement.Id))
                        {
                            var data = new List<ChartDataPoint>();
                            var filteredResResults = resValues.Where(dict => dict.ContainsKey(DEVICE_UID) && dict[DEVICE_UID] == deviceUid).ToList();
                            string measurementName = null;
                            if (measurement.Name != null)
                            {
                                measurementName = measurement.Name;
                            }
                            // Default legend is the measurement name, or its Id when the name is
                            // null.
                            var legend = measurementName ?? measurement.Id;
                            string leastLevelDeviceName = string.Empty;
                            if (Container.EntityColumnsToSelect != null && Container.EntityColumnsToSelect.Count > 0)
                            {
                                leastLevelDeviceName = Container.EntityColumnsToSelect[DEVICE_NAME];
                            }
                            // filteredResResults is never empty here because deviceUid came from
                            // these rows. If the configured device-name column is present in the
                            // first row, the legend is prefixed with it, giving for example "Pump
                            // A - Temp" or just "Pump A" when the measurement name is blank.
                            if (leastLevelDeviceName != string.Empty && filteredResResults.First().ContainsKey(leastLevelDeviceName))
                            {
                                if (!String.IsNullOrWhiteSpace(measurementName))
                                {
                                    legend = filteredResResults.First()[leastLevelDeviceName] + " - " + measurementName;
                                }
                                else
                                {
                                    legend = filteredResResults.First()[leastLevelDeviceName];
                                }
                            }
                            foreach (var result in filteredResResults)
                            {
                                var dataType = GetTimeSeriesDataType(resTypes[measurement.Id]);
                                // Timestamps are Unix milliseconds parsed with invariant culture
                                // and shown in device local time.
                                var dateTime = DateTimeTools.UnixMilisecondsTimeStampToDateTime(
                                    long.Parse(result[TIMESTAMP], System.Globalization.CultureInfo.InvariantCulture)).ToLocalTime();
                                // Only DECIMAL measurements with a value become points; TEXT and
                                // TIMESTAMP values are dropped, and a pair with no points adds no
                                // series.
                                if (dataType == TimeSeriesDataType.DECIMAL && result[measurement.Id] != null)
                                {
                                    var decimalValue = Convert.ToDecimal(result[measurement.Id], System.Globalization.CultureInfo.InvariantCulture);
                                    data.Add(new ChartDataPoint(dateTime, decimal.ToDouble(decimalValue)));
                                }
                            }

                            if (data.Any())
                            {
                                if (defaultChartColors)
                                {
                                    // Colors cycle through the list, and the index advances only
                                    // when a series is actually added. With 3 colors and 5 series,
                                    // the colors used are 0, 1, 2, 0, 1.
                                    string columnColor = chartColors[colorIndex % chartColors.Count];
                                    AddSeriesToChart(legend, data, columnColor);
                                    colorIndex++;
                                }
                                else
                                {
                                    AddSeriesToChart(legend, data, "00000000");
                                }
                            }
                        }
                    }
                }
            }
            // No device ids means no rows were usable, so the overlay shows the default no-data
            // message set at the start.
            if (deviceUids.Count == 0)
            {
                OverlayWithErrorMessage.IsVisible = true;
            }
        }
        /// <summary>
        /// Fetches page 1, then further pages until the gathered row count reaches TotalResultCount
        /// or a page returns no rows. For example, with a page size of 100 and 250 total rows, it
        /// requests pages 2 and 3. Evicted names and column types come only from the first
        /// response.
        /// </summary>
        private async Task GetTimeSeries()
        {
            var deviceUUIDS = await PrepareDeviceUUIDsOfInterest();
            var entityColumns = GetEntityColumns();
            var requestObject = Resolver.Resolve<ReportingRequestPayloadBuilder>()
                .BuildTimeSeriesRequestPayload(1, Container.PageSize, Container, deviceUUIDS, entityColumns);
            var url = DefaultSettings.TimeSeriesPaginatedNonAggPath.Replace(DefaultSettings.DefaultPlaceholderDatasourceUid, Container.DatasourceUUID);
            var result = await NorsaLixClient.PerformReportingRequestPost<TsNonAggRawResultPaginatedDto>(url, requestObject);
            // Assigned before SetTimeSeriesData runs, which reads it for every measurement.
            this.EvictedFeatureNames = new List<string>(result.EvictedFeatureNames);

            var resValues = new List<Dictionary<string, string>>(result.ResValues);
            var resTypes = new Dictionary<string, string>(result.ResTypes);

            do
            {
                // Check if we have all the data and go for next set if not
                if (resValues.Count < result.TotalResultCount)
                {
                    // requestObject is reused with only its page number changed, so every page
                    // uses the same filters and devices.
                    requestObject.Page += 1;
                    result = await NorsaLixClient.PerformReportingRequestPost<TsNonAggRawResultPaginatedDto>(url, requestObject);
                    resValues.AddRange(result.ResValues);
                }
                else
                {
                    break;
                }
            } while (resValues.Count < result.TotalResultCount && result.ResValues.Any());

            SetTimeSeriesData(resValues, resTypes);
        }

        /// <summary>
        /// Chooses devices in priority order: a non-empty selector selection, then the single
        /// device stored under the selected-device key when the container shows only that one, and
        /// otherwise every device in every group the client returns for this application.
        /// </summary>
        private async Task<List<string>> PrepareDeviceUUIDsOfInterest()
        {
            var deviceUUIDS = new List<string>();
            if (DeviceMapReportingConfiguration != null && DeviceMapReportingConfiguration.DeviceUUIDs != null && DeviceMapReportingConfiguration.DeviceUUIDs.Count > 0)
            {
                deviceUUIDS = DeviceMapReportingConfiguration.DeviceUUIDs;
            }
            else if (Container.DisplaySelectedDeviceOnly)
            {
                var deviceUUID = Resolver.Resolve<IKeyValueStoreService>().Load(DefaultSettings.UrlPlaceholderDeviceUUID);
                deviceUUIDS.Add(deviceUUID);
            }
            else
            {
                deviceUUIDS = (await NorsaLixClient.GetDevicesAsync(LandaRialication.Id, true, true))
                    .ResultList
                    .SelectMany(g => g.Devices)
                    .Select(d => d.UUID).ToList();
            }

            return deviceUUIDS;
        }

        /// <summary>
        /// Turns each EntityColumnsToSelect value of the form "entityId_column" into request
        /// columns grouped by entity. For example, "3_name" and "3_serial" become one entry for
        /// entity 3 with two columns.
        /// </summary>
        private List<EntityColumns> GetEntityColumns()
        {
            var result = new List<EntityColumns>();
            if (Container.EntityColumnsToSelect != null && Container.EntityColumnsToSelect.Count > 0)
            {
                foreach (string field in Container.EntityColumnsToSelect.Values)
                {
                    int entityId;
                    string[] ss = field.Split('_');
                    // Only the first two parts of the split are used; anything after a second
                    // underscore is ignored.
                    int.TryParse(ss[0], out entityId);
                    string colName = ss[1];
                    if (result.Any(e => e.EntityId == entityId))
                    {
                        result.Find(e => e.EntityId == entityId).Columns.Add(new TimeSeriesEntityColumn { ColumnName = colName });
                    }
                    else
                    {
                        result.Add(new EntityColumns
                        {
                            EntityId = entityId,
                            Columns = new List<TimeSeriesEntityColumn>
                            {
                                new TimeSeriesEntityColumn
                                {
                                    ColumnName = colName
                                }
                            }
                        });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Re-binds to the selector on every appearance and takes its current config before
        /// loading, so the first load already uses the selected devices.
        /// </summary>
        public async void OnAppearing()
        {
            if (!string.IsNullOrWhiteSpace(Container.DeviceSelectorContainerId))
            {
                ReportingMessenger.BindRenderer(Container.DeviceSelectorContainerId, this);
                DeviceMapReportingConfiguration = ReportingMessenger.GetConfig(Container.DeviceSelectorContainerId) as DeviceMapReportingConfiguration;
            }
            // The method is async void, so exceptions are caught here rather than escaping to the
            // caller's synchronization context; on failure, the chart keeps whatever it last
            // showed.
            try
            {
                await GetTimeSeries();
            }
            catch (Exception)
            {
            }
        }

        public void OnDisappearing()
        {
            if (!string.IsNullOrWhiteSpace(Container.DeviceSelectorContainerId))
            {
                // Unbinds by the container id, which is the same value as RendererId, so selector
                // updates stop while the view is hidden.
                ReportingMessenger.UnbindRenderer(Container.DeviceSelectorContainerId, Container.Id);
            }
        }
    }
}
