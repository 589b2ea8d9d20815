/*
 * Gets one device position through Google Play services, asking for location permission and
 * location settings when needed. A GoogleApiClient is built and connected once, and every later
 * call shares that connect task. Permission and settings answers arrive from outside: the activity
 * must hand them to SetPermissionRequestStatus and SetLocationSettingsResolutionStatus. Each
 * caller adds its own completion source to a shared set and starts fused updates. The first
 * OnLocationChanged fix resolves every waiting caller, empties the set and stops the updates.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Gms.Common.Apis;
using Android.Gms.Common;
using Android.Gms.Location;
using Android.OS;

namespace Quasatix.Xamatron.Droid
{
    class LocationUtility : Java.Lang.Object, Android.Gms.Location.ILocationListener
    {
        Activity activity;
        LocationManager locationManager;
        GoogleApiClient GoogleApiClient;
        /// <summary>
        /// Once set, every call shares this task and so shares one client and one connection
        /// attempt.
        /// </summary>
        Task<GoogleApiClient> _GetGoogleApiClientTask;
        /// <summary>
        /// Sources of callers waiting for a fix; every access is inside lock(this).
        /// </summary>
        HashSet<TaskCompletionSource<XPosition>> awaiting = new HashSet<TaskCompletionSource<XPosition>>();

        /// <summary>
        /// Replaced before each permission prompt, so an earlier answer is not reused.
        /// </summary>
        TaskCompletionSource<bool> PermissionRequestSource = new TaskCompletionSource<bool>();
        TaskCompletionSource<Result> LocationSettingsResolutionSource = new TaskCompletionSource<Result>();

        public LocationUtility(Activity activity) {
            this.activity = activity;
            locationManager = (LocationManager)activity.GetSystemService(Context.LocationService);
        }

        public void SetPermissionRequestStatus(bool granted) {
            PermissionRequestSource.TrySetResult(granted);
        }

        public void SetLocationSettingsResolutionStatus(Result resultCode) {
            LocationSettingsResolutionSource.TrySetResult(resultCode);
        }

        Task<GoogleApiClient> GetGoogleApiClient() {
            if (_GetGoogleApiClientTask != null) {
                return _GetGoogleApiClientTask;
            }
            TaskCompletionSource<GoogleApiClient> source = new TaskCompletionSource<GoogleApiClient>();
            // The callbacks complete the shared source: a connection yields the client, a failure
            // faults it with an XException.
            GoogleApiClient = new GoogleApiClient.Builder(activity)
                .AddConnectionCallbacks(() => { source.SetResult(GoogleApiClient); })
                .AddOnConnectionFailedListener((res) => { source.SetException(new XException("ERROR", "GoogleApiClient connection failed: " + res.ErrorMessage)); })
                .AddApi(LocationServices.API)
                .Build();
            GoogleApiClient.Connect();
            return _GetGoogleApiClientTask = source.Task;
        }

        public async Task<XPosition> GetCurrentPosition(XPositionOptions options) {
            var googleApiClient = await GetGoogleApiClient();

            // check permissions
            if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted ||
                Android.Support.V4.Content.ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.AccessCoarseLocation) != Android.Content.PM.Permission.Granted) {
                // A fresh source is made before the request, so the await below waits for this
                // prompt's answer.
                PermissionRequestSource = new TaskCompletionSource<bool>();
                Android.Support.V4.App.ActivityCompat.RequestPermissions(activity, new string[] { Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.AccessCoarseLocation }, 2);
                var granted = await PermissionRequestSource.Task;
                if (!granted) {
                    throw new XException("PERMISSION_DENIED", "Location permissions not granted.");
                }
            }

            var request = LocationRequest
                .Create()
                .SetPriority(options.EnableHighAccuracy ? LocationRequest.PriorityHighAccuracy : LocationRequest.PriorityBalancedPowerAccuracy)
                .SetInterval(1000)
                .SetFastestInterval(1000);

            var builder = new LocationSettingsRequest.Builder()
                .AddLocationRequest(request)
                .SetAlwaysShow(false);
            var result = await LocationServices.SettingsApi.CheckLocationSettingsAsync(googleApiClient, builder.Build());
            var status = result.Status;
            // The system dialog is shown, and its Result arrives through
            // SetLocationSettingsResolutionStatus; anything but Ok fails.
            if(status.StatusCode == LocationSettingsStatusCodes.ResolutionRequired) {
                LocationSettingsResolutionSource = new TaskCompletionSource<Result>();
                status.StartResolutionForResult(activity, 1);
                var resultCode = await LocationSettingsResolutionSource.Task;
                if (resultCode != Result.Ok) {
                    throw new XException("NOT_ENABLED", "Location services not enabled.");
                }
            }
            else if(status.StatusCode != LocationSettingsStatusCodes.Success) {
                throw new XException("NOT_ENABLED", "Location services not enabled.");
            }

            var source = new TaskCompletionSource<XPosition>();

            lock (this) {
                this.awaiting.Add(source);
                var timeout = new CancellationTokenSource();
                // A Timeout of 0 or less never cancels, so the caller waits until a fix arrives.
                if (options.Timeout > 0) {
                    timeout.CancelAfter(options.Timeout);
                }
                // On timeout the task is cancelled, but its source stays in awaiting until the
                // next fix, where TrySetResult on it does nothing.
                timeout.Token.Register(() => source.TrySetCanceled());
                // Not awaited; fixes reach this object through OnLocationChanged.
                LocationServices.FusedLocationApi.RequestLocationUpdatesAsync(googleApiClient, request, this);
            }

            return await source.Task;
        }

        /// <summary>
        /// Optional fields become null when the fix lacks altitude, bearing or speed.
        /// </summary>
        public void OnLocationChanged(Android.Locations.Location loc) {
            var position = new XPosition() {
                Timestamp = loc.Time,
                Latitude = loc.Latitude,
                Longitude = loc.Longitude,
                Accuracy = loc.Accuracy,
                Altitude = loc.HasAltitude ? loc.Altitude : null,
                AltitudeAccuracy = loc.Accuracy,
                Heading = loc.HasBearing ? loc.Bearing : null,
                Speed = loc.HasSpeed ? loc.Speed : null
            };
            lock (this) {
                // One fix answers every caller waiting now; later calls start updates again.
                foreach (var el in awaiting) {
                    el.TrySetResult(position);
                }
                this.awaiting.Clear();
                Android.Gms.Location.LocationServices.FusedLocationApi.RemoveLocationUpdates(GoogleApiClient, this);
            }
        }
    }
}
