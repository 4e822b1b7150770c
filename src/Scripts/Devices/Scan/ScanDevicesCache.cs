/*
 * Keeps one cache entry per address string and merges scan results into it. ANT channel info is
 * keyed by the string form of its channel id, BLE advertisements by peripheral address, and
 * connected device info by its address. The Update methods and UpdateRssi create an entry the
 * first time an address is seen. GetInfo and Get only read, and they return null for an unknown
 * address.
 */
using PeldaRia.Utils;
using System.Collections.Generic;
using Sydenor.Backend.Device.Ant.Scan;
using Sydenor.Backend.Device.Ble.Scan;

namespace Sydenor.Backend.Device.Scan
{
    public class ScanDevicesCache
    {
        private readonly Dictionary<string, ScanDeviceCacheItem> items = new Dictionary<string, ScanDeviceCacheItem>();
       
        public DeviceInfo GetInfo(string address)
        {
            // Null both for an unknown address and for an entry that has no Info yet.
            return items.GetValueOrDefault(address, null)?.Info;
        }

        public AntChannelInfo Update(AntChannelInfo advInfo)
        {
            return GetOrAdd(advInfo.ChannelId.ToString()).Update(advInfo);
        }

        public BleAdvertisementInfo Update(BleAdvertisementInfo advInfo)
        {
            return GetOrAdd(advInfo.Peripheral.Address).Update(advInfo);
        }

        public DeviceInfo Update(DeviceInfo connectedInfo)
        {
            return GetOrAdd(connectedInfo.Address).Update(connectedInfo);
        }

        public void UpdateRssi(string address, int rssi)
        {
            GetOrAdd(address).UpdateRssi(rssi, null);
        }

        public ScanDeviceCacheItem Get(string address)
        {
            return items.GetValueOrDefault(address, null);
        }

        private ScanDeviceCacheItem GetOrAdd(string address)
        {
            // A null address makes the Dictionary throw ArgumentNullException; otherwise the entry
            // is created on first use and reused after that.
            return items.TryGetValue(address, out var item) ? item : Add(address);
        }

        private ScanDeviceCacheItem Add(string address)
        {
            var item = new ScanDeviceCacheItem(address);
            items.Add(address, item);
            return item;
        }
    }

}
