/*
 * Converts DateTime values to Unix epoch milliseconds.
 */
namespace Quasatix.Xamatron.LocationTracking
{
    public static class Utilities
    {
        /// <summary>
        /// A Utc time keeps offset zero, while Local and Unspecified times take the local offset.
        /// </summary>
        public static long ToUnixTimeMs(DateTime time) => new DateTimeOffset(time).ToUnixTimeMilliseconds();
    }
}
