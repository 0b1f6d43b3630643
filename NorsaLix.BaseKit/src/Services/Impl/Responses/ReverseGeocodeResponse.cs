/*
 * Reads a reverse geocoding reply and turns its first location into one short address line.
 * Results hold locations, each with a street, numbered area levels and a postal code; GetAddress
 * uses only the street and city.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class ReverseGeocodeResponse
    {
        [JsonProperty("results")]
        public Result[] Results { get; set; }

        /// <summary>
        /// Returns "" without the label when there is no result or location. Example: label "At ",
        /// street "Main St", city "Springfield" gives "At Main St, Springfield"; with no city it
        /// gives "At Main St, " with the trailing separator. A null Results[0] throws
        /// NullReferenceException.
        /// </summary>
        public string GetAddress(String label)
        {
            StringBuilder addressStringBuilder = new StringBuilder("");

            // Each check guards the next index, so empty or missing arrays fall through to the
            // empty result.
            if (Results != null && Results.Length > 0 && Results[0].Locations != null && Results[0].Locations.Length > 0)
            {
                Result.Location locationsEntity = Results[0].Locations[0];
                addressStringBuilder.Append(label);

                if (!string.IsNullOrEmpty(locationsEntity.Street))
                {
                    addressStringBuilder.Append(locationsEntity.Street).Append(", ");
                }
                if (!string.IsNullOrEmpty(locationsEntity.City))
                {
                    addressStringBuilder.Append(locationsEntity.City);
                }                                               
            }

            return addressStringBuilder.ToString();
        }

        public class Result
        {
            [JsonProperty("locations")]
            public Location[] Locations { get; set; }

            public class Location
            {
                [JsonProperty("street")]
                public string Street { get; set; }

                [JsonProperty("adminArea6")]
                public string Neighborhood { get; set; }

                [JsonProperty("adminArea5")]
                public string City { get; set; }

                [JsonProperty("adminArea4")]
                public string County { get; set; }

                [JsonProperty("adminArea3")]
                public string State { get; set; }

                [JsonProperty("adminArea1")]
                public string CountryCode { get; set; }

                [JsonProperty("postalCode")]
                public string PostalCode { get; set; }
            }
        }
    }
}
