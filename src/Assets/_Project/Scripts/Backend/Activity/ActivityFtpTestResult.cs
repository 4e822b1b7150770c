/*
 * Carries a success flag and an integer new value for an FTP test.
 */
namespace Sydenor.Backend.Activity
{
    public class ActivityFtpTestResult
    {
        public bool Success { get; set; }

        public int NewValue { get; set; }
    }
}
