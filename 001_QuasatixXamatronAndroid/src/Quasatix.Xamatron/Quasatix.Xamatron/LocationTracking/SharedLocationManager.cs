/*
 * A process-wide singleton that buffers GPS points, keeps a live tracker state, and posts the
 * buffered points as JSON to ServiceUrl on a timer. Initialize must run before the other members,
 * since it creates the state and the buffer. Start captures a synchronization context and starts
 * the timer, and Stop cancels the timer and makes one last post. Send runs one post at a time and
 * removes only the points the server accepted. It adopts interval and distance values from the
 * response, raising TrackingParametersChanged on the captured context when they change.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace Quasatix.Xamatron.LocationTracking
{
    public class SharedLocationManager
    {
        /// <summary>
        /// One HttpClient is shared by every post.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        public static SharedLocationManager Instance { get; } = new SharedLocationManager();

        /// <summary>
        /// It has a single permit, so timer ticks and Stop's final send never post at the same
        /// time.
        /// </summary>
        readonly SemaphoreSlim sending = new SemaphoreSlim(1);
        LocationTrackerSettings settings;
        XLocationTrackerState state;
        List<GeoPoint> unsentPoints;
        SynchronizationContext startContext;
        Timer sendTimer;

        public event EventHandler TrackingParametersChanged;

        public void Initialize(LocationTrackerSettings settings)
        {
            this.settings = settings;
            state = new XLocationTrackerState { GpsStatus = "INDETERMINATE" };
            unsentPoints = new List<GeoPoint>();
        }

        public void Start()
        {
            // Without a current context, the plain SynchronizationContext runs posted callbacks on
            // the thread pool.
            startContext = SynchronizationContext.Current ?? new SynchronizationContext();
            state.IsTracking = true;
            // Seconds become milliseconds: SendInterval 1 gives a first send after 1000 ms and
            // then one every 1000 ms. With 0, the callback fires once at once and does not repeat.
            sendTimer = new Timer(_ => Send(), null, settings.SendInterval * 1000, settings.SendInterval * 1000);
        }

        public void Stop()
        {
            // Needs a prior Start, because sendTimer is null until then.
            sendTimer.Dispose();
            state.IsTracking = false;
            // A final flush of the remaining points. Send is async void, so Stop returns before
            // the post finishes.
            Send();
        }

        public void AddPoint(GeoPoint point)
        {
            // Locked because Send copies and trims this list on the timer's thread.
            lock (unsentPoints)
            {
                unsentPoints.Add(point);
            }
            // PointCount counts every added point, while SentPointCount counts only the points the
            // server accepted.
            state.PointCount++;
            state.LastPoint = point;
            SetGpsStatus("OK", null);
        }

        public void SetGpsError(string message) => SetGpsStatus("ERROR", message);

        public void SetGpsIndeterminate() => SetGpsStatus("INDETERMINATE", null);

        /// <summary>
        /// Sets both fields together, so "OK" and "INDETERMINATE" clear any earlier error message.
        /// </summary>
        void SetGpsStatus(string status, string error) => (state.GpsStatus, state.GpsError) = (status, error);

        /// <summary>
        /// Returns the live object, not a snapshot.
        /// </summary>
        public XLocationTrackerState GetCurrentState() => state;

        /// <summary>
        /// Default serializer options keep the property names as declared, for example
        /// "PointCount".
        /// </summary>
        public string GetCurrentStateAsJson() => JsonSerializer.Serialize(state);

        // A failed post keeps its points for the next one.
        async void Send()
        {
            await sending.WaitAsync();
            try
            {
                GeoPoint[] points;
                lock (unsentPoints)
                {
                    // Takes a snapshot so the lock is not held across the network call.
                    points = unsentPoints.ToArray();
                }
                if (points.Length > 0)
                {
                    var response = await client.PostAsJsonAsync(settings.ServiceUrl, new
                    {
                        settings.TrackingSessionIdentifier,
                        settings.Message,
                        Points = points.Select(point => new { Timestamp = Utilities.ToUnixTimeMs(point.Timestamp),
                            point.Latitude, point.Longitude, point.Altitude, point.Bearing, point.Speed })
                    }, JsonSerializerOptions.Default);
                    // A non-success status throws into the catch before anything is removed, so
                    // the points go out again on the next send.
                    response.EnsureSuccessStatusCode();
                    lock (unsentPoints)
                    {
                        // Removes only the snapshot's prefix. For example, if 3 points were posted
                        // and 2 arrived during the post, the 2 newer ones stay queued.
                        unsentPoints.RemoveRange(0, points.Length);
                    }
                    // Counted only after a successful status. A failure to read the body after
                    // this point leaves these points removed and counted.
                    state.SentPointCount += points.Length;

                    var parameters = await response.Content.ReadFromJsonAsync<LocationTrackerSettings>();
                    // Only these two fields of the response are compared; the rest of the response
                    // is ignored.
                    if (parameters.PointInterval != settings.PointInterval || parameters.PointDistance != settings.PointDistance)
                    {
                        (settings.PointInterval, settings.PointDistance) = (parameters.PointInterval, parameters.PointDistance);
                        // Posted to the context captured by Start, so handlers do not run on the
                        // timer thread.
                        startContext.Post(_ => TrackingParametersChanged?.Invoke(this, EventArgs.Empty), null);
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached after any failure too, since the catch swallows every exception.
            sending.Release();
        }
    }
}
