/*
 * Pre-start dialog with a green start-training button and a yellow warm-up button. Its title can
 * be switched between training and time-trial wording.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class StartTrainingDialog : TwoButtonDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.Training.Get("startTrainingButton"));
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            var button = ButtonFactory.CreateYellow(parent, I18n.Training.Get("warmUpButton"));
            button.Label.Color = Colors.White;
            return button;
        }

        /// <summary>
        /// Only removes. Passing false destroys the warm-up button, clears RightButton and flags a
        /// relayout. Passing true, or calling again after removal, changes nothing, because a
        /// removed button is never recreated.
        /// </summary>
        public void SetWarmUpEnabled(bool enabled)
        {
            if (RightButton != null && !enabled)
            {
                Object.Destroy(RightButton.gameObject);
                RightButton = null;
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// True shows the time-trial title. False restores the same title that GetDialogTitle
        /// supplied at creation.
        /// </summary>
        public void SetRaceMode(bool race)
        {
            if (race)
            {
                dialogTitleLabel.Text = I18n.Training.Get("startTimeTrialDialogTitle");
            }
            else
            {
                dialogTitleLabel.Text = I18n.Training.Get("startTrainingDialogTitle");
            }
        }

        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("startTrainingDialogTitle");
        }
    }
}
