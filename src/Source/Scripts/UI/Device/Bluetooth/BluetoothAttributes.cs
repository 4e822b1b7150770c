/*
 * Device source kinds as combinable bit flags, alongside numeric attribute codes used by the UI.
 */
using System;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Each member is a single bit of a ushort, so sources combine with |. For example, HeartRate |
    /// CyclingCadence is 4 | 8 = 12, and None (0) means no source.
    /// </summary>
    [Flags]
    public enum DeviceSourceType : ushort
    {
        None = 0,
        CyclingPower = 1 << 0,
        CyclingSpeedToPower = 1 << 1,
        HeartRate = 1 << 2,
        CyclingCadence = 1 << 3,
        CyclingControllable = 1 << 4,
        RunningPower = 1 << 5,
        RunningSpeed = 1 << 6,
        RunningCadence = 1 << 7,
        RunningControllable = 1 << 8,
    }

    /// <summary>
    /// Attributes defined by Sydenor specification.
    /// </summary>
    public enum UiSydenorAttribute
    {
        None = 0,
        HeartRate = 1,
        Cadence = 2,
        Speed = 3,
        Power = 4,
        
        PowerZone = 2000,
        HeartRateZone = 2001,
        Ftp = 2002,
        WKG = 2003,
        
        Distance = 12,
    }
}
