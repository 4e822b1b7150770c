namespace Sydenor.Backend.Device.Ant {
    /// <summary>
    /// Builds 8-byte outgoing payloads: page requests and bike power calibration commands.
    /// </summary>
    public static class RequestPageDataFactory {

        public enum RequestCommandType : byte {
            DataPage = 0x01,
            AntFsSession = 0x02,
            DataPageFromSlave = 0x03,
            DataPageSet = 0x04
        }

        public static byte[] RequestPage(byte pageNumber, byte descriptor1 = 0xff, byte descriptor2 = 0xff, byte numTransmit = 0x02, bool replyInAck = false, RequestCommandType commandType = RequestCommandType.DataPage) {
            // Byte 0 is 0x46, the same value as AntPlusCommonPage.CommandStatusRequest0X46. Bytes
            // 1 and 2 always stay 0xFF, and bytes 3 to 7 are overwritten below.
            byte[] buffer = new byte[] {0x46, 0xff, 0xff, 0x00, 0x00, 0x00, 0x00, 0x00};
            buffer[3] = descriptor1;
            buffer[4] = descriptor2;
            // The low 7 bits hold the transmit count and the top bit asks for an acknowledged
            // reply. Counts above 127 are masked, so 0x82 becomes 2. The defaults give 0x02, and
            // replyInAck with 2 gives 0x82.
            buffer[5] = (byte) ((numTransmit & 0x7f) | (replyInAck ? 0x80 : 0x00));
            buffer[6] = pageNumber;
            buffer[7] = (byte) commandType;
            return buffer;
        }

        /// <summary>
        /// All typed overloads use the same defaults: descriptors 0xFF, 2 transmissions, no
        /// acknowledged reply, DataPage.
        /// </summary>
        public static byte[] RequestPage(BikePower.BikePowerPage page)
        {
            return RequestPage((byte)page, 0xff, 0xff, 2, false, RequestCommandType.DataPage);
        }

        public static byte[] RequestPage(Cadence.CadencePage page)
        {
            return RequestPage((byte)page, 0xff, 0xff, 2, false, RequestCommandType.DataPage);
        }

        public static byte[] RequestPage(FitnessEquipment.FePage page)
        {
            return RequestPage((byte)page, 0xff, 0xff, 2, false, RequestCommandType.DataPage);
        }

        public static byte[] RequestPage(HeartRate.HeartRatePage page)
        {
            return RequestPage((byte)page, 0xff, 0xff, 2, false, RequestCommandType.DataPage);
        }

        public static byte[] RequestPage(Speed.SpeedPage page)
        {
            return RequestPage((byte)page, 0xff, 0xff, 2, false, RequestCommandType.DataPage);
        }

        /// <summary>
        /// The client can be explicitly inform the bike to manually zero its power meter.
        /// It should be noted that clients are strongly discouraged from commanding a manual zero calibration without informing the user first. 
        /// Note that manual zero calibration is not supported on "Crank based power meters", however it is supported on "Bike Base Power" devices.
        /// </summary>
        public static byte[] RequestBikePowerManualZeroCalibration() {
            // Each call returns a new array, so callers may change it freely.
            return new byte[]{
                0x01,// data page 1: calibration
                0xAA,// 170: manual zero
                0xFF,
                0xFF,
                0xFF,
                0xFF,
                0xFF,
                0xFF
            };
        }

        /// <summary>
        /// The client can switch the auto zero function of the bike power meter on or off.
        /// </summary>
        public static byte[] RequestBikePowerAutoZeroCalibration(bool autoZero) {
            // Only byte 2 varies with the flag. The rest of the payload is fixed.
            return new byte[] {
                0x01,// data page 1: calibration
                0xAB,// 171: auto zero configuration
                (byte) (autoZero ? 0x01 : 0x00),// auto zero: 1 - ON; 0 - OFF
                0xFF,
                0xFF,
                0xFF,
                0xFF,
                0xFF
            };
        }

        public static byte[] RequestPage(StrideSpeedAndDistance.SdmPage page)
        {
            return RequestPage((byte)page, 0xff, 0xff, 2, false, RequestCommandType.DataPage);
        }
    }
}
