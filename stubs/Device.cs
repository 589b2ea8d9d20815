// Stand-in for the device and its user, behind the stand-ins for Android and Play services.
using Android.App;
using Android.Content;
using Android.Locations;

namespace Android
{
    public static class Device
    {
        public static readonly HashSet<string> GrantedPermissions = new();
        public static bool UserAllowsPermissions, LocationEnabled, UserTurnsOnLocation;

        public static readonly Dictionary<Type, Service> Services = new();
        public static Notification Notification;

        // Guarded by GpsListeners: the send timer's thread touches them too.
        public static readonly List<ILocationListener> GpsListeners = new();
        public static long MinTime;
        public static float MinDistance;
        public static readonly List<Gms.Location.ILocationListener> FusedListeners = new();

        /// <summary>
        /// Calls only OnCreate; the later lifecycle steps an Android activity goes through are not
        /// run.
        /// </summary>
        public static T Launch<T>() where T : Activity, new()
        {
            var activity = new T();
            activity.OnCreate(null);
            return activity;
        }

        /// <summary>
        /// Delivers the fix synchronously on the caller's thread.
        /// </summary>
        public static void Fix(double latitude, double longitude)
        {
            var location = new Location { Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), Latitude = latitude, Longitude = longitude };
            lock (GpsListeners)
            {
                GpsListeners.ToList().ForEach(listener => listener.OnLocationChanged(location));
            }
            FusedListeners.ToList().ForEach(listener => listener.OnLocationChanged(location));
        }

        internal static Service Service(Intent intent)
        {
            if (!Services.TryGetValue(intent.Component, out var service))
            {
                service = Services[intent.Component] = (Service)Activator.CreateInstance(intent.Component);
                service.OnCreate();
            }
            return service;
        }
    }
}
