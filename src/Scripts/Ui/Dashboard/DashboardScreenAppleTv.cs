/*
 * Adapts the desktop dashboard screen for Apple TV. It finds or creates the Apple TV variant of
 * the online races view instead of the desktop one. Showing the event dashboard also makes sure
 * its view exists.
 */
using Sydenor.UI.Dashboard.Event;
using PeldaRia.UI;
using UnityEngine.Events;

namespace Sydenor.UI.Dashboard
{
    public class DashboardScreenAppleTv : DashboardScreenDesktop
    {
        protected override EventsDashboardViewDesktop GetOnlineRacesDashboardView()
        {
            return Content.GetComponentInChildren<OnlineRacesDashboardViewAppleTv>();
        }

        protected override EventsDashboardViewDesktop CreateOnlineRacesDashboardView()
        {
            return Create<OnlineRacesDashboardViewAppleTv>(Content.transform);
        }

        public override void ShowEventDashboard()
        {
            base.ShowEventDashboard();

            // Runs after the base call, so the view is fetched or created only once the base show
            // logic has finished.
            GetOrCreateEventDashboardView();
        }

        public override void ShowWaitingIndicator(UnityAction cancelAction)
        {
            base.ShowWaitingIndicator(cancelAction);
        }

        public override void HideWaitingIndicator()
        {
            base.HideWaitingIndicator();
        }

        protected override void NumberOfDialogsChanged()
        {
            base.NumberOfDialogsChanged();
        }
    }
}
