/*
 * Fetches report data from a remote store through the injected client and reshapes it for map
 * display: named routes with start and end times, route coordinate lists, latest feature values
 * per device, and timestamped events per device. Each query is a GET whose URL carries a start/end
 * range, one devices parameter per id and one or more features parameters. The response Payload is
 * then walked as device id, then feature id, then entry key, all as strings. GetMapRoutes,
 * GetMapRouteCoordinates and GetMapEvents catch exceptions and return what they have collected so
 * far, so callers receive a shorter or empty result instead of an error. GetFeatureValues lets
 * errors from the request reach the caller.
 */
using System;
using System.Net.Http;
using NorsaLix.BaseKit.Services.Impl.Responses;
using XLabs.Platform.Services.GeoLocation;
using XLabs.Ioc;
using NorsaLix.BaseKit.DTOs;
using System.Collections.Generic;
using Xamarin.Essentials;
using System.Threading.Tasks;
using System.Text;
using NorsaLix.BaseKit.DTOs.MapOptions;
using NorsaLix.BaseKit.Utils;
using System.Linq;
using System.Globalization;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class GenericReportOptionsServiceImpl : IGenericReportOptionsService
    {
        /// <summary>
        /// Client used for every request; it is public and settable, so it can be replaced after
        /// construction.
        /// </summary>
        public ITMatixClient NorsaLixClient { get; set; }


        public GenericReportOptionsServiceImpl(ITMatixClient norsaLixClient)
        {
            NorsaLixClient = norsaLixClient;
        }

        public async Task<List<Geofence>> GetGeofences()
        {
            var geofences = new List<Geofence>();
            return geofences;
        }

        /// <summary>
        /// Appends query parameters in a fixed order: the range first, then one devices entry per
        /// id, then one features entry per feature, with no escaping since all values are numbers.
        /// For example, baseUrl "r", devices [7, 9], features [1, 2], from 100 and to 200 give
        /// "r?start=100&amp;end=200&amp;devices=7&amp;devices=9&amp;features=1&amp;features=2".
        /// baseUrl must not already contain a query, because "?" is always added.
        /// </summary>
        private string BuildUrl(string baseUrl, List<long> devices, List<int> features, long from, long to)
        {
            StringBuilder urlBuilder = new StringBuilder(baseUrl);
            urlBuilder.Append("?start=").Append(from).Append("&end=").Append(to);
            foreach (long id in devices)
            {
                urlBuilder.Append("&devices=").Append(id);
            }

            foreach (int feature in features)
            {
                urlBuilder.Append("&features=").Append(feature);
            }

            return urlBuilder.ToString();
        }

        /// <summary>
        /// Requests three features at once. nameFeature maps each route key to its name, while
        /// startFeature and stopFeature map the same keys to start and end times. A route is
        /// returned only when its key appears under all three and both times convert to a positive
        /// number.
        /// </summary>
        public async Task<BaseListResponse<GenericReportingRoute>> GetMapRoutes(long from, long to, string url, List<long> deviceIds, int nameFeature, int startFeature, int stopFeature)
        {
            // The features go into the URL in the order name, start, stop; the parsing below looks
            // each feature up by id, so it does not depend on that order.
            url = BuildUrl(url, deviceIds, new List<int> { nameFeature, startFeature, stopFeature },from, to); 

            var resp = new BaseListResponse<GenericReportingRoute>() { TheList = new List<GenericReportingRoute>() };


            try
            {
                var response = await NorsaLixClient.GetDataAsync<CandyStoreResponse<string>>(url);
                foreach (var deviceId in deviceIds)
                {
                    // Ids are turned into strings because the payload dictionaries are keyed by
                    // text.
                    string strDeviceId = Convert.ToString(deviceId);
                    string strFeatureStart = Convert.ToString(startFeature);
                    string strFeatureStop = Convert.ToString(stopFeature);
                    string strFeatureName = Convert.ToString(nameFeature);

                    // Devices missing from the payload, or lacking the name feature, are skipped
                    // without adding anything.
                    if (response.Payload.ContainsKey(strDeviceId) && response.Payload[strDeviceId].ContainsKey(strFeatureName) && response.Payload[strDeviceId][strFeatureName] != null)
                    {
                        foreach (var routeEntry in response.Payload[strDeviceId][strFeatureName])
                        {

                            // Id and name come from the name feature entry; the same key is then
                            // looked up under the start and stop features.
                            var route = new GenericReportingRoute() { Id = routeEntry.Key, Name = routeEntry.Value, DeviceId = strDeviceId };
                            // Each level must exist and be non-null before it is indexed, since a
                            // failed lookup would throw and the catch would end processing for all
                            // remaining devices.
                            if (response.Payload[strDeviceId].ContainsKey(strFeatureStart) && response.Payload[strDeviceId].ContainsKey(strFeatureStop))
                            {
                                if (response.Payload[strDeviceId][strFeatureStart] != null && response.Payload[strDeviceId][strFeatureStop] != null)
                                {
                                    if (response.Payload[strDeviceId][strFeatureStart].ContainsKey(routeEntry.Key) && response.Payload[strDeviceId][strFeatureStop].ContainsKey(routeEntry.Key))
                                    {
                                        if (response.Payload[strDeviceId][strFeatureStart][routeEntry.Key] != null && response.Payload[strDeviceId][strFeatureStop][routeEntry.Key] != null)
                                        {
                                            route.StartTimestamp = GetRouteTimestamp(response, strFeatureStart, strDeviceId, routeEntry.Key);
                                            route.EndTimestamp = GetRouteTimestamp(response, strFeatureStop, strDeviceId, routeEntry.Key);

                                            // A timestamp of 0 means neither parse in
                                            // GetRouteTimestamp succeeded, so such routes are left
                                            // out; negative numeric values are left out as well.
                                            if (route.StartTimestamp > 0 && route.EndTimestamp > 0)
                                            {
                                                resp.TheList.Add(route);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return resp;
        }

        /// <summary>
        /// Converts one stored time to Unix seconds. A plain integer string is returned as it is,
        /// so "1600" gives 1600. Otherwise the text is parsed as a date and time using German
        /// culture formatting (day.month.year), converted to UTC and measured from the Unix epoch.
        /// A failed TryParse sets ret to 0, so when both parses fail the result is 0. The caller
        /// has already checked that the entry exists and is not null.
        /// </summary>
        private long GetRouteTimestamp(CandyStoreResponse<string> response, string strFeatureId, string strDeviceId, string key)
        {

            long ret = 0;

            if (!long.TryParse(response.Payload[strDeviceId][strFeatureId][key], out ret))
            {
                DateTime dt = DateTime.Now;
                if (DateTime.TryParse(response.Payload[strDeviceId][strFeatureId][key], new CultureInfo("de-DE"), DateTimeStyles.None, out dt))
                {

                    // A value parsed with DateTimeStyles.None carries no time zone, so
                    // ToUniversalTime treats it as local time and the device's time zone changes
                    // the result.
                    ret = (long)dt.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds the same kind of URL as BuildUrl, but with a single feature and ids taken from
        /// the DeviceDto list. The response is first read as device, then feature, then point key
        /// mapped to a coordinate array, giving one route per device in the payload. If that
        /// attempt throws for any reason, including a payload that does not match this shape, the
        /// same URL is requested again. The second response is read as device, then feature, then
        /// key mapped to an array of point dictionaries, and all its points are flattened into one
        /// route per device.
        /// </summary>
        public async Task<List<MapRoute>> GetMapRouteCoordinates(string url, List<DeviceDto> devices, int feature, long from, long to)
        {
            StringBuilder urlBuilder = new StringBuilder(url);
            urlBuilder.Append("?start=").Append(from).Append("&end=").Append(to).Append("&features=").Append(feature);
            foreach (DeviceDto id in devices)
            {
                urlBuilder.Append("&devices=").Append(id.Id);
            }
            List<MapRoute> routes = new List<MapRoute>();
            int mode = 0;
            try
            {
                var response = await NorsaLixClient.GetDataAsync<CandyStoreResponse<double[]>>(urlBuilder.ToString());
                // Iterates the devices present in the payload, not the requested list. A device
                // entry without the requested feature throws on the lookup below and so also leads
                // to the second attempt.
                foreach (var dev in response.Payload)
                {
                    MapRoute route = new MapRoute();

                    foreach (var point in response.Payload[dev.Key.ToString()][feature.ToString()])
                    {
                        // Element 0 of each coordinate array is taken as latitude and element 1 as
                        // longitude.
                        route.Points.Add(new MapPoint() { Id = point.Key, Latitude = point.Value[0], Longitude = point.Value[1] });
                    }

                    routes.Add(route);
                }
            }
            catch (Exception ex)
            {
                // mode records that the first reading failed and the second format must be tried.
                mode = 1;
            }
            if (mode == 1)
            {
                try
                {
                    var response = await NorsaLixClient.GetDataAsync<CandyStoreResponse<Dictionary<string, double[]>[]>>(urlBuilder.ToString());
                    foreach (var dev in response.Payload)
                    {
                        MapRoute route = new MapRoute();

                        foreach (var key in response.Payload[dev.Key.ToString()][feature.ToString()])
                        {
                            // Each key holds an array of point dictionaries; points are appended
                            // in array order, then in dictionary enumeration order.
                            Dictionary<string, double[]>[] arr = key.Value;
                            for (int i = 0; i < arr.Length; i++)
                            {
                                foreach (var point in arr[i])
                                {
                                    route.Points.Add(new MapPoint() { Id = point.Key, Latitude = point.Value[0], Longitude = point.Value[1] });
                                }
                            }
                        }

                        routes.Add(route);
                    }
                }
                catch (Exception ex)
                { }

            }
            // If both attempts fail, the list holds whatever routes were added before the
            // failures, possibly none.
            return routes;
        }

        /// <summary>
        /// Returns one value per requested feature and device, keyed as device id string, then
        /// feature id, then value text. The extra limit=1, offset=0 and limit_by_device=true
        /// parameters narrow the query, and the code takes the first entry of each feature however
        /// many arrive. An error response gives an empty dictionary, and devices or features absent
        /// from the payload are simply missing from the result.
        /// </summary>
        public async Task<Dictionary<string, Dictionary<int, string>>> GetFeatureValues(string url, List<long> devices, List<int> features, long from, long to)
        {
            string baseUrl = BuildUrl(url, devices, features, from, to);

            StringBuilder urlBuilder = new StringBuilder(baseUrl);

            urlBuilder.Append("&limit=1&offset=0&limit_by_device=true");

            var response = await NorsaLixClient.GetDataAsync<CandyStoreResponse<string>>(urlBuilder.ToString());

            Dictionary<string,Dictionary<int,string>> featureValues = new Dictionary<string, Dictionary<int,string>>();
            //<deviceid, <feature, value>>

            if(!response.IsError())
            {
                foreach(var dev in devices)
                {
                    foreach(var feature in features)
                    {
                        if(response.Payload.ContainsKey(dev.ToString()) && response.Payload[dev.ToString()].ContainsKey(feature.ToString()))
                        {
                            if (!featureValues.ContainsKey(dev.ToString()))
                                featureValues[dev.ToString()] = new Dictionary<int, string>();

                            // A null stored value is still added, as null. An empty feature entry
                            // makes First throw, and since this method has no catch the exception
                            // reaches the caller.
                            featureValues[dev.ToString()][feature] = response.Payload[dev.ToString()][feature.ToString()].Values.First()?.ToString();
                        }
                    }
                }
            }
            
            
            return featureValues;
        }
        /// <summary>
        /// Requests one feature for the given devices and returns the events of each device that
        /// has that feature in the payload. Each event's key serves as its Id and, parsed as a
        /// long, as its Time. Only the first key/value pair of each event dictionary is used, and
        /// pairs whose array is null or holds fewer than two numbers are skipped.
        /// </summary>
        public async Task<Dictionary<DeviceDto, List<MapEvent>>> GetMapEvents(string url, List<DeviceDto> devices, int feature, long from, long to)
        {
            StringBuilder urlBuilder = new StringBuilder(url);
            urlBuilder.Append("?start=").Append(from).Append("&end=").Append(to).Append("&features=").Append(feature);
            foreach (DeviceDto id in devices)
            {
                urlBuilder.Append("&devices=").Append(id.Id);


            }

            Dictionary<DeviceDto, List<MapEvent>> ret = new Dictionary<DeviceDto, List<MapEvent>>();

            try
            {
                // Each feature entry maps keys to lists of dictionaries, and each dictionary maps
                // a timestamp key to a coordinate array.
                var response = await NorsaLixClient.GetDataAsync<CandyStoreResponse<List<Dictionary<string, double[]>>>>(urlBuilder.ToString());

                foreach (DeviceDto device in devices)
                {
                    if (response.Payload.ContainsKey(device.Id.ToString()))
                    {
                        if (response.Payload[device.Id.ToString()].ContainsKey(feature.ToString()))
                        {
                            var raw = response.Payload[device.Id.ToString()][feature.ToString()];

                            List<MapEvent> mapEvents = new List<MapEvent>();
                            foreach (var point in raw)
                            {
                                
                                foreach (var evententry in point.Value)
                                {
                                    // long.Parse below throws on a non-numeric key, which the
                                    // catch turns into returning the devices finished so far.
                                    var coordinate = evententry.First();
                                    if (coordinate.Value != null && coordinate.Value.Count() >= 2)
                                    {
                                        mapEvents.Add(new MapEvent()
                                        {
                                            Id = coordinate.Key,
                                            Latitude = coordinate.Value[0],
                                            Longitude = coordinate.Value[1],
                                            Name = device.Name,
                                            Time = long.Parse(coordinate.Key)
                                        });
                                    }
                                }
                            }


                            // The result is keyed by the DeviceDto objects passed in. Devices
                            // without the feature get no entry at all, rather than an empty list.
                            ret.Add(device, mapEvents);
                        }

                    }
                }

            }
            catch (Exception ex)
            { }


            return ret;

        }

        private class MapEventWrapper
        {
            public string TimeStamp { get; set; }
            public double[] Coordinate { get; set; }
        }

    }
}
