/*
 * Wraps the raw JSON text of a card002 message for publishing.
 */
namespace Sydenor.Backend.Braze
{
    /// <summary>
    /// Braze content card 002.
    /// </summary>
    public class BrazeCard002Message
    {
        public readonly string PayLoad;

        public BrazeCard002Message(string payLoad)
        {
            PayLoad = payLoad;
        }
    }
}
