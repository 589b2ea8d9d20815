/*
 * One position fix with Timestamp in Unix milliseconds. The nullable altitude, heading and speed
 * may be absent; accuracies always hold a value.
 */
namespace Quasatix.Xamatron
{
    public class XPosition
    {
        public long Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Accuracy { get; set; }
        public double? Altitude { get; set; }
        public double AltitudeAccuracy { get; set; }
        public double? Heading { get; set; }
        public double? Speed { get; set; }
    }
}
