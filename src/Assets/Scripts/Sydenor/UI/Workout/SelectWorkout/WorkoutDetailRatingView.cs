/*
 * Info tile whose content is a star rating with 24 by 24 icons, matching the tile's 24-high
 * content row.
 */
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
  public class WorkoutDetailRatingView : WorkoutDetailInfoView<int, RatingView>
  {
    public override RatingView CreateContentView()
    {
      RatingView ratingView = UIRect.Create<RatingView>(this.transform);
      ratingView.IconSize = new Vector2(24f, 24f);
      return ratingView;
    }

    public override void SetContent(int rating) => this.content.SetRating(rating);
  }
}
