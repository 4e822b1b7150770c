/*
 * Compact workout card for grids. It has a title, three captioned columns for duration, TSS and
 * rating, and a small workout plot along the bottom. It shares the placeholder scheme of the large
 * card: a null workout fades the background by index and hides the foreground. Set fills the
 * values, renders the plot at its current pixel size and lays out at once. LayoutChildren uses
 * fixed coordinates.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Chart;
using Sydenor.UI.Workout.Common;
using static Sydenor.Utils.Units;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using System;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
  public class WorkoutCardSmall : WorkoutCardBase
  {
    /// <summary>
    /// Floats here, while the large card uses ints for its size constants.
    /// </summary>
    public const float CardWidth = 364f;
    public const float CardHeight = 176f;
    private UILabel titleLabel;
    private UILabel durationLabel;
    private UILabel durationValueLabel;
    private UILabel tssLabel;
    private UILabel tssValueLabel;
    private UILabel ratingLabel;
    private WorkoutPlotSmall plot;
    private RatingView ratingView;

    public override Color BackgroundBorderColor => Colors.Workouts.White24;

    public override Color ForegroundBorderColor => Colors.Workouts.White16;

    public override float BorderThickness => 1f;

    protected override void Initialize()
    {
      base.Initialize();
      this.Size = new Vector2(CardWidth, CardHeight);
      this.titleLabel = LabelFactory.Create(this.foreground.transform, 24, Fonts.Workouts.BarlowCondensed500);
      this.titleLabel.name = nameof (titleLabel);
      this.titleLabel.Alignment = TextAnchor.MiddleLeft;
      this.titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
      this.titleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
      this.titleLabel.Color = Colors.Workouts.White;
      // Caption texts are passed as literal strings to the factory.
      this.durationLabel = LabelFactory.Create(this.foreground.transform, "Duration", 14, Fonts.Workouts.Roboto400);
      this.durationLabel.name = nameof (durationLabel);
      this.durationLabel.Alignment = TextAnchor.MiddleLeft;
      this.durationLabel.Color = Colors.Workouts.Light;
      this.tssLabel = LabelFactory.Create(this.foreground.transform, "TSS", 14, Fonts.Workouts.Roboto400);
      this.tssLabel.name = nameof (tssLabel);
      this.tssLabel.Alignment = TextAnchor.MiddleLeft;
      this.tssLabel.Color = Colors.Workouts.Light;
      this.ratingLabel = LabelFactory.Create(this.foreground.transform, "Rating", 14, Fonts.Workouts.Roboto400);
      this.ratingLabel.name = nameof (ratingLabel);
      this.ratingLabel.Alignment = TextAnchor.MiddleLeft;
      this.ratingLabel.Color = Colors.Workouts.Light;
      this.durationValueLabel = LabelFactory.Create(this.foreground.transform, 16, Fonts.Workouts.Roboto700);
      this.durationValueLabel.name = nameof (durationValueLabel);
      this.durationValueLabel.Alignment = TextAnchor.MiddleLeft;
      this.durationValueLabel.Color = Colors.Workouts.White;
      this.tssValueLabel = LabelFactory.Create(this.foreground.transform, 16, Fonts.Workouts.Roboto700);
      this.tssValueLabel.name = nameof (tssValueLabel);
      this.tssValueLabel.Alignment = TextAnchor.MiddleLeft;
      this.tssValueLabel.Color = Colors.Workouts.White;
      this.plot = UIRect.Create<WorkoutPlotSmall>(this.foreground.transform, "plot");
      // 24 on each side is left free, so the plot is 316 wide on a 364 card.
      this.plot.Size = new Vector2(this.Width - 48f, 32f);
      this.ratingView = UIRect.Create<RatingView>(this.foreground.transform, "ratingView");
    }

    /// <summary>
    /// A null workout makes a placeholder. Its alpha is 1 - 0.15 times index, clamped, so index 4
    /// gives 0.4. The border is dropped and the content hidden. Otherwise the texts, plot and
    /// rating are filled, then layout runs immediately.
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
        this.durationValueLabel.Text = TimeFormatter.Format(workout.Duration, TimeFormat.Style1);
        this.tssValueLabel.Text = TssFormatter.Format(workout.Tss);
        // The plot is rendered at its current size cast to int, which is the 316 by 32 size set in
        // Initialize.
        this.plot.Generate(workout, (int) this.plot.Width, (int) this.plot.Height);
        this.ratingView.SetRating(workout.Rating);
        this.NeedsLayoutChildren = true;
        this.LayoutChildrenIfNeeded();
      }
      if (!(this.mouseOverPointer != null))
        return;
      this.mouseOverPointer.enabled = !this.isPlaceholder;
    }

    /// <summary>
    /// Captions sit at y 64 and values at y 84, in columns at x 24, 113 and 165. Value labels are
    /// trimmed to their text before placing.
    /// </summary>
    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      this.titleLabel.Size = new Vector2(284f, 30f);
      this.titleLabel.Position = new Vector2(24f, 24f);
      this.durationLabel.Position = new Vector2(24f, 64f);
      this.durationValueLabel.TrimSize();
      this.durationValueLabel.Position = new Vector2(24f, 84f);
      this.tssLabel.Position = new Vector2(113f, 64f);
      this.tssValueLabel.TrimSize();
      this.tssValueLabel.Position = new Vector2(113f, 84f);
      this.ratingLabel.Position = new Vector2(165f, 64f);
      this.ratingView.TrimSize();
      this.ratingView.Left = 165f;
      // The stars have no value label, so they are centred on the TSS value's row to line up with
      // the other values.
      this.ratingView.CenterY = this.tssValueLabel.CenterY;
      // The width is reapplied on each layout so it stays 48 narrower than the card.
      this.plot.Width = this.Width - 48f;
      this.plot.Layout(0.5f, 1f, 0.5f, 1f, 0.0f, 0.0f, 0.0f, 24f);
    }
  }
}
