/*
 * Fetches typed responses from the NorsaLix client for each trip in a set of query parameters. It
 * also keeps one shared DataQueryParameters instance that callers fill with devices, features and
 * trip windows. GetDataQueryParameters adds to that instance on every call, and ResetAll replaces
 * it with an empty one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DTOs.MapOptions;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Tools;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class GenericDataServiceImpl : IGenericDataService
    {
        public ITMatixClient NorsaLixClient { get; set; }
        protected List<CandyStoreRequest> CandyStoreRequests { get; set; }
        protected Dictionary<CandyStoreRequest, DynamicCandyStoreResponse> 
            CandyStoreResults { get; set; }


        public DataQueryParameters DQParams { get; set; }

        public GenericDataServiceImpl(ITMatixClient norsaLixClient)
        {
            NorsaLixClient = norsaLixClient;
            ResetAll();
        }

        /// <summary>
        /// Each request URL comes from dataQueryParameters.GetRelativeUrl, once per trip info. With
        /// null parameters no request is made and the list is empty.
        /// </summary>
        public async Task<List<ResponseType>> GetData<ResponseType>(string relativeUrl,
            DataQueryParameters dataQueryParameters = null, bool cached = true) where ResponseType : AbstractResponse, new()
        {
            var url = "";

            var result = new List<ResponseType>();

            if (dataQueryParameters != null)
            {
                foreach (var tripInfo in dataQueryParameters.TripInfos)
                {
                    // Trips that fail CheckTripInfo are skipped without a request.
                    if (!tripInfo.CheckTripInfo()) continue;

                    url = dataQueryParameters.GetRelativeUrl(tripInfo, false);

                    var response = await NorsaLixClient.GetDataAsync<ResponseType>(url);
                    // Null and error responses are dropped, so the result can be shorter than the
                    // trip list and gives no sign of which trips failed.
                    if (response != null && !response.IsError())
                    {
                        result.Add(response);
                    }
                }
            }

            return result;
        }

        public void ResetAll()
        {
            DQParams = new DataQueryParameters();
        }

        public DataQueryParameters GetDataQueryParameters(string callbackUrl, List<GenericReportingRoute> routes, List<DeviceDto> devices, List<string> featureIds, bool useCache)
        {
            if (DQParams == null)
            {
                DQParams = new DataQueryParameters();
            }

            // Devices, features and one trip per route are added to whatever the instance already
            // holds; call ResetAll first to start a fresh query.
            DQParams.AddDevices(devices);
            DQParams.AddFeatures(featureIds);
            foreach (var route in routes)
            {
                DQParams.AddTripInfo(route.StartTimestamp, route.EndTimestamp, callbackUrl);
            }

            return DQParams;
        }
    }
}
