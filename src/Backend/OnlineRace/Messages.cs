using System;

namespace Sydenor.Backend.OnlineRace
{
    /// <summary>
    /// Exception thrown when the server time synchronization is not valid.
    /// </summary>
    public class RaceTimeNotSynchronizedException : Exception
    {
        public RaceTimeNotSynchronizedException(string message) : base(message)
        {
        }
    }
    
    /// <summary>
    /// Published by OnlineRaceManager only after a successful sync. Offset is added to local time
    /// to get server time.
    /// </summary>
    public class ServerTimeSynchronizedMessage
    {
        public TimeSpan Offset { get; }
        
        public ServerTimeSynchronizedMessage(TimeSpan offset)
        {
            Offset = offset;
        }
    }
}
