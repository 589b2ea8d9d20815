/*
 * Base activity that creates the app object at launch, forwards permission and activity results to
 * a LocationUtility, and controls a tracker service through intents. One-shot positions come from
 * that LocationUtility. StartLocationTracking packs the settings into intent extras, then starts
 * and binds the service. The binding hands back a binder, which is wrapped in a Messenger.
 * GetLocationTrackerStateAsJson sends a request over that Messenger and matches the reply by a
 * request id.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Quasatix.Xamatron.LocationTracking;

namespace Quasatix.Xamatron.Droid
{
    public abstract class XamatronMainActivity : Activity, IServiceConnection
    {
        /// <summary>
        /// Created in OnCreate, so the permission, result and position members below assume
        /// OnCreate has already run.
        /// </summary>
        LocationUtility locationUtility;
        /// <summary>
        /// Null until the bound service connects, and GetLocationTrackerStateAsJson answers null
        /// until then.
        /// </summary>
        Messenger trackerMessenger;

        public XamatronApplication XamatronApplication { get; private set; }

        protected abstract XamatronApplication CreateApplication();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Each subclass supplies its own application object, and it is rebuilt on every
            // OnCreate.
            XamatronApplication = CreateApplication();
            locationUtility = new LocationUtility(this);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Results for any other request code are ignored here.
            if (requestCode == 2)
            {
                // All is true for an empty array, so an empty grantResults reports the permissions
                // as granted.
                locationUtility.SetPermissionRequestStatus(grantResults.All(result => result == Permission.Granted));
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == 1)
            {
                locationUtility.SetLocationSettingsResolutionStatus(resultCode);
            }
        }

        public Task<XPosition> GetCurrentPosition(XPositionOptions options) => locationUtility.GetCurrentPosition(options);

        public void StartLocationTracking(LocationTrackerSettings settings)
        {
            var intent = TrackerIntent()
                .PutExtra(Constants.LOCATIONTRACKING_EXTRAS_SERVICEURL, settings.ServiceUrl)
                .PutExtra(Constants.LOCATIONTRACKING_EXTRAS_SESSIONID, settings.TrackingSessionIdentifier)
                .PutExtra(Constants.LOCATIONTRACKING_EXTRAS_ENABLEHIGHACCURACY, settings.EnableHighAccuracy)
                .PutExtra(Constants.LOCATIONTRACKING_EXTRAS_MAXIMUMAGE, settings.MaximumAge)
                .PutExtra(Constants.LOCATIONTRACKING_EXTRAS_POINTDISTANCE, settings.PointDistance)
                .PutExtra(Constants.LOCATIONTRACKING_EXTRAS_POINTINTERVAL, settings.PointInterval)
                .PutExtra(Constants.LOCATIONTRACKING_EXTRAS_SENDINTERVAL, settings.SendInterval)
                .PutExtra(Constants.LOCATIONTRACKING_EXTRAS_MESSAGE, settings.Message);

            // The service is started before it is bound, so under Android rules it keeps running
            // after unbinding until StopService.
            StartService(intent);
            // AutoCreate creates the service if it is not running, and the connection arrives in
            // OnServiceConnected.
            BindService(intent, this, Bind.AutoCreate);
        }

        public void StopLocationTracking()
        {
            // Unbinds first, then stops the started service with an intent for the same class.
            UnbindService(this);
            StopService(TrackerIntent());
        }

        public Task<string> GetLocationTrackerStateAsJson()
        {
            if (trackerMessenger == null)
            {
                return Task.FromResult<string>(null);
            }
            // A fresh id ties the reply to this request. The handler drops replies with another id
            // or another What, so two concurrent requests cannot take each other's answer.
            var requestId = Guid.NewGuid().ToString();
            var source = new TaskCompletionSource<string>();

            var message = Message.Obtain(null, Constants.GET_LOCATIONTRACKER_STATE_REQUEST);
            message.Data.PutString("requestId", requestId);
            message.ReplyTo = new Messenger(new Handler(reply =>
            {
                if (reply.What == Constants.GET_LOCATIONTRACKER_STATE_RESPONSE && reply.Data.GetString("requestId") == requestId)
                {
                    // TrySetResult lets a repeated matching reply pass without throwing.
                    source.TrySetResult(reply.Data.GetString("json_data"));
                }
            }));
            trackerMessenger.Send(message);

            // Completes only when a matching reply arrives, and nothing here sets a timeout.
            return source.Task;
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            // Wraps the service's binder so messages can be sent to it.
            trackerMessenger = new Messenger(service);
        }

        Intent TrackerIntent() => new Intent(this, typeof(LocationTracker.LocationTracker));
    }
}
