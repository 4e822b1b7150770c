/*
 * End-of-session dialog with a green repeat button, worded for the current sport, and an orange
 * end-training button.
 */
using System;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class TrainingFinishedDialog : TwoButtonDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            // The label follows EnvironmentSettings.SportProfile. Any profile other than Cycling
            // or Running throws ArgumentOutOfRangeException, so the dialog cannot be built for it.
            switch (EnvironmentSettings.SportProfile)
            {
                case SportProfile.Cycling:
                    return ButtonFactory.CreateGreen(parent, I18n.Training.Get("rideAgainButton"));
                case SportProfile.Running:
                    return ButtonFactory.CreateGreen(parent, I18n.Training.Get("runAgainButton"));
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            // The orange button ends the training, while the green main button starts another
            // session.
            return ButtonFactory.CreateOrange(parent, I18n.Training.Get("endTrainingButton"));
        }

        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("trainingFinishedDialogTitle");
        }
    }
}
