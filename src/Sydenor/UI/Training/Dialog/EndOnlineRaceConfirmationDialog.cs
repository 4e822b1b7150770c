/*
 * Single-button warning shown when leaving an online race, with a green button to exit anyway.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class EndOnlineRaceConfirmationDialog : TwoButtonDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.Training.Get("exitAnywayButton"));
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            // No alternative button is built; the green exit button is the only one this class
            // creates.
            return null;
        }

        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("doNotExitRaceTitle");
        }
    }
}
