/*
 * Restyles and positions the base device source view for mobile: a larger type label,
 * bottom-aligned text, a faint centered icon and fixed pixel offsets from the view's edges.
 * Setters that change text resize the affected labels with TrimSize and mark the view for a new
 * layout. This is needed because LayoutChildren places several labels relative to their
 * neighbours' edges.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Device.TireSize;
using Sydenor.Backend.Device.Trainers;

namespace Sydenor.UI.Device
{
    public class DeviceSourceViewMobile : DeviceSourceViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();
            TypeLabel.FontSize = 24;
            TypeLabel.Alignment = TextAnchor.LowerLeft;
            NameLabel.Alignment = TextAnchor.LowerLeft;
            NameLabel.Color = Colors.Black70;
            unitLabel.Alignment = TextAnchor.LowerRight;
            valueLabel.Alignment = TextAnchor.LowerRight;
            Color color = IconImage.Color;
            // Alpha 0.1 turns the icon into a faint backdrop, centered in LayoutChildren behind
            // the labels.
            color.a = 0.1f;
            IconImage.Color = color;
            ConnectionStatusLabel.Color = Colors.Black90;
            ConnectionStatusLabel.Font = Fonts.WorkSansBold;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            IconImage.CenterX = Width * 0.5f;
            IconImage.CenterY = Height * 0.5f;

            unitLabel.Right = Width - 20;
            unitLabel.Top = 24;
            // The value label sits 7 pixels left of the unit label, so it depends on the unit
            // label's trimmed width.
            valueLabel.Right = unitLabel.Left - 7;
            valueLabel.Top = 20;

            TypeLabel.Left = 20;
            TypeLabel.Top = 17;
            NameLabel.Left = 22;
            NameLabel.Top = TypeLabel.Bottom + 6;

            // Trainer labels are positioned only when the trainer row is shown; the tire size line
            // is indented further than the trainer name.
            if (ShowTrainer)
            {
                ClassicTrainerLabel.Left = 22;
                ClassicTrainerLabel.Top = NameLabel.Bottom + 6;
                TireSizeLabel.Left = 40;
                TireSizeLabel.Top = ClassicTrainerLabel.Bottom + 3;
            }

            SignalImageView.Left = 20;
            SignalImageView.Bottom = Height - 20;
            ConnectionStatusLabel.Left = SignalImageView.Right + 15;
            ConnectionStatusLabel.CenterY = SignalImageView.CenterY;

            // The right edge of the change button lands at Width - 15, 5 pixels further right than
            // the other 20-pixel margins.
            ChangeButton.Right = Width - 20 + 5;
            ChangeButton.Bottom = Height - 20;
        }

        public override void SetValueUnits(string value, string units)
        {
            base.SetValueUnits(value, units);
            valueLabel.TrimSize();
            unitLabel.TrimSize();
            // Trimmed widths change where the value label sits, so positions are recomputed.
            NeedsLayoutChildren = true;
        }

        public override void SetName(string value)
        {
            NameLabel.Text = value ?? "";
            NameLabel.TrimSize(300);
            NeedsLayoutChildren = true;
        }

        public override void SetSourceType(DeviceSourceType value)
        {
            base.SetSourceType(value);
            // Only the type label is resized here; no new layout is requested.
            TypeLabel.TrimSize(300);
        }

        public override void SetTrainerData(TrainerData trainer, TireSize.TireSize tireSize)
        {
            base.SetTrainerData(trainer, tireSize);
            ClassicTrainerLabel.TrimSize(225);
            TireSizeLabel.TrimSize(200);
            NeedsLayoutChildren = true;
        }
    }
}
