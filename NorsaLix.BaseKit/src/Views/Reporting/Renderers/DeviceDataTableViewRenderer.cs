/*
 * Fetches one page of device data rows for a reporting table and shows them in the data grid.
 * GetTableData builds a request payload from the container and devices, puts the container's
 * datasource UUID into the paginated path, posts the request, stores the evicted column names and
 * hands the rows to SetTableData as JSON. SetTableData wraps that JSON in a view model, sets the
 * grid source and rebuilds the columns.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Elements.Reporting.Renderers;
using NorsaLix.BaseKit.Reporting.Utils;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DTOs.Reporting;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Services.Impl.Requests.Reporting;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.ViewModels;
using XLabs.Ioc;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Reporting.Renderers
{
    public class DeviceDataTableViewRenderer : TableViewRenderer
    {
        public DeviceDataTableViewRenderer(TableReportContainer container, LandaRialication landaRia) : base(container, landaRia)
        {
        }

        protected override async Task GetTableData()
        {
            var payload = Resolver.Resolve<ReportingRequestPayloadBuilder>().BuildDeviceDataRequestPayload(PAGE_COUNT, Container.PageSize,
                                                                                                            Container, Devices);

            var path = DefaultSettings.DeviceDataPaginatedPath.Replace(
                DefaultSettings.DefaultPlaceholderDatasourceUid, Container.DatasourceUUID);

            DeviceDataResultPaginatedDto result = await NorsaLixClient.PerformReportingRequestPost<DeviceDataResultPaginatedDto>(path, payload);

            // This must be assigned before SetTableData runs, because its column loops skip any
            // feature or entity column named in this list.
            EvictedColumnNames = new List<string>(result.Result.EvictedColumnNames);

            var jsonData = JsonConvert.SerializeObject(result.Result.RowsList);

            SetTableData(jsonData);
        }

        protected override void SetTableData(string jsonData)
        {
            if (jsonData != null)
            {
                // A null argument keeps the model built by the previous call.
                deviceDataModel = new DeviceDataTableViewModel(jsonData, Container);
            }

            // A null collection leaves the grid's current ItemsSource untouched.
            if (deviceDataModel.DeviceDataCollection != null)
            {
                sfDataGrid.ItemsSource = deviceDataModel.DeviceDataCollection;
            }

            // Columns are rebuilt from scratch on every call, so evicted or hidden columns from an
            // earlier page do not remain. Each binding path indexes the row's Values by id: a
            // feature with id abc binds to Values[abc].
            sfDataGrid.Columns.Clear();
            foreach (TableFeature tFeature in Container.Features)
            {
                if (!EvictedColumnNames.Contains(tFeature.Id) && tFeature.IsVisible)
                {
                    CreateTableColumn(string.Format("Values[{0}]", tFeature.Id), tFeature.Name, tFeature, false);
                }
            }

            // Entity columns come after the feature columns. They are matched by ColumnName
            // instead of Id and pass true as the last argument where features pass false.
            foreach (TableEntityColumn tColumn in Container.EntityColumns)
            {
                if (!EvictedColumnNames.Contains(tColumn.ColumnName) && tColumn.IsVisible)
                {
                    CreateTableColumn(string.Format("Values[{0}]", tColumn.ColumnName), tColumn.Name, tColumn, true);
                }
            }
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();
            await GetTableData();
        }
    }
}
