/*
 * Base for in-training dialogs, which show a title, a footer line, an elapsed-time readout, live
 * power and heart-rate readouts and one main action button. Initialize builds all widgets and asks
 * the subclass for the title, footer text and main button through the abstract methods and
 * CreateMainButton. LayoutChildren then places them. Callers push preformatted strings through
 * SetTrainingTime, SetPower and SetHeartRate, and may set EscapeAction to replace the base escape
 * behaviour.
 */
using System;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public abstract class TrainingDialog : BaseDialog
    {
        /// <summary>
        /// Format for the Resources paths of the power and heart icons; it is filled with one of
        /// the two icon names below.
        /// </summary>
        private const string IconsPathFormat = "Images/Icons/{0}";
        private const string powerIcon = "icon-power";
        private const string heartIcon = "icon-heart";
        /// <summary>
        /// Minimum width given to the main button before SetPreferredWidth is applied.
        /// </summary>
        private const int actionButtonWidth = 68;

        /// <summary>
        /// Set once in Initialize from GetDialogTitle; this class offers no method to retitle it.
        /// </summary>
        private UILabel dialogTitleLabel;

        /// <summary>
        /// Public, so owners can change or restyle the footer after creation; its first text comes
        /// from GetDialogFooterText.
        /// </summary>
        public UILabel FooterInfoTextLabel { get; set; }

        private UILabel trainingTimeLabel;

        private UIImageLabel currentHeartRateImageLabel;

        private UIImageLabel currentPowerImageLabel;

        /// <summary>
        /// When set, Escape runs only this action and the base escape handling is skipped.
        /// </summary>
        public Action EscapeAction { get; set; }

        /// <summary>
        /// GetDialogTitle, GetDialogFooterText and CreateMainButton are all called from here.
        /// Overrides must therefore not rely on any subclass state that is set after
        /// base.Initialize returns.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            dialogTitleLabel = LabelFactory.Create(transform, GetDialogTitle(), 16, FontTypeFace.Proportional);
            dialogTitleLabel.Color = Colors.White;
            dialogTitleLabel.name = "dialogTitleLabel";

            FooterInfoTextLabel = LabelFactory.Create(transform, GetDialogFooterText(), 12, FontTypeFace.Proportional);
            FooterInfoTextLabel.Color = Colors.LightGray;
            FooterInfoTextLabel.name = "FooterInfoTextLabel";

            // Placeholder until SetTrainingTime first writes a value.
            trainingTimeLabel = LabelFactory.Create(transform, "00:00:00", 16, FontTypeFace.Monospaced);
            trainingTimeLabel.Alignment = TextAnchor.MiddleCenter;
            trainingTimeLabel.Color = Colors.White;
            trainingTimeLabel.name = "trainingTimeLabel";

            currentPowerImageLabel = ImageLabelFactory.Create(transform, 25, FontTypeFace.Monospaced);
            currentPowerImageLabel.Size = new Vector2(80, 44);
            currentPowerImageLabel.Label.Color = Colors.White;
            currentPowerImageLabel.Label.Size = new Vector2(65, 25);
            currentPowerImageLabel.Label.Alignment = TextAnchor.MiddleLeft;
            currentPowerImageLabel.Space = 5;
            currentPowerImageLabel.Image.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, powerIcon));
            currentPowerImageLabel.Image.Color = Colors.LightGray;
            currentPowerImageLabel.Image.Size = new Vector2(12, 12);
            // Both readouts show N/A until the matching setter is called.
            currentPowerImageLabel.Text = "N/A";
            currentPowerImageLabel.name = "currentPowerImageLabel";

            currentHeartRateImageLabel = ImageLabelFactory.Create(transform, 25, FontTypeFace.Monospaced);
            currentHeartRateImageLabel.Size = new Vector2(80, 44);
            currentHeartRateImageLabel.Label.Color = Colors.White;
            currentHeartRateImageLabel.Label.Size = new Vector2(65, 25);
            currentHeartRateImageLabel.Label.Alignment = TextAnchor.MiddleLeft;
            currentHeartRateImageLabel.Space = 5;
            currentHeartRateImageLabel.Image.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, heartIcon));
            currentHeartRateImageLabel.Image.Color = Colors.LightGray;
            currentHeartRateImageLabel.Text = "N/A";
            currentHeartRateImageLabel.Image.Size = new Vector2(12, 12);
            currentHeartRateImageLabel.name = "currentHeartRateImageLabel";

            // MainButton is used on the next lines, so CreateMainButton must return a button here.
            // CoolDownDialog and WarmUpDialog both return a small green one.
            MainButton = CreateMainButton(transform);
            MainButton.MinWidth = actionButtonWidth;
            MainButton.LeftInset = 5;
            MainButton.RightInset = 5;
            MainButton.SetPreferredWidth();
            MainButton.name = "MainButton";

            // The lambda reads MainButtonClickAction only when the click happens. The action can
            // therefore be assigned or replaced after Initialize, and a null action makes the
            // click do nothing.
            MainButton.OnClick.AddListener(() =>
            {
                MainButtonClickAction?.Invoke();
            });
        }

        /// <summary>
        /// These setters take text already formatted by the caller; no units or rounding are added
        /// here.
        /// </summary>
        public void SetHeartRate(string text)
        {
            currentHeartRateImageLabel.Text = text;
        }

        public void SetPower(string text)
        {
            currentPowerImageLabel.Text = text;
        }

        public void SetTrainingTime(string text)
        {
            trainingTimeLabel.Text = text;
        }

        protected abstract string GetDialogTitle();

        protected abstract string GetDialogFooterText();

        /// <summary>
        /// The footer is resized on every layout pass so it follows the current Width. The title
        /// sits 10 pixels below the top, and the time label fills an 82×27 box at the top-left
        /// corner. The main button sits at the top-right, 8 pixels down and 6 in.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            dialogTitleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 10, 0, 0);
            FooterInfoTextLabel.Size = new Vector2(Width, 16);
            FooterInfoTextLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);
            trainingTimeLabel.Size = new Vector2(82, 27);
            trainingTimeLabel.Layout(0, 0, 0, 0, 0, 0, 0, 0);
            currentPowerImageLabel.Layout(0.5f, 0.5f, 0, 0.5f, 60, 20, 0, 0);
            currentHeartRateImageLabel.Layout(0.5f, 0.5f, 1, 0.5f, 0, 20, 30, 0);
            MainButton.Layout(1, 0, 1, 0, 0, 8, 6, 0);
        }

        public override void OnEscape()
        {
            if (EscapeAction != null)
            {
                EscapeAction.Invoke();
            }
            else
            {
                base.OnEscape();
            }
        }
    }
}
