/*
 * Runs as a foreground Android service that feeds GPS fixes into the SharedLocationManager
 * singleton. OnStartCommand shows a persistent notification, builds LocationTrackerSettings from
 * the start intent's extras, initializes and starts the shared manager, and registers this object
 * as the GPS listener. Each fix becomes a GeoPoint passed to AddPoint, while provider events set
 * the manager's GPS status. Bound clients reach the service through a Messenger whose
 * RequestHandler answers state queries, and OnDestroy undoes the start steps.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Util;
using Android.Support.V4.Content;
using Quasatix.Xamatron.LocationTracking;

namespace Quasatix.Xamatron.Droid.LocationTracker
{
    [Service]
    public class LocationTracker : Service, ILocationListener
    {
        const string LogTag = "LocationTracker";
        const string NOTIFICATION_CHANNELID = "QUASATIX_1337";

        LocationManager locationManager;
        /// <summary>
        /// Filled from the start intent in OnStartCommand; StartLocationUpdates reads its
        /// PointInterval and PointDistance each time it registers the listener.
        /// </summary>
        LocationTrackerSettings settings;

        /// <summary>
        /// Created in OnCreate, so it exists before OnBind hands out its binder; messages sent to
        /// that binder go to RequestHandler.
        /// </summary>
        Messenger messenger;

        public override void OnCreate()
        {
            base.OnCreate();

            messenger = new Messenger(new RequestHandler(this));
        }

        public override IBinder OnBind(Intent intent)
        {
            Log.Info(LogTag, "OnBind()");

            return messenger.Binder;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
            {
                Log.Info(LogTag, "OnStartCommand() : We don't have permissions in tracker service thread");
            }

            locationManager = (LocationManager)ApplicationContext.GetSystemService(Service.LocationService);

            // show persistent notification first

            ShowNotification();

            // Read tracking settings
            settings = new LocationTrackerSettings();

            // Missing string extras come back null, while the numeric and boolean ones fall back
            // to the defaults given, e.g. no PointInterval extra yields 1.
            settings.ServiceUrl = intent.GetStringExtra(Constants.LOCATIONTRACKING_EXTRAS_SERVICEURL);
            settings.TrackingSessionIdentifier = intent.GetStringExtra(Constants.LOCATIONTRACKING_EXTRAS_SESSIONID);
            settings.EnableHighAccuracy = intent.GetBooleanExtra(Constants.LOCATIONTRACKING_EXTRAS_ENABLEHIGHACCURACY, true);
            settings.MaximumAge = intent.GetIntExtra(Constants.LOCATIONTRACKING_EXTRAS_MAXIMUMAGE, 1000);
            settings.PointDistance = intent.GetIntExtra(Constants.LOCATIONTRACKING_EXTRAS_POINTDISTANCE, 1);
            settings.PointInterval = intent.GetIntExtra(Constants.LOCATIONTRACKING_EXTRAS_POINTINTERVAL, 1);
            settings.SendInterval = intent.GetIntExtra(Constants.LOCATIONTRACKING_EXTRAS_SENDINTERVAL, 1);
            settings.Message = intent.GetStringExtra(Constants.LOCATIONTRACKING_EXTRAS_MESSAGE);

            // Settings must be complete before Initialize and before StartLocationUpdates, which
            // reads the interval and distance from this object.
            SharedLocationManager.Instance.Initialize(settings);

            StartLocationUpdates();

            SharedLocationManager.Instance.Start();
            SharedLocationManager.Instance.TrackingParametersChanged += LocationManager_TrackingParametersChanged;

            Log.Info(LogTag, "OnStartCommand finished");

            // RedeliverIntent has Android restart the service with this same intent if its process
            // is killed, so the settings extras are read again.
            return StartCommandResult.RedeliverIntent;
        }

        void ShowNotification()
        {
            Intent resultIntent = new Intent(ApplicationContext, typeof(XamatronMainActivity));

            // The extra lets the activity tell it was opened from the notification; ClearTop with
            // SingleTop brings an existing instance forward instead of stacking another.
            resultIntent.PutExtra("FROM_NOTIFICATION", true);
            resultIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

            PendingIntent pendingIntent = PendingIntent.GetActivity(ApplicationContext, 0, resultIntent, PendingIntentFlags.UpdateCurrent);

            // Notification channels exist only from Android O (API 26); there, a notification
            // posted to an unregistered channel is not shown.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var notificationManager = (NotificationManager)ApplicationContext.GetSystemService(Context.NotificationService);
                notificationManager.CreateNotificationChannel(new NotificationChannel(NOTIFICATION_CHANNELID, new Java.Lang.String("Fit Together"), NotificationImportance.Default));
            }

            Notification notification = new Notification.Builder(this)
                .SetContentTitle("Fit Together harjoitus")
                .SetContentText("Tallennetaan harjoitusta")
                .SetContentIntent(pendingIntent).SetChannelId(NOTIFICATION_CHANNELID).Build();

            notification.Flags |= NotificationFlags.NoClear;

            // Puts the service in the foreground under id 1337; StopForeground(true) in OnDestroy
            // removes this notification.
            StartForeground(1337, notification);
        }

        void StartLocationUpdates()
        {
            Log.Info(LogTag, "StartLocationUpdates()");

            // The minimum time is in milliseconds, so PointInterval counts seconds: the defaults
            // give updates at least 1000 ms and 1 metre apart.
            locationManager.RequestLocationUpdates(LocationManager.GpsProvider, settings.PointInterval * 1000, settings.PointDistance, this);
        }

        void StopLocationUpdates()
        {
            locationManager.RemoveUpdates(this);
        }

        public override void OnDestroy()
        {
            Log.Info(LogTag, "OnDestroy");

            // Teardown mirrors OnStartCommand: the shared manager is stopped and the handler
            // detached before GPS updates are removed and the notification dropped.
            messenger.Dispose();

            // Stop the service
            SharedLocationManager.Instance.Stop();
            SharedLocationManager.Instance.TrackingParametersChanged -= LocationManager_TrackingParametersChanged;

            StopLocationUpdates();
            StopForeground(true);
            base.OnDestroy();
        }

        /// <summary>
        /// Removing and re-adding the listener makes the GPS request use the current PointInterval
        /// and PointDistance in settings.
        /// </summary>
        private void LocationManager_TrackingParametersChanged(object sender, EventArgs e)
        {
            Log.Info(LogTag, "TrackingParametersChanged");

            StopLocationUpdates();
            StartLocationUpdates();
        }

        #region ILocationListener

        public void OnLocationChanged(Location location)
        {
            DateTime locationTimestamp = DateTime.Now; // Let's use the device time instead of the GPS time

            // The log puts GPS time beside device time for comparison; only the device time goes
            // into the stored point.
            Log.Info(LogTag, string.Format(
                "OnLocationChanged - GPS/Network Time: {0}, DateTime.Now: {1}, DateTime.Now.ToLocalTime: {2}, Latitude: {3}, Longitude: {4}, Altitude: {5}, Bearing: {6}, Speed: {7}",
                location.Time, Utilities.ToUnixTimeMs(locationTimestamp), Utilities.ToUnixTimeMs(locationTimestamp.ToLocalTime()), location.Latitude, location.Longitude, location.Altitude, location.Bearing, location.Speed));
            SharedLocationManager.Instance.AddPoint(new GeoPoint()
            {
                Timestamp = locationTimestamp,
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                Altitude = location.Altitude,
                Bearing = location.Bearing,
                Speed = location.Speed
            });
        }

        /// <summary>
        /// Disabling the provider reports an error, while re-enabling it only resets the status to
        /// indeterminate rather than to a good state.
        /// </summary>
        public void OnProviderDisabled(string provider)
        {
            SharedLocationManager.Instance.SetGpsError("Location provider disabled.");
        }

        public void OnProviderEnabled(string provider)
        {
            SharedLocationManager.Instance.SetGpsIndeterminate();
        }

        /// <summary>
        /// Any status other than these two is an error reported with its enum name, e.g. "Provider
        /// status: OutOfService".
        /// </summary>
        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
            if (status == Availability.Available || status == Availability.TemporarilyUnavailable)
            {
                SharedLocationManager.Instance.SetGpsIndeterminate();
            }
            else
            {
                SharedLocationManager.Instance.SetGpsError("Provider status: " + status);
            }
        }

        /// <summary>
        /// Both state getters only forward to the shared manager; RequestHandler uses
        /// GetStateAsJson to answer Messenger queries.
        /// </summary>
        public XLocationTrackerState GetState(Message msg)
        {
            return SharedLocationManager.Instance.GetCurrentState();
        }

        public string GetStateAsJson(Message msg)
        {
            return SharedLocationManager.Instance.GetCurrentStateAsJson();
        }

        #endregion
    }
}
