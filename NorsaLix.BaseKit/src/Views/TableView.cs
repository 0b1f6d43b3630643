/*
 * Shows a paged data table inside a report view: a header row of column titles, grid lines, and an
 * infinite list whose cells bind to TableRowData items. Each page's time window is written into
 * the query parameters by SetQueryParamsForPage. ReloadDataAsync starts again at page 1, while
 * LoadMore moves to the next page and calls LoadData directly. LoadData fetches through
 * DoLoadData, caches the result and hands it to OnDataReloaded, which turns each device's
 * timestamps into rows. The IsLoadingMoreData flag is shared by these steps: it blocks overlapping
 * page loads and tells OnDataReloaded to append rows rather than replace them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Converters;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Views.GenericReporting;
using Xamarin.Forms;
using Size = NorsaLix.BaseKit.Elements.Size;

namespace NorsaLix.BaseKit.Views
{
    public class TableView : ReportView<string>
    {
        /// <summary>
        /// Thickness of every grid line: it is the height of the lines between stacked parts, the
        /// width of the lines between header labels, and each row's SeparatorSize.
        /// </summary>
        public const double gridLineSize = 0.5;
        
        /// <summary>
        /// Set when LoadMore starts a page and cleared when OnDataReloaded finishes or LoadData
        /// reports an error; while it is set, OnDataReloaded keeps the rows already shown.
        /// </summary>
        private bool IsLoadingMoreData { get; set; }
        
        private StackLayout LayoutHeader { get; set; }
        
        /// <summary>
        /// CreateListView assigns a fresh instance before the layout adds it, so the instance that
        /// reaches the screen is the one CreateListView set up.
        /// </summary>
        private InfiniteListView ListView = new InfiniteListView();
        
        /// <summary>
        /// Items source of the list; the list sees OnDataReloaded's Clear and Add calls because
        /// CreateListView assigns this same collection to ItemsSource.
        /// </summary>
        private ObservableCollection<TableRowData> UIData = new ObservableCollection<TableRowData>();

        /// <summary>
        /// One-based page number that SetQueryParamsForPage passes to the time-code converters.
        /// </summary>
        private int PageCount { get; set; } = 1;

        public TableView(TableContainer container, LandaRialication landaRia) : base(container, landaRia)
        {
            // Query parameters hold page 1's window before any load runs.
            SetQueryParamsForPage(PageCount);
            IsScrollable = true;
        }


        /// <summary>
        /// Stacks a grid line, the header, a grid line, the list and a final grid line; the header
        /// stays empty until OnDataReloaded fills it with labels.
        /// </summary>
        protected override View OnCreateUIStructure(TableContainer container)
        {
            LayoutHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0),
                Spacing = 0
            };

            // Must run before the list is added below, because it replaces the ListView field and
            // the UIData collection.
            CreateListView(container);

            StackLayout layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Spacing = 0
            };
            layout.Children.Add(CreateVerticalSeparator());
            layout.Children.Add(LayoutHeader);
            layout.Children.Add(CreateVerticalSeparator());
            layout.Children.Add(ListView);
            layout.Children.Add(CreateVerticalSeparator());

            StackLayout stackLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            stackLayout.Children.Add(layout);
            stackLayout.BackgroundColor = Color.FromHex(container.BackgroundColor);

            return stackLayout;
        }

        /// <summary>
        /// Both bounds stay empty strings unless a source below provides them; the page number goes
        /// into both converters, so each page gets its own window.
        /// </summary>
        private void SetQueryParamsForPage(int page) 
        {
            string fromTimestamp = "";
            string untilTimestamp = "";
            
            // Both time codes are needed; if only one is set, both parameters are written as empty
            // strings.
            if (Container.FromTimeStamp != null && Container.LastTimeStamp != null)
            {
                fromTimestamp = DateTimeTools.DateTimeToUnixTimeStamp(DateTimeCodeConverter.CodeFromToDateTime(Container.FromTimeStamp, page).ToUniversalTime()).ToString();
                untilTimestamp = DateTimeTools.DateTimeToUnixTimeStamp(DateTimeCodeConverter.CodeToToDateTime(Container.LastTimeStamp, page).ToUniversalTime()).ToString();
            }

            // A generic reporting config that is found overrides the window computed above, so the
            // page number has no effect in that case; a null config leaves the computed values.
            if (Container.GenericReportingContainerId != null)
            {
                GenericReportingConfig config = Controller.GetConfig(Container.GenericReportingContainerId);
                if (config != null)
                {
                    fromTimestamp = config.FromTimeStamp.ToString();
                    untilTimestamp = config.UntilTimeStamp.ToString();
                }
            }
            // Both keys are overwritten on every call, so the previous page's window never carries
            // over.
            DataQueryParameters.Parameters[PARAM_FROM] = fromTimestamp;
            DataQueryParameters.Parameters[PARAM_TO] = untilTimestamp;
        }
        
        private void CreateListView(TableContainer container)
        {
            ListView = new InfiniteListView();
            ListView.VerticalOptions = LayoutOptions.FillAndExpand;
            ListView.SeparatorVisibility = SeparatorVisibility.Default;
            ListView.SeparatorColor = Color.FromHex(container.GridLineColor);
            ListView.BackgroundColor = Color.FromHex(container.BackgroundColor);
            // Clearing the selection at once keeps tapped rows from staying highlighted. Setting
            // it to null raises the event again, but the second assignment does not change the
            // selection, so it does not loop.
            ListView.ItemSelected += (sender, args) =>
            {
                ListView.SelectedItem = null;
            };

            // Each binding maps a TableRowData property, by its name as a string, onto a bindable
            // property of the cell; renaming one of those properties breaks the binding without
            // any compile error.
            ListView.ItemTemplate = new DataTemplate(typeof(TableRowViewCell));
            ListView.ItemTemplate.Bindings.Add(TableRowViewCell.SeparatorColorProperty, new Binding("SeparatorColor"));
            ListView.ItemTemplate.Bindings.Add(TableRowViewCell.SeparatorSizeProperty, new Binding("SeparatorSize"));
            ListView.ItemTemplate.Bindings.Add(TableRowViewCell.CellWidthProperty, new Binding("CellWidth"));
            ListView.ItemTemplate.Bindings.Add(TableRowViewCell.RowIdProperty, new Binding("RowId"));
            ListView.ItemTemplate.Bindings.Add(TableRowViewCell.RowValuesProperty, new Binding("Values"));
            ListView.ItemTemplate.Bindings.Add(TableRowViewCell.TextColorProperty, new Binding("TextColor"));
            ListView.ItemTemplate.Bindings.Add(TableRowViewCell.FontFamilyProperty, new Binding("FontFamily"));

            if (container.CanRefresh)
            {
                SetPullToRefresh();
            }
            // The new collection is assigned before it becomes ItemsSource, so the list and
            // OnDataReloaded share one collection.
            UIData = new ObservableCollection<TableRowData>();
            ListView.ItemsSource = UIData;

            if (container.IsInfiniteScrollingEnabled)
            {
                // Without this command, scrolling to the end never triggers paging, and only page
                // 1 is shown.
                ListView.LoadMoreCommand = new Command(async () => { await LoadMore(); });
            }
        }

        private void SetPullToRefresh()
        {
            ListView.IsPullToRefreshEnabled = true;
            // IsRefreshing is reset only after the reload has finished, so the pull-to-refresh
            // spinner stays visible while data loads.
            ListView.RefreshCommand = new Command(async () => 
            {
                await ReloadDataAsync(true); 
                
                ListView.IsRefreshing = false; 
            });
        }

        /// <summary>
        /// Resets to page 1 before the base reload, so a refresh after scrolling fetches the first
        /// window again and not the last page reached.
        /// </summary>
        public override async Task ReloadDataAsync(bool force = false)
        {
            PageCount = 1;
            SetQueryParamsForPage(PageCount);
            await base.ReloadDataAsync(force);
        }

        /// <summary>
        /// Client-data updates are ignored by this view.
        /// </summary>
        protected override async Task OnClientDataReloaded(ClientDataGenericResponse data)
        {
            //NOOP
        }

        private async Task LoadMore()
        {
            // semaphore to prevent loading while reloading
            if (IsReloadingSemaphore.CurrentCount == 0 || IsLoadingMoreData)
            {
                return;
            }

            // The flag blocks overlapping LoadMore calls while the scroll keeps firing.
            // OnDataReloaded clears it on both of its paths, and LoadData on an error.
            IsLoadingMoreData = true;

            // increment PageCount and query the next page of data
            PageCount += 1;
            // PageCount advances before the window is computed. For example, going from page 1 to
            // page 2 writes page 2's bounds into the parameters.
            SetQueryParamsForPage(PageCount);
            // Calls LoadData directly instead of the base reload, so OnDataReloaded runs with the
            // flag still set and appends this page's rows.
            await LoadData(false);
        }

        /// <summary>
        /// A full-width bar gridLineSize high, placed between the stacked header and list.
        /// </summary>
        private BoxView CreateVerticalSeparator()
        {
            BoxView separator = new BoxView
            {
                HeightRequest = gridLineSize,
                Color = Color.FromHex(Container.GridLineColor)
            };

            return separator;
        }

        /// <summary>
        /// A bar gridLineSize wide, placed before, between and after the header labels.
        /// </summary>
        private BoxView CreateHorizontalSeparator()
        {
            BoxView separator = new BoxView
            {
                WidthRequest = gridLineSize,
                Color = Color.FromHex(Container.GridLineColor)
            };

            return separator;
        }

        /// <summary>
        /// On error, the flag is cleared so a later scroll can try again. A cache write that throws
        /// is ignored, so the fetched data is still displayed.
        /// </summary>
        protected override async Task LoadData(bool force)
        {
            CandyStoreResponse<string> data = await DoLoadData();
            if (data.IsError())
            {
                IsLoadingMoreData = false;
                OnDataErrorAsync(data.GetErrorMessage());
            }
            else
            {
                try
                {
                    await Cache.SetAsync(Container.Id, data);
                }
                catch (System.Exception)
                {}

                await OnDataReloaded(data);
            }
        }

        /// <summary>
        /// Generic reporting containers take their URL and routes from the controller config and
        /// make one request per selected route; other containers make one request with the current
        /// page's window.
        /// </summary>
        protected async override Task<CandyStoreResponse<string>> DoLoadData()
        {
            string callbackUrl;
            List<SelectableMapRoute> SelectedRoutes = new List<SelectableMapRoute>();

            CandyStoreResponse<string> response = new CandyStoreResponse<string> 
            {
                Payload = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>()
            };

            if (Container.GenericReportingContainerId != null)
            {

                GenericReportingConfig config = Controller.GetConfig(Container.GenericReportingContainerId);
                callbackUrl = config.GenericReportingTime.CallbackUrl;
                SelectedRoutes = config.SelectedRoutes;
            }
            else
            {
                callbackUrl = Container.DataUrl;
            }
            
            // The returned URL still holds the {0} and {1} placeholders, which string.Format fills
            // below.
            string dataUrl = PrepareQueries(callbackUrl);
            if (Container.GenericReportingContainerId != null)
            {
                foreach(SelectableMapRoute route in SelectedRoutes)
                {

                    // Each route supplies its own start and end timestamps, so the page window in
                    // the query parameters is not used on this path.
                    string url = string.Format(dataUrl,
                                            route.Route.StartTimestamp,
                                            route.Route.EndTimestamp);

                    CandyStoreResponse<string> ret = await NorsaLixClient.GetDataAsync<CandyStoreResponse<string>>(url, null, null);

                    // Merges the payload level by level: device, then metric, then timestamp. For
                    // example, route A returning device "7", metric "t" at time 1, and route B
                    // returning "7", "t" at time 2, gives "7" → "t" → {1, 2}.
                    foreach (var key in ret.Payload.Keys)
                    {
                        // if main doesn't contain deviceId then add response to main
                        if (!response.Payload.Keys.Contains(key))
                        {
                            response.Payload.Add(key, new Dictionary<string, Dictionary<string, string>>());
                        }

                        foreach (var key2 in ret.Payload[key].Keys)
                        {
                            // if main doesn't contain metric name then add response to main
                            if (!response.Payload[key].Keys.Contains(key2))
                            {
                                response.Payload[key].Add(key2, new Dictionary<string, string>());
                            }

                            foreach (var key3 in ret.Payload[key][key2].Keys)
                            {
                                // add item to deviceID as metric name
                                response.Payload[key][key2].Add(key3, ret.Payload[key][key2][key3]);
                            }
                        }
                    }
                }
                // With no selected routes, the result is the empty payload created above.
                return response;
            }
            else
            {
                // The URL range is the current page's window, set in SetQueryParamsForPage.
                string url = string.Format(dataUrl, DataQueryParameters.Parameters[PARAM_FROM], DataQueryParameters.Parameters[PARAM_TO]);

                return await NorsaLixClient.GetDataAsync<CandyStoreResponse<string>>(url, null, null);
            }
        }

        /// <summary>
        /// Builds the query with placeholders for the window. For example, url "u", columns a and
        /// b, OrderBy c, and devices 1 and 2 give
        /// "u?start={0}&amp;end={1}&amp;features=a&amp;features=b&amp;features=c&amp;devices=1&amp;devices=2".
        /// </summary>
        private string PrepareQueries(string callbackUrl)
        {
            // {url}?start={startTimestamp}&end={endTimestamp}&features={tableColumn[i]}&devices={deviceId[i]}
            StringBuilder builder = new StringBuilder(callbackUrl);
            builder.Append("?start={0}&end={1}&"); //start and end need to placed on the correct position
            bool first = true;
            // Records whether the order-by column is already requested as a displayed column, so
            // it is not added twice.
            bool containsOrderBy = false;
            foreach (var column in Container.Columns)
            {
                if (column.Id == Container.OrderBy)
                {
                    containsOrderBy = true;
                }
                if (first)
                {
                    builder.Append("features=");
                    first = false;
                } else
                {
                    builder.Append("&features=");
                }
                builder.Append(column.Id);
            }

            // The order-by metric is fetched even when it is not a displayed column, because
            // OnDataReloaded sorts the rows by its values.
            if (!string.IsNullOrEmpty(Container.OrderBy) && !containsOrderBy) // if not null and orderby is NOT in table then add it
            {
                builder.Append("&features=");
                builder.Append(Container.OrderBy);
            }

            // One devices parameter is added per entry, duplicates included; OnDataReloaded
            // removes duplicates when it builds rows.
            foreach (var devdice in DeviceIds)
            {
                builder.Append("&devices=");
                builder.Append(devdice);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Rebuilds the header and converts the payload into rows: one row per timestamp of the
        /// sort column, with each cell holding that column's value at the same timestamp.
        /// </summary>
        protected override async Task OnDataReloaded(CandyStoreResponse<string> data)
        {
            // A further page (LoadMore) is appended to the rows on screen.
            if (!IsLoadingMoreData)
            {
                UIData.Clear();
            }

            // The flag is cleared on this early return too; otherwise later LoadMore calls would
            // always return at once.
            if (data == null || Container.Columns == null)
            {
                IsLoadingMoreData = false;
                await Task.Yield();
                return;
            }

            // Columns that appear in this dictionary get their values formatted as local date and
            // time with the tag stored for them.
            var semtags = DateTimeTools.GetSemanticTagDictForDatetime(data.SemanticTags, Container.Columns.Select(x => x.Id).ToList());

            if (data.Payload != null)
            {
                // The header labels and the row cells divide the same width by the column count,
                // so the columns line up. For example, a width of 360 with 4 columns gives 90 per
                // cell.
                Size size = UITools.CalculateAbsoluteSize(new Size(1.0, 0.15), true);
               
                // The header is rebuilt on every load, appended pages included, with a separator
                // before the first label and after each label.
                LayoutHeader.Children.Clear();
                LayoutHeader.Children.Add(CreateHorizontalSeparator());
                //add header label
                foreach (var column in Container.Columns)
                {
                    LayoutHeader.Children.Add(new Label
                    {
                        Text = column.Title,
                        FontSize = DefaultFonts.Size,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        WidthRequest = (size.Width / Container.Columns.Count),
                        TextColor = Color.FromHex(Container.TextColor),
                        FontFamily = FontService.GetNative(Container.FontFamily)
                    });

                    LayoutHeader.Children.Add(CreateHorizontalSeparator());
                }

                // Response data format
                // Payload -> Device ID -> MetricId -> TimeStamp -> MetricValue

                // Distinct keeps a device listed twice from adding its rows twice. Each device
                // takes the timestamps of its own order-by column, else of its first column.
                foreach (long deviceId in DeviceIds.Distinct())
                {
                    // Stays null when there is no order-by column or this device has no values for
                    // it.
                    Dictionary<string, string> sorted = null;
                    if (data.Payload.ContainsKey(deviceId.ToString()))
                    {// get device's values to take timestamps from them 
                        if (!string.IsNullOrEmpty(Container.OrderBy) && data.Payload[deviceId.ToString()].ContainsKey(Container.OrderBy))
                        {
                            sorted = data.Payload[deviceId.ToString()][Container.OrderBy];
                            // Two numbers are compared as numbers, so "9" sorts before "10"; other
                            // values as strings.
                            var byValue = Comparer<string>.Create((a, b) => double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out double x) && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out double y) ? x.CompareTo(y) : string.Compare(a, b));
                            // Any sort type other than ASC is treated as descending.
                            if (TableContainer.Sort.ASC.Equals(Container.SortType))
                            {
                                // The rebuilt dictionary is read back in insertion order by the
                                // loop below.
                                sorted = sorted.OrderBy(x => x.Value, byValue).ToDictionary(k => k.Key, v => v.Value);
                            }
                            else //desc
                            {
                                sorted = sorted.OrderByDescending(x => x.Value, byValue).ToDictionary(k => k.Key, v => v.Value);
                            }
                        }
                        if(sorted == null)
                        {
                            // Without a usable order-by column, the device's first-column
                            // timestamps set the rows, in the order the dictionary enumerates
                            // them.
                            sorted = data.Payload[deviceId.ToString()][Container.Columns[0].Id];
                        }
                        // get all timestamps
                        foreach (var tick in sorted)
                        {
                            // reset rowdata on next timestamp
                            TableRowData rowData = new TableRowData
                            {
                                Values = new string[Container.Columns.Count],
                                CellWidth = (size.Width / Container.Columns.Count),
                                SeparatorColor = Container.GridLineColor,
                                SeparatorSize = gridLineSize,
                                TextColor = Container.TextColor,
                                FontFamily = FontService.GetNative(Container.FontFamily)
                            };

                            // Cells whose column has no value at this timestamp stay null and show
                            // as empty.
                            for (int i = 0; i < Container.Columns.Count; i++)
                            {
                                //loop through all supported sensors, from column ids
                                //if response contains fitting data data
                                if (data.Payload[deviceId.ToString()].ContainsKey(Container.Columns[i].Id) && data.Payload[deviceId.ToString()][Container.Columns[i].Id].ContainsKey(tick.Key))
                                {
                                    //if its a datetime sensor then convert it to localtime
                                    if (semtags.ContainsKey(Container.Columns[i].Id))
                                    {
                                        rowData.Values[i] = DateTimeTools.GetFormattedLocalDateTime(data.Payload[deviceId.ToString()][Container.Columns[i].Id][tick.Key], semtags[Container.Columns[i].Id]);
                                    }
                                    else
                                    {
                                        rowData.Values[i] = data.Payload[deviceId.ToString()][Container.Columns[i].Id][tick.Key];
                                    }
                                }
                            }

                            // Rows with only null cells are dropped. Rows equal to one already
                            // listed, as judged by TableRowData's equality, are also skipped.
                            if (rowData.Values.Count(s => s != null) > 0 && !UIData.Contains(rowData))
                            {
                                UIData.Add(rowData);
                            }
                        }
                    }
                }
            }
            // Clearing the flag here lets the next scroll load another page.
            IsLoadingMoreData = false;
            await Task.Yield();
        }
    }
}
