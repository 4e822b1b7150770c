namespace Sydenor.Backend.Device.Ble.CycleOps
{
    /// <summary>
    /// CycleOps trainer family, decides the commands the trainer supports.
    /// </summary>
    public enum ProductType
    {
        Unknown = 0,
        PowerBeam = 1,
        Phantom = 2,
        DirectDriveTrainer = 3
    }
}
