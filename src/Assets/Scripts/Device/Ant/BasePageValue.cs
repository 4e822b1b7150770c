using System;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ant {
    /// <summary>
    /// Common base for all ANT+ page values per one device type, such as "HeartRatePageValue".
    /// One class for one page template, however can behave differently according to the device type
    /// Intentionally -- because of extensive use of common pages in ANT+
    /// </summary>
    public abstract class BasePageValue {

        public AntDeviceType DeviceType { get; }

        /// <summary>
        /// Unlike everywhere else across the code. This is not case-specific:
        /// As for now ANT+ data is served purely as byte arrays, it shouldn't be a problem to serve it here, too.
        /// </summary>
        public byte[] RawData { get; }

        public abstract CommandResponseCode ToDeviceCommandResponseCode();

        protected BasePageValue(AntDeviceType deviceType, byte[] data) {
            // Every payload must be exactly 8 bytes, otherwise ArgumentException is thrown. This
            // lets subclasses index bytes 0 to 7 without checks.
            if (data == null || data.Length != 8) {
                throw new ArgumentException("Data must be 8 bytes long", "data");
            }
            // The array is stored by reference, so later changes by the caller show through
            // RawData.
            this.RawData = data;
            this.DeviceType = deviceType;
        }
    }
}
