using System.Collections.Generic;
using static PeldaRia.Utils.BitConvertHelper;

namespace Sydenor.Backend.Device.Ant.StrideSpeedAndDistance {
    /// <summary>
    /// Base class for all Sdm (page 1-4) pages carrying supplementary information
    /// in addition to the mandatory Stride & Distance values.
    /// </summary>
    public class SdmBaseSupplementaryPageValue : SdmBaseDataPageValue {
        /// <summary>
        /// Steps per minute (SPM) data
        /// </summary>
        public readonly double Cadence;

        /// <summary>
        /// Attached shoe or on the body of the user.
        /// </summary>
        public readonly SdmSensorLocation SensorLocation;

        /// <summary>
        /// Battery status formatted as percentage value, which is in sdm rather 4-value variable.
        /// </summary>
        public readonly int BatteryLevel;

        /// <summary>
        /// Battery percentage estimated status as interpretation of <see cref="SdmBatteryStatus"/> values. 
        /// </summary>
        private static Dictionary<SdmBatteryStatus, int> batteryStatusToPercentage = new Dictionary<SdmBatteryStatus, int>() {
            {SdmBatteryStatus.New, 100},
            {SdmBatteryStatus.Good, 75},
            {SdmBatteryStatus.OK, 50},
            {SdmBatteryStatus.Low, 25},
        };

        /// <summary>
        /// Base class for supplementary SDM (1-4) pages
        /// </summary>
        /// <param name="data"></param>
        public SdmBaseSupplementaryPageValue(byte[] data) : base(data) {
            var spmHigh = ToUInt8(data, 3);
            // Declared as double so the division by 16 below keeps fractions. For example, byte 3
            // = 85 and Msn = 8 give 85.5 steps per minute.
            double spmLow = Msn(data, 4);
            this.Cadence = spmHigh + (spmLow / 16);

            var sensorBatteryConfigByte = data[7];
            // Bits 7 and 6 of byte 7 give a location value from 0 to 3.
            var sensorLocationByte = ((sensorBatteryConfigByte & 0b1100_0000) >> 6);
            this.SensorLocation = (SdmSensorLocation) sensorLocationByte;

            // Bits 5 and 4 of byte 7 give a status from 0 to 3. A status with no entry in
            // batteryStatusToPercentage makes the lookup throw KeyNotFoundException and aborts
            // construction.
            var batteryStatusByte = (SdmBatteryStatus) ( (sensorBatteryConfigByte & 0b0011_0000) >> 4);
            this.BatteryLevel = batteryStatusToPercentage[batteryStatusByte];
        }
    }
}
