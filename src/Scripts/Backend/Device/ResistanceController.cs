/*
 * Wraps one controllable cycling device and turns training commands into device commands. Slope
 * targets are adjusted with the rider physics model before being sent as sim-mode parameters.
 */
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Training.Physics;
using Sydenor.UI.Device;
using System;

namespace Sydenor.Backend.Device
{
    public class ResistanceController : SingleDeviceWrapper
    {
        /// <summary>
        /// Throws ArgumentException at construction unless the device lists CyclingControllable
        /// among its source types.
        /// </summary>
        public ResistanceController(BaseDevice device) : base(device)
        {
            if (!Device.DeviceInfo.SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable))
                throw new ArgumentException("Device does not support resistance control");
        }

        public override SourceDeviceType Type => SourceDeviceType.ResistanceController;

        public bool SupportTargetPowerMode => Device.SupportsCommands(CommandType.SetTargetPower);
        public bool SupportTargetSlopeMode => Device.SupportsCommands(CommandType.SetSimParameters);

        /// <summary>
        /// The drag value cw is taken from the flattened slope before frc scaling. Uphill slopes
        /// are then scaled by frc and downhill by 2 - frc. Example: frc 0.8 turns 5 into 4 and -5
        /// into -6. The sent resistance term is frc * cw.
        /// </summary>
        public bool SetTargetSlope(RiderPhysics model, double slope, double draftingFactor = 0.0, double frc = 1.0, bool flattenSlope = true)
        {
            if (!SupportTargetSlopeMode)
                return false;

            if (flattenSlope)
                    slope = RiderPhysics.FlattenSlope(slope);
            
            var cw = model.GetCw(slope, draftingFactor);

            if (slope > 0)
                slope = slope * frc;
            else
                slope = slope * (2.0 - frc);

            var simParameters = new SimModeParameters(slope, frc * cw);
            return Device.SendCommand(CommandFactory.SetSimModeParam(simParameters));
        }

        public bool SetTargetPower(double power)
        {
            // Returns false without sending when target power is unsupported. The int cast
            // truncates, so 249.9 is sent as 249.
            return SupportTargetPowerMode && Device.SendCommand(CommandFactory.SetTargetPower((int)power));
        }

        public bool StartTraining()
        {
            // The training lifecycle commands are sent without a capability check; the result is
            // whatever SendCommand reports.
            return Device.SendCommand(CommandFactory.StartTraining());
        }

        public bool PauseTraining()
        {
            return Device.SendCommand(CommandFactory.PauseTraining());
        }

        public bool ResumeTraining()
        {
            return Device.SendCommand(CommandFactory.ResumeTraining());
        }

        public bool StopTraining()
        {
            return Device.SendCommand(CommandFactory.StopTraining());
        }
    }
}
