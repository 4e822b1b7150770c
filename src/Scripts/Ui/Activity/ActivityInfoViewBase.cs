/*
 * Shows the figures of a finished ride as a titled list of rows, each a title label and a value
 * label. Each public Set overload first writes the six shared rows through SetCommonRows. It then
 * appends its own rows using a running index and ends with SetRowCount, which hides leftover rows
 * and sizes the view. Row labels are created on demand and kept for reuse, so a later call with
 * fewer rows only deactivates the extra pairs. Subclasses supply only the width.
 */
using System;
using System.Collections.Generic;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    /// <summary>
    /// The figures of a finished ride: date, times, distance, climb and the averages of the ride.
    /// </summary>
    public abstract class ActivityInfoViewBase : UIView
    {
        /// <summary>
        /// Space for the title; rows start 10 below it and the height adds 25 more, e.g. 14 rows
        /// give 48 + 14 * 28 + 25 = 465.
        /// </summary>
        private const float TitleHeight = 48;
        private const float RowHeight = 28;

        private UILabel titleLabel;
        /// <summary>
        /// Title and value label pairs by row index; the list only grows, and unused pairs are
        /// hidden rather than destroyed.
        /// </summary>
        private readonly List<(UILabel title, UILabel value)> rows = new List<(UILabel title, UILabel value)>();

        protected abstract float ViewWidth { get; }

        protected override void Initialize()
        {
            base.Initialize();

            Width = ViewWidth;
            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16);

            titleLabel = LabelFactory.Create(transform, I18n.Other.Get("activityDetailInfoTitleLabel"), 25, Fonts.WorkSansBlack);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.White;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            // The title is 50 narrower than the view, leaving room for the 25 offset it gets in
            // LayoutChildren.
            titleLabel.Size = new Vector2(ViewWidth - 50, TitleHeight);
        }

        /// <summary>
        /// Figures of a cycling ride.
        /// </summary>
        public void Set(DateTime startTime, double difficulty, double tss, double intensity, double averageHr,
            double averageCadence, double averagePower, double averageSpeed, UnitSystem unitSystem, double totalTime,
            double movingTime, double distance, double maxAltitude, double climb, double work)
        {
            // SetCommonRows returns the next free index, 6, so the cycling rows take indices 6 to
            // 13 and SetRowCount receives 14.
            int row = SetCommonRows(startTime, unitSystem, totalTime, movingTime, distance, maxAltitude, climb);
            SetRow(row++, "activityDetailAvgSpeedLabel", Format(averageSpeed, v => Units.FormatSpeed(v, unitSystem)));
            SetRow(row++, "activityDetailAvgPowerLabel", Format(averagePower, Units.FormatPower));
            SetRow(row++, "activityDetailAvgCadenceLabel", Format(averageCadence, Units.FormatCadence));
            SetRow(row++, "activityDetailAvgHeartRateLabel", Format(averageHr, Units.FormatHeartRate));
            SetRow(row++, "activityDetailWorkLabel", Format(work, Units.FormatEnergy));
            // TSS shows as a whole number, intensity with two decimals and difficulty with one;
            // NaN or infinite values show "N/A" through Format.
            SetRow(row++, "activityDetailTssLabel", Format(tss, v => v.ToString("0")));
            SetRow(row++, "activityDetailIntensityLabel", Format(intensity, v => v.ToString("0.00")));
            SetRow(row++, "activityDetailDifficultyLabel", Format(difficulty, v => v.ToString("0.0")));
            // SetRowCount must come last because it hides every pair above the final index, e.g. a
            // run shown after a cycling ride leaves rows 11 to 13 hidden.
            SetRowCount(row);
        }

        /// <summary>
        /// Figures of a run (pace in minutes per kilometre).
        /// </summary>
        public void Set(DateTime startTime, double difficulty, double averageHr, double stepsPerMinute, double pace,
            UnitSystem unitSystem, double totalTime, double movingTime, double distance, double maxAltitude,
            double climb, double work)
        {
            // The run rows take indices 6 to 10, so this view ends with 11 rows.
            int row = SetCommonRows(startTime, unitSystem, totalTime, movingTime, distance, maxAltitude, climb);
            SetRow(row++, "activityDetailAvgPaceLabel", Format(pace, v => Units.FormatPace(v, unitSystem)));
            // Steps per minute reuse the cadence title key.
            SetRow(row++, "activityDetailAvgCadenceLabel", Format(stepsPerMinute, Units.FormatStepsPerMinute));
            SetRow(row++, "activityDetailAvgHeartRateLabel", Format(averageHr, Units.FormatHeartRate));
            SetRow(row++, "activityDetailWorkLabel", Format(work, Units.FormatEnergy));
            SetRow(row++, "activityDetailDifficultyLabel", Format(difficulty, v => v.ToString("0.0")));
            SetRowCount(row);
        }

        private int SetCommonRows(DateTime startTime, UnitSystem unitSystem, double totalTime, double movingTime,
            double distance, double maxAltitude, double climb)
        {
            int row = 0;
            // "g" is the general short date and time pattern of the current culture.
            SetRow(row++, "activityDetailDateLabel", startTime.ToString("g"));
            // The times skip Format, so a NaN or infinite time goes straight to TimeFormatter.
            SetRow(row++, "activityDetailTotalTimeLabel", TimeFormatter.Format(totalTime, TimeFormat.Style1));
            SetRow(row++, "activityDetailMovingTimeLabel", TimeFormatter.Format(movingTime, TimeFormat.Style1));
            SetRow(row++, "activityDetailDistanceLabel", Format(distance, v => Units.FormatDistance(v, unitSystem)));
            SetRow(row++, "activityDetailClimbLabel", Format(climb, v => Units.FormatClimb(v, unitSystem)));
            // Maximum altitude uses the climb formatter, so both heights show in the same unit of
            // the unit system.
            SetRow(row++, "activityDetailMaxAltitudeLabel", Format(maxAltitude, v => Units.FormatClimb(v, unitSystem)));
            return row;
        }

        private static string Format(double value, Func<double, string> format)
        {
            // Keeps NaN and infinities away from the unit formatters; zero and negative values are
            // still formatted.
            return double.IsNaN(value) || double.IsInfinity(value) ? "N/A" : format(value);
        }

        private void SetRow(int index, string titleKey, string value)
        {
            // Creates any missing pairs up to index, so rows need no preallocation; skipping ahead
            // creates all pairs in between.
            while (rows.Count <= index)
            {
                var title = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
                title.Color = Colors.White50;
                title.Alignment = TextAnchor.MiddleLeft;
                // Each label is half the width less 25, so title and value fit side by side within
                // the margins.
                title.Size = new Vector2(ViewWidth / 2 - 25, RowHeight);

                var valueLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBlack);
                valueLabel.Color = Colors.White;
                valueLabel.Alignment = TextAnchor.MiddleRight;
                valueLabel.Size = new Vector2(ViewWidth / 2 - 25, RowHeight);

                rows.Add((title, valueLabel));
            }

            // The title is looked up on every call, so a reused row can carry a different title
            // for another kind of ride.
            rows[index].title.Text = I18n.Other.Get(titleKey);
            rows[index].value.Text = value;
        }

        private void SetRowCount(int count)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                // Rows beyond count are deactivated but kept for the next Set.
                rows[i].title.Active = i < count;
                rows[i].value.Active = i < count;
            }

            // Only visible rows count toward the height.
            Height = TitleHeight + count * RowHeight + 25;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Layout(0, 0, 0, 0, 25, 10, 0, 0);
            for (int i = 0; i < rows.Count; i++)
            {
                // Row i sits at TitleHeight + 10 + i * RowHeight, e.g. row 2 at 48 + 10 + 56 =
                // 114; hidden rows are positioned as well.
                rows[i].title.Layout(0, 0, 0, 0, 25, TitleHeight + 10 + i * RowHeight, 0, 0);
                rows[i].value.Layout(1, 0, 1, 0, 0, TitleHeight + 10 + i * RowHeight, 25, 0);
            }
        }
    }
}
