/*
 * One row of the online race list. Initialize creates a route profile image, a registered stripe,
 * name and author labels, start time, rider count, distance and four optional icons. Set copies
 * one race's values in and marks the row for layout. LayoutChildren positions everything, chaining
 * the optional password, trainer and multi-lap icons leftward from the rider count. Id holds the
 * race id so the row can be matched back to its race.
 */
namespace Sydenor.UI.Dashboard.OnlineRace
{
    using Sydenor.UI.Common;
    using Sydenor.UI.Factories;
    using Sydenor.Utils;
    using PeldaRia.UI;
    using PeldaRia.UI.ListView;
    using PeldaRia.Utils.Formatters;
    using PeldaRia.Utils.Units;
    using System;
    using UnityEngine;

    public class OnlineRaceListItemView : UIListViewItem
    {
        private const string ExclusiveIconPath = "Images/Icons/icon-premium";
        private const string ClockIconPath = "Images/Icons/icon-clock";
        private const string RiderIconPath = "Images/Icons/icon-cyclist";
        private const string LengthIconPath = "Images/Icons/icon-dist";
        private const string LockIconPath = "Images/Icons/icon-lock";
        private const string TrainerIconPath = "Images/Icons/icon-trainer";
        private const string MultiLapIconPath = "Images/Icons/icon-multilap";

        public int Id { get; private set; }
        /// <summary>
        /// This is only applied to the profile image when Set runs, so it must be assigned before
        /// Set.
        /// </summary>
        public Color ProfileColor { get; set; } = Colors.Gray33;

        /// <summary>
        /// The row height, also used for the full-height registered stripe.
        /// </summary>
        public const float ViewHeight = 64;

        private UILabel raceNameLabel;
        private UILabel raceAuthorLabel;
        private UIImageLabel raceStartLabel;
        private UIImageLabel ridersLabel;
        private UIImageLabel raceLengthLabel;
        private UIImage multiLapIcon;
        private UIImage exclusiveIcon;
        private UIImage registeredIndicator;
        private UIImage passwordIcon;
        private UIImage trainerIcon;

        private UICachedImageView profileImage;

        protected override void Initialize()
        {
            base.Initialize();

            // The route profile is a tinted image loaded from the URL given to Set and stretched
            // without keeping its aspect ratio.
            this.profileImage = UIRect.Create<UICachedImageView>(transform);
            this.profileImage.BackgroundColor = Colors.Clear;
            this.profileImage.PreserveAspect = false;
            this.profileImage.Tinted = true;

            this.registeredIndicator = UIRect.Create<UIImage>(transform, "registeredIndicator");
            // The green stripe along the row's height is hidden unless the user is registered for
            // the race.
            this.registeredIndicator.Size = new Vector2(8, OnlineRaceListItemView.ViewHeight);
            this.registeredIndicator.Color = Colors.Green;

            this.raceNameLabel = LabelFactory.Create(transform, fontSize: 14, fontTypeFace: FontTypeFace.Proportional);
            this.raceNameLabel.name = "raceNameLabel";
            this.raceNameLabel.Alignment = TextAnchor.MiddleLeft;
            this.raceNameLabel.Size = new Vector2(280, 16);
            this.raceNameLabel.Color = Colors.White;

            this.raceAuthorLabel = LabelFactory.Create(transform, fontSize: 12, fontTypeFace: FontTypeFace.Proportional);
            this.raceAuthorLabel.name = "raceAuthorLabel";
            this.raceAuthorLabel.Alignment = TextAnchor.MiddleLeft;
            this.raceAuthorLabel.Size = new Vector2(110, 14);
            this.raceAuthorLabel.Color = Colors.White;

            this.raceStartLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(OnlineRaceListItemView.ClockIconPath), fontSize: 14, font: Fonts.DriveMonoExtraBold);
            this.raceStartLabel.name = "raceStartLabel";
            this.raceStartLabel.Image.Size = this.raceStartLabel.Image.NativeSize / 2;
            this.raceStartLabel.HorizontalAlignment = HorizontalAlignment.Center;

            this.ridersLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(OnlineRaceListItemView.RiderIconPath), fontSize: 16, font: Fonts.DriveMonoExtraBold);
            this.ridersLabel.name = "ridersLabel";
            this.ridersLabel.Image.Size = new Vector2(16,16);
            this.ridersLabel.HorizontalAlignment = HorizontalAlignment.Right;

