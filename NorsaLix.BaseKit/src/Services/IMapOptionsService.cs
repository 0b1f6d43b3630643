using System.Linq;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DTOs.MapOptions;
using NorsaLix.BaseKit.Services.Impl.Responses;
using System.Collections.Generic;
namespace NorsaLix.BaseKit.Services
{
    /// <summary>
    /// Business logic layer for Mapping
    /// </summary>
    public interface IMapOptionsService
    {
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="url"></param>
        /// <param name="devices"></param>
        /// <param name="nameFeatureText"></param>
        /// <param name="startFeature"></param>
        /// <param name="stopFeature"></param>
        Task<ListResponse<GenericReportingRoute>> GetMapRoutes(long from, long to, string url, List<long> devices, FeatureText nameFeatureText, int startFeature, int stopFeature);

        /// <summary>
        /// Get all map events between from until to for a device
        /// </summary>
        /// <param name="url">the url to retrieve the data from</param>
        /// <param name="devices">the id of the device to get the data from</param>
        /// <param name="feature">the id of the feature to get the values for</param>
        /// <param name="from">the start time</param>
        /// <param name="to">the end time</param>
        Task<Dictionary<DeviceDto, List<DTOs.MapOptions.MapEvent>>> GetMapEvents(string url, List<DeviceDto> devices, int feature, long from, long to);

        /// <summary>
        /// Retrieves geofences from backend.
        /// </summary>
        /// <returns>A list of geofences.</returns>

        Task<System.Collections.Generic.List<Geofence>> GetGeofences();

        /// <summary>
        /// Retrieves routes from backend.
        /// </summary>
        /// <returns>A list of routes.</returns>
        Task<List<MapRoute>> GetMapRouteCoordinates(string url, List<DeviceDto> devices, int feature, long from, long to);
        
        /// <summary>
        /// Returns one inner dictionary per outer string key, each keyed by int like the features
        /// list. This signature matches GetFeatureValues on IGenericReportOptionsService, but
        /// GetMapRoutes differs between the two: here it returns ListResponse instead of
        /// BaseListResponse and takes a FeatureText name feature instead of an int.
        /// </summary>
        Task<Dictionary<string, System.Collections.Generic.Dictionary<int, string>>> GetFeatureValues(string url, List<long> devices, List<int> features, long from, long to);
    }
}
