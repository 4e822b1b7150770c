/*
 * Shows a titled dark panel with the best and average lap times side by side. Initialize sizes the
 * panel from ViewSize and builds five labels, with the two value labels left empty. Set fills
 * those two with formatted times and asks for a new layout. LayoutChildren centres the best lap
 * column at a quarter of the width and the average lap column at three quarters.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Activity.MultiLap
{
    /// <summary>
    /// Best and average lap times of a multi-lap ride.
    /// </summary>
    public class MultiLapResultViewBase : UIView
    {
        private UILabel titleLabel;
        private UILabel bestLapTitleLabel;
        private UILabel bestLapLabel;
        private UILabel averageLapTitleLabel;
        private UILabel averageLapLabel;

        /// <summary>
        /// Subclasses override this to resize the panel; Initialize reads it before any label is
        /// built.
        /// </summary>
        protected virtual Vector2 ViewSize => new Vector2(447, 186);

        protected override void Initialize()
        {
            base.Initialize();

            Size = ViewSize;
            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16);

            titleLabel = CreateLabel("titleLabel", I18n.Other.Get("activityDetailMultiLapTitleLabel"), 25, Fonts.WorkSansBlack, Colors.White);
            bestLapTitleLabel = CreateLabel("bestLapTitleLabel", I18n.Training.Get("bestLapLabel").ToUpper(), 16, Fonts.WorkSansBold, Colors.White50);
            bestLapLabel = CreateLabel("bestLapLabel", string.Empty, 34, Fonts.DriveMonoExtraBold, Colors.Yellow);
            averageLapTitleLabel = CreateLabel("averageLapTitleLabel", I18n.Other.Get("activityDetailAverageLapLabel").ToUpper(), 16, Fonts.WorkSansBold, Colors.White50);
            averageLapLabel = CreateLabel("averageLapLabel", string.Empty, 34, Fonts.DriveMonoExtraBold, Colors.White);
        }

        private UILabel CreateLabel(string name, string text, int fontSize, Font font, Color color)
        {
            var label = LabelFactory.Create(transform, text, fontSize, font);
            label.name = name;
            label.Color = color;
            // Each label is half the panel width minus 25 wide and the font size plus 8 high. For
            // example, a 447 wide panel and font 34 give 198.5 by 42, so Width must be set before
            // the labels are created.
            label.Size = new Vector2(Width / 2 - 25, fontSize + 8);
            return label;
        }

        /// <summary>
        /// Sets the lap times in seconds.
        /// </summary>
        public void Set(double bestLapTime, double averageLapTime)
        {
            bestLapLabel.Text = TimeFormatter.Format(bestLapTime, TimeFormat.Style3);
            averageLapLabel.Text = TimeFormatter.Format(averageLapTime, TimeFormat.Style3);
            // Flags a new layout pass so the labels are placed again after their text changed.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Width = Width - 50;
            titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 20, 0, 0);
            bestLapTitleLabel.Layout(0.25f, 0, 0.5f, 0, 0, 80, 0, 0);
            bestLapLabel.Layout(0.25f, 0, 0.5f, 0, 0, 110, 0, 0);
            averageLapTitleLabel.Layout(0.75f, 0, 0.5f, 0, 0, 80, 0, 0);
            averageLapLabel.Layout(0.75f, 0, 0.5f, 0, 0, 110, 0, 0);
        }
    }
}
