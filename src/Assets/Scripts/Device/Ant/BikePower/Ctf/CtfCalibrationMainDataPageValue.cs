/*
 * Base for calibration pages that carry a CTF-defined message. The constructor checks the
 * calibration page id and reads byte 2 as the CTF message id, which subclasses then confirm
 * through CheckCalibrationMessageId.
 */
using System;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.BikePower.Ctf
{
    public abstract class CtfCalibrationMainDataPageValue : BaseCalibrationMainDataPageValue
    {
        public CtfCalibrationMessageId CtfCalibrationMessageId { get; }

        public CtfCalibrationMainDataPageValue(byte[] data)
            : base(data)
        {
            this.CheckCalibrationPage(CalibrationPageId.CtfPowerSensorDefinedMessage0X10);
            // The enum cast accepts any byte value; a wrong id is caught only when a subclass
            // calls the check.
            this.CtfCalibrationMessageId = (CtfCalibrationMessageId) BitConvertHelper.ToUInt8(data, 2);
        }

        protected void CheckCalibrationMessageId(CtfCalibrationMessageId id)
        {
            if (this.CtfCalibrationMessageId != id)
            {
                // Thrown when a subclass parses a page whose message id belongs to a different
                // reader.
                throw new ArgumentException(
                    $"Mismatching calibration page reader used, message id: {this.CtfCalibrationMessageId}, should be: {id}");
            }
        }
    }
}
