/*
 * Android log priorities, numbered 2 to 7 as on Android itself, so 0 and 1 have no name.
 */
namespace Sydenor.Backend.Logging
{
    internal enum AndroidLogPriority
    {
        VERBOSE = 2,
        DEBUG = 3,
        INFO = 4,
        WARN = 5,
        ERROR = 6,
        ASSERT = 7
    }
}
