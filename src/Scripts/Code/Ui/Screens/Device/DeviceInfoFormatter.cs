/*
 * Turns a device's hardware data into display strings. Every text field falls back to "N/A" when
 * the device did not supply it, while the battery getter returns null instead when no battery
 * value exists.
 */
using Sydenor.Backend.Device;
using PeldaRia.Utils.Formatters;
using static Sydenor.Utils.Units;

namespace Sydenor.UI.Device
{
    public class DeviceInfoFormatter
    {
        private readonly BaseDevice device;

        public DeviceInfoFormatter(BaseDevice device)
        {
            // A null device is rejected here, so the getters can read device without their own
            // checks.
            this.device = device ?? throw new System.ArgumentException("Device can not be null");
        }

        public string GetBatteryStatus()
        {
            // The percent is formatted with UnitFormat.Style2, and only when a battery value
            // exists.
            return device.DeviceHwData.Battery.HasValue ? PercentFormatter.Format(device.DeviceHwData.Battery.Value, UnitFormat.Style2) : null;
        }

        public string GetManufacturer()
        {
            return device.DeviceHwData.Manufacturer ?? "N/A";
        }

        public string GetFwRevision()
        {
            return device.DeviceHwData.FwRevision ?? "N/A";
        }

        public string GetSwRevision()
        {
            return device.DeviceHwData.SwRevision ?? "N/A";
        }

        public string GetHwRevision()
        {
            return device.DeviceHwData.HwRevision ?? "N/A";
        }

        public string GetSerial()
        {
            return device.DeviceHwData.Serial ?? "N/A";
        }

        public string GetModel()
        {
            return device.DeviceHwData.Model ?? "N/A";
        }

        public string GetLocation()
        {
            return device.DeviceHwData.Location ?? "N/A";
        }
    }
}
