using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using MiniBridge.GameServer;

namespace MiniBridge.Tests
{
    /// <summary>
    /// Starts the game-server stand-in (stubs/GameServer) in this test process, once, on
    /// 127.0.0.1 with a free port, and points OnlineClient at it through MINIBRIDGE_SERVER_URL.
    /// </summary>
    public static class GameServerHost
    {
        private static readonly object Gate = new object();
        private static WebApplication _app;
        private static string _url;

        /// <summary>The base URL ("http://127.0.0.1:PORT/minibridge"), or null before Start.</summary>
        public static string Url { get { lock (Gate) return _url; } }

        /// <summary>Thread-safe and idempotent; sets MINIBRIDGE_SERVER_URL on every call.</summary>
        public static string Start()
        {
            lock (Gate)
            {
                if (_url == null)
                {
                    var app = GameServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
                    app.StartAsync().GetAwaiter().GetResult();
                    _url = app.Urls.First().TrimEnd('/') + GameServerApp.PathBase;
                    _app = app;
                    AppDomain.CurrentDomain.ProcessExit += (s, e) => _app.StopAsync().Wait(TimeSpan.FromSeconds(2));
                }
                Environment.SetEnvironmentVariable("MINIBRIDGE_SERVER_URL", _url);
                return _url;
            }
        }
    }
}
