namespace NorsaLix.BaseKit.Utils.Tools
{
    public static class GeoTools
    {
        /// <summary>
        /// NaN fails both range tests, so it counts as invalid.
        /// </summary>
        public static bool IsValidLatitude(double latitude)
        {
            return latitude >= -90 && latitude <= 90;
        }

        public static bool IsValidLongitude(double longitude)
        {
            return longitude >= -180 && longitude <= 180;
        }
    }
}
