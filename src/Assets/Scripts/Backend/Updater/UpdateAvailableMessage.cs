/*
 * Carries the VersionFileInfo of an available update as a read-only payload, set once in the
 * constructor.
 */
namespace Sydenor.Backend.Updater
{
    public class UpdateAvailableMessage
    {
        public VersionFileInfo UpdateInfo { get; private set; }

        public UpdateAvailableMessage(VersionFileInfo info)
        {
            UpdateInfo = info;
        }
    }
}
