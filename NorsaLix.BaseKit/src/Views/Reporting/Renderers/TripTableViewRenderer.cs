/*
 * Loads trip rows for the container and shows one grid column per configured feature. OnAppearing
 * runs the base device step. GetTableData then builds a trips request from the container alone and
 * posts it to the datasource's trips URL. It passes ResultItemValueList, serialized to JSON, to
 * SetTableData, which rebuilds every column and hands the rows to a TripDataViewModel.
 */
using System;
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
using NorsaLix.BaseKit.Services.Impl.Requests.Reporting;
using NorsaLix.BaseKit.Services.Impl.Responses.Reporting;
using NorsaLix.BaseKit.Utils.Miscellaneous.Table;
using NorsaLix.BaseKit.ViewModels;
using XLabs.Ioc;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Reporting.Renderers
{
    public class TripTableViewRenderer : TableViewRenderer
    {
        public TripTableViewRenderer(TableReportContainer container, LandaRialication landaRia) : base(container, landaRia)
        {

        }

        protected override async Task GetTableData()
        {
            // Unlike the timeseries request, this payload uses neither Devices nor PAGE_COUNT.
            TripsRequest payload = Resolver.Resolve<ReportingRequestPayloadBuilder>()
                .BuildTripsRequestPayload(Container);

            string url = DefaultSettings.TripsReportingUrl.Replace(DefaultSettings.DefaultPlaceholderDatasourceUid, Container.DatasourceUUID);

            var tripsResponse = await NorsaLixClient.PerformReportingRequestPost<TripsResponse>(url, payload);
            var result = JsonConvert.SerializeObject(tripsResponse.Data.ResultItemValueList);
            SetTableData(result);
        }

        protected override void SetTableData(string jsonData)
        {
            if (jsonData != null)
            {
                tripViewModel = new TripDataViewModel(jsonData, Container);
            }

            // Columns are cleared and rebuilt on every load, and no feature is skipped here,
            // unlike the timeseries renderer's eviction check.
            sfDataGrid.Columns.Clear();
            foreach (var item in Container.Features)
            {
               
                // false selects the plain single-label column, which carries the container's font
                // family and size.
                CreateTableColumn($"Values[{item.Id}]", item.Name, item, false);     
            }

            // Needs tripViewModel from this call or an earlier one; an empty result empties the
            // grid.
            if (tripViewModel.TripDataCollection != null)
            {
                sfDataGrid.ItemsSource = tripViewModel.TripDataCollection;
            }
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();
            await GetTableData();
        }
    }
}
