/*
 * Fetches per-device feature values for a time window through ITMatixClient and turns them into
 * map routes, route coordinates, map events and latest feature values. Each request URL carries
 * start/end, device and feature query parameters. The response Payload is read as nested
 * dictionaries keyed by device id string, then feature id string, then an entry key such as a
 * segment id or timestamp. Every method checks IsError before touching Payload. GetGeofences
 * returns a fixed list and does not call the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DTOs.MapOptions;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Tools;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class MapOptionsService : IMapOptionsService
    {
        private class MapEventWrapper
        {
            public string TimeStamp { get; set; }

            public double[] Coordinate { get; set; }
        }

        public ITMatixClient NorsaLixClient { get; set; }

        public MapOptionsService(ITMatixClient norsaLixClient)
        {
            NorsaLixClient = norsaLixClient;
        }

        /// <summary>
        /// Returns three hard-coded geofences; with no await inside, the returned task is already
        /// complete.
        /// </summary>
        public async Task<List<Geofence>> GetGeofences()
        {
            return new List<Geofence>
            {
                new Geofence
                {
                    Id = "1",
                    Text = "Geofence 1"
                },
                new Geofence
                {
                    Id = "2",
                    Text = "Geofence 2"
                },
                new Geofence
                {
                    Id = "3",
                    Text = "Geofence 3"
                }
            };
        }

        /// <summary>
        /// Each device and feature becomes its own repeated parameter; e.g. base "…/data", devices
        /// [7, 9], features [3], from 100, to 200 give
        /// "…/data?start=100&amp;end=200&amp;devices=7&amp;devices=9&amp;features=3". The base must
        /// not already contain "?".
        /// </summary>
        private string BuildUrl(string baseUrl, List<long> devices, List<int> features, long from, long to)
        {
            var builder = new StringBuilder(baseUrl);
            builder.Append("?start=").Append(from).Append("&end=").Append(to);
            foreach (var target in devices)
            {
                builder.Append("&devices=").Append(target);
            }
            foreach (var feature in features)
            {
                builder.Append("&features=").Append(feature);
            }

            return builder.ToString();
        }

        public async Task<Dictionary<long, TargetObject>> GetDataObjects<TargetObject>(string url, long device,
                                                                         Tuple<long, long> boundary, TargetObject target)
            where TargetObject : FeatureText, new()
        {
            var featureIds = new List<int>(target.FeatureIds);
            url = BuildUrl(url, new List<long> { device }, featureIds, boundary.Item1, boundary.Item2);
            var response = await NorsaLixClient.GetDataAsync<CandyStoreResponse<string>>(url);
            if (!response.IsError() && response.Payload.ContainsKey(device.ToString()))
            {
                response.Payload[device.ToString()].ContainsKey(boundary.Item1.ToString());
            }

            // The returned map always holds exactly one entry: the boundary start mapped to a
            // newly constructed TargetObject.
            TargetObject mapObj = new TargetObject();
            return new Dictionary<long, TargetObject>
            {
                { boundary.Item1, mapObj }
            };
        }

        public async Task<ListResponse<GenericReportingRoute>> GetMapRoutes(long from, long to, string url, List<long> deviceIds,
                                                                            FeatureText nameFeatureText, int startFeature, int stopFeature)
        {
            // The request covers the name features plus the start and stop features, so one call
            // returns everything needed to build route names and their time bounds.
            var featureIds = new List<int>(nameFeatureText.FeatureIds);
            featureIds.AddRange(new[] { startFeature, stopFeature });
            url = BuildUrl(url, deviceIds, featureIds, from, to);
            var resp = new ListResponse<GenericReportingRoute>
            {
                ResultList = new List<GenericReportingRoute>()
            };

            var response = await NorsaLixClient.GetDataAsync<CandyStoreResponse<string>>(url);
            if (!response.IsError())
            {
                // Name features that appear in dict have their raw values reformatted with
                // GetFormattedLocalDateTime, using that feature's dict entry.
                var dict = DateTimeTools.GetSemanticTagDictForDatetime(response.SemanticTags, nameFeatureText.FeatureIds.Select(x => Convert.ToString(x)).ToList());
                foreach (var device in deviceIds)
                {
                    var strDevice = Convert.ToString(device);
                    var strStartFeature = Convert.ToString(startFeature);
                    var strStopFeature = Convert.ToString(stopFeature);
                    if (response.Payload.ContainsKey(strDevice) && response.Payload[strDevice].ContainsKey(strStartFeature))
                    {
                        // Routes are enumerated by the segment keys under the start feature; a
                        // device without start-feature data contributes no routes.
                        foreach (var segmentKey in response.Payload[strDevice][strStartFeature].Keys)
                        {
                            var rTags = new List<object>();
                            // One tag is added per name feature, in FeatureIds order, with "" for
                            // a missing value, so positional placeholders {0}, {1} in Text always
                            // line up with their features.
                            foreach (var currentFeature in nameFeatureText.FeatureIds)
                            {
                                var strCurrentFeature = Convert.ToString(currentFeature);
                                if (response.Payload[strDevice].ContainsKey(strCurrentFeature) &&
                                    response.Payload[strDevice][strCurrentFeature].ContainsKey(segmentKey))
                                {
                                    var tagValue = "";

                                    if (response.Payload[strDevice][strCurrentFeature][segmentKey] != null)
                                    {
                                        tagValue = Convert.ToString(response.Payload[strDevice][strCurrentFeature][segmentKey]);
                                        if (dict.ContainsKey(strCurrentFeature))
                                        {
                                            tagValue = DateTimeTools.GetFormattedLocalDateTime(tagValue, dict[strCurrentFeature]);
                                        }
                                    }

                                    rTags.Add(tagValue);
                                }
                                else
                                {
                                    rTags.Add("");
                                }
                            }

                            var genericText = "";

                            // With Text "{0} to {1}" and tags ["A", "B"], the name is "A to B". A
                            // malformed format, or a placeholder index beyond the tag count,
                            // throws FormatException and falls back to the space-joined tags.
                            if (string.IsNullOrEmpty(nameFeatureText.Text))
                            {
                                genericText = string.Join(" ", rTags);
                            }
                            else
                            {
                                try
                                {
                                    genericText = String.Format(nameFeatureText.Text, rTags.ToArray());
                                }
                                catch (FormatException)
                                {
                                    genericText = string.Join(" ", rTags);
                                }
                            }

                            var grr = new GenericReportingRoute
                            {
                                Id = segmentKey,
                                Name = genericText,
                                DeviceId = strDevice
                            };

                            grr.StartTimestamp = GetRouteId(response, strStartFeature, strDevice, segmentKey);
                            grr.EndTimestamp = GetRouteId(response, strStopFeature, strDevice, segmentKey);
                            // A segment is dropped when either bound is not positive, for example
                            // when the stop value is "0".
                            if (grr.StartTimestamp > 0 && grr.EndTimestamp > 0)
                            {
                                resp.ResultList.Add(grr);
                            }
                        }
                    }
                }
            }

            return resp;
        }

        /// <summary>
        /// Reads the value stored at device/feature/key. A numeric string is returned as is; any
        /// other string is parsed as a DateTime and converted to a Unix timestamp. A missing entry
        /// yields the current UTC time. The caller must ensure Payload contains strDeviceId.
        /// </summary>
        private long GetRouteId(CandyStoreResponse<string> response, string strFeatureId, string strDeviceId, string key)
        {
            long idLong = 0;
            var dt = DateTime.UtcNow;

            if (response.Payload[strDeviceId].ContainsKey(strFeatureId) && response.Payload[strDeviceId][strFeatureId].ContainsKey(key))
            {
                if (!long.TryParse(response.Payload[strDeviceId][strFeatureId][key], out idLong))
                {
                    // If this parse fails, dt becomes DateTime.MinValue, not the current time.
                    DateTime.TryParse(response.Payload[strDeviceId][strFeatureId][key], out dt);
                    return DateTimeTools.DateTimeToUnixTimeStamp(dt);
                }

                return idLong;
            }

            return DateTimeTools.DateTimeToUnixTimeStamp(dt);
        }

        /// <summary>
        /// Requests one coordinate feature for all devices and builds one MapRoute per device entry
        /// in the response. Only the points are filled in here; Id, Color and Width are left unset.
        /// </summary>
        public async Task<List<MapRoute>> GetMapRouteCoordinates(string url,
            List<DeviceDto> devices, int feature, long from, long to)
        {
            StringBuilder stringBuilder = new StringBuilder(url);
            stringBuilder.Append("?start=")
                .Append(from).Append("&end=")
                .Append(to).Append("&features=").Append(feature);

            foreach (var device in devices)
            {
                stringBuilder.Append("&devices=").Append(device.Id);
            }

            var tmaPoints = new List<MapRoute>();
            var response = await NorsaLixClient.GetDataAsync<CandyStoreResponse<double[]>>(stringBuilder.ToString());

            if (!response.IsError())
            {
                // Each device entry is expected to contain the requested feature; if it does not,
                // the dictionary indexer throws KeyNotFoundException.
                foreach (var deviceRow in response.Payload)
                {
                    var tmaPoint = new MapRoute();
                    foreach (var item in response.Payload[deviceRow.Key.ToString()][feature.ToString()])
                    {
                        // The three checks reduce to a non-null array of at least two values, read
                        // as [latitude, longitude]; shorter arrays are skipped.
                        if ((item.Value != null) && (item.Value.Length > 0) && (item.Value.Length > 1))
                        {
                            tmaPoint.Points.Add(new MapPoint
                            {
                                Id = item.Key,
                                Latitude = item.Value[0],
                                Longitude = item.Value[1]
                            });
                        }
                    }

                    // In this branch, a device with no usable points produces no route.
                    if (tmaPoint.Points.Count() > 0)
                    {
                        tmaPoints.Add(tmaPoint);
                    }
                }
            }
            else
            {
                // When the first response reports an error, the same URL is requested again,
                // reading each entry as an array of dictionaries that map point ids to coordinate
                // pairs. Every device entry becomes a route here, even one without points.
                var response2 = await NorsaLixClient.GetDataAsync<CandyStoreResponse<Dictionary<string, double[]>[]>>(stringBuilder.ToString());
                if (!response2.IsError())
                {
                    foreach (var pEntity in response2.Payload)
                    {
                        var tmaPoint = new MapRoute();
                        foreach (var item in response2.Payload[pEntity.Key.ToString()][feature.ToString()])
                        {
                            foreach (var item2 in item.Value)
                            {
                                foreach (var item3 in item2)
                                {
                                    tmaPoint.Points.Add(new MapPoint
                                    {
                                        Id = item3.Key,
                                        Latitude = item3.Value[0],
                                        Longitude = item3.Value[1]
                                    });
                                }
                            }
                        }

                        tmaPoints.Add(tmaPoint);
                    }
                }
            }
            

            return tmaPoints;
        }

        public async Task<Dictionary<DeviceDto, List<MapEvent>>> GetMapEvents(string url, List<DeviceDto> devices, int feature, long from, long to)
        {
            StringBuilder stringBuilder = new StringBuilder(url);
            stringBuilder.Append("?start=")
                .Append(from).Append("&end=")
                .Append(to).Append("&features=").Append(feature);

            foreach (var device in devices)
            {
                stringBuilder.Append("&devices=").Append(device.Id);
            }

            // Devices that are missing from the payload, or that lack the feature, get no key in
            // the result.
            var ret = new Dictionary<DeviceDto, List<MapEvent>>();
            var response = await NorsaLixClient.GetDataAsync<CandyStoreResponse<double[]>>(stringBuilder.ToString());


            if (!response.IsError())
            {
                foreach (var device in devices)
                {
                    if (response.Payload.ContainsKey(device.Id.ToString()))
                    {
                        if (response.Payload[device.Id.ToString()].ContainsKey(feature.ToString()))
                        {
                            var dict = response.Payload[device.Id.ToString()][feature.ToString()];
                            var list = new List<MapEvent>();
                            foreach (var key in dict)
                            {
                                // Entries need at least two values; the first is latitude and the
                                // second longitude.
                                if (key.Value != null && key.Value.Count() >= 2)
                                {
                                    list.Add(new MapEvent
                                    {
                                        Id = key.Key,
                                        Latitude = key.Value[0],
                                        Longitude = key.Value[1],
                                        Name = device.Name,
                                        Time = long.Parse(key.Key)
                                    });
                                }
                            }

                            // Dictionary.Add throws if the same device appears twice in devices.
                            ret.Add(device, list);
                        }
                    }
                }
            }

            return ret;
        }

        public async Task<Dictionary<string, Dictionary<int, string>>> GetFeatureValues(string url,
            List<long> devices, List<int> features, long from, long to)
        {
            var routeBuilder = new StringBuilder(BuildUrl(url, devices, features, from, to));
            // These extra parameters request one value per device (limit 1, offset 0) rather than
            // the full history in the window.
            routeBuilder.Append("&limit=1&offset=0&limit_by_device=true");

            var response = await NorsaLixClient.GetDataAsync<CandyStoreResponse<string>>(routeBuilder.ToString());

            var devicesFeatures = new Dictionary<string, Dictionary<int, string>>();

            if (!response.IsError())
            {
                foreach (var device in devices)
                {
                    foreach (var feature in features)
                    {
                        if (response.Payload.ContainsKey(device.ToString()) &&
                            response.Payload[device.ToString()].ContainsKey(feature.ToString()))
                        {
                            if (!devicesFeatures.ContainsKey(device.ToString()))
                            {
                                devicesFeatures[device.ToString()] = new Dictionary<int, string>();
                            }

                            // The result maps device id string to feature id to the first stored
                            // value. An empty value dictionary makes First throw
                            // InvalidOperationException.
                            devicesFeatures[device.ToString()][feature] =
                                response.Payload[device.ToString()][feature.ToString()].Values.First()?.ToString();
                        }
                    }
                }
            }

            return devicesFeatures;
        }
    }

}
