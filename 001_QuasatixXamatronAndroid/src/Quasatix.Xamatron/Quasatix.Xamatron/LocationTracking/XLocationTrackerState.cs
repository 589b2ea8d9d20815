/*
 * The live tracker status that is served as JSON. SharedLocationManager sets GpsStatus to
 * INDETERMINATE, OK or ERROR, and GpsError only with ERROR.
 */
namespace Quasatix.Xamatron.LocationTracking
{
    public class XLocationTrackerState
    {
        public bool IsTracking { get; set; }
        public string GpsStatus { get; set; }
        public string GpsError { get; set; }
        public int PointCount { get; set; }
        public int SentPointCount { get; set; }
        public GeoPoint LastPoint { get; set; }
    }
}
