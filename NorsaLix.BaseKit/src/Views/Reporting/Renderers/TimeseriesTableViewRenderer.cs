/*
 * Loads paged time-series rows for the container's features and the chosen devices, and shows one
 * grid column per feature the server did not evict. OnAppearing runs the base device step, then
 * GetTableData builds the payload from PAGE_COUNT, PageSize, Devices and the entity columns, posts
 * it to the datasource's paginated path and passes the serialized ResValues to SetTableData.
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

namespace NorsaLix.BaseKit.Views.Reporting.Renderers
{
    public class TimeseriesTableViewRenderer : TableViewRenderer
    {
        public TimeseriesTableViewRenderer(TableReportContainer container, LandaRialication landaRia) : base(container, landaRia)
        {
            
        }

        protected override async Task GetTableData()
        {
            var entityColumns = GetEntityColumns();
            var pld = Resolver.Resolve<ReportingRequestPayloadBuilder>()
                .BuildTimeSeriesRequestPayload(PAGE_COUNT, Container.PageSize, Container, Devices, entityColumns);
            var pldString = JsonConvert.SerializeObject(pld);
            
            // The placeholder in the configured path is replaced with this container's datasource
            // UUID.
            string url = DefaultSettings.TimeSeriesPaginatedNonAggPath.Replace(DefaultSettings.DefaultPlaceholderDatasourceUid, Container.DatasourceUUID);
            TsNonAggRawResultPaginatedDto resultPaginated = await NorsaLixClient.PerformReportingRequestPost<TsNonAggRawResultPaginatedDto>(url, pld);
            // Must be set before SetTableData, which skips the ids listed here.
            EvictedFeatureNames = new List<string>(resultPaginated.EvictedFeatureNames);
            // ResValues goes back to JSON because SetTableData and the view model take a JSON
            // string.
            var result = JsonConvert.SerializeObject(resultPaginated.ResValues);
            SetTableData(result);
        }

        protected override void SetTableData(string jsonData)
        {
            if (jsonData != null)
            {
                timeseriesViewModel = new TimeseriesTableViewModel(jsonData);
            }

            // Clearing first keeps repeated loads, such as after OnConfigChanged, from adding
            // duplicate columns.
            sfDataGrid.Columns.Clear();
            foreach(var item in Container.Features)
            {
                // Example: features a, b and c with b evicted give columns for a and c only, bound
                // to Values[a] and Values[c].
                if (!EvictedFeatureNames.Contains(item.Id))
                {
                    CreateTableColumn($"Values[{item.Id}]", item.Name, item);
                }
            }

            if (timeseriesViewModel.TimeseriesCollection != null)
            {
                sfDataGrid.ItemsSource = timeseriesViewModel.TimeseriesCollection;
            }
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();
            await GetTableData();
        }
    }
    
}
