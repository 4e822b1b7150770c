/*
 * Displays one entry in a list of nearby riders: an avatar or a rank, the name, an optional
 * group-ride leader marker, the distance gap, and a speed or power value with its unit icon.
 * SetRiderItems sets the identity parts. UpdateValues applies visibility on every call but
 * rewrites the numbers at most every half second. UpdateOrder eases a fractional Order toward the
 * row's list position, and that value also picks the alternating background. LayoutChildren places
 * everything at fixed offsets, with the value icon following the trimmed value text.
 */
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Units;
using System;

namespace Sydenor.UI.Training.NearbyRiders
{
    public class RiderView : UIView
    {
        private const int DefaultWidth = 200;
        private const int DefaultHeight = 44;

        private const string IconFtpPath = "Images/Icons/icon-ftp-hr";
        private const string IconWkgPath = "Images/Icons/icon-wpkg-hr";
        private const string IconKmphPath = "Images/Icons/icon-kmh";
        private const string IconMiphPath = "Images/Icons/icon-mih";
        private const string IconGroupRideLeaderPath = "Images/Icons/icon-leader-star";

        /// <summary>
        /// These are the alternating row colours, and UpdateValues chooses between them using
        /// Order.
        /// </summary>
        private static readonly UnityEngine.Color LightBackground = Colors.Black25;
        private static readonly UnityEngine.Color DarkBackground = Colors.Black50;

        /// <summary>
        /// Loaded once in Awake. SetRiderValueIcon swaps them into riderValueIcon and compares
        /// references to skip assignments that would change nothing.
        /// </summary>
        private UnityEngine.Sprite iconFtp;
        private UnityEngine.Sprite iconWkg;
        private UnityEngine.Sprite iconMih;
        private UnityEngine.Sprite iconKmh;

        private UIView groupRideLeaderBackground;
        private UIView groupRideLeaderIconBackground;
        private UIImage groupRideLeaderIcon;
        private UILabel riderNameLabel;
        private UILabel riderValueLabel;
        private UIImage riderValueIcon;
        private UILabel riderDistanceDifferenceLabel;
        private UILabel riderDistanceDifferenceUnitsLabel;

        /// <summary>
        /// Time of the last text refresh in UpdateValues, used to limit rewrites to one per 0.5
        /// seconds.
        /// </summary>
        private TimeSpan updateValuesTimestamp;

        public AvatarView AvatarView { get; private set; }
        public UILabel RiderRankLabel { get; private set; }
        public int RiderId { get; private set; }
        /// <summary>
        /// float.MinValue marks an entry that has no position yet; UpdateOrder replaces it with the
        /// first order it receives.
        /// </summary>
        public float Order { get; set; } = float.MinValue;

        protected override void Awake()
        {
            base.Awake();
            iconFtp = UnityEngine.Resources.Load<UnityEngine.Sprite>(IconFtpPath);
            iconWkg = UnityEngine.Resources.Load<UnityEngine.Sprite>(IconWkgPath);
            iconKmh = UnityEngine.Resources.Load<UnityEngine.Sprite>(IconKmphPath);
            iconMih = UnityEngine.Resources.Load<UnityEngine.Sprite>(IconMiphPath);
        }

