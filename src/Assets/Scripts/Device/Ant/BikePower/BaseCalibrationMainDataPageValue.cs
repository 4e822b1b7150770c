/*
 * Base of the calibration page 0x01 values: it checks the page number, then reads byte 1 as the
 * calibration id, and subclasses call CheckCalibrationPage so a wrong calibration reader throws
 * ArgumentException, as CheckPage does for pages.
 */
using System;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    /// <summary>
    /// Bicycle power calibration page 0x01, byte 1 holds the calibration id.
    /// </summary>
    public abstract class BaseCalibrationMainDataPageValue : BaseBikePowerPageValue
    {
        public CalibrationPageId CalibrationPageId { get; }

        protected BaseCalibrationMainDataPageValue(byte[] data) : base(data)
        {
            CheckPage(BikePowerPage.Calibration0x01);
            CalibrationPageId = (CalibrationPageId) BitConvertHelper.ToUInt8(data, 1);
        }

        protected void CheckCalibrationPage(CalibrationPageId id)
        {
            if (CalibrationPageId != id)
            {
                throw new ArgumentException($"Mismatching calibration page reader used, calibration id: {CalibrationPageId}, should be: {id}");
            }
        }
    }
}
