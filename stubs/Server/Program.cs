// Stand-in for the Sydenor API server: the console program. Usage: Server [--url URL] [--data DIR] [--state FILE] [--ntp PORT] [--mp PORT]
// (defaults: http://127.0.0.1:5080/, data/ next to the binary, no state file, the URL's port, the URL's port + 1); serves until Ctrl+C or
// SIGTERM, with the time server stand-in on UDP 127.0.0.1:PORT.
using System;
using System.IO;
using System.Threading;

namespace Sydenor.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = ApiServer.DefaultUrl, data = null, state = null, ntp = null, mp = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--url": url = args[i + 1]; break;
                    case "--data": data = Path.GetFullPath(args[i + 1]); break;
                    case "--state": state = Path.GetFullPath(args[i + 1]); break;
                    case "--ntp": ntp = args[i + 1]; break;
                    case "--mp": mp = args[i + 1]; break;
                    default: Console.Error.WriteLine("Usage: Server [--url URL] [--data DIR] [--state FILE] [--ntp PORT] [--mp PORT]"); return 2;
                }
            }
            var server = ApiServer.Start(url, data, state);
            var timeServer = TimeServer.Start(ntp != null ? int.Parse(ntp) : new Uri(server.Url).Port);
            server.Multiplayer = MultiplayerServer.Start(mp != null ? int.Parse(mp) : new Uri(server.Url).Port + 1);
            server.Logged += line => Console.WriteLine(line);
            Console.WriteLine("Sydenor API server stand-in listening on " + server.Url + ", time server on " + timeServer.Address
                              + ", multiplayer server on " + server.Multiplayer.Address);
            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
            done.Wait();
            server.Stop();
            timeServer.Stop();
            server.Multiplayer.Stop();
            return 0;
        }
    }
}
