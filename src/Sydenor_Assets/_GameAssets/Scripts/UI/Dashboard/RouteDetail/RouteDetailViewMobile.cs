namespace Sydenor.UI.Dashboard.RouteDetail
{
    public class RouteDetailViewMobile : RouteDetailViewDesktop
    {
        #region lifecycle

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // the training mode toggle bar of the route dashboard lies at the bottom of this view
            routeVideo.Layout(1, 1, 1, 1, 0, 0, 20, 70);
        }

        #endregion
    }
}
