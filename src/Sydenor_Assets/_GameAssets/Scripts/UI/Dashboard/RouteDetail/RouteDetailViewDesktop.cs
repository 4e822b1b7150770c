/*
 * Adds a button for changing the route to the desktop route detail card and places the download
 * button to its left. Clicks go to Controller.ChangeRoute. The space kept free on the right of the
 * route name grows by the change button's width plus a 10 gap.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.RouteDetail
{
    public class RouteDetailViewDesktop : RouteDetailViewBase
    {
        #region properties

        public UIButton ChangeButton { get; private set; }

        #endregion

        #region lifecycle

        protected override void Initialize()
        {
            base.Initialize();

            ChangeButton = ButtonFactory.CreateWhite25(transform, I18n.Dashboard.Get("changeRouteButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
            ChangeButton.name = "ChangeButton";
            ChangeButton.AddComponent<MouseOverPointer>();
            ChangeButton.OnClick.AddListener(Controller.ChangeRoute);
        }

        protected override float RouteInfoRightInset => base.RouteInfoRightInset + ChangeButton.Width + 10;

        protected override void LayoutChildren()
        {
            // The preferred width has to be set before base.LayoutChildren, because the base sizes
            // the route name from RouteInfoRightInset, and that inset reads ChangeButton.Width.
            ChangeButton.SetPreferredWidth();

            base.LayoutChildren();

            ChangeButton.Layout(1, 0, 1, 0, 0, 16, 20, 0);

            // This overrides the top-right spot that the base gave the download button. The
            // download button moves into line with the change button and sits 10 to its left.
            DownloadButton.CenterY = ChangeButton.CenterY;
            DownloadButton.Right = ChangeButton.Left - 10;
        }

        #endregion
    }
}
