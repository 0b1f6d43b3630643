/*
 * Map point of interest that extends MapPoint with a name, details, and icon and data URLs read
 * from JSON, plus a MarkerColor that only code sets, since OptIn skips it. Equals and GetHashCode
 * look at the same seven members, so instances work as keys in sets and dictionaries.
 */
using Newtonsoft.Json;

using XLabs.Platform.Services.GeoLocation;

using NorsaLix.BaseKit.Utils.Miscellaneous;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MapPOI : MapPoint
    {
        #region Public Properties

        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("details")]
        public string Details { get; set; }

        [JsonProperty("icon")]
        public string IconUrl { get; set; }

        [JsonProperty("data-url")]
        public string DataUrl { get; set; }

        public string MarkerColor { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies only Id, Latitude and Longitude, leaving every other member null; a null argument
        /// throws NullReferenceException.
        /// </summary>
        public static MapPOI FromMapPoint(MapPoint mapPoint)
        {
            return new MapPOI()
            {
                Id = mapPoint.Id,
                Latitude = mapPoint.Latitude,
                Longitude = mapPoint.Longitude
            };
        }

        /// <summary>
        /// Starts from a fixed seed and, for each member in the same order Equals uses, multiplies
        /// the running value by 16777619 and XORs in that member's hash, using 0 for a null string.
        /// Details is left out. Most of the expression runs in an unchecked context, so products
        /// that overflow wrap around instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            return unchecked((((((((((-2128831035) * 16777619 ^ (this.Id != null ? this.Id.GetHashCode() : 0)) * 16777619) ^ (this.Latitude != null ? this.Latitude.GetHashCode() : 0)) * 16777619) ^ (this.Longitude != null ? this.Longitude.GetHashCode() : 0))* 16777619) ^ (this.Name != null ? this.Name.GetHashCode() : 0)) * 16777619 ^ (this.IconUrl != null ? this.IconUrl.GetHashCode() : 0)) * 16777619 ^ (this.DataUrl != null ? this.DataUrl.GetHashCode() : 0)) * 16777619 ^ (this.MarkerColor != null ? this.MarkerColor.GetHashCode() : 0);
        }

        /// <summary>
        /// Accepts any MapPOI, MapEvent included, and returns false at the first member that
        /// differs. Details and MapEvent.Time are not compared, so two POIs that differ only in
        /// Details count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            MapPOI other = obj as MapPOI;
            if (other == null)
            {
                return false;
            }
            if (this.Id != other.Id)
            {
                return false;
            }
            if (this.Latitude != other.Latitude)
            {
                return false;
            }
            if (this.Longitude != other.Longitude)
            {
                return false;
            }
            if (this.Name != other.Name)
            {
                return false;
            }
            if (this.IconUrl != other.IconUrl)
            {
                return false;
            }
            if (this.DataUrl != other.DataUrl)
            {
                return false;
            }
            if (this.MarkerColor != other.MarkerColor)
            {
                return false;
            }
            return true;
        }

        #endregion
    }
}
