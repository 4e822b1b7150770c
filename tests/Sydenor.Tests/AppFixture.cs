using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Sydenor.Server;
using Xunit;

namespace Sydenor.Tests
{
    // The program as a user starts it: the API server stand-in and the player running the first scene, once per test run
    // (the app's bootstrapper runs once per process, as in Unity).
    public sealed class AppFixture : IDisposable
    {
        public AppFixture()
        {
            DataRoot = Path.Combine(Path.GetTempPath(), "sydenor-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataRoot);
            Server = ApiServer.Start($"http://127.0.0.1:{FreePort()}/", null, null);
            Player = new Player.Player();
            Player.Start(DataRoot, Server.Url);
            Player.Run(4f);
        }

        public string DataRoot { get; }
        public ApiServer Server { get; }
        public Player.Player Player { get; }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
