/*
 * Records the outcome and elapsed milliseconds of one API check attempt.
 */
namespace Sydenor.Backend.NetworkChecking.Model
{
    public class CheckAttemptResult
    {
        public CheckAttemptResultType Status { get; set; }
        public long RoundtripTime { get; set; }
    }
}
