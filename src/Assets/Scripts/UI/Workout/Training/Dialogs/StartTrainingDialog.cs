/*
 * Shows a dialog that asks the rider to begin the workout. Its single action calls whatever
 * StartAction holds when clicked. CreateButton gives that one button a right-side play icon and
 * its own spacing, while other actions keep the base button.
 */
using Sydenor.UI.Workout.Dialogs;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using System;
using UnityEngine;

namespace Sydenor.UI.Workout.Training.Dialogs
{
    public class StartTrainingDialog : BaseDialog
    {
        private const string PlayIconPath = "Images/Workouts/Icons/icon-play";

        private DialogAction startAction;

        public Action StartAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            SetTitle(I18n.Workout.Get("startWorkoutReady").ToUpper());
            SetMessage(I18n.Workout.Get("startWorkoutDescription"));

            // The delegate reads StartAction only on click, so the owner can assign it after
            // Initialize has run; a null StartAction makes the click do nothing.
            startAction = new DialogAction(I18n.Workout.Get("startWorkout"), DialogActionStyle.Default, delegate { StartAction?.Invoke(); });
            AddAction(startAction);
        }

        protected override UIButton CreateButton(DialogAction action)
        {
            // The action is matched by reference against the stored field, so only this exact
            // button gets the icon, insets and preferred width.
            if (action == startAction)
            {
                var button = base.CreateButton(action);
                button.Icon = Resources.Load<Sprite>(PlayIconPath);
                button.IconPosition = IconPosition.Right;
                button.Image.Size = new Vector2(24, 24);
                button.Image.Color = Colors.Workouts.Black;
                button.Space = 8;
                button.LeftInset = 16;
                button.RightInset = 8;
                button.SetPreferredWidth();
                return button;
            }

            return base.CreateButton(action);
        }
    }
}
