/*
 * The mobile device-scan screen. It keeps no navigation graph. It creates the mobile
 * selected-device view and a hidden hardware-info dialog, and wires the view's info action to open
 * that dialog.
 */
namespace Sydenor.UI.Device.PlatformSpecific
{
    public class ScanDevicesScreenMobile : ScanDevicesScreenBase
    {
        private HWInfoDialog infoDialog;
        private HWInfoView infoView;
        
        /// <summary>
        /// Forwards the assigned view into the dialog, which reparents it. This needs
        /// CreateSelectedDeviceView to have run first, because the dialog is created there.
        /// </summary>
        public HWInfoView InfoView
        {
            get => infoView;
            set
            {
                infoView = value;
                infoDialog.InfoView = infoView;
            }
        }

        public override void UpdateNavigation() {}

        public override SelectedDeviceViewBase CreateSelectedDeviceView()
        {
            SelectedDeviceViewMobile view = Create<SelectedDeviceViewMobile>(transform);
            view.ShowInfoAction = ShowInfoDialog;
            // The dialog is created right after the view and starts hidden; before this call
            // infoDialog is null.
            infoDialog = Create<HWInfoDialog>(transform);
            infoDialog.Hidden = true;
            return view;
        }

        public void ShowInfoDialog(HWInfoView infoView)
        {
            // Activates the dialog, which shows whatever view was last assigned through InfoView.
            infoDialog.Active = true;
        }
    }
}
