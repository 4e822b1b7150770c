/*
 * A countdown dialog with no main button: a localised title above a large countdown whose text the
 * caller pushes in through SetCountdownValue, starting as "00:00:00".
 */
namespace Sydenor.UI.Training.Dialog
{
    using Sydenor.UI.Factories;
    using PeldaRia.UI;
    using UnityEngine;

    public class OnlineRaceStartCountdownDialog : BaseDialog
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
            this.titleLabel = LabelFactory.Create(transform, I18n.Training.Get("onlineRaceCountdownDialogTitle"), fontSize: 16, fontTypeFace: FontTypeFace.Proportional);
            this.titleLabel.name = "titleLabel";
            // Both labels take the dialog's width at Initialize time, and LayoutChildren only
            // repositions them without resizing.
            this.titleLabel.Size = new Vector2(this.Width, 31);
            this.countdownLabel = LabelFactory.Create(transform, "00:00:00", fontSize: 36, font: Fonts.DriveMonoExtraBold);
            this.countdownLabel.name = "countdownLabel";
            this.countdownLabel.Size = new Vector2(this.Width, 64);
        }

        /// <summary>
        /// The text is shown as given, so the caller formats the remaining time.
        /// </summary>
        public void SetCountdownValue(string value)
        {
            this.countdownLabel.Text = value;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            this.titleLabel.Layout(0.5f, 0, 0.5f, 0);
            this.countdownLabel.Layout(0.5f, 1, 0.5f, 1);
        }
    }
}
