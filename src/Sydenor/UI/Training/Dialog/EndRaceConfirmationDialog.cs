/*
 * Confirmation asked before ending a race, with a green continue button as the main action and an
 * orange end-race button on the right.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class EndRaceConfirmationDialog : TwoButtonDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.Training.Get("continueButton"));
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, I18n.Training.Get("endRaceButton"));
        }

        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("endRaceConfirmationDialogTitle");
        }

        /// <summary>
        /// Rewrites the end button and the title for a time trial. It overwrites the texts set at
        /// creation, so call it after the dialog is built, when RightButton exists.
        /// </summary>
        public void SetTimeTrialMode()
        {
            RightButton.Text = I18n.Training.Get("endTimeTrialButton");
            dialogTitleLabel.Text = I18n.Training.Get("endTimeTrialConfirmationDialogTitle");
        }

        /// <summary>
        /// Same as SetTimeTrialMode but with group-ride wording; whichever of the two runs last
        /// decides the texts.
        /// </summary>
        public void SetGroupRideMode()
        {
            RightButton.Text = I18n.Training.Get("endGroupRideButton");
            dialogTitleLabel.Text = I18n.Training.Get("endGroupRideConfirmationDialogTitle");
        }
    }
}
