using PeldaRia.Utils;
using Sydenor.Backend.Device.Tacx;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// Command status page 0x47: byte 1 id of the last received control page, byte 3 its status,
    /// bytes 4-7 the data of that control page as the trainer applied them (same positions as in the control page).
    /// </summary>
    public class CommandStatusFePageValue : FePageValue
    {
        private const double PowerResolution = 0.25;

        public FePage LastCommandId { get; }
        public CommandStatusValue CommandStatus { get; }

        /// <summary>
        /// Target power of the last target power page 0x31, null for other commands.
        /// </summary>
        public PowerParams TargetPower { get; }

        /// <summary>
        /// Wind resistance of the last wind resistance page 0x32, null for other commands.
        /// </summary>
        public WindParams WindParams { get; }

        /// <summary>
        /// Track resistance of the last track resistance page 0x33, null for other commands.
        /// </summary>
        public TrackParams TargetTrack { get; }

        public CommandStatusFePageValue(byte[] data) : base(data)
        {
            CheckPage(FePage.CommandStatusPage0X47);
            LastCommandId = (FePage) data[1];
            CommandStatus = (CommandStatusValue) data[3];

            switch (LastCommandId)
            {
                case FePage.TargetPowerControlPage0X31:
                    TargetPower = new PowerParams((int) (BitConvertHelper.ToUInt16(data, 6) * PowerResolution));
                    break;
                case FePage.WindResistanceControlPage0X32:
                    WindParams = new WindParams(ControlPage(data));
                    break;
                case FePage.TrackResistanceControlPage0X33:
                    TargetTrack = new TrackParams(ControlPage(data));
                    break;
            }
        }

        /// <summary>
        /// The control page the echoed data come from: page number of the command, bytes 1-4 reserved, bytes 5-7 data.
        /// </summary>
        private byte[] ControlPage(byte[] data)
        {
            return new byte[] { (byte) LastCommandId, 0xFF, 0xFF, 0xFF, 0xFF, data[5], data[6], data[7] };
        }
    }
}
