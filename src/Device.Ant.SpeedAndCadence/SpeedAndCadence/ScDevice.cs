/*
 * Turns combined speed-and-cadence pages into cadence and speed values, each tracked by its own
 * Frequency instance so the two revolution streams never mix. No page requests are queued, and any
 * page value other than SpeedAndCadencePageValue is ignored.
 */
using Caliburn.Micro;
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ant.SpeedAndCadence
{
    public class ScDevice : AntDevice
    {
        private static readonly AiUnity.NLog.Core.NLogger Log = SydenorLogger.GetLogger();
        private static bool Debug => Log.IsDebugEnabled && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);
        private static new bool Info => Log.IsInfoEnabled;

        private readonly Frequency cadenceFrequency = new Frequency(65535, 65535, 1024);
        private readonly Frequency speedFrequency = new Frequency(65535, 65535, 1024);

        public double Cadence { get; private set; }
        public double Speed { get; private set; }

        #region LifeCycle

        public ScDevice(DeviceInfo info, IDeviceEnvironment settings, IAntHwInterface hwInterface, IEventAggregator messenger = null) : 
            base(info, settings, hwInterface, messenger)
        { }

        #endregion

        protected override void ProcessPageValue(BasePageValue pageValue)
        {
            switch (pageValue)
            {
                case SpeedAndCadencePageValue scPageValue:
                    cadenceFrequency.AddNew(scPageValue.CadenceRevolution);
                    var cadenceRevs = cadenceFrequency.Value;
                    if (!double.IsNaN(cadenceRevs))
                    {
                        // Multiplies the revolution rate by 60, e.g. a rate of 1.5 gives a cadence
                        // of 90.
                        Cadence = cadenceRevs * 60d;
                        RecordValue(SydenorAttribute.Cadence, Cadence);
                    }

                    // Speed is handled separately, so a NaN cadence rate does not block the speed
                    // update from the same page.
                    speedFrequency.AddNew(scPageValue.SpeedRevolution);
                    var speedRevs = speedFrequency.Value;
                    if (!double.IsNaN(speedRevs))
                    {
                        // Same formula as the speed-only device: revolution rate times the
                        // configured wheel circumference.
                        Speed = speedRevs * Settings.WheelCircumference;
                        RecordValue(SydenorAttribute.Speed, Speed);
                    }
                    break;
            }
        }
    }
}
