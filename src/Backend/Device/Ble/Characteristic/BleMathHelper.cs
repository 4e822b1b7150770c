using Sydenor.Backend.Device.Ble.Characteristic;

namespace Backend.Device.Ble.Characteristic
{
    public static class BleMathHelper
    {
        /// <summary>
        /// Computes the wheel frequency in revolutions per second.
        /// </summary>
        /// <param name="lastWheelRevolution"></param>
        /// <param name="newWheelRevolution"></param>
        /// <param name="timeResolution"></param>
        /// <returns></returns>
        public static double WheelFrequency(WheelRevolution? lastWheelRevolution, WheelRevolution? newWheelRevolution, uint timeResolution)
        {
            return WheelRevolution.ComputeValue(lastWheelRevolution, newWheelRevolution,
                (lastValue, newValue) =>
                {
                    WheelRevolution diff = newValue - lastValue;

                    // timeResolution is the number of time ticks per second. For example, 3
                    // revolutions over 2048 ticks at resolution 1024 give 3 / 2.0 = 1.5 rev/s.
                    return diff.Count / ((double) diff.Time / (double) timeResolution);
                });
        }


        /// <summary>
        /// Computes the crank frequency in revolutions per second.
        /// </summary>
        /// <param name="lastCrankRevolutions"></param>
        /// <param name="newCrankRevolutions"></param>
        /// <returns></returns>
        public static double CrankFrequency(CrankRevolution? lastCrankRevolutions, CrankRevolution? newCrankRevolutions)
        {
            return CrankRevolution.ComputeValue(lastCrankRevolutions, newCrankRevolutions,
                (lastValue, newValue) =>
                {
                    CrankRevolution diff = newValue - lastValue;

                    // Crank time is fixed at 1024 ticks per second. For example, 2 revolutions
                    // over 512 ticks give 2 / 0.5 = 4 rev/s.
                    return diff.Count / (diff.Time / 1024.0);
                });
        }

    }
}
