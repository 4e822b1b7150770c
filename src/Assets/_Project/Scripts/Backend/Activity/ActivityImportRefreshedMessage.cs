/*
 * Published when an activity's server import changes. While the import is still running,
 * ActivityManager sends 0 as ActivityId, and it sends the server's activity id once a check
 * completes.
 */
namespace Sydenor.Backend.Activity
{
    public class ActivityImportRefreshedMessage
    {
        public readonly int LocalId;

        public readonly int ActivityId;

        public readonly ActivityImportData Import;

        public ActivityImportRefreshedMessage(int localId, int activityId, ActivityImportData import)
        {
            ActivityId = activityId;
            LocalId = localId;
            Import = import;
        }
    }
}
