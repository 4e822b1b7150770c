/*
 * Builds and fills one row of the riders list. Initialize creates a horizontal strip of columns:
 * rank, avatar, flag, name, finish flag, team, speed, and distance or gap. It also adds a
 * highlight frame that sits outside the strip. The sport-specific subclasses call SetRider, which
 * fills those columns for one rider, treating double.MinValue as "no finish time".
 * SetActiveColumns hides columns as the screen scale grows. SetRider then asks for a child layout
 * pass, which resizes the strip and places the flag one frame later.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.RidersList
{
    public abstract class RiderListViewItemBase : UIListViewItem
    {
        /// <summary>
        /// Alternating row shades; SetRider picks one by the parity of the rider's rank, not of the
        /// row index.
        /// </summary>
        private static readonly Color lightBackground = Colors.Black25;
        private static readonly Color darkBackground = Colors.Black50;

        private const string finishFlagSprite = "Images/Icons/icon-finish";
        private const string hightlightSprite = "Images/Backgrounds/frame";
        /// <summary>
        /// Row height in layout units, used by the data source for every row and by the headers for
        /// their title heights; it is also the rank column's width, so that column is square.
        /// </summary>
        public const int ViewHeight = 45;

        /// <summary>
        /// Holds every column as a child of a HorizontalLayoutGroup; subclasses add columns to it,
        /// and their sibling index decides where they appear.
        /// </summary>
        protected UIRect layoutHolder;

        /// <summary>
        /// Protected so subclasses can set its width and text; the base only gives it an empty
        /// LayoutElement.
        /// </summary>
        protected UILabel speedLabel;

        private UILabel orderLabel;
        private AvatarView avatar;
        private UILabel nameLabel;
        private UIRect countryHolder;
        private CountryFlagImage flagImage;
        private UILabel teamLabel;
        private UILabel distanceTimeGapLabel;
        /// <summary>
        /// Highlight outline for the followed rider, sized over the whole row and kept outside
        /// layoutHolder so it takes no layout slot.
        /// </summary>
        private UIImage frame;
        private UIImage finishedImage;

        protected override void Initialize()
        {
            base.Initialize();

            layoutHolder = UIRect.Create<UIRect>(transform, "layoutHolder");
            var layout = layoutHolder.AddComponent<HorizontalLayoutGroup>();
            layout.spacing = 3;
            layout.childForceExpandHeight = false;
            // Children keep their LayoutElement sizes instead of being stretched to fill the
            // strip.
            layout.childForceExpandWidth = false;
            layout.childAlignment = TextAnchor.MiddleLeft;

            frame = UIRect.Create<UIImage>(transform, "frame");
            frame.Sprite = Resources.Load<Sprite>(hightlightSprite);
            frame.Active = false;
            // Sliced lets the frame sprite stretch to the row size while keeping its border
            // undistorted.
            frame.ImageType = Image.Type.Sliced;

            orderLabel = LabelFactory.Create(layoutHolder.transform, 19, Fonts.DriveMonoExtraBold);
            orderLabel.name = "orderLabel";
            orderLabel.Color = Colors.White;
            orderLabel.Alignment = TextAnchor.MiddleCenter;
            var orderLayoutElement = orderLabel.AddComponent<LayoutElement>();
            orderLayoutElement.preferredWidth = orderLayoutElement.minWidth = ViewHeight;
            orderLayoutElement.preferredHeight = ViewHeight;

            avatar = UIRect.Create<AvatarView>(layoutHolder.transform, "avatar");
            avatar.BorderWidth = 2f;
            avatar.Size = new Vector2(34, 34);
            var avatarLayoutElement = avatar.AddComponent<LayoutElement>();
            avatarLayoutElement.preferredWidth = avatarLayoutElement.minWidth = avatar.Width;
            avatarLayoutElement.preferredHeight = avatar.Height;

            countryHolder = UIRect.Create<UIRect>(layoutHolder.transform, "countryHolder");
            var countryHolderLayoutElement = countryHolder.AddComponent<LayoutElement>();
            countryHolderLayoutElement.preferredWidth = countryHolderLayoutElement.minWidth = 39;
            countryHolderLayoutElement.preferredHeight = ViewHeight;
            // The flag is a child of countryHolder rather than of the strip, so the 39-wide slot
            // stays reserved even when the flag is hidden; LayoutInNextFrame positions the flag
            // inside it.
            flagImage = UIRect.Create<CountryFlagImage>(countryHolder.transform, null);
            flagImage.Size = new Vector2(33, 22);

            nameLabel = LabelFactory.Create(layoutHolder.transform, 16);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            // Long names shrink from 16 down to 12 before being cut off vertically.
            nameLabel.ResizeTextForBestFit = true;
            nameLabel.ResizeTextMinSize = 12;
            nameLabel.ResizeTextMaxSize = 16;
            nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            var nameLabelLayoutElement = nameLabel.AddComponent<LayoutElement>();
            nameLabelLayoutElement.preferredWidth = nameLabelLayoutElement.minWidth = 109;

            // Always occupies its 25-wide slot; SetRider shows or hides it only through its
            // colour, so columns line up whether or not the rider has finished.
            finishedImage = UIRect.Create<UIImage>(layoutHolder.transform, "finishedImage");
            finishedImage.Sprite = Resources.Load<Sprite>(finishFlagSprite);
            finishedImage.Size = finishedImage.NativeSize;
            var finishedImageLayoutElmenet = finishedImage.AddComponent<LayoutElement>();
            finishedImageLayoutElmenet.preferredWidth = finishedImageLayoutElmenet.minWidth = 25;

            teamLabel = LabelFactory.Create(layoutHolder.transform, 16);
            teamLabel.name = "teamLabel";
            teamLabel.Color = Colors.White;
            teamLabel.Alignment = TextAnchor.MiddleCenter;
            teamLabel.ResizeTextForBestFit = true;
            teamLabel.ResizeTextMinSize = 12;
            teamLabel.ResizeTextMaxSize = 16;
            teamLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            var teamLayoutElement = teamLabel.AddComponent<LayoutElement>();
            // The only flexible column in the row; it absorbs whatever width the fixed columns
            // leave.
            teamLayoutElement.flexibleWidth = 1;
            teamLayoutElement.preferredHeight = ViewHeight;

            speedLabel = LabelFactory.Create(layoutHolder.transform, 19, Fonts.DriveMonoExtraBold);
            speedLabel.name = "speedLabel";
            speedLabel.Color = Colors.White;
            speedLabel.Alignment = TextAnchor.MiddleRight;
            // Width is left to subclasses, which set it to 114 for cycling speed or 160 for
            // running pace.
            speedLabel.AddComponent<LayoutElement>();

            distanceTimeGapLabel = LabelFactory.Create(layoutHolder.transform, 19, Fonts.DriveMonoExtraBold);
            distanceTimeGapLabel.name = "distanceTimeGapLabel";
            distanceTimeGapLabel.Color = Colors.White;
            distanceTimeGapLabel.Alignment = TextAnchor.MiddleRight;
            var distanceTimeGapLabelLayoutElement = distanceTimeGapLabel.AddComponent<LayoutElement>();
            distanceTimeGapLabelLayoutElement.preferredWidth = distanceTimeGapLabelLayoutElement.minWidth = 160;
            distanceTimeGapLabelLayoutElement.preferredHeight = ViewHeight;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Leaves 25 units free on the right, the same inset as the header's
            // HeaderRectMarginRight.
            layoutHolder.Size = new Vector2(Size.x - 25, Size.y);
            frame.Size = Size;

            // A new coroutine is started on every layout pass.
            StartCoroutine(LayoutInNextFrame());
        }

        /// <summary>
        /// Yielding null in a Unity coroutine resumes on the next frame, giving the layout group a
        /// frame to size countryHolder before the flag is laid out against it.
        /// </summary>
        private IEnumerator LayoutInNextFrame()
        {
            yield return null;

            flagImage.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }

        /// <summary>
        /// Matches screenScale by exact float equality, so only the listed values change anything
        /// and any other scale keeps the previous visibility. Example: 1.1 hides team but keeps
        /// speed, and from 1.2 both are hidden. RidersListHeaderViewBase.UpdateColumnsVisibility
        /// uses the same table.
        /// </summary>
        protected virtual void SetActiveColumns(float screenScale)
        {
            switch (screenScale)
            {
                case 1:
                    teamLabel.Active = true;
                    speedLabel.Active = true;
                    break;

                case 1.1f:
                    teamLabel.Active = false;
                    speedLabel.Active = true;
                    break;

                case 1.2f:
                case 1.3f:
                    teamLabel.Active = false;
                    speedLabel.Active = false;
                    break;

                case 1.4f:
                case 1.5f:
                    teamLabel.Active = false;
                    speedLabel.Active = false;
                    break;
            }
        }

        /// <summary>
        /// Fills the row for one rider. The leader* arguments describe the rider everyone is
        /// compared against, and any finish time equal to double.MinValue means not finished.
        /// </summary>
        protected virtual void SetRider(
            int order,
            UnitSystem unitSystem,
            string avatarUrl,
            Color riderColor,
            string riderName,
            string countryCode,
            string teamName,
            bool isLeader,
            double leaderRouteDistance,
            double routeDistance,
            double leaderFinishTime,
            double finishTime,
            bool followedRider,
            bool onlineRace,
            float screenScale)
        {
            SetActiveColumns(screenScale);
            // A null or empty country code hides the flag, while countryHolder keeps its slot.
            flagImage.Active = !string.IsNullOrEmpty(countryCode);
            flagImage.CountryCode = countryCode;

            // Outside online races the rank becomes a single space, so the column stays but shows
            // nothing.
            orderLabel.Text = onlineRace ? $"{order}." : " ";

            // Example: rank 2 gets the lighter shade, rank 3 the darker one.
            BackgroundColor = order % 2 == 0 ? lightBackground : darkBackground;

            // Clear rather than inactive, so the 25-wide slot stays and the following columns
            // don't shift.
            finishedImage.Color = finishTime > double.MinValue ? Colors.White : Colors.Clear;

            avatar.Url = avatarUrl;
            avatar.BackgroundColor = riderColor;
            nameLabel.Text = riderName;
            teamLabel.Text = teamName;

            frame.Active = followedRider;

            if (followedRider)
            {
                frame.Color = riderColor;
            }

            // There are three cases. Once the leader has finished, the leader row shows the
            // leader's time and other rows show their gap. In an online race before that, the
            // leader shows distance covered and others show a "+" distance gap. Otherwise each
            // rider shows their own distance. Example: leader at 1200 m, rider at 950 m, online
            // race, leader unfinished: "+" followed by 250 m formatted for the unit system.
            if (leaderFinishTime > double.MinValue)
            {
                if (isLeader)
                {
                    distanceTimeGapLabel.Text = TimeFormatter.Format(leaderFinishTime, TimeFormat.Style5);
                }
                else
                {
                    // A finished rider's gap is finishTime minus leaderFinishTime with a "+"; a
                    // rider still going gets the distance behind the leader, without a "+".
                    distanceTimeGapLabel.Text = (finishTime > double.MinValue ? "+" + TimeFormatter.Format(finishTime - leaderFinishTime, TimeFormat.Style13) : Units.FormatDistance((leaderRouteDistance - routeDistance), unitSystem));
                }
            }
            else if (onlineRace)
            {
                distanceTimeGapLabel.Text = isLeader ? Units.FormatDistance(routeDistance, unitSystem) : "+" + Units.FormatDistance((leaderRouteDistance - routeDistance), unitSystem);
            }
            else
            {
                distanceTimeGapLabel.Text = Units.FormatDistance(routeDistance, unitSystem);
            }

            // Marks the row for a new LayoutChildren pass, which resizes the strip and
            // re-positions the flag.
            NeedsLayoutChildren = true;
        }
    }
}
