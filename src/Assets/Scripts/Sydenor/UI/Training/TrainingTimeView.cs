/*
 * Draws the training-time pill: a black time segment, an optional blue gap segment to its right
 * and an optional lap indicator to its left. SetTrainingTime updates the time text and shows or
 * hides the gap. ShowLapIndicator and SetLapIndicator control the indicator. Each visibility
 * change flags a relayout, in which LayoutChildren widens the view by each active side segment and
 * moves the time segment to sit beside them.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.Magnet;
using Sydenor.UI.Training.MultiLap;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.Statistics;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training
{
    public class TrainingTimeView : UIView
    {
        private const int BackgroundWidth = 280;
        private const int BackgroundHeight = 33;

        private CurrentLapIndicatorView lapIndicatorView;
        private UIView trainingTimeBackground;
        private UILabel trainingTimeLabel;
        private UIView gapBackground;
        private UILabel gapLabel;

        /// <summary>
        /// This cached copy is what the setter compares against, while the getter reads
        /// gapBackground.Active directly. Both start false, because Initialize deactivates the gap
        /// background.
        /// </summary>
        private bool timeGapActive;

        private bool TimeGapActive
        {
            get => gapBackground.Active;
            set
            {
                // Only a real change sets the layout flag, so calling SetTrainingTime every tick
                // with the same gap state causes no relayout.
                if (timeGapActive == value)
                    return;

                timeGapActive = value;
                gapBackground.Active = value;
                NeedsLayoutChildren = true;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            Size = new Vector2(BackgroundWidth, BackgroundHeight);

            gapBackground = UIRect.Create<UIView>(transform, "gapBackground");
            gapBackground.Size = new Vector2(105, 33);
            gapBackground.CornerRadius = new Vector4(0, 0, 16, 0);
            gapBackground.BackgroundColor = Colors.Blue;
            
            gapLabel = LabelFactory.Create(gapBackground.transform, "+00:00", 16, FontTypeFace.Monospaced);
            gapLabel.name = "gapLabel";
            gapLabel.Size = gapBackground.Size;
            gapLabel.Color = Colors.White;
            gapBackground.Active = false;

            lapIndicatorView = UIRect.Create<CurrentLapIndicatorView>(transform);
            lapIndicatorView.Active = false;

            // The time segment is created last, so as the final sibling it draws over the 10-pixel
            // overlaps with the gap and lap segments.
            trainingTimeBackground = UIRect.Create<UIView>(transform, "trainingTimeBackground");
            trainingTimeBackground.Size = new Vector2(100, 33);
            trainingTimeBackground.CornerRadius = new Vector4(0, 0, 16, 16);
            trainingTimeBackground.BackgroundColor = Colors.Black;

            trainingTimeLabel = LabelFactory.Create(trainingTimeBackground.transform, "00:00:00", 16, FontTypeFace.Monospaced);
            trainingTimeLabel.name = "trainingTimeLabel";
            trainingTimeLabel.Size = trainingTimeBackground.Size;
            trainingTimeLabel.Color = Colors.White;
        }

        public void SetTrainingTime(double time, double gap = double.MinValue)
        {
            trainingTimeLabel.Text = TimeFormatter.Format(time, TimeFormat.Style1);
            // double.MinValue marks "no gap": SetTrainingTime(t) hides the gap segment, while any
            // other value, zero or negative included, shows it.
            TimeGapActive = gap > double.MinValue;

            if (TimeGapActive)
            {
                gapLabel.Text = TimeFormatter.Format(gap, TimeFormat.Style12);
            }
        }

        public void ShowLapIndicator(bool show)
        {
            lapIndicatorView.Active = show;
            // Unlike TimeGapActive, this flags a relayout even when visibility does not change.
            NeedsLayoutChildren = true;
        }

        public void SetLapIndicator(int currentLap, int totalLaps)
        {
            ShowLapIndicator(true);
            lapIndicatorView.Set(currentLap, totalLaps);
        }
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Each active side segment adds its width minus 10 of overlap. For example, with the
            // gap only the width is 100 + (105 - 10) = 195; with neither it stays 100.
            Width = trainingTimeBackground.Width 
                    + (lapIndicatorView.Active ? lapIndicatorView.Width - 10 : 0) 
                    + (TimeGapActive ? gapBackground.Width - 10 : 0);

            trainingTimeLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

            if (TimeGapActive)
            {
                gapBackground.Layout(1, 0.5f, 1, 0.5f);
                gapLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 20, 0, 0, 0);
            }

            if (lapIndicatorView.Active)
            {
                lapIndicatorView.Layout(0, 0.5f, 0, 0.5f, 0, 0, 0, 0);
            }

            // When both or neither side segment shows, the time segment is centred. Otherwise it
            // takes the edge opposite the single segment: xPos 0 when only the gap shows, since
            // the gap is laid out at 1, and xPos 1 when only the lap indicator shows, since it is
            // laid out at 0.
            if (TimeGapActive == lapIndicatorView.Active)
            {
                trainingTimeBackground.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }
            else
            {
                var xPos = TimeGapActive ? 0f : 1;
                trainingTimeBackground.Layout(xPos, 0.5f, xPos, 0.5f, 0, 0, 0, 0);
            }
        }
    }
}
