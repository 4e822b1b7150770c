/*
 * Builds a rounded statistic card that fills one grid cell. The card has a dark background holding
 * a centred value image, a title, a large main value and an optional titled secondary value, plus
 * a units badge on a separate branch of the hierarchy. Initialize creates every child once. Set
 * fills the text, hides the optional parts and flags a relayout, and LayoutChildren then sizes
 * everything from the parent grid's cell size. Set writes to the children Initialize creates, so
 * Initialize must run first.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Statistics
{
    public class StatisticView : UIView
    {
        /// <summary>
        /// Set uses this only when units are given, to pick between the two preset badge sizes
        /// below.
        /// </summary>
        public enum BadgeSize
        {
            Normal,
            Wide,
        }
        
        /// <summary>
        /// Both presets share the 24 height and differ only in width.
        /// </summary>
        private static readonly Vector2 normalBadgeSize = new Vector2(24, 24);
        private static readonly Vector2 wideBadgeSize = new Vector2(45, 24);
        
        private UIView background;
        private UIImage valueBackground;
        private UIView badge;
        private UILabel badgeLabel;
        private UILabel titleLabel;
        private UILabel mainValueLabel;
        private UILabel secondaryValueLabel;

        private UILabel mainValueTitleLabel;
        private UILabel secondaryValueTitleLabel;

        protected override void Initialize()
        {
            base.Initialize();

            background = UIRect.Create<UIView>(transform);
            background.BackgroundColor = Colors.Black70;
            background.SetCornerRadius(16);

            valueBackground = UIRect.Create<UIImage>(background.transform);

            // The badge is a child of this view, not of background, and is created after it, so as
            // a later sibling it draws on top of the card.
            badge = UIRect.Create<UIView>(transform);
            badge.Size = normalBadgeSize;
            badge.SetCornerRadius(12);
            badge.BackgroundColor = Colors.White10;

            badgeLabel = LabelFactory.Create(badge.transform, 12, Fonts.WorkSansBlack);
            badgeLabel.Color = Colors.Gray;

            titleLabel = LabelFactory.Create(background.transform, 16, Fonts.WorkSansBold);
            titleLabel.Color = Colors.White;

            mainValueTitleLabel = LabelFactory.Create(background.transform, 12, Fonts.WorkSansBlack);
            mainValueTitleLabel.Color = Colors.White50;

            mainValueLabel = LabelFactory.Create(background.transform, 34, Fonts.DriveMonoExtraBold);
            mainValueLabel.Color = Colors.White;

            secondaryValueTitleLabel = LabelFactory.Create(background.transform, 12, Fonts.WorkSansBlack);
            secondaryValueTitleLabel.Color = Colors.White50;

            secondaryValueLabel = LabelFactory.Create(background.transform, 16, Fonts.DriveMonoExtraBold);
            secondaryValueLabel.Color = Colors.White;
        }

        /// <summary>
        /// backgroundImage is a Resources path; a path that does not resolve loads a null sprite.
        /// Empty units hide the badge. An empty secondaryValue hides the main value title and both
        /// secondary labels together, so mainValueTitle only appears alongside a secondary value.
        /// </summary>
        public void Set(string backgroundImage, string title, string mainValue, string units,
            BadgeSize badgeSize = BadgeSize.Normal, string secondaryValue = null, string mainValueTitle = null,
            string secondaryValueTitle = null)
        {
            var backgroundSprite = Resources.Load<Sprite>(backgroundImage);
            valueBackground.Sprite = backgroundSprite;

            titleLabel.Text = title;
            mainValueLabel.Text = mainValue;

            badgeLabel.Text = units;
            if(string.IsNullOrEmpty(units))
            {
                badge.Active = false;
            }
            else
            {
                // For example, Wide gives 45x24; LayoutChildren later copies whichever size is
                // chosen here onto badgeLabel.
                badge.Size = badgeSize == BadgeSize.Normal ? normalBadgeSize : wideBadgeSize;
            }

            if (string.IsNullOrEmpty(secondaryValue))
            {
                mainValueTitleLabel.Active = false;
                secondaryValueLabel.Active = false;
                secondaryValueTitleLabel.Active = false;
            }
            else
            {
                // These texts are only written when a secondary value exists, because in the other
                // branch their labels are hidden.
                mainValueTitleLabel.Text = mainValueTitle;
                secondaryValueLabel.Text = secondaryValue;
                secondaryValueTitleLabel.Text = secondaryValueTitle;
            }

            // The flag makes LayoutChildren run again, so the new badge size and the hidden or
            // shown labels are applied.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // A GridLayoutGroup must sit on this object or an ancestor, because the card sizes
            // itself from that grid's cell rather than from its own rect.
            var layout = GetComponentInParent<GridLayoutGroup>();
            // The margin is one 25th of the cell width and is taken off both axes: a 250x200 cell
            // gives space 10 and a 240x190 background.
            float space = layout.cellSize.x / 25f;
            background.Size = new Vector2(layout.cellSize.x - space, layout.cellSize.y - space);
            valueBackground.Size = new Vector2(72, 60);

            // Label widths read background.Width, so background.Size must be set before these
            // lines.
            titleLabel.Size = new Vector2(background.Width, 20);
            mainValueTitleLabel.Size = new Vector2(background.Width, 15);
            mainValueLabel.Size = new Vector2(background.Width, 35);
            secondaryValueTitleLabel.Size = new Vector2(background.Width, 15);
            secondaryValueLabel.Size = new Vector2(background.Width, 17);

            background.Layout(0, 1, 0, 1);
            valueBackground.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            badge.Layout(1, 0, 1, 0);
            badgeLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            badgeLabel.Size = badge.Size;
            // Vertical offsets are fractions of the background height, so the stacked labels keep
            // their spacing as cells resize. With a 190-high background the title offset is about
            // 17.9, the main value title about 50.1 and the secondary value about 149.6.
            titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, background.Height * 0.09400000f);
            mainValueLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, background.Height * 0.02755f);
            secondaryValueLabel.Layout(0.5f, 0, 0.5f, 0, 0, background.Height * 0.7874f);
            mainValueTitleLabel.Layout(0.5f, 0, 0.5f, 0, 0, background.Height * 0.26378f);
            secondaryValueTitleLabel.Layout(0.5f, 0, 0.5f, 0, 0, background.Height * 0.66f);
        }
    }
}
