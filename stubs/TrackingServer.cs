// Stand-in for the tracking service behind ServiceUrl: keeps the posts, answers with its own parameters.
using System.Net;
using System.Text;

namespace Stubs
{
    public sealed class TrackingServer : IDisposable
    {
        readonly HttpListener listener = new();

        public TrackingServer(int port)
        {
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(Serve);
        }

        public List<string> Posts { get; } = new();
        public int PointInterval { get; set; } = 1;
        public int PointDistance { get; set; } = 1;

        void Serve()
        {
            while (listener.IsListening)
            {
                var context = listener.GetContext();
                lock (Posts)
                {
                    Posts.Add(new StreamReader(context.Request.InputStream).ReadToEnd());
                }
                // Every request, whatever its method, path or body, gets the current parameters
                // back.
                context.Response.Close(Encoding.UTF8.GetBytes($"{{\"PointInterval\":{PointInterval},\"PointDistance\":{PointDistance}}}"), false);
            }
        }

        public void Dispose() => listener.Close();
    }
}
