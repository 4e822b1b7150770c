/*
 * Builds a rounded dark card for one route. The card holds a flag and name row, a row for length
 * and climb, labels for the personal record and the route record, a video thumbnail, a download
 * button and a waiting indicator. Initialize creates all the children and wires the download
 * button to the controller that Awake adds. SetInfo, SetRecords and SetDownloadable only change
 * content and visibility, then set NeedsLayoutChildren so that LayoutChildren places everything
 * again. The width of the route name depends on RouteInfoRightInset, which subclasses enlarge to
 * make room for more buttons.
 */
using System;
using Sydenor.UI.Common;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Dashboard
{
    public class RouteDetailViewBase : UIView
    {
        #region constants

        /// <summary>
        /// These are paths for Resources.Load, relative to a Resources folder.
        /// </summary>
        private const string RoutePlaceholder = "Images/RoutePlaceholder";
        private const string RouteLengthIcon = "Images/Icons/icon-dist";
        private const string RouteClimbIcon = "Images/Icons/icon-asc";
        private const string PersonalRecordIcon = "Images/Icons/icon-personal-record";
        private const string RouteRecordIcon = "Images/Icons/icon-record";
        private const string DownloadIcon = "Images/Icons/icon-download";

        #endregion

        #region members

        protected UIView routeInfo;
        protected UILabel routeNameLabel;
        protected CountryFlagImage flagImage;
        protected UIView routeLengthClimb;
        protected UIImageLabel routeLengthLabel;
        protected UIImageLabel routeClimbLabel;
        protected UIImageLabel routePersonalRecordLabel;
        protected UIImageLabel routeRecordLabel;
        protected UICachedRawImageView routeVideo;

        /// <summary>
        /// The indicator is created with this view as its target, and only SetWaitingIndicator
        /// shows or hides it.
        /// </summary>
        private UIWaitingIndicatorView waitingIndicator;

        #endregion

        #region properties

        public UIButton DownloadButton { get; private set; }
        public RouteDetailViewController Controller { get; private set; }

        #endregion

        #region lifecycle

        protected override void Awake()
        {
            base.Awake();
            // The controller lives on the same game object. Initialize, here and in subclasses,
            // binds button clicks to its methods, so Controller must already exist when Initialize
            // runs.
            Controller = this.AddComponent<RouteDetailViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Black80;
            SetCornerRadius(16);

            routeInfo = Create<UIView>(transform, "routeInfo");
            routeInfo.Size = new Vector2(300, 40);

            flagImage = Create<CountryFlagImage>(routeInfo.transform, "flagImage");
            flagImage.Size = new Vector2(24, 16);

            routeNameLabel = LabelFactory.Create(routeInfo.transform, 25, FontTypeFace.Proportional);
            routeNameLabel.name = "routeNameLabel";
            routeNameLabel.Color = Colors.White;
            routeNameLabel.Alignment = TextAnchor.MiddleLeft;
            // The name shrinks from 25 down to 16 to fit the 40-high row, wraps onto more lines,
            // and cuts off whatever still does not fit, so it never spills into the row below.
            routeNameLabel.ResizeTextForBestFit = true;
            routeNameLabel.ResizeTextMaxSize = 25;
            routeNameLabel.ResizeTextMinSize = 16;
            routeNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            routeNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            routeLengthClimb = Create<UIView>(transform, "routeLengthClimb");
            routeLengthClimb.Size = new Vector2(300, 24);

            routeLengthLabel = ImageLabelFactory.Create(routeLengthClimb.transform, Resources.Load<Sprite>(RouteLengthIcon), null, 19, FontTypeFace.Proportional);
            routeLengthLabel.name = "routeLengthLabel";
            // The icon is drawn at half its sprite's native size.
            routeLengthLabel.Image.Size = routeLengthLabel.Image.NativeSize / 2;
            routeLengthLabel.Label.Color = Colors.White;
            routeLengthLabel.Space = 5;

            routeClimbLabel = ImageLabelFactory.Create(routeLengthClimb.transform, Resources.Load<Sprite>(RouteClimbIcon), null, 19, FontTypeFace.Proportional);
            routeClimbLabel.name = "routeClimbLabel";
            routeClimbLabel.Image.Size = routeClimbLabel.Image.NativeSize / 2;
            routeClimbLabel.Label.Color = Colors.White;
            routeClimbLabel.Space = 5;

            routePersonalRecordLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(PersonalRecordIcon), null, 19, FontTypeFace.Proportional);
            routePersonalRecordLabel.name = "routePersonalRecordLabel";
            routePersonalRecordLabel.Image.Size = new Vector2(16, 16);
            routePersonalRecordLabel.Label.Color = Colors.White;
            // Both record labels start hidden, and only SetRecords shows them, when it gets a
            // positive time.
            routePersonalRecordLabel.Active = false;

            routeRecordLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(RouteRecordIcon), null, 19, FontTypeFace.Proportional);
            routeRecordLabel.name = "routeRecordLabel";
            routeRecordLabel.Image.Size = new Vector2(16, 16);
            routeRecordLabel.Label.Color = Colors.Yellow;
            routeRecordLabel.Active = false;

            routeVideo = Create<UICachedRawImageView>(transform, "routeVideo");
            routeVideo.Size = new Vector2(180, 98);
            routeVideo.Texture = Resources.Load<Texture2D>(RoutePlaceholder);
            routeVideo.SetCornerRadius(16);
            routeVideo.MaskChildren = true;

            // The button shows only an icon and stays hidden until SetDownloadable(true) is
            // called.
            DownloadButton = ButtonFactory.CreateWhite25(transform, null, Resources.Load<Sprite>(DownloadIcon), ButtonSize.Plain, ButtonStyle.Round);
            DownloadButton.name = "DownloadButton";
            DownloadButton.AddComponent<MouseOverPointer>();
            DownloadButton.OnClick.AddListener(Controller.DownloadVideo);
            DownloadButton.Active = false;

            waitingIndicator = Create<UIWaitingIndicatorView>(transform, null);
            waitingIndicator.SetTarget(this);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Example: with Width 600 and the download button hidden, the inset is 20, so
            // routeInfo gets 600 - 20 - 20 = 560. With an active 44-wide download button the inset
            // is 74, so routeInfo gets 506.
            routeInfo.Width = Width - 20 - RouteInfoRightInset;
            routeInfo.Layout(0, 0, 0, 0, 20, 16, 0, 0);
            flagImage.Layout(0, 0.5f, 0, 0.5f, 0, 0, 0, 0);
            // The name label fills the rest of the row after the flag and a 10 gap, and is centred
            // on the flag vertically.
            routeNameLabel.Size = new Vector2(routeInfo.Width - flagImage.Width - 10, routeInfo.Height);
            routeNameLabel.Left = flagImage.Right + 10;
            routeNameLabel.CenterY = flagImage.CenterY;

            // When routeLengthClimb is null, the record labels go 8 below the route info.
            // Otherwise they go 8 below the length and climb row, and SetInfo also skips the
            // distance texts in that case.
            float recordsTop = routeInfo.Bottom + 8;
            if (routeLengthClimb != null)
            {
                routeLengthClimb.Width = Width - 40;
                routeLengthClimb.Left = 20;
                routeLengthClimb.Top = routeInfo.Bottom + 8;
                // Trimming first makes routeLengthLabel.Right follow the current text width, so
                // the climb label always sits 20 after the end of the length text.
                routeLengthLabel.TrimSize();
                routeClimbLabel.TrimSize();
                routeLengthLabel.Layout(0, 0.5f, 0, 0.5f, 0, 0, 0, 0);
                routeClimbLabel.CenterY = routeLengthLabel.CenterY;
                routeClimbLabel.Left = routeLengthLabel.Right + 20;
                recordsTop = routeLengthClimb.Bottom + 8;
            }

            routePersonalRecordLabel.TrimSize();
            routePersonalRecordLabel.Left = 20;
            routePersonalRecordLabel.Top = recordsTop;

            routeRecordLabel.TrimSize();
            // A hidden personal record leaves no gap, because the route record then takes its
            // place at x 20. When the personal record is shown and its Right is 120, the route
            // record starts at 140.
            routeRecordLabel.Left = routePersonalRecordLabel.Active ? routePersonalRecordLabel.Right + 20 : 20;
            routeRecordLabel.Top = recordsTop;

            // The video thumbnail sits at the bottom right corner. The mobile subclass moves it
            // higher.
            routeVideo.Layout(1, 1, 1, 1, 0, 0, 20, 20);

            DownloadButton.Layout(1, 0, 1, 0, 0, 16, 20, 0);
        }

        #endregion

        /// <summary>
        /// Space on the right of the route name, kept for the buttons.
        /// </summary>
        protected virtual float RouteInfoRightInset => DownloadButton.Active ? DownloadButton.Width + 30 : 20;

        #region public methods

        /// <summary>
        /// Length and climb are formatted in the given unit system. A relayout is requested because
        /// new texts change the widths that LayoutChildren trims to.
        /// </summary>
        public void SetInfo(string name, string countryCode, string videoScreenUrl, double length, double climb, UnitSystem unitSystem)
        {
            routeNameLabel.Text = name;
            flagImage.CountryCode = countryCode;
            routeVideo.Url = videoScreenUrl;
            if (routeLengthClimb != null)
            {
                routeLengthLabel.Text = Sydenor.Utils.Units.FormatDistance(length, unitSystem);
                routeClimbLabel.Text = Sydenor.Utils.Units.FormatClimb(climb, unitSystem);
            }
            NeedsLayoutChildren = true;
        }

        public void SetRecords(TimeSpan personalRecord, TimeSpan routeRecord)
        {
            // A zero or negative time hides its label. The text is still formatted, and it shows
            // once a positive time arrives.
            routePersonalRecordLabel.Active = personalRecord > TimeSpan.Zero;
            routePersonalRecordLabel.Text = TimeFormatter.Format(personalRecord.TotalSeconds, TimeFormat.Style1);
            routeRecordLabel.Active = routeRecord > TimeSpan.Zero;
            routeRecordLabel.Text = TimeFormatter.Format(routeRecord.TotalSeconds, TimeFormat.Style1);
            NeedsLayoutChildren = true;
        }

        public void SetDownloadable(bool downloadable)
        {
            // A relayout is needed because the button's visibility changes RouteInfoRightInset and
            // so the width of the route name.
            DownloadButton.Active = downloadable;
            NeedsLayoutChildren = true;
        }

        public void SetWaitingIndicator(bool waiting)
        {
            if (waiting)
                waitingIndicator.Show(null);
            else
                waitingIndicator.Hide();
        }

        #endregion
    }
}
