/*
 * Lays out the mobile online-race dashboard at the parent's full size. It has a fixed-height list
 * with rounded, clipped corners, compact race and route detail panels, and a round plus-icon
 * button that creates a race. Initialize sets up the views once. LayoutChildren sizes the button,
 * positions each child with fixed offsets, and then pins the button's centre to the list's
 * bottom-right corner.
 */
using Sydenor.UI.ChangeRoute.Filter;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRacesDashboardViewMobile : OnlineRacesDashboardViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();

            ListsPageView.Height = 240;
            // Only two of the four corners get a 16-unit radius. MaskChildren clips list rows to
            // that rounded shape.
            ListsPageView.CornerRadius = new Vector4(0, 0, 16, 16);
            ListsPageView.MaskChildren = true;

            RaceDetailView = Create<OnlineRaceDetailViewMobile>(transform);
            RaceDetailView.DashboardController = Controller;
            RaceDetailView.Size = new Vector2(447, 150);
            RouteDetailView =
                Create<OnlineRaceRouteDetailViewMobile>(transform);
            RouteDetailView.Size = new Vector2(447, 150);

            CreateRaceButton = Factories.ButtonFactory.CreateBlue(transform,
                icon: Resources.Load<Sprite>("Images/Icons/icon-plus"),
                style: Factories.ButtonStyle.Round);
            CreateRaceButton.OnClick.AddListener(Controller.CreateOnlineRace);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            Size = ParentSize;

            CreateRaceButton.Size = new Vector2(66, 66);
            // Half of the 66-unit width gives a radius of 33, which makes the button a circle; the
            // icon inside is 33×33 and centred.
            CreateRaceButton.SetCornerRadius(CreateRaceButton.Width / 2);
            CreateRaceButton.Image.Size = new Vector2(CreateRaceButton.Width / 2, CreateRaceButton.Height / 2);
            CreateRaceButton.Image.Layout(HorizontalPosition.Center, VerticalPosition.Middle, HorizontalPosition.Center,
                VerticalPosition.Middle, 0, 0, 0, 0);

            RaceDetailView.Layout(HorizontalPosition.Center, VerticalPosition.Middle, HorizontalPosition.Right,
                VerticalPosition.Middle, 0, 0, 20, 158);
            RouteDetailView.Layout(HorizontalPosition.Center, VerticalPosition.Middle, HorizontalPosition.Right,
                VerticalPosition.Middle, 0, 182, 20, 0);

            TitlesPageView.Layout(HorizontalPosition.Center, VerticalPosition.Middle, HorizontalPosition.Left,
                VerticalPosition.Middle, 20, 0, 0, 266);
            ListsPageView.Layout(HorizontalPosition.Center, VerticalPosition.Middle, HorizontalPosition.Left,
                VerticalPosition.Middle, 20, 92, 0, 0);
            FilterView.Layout(HorizontalPosition.Center, VerticalPosition.Middle, HorizontalPosition.Left,
                VerticalPosition.Middle, 20, 0, 0, 186);

            // Centring the button on the list's right and bottom edges makes it straddle that
            // corner, so the list must be laid out first.
            CreateRaceButton.CenterX = ListsPageView.Right;
            CreateRaceButton.CenterY = ListsPageView.Bottom;
        }
    }
}
