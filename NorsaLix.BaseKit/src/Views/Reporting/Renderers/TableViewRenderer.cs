/*
 * Abstract base for report table views: it shows rows in a Syncfusion SfDataGrid styled from a
 * TableReportContainer and works out which device UUIDs the report covers. The constructor
 * resolves the client and the messenger and builds the grid at once, so header, alternating color
 * and row height come from the container before any data arrives. Subclasses fetch rows in
 * GetTableData. In SetTableData they clear and rebuild the columns through CreateTableColumn, then
 * set ItemsSource. OnAppearing binds to a named device selector through the messenger, takes its
 * configuration and fills Devices; OnConfigChanged reruns OnAppearing with a new configuration,
 * and OnDisappearing unbinds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Syncfusion.SfDataGrid.XForms;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Elements.Reporting.Renderers;
using NorsaLix.BaseKit.Exceptions;
using NorsaLix.BaseKit.Reporting;
using NorsaLix.BaseKit.Reporting.Configurations;
using NorsaLix.BaseKit.Reporting.Utils;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Services.Impl.Requests.Reporting;
using NorsaLix.BaseKit.Services.Impl.Responses.Reporting;
using NorsaLix.BaseKit.Utils.Miscellaneous.Table;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.ViewModels;
using XLabs.Ioc;
using Xamarin.Forms;
using Size = NorsaLix.BaseKit.Elements.Size;

namespace NorsaLix.BaseKit.Views.Reporting.Renderers
{
    public abstract class TableViewRenderer : BaseView, IViewLifecycle, IReportingRenderer
    {
        /// <summary>
        /// Layout, styling, feature and request settings for this table, read by CreateUI,
        /// CreateTableColumn, the device step and the subclasses' requests.
        /// </summary>
        protected TableReportContainer Container;
        /// <summary>
        /// Client used here for the device list fallback and by subclasses for reporting posts;
        /// resolved once in the constructor.
        /// </summary>
        protected readonly ITMatixClient NorsaLixClient;
        /// <summary>
        /// Links this renderer to a device selector container by id; bound in OnAppearing and
        /// unbound in OnDisappearing.
        /// </summary>
        private readonly ReportingComponentsMessenger ReportingMessenger;

        /// <summary>
        /// Null until OnConfigChanged or OnAppearing sets it; both use an as-cast, so any other
        /// configuration type becomes null, which sends PrepareDeviceUUIDsOfInterest to its later
        /// branches.
        /// </summary>
        private DeviceMapReportingConfiguration DeviceMapReportingConfiguration;


        public string SelectedDevice;
        private LandaRialication LandaRialication { get; set; }

        public SfDataGrid sfDataGrid;
        public DeviceDataTableViewModel deviceDataModel;
        public TimeseriesTableViewModel timeseriesViewModel;
        public TripDataViewModel tripViewModel;

        /// <summary>
        /// Device UUIDs the report covers, assigned only at the end of PrepareDeviceUUIDsOfInterest
        /// and passed by the timeseries renderer into its request payload.
        /// </summary>
        public List<string> Devices { get; set; }
        /// <summary>
        /// Feature ids the timeseries response reported as evicted; the timeseries renderer builds
        /// no column for them. Null until the first timeseries response is read.
        /// </summary>
        public List<string> EvictedFeatureNames { get; set; }
        public List<string> EvictedColumnNames { get; set; }
        private Boolean IsLoadingMoreData { get; set; }
        /// <summary>
        /// Page number passed to the timeseries payload builder; it starts at 1 and nothing shown
        /// here changes it.
        /// </summary>
        protected int PAGE_COUNT { get; set; } = 1;//Pagination

        /// <summary>
        /// The Resolver lookups run before CreateUI, and CreateUI reads the container passed in, so
        /// the grid exists with its styling as soon as the constructor returns; no rows are loaded
        /// until OnAppearing.
        /// </summary>
        public TableViewRenderer(TableReportContainer container, LandaRialication landaRia)
        {
            LandaRialication = landaRia;
            this.Container = container;
            NorsaLixClient = Resolver.Resolve<ITMatixClient>();
            ReportingMessenger = Resolver.Resolve<ReportingComponentsMessenger>();
            CreateUI(container);
        }

        protected abstract Task GetTableData();

        protected abstract void SetTableData(string jsonData);

        public void OnConfigChanged(BaseReportingConfiguration config)
        {
            // The selector's new devices are loaded as on appearing.
            DeviceMapReportingConfiguration = config as DeviceMapReportingConfiguration;
            // OnAppearing is virtual, so in the timeseries and trip renderers this also refetches
            // rows and rebuilds the columns. When DeviceSelectorContainerId is set, OnAppearing
            // also rebinds and replaces the configuration assigned above with the messenger's
            // GetConfig result for that container.
            OnAppearing();
        }

        /// <summary>
        /// Equal to the container's Id, the same value OnDisappearing passes to UnbindRenderer.
        /// </summary>
        public string RendererId { get => Container.Id; }

        private void CreateUI(TableReportContainer container)
        {
            StackLayout stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                Spacing = 0
            };
            UITools.CalculateAbsoluteSize(new Size(1, 0.15), true);
            // Columns are never generated from the item type; subclasses add each one through
            // CreateTableColumn.
            sfDataGrid = new SfDataGrid
            {
                AutoGenerateColumns = false
            };
            // The alternating color below is set on this style object, so the style must be
            // assigned first.
            sfDataGrid.GridStyle = new CustomStyleTable(container);
            if (!container.ShowHeader)
            {
                // Height 0 hides the header row; the columns still get their HeaderText.
                sfDataGrid.HeaderRowHeight = 0;
            }

            if (!string.IsNullOrEmpty(container.AlternatingColor))
            {
                // Only a non-empty string replaces the style's alternating color; it is parsed as
                // hex.
                sfDataGrid.GridStyle.AlternatingRowColor = Color.FromHex(container.AlternatingColor);
            }

            // Any value from 0 up fixes every row at that height; -1 or lower leaves RowHeight at
            // the grid default and sizes rows in DataGrid_QueryRowHeight instead.
            if (Container.RowHeight > -1)
            {
                sfDataGrid.RowHeight = Container.RowHeight;
            }
            else
            {
                sfDataGrid.QueryRowHeight += DataGrid_QueryRowHeight;
            }

            stackLayout.Children.Add(sfDataGrid);
            Content = stackLayout;
        }

        /// <summary>
        /// Sizes each row to its measured content, clamped to between 50 and 100. It acts only when
        /// the grid still offers its default RowHeight or 0, so heights already customised are left
        /// alone, and it skips row index 0. Example: a row measured at 30 becomes 50, one at 72
        /// stays 72, one at 140 becomes 100.
        /// </summary>
        private void DataGrid_QueryRowHeight(object sender, QueryRowHeightEventArgs e)
        {
            if (e.Height == sfDataGrid.RowHeight || e.Height == 0)
            {
                if (e.RowIndex != 0)
                {
                    //Get the row height
                    var height = SfDataGridHelpers.GetRowHeight(sfDataGrid, e.RowIndex);
                    if (height <= 50)
                        height = 50;
                    else if (height > 100)
                        height = 100;
                    //Specify row height
                    e.Height = height;
                    // Handled tells the grid to use e.Height instead of its own value.
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Adds one template column to the grid, bound through colId, a binding path on each row
        /// object such as Values[x]. Padding and text alignment start from the container's values
        /// and are replaced by the column's ColumnOptions where ColumnOptions is set and each
        /// option passes its null check. A collection column with COLLECTION display gives a list
        /// of framed labels per cell; other collection columns and plain columns show a single
        /// label. The resolved settings are captured by the cell templates, which run once for each
        /// cell the grid creates.
        /// </summary>
        protected void CreateTableColumn(string colId, string colTitle, DataTableColumn dataTableColumn, bool isCollection = false)
        {
            UITools.CalculateAbsoluteSize(new Size(1, 0.15), true);
            TableColumnPadding columnPadding = Container.ColumnPadding;
            TableReportContainer.TextAlign textHorizontalAlignment = Container.TextHorizontalAlignment;
            TableReportContainer.TextAlign textVerticalAlignment = Container.TextVerticalAlignment;
            if (dataTableColumn.ColumnOptions != null)
            {
                if (dataTableColumn.ColumnOptions.Padding != null)
                {
                    columnPadding = dataTableColumn.ColumnOptions.Padding;
                }
                if (dataTableColumn.ColumnOptions.TextHorizontalAlignment != null)
                {
                    textHorizontalAlignment = dataTableColumn.ColumnOptions.TextHorizontalAlignment;
                }
                if (dataTableColumn.ColumnOptions.TextVerticalAlignment != null)
                {
                    textVerticalAlignment = dataTableColumn.ColumnOptions.TextVerticalAlignment;
                }
            }

            if (isCollection)
            {
                // Each cell gets a CollectionView whose items come from the row's colId value;
                // every item is shown as a rounded, shadowed frame around a label bound to that
                // item's Value.
                if(Container.MultipleValueDisplay == TableReportContainer.MultipleValueDisplayType.COLLECTION)
                {
                    GridTemplateColumn temp = new GridTemplateColumn();
                    DataTemplate cellTemplate = new DataTemplate(() =>
                    {
                        CollectionView remarksCollection = new CollectionView();
                        remarksCollection.SetBinding(ItemsView.ItemsSourceProperty, colId);
                        remarksCollection.ItemTemplate = new DataTemplate(() =>
                        {
                            var containerStackLayout = new StackLayout() 
                                                    { Padding = new Thickness(columnPadding.Left, columnPadding.Top, columnPadding.Right, columnPadding.Bottom) };
                            // CollectionFrameColor is parsed as hex each time a frame is built.
                            var frameLayout = new Frame { BackgroundColor = Color.FromHex(Container.CollectionFrameColor), Padding = 4, Margin = 2, CornerRadius = 10, HasShadow = true };
                            var layout = new StackLayout();
                            var label = new Label
                            {
                                FontSize = Container.FontSize,
                                TextColor = Color.FromHex(Container.TextColor)
                            };

                            // No default case: an alignment value other than START, CENTER or END
                            // leaves the label's own default alignment, here and in every switch
                            // below.
                            switch (textHorizontalAlignment)
                            {
                                case TableReportContainer.TextAlign.START:
                                    label.HorizontalTextAlignment = TextAlignment.Start;
                                    break;
                                case TableReportContainer.TextAlign.CENTER:
                                    label.HorizontalTextAlignment = TextAlignment.Center;
                                    break;
                                case TableReportContainer.TextAlign.END:
                                    label.HorizontalTextAlignment = TextAlignment.End;
                                    break;
                            }

                            switch (textVerticalAlignment)
                            {
                                case TableReportContainer.TextAlign.START:
                                    label.VerticalTextAlignment = TextAlignment.Start;
                                    
                                    break;
                                case TableReportContainer.TextAlign.CENTER:
                                    label.VerticalTextAlignment = TextAlignment.Center;
                                    
                                    break;
                                case TableReportContainer.TextAlign.END:
                                    label.VerticalTextAlignment = TextAlignment.End;
                                    
                                    break;
                            }

                            // This path is relative to one collection item, not to the row.
                            label.SetBinding(Label.TextProperty, "Value", BindingMode.Default);
                            layout.Children.Add(label);
                            frameLayout.Content = layout;
                            containerStackLayout.Children.Add(frameLayout);
                            return containerStackLayout;
                        });
                        return remarksCollection;
                    });
                    temp.CellTemplate = cellTemplate;
                    // LastColumnFill lets this column take any width left over; the other column
                    // kinds share width through Star.
                    temp.ColumnSizer = ColumnSizer.LastColumnFill;
                    temp.MappingName = colId;
                    temp.HeaderText = colTitle;
                    switch (textHorizontalAlignment)
                    {
                        case TableReportContainer.TextAlign.START:
                            temp.TextAlignment = TextAlignment.Start;
                            break;
                        case TableReportContainer.TextAlign.CENTER:
                            temp.TextAlignment = TextAlignment.Center;
                            break;
                        case TableReportContainer.TextAlign.END:
                            temp.TextAlignment = TextAlignment.End;
                            break;
                    }
                    sfDataGrid.Columns.Add(temp);
                }
                else
                {
                    // Collection values under any other display type render like a plain column:
                    // one label bound to the whole colId value, with no font family or text size
                    // set on the column.
                    GridTemplateColumn temp = new GridTemplateColumn();
                    DataTemplate cellTemplate = new DataTemplate(() =>
                    {
                        var cellLayout = new FlexLayout
                        {
                            Padding = new Thickness(columnPadding.Left, columnPadding.Top, columnPadding.Right, columnPadding.Bottom),
                        };
                        var label = new Label
                        {
                            FontSize = Container.FontSize,
                            TextColor = Color.FromHex(Container.TextColor)
                        };

                        switch (textHorizontalAlignment)
                        {
                            case TableReportContainer.TextAlign.START:
                                label.HorizontalTextAlignment = TextAlignment.Start;
                                break;
                            case TableReportContainer.TextAlign.CENTER:
                                label.HorizontalTextAlignment = TextAlignment.Center;
                                break;
                            case TableReportContainer.TextAlign.END:
                                label.HorizontalTextAlignment = TextAlignment.End;
                                break;
                        }

                        switch (textVerticalAlignment)
                        {
                            case TableReportContainer.TextAlign.START:
                                label.VerticalTextAlignment = TextAlignment.Start;
                                // The FlexLayout follows the label's vertical alignment; the
                                // collection variant sets it only on the label.
                                cellLayout.VerticalOptions = LayoutOptions.Start;
                                break;
                            case TableReportContainer.TextAlign.CENTER:
                                label.VerticalTextAlignment = TextAlignment.Center;
                                cellLayout.VerticalOptions = LayoutOptions.Center;
                                break;
                            case TableReportContainer.TextAlign.END:
                                label.VerticalTextAlignment = TextAlignment.End;
                                cellLayout.VerticalOptions = LayoutOptions.End;
                                break;
                        }
                        // For a colId such as Values[x], the label reads the row's Values indexer
                        // at key x.
                        label.SetBinding(Label.TextProperty, colId, BindingMode.Default);
                        cellLayout.Children.Add(label);
                        return cellLayout;
                    });
                    temp.CellTemplate = cellTemplate;
                    temp.ColumnSizer = ColumnSizer.Star;
                    temp.MappingName = colId;
                    temp.HeaderText = colTitle;
                    switch (textHorizontalAlignment)
                    {
                        case TableReportContainer.TextAlign.START:
                            temp.TextAlignment = TextAlignment.Start;
                            break;
                        case TableReportContainer.TextAlign.CENTER:
                            temp.TextAlignment = TextAlignment.Center;
                            break;
                        case TableReportContainer.TextAlign.END:
                            temp.TextAlignment = TextAlignment.End;
                            break;
                    }
                    sfDataGrid.Columns.Add(temp);
                }
                
            }
            else
            {
                GridTemplateColumn temp = new GridTemplateColumn();
                DataTemplate cellTemplate = new DataTemplate(() =>
                {
                    var cellLayout = new FlexLayout
                    {
                        Padding = new Thickness(columnPadding.Left,columnPadding.Top,columnPadding.Right, columnPadding.Bottom),
                    };
                    var label = new Label
                    {
                        FontSize = Container.FontSize,
                        TextColor = Color.FromHex(Container.TextColor)
                    };

                    switch (textHorizontalAlignment)
                    {
                        case TableReportContainer.TextAlign.START:
                            label.HorizontalTextAlignment = TextAlignment.Start;
                            break;
                        case TableReportContainer.TextAlign.CENTER:
                            label.HorizontalTextAlignment = TextAlignment.Center;
                            break;
                        case TableReportContainer.TextAlign.END:
                            label.HorizontalTextAlignment = TextAlignment.End;
                            break;
                    }

                    switch (textVerticalAlignment)
                    {
                        case TableReportContainer.TextAlign.START:
                            label.VerticalTextAlignment = TextAlignment.Start;
                            cellLayout.VerticalOptions = LayoutOptions.Start;
                            break;
                        case TableReportContainer.TextAlign.CENTER:
                            label.VerticalTextAlignment = TextAlignment.Center;
                            cellLayout.VerticalOptions = LayoutOptions.Center;
                            break;
                        case TableReportContainer.TextAlign.END:
                            label.VerticalTextAlignment = TextAlignment.End;
                            cellLayout.VerticalOptions = LayoutOptions.End;
                            break;
                    }
                    label.SetBinding(Label.TextProperty, colId, BindingMode.Default);
                    cellLayout.Children.Add(label);
                    return cellLayout;
                });
                temp.CellTemplate = cellTemplate;
                // Only plain columns carry the container's font family and size on the column
                // itself; the label in every template takes its size from Container.FontSize.
                temp.RecordFont = Container.FontFamily;
                temp.CellTextSize = Container.FontSize;
                temp.ColumnSizer = ColumnSizer.Star;
                temp.MappingName = colId;
                temp.HeaderText = colTitle;
                switch (textHorizontalAlignment)
                {
                    case TableReportContainer.TextAlign.START:
                        temp.TextAlignment = TextAlignment.Start;
                        break;
                    case TableReportContainer.TextAlign.CENTER:
                        temp.TextAlignment = TextAlignment.Center;
                        break;
                    case TableReportContainer.TextAlign.END:
                        temp.TextAlignment = TextAlignment.End;
                        break;
                }
                sfDataGrid.Columns.Add(temp);
            }
        }

        /// <summary>
        /// Chooses the device UUIDs in order of precedence: a non-empty DeviceUUIDs list from the
        /// selector's configuration, then, when DisplaySelectedDeviceOnly is set, the one UUID
        /// saved under DefaultSettings.UrlPlaceholderDeviceUUID, and otherwise every device
        /// returned for the current LandaRialication. The result goes to Devices only at the end,
        /// so an exception from GetDevicesAsync leaves the earlier value in place.
        /// </summary>
        private async Task PrepareDeviceUUIDsOfInterest()
        {
            List<string> result = new List<string>();
            if (DeviceMapReportingConfiguration != null && DeviceMapReportingConfiguration.DeviceUUIDs != null && DeviceMapReportingConfiguration.DeviceUUIDs.Count > 0)
            {
                // Devices ends up as the configuration's own list object, not a copy.
                result = DeviceMapReportingConfiguration.DeviceUUIDs;
            }
            else if (this.Container.DisplaySelectedDeviceOnly)
            {
                var store = Resolver.Resolve<IKeyValueStoreService>();
                string selectedDeviceUUID = store.Load(DefaultSettings.UrlPlaceholderDeviceUUID);
                // Whatever Load returns is added, so Devices holds exactly one entry on this
                // branch.
                result.Add(selectedDeviceUUID);
            }
            else
            {
                // Fallback to all devices in scope
                var groups = (await NorsaLixClient.GetDevicesAsync(LandaRialication.Id, true, true, false))
                    .ResultList;
                // Flattens the groups in order; a UUID that appears in several groups is kept once
                // per group. Example: groups with 2 and 3 devices give 5 UUIDs.
                result = groups.SelectMany(g => g.Devices).Select(d => d.UUID).ToList();
            }
            Devices = result;
        }

        /// <summary>
        /// Groups the container's selected entity columns by entity id. Each value has the form
        /// id_name, split on '_': with values 12_speed, 7_level and 12_rpm the result is entity 12
        /// with speed and rpm, then entity 7 with level, in order of first appearance. An empty or
        /// null EntityColumnsToSelect gives an empty list.
        /// </summary>
        protected List<EntityColumns> GetEntityColumns()
        {
            var entityColumns = new List<EntityColumns>();
            if (Container.EntityColumnsToSelect != null && Container.EntityColumnsToSelect.Count > 0)
            {
                foreach (var i in Container.EntityColumnsToSelect.Values)
                {
                    // A non-numeric id fails TryParse and leaves id as 0, so such values are
                    // grouped under entity 0.
                    int.TryParse(i.Split('_')[0], out int id);
                    // Only the text between the first and second '_' becomes the column name, so
                    // 3_a_b yields a; a value without '_' throws IndexOutOfRangeException.
                    string columnName = i.Split('_')[1];
                    if (entityColumns.Any(e => e.EntityId == id))
                    {
                        entityColumns.Find(e => e.EntityId == id)
                            .Columns.Add(new TimeSeriesEntityColumn() { ColumnName = columnName });
                    }
                    else
                    {
                        entityColumns.Add(new EntityColumns
                        {
                            EntityId = id,
                            Columns = new List<TimeSeriesEntityColumn>
                                { new TimeSeriesEntityColumn { ColumnName = columnName } }
                        });
                    }
                }
            }
            return entityColumns;
        }

        /// <summary>
        /// Async void: callers get control back at the first await and cannot observe its
        /// completion or exceptions. With a selector id, it binds this renderer and reads the
        /// selector's current configuration before choosing devices, so
        /// PrepareDeviceUUIDsOfInterest sees that configuration.
        /// </summary>
        public virtual async void OnAppearing()
        {
            if (!string.IsNullOrWhiteSpace(this.Container.DeviceSelectorContainerId))
            {
                // Bind the renderer to the right device selector
                ReportingMessenger.BindRenderer(this.Container.DeviceSelectorContainerId, this);
                // Fetch initial configuration for this renderer
                DeviceMapReportingConfiguration =
                    ReportingMessenger.GetConfig(this.Container.DeviceSelectorContainerId) as
                        DeviceMapReportingConfiguration;
            }
            // A failure while choosing devices stops here and never reaches the caller; Devices
            // keeps its earlier value.
            try
            {
                
                await PrepareDeviceUUIDsOfInterest();
                
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unbinds by the container Id, the same value as RendererId; without a selector id nothing
        /// was bound, so nothing is done.
        /// </summary>
        public void OnDisappearing()
        {
            if (!string.IsNullOrWhiteSpace(this.Container.DeviceSelectorContainerId))
            {
                ReportingMessenger.UnbindRenderer(this.Container.DeviceSelectorContainerId, this.Container.Id);
            }
        }
    }
}
