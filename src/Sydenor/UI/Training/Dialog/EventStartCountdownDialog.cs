/*
 * Buttonless dialog that counts down to an online race or a group ride, with a title line above a
 * large countdown text. The countdown text is pushed in from outside through SetCountdownValue.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class EventStartCountdownDialog : BaseDialog
    {
        private UILabel titleLabel;

        private UILabel countdownLabel;

        protected override UIButton CreateMainButton(Transform parent)
        {
            return null;
        }

        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = LabelFactory.Create(transform, I18n.Training.Get("onlineRaceCountdownDialogTitle"), 16, FontTypeFace.Proportional);
            titleLabel.name = "titleLabel";
            titleLabel.Size = new Vector2(Width, 31);

            // Placeholder until SetCountdownValue replaces it with whatever string the caller has
            // formatted.
            countdownLabel = LabelFactory.Create(transform, "00:00:00", 36, Fonts.DriveMonoExtraBold);
            countdownLabel.name = "countdownLabel";
            countdownLabel.Size = new Vector2(Width, 64);
        }

        /// <summary>
        /// Swaps the default online-race title for the group-ride one; no call switches it back.
        /// </summary>
        public void SetGroupRide()
        {
            titleLabel.Text = I18n.Training.Get("groupRideCountDownDialogTitle");
        }

        public void SetCountdownValue(string value)
        {
            countdownLabel.Text = value;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Both labels span the dialog width set in Initialize and are centred horizontally.
            // The title is anchored to the top edge and the countdown to the bottom edge.
            titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
            countdownLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);
        }
    }
}
