/*
 * Calibration screen with a title bar, a close button and a single centered status label. Its
 * CalibrationScreenController is added in Awake and writes status text through SetStatus.
 */
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class CalibrationScreen : BaseScreen
    {
        private const int TitleHeight = 99;

        public CalibrationScreenController Controller { get; private set; }

        private DevicesTitleView titleView;
        private UILabel calibrationStatusLabel;

        protected override void Awake()
        {
            base.Awake();

            // Added in Awake so that Controller is available as soon as the screen exists.
            Controller = AddComponent<CalibrationScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            titleView = UIRect.Create<DevicesTitleView>(transform, "titleView");
            titleView.SetTitle(I18n.Settings.Get("devicesCalibrationScreenTitle"));
            titleView.CloseButtonAction = Close;
            titleView.Height = TitleHeight;

            calibrationStatusLabel = LabelFactory.Create(transform, 19, FontTypeFace.Proportional);
            calibrationStatusLabel.name = nameof(calibrationStatusLabel);
            calibrationStatusLabel.Width = 500;
            calibrationStatusLabel.Height = 200;
            calibrationStatusLabel.Color = Colors.Black;
            calibrationStatusLabel.Alignment = TextAnchor.MiddleCenter;
            // The title text serves as the initial status until the controller's first Update
            // replaces it.
            calibrationStatusLabel.Text = I18n.Settings.Get("devicesCalibrationScreenTitle");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleView.Width = Width;

            // Re-centered on each layout pass, so the fixed 500x200 label stays in the middle of
            // the screen.
            calibrationStatusLabel.CenterX = Width * 0.5f;
            calibrationStatusLabel.CenterY = Height * 0.5f;
        }

        public void SetStatus(string statusText)
        {
            calibrationStatusLabel.Text = statusText;
        }
    }
}
