/*
 * Polls the main device adapter every frame and keeps an error flash message at the bottom while
 * at least one ANT adapter has a device and the ANT interface state is Off or Unavailable;
 * otherwise it hides the message. The message is created lazily on first show and discarded on
 * hide, so each new error shows a fresh one. The component removes itself in Awake when ANT+ is
 * not supported.
 */
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ant;
using PeldaRia.UI.FlashMessage;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Shows a flash message when ANT is switched off or unavailable
    /// while an ANT device is connected.
    /// </summary>
    public class AntDeviceConnectionStatusController : MonoBehaviour
    {
        private UIFlashMessage statusMessage;
        private MainDeviceAdapter deviceAdapter;

        private UIFlashMessage StatusMessage
        {
            get
            {
                if (statusMessage == null)
                {
                    statusMessage = FlashMessageFactory.CreateError(null, FlashMessageLocation.Bottom, 0);
                    // With the hide button hidden the user cannot dismiss the message; only
                    // HideErrorMessage removes it.
                    statusMessage.HideButton.Hidden = true;
                    statusMessage.Text = I18n.Settings.Get("antOffError");
                }

                return statusMessage;
            }
        }

        private void Awake()
        {
            if (!AntDeviceAdapterFactory.AntPlusSupported)
            {
                Destroy(this);
                return;
            }
            
            deviceAdapter = IoC.Get<MainDeviceAdapter>();
        }

        private void Update()
        {
            var antAdapters = deviceAdapter.GetAdapters(ConnectionInterface.ANT);
            var state = deviceAdapter.GetState(ConnectionInterface.ANT);
            var connectedAntAdapter = antAdapters.Any(a => a.GetDevices().Any());
            if (connectedAntAdapter)
            {
                if (state == DeviceAdapterState.Off || state == DeviceAdapterState.Unavailable)
                {
                    ShowErrorMessage();
                    return;
                }
            }

            HideErrorMessage();
        }

        private void HideErrorMessage()
        {
            if (statusMessage != null)
            {
                statusMessage.Hide();
                // Clearing the field makes the next show build a new message rather than reuse the
                // hidden one.
                statusMessage = null;
            }
        }

        private void ShowErrorMessage()
        {
            StatusMessage.Show();
        }

        private void OnDisable()
        {
            HideErrorMessage();
        }

        private void OnDestroy()
        {
            HideErrorMessage();
        }
    }
}
