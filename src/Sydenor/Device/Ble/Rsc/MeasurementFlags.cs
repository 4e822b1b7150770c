/*
 * Three single-bit flags for which fields a measurement carries; 3 means InstantStrideLength and
 * TotalDistance together, and 0 has no name.
 */
using System;

namespace Sydenor.Backend.Device.Ble.Rsc
{
    [Flags]
    public enum MeasurementFlags
    {
        InstantStrideLength = 1,
        TotalDistance = 2,
        WalkingRunning = 4
    }
}
