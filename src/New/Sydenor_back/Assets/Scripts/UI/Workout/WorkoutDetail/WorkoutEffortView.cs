/*
 * Shows one recorded effort of a workout as a single row of five caption and value pairs: date,
 * time range, TSS, IF and duration. Initialize builds all ten labels once and fills the captions
 * from the Workout string table. Set fills the value labels from a WorkoutEffortData and flags the
 * view for a new layout pass. LayoutChildren then trims every label to its current text and places
 * the pairs in columns. Set relies on the labels that Initialize creates.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using static Sydenor.Utils.Units;
using PeldaRia;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Workout.WorkoutDetail
{
    public class WorkoutEffortView : UIView
    {
        /// <summary>
        /// Fixed row height that Initialize applies. Captions sit at y 16 and values at y 32 inside
        /// it.
        /// </summary>
        private const int ViewHeight = 72;

        #region Fields
        /// <summary>
        /// Each caption label is smaller and Light-coloured, with fixed text. It is paired with a
        /// larger White value label that only Set writes.
        /// </summary>
        UILabel dateLabel;
        UILabel dateValueLabel;
        UILabel timeLabel;
        UILabel timeValueLabel;
        UILabel durationLabel;
        UILabel durationValueLabel;
        UILabel tssLabel;
        UILabel tssValueLabel;
        UILabel ifLabel;
        UILabel ifValueLabel;
        #endregion

        #region Lifecycle

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Workouts.Surface;
            SetCornerRadius(16);
            Height = ViewHeight;

            dateLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
            dateLabel.name = "dateLabel";
            dateLabel.Color = Colors.Workouts.Light;
            dateLabel.Text = I18n.Workout.Get("date");

            dateValueLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            dateValueLabel.name = "dateValueLabel";
            dateValueLabel.Color = Colors.Workouts.White;

            timeLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
            timeLabel.name = "timeLabel";
            timeLabel.Color = Colors.Workouts.Light;
            timeLabel.Text = I18n.Workout.Get("time");

            timeValueLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            timeValueLabel.name = "timeValueLabel";
            timeValueLabel.Color = Colors.Workouts.White;

            tssLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
            tssLabel.name = "tssLabel";
            tssLabel.Color = Colors.Workouts.Light;
            // The TSS and IF captions are upper-cased after lookup. The other captions keep the
            // case of their localized text.
            tssLabel.Text = I18n.Workout.Get("tss").ToUpper();

            tssValueLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            tssValueLabel.name = "tssValueLabel";
            tssValueLabel.Color = Colors.Workouts.White;

            ifLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
            ifLabel.name = "ifLabel";
            ifLabel.Color = Colors.Workouts.Light;
            ifLabel.Text = I18n.Workout.Get("if").ToUpper();

            ifValueLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            ifValueLabel.name = "ifValueLabel";
            ifValueLabel.Color = Colors.Workouts.White;

            durationLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
            durationLabel.name = "durationLabel";
            durationLabel.Color = Colors.Workouts.Light;
            durationLabel.Text = I18n.Workout.Get("duration");

            durationValueLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            durationValueLabel.name = "durationValueLabel";
            durationValueLabel.Color = Colors.Workouts.White;
        }

        #endregion

        #region Methods

        public void Set(WorkoutEffortData effort)
        {
            // The date is converted to local time before formatting, so the day shown follows the
            // device's time zone.
            dateValueLabel.Text = effort.Date.ToLocalTime().ToShortDateString();

            // The end is the local start time of day plus Duration. For example, a start of 18:30
            // with a 1 h 15 min effort gives 19:45. The sum is a plain TimeSpan, so a late start
            // can pass 24 hours before it is formatted.
            var start = effort.Date.ToLocalTime().TimeOfDay;
            var end = start.Add(effort.Duration);

            timeValueLabel.Text = $"{TimeFormatter.Format(start.TotalSeconds, TimeFormat.Style6)} - {TimeFormatter.Format(end.TotalSeconds, TimeFormat.Style6)}";
            // NaN marks a missing TSS or IF, and either one shows as "-". IF uses two decimals, so
            // 0.8734 shows as "0.87".
            tssValueLabel.Text = float.IsNaN(effort.Tss) ? "-" : TssFormatter.Format(effort.Tss, UnitFormat.Style1);
            ifValueLabel.Text = float.IsNaN(effort.If) ? "-" : effort.If.ToString("0.00");
            durationValueLabel.Text = TimeFormatter.Format(effort.Duration.TotalSeconds, TimeFormat.Style1);

            // The new texts change label sizes, so LayoutChildren must run again to re-trim and
            // reposition them.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Trimming comes before positioning so each label's size matches the text Set just
            // wrote.
            dateLabel.TrimSize();
            dateValueLabel.TrimSize();
            timeLabel.TrimSize();
            timeValueLabel.TrimSize();
            tssLabel.TrimSize();
            tssValueLabel.TrimSize();
            ifLabel.TrimSize();
            ifValueLabel.TrimSize();
            durationLabel.TrimSize();
            durationValueLabel.TrimSize();

            // The four left pairs use fixed x offsets of 24, 163, 355 and 444, with captions at y
            // 16 and values at y 32.
            dateLabel.Position = new Vector2(24, 16);
            dateValueLabel.Position = new Vector2(24, 32);
            timeLabel.Position = new Vector2(163, 16);
            timeValueLabel.Position = new Vector2(163, 32);
            tssLabel.Position = new Vector2(355, 16);
            tssValueLabel.Position = new Vector2(355, 32);
            ifLabel.Position = new Vector2(444, 16);
            ifValueLabel.Position = new Vector2(444, 32);

            // Unlike the other pairs, duration is placed through Layout rather than a fixed
            // Position. The two calls differ only in 16 versus 32, which match the caption and
            // value rows.
            durationLabel.Layout(1, 0, 1, 0, 0, 16, 24, 0);
            durationValueLabel.Layout(1, 0, 1, 0, 0, 32, 24, 0);
        }
        #endregion
    }
}
