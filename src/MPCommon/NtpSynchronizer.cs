/*
 * Sends an SNTP client request over UDP and turns the four timestamps of the exchange into a clock
 * offset. Start runs Synchronize either on the calling thread or on a thread-pool task.
 * Synchronize makes up to three Measure attempts and stops at the first answer or when Stop is
 * called. Measure returns TimeSpan.MaxValue for a socket error, a timeout or a reply that is not a
 * valid server answer. Stop only sets a volatile flag, which the worker checks between attempts
 * and before raising Finished.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace MPCommon
{
    /// <summary>
    /// Measures the offset of the local UTC clock to an NTP server (SNTP, RFC 4330): server time = local time + offset.
    /// The server is "host" (port 123) or "host:port". <see cref="Finished"/> gives the offset, or
    /// <see cref="TimeSpan.MaxValue"/> when no answer came.
    /// </summary>
    public class NtpSynchronizer
    {
        private const int NtpPort = 123;
        /// <summary>
        /// NTP packets are 48 bytes, with the origin, receive and transmit timestamps at bytes 24,
        /// 32 and 40.
        /// </summary>
        private const int PacketSize = 48;
        private const int Attempts = 3;
        /// <summary>
        /// Used as the socket receive timeout; when no reply arrives in time, Receive throws a
        /// SocketException that Measure turns into MaxValue.
        /// </summary>
        private static readonly TimeSpan ReceiveTimeout = TimeSpan.FromSeconds(3);
        /// <summary>
        /// NTP timestamps count seconds from this epoch.
        /// </summary>
        private static readonly DateTime NtpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly string server;
        private readonly bool isAsync;
        /// <summary>
        /// Volatile because Stop may be called from another thread while Synchronize runs on a
        /// task.
        /// </summary>
        private volatile bool stopped;

        /// <summary>
        /// Raised once with the measured offset (from another thread when asynchronous).
        /// </summary>
        public event EventHandler<TimeSpan> Finished;

        public NtpSynchronizer(string server, bool isAsync)
        {
            this.server = server;
            this.isAsync = isAsync;
        }

        public void Start()
        {
            // Resetting the flag lets an instance that was stopped be started again.
            stopped = false;
            if (isAsync)
            {
                Task.Run(Synchronize);
            }
            else
            {
                Synchronize();
            }
        }

        /// <summary>
        /// Stops the measure: <see cref="Finished"/> is not raised any more.
        /// </summary>
        public void Stop()
        {
            stopped = true;
        }

        private void Synchronize()
        {
            TimeSpan offset = TimeSpan.MaxValue;
            // The loop ends after 3 attempts, after a Stop, or at the first attempt that returns
            // something other than MaxValue.
            for (int attempt = 0; attempt < Attempts && !stopped && offset == TimeSpan.MaxValue; attempt++)
            {
                offset = Measure();
            }

            // After Stop, Finished is not raised, not even with the result of an attempt that had
            // already begun.
            if (!stopped)
            {
                Finished?.Invoke(this, offset);
            }
        }

        private TimeSpan Measure()
        {
            string host = server;
            int port = NtpPort;
            // For "host:5123" the host is "host" and the port is 5123. With no colon, or a colon
            // at index 0, the whole string is the host and port 123 is used.
            int separator = server.LastIndexOf(':');
            if (separator > 0)
            {
                host = server.Substring(0, separator);
                port = int.Parse(server.Substring(separator + 1));
            }

            try
            {
                using (var udp = new UdpClient())
                {
                    udp.Client.ReceiveTimeout = (int) ReceiveTimeout.TotalMilliseconds;
                    udp.Connect(host, port);

                    var request = new byte[PacketSize];
                    request[0] = 0x1B; // LI 0, version 3, mode 3 (client)
                    DateTime originTime = DateTime.UtcNow;
                    // The client time goes in the transmit field, and the server copies it back
                    // into the origin field of its answer.
                    WriteTimestamp(request, 40, originTime);
                    udp.Send(request, request.Length);

                    IPEndPoint remote = null;
                    byte[] response = udp.Receive(ref remote);
                    DateTime destinationTime = DateTime.UtcNow;
                    // The low three bits of the first byte are the mode, and 4 means server.
                    if (response.Length < PacketSize || (response[0] & 0x07) != 4)
                    {
                        return TimeSpan.MaxValue;
                    }

                    DateTime receiveTime = ReadTimestamp(response, 32);
                    DateTime transmitTime = ReadTimestamp(response, 40);
                    // offset = ((T2 − T1) + (T3 − T4)) / 2. For example, T1 = 10.000 s, T2 =
                    // 10.600 s, T3 = 10.601 s and T4 = 10.201 s give (0.600 + 0.400) / 2 = 0.5 s,
                    // so the server is half a second ahead.
                    long offsetTicks = ((receiveTime - originTime).Ticks + (transmitTime - destinationTime).Ticks) / 2;
                    return TimeSpan.FromTicks(offsetTicks);
                }
            }
            catch (SocketException)
            {
                return TimeSpan.MaxValue;
            }
        }

        private static DateTime ReadTimestamp(byte[] buffer, int offset)
        {
            ulong seconds = ReadUInt32(buffer, offset);
            ulong fraction = ReadUInt32(buffer, offset + 4);
            const ulong ticksPerSecond = TimeSpan.TicksPerSecond;
            // The fraction is in units of 1/2^32 s. For example, 0x80000000 × 10,000,000 >> 32 =
            // 5,000,000 ticks, which is 0.5 s. The product stays below 2^56, so it fits in a
            // ulong.
            long ticks = (long) (seconds * ticksPerSecond + (fraction * ticksPerSecond >> 32));
            return NtpEpoch.AddTicks(ticks);
        }

        private static void WriteTimestamp(byte[] buffer, int offset, DateTime time)
        {
            long ticks = (time - NtpEpoch).Ticks;
            ulong seconds = (ulong) (ticks / TimeSpan.TicksPerSecond);
            // The reverse of ReadTimestamp: 5,000,000 remainder ticks << 32 / 10,000,000 = 2^31.
            // The remainder is below 2^24, so the shift fits in a long.
            long fraction = (ticks % TimeSpan.TicksPerSecond << 32) / TimeSpan.TicksPerSecond;
            WriteUInt32(buffer, offset, (uint) seconds);
            WriteUInt32(buffer, offset + 4, (uint) fraction);
        }

        private static ulong ReadUInt32(byte[] buffer, int offset)
        {
            // NTP fields are big-endian, so the first byte is the most significant.
            return (ulong) buffer[offset] << 24 | (ulong) buffer[offset + 1] << 16 |
                   (ulong) buffer[offset + 2] << 8 | buffer[offset + 3];
        }

        private static void WriteUInt32(byte[] buffer, int offset, uint value)
        {
            // Writes the most significant byte first (big-endian), as NTP requires.
            buffer[offset] = (byte) (value >> 24);
            buffer[offset + 1] = (byte) (value >> 16);
            buffer[offset + 2] = (byte) (value >> 8);
            buffer[offset + 3] = (byte) value;
        }
    }
}
