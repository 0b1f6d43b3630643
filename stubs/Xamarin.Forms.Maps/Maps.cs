// Stand-in for Xamarin.Forms.Maps, not served by any registry here: only the members this project calls. A platform renderer would draw VisibleRegion.
using System;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90), 90);
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        private Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters)
        {
            return new Distance(meters);
        }
    }

    /// <summary>
    /// A region: its center and its height and width in degrees.
    /// </summary>
    public class MapSpan
    {
        private const double MetersPerDegreeLatitude = 111320;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        /// <summary>
        /// The span reaches radius metres from the center in each direction: 1000 m at the equator give about 0.018 degrees each way.
        /// </summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latitudeDegrees = Math.Min(2 * radius.Meters / MetersPerDegreeLatitude, 180);
            double cos = Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-6);
            return new MapSpan(center, latitudeDegrees, Math.Min(latitudeDegrees / cos, 360));
        }
    }

    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public Map()
        {
        }

        public Map(MapSpan region)
        {
            MoveToRegion(region);
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }
}
