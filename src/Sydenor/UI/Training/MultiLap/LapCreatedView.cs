/*
 * Shows a lap summary panel: the multilap icon with a current/total counter, the last lap time,
 * and the best lap time in yellow when there is one. Set adjusts the panel height and which labels
 * are visible, then flags a relayout. LayoutChildren places the rows at fixed vertical offsets and
 * centres the icon on its own when the counter is hidden.
 */
using Sydenor.Backend.Training;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training.MultiLap
{
    public class LapCreatedView : UIView
    {
        private const string IconMultilap = "Images/Icons/icon-multilap";

        private UIImage multilapIcon;
        private UILabel currentLapLabel;
        private UILabel totalLapsLabel;
        private UILabel lastLapLabel;
        private UILabel bestLapLabel;
        private UILabel lastLapValueLabel;
        private UILabel bestLapValueLabel;

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Black80;
            SetCornerRadius(16);

            multilapIcon = UIRect.Create<UIImage>(transform, "multilapIcon");
            multilapIcon.Sprite = Resources.Load<Sprite>(IconMultilap);
            multilapIcon.Size = new Vector2(64, 64);
            multilapIcon.Color = Colors.White;

            currentLapLabel = LabelFactory.Create(transform, 54, Fonts.WorkSansBlack);
            currentLapLabel.name = "currentLapLabel";

            totalLapsLabel = LabelFactory.Create(transform, 40, Fonts.WorkSansBold);
            totalLapsLabel.name = "totalLapsLabel";

            lastLapLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            lastLapLabel.name = "lastLapLabel";
            lastLapLabel.Text = I18n.Training.Get("lastLapLabel").ToUpper();
            lastLapLabel.Color = Colors.White60;
            lastLapLabel.TrimSize();

            lastLapValueLabel = LabelFactory.Create(transform, 56, Fonts.DriveMonoExtraBold);
            lastLapValueLabel.name = "lastLapValueLabel";
            lastLapValueLabel.Color = Colors.White;

            bestLapLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            bestLapLabel.name = "bestLapLabel";
            bestLapLabel.Color = Colors.White60;
            bestLapLabel.Text = I18n.Training.Get("bestLapLabel").ToUpper();
            bestLapLabel.TrimSize();

            bestLapValueLabel = LabelFactory.Create(transform, 40, Fonts.DriveMonoExtraBold);
            bestLapValueLabel.name = "bestLapValueLabel";
            bestLapValueLabel.Color = Colors.Yellow;
        }

        /// <summary>
        /// lastLap is dereferenced without a check, so it must not be null; bestLap may be null.
        /// The height is 244 without a best lap and 336 with one, and the extra 92 holds the
        /// best-lap rows laid out at 241 and 274.
        /// </summary>
        public void Set(Lap lastLap, Lap bestLap, int currentLap, int totalLaps)
        {
            Size = new Vector2(400, bestLap == null ? 244 : 336);

            // On the final lap, e.g. Set(last, best, 5, 5), the counter is hidden and
            // LayoutChildren centres the icon instead.
            if (currentLap == totalLaps)
            {
                currentLapLabel.Active = false;
                totalLapsLabel.Active = false;
            }
            else
            {
                currentLapLabel.Text = currentLap.ToString();
                totalLapsLabel.Text = $"/{totalLaps}";

                // Trimming makes each label's Right edge match its text, and LayoutChildren uses
                // that edge to place totalLapsLabel 1 unit after currentLapLabel.
                currentLapLabel.TrimSize();
                totalLapsLabel.TrimSize();
            }

            if (bestLap == null)
            {
                bestLapLabel.Active = false;
                bestLapValueLabel.Active = false;
            }
            else
            {
                bestLapLabel.Active = true;
                bestLapValueLabel.Active = true;
                bestLapValueLabel.Text = TimeFormatter.Format(bestLap.Duration, TimeFormat.Style3);
                bestLapValueLabel.TrimSize();
            }

            lastLapValueLabel.Text = TimeFormatter.Format(lastLap.Duration, TimeFormat.Style3);
            lastLapValueLabel.TrimSize();

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // If either counter label is inactive, the icon is centred horizontally. Otherwise the
            // icon sits at offset 110, with the counter 24 units to its right and centred on the
            // icon's vertical middle.
            if (!currentLapLabel.Active || !totalLapsLabel.Active)
            {
                multilapIcon.Layout(0.5f, 0, 0.5f, 0, 0, 32, 0, 0);
            }
            else
            {
                multilapIcon.Layout(0, 0, 0, 0, 110, 32, 0, 0);
                currentLapLabel.CenterY = multilapIcon.CenterY;
                currentLapLabel.Left = multilapIcon.Right + 24;

                totalLapsLabel.CenterY = multilapIcon.CenterY;
                totalLapsLabel.Left = currentLapLabel.Right + 1;
            }

            // The caption is given the full view width here, replacing the trimmed width from
            // Initialize, so it spans the panel.
            lastLapLabel.Width = Width;
            lastLapLabel.Layout(0.5f, 0, 0.5f, 0, 0, 133, 0, 0);
            lastLapValueLabel.Layout(0.5f, 0, 0.5f, 0, 0, 171, 0, 0);


            // Without a best lap this block is skipped, so the hidden labels are never positioned
            // in the shorter 244-high panel.
            if (bestLapLabel.Active && bestLapValueLabel.Active)
            {
                bestLapLabel.Width = Width;
                bestLapLabel.Layout(0.5f, 0, 0.5f, 0, 0, 241, 0, 0);
                bestLapValueLabel.Layout(0.5f, 0, 0.5f, 0, 0, 274, 0, 0);
            }
        }
    }
}
