// Stand-in for the NTP time server (time.google.com:123) that MPCommon.NtpSynchronizer asks: an SNTP server (RFC 4330)
// on UDP 127.0.0.1 answering each client request with this machine's clock. Stop and Restart take it off the network
// and back (while stopped, nothing answers).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Sydenor.Server
{
    public sealed class TimeServer
    {
        const int PacketSize = 48;
        static readonly DateTime NtpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        UdpClient udp;

        public int Port { get; }

        /// <summary>The server as AppConfig.NtpServer names it: "127.0.0.1:port".</summary>
        public string Address => "127.0.0.1:" + Port;

        TimeServer(int port)
        {
            Port = port;
        }

        /// <summary>Starts answering on UDP 127.0.0.1:<paramref name="port"/>.</summary>
        public static TimeServer Start(int port)
        {
            var server = new TimeServer(port);
            server.Restart();
            return server;
        }

        public void Stop()
        {
            udp?.Dispose();
            udp = null;
        }

        /// <summary>Answers again on the same port after <see cref="Stop"/>.</summary>
        public void Restart()
        {
            if (udp != null) return;
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
            _ = LoopAsync(udp);
        }

        static async Task LoopAsync(UdpClient socket)
        {
            while (true)
            {
                UdpReceiveResult request;
                try { request = await socket.ReceiveAsync().ConfigureAwait(false); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { continue; } // e.g. an ICMP error of an earlier answer
                DateTime received = DateTime.UtcNow;
                byte[] q = request.Buffer;
                if (q.Length < PacketSize || (q[0] & 0x07) != 3) continue; // only client (mode 3) requests
                var answer = new byte[PacketSize];
                answer[0] = (byte)(q[0] & 0x38 | 4); // LI 0, the client's version, mode 4 (server)
                answer[1] = 1; // stratum 1: a primary reference
                answer[2] = q[2];
                answer[3] = 0xEC; // precision about 2^-20 s
                answer[12] = (byte)'L'; answer[13] = (byte)'O'; answer[14] = (byte)'C'; answer[15] = (byte)'L';
                WriteTimestamp(answer, 16, received); // reference time
                Array.Copy(q, 40, answer, 24, 8); // originate time = the client's transmit time
                WriteTimestamp(answer, 32, received);
                WriteTimestamp(answer, 40, DateTime.UtcNow);
                try { await socket.SendAsync(answer, answer.Length, request.RemoteEndPoint).ConfigureAwait(false); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { }
            }
        }

        static void WriteTimestamp(byte[] buffer, int offset, DateTime time)
        {
            long ticks = (time - NtpEpoch).Ticks;
            uint seconds = (uint)(ticks / TimeSpan.TicksPerSecond);
            uint fraction = (uint)((ticks % TimeSpan.TicksPerSecond << 32) / TimeSpan.TicksPerSecond);
            for (int i = 0; i < 4; i++)
            {
                buffer[offset + i] = (byte)(seconds >> (24 - 8 * i));
                buffer[offset + 4 + i] = (byte)(fraction >> (24 - 8 * i));
            }
        }
    }
}
