/*
 * Immutable message carrying one TimeSpan offset, fixed when it is constructed.
 */
using System;

namespace Sydenor.Backend.Event
{
    public class ServerTimeSynchronizedMessage
    {
        public ServerTimeSynchronizedMessage(TimeSpan offset)
        {
            Offset = offset;
        }

        public TimeSpan Offset { get; }
    }
}
