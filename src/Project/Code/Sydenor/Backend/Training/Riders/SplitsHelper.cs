using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.Backend.Training.Riders
{
    public static class SplitsHelper
    {
        /// <summary>
        /// Rank that a time (in seconds) takes among the results of a split.
        /// </summary>
        /// <param name="forceSort">Sorts the results by time first; otherwise they must be sorted already.</param>
        public static int GetSplitRank(double time, List<UserSplitResultData> results, bool forceSort = false)
        {
            if (results == null)
            {
                return 1;
            }

            IEnumerable<UserSplitResultData> ordered = forceSort ? results.OrderBy(r => r.Time) : results;

            int rank = 1;
            foreach (var result in ordered)
            {
                if (result.Time.TotalSeconds > time)
                {
                    break;
                }

                rank++;
            }

            return rank;
        }
    }
}
