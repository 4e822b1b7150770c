/*
 * Builds the low_memory event with memory figures plus device and session details, using one
 * chaining setter per parameter. Memory sizes are stored as long, session count as int and session
 * time as float, so they stay numeric in the JSON. The device strings are stored unchanged. The
 * parameter names mix plain words with hyphenated keys and are sent exactly as written.
 */
namespace Sydenor.Backend.Analytics.GoogleAnalytic
{
    public class GaLowMemoryEventBuilder : GaEventBuilder
    {
        private const string LowMemoryEventName = "low_memory";

        private const string LowMemoryAllocated = "allocated";
        private const string LowMemoryMono = "mono";
        private const string LowMemoryReserved = "reserved";
        private const string LowMemoryDeviceModel = "device-model";
        private const string LowMemoryDeviceName = "device-name";
        private const string LowMemoryDeviceUniqueID = "device-unique-id";
        private const string LowMemorySessionCount = "device-session-count";
        private const string LowMemorySessionTime = "device-session-time";

        public GaLowMemoryEventBuilder() : base(LowMemoryEventName) { }

        public GaLowMemoryEventBuilder SetDeviceModel(string device) {
            return (GaLowMemoryEventBuilder)SetEventParam(LowMemoryDeviceModel, device);
        }

        public GaLowMemoryEventBuilder SetDeviceUniqueID(string id) {
            return (GaLowMemoryEventBuilder)SetEventParam(LowMemoryDeviceUniqueID, id);
        }

        public GaLowMemoryEventBuilder SetSessionCount(int count) {
            return (GaLowMemoryEventBuilder)SetEventParam(LowMemorySessionCount, count);
        }
        
        /// <summary>
        /// The float is stored as given; no unit conversion happens here.
        /// </summary>
        public GaLowMemoryEventBuilder SetSessionTime(float time) {
            return (GaLowMemoryEventBuilder)SetEventParam(LowMemorySessionTime, time);
        }

        public GaLowMemoryEventBuilder SetDeviceName(string device) {
            return (GaLowMemoryEventBuilder)SetEventParam(LowMemoryDeviceName, device);
        }

        /// <summary>
        /// Reserved, allocated and mono figures are all stored as the caller passes them, with no
        /// conversion or validation.
        /// </summary>
        public GaLowMemoryEventBuilder SetReserved(long reserved) {
            return (GaLowMemoryEventBuilder)SetEventParam(LowMemoryReserved, reserved);
        }

        public GaLowMemoryEventBuilder SetAllocated(long allocated) {
            return (GaLowMemoryEventBuilder)SetEventParam(LowMemoryAllocated, allocated);
        }

        public GaLowMemoryEventBuilder SetMono(long mono) {
            return (GaLowMemoryEventBuilder)SetEventParam(LowMemoryMono, mono);
        }
    }
}
