/*
 * Readonly map and location-listener defaults: search radius, listener thresholds, starting point,
 * timeout, and accuracy retry limits.
 */
namespace NorsaLix.BaseKit
{
	public static class MapDefaults
	{
		public static readonly double RadiusMeters = 10000;

		public static readonly uint ListenerMinTimeMillis = 1000;
		public static readonly double ListenerMinDistanceMeters = 20;
		/// <summary>
		/// double.MaxValue, the largest double, so no finite distance exceeds it.
		/// </summary>
		public static readonly double InitialRadiusNoPosition = double.MaxValue;
		public static readonly double InitialLatitude = 47;
		public static readonly double InitialLongitude = 15;

		public static readonly int UserPositionTimeout = 10;

		public static readonly double MinimumAccuracyMeters = 50;
		public static readonly int MaximumRetriesForBetterAccuracy = 10;

		public static readonly double RetryForBetterAccuracyDelaySeconds = 2d;
	}
}
