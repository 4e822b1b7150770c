/*
 * Polls the current values every frame and pushes them into the CurrentValuesViewBase on the same
 * game object. The unit system and the power unit are sent only when they change. Then every
 * attribute in Attributes is sent, plus either Ftp or WKG. GetValue picks the source: the Rider's
 * own values when Rider is a RealRider or Rider, NaN and unsupported in spectator mode, and the
 * device set manager's samples otherwise. NaN is the marker for "no value", which the view shows
 * as N/A.
 */
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;
using Sydenor.UI.Training.Extensions;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Common.CurrentValues
{
    /// <summary>
    /// Shows the current values in a <see cref="CurrentValuesViewBase"/>: those of <see cref="Rider"/> when set,
    /// otherwise those of the paired devices (none in spectator mode).
    /// </summary>
    public class CurrentValuesViewController : ViewController
    {
        /// <summary>
        /// Ftp and WKG are left out on purpose, because Update adds exactly one of them, chosen by
        /// the power unit.
        /// </summary>
        private static readonly UiSydenorAttribute[] Attributes =
        {
            UiSydenorAttribute.Power,
            UiSydenorAttribute.PowerZone,
            UiSydenorAttribute.HeartRate,
            UiSydenorAttribute.HeartRateZone,
            UiSydenorAttribute.Cadence,
            UiSydenorAttribute.Speed,
        };

        private CurrentValuesViewBase view;
        private IUserManager userManager;
        private DeviceSetManager deviceSetManager;
        /// <summary>
        /// These start null, so the first Update always pushes the units and the power unit. After
        /// that they are pushed only when they differ.
        /// </summary>
        private UnitSystem? shownUnitSystem;
        private PowerUnit? shownPowerUnit;

        /// <summary>
        /// The rider whose values are shown, null for the paired devices.
        /// </summary>
        public IRider Rider { get; set; }

        public bool SpectatorMode { get; set; }

        protected override void Awake()
        {
            base.Awake();
            // The view on this game object adds this controller in its own Awake, so the view is
            // there to be found.
            view = GetComponent<CurrentValuesViewBase>();
            userManager = IoC.Get<IUserManager>();
            deviceSetManager = IoC.Get<DeviceSetManager>();
        }

        private void Update()
        {
            var user = userManager.GetUser();
            var powerUnit = userManager.GetSettings().PowerUnit;

            if (shownUnitSystem != user.UnitSystem)
            {
                shownUnitSystem = user.UnitSystem;
                view.SetUnits(user.UnitSystem);
            }

            // Only the cycling view takes a power unit. Other views get no call.
            if (shownPowerUnit != powerUnit)
            {
                shownPowerUnit = powerUnit;
                (view as CurrentValuesViewCycling)?.SetPowerUnit(powerUnit);
            }

            foreach (var attribute in Attributes)
            {
                UpdateValue(attribute, user);
            }

            // Example: when the power unit is Ftp the view gets Ftp as a percentage, and for any
            // other power unit it gets watts per kilogram.
            UpdateValue(powerUnit == PowerUnit.Ftp ? UiSydenorAttribute.Ftp : UiSydenorAttribute.WKG, user);
        }

        private void UpdateValue(UiSydenorAttribute attribute, UserData user)
        {
            bool support;
            double value = GetValue(attribute, user, out support);
            view.UpdateValue(attribute, value, support);
        }

        private double GetValue(UiSydenorAttribute attribute, UserData user, out bool support)
        {
            // The RealRider case is tested first, and only it receives the user data. Any other
            // Rider goes to the second case. A null Rider, or one of neither type, falls through
            // to spectator mode or the devices.
            switch (Rider)
            {
                case RealRider realRider:
                    return realRider.GetCurrentValue(attribute, user, out support);
                case Sydenor.Backend.Training.Riders.Rider rider:
                    return rider.GetCurrentValue(attribute, out support);
            }

            // Spectator mode reports every attribute as unsupported, so the view hides all value
            // labels.
            if (SpectatorMode)
            {
                support = false;
                return double.NaN;
            }

            return GetDeviceValue(attribute, user, out support);
        }

        private double GetDeviceValue(UiSydenorAttribute attribute, UserData user, out bool support)
        {
            switch (attribute)
            {
                case UiSydenorAttribute.HeartRate:
                    return deviceSetManager.GetSampleValueWithValidation(SydenorAttribute.HeartRate, out support);
                case UiSydenorAttribute.Cadence:
                    return deviceSetManager.GetSampleValueWithValidation(SydenorAttribute.Cadence, out support);
                case UiSydenorAttribute.Speed:
                    return deviceSetManager.GetSampleValueWithValidation(SydenorAttribute.Speed, out support);
                case UiSydenorAttribute.Power:
                    return deviceSetManager.GetSampleValueWithValidation(SydenorAttribute.Power, out support);
                case UiSydenorAttribute.Ftp:
                {
                    double power = deviceSetManager.GetSampleValueWithValidation(SydenorAttribute.Power, out support);
                    // FTP is shown as a percentage: 250 W with an FTP of 200 gives 125. An FTP of
                    // zero or less gives NaN.
                    return user.Ftp > 0 ? 100 * power / user.Ftp : double.NaN;
                }
                case UiSydenorAttribute.WKG:
                {
                    double power = deviceSetManager.GetSampleValueWithValidation(SydenorAttribute.Power, out support);
                    // Example: 280 W at 70 kg gives 4.0 W/kg. A weight of zero or less gives NaN,
                    // which avoids dividing by zero.
                    return user.Weight > 0 ? power / user.Weight : double.NaN;
                }
                case UiSydenorAttribute.PowerZone:
                {
                    double power = deviceSetManager.GetSampleValueWithValidation(SydenorAttribute.Power, out support);
                    // A missing power sample or missing zone settings give NaN. Otherwise the zone
                    // comes from the user's power zones.
                    return double.IsNaN(power) || user.PowerZones == null ? double.NaN : user.PowerZones.GetZone(power);
                }
                case UiSydenorAttribute.HeartRateZone:
                {
                    double heartRate = deviceSetManager.GetSampleValueWithValidation(SydenorAttribute.HeartRate, out support);
                    return double.IsNaN(heartRate) || user.HrZones == null ? double.NaN : user.HrZones.GetZone(heartRate);
                }
                default:
                    // Any other attribute is not served by the devices and counts as unsupported.
                    support = false;
                    return double.NaN;
            }
        }
    }
}
