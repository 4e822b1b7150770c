/*
 * Drives the device scan list for one DeviceSourceType. Scanning starts when the view starts, and
 * discovery and info-change messages fill the view's data source. Devices that don't support the
 * type are held back in a set until ShowAllDevices lifts the filter. Selecting a connected device
 * makes it the source at once. Selecting any other device makes it the pending device and raises
 * OnConnectingDeviceChanged; status messages for that device then finish or fail the attempt and
 * raise the event again with null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Training;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.UI.Device
{
    using data = IList<DeviceInfo>;

    public class ScanListViewController : ViewController,
        IHandle<DeviceDiscoveredMessage>,
        IHandle<DeviceConnectionStatusChangedMessage>,
        IHandle<DeviceInfoChangedMessage>
    {
        private DeviceSetManager deviceSetManager;
        private ScanListView view;
        private DeviceSourceType type;
        
        /// <summary>
        /// Discovered devices left out by the source-type filter, kept so ShowAllDevices can add
        /// them later.
        /// </summary>
        private readonly ISet<DeviceInfo> ignoredDevices = new HashSet<DeviceInfo>();

        private bool applyDeviceFilter = true;

        /// <summary>
        /// Time of the last visible-row refresh; Update uses it to refresh at most once per half
        /// second.
        /// </summary>
        private TimeSpan updateVisibleItemsTimestamp;

        private UIFlashMessage flashMessage;

        /// <summary>
        /// The device whose connection is being awaited; status messages for any other device are
        /// ignored.
        /// </summary>
        private BaseDevice pendingConnectionDevice;

        /// <summary>
        /// Null until Start finds the view. After that it is the list held by the view's data
        /// source, which the cast requires to be a ScannedDevicesDataSource.
        /// </summary>
        private data data => view == null ? null : ((ScannedDevicesDataSource) view.DataSource).Data;

        public event Action<BaseDevice> OnConnectingDeviceChanged;

        protected override void Awake()
        {
            base.Awake();
            deviceSetManager = IoC.Get<DeviceSetManager>();
        }

        protected override void Start()
        {
            base.Start();

            view = GetComponent<ScanListView>();

            // Creates the data source; until this runs, UpdateDiscoveredDevices finds no list and
            // drops incoming messages.
            view.SetSourceType(type);

            deviceSetManager.DeviceAdapter.StartScan();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (flashMessage!= null) flashMessage.Hide();

            // A connection still pending is dropped, and removed devices are released, as on the
            // other paths that end an attempt.
            if (pendingConnectionDevice != null)
            {
                pendingConnectionDevice = null;
                deviceSetManager.ReleaseRemovedDevices();
            }
            
            if (deviceSetManager.DeviceAdapter.State != DeviceAdapterState.Disposed)
            {
                deviceSetManager.DeviceAdapter.StopScan();
            }
        }

        public void ShowAllDevices()
        {
            // Turns the filter off for the rest of this controller's life. Held-back devices are
            // appended one by one, each with a reload, and later discoveries skip the type check.
            applyDeviceFilter = false;

            foreach (var ignoredDevice in ignoredDevices)
            {
                AddDiscoveredDeviceToList(ignoredDevice);
            }

            ignoredDevices.Clear();
        }

        private new void Update()
        {
            // Refreshes visible rows once more than 0.5 s has passed; entries replaced in place by
            // UpdateDiscoveredDevices get no reload of their own.
            if (Clock.SecondsSince(updateVisibleItemsTimestamp) > 0.5)
            {
                view.UpdateVisibleItems();
                updateVisibleItemsTimestamp = Clock.Now;
            }
        }

        public void SetSourceType(DeviceSourceType value)
        {
            // Once Start has stored the view, the type has already been passed to it, so a later
            // change is refused.
            if (view != null) 
                throw new System.InvalidOperationException("DeviceSourceType must be set before view is initialized");
            
            type = value;
        }

        private void AddDiscoveredDeviceToList(DeviceInfo info)
        {
            data.Add(info);
            view.ReloadData();

            // After the reload, the current source's row is selected again. This is skipped while
            // a connection is pending, so the row the user picked stays selected.
            if (pendingConnectionDevice == null)
            {
                SelectSourceTypeDeviceItem();
            }
        }

        public void Handle (DeviceDiscoveredMessage message)
        {
            UpdateDiscoveredDevices(message.DeviceInfo);
        }

        public void Handle (DeviceInfoChangedMessage message)
        {
            UpdateDiscoveredDevices(message.DeviceInfo);
        }

        private void UpdateDiscoveredDevices(DeviceInfo info)
        {
            if (data == null)
            {
                if (!IsDestroyed) 
                    log.Warn("Got message to handle but view not ready yet");

                return;
            }

            // For speed-to-power sources, devices that report power themselves are dropped
            // outright, neither listed nor held back.
            if (type == DeviceSourceType.CyclingSpeedToPower && info.SupportedAttributes.Contains(SydenorAttribute.Power))
            {
                return;
            }

            // IndexOf finds a known device by DeviceInfo equality; a match is replaced in place,
            // without a reload.
            var rowIndex = data.IndexOf(info);
            if (rowIndex >= 0)
            {
                data[rowIndex] = info;
            }
            else
            {
                // Example: with type CyclingPower, a heart-rate-only device fails HasFlag and is
                // held back. If a later info change adds the power flag, it leaves the held set
                // and is listed.
                if (applyDeviceFilter)
                {
                    if (!info.SupportedSourceTypes.HasFlag(type))
                    {
                        ignoredDevices.Add(info);
                        return;
                    }
                    ignoredDevices.Remove(info);
                }

                AddDiscoveredDeviceToList(info);
            }
        }

        private void SelectSourceTypeDeviceItem()
        {
            // The manager's source for this type may be a plain device or a ResistanceController
            // that wraps one; in both cases the row of its DeviceInfo is selected.
            var obj = deviceSetManager.GetDevice(type);
            switch (obj)
            {
                case null:
                    return;
                case BaseDevice device:
                    view.SelectItem(new ListViewPath(0, data.IndexOf(device.DeviceInfo)));
                    break;
                case ResistanceController controller:
                    view.SelectItem(new ListViewPath(0, data.IndexOf(controller.Device.DeviceInfo)));
                    break;
                default:
                    log.Warn($"Unknown device {nameof(obj)} of {obj.GetType()}");
                    break;
            }
        }

        private bool SetConnectedDeviceAsSource(BaseDevice device)
        {
            try
            {
                // Choosing a power source here also clears the speed-to-power source.
                deviceSetManager.SetSource(type, device);

                if (type == DeviceSourceType.CyclingPower)
                {
                    deviceSetManager.SetSource(DeviceSourceType.CyclingSpeedToPower, null);
                }

                return true;
            }
            catch (ArgumentException)
            {
                // An ArgumentException from SetSource means the device was rejected. A warning
                // without a hide button replaces any shown one, the chosen row is deselected and
                // the current source's row is selected again. Other exceptions propagate.
                if (flashMessage != null) flashMessage.Hide();
                flashMessage = FlashMessageFactory.CreateWarning(I18n.Settings.Get("deviceAsSourceFailMessage", type.DisplayName()));
                flashMessage.HideButton.Hidden = true;
                flashMessage.Show();

                view.DeselectItem(new ListViewPath(0, data.IndexOf(device.DeviceInfo)));
                SelectSourceTypeDeviceItem();
                return false;
            }
            finally
            {
                // Runs on success, on rejection and on any other exception.
                deviceSetManager.ReleaseRemovedDevices();
            }
        }
        
        public void ItemSelected(int section, int row)
        {
            view.AllowsMultipleSelection = false;
            view.SelectItem(new ListViewPath(section, row));
            
            // The adapter builds a device from the selected row's DeviceInfo; its connection
            // status decides between setting the source at once and waiting.
            var device = deviceSetManager.DeviceAdapter.CreateDevice(data[row]);
            if (device.ConnectionStatus == DeviceConnectionStatus.Connected)
            {
                SetConnectedDeviceAsSource(device);
            }
            else
            {
                pendingConnectionDevice = device;
                OnConnectingDeviceChanged?.Invoke(pendingConnectionDevice);
            }
        }

        public void Handle(DeviceConnectionStatusChangedMessage message)
        {
            if (data == null) return;
            
            var device = message.Device;
            if (device == null) return;
            // Reference comparison: only the pending device's messages count, so once
            // CancelConnectingToDevice clears the field, late messages for that device are
            // ignored.
            if (device != pendingConnectionDevice) return;

            switch (pendingConnectionDevice.ConnectionStatus)
            {
                case DeviceConnectionStatus.Connected:
                    // If the connected device is rejected as a source while filtering is on, it
                    // moves from the list to the held-back set, so it appears again only after
                    // ShowAllDevices.
                    if (!SetConnectedDeviceAsSource(pendingConnectionDevice) && applyDeviceFilter)
                    {
                        ignoredDevices.Add(device.DeviceInfo);
                        data.Remove(device.DeviceInfo);
                        view.ReloadData();
                    }

                    break;
                
                case DeviceConnectionStatus.Failed:
                case DeviceConnectionStatus.Closed:
                    deviceSetManager.ReleaseRemovedDevices();
                    if (flashMessage != null) flashMessage.Hide();

                    // A BLE device that failed for lack of a free channel gets the channel-limit
                    // warning; every other failure gets the generic connection warning.
                    if (pendingConnectionDevice is BleDevice {OutOfChannelConnectFail: true})
                    {
                        flashMessage = FlashMessageFactory.CreateWarning(I18n.Other.Get("deviceMaxChannelsLimit"));
                    }
                    else
                    {
                        flashMessage = FlashMessageFactory.CreateWarning(I18n.Settings.Get("deviceConnectionFailMessage"));
                    }
                    flashMessage.HideButton.Hidden = true;
                    flashMessage.Show();

                    view.DeselectItem(new ListViewPath(0, data.IndexOf(pendingConnectionDevice.DeviceInfo)));
                    SelectSourceTypeDeviceItem();
                    break;
            }

            // Any status other than Connecting ends the attempt, including a rejected Connected
            // device. Listeners get null before the field is cleared.
            if (message.Device.ConnectionStatus != DeviceConnectionStatus.Connecting)
            {
                OnConnectingDeviceChanged?.Invoke(null);
                pendingConnectionDevice = null;
            }
        }
        
        public void CancelConnectingToDevice()
        {
            if (pendingConnectionDevice != null)
            {
                var info = pendingConnectionDevice.DeviceInfo;
                // Cleared first, so status messages still arriving for this device no longer
                // match.
                pendingConnectionDevice = null;
                view.DeselectItem(new ListViewPath(0, data.IndexOf(info)));
                SelectSourceTypeDeviceItem();
                deviceSetManager.ReleaseRemovedDevices();
                OnConnectingDeviceChanged?.Invoke(null);
            }
        }
    }
}
