#:project ../002_StalafitAppAndroid/src/Projects/StalafitApp.Android/StalafitApp.Android.csproj
#:property PublishAot=false
using Android;
using Quasatix.Xamatron;
using Quasatix.Xamatron.LocationTracking;
using StalafitApp.Droid;

// Tokens are split on single spaces and parsed as doubles, and only the first two of each line are
// used. Empty input makes fixes[0] throw.
var fixes = Console.In.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => line.Split(' ').Select(double.Parse).ToArray()).ToArray();
using var server = new Stubs.TrackingServer(5088);

var activity = Device.Launch<MainActivity>();
// Prints the app's full type name, since neither application class overrides ToString.
Console.WriteLine($"Stalafit PRO runs with {activity.XamatronApplication}");

Device.UserAllowsPermissions = Device.LocationEnabled = true;
var position = activity.GetCurrentPosition(new XPositionOptions());
Device.Fix(fixes[0][0], fixes[0][1]);
var current = await position;
Console.WriteLine($"Position: {current.Latitude} {current.Longitude} at {current.Timestamp}");

activity.StartLocationTracking(new LocationTrackerSettings
{
    ServiceUrl = "http://127.0.0.1:5088/", TrackingSessionIdentifier = "run", PointInterval = 1, PointDistance = 1, SendInterval = 1
});
foreach (var fix in fixes)
{
    Device.Fix(fix[0], fix[1]);
}
// Two seconds leaves room for at least one 1-second send tick.
await Task.Delay(2000);
Console.WriteLine($"Tracker state: {await activity.GetLocationTrackerStateAsJson()}");
activity.StopLocationTracking();
// Stop's final post is not awaited, so it may be missing from this list.
Console.WriteLine($"Server received: {string.Join('\n', server.Posts)}");
