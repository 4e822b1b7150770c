/*
 * Cycling title bar: adds a W/kg title between team and speed and fixes the speed title at 114
 * wide, matching RiderListViewItemCycling. UpdateColumnsVisibility extends the base hide table the
 * same way the cycling row does, so W/kg stays visible until scale 1.4.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.RidersList
{
    public class RidersListHeaderViewCycling : RidersListHeaderViewBase
    {
        private UILabel wpkgLabel;

        protected override void Initialize()
        {
            base.Initialize();

            wpkgLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("statisticsWpkgTitle"));
            wpkgLabel.name = "wpkgLabel";
            wpkgLabel.Color = Colors.White;
            wpkgLabel.Alignment = TextAnchor.MiddleRight;
            var scoreLayoutElement = wpkgLabel.AddComponent<LayoutElement>();
            scoreLayoutElement.preferredWidth = scoreLayoutElement.minWidth = 114;
            scoreLayoutElement.preferredHeight = RiderListViewItemBase.ViewHeight;
            // Appended last at index 4, then moved to 2, giving name, team, W/kg, speed, distance,
            // the same order as the row's titled columns.
            wpkgLabel.transform.SetSiblingIndex(2);

            var speedLayoutElement = speedLabel.GetComponent<LayoutElement>();
            speedLayoutElement.preferredWidth = speedLayoutElement.minWidth = 114;
            speedLayoutElement.preferredHeight = RiderListViewItemBase.ViewHeight;

            // Shrinks the localized speed title only if it is wider than its 114 column.
            speedLabel.ResizeTextForBestFit = speedLabel.GetTrimmedSize().x > 114;
        }

        public override void UpdateColumnsVisibility(float screenScale)
        {
            base.UpdateColumnsVisibility(screenScale);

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
