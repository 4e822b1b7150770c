/*
 * Cycling row: adds a watts-per-kilogram column to the base row and fixes the speed column at 114
 * wide. SetRider hands the shared fields to the base, then fills W/kg and speed, showing "-" for
 * any value equal to double.MinValue. SetActiveColumns extends the base table so W/kg stays
 * visible up to scale 1.3.
 */
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.RidersList
{
    public class RiderListViewItemCycling : RiderListViewItemBase
    {
        private UILabel wpkgLabel;

        protected override void Initialize()
        {
            base.Initialize();

            // Created after the base columns, so it starts last in the strip; it is then moved to
            // sibling index 6. That gives: rank 0, avatar 1, country 2, name 3, finish flag 4,
            // team 5, W/kg 6, speed 7, distance 8.
            wpkgLabel = LabelFactory.Create(layoutHolder.transform, 19, Fonts.DriveMonoExtraBold);
            wpkgLabel.name = "wpkgLabel";
            wpkgLabel.Color = Colors.White;
            wpkgLabel.Alignment = TextAnchor.MiddleRight;
            var scoreLabelLayoutElement = wpkgLabel.AddComponent<LayoutElement>();
            scoreLabelLayoutElement.preferredWidth = scoreLabelLayoutElement.minWidth = 114;
            scoreLabelLayoutElement.preferredHeight = ViewHeight;

            (wpkgLabel.transform as RectTransform).SetSiblingIndex(6);

            // Width 114 matches the speed title in RidersListHeaderViewCycling.
            var speedLabelLayoutElement = speedLabel.GetComponent<LayoutElement>();
            speedLabelLayoutElement.preferredWidth = speedLabelLayoutElement.minWidth = 114;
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
            double wpkg,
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
            base.SetRider(order, unitSystem, avatarUrl, riderColor, riderName, countryCode, teamName, isLeader, leaderRouteDistance, routeDistance, leaderFinishTime, finishTime, followedRider, onlineRace, screenScale);

            // The data source passes double.MinValue when power is unknown; otherwise wpkg is
            // power divided by weight, e.g. 240 W at 80 kg gives 3.0.
            wpkgLabel.Text = wpkg > double.MinValue ? Units.FormatWkg(wpkg) : "-";
            speedLabel.Text = speed > double.MinValue ? Units.FormatSpeed(speed, unitSystem) : "-";
        }

        protected override void SetActiveColumns(float screenScale)
        {
            base.SetActiveColumns(screenScale);

            // At 1.2 and 1.3 the base hides team and speed but W/kg stays; at 1.4 and 1.5 W/kg is
            // hidden as well.
            switch (screenScale)
            {
                case 1:
                case 1.1f:
                    wpkgLabel.Active = true;
                    break;

                case 1.2f:
                case 1.3f:
                    wpkgLabel.Active = true;
                    break;

                case 1.4f:
                case 1.5f:
                    wpkgLabel.Active = false;
                    break;
            }
        }
    }
}
