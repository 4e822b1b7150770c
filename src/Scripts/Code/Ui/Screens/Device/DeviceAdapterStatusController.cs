/*
 * Shows an error flash message at the bottom while the ANT or BLE device adapter is not on, and
 * hides it once both are on. Awake picks the first ANT adapter and the first BLE adapter from the
 * main adapter. Update polls their states every half second and chooses one of three texts. The
 * message is created lazily and discarded on every hide, so the next failure creates a new one,
 * and disabling or destroying the component also hides it.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.UI.FlashMessage;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class DeviceAdapterStatusController : MonoBehaviour
    {
        private UIFlashMessage statusMessage;
        
        private AntDeviceAdapter antDeviceAdapter;
        private BleDeviceAdapter bleDeviceAdapter;

        private IUserManager userManager;

        /// <summary>
        /// Holds the Clock time of the last check, and Update skips frames until 0.5 s have passed
        /// since it.
        /// </summary>
        private TimeSpan updateTimestamp;
        
        private UIFlashMessage StatusMessage
        {
            get
            {
                if (statusMessage == null)
                {
                    // The message starts without text, and its close button is hidden, so it goes
                    // away only through HideMessage.
                    statusMessage = FlashMessageFactory.CreateError(null, FlashMessageLocation.Bottom, 0.0f);
                    statusMessage.HideButton.Hidden = true;
                }

                return statusMessage;
            }
        }
        
        void Awake()
        {
            userManager = IoC.Get<IUserManager>();
            MainDeviceAdapter mainAdapter = IoC.Get<MainDeviceAdapter>();
            // Either adapter stays null when none of that kind is found, and Update then treats it
            // as off.
            antDeviceAdapter =
                mainAdapter.GetAdapters(ConnectionInterface.ANT)?
                    .FirstOrDefault(adapter => adapter is AntDeviceAdapter) as AntDeviceAdapter;
            bleDeviceAdapter =
                mainAdapter.GetAdapters(ConnectionInterface.BLE)?
                    .FirstOrDefault(adapter => adapter is BleDeviceAdapter) as BleDeviceAdapter;
        }

        void Update()
        {
            if (Clock.SecondsSince(updateTimestamp) < 0.5f)
            {
                return;
            }

            updateTimestamp = Clock.Now;

            // A missing or non-On ANT adapter counts as a failure only once the user has used ANT,
            // so users who never used ANT get no ANT warning.
            bool antOff = antDeviceAdapter?.State != DeviceAdapterState.On && userManager.GetSettings().AntEverUsed;
            // BLE has no such condition: a missing adapter or any state other than On counts as
            // off.
            bool bleOff = bleDeviceAdapter?.State != DeviceAdapterState.On;
            if (antOff && bleOff)
            {
                ShowBothFailure();
            }
            else if (antOff)
            {
                ShowAntFailure();
            }
            else if (bleOff)
            {
                ShowBleFailure();
            }
            else
            {
                HideMessage();
            }
        }

        private void OnDisable()
        {
            HideMessage();
        }

        private void OnDestroy()
        {
            HideMessage();
        }

        private void ShowBothFailure()
        {
            StatusMessage.Text = I18n.Settings.Get("adapterAntBleTurnedOffError");
            StatusMessage.Show();
        }

        private void ShowBleFailure()
        {
            StatusMessage.Text = I18n.Settings.Get("adapterBleTurnedOffError");
            StatusMessage.Show();
        }

        private void ShowAntFailure()
        {
            StatusMessage.Text = I18n.Settings.Get("adapterAntTurnedOffError");
            StatusMessage.Show();
        }

        private void HideMessage()
        {
            if (statusMessage != null)
            {
                statusMessage.Hide();
                // Clearing the reference makes the next StatusMessage access create a fresh
                // message.
                statusMessage = null;
            }
        }
    }
}
