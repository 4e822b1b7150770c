using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.DeviceSet
{
    #region class GearData

    /// <summary>
    /// Gears data.
    /// </summary>
    public class GearData : IComparable<GearData>
    {
        /// <summary>
        /// Min number of front gear teeth.
        /// </summary>
        public const int MinFrontTeethCount = 1;

        /// <summary>
        /// Min number of rear gear teeth.
        /// </summary>
        public const int MinRearTeethCount = 1;

        /// <summary>
        /// Front gear number.
        /// </summary>
        public int Front;

        /// <summary>
        /// Rear gear number.
        /// </summary>
        public int Rear;

        /// <summary>
        /// Gear ratio (teeth count ratio, rotations ratio).
        /// </summary>
        public double Ratio => Front/(double) Rear;

        #region IComparable

        public int CompareTo(GearData obj)
        {
            // Ratios are compared by cross-multiplying integers, avoiding floating-point error.
            // For 50/10 vs 53/11: 50*11=550 > 53*10=530, so 50/10 is higher. Equal ratios such as
            // 34/17 and 50/25 compare as 0.
            return (Front*obj.Rear).CompareTo(obj.Front*Rear);
        }

        #endregion
    }
    #endregion

    #region class GearSet

    /// <summary>
    /// Gear set.
    /// </summary>
    public class GearSet
    {
        #region fields

        /// <summary>
        /// Min gear set difference, when less the gears are interpreted as same.
        /// </summary>
        private const double gearsEpsilon = 1e-2;

        /// <summary>
        /// List of all gears.
        /// </summary>
        private List<GearData> gears;

        #endregion

        #region properties

        /// <summary>
        /// Enumeration of all gears.
        /// </summary>
        public IEnumerable<GearData> Gears => gears ?? (gears = DefaultGears());

        #endregion

        #region public methods

        /// <summary>
        /// Create list of default gears.
        /// </summary>
        /// <returns>List if default gears.</returns>
        public static List<GearData> DefaultGears()
        {
            var gears = new List<GearData>
            {
                #region all gears

                new GearData {Front = 53, Rear = 11},

                new GearData {Front = 50, Rear = 10},
                new GearData {Front = 50, Rear = 11},
                new GearData {Front = 50, Rear = 12},
                new GearData {Front = 50, Rear = 13},
                new GearData {Front = 50, Rear = 14},
                new GearData {Front = 50, Rear = 15},
                new GearData {Front = 50, Rear = 17},
                new GearData {Front = 50, Rear = 19},
                new GearData {Front = 50, Rear = 23},

                new GearData {Front = 34, Rear = 11},
                new GearData {Front = 34, Rear = 12},
                new GearData {Front = 34, Rear = 13},
                new GearData {Front = 34, Rear = 14},
                new GearData {Front = 34, Rear = 15},
                new GearData {Front = 34, Rear = 17},
                new GearData {Front = 34, Rear = 19},
                new GearData {Front = 34, Rear = 21},
                new GearData {Front = 34, Rear = 23},
                new GearData {Front = 34, Rear = 25},
                new GearData {Front = 34, Rear = 27},
                new GearData {Front = 34, Rear = 30},
                new GearData {Front = 34, Rear = 34}

                #endregion
            };

            // Sorted ascending by ratio. The defaults run from 34/34 (1.0) to 50/10 (5.0).
            gears.Sort();

            return gears;
        }

        /// <summary>
        /// Add new gear to the gear set.
        /// </summary>
        /// <param name="gear">New gear.</param>
        /// <returns>True if added new gear.</returns>
        public bool AddGear(GearData gear)
        {
            // A duplicate means an equal ratio, not equal teeth: adding 50/25 returns false
            // because 34/17 is already present. Reading Gears also creates the default list, so
            // gears is not null when Add runs.
            if (Gears.Any(g => g.CompareTo(gear) == 0))
                return false;

            gears.Add(gear);
            // The list is re-sorted after every addition to keep ascending ratio order.
            gears.Sort();

            return true;
        }

        /// <summary>
        /// Remove new gear to the gear set.
        /// </summary>
        /// <param name="gear">New gear.</param>
        public void RemoveGear(GearData gear)
        {
            // GearData does not override Equals, so only the same instance is removed; a new
            // GearData with the same teeth is left in place. If Gears was never read, gears is
            // null and nothing happens.
            gears?.Remove(gear);
        }

        #endregion
    }
    #endregion
}
