/*
 * Builds power_source_set_event from a device's name, connection interface and manufacturer, each
 * set through a chaining setter.
 */
using Sydenor.Backend.Device;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Analytics.GoogleAnalytic
{
    public class GaPowerSourceSetEventBuilder : GaEventBuilder
    {
        private const string ConnectDeviceEventName = "power_source_set_event";
        private const string DeviceNameParamName = "device_name";
        private const string DeviceConnectionInterfaceParamName = "device_connection_interface";
        private const string DeviceManufacturerParamName = "device_manufacturer";

        public GaPowerSourceSetEventBuilder() : base(ConnectDeviceEventName) { }
        
        public GaPowerSourceSetEventBuilder SetDeviceName(string name) {
            return (GaPowerSourceSetEventBuilder)SetEventParam(DeviceNameParamName, name);
        }
        
        /// <summary>
        /// The interface enum is sent as its lower-cased name. The name and manufacturer strings
        /// are stored unchanged, null included, because the dictionary accepts null values.
        /// </summary>
        public GaPowerSourceSetEventBuilder SetConnectionInterfaceName(ConnectionInterface connection) {
            return (GaPowerSourceSetEventBuilder)SetEventParam(DeviceConnectionInterfaceParamName, connection.ToString().ToLower());
        }
        
        public GaPowerSourceSetEventBuilder SetManufacturer(string name) {
            return (GaPowerSourceSetEventBuilder)SetEventParam(DeviceManufacturerParamName, name);
        }
    }
}
