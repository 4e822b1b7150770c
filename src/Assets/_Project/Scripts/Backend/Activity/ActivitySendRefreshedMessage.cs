/*
 * Published while an activity is sent: first Sending, then either Success or Error.
 */
namespace Sydenor.Backend.Activity
{
    public class ActivitySendRefreshedMessage
    {
        public readonly int LocalId;

        public readonly ActivitySendState State;

        public ActivitySendRefreshedMessage(int localId, ActivitySendState state)
        {
            LocalId = localId;
            State = state;
        }
    }
}
