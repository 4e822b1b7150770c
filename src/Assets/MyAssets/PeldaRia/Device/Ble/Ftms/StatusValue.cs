/*
 * Parses a machine status notification. The first byte selects the status code. For a target-power
 * change or a simulation-parameter change, the bytes that follow are decoded into PowerParams or
 * SlopeParams. Any other code, or too few parameter bytes, leaves both null.
 */
using System;
using System.Linq;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// Fitness Machine Status (0x2ADA): op code followed by its parameter.
    /// </summary>
    public class StatusValue : SuccessOnlyCharacteristicValue
    {
        public StatusOpCode StatusCode { get; }

        public PowerParams PowerParams { get; }

        public SlopeParams SlopeParams { get; }

        public StatusValue(byte[] data)
            : base(BleApi.Characteristics.FitnessMachineStatus, data)
        {
            if (data == null || data.Length < 1)
            {
                throw new ArgumentException($"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.", nameof(data));
            }

            StatusCode = (StatusOpCode)BitConvertHelper.ToUInt8(data, index: 0);
            // Parameters start after the code byte. Take later drops any bytes beyond the two or
            // six needed.
            var parameters = data.Skip(1).ToArray();

            switch (StatusCode)
            {
                case StatusOpCode.TargetPowerChanged:
                    // A length above 1 means the two bytes of a power value are present.
                    if (parameters.Length > 1)
                    {
                        PowerParams = new PowerParams(parameters.Take(2).ToArray());
                    }
                    break;
                case StatusOpCode.IndoorBikeSimulationParametersChanged:
                    if (parameters.Length > 5)
                    {
                        SlopeParams = new SlopeParams(parameters.Take(6).ToArray());
                    }
                    break;
            }
        }
    }
}
