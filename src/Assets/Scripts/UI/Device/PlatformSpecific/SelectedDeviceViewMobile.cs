/*
 * The mobile selected-device view with tighter margins and an extra info button. The button is
 * shown only when crank-length, calibration or trainer views are visible. While it is shown, the
 * view's InfoView is handed to the enclosing mobile scan screen, which moves it into the info
 * dialog. Otherwise InfoView is moved back under this view. Each Show*Views override reruns
 * UpdateView, so the button and the InfoView placement follow what the base view displays.
 */
using System;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Device.PlatformSpecific
{
    public class SelectedDeviceViewMobile : SelectedDeviceViewBase
    {
        protected override int TopMargin { get; } = 30;
        protected override int BottomMargin { get; } = 30;
        protected override int VerticalSpace { get; } = 15;
        
        /// <summary>
        /// Set by the mobile scan screen; it is called with this view's InfoView when the info
        /// button is tapped.
        /// </summary>
        public Action<HWInfoView> ShowInfoAction;

        private UIButton showInfoButton;

        protected override void Initialize()
        {
            base.Initialize();

            showInfoButton = ButtonFactory.CreateBlack25(transform, I18n.Settings.Get("deviceInfoButton"));
            showInfoButton.name = nameof(showInfoButton);

            showInfoButton.Size = ButtonSize;
            showInfoButton.OnClick.AddListener(() => { ShowInfoAction?.Invoke(InfoView); });

            showInfoButton.Size = ButtonSize;
            // Applies the initial visibility once the button exists.
            UpdateView();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (ShouldShowInfoButton())
            {
                // With the info button shown, it and the disconnect button sit side by side around
                // the centre. For example, with a width of 600 and a SideMargin of 20, info ends
                // at 280 and disconnect starts at 320.
                showInfoButton.Top = DisconnectButton.Top;
                showInfoButton.Right = Width * 0.5f - SideMargin;
                DisconnectButton.Left = Width * 0.5f + SideMargin;
            }
            else
            {
                // With no info button, disconnect is centred alone.
                DisconnectButton.CenterX = Width * 0.5f;
            }
        }

        protected override void ShowClassicTrainerViews(bool show)
        {
            base.ShowClassicTrainerViews(show);
            UpdateView();
        }

        protected override void ShowCrankLengthViews(bool show)
        {
            base.ShowCrankLengthViews(show);
            UpdateView();
        }

        protected override void ShowCalibrationViews(bool show)
        {
            base.ShowCalibrationViews(show);
            UpdateView();
        }

        private void UpdateView()
        {
            // Skips the update until the button has been created, and once the component is
            // destroyed.
            if (showInfoButton == null || IsDestroyed()) return;
            if (ShouldShowInfoButton())
            {
                showInfoButton.Active = true;
                // Needs a ScanDevicesScreenMobile ancestor. The assignment moves InfoView into
                // that screen's dialog.
                GetComponentInParent<ScanDevicesScreenMobile>().InfoView = InfoView;
            }
            else
            {
                showInfoButton.Hidden = true;
                // Moves InfoView back under this view when it is no longer shown through the
                // dialog.
                InfoView.transform.SetParent(this.transform);
            }

            NeedsLayoutChildren = true;
        }

        private bool ShouldShowInfoButton()
        {
            return ShowCrank || ShowCalibration || ShowTrainer;
        }
    }
}
