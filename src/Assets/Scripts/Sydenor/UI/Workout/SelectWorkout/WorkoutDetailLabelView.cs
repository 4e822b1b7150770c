/*
 * Info tile whose content is a single bold 24-size text value, as used for duration and TSS.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
  public class WorkoutDetailLabelView : WorkoutDetailInfoView<string, UILabel>
  {
    public override UILabel CreateContentView()
    {
      UILabel uiLabel = LabelFactory.Create(this.transform, 24, Fonts.Workouts.Roboto700);
      uiLabel.Color = Colors.Workouts.White;
      uiLabel.Alignment = TextAnchor.MiddleLeft;
      return uiLabel;
    }

    public override void SetContent(string text) => this.content.Text = text;

    /// <summary>
    /// Sets the colour before the text.
    /// </summary>
    public void SetContent(string text, Color color)
    {
      this.content.Color = color;
      this.content.Text = text;
    }
  }
}
