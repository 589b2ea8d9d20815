// Stand-in for Android and its support library: the members that the project calls; the device is in Device.cs.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() { }
    }

    public class String : Object
    {
        public String(string value) { }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static void Info(string tag, string message) => Console.WriteLine($"I/{tag}: {message}");
        public static void Error(string tag, Exception exception, string message) => Console.WriteLine($"E/{tag}: {message}: {exception}");
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a) { }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted, Denied }
    public enum ScreenOrientation { Portrait }
}

namespace Android.Content
{
    public enum ActivityFlags { ClearTop, SingleTop }
    public enum Bind { AutoCreate }
    public class ComponentName { }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, IBinder service);
    }

    public class Context
    {
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public Context ApplicationContext => this;
        /// <summary>
        /// Any name other than the location service gives a NotificationManager here, where Android
        /// returns null for an unknown name.
        /// </summary>
        public object GetSystemService(string name) => name == LocationService ? new LocationManager() : new NotificationManager();
        /// <summary>
        /// Creates the service if needed and calls OnStartCommand at once on the caller's thread,
        /// unlike Android, which delivers it later on the main thread.
        /// </summary>
        public void StartService(Intent service) => Device.Service(service).OnStartCommand(service, 0, 0);

        public void StopService(Intent service)
        {
            if (Device.Services.Remove(service.Component, out var running)) running.OnDestroy();
        }

        /// <summary>
        /// Connects at once on the caller's thread, while Android calls OnServiceConnected later
        /// and asynchronously.
        /// </summary>
        public void BindService(Intent service, IServiceConnection connection, Bind flags) =>
            connection.OnServiceConnected(new ComponentName(), Device.Service(service).OnBind(service));

        /// <summary>
        /// Does nothing here, unlike Android, which drops the connection.
        /// </summary>
        public void UnbindService(IServiceConnection connection) { }
    }

    public class Intent : Dictionary<string, object>
    {
        public Intent(Context context, Type type) => Component = type;
        public Type Component { get; }

        public Intent PutExtra(string name, object value)
        {
            this[name] = value;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags) => this;
        public string GetStringExtra(string name) => (string)this.GetValueOrDefault(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => (bool)this.GetValueOrDefault(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => (int)this.GetValueOrDefault(name, defaultValue);
    }
}

namespace Android.OS
{
    public interface IBinder { }
    public enum BuildVersionCodes { O = 26 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports O here, unlike Android, which reports the device's level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.O;
        }
    }

    public class RemoteException : Exception { }

    public class Bundle : Dictionary<string, string>
    {
        public void PutString(string key, string value) => this[key] = value;
        public string GetString(string key) => this.GetValueOrDefault(key);
    }

    public class Message
    {
        public int What;
        public Bundle Data = new();
        public Messenger ReplyTo;
        /// <summary>
        /// Ignores the handler argument, which Android stores as the message's target.
        /// </summary>
        public static Message Obtain(Handler handler, int what) => new() { What = what };
    }

    public class Handler
    {
        readonly Action<Message> handler;
        public Handler(Action<Message> handler = null) => this.handler = handler;
        public virtual void HandleMessage(Message msg) => handler(msg);
    }

    // Its own binder; a message is handled at once.
    public class Messenger : Java.Lang.Object, IBinder
    {
        readonly Handler handler;
        public Messenger(Handler handler) => this.handler = handler;
        /// <summary>
        /// Android builds a proxy for any binder, but this one must be a Messenger or the cast
        /// throws.
        /// </summary>
        public Messenger(IBinder binder) : this(((Messenger)binder).handler) { }
        public IBinder Binder => this;
        public void Send(Message message) => handler.HandleMessage(message);
    }
}

namespace Android.Locations
{
    public enum Availability { OutOfService, TemporarilyUnavailable, Available }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class Location
    {
        public long Time;
        public double Latitude, Longitude, Altitude;
        public float Bearing, Speed, Accuracy;
        public bool HasAltitude, HasBearing, HasSpeed;
    }

    public class LocationManager
    {
        public const string GpsProvider = "gps";

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (Device.GpsListeners)
            {
                Device.GpsListeners.Remove(listener);
                Device.GpsListeners.Add(listener);
                (Device.MinTime, Device.MinDistance) = (minTime, minDistance);
            }
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (Device.GpsListeners) Device.GpsListeners.Remove(listener);
        }
    }
}

namespace Android.App
{
    public enum Result { Canceled, Ok }
    public enum StartCommandResult { RedeliverIntent }
    public enum StartCommandFlags { }
    public enum PendingIntentFlags { UpdateCurrent }
    public enum NotificationImportance { Default }
    public enum NotificationFlags { NoClear }

    public class ActivityAttribute : Attribute
    {
        public string Label, Icon, Theme;
        public bool MainLauncher;
        public ScreenOrientation ScreenOrientation;
    }

    public class ServiceAttribute : Attribute { }

    public class Activity : Context
    {
        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
    }

    public abstract class Service : Context
    {
        public virtual void OnCreate() { }
        public abstract IBinder OnBind(Intent intent);
        public abstract StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId);
        public virtual void OnDestroy() { }
        public void StartForeground(int id, Notification notification) => Device.Notification = notification;
        public void StopForeground(bool removeNotification) => Device.Notification = null;
    }

    public class PendingIntent
    {
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new();
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, Java.Lang.String name, NotificationImportance importance) { }
    }

    public class NotificationManager
    {
        public void CreateNotificationChannel(NotificationChannel channel) { }
    }

    public class Notification
    {
        public NotificationFlags Flags;

        public class Builder
        {
            public Builder(Context context) { }
            public Builder SetContentTitle(string title) => this;
            public Builder SetContentText(string text) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;
            public Builder SetChannelId(string channelId) => this;
            public Notification Build() => new();
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) =>
            Device.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        /// <summary>
        /// No dialog is shown. Permissions are granted at once when Device.UserAllowsPermissions is
        /// set, and the callback runs synchronously, unlike Android, which calls back later.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            if (Device.UserAllowsPermissions)
            {
                Device.GrantedPermissions.UnionWith(permissions);
            }
            activity.OnRequestPermissionsResult(requestCode, permissions,
                permissions.Select(permission => Content.ContextCompat.CheckSelfPermission(activity, permission)).ToArray());
        }
    }
}
