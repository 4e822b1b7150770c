/*
 * Serializable record of saved device selections: bike and run device set data, plus a simulator
 * on/off flag and a simulator power that starts at 150.
 */
using System;
using Sydenor.Backend.Device;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.DeviceSet
{
    [Serializable]
    public class DeviceSetData
    {
        public bool SimulatorAdapterOn;

        public static DeviceSetData DefaultDeviceSetsData
        {
            // Returns a new instance on each call, so changing one result never alters another.
            get { return new DeviceSetData(); }
        }

        public BikeDeviceSetData BikeDeviceSet = new BikeDeviceSetData();
        public RunDeviceSetData RunDeviceSet = new RunDeviceSetData();
        public int SimulatorPower = 150;
    }
}
