/*
 * Builds device_connected_event describing a device connection: its status, source type, name,
 * connection interface and manufacturer. The three enum values are sent as their lower-cased
 * member names, and the name and manufacturer strings go in unchanged. Each setter returns the
 * builder so calls chain before Build, and setting one twice keeps the last value.
 */
using System;
using Sydenor.Backend.Device;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Analytics.GoogleAnalytic
{
    public class GaConnectDeviceEventBuilder : GaEventBuilder
    {
        private const string ConnectDeviceEventName = "device_connected_event";
        private const string ConnectionStatusParamName = "connection_status";
        private const string DeviceSourceTypeParamName = "device_source_type";
        private const string DeviceNameParamName = "device_name";
        private const string DeviceConnectionInterfaceParamName = "device_connection_interface";
        private const string DeviceManufacturerParamName = "device_manufacturer";

        /// <summary>
        /// Every parameter is optional; a setter that is never called leaves its key out of the
        /// event entirely.
        /// </summary>
        public GaConnectDeviceEventBuilder() : base(ConnectDeviceEventName) { }

        public GaConnectDeviceEventBuilder SetConnectionStatus(DeviceConnectionStatus status) {
            return (GaConnectDeviceEventBuilder)SetEventParam(ConnectionStatusParamName, status.ToString().ToLower());
        }

        /// <summary>
        /// The source type is recorded the same way as the status: its enum name, lower-cased.
        /// </summary>
        public GaConnectDeviceEventBuilder SetSourceType(DeviceSourceType type) {
            return (GaConnectDeviceEventBuilder)SetEventParam(DeviceSourceTypeParamName, type.ToString().ToLower());
        }
        
        public GaConnectDeviceEventBuilder SetDeviceName(string name) {
            return (GaConnectDeviceEventBuilder)SetEventParam(DeviceNameParamName, name);
        }
        
        public GaConnectDeviceEventBuilder SetConnectionInterfaceName(ConnectionInterface connection) {
            return (GaConnectDeviceEventBuilder)SetEventParam(DeviceConnectionInterfaceParamName, connection.ToString().ToLower());
        }
        
        public GaConnectDeviceEventBuilder SetManufacturer(string name) {
            return (GaConnectDeviceEventBuilder)SetEventParam(DeviceManufacturerParamName, name);
        }
    }
}
