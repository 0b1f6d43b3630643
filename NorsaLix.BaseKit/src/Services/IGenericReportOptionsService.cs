/*
 * Reporting-option queries bounded by from and to values: routes, per-device events, route
 * coordinates and feature values, plus geofences, which take no parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DTOs.MapOptions;
using NorsaLix.BaseKit.Services.Impl.Responses;

namespace NorsaLix.BaseKit.Services
{
    /// <summary>
    /// Business logic layer for Mapping
    /// </summary>
    public interface IGenericReportOptionsService
    {
        /// <summary>
        /// Devices are passed by numeric id here, while events and coordinates take DeviceDto
        /// objects; three feature ids select name, start and stop values.
        /// </summary>
        Task<BaseListResponse<GenericReportingRoute>> GetMapRoutes(long from, long to, string url, List<long> devices, int nameFeature, int startFeature, int stopFeature);
        
        Task<Dictionary<DeviceDto, List<MapEvent>>> GetMapEvents(string url, List<DeviceDto> devices, int feature, long from, long to);
       
        Task<List<Geofence>> GetGeofences();
        
        Task<List<MapRoute>> GetMapRouteCoordinates(string url, List<DeviceDto> devices, int feature, long from, long to);

        /// <summary>
        /// The result is nested: an outer string key maps to feature ids and their string values.
        /// </summary>
        Task<Dictionary<string, Dictionary<int, string>>> GetFeatureValues(string url, List<long> devices, List<int> features, long from, long to);
    }
}
