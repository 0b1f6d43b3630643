/*
 * Shows a configurable table of rows in a Syncfusion SfDataGrid. Columns, search box, colours and
 * data source all come from a GridContainer. UpdateData is the only loader: it runs once after
 * construction and again on each pull-to-refresh. Depending on Container.DataContext it fills the
 * shared _entries collection from the device list with one request per feature, from client data
 * records, or from the device list with feature values fetched in bulk from a candy store URL.
 * Columns are generated in OrderId order: "Image" and "Name" bind to row properties, and every
 * other column binds to a CellEntries slot that the loaders fill in the same order. Typing in the
 * search box filters the rows. In device mode, tapping a row selects that device and navigates to
 * a link.
 */
using Newtonsoft.Json;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Logging;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using NorsaLix.BaseKit.Utils.Tools;
using Xamarin.Forms;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Views
{
    /// <summary>
    /// Grid view over a GridContainer. The UI tree must exist before UpdateData runs, because every
    /// loader writes into _entries and _dataGrid, which are created in OnCreateUIStructure.
    /// </summary>
    public class GridView : AbstractDataView<GridContainer, GridResponse, ClientDataGenericResponse>
    {
        public const string COLUMN_TYPE_PHONE = "phone";
        public const string COLUMN_TYPE_MAIL = "mail";
        public const string COLUMN_TYPE_TEXT = "text";
        /// <summary>
        /// Resolved once in the constructor and used only by GetDeviceFeatureValues for the candy
        /// store bulk query.
        /// </summary>
        private readonly IGenericReportOptionsService genericReportOptionsService;
        public ApplicationPage ParentPage { get; }
        private SfDataGrid _dataGrid;
        private Entry _searchEntry;
        /// <summary>
        /// Bound as the grid's ItemsSource. Rows are added or updated only inside main-thread
        /// callbacks, so the grid sees changes on the UI thread.
        /// </summary>
        private ObservableCollection<RowEntry> _entries;
        private LandaRialication _landaRia { get; set; }
        private readonly Func<string, Task> _navigate;
        /// <summary>
        /// Created with count 1 and max 1, so at most one UpdateData body runs at a time.
        /// </summary>
        private SemaphoreSlim semaphoreSlim;

        protected ICodeScannerService CodeScannerService { get; set; }

        public GridView(GridContainer container, Func<string, Task> navigationFunc, LandaRialication landaRia, DeviceSelection deviceSelection)
            : base(container)
        {

            // The "as" cast leaves ParentPage null when the current page is not an
            // ApplicationPage.
            ParentPage = BaseContentPage.Current as ApplicationPage;
            _landaRia = landaRia;
            _navigate = navigationFunc;
            semaphoreSlim = new SemaphoreSlim(1, 1);

            CodeScannerService = Resolver.Resolve<ICodeScannerService>();
            genericReportOptionsService = XLabs.Ioc.Resolver.Resolve<IGenericReportOptionsService>();
            // The first load is queued on the UI thread. UpdateData dereferences _dataGrid, so
            // OnCreateUIStructure must have run before this call gets there.
            Device.BeginInvokeOnMainThread(() => {
                UpdateData();
            });
        }

        /// <summary>
        /// An empty DefaultColors.ActivityIndicator falls back to Color.Default instead of being
        /// parsed as hex.
        /// </summary>
        private ActivityIndicator activityIndicator = new ActivityIndicator() { Color = (DefaultColors.ActivityIndicator != "" ? Color.FromHex(DefaultColors.ActivityIndicator) : Color.Default) };

        /// <summary>
        /// Builds a RelativeLayout with two children: a full-size StackLayout holding the optional
        /// search box and the grid, and a square activity indicator centred on top. Columns are
        /// generated here, so Container.Columns must be populated before the base class calls this.
        /// </summary>
        protected override View OnCreateUIStructure(GridContainer container)
        {
            var relativeLayout = new RelativeLayout();
            var v = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10,0,10,0)
                
            };

            _searchEntry = new Entry();
            // Pressing return reapplies the same filter that TextChanged applies, guarded here
            // against a grid view that has not been created yet.
            _searchEntry.ReturnCommand = new Command(() =>
            {

                if (_dataGrid.View != null)
                {
                    _dataGrid.View.Filter = FilterGrid;
                    _dataGrid.View.RefreshFilter();
                }
            });

            _searchEntry.TextChanged += checkForEmptySearchTextField;
            
            // The whole search box, including the QR trigger, is built only when the container
            // configures one. Otherwise the entry exists but is never added to the layout.
            if (Container.SearchBox != null)
            {
                _searchEntry.BackgroundColor = Color.FromHex(container.SearchBox.BackgroundColor ?? DefaultColors.GridSearchBackground);
                _searchEntry.Opacity = container.SearchBox.Opacity;
                _searchEntry.Placeholder = string.IsNullOrEmpty(container.SearchBox.Placeholder) ? string.Empty : container.SearchBox.Placeholder;
                // TextColor has no default, so a null SearchBox.TextColor goes straight to
                // Color.FromHex.
                _searchEntry.TextColor = Color.FromHex(container.SearchBox.TextColor);
                _searchEntry.IsVisible = Container.SearchBox.Show;
                var entryLayout = new Syncfusion.XForms.TextInputLayout.SfTextInputLayout();
                entryLayout = new Syncfusion.XForms.TextInputLayout.SfTextInputLayout();
                entryLayout.OutlineCornerRadius = 8; // fit the same page design
                entryLayout.FocusedColor = Color.FromHex(DefaultColors.GridSearchFocused);
                entryLayout.UnfocusedColor = Color.FromHex(DefaultColors.GridSearchUnfocused);
                entryLayout.InputView = _searchEntry;
                entryLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
                entryLayout.VerticalOptions = LayoutOptions.CenterAndExpand;

                // Adds a QR image inside the trailing edge of the input. Tapping it awaits a scan,
                // and a non-empty code is written into the entry. That raises TextChanged, which
                // filters the grid by the scanned code.
                if (Container.SearchBox.ShowQrCode)
                {
                    entryLayout.TrailingViewPosition = Syncfusion.XForms.TextInputLayout.ViewPosition.Inside;
                    var qrImage = new Image();
                    // Android loads the bare file name; other platforms load it from the Images/
                    // folder.
                    qrImage.Source = (Device.RuntimePlatform == Device.Android ? ImageSource.FromFile("qrcode.png") : ImageSource.FromFile("Images/qrcode.png"));
                    entryLayout.TrailingView = qrImage;
                    var tapGesturnRecognizer = new TapGestureRecognizer();
                    tapGesturnRecognizer.Command = new Command(async () =>
                    {
                        var code = await CodeScannerService.ScanQRCodeAsync();
                        if (!string.IsNullOrEmpty(code))
                        {
                            _searchEntry.Text = code;
                        }
                    });
                    entryLayout.TrailingView.GestureRecognizers.Add(tapGesturnRecognizer);
                }

                v.Children.Add(entryLayout);
            }

            _entries = new ObservableCollection<RowEntry>();
            _dataGrid = new SfDataGrid();
            _dataGrid.HorizontalOptions = LayoutOptions.Fill;
            _dataGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            // Columns are created by hand from Container.Columns, so RowEntry properties do not
            // produce their own columns.
            _dataGrid.AutoGenerateColumns = false;
            GenarateColumns();

            _dataGrid.ColumnSizer = ColumnSizer.Star;
            _dataGrid.GridTapped += _dataGrid_GridTapped;
            _dataGrid.AllowPullToRefresh = true;
            // Pull-to-refresh re-runs the full load. UpdateData turns this flag off while loading
            // and back on afterwards.
            _dataGrid.PullToRefreshCommand = new Command(UpdateData);
            _dataGrid.ItemsSource = _entries;
            _dataGrid.GridLoaded += _dataGrid_GridLoaded;
            _dataGrid.AllowResizingColumn = Container.AllowResizingColumn;
            v.Children.Add(_dataGrid);
            _dataGrid.BackgroundColor = Color.FromHex(container.BackgroundColor);
            _dataGrid.GridStyle = new GridStyle(container);
            // Hiding the header is done by giving the header row zero height. The row itself is
            // not removed.
            if (!container.Header.ShowHeader)
            {
                _dataGrid.HeaderRowHeight = 0;
            }
            relativeLayout.Children.Add(v,
                            Constraint.Constant(0),
                            Constraint.Constant(0),
                            Constraint.RelativeToParent(parent =>
                            {
                                return parent.Width;
                            }),
                            Constraint.RelativeToParent(parent =>
                            {
                                return parent.Height;
                            })
                            );

            // Centres the indicator using its configured width for both axes. For example, in a
            // 400x800 parent with width 40 it sits at x = 200 − 20 = 180, y = 400 − 20 = 380.
            relativeLayout.Children.Add(activityIndicator,
                          Constraint.RelativeToParent(parent =>
                          {
                              return (parent.Width / 2) - (DefaultSizes.ActivityIndicator.Width / 2);
                          }),
                          Constraint.RelativeToParent(parent =>
                          {
                              return (parent.Height / 2) - (DefaultSizes.ActivityIndicator.Width / 2);
                          }),
                          Constraint.Constant(DefaultSizes.ActivityIndicator.Width),
                          Constraint.Constant(DefaultSizes.ActivityIndicator.Width)
                          );

            return relativeLayout;
        }

        /// <summary>
        /// Runs on every keystroke, including when the text is cleared, so the filter is reapplied
        /// immediately instead of waiting for return.
        /// </summary>
        private void checkForEmptySearchTextField(object sender, TextChangedEventArgs e)
        {
            _dataGrid.View.Filter = FilterGrid;
            _dataGrid.View.RefreshFilter();
        }

        private bool _isGridAutosize;
        /// <summary>
        /// When every column has a Size, GenarateColumns sets each width to Size.Width. This
        /// handler then multiplies it by the grid's laid-out width. For example, a width of 0.25 in
        /// a 400-wide grid becomes 100.
        /// </summary>
        private void _dataGrid_GridLoaded(object sender, GridLoadedEventArgs e)
        {
            if(!_isGridAutosize)
            {
                double f = 1.0 / Container.Columns.Count;
                var gridWidth = _dataGrid.Width;
                foreach (GridColumn d in _dataGrid.Columns)
                {
                    d.Width = gridWidth * d.Width;
                }
            }
            
        }

        /// <summary>
        /// Filter predicate for the grid view. A null search text shows every row. Matching is a
        /// case-insensitive substring test. An empty text matches every row whose Name (device
        /// mode) or any cell (data-context mode) is non-null, because Contains("") is true.
        /// </summary>
        private bool FilterGrid(object filterItem)
        {
            var r = filterItem as RowEntry;
            bool visibility = false;
            if (_searchEntry.Text == null)
            {
                return true;
            }
            // Device mode has no CellEntries-based search, so only the device name is compared.
            // With a DataContext, any single matching cell makes the row visible.
            if (Container.DataContext == null)
            {
                if (r.Name != null && r.Name.ToLower().Contains(_searchEntry.Text.ToLower()))
                {
                    visibility = true;
                }
            }
            else 
            {
                foreach (var entry in r.CellEntries ?? new string[0])
                {
                    if (entry != null && entry.ToLower().Contains(_searchEntry.Text.ToLower()))
                    {
                        visibility = true;
                    }
                }
            }

            return visibility;    
        }

        /// <summary>
        /// async void event handler. The finally block hides the indicator on every exit path,
        /// including the early returns.
        /// </summary>
        private async void _dataGrid_GridTapped(object sender, GridTappedEventArgs e)
        {
            try
            {
                // Taps act only in device mode. Client and candy store rows carry no device Id to
                // resolve.
                if (Container.DataContext == null)
                {
                    activityIndicator.IsRunning = true;
                    activityIndicator.IsVisible = true;

                    RowEntry deviceEntry = e.RowData as RowEntry;
                    if (deviceEntry == null)
                    {
                        return;
                    }

                    var appData = new ApplicationData();
                    appData.Load();

                    // Fetches a fresh device list instead of reusing the loaded rows. The group is
                    // found by comparing each device Id with the row's Id converted to long.
                    var response = await NorsaLixClient.GetDevicesAsync(_landaRia.Id, true, true);
                    var deviceGroup = response.ResultList.Where(x => x.Devices.Exists(y => y.Id == Convert.ToInt64(deviceEntry.Id))).ToList();
                    if (deviceGroup.Count == 0)
                    {
                        return;
                    }
                    var device = deviceGroup[0].Devices.First(x => x.Id == Convert.ToInt64(deviceEntry.Id));
                    // Stores the tapped device as the selection for this _landaRia before
                    // navigating.
                    appData.SelectDevice(_landaRia.Id, device);
                    // Collects every group that contains a device with the same UUID. A device can
                    // appear in several groups, and any of them may carry a link.
                    var selectedDeviceGroup = response.ResultList.Select(dg => dg).Where(dg => dg.Devices.Any(d => d.UUID == device.UUID)).ToList();

                    string link = Container.Link ?? null;

                    List<DeviceGroupLink> linksByDeviceGroup = new List<DeviceGroupLink>();
                    // Per-container group links take precedence. The global list from the
                    // key-value store is used only when the container has none, or an empty list.
                    if (Container.LinksByDeviceGroup != null && Container.LinksByDeviceGroup.Count > 0)
                    {
                        linksByDeviceGroup = Container.LinksByDeviceGroup;
                    }
                    else
                    {
                        List<DeviceGroupLink> globalLinksByDeviceGroup = (List<DeviceGroupLink>)Resolver.Resolve<IKeyValueStoreService>().LoadObject(DefaultSettings.GlobalLinksByDeviceGroup);
                        if (globalLinksByDeviceGroup != null && globalLinksByDeviceGroup.Count > 0)
                        {
                            linksByDeviceGroup = globalLinksByDeviceGroup;
                        }
                    }

                    // The first link whose DeviceGroupId equals the string form of one of the
                    // device's group Ids replaces Container.Link. Without a match, Container.Link
                    // is kept.
                    foreach (var dgLink in linksByDeviceGroup)
                    {
                        if (selectedDeviceGroup.Any(dg => dgLink.DeviceGroupId == dg.Id.ToString()))
                        {
                            link = dgLink.Link;
                            break;
                        }
                    }

                    if (!string.IsNullOrEmpty(link))
                    {
                        await _navigate(link);
                    }
                }
            }
            finally
            {
                activityIndicator.IsRunning = false;
                activityIndicator.IsVisible = false;
            }
        }

        /// <summary>
        /// Builds the grid columns in OrderId order. Image and Name columns bind to RowEntry
        /// properties. Every other column binds to CellEntries[n], where n counts only those other
        /// columns. For example, Image(0), Name(1), Temp(2), Hum(3) map Temp to CellEntries[0] and
        /// Hum to CellEntries[1]. Each loader must fill its cell array in this same order.
        /// </summary>
        private void GenarateColumns()
        {
            double f = 1.0 / Container.Columns.Count;

            int featureColumnCounter = 0;
            var gridWidth = _dataGrid.Width;

            // Must run before any column is created, because every branch below reads
            // _isGridAutosize to decide whether to apply Size.Width.
            CheckColumSizes();

            foreach (KeyValuePair<string, Column> column in Container.Columns.OrderBy(p => p.Value.OrderId))
            {
                // CompareTo is ordinal-culture sensitive but exact in content, so only the key
                // "Image" exactly gets an image column.
                if (column.Key.CompareTo("Image") == 0)
                {
                    GridImageColumn gridImageColumn = new GridImageColumn
                    {
                        MappingName = column.Key,
                        HeaderText = column.Value.Value,
                        TextAlignment = column.Value.HorizontalAlignment,
                        LoadUIView = true
                    };
                    _dataGrid.Columns.Add(gridImageColumn);
                    if (!_isGridAutosize)
                    {
                        gridImageColumn.ColumnSizer = ColumnSizer.SizeToCells;
                        gridImageColumn.Width = column.Value.Size.Width;
                    }
                }
                else if (column.Key.CompareTo("Name") == 0)
                {
                    GridTextColumn gridTextColumn = new GridTextColumn
                    {
                        MappingName = column.Key,
                        HeaderText = column.Value.Value,
                        TextAlignment = column.Value.HorizontalAlignment,
                        FontAttribute = FontAttributes.Bold,
                        ColumnSizer = ColumnSizer.SizeToCells
                    };
                    _dataGrid.Columns.Add(gridTextColumn);
                    gridTextColumn.ColumnSizer = ColumnSizer.SizeToCells;
                }
                else
                {
                    var gridCol = CreateDefaultColumn(column.Value, "CellEntries[" + featureColumnCounter.ToString() + "]", _isGridAutosize);
                    _dataGrid.Columns.Add(gridCol);
                    featureColumnCounter++;
                }
            }
        }

        /// <summary>
        /// An empty ColumnType gives a bold text column. Any other value gives a template column
        /// whose cells are MultiMediaCell instances built from the same mapping name and type.
        /// Size.Width is read only when not autosizing, because autosizing means at least one Size
        /// is null.
        /// </summary>
        private GridColumn CreateDefaultColumn(Column mcolumn, string mappingName, bool isGridAutosize)
        {
            GridColumn rgc = null;
            if (string.IsNullOrEmpty(mcolumn.ColumnType))
            {
                rgc = new GridTextColumn
                {
                    MappingName = mappingName,
                    HeaderText = mcolumn.Value,
                    TextAlignment = mcolumn.HorizontalAlignment,
                    FontAttribute = FontAttributes.Bold
                };
            }
            else
            {
                rgc = new GridTemplateColumn
                {
                    TextAlignment = mcolumn.HorizontalAlignment,
                    FontAttribute = FontAttributes.Bold,
                    HeaderText = mcolumn.Value,
                    MappingName = mappingName,
                    CellTemplate = new DataTemplate(() =>
                    {
                        return new MultiMediaCell(mappingName, mcolumn.ColumnType);
                    })
                };
            }

            if (!isGridAutosize)
            {
                rgc.ColumnSizer = ColumnSizer.SizeToCells;
                rgc.Width = mcolumn.Size.Width;
            }
            
            return rgc;
        }

        /// <summary>
        /// Switches the grid to autosize as soon as any single column has no Size. The flag is
        /// never reset, so a second call cannot turn it off.
        /// </summary>
        private void CheckColumSizes()
        {
            bool flag = true;
            foreach(KeyValuePair<string, Column> c in Container.Columns)
            {
                if( c.Value.Size == null)
                {
                    _isGridAutosize = _isGridAutosize | flag;
                }
            }
        }

        /// <summary>
        /// Shared by the constructor, pull-to-refresh and nothing else shown. The semaphore (count
        /// 1) serialises refreshes: the lock is held until the Prepare method's data has arrived.
        /// </summary>
        private async void UpdateData()
        {
            // The indicator is shown and refresh is disabled before waiting on the semaphore, so a
            // queued load still shows progress.
            activityIndicator.IsRunning = true;
            activityIndicator.IsVisible = true;
            _dataGrid.AllowPullToRefresh = false;
            await semaphoreSlim.WaitAsync();

            try
            {
                if (Container.DataContext == null)
                {
                    await PrepareDeviceData();
                }
                else
                {
                    // A DataContext whose Type matches neither Client nor Candy loads nothing, and
                    // the finally block still resets the UI.
                    if (Container.DataContext.Type == GridBackendDataType.Client.Value)
                    {
                        await PrepareClientData();
                    }
                    else if (Container.DataContext.Type == GridBackendDataType.Candy.Value)
                    {
                        await PrepareDeviceDataFromCandyStore();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in a loader is reported to App Center together with the app state
                // for this _landaRia and container. It is not rethrown, because an async void
                // method has no caller to catch it.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, LoggingInformations.Instance.GetAppStateInformations(_landaRia.Id, Container.Id));                
            }
            finally
            {
                semaphoreSlim.Release();
                _dataGrid.AllowPullToRefresh = true;
                // The indicator is hidden through the main thread.
                Device.BeginInvokeOnMainThread(() => {
                    activityIndicator.IsVisible = false;
                    activityIndicator.IsRunning = false;
                });
            }
        }

        /// <summary>
        /// Replaces all rows with client data records. The collection is cleared first, so an error
        /// response leaves the grid empty rather than stale.
        /// </summary>
        private async Task PrepareClientData()
        {
            _entries.Clear();
            ClientDataResponse response = new ClientDataResponse();
            // Only a URL whose first path segment contains "clientdata" (case-insensitive) gets a
            // limit parameter. For example, "clientdata/orders" with Limit 50 requests
            // "clientdata/orders?limit=50". A Limit of 0 or less requests 9999.
            if (Container.DataContext.Url.Split('/').First().ToLower().Contains("clientdata"))
            {
                if(Container.DataContext.Limit > 0)
                {
                    response = await NorsaLixClient.GetDataAsync<ClientDataResponse>(Container.DataContext.Url + "?limit=" + Container.DataContext.Limit.ToString());
                } 
                else
                {
                    response = await NorsaLixClient.GetDataAsync<ClientDataResponse>(Container.DataContext.Url + "?limit=9999");
                }
            }
            else
            {
                response = await NorsaLixClient.GetDataAsync<ClientDataResponse>(Container.DataContext.Url);
            }
            

            // The configured filter value is expanded once per load, before the record loop, and
            // compared by exact string equality.
            String filterValue = PatternMatcher.ReplaceValues(Container.FilterValue);

            if (response.Errors != null || response.Error != null)
            {
                return;
            }

            foreach (Dictionary<string, string> entries in response.Results)
            {
                // The filter field is found by matching its Label to FilterKey. Its Key is then
                // used to index each record dictionary.
                var field = response.Infos.Fields.FirstOrDefault(x => x.Label == Container.FilterKey);
                if (Container.FilterKey == null || Container.FilterKey == "" ||  field.Label.Equals(Container.FilterKey))
                {
                    if (filterValue != null && filterValue != "")
                    {
                        if (!entries[field.Key.ToString()].Equals(filterValue))
                        {
                            continue;
                        }

                    }
                    if (Container.Columns.Count > 0)
                    {
                        // One cell per configured column other than Image and Name, ordered by
                        // OrderId to match the CellEntries[n] column mappings built in GenarateColumns.
                        var dataColumns = new string[Container.Columns.Count];
                        int featureColumnCounter = 0;

                        foreach (KeyValuePair<string, Column> entry in Container.Columns.OrderBy(p => p.Value.OrderId))
                        {
                            if (entry.Key.CompareTo("Image") == 0 || entry.Key.CompareTo("Name") == 0)
                            {
                                continue;
                            }
                            var data = string.Empty;

                            // Without a Binding, the value is found through the field whose Label
                            // equals the column key. With a Binding, the Binding is used directly
                            // as the record key. Either way a missing value leaves an empty
                            // string.
                            if (string.IsNullOrEmpty(entry.Value.Binding))
                            {
                                var tmpField = response.Infos.Fields.FirstOrDefault(x => x.Label == entry.Key);
                                if (tmpField != null)
                                {
                                    data = entries[tmpField.Key.ToString()];
                                }
                            } 
                            else
                            {
                                if (entries.ContainsKey(entry.Value.Binding))
                                {
                                    data = entries[entry.Value.Binding];
                                }
                                
                            }
                            dataColumns[featureColumnCounter] = data;
                            featureColumnCounter++;
                        }
                        // dataColumns is a new array for each record, so each queued callback adds
                        // its own row.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            RowEntry rowEntry = new RowEntry();
                            rowEntry.CellEntries = dataColumns;
                            _entries.Add(rowEntry);
                        });
                    }
                }
            }

            // Reassigning the same collection; rows queued above may still be arriving through the
            // main-thread callbacks.
            _dataGrid.ItemsSource = _entries;
        }

        /// <summary>
        /// Loads devices and fills numeric feature columns with one bulk query to the candy store.
        /// Existing rows are updated in place by Id, so a refresh does not duplicate rows.
        /// </summary>
        private async Task PrepareDeviceDataFromCandyStore()
        {
            ListResponse<DeviceGroup> response = await NorsaLixClient.GetDevicesAsync(_landaRia.Id, false, true);
            if (response.Error != null || response.Errors != null)
            {
                return;
            }
            List<DeviceDto> devices = new List<DeviceDto>();
            List<int> containerFeatures = new List<int>();
            Dictionary<string, Dictionary<int, string>> deviceFeatureValues = new Dictionary<string, Dictionary<int, string>>();

            if (response.ResultList != null)
            {
                // Flattens all groups and keeps the first device for each UUID, so a device in
                // several groups gives one row.
                devices = response.ResultList.SelectMany(m => m.Devices).GroupBy(n => n.UUID).Select(o => o.FirstOrDefault()).ToList();
            }
            containerFeatures = GetContainerNumericalFeatureIds();

            // With no numeric feature ids, the bulk query is skipped and every feature cell stays
            // null.
            if (containerFeatures.Count != 0)
            {
                deviceFeatureValues = await GetDeviceFeatureValues(devices.Select(d => d.Id).ToList(), containerFeatures,
                                        Container.DataContext.CandySourceNumber, Container.DataContext.Interval);
            }
            
            foreach (var device in devices)
            {
                var imageUri = GetImageUri(device);
                string[] featuresToAdd = null;

                // When the container has no Features, CellEntries is left untouched on existing
                // rows and null on new ones.
                if (Container.Features.Count > 0)
                {
                    featuresToAdd = ExtractAndMapFeatureValues(deviceFeatureValues, device);
                }

                // The row lookup and update run on the main thread, where _entries is read and
                // changed.
                Device.BeginInvokeOnMainThread(() => {
                    RowEntry existentEntry = _entries.FirstOrDefault(e => e.Id == device.Id);
                    bool exists = false;
                    if (existentEntry != null)
                    {
                        exists = true;
                    }
                    else
                    { 
                        existentEntry = new RowEntry();
                    }
                    

                    existentEntry.Image = !string.IsNullOrEmpty(imageUri) ? ImageSource.FromUri(new Uri(imageUri)) : null;
                    existentEntry.Name = device.Name;
                    existentEntry.Id = device.Id;
                    if (Container.Features.Count > 0)
                    {
                        existentEntry.CellEntries = featuresToAdd;
                    }

                    if(!exists)
                    {
                        _entries.Add(existentEntry);
                    }                    
                });
            }
        }

        /// <summary>
        /// Keeps only Features values that parse as int, taken in Columns.Keys order. For example,
        /// {"Temp":"12","Hum":"devices/{0}/hum"} gives [12]. Features whose key is not a column are
        /// ignored.
        /// </summary>
        private List<int> GetContainerNumericalFeatureIds()
        {
            List<int> features = new List<int>();

            if (Container.Features.Count > 0)
            {
                var columnNames = Container.Columns.Keys.ToList();
                columnNames.ForEach(c => {
                    int containerFeatureNumber;
                    if (Container.Features.ContainsKey(c) && int.TryParse(Container.Features[c], out containerFeatureNumber)) {
                        features.Add(containerFeatureNumber);
                    }
                });
            }
            return features;
        }

        // deviceFeatureValues[{device id}][{feature number}]
        private async Task<Dictionary<string, Dictionary<int, string>>> GetDeviceFeatureValues(List<long> devices, List<int> features, string candyStoreId, long interval) {
            // Unix seconds now. The window defaults to 2592000 seconds, which is 30 days, when
            // interval is 0. For example, ending at 1000000000 gives a beginning of 997408000.
            long endingInterval = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            long durationInSeconds = interval != 0 ? interval : 2592000L;
            long beginningInterval = endingInterval - durationInSeconds;
            string url = string.Format(DefaultSettings.CandyStoreDeviceDataUrl, candyStoreId);

            return await genericReportOptionsService.GetFeatureValues(url, devices, features, beginningInterval, endingInterval);
        }

        /// <summary>
        /// Builds one row's feature cells in the OrderId order of Container.Columns. The array is
        /// sized by Features.Count and filled left to right, and a feature with no value leaves
        /// its cell null.
        /// </summary>
        private string[] ExtractAndMapFeatureValues(Dictionary<string, Dictionary<int, string>> deviceFeatureValues, DeviceDto device)
        {
            // The counter advances only for columns present in Features, so cells follow the same
            // left-to-right order that GenarateColumns gives the CellEntries mappings.
            string[] featuresToAdd = new string[Container.Features.Count];
            int counter = 0;
            foreach (KeyValuePair<string, Column> column in Container.Columns.OrderBy(p => p.Value.OrderId))
            {
                var featureValue = "";
                if (Container.Features.ContainsKey(column.Key))
                {
                    int containerFeatureNumber;
                    if (int.TryParse(Container.Features[column.Key], out containerFeatureNumber))
                    {
                        if (deviceFeatureValues.ContainsKey(device.Id.ToString()))
                        {
                            if (deviceFeatureValues[device.Id.ToString()].ContainsKey(containerFeatureNumber))
                            {
                                featuresToAdd[counter] = deviceFeatureValues[device.Id.ToString()][containerFeatureNumber];
                            }
                        }
                        counter++;
                    }
                    else
                    {
                        // featureValue is always empty here, so a non-numeric Features entry
                        // always shows "E".
                        featuresToAdd[counter] = string.IsNullOrEmpty(featureValue) ? "E" : featureValue;
                        counter++;
                    }
                }
            }
            return featuresToAdd;
        }

        /// <summary>
        /// The alternative image replaces device images only when ShowDeviceImage is off and an
        /// alternative is set. Otherwise a device with no Image gets an empty URI, and the row then
        /// has no image.
        /// </summary>
        private string GetImageUri(DeviceDto device)
        {
            string uri = string.Empty;
            if (!Container.ShowDeviceImage && !string.IsNullOrEmpty(Container.AlternativeImage))
            {
                uri = UITools.GetImageUrl(Container.AlternativeImage);
            }
            else
            {
                uri = device.Image != null ? UITools.GetImageUrl(device.Image) : "";
            }

            return uri;
        }

        /// <summary>
        /// Device mode without a candy store. Each Features value is a format string whose {0} is
        /// replaced by the device Id. Each one is requested separately and in sequence, so the
        /// number of requests is devices × features.
        /// </summary>
        private async Task PrepareDeviceData()
        {
            ListResponse<DeviceGroup> response = await NorsaLixClient.GetDevicesAsync(_landaRia.Id, false, true);
            if (response.Error != null || response.Errors != null)
            {
                return;
            }

            if (response.ResultList != null)
            {
                foreach (DeviceGroup deviceGroup in response.ResultList)
                {
                    foreach (DeviceDto device in deviceGroup.Devices)
                    {
                        string uri = string.Empty;
                        InputResponse<string> Input = null;
                        // Declared inside the loop so that each queued main-thread callback
                        // captures its own uri, features and device.
                        if (!Container.ShowDeviceImage && !string.IsNullOrEmpty(Container.AlternativeImage))
                        {
                            uri = UITools.GetImageUrl(Container.AlternativeImage);
                        }
                        else
                        {
                            uri = device.Image != null ? UITools.GetImageUrl(device.Image) : "";
                        }

                        string[] features = null;
                        if (Container.Features.Count > 0)
                        {
                            features = new string[Container.Features.Count];
                            var counter = 0;
                            foreach (KeyValuePair<string, Column> column in Container.Columns.OrderBy(p => p.Value.OrderId))
                            {
                                if (Container.Features.ContainsKey(column.Key))
                                {
                                    // ConfigureAwait(true) resumes on the captured context, like
                                    // the other awaits in this method.
                                    Input = await NorsaLixClient.GetDataAsync<InputResponse<string>>(string.Format(Container.Features[column.Key], device.Id)).ConfigureAwait(true);
                                    // One failed feature request ends the whole load. Rows already
                                    // queued stay, and later devices are not processed.
                                    if (Input.Errors != null || Input.Error != null)
                                    {
                                        return;
                                    }
                                    // An empty feature value is shown as "E".
                                    features[counter] = string.IsNullOrEmpty(Input.Value) ? "E" : Input.Value;
                                    counter++;
                                }
                            }
                        }

                        Device.BeginInvokeOnMainThread(() => {
                            RowEntry existentEntry = _entries.FirstOrDefault(e => e.Id == device.Id);
                            bool exists = false;
                            if (existentEntry != null)
                            {
                                exists = true;
                            }
                            else 
                            {
                                existentEntry = new RowEntry();
                            }

                            // An existing row keeps its identity and only has its image, name, id
                            // and cells overwritten, so selection and scroll position survive a
                            // refresh.
                            existentEntry.Image = !string.IsNullOrEmpty(uri) ? ImageSource.FromUri(new Uri(uri)) : null;
                            existentEntry.Name = device.Name;
                            existentEntry.Id = device.Id;
                            if (Container.Features.Count > 0)
                            {
                                existentEntry.CellEntries = features;
                            }

                            if(!exists)
                            {
                                _entries.Add(existentEntry);
                            }
                        });
                    }
                }
            }
        }

        protected override async Task OnDataReloaded(GridResponse data)
        {
            string result = string.Empty;
        }

        protected override async Task OnClientDataReloaded(ClientDataGenericResponse data)
        {
        }
    }
}
