using System;

namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Indicates error when trying to join a race when current time is not synchronized
    /// </summary>
    public class RaceTimeNotSynchronizedException : Exception
    {
        /// <summary>
        /// Only the message is kept; no inner exception is attached.
        /// </summary>
        public RaceTimeNotSynchronizedException(string message) : base(message)
        {
        }
    }
}
