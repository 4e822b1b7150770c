/*
 * Caches what scans have learned about one device address: the merged advertisement data, the
 * latest signal strength and the DeviceInfo derived from them, each stamped with the time it
 * changed. Advertisement updates rebuild Info only until Update is called with a DeviceInfo from a
 * connected device. After that Info keeps the connected value, and advertisements refresh only the
 * advertisement data and signal strength.
 */
using System;
using Sydenor.Backend.Device.Extensions;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Scan
{
    public class ScanDeviceCacheItem
    {
        public DeviceInfo Info { get; private set; }

        public string Address { get; }
        public SignalStrength SignalStrength { get; private set; }
        public TimeSpan LastAdvUpdate { get; private set; }
        public TimeSpan LastDeviceInfoUpdate { get; private set; }

        public ScanDeviceCacheItem(string address)
        {
            Address = address ?? throw new ArgumentNullException(nameof(address), "Input address info can not be null");
        }

        public TInfo Update<TInfo>(TInfo newAdvInfo, TimeSpan? timeStamp = null) where TInfo : IAdvertisementInfo
        {
            // One timestamp is shared by the advertisement update, the RSSI sample and, when
            // applied, the device info update.
            LastAdvUpdate = timeStamp ?? Clock.Now;

            // The first advertisement is stored as is; later ones are merged into it, and the
            // merged result is cast back to the caller's type.
            advInfo = advInfo == null ? newAdvInfo : advInfo.Merge(newAdvInfo);
            UpdateRssi(newAdvInfo.Rssi, LastAdvUpdate);

            if (fromConnectedDevice)
            {
                return (TInfo) advInfo;
            }

            LastDeviceInfoUpdate = LastAdvUpdate;
            Info = DeviceInfo.Merge(Info, advInfo.CreateDeviceInfo());

            return (TInfo) advInfo;
        }

        public DeviceInfo Update(DeviceInfo connectedInfo, TimeSpan? timeStamp = null)
        {
            fromConnectedDevice = true;
            LastDeviceInfoUpdate = timeStamp ?? Clock.Now;
            return Info = connectedInfo;
        }

        public void UpdateRssi(int rssi, TimeSpan? timeStamp = null)
        {
            SignalStrength = new SignalStrength(rssi, timeStamp ?? Clock.Now);
        }

        private IAdvertisementInfo advInfo;
        /// <summary>
        /// Set by the DeviceInfo overload of Update and never cleared in this class.
        /// </summary>
        private bool fromConnectedDevice;
    }
}
