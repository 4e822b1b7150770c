/*
 * Renders one row of an event list. Initialize builds the route-profile image, a green registered
 * strip, the name and author labels, the start-time, rider and distance image labels, and icons
 * for password, trainer, exclusive, multi-lap and group ride. Set copies one event's data into
 * these children and requests a layout. LayoutChildren then positions them and stacks whichever
 * icons are active from right to left, starting beside the rider count. Set writes to the children
 * that Initialize creates, so it can only run after Initialize.
 */
using System;
using System.Globalization;
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.Backend.Event;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Units;
using UnityEngine;
using EventType = Sydenor.Backend.Event.EventType;

namespace Sydenor.UI.Dashboard.Event
{
    public class EventListItemView : UIListViewItem
    {
        private const string ExclusiveIconPath = "Images/Icons/icon-premium";
        private const string ClockIconPath = "Images/Icons/icon-clock";
        private const string RiderIconPath = "Images/Icons/icon-cyclist";
        private const string LengthIconPath = "Images/Icons/icon-dist";
        private const string LockIconPath = "Images/Icons/icon-lock";
        private const string TrainerIconPath = "Images/Icons/icon-trainer";
        private const string MultiLapIconPath = "Images/Icons/icon-multilap";
        private const string GroupRideIconPath = "Images/Icons/icon-groupride";

        /// <summary>
        /// Row height. It also sets the height of the registered strip, so the strip runs the full
        /// height of the row.
        /// </summary>
        public const float ViewHeight = 64;

        /// <summary>
        /// Holds the event id from the latest Set call.
        /// </summary>
        public int Id { get; private set; }

        private UILabel eventNameLabel;
        private UILabel eventAuthorLabel;

        private UIImageLabel eventStartLabel;
        private UIImageLabel ridersLabel;
        private UIImageLabel eventLengthLabel;
        private UIImageLabel groupRideLabel;

        private UIImage multiLapIcon;
        private UIImage exclusiveIcon;
        private UIImage registeredIndicator;
        private UIImage passwordIcon;
        private UIImage trainerIcon;

        private UICachedImageView profileImage;

        /// <summary>
        /// Set copies this value into the profile image colour on each call, so a change only takes
        /// effect at the next Set.
        /// </summary>
        public Color ProfileColor { get; set; } = Colors.Gray33;

        protected override void Initialize()
        {
            base.Initialize();

            profileImage = UIRect.Create<UICachedImageView>(transform);
            profileImage.BackgroundColor = Colors.Clear;
            profileImage.PreserveAspect = false;
            // With tinting on, the ProfileColor that Set assigns recolours the route-profile
            // image.
            profileImage.Tinted = true;

            registeredIndicator = UIRect.Create<UIImage>(transform, "registeredIndicator");
            registeredIndicator.Size = new Vector2(8, ViewHeight);
            registeredIndicator.Color = Colors.Green;

            eventNameLabel = LabelFactory.Create(transform, 14, FontTypeFace.Proportional);
            eventNameLabel.name = "eventNameLabel";
            eventNameLabel.Alignment = TextAnchor.MiddleLeft;
            eventNameLabel.Size = new Vector2(280, 16);
            eventNameLabel.Color = Colors.White;

            eventAuthorLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            eventAuthorLabel.name = "eventAuthorLabel";
            eventAuthorLabel.Alignment = TextAnchor.MiddleLeft;
            eventAuthorLabel.Size = new Vector2(110, 14);
            eventAuthorLabel.Color = Colors.White;

            eventStartLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(ClockIconPath), null, fontSize: 14, font: Fonts.DriveMonoExtraBold);
            eventStartLabel.name = "eventStartLabel";
            // Shows the clock icon at half its native size. For example, a 32x32 sprite is drawn
            // at 16x16.
            eventStartLabel.Image.Size = eventStartLabel.Image.NativeSize / 2;
            eventStartLabel.HorizontalAlignment = HorizontalAlignment.Center;

            ridersLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(RiderIconPath), null, fontSize: 16, font: Fonts.DriveMonoExtraBold);
            ridersLabel.name = "ridersLabel";
            ridersLabel.Image.Size = new Vector2(16, 16);
            ridersLabel.HorizontalAlignment = HorizontalAlignment.Right;

            eventLengthLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(LengthIconPath), null, fontSize: 14, font: Fonts.DriveMonoExtraBold);
            eventLengthLabel.name = "eventLengthLabel";
            eventLengthLabel.Image.Size = eventLengthLabel.Image.NativeSize / 2;
            eventLengthLabel.HorizontalAlignment = HorizontalAlignment.Right;

            passwordIcon = UIRect.Create<UIImage>(transform);
            passwordIcon.name = "passwordIcon";
            passwordIcon.Sprite = Resources.Load<Sprite>(LockIconPath);
            passwordIcon.Size = new Vector2(16, 16);

            trainerIcon = UIRect.Create<UIImage>(transform);
            trainerIcon.name = "trainerIcon";
            trainerIcon.Sprite = Resources.Load<Sprite>(TrainerIconPath);
            trainerIcon.Size = new Vector2(24, 24);

            exclusiveIcon = UIRect.Create<UIImage>(transform);
            exclusiveIcon.name = "exclusiveIcon";
            exclusiveIcon.Sprite = Resources.Load<Sprite>(ExclusiveIconPath);
            exclusiveIcon.Size = new Vector2(16, 16);
            exclusiveIcon.Color = Colors.Yellow;

            multiLapIcon = UIRect.Create<UIImage>(transform);
            multiLapIcon.name = "multiLapIcon";
            multiLapIcon.Sprite = Resources.Load<Sprite>(MultiLapIconPath);
            multiLapIcon.Size = new Vector2(16, 16);

            // The text is a fixed string rather than an I18n lookup. The label starts inactive,
            // and Set turns it on only for GroupRide events.
            groupRideLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(GroupRideIconPath), text: "Group Ride", fontSize: 14, typeFace: FontTypeFace.Proportional);
            groupRideLabel.name = "groupRideLabel";
            groupRideLabel.Image.Size = new Vector2(20, 20);
            groupRideLabel.TrimSize();
            groupRideLabel.Active = false;
        }

        public void Set(int id, string raceName, string authorName, bool registered, string routeProfileUrl, bool isExclusive, EventType eventType, bool passwordRequired, bool smartTrainersOnly, double routeLength, int ridersCount, bool multiLap, DateTime startTimeUtc, UnitSystem unitSystem)
        {
            Id = id;
            profileImage.Color = ProfileColor;

            eventNameLabel.Text = raceName;
            eventAuthorLabel.Text = authorName;
            // The green strip is visible only for events the user is registered for.
            registeredIndicator.Hidden = !registered;
            profileImage.Url = routeProfileUrl;
            eventLengthLabel.Text = Utils.Units.FormatDistance(routeLength, unitSystem);
            // TrimSize refits the label to its new text. LayoutChildren right-aligns this label,
            // so it needs the correct width first.
            eventLengthLabel.TrimSize();

            ridersLabel.Text = ridersCount.ToString();
            ridersLabel.TrimSize();

            // The start time is converted to local time and formatted with the current culture. If
            // that formatting throws, the catch formats it again with the invariant culture so the
            // label still shows a time.
            try
            {
                eventStartLabel.Text = startTimeUtc.ToLocalTime().ToString(CultureInfo.CurrentCulture);
            }
            catch(Exception)
            {
                eventStartLabel.Text = startTimeUtc.ToLocalTime().ToString(CultureInfo.InvariantCulture);
            }

            eventStartLabel.TrimSize();
            
            passwordIcon.Active = passwordRequired;
            trainerIcon.Active = smartTrainersOnly;
            exclusiveIcon.Active = isExclusive;
            multiLapIcon.Active = multiLap;
            groupRideLabel.Active = eventType == EventType.GroupRide;

            // Icon visibility and label widths have changed, and LayoutChildren reads both, so a
            // new layout is requested.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The route profile spans the full row width at a fixed height of 42.666667.
            profileImage.Size = new Vector2(Width, 42.666667f);
            profileImage.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);

            registeredIndicator.Layout(0, 0, 0, 0, 0, 0, 0, 0);

            exclusiveIcon.Layout(0, 0, 0, 0, 18, 14);
            // The name label narrows from 280 to 210 when the group-ride label is shown. That
            // label is later bottom-aligned with the name, so they share a line.
            eventNameLabel.Width = groupRideLabel.Active ? 210 : 280;
            // When the exclusive icon is shown at x 18 with a width of 16, the name moves to x 39,
            // which leaves a 5-unit gap (18 + 16 + 5).
            eventNameLabel.Layout(0, 0, 0, 0, exclusiveIcon.Active ? 39 : 18, 14);

            eventAuthorLabel.Layout(0, 0, 0, 0, 18, 40);

            eventStartLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 11);

            ridersLabel.Layout(1, 0, 1, 0, 0, 11, 18, 0);

            // left works as a cursor that starts 10 units left of the rider count. Each active
            // icon is vertically centred on the rider label with its right edge at the cursor, and
            // the cursor then moves to 10 units left of that icon. For example, if the riders
            // label's Left is 300, a 16-wide lock icon spans 274 to 290, and the cursor moves to
            // 264 for the next icon.
            float left = ridersLabel.Left - 10;

            if (passwordIcon.Active)
            {
                // Setting Center matches the vertical centre of the riders label. The Right
                // assignment after it then overrides the horizontal position.
                passwordIcon.Center = ridersLabel.Center;
                passwordIcon.Right = left;
                left = passwordIcon.Left - 10;
            }
            if (trainerIcon.Active)
            {
                trainerIcon.Center = ridersLabel.Center;
                trainerIcon.Right = left;
                left = trainerIcon.Left - 10;
            }

            if (multiLapIcon.Active)
            {
                multiLapIcon.Center = ridersLabel.Center;
                multiLapIcon.Right = left;
                left = multiLapIcon.Left - 10;
            }

            // The group-ride label is placed last and does not advance the cursor. It is
            // bottom-aligned with the event name rather than centred on the rider count.
            if (groupRideLabel.Active)
            {
                groupRideLabel.TrimSize();
                groupRideLabel.Bottom = eventNameLabel.Bottom;
                groupRideLabel.Right = left;
            }

            // The distance label is placed independently of the icon cursor.
            eventLengthLabel.Layout(1, 0, 1, 0, 0, 37, 18, 0);
        }
    }
}
