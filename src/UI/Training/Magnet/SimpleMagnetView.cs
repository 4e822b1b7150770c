/*
 * Compact magnet view: a black panel showing the gap to the leader on the left and the power
 * saving in yellow on a dark gray right half. UpdateMainRider refreshes both values and picks the
 * behind or ahead caption from the sign of the gap. The base class's leader-disconnected overlay
 * covers everything when shown.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Training.Magnet
{
    public class SimpleMagnetView: MagnetViewBase
    {
        private const int ViewWidth = 200;
        private const int ViewHeight = 70;
        
        private UILabel timeLossValueLabel;
        private UILabel timeLossLabel;

        private UILabel powerSavingsValueLabel;
        private UILabel powerSavingsLabel;
        private UIView powerSavingsBackground;
        
        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(ViewWidth, ViewHeight);
            BackgroundColor = Colors.Black;
            SetCornerRadius(16f);

            // The savings labels are children of this half-width panel, so their layout is
            // relative to it and not to the whole view.
            powerSavingsBackground = UIRect.Create<UIView>(transform);
            powerSavingsBackground.Size = new Vector2(ViewWidth / 2, ViewHeight);
            powerSavingsBackground.BackgroundColor = Colors.DarkGray;
            powerSavingsBackground.SetCornerRadius(16f);

            timeLossValueLabel = LabelFactory.Create(transform, 36, FontTypeFace.Monospaced);
            timeLossValueLabel.Color = Colors.White;
            timeLossValueLabel.Size = new Vector2(ViewWidth / 2 - 10, 50);
            timeLossValueLabel.Alignment = TextAnchor.MiddleRight;
            // Best fit shrinks long time strings to fit the 90-wide label, never above size 36.
            timeLossValueLabel.ResizeTextForBestFit = true;
            timeLossValueLabel.ResizeTextMaxSize = 36;

            timeLossLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            timeLossLabel.Color = Colors.White;
            timeLossLabel.Size = new Vector2(ViewWidth / 2, 10);
            timeLossLabel.Alignment = TextAnchor.MiddleCenter;

            powerSavingsValueLabel = LabelFactory.Create(powerSavingsBackground.transform, 36, FontTypeFace.Monospaced);
            powerSavingsValueLabel.Color = Colors.Yellow;
            powerSavingsValueLabel.Size = new Vector2(ViewWidth / 2 - 10, 50);
            powerSavingsValueLabel.Alignment = TextAnchor.MiddleRight;
            powerSavingsValueLabel.ResizeTextForBestFit = true;
            powerSavingsValueLabel.ResizeTextMaxSize = 36;

            powerSavingsLabel = LabelFactory.Create(powerSavingsBackground.transform, 12, FontTypeFace.Proportional);
            powerSavingsLabel.Color = Colors.Yellow;
            powerSavingsLabel.Text = I18n.Training.Get("magnetViewPowerSavings");
            powerSavingsLabel.Size = new Vector2(ViewWidth / 2, 10);
            powerSavingsLabel.Alignment = TextAnchor.MiddleCenter;
            
            // Raised last so the overlay, which the base creates before these children, draws over
            // them.
            leaderDisconnectedOverlay.SetAsLastSibling();
        }

        public override void UpdateMainRider(double gapSeconds, double savings)
        {
            // A positive gap reads as behind the leader, and zero or negative as ahead; the value
            // shows the absolute gap.
            timeLossLabel.Text = (gapSeconds > 0 ) ? I18n.Training.Get("magnetViewBehindLeader") : I18n.Training.Get("magnetViewAheadOfLeader");
            timeLossValueLabel.Text = TimeFormatter.Format(System.Math.Abs(gapSeconds), TimeFormat.Style15);
            // Savings are rounded to a whole number, so 12.6 shows as 13%.
            powerSavingsValueLabel.Text = string.Format("{0:0}%", savings);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            powerSavingsBackground.Layout(1, 1, 1, 1, 0, 0, 0, 0);

            timeLossValueLabel.Layout(0, 0.5f, 0, 0.5f, 0, 0, 0, 5);
            timeLossLabel.Layout(0.25f, 1, 0.5f, 1, 0, 0, 0, 10);

            powerSavingsValueLabel.Layout(0, 0.5f, 0, 0.5f, 0, 0, 0, 5);
            powerSavingsLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 10);
        }
    }
}
