/*
 * Stands in for the real map options service with made-up data, so map screens can run without a
 * backend. Each method except GetFeatureValues yields and then waits one second before returning,
 * which mimics network latency. GetMapEvents and GetMapRouteCoordinates draw their coordinates
 * from GenerateMapPoints. The query arguments are ignored, apart from devices[0] in GetMapEvents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DTOs.MapOptions;
using NorsaLix.BaseKit.Services.Impl.Responses;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class MapOptionsMockService : IMapOptionsService
    {
        public async Task<ListResponse<GenericReportingRoute>> GetMapRoutes(long from, long to, string url, List<long> devices,
                                                                    FeatureText nameFeature, int startFeature, int stopFeature)
        {
            // Task.Yield makes the method return an incomplete task to the caller before the
            // simulated one-second delay starts.
            await Task.Yield();
            await Task.Delay(1000);
            return new ListResponse<GenericReportingRoute>
            {
                ResultList = new List<GenericReportingRoute>
                {
                    new GenericReportingRoute
                    {
                        // The route is a single fixed sample whose values are literals, not
                        // derived from the from/to arguments.
                        DeviceId = "8",
                        EndTimestamp = 12340,
                        StartTimestamp = 12345,
                        Id = "1234567890",
                        Name = "Test Route 1"
                    }
                }
            };
        }

        public async Task<Dictionary<DeviceDto, List<MapEvent>>> GetMapEvents(string url, List<DeviceDto> devices, int feature, long from, long to)
        {
            await Task.Yield();
            await Task.Delay(1000);
            // Only devices[0] receives events, so devices must hold at least one element; an empty
            // list makes the indexer throw.
            return new Dictionary<DeviceDto, List<MapEvent>>
            {
                {devices[0], GenerateMapPoints(10).Select(item => new MapEvent
                {
                    Id = item.Id,
                    Latitude = item.Latitude,
                    Longitude = item.Longitude,
                    Time = long.Parse(item.Id)
                }).ToList()}
            };
        }

        public async Task<List<Geofence>> GetGeofences()
        {
            await Task.Yield();
            await Task.Delay(1000);
            return new List<Geofence>();
        }

        public async Task<List<MapRoute>> GetMapRouteCoordinates(string url, List<DeviceDto> devices, int feature, long from, long to)
        {
            await Task.Yield();
            await Task.Delay(1000);
            return new List<MapRoute>
            {
                new MapRoute
                {
                    // The two sample routes differ only in Id and in line width (1 versus 10), and
                    // each gets its own random points.
                    Id = "1",
                    Points = GenerateMapPoints(10),
                    Color = DefaultColors.Route,
                    Width = 1
                },
                new MapRoute
                {
                    Id = "2",
                    Points = GenerateMapPoints(10),
                    Color = DefaultColors.Route,
                    Width = 10
                }
            };
        }

        private List<MapPoint> GenerateMapPoints(int maxCount)
        {
            var r = new Random();
            // The count ranges from 0 to maxCount - 1; for example, maxCount 10 and a draw of 0.87
            // give 8 points, and a route or event list may be empty.
            var count = (int) (r.NextDouble() * maxCount);
            var points = new List<MapPoint>();
            for (var i = 0; i < count; i++)
            {
                // Ids are decimal integers from 0 to 999999, which lets GetMapEvents parse them as
                // times; they can repeat. Latitude falls in 0–90 and longitude in 0–180.
                points.Add(new MapPoint
                {
                    Id = ((int) (r.NextDouble() * 1000000)).ToString() ?? "",
                    Latitude = r.NextDouble() * 90,
                    Longitude = r.NextDouble() * 180
                });
            }

            return points;
        }

        public Task<Dictionary<string, Dictionary<int, string>>> GetFeatureValues(string url, List<long> devices, List<int> features, long @from, long to)
        {
            // Returns an empty result at once, with no simulated delay.
            return Task.FromResult(new Dictionary<string, Dictionary<int, string>>());
        }
    }
}
