using System;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ant.Common
{
    /// <summary>
    /// Request of an ANT+ page (common page 0x46) repeated until the requested page is received,
    /// or until the retries are exhausted.
    /// </summary>
    public class RequestPageCommandWrapper
    {
        public const int DefaultRetriesCount = 3;

        private readonly AntDevice device;
        private readonly Command command;
        private readonly Func<bool> isReceived;
        private readonly Action onFailed;
        private int retriesLeft;
        private bool failed;

        /// <summary>
        /// Device is not connected until this request is finished.
        /// </summary>
        public bool RequiredToConnect { get; }

        public bool IsFinished => failed || isReceived();

        /// <param name="device">device the request is sent to</param>
        /// <param name="command">the <see cref="CommandType.RequestAntPage"/> command</param>
        /// <param name="isReceived">the requested page was received</param>
        /// <param name="onFailed">called once, when the page was not received after all retries</param>
        /// <param name="retriesCount">number of requests sent</param>
        /// <param name="requiredToConnect">device gets connected only after this request is finished</param>
        public RequestPageCommandWrapper(AntDevice device, Command command, Func<bool> isReceived, Action onFailed,
            int retriesCount = DefaultRetriesCount, bool requiredToConnect = true)
        {
            this.device = device;
            this.command = command;
            this.isReceived = isReceived;
            this.onFailed = onFailed;
            this.retriesLeft = retriesCount;
            RequiredToConnect = requiredToConnect;
        }

        /// <summary>
        /// Sends the request again, or finishes it as failed when no retry is left.
        /// </summary>
        /// <returns>true if the request is finished</returns>
        public bool Process()
        {
            if (IsFinished)
            {
                return true;
            }

            if (retriesLeft > 0)
            {
                retriesLeft--;
                device.SendCommand(command);
                return false;
            }

            failed = true;
            onFailed?.Invoke();
            return true;
        }
    }
}
