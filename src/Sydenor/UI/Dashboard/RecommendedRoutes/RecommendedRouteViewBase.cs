/*
 * Builds one recommended-route card: a title and a reason line above a clickable, rounded route
 * thumbnail. The thumbnail carries overlays, an altitude profile, a country flag, the route name,
 * and the length and climb figures. Initialize creates the children, SetRoute and
 * SetRecommendationReason fill them with data and flag the view for layout, and LayoutChildren
 * then positions them. Subclasses add their own reason-specific element by overriding Initialize
 * and LayoutChildren and calling the base first, so the base children exist and are placed before
 * theirs. A click on the thumbnail calls RouteClickedAction with the route id given to SetRoute.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Route.Recommendation;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.RecommendedRoutes
{
    public abstract class RecommendedRouteViewBase : UIView
    {
        /// <summary>
        /// These are resource paths loaded with Resources.Load; the placeholder texture is assigned
        /// at creation, before any video image URL is given.
        /// </summary>
        private const string RouteLengthIcon = "Images/Icons/icon-dist";
        private const string RouteClimbIcon = "Images/Icons/icon-asc";
        private const string RoutePlaceholder = "Images/RoutePlaceholder";
        private const string RouteOverlayTop = "Images/Icons/shadow-change-route-box";
        private const string RouteOverlayBottom = "Images/Icons/shadow-bottom-change-route-box";

        private UILabel titleLabel;
        private UIView routeView;
        private UILabel routeNameLabel;
        private UIImageLabel routeLengthLabel;
        private UIImageLabel routeClimbLabel;
        /// <summary>
        /// The route thumbnail: the overlays, altitude profile, flag and all route text are
        /// parented to it, so they sit inside the masked routeView.
        /// </summary>
        private UICachedRawImageView routeVideoImage;
        private UIImage overlayTop;
        private UIImage overlayBottom;
        private CountryFlagImage flagImage;
        private UICachedRawImageView routeAltitudeProfileImage;
        private UILabel recommendationReasonLabel;

        // Button for the Route, subscribes from Controller
        public Button RouteButton { get; private set; }
        // Action bound from Controller for Route
        public Action<int> RouteClickedAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            this.BackgroundColor = Colors.Black80;

            // need to create it first, to have the route name fit on it
            this.titleLabel = LabelFactory.Create(this.transform, 25);
            this.titleLabel.name = "titleLabel";
            this.titleLabel.Color = Colors.White;
            this.titleLabel.Size = new Vector2(260f, 45f);
            this.titleLabel.Alignment = TextAnchor.MiddleLeft;
            
            this.recommendationReasonLabel = LabelFactory.Create(this.transform, 16);
            this.recommendationReasonLabel.name = "recommendationReasonLabel";
            this.recommendationReasonLabel.Color = Colors.White;
            this.recommendationReasonLabel.Alignment = TextAnchor.MiddleLeft;
            this.recommendationReasonLabel.Size = new Vector2(260, 20);

            // need to create it first, to align it to it
            this.routeView = UIRect.Create<UIView>(this.transform, "routeView");
            this.routeView.Size = new Vector2(220f, 98f);
            // Masking together with the 16 corner radius clips the thumbnail and everything on it
            // to the rounded shape.
            this.routeView.MaskChildren = true;
            this.routeView.SetCornerRadius(16);

            // set up button to pick it
            this.RouteButton = this.routeView.AddComponent<Button>();
            this.routeView.AddComponent<MouseOverPointer>();

            this.routeVideoImage = UIRect.Create<UICachedRawImageView>(this.routeView.transform, "routeVideoImage");
            // This copies routeView's initial 220 x 98 size; the overlay and altitude-profile
            // sizes in LayoutChildren are derived from it.
            this.routeVideoImage.Size = this.routeView.Size;
            this.routeVideoImage.Texture = Resources.Load<Texture2D>(RoutePlaceholder);
            
            this.overlayTop = UIRect.Create<UIImage>(this.routeVideoImage.transform, "overlayTop");
            this.overlayTop.Sprite = Resources.Load<Sprite>(RouteOverlayTop);

            this.overlayBottom = UIRect.Create<UIImage>(this.routeVideoImage.transform, "overlayBottom");
            this.overlayBottom.Sprite = Resources.Load<Sprite>(RouteOverlayBottom);

            this.routeAltitudeProfileImage = UIRect.Create<UICachedRawImageView>(this.routeVideoImage.transform, "routeAltitudeProfileImage");
            this.routeAltitudeProfileImage.BackgroundColor = Colors.Clear;
            Color altitudeColor = Colors.Yellow;
            altitudeColor.a = 0.8f;
            this.routeAltitudeProfileImage.Color = altitudeColor;
            this.routeAltitudeProfileImage.Tinted = true;
            
            this.flagImage = UIRect.Create<CountryFlagImage>(this.routeVideoImage.transform, "flagImage");
            this.flagImage.Size = new Vector2(24, 16);

            this.routeNameLabel = LabelFactory.Create(this.routeVideoImage.transform, 16);
            this.routeNameLabel.name = "routeNameLabel";
            this.routeNameLabel.Color = Colors.White;
            this.routeNameLabel.Alignment = TextAnchor.MiddleLeft;
            // Best fit lets the name shrink from 16 down to 12 points while wrapping; text that
            // still exceeds the label height set in LayoutChildren is cut off.
            this.routeNameLabel.ResizeTextForBestFit = true;
            this.routeNameLabel.ResizeTextMaxSize = 16;
            this.routeNameLabel.ResizeTextMinSize = 12;
            this.routeNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            this.routeNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            this.routeLengthLabel = ImageLabelFactory.Create(this.routeVideoImage.transform, 16);
            this.routeLengthLabel.name = "routeLengthLabel";
            this.routeLengthLabel.Sprite = Resources.Load<Sprite>(RouteLengthIcon);
            // Icons are drawn at half their native sprite size, so a 32 x 32 sprite shows as 16 x
            // 16.
            this.routeLengthLabel.Image.Size = this.routeLengthLabel.Image.NativeSize / 2;
            this.routeLengthLabel.Image.Color = Colors.White;
            
            this.routeLengthLabel.Label.Color = Colors.White;
            
            this.routeLengthLabel.Space = 5;
            this.routeLengthLabel.Label.FontSize = 16;

            this.routeClimbLabel = ImageLabelFactory.Create(this.routeVideoImage.transform, 16);
            this.routeClimbLabel.name = "routeClimbLabel";
            this.routeClimbLabel.Sprite = Resources.Load<Sprite>(RouteClimbIcon);
            this.routeClimbLabel.Image.Size = this.routeClimbLabel.Image.NativeSize / 2;
            this.routeClimbLabel.Image.Width = this.routeClimbLabel.Image.Width;
            this.routeClimbLabel.Image.PreserveAspect = false;
            this.routeClimbLabel.Image.Color = Colors.White;
            
            this.routeClimbLabel.Label.Color = Colors.White;
            
            this.routeClimbLabel.Space = 5;
            this.routeClimbLabel.Label.FontSize = 16;
        }

        /// <summary>
        /// Fills the route part of the card; every child it writes to is created in Initialize, so
        /// that must have run first.
        /// </summary>
        public void SetRoute(int routeId,
            string videoImageUrl,
            string altitudeProfileUrl,
            string routeName,
            string countryCode,
            double length, 
            double climb,
            UnitSystem unitSystem)
        {
            // The lambda captures routeId but reads RouteClickedAction only at click time, so the
            // action may be assigned after this call, as CreateAndSetRecommendedRouteView does.
            this.RouteButton.onClick.AddListener(() => RouteClickedAction?.Invoke(routeId));
                
            this.routeVideoImage.Url = videoImageUrl;
            this.routeAltitudeProfileImage.Url = altitudeProfileUrl;
            this.flagImage.CountryCode = countryCode;
             
            this.routeNameLabel.Text = routeName;
            // Unit conversion and formatting happen here, so callers pass the route's raw length
            // and climb values.
            this.routeLengthLabel.Text = Sydenor.Utils.Units.FormatDistance(length, unitSystem);
            this.routeClimbLabel.Text = Sydenor.Utils.Units.FormatClimb(climb, unitSystem);

            // Texts have changed, so LayoutChildren must run again for its TrimSize calls to
            // resize the labels to the new text.
            this.NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Unknown makes GetTitleLabelString throw ArgumentException, so callers should pass
        /// Career, Challenge or Online; any other unlisted reason leaves both texts empty.
        /// </summary>
        public void SetRecommendationReason(RecommendationType reason)
        {
            this.titleLabel.Text = GetTitleLabelString(reason);
            this.recommendationReasonLabel.Text = GetRecommendationReasonString(reason);
            this.NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Maps the reason to a localized one-line explanation from the Dashboard strings; Unknown
        /// and any unlisted reason give an empty string.
        /// </summary>
        private string GetRecommendationReasonString(RecommendationType reason)
        {
            switch (reason)
            {
                case RecommendationType.Career:
                    return Sydenor.I18n.Dashboard.Get("recommendedRouteReasonCareerLabel");
                case RecommendationType.Challenge:
                    return Sydenor.I18n.Dashboard.Get("recommendedRouteReasonChallengeLabel");
                case RecommendationType.Online:
                    return Sydenor.I18n.Dashboard.Get("recommendedRouteReasonOnlineLabel");
                case RecommendationType.Unknown:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Challenge and Career share one title and Online has its own; Unknown is rejected with an
        /// exception, while other unlisted reasons get an empty title.
        /// </summary>
        private string GetTitleLabelString(RecommendationType reason)
        {
            switch (reason)
            {
                case RecommendationType.Challenge:
                case RecommendationType.Career:
                    return Sydenor.I18n.Dashboard.Get("recommendedRouteTitleRoutes");
                case RecommendationType.Online:
                    return Sydenor.I18n.Dashboard.Get("recommendedRouteTitleRecommended");
                case RecommendationType.Unknown:
                    throw new ArgumentException(nameof(reason));
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Positions depend on the sizes set in Initialize and the texts set by SetRoute, and each
        /// pass recomputes them all.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            this.titleLabel.Layout(0, 0, 0, 0, 167, 20);
            
            this.routeView.Layout(0, 0, 0, 0, 167, 90);
            
            // The top overlay is as wide as the thumbnail and half its height: 220 x 49 for the
            // initial 220 x 98 thumbnail.
            this.overlayTop.Width = this.routeVideoImage.Width;
            this.overlayTop.Height = this.routeVideoImage.Height / 2;
            this.overlayTop.Layout(.5f, 0, .5f, 0, 0, 0, 0, 0);
            
            // The bottom overlay and the altitude profile get the same size and the same Layout
            // arguments; the profile was created later, so it draws over the overlay.
            this.overlayBottom.Width = this.routeVideoImage.Width;
            this.overlayBottom.Height = this.routeVideoImage.Height / 2;
            this.overlayBottom.Layout(.5f, 1, .5f, 1, 0, 0, 0, 0);
            
            this.routeAltitudeProfileImage.Width = this.routeVideoImage.Width;
            this.routeAltitudeProfileImage.Height = this.routeVideoImage.Height / 2;
            this.routeAltitudeProfileImage.Layout(.5f, 1, .5f, 1, 0, 0, 0, 0);

            this.flagImage.Layout(0, 1, 0, 1, 16, 0, 0, 16);
            
            // length of route name is always: total width - width of flag - spacing between flag and route name - margin
            this.routeNameLabel.TrimSize(routeVideoImage.Width - this.flagImage.Width - 32f - 10);
            // to always fit on most views, height for 2 lines of text
            this.routeNameLabel.Height = 38;
            
            // align it to flag image
            this.routeNameLabel.Left = this.flagImage.Right + 16;
            this.routeNameLabel.CenterY = this.flagImage.CenterY;

            // Both labels are shrunk to their text first, so the climb label can be placed 10
            // units past the length label's actual right edge.
            this.routeLengthLabel.TrimSize();
            this.routeClimbLabel.TrimSize();

            this.routeLengthLabel.Layout(0, 0, 0, 0, 16, 16, 0, 0);
            this.routeClimbLabel.CenterY = this.routeLengthLabel.CenterY;
            this.routeClimbLabel.Left = this.routeLengthLabel.Right + 10;

            // The reason line takes its left edge and top from titleLabel, so this must come after
            // titleLabel.Layout.
            this.recommendationReasonLabel.TrimSize();
            this.recommendationReasonLabel.Left = this.titleLabel.Left;
            this.recommendationReasonLabel.Top = this.titleLabel.Bottom - 5;
        }
    }
}
