/*
 * Holds one tracked fix; its Timestamp is converted to Unix milliseconds when the point is posted.
 */
namespace Quasatix.Xamatron.LocationTracking
{
    public class GeoPoint
    {
        public DateTime Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Bearing { get; set; }
        public double Speed { get; set; }
    }
}
