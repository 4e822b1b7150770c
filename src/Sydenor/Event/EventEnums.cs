/*
 * Status codes for events and riders. ApiEventStatus and EventStatus number the same names
 * differently, with Planned as 0 in one and 1 in the other, so a numeric cast shifts the meaning;
 * for example ApiEventStatus.Running (2) becomes EventStatus.Entering.
 */
namespace Sydenor.Backend.Event
{
    public enum ApiEventStatus
    {
        Planned = 0,
        Entering = 1,
        Running = 2,
        Finished = 3,
        Active = 4
    }

    public enum EventRiderStatus
    {
        Unknown = 0,
        Registered = 1,
        Waiting = 2,
        Running = 3,
        Finished = 4,
        Dnf = 5,
        Dns = 6
    }

    public enum EventStatus
    {
        Unknown = 0,
        Planned = 1,
        Entering = 2,
        Running = 3,
        Finished = 4
    }

    public enum EventType
    {
        Race = 0,
        GroupRide = 1
    }

    public enum GroupRideMode
    {
        Reality = 0,
        Magnet = 1
    }
}
