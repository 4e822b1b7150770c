/*
 * Turns bicycle power pages into power, cadence and speed samples. CTF pages go to an internal
 * CtfDevice whose callback records cadence and power. Power-only pages give cadence and, until a
 * torque page has arrived, power. Torque pages yield power and wheel speed from the difference
 * between two consecutive pages of the same type, and common pages 0x50 and 0x51 go to the base
 * class.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Device.Ant.BikePower.Ctf;
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Device.Ant.HwInterface;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    /// <summary>
    /// ANT+ bicycle power meter: power-only, wheel torque, crank torque and crank torque frequency (CTF) sensors.
    /// </summary>
    public class BikePowerDevice : AntDevice
    {
        /// <summary>
        /// No new torque event for ~3 s (at 4 Hz message rate) means stopped.
        /// </summary>
        private const int StoppedAfterRepeats = 12;

        /// <summary>
        /// The accumulated period counts ticks of 1/2048 s.
        /// </summary>
        private const double PeriodResolution = 2048.0;

        private readonly CtfDevice ctfDevice;

        /// <summary>
        /// Needed because torque page values are cumulative; once it is set, power-only pages stop
        /// recording power.
        /// </summary>
        private BaseTorqueMainDataPageValue lastTorquePage;
        /// <summary>
        /// Count of consecutive same-type torque pages with an unchanged event count.
        /// </summary>
        private int torqueRepeats;

        public double Power { get; private set; }
        public double Cadence { get; private set; }
        public double Speed { get; private set; }

        #region LifeCycle

        public BikePowerDevice(DeviceInfo info, IDeviceEnvironment settings, IAntHwInterface hwInterface, IEventAggregator messenger = null) :
            base(info, settings, hwInterface, messenger)
        {
            ctfDevice = new CtfDevice(CtfSampleChanged);
        }

        protected internal override void Release()
        {
            // The CTF helper is released before the base releases the channel.
            ctfDevice.Release();
            base.Release();
        }

        #endregion

        protected override void ProcessPageValue(BasePageValue pageValue)
        {
            switch (pageValue)
            {
                case CtfMainDataPageValue _:
                case CtfCalibrationResponseMainDataPageValue _:
                    ctfDevice.ProcessPageValue(pageValue);
                    break;
                case PowerOnlyMainDataPageValue powerOnlyPageValue:
                    if (powerOnlyPageValue.Cadence.HasValue)
                    {
                        RecordCadence(powerOnlyPageValue.Cadence.Value);
                    }

                    // torque pages give the power averaged over the events, the power-only page is used by power-only sensors
                    if (lastTorquePage == null)
                    {
                        RecordPower(powerOnlyPageValue.InstantaneousPower);
                    }

                    break;
                case BaseTorqueMainDataPageValue torquePageValue:
                    ProcessTorquePage(torquePageValue);
                    break;
                case ManufacturerIdentificationPageValue _:
                case ProductInformationPageValue _:
                    base.ProcessPageValue(pageValue);
                    break;
            }
        }

        private void ProcessTorquePage(BaseTorqueMainDataPageValue pageValue)
        {
            if (pageValue.Cadence.HasValue)
            {
                RecordCadence(pageValue.Cadence.Value);
            }

            var previous = lastTorquePage;
            lastTorquePage = pageValue;
            // The first torque page, or a switch between wheel and crank pages, only stores the
            // baseline.
            if (previous == null || previous.Page != pageValue.Page)
            {
                return;
            }

            // The byte cast absorbs counter rollover: 3 - 250 gives 9 events.
            var events = (byte) (pageValue.EventCount - previous.EventCount);
            if (events == 0)
            {
                torqueRepeats++;
                // Zero is recorded once, on exactly the 12th repeat; a new event resets the
                // counter.
                if (torqueRepeats == StoppedAfterRepeats)
                {
                    RecordPower(0);
                    if (pageValue is WheelTorqueMainDataPageValue)
                    {
                        RecordSpeed(0);
                    }
                }

                return;
            }

            torqueRepeats = 0;
            // The ushort cast absorbs 16-bit rollover; a zero period is skipped so there is no
            // division by zero.
            var period = (ushort) (pageValue.AccumulatedPeriod - previous.AccumulatedPeriod);
            if (period == 0)
            {
                return;
            }

            var torque = (ushort) (pageValue.AccumulatedTorque - previous.AccumulatedTorque);
            // Power = 2π · (torque/32 Nm) / (period/2048 s) = 128π · torque / period; torque 320
            // over period 2048 gives about 62.8 W.
            RecordPower(128 * Math.PI * torque / period);

            if (pageValue is WheelTorqueMainDataPageValue)
            {
                // Revolutions times circumference per second: circumference 2.1, 2 events, period
                // 2048 gives 4.2 per second.
                RecordSpeed(Settings.WheelCircumference * events / (period / PeriodResolution));
            }
        }

        private void CtfSampleChanged(object sender, CrankTorqueFrequencyComputation computation)
        {
            // Cadence is recorded on every computation, power only when one was computed.
            RecordCadence(computation.Cadence);
            if (computation.Power.HasValue)
            {
                RecordPower(computation.Power.Value);
            }
        }

        private void RecordPower(double power)
        {
            Power = power;
            RecordValue(SydenorAttribute.Power, Power);
        }

        private void RecordCadence(double cadence)
        {
            Cadence = cadence;
            RecordValue(SydenorAttribute.Cadence, Cadence);
        }

        private void RecordSpeed(double speed)
        {
            Speed = speed;
            RecordValue(SydenorAttribute.Speed, Speed);
        }
    }
}
