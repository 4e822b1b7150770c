/*
 * Base for workout cards: each subclass fills itself through Set and records in isPlaceholder
 * whether it is showing a placeholder.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Workout.Common;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{ 
  public abstract class WorkoutCardBase : UICard
  {
    protected bool isPlaceholder;

    public abstract void Set(WorkoutData workout, int index);
    
    public bool IsPlaceholder => isPlaceholder;
    
    /// <summary>
    /// The color shared by all cards for placeholder drawing.
    /// </summary>
    protected static Color PlaceholderColor => Colors.Workouts.Surface;
  }
}
