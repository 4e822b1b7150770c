/*
 * Info tile whose content is a small workout plot, rendered at the tile's content width and the
 * fixed 24 content height.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Workout.Chart;
using PeldaRia.UI;

namespace Sydenor.UI.Workout.SelectWorkout
{
  public class WorkoutDetailChartView : 
    WorkoutDetailInfoView<Sydenor.Backend.Workout.WorkoutData, WorkoutPlotSmall>
  {
    public override WorkoutPlotSmall CreateContentView() => UIRect.Create<WorkoutPlotSmall>(this.transform);

    public override void SetContent(Sydenor.Backend.Workout.WorkoutData workout) => this.content.Generate(workout, this.ContentWidth, ContentHeight);
  }
}
