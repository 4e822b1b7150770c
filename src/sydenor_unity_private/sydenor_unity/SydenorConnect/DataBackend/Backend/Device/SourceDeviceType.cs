namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Kind of <see cref="ISourceDevice"/>, stored with <see cref="SourceDeviceData"/>.
    /// </summary>
    public enum SourceDeviceType
    {
        SimpleDevice = 0,
        ClassicTrainer = 1,
        ResistanceController = 2,
        DistributedSystem = 3,
        BikeDeviceSet = 4,
        RunDeviceSet = 5
    }
}
