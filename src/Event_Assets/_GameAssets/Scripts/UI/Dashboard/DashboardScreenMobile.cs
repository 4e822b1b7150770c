/*
 * Builds the mobile dashboard screen by keeping one view at a time in Content: either the event
 * dashboard or the route dashboard. Each new view is created after the previous one is removed.
 * Both paths call the base method first, clear Content, then create the new view and wire it to
 * the shared Controller. For the route dashboard, every ChallengesView data change starts a
 * coroutine chain that waits frames, rebuilds the mobile tile preview and requests a relayout.
 */
using Sydenor.UI.Dashboard.Event;
using UnityEngine;

namespace Sydenor.UI.Dashboard {
    public class DashboardScreenMobile : DashboardScreenBase {

        public override void ShowEventDashboard() {
            base.ShowEventDashboard();
            CheckClearContent();
            OnlineRacesDashboardViewMobile dashboardView = PeldaRia.UI.UIRect.Create<OnlineRacesDashboardViewMobile>(Content.transform);
            // The link is set both ways, so the event view controller and the dashboard controller
            // can each reach the other.
            Controller.OnlineRacesDashboardViewController = dashboardView.Controller;
            Controller.OnlineRacesDashboardViewController.DashboardController = Controller;
            dashboardView.transform.localPosition = Vector3.zero;
            dashboardView.EventDetailView.ShowStartList = Controller.ShowStartList;
        }

        public override void ShowRouteDashboard() {
            base.ShowRouteDashboard();
            CheckClearContent();
            var routeDashboard = PeldaRia.UI.UIRect.Create<RouteDashboardViewMobile>(Content.transform);
            ConnectRouteDashboardController(routeDashboard);
        }

        protected override void ConnectRouteDashboardController(RouteDashboardViewBase routeDashboard) {
            base.ConnectRouteDashboardController(routeDashboard);
            routeDashboard.ChallengesView.DataChanged = () => {
                // A relayout is requested only when the route dashboard is the current view or no
                // view is current; the preview update runs in either case.
                if (Controller.View.CurrentView == routeDashboard.transform || Controller.View.CurrentView == null) {
                    routeDashboard.NeedsLayoutChildren = true;
                }
                StartCoroutine(UpdateMobilePreview());
            };
        }

        private System.Collections.IEnumerator UpdateMobilePreview() {
            var routeDashboard = Content.GetComponentInChildren<RouteDashboardViewMobile>();
            if (routeDashboard == null) {
                yield break;
            }

            // Each yield null waits one frame, so the preview is rebuilt a frame after the data
            // change and the dashboard is laid out again a frame after that.
            yield return null;
            StartCoroutine(routeDashboard.UpdatePreview());
            yield return null;
            routeDashboard.NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Only the child at index 0 is destroyed, so Content is expected to hold a single
        /// dashboard view. Unity defers Destroy to the end of the frame, so the old and new views
        /// briefly exist side by side.
        /// </summary>
        private void CheckClearContent() {
            if (Content.transform.childCount > 0) {
                Destroy(Content.transform.GetChild(0).gameObject);
            }
        }

        protected override void Initialize() {
            base.Initialize();
            menuButton.Size = new Vector2(66f, 66f);
            // Half of the 66-unit width gives a radius of 33, which turns the square button into a
            // circle.
            menuButton.SetCornerRadius(menuButton.Width / 2);
            menuButton.Image.Size = new Vector2(30f, 24f);
        }

        protected override void LayoutChildren() {
            // Content takes the screen's full size before the base layout pass runs.
            Content.Size = Size;
            base.LayoutChildren();
            menuButton.Image.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
        }
    }
}
