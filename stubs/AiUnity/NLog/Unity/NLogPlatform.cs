// Stand-in for the platform selection of AiUnity.NLog.Unity (AiUnity NLog asset): which platform a LoggingRule.TargetPlatforms names.
using System;

namespace AiUnity.NLog.Unity
{
    public static class NLogPlatform
    {
        // The running platform's name; rules whose TargetPlatforms list other names only are skipped.
        public static string Current { get; set; } = "Everything";

        public static bool Matches(string targetPlatforms)
        {
            if (string.IsNullOrWhiteSpace(targetPlatforms))
            {
                return true;
            }
            foreach (string platform in targetPlatforms.Split(new[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string name = platform.Trim();
                if (name.Equals("Everything", StringComparison.OrdinalIgnoreCase) || name.Equals(Current, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
