/*
 * Stacks the five control buttons in a single vertical column 64 wide. Initialize creates them
 * through the factory in top-to-bottom order. LayoutChildren chains each button's top edge to the
 * bottom edge of the one above it, with 24 between them. TrimSize sizes the view to fit that
 * column.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Training.Controls
{
    public class WorkoutControlsView : UIRect
    {
        /// <summary>
        /// Vertical gap between buttons. It is used by both TrimSize and LayoutChildren, so the two
        /// stay in agreement.
        /// </summary>
        private const float Spacing = 24f;
        private const float ViewWidth = 64f;
        
        public WorkoutControlButton IncreaseResistanceButton { get; private set; }
        public WorkoutControlButton ResetResistanceButton { get; private set; }
        public WorkoutControlButton DecreaseResistanceButton { get; private set; }
        public WorkoutControlButton SkipIntervalButton { get; private set; }
        public WorkoutControlButton PauseTrainingButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            IncreaseResistanceButton = WorkoutControlButtonFactory.CreateIncreaseResistance(transform);
            ResetResistanceButton = WorkoutControlButtonFactory.CreateResetResistance(transform);
            DecreaseResistanceButton = WorkoutControlButtonFactory.CreateDecreaseResistance(transform);
            SkipIntervalButton = WorkoutControlButtonFactory.CreateSkipInterval(transform);
            PauseTrainingButton = WorkoutControlButtonFactory.CreatePause(transform);
        }

        public void TrimSize()
        {
            Width = ViewWidth;
            // The height counts every child of the transform, not just the five buttons. With five
            // children it is 5 × 64 + 4 × 24 = 416.
            Height = transform.childCount * ViewWidth + (transform.childCount - 1) * Spacing;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The first button anchors the column. Each line below depends on the previous
            // button's Bottom, so the order of these assignments must be kept.
            IncreaseResistanceButton.Position = Vector2.zero;

            ResetResistanceButton.Top = IncreaseResistanceButton.Bottom + Spacing;
            DecreaseResistanceButton.Top = ResetResistanceButton.Bottom + Spacing;
            
            SkipIntervalButton.Top = DecreaseResistanceButton.Bottom + Spacing;
            PauseTrainingButton.Top = SkipIntervalButton.Bottom + Spacing;
        }
    }
}
