/*
 * Large workout card that shows the title and description plus a row of four info tiles: duration,
 * profile chart, TSS and rating. Set either fills the card or turns it into a faded placeholder,
 * and then lays out immediately. LayoutChildren places the title and description at fixed
 * positions and chains the tiles left to right.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using static Sydenor.Utils.Units;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
  public class WorkoutCardBig : WorkoutCardBase
  {
    /// <summary>
    /// Horizontal gap between neighbouring info tiles.
    /// </summary>
    private const int InfoViewsSpacing = 16;
    public const int CardWidth = 1024;
    public const int CardHeight = 400;
    private UILabel titleLabel;
    private UILabel descriptionLabel;
    private WorkoutDetailLabelView workoutDurationView;
    private WorkoutDetailChartView workoutChartView;
    private WorkoutDetailLabelView workoutTssView;
    private WorkoutDetailRatingView workoutRatingView;

    protected override void Initialize()
    {
      base.Initialize();
      this.Size = new Vector2(CardWidth, CardHeight);
      // All content is parented to the base class's foreground, so hiding the foreground hides the
      // whole card body for placeholders.
      this.titleLabel = LabelFactory.Create(this.foreground.transform, 56, Fonts.Workouts.BarlowCondensed500);
      this.titleLabel.name = nameof (titleLabel);
      this.titleLabel.Color = Colors.Workouts.White;
      this.titleLabel.Alignment = TextAnchor.MiddleLeft;
      this.descriptionLabel = LabelFactory.Create(this.foreground.transform, 18, Fonts.Workouts.Roboto400);
      // Description text wraps and is cut off at the 72-high box set in LayoutChildren.
      this.descriptionLabel.VerticalOverflow = VerticalWrapMode.Truncate;
      this.descriptionLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
      this.descriptionLabel.name = nameof (descriptionLabel);
      this.descriptionLabel.Color = Colors.Workouts.Light;
      this.descriptionLabel.Alignment = TextAnchor.MiddleLeft;
      this.workoutDurationView = UIRect.Create<WorkoutDetailLabelView>(this.foreground.transform);
      this.workoutDurationView.name = nameof (workoutDurationView);
      this.workoutChartView = UIRect.Create<WorkoutDetailChartView>(this.foreground.transform);
      this.workoutChartView.name = nameof (workoutChartView);
      this.workoutTssView = UIRect.Create<WorkoutDetailLabelView>(this.foreground.transform);
      this.workoutTssView.name = nameof (workoutTssView);
      this.workoutRatingView = UIRect.Create<WorkoutDetailRatingView>(this.foreground.transform);
      this.workoutRatingView.name = nameof (workoutRatingView);
    }

    /// <summary>
    /// A null workout makes a placeholder. Its background alpha drops 0.15 per index, clamped to 0
    /// to 1, so index 3 gives 0.55. The border is removed and the content is hidden. A real workout
    /// gets a black background, a border, and every tile filled.
    /// </summary>
    public override void Set(
      Sydenor.Backend.Workout.WorkoutData workout,
      int index)
    {
      this.isPlaceholder = workout == null;
      if (this.isPlaceholder)
      {
        Color placeholderColor = WorkoutCardBase.PlaceholderColor;
        placeholderColor.a = Mathf.Clamp01(1f - index * 0.15f);
        this.BackgroundColor = placeholderColor;
        this.BorderWidth = 0.0f;
        this.foreground.Hidden = true;
      }
      else
      {
        this.BackgroundColor = Colors.Workouts.Black;
        this.BorderWidth = this.BorderThickness;
        this.foreground.Hidden = false;
        this.titleLabel.Text = workout.Name;
        this.descriptionLabel.Text = workout.Description;
        this.workoutDurationView.SetTitles(I18n.Workout.Get("duration"), I18n.Workout.Get("withoutCooldownLabel"));
        this.workoutDurationView.SetContent(TimeFormatter.Format(workout.Duration, TimeFormat.Style1));
        // The chart footnote shows the interval value range and unit built by CreateMinMaxLabel.
        this.workoutChartView.SetTitles(I18n.Workout.Get("profile"), this.CreateMinMaxLabel(workout.Intervals, workout.Type));
        this.workoutChartView.SetContent(workout);
        this.workoutTssView.SetTitles(I18n.Workout.Get("tss").ToUpper(), I18n.Workout.Get("trainingStressScore"));
        this.workoutTssView.SetContent(TssFormatter.Format(workout.Tss));
        // The localised pattern is formatted with the rating count.
        this.workoutRatingView.SetTitles(I18n.Workout.Get("rating"), string.Format(I18n.Workout.Get("numberOfRatings"), workout.RatingCount));
        this.workoutRatingView.SetContent(workout.Rating);
        this.NeedsLayoutChildren = true;
        // Layout runs immediately instead of waiting for the next pass, so the card is sized
        // correctly right after Set.
        this.LayoutChildrenIfNeeded();
      }
      // The hover component, when present, is enabled only for real workouts.
      if (!(this.mouseOverPointer != null))
        return;
      this.mouseOverPointer.enabled = !this.isPlaceholder;
    }

    /// <summary>
    /// Takes the smallest and largest PrimaryValue over all intervals and appends the unit for the
    /// workout type. For example, values 100, 250 and 180 give "100 - 250 " followed by the unit
    /// text.
    /// </summary>
    private string CreateMinMaxLabel(
      List<WorkoutIntervalData> intervalData,
      Sydenor.Backend.Workout.WorkoutType workoutType)
    {
      return string.Format("{0} - {1} {2}", intervalData.Min<WorkoutIntervalData>(id => id.PrimaryValue), intervalData.Max<WorkoutIntervalData>(id => id.PrimaryValue), PeldaRia.Utils.Formatters.UnitFormatter.FormatUnit(WorkoutHelper.GetUnitFormatter(workoutType).Unit));
    }

    public override Color BackgroundBorderColor => Colors.Workouts.White24;

    public override Color ForegroundBorderColor => Colors.Workouts.White16;

    public override float BorderThickness => 1f;

    /// <summary>
    /// Each tile is 190 wide by default, so from x 56 the tiles start at 56, 262, 468 and 674, and
    /// the last ends at 864 inside the 1024 card. All share the duration tile's top, 24 below the
    /// description.
    /// </summary>
    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      // The title keeps a fixed 56 offset from the top and left.
      this.titleLabel.Size = new Vector2(this.Width - 96f, 56f);
      this.titleLabel.Position = new Vector2(56f, 56f);
      this.descriptionLabel.Size = new Vector2(760f, 72f);
      this.descriptionLabel.Position = new Vector2(56f, 136f);
      this.workoutDurationView.Left = 56f;
      this.workoutDurationView.Top = this.descriptionLabel.Bottom + 24f;
      this.workoutChartView.Left = this.workoutDurationView.Right + InfoViewsSpacing;
      this.workoutChartView.Top = this.workoutDurationView.Top;
      this.workoutTssView.Left = this.workoutChartView.Right + InfoViewsSpacing;
      this.workoutTssView.Top = this.workoutDurationView.Top;
      this.workoutRatingView.Left = this.workoutTssView.Right + InfoViewsSpacing;
      this.workoutRatingView.Top = this.workoutDurationView.Top;
    }
  }
}
