// Stand-in for Google Play services' location API: the members that the project calls; the device is in Device.cs.
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Common.Apis;

namespace Android.Gms.Common
{
    public class ConnectionResult
    {
        public string ErrorMessage { get; }
    }
}

namespace Android.Gms.Common.Apis
{
    public class Api { }

    public class GoogleApiClient
    {
        Action connected;
        /// <summary>
        /// Always calls the connected callback at once; this stub never reports a failure.
        /// </summary>
        public void Connect() => connected();

        public class Builder
        {
            readonly GoogleApiClient client = new();
            public Builder(Context context) { }

            public Builder AddConnectionCallbacks(Action connected)
            {
                client.connected = connected;
                return this;
            }

            public Builder AddOnConnectionFailedListener(Action<ConnectionResult> failed) => this;
            public Builder AddApi(Api api) => this;
            public GoogleApiClient Build() => client;
        }
    }

    public class Statuses
    {
        public int StatusCode;

        /// <summary>
        /// Shows no dialog: the outcome comes from Device.UserTurnsOnLocation, and OnActivityResult
        /// runs synchronously.
        /// </summary>
        public void StartResolutionForResult(Activity activity, int requestCode)
        {
            Device.LocationEnabled = Device.UserTurnsOnLocation;
            activity.OnActivityResult(requestCode, Device.LocationEnabled ? Result.Ok : Result.Canceled, null);
        }
    }
}

namespace Android.Gms.Location
{
    public interface ILocationListener
    {
        void OnLocationChanged(Android.Locations.Location location);
    }

    public static class LocationSettingsStatusCodes
    {
        public const int Success = 0, ResolutionRequired = 6;
    }

    public class LocationRequest
    {
        public const int PriorityHighAccuracy = 100, PriorityBalancedPowerAccuracy = 102;
        public static LocationRequest Create() => new();
        /// <summary>
        /// These setters ignore their values in this stub.
        /// </summary>
        public LocationRequest SetPriority(int priority) => this;
        public LocationRequest SetInterval(long millis) => this;
        public LocationRequest SetFastestInterval(long millis) => this;
    }

    public class LocationSettingsRequest
    {
        public class Builder
        {
            public Builder AddLocationRequest(LocationRequest request) => this;
            public Builder SetAlwaysShow(bool show) => this;
            public LocationSettingsRequest Build() => new();
        }
    }

    public class LocationSettingsResult
    {
        public Statuses Status;
    }

    public class LocationServices
    {
        public static readonly Api API = new();
        public static readonly LocationServices SettingsApi = new(), FusedLocationApi = new();

        public Task<LocationSettingsResult> CheckLocationSettingsAsync(GoogleApiClient client, LocationSettingsRequest request)
        {
            var code = Device.LocationEnabled ? LocationSettingsStatusCodes.Success : LocationSettingsStatusCodes.ResolutionRequired;
            return Task.FromResult(new LocationSettingsResult { Status = new Statuses { StatusCode = code } });
        }

        public Task RequestLocationUpdatesAsync(GoogleApiClient client, LocationRequest request, ILocationListener listener)
        {
            Device.FusedListeners.Add(listener);
            return Task.CompletedTask;
        }

        public void RemoveLocationUpdates(GoogleApiClient client, ILocationListener listener) => Device.FusedListeners.Remove(listener);
    }
}
