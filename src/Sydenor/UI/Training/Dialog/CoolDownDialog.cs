/*
 * Variant of TrainingDialog for the cool-down phase. Its main action is a small green finish
 * button, and it starts with no footer text.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class CoolDownDialog : TrainingDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.Training.Get("finishButton"), null, ButtonSize.Small);
        }

        protected override string GetDialogFooterText()
        {
            // Returning null still leaves TrainingDialog to create the footer label, just with a
            // null text.
            return null;
        }

        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("cooldownDialogTitle");
        }
    }
}
