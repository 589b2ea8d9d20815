using Android;
using Quasatix.Xamatron;
using Quasatix.Xamatron.LocationTracking;
using StalafitApp.Droid;
using Stubs;
using Xunit;

public class StalafitTests
{
    [Fact]
    public void LaunchCreatesStalafitApp() =>
        Assert.IsType<StalafitApp.Droid.StalafitApp>(Device.Launch<MainActivity>().XamatronApplication);

    /// <summary>
    /// Location starts off, so each request goes through the settings resolution path. The fix
    /// comes right after the request, and the wait is capped at five seconds.
    /// </summary>
    static Task<XPosition> Position(bool allowsPermissions, bool turnsOnLocation, MainActivity activity = null)
    {
        Device.GrantedPermissions.Clear();
        (Device.UserAllowsPermissions, Device.LocationEnabled, Device.UserTurnsOnLocation) = (allowsPermissions, false, turnsOnLocation);
        var position = (activity ?? Device.Launch<MainActivity>()).GetCurrentPosition(new XPositionOptions());
        Device.Fix(60.17, 24.94);
        return position.WaitAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task CurrentPositionIsTheFix()
    {
        var position = await Position(true, true);
        Assert.Equal((60.17, 24.94), (position.Latitude, position.Longitude));
        // The timestamp must lie within a second of now, in Unix milliseconds.
        Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - position.Timestamp, 0, 1000);
    }

    [Theory]
    [InlineData(false, true, "PERMISSION_DENIED")]
    [InlineData(true, false, "NOT_ENABLED")]
    public async Task RefusedDialogFailsAndAsksAgain(bool allowsPermissions, bool turnsOnLocation, string code)
    {
        var activity = Device.Launch<MainActivity>();
        // A refusal fails with the given code. The second request on the same activity then
        // succeeds, so the refusal does not stick.
        Assert.Equal(code, (await Assert.ThrowsAsync<XException>(() => Position(allowsPermissions, turnsOnLocation, activity))).Code);
        await Position(true, true, activity);
    }

    static MainActivity Track(int port)
    {
        var activity = Device.Launch<MainActivity>();
        activity.StartLocationTracking(new LocationTrackerSettings
        {
            ServiceUrl = $"http://127.0.0.1:{port}/", TrackingSessionIdentifier = "S1", PointInterval = 1, PointDistance = 1, SendInterval = 1
        });
        Device.Fix(60.17, 24.94);
        return activity;
    }

    static Task<string> State(MainActivity activity) => activity.GetLocationTrackerStateAsJson().WaitAsync(TimeSpan.FromSeconds(5));

    [Fact]
    public async Task TrackedPointsReachTheServer()
    {
        // No service has been bound yet, so the state is null.
        Assert.Null(await State(Device.Launch<MainActivity>()));
        using var server = new TrackingServer(5091);
        var activity = Track(5091);
        Assert.NotNull(Device.Notification);
        Device.Fix(60.18, 24.95);
        // Both fixes arrive before the first one-second send, so a single post carries them.
        Assert.True(SpinWait.SpinUntil(() => server.Posts.Count == 1, 5000));
        Assert.Matches("\"TrackingSessionIdentifier\":\"S1\".*60.17.*60.18", server.Posts[0]);
        Assert.Matches("\"PointCount\":2.*\"Latitude\":60.18", await State(activity));
        // Disabling the provider on the first GPS listener should turn the state to ERROR with a
        // message.
        Device.GpsListeners[0].OnProviderDisabled(Android.Locations.LocationManager.GpsProvider);
        Assert.Contains("\"GpsStatus\":\"ERROR\",\"GpsError\":\"Location provider disabled.\"", await State(activity));
        activity.StopLocationTracking();
        Assert.Empty(Device.GpsListeners);
        // Stopping removes both the GPS listener and the running service.
        Assert.Empty(Device.Services);
    }

    [Fact]
    public void FailedPostKeepsItsPointsAndNewParametersRestartUpdates()
    {
        var activity = Track(5093);
        // No server is listening yet, so the first send fails and point 60.17 stays queued.
        Thread.Sleep(1500);
        using var server = new TrackingServer(5093) { PointInterval = 5, PointDistance = 10 };
        Device.Fix(60.18, 24.95);
        // MinTime 5000 is the new 5-second interval in milliseconds, and MinDistance is 10, which
        // shows that updates were requested again with the server's values.
        Assert.True(SpinWait.SpinUntil(() => Device.MinTime == 5000 && Device.MinDistance == 10, 5000));
        Assert.Matches("60.17.*60.18", server.Posts.Single());
        activity.StopLocationTracking();
    }
}
