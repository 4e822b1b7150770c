/*
 * Numeric codes for a trainer control point: the opcodes a command byte can carry, the resistance
 * modes, and two separate tables of result codes.
 */
namespace Sydenor.Backend.Device.Ble.Allaria
{
    /// <summary>
    /// Byte-backed, so a member casts straight to one byte; the set commands run from 64 to 74 with
    /// no gaps, while Response is 1.
    /// </summary>
    public enum ControlPointOpCode : byte
    {
        Response = 1,
        SetResistanceMode = 64,
        SetStandardMode = 65,
        SetErgMode = 66,
        SetSimMode = 67,
        SetCrr = 68,
        SetCw = 69,
        SetGrade = 70,
        SetWindSpeed = 71,
        SetWheelCircumference = 72,
        InitSpinDown = 73,
        ReadMode = 74
    }

    public enum ResistanceMode
    {
        Resistance = 0,
        Standard = 1,
        Ergo = 2,
        Sim = 3
    }

    public enum ResponseCode
    {
        Reserved = 0,
        Success = 1,
        OperationNotSupported = 2,
        UnspecifiedError = 3,
        AuthenticateFailed = 4,
        CalibrationError = 5,
        TrainerError = 64
    }

    /// <summary>
    /// Numbered apart from ResponseCode: Success is 0 here but 1 there, and no member has the value
    /// 3.
    /// </summary>
    public enum ResponseStatusCode
    {
        Success = 0,
        UnspecifiedError = 1,
        WrongMode = 2,
        RangeError = 4,
        WrongState = 5,
        InvalidParam = 6,
        AntConfigError = 7
    }
}
