/*
 * Shows one route as a fixed-height card: a video still pinned to the right edge, the route name
 * to its left with a title line above it, and a row under the name holding the length, the climb
 * and a country flag. Initialize builds and styles every child once. Set fills them from a
 * RouteInfoData and marks layout as needed. LayoutChildren trims each label to its text and places
 * everything right to left, starting from the image. SetPrefferedSize reads those trimmed widths,
 * so it gives a correct size only after a layout pass.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Route.Info;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Workout.WorkoutDetail
{
    public class RouteInfoView: UIRect
    {
        /// <summary>
        /// Both icon paths are loaded with Resources.Load, so they are relative to a Resources
        /// folder.
        /// </summary>
        private const string LengthIconPath = "Images/Workouts/Icons/icon-trainer-ready";
        private const string ClimbIconPath = "Images/Workouts/Icons/icon-elevation";

        /// <summary>
        /// Names wider than this are trimmed to this width in LayoutChildren, which keeps a long
        /// name from pushing the card wider.
        /// </summary>
        private const int MaxRouteNameLabelWidth = 350;
        /// <summary>
        /// The card and the video image share this height, so the image always fills the card
        /// vertically.
        /// </summary>
        private const int ViewHeight = 112;

        private UILabel routeTitleLabel;
        private UILabel routeNameLabel;
        private UIImageLabel routeLengthLabel;
        private UILabel routeLengthUnitLabel;
        private UIImageLabel routeElevationLabel;
        private UILabel routeElevationUnitLabel;
        private CountryFlagImage flagImage;
        private UICachedRawImageView videoImage;

        protected override void Initialize()
        {
            base.Initialize();

            routeTitleLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            routeTitleLabel.name = nameof(routeTitleLabel);
            routeTitleLabel.Text = I18n.Workout.Get("recommendedRoute");
            routeTitleLabel.Color = Colors.Workouts.Light;

            routeNameLabel = LabelFactory.Create(transform, 24, Fonts.Workouts.Roboto700);
            routeNameLabel.name = nameof(routeNameLabel);
            routeNameLabel.Alignment = TextAnchor.MiddleRight;
            routeNameLabel.Color = Colors.Workouts.White;

            videoImage = Create<UICachedRawImageView>(transform, nameof(videoImage));
            // The image shows the plain surface colour until its texture arrives. The Loaded
            // callback then switches the tint to white so the texture is drawn without colouring.
            videoImage.Color = Colors.Workouts.Surface;
            videoImage.Size = new Vector2(220, ViewHeight);
            videoImage.SetCornerRadius(16);
            videoImage.MaskChildren = true;
            videoImage.Loaded = () => videoImage.Color = Color.white;

            routeLengthLabel = ImageLabelFactory.Create(
                transform, 14, Fonts.Workouts.Roboto700);
            routeLengthLabel.name = nameof(routeLengthLabel);
            routeLengthLabel.Space = 8;
            routeLengthLabel.Image.Sprite = Resources.Load<Sprite>(LengthIconPath);
            routeLengthLabel.Image.Size = new Vector2(16, 16);
            routeLengthLabel.Image.Color = Colors.Workouts.Light;
            routeLengthLabel.Label.Color = Colors.Workouts.White;
            routeLengthUnitLabel = LabelFactory.Create(transform, 12, Fonts.Workouts.Roboto400);
            routeLengthUnitLabel.name = nameof(routeLengthUnitLabel);
            routeLengthUnitLabel.Color = Colors.Workouts.White;

            routeElevationLabel = ImageLabelFactory.Create(
                transform, 14, Fonts.Workouts.Roboto700);
            routeElevationLabel.name = nameof(routeElevationLabel);
            routeElevationLabel.Image.Sprite = Resources.Load<Sprite>(ClimbIconPath);
            routeElevationLabel.Image.Size = new Vector2(16, 16);
            routeElevationLabel.Image.Color = Colors.Workouts.Light;
            routeElevationLabel.Label.Color = Colors.Workouts.White;
            routeElevationUnitLabel = LabelFactory.Create(transform, 12, Fonts.Workouts.Roboto400);
            // Sets up the elevation value's icon, its 8 px gap and the unit label's colour.
            routeLengthUnitLabel.name = nameof(routeLengthUnitLabel);
            routeElevationLabel.Space = 8;
            routeElevationUnitLabel.Color = Colors.Workouts.White;

            flagImage = Create<CountryFlagImage>(transform);
            flagImage.name = nameof(flagImage);
            flagImage.Color = Colors.Workouts.Surface;
            flagImage.Size = new Vector2(24, 16);
        }

        /// <summary>
        /// Changing the Url may leave an earlier route's texture on screen. If the new image is
        /// already loaded it is shown at once. Otherwise the old texture is cleared and the
        /// placeholder colour stays until Loaded fires. The title changes only when isSelectedRoute
        /// is true; a call with false does not set it back.
        /// </summary>
        public void Set(RouteInfoData route, UnitSystem unitSystem, bool isSelectedRoute)
        {
            videoImage.Url = route.VideoScreen;
            if (videoImage.IsLoaded) videoImage.Color = Color.white;
            else
            {
                videoImage.Texture = null;
                videoImage.Color = Colors.Workouts.Surface;
            }
            routeNameLabel.Text = route.Name;
            // Index 0 is the number and index 1 is the unit, so the two can be drawn in different
            // label sizes.
            var lengthParts = Sydenor.Utils.Units.FormatDistanceParts(route.Length, unitSystem);
            routeLengthLabel.Text = lengthParts[0];
            routeLengthUnitLabel.Text = lengthParts[1];
            var climbParts = Sydenor.Utils.Units.FormatClimbParts(route.Upclimb, unitSystem);
            routeElevationLabel.Text = climbParts[0];
            routeElevationUnitLabel.Text = climbParts[1];
            flagImage.CountryCode = route.CountryCode;
            flagImage.Color = Color.white;
            NeedsLayoutChildren = true;

            if (isSelectedRoute)
                routeTitleLabel.Text = I18n.Workout.Get("selectedRoute");
        }

        /// <summary>
        /// Width is the wider of the name and the bottom row, plus a 24 px gap and the image. With
        /// length 40, unit 20, elevation 30, unit 10 and flag 24, the row is
        /// 40+2+20+16+30+2+10+16+24 = 160. A 300 px name then gives 300+24+220 = 544.
        /// </summary>
        public void SetPrefferedSize()
        {
            var unitWidth = routeLengthLabel.Width + 2 + routeLengthUnitLabel.Width + 16
                + routeElevationLabel.Width + 2 + routeElevationUnitLabel.Width + 16
                + flagImage.Width;
            var width = Mathf.Max(routeNameLabel.Width, unitWidth) + 24 + videoImage.Width;
            Size = new Vector2(width, ViewHeight);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            videoImage.Layout(1, 0.5f, 1, 0.5f, 0, 0, 0, 0);
            // Trims to the natural text width first, and only when that exceeds 350 trims again to
            // the cap.
            routeNameLabel.TrimSize();
            if (routeNameLabel.Width > MaxRouteNameLabelWidth)
                routeNameLabel.TrimSize(MaxRouteNameLabelWidth);
            // Every later position is relative to the element placed before it, so reordering
            // these lines breaks the chain.
            routeNameLabel.CenterY = videoImage.CenterY;
            routeNameLabel.Right = videoImage.Left - 24;
            routeTitleLabel.TrimSize();
            routeTitleLabel.Right = routeNameLabel.Right;
            routeTitleLabel.Bottom = routeNameLabel.Top - 8;
            // The bottom row is built leftward from the flag, all on one bottom edge: a 16 px gap
            // before each value group and 2 px between a value and its unit.
            flagImage.Top = routeNameLabel.Bottom + 8;
            flagImage.Right = routeNameLabel.Right;
            routeElevationUnitLabel.TrimSize();
            routeElevationUnitLabel.Bottom = flagImage.Bottom;
            routeElevationUnitLabel.Right = flagImage.Left - 16;
            routeElevationLabel.TrimSize();
            routeElevationLabel.Bottom = routeElevationUnitLabel.Bottom;
            routeElevationLabel.Right = routeElevationUnitLabel.Left - 2;
            routeLengthUnitLabel.TrimSize();
            routeLengthUnitLabel.Bottom = routeElevationLabel.Bottom;
            routeLengthUnitLabel.Right = routeElevationLabel.Left - 16;
            routeLengthLabel.TrimSize();
            routeLengthLabel.Right = routeLengthUnitLabel.Left - 2;
            routeLengthLabel.Bottom = routeLengthUnitLabel.Bottom;
        }
    }
}
