/*
 * Running row: widens the base speed column to 160 and uses it for pace instead of speed. SetRider
 * fills the shared columns through the base overload. It then converts speed from metres per
 * second to minutes per kilometre and formats the pace for the user's unit system.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine.UI;
using static PeldaRia.Utils.Units.UnitConverter;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.UI.Training.RidersList
{
    public class RiderListViewItemRunning : RiderListViewItemBase
    {
        protected override void Initialize()
        {
            base.Initialize();

            // 160 matches the pace title width in RidersListHeaderViewRunning.
            var speedLabelLayoutElement = speedLabel.GetComponent<LayoutElement>();
            speedLabelLayoutElement.preferredWidth = speedLabelLayoutElement.minWidth = 160;
            speedLabelLayoutElement.preferredHeight = ViewHeight;
        }

        public void SetRider(
            int order,
            UnitSystem unitSystem,
            string avatarUrl,
            Color riderColor,
            string riderName,
            string countryCode,
            string teamName,
            double speed,
            bool isLeader,
            double leaderRouteDistance,
            double routeDistance,
            double leaderFinishTime,
            double finishTime,
            bool followedRider,
            bool onlineRace,
            float screenScale)
        {
            // Without the speed argument this call binds to the protected base overload, not to
            // this method.
            SetRider(order, unitSystem, avatarUrl, riderColor, riderName, countryCode, teamName, isLeader, leaderRouteDistance, routeDistance, leaderFinishTime, finishTime, followedRider, onlineRace, screenScale);

            var paceMPKM = ConvertSpeedToPace(speed, Unit.MetersPerSecond, Unit.MinutesPerKilometer);
            // A pace that is NaN or positive infinity has no value to show, so "-" is displayed.
            if (double.IsNaN(paceMPKM) || double.IsPositiveInfinity(paceMPKM))
            {
                speedLabel.Text = "-";
            }
            else
            {
                speedLabel.Text = Units.FormatPace(paceMPKM, unitSystem);
            }
        }
    }
}
