/*
 * Title bar above the riders list: name, team, speed and distance-or-gap titles in a horizontal
 * layout that mirrors the row columns. Subclasses add or resize titles after base.Initialize.
 * UpdateColumnsVisibility applies the same hide table as RiderListViewItemBase.SetActiveColumns,
 * so it should get the same screen scale the rows receive. LayoutChildren insets the titles past
 * the untitled rank, avatar and flag columns.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.RidersList
{
    public abstract class RidersListHeaderViewBase : UIView
    {
        /// <summary>
        /// Subclasses insert titles here, and sibling index sets their position.
        /// </summary>
        protected UIRect headerTitlesRect;

        protected UILabel speedLabel;

        /// <summary>
        /// The same 25-unit right inset as the row strip in RiderListViewItemBase.LayoutChildren.
        /// </summary>
        public const int HeaderRectMarginRight = 25;
        /// <summary>
        /// 127 equals the row's rank (45), avatar (34) and country (39) widths plus three 3-unit
        /// gaps, the columns that have no title.
        /// </summary>
        private const int HeaderRectMarginLeft = 127;

        private UILabel nameLabel;
        private UILabel teamLabel;
        private UILabel distanceTimeLabel;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Black;

            CornerRadius = new Vector4(16, 16, 0, 0);

            headerTitlesRect = UIRect.Create<UIRect>(transform, "headerTitlesRect");
            var layout = headerTitlesRect.AddComponent<HorizontalLayoutGroup>();
            layout.spacing = 3;
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = false;
            layout.childAlignment = TextAnchor.MiddleLeft;

            nameLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("riderViewRiderNameLabel"));
            nameLabel.name = "nameLabel";
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            nameLabel.Color = Colors.White;
            var nameLayoutElement = nameLabel.AddComponent<LayoutElement>();
            // 134 is the row's name width (109) plus its finish-flag width (25); the finish flag
            // has no title of its own.
            nameLayoutElement.preferredWidth = nameLayoutElement.minWidth = 134;
            nameLayoutElement.preferredHeight = RiderListViewItemBase.ViewHeight;

            teamLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("Team"));
            teamLabel.name = "teamLabel";
            teamLabel.Alignment = TextAnchor.MiddleCenter;
            teamLabel.Color = Colors.White;
            var teamLayoutElement = teamLabel.AddComponent<LayoutElement>();
            // Flexible like the row's team column, taking the leftover width.
            teamLayoutElement.flexibleWidth = 1;
            teamLayoutElement.preferredHeight = RiderListViewItemBase.ViewHeight;

            speedLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("statisticsSpeedTitle"));
            speedLabel.name = "speedLabel";
            speedLabel.Color = Colors.White;
            speedLabel.Alignment = TextAnchor.MiddleRight;
            // Width is set by subclasses, as in the rows.
            speedLabel.AddComponent<LayoutElement>();

            distanceTimeLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("riderViewRiderDistanceOrTimeGapLabel"));
            distanceTimeLabel.name = "distanceTimeLabel";
            distanceTimeLabel.Color = Colors.White;
            distanceTimeLabel.Alignment = TextAnchor.MiddleRight;
            var distanceTimeLayoutElement = distanceTimeLabel.AddComponent<LayoutElement>();
            distanceTimeLayoutElement.preferredWidth = distanceTimeLayoutElement.minWidth = 160;
            distanceTimeLayoutElement.preferredHeight = RiderListViewItemBase.ViewHeight;
            // Best-fit shrinking is turned on only when the localized title is wider than its 160
            // column.
            distanceTimeLabel.ResizeTextForBestFit = distanceTimeLabel.GetTrimmedSize().x > 160;
        }

        /// <summary>
        /// Exact float matching, as in the rows: only the listed scales change visibility, and any
        /// other value leaves it as it was.
        /// </summary>
        public virtual void UpdateColumnsVisibility(float screenScale)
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

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Example: a 600-wide header gives a title strip 600 - 127 - 25 = 448 wide, starting
            // 127 to the right of the header's Left.
            headerTitlesRect.Size = new Vector2(Size.x - HeaderRectMarginLeft - HeaderRectMarginRight, Size.y);
            headerTitlesRect.Top = 0;
            headerTitlesRect.Left = Left + HeaderRectMarginLeft;
        }
    }
}