        protected override void Initialize()
        {
            base.Initialize();

            Size = new UnityEngine.Vector2(DefaultWidth, DefaultHeight);

            riderNameLabel = LabelFactory.Create(transform, 16);
            riderNameLabel.name = "riderNameLabel";
            riderNameLabel.Color = Colors.White;
            riderNameLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;
            riderNameLabel.VerticalOverflow = UnityEngine.VerticalWrapMode.Truncate;
            riderNameLabel.Size = new UnityEngine.Vector2(150, 22);

            groupRideLeaderBackground = UIRect.Create<UIView>(transform, "groupRideLeaderBackground");
            groupRideLeaderBackground.Size = new UnityEngine.Vector2(38, 38);
            groupRideLeaderBackground.BackgroundColor = Colors.Black;
            groupRideLeaderBackground.SetCornerRadius(19);

            AvatarView = UIRect.Create<AvatarView>(transform, nameof(AvatarView));
            AvatarView.BorderWidth = 2;
            AvatarView.Size = new UnityEngine.Vector2(34, 34);

            // Parented to AvatarView, so its layout is relative to the avatar rather than to the
            // row.
            groupRideLeaderIconBackground = UIRect.Create<UIView>(AvatarView.transform, "groupRideLeaderIconBackground");
            groupRideLeaderIconBackground.Size = new UnityEngine.Vector2(16, 16);
            groupRideLeaderIconBackground.SetCornerRadius(8);
            groupRideLeaderIconBackground.BackgroundColor = Colors.Black;

            groupRideLeaderIcon = UIRect.Create<UIImage>(groupRideLeaderIconBackground.transform, "groupRideLeaderIcon");
            groupRideLeaderIcon.Sprite = UnityEngine.Resources.Load<UnityEngine.Sprite>(IconGroupRideLeaderPath);
            groupRideLeaderIcon.Size = new UnityEngine.Vector2(12, 12);

            RiderRankLabel = LabelFactory.Create(transform, 19);
            RiderRankLabel.name = "RiderRankLabel";
            RiderRankLabel.Size = new UnityEngine.Vector2(34, 44);
            RiderRankLabel.ResizeTextMaxSize = 19;
            RiderRankLabel.ResizeTextForBestFit = true;
            RiderRankLabel.Color = Colors.White;
            RiderRankLabel.Active = false;

            riderDistanceDifferenceLabel = LabelFactory.Create(transform, fontTypeFace: FontTypeFace.Monospaced);
            riderDistanceDifferenceLabel.name = "riderDistanceDifferenceLabel";
            riderDistanceDifferenceLabel.Color = Colors.White;
            riderDistanceDifferenceLabel.Alignment = UnityEngine.TextAnchor.MiddleRight;
            riderDistanceDifferenceLabel.Size = new UnityEngine.Vector2(65, 23);

            // Child of the distance label, so its layout follows that label's position.
            riderDistanceDifferenceUnitsLabel = LabelFactory.Create(riderDistanceDifferenceLabel.transform, 14);
            riderDistanceDifferenceUnitsLabel.name = "riderDistanceDifferenceUnitsLabel";
            riderDistanceDifferenceUnitsLabel.Color = Colors.White;
            riderDistanceDifferenceUnitsLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;
            riderDistanceDifferenceUnitsLabel.Size = new UnityEngine.Vector2(25, 23);

            riderValueLabel = LabelFactory.Create(transform, fontTypeFace: FontTypeFace.Monospaced);
            riderValueLabel.name = "riderValueLabel";
            riderValueLabel.Color = Colors.LightGray;
            riderValueLabel.Height = 22;
            riderValueLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;

            riderValueIcon = UIRect.Create<UIImage>(transform, "riderValueIcon");
            // Starting unit icon; SetRiderValueIcon may replace it on the first timed refresh.
            riderValueIcon.Sprite = iconFtp;
            riderValueIcon.Color = Colors.LightGray;
        }

        public void SetRiderItems(string avatarUrl, UnityEngine.Color riderColor, string riderName, bool groupRideLeader)
        {
            AvatarView.Url = avatarUrl;
            AvatarView.BorderColor = riderColor;
            AvatarView.BackgroundColor = riderColor;

            riderNameLabel.Text = riderName;

            groupRideLeaderBackground.Active = groupRideLeader;
            groupRideLeaderIconBackground.Active = groupRideLeader;
            groupRideLeaderIcon.Active = groupRideLeader;
        }

        /// <summary>
        /// Order snaps to the target on the first call and for gaps of 3 or more. Smaller gaps move
        /// toward the target at 5 × diff per second, clamped so Order never overshoots. diff is at
        /// least 1, so the last fraction still closes at 5 per second. Example: Order 4, order 5
        /// and deltaTime 0.02 give diff 1 and the range 3.9 to 4.1, so Order becomes 4.1; with
        /// order 6, diff is 2 and Order becomes 4.2.
        /// </summary>
        public void UpdateOrder(int order)
        {
            if (Order == float.MinValue)
            {
                Order = order;
            }

            float diff = UnityEngine.Mathf.Max(1, UnityEngine.Mathf.Abs(order - Order));

            if (diff >= 3)
            {
                Order = order;
            }
            else
            {
                Order = UnityEngine.Mathf.Clamp(order, Order - UnityEngine.Time.deltaTime * 5 * diff, Order + UnityEngine.Time.deltaTime * 5 * diff);
            }
        }

        /// <summary>
        /// Replaces the avatar with rank text, e.g. rank 3 shows "3.".
        /// </summary>
        public void UpdateRank(int rank)
        {
            AvatarView.Active = false;
            RiderRankLabel.Active = true;
            RiderRankLabel.Text = $"{rank}.";
        }

