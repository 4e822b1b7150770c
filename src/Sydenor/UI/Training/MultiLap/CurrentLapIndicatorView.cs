/*
 * Shows a compact lap counter on a blue background with one rounded corner: a multilap icon, an
 * uppercase localized lap caption, the current lap number and a /total suffix. Set fills in the
 * numbers and widens the view for two-digit laps. LayoutChildren then chains the labels from left
 * to right.
 */
using Sydenor.Backend.Training;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training.MultiLap
{
    public class CurrentLapIndicatorView : UIView
    {
        private const string iconMultilap = "Images/Icons/icon-multilap";

        private UIImage multilapIcon;
        private UILabel lapsLabel;
        private UILabel currentLapLabel;
        private UILabel totalLapsLabel;

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(131, 33);
            CornerRadius = new Vector4(0, 0, 0, 16);
            BackgroundColor = Colors.Blue;

            multilapIcon = UIRect.Create<UIImage>(transform, "multilapIcon");
            multilapIcon.Sprite = Resources.Load<Sprite>(iconMultilap);
            multilapIcon.Size = new Vector2(24, 24);
            multilapIcon.Color = Colors.White;

            lapsLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            lapsLabel.name = "lapsLabel";
            lapsLabel.Size = new Vector2(33, 18);
            lapsLabel.Text = I18n.Training.Get("lapLabel").ToUpper() + ":";

            currentLapLabel = LabelFactory.Create(transform, 18, Fonts.DriveMonoExtraBold);
            currentLapLabel.ResizeTextForBestFit = true;
            currentLapLabel.ResizeTextMaxSize = 18;
            currentLapLabel.name = "currentLapLabel";

            totalLapsLabel = LabelFactory.Create(transform, 14, Fonts.DriveMonoExtraBold);
            totalLapsLabel.ResizeTextForBestFit = true;
            totalLapsLabel.ResizeTextMaxSize = 14;
            totalLapsLabel.name = "totalLapsLabel";
            totalLapsLabel.Size = new Vector2(27, 15);
            totalLapsLabel.Alignment = TextAnchor.MiddleLeft;
        }

        /// <summary>
        /// Depends on the labels that Initialize creates. Example: Set(3, 5) shows 3 and /5 at
        /// width 131, while Set(12, 15) uses width 141; laps of 100 or more also stay at 141.
        /// </summary>
        public void Set(int currentLap, int totalLaps)
        {
            currentLapLabel.Text = currentLap.ToString();
            totalLapsLabel.Text = $"/{totalLaps}";
            currentLapLabel.TrimSize();

            Width = currentLap < 10 ? 131 : 141;

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            multilapIcon.Layout(0, 0.5f, 0, 0.5f, 16, 0, 0, 0);

            lapsLabel.Layout(0, 0.5f, 0, 0.5f, 43, 0, 0, 0);
            // The chain starts from lapsLabel. currentLapLabel needs the trimmed width from Set
            // before totalLapsLabel can be placed 1 unit past its right edge.
            currentLapLabel.Left = lapsLabel.Right + 5;
            totalLapsLabel.Bottom = lapsLabel.Bottom;
            totalLapsLabel.Left = currentLapLabel.Right + 1;
            // Done last, after totalLapsLabel has been bottom-aligned with the caption, so the
            // larger current number centres vertically on the smaller total text.
            currentLapLabel.CenterY = totalLapsLabel.CenterY;
        }
    }
}
