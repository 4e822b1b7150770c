namespace Sydenor.Backend.Braze
{
    /// <summary>
    /// Braze in-app message asking to open an activity.
    /// </summary>
    public class BrazeMsgOpenActivityMessage
    {
        public class OpenActivityPayLoad
        {
            public int ActivityId;
        }

        public readonly OpenActivityPayLoad PayLoad;

        public BrazeMsgOpenActivityMessage(OpenActivityPayLoad payLoad)
        {
            PayLoad = payLoad;
        }
    }
}
