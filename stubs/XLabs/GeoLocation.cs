// Stand-in for the XLabs geolocation services, not served by any registry here: only the members this project calls. The platform registers the IGeolocator.
using System;
using System.Threading.Tasks;

namespace XLabs.Platform.Services.GeoLocation
{
    public interface IGeolocator
    {
        event EventHandler<PositionEventArgs> PositionChanged;

        bool IsGeolocationEnabled { get; }

        bool IsListening { get; }

        bool SupportsHeading { get; }

        Task<Position> GetPositionAsync(int timeout, bool includeHeading = false);

        void StartListening(uint minTime, double minDistance, bool includeHeading = false);

        void StopListening();
    }

    /// <summary>
    /// Degrees for Latitude, Longitude and Heading; metres for Accuracy, Altitude and AltitudeAccuracy; m/s for Speed. A null means not measured.
    /// </summary>
    public class Position
    {
        public Position()
        {
        }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Accuracy { get; set; }

        public double? Altitude { get; set; }

        public double? AltitudeAccuracy { get; set; }

        public double? Heading { get; set; }

        public double? Speed { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    /// <summary>
    /// Great-circle (haversine) distances in metres on a sphere of the mean Earth radius.
    /// </summary>
    public static class GeoCalculator
    {
        private const double EarthRadiusMeters = 6371008.8;

        public static double GetDistance(Xamarin.Forms.Maps.Position from, Xamarin.Forms.Maps.Position to)
        {
            return Haversine(from.Latitude, from.Longitude, to.Latitude, to.Longitude);
        }

        public static double DistanceFrom(this Position from, Position to)
        {
            return Haversine(from.Latitude, from.Longitude, to.Latitude, to.Longitude);
        }

        private static double Haversine(double lat1, double lon1, double lat2, double lon2)
        {
            double rad = Math.PI / 180;
            double dLat = (lat2 - lat1) * rad / 2;
            double dLon = (lon2 - lon1) * rad / 2;
            double a = Math.Sin(dLat) * Math.Sin(dLat) + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Sin(dLon) * Math.Sin(dLon);
            return 2 * EarthRadiusMeters * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
    }
}
