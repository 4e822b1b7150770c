/*
 * Builds the five workout control buttons. Each public method loads its icon sprite through
 * Resources.Load and a localized tooltip string, then passes both to Create. Create instantiates
 * the button under the given parent and applies the icon and tooltip in one place.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Training.Controls
{
    public class WorkoutControlButtonFactory
    {
        /// <summary>
        /// Paths are relative to a Unity Resources folder and carry no file extension, as
        /// Resources.Load expects.
        /// </summary>
        private const string IncreaseResistanceIcon = "Images/Workouts/Icons/icon-plus";
        private const string DecreaseResistanceIcon = "Images/Workouts/Icons/icon-minus";
        private const string ResetResistanceIcon = "Images/Workouts/Icons/icon-reset";
        private const string SkipIntervalIcon = "Images/Workouts/Icons/icon-skip";
        private const string PauseIcon = "Images/Workouts/Icons/icon-pause";

        private static WorkoutControlButton Create(Transform parent, Sprite icon, string tooltipText)
        {
            // The icon and tooltip are set after creation, so the button's own Initialize has
            // already built the disc and label that they go into.
            var button = UIRect.Create<WorkoutControlButton>(parent);
            button.SetIcon(icon);
            button.SetTooltipText(tooltipText);
            
            return button;
        }
        
        public static WorkoutControlButton CreateIncreaseResistance(Transform parent)
        {
            return Create(parent, Resources.Load<Sprite>(IncreaseResistanceIcon), I18n.Workout.Get("increaseResistance"));
        }

        public static WorkoutControlButton CreateDecreaseResistance(Transform parent)
        {
            return Create(parent, Resources.Load<Sprite>(DecreaseResistanceIcon), I18n.Workout.Get("decreaseResistance"));
        }

        public static WorkoutControlButton CreateResetResistance(Transform parent)
        {
            return Create(parent, Resources.Load<Sprite>(ResetResistanceIcon), I18n.Workout.Get("resetResistance"));
        }
        
        public static WorkoutControlButton CreateSkipInterval(Transform parent)
        {
            return Create(parent, Resources.Load<Sprite>(SkipIntervalIcon), I18n.Workout.Get("skipInterval"));
        }
        
        public static WorkoutControlButton CreatePause(Transform parent)
        {
            return Create(parent, Resources.Load<Sprite>(PauseIcon), I18n.Workout.Get("pauseTraining"));
        }
    }
}
