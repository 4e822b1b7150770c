/*
 * Mobile variant of the event detail view. It fixes raceInfo at a height of 60, lays out raceInfo
 * with 20-unit side insets along with the start-list button and riders label, runs the base
 * layout, and then moves an active group-ride icon to a top of 19.
 */
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event
{
    public class OnlineRaceDetailViewMobile : EventDetailViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();

            raceInfo.Height = 60;
        }

        protected override void LayoutChildren()
        {
            raceInfo.Layout(0, 0, 0, 0, 20, 16, 0, 0);
            raceInfo.Width = Width - 20 * 2;

            StartListButton.Layout(1, 1, 1, 1, 0, 0, 20, 20);
            raceRidersLabel.Layout(0, 1, 0, 1, 20, 0, 0, 18);

            base.LayoutChildren();

            // This runs after the base layout, so the value here replaces any top position the
            // base set for the icon.
            if (groupRideIcon.Active)
            {
                groupRideIcon.Top = 19;
            }
        }
    }
}
