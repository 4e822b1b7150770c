/*
 * Running title bar: widens the speed title to 160 and relabels it as pace, matching
 * RiderListViewItemRunning's column.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using static PeldaRia.Utils.Units.UnitConverter;

namespace Sydenor.UI.Training.RidersList
{
    public class RidersListHeaderViewRunning : RidersListHeaderViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();

            var speedLayoutElement = speedLabel.GetComponent<LayoutElement>();
            speedLayoutElement.preferredWidth = speedLayoutElement.minWidth = 160;
            speedLayoutElement.preferredHeight = RiderListViewItemBase.ViewHeight;

            speedLabel.Text = I18n.Training.Get("paceLabel");
        }
    }
}
