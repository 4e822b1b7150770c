/*
 * Named feature switches; Unknown is 0, so a default value names no feature.
 */
namespace Sydenor.Backend.Feature
{
    public enum FeatureFlag
    {
        Unknown = 0,
        Backtrace = 1,
        SydenorVideoPlayer = 2,
        LoginWithEmailOnly = 3
    }
}
