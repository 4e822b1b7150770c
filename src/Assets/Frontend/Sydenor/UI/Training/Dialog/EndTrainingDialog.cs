/*
 * Supplies a two-button dialog with a localized training title and an orange, plain-styled main
 * button, while leaving the right-hand button absent.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class EndTrainingDialog : TwoButtonDialog
    {

        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, I18n.Training.Get("endRaceButton"),
                size: ButtonSize.Plain,
                style: ButtonStyle.Plain);
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            // Null stands for "no right button" here, so this dialog ends up showing one button.
            return null ;
        }

        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("trainingRaceFinishedDialogTitle");
        }
    }
}
