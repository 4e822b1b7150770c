/*
 * Results of one reachability check and the overall network status; Fail is 99, leaving a gap
 * after Timeout, and the status values rise from NotInitialized to Connected.
 */
namespace Sydenor.Backend.NetworkChecking.Model
{
    public enum CheckAttemptResultType
    {
        Unknown = 0,
        Success = 1,
        Timeout = 2,
        Fail = 99
    }

    public enum NetworkCheckingStatusType
    {
        NotInitialized = 0,
        NotReachable = 1,
        ReachableNotConnected = 2,
        Connected = 3
    }
}
