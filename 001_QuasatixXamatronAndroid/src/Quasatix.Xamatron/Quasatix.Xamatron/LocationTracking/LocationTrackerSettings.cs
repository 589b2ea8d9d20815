/*
 * Tracking settings that are passed to the service as intent extras. SendInterval is in seconds,
 * and the server's response may overwrite PointInterval and PointDistance.
 */
namespace Quasatix.Xamatron.LocationTracking
{
    public class LocationTrackerSettings
    {
        public string ServiceUrl { get; set; }
        public string TrackingSessionIdentifier { get; set; }
        public bool EnableHighAccuracy { get; set; }
        public int MaximumAge { get; set; }
        public int PointDistance { get; set; }
        public int PointInterval { get; set; }
        public int SendInterval { get; set; }
        public string Message { get; set; }
    }
}
