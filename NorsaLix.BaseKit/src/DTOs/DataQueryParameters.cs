/*
 * Gathers the parts of a data request (named parameters, device ids, feature ids and time windows)
 * and turns them into a relative URL. Callers fill it through the Add and Set methods, then call
 * GetRelativeUrl. If a trip is stored, the first TripInfo supplies start and end timestamps, and
 * the ids become repeated query keys. Otherwise the {name} placeholders in UrlPattern are replaced
 * from Parameters. A TripInfo holds one time window plus a callback URL, and it counts as usable
 * only when all three are set.
 */
using System.Collections.Generic;
using System.Text;

namespace NorsaLix.BaseKit.DTOs
{
    public class DataQueryParameters
    {
        private bool IsOrderBy;

        public Dictionary<string, bool> Filters { get; set; }

        public Dictionary<string, string> Parameters { get; set; }

        public List<TripInfo> TripInfos { get; set; }

        protected string OrderByFeatureId { get; set; }

        /// <summary>
        /// Sets drop duplicate ids. Their enumeration order, which fixes the order of ids in the
        /// URL, is not guaranteed to match insertion order.
        /// </summary>
        protected HashSet<string> DeviceIds = new HashSet<string>();

        protected HashSet<string> FeatureIds = new HashSet<string>();

        private string urlPattern = string.Empty;
        public string UrlPattern
        {
            get { return urlPattern; }
            set { urlPattern = value; }
        }

        public DataQueryParameters()
        {
            Filters = new Dictionary<string, bool>();
            Parameters = new Dictionary<string, string>();
            DeviceIds = new HashSet<string>();
            FeatureIds = new HashSet<string>();
            TripInfos = new List<TripInfo>();
        }

        /// <summary>
        /// A null or empty name is ignored. Setting a name that already exists overwrites its flag.
        /// </summary>
        public void SetFilter(string name, bool enabled)
        {
            if (!string.IsNullOrEmpty(name))
            {
                Filters[name] = enabled;
            }
        }

        public void AddDevice(string deviceId)
        {
            DeviceIds.Add(deviceId);
        }

        /// <summary>
        /// Each id comes from DeviceDto.Id as decimal text, so 135 becomes "135". A null list
        /// throws when it is enumerated.
        /// </summary>
        public void AddDevices(List<DeviceDto> deviceDtos)
        {
            foreach (var dev in deviceDtos)
            {
                AddDevice(dev.Id.ToString());
            }
        }
        public void AddDevices(List<string> deviceIds)
        {
            foreach (var id in deviceIds)
            {
                AddDevice(id);
            }
        }

        public void AddTripInfo(TripInfo trip)
        {
            if (trip != null && trip.CheckTripInfo())
                TripInfos.Add(trip);
        }

        /// <summary>
        /// Builds a TripInfo with no additional feature ids. It is dropped without notice if
        /// callbackUrl is null, because CheckTripInfo then fails.
        /// </summary>
        public void AddTripInfo(long fromTimestamp, long untilTimestamp,
            string callbackUrl)
        {
            TripInfo info = new TripInfo()
            {
                CallbackUrl = callbackUrl,
                TimeUntil = untilTimestamp,
                TimeFrom = fromTimestamp
            };
            AddTripInfo(info);
        }

        public void AddFeature(string featureId)
        {
            FeatureIds.Add(featureId);
        }

        /// <summary>
        /// A null list is ignored. Ids that are already present are not added twice.
        /// </summary>
        public void AddFeatures(List<string> featureIds)
        {
            if (featureIds != null)
                FeatureIds.UnionWith(featureIds);
        }

        /// <summary>
        /// Only the first trip is used, through the overload's default parametersOnly = true, so no
        /// callback URL is prefixed. Any later TripInfos do not affect the result.
        /// </summary>
        public string GetRelativeUrl()
        {

            if (TripInfos != null && TripInfos.Count > 0)
                return GetRelativeUrl(TripInfos[0]);

            string url = urlPattern;
            // Example: pattern "dev/{id}/data" with Parameters {id: "7"} gives "dev/7/data". A key
            // with no matching placeholder changes nothing.
            foreach (var param in Parameters.Keys)
            {
                var val = Parameters[param];
                url = url.Replace("{" + param + "}", val);
            }
            return url;
        }

        /// <summary>
        /// With parametersOnly true (the default), the result starts at UrlPattern. With false, the
        /// trip's CallbackUrl comes first. An invalid trip yields an empty string, and a null trip
        /// throws.
        /// </summary>
        public string GetRelativeUrl(TripInfo trip, bool parametersOnly = true)
        {
            if (!trip.CheckTripInfo())
                return "";

            StringBuilder sb = new StringBuilder();

            if (!parametersOnly)
                sb.Append(trip.CallbackUrl);

            sb.Append(UrlPattern);



            bool orderByIncluded = false;

            // Example: TimeFrom 1000, TimeUntil 2000, features {"5"} and devices {"9"} give
            // "?start=1000&end=2000&features=5&devices=9". Values are appended exactly as they
            // are.
            sb.Append("?start=")
                .Append(trip.TimeFrom)
                .Append("&end=")
                .Append(trip.TimeUntil);

            foreach (var featureId in FeatureIds)
            {
                if (featureId == OrderByFeatureId)
                    orderByIncluded = true;

                sb.Append("&features=");
                sb.Append(featureId);
            }

            // When ordering is requested and the order-by feature is not already among FeatureIds,
            // it is appended once here.
            if (IsOrderBy && !orderByIncluded)
            {
                sb.Append("&features=");
                sb.Append(OrderByFeatureId);
            }

            // Trip-specific feature ids come after the shared ones. An id that is in both sets
            // appears twice in the query.
            if (trip.AdditonalFeatureIds != null && trip.AdditonalFeatureIds.Count > 0)
            {
                foreach (var id in trip.AdditonalFeatureIds)
                {
                    sb.Append("&features=");
                    sb.Append(id);
                }
            }



            foreach (var deviceId in DeviceIds)
            {
                sb.Append("&devices=");
                sb.Append(deviceId);
            }

            return sb.ToString();
        }

    }

    public class TripInfo
    {

        public long? TimeFrom { get; set; }

        public long? TimeUntil { get; set; }

        public string CallbackUrl { get; set; }

        /* Contains TimeFeatureID (Special Feature in SuperTicker Allowing You to Order By Time) and all additonal needed Features by SuperTIcker*/
        public HashSet<string> AdditonalFeatureIds { get; set; }

        /// <summary>
        /// TimeFrom, TimeUntil and CallbackUrl must all be set. AdditonalFeatureIds may be null.
        /// </summary>
        public bool CheckTripInfo()
        {
            return TimeFrom.HasValue && TimeUntil.HasValue && CallbackUrl != null;
        }
    }
}
