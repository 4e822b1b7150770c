/*
 * Turns a UI attribute into the current reading from the device set manager. Heart rate, cadence
 * and power pass through as they are. Zone, percent-of-FTP and watts-per-kilogram values are
 * derived from the heart-rate or power sample, using the user's data. NaN means there is no value.
 * For the sample-based cases, the support flag comes from the validated sample lookup; speed
 * always reports unsupported.
 */
using System;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;
using Sydenor.Backend.Device.Extensions;

namespace Sydenor.UI.Device.Extensions
{
    public static class DeviceSetManagerExtension
    {
        public static double GetCurrentValue(this DeviceSetManager manager, UiSydenorAttribute attribute, UserData userData, out bool support)
        {
            // Gives the out flag a value before any branch runs; the sample-based cases then
            // overwrite it through the lookup.
            support = false;

            switch (attribute)
            {
                case UiSydenorAttribute.HeartRate:
                    return manager.GetSampleValueWithValidation(Backend.SydenorAttribute.HeartRate, out support);
                case UiSydenorAttribute.HeartRateZone:
                    // The derived attributes need user data, so a missing user throws here instead
                    // of yielding NaN.
                    if (userData == null) throw new ArgumentNullException("userData should not be null for attribute");
                    var hr = manager.GetSampleValueWithValidation(Backend.SydenorAttribute.HeartRate, out support);
                    // Returns NaN when the sample is NaN or when no heart-rate zones are
                    // configured; otherwise the zone comes from the user's zone table.
                    return double.IsNaN(hr) || userData.HrZones == null ? double.NaN : userData.HrZones.GetZone(hr);
                case UiSydenorAttribute.Cadence:
                    return manager.GetSampleValueWithValidation(Backend.SydenorAttribute.Cadence, out support);
                case UiSydenorAttribute.Speed:
                    support = false;
                    return double.NaN;
                case UiSydenorAttribute.Power:
                    return manager.GetSampleValueWithValidation(Backend.SydenorAttribute.Power, out support);
                case UiSydenorAttribute.PowerZone:
                    if (userData == null) throw new ArgumentNullException("userData should not be null for attribute");
                    var power = manager.GetSampleValueWithValidation(Backend.SydenorAttribute.Power, out support);
                    return double.IsNaN(power) || userData.PowerZones == null ? double.NaN : userData.PowerZones.GetZone(power);
                case UiSydenorAttribute.Ftp:
                    if (userData == null) throw new ArgumentNullException("userData should not be null for attribute");
                    var powerFtp = manager.GetSampleValueWithValidation(Backend.SydenorAttribute.Power, out support);
                    // Percentage of FTP. For example, 250 W against an FTP of 200 gives 100 * 250
                    // / 200 = 125. An FTP that is not greater than zero yields NaN, so there is no
                    // division by zero.
                    return double.IsNaN(powerFtp) || ! (userData.Ftp > 0) ? double.NaN : 100 * powerFtp / userData.Ftp;
                case UiSydenorAttribute.WKG:
                    if (userData == null) throw new ArgumentNullException("userData should not be null for attribute");
                    var powerWkg = manager.GetSampleValueWithValidation(Backend.SydenorAttribute.Power, out support);
                    // For example, 300 W at a weight of 75 gives 4.0. A weight that is not greater
                    // than zero yields NaN.
                    return double.IsNaN(powerWkg) || ! (userData.Weight > 0) ? double.NaN : powerWkg / userData.Weight;
                default:
                    // Any attribute without a case above throws rather than returning a value.
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }
    }
}
