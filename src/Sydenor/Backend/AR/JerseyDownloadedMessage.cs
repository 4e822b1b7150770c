/*
 * Carries the ARJerseyData of one downloaded jersey as a message object.
 */
namespace Sydenor.Backend.AR
{
    public class JerseyDownloadedMessage
    {
        public readonly ARJerseyData Jersey;

        public JerseyDownloadedMessage(ARJerseyData jersey)
        {
            this.Jersey = jersey;
        }
    }
}
