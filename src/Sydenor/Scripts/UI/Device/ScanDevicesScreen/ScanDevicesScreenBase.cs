/*
 * Base for the device scanning overlay: a title bar above two side-by-side panels, with the
 * scanned-device list on the left and the selected device on the right, plus a connecting
 * indicator and a dialog layer. CreateScreen picks a platform subclass and passes the source type
 * to its ScanDevicesScreenController. That controller is added in Awake and wired in Initialize to
 * both panels' controllers and to the selected view's buttons. Subclasses supply the
 * selected-device view and respond to dialog count changes through UpdateNavigation.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Device.PlatformSpecific;
using Sydenor.UI.Dialog;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Device
{
    public abstract class ScanDevicesScreenBase : OverlayScreen
    {
        /// <summary>
        /// Pixels kept free below both panels when their height is computed.
        /// </summary>
        private const int BottomInset = 45;

        protected UIWaitingIndicatorView connectingIndicator;
        public ScanDevicesScreenController Controller { get; private set; }
        protected DevicesTitleView TitleView;
        protected SelectedDeviceViewBase SelectedDeviceView;
        protected ScanListView ScannedDevicesListView;
        protected DialogsView dialogsView;

        public static ScanDevicesScreenBase CreateScreen(DeviceSourceType type)
        {
            // The generic call chooses among the platform subclasses. The source type is set on
            // the controller before the screen is returned for pushing.
            var page = CreateScreen<ScanDevicesScreenBase, ScanDevicesScreenDesktop, ScanDevicesScreenMobile, ScanDevicesScreenDesktop>();
            page.Controller.SetSourceType(type);
            return page;
        }

        protected override void Awake()
        {
            base.Awake();
            // Initialize reads Controller throughout, so it relies on this component being added
            // here.
            Controller = this.AddComponent<ScanDevicesScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            CloseOnEscape = true;

            {
                TitleView = Create<DevicesTitleView>(transform, nameof(TitleView));
                TitleView.SetTitle(I18n.Settings.Get("devicesScanScreenTitle"));
                TitleView.CloseButtonAction = Close;
                TitleView.ShowInfoButton(true, () =>
                {
                    UIUtils.NavigateUrlOrShowDialog("https://help.example/kb-devices", GetComponentInChildren<DialogsView>());
                });
            }

            {
                ScannedDevicesListView = Create<ScanListView>(transform, nameof(ScannedDevicesListView));
                ScannedDevicesListView.SetCornerRadius(16);
                ScannedDevicesListView.MaskChildren = true;
                ScannedDevicesListView.BackgroundColor = Colors.White;
                // The screen controller talks to the list through the list's own controller.
                Controller.ScanListViewController = ScannedDevicesListView.Controller;
            }

            {
                SelectedDeviceView = CreateSelectedDeviceView();
                SelectedDeviceView.name = nameof(SelectedDeviceView);
                // Disconnect and the calibration, trainer and debug actions all go to the screen
                // controller, which holds the navigation.
                SelectedDeviceView.DisconnectButtonAction = Controller.TryDisconnectDevice;
                Controller.SelectedDeviceViewController = SelectedDeviceView.Controller;
                SelectedDeviceView.Controller.ShowCalibrationScreenAction = Controller.NavigateToCalibrationScreen;
                SelectedDeviceView.Controller.ShowTrainerSelectionScreenAction = Controller.NavigateToTrainerSelectionScreen;
                SelectedDeviceView.Controller.ShowDebugScreenAction = Controller.NavigateToDebugScreen;
            }

            {
                connectingIndicator = Create<UIWaitingIndicatorView>(transform);
                connectingIndicator.SetTarget(this);
            }

            {
                dialogsView = Create<DialogsView>(transform);
                // Whenever the number of open dialogs changes, the subclass can update its
                // navigation.
                dialogsView.NumberOfDialogsChanged = UpdateNavigation;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            TitleView.Width = Width;

            // Both panels are 447 wide. With Height 700 and a title 60 high, each is 700 - 60 - 45
            // = 595 high.
            var size = new Vector2(447, Height - TitleView.Height - BottomInset);
            ScannedDevicesListView.Size = size;
            SelectedDeviceView.Size = size;

            // The panels sit 20 apart around the center line. With Width 1000 the list spans 53 to
            // 490 and the selected view 510 to 957.
            ScannedDevicesListView.Right = Width / 2 - 10;
            ScannedDevicesListView.Top = TitleView.Height;

            SelectedDeviceView.Left = Width / 2 + 10;
            SelectedDeviceView.Top = TitleView.Height;

            {
                dialogsView.Size = Size;
                // The dialog layer covers the whole screen, and the arguments center it.
                dialogsView.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }
        }

        public abstract SelectedDeviceViewBase CreateSelectedDeviceView();

        public abstract void UpdateNavigation();

        public virtual void ShowConnectingProgress(bool connecting)
        {
            if (connecting)
            {
                // Cancelling the indicator calls the controller's CancelConnectingToDevice.
                connectingIndicator.Show(Controller.CancelConnectingToDevice);
                connectingIndicator.SetLabel(I18n.Settings.Get("devicesConnecting"));
                // Selecting the cancel button gives it input focus while the connection is in
                // progress.
                connectingIndicator.cancelButton.ButtonComponent.Select();
            }
            else
            {
                connectingIndicator.Hide();
            }
        }
    }
}
