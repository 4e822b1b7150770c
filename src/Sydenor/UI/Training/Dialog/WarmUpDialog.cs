/*
 * Variant of TrainingDialog for the warm-up phase. Its main action is a small green start button,
 * and it supplies no footer text.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class WarmUpDialog : TrainingDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.Training.Get("startButton"), null, ButtonSize.Small);
        }

        protected override string GetDialogFooterText()
        {
            // Returning null still leaves TrainingDialog to create the footer label, just with a
            // null text.
            return null;
        }

        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("warmUpDialogTitle");
        }
    }
}
