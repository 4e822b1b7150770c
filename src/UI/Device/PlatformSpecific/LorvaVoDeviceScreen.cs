/*
 * Overlay screen showing one selected-device panel under a title bar, closable by button or
 * Escape. Awake attaches the screen controller. Initialize builds the child views and routes the
 * panel's debug action to that controller. LayoutChildren sizes and places them.
 */
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device.PlatformSpecific;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class LorvaVoDeviceScreen : OverlayScreen
    {
        private const int BottomInset = 45;

        private LorvaVoDeviceScreenController Controller { get; set; }

        protected DevicesTitleView TitleView;
        protected SelectedDeviceViewBase SelectedDeviceView;

        protected override void Awake()
        {
            base.Awake();
            Controller = this.AddComponent<LorvaVoDeviceScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            CloseOnEscape = true;

            TitleView = UIRect.Create<DevicesTitleView>(transform, "TitleView");
            TitleView.SetTitle("LorvaVo Ride");
            TitleView.CloseButtonAction = Close;
            TitleView.ShowInfoButton(false, null);

            SelectedDeviceView = UIRect.Create<SelectedDeviceViewDesktop>(transform);
            SelectedDeviceView.name = "SelectedDeviceView";
            SelectedDeviceView.DisconnectButton.Active = false;
            // This has to run here, before the panel controller's Start stores its view; after
            // that SetSourceType throws. Cycling picks the controllable source, and any other
            // profile picks running speed.
            SelectedDeviceView.Controller.SetSourceType(Controller.SelectedSportProfile == SportProfile.Cycling
                ? DeviceSourceType.CyclingControllable
                : DeviceSourceType.RunningSpeed);
            SelectedDeviceView.Controller.ShowDebugScreenAction = Controller.NavigateToDebugScreen;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            TitleView.Width = Width;

            // Fixed 550 width, with a height that fills the space below the title minus the 45
            // inset; for example, Height 800 and a title 100 high give 655.
            SelectedDeviceView.Size = new Vector2(550f, Height - TitleView.Height - BottomInset);
            SelectedDeviceView.CenterX = Width * 0.5f;
            SelectedDeviceView.Top = TitleView.Height;
        }
    }
}
