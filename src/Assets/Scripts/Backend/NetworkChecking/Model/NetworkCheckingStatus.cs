using System;

namespace Sydenor.Backend.NetworkChecking.Model
{
    /// <summary>
    ///     Represents network checking status.
    /// </summary>
    public readonly struct NetworkCheckingStatus
    {
        /// <summary>
        ///     Create network checking status instance.
        /// </summary>
        /// <param name="changedAt">Time of status changing.</param>
        /// <param name="status">Network status.</param>
        public NetworkCheckingStatus(DateTime changedAt, NetworkCheckingStatusType status)
        {
            // A default instance has a default ChangedAt and the zero enum value as Status.
            ChangedAt = changedAt;
            Status = status;
        }

        /// <summary>
        ///     Create network checking status instance.
        /// </summary>
        /// <param name="status">Network status.</param>
        /// <remarks>Use default DateTime.Now as a "changed at" time of status change. </remarks>
        public NetworkCheckingStatus(NetworkCheckingStatusType status)
        {
            // Local time, not UTC.
            ChangedAt = DateTime.Now;
            Status = status;
        }

        public DateTime ChangedAt { get; }
        public NetworkCheckingStatusType Status { get; }

        /// <summary>
        /// Relies on enum order: every value at or above ReachableNotConnected counts as reachable,
        /// including Connected.
        /// </summary>
        public bool IsNetworkReachable => Status >= NetworkCheckingStatusType.ReachableNotConnected;
        public bool IsNetworkConnected => Status == NetworkCheckingStatusType.Connected;
    }
}
