/*
 * Extension methods that map each DeviceSourceType to its localized label, the attribute a device
 * must deliver for it, and its icon sprite. Cycling and running variants of the same kind share a
 * label and an attribute, but some of them differ in icon. Types not listed are handled
 * differently by each method: DisplayName returns null, while RequiredAttribute and the icon
 * lookup throw ArgumentOutOfRangeException.
 */
using System;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public static class DeviceSourceTypeExtension
    {
        /// <summary>
        /// This is a Resources path in which the icon file name fills {0}, giving for example
        /// Images/Icons/sensor-power.
        /// </summary>
        private const string IconsPathFormat = "Images/Icons/{0}";
        
        private const string SensorPowerIconFile = "sensor-power";
        private const string SensorSpeedIconFile = "sensor-speed";
        private const string SensorHeartRateIconFile = "sensor-heartrate";
        private const string SensorCadenceIconFile = "sensor-cadence";
        private const string SensorControllableIconFile = "sensor-controllable";
        private const string SensorRunningSpeedIconFile = "sensor-running-speed";
        private const string SensorRunningCadenceIconFile = "sensor-running-cadence";

        public static string DisplayName(this DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.CyclingPower:
                case DeviceSourceType.RunningPower:
                    return I18n.Settings.Get("devicesPowerSourceLabel");
                // Speed-to-power cycling sources share the speed label with running speed.
                case DeviceSourceType.CyclingSpeedToPower:
                case DeviceSourceType.RunningSpeed:
                    return I18n.Settings.Get("devicesSpeedSourceLabel");
                case DeviceSourceType.HeartRate:
                    return I18n.Settings.Get("devicesHeartRateSourceLabel");
                case DeviceSourceType.CyclingCadence:
                case DeviceSourceType.RunningCadence:
                    return I18n.Settings.Get("devicesCadenceSourceLabel");
                case DeviceSourceType.CyclingControllable:
                case DeviceSourceType.RunningControllable:
                    return I18n.Settings.Get("devicesControllableSourceLabel");
            }

            // Types not listed above get no label rather than an exception.
            return null;
        }
        
        public static SydenorAttribute RequiredAttribute(this DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.CyclingPower:
                case DeviceSourceType.RunningPower:
                    return SydenorAttribute.Power;
                case DeviceSourceType.CyclingSpeedToPower:
                case DeviceSourceType.RunningSpeed:
                    return SydenorAttribute.Speed;
                case DeviceSourceType.HeartRate:
                    return SydenorAttribute.HeartRate;
                case DeviceSourceType.CyclingCadence:
                case DeviceSourceType.RunningCadence:
                    return SydenorAttribute.Cadence;
                // Controllable sources map to SydenorAttribute.None rather than to a measured
                // attribute.
                case DeviceSourceType.CyclingControllable:
                case DeviceSourceType.RunningControllable:
                    return SydenorAttribute.None;
            }

            throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
        
        public static Sprite IconImage(this DeviceSourceType type)
        {
            string iconFilename = GetIconFilename(type);
            // Resources.Load returns null when no sprite exists at the path, so this can return
            // null.
            return Resources.Load<Sprite>(string.Format(IconsPathFormat, iconFilename));
        }

        private static string GetIconFilename(DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.CyclingPower:
                    return SensorPowerIconFile;
                case DeviceSourceType.CyclingSpeedToPower:
                    return SensorSpeedIconFile;
                case DeviceSourceType.HeartRate:
                    return SensorHeartRateIconFile;
                case DeviceSourceType.CyclingCadence:
                    return SensorCadenceIconFile;
                case DeviceSourceType.CyclingControllable:
                    return SensorControllableIconFile;
                case DeviceSourceType.RunningSpeed:
                    return SensorRunningSpeedIconFile;
                case DeviceSourceType.RunningCadence:
                    return SensorRunningCadenceIconFile;
                // Running power and running controllable have no icon constant of their own and
                // reuse the running speed icon.
                case DeviceSourceType.RunningPower:
                case DeviceSourceType.RunningControllable:
                    return SensorRunningSpeedIconFile;
            }

            throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }
}
