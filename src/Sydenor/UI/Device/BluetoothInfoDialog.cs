/*
 * Info dialog that gives the InfoDialog base a fixed Bluetooth title and requirement text.
 */
using Sydenor.UI.Dialog;

namespace Sydenor.UI.Device
{
    public class BluetoothInfoDialog : InfoDialog
    {
        protected override string GetDescriptionText()
        {
            return "Your Bluetooth has to be enabled. Bluetooth 4.0 (and newer) or Bluetooth Smart is supported.";
        }

        protected override string GetTitleText()
        {
            return "Bluetooth";
        }
    }
}
