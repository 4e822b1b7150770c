using System.Collections.Generic;

namespace Sydenor.UI.Activity.GroupRide
{
    /// <summary>
    /// Result of a group ride shown on the activity detail: average power (W) and power saved by riding in the
    /// group (%), with their series when known.
    /// </summary>
    public class GroupRideResultData
    {
        public double AveragePower { get; }
        public double TotalPowerSavings { get; }
        public List<double> PowerData { get; set; }
        public List<double> SavingsData { get; set; }

        public GroupRideResultData(double averagePower, double totalPowerSavings)
        {
            AveragePower = averagePower;
            TotalPowerSavings = totalPowerSavings;
        }
    }
}
