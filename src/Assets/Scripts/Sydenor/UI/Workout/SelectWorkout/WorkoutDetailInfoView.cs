/*
 * Base for the fixed 190 by 112 info tiles: a title line, a content view supplied by the subclass,
 * and a footnote line, stacked at x 24. Subclasses provide CreateContentView, which is called
 * during the base Initialize, and SetContent, which fills it. SetTitles sets both labels and
 * requests relayout.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
  public abstract class WorkoutDetailInfoView<T, X> : UIView where X : UIRect
  {
    private const int ViewWidth = 190;
    private const int ViewHeight = 112;
    protected const int ContentHeight = 24;
    private UILabel titleLabel;
    private UILabel footnoteLabel;
    protected X content;

    public abstract void SetContent(T content);

    public abstract X CreateContentView();

    /// <summary>
    /// 40 narrower than the tile, so 150 at the default width.
    /// </summary>
    protected int ContentWidth => (int) this.Width - 40;

    protected override void Initialize()
    {
      base.Initialize();
      this.Size = new Vector2(ViewWidth, ViewHeight);
      this.BackgroundColor = Colors.Workouts.White8;
      this.SetCornerRadius(8f);
      this.titleLabel = LabelFactory.Create(this.transform, 18, Fonts.Workouts.Roboto500);
      this.titleLabel.name = nameof (titleLabel);
      this.titleLabel.Color = Colors.Workouts.Light;
      this.titleLabel.Alignment = TextAnchor.MiddleLeft;
      this.footnoteLabel = LabelFactory.Create(this.transform, 14, Fonts.Workouts.Roboto400);
      this.footnoteLabel.name = nameof (footnoteLabel);
      this.footnoteLabel.Color = Colors.Workouts.Light;
      this.footnoteLabel.Alignment = TextAnchor.MiddleLeft;
      // The abstract factory runs here, inside the base Initialize, so a subclass's override runs
      // before the subclass's own Initialize code after base.Initialize().
      this.content = this.CreateContentView();
      this.content.name = nameof (content);
    }

    public void SetTitles(string title, string footnote)
    {
      this.titleLabel.Text = title;
      this.footnoteLabel.Text = footnote;
      this.NeedsLayoutChildren = true;
    }

    /// <summary>
    /// The final two Layout arguments place the 24-high rows at y 16 for the title, 48 for the
    /// content and 80 for the footnote. That leaves 8 between rows and ends at 104 inside the 112
    /// height.
    /// </summary>
    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      this.content.Size = new Vector2(this.ContentWidth, ContentHeight);
      this.content.Layout(0.0f, 0.0f, 0.0f, 0.0f, 24f, 48f);
      this.titleLabel.Size = new Vector2(this.ContentWidth, 24f);
      this.titleLabel.Layout(0.0f, 0.0f, 0.0f, 0.0f, 24f, 16f);
      this.footnoteLabel.Size = new Vector2(this.ContentWidth, 24f);
      this.footnoteLabel.Layout(0.0f, 0.0f, 0.0f, 0.0f, 24f, 80f);
    }
  }
}