        /// <summary>
        /// Visibility of the followed-rider and leader parts is applied on every call. Label text
        /// is rewritten only when more than 0.5 seconds have passed since the last rewrite, and a
        /// rewrite also flags a relayout. The background colour is refreshed from Order on every
        /// call.
        /// </summary>
        public void UpdateValues(int riderId, double distanceDifference, double value,
            Sydenor.Backend.SydenorAttribute valueAttribute, UnitSystem unitSystem,
            Sydenor.Backend.User.Settings.PowerUnit powerUnit, bool followedRider, bool groupRideLeader)
        {
            RiderId = riderId;

            riderDistanceDifferenceLabel.Active = !followedRider;
            riderDistanceDifferenceUnitsLabel.Active = !followedRider;

            // For the followed rider, the black leader circle behind the avatar is hidden while
            // the small star badge stays visible.
            groupRideLeaderBackground.Active = groupRideLeader && !followedRider;
            groupRideLeaderIconBackground.Active = groupRideLeader;
            groupRideLeaderIcon.Active = groupRideLeader;

            bool timeElapsed = Clock.SecondsSince(updateValuesTimestamp) > 0.5;

            if (timeElapsed)
            {
                if (!followedRider)
                {
                    // The first part goes to the number label and the second to the units label.
                    var parts = Sydenor.Utils.Units.FormatDistanceParts(distanceDifference, unitSystem);
                    riderDistanceDifferenceLabel.Text = parts[0];
                    riderDistanceDifferenceUnitsLabel.Text = parts[1];
                }

                SetRiderValueIcon(valueAttribute, powerUnit, unitSystem);
                switch (valueAttribute)
                {
                    case Sydenor.Backend.SydenorAttribute.Speed:
                        riderValueLabel.Text = Sydenor.Utils.Units.FormatSpeedValue(value, unitSystem);
                        riderValueLabel.TrimSize();
                        break;
                    case Sydenor.Backend.SydenorAttribute.Power:
                        // FTP shows whole numbers and other power units show one decimal, so 250.4
                        // becomes "250" or "250.4". ToString with a format string uses the current
                        // culture's decimal separator.
                        string powerText = value.ToString(
                            powerUnit == Sydenor.Backend.User.Settings.PowerUnit.Ftp
                                ? "0"
                                : "0.0");

                        // Power text is replaced and trimmed only when it has changed, whereas the
                        // speed branch trims on every refresh.
                        if (!riderValueLabel.Text.Equals(powerText))
                        {
                            riderValueLabel.Text = powerText;
                            riderValueLabel.TrimSize();
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(valueAttribute));
                }

                // The timestamp is set only on a refresh, so calls within the next half second
                // keep the old text.
                updateValuesTimestamp = Clock.Now;
                NeedsLayoutChildren = true;
            }

            // Only an Order exactly on an even integer gets the light colour. While UpdateOrder is
            // easing, a value like 4.1 gives 4.1 % 2 = 0.1 and the dark colour.
            BackgroundColor = Order % 2 == 0 ? LightBackground : DarkBackground;
        }

        /// <summary>
        /// Picks the unit icon: km/h or mi/h for speed according to the unit system, FTP or W/kg
        /// for power according to the power unit. Any other unit value leaves the current sprite,
        /// and an attribute other than Speed or Power throws.
        /// </summary>
        private void SetRiderValueIcon(Sydenor.Backend.SydenorAttribute attribute,
            Sydenor.Backend.User.Settings.PowerUnit powerUnit, UnitSystem unitSystem)
        {
            switch (attribute)
            {
                case Sydenor.Backend.SydenorAttribute.Speed:
                    if (unitSystem == UnitSystem.Metric && riderValueIcon.Sprite != iconKmh)
                    {
                        riderValueIcon.Sprite = iconKmh;
                    }
                    else if (unitSystem == UnitSystem.English && riderValueIcon.Sprite != iconMih)
                    {
                        riderValueIcon.Sprite = iconMih;
                    }

                    break;
                case Sydenor.Backend.SydenorAttribute.Power:
                    if (powerUnit == Sydenor.Backend.User.Settings.PowerUnit.Ftp && riderValueIcon.Sprite != iconFtp)
                    {
                        riderValueIcon.Sprite = iconFtp;
                    }
                    else if (powerUnit == Sydenor.Backend.User.Settings.PowerUnit.WattPerKg && riderValueIcon.Sprite != iconWkg)
                    {
                        riderValueIcon.Sprite = iconWkg;
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(attribute));
            }

            // Recomputed on every call at half the sprite's native size, so a 32×32 sprite is
            // drawn at 16×16.
            riderValueIcon.Size = riderValueIcon.NativeSize / 2;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            riderNameLabel.Layout(0, 0, 0, 0, 40, 0, 0, 0);

            groupRideLeaderBackground.Layout(0, 0, 0, 0, 0, 2, 0, 0);
            AvatarView.Layout(0, 0, 0, 0, 2, 4, 0, 0);
            groupRideLeaderIconBackground.Layout(1, 0, 0.5f, 0.5f, 0, 5, 5, 0);
            groupRideLeaderIcon.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

            riderDistanceDifferenceLabel.Layout(0, 0, 0, 0, 113, 21, 0, 0);
            riderDistanceDifferenceUnitsLabel.Layout(1, 0.5f, 0, 0.5f, 2, 0, 0, 0);

            riderValueLabel.Layout(0, 0, 0, 0, 39, 22, 0, 0);
            // Follows riderValueLabel's trimmed width, so the icon sits 4 units after the text
            // however many digits it has.
            riderValueIcon.CenterY = riderValueLabel.CenterY;
            riderValueIcon.Left = riderValueLabel.Right + 4;
        }
    }
}
