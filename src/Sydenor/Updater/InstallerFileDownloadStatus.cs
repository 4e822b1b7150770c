/*
 * Progress of an installer download; None is 0 and Failed is 3.
 */
namespace Sydenor.Backend.Updater
{
    public enum InstallerFileDownloadStatus
    {
        None = 0,
        DownloadInProgress = 1,
        Downloaded = 2,
        Failed = 3
    }
}
