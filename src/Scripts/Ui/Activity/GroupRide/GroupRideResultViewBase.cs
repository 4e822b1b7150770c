/*
 * Shows a group ride result in two columns, average power on the left and power saved in the group
 * on the right, each with a small bar chart of its series below. Set writes both figures and
 * redraws both charts. DrawBars clears a chart's old bars, drops NaN values and groups the rest
 * into at most 60 bars. Each bar is the mean of its group, scaled against the largest value.
 * Subclasses may change ViewSize from the default of 447 by 186.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Activity.GroupRide
{
    /// <summary>
    /// The rider's performance in a group ride: average power and the power saved by riding in the group, with
    /// their course over the ride when known.
    /// </summary>
    public class GroupRideResultViewBase : UIView
    {
        /// <summary>
        /// Caps the bar count; longer series are averaged down to this many bars.
        /// </summary>
        private const int MaxBars = 60;
        private const float ChartHeight = 40;

        private UILabel titleLabel;
        private UILabel powerTitleLabel;
        private UILabel powerLabel;
        private UILabel savingsTitleLabel;
        private UILabel savingsLabel;
        private UIRect powerChart;
        private UIRect savingsChart;

        protected virtual Vector2 ViewSize => new Vector2(447, 186);

        protected override void Initialize()
        {
            base.Initialize();

            Size = ViewSize;
            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16);

            titleLabel = CreateLabel("titleLabel", I18n.Other.Get("activityDetailGroupRideTitleLabel"), 25, Fonts.WorkSansBlack, Colors.White);
            powerTitleLabel = CreateLabel("powerTitleLabel", I18n.Other.Get("activityDetailAvgPowerLabel").ToUpper(), 16, Fonts.WorkSansBold, Colors.White50);
            powerLabel = CreateLabel("powerLabel", string.Empty, 28, Fonts.DriveMonoExtraBold, Colors.White);
            savingsTitleLabel = CreateLabel("savingsTitleLabel", I18n.Other.Get("activityDetailPowerSavingsLabel").ToUpper(), 16, Fonts.WorkSansBold, Colors.White50);
            savingsLabel = CreateLabel("savingsLabel", string.Empty, 28, Fonts.DriveMonoExtraBold, Colors.Yellow);

            powerChart = UIRect.Create<UIRect>(transform, "powerChart");
            // Each chart is half the width less 40, e.g. 183.5 at the default 447.
            powerChart.Size = new Vector2(Width / 2 - 40, ChartHeight);
            savingsChart = UIRect.Create<UIRect>(transform, "savingsChart");
            savingsChart.Size = new Vector2(Width / 2 - 40, ChartHeight);
        }

        private UILabel CreateLabel(string name, string text, int fontSize, Font font, Color color)
        {
            var label = LabelFactory.Create(transform, text, fontSize, font);
            label.name = name;
            label.Color = color;
            // Label height follows the font size, e.g. 28 gives 36.
            label.Size = new Vector2(Width / 2 - 25, fontSize + 8);
            return label;
        }

        /// <param name="averagePower">Average power, in watts.</param>
        /// <param name="totalPowerSavings">Power saved in the group, in percent.</param>
        /// <param name="powerData">Power over the ride, or null.</param>
        /// <param name="savingsData">Savings over the ride, or null.</param>
        public void Set(double averagePower, double totalPowerSavings, List<double> powerData, List<double> savingsData)
        {
            powerLabel.Text = double.IsNaN(averagePower) ? "N/A" : Units.FormatPower(averagePower);
            // Only NaN shows "N/A"; savings are rounded to a whole number with a percent sign.
            savingsLabel.Text = double.IsNaN(totalPowerSavings) ? "N/A" : $"{totalPowerSavings:0}%";
            DrawBars(powerChart, powerData, Colors.White50);
            DrawBars(savingsChart, savingsData, Colors.Yellow);
            NeedsLayoutChildren = true;
        }

        private static void DrawBars(UIRect chart, List<double> data, Color color)
        {
            foreach (Transform child in chart.transform)
            {
                // Old bars are destroyed before new ones are added, so repeated Set calls do not
                // stack charts.
                Destroy(child.gameObject);
            }

            // Null data, or data made only of NaN, leaves the chart empty.
            var values = data?.Where(v => !double.IsNaN(v)).ToList();
            if (values == null || values.Count == 0)
            {
                return;
            }

            int bars = Mathf.Min(MaxBars, values.Count);
            // The scale is at least 1, so an all-zero series does not divide by zero, and values
            // below 1 are scaled against 1.
            double max = Mathf.Max(1f, (float) values.Max());
            // For example 183.5 wide with 60 bars gives about 3.06 per bar.
            float barWidth = chart.Width / bars;
            for (int i = 0; i < bars; i++)
            {
                // average of the values that the bar stands for
                int from = i * values.Count / bars;
                // Integer division spreads the values over the bars: 150 values give bar 0 indices
                // 0 to 1 and bar 1 indices 2 to 4. With fewer than 60 values, each bar is one
                // value. Max(from + 1) keeps every group non-empty.
                int to = Mathf.Max(from + 1, (i + 1) * values.Count / bars);
                double value = values.Skip(from).Take(to - from).Average();

                var bar = UIRect.Create<UIView>(chart.transform, "bar");
                bar.BackgroundColor = color;
                // Bars keep a 1 gap between them and are at least 1 high, so zero or negative
                // values still show a sliver.
                bar.Size = new Vector2(Mathf.Max(1, barWidth - 1), Mathf.Max(1, (float) (ChartHeight * value / max)));
                // Every bar ends at the same line, ChartHeight, so taller bars start higher.
                bar.Position = new Vector2(i * barWidth, ChartHeight - bar.Height);
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The title width is set here, before Layout places it.
            titleLabel.Width = Width - 50;
            titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 20, 0, 0);
            powerTitleLabel.Layout(0.25f, 0, 0.5f, 0, 0, 70, 0, 0);
            powerLabel.Layout(0.25f, 0, 0.5f, 0, 0, 95, 0, 0);
            powerChart.Layout(0.25f, 0, 0.5f, 0, 0, 135, 0, 0);
            savingsTitleLabel.Layout(0.75f, 0, 0.5f, 0, 0, 70, 0, 0);
            savingsLabel.Layout(0.75f, 0, 0.5f, 0, 0, 95, 0, 0);
            savingsChart.Layout(0.75f, 0, 0.5f, 0, 0, 135, 0, 0);
        }
    }
}
