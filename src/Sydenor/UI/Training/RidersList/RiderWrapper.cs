/*
 * Holds one rider's display data for the riders list; the data source reads it to fill rows, and
 * the list view reads it when a row is clicked.
 */
using Sydenor.Backend.User;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training.RidersList
{
    public class RiderWrapper
    {
        /// <summary>
        /// -1 means no id; RidersListView ignores clicks on riders whose RiderId is below 0.
        /// </summary>
        public int RiderId { get; set; } = -1;

        public int UserId { get; set; } = -1;

        public string AvatarUrl { get; set; }

        public Color UserColor { get; set; }

        public string CountryCode { get; set; }

        public string TeamName { get; set; }

        public string NameShort { get; set; }

        public string NameLong { get; set; }

        public double Power { get; set; }

        public double Speed { get; set; }

        public double FTP { get; set; }

        public double Weight { get; set; }

        public double RouteDistance { get; set; }

        /// <summary>
        /// double.MinValue means not finished; rows treat it as no finish time, and clicks are only
        /// forwarded while it holds.
        /// </summary>
        public double FinishTime { get; set; } = double.MinValue;

        public bool IsLeader { get; set; }

        public UserGender Gender { get; set; }
    }
}
