// Stand-in for the market-data HTTP service behind VelvatroClient, which can't be reached from
// here. It is not the service: it serves one licence on loopback and answers every GET with what
// the request asked for, {"segments": [path segments before the licence], "query": {...}}, or
// 401 when the last path segment is another licence.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace VelvatroStub
{
    public sealed class StubServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _licence;

        public StubServer(int port, string licence)
        {
            _licence = licence;
            BaseUrl = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(BaseUrl + "/");
        }

        public string BaseUrl { get; }

        public void Start()
        {
            _listener.Start();
            _ = Task.Run(ServeAsync);
        }

        public void Stop()
        {
            _listener.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task ServeAsync()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            // The raw path keeps an escaped "/" inside its segment; each segment is unescaped
            // only after the split.
            var raw = context.Request.RawUrl ?? "/";
            var end = raw.IndexOf('?');
            var segments = (end < 0 ? raw : raw.Substring(0, end)).Split('/').Skip(1).Select(Uri.UnescapeDataString).ToList();
            object body;
            if (segments.Count == 0 || segments[^1] != _licence)
            {
                context.Response.StatusCode = 401;
                body = new { error = "licence 无效" };
            }
            else
            {
                segments.RemoveAt(segments.Count - 1);
                var query = new Dictionary<string, string?>();
                foreach (var key in context.Request.QueryString.AllKeys.OfType<string>())
                {
                    query[key] = context.Request.QueryString[key];
                }

                body = new { segments, query };
            }

            var bytes = JsonSerializer.SerializeToUtf8Bytes(body);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    internal static class Program
    {
        /// <summary>Usage: VelvatroStub PORT LICENCE</summary>
        private static void Main(string[] args)
        {
            using var server = new StubServer(int.Parse(args[0]), args[1]);
            server.Start();
            Console.WriteLine("stand-in service on " + server.BaseUrl + "; Ctrl+C stops it");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
