/*
 * Reads a rider's live value for a UI attribute by mapping it to the backend attribute, and
 * derives percent of FTP, watts per kilogram or a training zone where needed. The RealRider
 * overload handles the two zone attributes, which need the user's zone lists, and hands the other
 * six supported attributes to the Rider overload. The Rider overload answers zones with NaN and no
 * support. Each supported path sets support from the rider's SupportAttribute for the underlying
 * sensor, and unknown attributes throw ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.UI.Device;

namespace Sydenor.UI.Training.Extensions
{
    public static class RiderExtension
    {
        public static double GetCurrentValue(this RealRider rider, UiSydenorAttribute attribute, UserData userData,
            out bool support)
        {
            switch (attribute)
            {
                case UiSydenorAttribute.HeartRate:
                case UiSydenorAttribute.Cadence:
                case UiSydenorAttribute.Speed:
                case UiSydenorAttribute.Power:
                case UiSydenorAttribute.Ftp:
                case UiSydenorAttribute.WKG:
                    // Passing the rider as Rider routes these six attributes to the overload that
                    // takes no user data.
                    return GetCurrentValue((Rider) rider, attribute, out support);

                case UiSydenorAttribute.HeartRateZone:
                    return GetHeartRateZoneOrThrow(rider, userData, out support);

                case UiSydenorAttribute.PowerZone:
                    return GetPowerZoneOrThrow(rider, userData, out support);

                default:
                    support = false;
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }

        public static double GetCurrentValue(this Rider rider, UiSydenorAttribute attribute,
            out bool support)
        {
            double currentPower;

            switch (attribute)
            {
                case UiSydenorAttribute.HeartRate:
                    support = rider.SupportAttribute(SydenorAttribute.HeartRate);
                    return rider.GetCurrentValue(SydenorAttribute.HeartRate);

                case UiSydenorAttribute.Cadence:
                    support = rider.SupportAttribute(SydenorAttribute.Cadence);
                    return rider.GetCurrentValue(SydenorAttribute.Cadence);

                case UiSydenorAttribute.Speed:
                    support = rider.SupportAttribute(SydenorAttribute.Speed);
                    return rider.GetCurrentValue(SydenorAttribute.Speed);

                case UiSydenorAttribute.Power:
                    support = rider.SupportAttribute(SydenorAttribute.Power);
                    return rider.GetCurrentValue(SydenorAttribute.Power);

                // Power as a percentage of FTP: 250 W with an FTP of 200 gives 125. Support
                // follows the power sensor, and the result is NaN when power is missing or FTP is
                // not positive.
                case UiSydenorAttribute.Ftp:
                    support = rider.SupportAttribute(SydenorAttribute.Power);
                    currentPower = rider.GetCurrentValue(SydenorAttribute.Power);
                    if (double.IsNaN(currentPower) || rider.Ftp <= 0)
                    {
                        return double.NaN;
                    }
                    return 100 * currentPower / rider.Ftp;

                // Watts per kilogram: 300 W at 75 kg gives 4. The result is NaN when power is
                // missing or weight is not positive, so the division never runs on a zero weight.
                case UiSydenorAttribute.WKG:
                    support = rider.SupportAttribute(SydenorAttribute.Power);
                    currentPower = rider.GetCurrentValue(SydenorAttribute.Power);
                    if (double.IsNaN(currentPower) || rider.Weight <= 0)
                    {
                        return double.NaN;
                    }
                    return currentPower / rider.Weight;
                
                // Zones need the user's zone lists, which this overload does not receive, so they
                // report no support and NaN.
                case UiSydenorAttribute.PowerZone:
                case UiSydenorAttribute.HeartRateZone:
                    support = false;
                    return double.NaN;

                default:
                    support = false;
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }

        private static double GetHeartRateZoneOrThrow(Rider rider, UserData userData, out bool support) 
            => GetZoneOrThrow(rider, UiSydenorAttribute.HeartRateZone, SydenorAttribute.HeartRate, userData, userData.HrZones, out support);

        private static double GetPowerZoneOrThrow(Rider rider, UserData userData, out bool support) =>
            GetZoneOrThrow(rider, UiSydenorAttribute.PowerZone, SydenorAttribute.Power, userData, userData.PowerZones, out support);

        /// <summary>
        /// Shared by both zone lookups. zoneAttribute only feeds the error text, attribute picks
        /// the sensor value, and zones is the matching list from userData. support is set before
        /// the value check, so it can be true while the result is NaN.
        /// </summary>
        private static double GetZoneOrThrow(Rider rider, UiSydenorAttribute zoneAttribute, SydenorAttribute attribute, UserData userData, IReadOnlyList<UserZoneData> zones,
            out bool support)
        {
            if (userData == null)
            {
                throw new ArgumentNullException(nameof(userData), $"{nameof(userData)} should not be null for {zoneAttribute}");
            }

            support = rider.SupportAttribute(attribute);
            
            var hr = rider.GetCurrentValue(attribute);
            
            // A missing reading or a missing zone list gives NaN instead of a zone from
            // UserDataExtension.GetZone.
            if (double.IsNaN(hr) || zones == null)
            {
                return  double.NaN;
            }

            return  UserDataExtension.GetZone(zones, hr);
        }
    }
}
