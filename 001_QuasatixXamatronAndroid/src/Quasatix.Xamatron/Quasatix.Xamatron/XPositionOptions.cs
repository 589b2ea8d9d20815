/*
 * Options for a single position request: an accuracy preference and a timeout.
 */
namespace Quasatix.Xamatron
{
    public class XPositionOptions
    {
        public bool EnableHighAccuracy { get; set; }
        public int Timeout { get; set; }
    }
}
