/*
 * Mobile route dashboard that places the route detail, virtual partners, challenges and
 * recommended routes views side by side in a horizontal scroll view, with a
 * RouteDashboardMobilePreview strip below it. Scrolling moves the preview's frame, and
 * UpdatePreview rebuilds the preview tiles after the children change. Layout runs in two steps:
 * the current pass sizes the scroll view, and a coroutine one frame later places the toggle bar
 * and switches the content size fitter back to preferred size.
 */
using System.Collections;
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.RecommendedRoutes;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Dashboard.VirtualPartners;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard {
    public class RouteDashboardViewMobile : RouteDashboardViewBase {

        private UIScrollView scrollView;
        private ContentSizeFitter contentSizeFitter;
        private RouteDashboardMobilePreview dashboardTilePreview;

        protected override void Initialize() {
            base.Initialize();

            scrollView = UIRect.Create<UIScrollView>(transform);
            scrollView.Vertical = false;
            scrollView.Viewport.SetCornerRadius(16);
            // dashboardTilePreview is only assigned at the end of Initialize; the listener reads
            // it only when a scroll happens.
            scrollView.OnValueChanged.AddListener((v) => {
                dashboardTilePreview.UpdateFramePosition(scrollView.Width, scrollView.Content.Position.x);
            });
            // The horizontal scrollbar is removed; the preview frame shows the scroll position.
            Destroy(scrollView.HorizontalScrollBar.gameObject);
            var horizontalLayout = scrollView.Content.AddComponent<HorizontalLayoutGroup>();
            contentSizeFitter = scrollView.Content.AddComponent<ContentSizeFitter>();
            horizontalLayout.spacing = 40f;
            // The layout group only positions its children, 40 units apart; each view keeps the
            // size it set itself.
            horizontalLayout.childControlWidth = false;
            horizontalLayout.childControlHeight = false;
            horizontalLayout.childForceExpandWidth = false;
            horizontalLayout.childForceExpandHeight = false;

            RouteDetailView = UIRect.Create<RouteDetailViewMobile>(scrollView.Content.transform);
            RouteDetailView.Size = new Vector2(447f, 230f);
            
            Controller.RouteDetailController = RouteDetailView.Controller;

            // The toggle bar moves inside the route detail view, so it scrolls with that tile.
            TrainingModeToggleBar.Parent = RouteDetailView.transform;

            CreateVirtualPartnersView();

            ChallengesView = UIRect.Create<ChallengesViewMobile>(scrollView.Content.transform);
            RecommendedRoutesView = UIRect.Create<RecommendedRoutesViewMobile>(scrollView.Content.transform);

            dashboardTilePreview = UIRect.Create<RouteDashboardMobilePreview>(transform);
            dashboardTilePreview.Active = false;
        }

        public IEnumerator UpdatePreview() {
            // The preview is hidden unless challenges or recommended routes are active and have at
            // least one child.
            if (ChallengesView.transform.childCount == 0 || !ChallengesView.Active) { 
                if (RecommendedRoutesView.transform.childCount == 0 || !RecommendedRoutesView.Active) {
                    dashboardTilePreview.Active = false;
                    yield break;
                }
            }
            // Waiting one frame lets the scroll content width settle before it is read below.
            yield return null;
            dashboardTilePreview.Active = true;
            // Two fixed tiles plus one tile per child of the challenges and recommended routes
            // views; for example, 3 challenges and 2 routes give 7 tiles.
            dashboardTilePreview.Set(2 + ChallengesView.transform.childCount + RecommendedRoutesView.transform.childCount, scrollView.Width, scrollView.Content.Width);
        }

        public override void UpdateView() {
            base.UpdateView();
            StartCoroutine(UpdatePreview());
        }

        public override void CreateVirtualPartnersView() {
            base.CreateVirtualPartnersView();
            VirtualPartnersView.Parent = scrollView.Content.transform;
            // Index 1 places the recreated view right after RouteDetailView inside the scroll
            // content.
            VirtualPartnersView.transform.SetSiblingIndex(1);
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            // The fit mode is MinSize during this pass and becomes PreferredSize one frame later.
            // Each change marks the fitter dirty, so the content width is computed again after the
            // children have been laid out.
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.MinSize;
            Size = ParentSize;
            Layout(0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f);

            // This leaves 45-unit margins left and right and 134 at top and bottom; for example, a
            // 1920 by 1080 parent gives a 1830 by 812 scroll view.
            scrollView.Width = Width - 90f;
            scrollView.Height = Height - 268f;
            scrollView.Left = 45f;
            scrollView.Right = Width - 45f;
            scrollView.Top = 134f;
            scrollView.Bottom = Height - 134f;

            TrainingModeToggleBar.Width = RouteDetailView.Width;
            dashboardTilePreview.CenterX = scrollView.CenterX;
            // The preview overlaps the lower edge of the scroll view by 10 units.
            dashboardTilePreview.Top = scrollView.Bottom - 10;

            StartCoroutine(LayoutInNextFrame());
        }

        private IEnumerator LayoutInNextFrame() {
            // After one frame, the toggle bar is placed using the width copied from
            // RouteDetailView above.
            yield return null;
            TrainingModeToggleBar.Layout(0.5f, 1f, 0.5f, 1f, 0f, 0f, 0f, 0f);
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
    }
}
