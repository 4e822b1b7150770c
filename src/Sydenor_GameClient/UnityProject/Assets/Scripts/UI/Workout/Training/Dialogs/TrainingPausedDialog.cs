/*
 * A paused-workout dialog with an exit action and a resume action. Initialize sets the localized
 * title and message and registers both actions. The actions forward to the ExitAction and
 * ResumeAction callbacks. The CreateButton override gives only the resume button a play icon on
 * its right.
 */
using PeldaRia.UI.Dialogs;
using UnityEngine;

namespace Sydenor.UI.Workout.Training.Dialogs
{
    public class TrainingPausedDialog : Sydenor.UI.Workout.Dialogs.BaseDialog
    {
        private const string PlayIconPath = "Images/Workouts/Icons/icon-play";
    
        private DialogAction exitAction;
        private DialogAction resumeAction;
        
        /// <summary>
        /// Callers assign these callbacks. The dialog actions read them only when clicked, so they
        /// can be set after Initialize.
        /// </summary>
        public System.Action ExitAction { get; set; }
        public System.Action ResumeAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            SetTitle(I18n.Workout.Get("workoutPaused").ToUpper());
            SetMessage(I18n.Workout.Get("workoutPausedDescription"));
            
            // The lambdas look up the property at click time, and the null check makes a click
            // with no callback do nothing.
            exitAction = new DialogAction(I18n.Workout.Get("exitWorkout"), DialogActionStyle.Cancel, () => ExitAction?.Invoke());
            resumeAction = new DialogAction(I18n.Workout.Get("resume"), DialogActionStyle.Default, () => ResumeAction?.Invoke());
            
            AddAction(exitAction);
            AddAction(resumeAction);
        }
        
        protected override PeldaRia.UI.UIButton CreateButton(DialogAction action)
        {
            // This is a reference comparison, so it matches only the exact resumeAction instance.
            // Initialize assigns that instance before AddAction.
            if (action == resumeAction)
            {
                var button = base.CreateButton(action);

                button.Icon = Resources.Load<Sprite>(PlayIconPath);
                button.IconPosition = PeldaRia.UI.IconPosition.Right;
                button.Image.Size = new Vector2(24f, 24f);
                button.Image.Color = Colors.Workouts.Black;
                
                button.Space = 8f;
                button.LeftInset = 16f;
                button.RightInset = 8f;
                
                // Called last, after the icon, spacing and insets are set on the button.
                button.SetPreferredWidth();
                
                return button;
            }

            return base.CreateButton(action);
        }
    }
}
