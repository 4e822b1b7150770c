/*
 * Turns a DeviceInfo into the AntDevice subclass for its ANT+ profile. The address is parsed back
 * into a channel id, and the device type inside it selects the class. The choices are heart rate,
 * fitness equipment, speed and cadence, cadence, power, speed or stride sensor. Each is built from
 * the same info, environment, hardware interface and optional messenger.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Device.Ant.BikePower;
using Sydenor.Backend.Device.Ant.Cadence;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ant.HeartRate;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Ant.Speed;
using Sydenor.Backend.Device.Ant.StrideSpeedAndDistance;
using Sydenor.Backend.Device.Ant.SpeedAndCadence;
using Sydenor.Backend.Device.Scan;

namespace Sydenor.Backend.Device.Ant {
    public static class AntDeviceFactory {
        /// <summary>
        /// The messenger defaults to null and is passed unchanged to whichever constructor is
        /// chosen.
        /// </summary>
        public static AntDevice CreateDevice(DeviceInfo info, IDeviceEnvironment settings, IAntHwInterface hwInterface, IEventAggregator messenger = null)
        {
            // The address carries the channel id, including the device type switched on below.
            // Info whose address is not a channel id string cannot become a device here.
            AntChannelId channelId = AntChannelId.FromString(info.Address);

            switch (channelId.DeviceTypeId)
            {
                case AntDeviceType.HeartRate:
                    return new HeartRateDevice(info, settings, hwInterface, messenger);

                case AntDeviceType.FitnessEquipment:
                    return new FecDevice(info, settings, hwInterface, messenger);

                case AntDeviceType.SpeedAndCadence:
                    return new ScDevice(info, settings, hwInterface, messenger);

                case AntDeviceType.CadenceOnly:
                    return new CadenceDevice(info, settings, hwInterface, messenger);

                case AntDeviceType.BikePower:
                    return new BikePowerDevice(info, settings, hwInterface, messenger);

                case AntDeviceType.SpeedOnly:
                    return new SpeedDevice(info, settings, hwInterface, messenger);

                case AntDeviceType.StrideSpeedAndDistance:
                    return new SdmDevice(info, settings, hwInterface, messenger);
                // Hub, remote control, PowerBeam and running pod types are named here, but like
                // any other value they throw ArgumentOutOfRangeException naming the type and
                // channel.
                case AntDeviceType.Hub:
                case AntDeviceType.RemoteControl:
                case AntDeviceType.PowerBeam:
                case AntDeviceType.GarminRunningPod:
                default:
                    throw new ArgumentOutOfRangeException("DeviceTypeId", $"Cannot create {channelId.DeviceTypeId} device: {channelId}");
            }
        }
    }
}
