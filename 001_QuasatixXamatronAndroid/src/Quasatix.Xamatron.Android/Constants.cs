/*
 * Message codes and intent extra keys shared between the tracking service and its callers; the
 * extra keys name the settings the service reads when it is started.
 */
namespace Quasatix.Xamatron.Droid
{
    public static class Constants
    {
        /// <summary>
        /// A message whose What equals this request code is answered with a message carrying the
        /// response code below.
        /// </summary>
        public const int GET_LOCATIONTRACKER_STATE_REQUEST = 9000;
        public const int GET_LOCATIONTRACKER_STATE_RESPONSE = 9001;

        public const int LOCATIONTRACKING_REQUEST_CODE = 9010;

        public const string LOCATIONTRACKING_EXTRAS_ENABLEHIGHACCURACY = "EnableHighAccuracy";
        public const string LOCATIONTRACKING_EXTRAS_MAXIMUMAGE = "MaximumAge";
        public const string LOCATIONTRACKING_EXTRAS_SERVICEURL = "ServiceUrl";
        public const string LOCATIONTRACKING_EXTRAS_TIMEOUT = "Timeout";
        public const string LOCATIONTRACKING_EXTRAS_SESSIONID = "SessionIdentifier";
        public const string LOCATIONTRACKING_EXTRAS_POINTDISTANCE = "PointDistance";
        public const string LOCATIONTRACKING_EXTRAS_POINTINTERVAL = "PointInterval";
        public const string LOCATIONTRACKING_EXTRAS_SENDINTERVAL = "SendInterval";
        public const string LOCATIONTRACKING_EXTRAS_MESSAGE = "Message";
    }
}
