/*
 * Wraps the raw JSON text of an msg001 message for publishing.
 */
namespace Sydenor.Backend.Braze
{
    /// <summary>
    /// Braze in-app message 001.
    /// </summary>
    public class BrazeMsg001Message
    {
        public readonly string PayLoad;

        public BrazeMsg001Message(string payLoad)
        {
            PayLoad = payLoad;
        }
    }
}
