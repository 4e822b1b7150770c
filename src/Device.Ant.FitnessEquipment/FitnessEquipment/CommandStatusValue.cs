namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// Status of the last received control page (command status page 0x47, byte 3).
    /// </summary>
    public enum CommandStatusValue : byte
    {
        Pass = 0,
    }
}
