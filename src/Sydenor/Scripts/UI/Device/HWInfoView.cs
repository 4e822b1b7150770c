/*
 * Shows a device's hardware details as a grid of fourteen labels, a fixed caption and a value
 * label for each of seven properties, in four rows of up to four columns. Initialize creates the
 * labels and puts them in the layout table. LayoutChildren reads that table to size and place
 * every cell by proportional column widths. The Set methods only change value-label text.
 * Initialize must run before LayoutChildren, SetFontSize, ShowEmpty, Clear or any setter, because
 * they all use the labels and the table it builds.
 */
using System.Linq;
using UnityEngine;
using Sydenor.UI.Factories;
using PeldaRia.UI;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Device details view.
    /// </summary>
    public class HWInfoView : PeldaRia.UI.UIView
    {
        private PeldaRia.UI.UILabel manufactureLabel;
        private PeldaRia.UI.UILabel manufactureValueLabel;
        private PeldaRia.UI.UILabel firmwareLabel;
        private PeldaRia.UI.UILabel firmwareValueLabel;
        private PeldaRia.UI.UILabel softwareLabel;
        private PeldaRia.UI.UILabel softwareValueLabel;
        private PeldaRia.UI.UILabel hardwareLabel;
        private PeldaRia.UI.UILabel hardwareValueLabel;
        private PeldaRia.UI.UILabel serialLabel;
        private PeldaRia.UI.UILabel serialValueLabel;
        private PeldaRia.UI.UILabel modelLabel;
        private PeldaRia.UI.UILabel modelValueLabel;
        private PeldaRia.UI.UILabel sensorLocationLabel;
        private PeldaRia.UI.UILabel sensorLocationValueLabel;
        /// <summary>
        /// Row height shared by LayoutChildren and LayoutLabel, recomputed on every layout as
        /// Height divided by the number of rows.
        /// </summary>
        private float labelHeight;
        /// <summary>
        /// Table of rows by columns that drives both styling and placement; a null cell means the
        /// real label to its left stretches across it.
        /// </summary>
        private PeldaRia.UI.UILabel[][] layout;
        /// <summary>
        /// Fraction of the view width given to each column, left to right. Element 3 is filled in
        /// Initialize so the four add up to 1. readonly fixes only the array reference, so writing
        /// an element is allowed.
        /// </summary>
        private readonly float[] ColumnProcentualWidths = new float[] { 0.35f, 0.18f, 0.32f, 0 };

        protected override void Initialize()
        {
            base.Initialize();
            // The last column takes whatever the first three leave: 1 - (0.35 + 0.18 + 0.32) gives
            // about 0.15. This must happen before the first layout, or column 3 would have zero
            // width.
            ColumnProcentualWidths[3] = 1 - ColumnProcentualWidths.Take(3).Sum();

            // Caption labels get localized text here and never change. The matching value labels
            // start empty until a Set method fills them.
            manufactureLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            manufactureLabel.name = "manufactureLabel";
            manufactureLabel.Color = Colors.Black;
            manufactureLabel.Alignment = TextAnchor.MiddleLeft;
            manufactureLabel.Text = I18n.Settings.Get("deviceManufacturerNameLabel");

            manufactureValueLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            manufactureValueLabel.name = "manufactureValueLabel";
            manufactureValueLabel.Color = Colors.Black;
            manufactureValueLabel.Alignment = TextAnchor.MiddleLeft;

            softwareLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            softwareLabel.name = "softwareLabel";
            softwareLabel.Color = Colors.Black;
            softwareLabel.Alignment = TextAnchor.MiddleLeft;
            softwareLabel.Text = I18n.Settings.Get("deviceSoftwareRevisionLabel");

            softwareValueLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            softwareValueLabel.name = "softwareValueLabel";
            softwareValueLabel.Color = Colors.Black;
            softwareValueLabel.Alignment = TextAnchor.MiddleLeft;

            firmwareLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            firmwareLabel.name = "firmwareLabel";
            firmwareLabel.Color = Colors.Black;
            firmwareLabel.Alignment = TextAnchor.MiddleLeft;
            firmwareLabel.Text = I18n.Settings.Get("deviceFirmwareRevisionLabel");

            firmwareValueLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            firmwareValueLabel.name = "firmwareValueLabel";
            firmwareValueLabel.Color = Colors.Black;
            firmwareValueLabel.Alignment = TextAnchor.MiddleLeft;

            hardwareLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            hardwareLabel.name = "hardwareLabel";
            hardwareLabel.Color = Colors.Black;
            hardwareLabel.Alignment = TextAnchor.MiddleLeft;
            hardwareLabel.Text = I18n.Settings.Get("deviceHardwareRevisionLabel");

            hardwareValueLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            hardwareValueLabel.name = "hardwareValueLabel";
            hardwareValueLabel.Color = Colors.Black;
            hardwareValueLabel.Alignment = TextAnchor.MiddleLeft;

            serialLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            serialLabel.name = "serialLabel";
            serialLabel.Color = Colors.Black;
            serialLabel.Alignment = TextAnchor.MiddleLeft;
            serialLabel.Text = I18n.Settings.Get("deviceSerialNumberLabel");

            serialValueLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            serialValueLabel.name = "serialValueLabel";
            serialValueLabel.Color = Colors.Black;
            serialValueLabel.Alignment = TextAnchor.MiddleLeft;

            modelLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            modelLabel.name = "modelLabel";
            modelLabel.Color = Colors.Black;
            modelLabel.Alignment = TextAnchor.MiddleLeft;
            modelLabel.Text = I18n.Settings.Get("deviceModelNumberLabel");

            modelValueLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            modelValueLabel.name = "modelValueLabel";
            modelValueLabel.Color = Colors.Black;
            modelValueLabel.Alignment = TextAnchor.MiddleLeft;

            sensorLocationLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            sensorLocationLabel.name = "sensorLocationLabel";
            sensorLocationLabel.Color = Colors.Black;
            sensorLocationLabel.Alignment = TextAnchor.MiddleLeft;
            sensorLocationLabel.Text = I18n.Settings.Get("deviceSensorLocationLabel");

            sensorLocationValueLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            sensorLocationValueLabel.name = "sensorLocationValueLabel";
            sensorLocationValueLabel.Color = Colors.Black;
            sensorLocationValueLabel.Alignment = TextAnchor.MiddleLeft;

            // Row index sets vertical position and column index sets width and left offset. The
            // manufacturer row fills only the first two columns, so its value label is widened
            // across the rest in LayoutChildren.
            layout = new[]
            {
                new[] { manufactureLabel, manufactureValueLabel, null, null },
                new[] { firmwareLabel, firmwareValueLabel, serialLabel, serialValueLabel },
                new[] { softwareLabel, softwareValueLabel, modelLabel, modelValueLabel },
                new[] { hardwareLabel, hardwareValueLabel, sensorLocationLabel, sensorLocationValueLabel },
            };

            for (byte i = 0; i < layout.Length; i++)
            {
                for (byte j = 0; j < layout[i].Length; j++)
                {
                    // Unity objects convert to false when null, so the empty cells in the
                    // manufacturer row are skipped.
                    if (layout[i][j])
                    {
                        layout[i][j].Alignment = TextAnchor.MiddleLeft;
                        layout[i][j].TextComponent.lineSpacing = 0.7f;
                        // Odd columns (1 and 3) hold value labels, which get Black80 in place of
                        // the Black set earlier; captions in even columns keep Black.
                        if (j % 2 != 0)
                        {
                            layout[i][j].Color = Colors.Black80;
                        }
                    }
                }
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // With four rows and Height 100, each row is 25 high.
            labelHeight = Height / layout.Length;
            // Holds the latest real label in the current row, so that empty cells to its right add
            // their width to it.
            UILabel last = null;
            for (byte i = 0; i < layout.Length; i++)
            {
                for (byte j = 0; j < layout[i].Length; j++)
                {
                    // In the manufacturer row with Width 400, the value label is laid out 72 wide.
                    // The two null cells then add 128 and about 60, so it ends near 260 wide and
                    // reaches the right edge.
                    if (layout[i][j])
                    {
                        last = layout[i][j];
                        LayoutLabel(last, j, i);
                    }
                    else if (last)
                    {
                        //resize previous label
                        last.Width += ColumnProcentualWidths[j] * Width;
                    }
                }
                // Reset per row so an empty cell at the start of a row never widens the last label
                // of the row above.
                last = null;
            }
        }

        /// <summary>
        /// Applies to every label in the table, captions and values alike. It does not request a
        /// new layout.
        /// </summary>
        public void SetFontSize(int size)
        {
            for (byte i = 0; i < layout.Length; i++)
            {
                for (byte j = 0; j < layout[i].Length; j++)
                {
                    if (layout[i][j])
                    {
                        layout[i][j].FontSize = size;
                    }
                }
            }
        }

        /// <summary>
        /// x is the column and y the row. The left edge is the sum of the fractions of all earlier
        /// columns. With Width 400 and Height 100, x=2, y=1 gives size 128 by 25, Left (0.35 +
        /// 0.18) * 400 = 212 and Top 25.
        /// </summary>
        private void LayoutLabel(UIRect label, byte x, byte y)
        {
            label.Size = new Vector2(ColumnProcentualWidths[x] * Width, labelHeight);
            label.Left = ColumnProcentualWidths.Take(x).Sum() * Width;
            label.Top = y * labelHeight;
        }

        /// <summary>
        /// With the default true, every caption and value label is hidden; passing false shows them
        /// again. Label text is left as it is.
        /// </summary>
        public void ShowEmpty(bool showEmpty = true)
        {
            manufactureLabel.Hidden = showEmpty;
            manufactureValueLabel.Hidden = showEmpty;
            firmwareLabel.Hidden = showEmpty;
            firmwareValueLabel.Hidden = showEmpty;
            softwareLabel.Hidden = showEmpty;
            softwareValueLabel.Hidden = showEmpty;
            hardwareLabel.Hidden = showEmpty;
            hardwareValueLabel.Hidden = showEmpty;
            serialLabel.Hidden = showEmpty;
            serialValueLabel.Hidden = showEmpty;
            modelLabel.Hidden = showEmpty;
            modelValueLabel.Hidden = showEmpty;
            sensorLocationLabel.Hidden = showEmpty;
            sensorLocationValueLabel.Hidden = showEmpty;
        }

        /// <summary>
        /// Empties all seven value labels through their setters. Captions and visibility are
        /// unchanged.
        /// </summary>
        public void Clear()
        {
            SetManufacturer(null);
            SetFwRevision(null);
            SetSwRevision(null);
            SetHwRevision(null);
            SetSerial(null);
            SetModel(null);
            SetLocation(null);
        }

        /// <summary>
        /// null becomes an empty string, so a value label never receives null text; the other
        /// setters below follow the same rule.
        /// </summary>
        public void SetManufacturer(string value)
        {
            manufactureValueLabel.Text = value ?? "";
        }

        public void SetFwRevision(string value)
        {
            firmwareValueLabel.Text = value ?? "";
        }

        public void SetSwRevision(string value)
        {
            softwareValueLabel.Text = value ?? "";
        }

        public void SetHwRevision(string value)
        {
            hardwareValueLabel.Text = value ?? "";
        }

        public void SetSerial(string value)
        {
            serialValueLabel.Text = value ?? "";
        }

        public void SetModel(string value)
        {
            modelValueLabel.Text = value ?? "";
        }

        public void SetLocation(string value)
        {
            sensorLocationValueLabel.Text = value ?? "";
        }
    }
}