            this.raceLengthLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(OnlineRaceListItemView.LengthIconPath), fontSize: 14, font: Fonts.DriveMonoExtraBold);
            this.raceLengthLabel.name = "raceLengthLabel";
            this.raceLengthLabel.Image.Size = this.raceLengthLabel.Image.NativeSize / 2;
            this.raceLengthLabel.HorizontalAlignment = HorizontalAlignment.Right;

            this.passwordIcon = UIRect.Create<UIImage>(transform);
            this.passwordIcon.name = "passwordIcon";
            this.passwordIcon.Sprite = Resources.Load<Sprite>(OnlineRaceListItemView.LockIconPath);
            this.passwordIcon.Size = new Vector2(16, 16);

            this.trainerIcon = UIRect.Create<UIImage>(transform);
            this.trainerIcon.name = "trainerIcon";
            this.trainerIcon.Sprite = Resources.Load<Sprite>(OnlineRaceListItemView.TrainerIconPath);
            this.trainerIcon.Size = new Vector2(24, 24);

            this.exclusiveIcon = UIRect.Create<UIImage>(transform);
            this.exclusiveIcon.name = "exclusiveIcon";
            this.exclusiveIcon.Sprite = Resources.Load<Sprite>(OnlineRaceListItemView.ExclusiveIconPath);
            this.exclusiveIcon.Size = new Vector2(16, 16);
            this.exclusiveIcon.Color = Colors.Yellow;

            this.multiLapIcon = UIRect.Create<UIImage>(transform);
            this.multiLapIcon.name = "multiLapIcon";
            this.multiLapIcon.Sprite = Resources.Load<Sprite>(OnlineRaceListItemView.MultiLapIconPath);
            this.multiLapIcon.Size = new Vector2(16, 16);
        }

        public void Set(int raceId, string raceName, string authorName, bool registered, string routeProfileUrl, bool isExclusive, bool passwordRequired,
            bool smartTrainersOnly, double routeLength, int ridersCount, bool multiLap, DateTime startTimeUtc, UnitSystem unitSystem)
        {
            this.Id = raceId;
            this.profileImage.Color = this.ProfileColor;
            this.raceNameLabel.Text = raceName;
            this.raceAuthorLabel.Text = authorName;
            this.registeredIndicator.Hidden = !registered;

            this.profileImage.Url = routeProfileUrl;
            // The distance is formatted in the user's unit system; TrimSize fits the label so
            // right alignment uses the real text width.
            this.raceLengthLabel.Text = Units.FormatDistance(routeLength, unitSystem);
            this.raceLengthLabel.TrimSize();

            this.ridersLabel.Text = ridersCount.ToString();
            this.ridersLabel.TrimSize();

            // The start time is shown in local time with the current culture's default format.
            this.raceStartLabel.Text = startTimeUtc.ToLocalTime().ToString();
            this.raceStartLabel.TrimSize();

            this.passwordIcon.Active = passwordRequired;
            this.trainerIcon.Active = smartTrainersOnly;
            this.exclusiveIcon.Active = isExclusive;
            this.multiLapIcon.Active = multiLap;

            this.NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The profile spans the full width and two thirds of the 64-unit row height (42.67),
            // anchored at the top centre.
            this.profileImage.Size = new Vector2(this.Width, 42.666666666666666666666666666667f);
            this.profileImage.Layout(0.5f, 1, 0.5f, 1);

            this.registeredIndicator.Layout(0, 0, 0, 0);
            this.exclusiveIcon.Layout(0, 0, 0, 0, 18, 14);
            // The name moves from 18 to 39 in from the left when the exclusive icon occupies that
            // spot.
            this.raceNameLabel.Layout(0, 0, 0, 0, exclusiveIcon.Active ? 39 : 18, 14);
            this.raceAuthorLabel.Layout(0, 0, 0, 0, 18, 40);
            this.raceStartLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 11);

            this.ridersLabel.Layout(1, 0, 1, 0, 0, 11, 18);
            // Each active icon is centred on the rider count and ends at rightAnchor, which then
            // moves 10 left of that icon. If only password and multi-lap are active, multi-lap
            // sits directly left of the password icon.
            float rightAnchor = ridersLabel.Left - 10;


            if(this.passwordIcon.Active)
            {
                this.passwordIcon.Center = this.ridersLabel.Center;
                this.passwordIcon.Right = rightAnchor;
                rightAnchor = this.passwordIcon.Left - 10;
            }

            if(this.trainerIcon.Active)
            {
                this.trainerIcon.Center = this.ridersLabel.Center;
                this.trainerIcon.Right = rightAnchor;
                rightAnchor = this.trainerIcon.Left - 10;
            }

            // Multi-lap is the last one in the chain, so the anchor is not moved after it.
            if(this.multiLapIcon.Active)
            {
                this.multiLapIcon.Center = this.ridersLabel.Center;
                this.multiLapIcon.Right = rightAnchor;
            }

            this.raceLengthLabel.Layout(1, 0, 1, 0, 0, 37, 18);
        }
    }
}
